/*
 * Renders a QR code into the Image's Source whenever its text, margin, width or height changes.
 * Each of the four dependency properties shares one change callback, and that callback regenerates
 * the whole bitmap with ZXing. The result is encoded as PNG in memory and decoded into a WPF
 * BitmapImage.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using ZXing;
using ZXing.Common;

namespace RalnoRa.GC.Utils
{
    public class QrCodeImage : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty QrCodeStringProperty;
        public static readonly DependencyProperty QrCodeMarginProperty;
        public static readonly DependencyProperty QrCodeWidthProperty;
        public static readonly DependencyProperty QrCodeHeightProperty;

        public string QrCodeString
        {
            get { return (string)this.GetValue(QrCodeStringProperty); }
            set { this.SetValue(QrCodeStringProperty, value); }
        }

        public int? QrCodeMargin
        {
            get { return (int?)this.GetValue(QrCodeMarginProperty); }
            set { this.SetValue(QrCodeMarginProperty, value); }
        }

        public int QrCodeWidth
        {
            get { return (int)this.GetValue(QrCodeWidthProperty); }
            set { this.SetValue(QrCodeWidthProperty, value); }
        }

        public int QrCodeHeight
        {
            get { return (int)this.GetValue(QrCodeHeightProperty); }
            set { this.SetValue(QrCodeHeightProperty, value); }
        }

        static QrCodeImage()
        {
            QrCodeStringProperty = DependencyProperty.Register("QrCodeString", typeof(string), typeof(QrCodeImage), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnQrCodeChanged)));
            QrCodeMarginProperty = DependencyProperty.Register("QrCodeMargin", typeof(int?), typeof(QrCodeImage), new PropertyMetadata(null, new PropertyChangedCallback(OnQrCodeChanged)));
            // Width and height default to 300 pixels; the margin defaults to null, which leaves
            // ZXing's own margin in effect.
            QrCodeWidthProperty = DependencyProperty.Register("QrCodeWidth", typeof(int), typeof(QrCodeImage), new PropertyMetadata(300, new PropertyChangedCallback(OnQrCodeChanged)));
            QrCodeHeightProperty = DependencyProperty.Register("QrCodeHeight", typeof(int), typeof(QrCodeImage), new PropertyMetadata(300, new PropertyChangedCallback(OnQrCodeChanged)));
            // Makes theme style lookup use QrCodeImage as the key instead of Image's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QrCodeImage), new FrameworkPropertyMetadata(typeof(QrCodeImage)));
        }

        private static void OnQrCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QrCodeImage)d).UpdateImage();
        }

        private void UpdateImage()
        {
            // Null, empty or whitespace-only text clears the image instead of encoding a blank
            // code.
            if (string.IsNullOrWhiteSpace(QrCodeString))
            {
                this.Source = null;
                return;
            }

            EncodingOptions encodingOptions = new EncodingOptions
            {
                Width = QrCodeWidth,
                Height = QrCodeHeight
            };

            if (QrCodeMargin.HasValue)
            {
                encodingOptions.Margin = QrCodeMargin.Value;
            }

            var barcodeWriter = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = encodingOptions };

            MemoryStream memoryStream = new MemoryStream();

            try
            {
                // Write returns a System.Drawing bitmap; saving it as PNG and rewinding is what
                // lets BitmapImage read it back from the start.
                barcodeWriter.Write(QrCodeString).Save(memoryStream, ImageFormat.Png);
                memoryStream.Seek(0, SeekOrigin.Begin);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad makes EndInit read the whole stream at once, which is what allows the
                // finally block to dispose the stream. Encoding exceptions still propagate to
                // whoever set the property.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                this.Source = bitmapImage;
            }
            finally
            {
                memoryStream?.Dispose();
            }
        }
    }
}
