/*
 * A WPF user control that shows a bank account and its direct debits, backed by a
 * BankAccountViewModel. The constructor snapshots the docking layout as designed in XAML,
 * base64-encoded, to serve as default settings. On the first Loaded event the view model is
 * notified and the stored layout is restored; SaveSettings writes the current layout back. Close
 * marks the hosting document panel closed, informs the view model and raises ViewClosed. Direct
 * debits are edited in a modal dialog whose result goes to the view model, which raises
 * RefreshDirectDebits so the grid reloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using RalnoRa.Entities;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Utils;
using System.IO;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class BankAccountView : UserControl, IView<BankAccountViewModel>
    {
        private BankAccountViewModel _viewModel;
        /// <summary>
        /// Layout snapshot taken before any saved layout is applied; it is passed to RestoreLayout
        /// and exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public BankAccountView(BankAccountViewModel viewModel)
        {
            this.InitializeComponent();
            this._viewModel = viewModel;


            // Saving here, right after InitializeComponent and before LoadSettings runs in the
            // Loaded handler, captures the XAML-defined layout rather than a user-customized one.
            MemoryStream ms = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // Removed again in OnViewClosed, but only when ViewClosed has subscribers, and in the
            // finalizer.
            _viewModel.RefreshDirectDebits += _viewModel_RefreshDirectDebits;

            this.Loaded += View_Loaded;
        }

        ~BankAccountView()
        {
            if (_viewModel == null) return;
            _viewModel.RefreshDirectDebits -= _viewModel_RefreshDirectDebits;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; unsubscribing
            // first makes OnViewLoaded and LoadSettings run only once.
            this.Loaded -= View_Loaded;
            this._viewModel.OnViewLoaded();
            // Runs after the view model has handled OnViewLoaded.
            this.LoadSettings();
        }

        public BankAccountViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public string ViewId
        {
            get { return  _viewModel.ViewId; }
        }

        public void Show()
        {
            // DataContext is assigned only here, so bindings resolve only after Show is called.
            this.SetBinding();
            this.Visibility = Visibility.Visible;
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;   
        }

        public void Show(object Entity)
        {
        }

        public void Close()
        {
            try
            {
                // Walks up two parents, ContentPresenter then DocumentPanel; if the control is
                // hosted any other way, either cast yields null and no panel is marked closed.
                ContentPresenter presenter = this.Parent as ContentPresenter;
                if (presenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel panel = presenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;

                    if (panel != null)
                    {
                        ((DevExpress.Xpf.Docking.BaseLayoutItem)panel).Closed = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Reached whether or not a hosting panel was found.
            this._viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            // With no subscribers, the RefreshDirectDebits subscription is left in place here.
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);

                _viewModel.RefreshDirectDebits -= _viewModel_RefreshDirectDebits;
            }
        }

        #region IView Members
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }


        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports { get { return false; } }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public void SaveSettings()
        {
            try
            {
                MemoryStream layOutStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(layOutStream);
                // The layout is passed as a base64 string, together with the fixed UseViewId value
                // of false and the empty id from GetSettingsId.
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(layOutStream.ToArray()), UseViewId, GetSettingsId());
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The constructor's snapshot is supplied so RestoreLayout has the designed layout
                // to work from; loadMode defaults to All.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, UseViewId, GetSettingsId());
            }
            catch (Exception ex)
            {
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }
        #endregion

        #region UI events
        private void gc1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Open_Selected_Item();
        }

        private void gc1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Open_Selected_Item();
            }
        }

        private void Open_Selected_Item()
        {
            // If nothing is selected or the row is not a BankAccount, the as-cast gives null and
            // Account keeps its previous value.
            BankAccount account = gc1.SelectedItem as BankAccount;

            if (account != null)
            {
                _viewModel.Account = account;
            }
        }

        private void uiAccountBankValue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Focus moves on only when the text length is exactly 4: typing the fourth character
            // advances, a fifth does not, and deleting from 5 back to 4 advances again. The three
            // other code handlers below follow the same rule.
            if ((sender as TextEdit).Text.Length == 4)
            {
                Utils.Utils.FocusNext();
            }
        }

        private void uiAccountAgencyValue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

            if ((sender as TextEdit).Text.Length == 4)
            {
                Utils.Utils.FocusNext();
            }
        }

        private void _viewModel_RefreshDirectDebits(object sender, EventArgs e)
        {
            // Raised by the view model so the grid re-reads its data after a change.
            uiDirectDebitsGrid.RefreshData();
        }
        private void uiAccountBankValue2_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if ((sender as TextEdit).Text.Length == 4)
            {
                Utils.Utils.FocusNext();
            }
        }

        private void uiAccountAgencyValue2_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

            if ((sender as TextEdit).Text.Length == 4)
            {
                Utils.Utils.FocusNext();
            }
        }

        #endregion

        #region Direct Debit
        private void NewDD_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // A dialog for a new direct debit on the current account; the edit paths below also
            // pass the selected entry.
            CustomerDirectDebitDialog dlDirectDebit = new CustomerDirectDebitDialog(_viewModel.Account);
            dlDirectDebit.ShowDialog();

            // DialogResult is a nullable bool, so a cancelled dialog (false) and one closed
            // without a result (null) both leave the view model unchanged.
            if (dlDirectDebit.DialogResult == true)
            {
                _viewModel.SetDirectDebit(dlDirectDebit.GetDirectDebit());
            }
        }

        private void EditDD_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (_viewModel.SelectedDirectDebit != null)
            {
                CustomerDirectDebitDialog dlDirectDebit = new CustomerDirectDebitDialog(_viewModel.Account, _viewModel.SelectedDirectDebit);
                dlDirectDebit.ShowDialog();

                if (dlDirectDebit.DialogResult == true)
                {
                    _viewModel.SetDirectDebit(dlDirectDebit.GetDirectDebit());
                }
            }
            else
            {
                // Shown only when Edit is pressed with no direct debit selected.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(38411));
            }
        }

        private void DeleteDD_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // No selection check is made here; RemoveDirectDebit is called as is.
            _viewModel.RemoveDirectDebit();
        }

        private void uiDirectDebitsGridView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Unlike the Edit button, a double-click with nothing selected shows no warning.
            if (_viewModel.SelectedDirectDebit != null)
            {
                CustomerDirectDebitDialog dlDirectDebit = new CustomerDirectDebitDialog(_viewModel.Account, _viewModel.SelectedDirectDebit);
                dlDirectDebit.ShowDialog();

                if (dlDirectDebit.DialogResult == true)
                {
                    _viewModel.SetDirectDebit(dlDirectDebit.GetDirectDebit());
                }
            }
        }
        #endregion
    }
}
