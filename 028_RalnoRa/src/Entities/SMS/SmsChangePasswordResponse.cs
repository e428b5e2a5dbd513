/*
 * The response to a password change request, with plain backing fields for the result and the
 * error. GetErrorMessage turns ErrorCode into text for the user.
 */
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS
{
    public class SmsChangePasswordResponse : SmsBaseResponse
    {
        private string _result;

        private int _errorCode;

        private string _errorDesc;

        public SmsChangePasswordResponse()
        {
        }


        public override string Result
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

        public override int ErrorCode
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

        public override string ErrorDesc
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


        public override string GetErrorMessage()
        {
            string m = string.Empty;
            // Codes 0, 1, 2 and -1 get fixed localized messages. Any other code falls back to the
            // ErrorDesc sent with the response, which may be null.
            switch (ErrorCode)
            {
                case 0:
                    m = Language.Translate(38136);
                    break;
                case 1:
                    m = Language.Translate(38137);
                    break;
                case 2:
                    m = Language.Translate(38138);
                    break;
                case -1:
                    m = Language.Translate(38141);
                    break;
                default:
                    m = ErrorDesc;
                    break;
            }
            return m;
        }
    }
}
