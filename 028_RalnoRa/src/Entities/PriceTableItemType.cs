using RalnoRa.Utils;
namespace RalnoRa.Entities
{
    /// <summary>
    /// Price Table item group types
    /// </summary>
    public enum PriceTableItemType
    {
        /// <summary>
        /// Display names here are literal text, not numeric ids.
        /// </summary>
        [EnumDisplayName("Artigo")]
        Item = 0,
        [EnumDisplayName("Familia")]
        ItemGroup = 1
    }
}
