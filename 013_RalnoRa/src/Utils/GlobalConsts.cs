namespace RalnoRa.Utils
{
    /// <summary>
    /// The keys of the document types in GlobalVars.GlobalListDocumentTypes2 that screens look up
    /// by name: the sales documents and the quotes.
    /// </summary>
    public static class GlobalConsts
    {
        /// <summary>The sales documents.</summary>
        public const string DOC_RECAP_TYPE_SAL = "SAL";

        /// <summary>The quotes (nature ORC), the internal documents offered before a sale.</summary>
        public const string DOC_NATURE_ORCAMENTO = "ORC";
    }
}
