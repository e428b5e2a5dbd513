using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Price Table types
    /// </summary>
    public enum PriceTableType
    {
        /// <summary>
        /// Absolute tables hold final prices, relative ones adjust a base price.
        /// </summary>
        [EnumDisplayName("Absoluta")]
        Absolute = 0,
        [EnumDisplayName("Relativa")]
        Relative = 1
    }
}
