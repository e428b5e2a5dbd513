/*
 * Popup content for a date editor that turns either a concrete date or relative choices (birthday,
 * now, and day, month or year offsets) into a text value in EditValue, and reads that text back
 * when the popup loads. Each public setter of a criterion calls BuildCriteria, which rebuilds the
 * whole string from the private fields and switches the mask between date-time and none.
 * ParseEditValue goes the other way: it writes the private fields directly, so parsing does not
 * rebuild EditValue, and then CheckEnables settles which offsets are enabled. A clock panel in a
 * grid column opens and closes with width animations, and the time editor inside it is created on
 * first hover.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class CustomDatePopupTemplate : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at the current local time, so a new popup with no EditValue offers now.
        /// </summary>
        DateTime _selectedDate = DateTime.Now;

        bool _isBirthday;

        /// <summary>
        /// The day, month and year offsets are written into the value only while the now option is
        /// set.
        /// </summary>
        int _days;
        bool _isDaysEnable;

        int _months;
        bool _isMonthsEnable;

        int _years;
        bool _isYearsEnable;

        bool _isToday;
        bool _isClockPanelOpen;

        /// <summary>
        /// Both animations run a column width over 300 ms. Their From is reset to the column's
        /// current width before each start, so a reversal begins where the width is.
        /// </summary>
        GridLengthAnimation _animationOpenClockPanel = new GridLengthAnimation() { To = new GridLength(200), Duration = TimeSpan.FromMilliseconds(300) };
        GridLengthAnimation _animationCloseClockPanel = new GridLengthAnimation() { To = new GridLength(0), Duration = TimeSpan.FromMilliseconds(300) };
        /// <summary>
        /// Click guard for the clock button, cleared while an animation runs; CanOpenClock also
        /// needs a DateTime mask.
        /// </summary>
        bool _canOpenClock = true;

        // EditValue
        public static DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(CustomDatePopupTemplate));
        // close popup
        public static DependencyProperty ClosePopupCommandProperty = DependencyProperty.Register("ClosePopupCommand", typeof(ICommand), typeof(CustomDatePopupTemplate));
        // mask
        public static DependencyProperty MaskTypeProperty = DependencyProperty.Register("MaskType", typeof(MaskType), typeof(CustomDatePopupTemplate));
        /// <summary>
        /// These registrations have no change callback, so PropertyChanged is raised only through
        /// the CLR setters and not when a binding writes the dependency property directly.
        /// </summary>
        public static DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(CustomDatePopupTemplate));
        public static DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(CustomDatePopupTemplate));

        public CustomDatePopupTemplate()
        {
            InitializeComponent();
            this.DataContext = this;
            // EditValue is parsed only on Loaded, not when it changes later from outside.
            this.Loaded += PopupLoaded;
            _animationCloseClockPanel.Completed += CloseClockCompleted;
            _animationOpenClockPanel.Completed += OpenClockCompleted;
        }

        void PopupLoaded(object sender, RoutedEventArgs e)
        {
            // The null check is needed because ToString is called on the value.
            if (this.GetValue(EditValueProperty) != null)
                ParseEditValue(EditValue.ToString());
        }

        public object EditValue
        {
            get { return this.GetValue(EditValueProperty); }
            set
            {
                this.SetValue(EditValueProperty, value);
                RaisePropertyChanged("EditValue");
            }
        }

        public ICommand ClosePopupCommand
        {
            get { return (ICommand)this.GetValue(ClosePopupCommandProperty); }
            set
            {
                this.SetValue(ClosePopupCommandProperty, value);
            }
        }

        public MaskType MaskType
        {
            get { return (MaskType)this.GetValue(MaskTypeProperty); }
            set
            {
                this.SetValue(MaskTypeProperty, value);
                RaisePropertyChanged("MaskType");
                // CanOpenClock is computed from MaskType, so each mask change also notifies it.
                RaisePropertyChanged("CanOpenClock");
            }
        }

        public string Mask
        {
            get { return (string)this.GetValue(MaskProperty); }
            set
            {
                this.SetValue(MaskProperty, value);
                RaisePropertyChanged("Mask");
            }
        }

        public bool MaskUseAsDisplayFormat
        {
            get { return (bool)this.GetValue(MaskUseAsDisplayFormatProperty); }
            set
            {
                this.SetValue(MaskUseAsDisplayFormatProperty, value);
                RaisePropertyChanged("MaskUseAsDisplayFormat");
            }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // An equal value returns early, so selecting the same date neither rebuilds
                // EditValue nor raises events.
                if (_selectedDate != value)
                {
                    _selectedDate = value;
                    BuildCriteria();
                    RaisePropertyChanged("SelectedDate");
                    // Hour and Minute are read from the selected date, so they are notified with
                    // it.
                    RaisePropertyChanged("Hour");
                    RaisePropertyChanged("Minute");
                }
            }
        }

        public bool IsBirthday
        {
            get { return _isBirthday; }
            set
            {
                _isBirthday = value;
                // CheckEnables runs first, so offsets that it zeroes are already gone when
                // BuildCriteria writes the value.
                CheckEnables();
                BuildCriteria();
                RaisePropertyChanged("IsBirthday");
            }
        }

        public bool IsToday
        {
            get { return _isToday; }
            set
            {
                _isToday = value;
                BuildCriteria();
                CheckEnables();
                RaisePropertyChanged("IsToday");
            }
        }

        public object Days
        {
            get { return _days; }
            set
            {
                // A null value throws on ToString. Text that is not a number sets the offset to 0,
                // because TryParse writes 0 on failure: "5" gives 5 and "abc" gives 0.
                int.TryParse(value.ToString(), out _days);
                BuildCriteria();
                RaisePropertyChanged("Days");
            }
        }

        public bool IsDaysEnable
        {
            get { return _isDaysEnable; }
            set
            {
                _isDaysEnable = value;
                RaisePropertyChanged("IsDaysEnable");
            }
        }

        public object Months
        {
            get { return _months; }
            set
            {
                int.TryParse(value.ToString(), out _months);
                BuildCriteria();
                RaisePropertyChanged("Months");
            }
        }

        public bool IsMonthsEnable
        {
            get { return _isMonthsEnable; }
            set
            {
                _isMonthsEnable = value;
                RaisePropertyChanged("IsMonthsEnable");
            }
        }

        public object Years
        {
            get { return _years; }
            set
            {
                int.TryParse(value.ToString(), out _years);
                BuildCriteria();
                RaisePropertyChanged("Years");
            }
        }

        public bool IsYearsEnable
        {
            get { return _isYearsEnable; }
            set
            {
                _isYearsEnable = value;
                RaisePropertyChanged("IsYearsEnable");
            }
        }

        public bool CanOpenClock
        {
            // While the now or birthday option is chosen, BuildCriteria sets the mask to None, so
            // the clock stays shut even with the guard open.
            get { return (MaskType == MaskType.DateTime) && _canOpenClock; }
            set
            {
                _canOpenClock = value;
                RaisePropertyChanged("CanOpenClock");
            }
        }

        public int Hour
        {
            get { return _selectedDate.Hour; }
            set
            {
                // Seconds are reset to 0, and the write goes through SelectedDate, so EditValue is
                // rebuilt. An hour outside 0 to 23 makes the DateTime constructor throw
                // ArgumentOutOfRangeException, and Minute behaves the same outside 0 to 59.
                SelectedDate = new DateTime(_selectedDate.Year, _selectedDate.Month, _selectedDate.Day, value, _selectedDate.Minute, 0);
            }
        }

        public int Minute
        {
            get { return _selectedDate.Minute; }
            set
            {
                SelectedDate = new DateTime(_selectedDate.Year, _selectedDate.Month, _selectedDate.Day, _selectedDate.Hour, value, 0);
            }
        }

        private void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            if (CanOpenClock)
            {
                // The guard stays closed until the matching Completed handler reopens it, so
                // clicks during the 300 ms animation are ignored.
                CanOpenClock = false;
                if (_isClockPanelOpen)
                {
                    _isClockPanelOpen = false;
                    _animationCloseClockPanel.From = new GridLength(TimeControl_Column.ActualWidth);
                    TimeControl_Column.BeginAnimation(ColumnDefinition.WidthProperty, _animationCloseClockPanel);
                }
                else
                {
                    _isClockPanelOpen = true;
                    // The time editor is made visible before the column grows; it is collapsed
                    // only when the close animation completes.
                    Time_Control.Visibility = Visibility.Visible;
                    _animationOpenClockPanel.From = new GridLength(TimeControl_Column.ActualWidth);
                    TimeControl_Column.BeginAnimation(ColumnDefinition.WidthProperty, _animationOpenClockPanel);
                }
            }
        }

        private void Clock_MouseEnter(object sender, MouseEventArgs e)
        {
            // The time editor is built once, on the first hover, and the handler is then detached
            // from the button.
            if (Time_Control.Content == null)
            {
                if (sender != null && sender is Button)
                    (sender as Button).MouseEnter -= Clock_MouseEnter;

                TimeControl timeControl = new TimeControl();
                // Two-way bindings that update on each change make every hour or minute edit
                // rewrite SelectedDate, and through it EditValue, at once.
                timeControl.SetBinding(TimeControl.HourProperty, new Binding("Hour") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                timeControl.SetBinding(TimeControl.MinuteProperty, new Binding("Minute") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                Time_Control.Content = timeControl;
            }
        }

        private void tc_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the current selection into the time editor when the editor loads.
            if (sender != null && sender is TimeControl)
                (sender as TimeControl).SetTime(_selectedDate);
        }

        // animation
        void CloseClockCompleted(object sender, EventArgs e)
        {
            Time_Control.Visibility = Visibility.Collapsed;
            CanOpenClock = true;
        }

        void OpenClockCompleted(object sender, EventArgs e)
        {
            CanOpenClock = true;
        }

        void SetMask(bool set)
        {
            // Only a plain date uses the date-time mask; the relative criteria text is shown
            // without a mask.
            if (set)
                MaskType = MaskType.DateTime;
            else
                MaskType = MaskType.None;
        }

        /// <summary>
        /// Sets which offsets are editable from the two flags. With birthday and now, days and
        /// months are allowed and years is zeroed. With now alone, all three are allowed.
        /// Otherwise, including birthday alone, all three are disabled and zeroed. The fields are
        /// written directly, so EditValue is not rebuilt here.
        /// </summary>
        void CheckEnables()
        {
            // birthday and today
            if (_isBirthday && _isToday)
            {
                IsDaysEnable = true;
                IsMonthsEnable = true;
                IsYearsEnable = false;

                _years = 0;
                RaisePropertyChanged("Years");
            }
            else if (_isToday)
            {
                IsDaysEnable = true;
                IsMonthsEnable = true;
                IsYearsEnable = true;
            }
            else
            {
                IsDaysEnable = false;
                _days = 0;
                RaisePropertyChanged("Days");

                IsMonthsEnable = false;
                _months = 0;
                RaisePropertyChanged("Months");

                IsYearsEnable = false;
                _years = 0;
                RaisePropertyChanged("Years");
            }

            // Choosing birthday or now closes an open clock panel, and CloseClockCompleted later
            // reopens the guard.
            if (_isBirthday || _isToday)
            {
                if (_isClockPanelOpen)
                {
                    _isClockPanelOpen = false;
                    _animationCloseClockPanel.From = new GridLength(TimeControl_Column.ActualWidth);
                    TimeControl_Column.BeginAnimation(ColumnDefinition.WidthProperty, _animationCloseClockPanel);
                }
            }
        }

        /// <summary>
        /// Builds the value from the flags. Birthday with now and 3 days gives "(IsBirthday) (Now)
        /// (AddDays,3)". Now alone with -1 months gives "(Now) (AddMonths,-1)". Birthday alone
        /// gives "(IsBirthday) (" followed by the short date and ")". With neither flag, the value
        /// is the date in the general "g" format of the current culture.
        /// </summary>
        private void BuildCriteria()
        {
            string _editValue = null;
            if (_isBirthday)
            {
                _editValue = "(IsBirthday)";
                if (_isToday)
                {
                    _editValue += " (Now)";
                }
                else
                {
                    _editValue += " (" + _selectedDate.ToString("d") + ")";
                }

                SetMask(false);

            }
            else if (_isToday)
            {
                // Appending to a null string yields just "(Now)".
                _editValue += "(Now)";

                SetMask(false);
            }
            else
            {
                _editValue = _selectedDate.ToString("g");

                SetMask(true);
            }

            // Offsets are appended in the order days, months, years, and zeros are left out.
            if (_isToday)
            {
                if (_days != 0)
                    _editValue += " (AddDays," + _days.ToString() + ")";

                if (_months != 0)
                    _editValue += " (AddMonths," + _months.ToString() + ")";

                if (_years != 0)
                    _editValue += " (AddYears," + _years.ToString() + ")";
            }

            EditValue = _editValue;
        }

        private void ParseEditValue(string value)
        {
            // Text that does not start with "(" is read as a plain date and given the date-time
            // mask.
            if (value.StartsWith("("))
            {
                // remove primeiro e ultimo parenteses
                value = value.Remove(0, 1);
                value = value.Remove(value.Length - 1);

                // The outer parentheses are stripped and the rest is split on ") (". For example,
                // "(IsBirthday) (Now) (AddDays,3)" becomes IsBirthday, Now and AddDays,3.
                List<string> _linkFunctions = value.Split(new string[] { ") (" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (_linkFunctions.Count > 0)
                {
                    foreach (string fnc in _linkFunctions)
                    {
                        if (fnc == "IsBirthday")
                        {
                            _isBirthday = true;
                            RaisePropertyChanged("IsBirthday");
                        }
                        else if (fnc == "Now")
                        {
                            _isToday = true;
                            RaisePropertyChanged("IsToday");
                        }
                        else if (fnc.StartsWith("AddDays,") && int.TryParse(fnc.Remove(0, 8), out _days))
                        {
                            RaisePropertyChanged("Days");
                        }
                        else if (fnc.StartsWith("AddMonths,") && int.TryParse(fnc.Remove(0, 10), out _months))
                        {
                            RaisePropertyChanged("Months");
                        }
                        else if (fnc.StartsWith("AddYears,") && int.TryParse(fnc.Remove(0, 9), out _years))
                        {
                            RaisePropertyChanged("Years");
                        }
                        else
                        {
                            // Any other token is read as a date, and a failed parse leaves the
                            // date at DateTime.MinValue.
                            DateTime.TryParse(fnc, out _selectedDate);
                            RaisePropertyChanged("SelectedDate");

                            SetMask(false);
                        }
                    }

                    // Runs after all tokens are read so that it sees both flags together. It may
                    // zero an offset the combination does not allow, such as years when birthday
                    // and now are both set.
                    CheckEnables();
                }
            }
            else
            {
                DateTime.TryParse(value, out _selectedDate);
                RaisePropertyChanged("SelectedDate");

                MaskType = MaskType.DateTime;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
