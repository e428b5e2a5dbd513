/*
 * Counter kinds 0 to 3, each with an explicit value and a display name. InvoiceCounter is the
 * default.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum CounterType
    {
		[EnumDisplayName(30235)]
        InvoiceCounter = 0, 
		[EnumDisplayName(30236)]
        SubTotalCounter = 1, 
		[EnumDisplayName(30237)]
		ManualInvoiceCounter = 2,
		[EnumDisplayName(30238)]
		OrderCounter = 3
	}
}
