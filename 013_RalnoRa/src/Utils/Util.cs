namespace RalnoRa.Utils
{
    public static class Util
    {
        /// <summary>
        /// The kinds of document type (XConfigDocumentsTypes.DocumentType), numbered as
        /// EDocumentType; Service is the kind of the service documents that come after them.
        /// </summary>
        public enum DocumentTypes
        {
            Sales = 0,
            Purchase = 1,
            CheckingAccount = 2,
            Stock = 3,
            BankRemittance = 4,
            ManualCheckingAccount = 5,
            Service = 6
        }
    }
}
