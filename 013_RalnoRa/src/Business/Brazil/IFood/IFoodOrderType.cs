/*
 * Order kinds. INVALID takes value 0, the default of an unset field.
 */
namespace RalnoRa.Business.Brazil.IFood
{
	public enum IFoodOrderType
	{
		INVALID,
		DELIVERY,
		TAKEOUT,
		INDOOR
	}
}
