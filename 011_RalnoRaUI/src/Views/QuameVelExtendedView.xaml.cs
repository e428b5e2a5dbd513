/*
 * The main bulk SMS view, a user control bound to a QuameVelExtendedViewModel. Button clicks are
 * forwarded to the view model, and uiMessagesGrid is refreshed after each operation that changes
 * the message list. The constructor wires the view model's events to grid refreshes and to the
 * AlfaSender dependency property, and it hands the embedded quameVelUC's view model over as
 * SendViewModel. Import chains two modal dialogs: first the file import, then message building.
 * Each SendMessageView receives this same view model, so its additions and edits land in the
 * shared list.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities.SMS;
using System.Windows.Forms;
using RalnoRa.GC.Core;
using DataTable = System.Data.DataTable;
using DxWaitDialog = RalnoRa.UI.Utils.WaitingDialog.WaitingDialog;


namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para QuameVelExtendedView.xaml
    /// </summary>
    public partial class QuameVelExtendedView : System.Windows.Controls.UserControl
    {

        #region [ FIELDS ]


        /// <summary>
        /// Registered under the name ParentWindow with a null default. The host must set it before
        /// Exit is used, because uiExitbt_Click calls Close on it.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(QuameVelExtendedView), new PropertyMetadata(null));
        /// <summary>
        /// Mirrors the view model's AlfaSender so bindings on this control can read it. It is
        /// updated only through _viewModel_AlfaSenderChanged.
        /// </summary>
        public static readonly DependencyProperty AlfaSenderProperty =
                                                    DependencyProperty.Register("AlfaSender", typeof(string), typeof(QuameVelExtendedView),
                                                                                new UIPropertyMetadata(null));

        /// <summary>
        /// Created in the constructor and passed by reference to every SendMessageView opened from
        /// this view.
        /// </summary>
        QuameVelExtendedViewModel _viewModel;

        #endregion

        #region [ PROPERTIES ]

        public Window ParentWindow { get => (Window)GetValue(OwnerProperty); set => SetValue(OwnerProperty, value); }

        public string AlfaSender
        {
            get { return (string)GetValue(AlfaSenderProperty); }
            set { SetValue(AlfaSenderProperty, value); }
        }

        #endregion



        public QuameVelExtendedView()
        {
            InitializeComponent();
            

            _viewModel = new QuameVelExtendedViewModel();
            
            this.DataContext = _viewModel;
            
            _viewModel.MessageDataChanged += MessageDataChanged;
            // quameVelUC only exists after InitializeComponent, so this assignment has to stay
            // below that call.
            _viewModel.SendViewModel = quameVelUC.ViewModel;
            _viewModel.AlfaSenderChanged += _viewModel_AlfaSenderChanged;
            // The handler detaches itself on its first run, so the account loads only once.
            Loaded += QuameVelExtendedView_Loaded;
        }



        #region [ EVENTS ]


        #region  [ MESSAGE LIST EVENTS ]

        private void MessageDataChanged(object sender, EventArgs e)
        {

            // Raised by the view model when message data changes; the grid is refreshed so its
            // rows match.
            uiMessagesGrid.RefreshData();
        }

        private void uiSendBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SendBulkSms();

        }

        private void uiExitbt_Click(object sender, RoutedEventArgs e)
        {

            // CanClose lets the view model veto closing. Only when it agrees is the hosting window
            // closed.
            if(_viewModel.CanClose())
                ParentWindow.Close();
        }

        private void uiStopBt_Click(object sender, RoutedEventArgs e)
        {

            _viewModel.StopBulkSend();
        }

        private void uiClearBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ClearMessages();
            // Refreshed after clearing so the emptied list shows at once.
            uiMessagesGrid.RefreshData();
        }
        #endregion

        #region [ SEND PANEL EVENTS ]

        private void uiCreditBt_Click(object sender, RoutedEventArgs e)
        {
            QuameVelCreditsDialogView a = new QuameVelCreditsDialogView();

            // The dialog result is ignored; the window is only shown.
            a.ShowDialog();
        }
        private void uiSendSmsbt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SendSms();
        }
        private void uiBulkSendbt_Click(object sender, RoutedEventArgs e)
        {

            _viewModel.SendBulkSms();
        }

        private void uiImportClick_Click(object sender, RoutedEventArgs e)
        {

            QuameVelImportView v = new QuameVelImportView();
            var res = v.ShowDialog();

            // ShowDialog returns bool?, so only an explicit true continues. A cancel or a window
            // closed without a result stops the import here.
            if (res.HasValue && res.Value)
            {

                // The settings are read from the import dialog after it has closed, and they seed
                // the message build step.
                QuameVelMessageBuildView v1 = new QuameVelMessageBuildView(v.GetImportSettings());
                var res1 = v1.ShowDialog();

                if (res1.HasValue && res1.Value)
                {
                    // definir definições de mensagem em massa
                    _viewModel.SetmportSettings(v1.GetImportSettings());

                    // processar campanhas
                    DxWaitDialog.ShowWaitingDialog("A processar mensagens, por favor aguarde...", () =>
                    {

                        // The grid refresh sits in the same action, after ProcessMessage, so the
                        // grid shows the processed messages.
                        _viewModel.ProcessMessage();
                        uiMessagesGrid.RefreshData();


                    });
                }
                  
            }

            
        }

        private void uiAddToListBt_Click(object sender, RoutedEventArgs e)
        {

            SendMessageView m = new SendMessageView(this._viewModel);

            // The dialog works directly on _viewModel, so items added there appear in this grid
            // without a return value.
            m.ShowDialog();

        }


        private void uiSmsBackOffice_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowBackoffice();
        }

        private void _viewModel_AlfaSenderChanged(object sender, EventArgs e)
        {
            // Copies the view model value into the dependency property so bindings see the change.
            AlfaSender = _viewModel.AlfaSender;
        }

        private void QuameVelExtendedView_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again when the control is re-added to the visual tree; unsubscribing
            // first keeps LoadAccount to one call.
            Loaded -= QuameVelExtendedView_Loaded;

            _viewModel.LoadAccount();
        }
        #endregion

        #endregion

        private void uiMessagesView_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if(e.Key == System.Windows.Input.Key.Delete)
            {
                // SelectedItem is cast directly, so the grid rows are expected to be QuameVel
                // instances.
                _viewModel.RemoveFromList((QuameVel)uiMessagesGrid.SelectedItem);
                uiMessagesGrid.RefreshData();
            }
        }

        private void uiCreateSmsAccountBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.CreateSmsAccount();

        }

        private void uiMessagesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the edit form of SendMessageView for the selected row, using the same shared
            // view model.
            QuameVel sms = (QuameVel)uiMessagesGrid.SelectedItem;
            SendMessageView v = new SendMessageView(_viewModel, sms);
            v.ShowDialog();
        }
    }
}
