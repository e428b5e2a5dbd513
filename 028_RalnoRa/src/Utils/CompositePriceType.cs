/*
 * FixedPrice and ItemSum are aliases of FixedFullPrice (0) and FixedDetailPrice (1).
 */
namespace RalnoRa.Utils
{
    public enum CompositePriceType
	{
		[EnumDisplayName (39753)]
		FixedFullPrice = 0,
		[EnumDisplayName (39754)]
		FixedDetailPrice = 1,
		Auto = 2,
		FixedPrice = FixedFullPrice,
		ItemSum = FixedDetailPrice
	}
}
