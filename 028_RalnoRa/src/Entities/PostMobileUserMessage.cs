/*
 * Carries a MobileUser record over the text network protocol, together with an employee number and
 * a token. MakeDeliverable turns the user into JSON, then into UTF-8 Base64, and writes the
 * identifier and three parameters through NetworkMessageUtils. It caches the resulting text for
 * ToMessageString and wraps this object in a DeliverableMessage. Parse and ParseMessage read the
 * same parameters back and undo the encoding, and two static helpers build the sync success and
 * failure replies.
 */
using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class PostMobileUserMessage : INetworkMessage
    {
        /// <summary>
        /// Set only by MakeDeliverable, so ToMessageString returns null until that call.
        /// </summary>
        private string messageString;

        public static class Grammar
        {
            public const string POST_MOBILEUSER_IDENTIFIER = "POSTMOBILEUSER";
            public const string MOBILEUSER_PARAMETER = "MOBILEUSER";
            public const string MOBILEUSER_SYNC_COMPLETED = "MOBILEUSERSYNCSUCCESS";
            public const string MOBILEUSER_SYNC_FAILED = "MOBILEUSERSYNCFAILED";
        }


        public MobileUser MobileUser { get; set; }

        /// <summary>
        /// Sent and read under the literal USERID key rather than a Grammar constant.
        /// </summary>
        public int Employee;

        public string Token;

        public string ToMessageString()
        {
            return messageString;
        }

        public static PostMobileUserMessage Parse(string networkMessage)
        {
            // The instance created here only supplies ParseMessage; the object returned is a new
            // one built inside it.
            var parser = new PostMobileUserMessage();
            return (PostMobileUserMessage)parser.ParseMessage(networkMessage);
        }

        #region INetworkMessage Members

        public DeliverableMessage MakeDeliverable()
        {
            var message = new DeliverableMessage();
            // Base64 keeps the JSON text inside a single parameter value; ParseMessage decodes in
            // the reverse order.
            var msgString = Newtonsoft.Json.JsonConvert.SerializeObject(MobileUser);


            byte[] array = System.Text.Encoding.UTF8.GetBytes(msgString);

            msgString = Convert.ToBase64String(array);

            StringBuilder builder = new StringBuilder();

            NetworkMessageUtils.IdentifyMessage(builder, Grammar.POST_MOBILEUSER_IDENTIFIER);
            NetworkMessageUtils.AddMessageParameter(builder, Grammar.MOBILEUSER_PARAMETER, msgString);
            NetworkMessageUtils.AddMessageParameter(builder,"USERID", Employee.ToString());
            NetworkMessageUtils.AddMessageParameter(builder,"TOKEN", Token);


            this.messageString = builder.ToString();


            // The message registers itself under its own type, and the cached string is what
            // ToMessageString later hands out.
            message.AddMessage(typeof(PostMobileUserMessage), this);

            return message;
        }



        /// <summary>
        /// Parameters that fail to split or lack a value are skipped, as are unknown keys; a USERID
        /// that is not an integer makes int.Parse throw out of this method.
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            string mobileUserString = "";

            PostMobileUserMessage messageObject = new PostMobileUserMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            for (int i = 0; i < parameters.Length; i++)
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

                if (keyValue.Length < 2)
                    continue;

                switch (keyValue[0])
                {
                    case Grammar.MOBILEUSER_PARAMETER:
                        mobileUserString = keyValue[1];
                        break;
                    case "USERID":
                        messageObject.Employee = int.Parse(keyValue[1]);
                        break;
                    case "TOKEN":
                        messageObject.Token = keyValue[1];
                        break;
                    default:
                        continue;
                }

            }

            // Without a MOBILEUSER parameter the result is a fresh empty message, so any USERID
            // and TOKEN already read are dropped.
            if (mobileUserString == "")
            {
                return new PostMobileUserMessage();
            }

            // A bad Base64 or JSON payload leaves MobileUser null but keeps Employee and Token.
            try
            {
                byte[] data = System.Convert.FromBase64String(mobileUserString);
                mobileUserString = System.Text.Encoding.UTF8.GetString(data);
                messageObject.MobileUser = Newtonsoft.Json.JsonConvert.DeserializeObject<MobileUser>(mobileUserString);
            }
            catch (System.Exception)
            {
                // Do nothing.
            }

            return messageObject;
        }

        #endregion

        /// <summary>
        /// Each reply is the bare constant followed by the [EOM] suffix, with no parameters.
        /// </summary>
        public static string GetSyncSuccessMessage()
        {
            return Grammar.MOBILEUSER_SYNC_COMPLETED + "[EOM]";
        }

        public static string GetSyncFailureMessage()
        {
            return Grammar.MOBILEUSER_SYNC_FAILED + "[EOM]";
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
