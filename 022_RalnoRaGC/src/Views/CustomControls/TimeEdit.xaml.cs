/*
 * A WPF user control that edits a TimeSpan as separate day, hour, minute and second fields, each
 * with a label that is either one letter or a full word. The TimeSpan itself is stored in the
 * EditValue dependency property. The four integer component properties read from it and write back
 * by building a new TimeSpan. Every change of EditValue raises PropertyChanged for all four
 * components so the bound fields refresh. ShowShortLabels drives the four label properties the
 * same way, while the Visibility properties only hold values for the XAML to bind to.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para TimeEdit.xaml
    /// </summary>
    public partial class TimeEdit : UserControl, INotifyPropertyChanged
    {
        public TimeEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings, styles and animations set the value through SetValue directly rather than
        /// through the CLR wrapper, so this change callback is what notifies the component
        /// properties in those cases; the default is a zero TimeSpan.
        /// </summary>
        public static DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(TimeSpan), typeof(TimeEdit), new PropertyMetadata(default(TimeSpan), RaiseProperties));
        /// <summary>
        /// Defaults to true, so the one-letter labels show unless this is turned off; its callback
        /// re-notifies the four label properties.
        /// </summary>
        public static DependencyProperty ShowShortLabelsProperty = DependencyProperty.Register("ShowShortLabels", typeof(bool), typeof(TimeEdit), new PropertyMetadata(true, RaiseLabelsProperties));
        /// <summary>
        /// By default only the hour and minute fields are visible, while days and seconds start
        /// collapsed.
        /// </summary>
        public static DependencyProperty DaysVisibilityProperty = DependencyProperty.Register("DaysVisibility", typeof(Visibility), typeof(TimeEdit), new PropertyMetadata(Visibility.Collapsed));
        public static DependencyProperty HoursVisibilityProperty = DependencyProperty.Register("HoursVisibility", typeof(Visibility), typeof(TimeEdit), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty MinutesVisibilityProperty = DependencyProperty.Register("MinutesVisibility", typeof(Visibility), typeof(TimeEdit), new PropertyMetadata(Visibility.Visible));
        public static DependencyProperty SecondsVisibilityProperty = DependencyProperty.Register("SecondsVisibility", typeof(Visibility), typeof(TimeEdit), new PropertyMetadata(Visibility.Collapsed));

        #region Properties

        public TimeSpan EditValue
        {
            get
            { return (TimeSpan)GetValue(EditValueProperty); }
            set
            { SetValue(EditValueProperty, value); RaiseProperties(); }
        }
        public bool ShowShortLabels
        {
            get
            { return (bool)GetValue(ShowShortLabelsProperty); }
            set
            { SetValue(ShowShortLabelsProperty, value); RaiseLabelsProperties(); }
        }

        public Visibility DaysVisibility
        {
            get
            { return (Visibility)GetValue(DaysVisibilityProperty); }
            set
            { SetValue(DaysVisibilityProperty, value); }
        }

        public Visibility HoursVisibility
        {
            get
            { return (Visibility)GetValue(HoursVisibilityProperty); }
            set
            { SetValue(HoursVisibilityProperty, value); }
        }

        public Visibility MinutesVisibility
        {
            get
            { return (Visibility)GetValue(MinutesVisibilityProperty); }
            set
            { SetValue(MinutesVisibilityProperty, value); }
        }

        public Visibility SecondsVisibility
        {
            get
            { return (Visibility)GetValue(SecondsVisibilityProperty); }
            set
            { SetValue(SecondsVisibilityProperty, value); }
        }

        public int DaysValue
        {
            get
            { return EditValue.Days; }
            // Each component setter rebuilds EditValue from the other three current components
            // plus the new value, so any fractional seconds are dropped. Out-of-range values carry
            // over: setting HoursValue to 25 on a zero span gives new TimeSpan(0, 25, 0, 0), which
            // is 1 day 1 hour, so DaysValue then reads 1 and HoursValue reads 1.
            set
            { EditValue = new TimeSpan(value, EditValue.Hours, EditValue.Minutes, EditValue.Seconds); RaiseProperties(); }
        }

        public int HoursValue
        {
            get
            { return this.EditValue.Hours; }
            set
            { this.EditValue = new TimeSpan(EditValue.Days, value, EditValue.Minutes, EditValue.Seconds); RaiseProperties(); }
        }

        public int MinutesValue
        {
            get
            { return EditValue.Minutes; }
            set
            { EditValue = new TimeSpan(EditValue.Days, EditValue.Hours, value, EditValue.Seconds); RaiseProperties(); }
        }

        public int SecondsValue
        {
            get
            { return EditValue.Seconds; }
            set
            { EditValue = new TimeSpan(EditValue.Days, EditValue.Hours, EditValue.Minutes, value); RaiseProperties(); }
        }

        /// <summary>
        /// The label getters hold no state and simply follow ShowShortLabels; bindings see a new
        /// label only when RaiseLabelsProperties runs.
        /// </summary>
        public string DaysLabel
        {
            get
            { return ShowShortLabels ? "d" : "dias"; }
        }

        public string HoursLabel
        {
            get
            { return ShowShortLabels ? "h" : "horas"; }
        }

        public string MinutesLabel
        {
            get
            { return ShowShortLabels ? "m" : "minutos"; }
        }

        public string SecondsLabel
        {
            get
            { return ShowShortLabels ? "s" : "segundos"; }
        }

        #endregion

        /// <summary>
        /// Notifies all four component properties at once, because one change to EditValue can move
        /// any of them, for example through carry-over between hours and days.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("DaysValue");
            RaisePropertyChanged("HoursValue");
            RaisePropertyChanged("MinutesValue");
            RaisePropertyChanged("SecondsValue");
        }

        private void RaiseLabelsProperties()
        {
            RaisePropertyChanged("DaysLabel");
            RaisePropertyChanged("HoursLabel");
            RaisePropertyChanged("MinutesLabel");
            RaisePropertyChanged("SecondsLabel");
        }

        /// <summary>
        /// Dependency-property callbacks are static, so the changed object arrives as d and is
        /// forwarded to its own instance notifier; the type check skips any other object.
        /// </summary>
        private static void RaiseProperties(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is TimeEdit)
                (d as TimeEdit).RaiseProperties();
        }

        private static void RaiseLabelsProperties(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is TimeEdit)
                (d as TimeEdit).RaiseLabelsProperties();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers PropertyChanged is null and nothing is raised.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
