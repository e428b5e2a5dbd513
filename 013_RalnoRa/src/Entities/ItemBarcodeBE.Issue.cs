namespace RalnoRa.Entities
{
    public partial class ItemBarcodeBE
    {
        /// <summary>
        /// Issue (edition) of the item the barcode identifies.
        /// </summary>
        public string IssueId { get; set; }
    }
}
