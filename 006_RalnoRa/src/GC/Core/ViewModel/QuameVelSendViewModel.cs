using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.SMS;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The SMS editor: the numbers (';' separated), sender, validity and text of one message, and
    /// its sending through the SMS account.
    /// </summary>
    public class QuameVelSendViewModel : BindableBase
    {
        private QuameVel _currentSms;
        private string _numberList;
        private SmsManager _smsManager = new SmsManager();

        public QuameVelSendViewModel()
        {
            NewSms();
        }

        public QuameVel CurrentSms
        {
            get { return _currentSms; }
            private set { SetProperty(ref _currentSms, value, nameof(CurrentSms)); }
        }

        public string NumberList
        {
            get { return _numberList; }
            set { SetProperty(ref _numberList, value, nameof(NumberList)); }
        }

        /// <summary>
        /// Validity choices in hours, 48 down to 1.
        /// </summary>
        public List<int> TTLList { get; } = Enumerable.Range(1, 48).Reverse().ToList();

        public SmsDeliveryReport DeliveryReport => GlobalVars.GlobalSMSConfig?.ReportMode ?? SmsDeliveryReport.Denied;

        public bool CheckAccount()
        {
            return _smsManager.CheckAccount();
        }

        /// <summary>
        /// A new empty message, valid for 48 hours.
        /// </summary>
        public void NewSms()
        {
            CurrentSms = new QuameVel { TTL = 48, PhoneNumbers = new List<string>() };
            NumberList = string.Empty;
        }

        /// <summary>
        /// Edits the given message: its numbers come back into the number list.
        /// </summary>
        public void SetSms(QuameVel sms)
        {
            CurrentSms = sms;
            NumberList = sms.NumbersHolder;
        }

        /// <summary>
        /// The number list into the message's numbers; empty entries are dropped.
        /// </summary>
        public void ProcessNumbers()
        {
            CurrentSms.PhoneNumbers = (NumberList ?? string.Empty).Split(';').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// In order: internet connection, numbers, text; message holds the first failing check.
        /// </summary>
        public bool CanSendSms(out string message)
        {
            message = string.Empty;
            if (!NetworkUtils.CheckForInternetConnection(true))
                message = Language.Translate(13061);
            else if (string.IsNullOrWhiteSpace(NumberList))
                message = Language.Translate(37979);
            else if (string.IsNullOrWhiteSpace(CurrentSms.MessageText))
                message = Language.Translate(14054);
            return string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Sends the message after the user confirms; true when the service accepted it.
        /// </summary>
        public bool SendSms()
        {
            string message;
            if (!CanSendSms(out message))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37983), message);
                return false;
            }

            ProcessNumbers();
            string question = string.Format(Language.Translate(CurrentSms.PhoneNumbers.Count > 1 ? 37980 : 37998), CurrentSms.PhoneNumbers.Count);
            if (MessageDispatcher.Show(question, Language.Translate(37982), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return false;

            SmsSendResponse response = Send(CurrentSms);
            if (response.Success)
                MessageDispatcher.ViewMessage("XD SMS", string.Format(Language.Translate(37981), response.NrOfInsertedMessages, response.SMSIDs.Count));
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), response.GetErrorMessage() + "\n" + CurrentSms.NumbersHolder);
            return response.Success;
        }

        /// <summary>
        /// Sends one message and marks it sent or failed with the service's error.
        /// </summary>
        public SmsSendResponse Send(QuameVel sms)
        {
            _smsManager.CheckAccount();
            SmsSendResponse response = _smsManager.SendSms(sms);
            if (response.Success)
                sms.Status = SmsStatus.Sent;
            else
            {
                sms.Error = response.GetErrorMessage();
                sms.Status = SmsStatus.Error;
                Log.Write("QUAMEVEL: " + sms.Error);
            }
            return response;
        }
    }
}
