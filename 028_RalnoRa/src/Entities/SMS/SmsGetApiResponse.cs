/*
 * Holds the reply to an API-key request, carrying the key alongside the shared result and error
 * fields, and turns the error code into a localized message.
 */
using System;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS
{
	public class SmsGetApiResponse : SmsBaseResponse
	{

		public SmsGetApiResponse()
		{
		}
		#region attributes

		private string _APIKey;

		private string _result;

		private Int32 _errorCode;

		private string _errorDesc;

		#endregion
		#region properties

		/// <summary>
		/// Gets or sets the API key.
		/// </summary>
		/// <value>The APIKey.</value>
		public string APIKey
		{
			get { return this._APIKey; }
			set { this._APIKey = value; }
		}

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

		public override string GetErrorMessage()
		{
			string message = String.Empty;

			// Only 0, 1, 2 and -1 are translated, with the same texts as the other SMS responses.
			// Code 3 has no case here and, like any other code, returns ErrorDesc.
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
				case -1:
					message = Language.Translate(38141);
					break;
				default:
					message = this.ErrorDesc;
					break;
			}

			return message;
		}
		#endregion
	}
}
