using System;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The back office's SMS screen (QuameVelView): the account's available credits and a ribbon
    /// button that asks the view to open the send window (ShowSendSmsViewRequest); the view reloads
    /// the credits after each send.
    /// </summary>
    public class QuameVelViewModel : ViewModelBase
    {
        private readonly QuameVelCreditsViewModel _credits = new QuameVelCreditsViewModel();
        private MenuGroups _menu;

        public event EventHandler ShowSendSmsViewRequest;

        public AvailableCreditsInfo AvailableCreditsInfo { get { return _credits.AvailableCreditsInfo; } }

        /// <summary>
        /// Reads the credits again from the SMS account; without an account or on a failed request
        /// the last value stays.
        /// </summary>
        public void LoadCredits()
        {
            if (_credits.LoadCredits())
                RaisePropertyChanged(nameof(AvailableCreditsInfo));
        }

        public override Type ModelType { get { return typeof(QuameVelViewModel); } }
        public override string Title { get { return Language.Translate(37095); } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups();
                    _menu.Caption = Title;
                    var optionsGroup = new MenuGroup("Options", Language.Translate(30326));
                    var smsGroup = new MenuGroup("sms", Language.Translate(37095));
                    smsGroup.Items.Add(CreateMenuButton("sendSms", Language.Translate(37095), "sendSms",
                        "16x16/phone_send.png", "32x32/phone_send.png", ShowSendSmsView));
                    optionsGroup.Items.Add(smsGroup);
                    _menu.Items.Add(optionsGroup);
                }
                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        private void ShowSendSmsView(CommandParameter param)
        {
            ShowSendSmsViewRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
