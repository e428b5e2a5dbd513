namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Cash drawer drivers, by the position stored in the terminal's DrawerDriver setting.
    /// </summary>
    public enum DrawersDrivers
    {
        PinPad,
        Star_1,
        Star_2,
        Epson_1,
        Epson_2,
        Epson_3,
        Epson_4,
        Epson_5,
        Epson_6,
        Pipe,
        Pipe_O50,
        EGEsc,
        Star_3,
        MG43,
        Plat_1,
        Ithaca_1,
        Ithaca_2,
        Ithaca_3,
        Ithaca_4,
        Ithaca_5,
        Star_5,
        Star_6,
        Star_7,
        PPipe_1,
        PPipe_2,
        PPipe_3
    }
}
