/*
 * How criteria combine: And is 0, the default, and Or is 1.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum CriteriaOperatorType
	{
		[EnumDisplayName (37715)]
		And = 0,
		[EnumDisplayName (37716)]
		Or = 1
	}
}
