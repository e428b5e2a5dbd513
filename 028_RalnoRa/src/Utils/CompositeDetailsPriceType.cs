/*
 * None is 0 and RetailPrice1 to RetailPrice5 are 1 to 5, so each price number equals its value.
 * UsePrice, value 6, has no display name.
 */
namespace RalnoRa.Utils
{
    public enum CompositeDetailsPriceType
	{
		[EnumDisplayName (39761)]
		None = 0,
		[EnumDisplayName (39756)]
		RetailPrice1 = 1,
		[EnumDisplayName (39757)]
		RetailPrice2 = 2,
		[EnumDisplayName (39758)]
		RetailPrice3 = 3,
		[EnumDisplayName (39759)]
		RetailPrice4 = 4,
		[EnumDisplayName (39760)]
		RetailPrice5 = 5,
		UsePrice = 6
		
	}
}
