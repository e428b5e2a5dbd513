namespace RalnoRa.Business
{
    /// <summary>One transport document of an answer file: its number ("GT 1/123") and the code the tax authority gave it.</summary>
    public class AtDocumentInfo
    {
        public string DocumentNumber { get; set; }

        /// <summary>The authority's code; a number when the document was accepted.</summary>
        public string ATDocCodeID { get; set; }
    }
}
