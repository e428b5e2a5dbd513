using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Network facts that Mono does not give on Linux and macOS (UnicastIPAddressInformation.IPv4Mask
    /// is Windows-only there): read from the kernel's routing table, or from ifconfig.
    /// </summary>
    public static class IPInfoTools
    {
        /// <summary>
        /// The IPv4 subnet mask of the interface, e.g. "255.255.255.0"; null when it cannot be read.
        /// </summary>
        public static string GetIPv4Mask(string interfaceName)
        {
            try
            {
                if (File.Exists("/proc/net/route"))
                {
                    // Columns: Iface Destination Gateway Flags RefCnt Use Metric Mask ..., addresses
                    // in little-endian hex. The interface's own network is the route with no
                    // gateway and a destination other than the default.
                    foreach (string line in File.ReadAllLines("/proc/net/route").Skip(1))
                    {
                        string[] columns = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (columns.Length > 7 && columns[0] == interfaceName && columns[2] == "00000000" && columns[1] != "00000000")
                        {
                            return new IPAddress(BitConverter.GetBytes(Convert.ToUInt32(columns[7], 16))).ToString();
                        }
                    }
                    return null;
                }

                ProcessStartInfo info = new ProcessStartInfo("ifconfig", interfaceName) { RedirectStandardOutput = true, UseShellExecute = false };
                using (Process process = Process.Start(info))
                {
                    Match match = Regex.Match(process.StandardOutput.ReadToEnd(), @"netmask (0x[0-9a-fA-F]{8}|\d+\.\d+\.\d+\.\d+)");
                    process.WaitForExit();
                    if (!match.Success)
                        return null;
                    string mask = match.Groups[1].Value;
                    return mask.StartsWith("0x")
                        ? new IPAddress(Enumerable.Reverse(BitConverter.GetBytes(Convert.ToUInt32(mask.Substring(2), 16))).ToArray()).ToString()
                        : mask;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }
    }
}
