using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>How a handheld's customer search matches the customers: name or VAT number, or VAT number only.</summary>
    public enum CustomerDataSearchMode
    {
        Both = 0,
        VatNumberOnly = 1
    }

    /// <summary>
    /// A request of the waiters' handhelds to the order server, in the protocol's text form: an
    /// identifier, then KEY=VALUE parameters (TOKEN of the device session, USERID, PROTOCOLVERSION
    /// and the request's own), the objects it carries as base64 JSON.
    /// </summary>
    public abstract class MobileRequestMessage
    {
        public string Token;

        public int UserId;

        public int ProtocolVersion = 1;

        /// <summary>The message's parameters, with TOKEN, USERID and PROTOCOLVERSION read into the request.</summary>
        protected Dictionary<string, string> ReadParameters(string networkMessage)
        {
            var values = new Dictionary<string, string>();
            foreach (string parameter in NetworkMessageUtils.GetMessageParameters(networkMessage))
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameter);
                }
                catch
                {
                    continue;
                }
                if (keyValue.Length >= 2)
                    values[keyValue[0]] = keyValue[1];
            }

            string value;
            if (values.TryGetValue("TOKEN", out value))
                Token = value;
            if (values.TryGetValue("USERID", out value))
                int.TryParse(value, out UserId);
            if (values.TryGetValue("PROTOCOLVERSION", out value))
                int.TryParse(value, out ProtocolVersion);
            return values;
        }

        /// <summary>The object a parameter carries (base64 of its JSON), or the default when it is missing or unreadable.</summary>
        protected static T Decode<T>(Dictionary<string, string> values, string key)
        {
            string value;
            if (!values.TryGetValue(key, out value))
                return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value)));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        protected static int ToInt(Dictionary<string, string> values, string key)
        {
            string value;
            int number;
            return values.TryGetValue(key, out value) && int.TryParse(value, out number) ? number : 0;
        }
    }

    /// <summary>GETCUSTOMERINFO: the customers whose name or VAT number holds a text (TEXT, SEARCHMODE).</summary>
    public class GetCustomerInfoMessage : MobileRequestMessage
    {
        public string Text;

        public CustomerDataSearchMode SearchMode;

        public static GetCustomerInfoMessage Parse(string networkMessage)
        {
            var message = new GetCustomerInfoMessage();
            var values = message.ReadParameters(networkMessage);
            message.Text = Decode<string>(values, "TEXT") ?? string.Empty;
            message.SearchMode = (CustomerDataSearchMode)ToInt(values, "SEARCHMODE");
            return message;
        }
    }

    /// <summary>GETBOARDCONTENT: the content of a table (BOARDID), as REQUESTTYPE asks.</summary>
    public class GetBoardInfoMessage : MobileRequestMessage
    {
        public int BoardId;

        public RequestType Type;

        public static GetBoardInfoMessage Parse(string networkMessage)
        {
            var message = new GetBoardInfoMessage();
            var values = message.ReadParameters(networkMessage);
            message.BoardId = ToInt(values, "BOARDID");
            message.Type = (RequestType)ToInt(values, "REQUESTTYPE");
            return message;
        }
    }

    /// <summary>GETINBOX: the messages waiting for the user.</summary>
    public class GetInboxMessage : MobileRequestMessage
    {
        public static GetInboxMessage Parse(string networkMessage)
        {
            var message = new GetInboxMessage();
            message.ReadParameters(networkMessage);
            return message;
        }
    }

    /// <summary>GETONLINEORDERCONFIRMATIONS: the online orders waiting to be accepted or rejected.</summary>
    public class GetOnlineOrderConfirmationsMessage : MobileRequestMessage
    {
        public static GetOnlineOrderConfirmationsMessage Parse(string networkMessage)
        {
            var message = new GetOnlineOrderConfirmationsMessage();
            message.ReadParameters(networkMessage);
            return message;
        }
    }

    /// <summary>POSTINBOX: messages the user sends (MESSAGES).</summary>
    public class PostInboxMessage : MobileRequestMessage
    {
        public List<InboxBE> Messages = new List<InboxBE>();

        public static PostInboxMessage Parse(string networkMessage)
        {
            var message = new PostInboxMessage();
            message.Messages = Decode<List<InboxBE>>(message.ReadParameters(networkMessage), "MESSAGES") ?? new List<InboxBE>();
            return message;
        }

        public static string GetSyncSuccessMessage()
        {
            return "INBOXSYNCSUCCESS[EOM]";
        }
    }

    /// <summary>POSTONLINEORDERCONFIRMATIONS: the online orders the waiter accepted or rejected (CONFIRMATIONS).</summary>
    public class PostOnlineOrderConfirmations : MobileRequestMessage
    {
        public List<OnlineOrderConfirmationInfo> Confirmations = new List<OnlineOrderConfirmationInfo>();

        public static PostOnlineOrderConfirmations Parse(string networkMessage)
        {
            var message = new PostOnlineOrderConfirmations();
            message.Confirmations = Decode<List<OnlineOrderConfirmationInfo>>(message.ReadParameters(networkMessage), "CONFIRMATIONS") ?? new List<OnlineOrderConfirmationInfo>();
            return message;
        }

        public static string GetSyncSuccessMessage()
        {
            return "ONLINEORDERCONFIRMATIONSSYNCSUCCESS[EOM]";
        }

        public static string GetSyncFailureMessage()
        {
            return "ONLINEORDERCONFIRMATIONSSYNCFAILED[EOM]";
        }
    }

    /// <summary>POSTMOBILEBOARD: a table the waiter changed (MOBILEBOARD).</summary>
    public class PostMobileBoardMessage : MobileRequestMessage
    {
        public MobileBoard MobileBoard;

        public static PostMobileBoardMessage Parse(string networkMessage)
        {
            var message = new PostMobileBoardMessage();
            message.MobileBoard = Decode<MobileBoard>(message.ReadParameters(networkMessage), "MOBILEBOARD");
            return message;
        }

        public static string GetSyncSuccessMessage()
        {
            return "MOBILEBOARDSYNCSUCCESS[EOM]";
        }

        public static string GetSyncFailureMessage()
        {
            return "MOBILEBOARDSYNCFAILED[EOM]";
        }
    }
}
