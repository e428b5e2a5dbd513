using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The fixed expenses and revenues screen of the treasury (ribbon "ExpensesRevenues",
    /// FixedExpensesAndRevenuesView): one entry (Movement) at a time, edited as a copy and saved
    /// through FixedExpensesAndRevenuesPresenter, with its recurrence: RecurrenceType 1 daily (on
    /// the weekdays of DailyValue, DailyType bits), 2 weekly, 3 monthly, 4 yearly (every OnEach),
    /// from InitialDate to FinalDate.
    /// </summary>
    public partial class FixedExpensesAndRevenuesViewModel : EntityViewModel<FixedExpensesAndRevenues>
    {
        private readonly FixedExpensesAndRevenuesPresenter _presenter = new FixedExpensesAndRevenuesPresenter();
        private FixedExpensesAndRevenues _movement;
        private bool _isNew;

        public EventHandler<RequestEventArgsViewModel> RequestFocusNewForm;
        public EventHandler<PasswordSelectionEventArgs> RequestPasswordSelection;
        public EventHandler ProgressBar;

        public FixedExpensesAndRevenuesViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public FixedExpensesAndRevenues Movement
        {
            get { return _movement; }
            set
            {
                _isNew = false;
                _movement = JsonConvert.DeserializeObject<FixedExpensesAndRevenues>(JsonConvert.SerializeObject(value));
                SetModel(_movement);
                RaiseProperties();
            }
        }

        public bool IsDaily { get; set; }

        public bool IsWeekly { get; set; }

        public bool IsMonthly { get; set; }

        public bool IsYearly { get; set; }

        /// <summary>A weekday (DailyType value) is added to the days of a daily recurrence; twice is once.</summary>
        public void AddWeekdaysSelected(int weekday)
        {
            _movement.DailyValue |= weekday;
        }

        public void RemoveWeekdaysSelected(int weekday)
        {
            _movement.DailyValue &= ~weekday;
        }

        /// <summary>The recurrence starts again today, for as long as it ran, and is no longer paused.</summary>
        public void renueRecurrence()
        {
            TimeSpan length = _movement.FinalDate - _movement.InitialDate;
            _movement.InitialDate = DateTime.Today;
            _movement.FinalDate = DateTime.Today + length;
            _movement.IsPaused = false;
            RaiseProperties();
        }

        public void ShowAccountHeadingView()
        {
            Views.ShowEntityView(new AccountHeadingViewModel(), _movement.AccountHeadingId == 0 ? null : new AccountHeadingPresenter().GetAccountHeading(_movement.AccountHeadingId));
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _movement = new FixedExpensesAndRevenues()
            {
                Id = _presenter.getNextFreeFixedExpensesAndRevenuesId(), CreationDate = DateTime.Today, PaymentDate = DateTime.Today, InitialDate = DateTime.Today, FinalDate = DateTime.Today.AddYears(1),
                BalanceType = 2, CurrencyId = GlobalVars.GlobalCurrency == null ? 1 : GlobalVars.GlobalCurrency.Id, CurrencyRate = 1, RecurrenceType = 3, OnEach = 1, EntityKeyId = string.Empty, DocReferences = string.Empty, Name = string.Empty
            };
            SetModel(_movement);
            RaiseProperties();
            RequestFocusNewForm?.Invoke(this, null);
        }

        /// <summary>As the presenter's CanSave: paid not before it is made, in a currency, an amount, an expense or a revenue.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_movement.Name) || !_presenter.CanSave(_movement))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_movement, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_movement);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (!_isNew && _presenter.Delete(_movement))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(0);
        }

        protected override void NavigateLast()
        {
            Navigate(_presenter.LastFixedExpensesAndRevenuesIndex);
        }

        protected override void NavigateNext()
        {
            Navigate(_isNew ? 0 : _presenter.GetFixedExpensesAndRevenuesIndex(_movement.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(_isNew ? _presenter.LastFixedExpensesAndRevenuesIndex : _presenter.GetFixedExpensesAndRevenuesIndex(_movement.Id) - 1);
        }

        private void Navigate(int index)
        {
            if (index >= 0 && index <= _presenter.LastFixedExpensesAndRevenuesIndex)
                Movement = _presenter.GetFixedExpensesAndRevenuesFromGlobal(index);
        }

        /// <summary>The recurrence flags follow the entry's RecurrenceType.</summary>
        public new void RaiseProperties()
        {
            IsDaily = _movement.RecurrenceType == 1;
            IsWeekly = _movement.RecurrenceType == 2;
            IsMonthly = _movement.RecurrenceType == 3;
            IsYearly = _movement.RecurrenceType == 4;
            RaisePropertyChanged("Movement");
            RaisePropertyChanged("IsDaily");
            RaisePropertyChanged("IsWeekly");
            RaisePropertyChanged("IsMonthly");
            RaisePropertyChanged("IsYearly");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new string[] { _movement.Id.ToString() }; }
        }

        public override FixedExpensesAndRevenues Model
        {
            get { return _movement; }
        }

        public override PresenterBase<FixedExpensesAndRevenues> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _movement; }
        }

        public override Type ModelType
        {
            get { return typeof(FixedExpensesAndRevenues); }
        }

        public override string Title
        {
            get { return Language.Translate(32685) + (_isNew ? string.Empty : ": " + _movement.Name); }
        }
    }
}
