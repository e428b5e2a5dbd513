using System;
using System.Collections.Generic;
using System.Management;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The cameras of this computer that a photo can be taken with: the photo buttons of the item, user and account
    /// screens are offered only when there is one, and the photo window opens the camera by its index.
    /// </summary>
    public static class CamerasSettings
    {
        /// <summary>
        /// The video devices Windows lists as cameras or imaging devices, in the order it lists them (the index a capture
        /// opens), each with its name. Empty when there is none or the list cannot be read (no WMI).
        /// </summary>
        public static List<KeyValuePair<int, string>> LoadCameras()
        {
            var cameras = new List<KeyValuePair<int, string>>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE PNPClass = 'Camera' OR PNPClass = 'Image'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        cameras.Add(new KeyValuePair<int, string>(cameras.Count, Convert.ToString(device["Name"])));
                    }
                }
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write("CamerasSettings.LoadCameras: " + e.Message);
                cameras.Clear();
            }
            return cameras;
        }
    }
}
