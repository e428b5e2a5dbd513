/*
 * Runs a TCP front end that accepts connections from XD clients, turns each received chunk into a
 * Cashlogy command, checks it, and feeds it into one shared work queue. A listener task accepts
 * sockets and starts one handler task per connection. Each handler parses the request and checks
 * the API key hash, the nonce and the unique ID. It then either queues the request or, for a
 * transaction cancel, signals the matching charge at once. A single queue task hands requests to
 * the Cashlogy instance one at a time in arrival order. Start must run before Stop, and all tasks
 * share one cancellation source that Stop cancels and disposes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.PosDevices.CashlogyMultiTerminal.Commands;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal
{
    internal sealed class CashlogyQueueServer
    {
        /// <summary>
        /// Shared secret placed after the nonce and an '@' when HandleXDClient builds the text
        /// whose hash the client must supply.
        /// </summary>
        private const string _apiSecret = "API_SECRET_PLACEHOLDER";
        private TcpListener _tcpListener;
        private Task _serverTask;
        /// <summary>
        /// Read by the accept loop and by every client loop; Stop clears it so those loops exit
        /// once their current blocking call returns.
        /// </summary>
        private bool _isServerRunning;
        /// <summary>
        /// Encoding passed to Hash.CheckHash together with the text to hash; UnicodeEncoding is
        /// UTF-16 little-endian, not ASCII.
        /// </summary>
        private readonly UnicodeEncoding _encoding = new UnicodeEncoding();
        private readonly int _port;
        private readonly Cashlogy _cashlogy;
        /// <summary>
        /// Holds one handler task per accepted connection and is added to only by the accept loop;
        /// Stop waits on these for up to 30 seconds, and finished tasks stay in the list.
        /// </summary>
        private readonly List<Task> _clientTasks = new List<Task>();
        /// <summary>
        /// Single-consumer queue: handler threads add (payment cancellation source, command, client
        /// IP, client socket) tuples and ProcessQueue takes them in FIFO order, so device work from
        /// all clients runs one request after another.
        /// </summary>
        private readonly BlockingCollection<(CancellationTokenSource, CashlogyCommandBase, string, TcpClient)> _requestQueue = new(new ConcurrentQueue<(CancellationTokenSource, CashlogyCommandBase, string, TcpClient)>());
        private Task _queueProcessorTask;
        /// <summary>
        /// Maps a charge's UniqueId to the cancellation source queued with it, so a cancel command
        /// arriving on another connection can signal that charge.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _paymentsStatus = new ConcurrentDictionary<string, CancellationTokenSource>();
        /// <summary>
        /// Created in Start and shared by the listener, the queue processor and every handler.
        /// </summary>
        private CancellationTokenSource _globalCancellationTokenSource;

        // Replay attack protection: cache for used nonces
        private readonly ConcurrentDictionary<string, DateTimeOffset> _usedNonces = new ConcurrentDictionary<string, DateTimeOffset>();
        /// <summary>
        /// A nonce older than this becomes eligible for removal, but it is still rejected until a
        /// cleanup pass actually removes it.
        /// </summary>
        private const int _nonceExpirationMinutes = 10; // nonce expires after 10 minutes
        /// <summary>
        /// Cleanup is triggered lazily from inside ValidateNonce once this much time has passed
        /// since the last pass; no timer drives it.
        /// </summary>
        private const int _nonceCleanupIntervalMinutes = 15; // cleanup expired nonces every 15 minutes
        /// <summary>
        /// Serializes cleanup passes only; checking and adding nonces relies on the concurrent
        /// dictionary rather than on this lock.
        /// </summary>
        private readonly object _nonceCleanupLock = new object();
        /// <summary>
        /// Initialised at construction, so the first cleanup can happen no sooner than 15 minutes
        /// after the server object is created.
        /// </summary>
        private DateTimeOffset _lastNonceCleanup = DateTimeOffset.UtcNow;

        public CashlogyQueueServer(int port, Cashlogy cashlogy)
        {
            _port = port;
            _cashlogy = cashlogy;
        }

        /// <summary>
        /// The flag and the cancellation source are set before either task starts, because both
        /// task lambdas read them as soon as they run; with the flag false the accept loop would
        /// end immediately.
        /// </summary>
        public void Start()
        {
            _isServerRunning = true;
            _globalCancellationTokenSource = new CancellationTokenSource();

            _serverTask = Task.Run(() => StartListening(_globalCancellationTokenSource), _globalCancellationTokenSource.Token);

            // Start the queue processor
            _queueProcessorTask = Task.Run(() => ProcessQueue(_globalCancellationTokenSource.Token), _globalCancellationTokenSource.Token);
        }

        /// <summary>
        /// Shutdown order matters: the source is cancelled first, then the listener is stopped so
        /// the blocked AcceptTcpClient throws while _isServerRunning is already false, then the
        /// tasks are awaited, and finally the source is disposed and the nonces are forgotten. Each
        /// step swallows its own exceptions so that one failure does not skip the rest.
        /// </summary>
        public void Stop()
        {
            _isServerRunning = false;
            try
            {
                _globalCancellationTokenSource?.Cancel();  // Signal all tasks to stop
            }
            catch 
            {
            }
            try
            {
                _tcpListener?.Stop();           // Stop the TCP listener to prevent new connections
            }
            catch 
            {
            }

            // Wait for all client tasks and the server task to complete, with a timeout
            try
            {
                // Handlers blocked in stream.Read do not observe cancellation until data or a
                // disconnect arrives, so this wait is capped at 30 seconds; on timeout WaitAll
                // just returns false, and the result is ignored.
                Task.WaitAll(_clientTasks.ToArray(), TimeSpan.FromSeconds(30));
            }
            catch (Exception)
            { }
            try
            {
                // No timeout here: if the queue task is inside ProcessIncomingCommand, this waits
                // for that call to return. A cancelled Take or a listener fault surfaces as an
                // AggregateException, which the catch absorbs.
                Task.WaitAll(_serverTask, _queueProcessorTask);
            }
            catch (Exception)
            { }

            // Clean up resources
            try
            {
                _globalCancellationTokenSource?.Dispose();
            }
            catch { }

            // Clear nonce cache on shutdown
            try
            {
                // After this, nonces seen before Stop would pass ValidateNonce again if Start is
                // called on this instance.
                _usedNonces.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Accept loop run on the listener task. It binds to all local interfaces on _port and
        /// starts a HandleXDClient task for each accepted socket. Errors while creating or starting
        /// the listener, such as the port already being in use, are logged and rethrown, which
        /// faults _serverTask.
        /// </summary>
        private void StartListening(CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                _tcpListener = new TcpListener(IPAddress.Any, _port);
                _tcpListener.Start();
                XDLogger.DebugSolo($"CashlogyQueueServer started on port:{_port}");
                System.Console.WriteLine($"CashlogyQueueServer started on port:{_port}");
                while (_isServerRunning)
                {
                    // Checked only between accepts; while AcceptTcpClient blocks, it is the
                    // _tcpListener.Stop call in Stop that breaks the loop.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        XDLogger.DebugSolo("Cancellation requested, stopping the Cashlogy Queue Server");
                        return;
                    }

                    try
                    {
                        TcpClient client = _tcpListener.AcceptTcpClient();
                        // Each handler receives the server-wide cancellation source rather than a
                        // per-client one, so Stop cancels every connection at once.
                        var clientTask = Task.Run(() => HandleXDClient(client, cancellationTokenSource), cancellationTokenSource.Token);
                        _clientTasks.Add(clientTask);
                    }
                    catch (Exception ex)
                    {
                        if (_isServerRunning)
                        {
                            // Log the exception (ignore if the server is stopping)
                            XDLogger.Error(ex);
                            // While the server is running, a failed accept is logged and followed
                            // by a one-second pause so a repeating error does not spin the loop.
                            // During shutdown the exception from the stopped listener is ignored,
                            // and the while condition ends the loop.
                            Task.Delay(1000).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                XDLogger.Error(ex, "An error occurred while starting the Cashlogy Queue Server");
                throw;
            }
        }

        // Returns true if the nonce is valid (not used before), false if replay attack detected
        private bool ValidateNonce(string nonce, string clientIp)
        {
            // A null or empty nonce is rejected before anything is cached, so such requests never
            // touch _usedNonces.
            if (string.IsNullOrEmpty(nonce))
            {
                return false;
            }

            // The same timestamp decides whether a cleanup is due and becomes the value stored for
            // a new nonce.
            DateTimeOffset now = DateTimeOffset.UtcNow;

            // Periodically cleanup expired nonces
            if ((now - _lastNonceCleanup).TotalMinutes >= _nonceCleanupIntervalMinutes)
            {
                // Cleanup runs on the requesting thread before the lookup. Example: a nonce stored
                // at minute 0 is still rejected at minute 12 if no pass has run. A pass at minute
                // 15 uses the threshold 15 - 10 = 5 and removes it, after which the same nonce
                // would be accepted again.
                CleanupExpiredNonces(now);
                // Updated only after the pass, so two threads arriving together can both run a
                // cleanup, one after the other under the lock.
                _lastNonceCleanup = now;
            }

            // Check if nonce was already used (replay attack detection)
            if (_usedNonces.TryGetValue(nonce, out DateTimeOffset usedAt))
            {
                XDLogger.Warn($"{nameof(ValidateNonce)}: Replay attack detected. nonce={nonce}, client={clientIp}, firstUsed={usedAt:yyyy-MM-dd HH:mm:ss} UTC");
                return false;
            }

            // Try to add nonce to cache atomically
            if (!_usedNonces.TryAdd(nonce, now))
            {
                // Race condition: another thread added the nonce first
                XDLogger.Warn($"ValidateNonce: Duplicate nonce detected (race condition). nonce={nonce}, client={clientIp}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collects expired keys first and removes them in a second loop. Enumerating a
        /// ConcurrentDictionary while other threads add entries is allowed, and the newest entries
        /// may or may not be seen.
        /// </summary>
        private void CleanupExpiredNonces(DateTimeOffset currentTime)
        {
            lock (_nonceCleanupLock)
            {
                // Only entries strictly older than currentTime minus 10 minutes are removed; an
                // entry stamped exactly at the threshold stays until a later pass.
                DateTimeOffset expirationThreshold = currentTime.AddMinutes(-_nonceExpirationMinutes);
                var expiredNonces = new List<string>();

                foreach (KeyValuePair<string, DateTimeOffset> kvp in _usedNonces)
                {
                    if (kvp.Value < expirationThreshold)
                    {
                        expiredNonces.Add(kvp.Key);
                    }
                }

                foreach (string nonce in expiredNonces)
                {
                    // TryRemove returns false without throwing if the key has already gone, for
                    // example after the Clear in Stop.
                    _usedNonces.TryRemove(nonce, out _);
                }

                if (expiredNonces.Count > 0)
                {
                    XDLogger.DebugSolo($"{nameof(CleanupExpiredNonces)}: Removed {expiredNonces.Count} expired nonces from cache.");
                }
            }
        }

        /// <summary>
        /// Per-connection loop on a handler task. Each Read is decoded as ASCII and treated as
        /// exactly one command, with no delimiter framing. Checks run in a fixed order: parse, API
        /// key present, hash, nonce, unique ID. A failed check sends a bad-data response and leaves
        /// the connection open for the next request. A cancel command is answered directly and ends
        /// the connection, and every other command is queued.
        /// </summary>
        private void HandleXDClient(TcpClient client, CancellationTokenSource cancellationTokenSource)
        {
            // Process the XD client
            byte[] bytes = new byte[8192];
            string data = string.Empty;
            // Declared before the try so the catch can still log it when GetStream or the endpoint
            // lookup throws.
            string clientIp = string.Empty;
            try
            {
                NetworkStream stream = client.GetStream();
                clientIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                int i;
                while (_isServerRunning)
                {
                    // Read the request from XD
                    i = stream.Read(bytes, 0, bytes.Length);
                    // A Read that returns zero bytes means the peer closed its side; the loop ends
                    // and finally closes the socket.
                    if (i == 0)
                    {
                        XDLogger.DebugSolo($"Client {clientIp} closed the connection");
                        break;
                    }
                    // Decode the received data
                    data = Encoding.ASCII.GetString(bytes, 0, i);

                    // Checked only after a Read returns, so on a cancelled server this connection
                    // still waits for the next data or disconnect.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        XDLogger.DebugSolo("Cancellation requested, closing client connection");
                        return;
                    }

                    XDLogger.DebugSolo($"{nameof(HandleXDClient)}. request received from clientIp:{clientIp}, bytesRead:{i}");
                    // A fresh source is created per request; only charges register it in
                    // _paymentsStatus, but every queued tuple carries one.
                    var paymentCancellationTokenSource = new CancellationTokenSource();

                    CashlogyCommandBase command = CommandParserAndCreator.TryParseCommand(data);
                    if (command == null)
                    {
                        XDLogger.Error($"{nameof(HandleXDClient)} error: failed to parse command. client={clientIp}, data={data}");
                        // super edge case. if we were unable to construct a command, we cant use our standard API for sending the response back to XD. Hence we manually send this response.
                        Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseErrorBadData, clientIp, client);
                        // continue keeps the connection open so the client can send its next
                        // request.
                        continue;
                    }

                    // Validate API key presence and correctness
                    if (command.ApiKeyMandatory && string.IsNullOrEmpty(command.ApiKeyHash))
                    {
                        XDLogger.Error($"{nameof(HandleXDClient)} error: api key is missing. client={clientIp}");
                        Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseErrorBadData, clientIp, client);
                        continue;
                    }
                    // The hash is checked before the nonce is recorded, so a request with a wrong
                    // hash does not use up its nonce. Only commands with ApiKeyMandatory set go
                    // through the key, nonce and hash checks; raw, initialize and exit commands
                    // skip them.
                    if (command.ApiKeyMandatory && !Hash.CheckHash($"{command.NOnce}@{_apiSecret}", command.ApiKeyHash, Hash.HashType.SHA256, _encoding))
                    {
                        XDLogger.Error($"{nameof(HandleXDClient)} error: api key is invalid. client={clientIp}");
                        Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseErrorBadData, clientIp, client);
                        continue;
                    }

                    // Validate nonce to prevent replay attacks
                    if (command.ApiKeyMandatory && !ValidateNonce(command.NOnce, clientIp))
                    {
                        XDLogger.Error($"{nameof(HandleXDClient)} error: nonce validation failed (replay attack or expired). client={clientIp}, nonce={command.NOnce}");
                        Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseErrorBadData, clientIp, client);
                        continue;
                    }

                    // Only transaction commands (charge, dispense, cancel) set UniqueIdMandatory;
                    // the two configuration commands are built with it false.
                    if (command.UniqueIdMandatory && string.IsNullOrEmpty(command.UniqueId))
                    {
                        XDLogger.Error($"{nameof(HandleXDClient)} error: unique id is missing. client={clientIp}");
                        Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseErrorBadData, clientIp, client);
                        continue;
                    }

                    if (command.CommandType == CashlogyCommandType.ChargeTransaction)
                    {
                        // TryAdd keeps the existing source when the UniqueId is already
                        // registered, so a cancel for that id signals the first charge's source,
                        // not this one.
                        _paymentsStatus.TryAdd(command.UniqueId, paymentCancellationTokenSource);
                    }
                    else if (command.CommandType == CashlogyCommandType.CancelTransaction)
                    {
                        // Handled inline instead of queued, so a cancel can act while the matching
                        // charge is still being processed by the queue task.
                        ProcessCancelPaymentCommand(command, clientIp, client);
                        break; // close the client connection
                    }
                    // Dispense, configuration and raw commands also reach this point; the handler
                    // goes straight back to Read while the queue task deals with the request
                    // later.
                    _requestQueue.Add((paymentCancellationTokenSource, command, clientIp, client));
                }

                return;
            }
            catch (Exception e)
            {
                // Cancellation is logged as a normal shutdown rather than as an error.
                if (e is OperationCanceledException)
                {
                    XDLogger.DebugSolo("Operation canceled, closing client connection");
                }
                else
                {
                    XDLogger.Error(e, $"{nameof(HandleXDClient)}: Exception while reading from client " + clientIp);
                }
                return;
            }
            finally
            {
                try
                {
                    // Runs on every exit path, including the cancel and closed-by-peer breaks.
                    client.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks up the charge registered under the command's UniqueId, cancels its source, replies
        /// with the success code and closes the socket. An unknown id gets the unique-id-not-found
        /// warning instead. An id whose source is already cancelled gets no reply, and the caller's
        /// finally closes the connection.
        /// </summary>
        private void ProcessCancelPaymentCommand(CashlogyCommandBase command, string clientIp, TcpClient client)
        {
            if (!_paymentsStatus.TryGetValue(command.UniqueId, out CancellationTokenSource paymentCancellationTokenSource))
            {
                XDLogger.Warn($"ProcessCancelPaymentCommand warning: unique id not found. client={clientIp}, uniqueId={command.UniqueId}");
                Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseWarningUniqueIdNotFound, clientIp, client);
                client.Close();
                return;
            }

            if (paymentCancellationTokenSource.IsCancellationRequested)
            {
                //do nothing
                return;
            }
            paymentCancellationTokenSource.Cancel();
            // Blocks on the send so the reply is written before Close runs.
            Cashlogy.TCPSendResponseToXDClient(Cashlogy.ResponseSuccessCode, clientIp, client).GetAwaiter().GetResult();
            client.Close();
        }
        /// <summary>
        /// The only consumer of _requestQueue. Each request is awaited to completion before the
        /// next Take, so device work is strictly sequential. Once the token is cancelled, Take
        /// throws OperationCanceledException, which ends the task.
        /// </summary>
        private async Task ProcessQueue(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                (CancellationTokenSource PaymentCancellationTokenSource, CashlogyCommandBase Command, string ClientIp, TcpClient Client) xdRequest = _requestQueue.Take(cancellationToken);
                await _cashlogy.ProcessIncomingCommand(xdRequest, cancellationToken);
            }
        }
    }
}
