/*
 * Runs a UDP listener on port 8978 on its own thread and answers pairing and reconnect requests
 * from mobile devices. Each datagram is read as ASCII and handled only when it ends with "[EOM]".
 * A body starting with SMARTRECON is a reconnect request, looked up by its token. Any other body
 * is a pairing request, matched first against this terminal's free credentials (online) and then
 * against the helper's offline code. On success the sender gets a JSON DeviceConfiguration
 * followed by "[EOM]" and an event is raised on the listener thread. The socket, thread and run
 * flag are static, so any instance can stop a listener that another instance started.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;

namespace RalnoRa.Business.DeviceAuth
{
    public class DeviceAuthenticationManager
    {
        /// <summary>
        /// Static so a fresh instance, such as the one CheckIfServerShouldStop creates, can close
        /// the socket another instance opened. Stop sets it back to null.
        /// </summary>
        private static UdpClient broadcastServer = null;
        /// <summary>
        /// Set once at start from ServerShouldBeRunning. When it is false the loop body never runs
        /// and the finally block stops the listener straight away.
        /// </summary>
        private static bool keepRunning = false;
        private static Thread broadcastServerThread;
        private static string localIP = "";

        /// <summary>
        /// Raised on the listener thread only after the configuration reply has been sent, on both
        /// the online and the offline pairing paths.
        /// </summary>
        public delegate void ValidAuthenticationReceivedHandler(DeviceAuthenticationManager dam, DeviceAuthentication auth);
        public event ValidAuthenticationReceivedHandler ValidAuthenticationReceived;

        /// <summary>
        /// Raised on the listener thread after the reconnect reply has been sent.
        /// </summary>
        public delegate void SmartReconnectRequestHandler(DeviceAuthenticationManager dam, DeviceAuthentication auth);
        public event SmartReconnectRequestHandler SmartReconnectRequestReceived;

        /// <summary>
        /// Set to true only by the offline pairing path and never reset in this class.
        /// </summary>
        public bool AuthenticatedOffline { get; set; }

        public DeviceAuthenticationManager()
        {
        }

        /// <summary>
        /// Removes only the stored device authentication for this device, application and
        /// credential. The credential record itself is not touched here.
        /// </summary>
        public void RevokeDeviceAuthentication(string deviceId, int applicationId, string credentialId)
        {
            DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider(Data.DbContexts.NetworkSync);
            provider.Delete(deviceId, applicationId, credentialId);
        }

        /// <summary>
        /// Re-reads the unexpired free credentials from the database on every request and returns
        /// the first whose Authorization equals the code exactly, case included, or null.
        /// </summary>
        private TorveVoCredentials MatchAuthorizationCode(string authCode)
        {
            foreach (TorveVoCredentials credentials in DeviceAuthenticationHelper.GetFreeCredentialsForCurrentTerminal())
            {
                if (authCode == credentials.Authorization)
                {
                    return credentials;
                }
            }
            return null;
        }

        /// <summary>
        /// The broadcast request read as T, or null when it is not valid JSON of that shape.
        /// </summary>
        private static T ReadRequest<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                // Callers skip the packet with continue, so a malformed request gets no reply.
                return null;
            }
        }

        public static bool IsSmartConnectListeningForConnections()
        {
            // Reflects the flag, not whether the socket is open: it is true from the start of
            // StartListening, before the port is bound, until Stop runs.
            return keepRunning;
        }

        private void StartListening()
        {
            SmartConnectManager smartConnectManager = new SmartConnectManager();
            keepRunning = DeviceAuthenticationHelper.ServerShouldBeRunning;
            try
            {
                // Binds port 8978. If the bind throws a SocketException, the outer catch logs it
                // and the finally block stops the listener.
                broadcastServer = new UdpClient(8978);

                // Each Receive overwrites this with the sender's address, so every Send below
                // replies to the device whose packet was just read.
                var groupEP = new IPEndPoint(IPAddress.Any, 8978);

                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration)
                {
                    localIP = NetworkSyncUtils.GetIPAddressFromConfig();
                }
                else
                {
                    localIP = NetworkSyncUtils.GetRealLocalIPV4();
                }

                // The loop ends only when keepRunning is false at the top of a pass, or when
                // Receive throws because Stop closed the socket.
                while (keepRunning)
                {
                    byte[] data = new byte[0];
                    try
                    {
                        // Blocks until a datagram arrives. Closing the socket from Stop makes this
                        // throw a SocketException, which the outer catch handles.
                        data = broadcastServer.Receive(ref groupEP);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    // ASCII decoding turns bytes above 127 into '?', so requests must be plain
                    // ASCII JSON.
                    string request = Encoding.ASCII.GetString(data, 0, data.Length);

                    // Each datagram must carry a whole message. Anything without the trailing
                    // marker is dropped without a reply.
                    if (request.EndsWith("[EOM]"))
                    {
                        // Replace removes every occurrence of the marker, not just the final one:
                        // "SMARTRECON{...}[EOM]" becomes "SMARTRECON{...}".
                        string requestWithoutEOM = request.Replace("[EOM]", "");
                        if (requestWithoutEOM.StartsWith("SMARTRECON"))
                        {
                            // This also strips every occurrence of the prefix, leaving only the
                            // JSON body.
                            requestWithoutEOM = requestWithoutEOM.Replace("SMARTRECON", "");
                            SmartReconnect smartReconnectObject = ReadRequest<SmartReconnect>(requestWithoutEOM);
                            if (smartReconnectObject == null)
                            {
                                continue;
                            }
                            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedSmartReconnectObject, JsonConvert.SerializeObject(smartReconnectObject));
                            DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider(Data.DbContexts.NetworkSync);

                            // An unknown token gets no reply at all.
                            DeviceAuthentication deviceAuthentication = provider.Get(smartReconnectObject.Token);
                            if (deviceAuthentication != null)
                            {
                                // The resync flag is cleared before replying, so NeedsResync, and
                                // with it ServerShouldBeRunning, can turn false once all devices
                                // have reconnected.
                                provider.SetResynced(smartReconnectObject.Token);
                                string recipient = JsonConvert.SerializeObject(GenerateDeviceConfiguration(deviceAuthentication)) + "[EOM]";
                                byte[] deviceConfiguration = Encoding.ASCII.GetBytes(recipient);

                                broadcastServer.Send(deviceConfiguration, deviceConfiguration.Length, groupEP);

                                if (SmartReconnectRequestReceived != null)
                                {
                                    SmartReconnectRequestReceived(this, deviceAuthentication);
                                }
                            }
                        }
                        else
                        {
                            // Any message without the SMARTRECON prefix is treated as a pairing
                            // request.
                            DeviceAuthenticationRequest requestObject = ReadRequest<DeviceAuthenticationRequest>(requestWithoutEOM);
                            if (requestObject == null)
                            {
                                continue;
                            }

                            // The offline code is checked only when no unexpired free credential
                            // matches the code the device sent.
                            TorveVoCredentials credentials = MatchAuthorizationCode(requestObject.AuthorizationCode);
                            if (credentials != null)
                            {
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOnlineDeviceAuthenticationRequest, JsonConvert.SerializeObject(new { requestObject.DeviceId, requestObject.ApplicationId, requestObject.Alias }));
                                // The token is derived from the device's own code. See
                                // GenerateToken for how it is built.
                                string generatedToken = GenerateToken(requestObject.DeviceId, requestObject.ApplicationId, requestObject.AuthorizationCode);
                                DeviceAuthentication deviceAuthentication = new DeviceAuthentication()
                                {
                                    ApplicationId = requestObject.ApplicationId,
                                    DeviceId = requestObject.DeviceId,
                                    Token = generatedToken,
                                    Alias = requestObject.Alias,
                                    Terminal = credentials.Terminal,
                                    CredentialId = credentials.CredentialId
                                };

                                // The credential is marked active and bound to the device before
                                // the remote update, so the service receives it already paired.
                                credentials.Active = true;
                                credentials.Device = deviceAuthentication;

                                TorveVoServiceManager manager = TorveVoServiceManager.CreateNew();
                                // The remote update must succeed before the local save. If the
                                // local save then fails, the remote change is undone by sending
                                // the credential again unbound and inactive, and the device gets
                                // no reply.
                                if (manager.UpdateCredentials(credentials))
                                {
                                    Data.TorveVoCredentialsProvider cp = new Data.TorveVoCredentialsProvider(Data.DbContexts.NetworkSync);
                                    if (!cp.Save(credentials, false))
                                    {
                                        credentials.Active = false;
                                        credentials.Device = null;
                                        manager.UpdateCredentials(credentials);
                                    }
                                    else
                                    {

                                        string recipient = JsonConvert.SerializeObject(GenerateDeviceConfiguration(deviceAuthentication)) + "[EOM]";
                                        byte[] deviceConfiguration = Encoding.ASCII.GetBytes(recipient);

                                        broadcastServer.Send(deviceConfiguration, deviceConfiguration.Length, groupEP);

                                        if (ValidAuthenticationReceived != null)
                                        {
                                            ValidAuthenticationReceived(this, deviceAuthentication);
                                        }
                                    }
                                }
                                else
                                {
                                    // On a failed remote update the device receives the error code
                                    // followed by the marker. Only the in-memory object is marked
                                    // inactive; nothing is saved.
                                    string error = MobileException.TORVEVO_CONNECTION_UNAVAILABLE + "[EOM]";
                                    byte[] serverError = Encoding.ASCII.GetBytes(error);
                                    broadcastServer.Send(serverError, serverError.Length, groupEP);
                                    credentials.Active = false;
                                }
                            }
                            else if (DeviceAuthenticationHelper.MatchOfflineCode(requestObject.AuthorizationCode))
                            {
                                // Reached when the sent code matches the offline code derived from
                                // the authorization code the helper currently holds.
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOfflineDeviceAuthenticationRequest, JsonConvert.SerializeObject(new { requestObject.DeviceId, requestObject.ApplicationId, requestObject.Alias }));
                                string authCode = DeviceAuthenticationHelper.GetCurrentAuthCode();
                                // The token here is built from the stored authorization code, not
                                // from the offline code the device sent.
                                string generatedToken = GenerateToken(requestObject.DeviceId, requestObject.ApplicationId, authCode);
                                // MaxValue keeps this locally created credential from ever failing
                                // the expiration filter in GetFreeCredentialsForCurrentTerminal.
                                DateTime expirationDate = DateTime.MaxValue;

                                // A new credential is created on this terminal with a fresh GUID.
                                // Authorization holds the stored code and Password holds the
                                // offline code the device typed.
                                TorveVoCredentials torveVoCredentials = new TorveVoCredentials()
                                {
                                    Active = true,
                                    Authorization = authCode,
                                    CredentialId = Guid.NewGuid().ToString(),
                                    ExpirationDate = Utils.Extensions.ToUnix(default(DateTime), expirationDate),
                                    Password = requestObject.AuthorizationCode,
                                    Terminal = IniFile.Terminal,
                                    Type = (SmartConnectionType)requestObject.ApplicationId,
                                    Username = SolroMex.Number,
                                };

                                DeviceAuthentication deviceAuthentication = new DeviceAuthentication()
                                {
                                    ApplicationId = requestObject.ApplicationId,
                                    DeviceId = requestObject.DeviceId,
                                    Token = generatedToken,
                                    Alias = requestObject.Alias,
                                    Terminal = IniFile.Terminal,
                                    CredentialId = torveVoCredentials.CredentialId
                                };
                                torveVoCredentials.Device = deviceAuthentication;

                                // The reply goes out before anything is saved, so the device is
                                // configured even if the saves that follow fail.
                                string recipient = JsonConvert.SerializeObject(GenerateDeviceConfiguration(deviceAuthentication)) + "[EOM]";

                                byte[] deviceConfiguration = Encoding.ASCII.GetBytes(recipient);
                                broadcastServer.Send(deviceConfiguration, deviceConfiguration.Length, groupEP);

                                // Both calls clear the stored code and end the waiting state, so
                                // later requests are no longer compared against this code.
                                DeviceAuthenticationHelper.SetWaitingForDevice(false);
                                DeviceAuthenticationHelper.SetCurrentAuthCodeAs(null);

                                AuthenticatedOffline = true;

                                // Unlike the online path, the save result is not checked here.
                                Data.TorveVoCredentialsProvider cr = new Data.TorveVoCredentialsProvider(Data.DbContexts.NetworkSync);
                                cr.Save(torveVoCredentials, true);
                                Data.TorveVoMobileDevicePrintJobProvider printerProvider = new Data.TorveVoMobileDevicePrintJobProvider(Data.DbContexts.NetworkSync);
                                printerProvider.Update(torveVoCredentials.CredentialId, true, torveVoCredentials.Device, torveVoCredentials.Type);

                                if (ValidAuthenticationReceived != null)
                                {
                                    ValidAuthenticationReceived(this, deviceAuthentication);
                                }
                                // The remote service is told about the new credential only when an
                                // internet connection is found. Any exception is swallowed, so the
                                // local pairing stands either way.
                                try
                                {
                                    if (NetworkUtils.CheckForInternetConnection(true))
                                    {
                                        TorveVoServiceManager.CreateNew().AddCredentials(torveVoCredentials);
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }

            catch (SocketException socex)
            {
                if (!socex.Message.Contains("WSACancelBlockingCall")) //WSACancelBlockingCall is raised when the socket gets forced to close. This is a normal operation and should not be logged (it happens when need to force stop the server). Else, we should log the error
                {
                    Log.Write("BroadcastSocketError: " + socex.SocketErrorCode.ToString());
                    Log.Write(socex);
                }
            }
            catch (ThreadAbortException)
            {
                return; //Don't log thread aborted messages (Happens when force quit the service)
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                // The finally block runs on every exit path, including a normal end of the loop,
                // so the flag is always cleared and the socket closed.
                StopListeningForAuthenticationRequests();
            }
        }

        public void ListenForAuthenticationRequests()
        {
            // Starts StartListening on a new thread and returns at once. The static field is
            // overwritten on every call.
            broadcastServerThread = new Thread(() =>
            {
                StartListening();
            });
            broadcastServerThread.Start();
        }

        public void StopListeningForAuthenticationRequests()
        {
            // The flag is cleared first so the loop will not start another pass. Closing the
            // socket unblocks a pending Receive. The thread is aborted only when a socket exists.
            keepRunning = false;
            if (broadcastServer != null)
            {
                broadcastServer.Close();
                broadcastServer = null;
                broadcastServerThread.Abort();
            }
        }

        private DeviceConfiguration GenerateDeviceConfiguration(DeviceAuthentication deviceAuth)
        {
            int portToListen;
            // Application id 1 gets the configured orders port; every other id gets the
            // network-sync connection port.
            if (deviceAuth.ApplicationId == 1)
            {
                portToListen = GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultXDOrdersPort;
            }
            else
            {
                portToListen = NetworkSyncUtils.Connection.PortToListen;
            }
            DeviceConfiguration configuration = new DeviceConfiguration()
            {
                Token = deviceAuth.Token,
                Terminal = IniFile.Terminal,
                Licence = SolroMex.Number,
                CredentialId = deviceAuth.CredentialId
            };

            // The server IP is chosen the same way as in StartListening: the configured address
            // when advanced network configuration is on, otherwise the detected local IPv4
            // address.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration)
            {
                configuration.ServerIP = NetworkSyncUtils.GetIPAddressFromConfig();
            }
            else
            {
                configuration.ServerIP = NetworkSyncUtils.GetRealLocalIPV4(true);
            }
            configuration.Port = portToListen;

            return configuration;
        }

        private string GenerateToken(string deviceId, int applicationId, string authorizationCode)
        {
            // Uses the code's characters at positions 0, 2 and 4, so the code must be at least
            // five characters long or Substring throws. For example, code "ABCDE", device "dev"
            // and application 2 give the SHA1 hash of "AdevC2E".
            return Utils.Hash.GetHash($"{authorizationCode.Substring(0, 1)}{deviceId}{authorizationCode.Substring(2, 1)}{applicationId}{authorizationCode.Substring(4, 1)}", Utils.Hash.HashType.SHA1);
        }

        /// <summary>
        /// Returns true for any token that has a stored authentication. When that device is flagged
        /// for resync, the flag is logged, cleared and saved, which can let the listener stop on
        /// its next check.
        /// </summary>
        public bool MatchToken(string token)
        {
            DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider(Data.DbContexts.NetworkSync);
            DeviceAuthentication deviceAuthentication = provider.Get(token);
            if (deviceAuthentication == null)
            {
                return false;
            }
            else
            {
                if (deviceAuthentication.NeedsResync)
                {
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOfflineDeviceAuthenticationRequest, JsonConvert.SerializeObject(new { deviceAuthentication.DeviceId, deviceAuthentication.ApplicationId, deviceAuthentication.Alias, deviceAuthentication.Terminal, deviceAuthentication.CredentialId }));
                    deviceAuthentication.NeedsResync = false;
                    provider.Save(deviceAuthentication, false);
                }
                return true;
            }
        }
    }
}
