using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;

namespace RalnoRa.Business.SMS
{
    /// <summary>
    /// Sends a processed layout as an SMS (its content as plain text) through the SMS account
    /// (SmsManager), the way the mailing engines send e-mail. Attachments and copies do not apply.
    /// </summary>
    public class SMSMailingEngine : IMailingEngine
    {
        private List<string> _log = new List<string>();

        public bool Send(EngineLayout layout, string[] recipients, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null)
        {
            return Send(layout, recipients, DateTime.Now, fileAttachments, ccRecipients, bccRecipients);
        }

        public bool Send(EngineLayout layout, string[] recipients, DateTime startDate, string[] fileAttachments = null, string[] ccRecipients = null, string[] bccRecipients = null)
        {
            _log = new List<string>();
            List<string> numbers = (recipients ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (layout == null || string.IsNullOrWhiteSpace(layout.Content) || numbers.Count == 0)
            {
                _log.Add("No message or no phone number to send.");
                return false;
            }

            try
            {
                string text = layout.HtmlContent ? System.Net.WebUtility.HtmlDecode(Regex.Replace(layout.Content, "<[^>]+>", string.Empty)) : layout.Content;
                var sms = new QuameVel { PhoneNumbers = numbers, MessageText = text.Trim() };
                SmsSendResponse response = new SmsManager().SendSms(sms);
                if (response == null || !response.Success)
                {
                    _log.Add(response?.GetErrorMessage() ?? "No response from the SMS service.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                _log.Add(ex.Message);
                return false;
            }
        }

        public List<string> GetLog()
        {
            return _log;
        }
    }
}
