namespace RalnoRa.Utils
{
    /// <summary>
    /// Values are explicit and 2 is unused. Convert stored integers by value, never by position.
    /// </summary>
    public enum BulkDocumentGenerationSettingsStatus
    {
        [EnumDisplayName("Importado")]
        Imported = 0,
        [EnumDisplayName("Processado")]
        Processed = 1,
        [EnumDisplayName("Gravado")]
        Saved = 3,
        [EnumDisplayName("Com Erros")]
        WhitErrors = 4
    }
}
