using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The cameras the photo screens can take pictures with: each video capture device by its
    /// index and name (on Linux the video4linux devices, /dev/videoN, named from sysfs).
    /// </summary>
    public static class CamerasSettings
    {
        public static List<KeyValuePair<int, string>> LoadCameras()
        {
            var cameras = new List<KeyValuePair<int, string>>();
            try
            {
                const string sysfs = "/sys/class/video4linux";
                if (Directory.Exists(sysfs))
                {
                    foreach (string device in Directory.GetDirectories(sysfs).OrderBy(x => x))
                    {
                        Match number = Regex.Match(Path.GetFileName(device), @"^video(\d+)$");
                        if (!number.Success)
                            continue;
                        string nameFile = Path.Combine(device, "name");
                        string name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : Path.GetFileName(device);
                        cameras.Add(new KeyValuePair<int, string>(int.Parse(number.Groups[1].Value), name));
                    }
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
            return cameras;
        }
    }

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
