/*
 * A docked entity editor for payment modes that plugs into the host through IView, exposing its
 * ribbon, layout manager, root group and view model. At construction it captures the layout built
 * from the XAML as a Base64 snapshot and keeps it as the default settings. On first load it
 * notifies the view model and restores the saved layout over those defaults. Show either starts a
 * new PaymentMode or edits one passed in. Close marks the hosting document panel closed, notifies
 * the view model and raises ViewClosed. Changing the payment-mode type switches which increment
 * editor is shown and its allowed range.
 */
using System;
using System.IO;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using DevExpress.Xpf.Editors;
using System.Windows.Input;
using System.Linq;

namespace RalnoRa.GC.Views
{
    public partial class PaymentModeView : UserControl, IView<PaymentModeViewModel>
    {
        private PaymentModeViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        public PaymentModeView(PaymentModeViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            // The layout is saved before any user settings are applied, so this snapshot is the
            // XAML default that LoadSettings falls back on.
            MemoryStream str = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(str);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(str.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
                 
            Loaded += View_Loaded;
        }
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching here means the load work runs only once, even if Loaded fires again.
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }

        #region IView
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId { get { return false; } }

        public void SetBinding()
        {

            // The data context is set only when the view is shown, through either Show overload,
            // and not in the constructor.
            this.DataContext = _viewModel;
        }
        public PaymentModeViewModel ViewModel
        {
            get { return _viewModel; }
        }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }
        public void Show()
        {
            SetBinding();
            Visibility = Visibility.Visible;
            // This overload creates a fresh PaymentMode through the view model; the overload below
            // edits an existing entity instead.
            _viewModel.NewEntity(new CommandParameter("PaymentMode"));
        }
        public void Show(object Entity)
        {
            SetBinding();
             // The cast throws if Entity is not a PaymentModeBE, before the view becomes visible.
             _viewModel.PaymentMode = (PaymentModeBE)(Entity);
            Visibility = Visibility.Visible;
        }
        public void Close()
        {
            try
            {
                // The view is expected to sit in a ContentPresenter inside a DocumentPanel. If
                // either link is missing, no panel is closed, but the steps after the try block
                // still run.
                var content = this.Parent as ContentPresenter;
                if (content != null)
                {
                    var docPanel = content.Parent as DocumentPanel;
                    if (docPanel != null)
                    {
                        docPanel.Closed = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // This runs whether the panel step succeeded, was skipped or threw, because the catch
            // discards the exception.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The arguments carry the view model's ViewId so listeners can tell which view
                // closed.
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }
        #endregion
        #region IView implementation
        ViewModelBase IView.ViewModel
        {
            // The explicit interface member returns the same instance as the typed ViewModel
            // property.
            get { return _viewModel; }
        }

        #endregion
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next control.
                Utils.Utils.FocusNext();
            }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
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

        public bool AllowIncludeReports
        {
            get
            {
                return false;
            }
        }

        public object DockLayoutManager
        {
            get
            {
                return uiLayoutManager;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// The extra-fields panel is looked up in the layout manager by a shared panel name.
        /// </summary>
        public object ExtraFieldsPanel => uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
        public void SaveSettings()
        {
            try
            {
                // The current layout is serialized the same way as the default snapshot and handed
                // on with the view model. Any exception is caught and discarded, so a failed save
                // reports nothing.
                MemoryStream str = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(str);
                Utils.Utils.SaveViewSettings(uiLayoutManager, this._viewModel, Convert.ToBase64String(str.ToArray()), false, null);
            }
            catch (Exception)
            {
            }
        }
        
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The layout is restored through the shared helper, with the default snapshot to
                // fall back on. Failures are discarded.
                Utils.Utils.RestoreLayout(uiLayoutManager, this._viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            {
            }
        }
        private void uiPaymentModeTypeValue_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // 999 caps a number of days, while 1 to 31 is the range for a day of the month.
            int maxValueAutoPayDay = 999;
            int minValueDayofTheWeekValue = 1;
            int maxValueDayofTheWeekValue = 31;

            // A value that is not an int, such as a cleared editor, leaves the controls as they
            // are.
            if (e.NewValue is int)
            {
                // New Value not empty
                int itemValue = (int)e.NewValue;

                // Every case starts from a reset: an empty label, a range of 0 to 999 and all four
                // increment controls collapsed. Only the chosen case's controls end up visible.
                uiPaymentModeIncrementLabel.Content = "";
                uiPaymentModeIncrementValue.MinValue = 0;
                uiPaymentModeIncrementValue.MaxValue = maxValueAutoPayDay;

                //check visibility
                uiPaymentModeIncrementValue.Visibility = Visibility.Collapsed;
                CBPaymentModeDayOfTheWeek.Visibility = Visibility.Collapsed;
                SPDayOfTheMonthAfter.Visibility = Visibility.Collapsed;
                InfoLabel.Visibility = Visibility.Collapsed;


                //check if Day increment
                if (itemValue == 0)
                {
                    // Type 0 is a plain number of days, entered in the numeric editor from 0 to
                    // 999.
                    uiPaymentModeIncrementLabel.Content = Langs.Lang.NumberOfDays;
                    uiPaymentModeIncrementValue.Visibility = Visibility.Visible;
                    return;
                }
                if (itemValue == 1)
                {
                    uiPaymentModeIncrementLabel.Content = Langs.Lang.DayOfRegistered;
                    CBPaymentModeDayOfTheWeek.Visibility = Visibility.Visible;
                    // Type 1 shows a day-of-the-week combo instead of the numeric editor. An
                    // IncrementDays of 0 or above 7 is reset to 1, and the PaymentMode change is
                    // raised to refresh bindings. For example, 15 becomes 1, while 5 is kept.
                    if (_viewModel.PaymentMode.IncrementDays > 7 || _viewModel.PaymentMode.IncrementDays == 0)
                    {
                        _viewModel.PaymentMode.IncrementDays = 1;
                        _viewModel.RaiseProperty("PaymentMode");
                    }
                     return;
                }
                if (itemValue == 2)
                {
                    uiPaymentModeIncrementLabel.Content = Langs.Lang.DayOfRegistered;
                    // Type 2 is a day of the month from 1 to 31, shown with the after-month panel
                    // and the info label. Any other type value leaves every increment control
                    // collapsed.
                    uiPaymentModeIncrementValue.MinValue = minValueDayofTheWeekValue;
                    uiPaymentModeIncrementValue.MaxValue = maxValueDayofTheWeekValue;
                    uiPaymentModeIncrementValue.Visibility = Visibility.Visible;
                    SPDayOfTheMonthAfter.Visibility = Visibility.Visible;
                    InfoLabel.Visibility = Visibility.Visible;

                    return;
                }
            }
        }
    }
}
