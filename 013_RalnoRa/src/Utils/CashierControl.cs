/*
 * Cashier modes with explicit values 0 to 4, converted through EnumTypeConverter.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum CashierControl
    {
        [EnumDisplayName(46126)]
        ManualOpening = 0,
        [EnumDisplayName(46125)]
        RequestOpening = 1,
        [EnumDisplayName(46124)]
        AutomaticOpening = 2,
        [EnumDisplayName(14053)]
        None = 3,
        /// <summary>
        /// This is the only member without an EnumDisplayName attribute.
        /// </summary>
        SessionWithFirstSaleRefundAfterLastClosing = 4
    }
}
