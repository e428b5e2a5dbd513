namespace RalnoRa.Entities
{
    public partial class DocumentReferenceBE
    {
        /// <summary>
        /// Free mark stored with the reference (for example the platform the link came from).
        /// </summary>
        public string Tag { get; set; }
    }
}
