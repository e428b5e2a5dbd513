/*
 * Carries a mobile file posted over the network, sent as Base64 of its JSON together with a post
 * tag and a token, and builds the completion and failure replies for such a post. MakeDeliverable
 * writes the text through NetworkMessageBuilder and keeps it for ToMessageString. ParseMessage and
 * the static Parse read the text back into a new instance and turn decoding problems into a logged
 * MobileException. The static reply builders close their messages with EndMessage and return
 * DeliverableMessage objects built directly from text.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;


namespace RalnoRa.Entities.SyncServer
{
    public class PostMobileFileMessage : INetworkMessage
    {
        #region Constants


        public static class Grammar
        {
            public const string POST_FILE_MESSAGE_IDENTIFIER = "POSTFILEMESSAGE";

            public const string POST_TAG_PARAMETER = "POSTTAG";
            public const string FILE_PARAMETER = "FILE";

            public const string FILE_POST_COMPLETED = "POSTFILECOMPLETED";
            public const string FILE_POST_FAILED = "POSTFILEFAILED";
        }

        #endregion

        #region Fields

        public string PostTag;
        public MobileFile MobileFile;
        public string Token;
        /// <summary>
        /// Text from the last MakeDeliverable call; null before that call.
        /// </summary>
        private string MobileFileMessage;

        #endregion

        #region INetworkMessage Members

        public INetworkMessage ParseMessage(string messageToParse)
        {
            string tempFile = string.Empty;
            var mobileFileMessage = new PostMobileFileMessage();

            string[] keyValue;
            foreach (var parameter in NetworkMessageUtils.GetMessageParameters(messageToParse))
            {
                // Unlike OperationResponseMessage, a parameter that cannot be split aborts the
                // whole parse: the cause is logged and MobileException 1207 is thrown.
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameter);
                }
                catch (Exception ex)
                {
                    Log.Write("A mensagem de postagem do arquivo móvel não contém os dados necessários para processamento.", ex, Constant.LogFile);
                    throw new MobileException(1207, "Erro inesperado ao processar dados do arquivo móvel.");
                }

                // A key without a value is ignored, so keyValue[1] below always exists.
                if (keyValue.Length < 2)
                    continue;

                switch (keyValue[0])
                {
                    case Grammar.POST_TAG_PARAMETER:
                        mobileFileMessage.PostTag = keyValue[1];
                        break;

                    case Grammar.FILE_PARAMETER:
                        tempFile = keyValue[1];
                        break;

                    // TOKEN is spelled inline here and in MakeDeliverable rather than in Grammar,
                    // so both spellings must stay equal.
                    case "TOKEN":
                        mobileFileMessage.Token = keyValue[1];
                        break;
                }
            }

            // Without a FILE parameter, the PostTag and Token already parsed are discarded and a
            // blank message is returned.
            if (tempFile == string.Empty)
                return new PostMobileFileMessage();

            try
            {
                // Reverses MakeDeliverable: Base64 to UTF-8 JSON to MobileFile. Bad Base64 or JSON
                // is logged and rethrown as MobileException 1206 carrying the same text that was
                // logged.
                tempFile = Encoding.UTF8.GetString(Convert.FromBase64String(tempFile));
                mobileFileMessage.MobileFile = JsonConvert.DeserializeObject<MobileFile>(tempFile);
            }
            catch (Exception ex)
            {
                var message = "Erro inesperado ao decodificar o arquivo móvel recebido.";
                Log.Write(message, ex, Constant.LogFile);
                throw new MobileException(1206, message);
            }

            return mobileFileMessage;
        }

        public DeliverableMessage MakeDeliverable()
        {
            // A null MobileFile serializes to the JSON text null, which ParseMessage later
            // deserializes back to null.
            var fileJSON = JsonConvert.SerializeObject(MobileFile);
            var encodedFileJSON = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileJSON));
                       
            var builder = new NetworkMessageBuilder();
            builder.IdentifyMessage(PostMobileFileMessage.Grammar.POST_FILE_MESSAGE_IDENTIFIER);
            builder.AddMessageParameter(PostMobileFileMessage.Grammar.POST_TAG_PARAMETER, PostTag);
            builder.AddMessageParameter(PostMobileFileMessage.Grammar.FILE_PARAMETER, encodedFileJSON);
            builder.AddMessageParameter("TOKEN", Token);

            MobileFileMessage = builder.ToString();

            var deliverableMessage = new DeliverableMessage();
            deliverableMessage.AddMessage(typeof(PostMobileFileMessage), this);

            return deliverableMessage;
        }

        /// <summary>
        /// The reply carries only the POSTFILECOMPLETED identifier and no parameters.
        /// </summary>
        public static DeliverableMessage GetPostSuccessMessage()
        {
            var builder = new NetworkMessageBuilder();
            builder.IdentifyMessage(PostMobileFileMessage.Grammar.FILE_POST_COMPLETED);
            builder.EndMessage();

            return new DeliverableMessage(builder.ToString());
        }

        public static DeliverableMessage GetPostFailureMessage(MobileException mobileException)
        {
            var builder = new NetworkMessageBuilder();
            builder.IdentifyMessage(Grammar.FILE_POST_FAILED);
            // ERRORDESCRIPTION is Base64 encoded when present. A null or empty description leaves
            // that parameter out, so only ERRORID is sent.
            builder.AddMessageParameter("ERRORID", mobileException.Code);

            if (!string.IsNullOrEmpty(mobileException.Description))
            {
                builder.AddMessageParameter("ERRORDESCRIPTION",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(mobileException.Description)));
            }

            builder.EndMessage();            

            return new DeliverableMessage(builder.ToString());
        }

        public string ToMessageString()
        {
            return MobileFileMessage;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The cast cannot fail, because ParseMessage either returns a PostMobileFileMessage or
        /// throws.
        /// </summary>
        public static PostMobileFileMessage Parse(string networkMessage)
        {
            return (PostMobileFileMessage)(new PostMobileFileMessage().ParseMessage(networkMessage));
        }

        #endregion

        public void DoWork(object sender)
        {
        }
    }

    public static class PostProtocolVersion
    {
        public static readonly int ProtocolVersion = 2;
    }
}
