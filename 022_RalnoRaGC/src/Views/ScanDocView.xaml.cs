using System;
using System.IO;
using System.Windows;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Gets a document's image for the digital archive and the image fields. Stand-in for the scanner dialog: no scanner
    /// driver is reached from here, so the image is read from an image file the user picks. The image is handed to
    /// ImageRequest (as a Stream, the sender) and Result is true; cancelled, Result stays false.
    /// </summary>
    public partial class ScanDocView : DXWindow
    {
        public ScanDocView()
        {
            InitializeComponent();
            uiMessage.Text = RalnoRa.Utils.Localization.Language.Translate(38061);
        }

        /// <summary>Raised with the image (a Stream) as its sender.</summary>
        public event EventHandler ImageRequest;

        /// <summary>An image was got.</summary>
        public bool Result { get; private set; }

        private void AcquireClick(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff|*.*|*.*"
            };
            if (dialog.ShowDialog(this) != true)
                return;

            // The image is read whole, so the file is not kept open by the caller's stream.
            var image = new MemoryStream(File.ReadAllBytes(dialog.FileName));
            Result = true;
            ImageRequest?.Invoke(image, EventArgs.Empty);
            if (IsVisible)
                Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
