/*
 * Shows a live webcam feed and lets the user capture one still image. The cameras come from
 * CamerasSettings; with exactly one camera, capture starts at once and the selector is hidden,
 * otherwise it starts when a camera is chosen. A 120 ms timer pulls frames on a pool thread and
 * sends each one to the UI context to become the displayed BitmapImage. Taking a photo freezes the
 * last frame, removing it resumes the feed, and accepting it passes the frame's stream to
 * ImageRequest handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Emgu.CV;

namespace RalnoRa.GC.Views
{
    using System.Timers;
    using System.IO;
    using System.Threading;
    using RalnoRa.GC.Core.Utils;
    using Emgu.CV.Structure;
    using RalnoRa.Utils;

    /// <summary>
    /// Interaction logic for TakePhotoView.xaml
    /// </summary>
    public partial class TakePhotoView : Window
    {
        private Emgu.CV.Capture _capture;
        private bool _captureInProgress;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so frames must be sent back
        /// through _context.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Filled on accept with the StreamSource of the displayed bitmap.
        /// </summary>
        private Stream imageTake;
        /// <summary>
        /// Index and name pairs; SelectCamera is passed as the device index to Capture.
        /// </summary>
        private List<KeyValuePair<int, string>> _listCameras;
        private int _selectCamera;
        private bool _result = false;
        public event EventHandler<EventArgs> ImageRequest;
        /// <summary>
        /// Captured when the window is constructed, so frames are sent to the UI thread that
        /// created it.
        /// </summary>
        private SynchronizationContext _context = SynchronizationContext.Current;

        public TakePhotoView()
        {
            // Greys out and disables the main window while this one is open; Closed and accept
            // restore it.
            Owner = Application.Current.MainWindow;
            Application.Current.MainWindow.IsEnabled = false;
            Application.Current.MainWindow.Opacity = 0.4;
            InitializeComponent();
            this.DataContext = this;
            // Exceptions while loading cameras or starting capture are swallowed here, and the
            // window still opens.
            try
            {
                _listCameras = CamerasSettings.LoadCameras();
                // Only a single camera is auto-selected; with none or several, the user picks one
                // in the combo box.
                if (_listCameras.Count == 1)
                {
                    SelectCamera = 0;
                    InitializeCapture(SelectCamera);
                    ComboSelectCamera.Visibility = Visibility.Collapsed;

                }
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Unlike the other constructor, this one does not set Owner or disable the main window,
        /// uses a gray background and has no try block.
        /// </summary>
        public TakePhotoView(string type)
        {
            InitializeComponent();
            this.DataContext = this;
            dXWindow.Background = Brushes.Gray;
            _listCameras = CamerasSettings.LoadCameras();
            if (_listCameras.Count == 1)
            {
                SelectCamera = 0;
                InitializeCapture(SelectCamera);
                ComboSelectCamera.Visibility = Visibility.Collapsed;

            }
        }

        ~TakePhotoView()
        {
        }

        /// <summary>
        /// Each call creates a new Capture and a new timer; the selection handler disposes the old
        /// pair first. On failure the error is shown, and the fields may stay null, which the
        /// button handlers check.
        /// </summary>
        private void InitializeCapture(int camera)
        {
            try
            {
                _capture = new Emgu.CV.Capture(camera);
                timer = new System.Timers.Timer();
                timer.Interval = 120;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }
            catch (System.NullReferenceException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public List<KeyValuePair<int, string>> ListCameras
        {
            get { return _listCameras; }
        }

        public int SelectCamera
        {
            get { return _selectCamera; }
            set { _selectCamera = value; }
        }

        public bool Result
        {
            get { return _result; }
        }

        #region Timer

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The frame is disposed only after Send returns, and Send blocks until the UI
                // thread has finished encoding it.
                using (Image<Bgr, byte> frame = _capture.RetrieveBgrFrame())
                {
                    if (frame != null)
                    {
                        _context.Send(o =>
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                try
                                {
                                    frame.Bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                                    BitmapImage _button = new BitmapImage();
                                    _button.BeginInit();
                                    // The bytes are copied into a new stream because the outer one
                                    // is disposed when its using block ends; the BitmapImage keeps
                                    // this copy as the StreamSource that accept reads later.
                                    _button.StreamSource = new MemoryStream(stream.ToArray());
                                    _button.EndInit();
                                    cameraPhoto.Source = _button;
                                }
                                catch { }
                            }
                        }, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageBox.Show(ex.Message);
            }
        }

        public Stream ImageTake
        {
            get { return imageTake; }
        }

        private void OnImageRequest(Stream image, EventArgs e)
        {
            // The image stream is passed as the sender argument.
            if (ImageRequest != null)
                ImageRequest.Invoke(image, e);
        }

        #endregion Timer

        #region Button

        /// <summary>
        /// Stopping the timer leaves the last shown frame on screen as the photo, while the flash
        /// storyboard plays and the accept and remove buttons appear.
        /// </summary>
        private void buttonTakePhoto_Click(object sender, RoutedEventArgs e)
        {
            if (timer == null || _capture == null)
                return;
            acceptPhoto.Visibility = Visibility.Visible;
            removePhoto.Visibility = Visibility.Visible;
            buttonTakePhoto.Visibility = Visibility.Hidden;
            timer.Stop();
            flash.Visibility = Visibility.Visible;
            (dXWindow.Resources["FlashEffect"] as Storyboard).Begin();
            _capture.Stop();
        }

        /// <summary>
        /// Stops and disposes capture, marks the result as not accepted, then closes.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            if (_capture != null)
            {
                _capture.Stop();
                _capture.Dispose();
            }
            _result = false;
            this.Close();
        }
        #endregion

        /// <summary>
        /// Escape does the same as the close button.
        /// </summary>
        private void dXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (timer != null)
                {
                    timer.Stop();
                }
                if (_capture != null)
                {
                    _capture.Stop();
                    _capture.Dispose();
                }
                _result = false;
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every close path and re-enables and restores the main window.
        /// </summary>
        private void dXWindow_Closed(object sender, EventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            if (_capture != null)
            {
                _capture.Dispose();
            }
            Application.Current.MainWindow.IsEnabled = true;
            Application.Current.MainWindow.Opacity = 1.0;
        }

        /// <summary>
        /// Discards the frozen frame by restarting capture and the frame timer.
        /// </summary>
        private void removePhoto_Click(object sender, RoutedEventArgs e)
        {
            acceptPhoto.Visibility = Visibility.Hidden;
            removePhoto.Visibility = Visibility.Hidden;
            buttonTakePhoto.Visibility = Visibility.Visible;
            _capture.Start();
            timer.Start();
        }

        private void acceptPhoto_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.IsEnabled = true;
            Application.Current.MainWindow.Opacity = 1.0;
            // Takes the stream of the currently displayed frame; the window is not closed here.
            imageTake = (cameraPhoto.Source as BitmapImage).StreamSource;
            _capture.Dispose();
            _result = true;
            OnImageRequest(ImageTake, new EventArgs());
        }

        private void ComboBox_SelectionChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Releases the current camera and timer before opening the device at SelectCamera's
            // current value.
            if (timer != null && _capture != null)
            {
                timer.Stop();
                timer.Close();
                _capture.Stop();
                _capture.Dispose();
            }
            InitializeCapture(SelectCamera);
        }
    }
}
