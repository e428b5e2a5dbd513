namespace RalnoRa.Business
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using RalnoRa.Utils;
	using System.IO;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Threading;
	using RalnoRa.Entities;

    
	/// <summary>
	/// Class that implements ISyncServer using IP protocol.
	/// </summary>
	public class IPSyncServer : ISyncServer
	{
        /// <summary>
        /// Thread listening to TCP connections.
        /// </summary>
        private static Thread messageServerThread = null;

        /// <summary>
        /// Thread listening to UDP connections.
        /// </summary>
		private static Thread broadcastServerThread = null;

        /// <summary>
        /// TCP listening server implementing System.Net.Sockets API.
        /// </summary>
		private TcpListener server = null;

        /// <summary>
        /// UDP listening server implementing System.Net.Sockets API.
        /// </summary>
		private UdpClient broadcastServer = null;

        /// <summary>
        /// Indicates if servers are supposed to keep running.
        /// </summary>
		private bool keepRunning = true;

        /// <summary>
        /// Timer used in case of a server incidient.
        /// Allows server to wait a bit before trying to restart the services automatically.
        /// Reduces risk of confusion when starting up services.
        /// </summary>
        private System.Timers.Timer timer;

		public IPSyncServer()
		{
		}
        
		/// <summary>
		/// Message received handlers.
		/// </summary>
		public event ServerHandlers.MessageReceivedHandler MessageReceived;

		/// <summary>
		/// Mobile message received handlers.
		/// </summary>
		public event ServerHandlers.MobileMessageReceivedHandler MobileMessageReceived;



        /// <summary>
        /// Mobile message received background handlers.
        /// </summary>
        static List<ServerHandlers.MobileMessageReceivedExternalHandler> _externalMobileMessageHandlers = null;
        
        /// <summary>
        /// Add a listener  for received messages 
        /// </summary>
        /// <param name="listenerDelegate"></param>
        public static void AddExternalListener(ServerHandlers.MobileMessageReceivedExternalHandler listenerDelegate)
        {
            if (_externalMobileMessageHandlers == null)
            {
                _externalMobileMessageHandlers = new List<ServerHandlers.MobileMessageReceivedExternalHandler>();
            }
            _externalMobileMessageHandlers.Add(listenerDelegate);
        }


        /// <summary>
        /// Instantiates thread to listen to UDP sockets.
        /// </summary>
		private void ListenToBroadcast()
		{
			
			try 
			{
                // This is where the broadcast service is initiated
				broadcastServer = new UdpClient(NetworkSyncUtils.Connection.PortToListen);
				IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, NetworkSyncUtils.Connection.PortToListen);

				while (keepRunning)
				{
					byte[] data = new byte[0];

					try
					{
						data = broadcastServer.Receive(ref groupEP);  // Blocks until a message returns on this socket from a remote host.
					}
					catch(ThreadAbortException) {
						//fine!
						return;
					}

					string returndata = Encoding.ASCII.GetString(data, 0, data.Length);
					
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.ReceivedDataThroughBroadcastService, returndata);
					
					try
					{
                        if (returndata.StartsWith("ADDMEKITCHEN"))
                        {
                            AddMeKitchenMessage addMeKitchenMessage = AddMeKitchenMessage.Parse(returndata);
                            if (NetworkSyncUtils.ValidateServer(addMeKitchenMessage.Identifier))
                            {
                                NetworkSyncUtils.Connection.AddListeningServerFromAddMeKitchenMessage(addMeKitchenMessage);
                                // Envia Add me Response
                                // If the message comes from a mobile send a response message with the MOBILEID..
                                IPSyncClient ipSyncClient = new IPSyncClient();
                                AddMeResponseMessage addMeResponseMessage = new AddMeResponseMessage();
                                DeliverableMessage deliverableMessage = addMeResponseMessage.MakeDeliverable();
                                ipSyncClient.SendIndividualMessage(MobileServerIdentifier.ToIdentifier(addMeKitchenMessage.Identifier), deliverableMessage);
                            }
                        }
                        else if (returndata.StartsWith("ADDME"))
						{
							AddMeMessage addMeMessage = AddMeMessage.Parse(returndata);
							if (NetworkSyncUtils.ValidateServer(addMeMessage.Identifier))
							{
								NetworkSyncUtils.Connection.AddListeningServerFromAddMeMessage(addMeMessage);
								// Envia Add me Response
								// If the message comes from a mobile send a response message with the mobileId..
								IPSyncClient ipSyncClient = new IPSyncClient();
								AddMeResponseMessage addMeResponseMessage = new AddMeResponseMessage();
								DeliverableMessage deliverableMessage = addMeResponseMessage.MakeDeliverable();
								ipSyncClient.SendIndividualMessage(addMeMessage.Identifier, deliverableMessage);
							}
                            else if (NetworkSyncUtils.IsTerminalClone(addMeMessage.Identifier))
                            {
                                IPSyncClient ipSyncClient = new IPSyncClient();
                                KillYourselfMessage killYourselfMessage = new KillYourselfMessage();
                                DeliverableMessage deliverableMessage = killYourselfMessage.MakeDeliverable();
                                ipSyncClient.SendIndividualMessage(addMeMessage.Identifier, deliverableMessage);
                            }
						}
					}
					catch(Exception ex) {
                        NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.BroadcastServiceThrownException, ex.Message);
                        string[] ips = groupEP.ToString().Split(new char[] { ':' });
						ServerIdentifier serverIdentifier = new ServerIdentifier();
						serverIdentifier.IP = ips[0];
						IPSyncClient client = new IPSyncClient();
						AddMeMessage addMeMessage = new AddMeMessage();
						DeliverableMessage deliverableMessage = addMeMessage.MakeDeliverable();
						client.SendIndividualMessage(serverIdentifier, deliverableMessage);
					}
				}
			}
            catch (SocketException ex)
			{
				// This is here to prevent logs when UDP service is shut down
                if (!ex.Message.Contains("WSACancelBlockingCall"))
				{
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.BroadcastServiceThrownException, ex.Message);
                    Log.Write("BroadcastSocketError: " + ex.SocketErrorCode);
					Log.Write(ex);
                    RestartIfNotShuttingDown();
				}
			}
			catch (ThreadAbortException) {
				//fine!
			}
			catch(Exception ex)
			{
				// As this is running under a separate thread we need to catch all exceptions and log them as any
				// exception would be ignored, while running broadcast listening service non-functional.
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.BroadcastServiceThrownException, ex.Message);
                Log.Write(ex);
                RestartIfNotShuttingDown();
			}
        }

        /// <summary>
        /// Handles messages received from other terminals or mobile.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="stream"></param>
        /// <param name="message"></param>
        private bool ParsedAsInternal(TcpClient client, NetworkStream stream, string message)
		{
			string finalMessage = "MESSAGEERROR";
			byte[] sendData;
			if (message.StartsWith("REMOVEME"))
			{
                string[] ips = client.Client.RemoteEndPoint.ToString().Split(new char[] { ':' });
				NetworkSyncUtils.Connection.RemoveListeningServerFromIPString(ips[0]);
                return true;
            }
            else if (message.StartsWith("ADDMEKITCHEN"))
            {
                AddMeKitchenMessage addMeKitchenMessage = AddMeKitchenMessage.Parse(message);
                if (NetworkSyncUtils.ValidateServer(addMeKitchenMessage.Identifier))
                {
                    NetworkSyncUtils.Connection.AddListeningServerFromAddMeKitchenMessage(addMeKitchenMessage);
                }
                return true;
            }
			else if (message.StartsWith("ADDME"))
			{
				AddMeMessage addMeMessage = AddMeMessage.Parse(message);
				if (NetworkSyncUtils.ValidateServer(addMeMessage.Identifier))
				{
					NetworkSyncUtils.Connection.AddListeningServerFromAddMeMessage(addMeMessage);
					// Envia Add me Response
					AddMeResponseMessage addMeResponseMessage = new AddMeResponseMessage();
					DeliverableMessage deliverableMessage = addMeResponseMessage.MakeDeliverable();
					// Return message fo sender.
					finalMessage = deliverableMessage.PrepMessage;
					sendData = Encoding.ASCII.GetBytes(finalMessage);
					stream.Write(sendData, 0, sendData.Length);
				}
				else
				{
					finalMessage = "NOTAUTHORIZED";
					sendData = Encoding.ASCII.GetBytes(finalMessage);
					stream.Write(sendData, 0, sendData.Length);
				}
                return true;
			}
			else if (message.StartsWith("ADDEDBY"))
			{
				AddMeResponseMessage addMeResponseMessage = AddMeResponseMessage.Parse(message);
				if (NetworkSyncUtils.ValidateServer(addMeResponseMessage.Identifier))
				{
					NetworkSyncUtils.Connection.AddListeningServerFromAddMeResponseMessage(addMeResponseMessage);
					finalMessage = "MESSAGEOK";
					sendData = Encoding.ASCII.GetBytes(finalMessage);
					stream.Write(sendData, 0, sendData.Length);
				}
				else
				{
					finalMessage = "NOTAUTHORIZED";
					sendData = Encoding.ASCII.GetBytes(finalMessage);
					stream.Write(sendData, 0, sendData.Length);
				}
                return true;
            }

            return false;
		}

        /// <summary>
        /// Handles messages received from mobile.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool ParsedAsMobile(NetworkStream stream, string message)
        {
            if (message.StartsWith("GETDATALIST")
                || message.StartsWith("POSTINVENTORY")
                || message.StartsWith("MOBILEAUTHENTICATION")
                )
            {
                Type type = NetworkSyncUtils.GetMessageType(message);
                if (this.MobileMessageReceived != null)
                {
                    this.MobileMessageReceived(type, message, stream);
                }
                return true;
            }

            if (_externalMobileMessageHandlers != null && _externalMobileMessageHandlers.Count > 0)
            {
                for (int i = 0; i < _externalMobileMessageHandlers.Count; i++)
                {
                    if (_externalMobileMessageHandlers[i](message, stream) == true)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Instantiates thread to listen to TCP sockets.
        /// </summary>
		private void ListenToMessages()
		{
			try
			{
                int portToUse = NetworkSyncUtils.Connection.PortToListen;

                // Usa o endereco certo para esperar ligacoes
                string ipAddress = "127.0.0.1";

                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingAdvancedNetworkConfiguration == true)
                {
                    ipAddress = NetworkSyncUtils.GetIPAddressFromConfig();
                }
                else
                {
                    ipAddress = NetworkSyncUtils.GetRealLocalIPV4(false);
                }

                IPAddress ip = IPAddress.Parse(ipAddress);
                
                // This is where we initiate the TCP service
                server = new TcpListener(ip, portToUse);
                server.Start();

                // Initialize message identification queue
                NetworkMessageUtils.MessageIdentificationQueue.Ttl = 5000; // Time to live for identifications in queue in Milliseconds
                NetworkMessageUtils.MessageIdentificationQueue.Start();

                byte[] bytes = new Byte[256];
				String data = null;

                while (keepRunning)
                {
                    TcpClient client = null;

                    try
                    {
                        client = server.AcceptTcpClient();
                    }
                    catch (ThreadAbortException)
                    {
                        // Thats just fine
                        return;
                    }

                    data = "";
                    
                    NetworkStream stream = client.GetStream();

                    int i;
                    string finalMessage = "MESSAGEERROR";
                    byte[] sendData;
                    string tempDataStore = "";

                    try
                    {
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            // Translate data bytes to a ASCII string.
                            data = Encoding.ASCII.GetString(bytes, 0, i);
                            
                            if (data != "")
                                tempDataStore += data;

                            // Check if we have a message end indicator
                            if (tempDataStore.EndsWith("[EOM]"))
                            {
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.DirectMessageReceived, tempDataStore);
                                bool parsed = false;

                                {
                                    #region Parseamento de mensagens Internas
                                    // First check if message is expected for a service...

                                    // This is where ParsedInternal plays in ->
                                    parsed = this.ParsedAsInternal(client, stream, tempDataStore);
                                    #endregion


                                    if (!parsed)
                                    {
                                        parsed = this.ParsedAsMobile(stream, tempDataStore);
                                    }


                                    if (!parsed)
                                    {
                                        Type messageType = NetworkSyncUtils.GetMessageType(tempDataStore);
                                        Guid messageId = NetworkSyncUtils.GetMessageId(tempDataStore);

                                        if (!NetworkMessageUtils.MessageIdentificationQueue.Contains(messageId))
                                        {
                                            NetworkMessageUtils.MessageIdentificationQueue.Add(messageId);


                                            // Allow for message trigger even if message is of an unknown type
                                            if (this.MessageReceived != null)
                                            {
                                                this.MessageReceived(messageType, tempDataStore);
                                            }
                                        }

                                        // Message is to be delivered... Return message ok..
                                        finalMessage = "MESSAGEOK";
                                        sendData = Encoding.ASCII.GetBytes(finalMessage);
                                        stream.Write(sendData, 0, sendData.Length);
                                    }

                                    // Parsed or delivered, the message is done with, so the next one starts from empty.
                                    data = "";
                                    tempDataStore = "";

                                }
                            }
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        string[] ips = client.Client.RemoteEndPoint.ToString().Split(new char[] { ':' });
                        NetworkSyncUtils.Connection.RemoveListeningServerFromIPString(ips[0]);
                    }
                    // End of client communication
                    client.Close();
                }
			}
			catch (SocketException ex)
			{
                // This is here to prevent an undetermined amount of logs given that the original exception keeps being
                // raised after server has been shutdown. -- Caused by socket.AcceptTcpClient()
                if (!ex.Message.Contains("WSACancelBlockingCall"))
				{
                    NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.TCPServiceThrownException, ex.Message);
                    Log.Write("SocketError: " + ex.SocketErrorCode);
					Log.Write(ex);
					RestartIfNotShuttingDown();
				}
			}
			catch (ThreadAbortException)
			{
				// Fine!
			}
			catch(Exception ex)
			{
				// As this is running under a separate thread we need to catch all exceptions and log them as any
				// exception would be ignored, while running the message listening service non-functional.
                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.TCPServiceThrownException, ex.Message);
                Log.Write(ex);
				RestartIfNotShuttingDown();
			}
        }

        /// <summary>
        /// Starts TCP and UDP services when their port is available.
        /// </summary>
		public void StartListening()
		{
            if (NetworkSyncUtils.CheckAvailableUdpPort(NetworkSyncUtils.Connection.PortToListen) == true
                && NetworkSyncUtils.CheckAvailableTcpPort(NetworkSyncUtils.Connection.PortToListen) == true)
            {
                keepRunning = true;

                broadcastServerThread = new Thread(new ThreadStart(() => { ListenToBroadcast(); }));
                messageServerThread = new Thread(new ThreadStart(() => { ListenToMessages(); }));

                broadcastServerThread.Start();

                messageServerThread.Start();
            }
		}

        /// <summary>
        /// Stops TCP and UDP listening services.
        /// </summary>
		public void StopListening()
		{
			keepRunning = false;

            NetworkMessageUtils.MessageIdentificationQueue.Stop();

            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.TCPServiceIsShuttingDown, Convert.ToString(!IsShuttingDown()));

			if (server != null)
			{
				messageServerThread.Abort();
				server.Stop();
                server = null;
			}
			
			if (broadcastServer != null)
			{
				broadcastServerThread.Abort();
				broadcastServer.Close();
                broadcastServer = null;
			}
		}


        /// <summary>
        /// Check is isShuttingDown
        /// </summary>
        /// <returns></returns>
        public bool IsShuttingDown()
        {
            return keepRunning == false;
        }

        /// <summary>
        /// Potential restart method. Restarts services if server is not currently shutting down.
        /// </summary>
        private void RestartIfNotShuttingDown()
        {
            if (!IsShuttingDown())
                Restart();
        }

        /// <summary>
        /// Restarts services. Pauses for five seconds before restarting incase restart is due to an offline IP.
        /// Avoids multiple restart silliness.
        /// </summary>
        public void Restart()
        {
            Log.Write("Network sync is trying to restart...");

            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.AutoReset = false;
                timer.Interval = 5000;
                timer.Elapsed += delegate{
                    if (keepRunning)
                        StopListening();
                    StartListening();
                    Log.Write("Network sync has restarted...");
                    timer = null;
                };
                timer.Start();
            }

        }
	}
}
