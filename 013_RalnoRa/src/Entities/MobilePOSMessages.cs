/*
 * Defines an order-line data class and several network message types that turn a payload into text
 * and back. To build a message, the payload is serialized to JSON, turned into UTF-8 bytes and
 * Base64-encoded (PostDataListMessage can compress the bytes first), then written with other
 * parameters after an identifier. MakeDeliverable stores the finished text in a private field
 * before handing the instance to a DeliverableMessage, so ToMessageString returns null until
 * MakeDeliverable has run. The static Parse methods make a blank instance and call ParseMessage,
 * which builds and returns a separate result: it reads the keys it knows, skips parameters it
 * cannot split, and returns a fresh default instance when the payload key is missing.
 * PostActionMessage also has static builders for sync success and failure replies, which can carry
 * a list of pending inbox messages.
 */
using System.Linq;
using RalnoRa.Framework;
using System.Text;
using System.Collections.Generic;
using RalnoRa.Utils;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RalnoRa.Entities.SyncServer;

namespace RalnoRa.Entities
{


    /// <summary>
    /// Data for one order line; apart from property defaults, its only logic is the nested Pizza
    /// helper.
    /// </summary>
    public class MobileOrder
    {

        public string ItemId { get; set; }
        public int ItemType { get; set; }
        public int ParentPosition { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string AdditionalInfo { get; set; }
        public string Guid { get; set; }
        public int Employee { get; set; }
        public long Time { get; set; }
        public int LineLevel { get; set; }
        public int Ratio { get; set; }
        public decimal Total { get; set; }
        public decimal LineDiscount { get; set; }
        public bool Completed { get; set; }
        public string ParentGuid { get; set; }
        /// <summary>
        /// By default a line is not service-tax free and carries a service-tax amount of 0.
        /// </summary>
        public bool IsServiceTaxFree { get; set; } = false;
        public decimal ServiceTaxValue { get; set; } = 0;
        public ReasonsCancellationBE CancellationReason { get; set; }

        public static class Pizza
        {
            /// <summary>
            /// Maps a line level to a result from 1 to 7, given numberOfParts. Levels above
            /// numberOfParts are shifted by 4 - numberOfParts, and anything that ends up outside
            /// 1..7 becomes 1. Examples: (3, 2) gives 3 + 2 = 5; (2, 2) stays 2; (6, 4) gives 6 + 0
            /// = 6; (9, 2) gives 11 and then falls back to 1; (0, 3) gives 1.
            /// </summary>
            public static int getType(int linelevel, int numberOfParts)
            {
                if (linelevel > numberOfParts)
                {
                    // With numberOfParts 1 the shift is +3, so level 2 becomes 5. With
                    // numberOfParts above 4 the shift is negative, so (7, 6) becomes 5.
                    linelevel = linelevel + (4 - numberOfParts);
                }

                // The range check runs after the shift, so both shifted and unshifted levels are
                // held to 1..7.
                if (linelevel < 1 || linelevel > 7)
                {
                    linelevel = 1;
                }

                return linelevel;
            }
        }
    }

    public class NotificationMessage : INetworkMessage
    {

        public static class Grammar
        {

            /// <summary>
            /// The identifier opens the message text. OBJECT carries the Base64 JSON of the
            /// notification, and TYPE carries its runtime type name.
            /// </summary>
            public const string NOTIFICATION_IDENTIFIER = "NOTIFICATIONNETWORKMESSAGE";
            public const string NOTIFICATION_OBJECT = "OBJECT";
            public const string NOTIFICATION_TYPE = "TYPE";
        }

        public BaseNotification Notification { get; set; }
        /// <summary>
        /// Holds the text built by MakeDeliverable. It stays null on instances made by
        /// ParseMessage.
        /// </summary>
        private string _messageString;

        public string ToMessageString()
        {
            return _messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            // The resolver gets two settings before serializing: the notification's runtime type
            // paired with the DelegateCommand<CommandParameter> type, and BaseNotification paired
            // with the member name IsPersistent.
            var jsonResolver = new IgnoreTypeContractResolver();
            jsonResolver.Ignore(Notification.GetType(), typeof(DelegateCommand<Framework.CommandParameter>));
            jsonResolver.Ignore(typeof(BaseNotification), "IsPersistent");

            var serializedNotification = JsonConvert.SerializeObject(Notification, new JsonSerializerSettings
            {
                ContractResolver = jsonResolver,
            });

            // Base64 output uses only letters, digits, '+', '/' and '=', so the encoded JSON
            // cannot contain the bracketed [NP] and [EQ] markers.
            serializedNotification = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(serializedNotification));

            // The resulting layout is NOTIFICATIONNETWORKMESSAGE[NP]OBJECT[EQ]<base64
            // json>[NP]TYPE[EQ]<type full name>.
            var sb = new StringBuilder();
            sb.Append(Grammar.NOTIFICATION_IDENTIFIER);

            sb.Append("[NP]");
            sb.Append(Grammar.NOTIFICATION_OBJECT);
            sb.Append("[EQ]");
            sb.Append(serializedNotification);

            sb.Append("[NP]");
            sb.Append(Grammar.NOTIFICATION_TYPE);
            sb.Append("[EQ]");
            // FullName carries no assembly name. When ParseMessage passes it to Type.GetType, only
            // types in the calling assembly or the core library resolve; any other name gives null
            // and an InvalidCastException.
            sb.Append(Notification.GetType().FullName);

            // The text has to be stored before the instance goes to the deliverable, because
            // ToMessageString just returns this field.
            _messageString = sb.ToString();
            deliverable.AddMessage(typeof(NotificationMessage), this);
            return deliverable;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            var objectString = "";
            var typeString = "";
            var msg = new NotificationMessage();

            string[] parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            for (int i = 1; i < parameters.Length; i++)
            {
                string[] p;
                // A parameter that GetMessageKeyValue cannot split is skipped, and parsing
                // continues with the next one.
                try { p = NetworkMessageUtils.GetMessageKeyValue(parameters[i]); } catch { continue; }

                switch (p[0])
                {
                    case Grammar.NOTIFICATION_OBJECT:
                        objectString = p[1];
                        break;
                    case Grammar.NOTIFICATION_TYPE:
                        typeString = p[1];
                        break;
                }
            }

            // With no OBJECT value, the result is a blank message with a null Notification, and
            // TYPE is never looked up.
            if (objectString == "")
            {
                return new NotificationMessage();
            }

            // This decoding is not inside a try block, so text that is not valid Base64 throws a
            // FormatException out of ParseMessage.
            var data = System.Convert.FromBase64String(objectString);
            objectString = System.Text.Encoding.UTF8.GetString(data);

            var notificationType = Type.GetType(typeString);
            // The type is checked before deserializing, so the JSON is only ever bound to a type
            // that is BaseNotification or derives from it.
            if (notificationType == null || !typeof(BaseNotification).IsAssignableFrom(notificationType))
            {
                throw new InvalidCastException("Unsupported notification type: " + typeString);
            }

            msg.Notification = (BaseNotification)JsonConvert.DeserializeObject(objectString, notificationType);
            return msg;
        }

        /// <summary>
        /// The instance made here only supplies ParseMessage. The message returned is a separate
        /// object.
        /// </summary>
        public static NotificationMessage Parse(string networkMessage)
        {
            var nm = new NotificationMessage();
            return (NotificationMessage) nm.ParseMessage(networkMessage);
        }

        /// <summary>
        /// Passes the parsed notification to NotificationManager.InternalNotify. It is null when
        /// the message had no OBJECT parameter.
        /// </summary>
        public void DoWork(object sender)
        {
            NotificationManager.InternalNotify(Notification);
        }
    }

    public class PostActionMessage : INetworkMessage
    {
        private string messageString;

        public static class Grammar
        {
            public const string POST_ACTION_IDENTIFIER = "POSTQUEUE";
            public const string ACTION_PARAMETER = "QUEUE";
            public const string ACTION_SYNC_SUCCESS = "QUEUESYNCSUCCESS";
            public const string ACTION_SYNC_FAILURE = "QUEUESYNCFAILED";
        }

        /// <summary>
        /// Defaults to the local protocol version. ParseMessage overwrites it when the incoming
        /// text has a PROTOCOLVERSION parameter.
        /// </summary>
        public int ProtocolVersion { get; set; } = PostProtocolVersion.ProtocolVersion;
        public MobileAction Action;
        public String Token;

        public string ToMessageString()
        {
            return messageString;
        }

        public static PostActionMessage Parse(string networkMessage)
        {
            var nm = new PostActionMessage();
            return (PostActionMessage)nm.ParseMessage(networkMessage);
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            // The action is serialized with default settings, so its property names keep their
            // declared casing; the other message types here use camelCase.
            var serializedAction = JsonConvert.SerializeObject(Action);
            serializedAction = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(serializedAction));

            var msgBuilder = new NetworkMessageBuilder();
            msgBuilder.IdentifyMessage(Grammar.POST_ACTION_IDENTIFIER);
            msgBuilder.AddMessageParameter(Grammar.ACTION_PARAMETER, serializedAction);

            // TOKEN is a literal key, not a Grammar constant. ParseMessage matches the same
            // literal.
            msgBuilder.AddMessageParameter("TOKEN", Token);

            messageString = msgBuilder.ToString();
            deliverable.AddMessage(typeof(PostActionMessage), this);
            return deliverable;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            var actionString = "";
            var mepMsg = new PostActionMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (var i = 0; i < parameters.Length; i++)
            {
                string[] p;
                try { p = NetworkMessageUtils.GetMessageKeyValue(parameters[i]); } catch { continue; }

                // A parameter without both a key and a value is ignored, so p[1] is only read when
                // it exists.
                if (p.Length < 2)
                {   
                    continue;
                }

                switch (p[0])
                {
                    case Grammar.ACTION_PARAMETER:

                        actionString = p[1];
                        break;

                    case "TOKEN":

                        mepMsg.Token = p[1];
                        break;

                    case "PROTOCOLVERSION":

                        // int.Parse is outside any try block, so a non-numeric PROTOCOLVERSION
                        // throws out of ParseMessage. The action is decoded only after the loop,
                        // so PROTOCOLVERSION takes effect whether it comes before or after QUEUE.
                        mepMsg.ProtocolVersion = int.Parse(p[1]);
                        break;
                }
            }

            // A missing QUEUE gives a fresh instance, so any TOKEN or PROTOCOLVERSION already read
            // is dropped.
            if (actionString == "")
            {
                return new PostActionMessage();
            }

            // Invalid Base64 or invalid JSON leaves Action null, but keeps the Token and
            // ProtocolVersion already read.
            try
            {
                var data = System.Convert.FromBase64String(actionString);
                actionString = System.Text.Encoding.UTF8.GetString(data);

                mepMsg.Action = JsonConvert.DeserializeObject<MobileAction>(actionString);
                // The version in the message text is copied onto the action, so code that gets
                // only the action still sees it.
                if (mepMsg.Action != null)
                    mepMsg.Action.ProtocolVersion = mepMsg.ProtocolVersion;
            }
            catch (Exception)
            {   
                mepMsg.Action = null;
            }

            return mepMsg;
        }

        /// <summary>
        /// ERRORID is written as given. The description and the action guid are Base64-encoded
        /// UTF-8 and left out when null or empty. Unlike the instance messages, these replies are
        /// finished with EndMessage and wrapped directly in a DeliverableMessage.
        /// </summary>
        public static DeliverableMessage GetSyncFailureMessage(MobileException ex, List<InboxBE> messages = null)
        {
            var msgBuilder = new NetworkMessageBuilder();
            msgBuilder.IdentifyMessage(Grammar.ACTION_SYNC_FAILURE);
            msgBuilder.AddMessageParameter("ERRORID", ex.Code);

            if (!String.IsNullOrEmpty(ex.Description))
            {

                msgBuilder.AddMessageParameter("ERRORDESCRIPTION", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ex.Description)));
            }

            if (!String.IsNullOrEmpty(ex.ActionGuid))
            {
                msgBuilder.AddMessageParameter("MOREINFO", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ex.ActionGuid)));
            }

            AddPendingMessagesParameter(msgBuilder, messages);

            msgBuilder.EndMessage();
            return new DeliverableMessage(msgBuilder.ToString());
        }

        public static DeliverableMessage GetSyncFailureMessage(Exception ex, List<InboxBE> messages = null)
        {
            // Wraps any exception as a MobileException with code 1100 and the exception's message
            // as its description.
            return GetSyncFailureMessage(new MobileException(1100, ex.Message), messages);
        }

        /// <summary>
        /// The failure reply in its shortest form: the identifier only, with no error id,
        /// description or pending messages.
        /// </summary>
        public static DeliverableMessage GetSyncFailureMessage()
        {
            var msgBuilder = new NetworkMessageBuilder();
            msgBuilder.IdentifyMessage(Grammar.ACTION_SYNC_FAILURE);

            msgBuilder.EndMessage();
            return new DeliverableMessage(msgBuilder.ToString());
        }

        /// <summary>
        /// The reply carries the sync version it is given and, if a list is supplied, the pending
        /// messages.
        /// </summary>
        public static DeliverableMessage GetSyncSuccessMessage(int syncVersion, List<InboxBE> messages)
        {
            var deliverable = new DeliverableMessage();

            var msgBuilder = new NetworkMessageBuilder();
            msgBuilder.IdentifyMessage(Grammar.ACTION_SYNC_SUCCESS);
            msgBuilder.AddMessageParameter("SYNCVERSION", syncVersion);

            AddPendingMessagesParameter(msgBuilder, messages);

            msgBuilder.EndMessage();
            return new DeliverableMessage(msgBuilder.ToString());
        }

        /// <summary>
        /// A null list adds no MESSAGES parameter. An empty list still adds one, holding the Base64
        /// of "[]". Items are written as indented JSON with camelCase property names.
        /// </summary>
        public static void AddPendingMessagesParameter(NetworkMessageBuilder msgBuilder, List<InboxBE> messages)
        {
            if (messages == null)
            { 
                return;
            }

            // messages is already a List<InboxBE>, so Convert.ChangeType returns it as it is.
            var type = typeof(List<>).MakeGenericType(typeof(InboxBE));
            var messagesString = JsonConvert.SerializeObject(Convert.ChangeType(messages, type), Formatting.Indented, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });

            messagesString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(messagesString));

            msgBuilder.AddMessageParameter("MESSAGES", messagesString);

        }

        public void DoWork(object sender)
        {
        }
    }

    public class PostBoardInfoMessage : INetworkMessage
    {
        /// <summary>
        /// Holds the text built by MakeDeliverable, which is what ToMessageString returns.
        /// </summary>
        private string messageString { get; set; }
        public BoardInfo Info;

        public static class Grammar
        {
            public const string POST_BOARD_CONTENT_IDENTIFIER = "POSTBOARDCONTENT";
            public const string BOARD_INFO_PARAMETER = "BOARDINFO";

        }

        public string ToMessageString()
        {
            return messageString;
        }

        public static PostBoardInfoMessage Parse(string networkMessage)
        {
            var nm = new PostBoardInfoMessage();
            return (PostBoardInfoMessage)nm.ParseMessage(networkMessage);
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            var msgBuilder = new NetworkMessageBuilder();

            var type = typeof(BoardInfo);
            // Convert.ChangeType returns Info as it is when it is a BoardInfo. A null Info becomes
            // the JSON literal null, which ParseMessage reads back as a null Info.
            var infoString = JsonConvert.SerializeObject(Convert.ChangeType(Info, type), Formatting.Indented, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
            
            infoString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(infoString));

            msgBuilder.IdentifyMessage(Grammar.POST_BOARD_CONTENT_IDENTIFIER);
            msgBuilder.AddMessageParameter(Grammar.BOARD_INFO_PARAMETER, infoString);
            // PROTOCOLVERSION is written here, but ParseMessage below reads only BOARDINFO.
            msgBuilder.AddMessageParameter("PROTOCOLVERSION", PostProtocolVersion.ProtocolVersion);
            
            messageString = msgBuilder.ToString();
            deliverable.AddMessage(typeof(PostBoardInfoMessage), this);
            return deliverable;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            var infoString = "";
            var mepMsg = new PostBoardInfoMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (var i = 0; i < parameters.Length; i++)
            {
                string[] p;
                try { p = NetworkMessageUtils.GetMessageKeyValue(parameters[i]); } catch { continue; }

                if (p.Length < 2)
                {
                    continue;
                }

                switch (p[0])
                {
                    case Grammar.BOARD_INFO_PARAMETER:
                        infoString = p[1];
                        break;
                }
            }

            // A missing BOARDINFO gives a fresh instance with a null Info.
            if (infoString == "")
            {
                return new PostBoardInfoMessage();
            }

            try
            {
                var data = System.Convert.FromBase64String(infoString);
                infoString = System.Text.Encoding.UTF8.GetString(data);
                // Json.NET matches property names regardless of case by default, so the camelCase
                // names written by MakeDeliverable still bind to BoardInfo's properties.
                mepMsg.Info = (BoardInfo)JsonConvert.DeserializeObject(infoString, typeof(BoardInfo));
            }
            catch (Exception)
            {
                // Bad Base64 or bad JSON is reduced to a null Info instead of an exception.
                mepMsg.Info = null;
            }

            return mepMsg;
        }

        public void DoWork(object sender)
        {
        }
    }

    public class PostDataListMessage : INetworkMessage
    {
        private string _messageString;

        public static class Grammar
        {
            public const string POST_DATALIST_IDENTIFIER = "POSTDATALIST";
            public const string DATALIST_OBJECTTYPE_PARAMETER = "OBJECTTYPE";
            public const string DATALIST_OBJECT_PARAMETER = "OBJECT";
            public const string DATALIST_SIZE_PARAMETER = "SIZE";
            public const string DATALIST_TOTALSIZE_PARAMETER = "TOTALSIZE";
            public const string DATALIST_PART_PARAMETER = "PART";
            public const string DATALIST_LIMIT_PARAMETER = "LIMIT";
            public const string DATALIST_OBJECT_IS_COMPRESSED = "OBJECTISCOMPRESSED";
        }

        /// <summary>
        /// Sent as its ToString name and resolved on the receiving side within the assembly that
        /// declares this class. The payload is always a List of this type.
        /// </summary>
        public Type ObjectType { get; set; }
        public object Object { get; set; }
        public int SyncVersion { get; set; }
        /// <summary>
        /// Size, TotalSize, Part and Limit are written and read back as plain integers, with no
        /// check of their values against each other.
        /// </summary>
        public int Size { get; set; }
        public int TotalSize { get; set; }
        public int Part { get; set; }
        public int Limit { get; set; }
        /// <summary>
        /// Set only through the constructors. ParseMessage does not copy the received compression
        /// flag here, so a parsed instance sends uncompressed if MakeDeliverable is called on it
        /// again.
        /// </summary>
        private bool SupportForCompression { get; set; }

        public PostDataListMessage() { }

        /// <summary>
        /// Chains with a sync version of 0.
        /// </summary>
        public PostDataListMessage(object obj, Type objectType, bool supportForCompression)
            : this(obj, objectType, 0, supportForCompression)
        {}

        /// <summary>
        /// Also chains with a sync version of 0, then sets the four paging values.
        /// </summary>
        public PostDataListMessage(object obj, Type objectType, int size, int totalSize, int part, int limit, bool supportForCompression)
            : this(obj, objectType, 0, supportForCompression)
        {
            Size = size;
            TotalSize = totalSize;
            Part = part;
            Limit = limit;
        }

        /// <summary>
        /// The main constructor, which the other two chain to. Compression is off unless asked for.
        /// </summary>
        public PostDataListMessage(object obj, Type objectType, int syncVersion, bool supportForCompression = false)
        {
            Object = obj;
            ObjectType = objectType;
            SyncVersion = syncVersion;
            SupportForCompression = supportForCompression;
        }

        public string ToMessageString()
        {
            return _messageString;
        }

        public static PostDataListMessage Parse(string networkMessage)
        {
            var nm = new PostDataListMessage();
            return (PostDataListMessage)nm.ParseMessage(networkMessage);
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            // Object must already be a List of ObjectType, or null. Convert.ChangeType returns a
            // value of exactly that type as it is and throws InvalidCastException for other values
            // that are not IConvertible.
            var type = typeof(List<>).MakeGenericType(ObjectType);
            var postObjString = JsonConvert.SerializeObject(Convert.ChangeType(Object, type), Formatting.Indented, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });

            var byteString = System.Text.Encoding.UTF8.GetBytes(postObjString);

            // Compression runs on the UTF-8 bytes before Base64, and the OBJECTISCOMPRESSED
            // parameter written below tells the receiver to reverse it.
            if (SupportForCompression)
            {
                postObjString = System.Convert.ToBase64String(NetworkMessageUtils.Compress(byteString));
            } else { 
                postObjString = System.Convert.ToBase64String(byteString);
            }

            var msgBuilder = new NetworkMessageBuilder();
            msgBuilder.IdentifyMessage(Grammar.POST_DATALIST_IDENTIFIER);
            msgBuilder.AddMessageParameter(Grammar.DATALIST_OBJECT_PARAMETER, postObjString);
            // For a non-generic type, ToString gives the namespace-qualified name that
            // Assembly.GetType expects in ParseMessage.
            msgBuilder.AddMessageParameter(Grammar.DATALIST_OBJECTTYPE_PARAMETER, ObjectType.ToString());

            msgBuilder.AddMessageParameter(Grammar.DATALIST_SIZE_PARAMETER, Size.ToString());
            msgBuilder.AddMessageParameter(Grammar.DATALIST_TOTALSIZE_PARAMETER, TotalSize.ToString());
            msgBuilder.AddMessageParameter(Grammar.DATALIST_PART_PARAMETER, Part.ToString());
            msgBuilder.AddMessageParameter(Grammar.DATALIST_LIMIT_PARAMETER, Limit.ToString());
            msgBuilder.AddMessageParameter("SYNCVERSION", SyncVersion);
            msgBuilder.AddMessageParameter(Grammar.DATALIST_OBJECT_IS_COMPRESSED, SupportForCompression);

            _messageString = msgBuilder.ToString();
            deliverable.AddMessage(typeof(PostDataListMessage), this);
            return deliverable;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            var objectTypeString = "";
            var objectString = "";
            var mepMsg = new PostDataListMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            // Held in a local, because the flag only decides how this incoming payload is decoded.
            var objectCompressed = false;
            for (var i = 0; i < parameters.Length; i++)
            {
                string[] p;
                try { p = NetworkMessageUtils.GetMessageKeyValue(parameters[i]); } catch { continue; }

                if (p.Length < 2)
                {
                    continue;
                }
                switch (p[0])
                {
                    case Grammar.DATALIST_OBJECTTYPE_PARAMETER:

                        objectTypeString = p[1];
                        break;
                    case Grammar.DATALIST_OBJECT_PARAMETER:

                        objectString = p[1];
                        break;
                    case Grammar.DATALIST_SIZE_PARAMETER:

                        // Int32.Parse is not guarded, so a non-numeric SIZE, TOTALSIZE, PART,
                        // LIMIT or OBJECTISCOMPRESSED throws out of ParseMessage.
                        mepMsg.Size = Int32.Parse(p[1]);
                        break;
                    case Grammar.DATALIST_TOTALSIZE_PARAMETER:

                        mepMsg.TotalSize = Int32.Parse(p[1]);
                        break;
                    case Grammar.DATALIST_PART_PARAMETER:

                        mepMsg.Part = Int32.Parse(p[1]);
                        break;
                    case Grammar.DATALIST_LIMIT_PARAMETER:

                        mepMsg.Limit = Int32.Parse(p[1]);
                        break;
                    case Grammar.DATALIST_OBJECT_IS_COMPRESSED:

                        // Any nonzero integer means compressed, and 0 means not compressed.
                        objectCompressed = Int32.Parse(p[1]) == 0 ? false : true;
                        break;
                    case "SYNCVERSION":

                        int syncVersion;
                        // Unlike the other numeric keys, SYNCVERSION uses TryParse, so a bad value
                        // just leaves SyncVersion at 0.
                        if (Int32.TryParse(p[1], out syncVersion))
                            mepMsg.SyncVersion = syncVersion;
                        break;
                }
            }

            // Both the type name and the payload are required. If either is missing, the result is
            // a blank message and all paging values read so far are dropped.
            if (objectTypeString == "" || objectString == "")
            {
                return new PostDataListMessage();
            }

            // GetType with throwOnError false returns null for an unknown name. MakeGenericType
            // then throws inside the try below, so Object ends up null and ObjectType stays null.
            mepMsg.ObjectType = typeof(PostDataListMessage).Assembly.GetType(objectTypeString, false);

            try
            {
                var data = System.Convert.FromBase64String(objectString);
                
                // The decoding runs in reverse order from sending: Base64 first, then
                // decompression, then UTF-8.
                if (objectCompressed) {
                    data = NetworkMessageUtils.Decompress(data);           
                }

                objectString = System.Text.Encoding.UTF8.GetString(data);
                var type = typeof(List<>).MakeGenericType(mepMsg.ObjectType);

                // Object is the deserialized List of ObjectType, held as an object. Callers must
                // cast it to the list type.
                mepMsg.Object = JsonConvert.DeserializeObject(objectString, type);
            }
            catch (Exception)
            {
                mepMsg.Object = null;
            }

            return mepMsg;
        }

        public void DoWork(object sender)
        {
        }

    }

    public class PostEntityMessage : INetworkMessage
    {
        private string messageString { get; set; }
        /// <summary>
        /// Serialized as a camelCase JSON list under the ENTITY key.
        /// </summary>
        public List<MobileEntity> Entities;

        /// <summary>
        /// ParseMessage reads TOKEN into this field. MakeDeliverable writes only the ENTITY
        /// parameter.
        /// </summary>
        public string Token;

        public static class Grammar
        {
            public const string POST_ENTITY_IDENTIFIER = "POSTENTITY";
            public const string ENTITY_PARAMETER = "ENTITY";
        }

        public string ToMessageString()
        {
            return messageString;
        }

        public static PostEntityMessage Parse(string networkMessage)
        {
            var nm = new PostEntityMessage();
            return (PostEntityMessage)nm.ParseMessage(networkMessage);
        }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            var msgBuilder = new NetworkMessageBuilder();

            var type = typeof(List<>).MakeGenericType(typeof(MobileEntity));
            // Entities must be a List<MobileEntity> or null; a null list is sent as the JSON
            // literal null.
            var entityString = JsonConvert.SerializeObject(Convert.ChangeType(Entities, type), Formatting.Indented, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });

            entityString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(entityString));

            msgBuilder.IdentifyMessage(Grammar.POST_ENTITY_IDENTIFIER);
            msgBuilder.AddMessageParameter(Grammar.ENTITY_PARAMETER, entityString);

            messageString = msgBuilder.ToString();
            deliverable.AddMessage(typeof(PostEntityMessage), this);
            return deliverable;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            var entitiesString = "";
            var mepMsg = new PostEntityMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (var i = 0; i < parameters.Length; i++)
            {
                string[] p;
                try { p = NetworkMessageUtils.GetMessageKeyValue(parameters[i]); } catch { continue; }

                if (p.Length < 2)
                {
                    continue;
                }

                switch (p[0])
                {
                    case Grammar.ENTITY_PARAMETER:
                        entitiesString = p[1];
                        break;
                    case "TOKEN":
                        mepMsg.Token = p[1];
                        break;
                }
            }

            // Without ENTITY, a fresh instance is returned, so a TOKEN read earlier in the loop is
            // dropped.
            if (entitiesString == "")
            {
                return new PostEntityMessage();
            }

            try
            {
                var data = System.Convert.FromBase64String(entitiesString);
                entitiesString = System.Text.Encoding.UTF8.GetString(data);

                var type = typeof(List<>).MakeGenericType(typeof(MobileEntity));
                // The camelCase names written by MakeDeliverable bind here because Json.NET
                // matches property names regardless of case by default.
                mepMsg.Entities = (List<MobileEntity>)JsonConvert.DeserializeObject(entitiesString, type);
            }
            catch (Exception)
            {
                // A decoding or JSON failure leaves Entities null but keeps the Token.
                mepMsg.Entities = null;
            }

            return mepMsg;
        }

        public void DoWork(object sender)
        {
        }
    }

}
