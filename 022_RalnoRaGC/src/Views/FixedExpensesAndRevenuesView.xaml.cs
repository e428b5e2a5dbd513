/*
 * A docked editor for one fixed expense or revenue movement, backed by
 * FixedExpensesAndRevenuesViewModel and exposed to its host through IView. The constructor
 * snapshots the layout defined in XAML as base64 into _defaultSettings and subscribes to three
 * view-model events. It then waits for the first Loaded event before running the view model's load
 * step and restoring saved layout. The recurrence radio buttons write the view model's four flags
 * and Movement.RecurrenceType. A background worker drives a progress panel that disables the input
 * fields until work completes. Close marks the hosting DocumentPanel closed, notifies the view
 * model, then raises ViewClosed.
 */
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class FixedExpensesAndRevenuesView : System.Windows.Controls.UserControl, IView<FixedExpensesAndRevenuesViewModel>
    {
        #region Private Members
        private FixedExpensesAndRevenuesViewModel _viewModel;
        /// <summary>
        /// Layout captured before any saved settings are applied; LoadSettings passes it to
        /// RestoreLayout on every restore.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Reports tab group found by name; it can be null, and its items are emptied after each
        /// layout restore.
        /// </summary>
        private TabbedGroup _reportsPanel;

        #endregion

        #region Contructor
        public FixedExpensesAndRevenuesView(FixedExpensesAndRevenuesViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            // If GetItem returns null the cast keeps it null, which LoadSettings checks before
            // clearing.
            _reportsPanel = (TabbedGroup)uiLayoutManager.GetItem("reportsGroup");

            // The snapshot must be taken after InitializeComponent and before LoadSettings runs,
            // so it holds the XAML layout rather than a user's saved one.
            MemoryStream MyMemoryStream = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(MyMemoryStream);
            this._defaultSettings = RalnoRa.Framework.EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(MyMemoryStream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            // These three subscriptions are the ones the finalizer removes.
            _viewModel.RequestFocusNewForm += RequestFocusNewForm;
            _viewModel.RequestPasswordSelection += RequestPasswordSelection;
            _viewModel.ProgressBar += ProgressBarAction;
            this.Loaded += this.View_Loaded;
        }

        /// <summary>
        /// Removes the constructor's handlers; the null check covers an instance whose constructor
        /// stopped before _viewModel was assigned.
        /// </summary>
        ~FixedExpensesAndRevenuesView()
        {
            if (_viewModel == null) return;
            _viewModel.RequestFocusNewForm -= RequestFocusNewForm;
            _viewModel.RequestPasswordSelection -= RequestPasswordSelection;
            _viewModel.ProgressBar -= ProgressBarAction;
        }

        void View_Loaded(Object sender, RoutedEventArgs e)
        {
            // Unhooking first keeps a later Loaded event, which WPF can raise again when the
            // control is re-attached, from repeating the load and restore.
            this.Loaded -= this.View_Loaded;
            // The view model is initialised before the layout is restored from settings.
            _viewModel.OnViewLoaded();
            this.LoadSettings();
        }
        #endregion

        #region IView Members

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public FixedExpensesAndRevenuesViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Shows the view with a blank entity by asking the view model for a new one with a null
        /// argument.
        /// </summary>
        public void Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            this.SetBinding();
            _viewModel.NewEntity(null);
        }

        public void Show(Object Entity)
        {
            // Movement is assigned before binding so the controls read the passed entity; a
            // non-FixedExpensesAndRevenues argument throws here.
            _viewModel.Movement = (FixedExpensesAndRevenues)Entity;
            this.Visibility = System.Windows.Visibility.Visible;
            this.SetBinding();
        }

        public void Close()
        {
            // Any exception from the parent cast or assignment is ignored, so the view model and
            // ViewClosed listeners are still notified.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();

            OnViewClosed();
        }


        void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // Listeners identify the closed view by the view model's ViewId.
                ViewClosedEventArgs viewClosedArgs = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, viewClosedArgs);
            }
        }


        public Object Ribbon
        {
            get { return MainRibbon; }
        }

        public String ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        RalnoRa.Framework.ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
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
                return this.uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public Boolean AllowIncludeReports { get { return false; } }
        public object DockLayoutManager { get { return this.uiLayoutManager; } }
        public ViewModelBase ViewModelBase { get { return this._viewModel; } }

        public object ExtraFieldsPanel { get { return uiLayoutManager.GetItem(GC.Utils.Utils.ExtraFieldsPanelName); } }

        /// <summary>
        /// Serializes the current layout to base64 and hands it, with the layout manager and view
        /// model, to SaveViewSettings; failures are swallowed so a failed save never interrupts the
        /// caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream MyMemoryStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(MyMemoryStream);

                GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(MyMemoryStream.ToArray()), false, null);

            }
            catch (Exception) { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The requested mode and the constructor's default snapshot go to RestoreLayout;
                // the reports group is emptied afterwards.
                GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, this._defaultSettings, false, null);
                if (_reportsPanel != null)
                    _reportsPanel.Items.Clear();
            }
            catch (Exception) { }
        }
        #endregion




        /// <summary>
        /// Moves keyboard focus to the business account field when the view model asks for a new
        /// form.
        /// </summary>
        private void RequestFocusNewForm(Object sender, RequestEventArgsViewModel e)
        {
            this.uiBusinessAccountIdValue.Focus();
        }

        /// <summary>
        /// Each of the four radio handlers sets exactly one flag and a matching RecurrenceType
        /// (daily 1, weekly 2, monthly 3, yearly 4). Only daily hides NonDailyRecurrenceControl.
        /// Nothing happens while Movement is null.
        /// </summary>
        private void DailyRadioButton_checked(object sender, RoutedEventArgs e)
        {
         if (this._viewModel.Movement != null)
         {
                NonDailyRecurrenceControl.Visibility = Visibility.Collapsed;
                this._viewModel.IsDaily = true;
                this._viewModel.IsWeekly = false;
                this._viewModel.IsMonthly = false;
                this._viewModel.IsYearly = false;
                this._viewModel.Movement.RecurrenceType = 1;
                // Raised after all flags are set so bound controls see a consistent combination.
                this._viewModel.RaiseProperties();

        }
         }

        private void WeeklyRadioButton_checked(object sender, RoutedEventArgs e)
        {

         if (this._viewModel.Movement != null)
            {
                NonDailyRecurrenceControl.Visibility = Visibility.Visible;
                this._viewModel.IsDaily = false;
                this._viewModel.IsWeekly = true;
                this._viewModel.IsMonthly = false;
                this._viewModel.IsYearly = false;
                this._viewModel.Movement.RecurrenceType = 2;
                this._viewModel.RaiseProperties();

        }
        }

        private void MonthlyRadioButton_checked(object sender, RoutedEventArgs e)
        {
   
           if (this._viewModel.Movement != null)
            {
                NonDailyRecurrenceControl.Visibility = Visibility.Visible;
                this._viewModel.IsDaily = false;
                this._viewModel.IsWeekly = false;
                this._viewModel.IsMonthly = true;
                this._viewModel.IsYearly = false;
                this._viewModel.Movement.RecurrenceType = 3;
                this._viewModel.RaiseProperties();

        }
        }

        private void YearlyRadioButton_checked(object sender, RoutedEventArgs e)
        {
          if (this._viewModel.Movement != null)
          {
                NonDailyRecurrenceControl.Visibility = Visibility.Visible;
                this._viewModel.IsDaily = false;
                this._viewModel.IsWeekly = false;
                this._viewModel.IsMonthly = false;
                this._viewModel.IsYearly = true;
                this._viewModel.Movement.RecurrenceType = 4;
                this._viewModel.RaiseProperties();

         }
        }

        /// <summary>
        /// Hands the link click to the view model's renueRecurrence.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
         this._viewModel.renueRecurrence();
        }

        /// <summary>
        /// Handled becomes true only when the dialog returns true; a false or null result leaves it
        /// as it was, and an exception sets it false and is logged.
        /// </summary>
        private void RequestPasswordSelection(Object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                PasswordSelectionView passwordView = new PasswordSelectionView(new PasswordSelectionViewModel(e));
                if (passwordView.ShowDialog().GetValueOrDefault())
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                e.Handled = false;
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        /// <summary>
        /// The sender is either the BackgroundActionsWorker, meaning work is starting, or a string
        /// naming a progress step; strings other than the three below are ignored.
        /// </summary>
        private void ProgressBarAction(Object sender, EventArgs e)
        {
            if (sender is BackgroundActionsWorker)
            {
                // This branch updates controls directly without the Dispatcher. Maximum equals the
                // action count, so with four actions the bar fills after four ActionCompleted
                // steps.
                ProgressBarPanel.Visibility = System.Windows.Visibility.Visible;
                ProgressBar.Value = 0;
                ProgressBar.Maximum = ((BackgroundActionsWorker)sender).ActionCount;
                UIblocker(false);
                return;
            }

            string arg = (string)sender;

            System.Action uiUpdateAction = null;

            switch (arg)
            {
                case "ActionStarted":
                    uiUpdateAction = () => ProgressBarMessage.Content = ((BackgroundActionArgs)(e as BackgroundActionStartedArgs)).Description;
                    // Dispatcher.Invoke runs the update on the UI thread and blocks the caller
                    // until it finishes.
                    this.Dispatcher.Invoke(uiUpdateAction);
                    break;
                case "ActionCompleted":
                    uiUpdateAction = () => ProgressBar.Value += 1;
                    this.Dispatcher.Invoke(uiUpdateAction);
                    break;
                case "WorkCompleted":
                    // Hides the panel and re-enables the inputs disabled when work began.
                    uiUpdateAction = () =>
                    {
                        ProgressBarPanel.Visibility = System.Windows.Visibility.Collapsed;
                        this.UIblocker(true);
                    };
                    this.Dispatcher.Invoke(uiUpdateAction);
                    break;
            }
        }
        /// <summary>
        /// Toggles IsEnabled on the movement's input controls: false while background work runs,
        /// true once it completes.
        /// </summary>
        private void UIblocker(bool isEnabled)
        {
            this.uiBusinessAccountIdValue.IsEnabled = isEnabled;
            this.uiAccountHeadingIdValue.IsEnabled = isEnabled;
            this.uiAccountCategoryIdValue.IsEnabled = isEnabled;
            this.PaymentModeComboBox.IsEnabled = isEnabled;
            this.uiAmountValue.IsEnabled = isEnabled;
            this.BalanceTypeComboBox.IsEnabled = isEnabled;
            this.TextBoxComments.IsEnabled = isEnabled;
            radioButton1.IsEnabled = isEnabled;
            radioButton2.IsEnabled = isEnabled;
            radioButton3.IsEnabled = isEnabled;
            radioButton4.IsEnabled = isEnabled;
            this.DailyRecurrenceControl.IsEnabled = isEnabled;
            this.InicialWeeklyDateEdit.IsEnabled = isEnabled;
            this.FinalWeeklyDateEdit.IsEnabled = isEnabled;
            this.spinEditWeeklyOnEach.IsEnabled = isEnabled;
        }
        #region States

        public WindowTypes Type { get { return WindowTypes.Entity; } }
        #endregion

        public string GetSettingsId() { return string.Empty; }

        public bool UseViewId { get { return false; } }

        /// <summary>
        /// The three link handlers each open a related editor through the view model.
        /// </summary>
        private void AccountCategoryLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAccountCategoryView();
        }

        private void AccountHeadingLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowAccountHeadingView();
        }

        private void BusinessAccountLinkClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowBusinessAccounView();
        }
    }
}
