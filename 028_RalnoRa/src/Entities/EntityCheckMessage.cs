/*
 * Carries a synchronous check about one entity, named by its Type and key, and gathers the
 * replies. Each instance gets a new Guid and the local server identity when constructed.
 * MakeDeliverable writes IDENTIFIER, ENTITYTYPE, ENTITYKEY and SERVERIDENTIFIER pairs joined by
 * [NP], with the identity as Base64 JSON. ParseMessage rebuilds an instance from that text.
 * Replies arrive through AddResponse, and one with a true Status stops further processing and
 * raises ResponseReceived.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class EntityCheckMessage : INetworkMessage, ISynchronousNetworkMessage
	{
		public static class Grammar
		{
			public const string MESSAGE_IDENTIFIER = "IDENTIFIER";
			public const string ENTITY_TYPE = "ENTITYTYPE";
			public const string ENTITY_KEY = "ENTITYKEY";
		}

		private bool _requiresResponse;
		private List<object> _responseList;
		private string _messageString;
		/// <summary>
		/// Starts true and is only ever set to false, by a positive reply; nothing here resets it.
		/// </summary>
		private bool _continueProcessing = true;

		public EntityCheckMessage()
		{
			Identifier = Guid.NewGuid();
			ServerIdentity = RalnoRa.Utils.NetworkSyncUtils.MakeSelfIdentifier();
			_responseList = new List<object>();
		}

		~EntityCheckMessage()
		{
			// Drops every handler when the object is finalized.
			ResponseReceived = null;
		}

		public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

		public Type EntityType { get; set; }

		public object EntityKey { get; set; }

		public Guid Identifier { get; set; }

		public ServerIdentifier ServerIdentity { get; set; }

		public string ToMessageString()
		{
			return _messageString;
		}

		public DeliverableMessage MakeDeliverable()
		{
			DeliverableMessage message = new DeliverableMessage();
			ServerIdentity = RalnoRa.Utils.NetworkSyncUtils.MakeSelfIdentifier();

			string serializedIdentity = JsonConvert.SerializeObject(ServerIdentity);
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(serializedIdentity);
			serializedIdentity = System.Convert.ToBase64String(plainTextBytes);

			StringBuilder builder = new StringBuilder();
			builder.Append(EntityCheckMessage.Grammar.MESSAGE_IDENTIFIER);
			builder.Append("[EQ]");
			builder.Append(Identifier);
			builder.Append("[NP]");
			builder.Append(EntityCheckMessage.Grammar.ENTITY_TYPE);
			builder.Append("[EQ]");
			// EntityType must be set before this call, because a null type throws
			// NullReferenceException here. The assembly-qualified name lets Type.GetType resolve
			// the type on the receiving side.
			builder.Append(EntityType.AssemblyQualifiedName);
			builder.Append("[NP]");
			builder.Append(EntityCheckMessage.Grammar.ENTITY_KEY);
			builder.Append("[EQ]");
			// The key goes out as its ToString text, without encoding. A null key writes an empty
			// value, which ParseMessage rejects.
			builder.Append(EntityKey);
			builder.Append("[NP]");
			builder.Append("SERVERIDENTIFIER");
			builder.Append("[EQ]");
			builder.Append(serializedIdentity);
			_messageString = builder.ToString();

			message.AddMessage(typeof(EntityCheckMessage), this);

			return message;
		}

		public INetworkMessage ParseMessage(string messageToParse)
		{
			/** How To:
			 * * Create as many substring of the strings as possible
			 * * * Those substrings should be the "key=value" pairs.
			 * * * * Create a switch statement, trying to capure important values
			 * * * * Those values should be used to safely recreates the object */
			string messageType = "";
			string entityTypeString = "";
			string entityKeyString = "";
			string serializedIdentity = "";

			EntityCheckMessage entityCheckMessage = new EntityCheckMessage();

			string[] parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
			if (parameters == null)
				return new EntityCheckMessage();

			// Starts at 0 because the first part is already the IDENTIFIER pair.
			for (int i = 0; i < parameters.Length; ++i)
			{
				string[] keyValue;
				try
				{
					keyValue = NetworkMessageUtils.GetMessageKeyValue(parameters[i]);
				}
				catch (Exception)
				{
					continue;
				}

				// Parts without both a key and a value are skipped.
				if (keyValue == null || keyValue.Length <= 1)
					continue;

				string key = keyValue[0];
				switch (key)
				{
					case EntityCheckMessage.Grammar.ENTITY_TYPE:
						entityTypeString = keyValue[1];
						break;
					case EntityCheckMessage.Grammar.ENTITY_KEY:
						entityKeyString = keyValue[1];
						break;
					case EntityCheckMessage.Grammar.MESSAGE_IDENTIFIER:
						messageType = keyValue[1];
						break;
					case "SERVERIDENTIFIER":
						serializedIdentity = keyValue[1];
						break;
					default:
						continue;
				}
			}

			// If the type, key or identifier is missing, a fallback is returned. That fallback
			// still has a new random Identifier and the local ServerIdentity from the constructor.
			if (entityTypeString == "" || entityKeyString == "" || messageType == "")
				return new EntityCheckMessage();

			// Type.GetType returns null when the name cannot be resolved, so EntityType can be
			// null after a parse that otherwise succeeds. The key stays a string: a key 42 sent as
			// an int comes back as "42".
			entityCheckMessage.EntityType = Type.GetType(entityTypeString);
			entityCheckMessage.EntityKey = entityKeyString;

			// A bad Guid, Base64 or JSON value discards everything parsed and returns the fallback
			// instead of throwing.
			try
			{
				entityCheckMessage.Identifier = Guid.Parse(messageType);

				var bytesToDecode = Convert.FromBase64String(serializedIdentity);
				serializedIdentity = System.Text.Encoding.UTF8.GetString(bytesToDecode);

				entityCheckMessage.ServerIdentity = JsonConvert.DeserializeObject<ServerIdentifier>(serializedIdentity);
			}
			catch (Exception)
			{
				return new EntityCheckMessage();
			}

			return entityCheckMessage;
		}

		public static EntityCheckMessage Parse(string networkMessage)
		{
			var instance = new EntityCheckMessage();
			return (EntityCheckMessage)instance.ParseMessage(networkMessage);
		}

		public bool RequiresResponse
		{
			get
			{
				return _requiresResponse;
			}
			set
			{
				_requiresResponse = value;
			}
		}

		public void RaiseResponse(bool Status)
		{
            // Reports a status with no reply attached, so handlers see a null ResponseMessage.
            RaiseResponse(Status,(INetworkMessageResponse)null);
		}

		private void RaiseResponse(bool Status, INetworkMessageResponse msg)
		{
			if (ResponseReceived != null)
				ResponseReceived(this, new ResponseReceivedEventArgs() { Status = Status, ResponseMessage = msg });
		}

		/// <summary>
		/// Every reply is stored, but only one whose Status is true clears ContinueProcessing and
		/// raises the event; false replies raise nothing. A reply that is not an
		/// EntityCheckResponseMessage throws InvalidCastException after it has been added.
		/// </summary>
		public void AddResponse(INetworkMessageResponse response)
		{
			_responseList.Add(response);

			var castedResponse = (EntityCheckResponseMessage)response;

			if (castedResponse.Status)
			{
				_continueProcessing = false;
				RaiseResponse(true, response);
			}
		}

		public bool ContinueProcessing
		{
			get { return _continueProcessing; }
		}

		/// <summary>
		/// The receiving side handles this message by its type, so the message itself has no
		/// work to do.
		/// </summary>
		public void DoWork(object sender)
		{
		}
	}

	/// <summary>
	/// Arguments for the ResponseReceived event
	/// </summary>
	public class ResponseReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Default constructor for the ResponseReceivedEventArgs class
		/// </summary>
		public ResponseReceivedEventArgs()
		{
		}

		/// <summary>
		/// Status of the Response
		/// </summary>
		public bool Status { get; set; }

		/// <summary>
		/// Message in the response itself
		/// </summary>
		public INetworkMessageResponse ResponseMessage { get; set; }
	}
}
