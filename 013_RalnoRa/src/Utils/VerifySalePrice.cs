/*
 * Sale price check setting, converted for display by EnumTypeConverter.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum VerifySalePrice
    {
        /// <summary>
        /// SameAsConfiguration is 0, so an unset value defaults to it.
        /// </summary>
        [EnumDisplayName(46402)]
        SameAsConfiguration = 0,
        [EnumDisplayName(38304)]
        Yes = 1,
        [EnumDisplayName(38305)]
        No = 2
    }
}
