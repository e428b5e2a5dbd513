/*
 * Carries the reply to a credits transfer and holds only the Result, ErrorCode and ErrorDesc it
 * overrides from SmsBaseResponse. GetErrorMessage maps codes 0 to 4 and -1 to messages, and it
 * falls back to ErrorDesc for any other code.
 */
#region Usings
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
#endregion


namespace RalnoRa.Entities.SMS {
public class SmsTransferCreditsResponse : SmsBaseResponse
{
   
   #region Fields
  
   private string _result;
   private int _errorCode;
   private string _errorDesc;
   #endregion
   
   #region Constructors
   
   public SmsTransferCreditsResponse()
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
		            // Code 3 uses a different text id from the one the credits and payments
		            // responses use.
		            case 3: 
		            	lMsg = Language.Translate(38143);
		            	break;
		            // Code 4 returns a fixed English text instead of a translated one. With no
		            // format arguments, string.Format returns the text unchanged.
		            case 4: 
		            	lMsg = string.Format("SubUser not found");
		            	break;
		            case -1: 
		            	lMsg = Language.Translate(38141);
		            	break;
		            // Other codes return ErrorDesc as stored.
		            default:
		            	lMsg = this.ErrorDesc;
		            	break;
		           }
		           return lMsg;
   }
   
   
}
}
