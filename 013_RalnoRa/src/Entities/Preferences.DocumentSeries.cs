namespace RalnoRa.Entities
{
    public partial class Preferences
    {
        /// <summary>
        /// New documents start with the type and series of the last one.
        /// </summary>
        public bool KeepLastDocumentAndSeries { get; set; }

        /// <summary>
        /// The series lists of the document screens also show inactive series.
        /// </summary>
        public bool ShowInactiveSeriesInDocuments { get; set; }
    }
}
