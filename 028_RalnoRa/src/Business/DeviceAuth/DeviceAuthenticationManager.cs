/*
 * Runs a UDP listener that pairs mobile devices with this terminal and hands them connection
 * settings. ListenForAuthenticationRequests starts a thread for StartListening, which reads
 * datagrams ending in [EOM] and treats each one as either a smart-reconnect request carrying a
 * stored token or an authentication request carrying an authorization code. A code that matches a
 * free credential is registered remotely and then saved locally, while a code that matches the
 * offline code from DeviceAuthenticationHelper creates a new local credential instead. Each
 * accepted request gets a JSON DeviceConfiguration reply to its sender and raises an event. The
 * socket, thread and run flag are static, so every instance shares one listener.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.DeviceAuth;
using RalnoRa.Devices.Helpers;
using RalnoRa.Entities;
using RalnoRa.Services.TorveVo;
using RalnoRa.Util.Helpers;
using RalnoRa.Utils;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities.DeviceAuth;

namespace RalnoRa.Business.DeviceAuth
{
    public class DeviceAuthenticationManager
    {
        /// <summary>
        /// Shared by every instance, and StopListeningForAuthenticationRequests aborts whichever
        /// thread was started last.
        /// </summary>
        private static Thread broadcastServerThread;

        public delegate void ValidAuthenticationReceivedHandler(DeviceAuthenticationManager dam, RalnoRa.Entities.DeviceAuth.DeviceAuthentication auth);

        public event ValidAuthenticationReceivedHandler ValidAuthenticationReceived;

        public delegate void SmartReconnectRequestHandler(DeviceAuthenticationManager dam, RalnoRa.Entities.DeviceAuth.DeviceAuthentication auth);

        public event SmartReconnectRequestHandler SmartReconnectRequestReceived;

        /// <summary>
        /// Static, so a stop call on any instance closes the one socket; null means no listener is
        /// open.
        /// </summary>
        private static UdpClient broadcastServer = null;

        /// <summary>
        /// Checked by the receive loop between datagrams and reported by
        /// IsSmartConnectListeningForConnections; the stop method clears it.
        /// </summary>
        private static bool keepRunning = false;

        private static String localIP = "";

        private DeviceAuthenticationProvider deviceAuthenticationProvider = null;
        /// <summary>
        /// Set to true after an offline-code pairing succeeds; this class never sets it back to
        /// false.
        /// </summary>
        public bool AuthenticatedOffline { get; set; }

        public DeviceAuthenticationManager()
        {
            deviceAuthenticationProvider = new DeviceAuthenticationProvider();
        }

        public void RevokeDeviceAuthentication(String deviceId, int applicationId, String credentialId)
        {
            deviceAuthenticationProvider.Delete(deviceId, applicationId, credentialId);
        }

        /// <summary>
        /// Returns the first unexpired free credential of this terminal whose Authorization equals
        /// the code exactly, with case counting, or null when none matches.
        /// </summary>
        private TorveVoCredentials MatchAuthorizationCode(String authCode)
        {
            var freeCredentialsForThisTerminal = DeviceAuthenticationHelper.GetFreeCredentialsForCurrentTerminal();

            foreach (var cred in freeCredentialsForThisTerminal)
            {
                if (authCode == cred.Authorization)
                {
                    return cred;
                }
            }
            return null;
        }

        public static bool IsSmartConnectListeningForConnections()
        {
            return keepRunning;
        }

        /// <summary>
        /// Used before writing to the network debug log. The object becomes a JObject and loses its
        /// top-level Token and AuthorizationCode properties, while nested properties with those
        /// names stay; a null value is written as the text null.
        /// </summary>
        private static String SerializeWithoutSecrets(object value)
        {
            if (value == null)
                return "null";

            JObject json = JObject.FromObject(value);
            json.Remove("Token");
            json.Remove("AuthorizationCode");

            return json.ToString(Formatting.None);
        }

        private void StartListening()
        {
            var scm = new SmartConnectManager();

            // Evaluated once at start. If nothing needs the listener, the loop body never runs and
            // the finally block closes the socket straight away.
            keepRunning = DeviceAuthenticationHelper.ServerShouldBeRunning;

            try
            {
                // Binds UDP port 8978 on all local addresses, and replies go out on this same
                // socket.
                broadcastServer = new UdpClient(8978);

                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 8978);

                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration)
                {
                    localIP = NetworkSyncUtils.GetIPAddressFromConfig();
                }
                else
                {
                    localIP = NetworkSyncUtils.GetRealLocalIPV4(false);
                }

                while (keepRunning)
                {
                    byte[] bytes = new byte[0];

                    try
                    {
                        // Blocks until a datagram arrives and overwrites ip with the sender's
                        // endpoint, which is where every reply below is sent. Closing the socket
                        // from the stop method ends this call with a SocketException, which the
                        // outer handler catches.
                        bytes = broadcastServer.Receive(ref ip);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }

                    // Datagrams are decoded as ASCII, and anything not ending in [EOM] is ignored
                    // while the loop waits for the next one.
                    String returnData = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);

                    if (returnData.EndsWith("[EOM]"))
                    {
                        // Replace removes every [EOM], not only the final one, before the payload
                        // is parsed.
                        String json = returnData.Replace("[EOM]", "");

                        if (json.StartsWith("SMARTRECON"))
                        {
                            // Example: SMARTRECON{"Token":"t1"}[EOM] leaves {"Token":"t1"} for
                            // deserialization. Malformed JSON is logged and the datagram is
                            // skipped.
                            json = json.Replace("SMARTRECON", "");
                            RalnoRa.Entities.SmartReconnect smartReconnect = null;
                            try
                            {
                                smartReconnect = JsonConvert.DeserializeObject<RalnoRa.Entities.SmartReconnect>(json);
                            }
                            catch (JsonException e)
                            {
                                Log.Write(e);
                            }

                            if (smartReconnect == null)
                                continue;

                            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedSmartReconnectObject, SerializeWithoutSecrets(smartReconnect));

                            // An unknown token gets no reply at all. A known token has its resync
                            // flag cleared before the configuration is sent back.
                            RalnoRa.Entities.DeviceAuth.DeviceAuthentication auth = deviceAuthenticationProvider.Get(smartReconnect.Token);

                            if (auth != null)
                            {
                                deviceAuthenticationProvider.SetResynced(smartReconnect.Token);

                                DeviceConfiguration config = GenerateDeviceConfiguration(auth);

                                String jsonConfig = JsonConvert.SerializeObject(config) + "[EOM]";

                                byte[] sendbytes = Encoding.ASCII.GetBytes(jsonConfig.ToCharArray());
                                broadcastServer.Send(sendbytes, sendbytes.Length, ip);

                                if (SmartReconnectRequestReceived != null)
                                {
                                    SmartReconnectRequestReceived(this, auth);
                                }
                            }
                        }
                        else
                        {
                            RalnoRa.Entities.DeviceAuth.DeviceAuthenticationRequest deviceAuthRequest = null;
                            try
                            {
                                deviceAuthRequest = JsonConvert.DeserializeObject<RalnoRa.Entities.DeviceAuth.DeviceAuthenticationRequest>(json);
                            }
                            catch (JsonException e)
                            {
                                Log.Write(e);
                            }

                            if (deviceAuthRequest == null)
                                continue;

                            //Find a free credentials for this terminal
                            RalnoRa.Entities.TorveVoCredentials currentCredentials = MatchAuthorizationCode(deviceAuthRequest.AuthorizationCode);

                            // Online path, reached when the code matches a credential issued for
                            // this terminal. The remote update must succeed before the local save,
                            // and a failed local save sets the remote record back to inactive with
                            // no device.
                            if (currentCredentials != null)
                            {
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOnlineDeviceAuthenticationRequest, SerializeWithoutSecrets(deviceAuthRequest));

                                //Generate a token
                                String token = GenerateToken(deviceAuthRequest.DeviceId, deviceAuthRequest.ApplicationId, deviceAuthRequest.AuthorizationCode);

                                RalnoRa.Entities.DeviceAuth.DeviceAuthentication deviceAuth = new RalnoRa.Entities.DeviceAuth.DeviceAuthentication();
                                deviceAuth.ApplicationId = deviceAuthRequest.ApplicationId;
                                deviceAuth.DeviceId = deviceAuthRequest.DeviceId;
                                deviceAuth.Token = token;
                                deviceAuth.Alias = deviceAuthRequest.Alias;
                                deviceAuth.Terminal = currentCredentials.Terminal;
                                deviceAuth.CredentialId = currentCredentials.CredentialId;

                                // Marks the in-memory credential as taken by this device, and
                                // these are the values that UpdateCredentials and Save send.
                                currentCredentials.Active = true;
                                currentCredentials.Device = deviceAuth;

                                //Send device authentication to TorveVo
                                TorveVoServiceManager manx = new TorveVoServiceManager();

                                //Try to update...
                                if (manx.UpdateCredentials(currentCredentials))
                                {
                                    TorveVoCredentialsProvider credentialsProvider = new TorveVoCredentialsProvider();

                                    // On a failed save the remote record is updated again with
                                    // Active false and no device, and the device gets no reply.
                                    if (!credentialsProvider.Save(currentCredentials, false))
                                    {
                                        currentCredentials.Active = false;
                                        currentCredentials.Device = null;

                                        manx.UpdateCredentials(currentCredentials);
                                    }
                                    else
                                    {
                                        // The device receives its configuration and the event
                                        // fires only after both stores have accepted the
                                        // credential.
                                        DeviceConfiguration config = GenerateDeviceConfiguration(deviceAuth);

                                        String jsonConfig = JsonConvert.SerializeObject(config) + "[EOM]";

                                        byte[] sendbytes = Encoding.ASCII.GetBytes(jsonConfig.ToCharArray());
                                        broadcastServer.Send(sendbytes, sendbytes.Length, ip);

                                        if (ValidAuthenticationReceived != null)
                                        {
                                            ValidAuthenticationReceived(this, deviceAuth);
                                        }
                                    }
                                }
                                else
                                {
                                    //TorveVo Communication error!
                                    String jsonException = MobileException.TORVEVO_CONNECTION_UNAVAILABLE + "[EOM]";
                                    // The device receives the error text followed by [EOM] instead
                                    // of a configuration. Only the in-memory credential is marked
                                    // inactive, and nothing is saved.
                                    byte[] sendbytes = Encoding.ASCII.GetBytes(jsonException.ToCharArray());
                                    broadcastServer.Send(sendbytes, sendbytes.Length, ip);
                                    currentCredentials.Active = false;
                                }
                            }
                            else if (DeviceAuthenticationHelper.MatchOfflineCode(deviceAuthRequest.AuthorizationCode))
                            {
                                // Offline path, reached only when the code matches no free
                                // credential but equals the five-character code derived from the
                                // stored authorization code, with case ignored.
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOfflineDeviceAuthenticationRequest, SerializeWithoutSecrets(deviceAuthRequest));

                                // The token is built from the stored authorization code rather
                                // than the short offline code the device sent; that short code is
                                // kept as the new credential's Password.
                                String authCode = DeviceAuthenticationHelper.GetCurrentAuthCode();

                                //Generate a token
                                String token = GenerateToken(deviceAuthRequest.DeviceId, deviceAuthRequest.ApplicationId, authCode);

                                // Offline pairings carry no expiry: the credential's
                                // ExpirationDate is the ToUnix conversion of DateTime.MaxValue.
                                DateTime expirationDate = DateTime.MaxValue;

                                // Type is the request's ApplicationId cast to SmartConnectionType,
                                // and Username is the licence number that is also sent in the
                                // device configuration.
                                RalnoRa.Entities.TorveVoCredentials newCreds = new TorveVoCredentials
                                {
                                    Active = true,
                                    Authorization = authCode,
                                    CredentialId = Guid.NewGuid().ToString(),
                                    ExpirationDate = default(DateTime).ToUnix(expirationDate),
                                    Password = deviceAuthRequest.AuthorizationCode,
                                    Terminal = IniFile.Terminal,
                                    Type = (RalnoRa.Entities.SmartConnectionType)deviceAuthRequest.ApplicationId,
                                    Username = SolroMex.Number
                                };

                                RalnoRa.Entities.DeviceAuth.DeviceAuthentication deviceAuth = new RalnoRa.Entities.DeviceAuth.DeviceAuthentication();
                                deviceAuth.ApplicationId = deviceAuthRequest.ApplicationId;
                                deviceAuth.DeviceId = deviceAuthRequest.DeviceId;
                                deviceAuth.Token = token;
                                deviceAuth.Alias = deviceAuthRequest.Alias;
                                deviceAuth.Terminal = IniFile.Terminal;
                                deviceAuth.CredentialId = newCreds.CredentialId;

                                newCreds.Device = deviceAuth;

                                DeviceConfiguration config = GenerateDeviceConfiguration(deviceAuth);

                                String jsonConfig = JsonConvert.SerializeObject(config) + "[EOM]";

                                byte[] sendbytes = Encoding.ASCII.GetBytes(jsonConfig.ToCharArray());
                                // Here the reply goes out before the credential is saved locally.
                                broadcastServer.Send(sendbytes, sendbytes.Length, ip);

                                TorveVoCredentialsProvider provider = new TorveVoCredentialsProvider();

                                provider.Save(newCreds, true);

                                try
                                {
                                    // Remote registration is attempted only when an internet
                                    // connection is detected. Any exception is discarded, so the
                                    // pairing stays local if the call fails.
                                    if (NetworkUtils.CheckForInternetConnection())
                                    {
                                        TorveVoServiceManager manx = new TorveVoServiceManager();
                                        manx.AddCredentials(newCreds);
                                    }
                                }
                                catch (Exception) { }

                                // Ends the waiting state. SetWaitingForDevice already clears the
                                // stored code, and the next call clears it again.
                                DeviceAuthenticationHelper.SetWaitingForDevice(false);
                                DeviceAuthenticationHelper.SetCurrentAuthCodeAs(null);

                                AuthenticatedOffline = true;

                                if (ValidAuthenticationReceived != null)
                                {
                                    ValidAuthenticationReceived(this, deviceAuth);
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                // Closing the socket during a blocking Receive in the stop method produces a
                // message containing WSACancelBlockingCall, which is not logged; other socket
                // errors are logged with their error code.
                if (!ex.Message.Contains("WSACancelBlockingCall"))
                {
                    Log.Write("BroadcastSocketError: " + ex.SocketErrorCode);
                    Log.Write(ex);
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                // Runs on every exit, including when the start-time check found nothing to serve,
                // so the socket is closed and keepRunning is cleared.
                StopListeningForAuthenticationRequests();
            }
        }

        public void ListenForAuthenticationRequests()
        {
            // Each call starts a new thread and replaces the static reference. The listener then
            // runs until the stop method or an error ends it.
            broadcastServerThread = new Thread(() => StartListening());
            broadcastServerThread.Start();
        }

        public void StopListeningForAuthenticationRequests()
        {
            // Clearing the flag alone would not wake a blocked Receive, but closing the socket
            // does. Nulling the socket makes later calls skip this block.
            keepRunning = false;

            if (broadcastServer != null)
            {
                broadcastServer.Close();
                broadcastServer = null;

                broadcastServerThread.Abort();
            }
        }

        private RalnoRa.Entities.DeviceAuth.DeviceConfiguration GenerateDeviceConfiguration(RalnoRa.Entities.DeviceAuth.DeviceAuthentication deviceAuth)
        {
            int port = 8988;

            // Devices of type XDM are pointed at port 8978, the listener's own port, and every
            // other application type gets DefaultNetworkPort from the configuration.
            switch (deviceAuth.ApplicationId)
            {
                case (int)RalnoRa.Entities.SmartConnectionType.XDM:
                    port = 8978;
                    break;
                default:
                    port = GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultNetworkPort;
                    break;
            }

            RalnoRa.Entities.DeviceAuth.DeviceConfiguration config = new RalnoRa.Entities.DeviceAuth.DeviceConfiguration();

            // The server address follows the same configuration switch as the listener's local
            // address, but the automatic lookup is called with true here and with false in
            // StartListening.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration)
            {
                config.ServerIP = NetworkSyncUtils.GetIPAddressFromConfig();
            }
            else
            {
                config.ServerIP = NetworkSyncUtils.GetRealLocalIPV4(true);
            }
            config.Port = port;
            config.Token = deviceAuth.Token;
            config.Terminal = IniFile.Terminal;
            config.Licence = SolroMex.Number;
            config.CredentialId = deviceAuth.CredentialId;
            return config;
        }

        private String GenerateToken(String deviceId, int applicationId, String authorizationCode)
        {
            // Places the code's characters at indices 0, 2 and 4 around the device and application
            // ids, so the code needs at least five characters. Example: code ABCDE, device dev1
            // and application 3 give Adev1C3E.
            String authHash = authorizationCode.Substring(0, 1) + deviceId + authorizationCode.Substring(2, 1) + applicationId + authorizationCode.Substring(4, 1);

            // The 32 random bytes are Base64-encoded and appended before hashing, so identical
            // inputs still give different tokens. A token can therefore only be checked by looking
            // it up, never recomputed.
            byte[] nonce = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }

            return Hash.GetHash(authHash + Convert.ToBase64String(nonce), Hash.HashType.SHA1);
        }

        /// <summary>
        /// True when a stored pairing exists for the token. As a side effect, a pending resync is
        /// logged without secrets and cleared in storage.
        /// </summary>
        public bool MatchToken(String token)
        {
            DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider();

            RalnoRa.Entities.DeviceAuth.DeviceAuthentication auth = provider.Get(token);

            if (auth == null)
                return false;

            if (auth.NeedsResync)
            {
              
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedOfflineDeviceAuthenticationRequest, SerializeWithoutSecrets(auth));

                auth.NeedsResync = false;
                provider.Save(auth, false);
            }

            return true;
        }
    }
}
