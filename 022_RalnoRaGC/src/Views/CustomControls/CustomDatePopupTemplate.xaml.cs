/*
 * Edits a date either as a fixed date-and-time or as a relative expression, and exposes the result
 * as the string in EditValue. The checkboxes, offsets and time picker feed the private fields, and
 * almost every change runs BuildCriteria, which rebuilds EditValue and switches MaskType between
 * DateTime and None. ParseEditValue does the reverse once, at Loaded, turning an existing
 * EditValue back into those fields. A side clock panel is widened or collapsed by animating a grid
 * column. CanOpenClock blocks new toggles while an animation runs and whenever the mask is not
 * DateTime.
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
using System.Windows.Media.Animation;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Interaction logic for CustomDatePopupTemplate.xaml
    /// </summary>
    public partial class CustomDatePopupTemplate : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds either a plain date string such as the output of ToString("g") or a token list
        /// like "(IsBirthday) (Now) (AddDays,3)". No change callback is registered, so external
        /// changes after Loaded are not parsed again.
        /// </summary>
        public static DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(CustomDatePopupTemplate));
            
        public static DependencyProperty ClosePopupCommandProperty = DependencyProperty.Register("ClosePopupCommand", typeof(ICommand), typeof(CustomDatePopupTemplate));

        public static DependencyProperty MaskTypeProperty = DependencyProperty.Register("MaskType", typeof(MaskType), typeof(CustomDatePopupTemplate));

        public static DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(CustomDatePopupTemplate));

        public static DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(CustomDatePopupTemplate));

        /// <summary>
        /// Defaults to true, so the function checkboxes and offset fields are visible unless a host
        /// turns them off.
        /// </summary>
        public static DependencyProperty CanUseFunctionsProperty = DependencyProperty.Register("CanUseFunctions", typeof(bool), typeof(CustomDatePopupTemplate), new PropertyMetadata(true));

        public static DependencyProperty CanUseClockProperty = DependencyProperty.Register("CanUseClock", typeof(bool), typeof(CustomDatePopupTemplate), new PropertyMetadata(true));

        /// <summary>
        /// Starts at the current local time, so an empty EditValue opens the picker on now.
        /// </summary>
        DateTime _selectedDate = DateTime.Now;
        Boolean _isBirthday = false;

        /// <summary>
        /// Relative offsets, appended to the expression only while _isToday is set. CheckEnables
        /// resets each one to 0 whenever its field is disabled.
        /// </summary>
        int _days = 0;
        Boolean _isDaysEnable = false;
        int _months = 0;
        Boolean _isMonthsEnable = false;
        int _years = 0;
        Boolean _isYearsEnable = false;
        Boolean _isToday = false;


        /// <summary>
        /// Tracks whether the clock column is open or opening, independent of whether an animation
        /// is still running.
        /// </summary>
        Boolean _isClockPanelOpen = false;

        /// <summary>
        /// Both animations take 300 ms and target fixed widths of 200 and 0. Their From is set at
        /// each start to the column's current width, so a toggle animates from wherever the column
        /// actually is.
        /// </summary>
        GridLengthAnimation _animationOpenClockPanel = new GridLengthAnimation
        {
            To = new GridLength(200),
            Duration = TimeSpan.FromMilliseconds(300)
        };
        GridLengthAnimation _animationCloseClockPanel = new GridLengthAnimation
        {
            To = new GridLength(0),
            Duration = TimeSpan.FromMilliseconds(300)
        };
        /// <summary>
        /// Cleared while a clock animation runs and set again by the Completed handlers.
        /// </summary>
        Boolean _canOpenClock = true;

        public CustomDatePopupTemplate()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties rather than an
            // outer view model.
            DataContext = this;
            // Parsing is deferred to Loaded, and each Completed handler is attached once here
            // because the same animation objects are reused on every toggle.
            Loaded += new RoutedEventHandler(PopupLoaded);
            _animationCloseClockPanel.Completed += new EventHandler(CloseClockCompleted);
            _animationOpenClockPanel.Completed += new EventHandler(OpenClockCompleted);
        }

        private void PopupLoaded(object sender, RoutedEventArgs e)
        {
            // Only a non-null EditValue is parsed. Otherwise the defaults stay, namely now, no
            // functions and no offsets.
            if(GetValue(EditValueProperty) != null)
            {
                ParseEditValue(EditValue.ToString());
            }
        }

        #region Propiedades
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set
            {
                // WPF bindings write through SetValue and skip this setter, so this extra
                // notification only fires when code assigns the CLR property, as BuildCriteria
                // does.
                SetValue(EditValueProperty, value);
                RaisePropertyChanged("EditValue");
            }
        }

        public ICommand ClosePopupCommand
        {
            get { return (ICommand)GetValue(ClosePopupCommandProperty); }
            set { SetValue(ClosePopupCommandProperty, value); }
        }

        public MaskType MaskType
        {
            get { return (MaskType)GetValue(MaskTypeProperty); }
            set
            {
                SetValue(MaskTypeProperty, value);
                RaisePropertyChanged("MaskType");
                // CanOpenClock depends on MaskType, so bindings to it must be told as well.
                RaisePropertyChanged("CanOpenClock");
            }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set
            {
                SetValue(MaskProperty, value);
                RaisePropertyChanged("Mask");
            }
        }


        public bool MaskUseAsDisplayFormat
        {
            get { return (bool)GetValue(MaskUseAsDisplayFormatProperty); }
            set
            {
                SetValue(MaskUseAsDisplayFormatProperty, value);
                RaisePropertyChanged("MaskUseAsDisplayFormat");
            }
        }

        public Boolean CanUseFunctions
        {
            get { return (Boolean)GetValue(CanUseFunctionsProperty); }
            set
            {
                SetValue(CanUseFunctionsProperty, value);
                RaiseUseFunctions();
            }
        }

        public Boolean CanUseClock
        {
            get { return (Boolean)GetValue(CanUseClockProperty); }
            set
            {
                SetValue(CanUseClockProperty, value);
                RaiseUseClock();
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                // Setting an equal date does nothing. A real change rebuilds EditValue and
                // notifies Hour and Minute, which are read from _selectedDate.
                if (_selectedDate != value)
                {
                    _selectedDate = value;
                    BuildCriteria();
                    RaisePropertyChanged("SelectedDate");
                    RaisePropertyChanged("Hour");
                    RaisePropertyChanged("Minute");
                }
            }
        }

        public Boolean IsBirthday
        {
            get
            {
                return _isBirthday;
            }
            set
            {
                _isBirthday = value;
                // Enables are updated first, so offsets that CheckEnables resets to 0 are already
                // gone when BuildCriteria builds the expression.
                CheckEnables();
                BuildCriteria();
                RaisePropertyChanged("IsBirthday");
            }
        }

        public Boolean IsToday
        {
            get
            {
                return _isToday;
            }
            set
            {
                _isToday = value;
                BuildCriteria();
                CheckEnables();
                RaisePropertyChanged("IsToday");
            }
        }

        /// <summary>
        /// Typed as Object so that editor text can be bound directly. The value is stored as an
        /// int.
        /// </summary>
        public Object Days
        {
            get
            {
                return _days;
            }
            set
            {
                // The text of the value is parsed as an integer. On failure TryParse writes 0, so
                // "5" gives 5 and "abc" gives 0.
                int.TryParse(value.ToString(), out _days);
                BuildCriteria();
                RaisePropertyChanged("Days");
            }
        }

        public Boolean IsDaysEnable
        {
            get
            {
                return _isDaysEnable;
            }
            set
            {
                _isDaysEnable = value;
                RaisePropertyChanged("IsDaysEnable");
            }
        }

        public Object Months
        {
            get
            {
                return _months;
            }
            set
            {
                int.TryParse(value.ToString(), out _months);
                BuildCriteria();
                RaisePropertyChanged("Months");
            }
        }

        public Boolean IsMonthsEnable
        {
            get
            {
                return _isMonthsEnable;
            }
            set
            {
                _isMonthsEnable = value;
                RaisePropertyChanged("IsMonthsEnable");
            }
        }

        public Object Years
        {
            get
            {
                return _years;
            }
            set
            {
                int.TryParse(value.ToString(), out _years);
                BuildCriteria();
                RaisePropertyChanged("Years");
            }
        }

        public Boolean IsYearsEnable
        {
            get
            {
                return _isYearsEnable;
            }
            set
            {
                _isYearsEnable = value;
                RaisePropertyChanged("IsYearsEnable");
            }
        }

        public Boolean CanOpenClock
        {
            get
            {
                // True only when the mask is DateTime, which means a fixed date with no Now or
                // IsBirthday, and no clock animation is in progress.
                return MaskType == MaskType.DateTime && _canOpenClock;
            }
            set
            {
                _canOpenClock = value;
                RaisePropertyChanged("CanOpenClock");
            }
        }

        public int Hour
        {
            get
            {
                return _selectedDate.Hour;
            }
            set
            {
                // Replaces only the hour and zeroes the seconds, so 14:35:20 with Hour = 9 becomes
                // 09:35:00. The value must be 0–23 for the DateTime constructor, and the new date
                // goes through SelectedDate, so EditValue is rebuilt.
                SelectedDate = new DateTime(_selectedDate.Year, _selectedDate.Month, _selectedDate.Day, value, _selectedDate.Minute, 0);
            }
        }

        public int Minute
        {
            get
            {
                return _selectedDate.Minute;
            }
            set
            {
                SelectedDate = new DateTime(_selectedDate.Year, _selectedDate.Month, _selectedDate.Day, _selectedDate.Hour, value, 0);
            }
        }

        public Visibility CanShowIsBirthday
        {
            get
            {
                // All five CanShow* properties mirror CanUseFunctions, and RaiseUseFunctions
                // notifies them together.
                return CanUseFunctions? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanShowIsToday
        {
            get
            {
                return CanUseFunctions ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanShowYears
        {
            get
            {
                return CanUseFunctions ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanShowMonths
        {
            get
            {
                return CanUseFunctions ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CanShowDays
        {
            get
            {
                return CanUseFunctions ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion


        #region Metodos
        private void ButtonInfo_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until the running animation's Completed handler sets CanOpenClock
            // back to true.
            if (CanOpenClock)
            {
                CanOpenClock = false;
                if (_isClockPanelOpen)
                {
                    _isClockPanelOpen = false;
                    // The column is animated from its current width down to 0. Time_Control stays
                    // visible until CloseClockCompleted collapses it, so the content shrinks with
                    // the column.
                    _animationCloseClockPanel.From = new GridLength(TimeControl_Column.ActualWidth);
                    TimeControl_Column.BeginAnimation(ColumnDefinition.WidthProperty, _animationCloseClockPanel);
                }
                else
                {
                    _isClockPanelOpen = true;
                    // The content is shown before the column grows, so it is visible during the
                    // opening animation.
                    Time_Control.Visibility = Visibility.Visible;
                    _animationOpenClockPanel.From = new GridLength(TimeControl_Column.ActualWidth);
                    TimeControl_Column.BeginAnimation(ColumnDefinition.WidthProperty, _animationOpenClockPanel);
                }
            }
        }

        private void Clock_MouseEnter(object sender, MouseEventArgs e)
        {
            // The TimeControl is built once, on the first hover over the clock button, and the
            // handler is then removed from that button so later hovers cost nothing.
            if (Time_Control.Content == null)
            {
                if(sender!=null && sender is Button)
                {
                    ((Button)sender).MouseEnter -= new MouseEventHandler(Clock_MouseEnter);
                }
                TimeControl tc = new TimeControl();
                // Two-way bindings with a PropertyChanged trigger push every hour or minute change
                // straight into Hour and Minute. Those rebuild SelectedDate and then EditValue.
                tc.SetBinding(TimeControl.HourProperty,
                    new Binding("Hour")
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
                tc.SetBinding(TimeControl.MinuteProperty,
                    new Binding("Minute")
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
                Time_Control.Content = tc;
            }
        }

        private void tc_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds a loaded TimeControl with the full current selection, not only the hour and
            // minute bindings.
            if (sender != null && sender is TimeControl)
            {
                ((TimeControl)sender).SetTime(_selectedDate);
            }
        }

        private void CloseClockCompleted(Object sender, EventArgs e)
        {
            // The content is collapsed only after the column has reached 0, and toggling is
            // allowed again.
            Time_Control.Visibility = Visibility.Collapsed;
            CanOpenClock = true;
        }

        private void OpenClockCompleted(Object sender, EventArgs e)
        {
            CanOpenClock = true;
        }

        private void SetMask(bool set)
        {
            if (set)
            {
                MaskType = MaskType.DateTime;
            }
            else
            {
                MaskType = MaskType.None;
            }
        }

        private void CheckEnables()
        {
            // Birthday with Now leaves days and months editable but forces years to 0. Now alone
            // allows all three offsets. Without Now every offset is disabled and reset to 0,
            // because BuildCriteria ignores offsets in that case.
            if (_isBirthday && _isToday)
            {
                IsDaysEnable = true;
                IsMonthsEnable = true;
                IsYearsEnable = false;
                _years = 0;
                RaisePropertyChanged("Years");
            }
            else
            {
                if (_isToday)
                {
                    IsDaysEnable = true;
                    IsMonthsEnable = true;
                    IsYearsEnable = true;
                }
                else
                {
                    
                    // Fields are cleared directly and notified by hand, so the Days/Months/Years
                    // setters, and with them BuildCriteria, are not re-entered here.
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
            }

            // A birthday or Now expression sets the mask to None, which leaves no time to pick, so
            // an open clock panel is closed.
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

        private void BuildCriteria()
        {
            // Builds EditValue from the fields and sets the mask to match. For example, birthday
            // with Now and _days = 3 gives "(IsBirthday) (Now) (AddDays,3)" with mask None, while
            // a plain date gives its "g" text with mask DateTime.
            String result = null;

            if (_isBirthday)
            {
                result = "(IsBirthday)";
                if (_isToday)
                {
                    result = result + " (Now)";
                }
                else
                {
                    // Without Now the fixed date is written in short-date form, which
                    // ParseEditValue later reads back as a date token.
                    result = result + " (" + _selectedDate.ToString("d") + ")";
                }
                SetMask(false);
            }
            else
            {
                if (_isToday)
                {
                    // result is still null here, and concatenating a null string with text yields
                    // just "(Now)".
                    result = result + "(Now)";
                    SetMask(false);
                }
                else
                {
                    // The "g" format gives the culture's short date and short time, so seconds are
                    // not kept in EditValue.
                    result = _selectedDate.ToString("g");
                    SetMask(true);
                }
            }

            // Offsets are written only relative to Now, and a 0 offset is left out entirely.
            if (_isToday)
            {
                if (_days != 0)
                {
                    result = result + " (AddDays," + _days.ToString() + ")";
                }
                if (_months != 0)
                {
                    result = result + " (AddMonths," + _months.ToString() + ")";
                }
                if (_years != 0)
                {
                    result = result + " (AddYears," + _years.ToString() + ")";
                }
            }

            EditValue = result;
        }

        private void ParseEditValue(String value)
        {
            // A leading "(" marks a token expression. Anything else is taken as a plain date.
            if (value.StartsWith("("))
            {
                // Strips the first and last characters so that the split separator ") (" leaves
                // bare tokens.
                value = value.Remove(0, 1);
                value = value.Remove(value.Length - 1);
                // For example, "(IsBirthday) (Now) (AddDays,3)" becomes the three tokens
                // IsBirthday, Now and AddDays,3. Fields are written directly below rather than
                // through the setters, so BuildCriteria does not overwrite EditValue midway
                // through parsing.
                List<String> commands = value.Split(new string[] { ") (" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (commands.Count > 0)
                {
                    foreach (String s in commands)
                    {
                        if (s == "IsBirthday")
                        {
                            _isBirthday = true;
                            RaisePropertyChanged("IsBirthday");
                        }
                        else
                        {
                            if (s == "Now")
                            {
                                _isToday = true;
                                RaisePropertyChanged("IsToday");
                            }
                            else
                            {
                                if (s.StartsWith("AddDays,") && int.TryParse(s.Remove(0, 8), out _days))
                                {
                                    RaisePropertyChanged("Days");
                                }
                                else
                                {
                                    if (s.StartsWith("AddMonths,") && int.TryParse(s.Remove(0, 10), out _months))
                                    {
                                        RaisePropertyChanged("Months");
                                    }
                                    else
                                    {
                                        if (s.StartsWith("AddYears,") && int.TryParse(s.Remove(0, 9), out _years))
                                        {
                                            RaisePropertyChanged("Years");
                                        }
                                        else
                                        {
                                            // Any token not matched above is read as a date, and
                                            // the mask is set to None because the expression is
                                            // relative.
                                            DateTime.TryParse(s, out _selectedDate);
                                            RaisePropertyChanged("SelectedDate");
                                            SetMask(false);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs once after all tokens are read, so the enable flags and offset resets
                    // reflect the whole expression.
                    CheckEnables();
                }
            }
            else
            {
                // If the text is not a valid date, TryParse leaves DateTime.MinValue. The mask
                // becomes DateTime, so the clock can be opened for a fixed date.
                DateTime.TryParse(value, out _selectedDate);
                RaisePropertyChanged("SelectedDate");
                MaskType = MaskType.DateTime;
            }
        }

        /// <summary>
        /// The CanShow* visibilities are computed from CanUseFunctions and have no notifications of
        /// their own, so they are raised here together.
        /// </summary>
        private void RaiseUseFunctions()
        {
            RaisePropertyChanged("CanUseFunctions");
            RaisePropertyChanged("CanShowIsBirthday");
            RaisePropertyChanged("CanShowIsToday");
            RaisePropertyChanged("CanShowYears");
            RaisePropertyChanged("CanShowMonths");
            RaisePropertyChanged("CanShowDays");
        }

        private void RaiseUseClock()
        {
            RaisePropertyChanged("CanUseClock");
            RaisePropertyChanged("CanShowClock");
        }
        #endregion

        #region PROPERTYCHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies listeners that the named property changed. It does nothing when no handler is
        /// attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
