/*
 * Enumerations for Bizerba scale item type, price type, status and yes/no values.
 */
namespace RalnoRa.Scales
{
	public enum BizerbaItemType
	{
		Weight,
		Unit
	}

	public enum BizerbaPriceType
	{
		Normal,
		Extra = 4,
	}

	public enum BizerbaStatus
	{
		CreateChange,
		Delete
	}

	public enum BizerbaYesNo
	{
		No,
		Yes
	}
}
