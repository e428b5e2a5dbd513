using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A chat message one user sends to another terminal over the network synchronization (the
    /// back office's network map): its severity and its text.
    /// </summary>
    public class ChatMessage : INetworkMessage
    {
        public static class Grammar
        {
            public const string CHAT_IDENTIFIER = "CHATMESSAGE";
        }

        private string _messageString;

        public ChatSeverity ChatSeverity { get; set; }

        public string ChatText { get; set; }

        public string ToMessageString()
        {
            return _messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            // The text goes as Base64 so its punctuation cannot clash with the [NP] and [EQ] separators.
            _messageString = Grammar.CHAT_IDENTIFIER
                + DeliverableMessage.GetNewParameter("SEVERITY", (int)ChatSeverity)
                + DeliverableMessage.GetNewParameter("TEXT", Convert.ToBase64String(Encoding.UTF8.GetBytes(ChatText ?? string.Empty)));
            DeliverableMessage result = new DeliverableMessage();
            result.AddMessage(typeof(ChatMessage), this);
            return result;
        }

        public INetworkMessage ParseMessage(string messageToParse)
        {
            ChatMessage result = new ChatMessage();
            string[] messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (int i = 1; i < messageParameters.Length; i++)
            {
                string[] keyValuePair = NetworkMessageUtils.GetMessageKeyValue(messageParameters[i]);
                if (keyValuePair[0] == "SEVERITY")
                    result.ChatSeverity = (ChatSeverity)int.Parse(keyValuePair[1]);
                else if (keyValuePair[0] == "TEXT")
                    result.ChatText = Encoding.UTF8.GetString(Convert.FromBase64String(keyValuePair[1]));
            }
            return result;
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
