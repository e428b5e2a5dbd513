/*
 * Builds and reads the text messages passed between network peers, and holds two criteria classes
 * for selecting documents and paging. A message body is a chain of KEY[EQ]value parameters joined
 * by [NP]. DeliverableMessage.AddMessage reads a body through INetworkMessage.ToMessageString,
 * appends MESSAGETYPE and a fresh MESSAGEID, and closes it with [EOM]. ShutdownMessage and
 * SyncMessage each set their body field inside MakeDeliverable before passing themselves to
 * AddMessage, so the body must be ready before that call. SyncMessage.ParseMessage reverses its
 * own encoding: it splits parameters with NetworkMessageUtils and restores the object from Base64
 * JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Timers;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    #region TimedBlockingQueue
    #endregion

    #region DeliverableMessage
    /// <summary>
    /// Holds one finished message string and the type it was built from. PrepMessage returns that
    /// string, whether it came from a constructor or from AddMessage.
    /// </summary>
    public class DeliverableMessage
    {
        /// <summary>
        /// Leaves PrepMessage and Type null until AddMessage is called.
        /// </summary>
        public DeliverableMessage()
        {
        }

        /// <summary>
        /// A message already written out in full (identifier, parameters and end mark), such as
        /// a reply built with NetworkMessageBuilder.
        /// </summary>
        public DeliverableMessage(string preparedMessage)
        {
            _message = preparedMessage;
        }
        
        public Type Type { get { return _type; } }
        public string PrepMessage { get { return _message;} }
        private string _message;
        private Type _type;

        /// <summary>
        /// Reads the body through ToMessageString, so the caller must have prepared it first. For a
        /// body OPERATION[EQ]Create the result is
        /// OPERATION[EQ]Create[NP]MESSAGETYPE[EQ]RalnoRa.Entities.SyncMessage[NP]MESSAGEID[EQ]&lt;guid&gt;[EOM].
        /// The type is written through Type.ToString, which gives its full name. Each call draws a
        /// new GUID, so two calls on one message give different ids.
        /// </summary>
        public void AddMessage(Type messageType, INetworkMessage message)
        {
            _type = messageType;

            StringBuilder sb = new StringBuilder();
            sb.Append(message.ToMessageString());
            sb.Append("[NP]");
            sb.Append("MESSAGETYPE");
            sb.Append("[EQ]");
            sb.Append(messageType);
            sb.Append("[NP]");
            sb.Append("MESSAGEID");
            sb.Append("[EQ]");
            sb.Append(Guid.NewGuid().ToString());
            sb.Append("[EOM]");

            _message = sb.ToString();
        }

        /// <summary>
        /// Returns a fragment with a leading separator, ready to append to a body:
        /// GetNewParameter("ID", "7") gives [NP]ID[EQ]7. A null or empty key or value gives an
        /// empty string, so the parameter is dropped rather than written empty.
        /// </summary>
        public static string GetNewParameter(string key, string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(key))
                return "";

            return string.Format("{0}{1}{2}", "[NP]", key, "[EQ]" + value);
        }

        /// <summary>
        /// The integer goes through ToString, so 0 gives [NP]KEY[EQ]0 and is never dropped.
        /// </summary>
        public static string GetNewParameter(string key, int value)
        {
            return GetNewParameter(key, value.ToString());
        }
    }
    #endregion

    #region Identifier
    #endregion

    #region ShutdownMessage
    /// <summary>
    /// Carries no parameters; its body is only the shutdown identifier.
    /// </summary>
    public class ShutdownMessage : INetworkMessage
    {
        private string _messageString;

        public ShutdownMessage()
        {
        }

        /// <summary>
        /// Returns null until MakeDeliverable has set the body.
        /// </summary>
        public string ToMessageString()
        {
            return _messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            DeliverableMessage deliverableMessage = new DeliverableMessage();
            StringBuilder sb = new StringBuilder();

            // AddMessage reads back the value stored in _messageString here through
            // ToMessageString.
            sb.Append(Grammar.SHUTDOWN_IDENTIFIER);
            _messageString = sb.ToString();

            deliverableMessage.AddMessage(typeof(ShutdownMessage), this);

            return deliverableMessage;
        }

        /// <summary>
        /// Incoming shutdown text cannot be turned back into an object through this method; it
        /// always throws.
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            throw new NotSupportedException();
 
        }

        public static class Grammar
        {
            public const string SHUTDOWN_IDENTIFIER = "REMOVEME";
        }

        /// <summary>
        /// The receiving side handles this message by its type, so the message itself has no
        /// work to do.
        /// </summary>
        public void DoWork(object sender)
        {
        }
    }
    #endregion

    #region SyncMessage
    /// <summary>
    /// Carries one object and the operation to apply to it. The object travels as Base64 of its
    /// JSON, and the Base64 alphabet has no brackets, so the object's text cannot break the [NP]
    /// and [EQ] framing.
    /// </summary>
    public class SyncMessage : INetworkMessage
    {
        private string _messageString;

        public SyncMessage()
        {
        }

        public string ToMessageString()
        {
            return _messageString;
        }

        /// <summary>
        /// Written as the enum member name, such as Update, and matched by that exact text when
        /// parsed.
        /// </summary>
        public OperationType Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Written as the type's full name with no assembly part. When parsing, the name is looked
        /// up only in the assembly that holds SyncMessage, so a type from another assembly comes
        /// back null.
        /// </summary>
        public Type ObjectType
        {
            get;
            set;
        }
        public Object Object
        {
            get;
            set;
        }

        public static class Grammar
        {
            public const string SYNC_OPERATION_PARAMETER = "OPERATION";
            public const string SYNC_OBJECTTYPE_PARAMETER = "OBJECTTYPE";
            public const string SYNC_OBJECT_PARAMETER = "OBJECT";
        }

        public enum OperationType
        {
            Create, Read, Update, Delete
        }

        /// <summary>
        /// Calls the interface method on a throwaway instance; the returned value is a new
        /// SyncMessage built inside ParseMessage.
        /// </summary>
        public static SyncMessage Parse(string networkMessage)
        {
            INetworkMessage p = new SyncMessage();
            return (SyncMessage)p.ParseMessage(networkMessage);
        }

        public DeliverableMessage MakeDeliverable()
        {
            DeliverableMessage deliverableMessage = new DeliverableMessage();

            // ObjectType must be set before this call. Convert.ChangeType needs Object to be of
            // ObjectType or convertible to it, otherwise it throws.
            string rObject = (string)Newtonsoft.Json.JsonConvert.SerializeObject(Convert.ChangeType(Object, ObjectType));
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(rObject);
            rObject = System.Convert.ToBase64String(toEncodeAsBytes);

            
            StringBuilder sb = new StringBuilder();
            sb.Append(Grammar.SYNC_OPERATION_PARAMETER);
            sb.Append("[EQ]");
            sb.Append(Operation);

            sb.Append("[NP]");
            sb.Append(Grammar.SYNC_OBJECTTYPE_PARAMETER);
            sb.Append("[EQ]");
            sb.Append(ObjectType);

            sb.Append("[NP]");
            sb.Append(Grammar.SYNC_OBJECT_PARAMETER);
            sb.Append("[EQ]");
            sb.Append(rObject);

            _messageString = sb.ToString();

            deliverableMessage.AddMessage(typeof(SyncMessage), this);

            return deliverableMessage;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            string rOperation = "";
            string rObjectType = "";
            string rObject = "";
            SyncMessage sm = new SyncMessage();

            // Each parameter is split into a key and a value. A parameter that cannot be split is
            // skipped, an unknown key is ignored, and when a key repeats the last value wins.
            string[] messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            for (int i = 0; i < messageParameters.Length; i++)
            {
                string[] keyValue = new string[] { };

                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(messageParameters[i]);
                }
                catch
                {
                    continue;
                }

                switch (keyValue[0])
                {
                    case Grammar.SYNC_OPERATION_PARAMETER:
                        rOperation = keyValue[1];
                        break;
                    case Grammar.SYNC_OBJECTTYPE_PARAMETER:
                        rObjectType = keyValue[1];
                        break;
                    case Grammar.SYNC_OBJECT_PARAMETER:
                        rObject = keyValue[1];
                        break;
                    default:
                        continue;
                }
            }

            // If any of the three parameters is missing or empty, a blank SyncMessage comes back.
            // Its Operation is Create, the enum's default, and its ObjectType and Object are null.
            if (rOperation == "" || rObjectType == "" || rObject == "")
                return new SyncMessage();

            // Text that matches none of the four names leaves Operation at Create.
            switch (rOperation)
            {
                case "Create":
                    sm.Operation = OperationType.Create;
                    break;
                case "Read":
                    sm.Operation = OperationType.Read;
                    break;
                case "Delete":
                    sm.Operation = OperationType.Delete;
                    break;
                case "Update":
                    sm.Operation = OperationType.Update;
                    break;
            }


            sm.ObjectType = typeof(SyncMessage).Assembly.GetType(rObjectType, false);
            // Decoding, the rewrite and deserialization share one try. Any failure among them
            // leaves Object null, while Operation and ObjectType stay set.
            try
            {
                byte[] toEncodeAsBytes = System.Convert.FromBase64String(rObject);
                rObject = System.Text.Encoding.UTF8.GetString(toEncodeAsBytes);

                // Rewrites the assembly part of the LongText FieldType reference inside the JSON.
                // It becomes RalnoRa.NET when XDProgram is XDNECUA or XDTata, and RalnoRa
                // otherwise, before Json.NET reads the text.
                if (Utils.SolroMex.XDProgram != License.XDProg.XDNECUA && Utils.SolroMex.XDProgram != License.XDProg.XDTata)
                {
                    rObject = rObject.Replace("\"FieldType\":\"RalnoRa.Entities.LongText, RalnoRa.NET,", "\"FieldType\":\"RalnoRa.Entities.LongText, RalnoRa,");
                }
                else
                {
                    rObject = rObject.Replace("\"FieldType\":\"RalnoRa.Entities.LongText, RalnoRa,", "\"FieldType\":\"RalnoRa.Entities.LongText, RalnoRa.NET,");
                }

                sm.Object = (Newtonsoft.Json.JsonConvert.DeserializeObject(rObject, sm.ObjectType));
            }
            catch
            {
                sm.Object = null;
            }

            return sm;
        }

        /// <summary>
        /// The receiving side handles this message by its type, so the message itself has no
        /// work to do.
        /// </summary>
        public void DoWork(object sender)
        {
        }
    }
    #endregion

    #region DocumentSelectionCriteria
    public partial class DocumentSelectionCriteria
    {
        public int? TypeId { get; set; }
        public int? SeriesId { get; set; }

        public long? InitialNumber { get; set; }
        public long? FinalNumber { get; set; }
        public string InitialEntity { get; set; }
        public string FinalEntity { get; set; }
        public int? InitialSalesman { get; set; }
        public int? FinalSalesman { get; set; }
        public int? InitialSalesZone { get; set; }
        public int? FinalSalesZone { get; set; }
        public DateTime? InitialDate { get; set; }
        public DateTime? FinalDate { get; set; }
        private List<string> _invoiceTypes;
        /// <summary>
        /// An empty list is stored as null, so the getter returns either null or a non-empty list
        /// and callers need only a null check.
        /// </summary>
        public List<string> InvoiceTypes
        {
            get
            {
                return _invoiceTypes;
            }
            set
            {
                if ((value != null) && (value.Count > 0))
                {
                    _invoiceTypes = value;
                }
                else
                {
                    _invoiceTypes = null;
                }
            }
        }
        private List<int> _seriesIds;
        /// <summary>
        /// Same rule as InvoiceTypes: an empty list becomes null.
        /// </summary>
        public List<int> SeriesIds
        {
            get
            {
                return _seriesIds;
            }
            set
            {
                if ((value != null) && (value.Count > 0))
                {
                    _seriesIds = value;
                }
                else
                {
                    _seriesIds = null;
                }
            }
        }
        public int Id { get; set; }
        public Guid DocGuid { get; set; }
        public EDocumentType? DocumentType { get; set; }
        public DateFilterCriteria? DateFilterCriteria { get; set; }
        private bool _isReceipt = false;
        public bool IsReceipt
        {
            get
            {
                return _isReceipt;
            }
            set
            {
                _isReceipt = value;
            }
        }
        /// <summary>
        /// Defaults to -1, not 0.
        /// </summary>
        private int _entityType = -1;
        public int EntityType
        {
            get
            {
                return _entityType;
            }
            set
            {
                _entityType = value;
            }
        }
    }
    #endregion

    #region LimitSelectionCriteria
    /// <summary>
    /// Skip and Take carry a paging offset and count; nothing here checks their range.
    /// </summary>
    public class LimitSelectionCriteria
    {
        public int Skip { get; set; }
        public int Take { get; set; }
    }
    #endregion
}
