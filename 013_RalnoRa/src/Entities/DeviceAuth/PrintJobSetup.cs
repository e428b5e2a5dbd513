namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// What a mobile device's print job does with the printers configured for the document:
    /// nothing, replace them, or print on the device as well.
    /// </summary>
    public enum PrintJobSetup
    {
        None = 0,
        Redirect = 1,
        Duplicate = 2
    }
}
