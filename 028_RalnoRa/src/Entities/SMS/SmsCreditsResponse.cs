/*
 * Carries the reply to a credits query. It holds the Result, ErrorCode and ErrorDesc it overrides
 * from SmsBaseResponse, plus a list of AvailableCreditsInfo entries. GetErrorMessage turns the
 * numeric code into localized text through Language.Translate, mapping codes 0 to 3 and -1 each to
 * a fixed text id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS {
    public class SmsCreditsResponse:SmsBaseResponse
	{
	
		
		#region Fields
		 
		private string _result;
		private int _errorCode;
		private string _errorDesc;
		/// <summary>
		/// The constructor leaves this null until it is assigned.
		/// </summary>
		private List<AvailableCreditsInfo> _availableCreditsInfo;

		#endregion
		
		#region Constructors
		
		public SmsCreditsResponse()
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
		
		public List<AvailableCreditsInfo> AvailableCreditsInfo
		{
			get
			{
				return _availableCreditsInfo;
			}
			set
			{
				_availableCreditsInfo = value;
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
		            // Any code not listed above falls back to ErrorDesc as stored, which may be
		            // null.
		            default:
		            	lMsg = this.ErrorDesc;
		            	break;
		           }
		           return lMsg;
        }
	}
}
