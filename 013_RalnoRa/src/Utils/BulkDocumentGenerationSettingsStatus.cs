namespace RalnoRa.Utils
{
    /// <summary>
    /// Values are explicit. Convert stored integers by value, never by position.
    /// </summary>
    public enum BulkDocumentGenerationSettingsStatus
    {
        [EnumDisplayName("Importado")]
        Imported = 0,
        [EnumDisplayName("Processado")]
        Processed = 1,
        /// <summary>The document of the row could not be calculated (its error is shown on the row).</summary>
        ErrorComputingDocument = 2,
        [EnumDisplayName("Gravado")]
        Saved = 3,
        [EnumDisplayName("Com Erros")]
        WhitErrors = 4,
        DocumentProcessed = Processed
    }
}
