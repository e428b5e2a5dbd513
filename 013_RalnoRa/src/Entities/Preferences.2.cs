namespace RalnoRa.Entities
{
    public partial class Preferences
    {
        /// <summary>
        /// New documents start with the type and series of the last one.
        /// </summary>
        public bool KeepLastDocumentAndSeries { get; set; }
    }
}
