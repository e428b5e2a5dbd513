namespace RalnoRa.Entities
{
    public partial class MenuCompositionBE
    {
        /// <summary>
        /// Equal choices of the menu are grouped into one line.
        /// </summary>
        public bool IsGroupable { get; set; }

        public decimal OriginalRetailPrice { get; set; }
    }
}
