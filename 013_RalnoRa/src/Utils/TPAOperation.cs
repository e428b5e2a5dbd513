/*
 * Operation choices, shown in the UI through EnumTypeConverter.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum TPAOperation
    {
        Menu,
        OpenAccountingPeriod,
        CloseAccountingPeriod
    }
}
