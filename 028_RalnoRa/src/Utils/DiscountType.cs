/*
 * Only GlobalDiscount and LineDiscount carry display names. Total, Board and Value are 2 to 4.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
    public enum DiscountType
    {
		[EnumDisplayName(30249)]
        GlobalDiscount = 0,
		[EnumDisplayName(30250)]
        LineDiscount =1,
        Total = 2,
        Board = 3,
        Value = 4
    }
}
