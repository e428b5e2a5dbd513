using System;
using System.IO;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Scanners reached through Windows Image Acquisition: there are none where WIA is not
    /// available (any system other than Windows).
    /// </summary>
    public static class WIAScanner
    {
        public static bool HaveScanners()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && HasWiaService();
        }

        private static bool HasWiaService()
        {
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            return !string.IsNullOrEmpty(system) && File.Exists(Path.Combine(system, "wiaaut.dll"));
        }
    }
}
