/*
 * Only LIVRE has a display name. The values 0, 64 and 128 are explicit.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum BarCodeFormat:int{
		[EnumDisplayName (31968)]
		LIVRE= 0, 
		EAN_8= 64,
		EAN_13=128
	}
}
