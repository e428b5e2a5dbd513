/*
 * Network message a terminal sends to identify itself. MakeDeliverable builds the outgoing text
 * from the local server identifier, and Parse or ParseMessage rebuild a message from received
 * text. The identifier travels as JSON encoded in Base64 under the SERVERIDENTIFIER key, after the
 * CHECKTERMINAL tag. DoWork does nothing, because the receiver acts on the message type.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using RalnoRa.Utils;
using System.Media;
using System.Xml.Serialization;

using RalnoRa.Entities;

using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class CheckTerminalMessage : INetworkMessage
    {
        public CheckTerminalMessage()
        {
        }

        /// <summary>
        /// Holds the outgoing text. It stays null until MakeDeliverable has run, so ToMessageString
        /// returns null before then.
        /// </summary>
        private string _messageString;

        public string ToMessageString()
        {
            return _messageString;
        }

        public ServerIdentifier Identifier { get; set; }

        public DeliverableMessage MakeDeliverable()
        {
            var deliverable = new DeliverableMessage();

            this.Identifier = NetworkSyncUtils.MakeSelfIdentifier();


            string jsonIdentifier = JsonConvert.SerializeObject(this.Identifier);
            
            // Base64 uses only letters, digits, '+', '/' and '=', so the JSON's brackets and
            // quotes cannot clash with the [NP] and [EQ] separators.
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonIdentifier);
            jsonIdentifier = Convert.ToBase64String(toEncodeAsBytes);

            var sb = new StringBuilder();
            sb.Append(Grammar.CHECK_TERMINAL_IDENTIFIER);
            sb.Append("[NP]");
            sb.Append("SERVERIDENTIFIER");
            sb.Append("[EQ]");
            sb.Append(jsonIdentifier);

            _messageString = sb.ToString();

            deliverable.AddMessage(typeof(CheckTerminalMessage), this);

            return deliverable;
        }

        public static CheckTerminalMessage Parse(string networkMessage)
        {
            INetworkMessage invoker = new CheckTerminalMessage();
            return (CheckTerminalMessage)invoker.ParseMessage(networkMessage);
        }

        public static class Grammar
        {
            public const string CHECK_TERMINAL_IDENTIFIER = "CHECKTERMINAL";

        }

        public INetworkMessage ParseMessage(string messageToParse)
        {

            string identifierString = "";

            CheckTerminalMessage message = new CheckTerminalMessage();

            var list = NetworkMessageUtils.GetMessageParameters(messageToParse);
            // Starts at 1 because the first parameter is the CHECKTERMINAL tag; parameters that
            // fail to split are skipped.
            for (int i = 1; i < list.Length; i++)
            {
                string[] keyVal;
                try
                {
                    keyVal = NetworkMessageUtils.GetMessageKeyValue(list[i]);
                }
                catch
                {
                    continue;
                }

                switch (keyVal[0])
                {
                    case "SERVERIDENTIFIER": 
                        identifierString = keyVal[1]; break;
                }

            }

            // Without a SERVERIDENTIFIER value the result is an empty message with a null
            // Identifier.
            if (identifierString == "") 
                return new CheckTerminalMessage();

            // Text that is not valid Base64 makes FromBase64String throw FormatException, which is
            // not caught here.
            byte[] decodedBytes = Convert.FromBase64String(identifierString);
            identifierString = System.Text.Encoding.UTF8.GetString(decodedBytes);


            message.Identifier = JsonConvert.DeserializeObject<ServerIdentifier>(identifierString);

            return message;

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
