/*
 * The explicit values skip 2, so casting 2 gives a value that Enum.IsDefined rejects. Euro is the
 * default.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
    public enum CurrencyType
    {
		[EnumDisplayName(30251)]
        Euro=0,
		[EnumDisplayName(30252)]
        Real=1,
		[EnumDisplayName(30253)]
		Dolar=3,
		[EnumDisplayName(30254)]
		Kwanza= 4
    }
}
