/*
 * Coordinates transactional commands between client terminals and the terminal that acts as
 * server. On the client side, SendCommand and SendCommandWithResult serialize a command into an
 * OperationMessage. They either send it to the server found by ServerTerminalId or, when this
 * instance is itself the server, run Execute directly. On the server side, Execute orders
 * transactions through a ConcurrentTimedQueue: StartTransaction enqueues, only the head
 * transaction's operations run, and Commit dequeues. Replies travel back through
 * DataSync.DefaultClient, while SendCommandWithResult waits on an AutoResetEvent that
 * OperationMessage_ResponseReceived signals.
 */
using NLog;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Client;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Commands;
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    public abstract class TransactionOperationManagerBase<T,T1,T2>: ITransactionOperationManager where T: ITransactionalOperationClient where T1: ITransactionalOperationMessage where T2: ITransactionalOperationMessageResponse
    {
        /// <summary>
        /// Both values come from IniFile as milliseconds. QUEUE_TIMEOUT bounds each queued
        /// transaction's life and is restarted for the head on each of its messages; CLIENT_TIMEOUT
        /// bounds how long a caller waits.
        /// </summary>
        private readonly TimeSpan QUEUE_TIMEOUT = new TimeSpan(0,0,0,0, IniFile.TransactionOperationQueueTimeout);
        private readonly TimeSpan CLIENT_TIMEOUT = new TimeSpan(0,0,0,0, IniFile.TransactionOperationClientTimeout);
        private readonly ConcurrentTimedQueue<OperationDetail> _queue = new ConcurrentTimedQueue<OperationDetail>();
        private readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private T Receiver { get; set; }
        /// <summary>
        /// Set by OperationMessage_ResponseReceived and cleared at the start of each
        /// SendCommandWithResult call, so every call on this instance shares it.
        /// </summary>
        private T2 OperationResponse { get; set; }
        public int ServerTerminalId { get; set; }

        public string Identifier => identifier;

        private sealed class OperationDetail : IOperationDetail
        {
            public int TerminalId { get; set; }
            
            public Guid TransactionId { get; set; }
            public DateTime TransactionDate { get; set; }
            public ITransactionalOperationMessage Message { get; internal set; }

            /// <summary>
            /// Identity is terminal plus transaction. TransactionDate is left out because Execute
            /// compares a freshly stamped detail with the queued head, and their dates would
            /// differ.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is OperationDetail detail) || TerminalId != detail.TerminalId)
                {
                    return false;
                }

                return TransactionId.Equals(detail.TransactionId);

            }

            public override int GetHashCode()
            {
                var hashCode = 47452914;
                hashCode = hashCode * -1521134295 + TerminalId.GetHashCode();
                hashCode = hashCode * -1521134295 + TransactionId.GetHashCode();
                hashCode = hashCode * -1521134295 + TransactionDate.GetHashCode();
                return hashCode;
            }
        }

        protected TransactionOperationManagerBase(string identifier)
        {
            this.identifier = identifier;
        }

        /// <summary>
        /// Status false marks an error, and Command carries the error text, which
        /// SendCommandWithResult throws as the exception message.
        /// </summary>
        public ITransactionalOperationMessageResponse BuildErrorResponse(ITransactionalOperationMessage operationMessage, string message)
        {
            return new OperationResponseMessage {
                MessageIdentifier = operationMessage.Identifier,
                ServerIdentity = operationMessage.ServerIdentity,
                Status = false,
                Command = message,
                CommandType = operationMessage.CommandType,
                OperationReturnType = operationMessage.OperationReturnType,
                OperationType = operationMessage.OperationType,
                ManagerIdentifier = Identifier
            };
        }

        /// <summary>
        /// The return type is fixed to Void. Execute's Void branch therefore runs such a command
        /// without sending a reply, and SendCommand does not wait for one.
        /// </summary>
        public ITransactionalOperationMessage BuildMessageFromCommand(ICommand command, Guid transactionId)
        {
            var message = new OperationMessage {
                RequiresResponse = true,
                OperationType = TransactionOperationManagerHelpers.GetOperationTypes(command.GetType()),
                OperationReturnType = TransactionalOperationReturnType.VoidReturnType,
                Command = Newtonsoft.Json.JsonConvert.SerializeObject(command),
                CommandType = command.GetType().FullName,
                TransactionId = transactionId,
                ManagerIdentifier = Identifier
            };
            return message;
        }

        /// <summary>
        /// The return type derived from R decides whether the server replies with a result and
        /// whether the caller waits for it.
        /// </summary>
        public ITransactionalOperationMessage BuildMessageFromCommandWithResult<R>(ICommandWithResult<R> command, Guid transactionId)
        {
            var message = new OperationMessage {
                RequiresResponse = true,
                OperationType = TransactionOperationManagerHelpers.GetOperationTypes(command.GetType()),
                OperationReturnType = TransactionOperationManagerHelpers.GetTransactionalOperationReturnType(typeof(R)),
                Command = Newtonsoft.Json.JsonConvert.SerializeObject(command),
                CommandType = command.GetType().FullName,
                TransactionId = transactionId,
                ManagerIdentifier = Identifier
            };
            return message;
        }

        /// <summary>
        /// The whole executed command, result included, is serialized into Command;
        /// SendCommandWithResult rebuilds it from there to read Result.
        /// </summary>
        public ITransactionalOperationMessageResponse BuildResponseFromCommandResult<R>(ITransactionalOperationMessage operationMessage, ICommandWithResult<R> command)
        {
            var response = new OperationResponseMessage {
                MessageIdentifier = operationMessage.Identifier,
                ServerIdentity = operationMessage.ServerIdentity,
                Status = true,
                Command = Newtonsoft.Json.JsonConvert.SerializeObject(command),
                CommandType = operationMessage.CommandType,
                OperationReturnType = operationMessage.OperationReturnType,
                OperationType = operationMessage.OperationType,
                ManagerIdentifier = Identifier
            };
            return response;
        }

        /// <summary>
        /// A non-null value of another type makes the cast throw InvalidCastException. Marking the
        /// instance as server lets CheckServerIdentifier route calls to the local Execute.
        /// </summary>
        public void SetReceiver(object value)
        {
            Receiver = (T)value;
            IsServer = true;
        }

        public virtual void Execute(ITransactionalOperationMessage message)
        {
            var detail = new OperationDetail {
                TerminalId = message.ServerIdentity.TerminalId,
                TransactionId = message.TransactionId,
                TransactionDate = DateTime.UtcNow,
                Message = message,
            };

            Logger.Debug("{messageType} received. Command: {message}. Details: {details}", typeof(T1).Name, message.CommandType, detail);

            // Any message of the head transaction, whatever its type, restarts the head's timer so
            // the active transaction does not expire between steps.
            if (_queue.Count > 0)
            {
                if (detail.TransactionId.Equals(_queue.First().TransactionId))
                {
                    _queue.ExtendLife(QUEUE_TIMEOUT);
                }
            }


            if (message.OperationType == TransactionalOperationType.StartTransaction)
            {
                // The add accessors ignore repeat subscriptions, so subscribing on every
                // StartTransaction attaches each handler only once.
                _queue.TimeoutHandler += Queue_TimeoutHandler;
                _queue.HeadChangedHandler += Queue_HeadChangedHandler;
                // A duplicate transaction id fails here. On success this method sends no reply;
                // the StartTransaction reply comes from Queue_HeadChangedHandler when the enqueue
                // leaves this transaction as the only live one.
                if (!_queue.TryEnqueue(detail, QUEUE_TIMEOUT))
                {
                    ErrorResponse(message, "Failed to enqueue Transaction");
                    return;
                }
            } else {
                if (message.OperationType == TransactionalOperationType.Commit)
                {

                    // A commit that does not come from the head transaction, or that arrives on an
                    // empty queue, is ignored without a reply.
                    if (_queue.Count <= 0 || !_queue.First().Equals(detail)) return;
                    // Removes the first live item, which the check above matched to this
                    // transaction, and disposes that item's timer.
                    if (!_queue.TryDequeue(out var op))
                    {
                        ErrorResponse(message, "Failed to commit");
                        return;
                    }

                        var commit = new Commit();
                        var messageResponse = BuildResponseFromCommandResult(message, commit);
                        messageResponse.Status = true;
                        // C# evaluates arguments left to right, so the requester's ServerIdentity
                        // is read before MakeDeliverable replaces it with this server's identity.
                        // Building the deliverable first would address the reply to this server.
                        Utils.DataSync.DefaultClient.SendIndividualMessage(messageResponse.ServerIdentity, messageResponse.MakeDeliverable());

                }
                else
                {
                    // Only the head transaction may run operations. Anything else, including a
                    // transaction still waiting in the queue, gets "Invalid Operation".
                    if (_queue.Count > 0 && _queue.First().Equals(detail))
                    {
                        try
                        {
                            // The declared return type picks the generic instantiation. For
                            // example, BoolReturnType runs ExecuteAndSendResponse<bool>, which
                            // executes against Receiver and replies with the result.
                            switch (message.OperationReturnType)
                            {
                                case TransactionalOperationReturnType.StringReturnType:
                                    ExecuteAndSendResponse<string>(message);
                                    break;
                                case TransactionalOperationReturnType.IntReturnType:
                                    ExecuteAndSendResponse<int>(message);
                                    break;
                                case TransactionalOperationReturnType.BoolReturnType:
                                    ExecuteAndSendResponse<bool>(message);
                                    break;
                                // Void commands execute without any reply, matching SendCommand,
                                // which does not wait for one.
                                case TransactionalOperationReturnType.VoidReturnType:
                                    var command = TransactionalOperationCommandFactory.GetCommand(message);
                                    command.Execute(Receiver);

                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while building or running the command becomes an error
                            // reply carrying the exception text.
                            ErrorResponse(message, ex.Message);
                        }
                    }
                    else
                    {
                        ErrorResponse(message, "Invalid Operation");
                    }
                }
            }
        }

        /// <summary>
        /// Replies only when e is the current head. Raised from TryEnqueue, e is the sole live item
        /// and passes; raised from TryDequeue, e is the item just removed, so the check returns
        /// early.
        /// </summary>
        private void Queue_HeadChangedHandler(object sender, OperationDetail e)
        {
            if (_queue.Count <= 0 || _queue.First().TransactionId != e.TransactionId)
            {
                return;
            }

                var commit = new StartTransaction();
            var messageResponse = BuildResponseFromCommandResult(e.Message, commit);
            messageResponse.Status = true; 
            Utils.DataSync.DefaultClient.SendIndividualMessage(messageResponse.ServerIdentity, messageResponse.MakeDeliverable());

        }

        /// <summary>
        /// Tells the requester whose transaction timed out in the queue that StartTransaction
        /// failed. Status false makes SendCommandWithResult throw, with the serialized command as
        /// the exception message.
        /// </summary>
        private void Queue_TimeoutHandler(object sender, OperationDetail e)
        {
            var commit = new StartTransaction();
            var messageResponse = BuildResponseFromCommandResult(e.Message, commit);
            messageResponse.Status = false;
            Utils.DataSync.DefaultClient.SendIndividualMessage(messageResponse.ServerIdentity, messageResponse.MakeDeliverable());
        }

        internal void ErrorResponse(ITransactionalOperationMessage operationMessage, string message)
        {
            ITransactionalOperationMessageResponse messageResponse = BuildErrorResponse(operationMessage, message);
            // As in the commit reply, the destination is read before MakeDeliverable overwrites
            // ServerIdentity.
            Utils.DataSync.DefaultClient.SendIndividualMessage(messageResponse.ServerIdentity, messageResponse.MakeDeliverable());
        }

        /// <summary>
        /// Runs the command on the server side and replies to the requester with the command,
        /// result included.
        /// </summary>
        private void ExecuteAndSendResponse<R>(ITransactionalOperationMessage operationMessage)
        {
            var command = TransactionalOperationCommandFactory.GetCommand<R>(operationMessage);
            command.Execute(Receiver);
            var messageResponse = BuildResponseFromCommandResult(operationMessage, command);
            Utils.DataSync.DefaultClient.SendIndividualMessage(messageResponse.ServerIdentity, messageResponse.MakeDeliverable());
        }

        /// <summary>
        /// Set only by SetReceiver. A server instance with no remote server listed executes
        /// commands locally.
        /// </summary>
        private bool IsServer;
        private AutoResetEvent _resetEvent;
        private readonly string identifier;

        public R SendCommandWithResult<R>(ICommandWithResult<R> command, Guid transactionId)
        {            
            var returnType = TransactionOperationManagerHelpers.GetTransactionalOperationReturnType(typeof(R));

            ITransactionalOperationMessage operationMessage = BuildMessageFromCommandWithResult(command, transactionId);

            // The reset event and response slot belong to the instance, so a concurrent call on
            // the same manager replaces the earlier call's event and response.
            operationMessage.ResponseReceived += OperationMessage_ResponseReceived;

            _resetEvent = new AutoResetEvent(false);
            OperationResponse = default(T2);

            ServerIdentifier si = CheckServerIdentifier(out var isSelfClient);

            if (si == null && !isSelfClient)
            {
                throw new TransactionOperationServerException("Server Identifier not found");
            }

            // Only calls that expect a result are watched; a Void return type skips both watching
            // and waiting.
            if (returnType != TransactionalOperationReturnType.VoidReturnType)
                NetworkMessageWatchList.WatchMessage(NetworkSyncUtils.Connection.AvailableServers, operationMessage);



            if (isSelfClient)
            {
                // Locally, Execute runs on this thread and its reply still goes out through
                // DataSync.DefaultClient; the wait below is the same for both paths.
                Execute(operationMessage);
            }
            else
            {
                Utils.DataSync.DefaultClient.SendIndividualMessage(si, operationMessage.MakeDeliverable());
            }

            

                // For example, R = bool gives BoolReturnType, so the call blocks up to
                // CLIENT_TIMEOUT and throws if nothing arrives. R = double maps to Void and skips
                // the wait.
                if (returnType != TransactionalOperationReturnType.VoidReturnType &&
                    !_resetEvent.WaitOne(CLIENT_TIMEOUT))
                {
                    throw new TransactionOperationServerException("No response from " + typeof(T).Name + " server.");
                }


            // A response of another type sets the event but leaves OperationResponse at default,
            // so the method falls through to default(R).
            if (OperationResponse != null)
            {
                if (!OperationResponse.Status)
                {
                    throw new TransactionOperationServerException(OperationResponse.Command);
                }

                ICommandWithResult<R> response = TransactionalOperationCommandFactory.GetCommand<R>(OperationResponse);
                return response.Result;
            }

            return default(R);

        }

        /// <summary>
        /// For example, if ServerTerminalId 5 is absent from AvailableServers on an instance with a
        /// receiver, this gives null and isSelfClient true, so calls run locally. When the server
        /// is found, it is used even on a server instance.
        /// </summary>
        private ServerIdentifier CheckServerIdentifier(out bool isSelfClient)
        {
            var si = TransactionOperationManagerHelpers.GetServerIdentifierByTerminalId(ServerTerminalId);
            isSelfClient = si == null && IsServer;
            return si;
        }

        private void OperationMessage_ResponseReceived(object sender, ResponseReceivedEventArgs e)
        {
            if (e.ResponseMessage is T2 message) OperationResponse = message;
            _resetEvent.Set();
        }

        public void SendCommand(ICommand command, Guid transactionId)
        {
            ITransactionalOperationMessage operationMessage = BuildMessageFromCommand(command, transactionId);
            var si = CheckServerIdentifier(out bool isSelfClient);

            if (si == null && !isSelfClient)
            {
                throw new TransactionOperationServerException("Server Identifier not found");
            }

            if (isSelfClient)
            {
                Execute(operationMessage);
                return;
            }

            // The send runs on a separate task so it can be bounded by CLIENT_TIMEOUT. A timed-out
            // task keeps running, and an exception inside it surfaces from Wait as
            // AggregateException.
            var task = new Task(() =>
            {
                Utils.DataSync.DefaultClient.SendIndividualMessage(si, operationMessage.MakeDeliverable(),true);
            });

            task.Start();

            if (!task.Wait(CLIENT_TIMEOUT))
            {
                throw new TransactionOperationServerException("Command " + operationMessage.CommandType + " failed to complete.");
            }
        }
    }
}
