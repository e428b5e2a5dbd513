/*
 * A WPF user control that shows a customer's sales movements and appointments, or, in a compact
 * form, only the fields for creating a new customer. The constructor picks the mode. The compact
 * form starts a new entity on the customer view model. The full form builds the amount mask,
 * copies the scheduler's statuses and labels into lists, and loads the last month of movements and
 * all appointments. The customer key box drives the full form: Enter, focus loss or the find
 * dialog swap the view model's customer, refresh the key binding and reload both collections in
 * place, which bound controls see through collection notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Collections.ObjectModel;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Docking;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Data;
using RalnoRa.UI.Views.CustomControls;
using Key = System.Windows.Input.Key;

namespace RalnoRa.UI.Views
{
	public partial class CustomerHistoryView : UserControl
	{
        DXWindow _window = null;
        SchedulerControl _uiScheduler = null;
        SchedulerViewModel _viewModel = null;
        CustomerViewModel _customerVM = null;
        /// <summary>
        /// Binding of the key box's EditValue, used to push the view model's key back into the box
        /// after the customer changes; it stays null in the compact form, so UpdateKeyId does
        /// nothing there.
        /// </summary>
        BindingExpression _keyIdBinding = null;

		ObservableCollection<DocumentBodyBE> _entityMovements = new ObservableCollection<DocumentBodyBE>();
		string _amountMask = null;

		AppointmentProvider _appointmentProvider = new AppointmentProvider(true);
		ObservableCollection<AppointmentBE> _entityAppointments = new ObservableCollection<AppointmentBE>();

        bool _newCustomerWindowFormat = false;
        List<Entity> _customers = null;
        List<SchedulerCrmStatusesBE> _statusList = null;
        List<SchedulerCrmCategoriesBE> _categoryList = null;
        /// <summary>
        /// The movement date range is only set in the full form, and the compact form leaves it at
        /// the default DateTime. The property setters do not reload; RefreshMovements applies a new
        /// range.
        /// </summary>
        DateTime _movementInitialDate;
		DateTime _movementFinalDate;
		Visibility _showEntityExtraInfo;

		public CustomerHistoryView(DXWindow window, SchedulerControl uiScheduler, SchedulerViewModel viewModel, bool newCustomerWindowFormat = false)
		{
            _window = window;
            _uiScheduler = uiScheduler;
            _viewModel = viewModel;
            _customerVM = viewModel.CustomerVM;
            _newCustomerWindowFormat = newCustomerWindowFormat;

            // The mask, lists and collections are filled before InitializeComponent, so they
            // already hold values when the XAML is built.
            if (_newCustomerWindowFormat)
            {
                _customerVM.NewEntity(null);
                _showEntityExtraInfo = Visibility.Collapsed;
            }
            else
            {
                MakeAmountMask();
                LoadLists();

                _movementInitialDate = DateTime.Now.AddMonths(-1);
                _movementFinalDate = DateTime.Now;
                LoadMovements();
                LoadAppointments();
            }

            // The candidate list for the find dialog is taken once here, so customers added to the
            // global list later are not offered until the view is rebuilt.
            _customers = GlobalVars.GlobalListEntity.FindAll(x => x.IsCustomer);
            if (_customers == null)
            {
                _customers = new List<Entity>();
            }

            InitializeComponent();

            if (_newCustomerWindowFormat)
            {
                this.MinHeight = 130;
                this.Height = 130;
            }
            else
            {
                // The binding expression is read only after InitializeComponent because
                // uiCustomerKeyId exists from then on.
                _keyIdBinding = BindingOperations.GetBindingExpression(uiCustomerKeyId, ButtonEdit.EditValueProperty);
                UpdateKeyId();
            }

            this.Loaded += WindowLoaded;
		}

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Brings the process's main window to the foreground, then gives both logical and
            // keyboard focus to the key box.
            SwitchWindow.ToThis(Process.GetCurrentProcess().MainWindowHandle);
            FocusManager.SetFocusedElement(_window, uiCustomerKeyId);
            Keyboard.Focus(uiCustomerKeyId);
        }

        public CustomerViewModel ViewModel
        {
            get { return _customerVM; }
        }

        public string CustomerKeyId
        {
            get { return (_customerVM.Customer != null ? _customerVM.Customer.KeyId : null); }
        }

        /// <summary>
        /// A non-empty value is trimmed before it is stored. A null or empty value stores the view
        /// model's current KeyId instead.
        /// </summary>
        public string NewKeyId
        {
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _customerVM.PrevCustomerKeyId = value.Trim();
                }
                else
                {
                    _customerVM.PrevCustomerKeyId = _customerVM.KeyId;
                }
            }
        }

        public ObservableCollection<DocumentBodyBE> EntityMovements
		{
			get { return _entityMovements; }
		}

		public string AmountMask
		{
			get { return _amountMask; }
		}

		public ObservableCollection<AppointmentBE> EntityAppointments
		{
			get { return _entityAppointments; }
		}

		public List<SchedulerCrmStatusesBE> StatusList
		{
			get { return _statusList; }
		}

		public List<SchedulerCrmCategoriesBE> CategoryList
		{
			get { return _categoryList; }
		}

		public DateTime MovementInitialDate
		{
			get { return _movementInitialDate; }
			set { _movementInitialDate = value; }
		}

		public DateTime MovementFinalDate
		{
			get { return _movementFinalDate; }
			set { _movementFinalDate = value; }
		}

        public Visibility ShowEntityExtraInfo
        {
            get { return _showEntityExtraInfo; }
        }

        private void UserImageBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves focus forward, and keeps moving while the newly focused element is a
			// TextBox that is disabled, read-only or not visible. The loop stops at the first
			// usable TextBox or at any element that is not a TextBox.
			if (e.Key == Key.Return)
			{
				do
				{
					MoveFocusNextControl();
				}
				while (Keyboard.FocusedElement is TextBox box && (!box.IsEnabled || box.IsReadOnly || box.Visibility != Visibility.Visible));

				e.Handled = true;
			}
		}

		private void uiCustomerKeyId_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// A failed check marks the tunnelling event as handled, which also stops the
				// bubbling KeyDown, so Window_KeyDown does not move focus away from the rejected
				// key.
				if (!VerifyCustomerKeyId())
				{
					e.Handled = true;
				}
			}
		}

		private void uiCustomerKeyId_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// If focus moves to the Save or Exit button, the check is skipped so those clicks go
			// through. Any other target runs the check, and a failure cancels the focus change and
			// keeps focus in the key box.
			if (e.NewFocus is Button button && (button.Name == "Save" || button.Name == "Exit"))
			{
			}
			else
			{
				if (!VerifyCustomerKeyId())
				{
					e.Handled = true;
				}
			}
		}

		private void FindCustomer(object sender, RoutedEventArgs e)
		{
            // The dialog is seeded with the text now in the key box and stores the chosen entity
            // in FindData.Obj. The view reloads only when that entity's key differs from the
            // current one.
            FindObjectEventArgs FindData = new FindObjectEventArgs(_customers, true, null, Convert.ToString(uiCustomerKeyId.EditValue));
            ToolWindow window = new ToolWindow()
            {
                Title = Language.Translate(100)
            };
            window.SetIcon("customer");
            window.SetContent(new FindObject(window, FindData));
            if (window.ShowDialog() == true)
            {
                if (FindData.Obj != null)
                {
                    Entity Entity = (Entity)FindData.Obj;

                    if (Entity.KeyId != _customerVM.KeyId)
                    {
                        _customerVM.Customer = Entity;
                        UpdateKeyId();
                        LoadMovements();
                        LoadAppointments();
                    }
                }
			}
		}

		private void RefreshMovements(object sender, RoutedEventArgs e)
		{
			LoadMovements();
		}

        private void Keyboard_button_Click(object sender, MouseButtonEventArgs e)
        {
            VirtualKeyboard.Open();
        }

        private void New_button_Click(object sender, RoutedEventArgs e)
        {
            _customerVM.NewEntity(null);
        }

        private void Save_button_Click(object sender, RoutedEventArgs e)
        {
            _customerVM.SaveEntity(null);

            // After a save, the compact form closes once the view model no longer reports IsNew.
            // The full form stays open.
            if (_newCustomerWindowFormat && !_customerVM.IsNew)
            {
                Cancel_button_Click(null, null);
            }
        }

        private void Delete_button_Click(object sender, RoutedEventArgs e)
        {
            _customerVM.DeleteEntity(null);
        }

        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // Also called with null arguments from the save path. It closes the virtual keyboard,
            // ends the dialog with false and returns focus to the main window.
            VirtualKeyboard.Close();

            _window.DialogResult = false;
            _window.Close();
            System.Windows.Application.Current.MainWindow.Focus();
        }

        void UpdateKeyId()
        {
            if (_keyIdBinding != null)
            {
                _keyIdBinding.UpdateTarget();
            }
        }

        /// <summary>
        /// Compares the key box text with the view model's key and does nothing if they match.
        /// Otherwise it looks the key up in the global entity list. If the key belongs to an entity
        /// that is not a customer, it shows a message and returns false, leaving the customer
        /// unchanged. If no entity has the key, the customer becomes null and both collections end
        /// up empty, yet it still returns true.
        /// </summary>
        bool VerifyCustomerKeyId()
        {
            string KeyId = (uiCustomerKeyId.EditValue != null ? uiCustomerKeyId.EditValue.ToString() : null);

            if (_customerVM.KeyId != KeyId)
            {
                Entity Entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == KeyId);
                if (Entity != null && !Entity.IsCustomer)
                {
                    MessageDispatcher.Show(Language.Translate(43020), Language.Translate(32275));
                    return false;
                }

                _customerVM.Customer = Entity;
                UpdateKeyId();
                LoadMovements();
                LoadAppointments();
            }

            return true;
        }

        void MakeAmountMask()
		{
			_amountMask = null;

			DocumentCurrencyBE Currency = GlobalVars.GlobalCurrency;
			if (Currency != null)
			{
				// Builds the digit pattern with one zero per decimal place. For example, 2 places
				// and a symbol of $ at position 0 give "\$ #,###,###,###,##0.00"; any other
				// position puts the symbol after the number. The backslash is the mask escape, so
				// the symbol shows as literal text.
				_amountMask = String.Format("#,###,###,###,##0.{0}", new string('0', Currency.DecimalItemPlaces));
				if (Currency.SymbolPosition == 0)
				{
					_amountMask = String.Format("{1} {0}", _amountMask, "\\" + Currency.Symbol);
				}
				else
				{
					_amountMask = String.Format("{0} {1}", _amountMask, "\\" + Currency.Symbol);
				}
			}
			else
			{
				// With no global currency, the mask falls back to two decimals and a trailing euro
				// sign.
				_amountMask = String.Format("{0} {1}", "#,###,###,###,##0.00", "\\€");
			}
		}

		void LoadLists()
		{
			_statusList = new List<SchedulerCrmStatusesBE>();
			// SchedulerId is the item's index in the scheduler storage collection. Colors are kept
			// as their ToString text.
			foreach (DevExpress.Xpf.Scheduler.AppointmentStatus Status in _uiScheduler.Storage.AppointmentStorage.Statuses)
			{
				_statusList.Add(new SchedulerCrmStatusesBE()
				{
					SchedulerId = _uiScheduler.Storage.AppointmentStorage.Statuses.IndexOf(Status),
					Color = Status.Color.ToString(),
					DisplayName = Status.DisplayName
				});
			}

			_categoryList = new List<SchedulerCrmCategoriesBE>();
			foreach (DevExpress.Xpf.Scheduler.AppointmentLabel Label in _uiScheduler.Storage.AppointmentStorage.Labels)
			{
				_categoryList.Add(new SchedulerCrmCategoriesBE()
				{
					SchedulerId = _uiScheduler.Storage.AppointmentStorage.Labels.IndexOf(Label),
					Color = Label.Color.ToString(),
					DisplayName = Label.DisplayName
				});
			}
		}

		void LoadMovements()
		{
			_entityMovements.Clear();
			// With no customer, the list is left empty and no query runs.
			if (_customerVM.Customer == null)
			{
				return;
			}

			DocumentSelectionCriteria SelectionCriteria = new DocumentSelectionCriteria();
			SelectionCriteria.InitialDate = _movementInitialDate;
			SelectionCriteria.FinalDate = _movementFinalDate;
			// The same key as initial and final entity limits the query to this customer.
			// Documents are filtered by close date within the movement range.
			SelectionCriteria.InitialEntity = _customerVM.Customer.KeyId;
			SelectionCriteria.FinalEntity = _customerVM.Customer.KeyId;
			SelectionCriteria.DateFilterCriteria = DateFilterCriteria.CloseDate;

			SalesDocumentProvider SalesDocumentProvider = new SalesDocumentProvider();
			foreach (DocumentBodyBE Item in SalesDocumentProvider.GetAllDayDocumentBody("DocumentsBodys", SelectionCriteria))
			{
				_entityMovements.Add(Item);
			}
		}

		void LoadAppointments()
		{
			_entityAppointments.Clear();
			if (_customerVM.Customer == null)
			{
				return;
			}

			// Appointments are fetched only by customer key. The date range used for movements
			// does not apply here.
			foreach (AppointmentBE Item in _appointmentProvider.GetEntityAppointments(_customerVM.Customer.KeyId, null, null))
			{
				_entityAppointments.Add(Item);
			}
		}

        void MoveFocusNextControl()
        {
            if (Keyboard.FocusedElement is UIElement element)
            {
                // Moves to the next element in tab order from the focused one. If the focused
                // element is not a UIElement, nothing happens.
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
