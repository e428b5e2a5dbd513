namespace RalnoRa.Entities
{
    public partial class MenuCompositionBE
    {
        /// <summary>
        /// Equal choices of the menu are grouped into one line.
        /// </summary>
        public bool IsGroupable { get; set; }

        public decimal OriginalRetailPrice { get; set; }

        /// <summary>
        /// Whether the line is a remark typed on the menu screen: such remarks are saved as items whose key is
        /// "_{terminal}_{unique id}".
        /// </summary>
        public bool IsItemObservation()
        {
            return !string.IsNullOrEmpty(ItemId) && ItemId.StartsWith("_");
        }
    }
}
