/*
 * Builds and reads the network message that tells a receiving server to shut down. MakeDeliverable
 * stamps the sender's own identifier, writes the text as KILLING_IDENTIFIER followed by
 * [NP]-separated KEY[EQ]value pairs, caches it for ToMessageString and wraps the message in a
 * DeliverableMessage. ParseMessage reverses this: the SERVERIDENTIFIER value is Base64 of the
 * UTF-8 JSON of a ServerIdentifier, and the optional OVERRIDEMESSAGE value is Base64 of UTF-8
 * text.
 */
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;
using System.Linq;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class KillYourselfMessage : INetworkMessage
    {
        public static class Grammar
        {
            public const String KILLING_IDENTIFIER = "YOUAREACLONE";
        }

        /// <summary>
        /// Filled only by MakeDeliverable, so ToMessageString returns null for a message that was
        /// never made deliverable, including one produced by ParseMessage.
        /// </summary>
        private String _messageString;

        public KillYourselfMessage()
        {
            
        }

        public ServerIdentifier Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// The message the terminal that shuts down shows instead of the default one; empty for the default.
        /// </summary>
        public String OverrideMessage { get; set; }

        /// <summary>
        /// Why the server is told to shut down (NoSync when an administrator stops it from the network map).
        /// </summary>
        public DeathType DeathType { get; set; }

        public String ToMessageString()
        {
            return this._messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            DeliverableMessage result = new DeliverableMessage();

            // Any Identifier set before this call is replaced by the local server's own.
            this.Identifier = NetworkSyncUtils.MakeSelfIdentifier();

            String identifierString = Newtonsoft.Json.JsonConvert.SerializeObject(this.Identifier);
            Byte[] encodedIdentifierString = System.Text.Encoding.UTF8.GetBytes(identifierString);

            // Base64 output contains no square brackets, so the JSON cannot collide with the [NP]
            // and [EQ] markers.
            identifierString = Convert.ToBase64String(encodedIdentifierString);

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(Grammar.KILLING_IDENTIFIER);
            stringBuilder.Append("[NP]");
            stringBuilder.Append("SERVERIDENTIFIER");
            stringBuilder.Append("[EQ]");
            stringBuilder.Append(identifierString);
            // The key is left out entirely when there is no override text, so parsing such a
            // message leaves OverrideMessage null.
            if (!String.IsNullOrEmpty(this.OverrideMessage))
            {
                stringBuilder.Append("[NP]OVERRIDEMESSAGE[EQ]");
                stringBuilder.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(this.OverrideMessage)));
            }

            this._messageString = stringBuilder.ToString();

            result.AddMessage(typeof(KillYourselfMessage), (INetworkMessage)this);

            return result;
        }

        /// <summary>
        /// Builds a new message from the text and leaves this instance unchanged.
        /// </summary>
        public INetworkMessage ParseMessage(String messageToParse)
        {
            String rawIdentifier = "";
            KillYourselfMessage result = new KillYourselfMessage();

            String[] messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            // Starts at 1 to skip the leading parameter, where MakeDeliverable writes
            // KILLING_IDENTIFIER.
            for (int i = 1; i < messageParameters.Length; i++)
            {
                String[] keyValuePair;

                // A parameter that GetMessageKeyValue rejects is skipped instead of failing the
                // whole parse, and the default case ignores unknown keys.
                try
                {
                    keyValuePair = NetworkMessageUtils.GetMessageKeyValue(messageParameters[i]);
                }
                catch
                {
                    continue;
                }

                switch (keyValuePair[0])
                {
                    case "SERVERIDENTIFIER":
                        {
                            rawIdentifier = keyValuePair[1];
                            break;
                        }
                    case "OVERRIDEMESSAGE":
                        {
                            // Invalid Base64 here makes FromBase64String throw, and that exception
                            // is not caught.
                            result.OverrideMessage = Encoding.UTF8.GetString(Convert.FromBase64String(keyValuePair[1]));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            // Without an identifier, a fresh empty message is returned, so any OverrideMessage
            // parsed above is dropped.
            if (rawIdentifier == "")
            {
                return new KillYourselfMessage();
            }

            Byte[] decodedIdentifierString = Convert.FromBase64String(rawIdentifier);
            rawIdentifier = System.Text.Encoding.UTF8.GetString(decodedIdentifierString);

            result.Identifier = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerIdentifier>(rawIdentifier);

            return result;
        }

        /// <summary>
        /// The cast always holds because every return path of ParseMessage yields a
        /// KillYourselfMessage.
        /// </summary>
        public static KillYourselfMessage Parse(String networkMessage)
        {
            INetworkMessage result = new KillYourselfMessage();
            return (KillYourselfMessage) result.ParseMessage(networkMessage);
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
