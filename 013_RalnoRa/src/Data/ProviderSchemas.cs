namespace RalnoRa.Data
{
    /// <summary>
    /// Names of the document tables the providers read and write.
    /// </summary>
    public static class ProviderSchemas
    {
        /// <summary>Lines of the tables (boards) still open.</summary>
        public const string TmpDocumentsTables = "tmpdocumentstables";

        public const string DocumentsHeaders = "documentsheaders";

        public const string DocumentsBodys = "documentsbodys";
    }
}
