/*
 * Carries the reply to a payments query. It holds the Result, ErrorCode and ErrorDesc it overrides
 * from SmsBaseResponse, plus a list of SMSPayment records. GetErrorMessage maps codes 0 to 3 and
 * -1 to localized texts through Language.Translate, using the same text ids as SmsCreditsResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS
{
    public class SmsMBPaymentsResponse : SmsBaseResponse
    {
        #region Fields
		 
		private string _result;
		private int _errorCode;
		private string _errorDesc;
		/// <summary>
		/// This stays null until assigned, because nothing here creates an empty list.
		/// </summary>
		private List<SMSPayment> _payments;

		#endregion
		
		#region Constructors
		
		public SmsMBPaymentsResponse()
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
		
		public List<SMSPayment> Payments
		{
			get
			{
				return _payments;
			}
			set
			{
				_payments = value;
			}
		}
		#endregion
		
        override public string GetErrorMessage()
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
		            case 3: 
		            	lMsg = Language.Translate(38144);
		            	break;
		            case -1: 
		            	lMsg = Language.Translate(38141);
		            	break;
		            // Unlisted codes return ErrorDesc unchanged, so the message depends entirely
		            // on that field and can be null.
		            default:
		            	lMsg = this.ErrorDesc;
		            	break;
		           }
		           return lMsg;
        }
    }
}
