/*
 * Builds and reads the ADDME network message, which carries this server's identity.
 * MakeDeliverable takes the local identifier, turns it into JSON and then Base64, writes the text
 * form and wraps the object in a DeliverableMessage. ParseMessage reverses that on received text.
 * The text is kept in a field, so ToMessageString returns null until MakeDeliverable has run on
 * that same instance, parsed instances included.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class AddMeMessage : INetworkMessage
	{
		#region Static Fields

		public static class Grammar
		{
			public const string ADD_ME_IDENTIFIER = "ADDME";
		}

		#endregion

		public ServerIdentifier Identifier { get; set; }

		private string _messageString;

		public DeliverableMessage MakeDeliverable()
		{
			DeliverableMessage message = new DeliverableMessage();
			// Replaces any Identifier already set, so every outgoing message carries the local
			// identity.
			Identifier = RalnoRa.Utils.NetworkSyncUtils.MakeSelfIdentifier();

			string serializedIdentity = JsonConvert.SerializeObject(Identifier);
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(serializedIdentity);
			// Base64 output contains no square brackets, so the value cannot be mistaken for the
			// [NP] or [EQ] separators.
			serializedIdentity = System.Convert.ToBase64String(plainTextBytes);

			StringBuilder builder = new StringBuilder();
			builder.Append(AddMeMessage.Grammar.ADD_ME_IDENTIFIER);
			builder.Append("[NP]");
			builder.Append("SERVERIDENTIFIER");
			builder.Append("[EQ]");
			builder.Append(serializedIdentity);
			_messageString = builder.ToString();

			message.AddMessage(typeof(AddMeMessage), this);

			return message;
		}

		public INetworkMessage ParseMessage(string messageToParse)
		{
			/** HOW TO:
			 * * Parse using a generic string parser, try to obtain the different parameters and values
			 * * Generate a new message from those values. */

			string serializedIdentity = "";
			AddMeMessage addMeMessage = new AddMeMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);

            // Index 0 is skipped because in the text built above it holds the bare ADDME header.
            // Parts that throw while splitting are ignored.
            for (int i = 1; i < parameters.Length; ++i)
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

                string key = keyValue[0];
                switch (key)
                {
                    case "SERVERIDENTIFIER":
                        serializedIdentity = keyValue[1];
                        break;
                    default:
                        continue;
                }
            }

			// With no SERVERIDENTIFIER pair the result is an empty message whose Identifier was
			// never set, not an error. A value that is not valid Base64 throws FormatException
			// below, since nothing here catches it.
			if (serializedIdentity == "")
				return new AddMeMessage();

			var bytesToDecode = Convert.FromBase64String(serializedIdentity);
			serializedIdentity = System.Text.Encoding.UTF8.GetString(bytesToDecode);

			addMeMessage.Identifier = JsonConvert.DeserializeObject<ServerIdentifier>(serializedIdentity);

			return addMeMessage;
		}

		public static AddMeMessage Parse(string networkMessage)
		{
			var instance = new AddMeMessage();
			return (AddMeMessage)instance.ParseMessage(networkMessage);
		}

		public string ToMessageString()
		{
			return _messageString;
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
