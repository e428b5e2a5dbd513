namespace RalnoRa.Entities
{
    /// <summary>
    /// Document type interface. Retrieved from database
    /// </summary>
    public enum EDocumentType
    {
        /// <summary>
        /// Minus one marks an unset type, outside the range of real types that start at zero.
        /// </summary>
        NotDefined = -1,
        Sales = 0,
        Purchase = 1,
        CheckingAccount = 2,
        Stock = 3,
        BankRemittance = 4,
        ManualCheckingAccount = 5
    }
}
