namespace RalnoRa.PosDevices
{
    /// <summary>Customer display drivers that need their own handling (a terminal's DisplayDriver number).</summary>
    public enum DisplayDrivers
    {
        None = 0,
        ToshibaPoleEspecial = 29,
        DSP512 = 36,
        /// <summary>The display of an Epson fiscal printer, driven through the printer.</summary>
        EpsonFiscalITDisplay = 40,
        EscPos = 41
    }
}
