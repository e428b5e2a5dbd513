namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// State of a QR code (Pix) payment, stored as a number in pixtransactions.Status.
    /// </summary>
    public enum StatusQrCodePaymentTransaction
    {
        Created = 0,
        Paid = 1,
        Failed = 2,
        Expired = 3,
        Canceled = 4,
        Waiting = Created,
        Cancel = Canceled,
        TransactionPaid = Paid,
        TransactionError = Failed,
        Cancelled = Canceled
    }
}
