/*
 * Lets the user choose a time of day on round DevExpress gauges: two hour dials and one minute
 * dial. Each dial gets clickable number labels, each with a transparent circle that lights up
 * under the mouse. Hour and Minute are dependency properties; their setters also raise
 * PropertyChanged for themselves and for the needle values derived from them. The hour dial is
 * shown first, and the first hour picked switches the view to the minute dial; ShowHour and
 * ShowMinute switch between the two by hand.
 */
using DevExpress.Xpf.Gauges;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace RalnoRa.UI.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para TimeControl.xaml
    /// </summary>
    public partial class TimeControl : UserControl, INotifyPropertyChanged
    {
        #region Initialize

        public TimeControl()
        {
            // Set before InitializeComponent so the XAML bindings resolve against the control
            // itself.
            this.DataContext = this;
            InitializeComponent();
            // Must run after InitializeComponent, which creates the named scales. These calls give
            // labels 0–11, 12–23 and minutes 0, 5, … 55 (twelve labels).
            CreateCustomLabels(ScaleOne, 0, 12, 1);
            CreateCustomLabels(ScaleTwo, 12, 24, 1);
            CreateCustomLabels(ScaleThree, 0, 60, 5);
            // The dial visibility is set on Loaded, after the named parts exist and are laid out.
            this.Loaded += new RoutedEventHandler(TimeControl_Loaded);
            ShowTime.Loaded += new RoutedEventHandler(ShowTime_Loaded);
        }

        void TimeControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetHourVisible(true);
            SetMinuteVisible(false);
        }

        void ShowTime_Loaded(object sender, RoutedEventArgs e)
        {
            // The shadow is kept 20 units wider than the displayed time, e.g. 80 wide gives 100.
            ShowTimeShadow.Width = ShowTime.ActualWidth + 20;
        }

        /// <summary>
        /// ARGB colors: fully transparent, and gray or white at alpha 0x4C (about 30 % opacity) for
        /// hover and press feedback.
        /// </summary>
        SolidColorBrush _transparent = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00000000"));
        SolidColorBrush _gray = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4C7C7C7C"));
        SolidColorBrush _white = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4CFFFFFF"));

        /// <summary>
        /// Adds one label per value from start up to but not including end, stepping by step; each
        /// label sits at the scale's own label offset.
        /// </summary>
        void CreateCustomLabels(ArcScale scale, int start, int end, int step)
        {
            for (int index = start; index < end; index = index + step)
            {
                Ellipse circle = new Ellipse() { Width = 25, Height = 25, Fill = _transparent, VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                circle.MouseEnter += new MouseEventHandler(el_MouseEnter);
                circle.MouseLeave += new MouseEventHandler(el_MouseLeave);
                circle.MouseDown += new MouseButtonEventHandler(el_MouseDown);
                circle.MouseUp += new MouseButtonEventHandler(el_MouseUp);

                Grid content = new Grid();
                content.Children.Add(new TextBlock()
                {
                    Text = index.ToString(),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center, 
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                });
                // The circle is added after the text, so it is drawn on top and receives the mouse
                // events for the whole label.
                content.Children.Add(circle);

                var label = new ScaleCustomLabel() { RenderTransformOrigin = new Point(0.5, 0.5) };
                label.Value = index;
                label.Offset = scale.LabelOptions.Offset;
                label.Content = content;

                // Only labels made with step 1, the hour labels, get a click handler here; minute
                // labels get none from this method.
                if (step == 1)
                    label.MouseDown += new MouseButtonEventHandler(SetHour);
                scale.CustomLabels.Add(label);
            }
        }

        #endregion


        #region DependencyProperties

        public static DependencyProperty HourProperty = DependencyProperty.Register(
            "Hour", typeof(int), typeof(TimeControl));

        /// <summary>
        /// Representa a hora atributa ao componente.
        /// </summary>
        public int Hour
        {
            get
            {
                return (int)GetValue(HourProperty);
            }
            set
            {
                // Only assignments through this CLR setter raise the change events; WPF bindings
                // write the dependency property directly.
                SetValue(HourProperty, value);
                RaisePropertyChanged("Hour");
                RaisePropertyChanged("NeedleHour");
            }
        }

        /// <summary>
        /// Maps the 24-hour value onto the 12-position needle: 15 gives 3, 12 gives 0, and 0 to 11
        /// pass through.
        /// </summary>
        public int NeedleHour
        {
            get
            {
                int value = (int)GetValue(HourProperty);
                if ((value >= 12))
                    return value - 12;
                return value;
            }
        }

        public static DependencyProperty MinuteProperty = DependencyProperty.Register(
            "Minute", typeof(int), typeof(TimeControl));

        /// <summary>
        /// Representa os minutos atributos ao componente.
        /// </summary>
        public int Minute
        {
            get
            {
                return (int)GetValue(MinuteProperty);
            }
            set
            {
                SetValue(MinuteProperty, value);
                RaisePropertyChanged("Minute");
                RaisePropertyChanged("NeedleMinute");
            }
        }

        public int NeedleMinute
        {
            get
            {
                return Minute;
            }
            set
            {
                // Out-of-range minutes become 0 instead of being rejected, e.g. 75 or -1 gives 0;
                // Minute itself does no such check.
                if (value > 59 || value < 0)
                {
                    Minute = 0;
                    return;
                }
                Minute = value;
            }
        }

        #endregion


        /// <summary>
        /// Define um horário para ser mostrada.
        /// </summary>
        /// <param name="time">O horário que será mostrado, é feita a atribuição apenas de hora e minutos.</param>
        public void SetTime(DateTime time)
        {
            Hour = time.Hour;
            Minute = time.Minute;
        }

        void SetHour(object sender, MouseButtonEventArgs e)
        {
            if (sender == null) return;
            if (sender is ScaleCustomLabel)
            {
                var data = sender as ScaleCustomLabel;
                int hour;
                // The label value was set from an integer index, so its text parses back to that
                // whole number.
                if (int.TryParse(data.Value.ToString(), out hour))
                {
                    this.Hour = hour;

                    // Only the first hour pick moves on to the minute dial; later picks leave the
                    // hour dial showing.
                    if (_hourFirstSet)
                    {
                        _hourFirstSet = false;
                        SetHourVisible(false);
                        SetMinuteVisible(true);
                    }
                }
            }
        }

        void SetMinute(object sender, MouseButtonEventArgs e)
        {
            if (sender == null) return;
            if (sender is ScaleCustomLabel)
            {
                var data = sender as ScaleCustomLabel;
                int minute;
                if (int.TryParse(data.Value.ToString(), out minute))
                    this.Minute = minute;
            }
        }

        #region Switch Style

        /// <summary>
        /// Cleared by the first hour chosen in SetHour and never set again.
        /// </summary>
        bool _hourFirstSet = true;

        private void ShowHour_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetHourVisible(true);
            SetMinuteVisible(false);
        }

        private void ShowMinute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetHourVisible(false);
            SetMinuteVisible(true);
        }

        #endregion

        #region Effects

        private void el_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Ellipse).Fill = _gray;
        }

        private void el_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Ellipse).Fill = _transparent;
        }

        /// <summary>
        /// Back to gray rather than transparent, because the pointer is still over the circle after
        /// the button is released.
        /// </summary>
        private void el_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as Ellipse).Fill = _gray;
        }

        private void el_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Ellipse).Fill = _white;
        }

        #endregion

        #region Visibility

        private void SetHourVisible(bool vis)
        {
            if (vis)
            {
                show_hours.Visibility = System.Windows.Visibility.Visible;
                ShowHour.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                // Hidden rather than Collapsed, so the dial keeps its layout space while the other
                // one is shown.
                show_hours.Visibility = System.Windows.Visibility.Hidden;
                ShowHour.FontWeight = FontWeights.Normal;
            }
        }

        private void SetMinuteVisible(bool vis)
        {
            if (vis)
            {
                show_minutes.Visibility = System.Windows.Visibility.Visible;
                ShowMinute.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                show_minutes.Visibility = System.Windows.Visibility.Hidden;
                ShowMinute.FontWeight = FontWeights.Normal;
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so callers can raise change events for derived properties; with no subscribers
        /// nothing is raised.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
