using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The SMS program's screen: a list of messages (added one by one through the editor or built
    /// from a CSV campaign), sent one after another in the background until stopped.
    /// </summary>
    public class QuameVelExtendedViewModel : BindableBase
    {
        private SmsImportSettings _importSettings;
        private bool _isEditing;
        private bool _hasAccount;
        private volatile bool _sending;
        private volatile bool _stopRequested;

        public event EventHandler MessageDataChanged;
        public event EventHandler AlfaSenderChanged;

        public ObservableCollection<QuameVel> Messages { get; } = new ObservableCollection<QuameVel>();

        /// <summary>
        /// The editor's view model (set by the view), shared with the add/edit message window.
        /// </summary>
        public QuameVelSendViewModel SendViewModel { get; set; }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetProperty(ref _isEditing, value, nameof(IsEditing)); }
        }

        public bool HasAccount
        {
            get { return _hasAccount; }
            private set { SetProperty(ref _hasAccount, value, nameof(HasAccount)); }
        }

        public bool IsSending => _sending;

        public string AlfaSender
        {
            get { return GlobalVars.GlobalSMSConfig?.AlfaSender; }
            set
            {
                if (GlobalVars.GlobalSMSConfig == null)
                    GlobalVars.GlobalSMSConfig = new SmsConfig();
                GlobalVars.GlobalSMSConfig.AlfaSender = value;
                RaisePropertyChanged(nameof(AlfaSender));
                AlfaSenderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the SMS account is active; the sender name is handed to the view.
        /// </summary>
        public void LoadAccount()
        {
            HasAccount = new SmsManager().CheckAccount();
            AlfaSenderChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates the SMS account of this licence with the password the user gives (Portuguese
        /// licences only) and stores it in the SMS settings.
        /// </summary>
        public void CreateSmsAccount()
        {
            if (!SolroMex.IsPT)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", "O SMS apenas se encontra disponível para Licenças de Portugal");
                return;
            }
            var smsManager = new SmsManager();
            if (smsManager.CheckAccount())
            {
                HasAccount = true;
                return;
            }

            string password = MessageDispatcher.ValidatePassword("XD SMS", Language.Translate(37987));
            if (string.IsNullOrEmpty(password))
                return;

            SmsCreateAccountResponse response = smsManager.CreateAccount(SolroMex.Number, password);
            if (!response.Success)
            {
                Log.Write("QUAMEVEL CREATE ACCOUNT " + response.GetErrorMessage());
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37891), response.GetErrorMessage());
                return;
            }

            if (GlobalVars.GlobalSMSConfig == null)
                GlobalVars.GlobalSMSConfig = new SmsConfig();
            GlobalVars.GlobalSMSConfig.Password = password;
            GlobalVars.GlobalSMSConfig.PasswordHash = Hash.GetHash(password, Hash.HashType.SHA256, new ASCIIEncoding());
            new ConfigProvider().Save(GlobalVars.GlobalSMSConfig);
            MessageDispatcher.ViewMessage("XD SMS", Language.Translate(37895));
            LoadAccount();
        }

        /// <summary>
        /// Opens the SMS account's web page.
        /// </summary>
        public void ShowBackoffice()
        {
            var smsManager = new SmsManager();
            if (smsManager.CheckAccount())
                Process.Start(smsManager.GetAccountUrl());
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", Language.Translate(37987));
        }

        public void SetmportSettings(SmsImportSettings importSettings)
        {
            _importSettings = importSettings;
        }

        /// <summary>
        /// One message a row of the imported campaign with numbers, its text from the template.
        /// </summary>
        public void ProcessMessage()
        {
            if (_importSettings?.Data == null)
                return;
            foreach (DataRow row in _importSettings.Data.Rows)
            {
                var numbers = _importSettings.GetPhoneNumbers(row);
                if (numbers.Count > 0)
                    Messages.Add(new QuameVel { TTL = 48, PhoneNumbers = numbers, MessageText = _importSettings.GetMessage(row) });
            }
            OnMessageDataChanged();
        }

        public void AddToList(QuameVel sms)
        {
            Messages.Add(sms);
            OnMessageDataChanged();
        }

        public void RemoveFromList(QuameVel sms)
        {
            if (sms != null && Messages.Remove(sms))
                OnMessageDataChanged();
        }

        public void ClearMessages()
        {
            Messages.Clear();
            OnMessageDataChanged();
        }

        /// <summary>
        /// An edited message changed in place.
        /// </summary>
        public void RefreshSmsData()
        {
            OnMessageDataChanged();
        }

        /// <summary>
        /// Sends the editor's message on its own.
        /// </summary>
        public void SendSms()
        {
            if (SendViewModel != null && SendViewModel.SendSms())
                SendViewModel.NewSms();
        }

        /// <summary>
        /// After the user confirms, sends every message of the list not sent yet, one after
        /// another in the background; StopBulkSend ends it after the message being sent.
        /// </summary>
        public void SendBulkSms()
        {
            if (_sending)
                return;
            var pending = Messages.Where(x => x.Status != SmsStatus.Sent).ToList();
            if (pending.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", Language.Translate(37979));
                return;
            }
            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37983), Language.Translate(13061));
                return;
            }
            if (MessageDispatcher.Show(string.Format(Language.Translate(37980), pending.Count), Language.Translate(37982), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return;

            var sender = SendViewModel ?? new QuameVelSendViewModel();
            var context = SynchronizationContext.Current;
            _sending = true;
            _stopRequested = false;
            RaisePropertyChanged(nameof(IsSending));
            Task.Run(() =>
            {
                int errors = 0;
                foreach (var sms in pending)
                {
                    if (_stopRequested)
                        break;
                    if (!sender.Send(sms).Success)
                        errors++;
                    Post(context, OnMessageDataChanged);
                }
                _sending = false;
                Post(context, () =>
                {
                    RaisePropertyChanged(nameof(IsSending));
                    if (errors > 0)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "XD SMS", string.Format(Language.Translate(39853), errors));
                });
            });
        }

        public void StopBulkSend()
        {
            _stopRequested = true;
        }

        /// <summary>
        /// While messages are being sent the user is asked whether to stop them and close.
        /// </summary>
        public bool CanClose()
        {
            if (!_sending)
                return true;
            if (MessageDispatcher.Show(Language.Translate(32852) + "?", "XD SMS", MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                return false;
            StopBulkSend();
            return true;
        }

        private void OnMessageDataChanged()
        {
            MessageDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private static void Post(SynchronizationContext context, Action action)
        {
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }
    }
}
