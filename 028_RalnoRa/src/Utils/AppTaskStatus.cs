/*
 * Task states start at 1, so 0 names no member. Error is the only state without an
 * EnumDisplayName.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
		public enum AppTaskStatus
        { 
		[EnumDisplayName(32859)]
       NotExecuted = 1,
		[EnumDisplayName(32860)]
        Executing = 2,
		[EnumDisplayName(32861)]
        Executed = 3,
		Error = 4
    }
}
