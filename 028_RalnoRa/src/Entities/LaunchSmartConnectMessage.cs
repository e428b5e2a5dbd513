/*
 * A network message whose only content is a fixed identifier. MakeDeliverable builds that string,
 * caches it and wraps the message in a DeliverableMessage keyed by its type. ToMessageString
 * returns null until MakeDeliverable has run, and parsing is not supported.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class LaunchSmartConnectMessage : INetworkMessage
	{
        private string _messageString;

        public LaunchSmartConnectMessage()
		{
		}

		public string ToMessageString()
		{
			return this._messageString;
		}

		public DeliverableMessage MakeDeliverable()
		{
			DeliverableMessage deliverableMessage = new DeliverableMessage();
			StringBuilder delString = new StringBuilder();
			
			#region XD NETWORK LAYER
			delString.Append(Grammar.LAUNCH_S_C_IDENTIFIER);
						
			// The built string is cached here because ToMessageString reads this field rather than
			// building the string itself.
			this._messageString = delString.ToString();
			
			deliverableMessage.AddMessage(typeof( LaunchSmartConnectMessage ), this);
			#endregion
			
			return deliverableMessage;
		}

		public INetworkMessage ParseMessage (string messageToParse)
		{
			throw new NotSupportedException ();
		}
		
		public static class Grammar
		{
			public const string LAUNCH_S_C_IDENTIFIER = "LAUNCHSMARTCONNECT";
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
