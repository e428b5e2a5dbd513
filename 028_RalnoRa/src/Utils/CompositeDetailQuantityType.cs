/*
 * Only Fixed, Ranged and Unlimited have display names. Interval is an alias of Ranged, value 1.
 */
namespace RalnoRa.Utils
{
    public enum CompositeDetailQuantityType
	{
		[EnumDisplayName (39755)]
		Fixed = 0,
		[EnumDisplayName (39765)]
		Ranged = 1,
		[EnumDisplayName (39743)]
		Unlimited = 2,
		Variable = 3,
		TotalQuantity = 4,
		Interval = Ranged
	}
}
