using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Entities;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace RalnoRa.Utils
{		
	public class NetworkSyncUtils
	{		
        /// <summary>
        /// Locks the pool.
        /// </summary>
        private static readonly object ListLock = new object();

        #region Thread pool list

        /// <summary>
        /// Gets or sets the thread list.
        /// </summary>
        /// <value>The thread list.</value>
        public static List<Thread> threadList = new List<Thread>();

        #endregion

        #region Client Pool list

        /// <summary>
        /// Client list.
        /// </summary>
        public static List<TcpClient> clientList = new List<TcpClient>();

        #endregion

        #region Stream Pool list

        /// <summary>
        /// Network stream list.
        /// </summary>
        public static List<NetworkStream> streamList = new List<NetworkStream>();

        #endregion

        /// <summary>
        /// Self identifier used in sync messages.
        /// </summary>
        private static ServerIdentifier selfIdentifier = null;

        /// <summary>
        /// Lan IP address.
        /// </summary>
        private static string lanIp = null;

        /// <summary>
        /// Gets an IP address from the configuration.
        /// </summary>
        /// <returns>IP addres</returns>
        public static string GetIPAddressFromConfig()
        {
            System.Net.IPAddress gatewayIp;
            if (!IPAddress.TryParse(GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultNetworkIP, out gatewayIp))
            {
                gatewayIp = IPAddress.Parse("192.168.1.1");
            }
            var gateway = gatewayIp.ToString().Substring(0, gatewayIp.ToString().LastIndexOf('.'));
            IPHostEntry host;
            string localIP = "";

            try
            {
                host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    localIP = ip.ToString();
                    if (ip.AddressFamily == AddressFamily.InterNetwork && localIP.StartsWith(gateway))
                    {
                        break;
                    }
                    else
                    {
                        localIP = "127.0.0.1";
                    }
                }
            }
            catch (Exception ex)
            {
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.FailedToResolveDns, ex.Message);
                localIP = "127.0.0.1";
            }

            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.UsingIpFromConfig, localIP);
            return localIP;
        }

		/// <summary>
		/// Gets the local IP address.
		/// </summary>
		/// <returns>IP address.</returns>
        public static string GetRealLocalIPV4(bool forceUpdate = false)
        {
            IPAddress test = null;

            #region Check cahce
            if (lanIp != null && IPAddress.TryParse(lanIp, out test) && !forceUpdate)
            {
                return lanIp;
            }
            #endregion

            string localIP = "127.0.0.1";

            try
            {
                #region Try using a connected socket.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.SendTimeout = 5000; // Set a five second timeout in milliseconds for sending data on the Socket.
                    socket.ReceiveTimeout = 5000; // Set a five second timeout in milliseconds for receiving data on the Socket.
                    // The route to the probe host (IniFile.InternetCheckAddress, host:port) gives the LAN address.
                    string[] probe = (IniFile.InternetCheckAddress ?? "127.0.0.1:80").Split(':');
                    socket.Connect(probe[0], probe.Length > 1 ? int.Parse(probe[1]) : 80);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    localIP = endPoint.Address.ToString();
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.UsingIpFromNetworkSearch, localIP);
                }
                #endregion
            }
            catch (Exception ex)
            {
                localIP = "";
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.FailedToFindIpUsingNetworkSearch, ex.Message);
            }

            if (localIP == "")
            {
                try
                {
                    #region try using network interfaces and network list.
                    IPHostEntry host;

                    host = Dns.GetHostEntry(Dns.GetHostName());
                    foreach (IPAddress ip in host.AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIP = ip.ToString();
                            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.UsingIpFromNetworkInterfacesList, localIP);
                            break;
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.FailedToFindIpUsingNetworkInterface, ex.Message);
                    localIP = "127.0.0.1";
                    Log.Write(ex);
                }
            }

            lanIp = localIP;
            return localIP;
        }

        /// <summary>
        /// Gets one IP address subnet mask.
        /// </summary>
        /// <returns>IP address subnet mask.</returns>
        /// <param name="address">IP address.</param>
        public static string GetRealSubnetMaskIPV4(string address)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            IPAddress realAddress = IPAddress.Parse(address);

            foreach (NetworkInterface network in adapters)
            {
                var props = network.GetIPProperties();
                var uniCasts = props.UnicastAddresses;
                foreach (var uniCast in uniCasts)
                {
                    if (uniCast.Address.Equals(realAddress))
                    {
                        if (Platform.IsX11 || Platform.IsMac)
                        {
                            var mask = IPInfoTools.GetIPv4Mask(network.Name);
                            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.CalculatedSubnetMaskFromAddress, mask);
                            return mask;
                        }
                        else
                        {
                            var mask = uniCast.IPv4Mask.ToString();
                            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.CalculatedSubnetMaskFromAddress, mask);
                            return mask;
                        }
                    }
                }
            }
            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.FailedToFindSubnetMask, address);

            return null;
        }

		/// <summary>
		/// Gets a broadcast IP address based on a given IP and subnet mask.
		/// </summary>
		/// <returns>IP address for broadcast.</returns>
		/// <param name="ip">IP address.</param>
		/// <param name="subnet">Subnet mask.</param>
		public static string GetRealBroadcastIPV4(string ip, string subnet)
		{
            if (string.IsNullOrEmpty(subnet))
            {
                subnet = "255.255.255.0";
            }

			string[] ipOctets = ip.Split('.');
			string[] subOctets = subnet.Split('.');					
			List <string> broadCastIpOctets = new List<string>();
			for (int i = 0; i < 4; i++)
			{
				int currentBroadCastOctet = int.Parse(ipOctets[i]) | (int.Parse(subOctets[i]) ^ 255);
				broadCastIpOctets.Add(currentBroadCastOctet.ToString());
			}
			var result = broadCastIpOctets[0] + "." + broadCastIpOctets[1] + "." + broadCastIpOctets[2] + "." + broadCastIpOctets[3];
            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.CalculatedBroadcastIPFromSubnet, result);
			return result;
		}

        /// <summary>
        /// Gets a list of subnets form the system network interfaces.
        /// </summary>
        /// <returns>List of subnets.</returns>
        public static List<string> GetNetworkIPList()
        {
            List<string> listIPs = new List<string>();
            try
            {
                IPHostEntry host;
                string localIP = "";

                host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    localIP = ip.ToString();
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        System.Console.WriteLine("GetNetworkIPList:" + localIP.ToString());
                        string intranetIP = localIP.ToString().Substring(0, localIP.ToString().LastIndexOf('.'));
                        intranetIP += ".0";
                        listIPs.Add(intranetIP);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }

            if (listIPs.Count <= 0)
            {
                listIPs.Add("192.168.1.0");
            }

            return listIPs;
        }

		/// <summary>
		/// Gets all possible POS server computers.
		/// </summary>
		/// <returns>The available server list.</returns>
		public static ObservableCollection<ServerIdentifier> GetAllPossibleServers()
		{
			var result = new ObservableCollection<ServerIdentifier>();
			var local = "127.0.0.1";
			if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration) 
			{	
				local = NetworkSyncUtils.GetIPAddressFromConfig();
			}
			else 
			{
				local = NetworkSyncUtils.GetRealLocalIPV4();
			}
			var segment = local.Substring(0, local.LastIndexOf("."));
			for (int i = 2; i < 254; i++)
			{
				var currentTry = string.Format ("{0}.{1}", segment, i);
                if (currentTry != local)
                {
                    var ident = new ServerIdentifier();
                    ident.IP = currentTry;
                    result.Add(ident);
                }
			}
			return result;
		}
		
		#region Thread pool list

		/// <summary>
		/// Gets the thread list.
		/// </summary>
		/// <returns>The thread list.</returns>
		public static List<Thread> GetThreadList()
		{
			return threadList;
		}

		#endregion

		#region Client list

		/// <summary>
		/// Gets the client list.
		/// </summary>
		/// <returns>The client list.</returns>
		public static List<TcpClient> GetClientList()
		{
			return clientList;
		}

		#endregion
		
		#region Stream list

		/// <summary>
		/// Gets the stream list.
		/// </summary>
		/// <returns>The stream list.</returns>
		public static List<NetworkStream> GetStreamList()
		{
			return streamList;
		}

		#endregion

        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        /// <returns>The message type.</returns>
        /// <param name="msg">The message as string.</param>
        public static Type GetMessageType(string msg)
        {
            string messageType = "";
            msg = msg.Replace("[EOM]", "");
            var lineParameter = NetworkMessageUtils.GetMessageParameters(msg);

            for (int currentParameter = 0; currentParameter < lineParameter.Length; currentParameter++)
            {
                string[] keyValuePair;

                try
                {
                    keyValuePair = NetworkMessageUtils.GetMessageKeyValue(lineParameter[currentParameter]);
                }
                catch
                {
                    continue;
                }
                
                var key = keyValuePair[0];
                if (key == "MESSAGETYPE")
                {
                    messageType = keyValuePair[1];
                }
            }

            if (messageType == "")
            {
                return typeof(object);
            }
            
            return Type.GetType (messageType);
        }

        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <returns>The message identifier.</returns>
        /// <param name="msg">The message.</param>
        public static Guid GetMessageId(string msg)
        {
            string messageType = "";
            msg = msg.Replace("[EOM]", "");
            var lineParameter = NetworkMessageUtils.GetMessageParameters(msg);

            for (int currentParameter = 0; currentParameter < lineParameter.Length; currentParameter++)
            {
                string[] keyValuePair;

                try
                {
                    keyValuePair = NetworkMessageUtils.GetMessageKeyValue(lineParameter[currentParameter]);
                }
                catch
                {
                    continue;
                }

                var key = keyValuePair[0];
                if (key == "MESSAGEID")
                {
                    messageType = keyValuePair[1];
                }
            }

            if (messageType == "")
            {
                return Guid.Empty;
            }

            return Guid.Parse(messageType);
        }

		/// <summary>
		/// The terminal names itself the same way whether it sends a request (client) or answers
		/// one (server).
		/// </summary>
		public static ServerIdentifier MakeSelfIdentifier(bool isClient)
		{
			return MakeSelfIdentifier();
		}

		/// <summary>
		/// Make serverIdentifier for the current server.
		/// </summary>
		/// <returns>The serverIdentifier for the current server.</returns>
		public static ServerIdentifier MakeSelfIdentifier()
		{
			if (selfIdentifier == null)
			{
				ServerIdentifier si = new ServerIdentifier();
				string ipFromLan = "127.0.0.1";
				if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration) 
				{	
					ipFromLan = NetworkSyncUtils.GetIPAddressFromConfig();
				}
				else 
				{
					ipFromLan = NetworkSyncUtils.GetRealLocalIPV4();
				}
				si.IP = ipFromLan;
				si.LicenseIdentification = SolroMex.Number;
				si.LicenseVAT = SolroMex.ClientVat;
				si.TerminalId = IniFile.Terminal;
				si.DatabaseName = IniFile.DbName;
				si.DatabaseServer = IniFile.DbServer;
				si.UserId = GlobalVars.GlobalEmployeeNumber;
				if ((int)SolroMex.XDProgramLine == 999999999)
				{
					si.DeviceType = "BackOffice";
				}
				else
				{
					si.DeviceType = Enum.GetName(typeof(RalnoRa.License.XDProg), (int)SolroMex.XDProgram);
				}
				si.Pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.CreatedSelfIdentifierForMessageUse, JsonConvert.SerializeObject(si));
				selfIdentifier = si;
			}
			return selfIdentifier;
		}

        /// <summary>
        /// Verify if Identifier exists and return a boolean.
        /// </summary>
        /// <returns><c>true</c>, if server was validated, <c>false</c> otherwise.</returns>
        /// <param name="si">ServerIdentifier.</param>
        public static bool ValidateServer(MobileServerIdentifier si)
        {
            var auth = new RalnoRa.Data.DeviceAuth.DeviceAuthenticationProvider();
            bool isknown = auth.Get(si.Token) != null;

            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.MobileServerIdentifierFoundInDeviceConfigList, Convert.ToString(isknown));

            return isknown;
        }

        /// <summary>
        /// Verify if Identifier exists and return a boolean.
        /// </summary>
        /// <returns><c>true</c>, if server was validated, <c>false</c> otherwise.</returns>
        /// <param name="si">ServerIdentifier.</param>
        public static bool ValidateServer(ServerIdentifier si)
		{

            if (si.DeviceType == "Mobile")
            {
                return true;
            }

            string ipFromLan = "127.0.0.1";
			if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration) 
			{	
				ipFromLan = NetworkSyncUtils.GetIPAddressFromConfig();
			}
			else 
			{
				ipFromLan = NetworkSyncUtils.GetRealLocalIPV4();
			}

			if (si.IP != ipFromLan && si.DatabaseName.ToUpper() == IniFile.DbName.ToUpper () && 
			    si.TerminalId != IniFile.Terminal && si.DeviceType != Enum.GetName(typeof(RalnoRa.License.XDProg), (int)SolroMex.XDProgram) && si.Pid != System.Diagnostics.Process.GetCurrentProcess().Id)
			{
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ValidatedNewServerIdentifier, JsonConvert.SerializeObject(si));
				return true;
			}
            if (si.IP != ipFromLan && si.DatabaseName.ToUpper () == IniFile.DbName.ToUpper () && 
			    si.TerminalId != IniFile.Terminal && si.LicenseIdentification == SolroMex.Number && si.Pid != System.Diagnostics.Process.GetCurrentProcess().Id)
			{
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ValidatedNewServerIdentifier, JsonConvert.SerializeObject(si));
                return true;
			}

            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.FailedToValidateNewServerIdentifier, JsonConvert.SerializeObject(si));

			return false;
		}

        /// <summary>
        /// Determines whether an identifier is a terminal clone.
        /// </summary>
        /// <returns><c>true</c> if si is a terminal clone; otherwise, <c>false</c>.</returns>
        /// <param name="si">Identifier.</param>
        public static bool IsTerminalClone(ServerIdentifier si)
        {
            /* When a BackOffice Machine Restarts and there is no POS Machine in
             * the network as soon as it checks the list of servers it will think
             * that it is a POS terminal trying to connects to the BackOffice so
             * this is validated to make sure that we enter the loop to reconnect.
             */
            var selfIdentifier =  NetworkSyncUtils.MakeSelfIdentifier();
            if (si.DeviceType == "BackOffice" && si.IP.Equals (selfIdentifier.IP))
            {
                return false;
            }

			if (si.TerminalId == IniFile.Terminal && si.DatabaseName.ToUpper() == IniFile.DbName.ToUpper () && 
			    si.LicenseVAT == SolroMex.ClientVat && si.Pid != System.Diagnostics.Process.GetCurrentProcess().Id)
			{
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.NewTerminalCloneFound, JsonConvert.SerializeObject(si));
				return true;
			}
			return false;
		}

        /// <summary>
        /// Pings the list of servers in the network.
        /// </summary>
        /// <returns>A list of available servers.</returns>
        /// <param name="serverList">Server list.</param>
        public static string[] PingRange(ObservableCollection<ServerIdentifier> serverList)
        {
            var tasks = new List<Task<string>>();

            foreach (var si in serverList)
            {
                var pingIp = IPAddress.Parse(si.IP);
                var achieved = PingIPAsync(pingIp); 
                tasks.Add(achieved);
            }

            Task.WaitAll(tasks.ToArray());
            
            return tasks.Where(x => x.Result != "").Select(x => x.Result).ToArray();
        }

        /// <summary>
        /// Pings an IP Host asynchronously.
        /// </summary>
        /// <returns>Task with ping result.</returns>
        /// <param name="ip">Host Ip.</param>
        private static Task<string> PingIPAsync(System.Net.IPAddress ip) 
        {
            var tcs = new TaskCompletionSource<string>();
            Ping ping = new Ping();
            ping.PingCompleted += (object sender, PingCompletedEventArgs pingCompletedEventArgs) =>
            {
                if (pingCompletedEventArgs.Reply != null && pingCompletedEventArgs.Reply.Status == IPStatus.Success)
                {
                    tcs.SetResult(ip.ToString());   
                }
                else
                {
                    tcs.SetResult("");
                }
            };
            ping.SendAsync(ip, new object());
            return tcs.Task;
        }

		/// <summary>
		/// Check an available TCP port in the system.
		/// </summary>
		/// <returns><c>true</c>, if port is available, <c>false</c> otherwise.</returns>
        /// <param name="port">Port number to check.</param>
		public static bool CheckAvailableTcpPort(int port)
		{
            bool isAvailable = true;
            if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix)
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

                foreach (IPEndPoint endPoint in tcpConnInfoArray)
                {
                    if (endPoint.Port == port)
                    {
                        isAvailable = false;
                        break;
                    }
                }
            }

            if (isAvailable)
            {
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.SelectedTCPPortIsAvailable, Convert.ToString(port));
            }
            else
            {
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.SelectedTCPPortIsNotAvailable, Convert.ToString(port));
            }

            return isAvailable;
		}

        /// <summary>
        /// Check an available UDP port in the system.
        /// </summary>
        /// <returns><c>true</c>, if port is available, <c>false</c> otherwise.</returns>
        /// <param name="port">Port number to check.</param>
        public static bool CheckAvailableUdpPort(int port)
        {
            bool isAvailable = true;
            if (Environment.OSVersion.Platform != PlatformID.MacOSX && Environment.OSVersion.Platform != PlatformID.Unix)
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveUdpListeners();

                foreach (IPEndPoint endPoint in tcpConnInfoArray)
                {
                    if (endPoint.Port == port)
                    {
                        isAvailable = false;
                        break;
                    }
                }
            }

            if (isAvailable)
            {
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.SelectedUDPPortIsAvailable, Convert.ToString(port));
            }
            else
            {
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.SelectedUDPPortIsNotAvailable, Convert.ToString(port));
            }

            return isAvailable;
        }

        public static void SendReloadDataListMessage(Type objectType)
        {
            var syncType = (SyncType)GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType;
            ISyncClient client;

            if (syncType == SyncType.Database)
            {
                client = new DatabaseSyncClient();
            }
            else
            {
                client = new IPSyncClient();
            }

            var rblms = new ReloadDataListMessage();
            rblms.ObjectType = objectType;
            var msg = rblms.MakeDeliverable();
            client.SendMessage(msg);
        }

        public static class Connection
        {
            /// <summary>
            /// Servers attached to this manager.
            /// </summary>
            private static ObservableCollection<ServerIdentifier> _availableServers = new ObservableCollection<ServerIdentifier>();

            /// <summary>
            /// Gets or sets the ip address.
            /// </summary>
            /// <value>The ip to be connected.</value>
            public static string IPToConnect { get; set; }

            /// <summary>
            /// Gets the port to listen to.
            /// </summary>
            /// <value>The listening server port.</value>
            public static int PortToListen { get { return GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultNetworkPort; } }


            /// <summary>
            /// Gets the available server list.
            /// </summary>
            /// <value>The available server list.</value>
            public static ObservableCollection<ServerIdentifier> AvailableServers { get { return _availableServers; } }

            /// <summary>
            /// Gets the all server lists.
            /// </summary>
            /// <value>The all server lists.</value>
            public static ObservableCollection<ServerIdentifier> AllServers { get { return NetworkSyncUtils.GetAllPossibleServers(); } }

            /// <summary>
            /// Adds the listening server to the list.
            /// </summary>
            /// <param name="brm">AddMeResponseMessage.</param>
            public static void AddListeningServerFromAddMeResponseMessage(AddMeResponseMessage brm)
            {
                var sv = brm.Identifier;
                lock (ListLock)
                {
                    _availableServers.Add(sv);
                }
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.LogAddedServerToList, JsonConvert.SerializeObject(sv));
            }

            /// <summary>
            /// Adds the listening application from an AddMeMessage.
            /// </summary>
            /// <param name="brm">AddMeMessage.</param>
            public static void AddListeningServerFromAddMeMessage(AddMeMessage brm)
            {
                var sv = brm.Identifier;
                lock (ListLock)
                {
                    _availableServers.Add(sv);
                }
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.LogAddedServerToList, JsonConvert.SerializeObject(sv));
            }

            /// <summary>
            /// Adds the listening application from an AddMeKitchenMessage.
            /// </summary>
            /// <param name="brm">AddMeKitchenMessage.</param>
            public static void AddListeningServerFromAddMeKitchenMessage(AddMeKitchenMessage brm)
            {
                ServerIdentifier sv;
                lock (ListLock)
                {
                    foreach (var server in _availableServers)
                    {
                        if (server.IP == brm.Identifier.IP)
                        {
                            return;
                        }
                    }

                    sv = MobileServerIdentifier.ToIdentifier(brm.Identifier);
                    _availableServers.Add(sv);
                }
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.LogAddedServerToList, JsonConvert.SerializeObject(sv));
            }

            /// <summary>
            /// Adds the listening server to the list.
            /// </summary>
            /// <param name="listeningServerIpString">Listening server ip string.</param>
            public static void AddListeningServerFromIPString(string listeningServerIpString)
            {
                var sv = new ServerIdentifier();
                sv.IP = listeningServerIpString;
                lock (ListLock)
                {
                    _availableServers.Add(sv);
                }
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.LogAddedServerToList, JsonConvert.SerializeObject(sv));
            }

            /// <summary>
            /// Returns a copy of the available server list.
            /// </summary>
            /// <returns>List of ServerIdentifier.</returns>
            public static ObservableCollection<ServerIdentifier> GetCopyOfAvailableServerList()
            {
                ObservableCollection<ServerIdentifier> copyOfList;
                lock (ListLock)
                {
                    copyOfList = new ObservableCollection<ServerIdentifier>();
                    foreach (var server in AvailableServers)
                    {
                        copyOfList.Add(server);
                    }
                }
                return copyOfList;
            }

            /// <summary>
            /// A copy of the available servers registered under this licence identification.
            /// </summary>
            public static ObservableCollection<ServerIdentifier> GetCopyOfAvailableServerListForLicenseIdentification(string licenseIdentification)
            {
                var copyOfList = new ObservableCollection<ServerIdentifier>();
                foreach (var server in GetCopyOfAvailableServerList())
                {
                    if (server.LicenseIdentification == licenseIdentification)
                    {
                        copyOfList.Add(server);
                    }
                }
                return copyOfList;
            }

            /// <summary>
            /// Removes the listening server from the list.
            /// </summary>
            /// <param name="listeningServerIpString">Listening server ip string.</param>
            public static void RemoveListeningServerFromIPString(string listeningServerIpString)
            {
                var sv = new ServerIdentifier();
                sv.IP = listeningServerIpString;
                lock (ListLock)
                {
                    var item = _availableServers.FirstOrDefault(o => o.IP == sv.IP);
                    if (item != null)
                    {
                        _availableServers.Remove(item);
                        NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.LogRemovedServerFromList, JsonConvert.SerializeObject(item));
                    }
                }
            }
        }
    }
}
