/*
 * A clock-face time picker on DevExpress arc scales. Two scales label hours 0–11 and 12–23, and a
 * third labels minutes in steps of five. Each label holds its number and a transparent ellipse
 * that shades on hover and press. Clicking an hour label sets Hour, and on the first pick only it
 * switches from the hour panel to the minute panel; the ShowHour and ShowMinute headers switch
 * panels by hand. The Hour and Minute setters also raise PropertyChanged for NeedleHour and
 * NeedleMinute, so bindings to these derived values refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DevExpress.Xpf.Gauges;
using System.ComponentModel;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Логика взаимодействия для TimeControl.xaml
    /// </summary>
    public partial class TimeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays true until the first hour click; later hour clicks leave the current panel shown.
        /// </summary>
        private bool _hourFirstSet = true;

        /// <summary>
        /// ARGB colours: fully transparent, then translucent gray and translucent white for hover
        /// and press feedback.
        /// </summary>
        SolidColorBrush _transparent = (SolidColorBrush)new BrushConverter().ConvertFromString("#00000000");
        SolidColorBrush _gray = (SolidColorBrush)new BrushConverter().ConvertFromString("#4C7C7C7C");
        SolidColorBrush _white = (SolidColorBrush)new BrushConverter().ConvertFromString("#4CFFFFFF");


        /// <summary>
        /// Registered with no metadata, so Hour and Minute start at 0.
        /// </summary>
        public static DependencyProperty HourProperty =
            DependencyProperty.Register("Hour", typeof(int), typeof(TimeControl));

        public static DependencyProperty MinuteProperty =
            DependencyProperty.Register("Minute", typeof(int), typeof(TimeControl));

        public TimeControl()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control.
            DataContext = this;
            InitializeComponent();

            CreateCustomLabels(this.ScaleOne, 0, 12, 1);
            CreateCustomLabels(this.ScaleTwo, 12, 24, 1);
            // The end is exclusive: minutes get 0, 5, … 55, which is 12 labels.
            CreateCustomLabels(this.ScaleThree, 0, 60, 5);

            // The hour panel is chosen on Loaded, after the XAML parts exist.
            this.Loaded += TimeControl_Loaded;
            ShowTime.Loaded += ShowTime_Loaded;
        }

        void TimeControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetHourVisible(true);
            SetMinuteVisible(false);
        }

        void ShowTime_Loaded(object sender, RoutedEventArgs e)
        {
            // Waits for Loaded, when ActualWidth is measured; the shadow is 20 wider than the
            // text.
            ShowTimeShadow.Width = ShowTime.ActualWidth + 20;
        }

        /// <summary>
        /// Adds a label for each value from start up to, but not including, end. Each label copies
        /// the scale's label offset, and its ellipse is added after the text so that it lies on top
        /// and takes the mouse events.
        /// </summary>
        void CreateCustomLabels(ArcScale scale, int start, int end, int step)
        {
            for (int i = start; i < end; i += step)
            {
                Ellipse el = new Ellipse()
                {
                    Width = 25,
                    Height = 25,
                    Fill = _transparent,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                el.MouseEnter += el_MouseEnter;
                el.MouseLeave += el_MouseLeave;
                el.MouseDown += el_MouseDown;
                el.MouseUp += el_MouseUp;
                Grid grid = new Grid();
                grid.Children.Add(new TextBlock()
                {
                    Text = i.ToString(),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                grid.Children.Add(el);
                ScaleCustomLabel label = new ScaleCustomLabel() { RenderTransformOrigin = new Point(0.5, 0.5) };
                label.Value = i;
                label.Offset = scale.LabelOptions.Offset;
                label.Content = grid;
                // Only the step-1 hour scales get SetHour; minute labels get no click handler
                // here.
                if (step == 1)
                    label.MouseDown += SetHour;

                scale.CustomLabels.Add(label);
            }
        }

        public int Hour
        {
            get => (int)GetValue(HourProperty);
            set
            {
                SetValue(HourProperty, value);
                RaisePropertyChanged("Hour");
                RaisePropertyChanged("NeedleHour");
            }
        }

        /// <summary>
        /// Maps 24-hour to dial position: 15 becomes 3, and 0 to 11 stay as they are.
        /// </summary>
        public int NeedleHour
        {
            get
            {
                int hour = (int)GetValue(HourProperty);
                if (hour >= 12)
                    return hour - 12;
                else
                    return hour;
            }
        }

        public int Minute
        {
            get => (int)GetValue(MinuteProperty);
            set
            {
                SetValue(MinuteProperty, value);
                RaisePropertyChanged("Minute");
                RaisePropertyChanged("NeedleMinute");
            }
        }

        /// <summary>
        /// An out-of-range write becomes 0: 75 and -1 both set Minute to 0.
        /// </summary>
        public int NeedleMinute { 
            get
            {
                return Minute;
            }
            set
            {
                if (value > 59 || value < 0)
                    Minute = 0;
                else
                    Minute = value;
            }
        }

        /// <summary>
        /// Uses the setters so that both the plain and the needle notifications fire; seconds are
        /// dropped.
        /// </summary>
        public void SetTime(DateTime time)
        {
            Hour = time.Hour;
            Minute = time.Minute;
        }

        void SetHour(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                if (sender is ScaleCustomLabel)
                {
                    int hour;
                    // The label value is read as an object and parsed from its text;
                    // CreateCustomLabels sets whole numbers.
                    if (int.TryParse(((ScaleCustomLabel)(sender)).Value.ToString(), out hour))
                    {
                        this.Hour = hour;
                        if (_hourFirstSet)
                        {
                            _hourFirstSet = false;
                            SetHourVisible(false);
                            SetMinuteVisible(true);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Same parsing as SetHour, but the shown panel is not changed.
        /// </summary>
        void SetMinute(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                if (sender is ScaleCustomLabel)
                {
                    int minute;
                    if (int.TryParse(((ScaleCustomLabel)(sender)).Value.ToString(), out minute))
                    {
                        this.Minute = minute;
                    }
                }
            }
        }

        void ShowHour_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetHourVisible(true);
            SetMinuteVisible(false);
        }

        void ShowMinute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetHourVisible(false);
            SetMinuteVisible(true);
        }

        void el_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Ellipse)sender).Fill = _gray;
        }
        void el_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Ellipse)sender).Fill = _transparent;
        }
        void el_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((Ellipse)sender).Fill = _gray;
        }
        void el_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((Ellipse)sender).Fill = _white;
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the panel keeps its layout space while invisible.
        /// </summary>
        void SetHourVisible(bool vis)
        {
            if (vis)
            {
                show_hours.Visibility = System.Windows.Visibility.Visible;
                ShowHour.FontWeight = FontWeights.SemiBold;
            }
            else
            {
                show_hours.Visibility = System.Windows.Visibility.Hidden;
                ShowHour.FontWeight = FontWeights.Normal;
            }
        }

        void SetMinuteVisible(bool vis)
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

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
