/*
 * Shows a single image from a stream in a window where the user can zoom it with a slider, save it
 * as JPEG, BMP or PNG, or print it. Both constructors pick an owner window, disable the main
 * window and dim it to 40% opacity, then decode the stream into a BitmapImage whose size sets the
 * slider range. The close button, the Escape key and the Closed event each re-enable the main
 * window and restore its opacity. Saving converts the decoded image to a System.Drawing.Bitmap
 * through an in-memory BMP encoding.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PictureViewer.xaml
    /// </summary>
    public partial class PictureViewer : Window
    {
        Stream _picture;
        System.Drawing.Bitmap _bitmap;
        private double _picWidth;
        private double _picHeight;
        private BitmapImage image;

        public double PictureWidth
        {
            get { return _picWidth; }
            set { _picWidth = value; }
        }

        public double PictureHeight
        {
            get { return _picHeight; }
            set { _picHeight = value; }
        }

        public PictureViewer(Guid pictureId)
        {
            // The owner is resolved first, then the main window is disabled and dimmed so the
            // viewer behaves like a modal dialog; the close handlers undo both changes.
            SetOwner();
            Application.Current.MainWindow.IsEnabled = false;
            Application.Current.MainWindow.Opacity = .4;
            InitializeComponent();

            // A null stream skips decoding, so the window opens with no picture and the slider
            // keeps its XAML settings.
            _picture = new PictureResourceManager().GetImageStream(pictureId);

            if (_picture != null)
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = _picture;
                image.EndInit();
                PictureWidth = image.Width;
                PictureHeight = image.Height;
                // Images smaller than 1000x725 get a range from a quarter to twice their larger
                // side, starting at that side; for example, 800x600 gives 200 to 1600, starting at
                // 800. Larger images use the fixed range 250 to 2000, starting at 725.
                if (PictureWidth < 1000 && PictureHeight < 725)
                {
                    // A square image falls to the height branch, which gives the same numbers as
                    // the width branch.
                    if (PictureWidth > PictureHeight)
                    {
                        slider.Maximum = PictureWidth * 2;
                        slider.Minimum = PictureWidth * 0.25;
                        slider.Value = PictureWidth;
                    }

                    else
                    {
                        slider.Maximum = PictureHeight * 2;
                        slider.Minimum = PictureHeight * 0.25;
                        slider.Value = PictureHeight;
                    }
                }
                else
                {
                    slider.Maximum = 2000;
                    slider.Minimum = 250;
                    slider.Value = 725;
                   
                }

                pictureBox.Source = image;
            }
        }

        /// <summary>
        /// Same setup as the Guid constructor, but the caller supplies the stream directly.
        /// </summary>
        public PictureViewer(Stream imageStream)
        {
            SetOwner();
            Application.Current.MainWindow.IsEnabled = false;
            Application.Current.MainWindow.Opacity = .4;
            InitializeComponent();
            if (imageStream != null)
            {
                _picture = imageStream;
                if (_picture != null)
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = _picture;
                    image.EndInit();
                    PictureWidth = image.Width;
                    PictureHeight = image.Height;
                    if (PictureWidth < 1000 && PictureHeight < 725)
                    {
                        if (PictureWidth > PictureHeight)
                        {
                            slider.Maximum = PictureWidth * 2;
                            slider.Minimum = PictureWidth * 0.25;
                            slider.Value = PictureWidth;
                        }

                        else
                        {
                            slider.Maximum = PictureHeight * 2;
                            slider.Minimum = PictureHeight * 0.25;
                            slider.Value = PictureHeight;
                        }
                    }
                    else
                    {
                        slider.Maximum = 2000;
                        slider.Minimum = 250;
                        slider.Value = 725;

                    }

                    pictureBox.Source = image;
                }
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.IsEnabled = true;
            Application.Current.MainWindow.Opacity = 1;
            this.Close();
        }

        /// <summary>
        /// Runs however the window closes, including the title bar button, so the main window is
        /// never left disabled.
        /// </summary>
        private void dXWindow_Closed(object sender, EventArgs e)
        {
            Application.Current.MainWindow.IsEnabled = true;
            Application.Current.MainWindow.Opacity = 1;
            this.Close();
        }

        /// <summary>
        /// PreviewKeyDown sees Escape before any child control can handle it, so Escape closes the
        /// viewer even when the slider has focus.
        /// </summary>
        private void dXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Application.Current.MainWindow.IsEnabled = true;
                Application.Current.MainWindow.Opacity = 1;
                this.Close();
            }
        }

        private void uiSaveImageButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = "Jpeg Image|*.jpg|Bitmap Image|*.bmp|Png Image|*.png";
            saveFileDialog1.FileName = "*.jpg";
            saveFileDialog1.Title = Language.Translate(36747);
            // The name is used only when the dialog returns OK and the name is not empty.
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK && saveFileDialog1.FileName != "")
            {
                // FilterIndex is 1-based and follows the order of the Filter string: 1 is JPEG, 2
                // is BMP, 3 is PNG.
                switch (saveFileDialog1.FilterIndex)
                {
                    case 1:
                        BitmapImage2Bitmap(image).Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;

                    case 2:
                        BitmapImage2Bitmap(image).Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;

                    case 3:
                        BitmapImage2Bitmap(image).Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                }

                // The confirmation message is shown once the switch completes, whichever format
                // was chosen.
                MessageDispatcher.ViewMessage(Language.Translate(36748), Language.Translate(36749));
            }
        }

        /// <summary>
        /// Encodes the WPF image as BMP into a memory stream and opens a GDI+ Bitmap on it. It then
        /// returns a copy, because a Bitmap read from a stream needs that stream for its whole
        /// lifetime, and this stream is disposed when the using block ends.
        /// </summary>
        System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        private void uiPrintImageButton_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                // Prints the picture control as it is currently rendered, so the printout reflects
                // the current zoom.
                printDialog.PrintVisual(pictureBox, Language.Translate(36750));
            }
        }

        private void SetOwner()
        {
            // Runs only when no owner is set yet and the call is on the application's dispatcher
            // thread, since windows cannot be touched from other threads.
            if (Owner == null && Application.Current.Dispatcher.CheckAccess())
            {
                try
                {
                    // The currently active window becomes the owner. If no window is active, or
                    // the active one is a notification popup, the main-window fallback is used
                    // instead.
                    Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);

                    if (Owner == null || Owner is RalnoRa.GC.Utils.NotifyMessage.NotifyMessageWindow)
                    {
                        SetMainWindowAsOwner();
                    }
                }
                catch { SetMainWindowAsOwner(); }
            }
        }

        /// <summary>
        /// Tries App.ContextWindow first, then the application's main window. If both throw, the
        /// errors are swallowed and Owner stays unset.
        /// </summary>
        private void SetMainWindowAsOwner()
        {
            try
            {
                Owner = App.ContextWindow();
            }
            catch
            {
                try
                {
                    Owner = Application.Current.MainWindow;
                }
                catch { }
            }
        }

    }
}
