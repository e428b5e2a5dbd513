/*
 * Carries a serialized command between terminals as a transactional operation. The constructors
 * assign fresh message and transaction Guids and capture the local server identity; the ICommand
 * constructor also stores the command as JSON along with its type name. MakeDeliverable flattens
 * the fields into a "[NP]KEY[EQ]value" string, caches it for ToMessageString and wraps the message
 * in a DeliverableMessage. ParseMessage rebuilds a new instance from such a string. Responses
 * arrive through AddResponse, which halts further processing and raises ResponseReceived on a
 * successful one, and DoWork hands the message to the transaction registry for execution.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Utils;
using Log = RalnoRa.Utils.Log;

namespace RalnoRa.Entities.SyncServer
{
    public class OperationMessage : INetworkMessage, ITransactionalOperationMessage, ISynchronousNetworkMessage
    {
        #region Construtores, Destrutores

        public OperationMessage()
        {
            Identifier = Guid.NewGuid();
            TransactionId = Guid.NewGuid();
            ServerIdentity = NetworkSyncUtils.MakeSelfIdentifier(false);
            _responseList = new System.Collections.Generic.List<object>();
            _continueProcessing = true;
        }

        /// <summary>
        /// OperationType is derived from the command's runtime type. CommandType keeps the full
        /// type name, so the receiver can tell which type the JSON in Command represents.
        /// </summary>
        public OperationMessage(System.Windows.Input.ICommand command) : this()
        {
            OperationType = TransactionOperationManagerHelpers.GetOperationTypes(command.GetType());
            Command = JsonConvert.SerializeObject(command);
            CommandType = command.GetType().FullName;
        }

        ~OperationMessage()
        {
            this.ResponseReceived = null;
        }

        #endregion
        #region Propriedades (públicas)

        public Guid Identifier { get; set; }
        public ServerIdentifier ServerIdentity { get; set; }

        #region INetworkMessage

        public bool RequiresResponse { get; set; }

        public void RaiseResponse (bool Status)
        {
            RaiseResponse (Status, null);
        }

        /// <summary>
        /// Invokes the event only when it has subscribers; the public overload passes no response
        /// message.
        /// </summary>
        private void RaiseResponse (bool Status, INetworkMessageResponse msg)
        {
            if (ResponseReceived != null)
            {
                var e = new ResponseReceivedEventArgs();

                e.Status = Status;
                e.ResponseMessage = msg;
                ResponseReceived.Invoke(this, e);
            }
        }

        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        /// <summary>
        /// The response must be an OperationResponseMessage, or the cast throws
        /// InvalidCastException after the response has already been added to the list. Unsuccessful
        /// responses are only stored. The first successful one sets ContinueProcessing to false and
        /// raises the event, and each later successful one raises it again.
        /// </summary>
        public void AddResponse(INetworkMessageResponse response)
        {
            _responseList.Add(response);

            if(((OperationResponseMessage)response).Status)
            {
                _continueProcessing = false;
                RaiseResponse(true, response);
            }
        }

        /// <summary>
        /// True from construction until a response with a successful Status arrives through
        /// AddResponse.
        /// </summary>
        public bool ContinueProcessing
        {
            get
            {
                return this._continueProcessing;
            }
        }
        #endregion
        #endregion
        #region Propriedades ITransactionOperation
        public TransactionalOperationType OperationType { get; set; }
        public TransactionalOperationReturnType OperationReturnType { get; set; }
        public string Command { get; set; }
        public string CommandType { get; set; }
        public Guid TransactionId { get; set; }

        public string ManagerIdentifier { get; set; }

        #endregion

        #region Variáveis (privadas)

        private bool _continueProcessing;
        /// <summary>
        /// Only MakeDeliverable fills this, so ToMessageString returns null on a new or parsed
        /// instance.
        /// </summary>
        private string _messageString;
        private readonly System.Collections.Generic.List<object> _responseList;

        #endregion
        /// <summary>
        /// MakeDeliverable and ParseMessage share these keys, and both must use the same text or
        /// the field is dropped on parse. The server identifier key is instead written as a literal
        /// in both places.
        /// </summary>
        private static class Grammar
        {
            #region termos (privadas)

            public const string MESSAGE_IDENTIFIER = "MESSAGEIDENTIFIER";
            public const string OPERATION_TYPE = "OPTYPE";
            public const string OPERATION_NAME = "OPNAME";
            public const string OPERATION_PARAMS = "OPPARAMETERS";
            public const string OPERATION_RETURN_TYPE = "OPRETURNTYPE";
            public const string OPERATION_TRANSACTION_ID = "TRANSACTIONID";
            public const string MANAGER_ID = "MANAGERID";

            #endregion
        }

        #region Implementações INetworkMessage


        public string ToMessageString()
        {
            return this._messageString;
        }

        public DeliverableMessage MakeDeliverable ()
        {
            var newMsg = new DeliverableMessage();

            // Refreshes the sender identity at send time, overwriting any value set earlier.
            this.ServerIdentity = NetworkSyncUtils.MakeSelfIdentifier(false);
            var serverIdentifierString = JsonConvert.SerializeObject(this.ServerIdentity);
            // Base64 output holds only letters, digits, "+", "/" and "=", so the encoded identity
            // cannot contain the "[NP]" or "[EQ]" delimiters.
            serverIdentifierString = Convert.ToBase64String(Encoding.UTF8.GetBytes(serverIdentifierString));

            var message = new StringBuilder();

            // Message Identifier
            message.Append("[NP]");
            // Every field, including the first, is preceded by "[NP]", so the string starts with a
            // separator, e.g. "[NP]MESSAGEIDENTIFIER[EQ]<guid>[NP]TRANSACTIONID[EQ]<guid>...".
            message.Append(Grammar.MESSAGE_IDENTIFIER);
            message.Append("[EQ]");
            message.Append(this.Identifier.ToString());

            //TransactionIdentifier
            message.Append("[NP]");
            message.Append(Grammar.OPERATION_TRANSACTION_ID);
            message.Append("[EQ]");
            message.Append(this.TransactionId.ToString());

            // Terminal que enviou a operação

            message.Append("[NP]");
            message.Append("SERVERIDENTIFIER");
            message.Append("[EQ]");
            message.Append(serverIdentifierString);

            // Operation Type
            message.Append("[NP]");
            message.Append(Grammar.OPERATION_TYPE);
            message.Append("[EQ]");
            // Enums are appended by their ToString name, which ParseMessage reads back with
            // Enum.TryParse.
            message.Append(this.OperationType);

            //Operation Name
            message.Append("[NP]");
            message.Append(Grammar.OPERATION_NAME);
            message.Append("[EQ]");
            message.Append(this.CommandType);

            //Operation Params Type
            message.Append("[NP]");
            message.Append(Grammar.OPERATION_RETURN_TYPE);
            message.Append("[EQ]");
            message.Append(this.OperationReturnType);

            //Operation Params
            message.Append("[NP]");
            message.Append(Grammar.OPERATION_PARAMS);
            message.Append("[EQ]");
            // The command JSON is appended as is, with no encoding.
            message.Append(this.Command);

            //Generic MANAGERID
            message.Append("[NP]");
            message.Append(Grammar.MANAGER_ID);
            message.Append("[EQ]");
            // A null ManagerIdentifier appends nothing, so it parses back as an empty string.
            message.Append(this.ManagerIdentifier);
            
            // Only the keyed fields travel; RequiresResponse and the collected responses are not
            // part of the string.
            this._messageString = message.ToString();


            // The message adds itself to the deliverable, keyed by its own type.
            newMsg.AddMessage(typeof (OperationMessage), this);

            return newMsg;
        }

        /// <summary>
        /// Converte a mensagem recebida
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            // Any key missing from the input leaves its value as the empty string.
            string msgIdentifier = "";
            string transactionID = "";
            string serverIdentifierString = "";
            string operationType = "";
            string operationName = "";
            string operationParams = "";
            string operationReturnType = "";
            string managerID = "";

            // The result is always a new instance; this object's fields are neither read nor
            // changed.
            var operation = new OperationMessage();
            var messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            foreach(var t in messageParameters)
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(t);
                } catch
                {
                    // Parameters that GetMessageKeyValue cannot split are skipped instead of
                    // failing the whole parse.
                    continue;
                }
                

                // Unknown keys are ignored, and a repeated key keeps its last value.
                switch (keyValue[0])
                {
                    case Grammar.MESSAGE_IDENTIFIER:
                    {
                        msgIdentifier = keyValue[1];
                        break;
                    }
                    case Grammar.OPERATION_TRANSACTION_ID:
                    {
                        transactionID = keyValue[1];
                        break;
                    }
                    case "SERVERIDENTIFIER":
                    {
                        serverIdentifierString = keyValue[1];
                        break;

                    }
                    case Grammar.OPERATION_TYPE:
                    {
                        operationType = keyValue[1];
                        break;
                    }
                    case Grammar.OPERATION_RETURN_TYPE:
                    {
                        operationReturnType = keyValue[1];
                        break;
                    }
                    case Grammar.OPERATION_PARAMS:
                    {
                        operationParams = keyValue[1];
                        break;
                    }
                    case Grammar.OPERATION_NAME:
                    {
                        operationName = keyValue[1];
                        break;
                    }
                    case Grammar.MANAGER_ID:
                        {
                            managerID = keyValue[1];
                            break;
                        }

                }
            }

            // Without a server identifier, the method returns a fresh default message with new
            // Guids and discards everything else it parsed.
            if (string.IsNullOrWhiteSpace(serverIdentifierString)) 
            {
                return new OperationMessage();
            }

            // Invalid Base64 throws FormatException, which is not caught here.
            var serverIdentifierStringBytes = Convert.FromBase64String(serverIdentifierString);
            serverIdentifierString = Encoding.UTF8.GetString(serverIdentifierStringBytes);

            TransactionalOperationType transactionalOperationType;
            TransactionalOperationReturnType transactionalOperationReturnType;
            // The results are ignored, so an unparsable or empty value leaves the enum at its
            // default, zero.
            Enum.TryParse(operationType, out transactionalOperationType);
            Enum.TryParse(operationReturnType, out transactionalOperationReturnType);
            // A missing or malformed message or transaction identifier throws FormatException from
            // the Guid constructor.
            operation.Identifier = new Guid(msgIdentifier);
            operation.TransactionId = new Guid(transactionID);
            operation.ServerIdentity = JsonConvert.DeserializeObject<ServerIdentifier>(serverIdentifierString);
            operation.OperationType = transactionalOperationType;
            operation.OperationReturnType = transactionalOperationReturnType;
            operation.CommandType = operationName;
            operation.Command = operationParams;
            operation.ManagerIdentifier = managerID;

            return operation;
        }

        /// <summary>
        /// The sender argument is not used.
        /// </summary>
        public void DoWork(object sender)
        {
            TransactionOperationRegistry.Instance.Execute(this);
        }

        #endregion Implementações INetworkMessage
    }
}
