using System;
using System.Text;
 
namespace RalnoRa.Entities
{
	/// <summary>
	/// Network message whose content is only the identifier SETOFFLINEFLAG.
	/// </summary>
	public class SetYourOfflineFlagMessage : INetworkMessage
	{
		private String _messageString;		
		
		#region Constructor
		public SetYourOfflineFlagMessage()
		{
		}
		#endregion

		#region Constants
		public static class Grammar
		{
			#region Constants
			public const String SET_OFFLINE_IDENTIFIER    	= "SETOFFLINEFLAG" 		; 
			#endregion
		}
		#endregion
		
		#region INetworkMessage Members
		/// <summary>
		/// Returns null until MakeDeliverable has built the string.
		/// </summary>
		public String ToMessageString()
		{
			return this._messageString;
		}
		#endregion

		#region INetworkMessage Members

		/// <summary>
		/// Builds the message string first, then registers this instance under its type in the
		/// deliverable.
		/// </summary>
		public DeliverableMessage MakeDeliverable()
		{
            DeliverableMessage message = new DeliverableMessage();
            
			StringBuilder builder = new StringBuilder();

			//Message Type
            builder.Append(Grammar.SET_OFFLINE_IDENTIFIER);

			//Set message string.
			_messageString = builder.ToString();
			
			message.AddMessage(typeof(SetYourOfflineFlagMessage), this);

			return message;
		}

		public INetworkMessage ParseMessage(String messageToParse)
		{
			throw new NotImplementedException();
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
