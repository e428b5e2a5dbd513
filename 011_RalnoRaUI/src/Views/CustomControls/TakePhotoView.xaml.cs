/*
 * Shows a live camera preview and lets the user freeze, retake or accept a frame. A
 * System.Timers.Timer polls the selected camera every 120 ms and marshals each frame to the UI
 * thread, where it is drawn as a bitmap. Taking a photo stops both the timer and the capture, so
 * the last drawn frame stays on screen; retaking restarts them. Accepting hands the frame's bitmap
 * stream to ImageRequest handlers and sets Result to true. When the window closes, the timer and
 * capture are released and the main window is enabled and fully opaque again.
 */
using DevExpress.Xpf.Editors;
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalnoRa.GC.Core.Utils;
using Timer = System.Timers.Timer;

namespace RalnoRa.UI.Views.CustomControls
{
    /// <summary>
    /// Janela para capturar foto do usuário por webcam.
    /// </summary>
    public partial class TakePhotoView : Window
    {
        /// <summary>
        /// Janela para capturar foto do usuário por camera.
        /// </summary>
        public TakePhotoView()
        {
            // Makes this window modal in appearance: the main window is disabled and dimmed until
            // dXWindow_Closed or acceptPhoto_Click restores it.
            this.Owner = Application.Current.MainWindow;
            Application.Current.MainWindow.IsEnabled = false;
            Application.Current.MainWindow.Opacity = 0.4;

            InitializeComponent();
            this.DataContext = this;
            _listCameras = CamerasSettings.LoadCameras();
            // With exactly one camera, the preview starts right away and the picker is hidden;
            // with several, nothing starts until a camera is chosen in the combo box.
            if (_listCameras.Count == 1)
            {
                SelectCamera = 0;
                InitializeCapture(SelectCamera);
                this.ComboSelectCamera.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Janela para capturar foto do usuário por camera.
        /// </summary>
        public TakePhotoView(string type)
        {
            // Unlike the parameterless constructor, this one leaves the main window's state and
            // owner alone and only grays the background.
            InitializeComponent();
            this.DataContext = this;
            this.dXWindow.Background = Brushes.Gray;
            _listCameras = CamerasSettings.LoadCameras();
            if (_listCameras.Count == 1)
            {
                SelectCamera = 0;
                InitializeCapture(SelectCamera);
                this.ComboSelectCamera.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the given camera index and starts polling; any exception is shown in a message
        /// box, which leaves the preview stopped.
        /// </summary>
        private void InitializeCapture(int camera)
        {
            try
            {
                _capture = new Capture(camera);
                timer = new Timer();
                // 120 ms between polls gives a preview of about eight frames per second.
                timer.Interval = 120;
                timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                timer.Start();
            }
            catch (NullReferenceException excpt)
            {
                MessageBox.Show(excpt.Message);
            }
            catch (Exception excpt)
            {
                MessageBox.Show(excpt.Message);
            }
        }

        /// <summary>
        /// Captured when the instance is created, normally on the UI thread, so frames can be
        /// posted back to it from timer threads.
        /// </summary>
        private SynchronizationContext _context = SynchronizationContext.Current;


        private Capture _capture;

        private bool _captureInProgress;
        private System.Timers.Timer timer;
        private Stream imageTake;

        private List<KeyValuePair<int, string>> _listCameras;

        /// <summary>
        /// Lista de cameras que podem ser carregadas.
        /// </summary>
        public List<KeyValuePair<int, string>> ListCameras
        {
            get { return _listCameras; }
        }

        private int _selectCamera;

        /// <summary>
        /// Câmera que será utilizada.
        /// </summary>
        public int SelectCamera
        {
            get { return _selectCamera; }
            set { _selectCamera = value; }
        }

        private bool _result;

        /// <summary>
        /// Resultado da tela.
        /// </summary>
        public bool Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Runs on a thread-pool thread, as System.Timers.Timer does, so it must not touch UI
        /// elements directly.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            using (Image<Bgr, byte> frame = _capture.RetrieveBgrFrame())
            {
                if (frame != null)
                {
                    // Send is synchronous, so the frame is still alive inside the using block
                    // while the UI thread converts it.
                    _context.Send(o =>
                    {
                        using (var memoro = new MemoryStream())
                        {
                            try
                            {
                                frame.Bitmap.Save(memoro, ImageFormat.Bmp);
                                BitmapImage b = new BitmapImage();
                                b.BeginInit();
                                // The bytes are copied into a new stream because memoro is
                                // disposed at the end of the using block, while the copy remains
                                // the image's StreamSource and is later handed out by
                                // acceptPhoto_Click.
                                b.StreamSource = new MemoryStream(memoro.ToArray());
                                b.EndInit();
                                cameraPhoto.Source = b;
                            }
                            catch
                            {
                            }
                        }
                    }, null);
                }
            }
        }

        /// <summary>
        /// Imagem capturada pela minicamera.
        /// </summary>
        public Stream ImageTake
        {
            get
            {
                return imageTake;
            }
        }

        /// <summary>
        /// Evento que retorna a imagem da camera.
        /// </summary>
        public event EventHandler<EventArgs> ImageRequest;

        /// <summary>
        /// Método para capturar o evento.
        /// </summary>
        /// <param name="image">Fluxo de dados.</param>
        /// <param name="e">Argumento de evento.</param>
        private void OnImageRequest(Stream image, EventArgs e)
        {
            if (this.ImageRequest != null)
                this.ImageRequest(image, e);
        }

        /// <summary>
        /// Stopping the timer before the capture freezes the preview on the last frame drawn, which
        /// becomes the candidate photo.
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
            (dXWindow.Resources["FlashEffect"] as System.Windows.Media.Animation.Storyboard).Begin();
            _capture.Stop();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null)
                timer.Stop();
            if (_capture != null)
            {
                _capture.Stop();
                _capture.Dispose();
            }
            _result = false;
            this.Close();
        }

        private void dXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (timer != null)
                    timer.Stop();
                if (_capture != null)
                {
                    _capture.Stop();
                    _capture.Dispose();
                }
                _result = false;
                Close();
            }
        }

        /// <summary>
        /// Runs for every way of closing, so the window is released here again even after the close
        /// paths have already stopped and disposed the capture.
        /// </summary>
        private void dXWindow_Closed(object sender, EventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
            }
            if (_capture != null)
                _capture.Dispose();
            Application.Current.MainWindow.IsEnabled = true;
            Application.Current.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Reverses buttonTakePhoto_Click: buttons go back and polling of the same capture object
        /// resumes.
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
            Application.Current.MainWindow.Opacity = 1;
            // The photo is the BMP-encoded stream of the frame currently shown, built in
            // Timer_Elapsed.
            imageTake = (cameraPhoto.Source as BitmapImage).StreamSource;
            _capture.Dispose();
            _result = true;

            // The stream is passed as the event's sender, so handlers must read it from there;
            // this method does not close the window.
            OnImageRequest(ImageTake, new EventArgs());
        }

        /// <summary>
        /// Tears down the current timer and capture only when both exist, then opens the camera now
        /// held in SelectCamera.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, EditValueChangedEventArgs e)
        {
            if ((timer != null) && (_capture != null))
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
