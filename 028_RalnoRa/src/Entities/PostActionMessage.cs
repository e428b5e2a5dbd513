using System;
using System.Text;
using RalnoRa.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
	/// <summary>
	/// POST action message.
	/// </summary>
	//[POSTQUEUE:QUEUE,TOKEN][EOM]
	public class PostActionMessage : INetworkMessage
	{
		#region Private Variables

		private string messageString;

		#endregion

		/// <summary>
		/// The action
		/// </summary>
		public MobileAction Action;

		/// <summary>
		/// The token.
		/// </summary>
		public String Token;

		#region Contructors

		public PostActionMessage()
		{


		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the message string.
		/// </summary>
		/// <returns>The message string.</returns>
		public string ToMessageString()
		{
			return this.messageString;
		}


		/// <summary>
		/// Parse POST message
		/// Reverts the action from JSON to Object
		/// Sets the JSON SyncQueu token on the POST message structure
		/// </summary>
		/// <param name="networkMessage">Network message.</param>
		public static PostActionMessage Parse(string networkMessage)
		{
			INetworkMessage tempMessage = new PostActionMessage();
			return (PostActionMessage)tempMessage.ParseMessage(networkMessage);
		}

		/// <summary>
		/// Makes the deliverable.
		/// Converts the Action to JSON and setting the token.
		/// </summary>
		/// <returns>The deliverable.</returns>
		public DeliverableMessage MakeDeliverable()
		{
			DeliverableMessage m = new DeliverableMessage();

			string action = JsonConvert.SerializeObject(this.Action);

			// Base64 keeps the JSON's brackets, commas and colons from clashing with the message
			// grammar's delimiters.
			byte[] byte1 = System.Text.Encoding.UTF8.GetBytes(action);
			action = System.Convert.ToBase64String(byte1);

			/*<POST ACTION MESSAGE>
			 * Format: [POSTQUEUE:QUEUE,TOKEN][EOM] 
			 */
			StringBuilder stringBuilder = new StringBuilder();
			NetworkMessageUtils.IdentifyMessage(stringBuilder, Grammar.POST_ACTION_IDENTIFIER);
			NetworkMessageUtils.AddMessageParameter(stringBuilder, Grammar.ACTION_PARAMETER, action);
			NetworkMessageUtils.AddMessageParameter(stringBuilder, "TOKEN", this.Token);
			this.messageString = stringBuilder.ToString();

			m.AddMessage(typeof(PostActionMessage), this);
			return m;
		}


		/// <summary>
		/// Parses the message.
		/// Un-encodes the Action to MobileAction
		/// and receives the JSON Queue token
		/// </summary>
		/// <returns>The message.</returns>
		/// <param name="messageToParse">Message to parse.</param>
		public INetworkMessage ParseMessage(string messageToParse)
		{
			string actionStr = "";
			PostActionMessage returnMessage = new PostActionMessage();
			var messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
			for (int i = 0; i < messageParameters.Length; i++)
			{
				string[] keyValue;

				try
				{
					keyValue = NetworkMessageUtils.GetMessageKeyValue(messageParameters[i]);
				}
				catch
				{
					continue;
				}
				if (keyValue.Length < 2)
				{
					continue;
				}
				switch (keyValue[0])
				{
				case "QUEUE":
					actionStr = keyValue[1];
					break;
				

				case "TOKEN":
					returnMessage.Token = keyValue[1];
					break;
				}
			}

			if (actionStr == "")
			{
				return new PostActionMessage();
			}

			try
			{
				byte[] byte1 = System.Convert.FromBase64String(actionStr);
				actionStr = System.Text.Encoding.UTF8.GetString(byte1);

				returnMessage.Action = JsonConvert.DeserializeObject<MobileAction>(actionStr);
			}
			catch (Exception)
			{
				returnMessage.Action = null;
			}

			return returnMessage;

		}



		/// <summary>
		/// DELIVERED FROM SERVER 
		/// [QUEUESYNCFAILED[EOM]
		/// </summary>
		/// <returns>The sync fail message.</returns>
		public static string GetSyncFailureMessage(MobileException ex)
		{
			string base64Description = "";
			if (ex.Description != null) {
				byte[] data = System.Text.Encoding.UTF8.GetBytes(ex.Description);
				base64Description =  System.Convert.ToBase64String(data);
			}

			return Grammar.ACTION_SYNC_FAILURE + 
				DeliverableMessage.GetNewParameter ("ERRORID", ex.Code) + 
				DeliverableMessage.GetNewParameter ("ERRORDESCRIPTION", base64Description) + 
				"[EOM]";
		}

		/// <summary>
		/// Any exception other than MobileException is reported under error id 1100 with its
		/// message.
		/// </summary>
		public static string GetSyncFailureMessage(Exception ex)
		{
			string base64Description = "";

			if (ex.Message != null) {
				byte[] data = System.Text.Encoding.UTF8.GetBytes(ex.Message);
				base64Description =  System.Convert.ToBase64String(data);
			}

			return Grammar.ACTION_SYNC_FAILURE + 
				DeliverableMessage.GetNewParameter ("ERRORID", 1100) + 
				DeliverableMessage.GetNewParameter ("ERRORDESCRIPTION", base64Description) +
				"[EOM]";
		}
	
		public static string GetSyncFailureMessage()
		{
			return Grammar.ACTION_SYNC_FAILURE+ "[EOM]" ;
		}

		/// <summary>
		/// SYNC SUCCESS MESSAGE 
		///  [QUEUESYNCSUCCESS[EOM]
		/// </summary>
		/// <returns>The sync success message.</returns>
		public static string GetSyncSuccessMessage(int syncVersion)
		{
			return Grammar.ACTION_SYNC_SUCCESS + DeliverableMessage.GetNewParameter ("SYNCVERSION", syncVersion) + "[EOM]";
		}
		#endregion

		public static class Grammar
		{
			public const string POST_ACTION_IDENTIFIER = "POSTQUEUE";
			public const string ACTION_PARAMETER = "QUEUE";

			public const string ACTION_SYNC_SUCCESS = "QUEUESYNCSUCCESS";
			public const string ACTION_SYNC_FAILURE = "QUEUESYNCFAILED";
		}
	}
}
