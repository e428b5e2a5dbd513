/*
 * Builds the numeric format string for quantities: a grouped integer pattern followed by decimal
 * zeros, counted from the configured quantity places when the type is 1, otherwise from the
 * current culture's NumberDecimalDigits.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class Formats
    {
        public static string QuantityFormat
        {
            get
            {
                string QuantityFormat = "#,###,###,###,##0";
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsType == 1)
                {
                    // With 3 places the result is "#,###,###,###,##0.000"; with 0 places no
                    // decimal point is appended.
                    if (GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces > 0)
                        QuantityFormat += string.Format(".{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces));
                }
                else
                {
                    int pc = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalDigits;
                    QuantityFormat += string.Format(".{0}", new string('0', pc));
                }

                return QuantityFormat;
            }
        }
    }
}
