/*
 * Holds the reply to a request for MB references, carrying them as an MBRef array beside the
 * shared result and error fields, and turns the error code into a localized message.
 */
using System;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS
{
	public class SmsGetMBRefsResponse : SmsBaseResponse
	{

		public SmsGetMBRefsResponse()
		{
		}
		#region attributes

		private string _result;

		private Int32 _errorCode;

		private string _errorDesc;

		private MBRef[] _MBRefArray;

		#endregion
		#region properties

		public override string Result
		{
			get { return _result; }
			set { _result = value; }
		}

		public override Int32 ErrorCode
		{
			get { return _errorCode; }
			set { _errorCode = value; }
		}

		public override string ErrorDesc
		{
			get { return _errorDesc; }
			set { _errorDesc = value; }
		}

		/// <summary>
		/// Null until assigned; nothing in this class fills it.
		/// </summary>
		public MBRef[] MBRefArray
		{
			get { return this._MBRefArray; }
			set { this._MBRefArray = value; }
		}
		#endregion

		public override string GetErrorMessage()
		{
			string message = String.Empty;

			// Codes 0, 1, 2 and -1 share their texts with the other SMS responses, while 3 has its
			// own text, different from the account-creation reply. Unknown codes return ErrorDesc
			// unchanged.
			switch (this.ErrorCode)
			{
				case 0:
					message = Language.Translate(38136);
					break;
				case 1:
					message = Language.Translate(38137);
					break;
				case 2:
					message = Language.Translate(38138);
					break;
				case 3:
					message = Language.Translate(38143);
					break;
				case -1:
					message = Language.Translate(38141);
					break;
				default:
					message = this.ErrorDesc;
					break;
			}

			return message;
		}
	}
}
