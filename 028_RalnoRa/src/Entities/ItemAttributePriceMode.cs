/*
 * How attribute items are priced: undefined (0), by price rules (1) or from a price matrix (2).
 * Each value carries an EnumDisplayName attribute.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public enum ItemAttributePriceMode
    {
        [EnumDisplayName(39547)]
        Undefined = 0,
        [EnumDisplayName(39548)]
        PriceRules = 1,
        [EnumDisplayName(39549)]
        PriceMatrix = 2
    }
}
