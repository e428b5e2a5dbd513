namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Which copy of a card terminal receipt.
    /// </summary>
    public enum TPAReceiptType
    {
        Merchant,
        Customer
    }
}
