using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Reachability and time from the network. The host probed for a connection
    /// (IniFile.InternetCheckAddress, host:port) and the time server (IniFile.NetworkTimeServer,
    /// SNTP on port 123) are settings; both point at this machine unless the ini file says otherwise.
    /// </summary>
    public static class NetworkUtils
    {
        private const int TimeoutMilliseconds = 3000;

        /// <summary>
        /// True when a network is up and the probe host accepts a connection.
        /// </summary>
        public static bool CheckForInternetConnection(bool logFailure = false)
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable()) throw new WebException("No network available.");
                string address = string.IsNullOrWhiteSpace(IniFile.InternetCheckAddress) ? "127.0.0.1:80" : IniFile.InternetCheckAddress.Trim();
                int colon = address.LastIndexOf(':');
                string host = colon > 0 ? address.Substring(0, colon) : address;
                int port = colon > 0 ? int.Parse(address.Substring(colon + 1)) : 80;
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult connect = client.BeginConnect(host, port, null, null);
                    if (!connect.AsyncWaitHandle.WaitOne(TimeoutMilliseconds) || !client.Connected) throw new WebException("No answer from " + address);
                    client.EndConnect(connect);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (logFailure) Log.Write("No internet connection: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The UTC time of the time server, as local time; throws when the server does not answer.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            string server = string.IsNullOrWhiteSpace(IniFile.NetworkTimeServer) ? "127.0.0.1" : IniFile.NetworkTimeServer.Trim();
            byte[] data = new byte[48];
            data[0] = 0x1B; // client request, version 3
            IPAddress[] addresses = Dns.GetHostAddresses(server);
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.ReceiveTimeout = TimeoutMilliseconds;
                socket.Connect(new IPEndPoint(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0], 123));
                socket.Send(data);
                if (socket.Receive(data) < 48) throw new WebException("Short answer from the time server.");
            }
            ulong seconds = ((ulong)data[40] << 24) | ((ulong)data[41] << 16) | ((ulong)data[42] << 8) | data[43];
            ulong fraction = ((ulong)data[44] << 24) | ((ulong)data[45] << 16) | ((ulong)data[46] << 8) | data[47];
            ulong milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>The time server's time in UTC; throws when the server does not answer.</summary>
        public static DateTime GetUtcNetworkTime()
        {
            return GetNetworkTime().ToUniversalTime();
        }

        /// <summary>
        /// The hardware address of the first working network interface that is not a loopback;
        /// PhysicalAddress.None when there is none.
        /// </summary>
        public static PhysicalAddress GetMACAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || nic.OperationalStatus != OperationalStatus.Up) continue;
                PhysicalAddress address = nic.GetPhysicalAddress();
                if (address != null && address.GetAddressBytes().Length > 0) return address;
            }
            return PhysicalAddress.None;
        }
    }
}
