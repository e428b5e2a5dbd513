using Newtonsoft.Json;
using System;
using System.Text;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Message a kitchen device sends to register with a server; the identifier travels as
	/// Base64-encoded UTF-8 JSON.
	/// </summary>
	public class AddMeKitchenMessage:INetworkMessage
	{
		public MobileServerIdentifier Identifier {get;set;}

		private string _messageString;

		public AddMeKitchenMessage()
		{
		}

		/// <summary>
		/// Makes the deliverable.
		/// </summary>
		/// <returns>The deliverable.</returns>
		public DeliverableMessage MakeDeliverable ()
		{
			DeliverableMessage deliverableMessage = new DeliverableMessage ();

			// Base64 keeps the JSON free of any delimiter characters the message grammar might
			// use.
			string strClientIdentifier = JsonConvert.SerializeObject (Identifier);
			byte[] strClientIdentifierBytes = Encoding.UTF8.GetBytes (strClientIdentifier);
			strClientIdentifier = Convert.ToBase64String (strClientIdentifierBytes);

			StringBuilder identifiedMessage = new StringBuilder();

			NetworkMessageUtils.IdentifyMessage (identifiedMessage, Grammar.ADD_ME_KITCHEN_IDENTIFIER);
			NetworkMessageUtils.AddMessageParameter (identifiedMessage, Grammar.SERVER_IDENTIFIER, strClientIdentifier);

			// The text is cached here because ToMessageString only returns this field; it stays
			// null until MakeDeliverable has run.
			_messageString = identifiedMessage.ToString ();

			//Add to deliverable
			deliverableMessage.AddMessage (typeof(AddMeKitchenMessage), this);

			return deliverableMessage;
		}

		/// <summary>
		/// Parses the message.
		/// </summary>
		/// <returns>The message.</returns>
		/// <param name="messageToParse">Message to parse.</param>
		public INetworkMessage ParseMessage(string messageToParse)
		{
			string strClientIdentifier = "";

  			AddMeKitchenMessage addMeKitchenMessage = new AddMeKitchenMessage ();

			//Remove the Add Me Kitchen identifier
			string[] parameters = NetworkMessageUtils.GetMessageParameters (messageToParse);

			// Index 0 is the message identifier, so parameters start at 1.
			for (int i = 1; i < parameters.Length; i++)
			{
				string[] keyValue;

				try {	
					keyValue = NetworkMessageUtils.GetMessageKeyValue(parameters[i]);
				}
				catch{
					// A parameter that cannot be split into key and value is skipped rather than
					// failing the whole parse.
					continue;
				}

				switch (keyValue [0]) {
				case Grammar.SERVER_IDENTIFIER:
	      			strClientIdentifier = keyValue [1];
					break;
				}
			}

			// With no server identifier present, an empty message with a null Identifier is
			// returned.
			if (strClientIdentifier == "") {
				return new AddMeKitchenMessage();
			}

			// Input that is not valid Base64 throws here; nothing in this method catches it.
			byte[] strClientIdentifierBytes = Convert.FromBase64String (strClientIdentifier);
			strClientIdentifier = Encoding.UTF8.GetString (strClientIdentifierBytes);

			//Get Object
			MobileServerIdentifier serverIdentifier = JsonConvert.DeserializeObject<MobileServerIdentifier>(strClientIdentifier);


			addMeKitchenMessage.Identifier = serverIdentifier;

			return addMeKitchenMessage;
		}

		/// <summary>
		/// Parse the specified networkMessage.
		/// </summary>
		/// <param name="networkMessage">Network message.</param>
		public static AddMeKitchenMessage Parse(string networkMessage)
		{
			INetworkMessage message = new AddMeKitchenMessage();
			return (AddMeKitchenMessage)message.ParseMessage (networkMessage);
		}

		/// <summary>
		/// Messages to string.
		/// </summary>
		/// <returns>The to message string.</returns>
		public string ToMessageString()
		{
			return _messageString;
		}

		public static class Grammar
		{	
			/// <summary>
			/// Gets the ADD_ME_KITCHEN identifier.
			/// </summary>
			public const string ADD_ME_KITCHEN_IDENTIFIER="ADDMEKITCHEN";
			/// <summary>
			/// Server identifier constant.
			/// </summary>
			public const string SERVER_IDENTIFIER = "SERVERIDENTIFIER";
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
