namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// State of a fiscal document at the tax authority. The first values keep the numbers of the
    /// older NFCeStatus, so stored records read the same.
    /// </summary>
    public enum BRFiscalDocumentStatus
    {
        None = -1,
        Pending = 0,
        ProcessedInContingency = 1,
        Sent = 2,
        Canceled = 3,
        Unknown = 4,
        Archived = 5,
        ArchivedError = 6,
        ProcessedInContingencyPendingTransmission = 7,
        NotAutorized = 8,
        NotMade = 9,
        Waiting = 10,
        Authorized = Sent,
        Autorized = Sent
    }
}
