namespace RalnoRa.Entities.Brazil.Tef
{
    /// <summary>
    /// State of an authorized TEF transaction until it is confirmed or reversed.
    /// </summary>
    public enum TefTransactionStatus
    {
        Pending = 0,
        Confirmed = 1,
        ConfirmationFailed = 2,
        Reversed = 3,
        ReversalFailed = 4
    }
}
