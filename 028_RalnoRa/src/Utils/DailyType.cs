/*
 * Each day is its own bit, from Sunday at 1 to Saturday at 64, so several days can be OR-ed into
 * one number. For example, Monday | Friday is 2 | 32 = 34.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DailyType
	{
		[EnumDisplayName (31848)]
		Sunday = 1,
		[EnumDisplayName (31849)]
		Monday = 2,
		[EnumDisplayName (31850)]
		Tuesday = 4,
		[EnumDisplayName (31851)]
		Wednesday = 8,
		[EnumDisplayName (31852)]
		Thursday = 16,
		[EnumDisplayName (31853)]
		Friday = 32,
		[EnumDisplayName (31854)]
		Saturday = 64
	}
}
