/*
 * Debit is 0, the default, and Credit is 1.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
  [TypeConverter(typeof(EnumTypeConverter))]
    public enum CheckingAccountType
    {
		[EnumDisplayName(30239)]
        Debit=0, 
		[EnumDisplayName(30240)]
        Credit=1
    }
}
