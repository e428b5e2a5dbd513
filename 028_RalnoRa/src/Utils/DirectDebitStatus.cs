/*
 * Active is 0 and the default, followed by Inactive 1, Canceled 2 and Finalized 3.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DirectDebitStatus
	{
		[EnumDisplayName (38414)]
		Active = 0,
		[EnumDisplayName (38413)]
		Inactive = 1,
		[EnumDisplayName (38415)]
		Canceled = 2,
		[EnumDisplayName (38416)]
		Finalized = 3
	}
}
