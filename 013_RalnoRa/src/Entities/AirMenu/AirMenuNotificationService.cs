/*
 * Runs a background task that keeps an order-notification connection open. The task gets host,
 * port and session token from the AirMenuAPI, opens a TCP socket, sends the token, and polls the
 * socket for messages. When orders should be fetched, it calls OnNewOrdersArrived; the callback is
 * also called once before each connection attempt. A ping is sent after three minutes of silence,
 * and the task reconnects if no reply comes. Dispose cancels the token source that both loops
 * share, then waits up to 30 seconds for the task to end.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Framework;
using System.IO;
using System.Xml.Serialization;
using static RalnoRa.Entities.AirMenu.AmJSONResponseEntity;

namespace RalnoRa.Entities.AirMenu
{
    public class AirMenuNotificationService : IDisposable
    {
        
        /// <summary>
        /// Called on the listener task's thread pool thread. A null value makes NewOrdersArrived
        /// throw inside its try block, where the exception is only debug-logged.
        /// </summary>
        public Action<AirMenuAPI> OnNewOrdersArrived;

        /// <summary>
        /// Shared by the listener task and Dispose. Both loops poll IsCancellationRequested, and
        /// the 18-second retry delay observes the token.
        /// </summary>
        CancellationTokenSource _notificationListenerTaskCancellationToken = null;

        /// <summary>
        /// A task that runs the notification listener
        /// </summary>
        Task _notificationListenerTask;

        /// <summary>
        /// The listener starts at once, so its first callback call can run before the caller
        /// assigns OnNewOrdersArrived. That call is then swallowed by NewOrdersArrived.
        /// </summary>
        public AirMenuNotificationService(AirMenuAPI airMenuApi)
        {
            _notificationListenerTaskCancellationToken = new CancellationTokenSource();

            // Because the token is also passed to Task.Run, the delegate never runs if
            // cancellation happens before the task is scheduled.
            _notificationListenerTask = Task.Run(() =>
            {
                RunListener(airMenuApi, _notificationListenerTaskCancellationToken);
            }, _notificationListenerTaskCancellationToken.Token);            
        }


        void RunListener(AirMenuAPI airMenu, CancellationTokenSource notificationListenerTaskCancellationToken)
        {
            try
            {
                AirMenuManager.AirMenuDebug("AIRMENU: Starting Notification service listener task...");
                // Counts consecutive 18-second waits without a live connection. ConnectAndListen
                // resets it to 0 on every poll while connected.
                int retries = 0;
                while (true)
                {

                    //force close this function..
                    if (notificationListenerTaskCancellationToken.IsCancellationRequested)
                    {
                        AirMenuManager.AirMenuDebug("AIRMENU: Notification service listener task cancelled.");
                        break;
                    }

                    try
                    {
                        // The warning fires after 101 waits of 18 seconds, which is 1818 seconds
                        // or about 30 minutes. The counter then restarts.
                        if (retries > 100)
                        {
                            AirMenuManager.AirMenuDebug("AIRMENU: Retrying Notification service connection, attempt {0}", retries);
                            retries = 0;
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, "Não foi possivel estabelecer ligação com Airmenu/Dralano nos últimos 30 minutos. Verifique a ligação à internet, as suas configurações Airmenu/Dralano e reinicie a aplicação.");
                        }

                        NewOrdersArrived(airMenu);

                        AirMenuManager.AirMenuDebug("AIRMENU: Activating Notification Service!");

                        // Supplies host, port and token. An error code or a blank token skips
                        // connecting and falls through to the delay.
                        var entity = airMenu.GetNotificationAccess();

                        if (string.IsNullOrEmpty(entity.ErrorCode) && (!string.IsNullOrWhiteSpace(entity.Token)))
                        {
                            ConnectAndListen(entity, airMenu, notificationListenerTaskCancellationToken, ref retries);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged only when retries is 0, 5, 10 and so on. An
                        // INVALID_SESSION failure happens with retries already reset to 0, so it
                        // is always logged.
                        if (retries % 5 == 0)
                        {
                            Log.Write($"AIRMENU: Notification service listener error!\n{ex}");
                        }
                    }

                    // If cancellation happens during this wait, Wait throws an AggregateException
                    // that wraps a TaskCanceledException. This leaves the loop through the outer
                    // catch.
                    Task.Delay(18000, notificationListenerTaskCancellationToken.Token).Wait(); //wait 18 seconds before retrying
                    retries++;
                }
            }
            catch(AggregateException ae)
            {                
                // Cancellation arrives here. TaskCanceledException entries are ignored; any other
                // inner exceptions are logged.
                if(ae.InnerExceptions.Count > 0)
                {
                    foreach(Exception e in ae.InnerExceptions)
                    {
                        if(!(e is TaskCanceledException))
                        {
                            Log.Write($"AIRMENU: Notification service listener error: {e}");
                        }
                    }
                }
                else
                {
                    Log.Write($"AIRMENU: Notification service listener error: {ae}");
                }
            }
            catch (Exception ex)
            {
                Log.Write($"AIRMENU: Notification service listener error: {ex}");
            }
        }

        void ConnectAndListen(
            AirMenuNotificationServiceEntity entity,
            AirMenuAPI airMenu,
            CancellationTokenSource notificationListenerTaskCancellationToken,
            ref int retries
        )
        {
            // A non-numeric port throws here; the exception is caught and logged by the
            // RunListener loop.
            var port = int.Parse(entity.Port);
            var host = entity.Host.Replace("http://", "");
            host = host.Substring(0, host.Length -   1);

            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // KeepAlive lets the OS probe an idle link. SendTimeout bounds only Send; receives
                // never block because the socket is polled through Available.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                s.SendTimeout = 30000;

                // Only the first resolved IPv4 address is tried, since the socket is IPv4.
                var hostAddresses = Dns.GetHostAddresses(host);
                // If no IPv4 address resolves, the first address of any family is used; connecting
                // an InterNetwork socket to it throws, and RunListener handles the exception.
                var hostIpAddress = Array.Find(hostAddresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? hostAddresses[0];
                var hostPort = port;
                var remoteEP = new IPEndPoint(hostIpAddress, hostPort);
                s.Connect(remoteEP);

                // send the session and listen for new orders..
                var sessionToken = $"{entity.Token}\r\n";
                AirMenuManager.AirMenuDebug("AIRMENU: Notification Service: ConnectAndListen: Server: {0} Port: {1}", hostIpAddress, hostPort);

                // The token is sent as one ASCII line ending in CRLF.
                byte[] bytes = Encoding.ASCII.GetBytes(sessionToken);
                s.Send(bytes);

                // Holds the time of the last receive or ping. The flag is false only while a reply
                // to a sent ping is awaited.
                DateTime lastOperationTime = DateTime.UtcNow;
                var receivedPingSinceLastOperation = true;

                while (true)
                {

                    if (notificationListenerTaskCancellationToken.IsCancellationRequested)
                    {
                        AirMenuManager.AirMenuDebug("AIRMENU: ConnectAndListen: Notification service listener task cancelled.");
                        break;
                    }

                    // Because this resets on every poll, the 30-minute warning counts only time
                    // spent without a live connection.
                    retries = 0;
                    // Reads exactly the bytes already buffered, so the loop never blocks on a
                    // receive.
                    if (s.Available > 0)
                    {
                        byte[] data = new byte[s.Available];

                        // ReceiveFrom needs an endpoint by reference; on a connected TCP socket
                        // the data comes from the connected peer.
                        EndPoint senderRemote = new IPEndPoint(IPAddress.Any, port);
                        s.ReceiveFrom(data, ref senderRemote);

                        var data_s = Encoding.UTF8.GetString(data);
                        // Messages are matched by substring. Any data that arrives, recognised or
                        // not, refreshes lastOperationTime and counts as a reply.
                        if (data_s.Contains("INVALID_SESSION"))
                        {
                            // Throwing leaves the using block and closes the socket. After
                            // RunListener's delay, GetNotificationAccess is called again for a new
                            // token.
                            throw new AirMenuException("Refresh Token");
                        }
                        else if (data_s.Contains("ApiAction_GetOrders") && OnNewOrdersArrived != null)
                        {
                            // Order notifications are acted on only while a callback is set.
                            NewOrdersArrived(airMenu);
                        }
                        else if (data_s.Contains("pong"))
                        {
                            AirMenuManager.AirMenuDebug("AIRMENU: PingPong!");
                        }

                        lastOperationTime = DateTime.UtcNow;
                        receivedPingSinceLastOperation = true;
                    }
                    else
                    {                        
                        // After 3 minutes of silence a ping is sent and the timer restarts. For
                        // example, with last data at 0:00, the ping goes out at 3:00; if nothing
                        // arrives by 4:00, the loop breaks.
                        if (DateTime.UtcNow.CompareTo(lastOperationTime.AddMinutes(3)) >= 0)
                        {
                            lastOperationTime = DateTime.UtcNow;
                            receivedPingSinceLastOperation = false;

                            var pingMsg = $"ping\r\n";
                            byte[] bytesPing = Encoding.ASCII.GetBytes(pingMsg);
                            s.Send(bytesPing);
                            AirMenuManager.AirMenuDebug("AIRMENU: Ping Sent");
                        }
                        else
                        {
                            if (!receivedPingSinceLastOperation)
                            {
                                if (DateTime.UtcNow.CompareTo(lastOperationTime.AddMinutes(1)) >= 0)
                                {
                                    AirMenuManager.AirMenuDebug("AIRMENU: No pong received after 1 minute.");
                                    // Returning normally closes the socket; RunListener then waits
                                    // 18 seconds and reconnects.
                                    break;
                                }                                
                            }
                        }
                    }

                    // A 100 ms poll interval. This delay ignores the token, but cancellation is
                    // checked at the top of the loop, so the loop exits within about 100 ms.
                    Task.Delay(100).Wait();
                }
            }
        }

        /// <summary>
        /// Wraps the callback so that a throwing or null handler cannot end the listener loops.
        /// </summary>
        void NewOrdersArrived(AirMenuAPI airMenu)
        {
            try
            {
                OnNewOrdersArrived.Invoke(airMenu);
            }
            catch (Exception ex)
            {
                AirMenuManager.AirMenuDebug($"AIRMENU: ConnectAndListen: OnNewOrdersArrived Exception: {ex}");
            }
        }

        bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    AirMenuManager.AirMenuDebug("AIRMENU: Cancelling Notification service listener task...");
                    try
                    {
                        _notificationListenerTaskCancellationToken?.Cancel();
                        // RunListener catches its own exceptions, so the task normally completes.
                        // If the task was cancelled before it started, the AggregateException
                        // thrown by Wait is swallowed below.
                        _notificationListenerTask?.Wait(30000);
                        _notificationListenerTaskCancellationToken?.Dispose();
                    }
                    catch
                    {

                    }                    
                }

                // Runs whether or not disposing is true. disposedValue makes later calls do
                // nothing.
                _notificationListenerTask = null;
                _notificationListenerTaskCancellationToken = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
