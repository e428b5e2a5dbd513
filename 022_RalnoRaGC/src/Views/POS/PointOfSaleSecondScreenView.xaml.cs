/*
 * A WPF window shows the point-of-sale customer display on one monitor. It sizes itself to that
 * monitor's pixel bounds scaled by the system DPI, then passes the list height and image frame
 * size derived from the result to SecondScreenViewModel. Events from the view model,
 * PointOfSaleViewModel and SalesDocumentManager drive media rotation, closing, shrinking of the
 * total's font, detail refreshes and a DispatcherTimer that periodically asks the view model to
 * adjust the media frame. After each detail refresh and when the list loads, quantity cells are
 * reformatted to the configured decimal places. The Closed handler removes every subscription made
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace RalnoRa.GC.Views.POS
{
    public partial class PointOfSaleSecondScreenView : Window
    {
        private readonly SecondScreenViewModel _viewModel;
        /// <summary>
        /// Created lazily by InitFullScreenApplyIntervalTimer, so it stays null until
        /// StartFullScreenApplyIntervalTimer runs with PauseActive set; every user checks for null
        /// or creates it first.
        /// </summary>
        DispatcherTimer _timer;

        /// <summary>
        /// The order matters: InitializeComponent must create DetailsListView before
        /// AttachAutoScroll hooks its items, and the layout sets Width and Height before the Loaded
        /// handler reads them.
        /// </summary>
        public PointOfSaleSecondScreenView(SecondScreenViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            AttachAutoScroll();

            _viewModel.LoadAllMedia();
            
            ConfigureResponsiveLayoutForSecondScreen();

            this.Loaded += PointOfSaleSecondScreenView_Loaded;
            this.Closed += PointOfSaleSecondScreenView_Closed;
            this.DataContext = _viewModel;
            _viewModel.PlayNextMediaRequest += PlayNextMediaRequest;
            _viewModel.ResetLeftPanelMarginRequest += ResetLeftPanelMarginResquest;
            PointOfSaleViewModel.CloseSecondScreenViewRequest += CloseViewRequest;
            _viewModel.FontResizeRequest += OnTotalFontResizeRequest;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            SalesDocumentManager.SecondScreenDetailsAndTotalsRequest += SecondScreenDetailsAndTotalsRequest;
            _viewModel.StopFullScreenApplyIntervalTimerRequest += StopFullScreenApplyIntervalTimerRequest;
        }

        /// <summary>
        /// Detaches the same view model and static handlers as the Closed handler, except
        /// DisplaySettingsChanged and the timer, and does nothing when no view model was assigned.
        /// </summary>
        ~PointOfSaleSecondScreenView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.PlayNextMediaRequest -= PlayNextMediaRequest;
            _viewModel.ResetLeftPanelMarginRequest -= ResetLeftPanelMarginResquest;
            _viewModel.FontResizeRequest -= OnTotalFontResizeRequest;
            PointOfSaleViewModel.CloseSecondScreenViewRequest -= CloseViewRequest;
            SalesDocumentManager.SecondScreenDetailsAndTotalsRequest -= SecondScreenDetailsAndTotalsRequest;
            _viewModel.StopFullScreenApplyIntervalTimerRequest -= StopFullScreenApplyIntervalTimerRequest;

        }

        public SecondScreenViewModel ViewModel { get { return _viewModel; } }
        /// <summary>
        /// Runs in Loaded because ActualWidth is only known after layout; the fractional width is
        /// truncated to an int.
        /// </summary>
        private void PointOfSaleSecondScreenView_Loaded(object sender, RoutedEventArgs e)
        {
            var tmpRightStackPanelWidth = (int)RightStackPanel.ActualWidth;
            _viewModel.InitializeSecondScreenDimensions(Width, Height, tmpRightStackPanelWidth);
        }


        //This events is triggered when the media playback has ended
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Goes through DataContext rather than _viewModel, so nothing happens if DataContext
            // holds another type.
            if (this.DataContext is SecondScreenViewModel vm)
            {
                //Play the next available media in order to continue with the rotation 
                vm.PlayNextMedia();
            }
        }

        public void ResetLeftPanelMarginResquest(object sender, EventArgs e)
        {
            // Invoke blocks the raising thread until the timer has been restarted on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ResetFullScreenApplyIntervalTimer();
            });
        }



        public void PlayNextMediaRequest(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {

                _viewModel.PlayNextMedia();

            });
        }
        /// <summary>
        /// Close raises Closed, whose handler removes the subscriptions, including this one.
        /// </summary>
        private void CloseViewRequest(object sender, EventArgs e)
        {
            this.Close();
        }

        private void PointOfSaleSecondScreenView_Closed(object sender, EventArgs e)
        {
            _viewModel.PlayNextMediaRequest -= PlayNextMediaRequest;
            _viewModel.ResetLeftPanelMarginRequest -= ResetLeftPanelMarginResquest;
            _viewModel.FontResizeRequest -= OnTotalFontResizeRequest;
            _viewModel.StopFullScreenApplyIntervalTimerRequest -= StopFullScreenApplyIntervalTimerRequest;
            PointOfSaleViewModel.CloseSecondScreenViewRequest -= CloseViewRequest;
            SalesDocumentManager.SecondScreenDetailsAndTotalsRequest -= SecondScreenDetailsAndTotalsRequest;
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            // The timer exists only if it was ever started, so the null check covers windows whose
            // pause feature never ran.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerTick;
            }
        }

        private void ConfigureResponsiveLayoutForSecondScreen()
        {
            try
            {
                var secondScreenConfig = _viewModel.SecondScreenConfig;

                if (secondScreenConfig == null)
                    return;

                // An index beyond the connected monitors falls back to the first entry of
                // AllScreens and is written back into the config. For example, Screen 2 with two
                // monitors becomes 0.
                if (System.Windows.Forms.Screen.AllScreens.Length <= secondScreenConfig.Screen)
                {
                    secondScreenConfig.Screen = 0;
                }

                var secondScreen = System.Windows.Forms.Screen.AllScreens[secondScreenConfig.Screen];

                if (secondScreen == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41638), RalnoRa.Utils.Localization.Language.Translate(47225));
                    return;
                }

                var dpiX = 96.0f; // Default DPI
                var dpiY = 96.0f; // Default DPI

                // DPI comes from the desktop window handle (IntPtr.Zero), not from the target
                // monitor; the 96 defaults stay only when DeviceName is null.
                if (secondScreen.DeviceName != null)
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        dpiX = graphics.DpiX;
                        dpiY = graphics.DpiY;
                    }
                }

                // At 144 DPI the factor is 1.5, so a monitor 1920 pixels wide at Left 1920 gives
                // Width 1280 and Left 1280 in WPF units.
                var adjustXFactor = dpiX / 96.0; // Scale factor for horizontal resolution
                var adjustYFactor = dpiY / 96.0; // Scale factor for vertical resolution
              
                // Manual startup location is required for Left and Top to take effect; no border
                // and no resizing let the window cover the monitor exactly.
                WindowStartupLocation = WindowStartupLocation.Manual;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Normal;
                ResizeMode = ResizeMode.NoResize;
                
                Left = secondScreen.Bounds.Left / adjustXFactor;
                Top = secondScreen.Bounds.Top / adjustYFactor;
                Width = secondScreen.Bounds.Width / adjustXFactor;
                Height = secondScreen.Bounds.Height / adjustYFactor;
                // Both sizing helpers read the Height and Width just assigned, so they must run
                // after them.
                AdjustListView();
                SetImageFrameSize();

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Subtracts the fixed header, summary and total grid heights plus a 75 unit margin from
        /// the window height. For example, 1080 − 40 − 200 − 100 − 75 gives a list height of 665. A
        /// grid that is not present counts as 0.
        /// </summary>
        private void AdjustListView()
        {
            var totalHghtScrn = (int)Height;
            var gridHeaderHeight = GridListViewHeader != null ? (int)GridListViewHeader.Height : 0;
            var gridSummerTableHeight = griSummerTable != null ? (int)griSummerTable.Height : 0;
            var gridTotalHeight = gridTotal != null ? (int)gridTotal.Height : 0;

            int totalMargen = 75;
            int heightListView = totalHghtScrn - gridHeaderHeight - gridSummerTableHeight - gridTotalHeight - totalMargen;
            _viewModel.HeightListView = heightListView;
        }


        /// <summary>
        /// Reruns the whole placement, so a monitor removed while running moves the display back to
        /// screen 0.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            ConfigureResponsiveLayoutForSecondScreen();
        }

        /// <summary>
        /// Half of each window dimension, truncated. For example, a 1280×720 window gives a 640×360
        /// frame.
        /// </summary>
        public void SetImageFrameSize()
        {
            _viewModel.ImageFrameHeight = (int)(this.Height * 0.5);
            _viewModel.ImageFrameWidth = (int)(this.Width * 0.5);
        }

        /// <summary>
        /// Only requests raised by a SecondScreenViewModel are handled; the space available to the
        /// amount is the actual width of column 1 of gridTotal.
        /// </summary>
        private void OnTotalFontResizeRequest(object sender, string totalAmount)
        {
            if (!(sender is SecondScreenViewModel viewModel))
                return;

            double maxWidth = gridTotal.ColumnDefinitions[1].ActualWidth;

            UpdateTotalFontSizeToFit(totalAmount, maxWidth);
        }
        /// <summary>
        /// Measures the text in bold Arial and lowers the size one point at a time until it fits or
        /// reaches 10. It starts from the current TotalFontSize, so it never grows the font; a
        /// short amount after a long one keeps the smaller size.
        /// </summary>
        private void UpdateTotalFontSizeToFit(string text, double maxWidth)
        {
            int fontSize = _viewModel.TotalFontSize;

            var typeface = new Typeface(
                        new FontFamily("Arial"),
                        FontStyles.Normal,
                        FontWeights.Bold,
                        FontStretches.Normal);

            var fontColor = ConvertUshortArrayToBrush(_viewModel.SecondScreenConfig.FontColor);

            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                fontColor,                
                VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip);

            while (formattedText.Width > maxWidth && fontSize > 10)
            {
                fontSize--;
                formattedText.SetFontSize(fontSize);
            }

            _viewModel.TotalFontSize = fontSize;
        }
        /// <summary>
        /// Config colors are stored R, G, B, A, while FromArgb takes alpha first. For example,
        /// {255, 0, 0, 128} becomes half-transparent red. Arrays shorter than four entries give
        /// black.
        /// </summary>
        private SolidColorBrush ConvertUshortArrayToBrush(ushort[] colorData)
        {
            if (colorData == null || colorData.Length < 4)
            {
                return Brushes.Black;  // Default color when the data is not well formed
            }
            return new SolidColorBrush(Color.FromArgb(
                (byte)colorData[3], // Alpha
                (byte)colorData[0], // Red
                (byte)colorData[1], // Green
                (byte)colorData[2]  // Blue
            ));
        }

        private void InitFullScreenApplyIntervalTimer()
        {
            // Timeout, or 5 seconds when the config or view model is missing, is only the initial
            // interval; StartFullScreenApplyIntervalTimer replaces it with PauseTime.
            var time = _viewModel?.SecondScreenConfig?.Timeout ?? 5;
            // Bound to this window's dispatcher, so Tick already runs on the UI thread.
            _timer = new DispatcherTimer(
                DispatcherPriority.Normal,
                this.Dispatcher
                )
            {
                Interval = TimeSpan.FromSeconds(time) // Set interval to X seconds
            };
            _timer.Tick += OnTimerTick;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _viewModel.AdjustMediaFrameSize();

            });
        }

        /// <summary>
        /// Stops without discarding the timer, so a later start reuses the same instance and Tick
        /// handler.
        /// </summary>
        public void StopFullScreenApplyIntervalTimerRequest(object sender, EventArgs e)
        {
            if (_timer != null && _timer.IsEnabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Does nothing unless PauseActive is set. Stopping before starting restarts the countdown
        /// from the full interval. With PauseTime 10, AdjustMediaFrameSize runs 10 seconds after
        /// the last reset and then every 10 seconds until stopped.
        /// </summary>
        public void StartFullScreenApplyIntervalTimer()
        {
            if (!_viewModel.SecondScreenConfig.PauseActive)
            {
                return;
            }

            if (_timer == null)
            {
                InitFullScreenApplyIntervalTimer();
            }

            _timer.Interval = TimeSpan.FromSeconds(_viewModel.SecondScreenConfig.PauseTime);

            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        public void ResetFullScreenApplyIntervalTimer()
        {
            StartFullScreenApplyIntervalTimer();
        }

        /// <summary>
        /// The view model refreshes on the raising thread, while formatting is queued at Loaded
        /// priority so it runs after the list has generated its item containers.
        /// </summary>
        public void SecondScreenDetailsAndTotalsRequest(object sender, RetailSecondScreenEventArgs e)
        {
            _viewModel.RefreshSecondScreenDetailsAndTotals(e.CurrentDocument);


            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FormatQuantities();
            }), DispatcherPriority.Loaded);
        }

        private void AttachAutoScroll()
        {
            // After any change to the items, scrolls to the last one so the newest sale line stays
            // visible; an empty list is skipped.
            if (DetailsListView.Items is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += (s, e) =>
                {
                    if (DetailsListView.Items.Count > 0)
                        DetailsListView.ScrollIntoView(DetailsListView.Items[DetailsListView.Items.Count - 1]);

                };
            }
        }

        /// <summary>
        /// Deferred like the refresh path, because containers do not yet exist when this event
        /// fires.
        /// </summary>
        private void DetailsListView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FormatQuantities();
            }), DispatcherPriority.Loaded);
        }

        
        /// <summary>
        /// Only items that already have a generated container are formatted; items without one are
        /// skipped. Quantity is read by reflection, so any item type with a decimal Quantity
        /// property works. With DefaultDecimalPlaces 2, a quantity of 1.5 shows as "1.50" in an
        /// en-US culture.
        /// </summary>
        private void FormatQuantities()
        {
            if (DetailsListView.ItemsSource == null)
                return;

            var viewModel = DataContext as SecondScreenViewModel;
            if (viewModel == null)
                return;

            foreach (var item in DetailsListView.Items)
            {
                if (DetailsListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
                {
                    var quantityTextBlock = FindVisualChild<TextBlock>(listViewItem)
                                            ?.FirstOrDefault(tb => tb.Name == "QuantityTextBlock");

                    if (quantityTextBlock != null)
                    {
                        var quantityProperty = item.GetType().GetProperty("Quantity");
                        if (quantityProperty != null)
                        {
                            var quantityValue = quantityProperty.GetValue(item);
                            if (quantityValue is decimal quantity)
                            {
                                quantityTextBlock.Text = quantity.ToString("N" + viewModel.DefaultDecimalPlaces.ToString(), CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first and lazily, yielding each match before its own
        /// descendants, so FirstOrDefault stops at the first TextBlock found.
        /// </summary>
        private static IEnumerable<T> FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t)
                {
                    yield return t;
                }
                foreach (T childOfChild in FindVisualChild<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

    }
}
