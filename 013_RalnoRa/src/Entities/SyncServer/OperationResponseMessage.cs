/*
 * Carries the reply to a transactional operation and converts it to and from a flat text form of
 * "[NP]KEY[EQ]value" pairs. MakeDeliverable stamps this machine's server identity on the reply,
 * caches the built text for ToMessageString and wraps the object itself in a DeliverableMessage.
 * ParseMessage reads that text back into a new instance. The keys written and read must match,
 * including SERVERIDENTIFIER, which both sides spell inline rather than taking from Grammar.
 * DoWork hands a received response to NetworkMessageWatchList, the same list that
 * SendCommandWithResult in the manager base registers outgoing requests with.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using RalnoRa.Entities.SyncServer.TransactionalOperations;
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer
{
    public class OperationResponseMessage: INetworkMessageResponse, INetworkMessage, ITransactionalOperationMessageResponse
    {

        /// <summary>
        /// Alias of MessageIdentifier: both read and write the same value, and MakeDeliverable
        /// writes it under MESSAGEIDENTIFIER.
        /// </summary>
        public Guid Identifier { get => MessageIdentifier; set => MessageIdentifier = value; }

        /// <summary>
        /// Holds the text built by the last MakeDeliverable call. It is null until then, so
        /// ToMessageString returns null on an instance that was never made deliverable.
        /// </summary>
        private string _messageString;
        public Guid MessageIdentifier { get; set; }
        public ServerIdentifier ServerIdentity { get; set; }
        /// <summary>
        /// When false, Command carries error text instead of a serialized command, as
        /// BuildErrorResponse in the manager base sets it.
        /// </summary>
        public bool Status { get; set; }
        public TransactionalOperationType OperationType { get; set; }
        public TransactionalOperationReturnType OperationReturnType { get; set; }
        public string Command { get; set; }
        public string CommandType { get; set; }
        public Guid TransactionId { get; set; }
        public string ManagerIdentifier { get; set; }



        /// <summary>
        /// ParseMessage's switch compares against these exact strings, so a key changed here must
        /// change on the sending side too.
        /// </summary>
        public static class Grammar
        {
            public const string MESSAGE_IDENTIFIER = "MESSAGEIDENTIFIER";
            public const string OPERATION_STATUS = "STATUS";
            public const string OPERATION_TYPE = "OPTYPE";
            public const string OPERATION_NAME = "OPNAME";
            public const string OPERATION_PARAMS = "OPPARAMETERS";
            public const string OPERATION_RETURN_TYPE = "OPRETURNTYPE";
            public const string OPERATION_TRANSACTION_ID = "TRANSACTIONID";
            public const string MANAGER_ID = "MANAGERID";
        }

        public void DoWork(object sender)
        {

            NetworkMessageWatchList.ProcessResponse(this);

        }

        public DeliverableMessage MakeDeliverable()
        {
            var message = new DeliverableMessage();

            // Overwrites any ServerIdentity set by the caller with this machine's identity.
            // Callers that need the original destination must read ServerIdentity before calling
            // this method.
            ServerIdentity = NetworkSyncUtils.MakeSelfIdentifier(isClient: false);
            var json = JsonConvert.SerializeObject(ServerIdentity);
            // Base64 output contains no '[' or ']', so the identity JSON cannot collide with the
            // [NP] and [EQ] separators.
            json = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));


            var builder = new StringBuilder();
            builder.Append("[NP]");
            builder.Append(Grammar.MESSAGE_IDENTIFIER);
            builder.Append("[EQ]");
            builder.Append(Identifier.ToString());
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_TRANSACTION_ID);
            builder.Append("[EQ]");
            builder.Append(TransactionId.ToString());
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_STATUS);
            builder.Append("[EQ]");
            // bool formats as True or False, which bool.Parse in ParseMessage accepts.
            builder.Append(Status);
            builder.Append("[NP]");
            builder.Append("SERVERIDENTIFIER");
            builder.Append("[EQ]");
            builder.Append(json);
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_TYPE);
            builder.Append("[EQ]");
            // Enums are written by name, for example Commit, and read back with Enum.TryParse.
            builder.Append(OperationType);
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_NAME);
            builder.Append("[EQ]");
            builder.Append(CommandType);
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_RETURN_TYPE);
            builder.Append("[EQ]");
            builder.Append(OperationReturnType);
            builder.Append("[NP]");
            builder.Append(Grammar.OPERATION_PARAMS);
            builder.Append("[EQ]");
            builder.Append(Command);
            builder.Append("[NP]");
            builder.Append(Grammar.MANAGER_ID);
            builder.Append("[EQ]");
            builder.Append(ManagerIdentifier);

            this._messageString = builder.ToString();

            // Registers this object under its type rather than the text; the text is reached
            // through ToMessageString.
            message.AddMessage(typeof(OperationResponseMessage), (INetworkMessage)this);

            return message;
        }

        /// <summary>
        /// Fills a fresh instance and leaves this one untouched.
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            var serverIdentifierRaw = "";
            var transactionIdRaw = "";
            var messageIdRaw = "";
            string statusRaw = "";
            string operationType = "";
            string operationName = "";
            string returnType = "";
            string parameters = "";
            string managerIdentifier = "";
            OperationResponseMessage response = new OperationResponseMessage();

            var parameterValues = NetworkMessageUtils.GetMessageParameters(messageToParse);


            for (int i = 0; i < parameterValues.Length; i++)
            {
                string[] keyValue;
                // A parameter that GetMessageKeyValue cannot split is skipped silently. Unknown
                // keys fall through the switch, and a repeated key keeps its last value.
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameterValues[i]);
                }
                catch
                {
                    continue;
                }
                switch (keyValue[0])
                {
                    case Grammar.MESSAGE_IDENTIFIER:
                        messageIdRaw = keyValue[1];
                        break;
                    case Grammar.OPERATION_TRANSACTION_ID:
                        transactionIdRaw = keyValue[1];
                        break;
                    case "SERVERIDENTIFIER":
                        serverIdentifierRaw = keyValue[1];
                        break;
                    case Grammar.OPERATION_STATUS:
                        statusRaw = keyValue[1];
                        break;
                    case Grammar.OPERATION_TYPE:
                        operationType = keyValue[1];
                        break;
                    case Grammar.OPERATION_RETURN_TYPE:
                        returnType = keyValue[1];
                        break;
                    case Grammar.OPERATION_PARAMS:
                        parameters = keyValue[1];
                        break;
                    case Grammar.OPERATION_NAME:
                        operationName = keyValue[1];
                        break;
                    case Grammar.MANAGER_ID:
                        managerIdentifier = keyValue[1];
                        break;
                }
            }

            // Without a message identifier the result is an empty instance, with Guid.Empty
            // identifiers and Status false, rather than an exception.
            if (string.IsNullOrWhiteSpace(messageIdRaw))
            {
                return new OperationResponseMessage();
            }

            // From here parsing is strict. A malformed id, transaction id or status throws
            // FormatException to the caller; for example, a status of "yes" fails in bool.Parse.
            response.MessageIdentifier = Guid.Parse(messageIdRaw);

            response.TransactionId = new Guid(transactionIdRaw);
            response.Status = bool.Parse(statusRaw);

            var decodedBytes = Convert.FromBase64String(serverIdentifierRaw);
            serverIdentifierRaw = Encoding.UTF8.GetString(decodedBytes);
            response.ServerIdentity = JsonConvert.DeserializeObject<ServerIdentifier>(serverIdentifierRaw);
            // A name that does not parse leaves the enum at its default (zero) value instead of
            // failing.
            Enum.TryParse(operationType, out TransactionalOperationType typeResult);
            Enum.TryParse(returnType, out TransactionalOperationReturnType returnResult);
            response.ServerIdentity = JsonConvert.DeserializeObject<ServerIdentifier>(serverIdentifierRaw);
            response.OperationType = typeResult;
            response.OperationReturnType = returnResult;
            response.CommandType = operationName;
            response.Command = parameters;
            response.ManagerIdentifier = managerIdentifier;
            return response;
        }


        public string ToMessageString() => this._messageString;


        public OperationResponseMessage()
        {
        }
    }
}
