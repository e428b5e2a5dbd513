using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Request sent to the sync server for a list of records of one object type, carrying the user
    /// id and token.
    /// </summary>
    public class GetDataListMessage : INetworkMessage
    {
        #region SYNCManager

        public static class Grammar
        {
            public const string GET_DATA_LIST_IDENTIFIER = "GETDATALIST";
            public const string SYNC_OBJECTTYPE_PARAMETER = "OBJECTTYPE";
            public const string GET_DATA_LIST_FAILURE = "GETDATALISTFAILURE";
        }

        #endregion
        public int UserId;

        /// <summary>
        /// for private use only, cache the mesage string send with this class, till we decide make this class
        /// immutable, so we will have to make a new string from the other parameters everytime ToMessageString is called
        /// </summary>
        private string messageString { get; set; }
        public Type ObjectType { get; set; }
        public string Token { get; set; }

        /// <summary>The device reads compressed lists (SUPPORTFORCOMPRESSION=1 or True).</summary>
        public bool SupportForCompression { get; set; }

        /// <summary>
        /// Returns the string cached by MakeDeliverable; before that call it is null, and it goes
        /// stale if ObjectType, UserId or Token change afterwards.
        /// </summary>
        public string ToMessageString()
        {
            return messageString;
        }

        /// <summary>
        /// Goes through an instance because ParseMessage is an interface member; the cast holds
        /// since ParseMessage always returns a GetDataListMessage.
        /// </summary>
        public static GetDataListMessage Parse(string networkMessage)
        {
            INetworkMessage msg = new GetDataListMessage();
            return (GetDataListMessage)msg.ParseMessage(networkMessage);
        }

        /// <summary>
        /// Builds the wire text in order: identifier, OBJECTTYPE, USERID, TOKEN. ObjectType must be
        /// set or ToString throws.
        /// </summary>
        public DeliverableMessage MakeDeliverable()
        {
            var deliverableMessage = new DeliverableMessage();
            var sb = new StringBuilder();
            NetworkMessageUtils.IdentifyMessage(sb, Grammar.GET_DATA_LIST_IDENTIFIER);
            // Type.ToString gives the full name without assembly, so Type.GetType on the receiving
            // side only resolves it from the calling assembly or mscorlib.
            NetworkMessageUtils.AddMessageParameter(sb, Grammar.SYNC_OBJECTTYPE_PARAMETER, this.ObjectType.ToString());
            NetworkMessageUtils.AddMessageParameter(sb, "USERID", UserId.ToString());
            NetworkMessageUtils.AddMessageParameter(sb, "TOKEN", Token);

            // Must run before AddMessage so ToMessageString returns this text.
            this.messageString = sb.ToString();

            deliverableMessage.AddMessage(typeof(GetDataListMessage), this);

            return deliverableMessage;
        }

        /// <summary>
        /// Unknown keys, malformed parameters and entries without a value are skipped; a
        /// non-numeric USERID still throws from Int32.Parse.
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            var objectTypeString = "";
            var msg = new GetDataListMessage();
            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            for (var i = 0; i < parameters.Length; i++)
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameters[i]);
                }
                catch
                {
                    continue;
                }
                if (keyValue.Length < 2) continue;
                switch (keyValue[0])
                {
                    case Grammar.SYNC_OBJECTTYPE_PARAMETER:
                        objectTypeString = keyValue[1];
                        break;
                    case "USERID":
                        msg.UserId = Int32.Parse(keyValue[1]);
                        break;
                    case "TOKEN":
                        msg.Token = keyValue[1];
                        break;
                    case "SUPPORTFORCOMPRESSION":
                        msg.SupportForCompression = keyValue[1] == "1" || keyValue[1].Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    default:
                        break;
                }
            }



            // Without OBJECTTYPE the parsed UserId and Token are dropped and an empty message
            // comes back.
            if (objectTypeString == "")
            {
                return new GetDataListMessage();
            }

            // Type.GetType returns null for a name it cannot resolve, so ObjectType can be null
            // here.
            msg.ObjectType = Type.GetType(objectTypeString);
            return msg;
        }



        /// <summary>
        /// Returns a message string that abides to the GetDataListFailure Grammar
        /// </summary>
        /// <returns>Returns a message string that abides to the GetDataListFailure Grammar</returns>
        public static string GetSyncFailureMessage(MobileException ex)
        {
            // Only the error code is sent here, with no description parameter.
            return "GETDATALISTFAILURE" + DeliverableMessage.GetNewParameter("ERRORID", ex.Code) + "[EOM]";
        }

        /// <summary>
        /// Returns a message string that abides to the GetDataListFailure Grammar
        /// </summary>
        /// <returns>Returns a message string that abides to the GetDataListFailure Grammar</returns>
        public static string GetSyncFailureMessage(Exception ex)
        {
            // The message is Base64 of its UTF-8 bytes so it cannot clash with the message
            // delimiters; for example "abc" becomes "YWJj".
            var edesc = "";
            if (ex.Message != null)
            {
                var edescBytes = System.Text.Encoding.UTF8.GetBytes(ex.Message);
                edesc = Convert.ToBase64String(edescBytes);
            }
            // Generic exceptions always report error id 1100.
            return "GETDATALISTFAILURE" + DeliverableMessage.GetNewParameter("ERRORID", 1100) + DeliverableMessage.GetNewParameter("ERRORDESCRIPTION", edesc) + "[EOM]";
        }
        /// <summary>
        /// Returns a message string that abides to the GetDataListFailure Grammar
        /// </summary>
        /// <returns>Returns a message string that abides to the GetDataListFailure Grammar</returns>
        public static string GetSyncFailureMessage()
        {
            // Bare failure with no parameters.
            return "GETDATALISTFAILURE[EOM]";
        }

        /// <summary>
        /// The receiving side handles this message by its type, so the message itself has no
        /// work to do.
        /// </summary>
        public void DoWork(object sender)
        {
        }
    }
}
