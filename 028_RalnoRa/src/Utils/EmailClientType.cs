/*
 * NotConfigured is 0, the default, and the only member with a display name.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum EmailClientType
	{
		[EnumDisplayName (4109)]
		NotConfigured = 0,
		Outlook = 1,
		XD = 2
	}
}
