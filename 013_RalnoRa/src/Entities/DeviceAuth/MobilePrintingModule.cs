namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// How a print job is sent to a mobile device: as the formatted printer script, as plain
    /// unformatted text, or rendered as an image. Numbered from zero in the order the settings
    /// screen lists them; None (not a device's choice) is a job that prints on the terminal's own
    /// printer.
    /// </summary>
    public enum MobilePrintingModule
    {
        None = -1,
        Formatted = 0,
        UnformattedPrinting = 1,
        ImagePrinting = 2
    }
}
