/*
 * Dialog that sends an SMS through the view model of its embedded quameVelUC control. The
 * constructor takes that view model and checks for an account right away. A caller can therefore
 * read HasAccount and pick ShowDialog or ShowNoAccountMessage before the window appears. Numbers
 * passed in are stored and only pushed into the view model when the embedded control loads. A
 * successful send sets DialogResult to true. On close, a credits dialog follows when the send
 * succeeded, a report was requested, and the delivery report setting is not Denied.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.UI.Views;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class QuameVelSendView : DXWindow
    {
        #region Members
        /// <summary>
        /// Set only by uiSendSms_Click. It stays false when the window is cancelled or the send
        /// fails, which suppresses the credits dialog on close.
        /// </summary>
        bool _success;
        bool _hasAccount;
        bool _showReport;

        IEnumerable<string> _numbers;
        QuameVelSendViewModel _viewModel;
        DelegateCommand<CommandParameter> _smsAccountConfig;
        #endregion

        #region Ctor
        public QuameVelSendView(bool showReport)
        {
            DXToolWindow toolWindow = new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/phone_send.png",
                    IconPathType = UriKind.Absolute
                });

            this.InitializeComponent();
            // Must come after InitializeComponent, because quameVelUC is created there. Every
            // later member works on this view model.
            _viewModel = this.quameVelUC.ViewModel;

            this.quameVelUC.Loaded += new RoutedEventHandler(quameVelUC_Loaded);
            _showReport = showReport;
            this.Closed += new EventHandler(QuameVelSendView_Closed);

            // Kept as a field so ShowNoAccountMessage can hand it to the message. This lets the
            // user jump straight to the account configuration view.
            _smsAccountConfig = new DelegateCommand<CommandParameter>("ShowSmsAccountConfig", ShowSmsAccountConfig);

            // Evaluated once, so HasAccount reflects the account state at construction, not at the
            // time the dialog is shown.
            _hasAccount = _viewModel.CheckAccount();
        }

        public QuameVelSendView(bool showReport, IEnumerable<string> numbers)
            : this(showReport)
        {
            // Runs after the chained constructor. The numbers are only stored here and are applied
            // later in quameVelUC_Loaded.
            _numbers = numbers;
        }

        #endregion

        #region Properties

        public bool HasAccount
        {
            get { return _hasAccount; }
            // Only stores the value. It does not re-run the account check.
            set { _hasAccount = value; }
        }

        #endregion

        #region Methods

        public void ShowNoAccountMessage()
        {
            MessageDispatcher.ViewMessage(
                    Language.Translate(37095),
                    Language.Translate(38100),
                     Language.Translate(38101),
                    _smsAccountConfig,
                    ViewMessageImage.Warning);

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The command parameter is ignored. A fresh ViewHelper opens the view registered for
        /// SmartConnectionsViewModel.
        /// </summary>
        private void ShowSmsAccountConfig(CommandParameter param)
        {
            ViewHelper helper = new ViewHelper();
            helper.ShowView(new CommandParameter(typeof(RalnoRa.ViewModel.SmartConnectionsViewModel)));
        }

        private void quameVelUC_Loaded(Object sender, RoutedEventArgs e)
        {
            // The DataContext is assigned here rather than in the constructor, so bindings attach
            // once the embedded control is ready.
            this.DataContext = _viewModel;

            if (_numbers != null)
            {
                string list = string.Empty;

                foreach (var number in _numbers)
                {
                    // Joins the numbers with ';' and no trailing separator. For example,
                    // {"600","700"} becomes "600;700" in NumberList.
                    if (number.Equals(_numbers.Last()))
                        list += number;
                    else
                        list += number + ";";
                }

                _viewModel.NumberList = list;
            }
        }

        void QuameVelSendView_Closed(object sender, EventArgs e)
        {
            if (_success && _showReport)
            {
                // Both the successful send and the requested report are needed to get here. A
                // Denied delivery report still skips the credits dialog.
                if (_viewModel.DeliveryReport != SmsDeliveryReport.Denied)
                {
                    QuameVelCreditsDialogView creditDialog = new QuameVelCreditsDialogView();
                    creditDialog.ShowDialog();
                }
            }
        }

        #endregion

        #region ButtonEvents

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = false;
        }

        private void uiSendSms_Click(object sender, RoutedEventArgs e)
        {
            // A false result leaves the window open so the user can retry or cancel. True closes
            // it through DialogResult and enables the credits check on close.
            _success = _viewModel.SendSms();
            if (_success)
            {
                this.DialogResult = true;
            }
        }
        #endregion
    }
}
