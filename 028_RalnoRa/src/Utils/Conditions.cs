/*
 * Comparison operators 0 to 5, each with a display name. The values are explicit, so reordering
 * the lines does not change the stored numbers.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum Conditions
	{
		[EnumDisplayName (30179)]
		Equal = 0,
		[EnumDisplayName (30180)]
		GreaterThan = 1,
		[EnumDisplayName (30181)]
		SmallerThan = 2,
		[EnumDisplayName (30182)]
		GreaterOrEqualThan = 3,
		[EnumDisplayName (30183)]
		SmallerOrEqualThan = 4,
		[EnumDisplayName (30184)]
		DifferentThan = 5
	}
}
