using System;
using System.Management;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Facts of the machine the program runs on.
    /// </summary>
    public static class SystemUtils
    {
        /// <summary>
        /// The serial number of the motherboard, as Windows reports it (WMI Win32_BaseBoard); empty
        /// where it cannot be read.
        /// </summary>
        public static string GetBoardSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject board in searcher.Get())
                    {
                        object serial = board["SerialNumber"];
                        if (serial != null) return serial.ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return string.Empty;
        }
    }
}
