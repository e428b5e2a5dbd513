/*
 * Each day has its own bit, so a set of days is one value: Monday|Friday is 0x11.
 */
using System;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers to indicate week days
	/// </summary>
	[Flags]
	public enum WeekDay:int
	{
		[EnumDisplayName(4017)]
		Monday = 0x01,
		[EnumDisplayName(4018)]
		Tuesday = 0x02,
		[EnumDisplayName(4019)]
		Wednesday = 0x04,
		[EnumDisplayName(4020)]
		Thursday = 0x08,
		[EnumDisplayName(4021)]
		Friday = 0x10,
		[EnumDisplayName(4022)]
		Saturday = 0x20,
		[EnumDisplayName(4023)]
		Sunday = 0x40,
		None = 0,
		/// <summary>
		/// All and All_Days both equal 0x7F, all seven bits.
		/// </summary>
		All = 0x7F,
		All_Days = 0x7F
	}
}
