namespace RalnoRa.Business
{
    /// <summary>
    /// The tables a held sale lives in: its open lines wait in the tables' temporary store until the
    /// sale is closed into the document tables.
    /// </summary>
    public static class HoldTableManager
    {
        public const string TemporaryBodyTableName = "TmpDocumentsTables";
        public const string DocumentHeadersTableName = "DocumentsHeaders";
        public const string DocumentBodysTableName = "DocumentsBodys";
    }
}
