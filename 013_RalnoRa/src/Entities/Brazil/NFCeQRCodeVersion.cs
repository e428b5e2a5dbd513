namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Version of the NFC-e QR code link.
    /// </summary>
    public enum NFCeQRCodeVersion
    {
        Version2_00 = 2,
        Version3_00 = 3
    }
}
