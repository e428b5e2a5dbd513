namespace RalnoRa.Utils
{
    /// <summary>
    /// The print systems a document type (XConfigDocumentsTypes.PrintSystemType) prints with: 0 is the
    /// receipt printer's own layout; 1 is the A4 report.
    /// </summary>
    public static class PrintSystemType
    {
        public const int Xtouch6InchesPrinter = 0;
    }
}
