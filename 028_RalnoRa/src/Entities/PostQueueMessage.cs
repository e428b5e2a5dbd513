using System;
using System.Text;
using RalnoRa.Entities;
using System.Collections;
using RalnoRa.Utils;
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Post queue message
/// </summary>
namespace RalnoRa.Entities
{
	/// <summary>
	/// Carries an offline action queue plus an access token between the device and the server.
	/// </summary>
	public class PostQueueMessage : INetworkMessage
	{
		#region Private Properties
		
		private string  messageString;
		
		#endregion
		#region Public properties
		
		
		/// <summary>
		/// The queue to sync
		/// </summary>
		public MobileActionsQueue Queue;

		/// <summary>
		/// The token
		/// </summary>
		public string Token;
		
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PostQueueMessage"/> class.
		/// </summary>
		public PostQueueMessage ()
		{


		}
		
		#endregion
		#region Implementation of INetworkMessage
		
		/// <summary>
		/// Returns a string with this NetworkMessage ready to be sent
		/// </summary>
		/// <returns>
		/// The message string.
		/// </returns>
		public string ToMessageString ()
		{
			// Returns the text built by the last MakeDeliverable call; changes to Queue or Token
			// made after that call do not show here.
			return this.messageString;
		}
		
		/// <summary>
		/// Parse the specified string into a post queue message
		/// </summary>
		/// <returns>
		/// The parsed request
		/// </returns>
		/// <param name='networkMessage'>
		/// Network message.
		/// </param>
		public static PostQueueMessage Parse (string networkMessage)
		{
			// ParseMessage is an instance method of the interface, so a throwaway instance is
			// needed to reach it from this static entry point.
			INetworkMessage result = new PostQueueMessage ();
			return (PostQueueMessage)result.ParseMessage (networkMessage);
		}
		
		/// <summary>
		/// Make this message deliverable
		/// </summary>
		/// <returns>
		/// A message string that can be broadcast
		/// </returns>
		public DeliverableMessage MakeDeliverable ()
		{
			DeliverableMessage msg = new DeliverableMessage ();
			StringBuilder buider = new StringBuilder ();

			//Serialize the queue
			string queueObject = JsonConvert.SerializeObject(Queue);
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(queueObject);
			// Base64 keeps the JSON's quotes, brackets and separators out of the message text, so
			// the queue reads back as a single parameter value whatever the actions contain.
			queueObject = System.Convert.ToBase64String(bytes);

			//Add
			NetworkMessageUtils.IdentifyMessage (buider, Grammar.POST_QUEUE_IDENTIFIER);
			NetworkMessageUtils.AddMessageParameter (buider, Grammar.QUEUE_PARAMETER, queueObject);
			// The token key is the literal "TOKEN" rather than a Grammar constant, so it must stay
			// the same as the case label in ParseMessage.
			NetworkMessageUtils.AddMessageParameter (buider, "TOKEN", Token);
			
			// The string is cached here because ToMessageString only returns this field, so it is
			// null until MakeDeliverable has run.
			this.messageString = buider.ToString ();
			msg.AddMessage (typeof(PostQueueMessage), this);
			return msg;
		}
		
		/// <summary>
		/// Parses a Post Queue message
		/// </summary>
		/// <param name="messageToParse">
		/// A <see cref="System.String"/> the message to parse
		/// </param>
		/// <returns>
		/// A <see cref="INetworkMessage"/> the parsed message
		/// </returns>
		public INetworkMessage ParseMessage (string messageToParse)
		{
			String queueParm = "";
			PostQueueMessage msg = new PostQueueMessage ();
			string[] parameters = NetworkMessageUtils.GetMessageParameters (messageToParse);
			
			for (int i = 0; i<parameters.Length; i++) {
				//get key value
				string[] keyVal;
				try {
					keyVal = NetworkMessageUtils.GetMessageKeyValue (parameters [i]);
				} catch {
					continue;
				}
				if (keyVal.Length < 2) {
					continue;
				}
				switch (keyVal [0]) {
				case Grammar.QUEUE_PARAMETER:
					queueParm = keyVal [1];
					break;
				case "TOKEN":
					msg.Token = keyVal [1];
					break;
				}
			}
			
			// A message with no queue parameter gives back a fresh empty message, so any token
			// parsed before this point is dropped as well.
			if(queueParm == ""){
				return new PostQueueMessage();
			}
			
			//Parse the Queue Parameter
			try{
				//base64 wallop that string!
				byte[] data = System.Convert.FromBase64String(queueParm);
				queueParm = System.Text.Encoding.UTF8.GetString(data);
				//deserialize
				msg.Queue = JsonConvert.DeserializeObject<MobileActionsQueue>(queueParm);
			}catch(Exception){
				// A queue that fails Base64 or JSON decoding is reported as a null Queue while the
				// token is kept, so callers must check Queue for null rather than expect an
				// exception.
				msg.Queue = null;
			}
			
			return msg;
		}

		/// <summary>
		/// Gets the sync failure message.
		/// </summary>
		/// <returns>The sync failure message.</returns>
		/// <param name="ex">Ex.</param>
		public static string GetSyncFailureMessage(MobileException ex)
		{
			// The numeric exception code is turned into text by appending an empty string.
			string message = Grammar.QUEUE_SYNC_FAILED + DeliverableMessage.GetNewParameter("ERRORID",ex.ExceptionCode+"")+"[EOM]";
			return message;
		}

		/// <summary>
		/// Gets the sync failure message.
		/// </summary>
		/// <returns>The sync failure message.</returns>
		/// <param name="ex">Ex.</param>
		public static string GetSyncFailureMessage(Exception ex)
		{
			string message = Grammar.QUEUE_SYNC_FAILED + DeliverableMessage.GetNewParameter("ERRORID",ex.Message)+"[EOM]";
			return message;
		}

		/// <summary>
		/// Gets the sync failure message.
		/// </summary>
		/// <returns>The sync failure message.</returns>
		public static string GetSyncFailureMessage()
		{
			return (Grammar.QUEUE_SYNC_FAILED +"[EOM]");
		}

		/// <summary>
		/// Gets the sync success message.
		/// </summary>
		/// <returns>The sync success message.</returns>
		public static string GetSyncSuccessMessage()
		{
			return (Grammar.QUEUE_SYNC_COMPLETED +"[EOM]");
		}
		
		public static class Grammar{
			
			/// <summary>
			/// The post queue identifier.
			/// </summary>
			public const string POST_QUEUE_IDENTIFIER = "POSTQUEUE";
			
			/// <summary>
			/// The queue parameter.
			/// </summary>
			public const string QUEUE_PARAMETER = "QUEUE";
			
			/// <summary>
			/// The queue sync completed.
			/// </summary>
			public const string QUEUE_SYNC_COMPLETED = "QUEUESYNCSUCCESS";
			
			/// <summary>
			/// The queue sync failed.
			/// </summary>
			public const string QUEUE_SYNC_FAILED = "QUEUESYNCFAILED";
			
			
		}
		
		
		#endregion

		/// <summary>
		/// The receiving side handles this message by its type, so the message itself has no
		/// work to do.
		/// </summary>
		public void DoWork(object sender)
		{
		}
	}
}
