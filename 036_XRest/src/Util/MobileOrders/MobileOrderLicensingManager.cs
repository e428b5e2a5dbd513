using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace XRest.Util.MobileOrders
{
    /// <summary>
    /// The handhelds (XD Orders) the licence lets work at once: as many as the licence's
    /// terminals. A device is known by the session token its messages carry and counts as active
    /// for a day after its last message; a new device is refused while that many others are active.
    /// </summary>
    internal static class MobileOrderLicensingManager
    {
        private static readonly TimeSpan ActiveFor = TimeSpan.FromHours(24);

        private static readonly Dictionary<string, DateTime> LastSeen = new Dictionary<string, DateTime>();

        public static int MaxActiveXDOrders
        {
            get { return SolroMex.MaxTerminalNumber; }
        }

        /// <summary>False when the message comes from a new device and the licensed number is in use.</summary>
        public static bool ValidateDevice(string message)
        {
            string token = null;
            foreach (string parameter in NetworkMessageUtils.GetMessageParameters(message))
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameter);
                }
                catch
                {
                    continue;
                }
                if (keyValue.Length >= 2 && keyValue[0] == "TOKEN")
                    token = keyValue[1];
            }
            if (string.IsNullOrEmpty(token))
                return true;

            lock (LastSeen)
            {
                DateTime now = DateTime.Now;
                foreach (string expired in LastSeen.Where(d => now - d.Value > ActiveFor).Select(d => d.Key).ToList())
                    LastSeen.Remove(expired);
                if (!LastSeen.ContainsKey(token) && LastSeen.Count >= MaxActiveXDOrders)
                    return false;
                LastSeen[token] = now;
                return true;
            }
        }
    }
}
