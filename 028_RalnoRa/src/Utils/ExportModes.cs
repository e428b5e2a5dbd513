/*
 * Disabled is 0, the default, and None is an alias of it.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
		public enum ExportModes{ 
		[EnumDisplayName(30266)]
		Disabled, 
		[EnumDisplayName(30267)]
		Manual, 
		[EnumDisplayName(30268)]
		Automatic,
		None = Disabled
	}
}
