using System;
using System.IO;
using System.Windows.Threading;
using DevExpress.Utils.About;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using DevExpress.Data.Extensions;

namespace Utils.PreviewFile.Controls {
    public class Photo {
        private readonly Uri _source;
        /// <summary>
        /// The path must be a valid absolute URI, since the Uri constructor throws on anything
        /// else.
        /// </summary>
        public Photo(string path) {
            Source = path;
            _source = new Uri(path);
            Image = BitmapFrame.Create(_source);
        }
        public string Source { get; }
        public BitmapFrame Image { get; set; }
        public override string ToString() {
            return _source.ToString();
        }
    }
}
namespace Utils.PreviewFile.Controls {
    public partial class ImageViewer {

        public ImageViewer() {
            InitializeComponent();
        }
        public Photo SelectedPhoto { get; set; }
        /// <summary>
        /// SelectedPhoto must be set before the control loads.
        /// </summary>
        private void WindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
            ViewedPhoto.Source = SelectedPhoto.Image as ImageSource;
        }

        private void RotateR(object sender, System.Windows.RoutedEventArgs e) {
            Rotate(new RotateTransform(90));
        }

        private void RotateL(object sender, System.Windows.RoutedEventArgs e) {
            Rotate(new RotateTransform(-90));
        }

        /// <summary>
        /// Each turn wraps the current image in a new bitmap, so rotations add up: two right turns
        /// give 180 degrees, and a left turn after a right one gets back to the start.
        /// </summary>
        private void Rotate(RotateTransform transform) {
            CachedBitmap cachedBitmap = new CachedBitmap(SelectedPhoto.Image, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            SelectedPhoto.Image = BitmapFrame.Create(new TransformedBitmap(cachedBitmap, transform));
            ViewedPhoto.Source = SelectedPhoto.Image as ImageSource;
        }
    }
}
