/*
 * Sort by Alphabet (0, the default) or by Order (1).
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DocumentSortMode
	{
		[EnumDisplayName (30277)]
		Alphabet = 0,
		[EnumDisplayName (30278)]
		Order = 1
	}
}
