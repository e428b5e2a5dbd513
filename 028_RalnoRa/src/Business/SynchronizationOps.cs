/*
 * Chooses between database-backed and IP-based synchronization components, and implements the IP
 * client, which sends messages over TCP and announces itself by UDP broadcast. SendMessage takes a
 * snapshot of the currently available servers and passes each one to Connect. Connect opens a TCP
 * connection on a new thread, writes the prepared message, and then, depending on the message
 * prefix, reads a streamed reply, reads one chunk or reads nothing. Open clients and streams go
 * into static lists shared by all instances, and started threads go into a list obtained from
 * NetworkSyncUtils. Replies to GETDATALIST requests reach callers through the MessageReceived
 * event.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Net.Sockets;
    using System.Threading;
    using Newtonsoft.Json;
    using RalnoRa.Data;
    using RalnoRa.Entities;

    /// <summary>
    /// Factory class that will produce instances of ISyncClient or ISyncServer
    /// depending on which one is requested.
    /// </summary>
    public static class SyncServiceFactory
    {
        /// <summary>
        /// This is read once, when the factory type is first used, so changing the configured sync
        /// type later in the process does not affect clients or servers made afterwards.
        /// </summary>
        private static Utils.SyncType syncType = (Utils.SyncType)Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType;
        
        /// <summary>
        /// Any configured value other than Database yields the IP client, so unrecognized values
        /// fall back to network sync.
        /// </summary>
        public static ISyncClient MakeClient()
        {
            if (syncType == Utils.SyncType.Database)
            {
                return new DatabaseSyncClient();
            } else
            {
                return new IPSyncClient();
            }
        }

        /// <summary>
        /// Uses the same cached setting as MakeClient, so the client and server made in one process
        /// are always of the same kind.
        /// </summary>
        public static ISyncServer MakeServer()
        {
            if (syncType == Utils.SyncType.Database)
            {
                return new DatabaseSyncServer();
            } else
            {
                return new IPSyncServer();
            }
        }
    }
    
    /// <summary>
    /// NetworkSync Client component.
    /// </summary>
    public class IPSyncClient : ISyncClient
    {
        /// <summary>
        /// Delegate objects that will help with raising events for the
        /// incoming messages.
        /// </summary>
        public delegate void MessageReceivedHandler(int id, string msg);

        /// <summary>
        /// Raised on the worker thread started by Connect, not on the caller's thread. Handlers
        /// receive id 0 and the text accumulated so far, which ends in [EOM].
        /// </summary>
        public event MessageReceivedHandler MessageReceived;
        #region controllerVariables
        private ReadOnlyCollection<ServerIdentifier> serverList;
        /// <summary>
        /// Connect appends every thread it starts to this list, and nothing in this class removes
        /// them.
        /// </summary>
        private List<Thread> threadList = Utils.NetworkSyncUtils.GetThreadList();
        #endregion
        #region messageVariables
        /// <summary>
        /// Static, so these lists are shared by all instances and are appended to from several
        /// worker threads.
        /// </summary>
        public static List<TcpClient> clientList = Utils.NetworkSyncUtils.GetClientList();
        public static List<NetworkStream> streamList = Utils.NetworkSyncUtils.GetStreamList();
        #endregion

        /// <summary>
        /// Guards only the call to Connect in SendMessage. Connect merely starts a thread, so the
        /// network exchange itself runs outside the lock and concurrently.
        /// </summary>
        static readonly object MessageLock = new object();

        public void SendMessage(DeliverableMessage delivMessage)
        {
                // The copy is taken at call time, so servers added or removed while the loop runs
                // are not seen by this send.
                serverList = new ReadOnlyCollection<ServerIdentifier>(Utils.NetworkSyncUtils.Connection.GetCopyOfAvailableServerList());
                foreach (var si in serverList)
                {
                    lock (MessageLock)
                    {
                        Connect(si, delivMessage.PrepMessage);
                    }
                }
        }

        /// <summary>
        /// Targets one given server, without taking the lock and without refreshing serverList.
        /// </summary>
        public void SendIndividualMessage(ServerIdentifier si, DeliverableMessage delivMessage)
        {
                Connect(si, delivMessage.PrepMessage);
        }

        /// <summary>
        /// Announces this node by sending an AddMeMessage as a single UDP datagram to the subnet
        /// broadcast address, on the same port used for TCP listening. Any exception is logged and
        /// not rethrown.
        /// </summary>
        public void Broadcast()
        {
            try
            {
                var udpClient = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                                                     System.Net.Sockets.SocketType.Dgram,
                                                     System.Net.Sockets.ProtocolType.Udp);

                string IPAddress = "";
                // In advanced mode the local address comes from configuration; otherwise it is the
                // detected IPv4 address. The broadcast address is then derived from that address
                // and its subnet mask.
                if (Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration == true)
                {
                    IPAddress = Utils.NetworkSyncUtils.GetIPAddressFromConfig();
                } else
                {
                    IPAddress = Utils.NetworkSyncUtils.GetRealLocalIPV4(false);
                }
                string SubnetMask = Utils.NetworkSyncUtils.GetRealSubnetMaskIPV4(IPAddress);
                System.Net.IPAddress DestIP = System.Net.IPAddress.Parse(Utils.NetworkSyncUtils.GetRealBroadcastIPV4(IPAddress, SubnetMask));
                AddMeMessage addmemsg = new AddMeMessage();
                DeliverableMessage dmsg = addmemsg.MakeDeliverable();
                Utils.NetworkDebugLog.WriteLine(Utils.NetworkDebugLog.EntryType.LogAddedServerToList, JsonConvert.SerializeObject(addmemsg));
                // Encoding.ASCII turns any non-ASCII character in the prepared message into '?'.
                byte[] sendBuffer = System.Text.Encoding.ASCII.GetBytes(dmsg.PrepMessage);

                System.Net.IPEndPoint ep = new System.Net.IPEndPoint(DestIP, Utils.NetworkSyncUtils.Connection.PortToListen);
                udpClient.EnableBroadcast = true;
                udpClient.SendTo(sendBuffer, ep);
            }
            catch (Exception x)
            {
                Utils.Log.Write(x);
            }
        }

        /// <summary>
        /// Runs the whole exchange on a new thread and returns at once. The thread start argument
        /// is unused because server and message are captured by the lambda.
        /// </summary>
        private void Connect(ServerIdentifier server, string message)
        {
            Thread t = new Thread(new ParameterizedThreadStart((obj) =>
            {
                try
                {
                    Int32 port = Utils.NetworkSyncUtils.Connection.PortToListen;
                    // This constructor connects synchronously; a refused or unreachable host
                    // throws the SocketException handled further down.
                    TcpClient client = new TcpClient(server.IP, port);

                    Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);

                    NetworkStream stream = client.GetStream();

                    stream.Write(data, 0, data.Length);
                    try
                    {
                        // Errors while adding to the shared lists are swallowed so the exchange
                        // still continues.
                        streamList.Add(stream);
                        clientList.Add(client);
                    }
                    catch (Exception)
                    {
                    }

                    data = new Byte[8192];
                    String response = String.Empty;

                    Byte[] rbuffer = new Byte[256];

                    String responseData = null;

                    Utils.NetworkDebugLog.WriteLine(Utils.NetworkDebugLog.EntryType.TCPClientSendingMessage, "Destination: " + server.IP + "\nMessage: " + data);

                    // The message prefix chooses how the reply is read. GETDATALIST reads until
                    // the server closes, REMOVEME reads nothing, and any other message reads one
                    // chunk of at most 8192 bytes.
                    if (message.StartsWith("GETDATALIST"))
                    {
                        try
                        {
                            Int32 bytes;
                            // Read returns 0 only when the remote side closes, which ends the
                            // loop. response grows across 256-byte chunks, and the event fires
                            // each time the accumulated text ends with [EOM], carrying everything
                            // received so far.
                            while ((bytes = stream.Read(rbuffer, 0, rbuffer.Length)) != 0)
                            {
                                responseData = System.Text.Encoding.ASCII.GetString(rbuffer, 0, bytes);

                                if (responseData != "")
                                {
                                    response += responseData;
                                }

                                if (response.EndsWith("[EOM]"))
                                {
                                    if (MessageReceived != null)
                                    {
                                        MessageReceived(0, response);
                                    }
                                }
                            }

                            stream.Close();
                            client.Close();
                        }
                        catch (System.IO.IOException)
                        {
                            // An IOException while reading means the connection dropped, so the
                            // server is removed from the available list by its IP.
                            response = "SERVERDISCONNECTED";
                            Utils.NetworkSyncUtils.Connection.RemoveListeningServerFromIPString(server.IP);
                        }
                    }
                    else if (message.StartsWith("REMOVEME"))
                    {
                    }
                    else
                    {
                        // Read the first batch of the TcpServer response bytes.
                        try
                        {
                            Int32 bytes = stream.Read(data, 0, data.Length);
                            response = System.Text.Encoding.ASCII.GetString(data, 0, bytes);
                        }
                        catch (System.IO.IOException)
                        {
                            response = "SERVERDISCONNECTED";
                            Utils.NetworkSyncUtils.Connection.RemoveListeningServerFromIPString(server.IP);
                        }
                    }

                    // Any error raised while closing is ignored, including when the GETDATALIST
                    // branch has already closed both objects.
                    try
                    {
                        stream.Close();
                        client.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (ArgumentNullException e)
                {
                    Utils.Log.Write(e);
                }
                catch (SocketException e)
                {
                    // Timeouts are never logged, and no socket error is logged for ADDME or
                    // REMOVEME messages.
                    if (e.SocketErrorCode != SocketError.TimedOut && !message.StartsWith("ADDME") && !message.StartsWith("REMOVEME"))
                    {
                        Utils.Log.Write("Socket Error: " + e.SocketErrorCode);
                        Utils.Log.Write(e);
                    }
                }
                catch (System.IO.IOException e)
                {
                    Utils.Log.Write(e);
                }
            }));
            t.Start();
            threadList.Add(t);
        }
    }
}
