/*
 * Carries the reply to a send request. It holds the shared Result, ErrorCode and ErrorDesc
 * overrides, the identifier of the last message, a list of SMSIDs entries and a count of inserted
 * messages. GetErrorMessage maps a wider range of codes than the other response types do, 0 to 5
 * plus -1, to localized texts through Language.Translate.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS {
    public class SmsSendResponse:SmsBaseResponse
	{
	
		
		#region Fields
		 
		private string _result;
		private int _errorCode;
		private string _errorDesc;
		private string _lastSMSID;
		private int _nrOfInsertedMessages;
		
		
		/// <summary>
		/// This is null until assigned, because the empty constructor leaves every field at its
		/// default.
		/// </summary>
		private List<SMSIDs> _SMSIDs;
		#endregion
		
		#region Constructors
		
		public SmsSendResponse()
		{
		}
		#endregion
		
		#region Properties
		
		override public string Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}
		
		override public int ErrorCode
		{
			get
			{
				return _errorCode;
			}
			set
			{
				_errorCode = value;
			}
		}
		
		override public string ErrorDesc
		{
			get
			{
				return _errorDesc;
			}
			set
			{
				_errorDesc = value;
			}
		}	
		
		public string LastSMSID
		{
			get
			{
				return _lastSMSID;
			}
			set
			{
				_lastSMSID = value;
			}
		}
		
		public List<SMSIDs> SMSIDs
		{
			get
			{
				return _SMSIDs;
			}
			set
			{
				_SMSIDs = value;
			}
		}

		public int NrOfInsertedMessages
		{
			get
			{
				return _nrOfInsertedMessages;
			}
			set
			{
				_nrOfInsertedMessages = value;
			}
		}
		#endregion
		
		
		public override string GetErrorMessage()
        {
            string lMsg = string.Empty;
		  	
		           switch (this.ErrorCode)
		           {
		            case 0: 
		            	lMsg = Language.Translate(38136);
		            	break;
		            case 1: 
		            	lMsg = Language.Translate(38137);
		            	break;
		            case 2: 
		            	lMsg = Language.Translate(38138);
		            	break;
		            // Codes 3 to 5 use text ids of their own here, while codes 0 to 2 and -1 share
		            // their ids with the other response types.
		            case 3: 
		            	lMsg = Language.Translate(38139);
		            	break;
		            case 4: 
		            	lMsg = Language.Translate(38140);
		            	break;
		            case 5: 
		            	lMsg = Language.Translate(38147);
		            	break;
		            case -1: 
		            	lMsg = Language.Translate(38141);
		            	break;
		            // Any other code returns ErrorDesc, which may be null.
		            default:
		            	lMsg = this.ErrorDesc;
		            	break;
		           }
		           return lMsg;
        }
    
		
		
	}
}
