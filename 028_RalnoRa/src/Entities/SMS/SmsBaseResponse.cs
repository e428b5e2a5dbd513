/*
 * Base class for SMS service responses. Success is true only when Result, trimmed, equals "OK", so
 * null, empty or any other value counts as failure.
 */
using System;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.SMS
{
    public abstract class SmsBaseResponse
    {
        public abstract string Result { get; set; }
        public abstract int ErrorCode { get; set; }
        public abstract string ErrorDesc { get; set; }
        public bool Success
        {
            get
            {
                return (!string.IsNullOrEmpty(Result) && Result.Trim().Equals("OK"));
            }
        }
        
        public abstract string GetErrorMessage();
    }
}
