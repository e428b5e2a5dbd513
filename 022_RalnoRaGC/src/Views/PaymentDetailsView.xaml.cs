/*
 * Runs a modal payment-entry window for a receipt. PaymentLisBox lists the document's payment
 * lines, the user types amounts into them, and the window closes with DialogResult true once the
 * view model reports IsPayed. The constructor makes the view model the DataContext and subscribes
 * to presenter events that ask for bank, MBWay, Guita and voucher details. Each of those handlers
 * opens a child dialog and, on confirmation, writes the result into the event args and sets
 * Handled. Key handlers move between rows, fill a line with the missing amount on F10, and reach
 * the same submit path as the OK button and the configured save shortcut. SubmitPayment pre-fills
 * an empty line, asks for extra details by mechanism, takes the pre-filled amount back if a step
 * is refused, and then calls CheckIsPayed.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Utils;
using RalnoRa.Presenter;
using RalnoRa.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentDetailsView.xaml
    /// </summary>
    public partial class PaymentDetailsView : DevExpress.Xpf.Core.DXWindow, RalnoRa.Framework.IView<PaymentDetailsViewModel>
    {
        /// <summary>
        /// Shared by every handler and also set as DataContext, so the XAML bindings and this code
        /// read and change the same payment state.
        /// </summary>
        PaymentDetailsViewModel _viewModel;
        /// <summary>
        /// Taken from the view model's Presenter; its request events open the detail dialogs below,
        /// and the mouse-down handler reads its PaymentDetail.
        /// </summary>
        PaymentDetailsPresenter _presenter;
        /// <summary>
        /// Gathers keys between PreviewKeyDown and PreviewKeyUp, so that a key combination can be
        /// compared as one string against the save shortcut.
        /// </summary>
        ShortcutKeyManager _keysManager = new ShortcutKeyManager();
        /// <summary>
        /// Save shortcut configured for the Receipt window type; when it is null or empty,
        /// PreviewKeyDown skips the shortcut check entirely.
        /// </summary>
        string _saveShortcutKey = GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.Receipt, "save");

        public PaymentDetailsView(PaymentDetailsViewModel viewModel)
        {
            // Wraps this window as a tool window with minimize, maximize and topmost all turned
            // off.
            DXToolWindow dxToolW = new DXToolWindow(this, new DXToolWindowStyle()
            {
                Minimize = false,
                Maximize = false,
                Topmost = false,
            });

            _viewModel = viewModel;

            _presenter = (PaymentDetailsPresenter)viewModel.Presenter;
            this.DataContext = _viewModel;

            // The owner comes from App.ContextWindow, so the dialog belongs to the calling window.
            this.Owner = App.ContextWindow();

            // SelectedCurrency is saved before InitializeComponent and written back after it, so
            // any value set while the XAML bindings are built is replaced by the value the caller
            // had.
            DocumentCurrencyBE currentCurrencyBE = _viewModel.SelectedCurrency;

            InitializeComponent();

            _viewModel.SelectedCurrency = currentCurrencyBE;

            // StatusChanged fires as row containers are generated; the handler calls SetFocus,
            // which only acts once the containers exist.
            PaymentLisBox.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);

            // Selects the first line when items are already present, giving SetFocus and the key
            // handlers a valid SelectedIndex from the start.
            if (PaymentLisBox.Items.Count > 0)
            {
                PaymentLisBox.SelectedItem = PaymentLisBox.Items[0];
            }
            // Each presenter request is answered by a handler in this class that shows a child
            // dialog and fills the event args.
            _presenter.DocumentPaymentBankDetailsRequest += _presenter_DocumentPaymentBankDetailsRequest;
            _presenter.DocumentVoucherPaymentRequest += _presenter_DocumentVoucherPaymentRequest;
            this.PreviewKeyDown += PaymentDetailsView_PreviewKeyDown;
            this.PreviewKeyUp += PaymentDetailsView_PreviewKeyUp;
            _presenter.DocumentPaymentMBWayDetailsRequest += _presenter_DocumentPaymentMBWayDetailsRequest;
            _presenter.DocumentPaymentGuitaDetailsRequest += PresenterDocumentPaymentGuitaDetailsRequest;
            this.Loaded += View_Loaded;
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself first, so OnViewLoaded runs once even if Loaded is raised
            // again.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        void PaymentDetailsView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is added to the manager. When the combined string equals the save
            // shortcut, Handled takes SubmitPayment's result, so a refused or incomplete submit
            // lets the key go on to the focused control.
            if (!string.IsNullOrEmpty(_saveShortcutKey))
            {
                _keysManager.AddKeyPressed(e);
                if (_saveShortcutKey == _keysManager.GetKeysString())
                {
                    e.Handled = SubmitPayment();
                }
                else
                {
                    e.Handled = false;
                }
            }
        }

        void PaymentDetailsView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Clearing on any key release means a combination only matches while all its keys are
            // held down together.
            _keysManager.ClearPressedKeys();
        }

        void _presenter_DocumentPaymentBankDetailsRequest(object sender, DocumentPaymentBankDetailsRequestEventArgs e)
        {
            // The details view model is built from the shared model with 0 as its second argument.
            // The dialog opens only when its PaymentDetail mechanism is CH or TB; otherwise the
            // event stays unhandled.
            PaymentBankDetailsViewModel paymentBankDetailsViewModel = new PaymentBankDetailsViewModel(_viewModel.Model, 0);

            if (paymentBankDetailsViewModel.PaymentDetail.PaymentMechanism == "CH" ||
            paymentBankDetailsViewModel.PaymentDetail.PaymentMechanism == "TB")
            {
                PaymentBankDetailsView paymentBankDetailsView = new PaymentBankDetailsView(paymentBankDetailsViewModel);
                paymentBankDetailsView.MandatoryValue = e.Mandatory;

                // Only a true dialog result answers the request; cancelling leaves Handled false
                // and PaymentBankDetail unset for the presenter.
                if (paymentBankDetailsView.ShowDialog() == true)
                {
                    e.Handled = true;
                    e.PaymentBankDetail = paymentBankDetailsViewModel.PaymentBankDetail;
                }
            }
        }

        /// <summary>
        /// Handler de evento para a emissão dos pagamentos GUITA.
        /// </summary>
        /// <param name="e">DocumentPaymentGuitaDetailsRequestEventArgs.</param>
        void PresenterDocumentPaymentGuitaDetailsRequest(object sender, DocumentPaymentGuitaDetailsRequestEventArgs e)
        {
            // Same pattern as the bank details handler: the dialog opens only for mechanism GA,
            // and the Guita detail is copied back only when the dialog returns true.
            PaymentGuitaDetailsViewModel paymentGuitaDetailsViewModel = new PaymentGuitaDetailsViewModel(_viewModel.Model, 0);

            if (paymentGuitaDetailsViewModel.PaymentDetail.PaymentMechanism == "GA")
            {
                PaymentGuitaView paymentGuitaView = new PaymentGuitaView(paymentGuitaDetailsViewModel);
                paymentGuitaView.MandatoryValue = e.Mandatory;

                if (paymentGuitaView.ShowDialog() == true)
                {
                    e.Handled = true;
                    e.PaymentGuitaDetail = paymentGuitaDetailsViewModel.PaymentGuitaDetail;
                }
            }
        }

        void _presenter_DocumentVoucherPaymentRequest(object sender, DocumentVoucherPaymentRequestEventArgs e)
        {
            // The voucher model receives the document, the current payment amount, the full list
            // of payment lines and the SinglePayment flag; unlike the other handlers there is no
            // mechanism check here.
            VoucherPaymentViewModel model = new VoucherPaymentViewModel(e.Document, e.CurrentPaymentAmount, _viewModel.PaymentDetailsList, e.SinglePayment);
            VoucherPaymentDialog view = new VoucherPaymentDialog(model);

            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.VoucherPaymentDetail = model.VoucherPaymentDetail;
            }
        }

        void _presenter_DocumentPaymentMBWayDetailsRequest(object sender, DocumentPaymentMBWayDetailsRequestEventArgs e)
        {
            // The MBWay model also takes the document identifier and phone number from the view
            // model; the dialog opens only for mechanism MW, and e.Mandatory goes to the view
            // model's MandatoryValue.
            PaymentMBWayDetailsViewModel paymentMBWayDetailsViewModel = new PaymentMBWayDetailsViewModel(_viewModel.Model, 0,_viewModel.CurrentDocument.DocumentIdentifier,_viewModel.PhoneNumber);

            if (paymentMBWayDetailsViewModel.PaymentDetail.PaymentMechanism == "MW")
            {
                PaymentMBWayDetailsView PaymentMBWayDetailsView = new PaymentMBWayDetailsView(paymentMBWayDetailsViewModel);
                paymentMBWayDetailsViewModel.MandatoryValue = e.Mandatory;

                if (PaymentMBWayDetailsView.ShowDialog() == true)
                {
                    e.Handled = true;
                    e.PaymentMBWayDetail = paymentMBWayDetailsViewModel.PaymentMBWayDetail;
                }
            }
        }

        void PaymentLisBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return or F2 on the list with a row selected moves focus into that row's MyEditValue
            // editor. For CH, TB and MW it also calls AddNewNotes and refreshes the rows.
            if (e.Key== Key.Return || e.Key== Key.F2 )
            {
                // The exact-type test means this branch runs only when the sender is a plain
                // ListBox; otherwise the key is left unhandled.
                if (sender.GetType() == typeof(ListBox) && PaymentLisBox.SelectedIndex != -1)
                {
                    // ContainerFromIndex gives null when the row's container has not been
                    // generated. The focus step is then skipped, but the mechanism step below
                    // still runs.
                    ListBoxItem myListBoxItem = (ListBoxItem)(PaymentLisBox.ItemContainerGenerator.ContainerFromIndex(PaymentLisBox.SelectedIndex));
                    if (myListBoxItem != null)
                    {
                        // FindName on the item template needs the ContentPresenter that hosts that
                        // row's template instance, found by walking the ListBoxItem's visual tree.
                        ContentPresenter myContentPresenter = GetFrameworkElementByName<ContentPresenter>(myListBoxItem);
                        TextEdit myTextBox = PaymentLisBox.ItemTemplate.FindName("MyEditValue", myContentPresenter) as TextEdit;
                        if (myTextBox != null) myTextBox.Focus();
                    }

                    if (_viewModel.PaymentDetail.PaymentMechanism.Equals("CH") || _viewModel.PaymentDetail.PaymentMechanism.Equals("TB") || _viewModel.PaymentDetail.PaymentMechanism.Equals("MW"))
                    {
                        _viewModel.AddNewNotes();
                        PaymentLisBox.Items.Refresh();
                    }
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) 
                  || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                  || e.Key == Key.Decimal)
            {
                ListBoxItem myListBoxItem = (ListBoxItem)(PaymentLisBox.ItemContainerGenerator.ContainerFromIndex(PaymentLisBox.SelectedIndex));
                TextEdit myTextBox = null;
                if (myListBoxItem != null)
                {
                    ContentPresenter myContentPresenter = GetFrameworkElementByName<ContentPresenter>(myListBoxItem);
                    myTextBox = PaymentLisBox.ItemTemplate.FindName("MyEditValue", myContentPresenter) as TextEdit;
                }
                myTextBox?.Focus();
            }
        }

        bool SubmitPayment()
        {
            // Nothing is submitted without a selected line. The steps run in order: pre-fill,
            // mechanism details, voucher for cashier flow, then the paid check. Example: Missing
            // 50, line Total 0, mechanism CH gives Total 50; if AddNewNotes then fails, Total
            // drops back to 0 and false is returned.
            if (PaymentLisBox.SelectedIndex != -1)
            {
                decimal missingValue = CalculateMissingValue();

                if (!ProcessPaymentMechanism(_viewModel.PaymentDetail.PaymentMechanism, missingValue))
                {
                    return false;
                }
                if (!ProcessCashierFlow(_viewModel.PaymentDetail.PaymentMechanism, missingValue))
                {
                    return false;
                }

                // Reaching here returns true even when the document is not yet fully paid;
                // CheckIsPayed closes the window only if IsPayed holds.
                CheckIsPayed();

                return true;
            }
            return false;
        }

        bool ChecksNewNotesWasSuccessful(decimal missingValue)
        {
            if (!_viewModel.AddNewNotes())
            {
                // Subtracting missingValue takes back only the amount CalculateMissingValue
                // pre-filled; when that returned 0, Total is left as typed.
                _viewModel.PaymentDetail.Total -= missingValue;

                return false;
            }

            return true;
        }

        public void MyTextEdit_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled in two stages. Return, Up and Down first commit the line according to its
            // mechanism, then a second block acts on the key itself for navigation, closing or
            // F10.
            if (e.Key == Key.Return || e.Key == Key.Up || e.Key == Key.Down)
            {
                bool result = _viewModel.PaymentDetail.PaymentMechanism.Equals("CH") || _viewModel.PaymentDetail.PaymentMechanism.Equals("TB") || _viewModel.PaymentDetail.PaymentMechanism.Equals("MW");
                if (result)
                {
                    if (_viewModel.PaymentDetail.Total > 0)
                    {
                        TextEdit textEdit = sender as TextEdit;
                        if (textEdit != null)
                        {
                            // UpdateTarget copies the bound source value into the editor. It runs
                            // before and after AddNewNotes so the editor shows the model's Total
                            // at each point.
                            BindingExpression exp = textEdit.GetBindingExpression(BaseEdit.EditValueProperty);
                            if (exp != null) exp.UpdateTarget();
                        }
                        _viewModel.AddNewNotes();

                        if (textEdit != null)
                        {
                            BindingExpression exp = textEdit.GetBindingExpression(BaseEdit.EditValueProperty);
                            if (exp != null) exp.UpdateTarget();
                        }
                    }
                }
                else
                {
                    // For other mechanisms only a positive VC line is checked. The voucher dialog
                    // reopens when there is no voucher detail, its amount is 0, or it differs from
                    // Total, and the document's cashier flow is 1. Example: Total 30 with a
                    // voucher amount of 20 reopens it.
                    if (_viewModel.PaymentDetail.Total > 0)
                    {
                        if (_viewModel.PaymentDetail.PaymentMechanism == PaymentMechanism.VC.ToString())
                        {
                            if (_viewModel.PaymentDetail.VoucherPaymentDetail == null || _viewModel.PaymentDetail.VoucherPaymentDetail.Amount == 0 ||
                                _viewModel.PaymentDetail.VoucherPaymentDetail.Amount != _viewModel.PaymentDetail.Total)
                            {
                                if (_viewModel.CurrentDocument.TypeEntity.CashierFlow == 1)
                                {
                                    if (!_viewModel.ShowVoucherPayment())
                                    {
                                        // A refused voucher dialog clears the voucher detail and
                                        // zeroes the line, so no amount stays without its voucher.
                                        _viewModel.PaymentDetail.VoucherPaymentDetail = null;
                                        _viewModel.PaymentDetail.Total = 0;
                                    }
                                    PaymentLisBox.Items.Refresh();
                                }
                            }
                        }
                    }
                }
            }

            if (e.Key == Key.Return)
            {
                // CheckIsPayed may close the window; if it does not, focus goes back to the
                // selected row's ListBoxItem.
                CheckIsPayed();

                SetFocus(-1);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // Down moves to the next row and stays on the last row at the end; either way
                // SetFocus focuses the row item rather than its editor.
                if (PaymentLisBox.SelectedIndex < PaymentLisBox.Items.Count - 1)
                {
                    SetFocus(PaymentLisBox.SelectedIndex + 1);
                }
                else
                {
                    SetFocus(PaymentLisBox.SelectedIndex);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // Up mirrors Down, staying on the first row when already there.
                if (PaymentLisBox.SelectedIndex > 0)
                {
                    SetFocus(PaymentLisBox.SelectedIndex - 1);
                }
                else
                {
                    SetFocus(PaymentLisBox.SelectedIndex);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F10 || e.SystemKey == Key.F10)
            {
                decimal missingTempValue = default(decimal);
            
                // With an amount still missing, the line's Total is replaced by Missing, not added
                // to it. Example: Missing 40 and Total 10 give Total 40; if AddNewNotes then
                // fails, 40 is subtracted and Total ends at 0.
                if (_viewModel.Missing > 0)
                {
                    missingTempValue = _viewModel.Missing;
                    _viewModel.PaymentDetail.Total = _viewModel.Missing;
                    TextEdit textEdit = sender as TextEdit;
                    if (textEdit != null)
                    {
                        BindingExpression exp = textEdit.GetBindingExpression(BaseEdit.EditValueProperty);
                        if (exp != null) exp.UpdateTarget();
                    }

                    if (_viewModel.PaymentDetail.PaymentMechanism.Equals("CH") || _viewModel.PaymentDetail.PaymentMechanism.Equals("TB") || _viewModel.PaymentDetail.PaymentMechanism.Equals("MW"))
                    {
                        if (!_viewModel.AddNewNotes())
                        {
                            _viewModel.PaymentDetail.Total -= missingTempValue;
                        }
                        PaymentLisBox.Items.Refresh();
                    }
                }
                else
                {
                    // With nothing missing, F10 performs the same CH, TB and MW commit as Return
                    // does.
                    bool result = _viewModel.PaymentDetail.PaymentMechanism.Equals("CH") || _viewModel.PaymentDetail.PaymentMechanism.Equals("TB") || _viewModel.PaymentDetail.PaymentMechanism.Equals("MW");
                    if (result)
                    {
                        if (_viewModel.PaymentDetail.Total > 0)
                        {
                            TextEdit textEdit = sender as TextEdit;
                            if (textEdit != null)
                            {
                                BindingExpression exp = textEdit.GetBindingExpression(BaseEdit.EditValueProperty);
                                if (exp != null) exp.UpdateTarget();
                            }
                            _viewModel.AddNewNotes();

                            if (textEdit != null)
                            {
                                BindingExpression exp = textEdit.GetBindingExpression(BaseEdit.EditValueProperty);
                                if (exp != null) exp.UpdateTarget();
                            }
                        }
                    }
                }
                // After either branch the paid check may close the window, and F10 is always
                // marked handled.
                CheckIsPayed();

                e.Handled = true;
            }
        }

        private void MyTextEdit_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Finds which row's editor received focus by scanning generated containers and
            // comparing each row's MyEditValue instance with the sender; rows without a container
            // are skipped.
            int index = -1;
            TextEdit textEdit = sender as TextEdit;
            for (int i = 0; i < PaymentLisBox.Items.Count; i++)
            {
                ListBoxItem listBoxItem = PaymentLisBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (listBoxItem != null)
                {
                    ContentPresenter myContentPresenter = GetFrameworkElementByName<ContentPresenter>(listBoxItem);

                    if (PaymentLisBox.ItemTemplate.FindName("MyEditValue", myContentPresenter) is TextEdit myTextBox && myTextBox == textEdit)
                    {
                        index = i;
                        break;
                    }
                }
            }
            // Only a different row is selected, which keeps SelectedIndex in step with the editor
            // being typed in.
            if (index != -1 && index != PaymentLisBox.SelectedIndex)
            {
                SetFocus(index);
            }
            e.Handled = true;
        }

        private void MyEditValue_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // A negative amount is rejected by putting the previous value back into the editor as
            // a string.
            if (Convert.ToDecimal(e.NewValue) < 0)
            {
                (sender as TextEdit).EditValue = e.OldValue.ToString();
                e.Handled = true;
            }
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Called on every generator status change; SetFocus only focuses when the status is
            // ContainersGenerated.
            SetFocus();
        }

        void SetFocus(int index = -1)
        {
            // -1 means keep the current selection. Any other index must be within Items and
            // changes the selection before the focus step.
            if (index == -1)
            {
                index = PaymentLisBox.SelectedIndex;
            }
            else if (index != PaymentLisBox.SelectedIndex)
            {
                PaymentLisBox.SelectedItem = PaymentLisBox.Items[index];
            }

            // Focus is set only once containers are generated; a null container, for example from
            // SelectedIndex -1, is ignored.
            if (PaymentLisBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                ListBoxItem listBoxItem = PaymentLisBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                listBoxItem?.Focus();
            }
        }

        #region RalnoRa.Framework.IView

        /// <summary>
        /// Raised at the end of Close with the view model's ViewId.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return null; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
            // Both Show overloads open the window modally through ShowDialog.
            this.ShowDialog();
        }

        public void Show(object Entity)
        {
            // Entity must be an InvoicePaymentDetailsBE; any other type makes the cast throw an
            // InvalidCastException before the window opens.
            _viewModel.PaymentDetail = (InvoicePaymentDetailsBE)Entity;
            this.ShowDialog();
        }
      

        public void Close()
        {
            // When hosted in a docking layout through a ContentPresenter, the parent DocumentPanel
            // is marked closed. Exceptions here are swallowed so the notifications below still
            // run.
            try
            {
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DocumentPanel documentPanel = contentPresenter.Parent as DocumentPanel;
                    if (documentPanel != null)
                    {
                        documentPanel.Closed = true;
                    }
                }
            }
            catch (Exception)
            {
               
            }

            // This method does not close the window itself; callers set DialogResult first, which
            // closes a window opened with ShowDialog.
            _viewModel.OnViewClosed();

            if (ViewClosed != null)
                ViewClosed.Invoke(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        #endregion

        public PaymentDetailsViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #region Events

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the modal window; Close then notifies the view
            // model and ViewClosed listeners.
            this.DialogResult = false;
            Close();
        }

        RalnoRa.Framework.ViewModelBase RalnoRa.Framework.IView.ViewModel
        {
            get { return _viewModel; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The submit result is ignored, so a refused or incomplete submit simply leaves the
            // window open.
            SubmitPayment();
        }
        #endregion

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Resets only when a line is selected, then regenerates the row views so they show the
            // new values.
            if (_viewModel.PaymentDetail != null)
            {
                _viewModel.ResetSelectedPayment();
                PaymentLisBox.Items.Refresh();
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The row views are regenerated so the new payment line appears in the list.
            _viewModel.AddNewPayment();
            PaymentLisBox.Items.Refresh();
        }

        private void Notes_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.AddNewNotes();
            PaymentLisBox.Items.Refresh();
        }

        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as ListBoxItem).IsSelected = true;
        }

        private void ComboBoxEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Every combo value change regenerates all rows so their templates show the updated
            // line values.
            PaymentLisBox.Items.Refresh();
        }

        public WindowTypes Type { get { return WindowTypes.Receipt; } }

        private void CheckIsPayed()
        {
            // IsPayed drives closing: DialogResult true ends the modal dialog for the caller, and
            // Close sends the closing notifications.
            if (_viewModel.IsPayed)
            {
                this.DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Despite its name, this matches no names: it returns the first descendant whose exact
        /// type is T, searching depth-first in child order. Subclasses of T do not match, and null
        /// comes back when none is found.
        /// </summary>
        private static T GetFrameworkElementByName<T>(FrameworkElement referenceElement) where T : FrameworkElement
        {
            FrameworkElement child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceElement); i++)
            {
                child = VisualTreeHelper.GetChild(referenceElement, i) as FrameworkElement;
                if (child != null && child.GetType() == typeof(T))
                {
                    break;
                }
                else if (child != null)
                {
                    child = GetFrameworkElementByName<T>(child);
                    if (child != null && child.GetType() == typeof(T))
                    {
                        break;
                    }
                }
            }
            return child as T;
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape cancels the same way as the Cancel button.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
            
        }


        private void MyTextEdit_LostFocus(object sender, RoutedEventArgs e)
        {           
            // Raises change notifications for the summary values so bound fields re-read the
            // change, totals and delivered amount after editing.
            _viewModel.RaisePropertyChanged(nameof(_viewModel.ShowChange));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.ShowTotal));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Change));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Delivered));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Total));
        }
        private void PaymentLisBox_KeyUp(object sender, KeyEventArgs e)
        {
            // The same summary notifications as on editor focus loss, raised after any key release
            // in the list.
            _viewModel.RaisePropertyChanged(nameof(_viewModel.ShowChange));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.ShowTotal));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Change));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Delivered));
            _viewModel.RaisePropertyChanged(nameof(_viewModel.Total));
        }
        private void PaymentLisBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking another row while the current line has an amount but no required details
            // opens the matching details dialog first. The MW and GA checks look at their own
            // details, as CH and TB look at PaymentBankDetail.
            if (_presenter.PaymentDetail.Total != 0)
            {
                // Each branch opens at most one details dialog and returns. The mouse event is
                // never marked handled, so the click itself still goes on.
                if ((_presenter.PaymentDetail.PaymentMechanism.Equals("CH") ||
                    _presenter.PaymentDetail.PaymentMechanism.Equals("TB"))
                    && (_presenter.PaymentDetail.PaymentBankDetail == null ||
                    _presenter.PaymentDetail.PaymentBankDetail.Amount == 0))
                {
                    _presenter.ShowPaymentBankDetail(true);
                    return;
                }
            }

            if (_presenter.PaymentDetail.Total != 0 && _presenter.PaymentDetail.PaymentMechanism.Equals("MW") &&
              (_presenter.PaymentDetail.PaymentMBWayDetail == null ||
              _presenter.PaymentDetail.PaymentMBWayDetail.Amount == 0))
            {
                _presenter.ShowPaymentMBWayDetail(true);
                return;
            }

            if (_presenter.PaymentDetail.Total != 0 && _presenter.PaymentDetail.PaymentMechanism.Equals("GA") &&
                (_presenter.PaymentDetail.PaymentGuitaDetail == null ||
                _presenter.PaymentDetail.PaymentGuitaDetail.Amount == 0))
            {
                _presenter.ShowPaymentGuitaDetail(true);
                return;
            }

            if (_presenter.PaymentDetail.Total != 0 && 
                (_presenter.PaymentDetail.PaymentMechanism == PaymentMechanism.VC.ToString()) &&
                (_presenter.PaymentDetail.VoucherPaymentDetail == null || _presenter.PaymentDetail.VoucherPaymentDetail.Amount == 0))
            {
                // The voucher dialog is requested only when the document's cashier flow is 1, and
                // it receives the view model's DeliveredAmount.
                if (_viewModel.CurrentDocument.TypeEntity.CashierFlow == 1)
                {
                    _presenter.ShowVoucherPayment(_viewModel.CurrentDocument, _viewModel.DeliveredAmount);
                }
            }
        }

        private decimal CalculateMissingValue()
        {
            // Pre-fills only when the selected line's Total is 0 and Missing is positive, and
            // returns that amount so later steps can take it back; otherwise returns 0. Example:
            // Missing 25 gives Total 25 and a return value of 25.
            decimal missingTempValue = default(decimal);

            if (_viewModel.PaymentDetail.Total == 0 && _viewModel.Missing > 0)
            {
                missingTempValue = _viewModel.Missing;
                _viewModel.PaymentDetail.Total = _viewModel.Missing;

                ListBoxItem listBoxItem = PaymentLisBox.ItemContainerGenerator.ContainerFromIndex(PaymentLisBox.SelectedIndex) as ListBoxItem;
                ContentPresenter myContentPresenter = listBoxItem != null ? GetFrameworkElementByName<ContentPresenter>(listBoxItem) : null;
                FrameworkElement myTextBox;
                if (myContentPresenter != null)
                {
                    myTextBox = PaymentLisBox.ItemTemplate.FindName("MyEditValue", myContentPresenter) as TextEdit;
                }
                else
                {
                    myTextBox = null;
                }
                // The editor refresh is optional: with no container, editor or binding, the same
                // pre-filled amount is still returned.
                if (myTextBox == null) return missingTempValue;
                BindingExpression exp = myTextBox.GetBindingExpression(BaseEdit.EditValueProperty);
                if (exp == null) return missingTempValue;
                exp.UpdateTarget();
            }
            return missingTempValue;
        }
        
        private bool ProcessPaymentMechanism(string paymentMechanism, decimal missingValue)
        {
            // GA is included here, while the key handlers' commit steps check only CH, TB and MW.
            if (IsPaymentMechanismCH_TB_MW_GA(paymentMechanism))
            {
                if (!ChecksNewNotesWasSuccessful(missingValue))
                {
                    return false;
                }
                // Rows are refreshed only after AddNewNotes succeeds; a failure returns before the
                // refresh with the pre-fill already taken back.
                PaymentLisBox.Items.Refresh();
            }

            return true;
        }

        private bool IsPaymentMechanismCH_TB_MW_GA(string paymentMechanism)
        {
            return paymentMechanism.Equals("CH") || paymentMechanism.Equals("TB") ||
                   paymentMechanism.Equals("MW") || paymentMechanism.Equals("GA");
        }

        private bool ProcessCashierFlow(string paymentMechanism, decimal missingValue)
        {
            // Applies only to VC lines on documents whose cashier flow is 1; all other lines pass
            // through as successful.
            if (paymentMechanism == PaymentMechanism.VC.ToString() && _viewModel.CurrentDocument.TypeEntity.CashierFlow == 1)
            {
                if (!_viewModel.ShowVoucherPayment())
                {
                    // A refused voucher dialog takes back the pre-filled amount and stops the
                    // submit.
                    _viewModel.PaymentDetail.Total -= missingValue;

                    return false;
                }
                PaymentLisBox.Items.Refresh();
            }

            return true;
        }
    }
}
