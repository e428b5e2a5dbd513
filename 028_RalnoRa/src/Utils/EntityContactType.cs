/*
 * Same members and display names as EntityBaseType, but with a TypeConverter.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum EntityContactType
	{
		[EnumDisplayName(38056)]
		Customer,
		[EnumDisplayName(38057)]
		Supplier
	}
}
