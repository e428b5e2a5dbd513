/*
 * Builds and reads the ADDEDBY message, which carries the sending server's identity. The text
 * layout is ADDEDBY[NP]SERVERIDENTIFIER[EQ], followed by the identity as JSON, then UTF-8, then
 * Base64. MakeDeliverable stamps the local identifier, stores that text and registers the object
 * in a DeliverableMessage. ParseMessage decodes received text into a fresh instance.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class AddMeResponseMessage : INetworkMessage
	{

		#region Static Fields

		public static class Grammar
		{
			public const string ADDED_BY_IDENTIFIER = "ADDEDBY";
		}

		#endregion

		public ServerIdentifier Identifier { get; set; }

		private string _messageString;

		public DeliverableMessage MakeDeliverable()
		{
			DeliverableMessage message = new DeliverableMessage();
			// Whatever Identifier held before is replaced by the local one on every call.
			Identifier = RalnoRa.Utils.NetworkSyncUtils.MakeSelfIdentifier();
			string serializedIdentity = JsonConvert.SerializeObject(Identifier);
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(serializedIdentity);
			// Base64 keeps the JSON's characters from colliding with the bracketed separators.
			serializedIdentity = System.Convert.ToBase64String(plainTextBytes);

			StringBuilder builder = new StringBuilder();
			builder.Append(AddMeResponseMessage.Grammar.ADDED_BY_IDENTIFIER);
			builder.Append("[NP]");
			builder.Append("SERVERIDENTIFIER");
			builder.Append("[EQ]");
			builder.Append(serializedIdentity);
			_messageString = builder.ToString();

			message.AddMessage(typeof(AddMeResponseMessage), this);

			return message;
		}

		public INetworkMessage ParseMessage(string messageToParse)
		{
			/** HOW TO:
			 * * Get message and split the values
			 * * Store in a clean object */
			string serializedIdentity = "";
			AddMeResponseMessage addMeResponseMessage = new AddMeResponseMessage();

            var parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            // Starts at 1 because the first part of the built text is the ADDEDBY header, not a
            // key/value pair. Parts that fail to split are skipped.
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

			// A missing identity yields a blank message instead of an exception. Base64 or JSON
			// decoding errors below are not caught and reach the caller.
			if (serializedIdentity == "")
				return new AddMeResponseMessage();

			var bytesToDecode = Convert.FromBase64String(serializedIdentity);
			serializedIdentity = System.Text.Encoding.UTF8.GetString(bytesToDecode);

			addMeResponseMessage.Identifier = JsonConvert.DeserializeObject<ServerIdentifier>(serializedIdentity);

			return addMeResponseMessage;
		}

		public static AddMeResponseMessage Parse(string networkMessage)
		{
			var instance = new AddMeResponseMessage();
			return (AddMeResponseMessage)instance.ParseMessage(networkMessage);
		}


		/// <summary>
		/// Returns null for parsed instances and before MakeDeliverable, since only MakeDeliverable
		/// fills the field.
		/// </summary>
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
