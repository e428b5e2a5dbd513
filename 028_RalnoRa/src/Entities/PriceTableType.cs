/*
 * Price table types. Absolute is 0 and Relative is 1, each with a display name attribute, and
 * Price1 to Price5 take 2 to 6.
 */
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Price Table types
    /// </summary>
    public enum PriceTableType
    {
        [EnumDisplayName("Absoluta")]
        Absolute = 0,
        [EnumDisplayName("Relativa")]
        Relative = 1,
        Price1 = 2,
        Price2 = 3,
        Price3 = 4,
        Price4 = 5,
        Price5 = 6,
        /// <summary>
        /// ABS is an alias with the same value as Absolute, 0, so the two compare equal.
        /// </summary>
        ABS = Absolute
    }
}
