/*
 * Runs a TCP server for mobile order devices that accepts one connection at a time, reads a
 * request as ASCII text until it ends with "[EOM]", picks a handler by the leading command word
 * and writes one ASCII reply before closing the connection. Start launches StartProcess on a
 * background thread once any earlier server thread has ended. Stop clears the restart flag and
 * closes the stream, client, listener and thread. Restart checks that device connections exist for
 * this terminal, then calls Stop, pauses, calls Start and reports the result in a dialog. The
 * static listener, client and stream fields are shared by StartProcess, sendResponse and Stop, and
 * StartProcess starts itself again from its finally block while the restart flag is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace XRest
{
    public class MobileOrdersServer
    {
        /// <summary>
        /// True only while a server thread exists and is still running, so it is false before the
        /// first Start and after StartProcess has returned. Restart reads it before stopping, to
        /// choose the wording of its message.
        /// </summary>
        public static bool IsAlive
        {
            get
            {
                return ServerThread?.IsAlive ?? false;
            }
        }

        /// <summary>
        /// Milliseconds set as each accepted client's ReceiveTimeout. A read that waits longer
        /// fails with an IOException, which the broad catch in StartProcess handles by closing the
        /// client and the listener, after which the finally block restarts the server if the
        /// restart flag is set.
        /// </summary>
        private const int RECEIVE_TIMEOUT = 6000;
        /// <summary>
        /// Milliseconds set as each client's SendTimeout. A write that takes longer throws inside
        /// sendResponse, which logs the error and returns false so the callers keep their inbox
        /// messages.
        /// </summary>
        private const int SEND_TIMEOUT = 14000;

        /// <summary>
        /// Holds the thread running StartProcess. Start replaces it, and Stop aborts it.
        /// </summary>
        private static Thread ServerThread;
        /// <summary>
        /// Stream of the client currently being served. StartProcess sets it after each accept, and
        /// sendResponse writes to it, so it must be set before any handler runs.
        /// </summary>
        private static NetworkStream Stream;

        /// <summary>
        /// Listener bound to the configured port on all interfaces. Stopping it is what makes a
        /// blocked accept in the server thread fail.
        /// </summary>
        private static TcpListener ServerSocket;
        /// <summary>
        /// Client currently being served, replaced on every accept. Stop and the error paths close
        /// it.
        /// </summary>
        private static TcpClient ClientSocket;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first successful queue action of the process records
        /// module usage. After that, usage is recorded at most once per calendar day. For example,
        /// syncs at 10:00 and 23:59 of one day record once, and the first sync after midnight
        /// records again because its date is later.
        /// </summary>
        private static DateTime _lastSyncDate;

        /// <summary>
        /// Read only in the finally block of StartProcess to decide whether the server starts
        /// itself again. Stop sets it to false, and Restart sets it back to true after calling
        /// Start.
        /// </summary>
        private static bool restartService = true;

        /// <summary>
        /// Only Stop takes this lock, around its write of restartService.
        /// </summary>
        private static readonly object lockService = new object();

        /// <summary>
        /// Clears the restart flag before closing anything. Closing the listener makes StartProcess
        /// leave its loop through an exception, and its finally block would otherwise start the
        /// server again.
        /// </summary>
        public static void Stop()
        {
            try
            {
                lock(lockService)
                {
                    restartService = false;
                }

                Stream?.Close();

                try
                {
                    if (ClientSocket != null)
                    {
                        // Socket.Close(1) lets queued outgoing data be sent for up to one second
                        // before the socket is released.
                        ClientSocket.Client.Close(1);
                        ClientSocket.Close();
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    Log.Write("Stopping XD Orders - Non-Critical: " + ex.Message);
                }

                // Stopping the listener makes a pending AcceptTcpClient in the server thread throw
                // a SocketException. Because restartService is already false, StartProcess then
                // returns without starting again.
                ServerSocket?.Stop();
                // Raises ThreadAbortException in the server thread, which StartProcess catches
                // before returning.
                ServerThread?.Abort();
            }
            catch (SocketException ex)
            {
                // A blocking call cancelled by closing its socket reports WSACancelBlockingCall,
                // which is expected during a stop, so the error code is logged only for other
                // socket errors. The exception itself is logged in both cases.
                if (!ex.Message.Contains("WSACancelBlockingCall"))
                {
                    Log.Write("BroadcastSocketError: " + ex.SocketErrorCode);
                }
                Log.Write(ex);
            }
            catch(ThreadAbortException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                // For any other failure, this path shuts down both directions of the client socket
                // before closing it, then stops the listener. The thread is not aborted here.
                Log.Write(ex);
                
                try
                {
                    if (ClientSocket != null)
                    {
                        ClientSocket.Client.Shutdown(SocketShutdown.Both);
                        ClientSocket.Close();
                    }
                }
                catch (ObjectDisposedException e)
                {
                    Log.Write("Stopping XD Orders(2) - Non-Critical: " + e.Message);
                }

                ServerSocket?.Stop();
            }
        }

        /// <summary>
        /// Re-Start service thread
        /// </summary>
        public static void Start()
        {
            // Polls every 100 ms, with no upper limit, until the previous server thread has ended,
            // so two threads never hold the listener at once. The calling thread blocks for that
            // time.
            while (ServerThread?.IsAlive ?? false)
            {
                Thread.Sleep(100);
            }

            ServerThread = new Thread(new ThreadStart(StartProcess));
            ServerThread.Start();
        }

        /// <summary>
        /// The warn flag controls only the error dialog shown when an exception occurs. The dialog
        /// for a missing configuration and the final status dialog are always shown.
        /// </summary>
        public static void Restart(bool warn = true)
        {
            try
            {
                // Restart continues only if at least one device authentication exists for this
                // application type and terminal. With none, it shows an info dialog and returns
                // without touching a running server.
                RalnoRa.Data.DeviceAuth.DeviceAuthenticationProvider deviceAuthProvider = new RalnoRa.Data.DeviceAuth.DeviceAuthenticationProvider(DbContexts.NetworkSync);

                if(deviceAuthProvider.GetAllForApplicationAndTerminal(SmartConnectionType.XDOrders, IniFile.Terminal).Count == 0)
                {
                    MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, "Não existem conexões configuradas para este terminal.");
                    return;
                }

                // Read before Stop, so the message reflects whether a server was running
                // beforehand.
                bool restarting = IsAlive;

                Log.Write("Restarting XD Orders Server: Stopping...");
                Stop();
                // The short pause comes after Stop, and Start then also waits until the old thread
                // has actually ended.
                Thread.Sleep(400);

                Log.Write("Restarting XD Orders Server: Starting...");
                Start();

                // Stop left the flag false. Setting it to true again means a failure of the new
                // server thread will once more trigger an automatic restart.
                restartService = true;
                MainWindow.smartConnectManager.ListenForDevicesWithCredentials();

                string message = restarting ? "Serviço reiniciado." : "Serviço iniciado.";

                Log.Write(message);

                MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, message);
            }
            catch (Exception ex)
            {
                Log.Write("Error restarting XD Orders Server: ");
                Log.Write(ex);

                if (warn)
                {
                    MessageDG.ShowExclamation(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Body of the server thread. It binds the listener and then loops forever, accepting a
        /// client, reading the whole request, answering it and closing the client. It leaves only
        /// through an exception, and its finally block calls StartProcess again on the same thread
        /// while restartService is true.
        /// </summary>
        private static void StartProcess()
        {
            try
            {
                    // One InboxProvider, on a clone of the inbox context, serves every request
                    // handled by this run of StartProcess.
                    InboxProvider inboxProvider = new InboxProvider(DbContexts.Inbox.Clone());

                    int port = GlobalVars.GlobalXConfigBE.OtherConfigurations.DefaultXDOrdersPort;

                    ServerSocket = new TcpListener(IPAddress.Any, port);
                    // ReuseAddress lets the listener bind the port while sockets from a previous
                    // listener may still be closing, which matters when the server restarts itself
                    // after one second.
                    ServerSocket.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    ServerSocket.Start();

                    while (true)
                    {
                        // Blocks until a device connects. The new client and its stream replace
                        // the static fields, so Stop and sendResponse act on this connection.
                        ClientSocket = ServerSocket.AcceptTcpClient();
                        ClientSocket.ReceiveTimeout = RECEIVE_TIMEOUT;
                        ClientSocket.SendTimeout = SEND_TIMEOUT;
                        Stream = ClientSocket.GetStream();

                        if (Stream.CanRead)
                        {
                            // A 32 KB buffer is used per read, and a request larger than one read
                            // is assembled across several reads in the StringBuilder.
                            Byte[] bytes = new Byte[32768];
                            StringBuilder sb = new StringBuilder();
                            int cnt = 0;

                            // Reads until the accumulated text ends with "[EOM]" or the peer
                            // closes its side (Read returns 0). For example, a request arriving as
                            // "GETINBOX..." and "...[EOM]" in two reads is joined into one string.
                            // If the peer closes before the marker arrives, the partial text is
                            // still handled. ASCII decoding turns bytes above 127 into '?'.
                            do
                            {
                                cnt = Stream.Read(bytes, 0, bytes.Length);
                                if (cnt == 0)
                                {
                                    break;
                                }
                                sb.AppendFormat("{0}", Encoding.ASCII.GetString(bytes, 0, cnt));
                            }
                            while (!sb.ToString().EndsWith("[EOM]")); // Read until shows message finished.

                            try
                            {
                                // The raw request is logged before any checks.
                                NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.OrdersMessageReceived, sb.ToString());

                                // The device check runs before any command is handled. A failure
                                // throws MobileException 900 with a translated text that includes
                                // the maximum active count, and the catch below turns it into a
                                // failure reply.
                                if (!Util.MobileOrders.MobileOrderLicensingManager.ValidateDevice(sb.ToString()))
                                {
                                    throw new MobileException(900, Language.Translate(46772, Util.MobileOrders.MobileOrderLicensingManager.MaxActiveXDOrders.ToString()));
                                }
                                else if (sb.ToString().StartsWith("GETDATALIST"))
                                {
                                    sendResponse(MobileEntitiesProvider.Get(sb.ToString()));
                                }
                                else if (sb.ToString().StartsWith("POSTQUEUE"))
                                {
                                    // Each handler parses its request and validates the token
                                    // before touching any data.
                                    PostActionMessage actionMessage = PostActionMessage.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(actionMessage.Token);

                                    MobileAction action = actionMessage.Action;

                                    // An empty action is rejected with MobileException 1100, which
                                    // the shared catch returns as a failure reply.
                                    if (action == null)
                                    {
                                        throw new MobileException(1100);
                                    }

                                    // The seven listed action types share one path through
                                    // ProcessQueue. Any other type is rejected with code 800 and
                                    // the table name.
                                    switch (action.Action)
                                    {
                                        case MobileAction.ActionType.Create:
                                        case MobileAction.ActionType.Update:
                                        case MobileAction.ActionType.Delete:
                                        case MobileAction.ActionType.Insert:
                                        case MobileAction.ActionType.Truncate:
                                        case MobileAction.ActionType.RawQuery:
                                        case MobileAction.ActionType.Synchronization:
                                            // When ProcessQueue returns false, the code throws
                                            // MobileException 200 with the table name, so no
                                            // success reply is sent.
                                            if (MobileOperations.ProcessQueue(actionMessage))
                                            {
                                                // The sync version comes from the terminal
                                                // configuration and goes into the success reply.
                                                int mobileSyncVersion = IniFile.TerminalConfiguration.TerminalMisc.XDOrdersSyncVersion;

                                                // ProcessQueue may generate new InboxMessages, get a new list of messages to sync
                                                List<InboxBE> inbox = inboxProvider.InboxSelectMessages(action.EmployeeId.ToString(), InboxBE.InboxMessageType.XDOrders);

                                                // Clients using protocol version 2 or higher also
                                                // receive item change notifications. Version 1
                                                // clients get only the inbox messages.
                                                if (actionMessage.ProtocolVersion > 1)
                                                {
                                                    inbox.AddRange(MobileEntitiesProvider.NotifyOfItemsChanges());
                                                }

                                                // The reply is written before any deletion, and its
                                                // result decides whether the inbox messages are
                                                // removed.
                                                bool sent = sendResponse(PostActionMessage.GetSyncSuccessMessage(mobileSyncVersion, inbox));

                                                // XDOrders messages are deleted only when the reply
                                                // was written. A failed send leaves them stored for
                                                // the next sync, and entries of other types are
                                                // never deleted here.
                                                foreach (InboxBE message in inbox)
                                                {
                                                    if (sent && message.MessageType == InboxBE.InboxMessageType.XDOrders)
                                                    {
                                                        inboxProvider.Delete(message);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                throw new MobileException(200, action.Table);
                                            }

                                            // Reached only after a successful queue action, since
                                            // a failure threw above. The date comparison limits
                                            // the usage record to once per day.
                                            if (_lastSyncDate.Date < DateTime.Now.Date)
                                            {
                                                // Mobile Orders
                                                TorveVo.UpdateUsedModulesAsync(RalnoRa.License.LicenseModules.OrdersMobileServer);
                                                TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.MobileOrders);

                                                _lastSyncDate = DateTime.Now;
                                            }

                                            break;
                                        default:
                                            throw new MobileException(800, action.Table);
                                    }
                                }
                                else if (sb.ToString().StartsWith("GETCUSTOMERINFO"))
                                {
                                    // The customer entities are wrapped in a PostEntityMessage,
                                    // made deliverable, and its prepared text is sent.
                                    GetCustomerInfoMessage customerInfoMessage = GetCustomerInfoMessage.Parse(sb.ToString());
                                    MobileOperations.Token.Validate(customerInfoMessage.Token);

                                    var entities = MobileEntitiesProvider.GetEntities(customerInfoMessage);

                                    var responsePostMessage = new PostEntityMessage
                                    {
                                        Entities = entities
                                    };

                                    var responseMessage = responsePostMessage.MakeDeliverable();

                                    sendResponse(responseMessage.PrepMessage);
                                }
                                else if (sb.ToString().StartsWith("GETBOARDCONTENT"))
                                {
                                    // Board content is read for the requested board and type, then
                                    // returned in the same wrapped form as customer info.
                                    GetBoardInfoMessage boardInfoMessage = GetBoardInfoMessage.Parse(sb.ToString());
                                    MobileOperations.Token.Validate(boardInfoMessage.Token);

                                    var boardContent = MobileEntitiesProvider.GetBoardInfo(boardInfoMessage.BoardId, boardInfoMessage.Type, true);

                                    var responsePostMessage = new PostBoardInfoMessage
                                    {
                                        Info = boardContent
                                    };

                                    var responseMessage = responsePostMessage.MakeDeliverable();

                                    sendResponse(responseMessage.PrepMessage);
                                }
                                else if (sb.ToString().StartsWith("GETINBOX"))
                                {
                                    // Returns the user's pending XDOrders inbox messages and
                                    // removes them once the reply has been written.
                                    GetInboxMessage request = GetInboxMessage.Parse(sb.ToString());
                                    MobileOperations.Token.Validate(request.Token);

                                    List<InboxBE> inbox;

                                    // With the inbox turned off the list starts empty, but
                                    // protocol 2 or higher clients still receive item change
                                    // notifications.
                                    if (GlobalVars.GlobalInboxConfigBE.ActivateInbox)
                                        inbox = inboxProvider.InboxSelectMessages(request.UserId.ToString(), InboxBE.InboxMessageType.XDOrders);
                                    else
                                        inbox = new List<InboxBE>();

                                    if (request.ProtocolVersion > 1)
                                    {
                                        inbox.AddRange(MobileEntitiesProvider.NotifyOfItemsChanges());
                                    }

                                    PostDataListMessage responsePostMessage = new PostDataListMessage(inbox, typeof(InboxBE), IniFile.TerminalConfiguration.TerminalMisc.XDOrdersSyncVersion);

                                    DeliverableMessage responseMessage = responsePostMessage.MakeDeliverable();

                                    // As in the queue path, deletion of XDOrders messages depends
                                    // on whether this write succeeded.
                                    bool sent = sendResponse(responseMessage.PrepMessage);

                                    foreach (InboxBE message in inbox)
                                    {
                                        if (sent && message.MessageType == InboxBE.InboxMessageType.XDOrders)
                                        {
                                            inboxProvider.Delete(message);
                                        }
                                    }
                                }
                                else if (sb.ToString().StartsWith("GETONLINEORDERCONFIRMATIONS"))
                                {
                                    GetOnlineOrderConfirmationsMessage request = GetOnlineOrderConfirmationsMessage.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(request.Token);

                                    // The pending online order confirmations are sent as a data
                                    // list tagged with the terminal's sync version.
                                    var pendingConfirmations = DeliveryExtenderManager.GetPendingConfirmations();

                                    PostDataListMessage responsePostMessage = new PostDataListMessage(pendingConfirmations, typeof(RalnoRa.Entities.OnlineOrderConfirmationInfo), IniFile.TerminalConfiguration.TerminalMisc.XDOrdersSyncVersion);

                                    DeliverableMessage responseMessage = responsePostMessage.MakeDeliverable();

                                    sendResponse(responseMessage.PrepMessage);
                                }
                                else if (sb.ToString().StartsWith("POSTINBOX"))
                                {
                                    PostInboxMessage request = PostInboxMessage.Parse(sb.ToString());
                                    MobileOperations.Token.Validate(request.Token);

                                    // Posted messages are stored only when the inbox is active,
                                    // but the success reply is sent in either case.
                                    if (GlobalVars.GlobalInboxConfigBE.ActivateInbox)
                                    {
                                        foreach (InboxBE inbox in request.Messages)
                                        {
                                            inboxProvider.Insert(inbox);
                                        }
                                    }

                                    sendResponse(PostInboxMessage.GetSyncSuccessMessage());
                                }
                                else if (sb.ToString().StartsWith("POSTONLINEORDERCONFIRMATIONS"))
                                {
                                    PostOnlineOrderConfirmations request = PostOnlineOrderConfirmations.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(request.Token);

                                    // Failures while applying confirmations get this command's own
                                    // failure reply instead of the shared one. Confirmations
                                    // handled before the failure are not undone here, and
                                    // confirmations whose order is not found are skipped without
                                    // error. A token failure occurs outside this try and goes to
                                    // the shared handlers.
                                    try
                                    {
                                        // Each confirmation either accepts or rejects its order,
                                        // depending on its Approved flag.
                                        foreach (var confirmation in request.Confirmations)
                                        {
                                            var order = DeliveryExtenderManager.GetOrder(confirmation.DeliveryExtenderId, confirmation.Id);
                                            if (order != null)
                                            {
                                                if (confirmation.Approved)
                                                {
                                                    DeliveryExtenderManager.AcceptOrder(order);
                                                }
                                                else
                                                {
                                                    DeliveryExtenderManager.RejectOrder(order, true);
                                                }
                                            }
                                        }

                                        sendResponse(PostOnlineOrderConfirmations.GetSyncSuccessMessage());
                                    }
                                    catch(Exception e)
                                    {
                                        sendResponse(PostOnlineOrderConfirmations.GetSyncFailureMessage());
                                    }
                                }
                                else if (sb.ToString().StartsWith("POSTMOBILEITEM"))
                                {
                                    PostMobileItemMessage request = PostMobileItemMessage.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(request.Token);

                                    // The result of the update alone decides between the success
                                    // and failure replies.
                                    if (MobileOperations.Update(request.MobileItem))
                                    {
                                        sendResponse(PostMobileItemMessage.GetSyncSuccessMessage());
                                    }
                                    else
                                    {
                                        sendResponse(PostMobileItemMessage.GetSyncFailureMessage());
                                    }
                                }
                                else if (sb.ToString().StartsWith("POSTMOBILEUSER"))
                                {
                                    PostMobileUserMessage request = PostMobileUserMessage.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(request.Token);

                                    if (MobileOperations.Update(request.MobileUser))
                                    {
                                        sendResponse(PostMobileUserMessage.GetSyncSuccessMessage());
                                    }
                                    else
                                    {
                                        sendResponse(PostMobileUserMessage.GetSyncFailureMessage());
                                    }
                                }
                                else if (sb.ToString().StartsWith("POSTMOBILEBOARD"))
                                {
                                    PostMobileBoardMessage request = PostMobileBoardMessage.Parse(sb.ToString());

                                    MobileOperations.Token.Validate(request.Token);

                                    if (MobileOperations.Update(request.MobileBoard))
                                    {
                                        sendResponse(PostMobileBoardMessage.GetSyncSuccessMessage());
                                    }
                                    else
                                    {
                                        sendResponse(PostMobileBoardMessage.GetSyncFailureMessage());
                                    }
                                }
                                else if (sb.ToString().StartsWith("POSTFILEMESSAGE"))
                                {
                                    // Parsing, token validation and the file handling all sit
                                    // inside this try, so a MobileException from any of them gets
                                    // the file-specific failure reply. Other exceptions reach the
                                    // shared handlers below.
                                    try
                                    {
                                        RalnoRa.Entities.SyncServer.PostMobileFileMessage request = RalnoRa.Entities.SyncServer.PostMobileFileMessage.Parse(sb.ToString());

                                        MobileOperations.Token.Validate(request.Token);

                                        RalnoRa.Entities.SyncServer.MobileFilePostHandler.HandleMobileFilePost(request);
                                        
                                        sendResponse(RalnoRa.Entities.SyncServer.PostMobileFileMessage.GetPostSuccessMessage());
                                    }
                                    catch (MobileException mobileEx)
                                    {
                                        sendResponse(RalnoRa.Entities.SyncServer.PostMobileFileMessage.GetPostFailureMessage(mobileEx));
                                    }
                                }
                            }
                            catch(MobileException ex)
                            {
                                Log.Write(ex);

                                sendResponse(PostActionMessage.GetSyncFailureMessage(ex, null));
                            }
                            catch (AggregateException ex)
                            {
                                Log.Write(ex);

                                if (ex.InnerException is MobileException)
                                {
                                    sendResponse(PostActionMessage.GetSyncFailureMessage(ex.InnerException as MobileException, null));
                                }
                                else
                                {
                                    sendResponse(PostActionMessage.GetSyncFailureMessage(ex.InnerException, null));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any other failure is logged and still answered, so the device
                                // receives a reply instead of only a closed connection.
                                Log.Write(ex);

                                sendResponse(PostActionMessage.GetSyncFailureMessage(ex, null));
                            }

                            // After the reply, the client is closed with up to one second for
                            // remaining data to be sent, and the loop returns to accept the next
                            // device.
                            try
                            {
                                ClientSocket.Client.Close(1);
                                ClientSocket.Close();
                            }
                            catch (ObjectDisposedException ex)
                            {
                                Log.Write("Non-Critical: " + ex.Message);
                            }
                            // Give time to send possible errors messages?!
                            Thread.Sleep(10);
                        }
                        else
                        {
                            // No reply is sent in this case, and the loop goes back to accepting
                            // the next connection.
                            Log.Write("No permission to Read. (Stream.CanRead == false!)");
                        }
                    }
                
            }
            catch (SocketException ex)
            {
                // Reached when the listener or a socket call fails, including when Stop stops the
                // listener during an accept.
                Log.Write("XDOrders Socket Exception:");
                Log.Write(ex);

                // This happens when we call the sv.Stop method. Ignore it.
                if (!ex.Message.Contains("WSACancelBlockingCall"))
                {
                    Log.Write("BroadcastSocketError: " + ex.SocketErrorCode);

                    // For unexpected socket errors, the client and the listener are closed so that
                    // the restart in the finally block can bind a new listener.
                    try
                    {
                        try
                        {
                            if (ClientSocket != null)
                            {
                                ClientSocket.Client.Close(1);
                                ClientSocket.Close();
                            }
                        }
                        catch (ObjectDisposedException e)
                        {
                            Log.Write("Non-Critical: " + e.Message);
                        }

                        ServerSocket?.Stop();
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }
                }
                
                return;
            }
            catch (ThreadAbortException ex)
            {
                // This is where the abort issued by Stop ends up.
                Log.Write("XDOrders ThreadAbortException:");
                Log.Write(ex);

                return;
            }
            catch (Exception ex)
            {
                // Catches other failures, such as an IOException from a read that timed out. It
                // closes the client and the listener so that a restart can bind the port again.
                Log.Write("XDOrders Exception:");
                Log.Write(ex);

                try
                {
                    try
                    {
                        if (ClientSocket != null)
                        {
                            ClientSocket.Client.Close(1);
                            ClientSocket.Close();
                        }
                    }
                    catch (ObjectDisposedException e)
                    {
                        Log.Write("Non-Critical: " + e.Message);
                    }

                    ServerSocket?.Stop();
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
                
                return;
            }
            finally
            {
                // Runs after every return above. If restartService is still true, it waits one
                // second and calls StartProcess on the same thread, which creates a new listener
                // and a new inbox provider.
                Log.Write("XDOrders RestartService flag is " + restartService.ToString());
                if (restartService)
                {
                    Thread.Sleep(1000);
                    Log.Write("XDOrders will be restarted");
                    StartProcess();
                }
            }
        }

        /// <summary>
        /// Logs the reply and writes it to the current client's stream as ASCII. It returns true
        /// only when the write completes. It returns false when the stream is not writable or the
        /// write throws, for example on the send timeout, and callers use that result to decide
        /// whether to delete inbox messages.
        /// </summary>
        private static bool sendResponse(string responseContent)
        {
            NetworkDebugLog.WriteLine(NetworkDebugLog.EntryType.OrdersResponseSent, responseContent);

            if (Stream.CanWrite)
            {
                Byte[] sendBytes = Encoding.ASCII.GetBytes(responseContent);

                try
                {
                    Stream.Write(sendBytes, 0, sendBytes.Length);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Write(e.Message);
                }
            }
            else
            {
                Log.Write("No permission to Write. (Stream.CanWrite == false!)");
            }
            return false;
        }

        /// <summary>
        /// Sends the prepared text of a deliverable message through the string overload, with the
        /// same return value.
        /// </summary>
        private static bool sendResponse(DeliverableMessage responseMessage)
        {
            return sendResponse(responseMessage.PrepMessage);
        }

    }
}
