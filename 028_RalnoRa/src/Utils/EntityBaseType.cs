/*
 * Customer (0, the default) or Supplier (1), with the same display names as EntityContactType.
 */
namespace RalnoRa.Utils
{
	public enum EntityBaseType
	{
		[EnumDisplayName(38056)]
		Customer,
		[EnumDisplayName(38057)]
		Supplier
	}
}
