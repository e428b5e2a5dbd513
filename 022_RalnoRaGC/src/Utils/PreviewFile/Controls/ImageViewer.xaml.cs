/*
 * Loads a picture from a path into a BitmapFrame, shows it in an ImageViewer and turns it by
 * quarter turns. ImageFileViewer is the previewer side: it hands the content to SaveTempFile and
 * sets FileName to the returned path. That setter builds a Photo and puts its frame into a lazily
 * created viewer. Each rotation replaces the Photo's frame, so turns build on one another.
 */
using System;
using System.Collections.Generic;
using RalnoRa.GC.Utils.PreviewFile;
using System.IO;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Utils.PreviewFile.Controls {
    public class Photo {
        private readonly Uri _source;
        public Photo(string path) {
            Source = path;
            // new Uri(string) accepts only an absolute path or URI, so a relative path throws here
            // before any image is loaded.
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
        private void WindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
            ViewedPhoto.Source = SelectedPhoto.Image as ImageSource;
        }

        private void RotateR(object sender, System.Windows.RoutedEventArgs e) {
            Rotate(new RotateTransform(90));
        }

        private void RotateL(object sender, System.Windows.RoutedEventArgs e) {
            Rotate(new RotateTransform(-90));
        }

        private void Rotate(RotateTransform transform) {
            // The current frame is cached fully on load and then wrapped in a TransformedBitmap.
            // The stored image therefore carries every earlier turn: two right turns give 180
            // degrees, and a right turn followed by a left one returns the original orientation.
            CachedBitmap cachedBitmap = new CachedBitmap(SelectedPhoto.Image, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            SelectedPhoto.Image = BitmapFrame.Create(new TransformedBitmap(cachedBitmap, transform));
            ViewedPhoto.Source = SelectedPhoto.Image as ImageSource;
        }
    }

    /// <summary>
    /// Shows a picture in ImageViewer (which turns it left and right), read from a temporary file
    /// written from the content. Extensions are upper case with a leading dot.
    /// </summary>
    public class ImageFileViewer : IFilePreviewer
    {
        private readonly List<string> _extensions = new List<string> { ".JPG", ".JPEG", ".PNG", ".BMP", ".GIF" };
        private ImageViewer _viewer;
        private string _filename;

        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            // The FileName setter reaches the viewer through Panel, so clearing _viewer here makes
            // that setter build a fresh ImageViewer instead of reusing the old one.
            if (forcedNewPanel)
                _viewer = null;
            FileName = RalnoRa.GC.Core.Utils.Utils.SaveTempFile(fileName, content);
        }

        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
                var viewer = (ImageViewer)Panel;
                viewer.SelectedPhoto = new Photo(value);
                viewer.ViewedPhoto.Source = viewer.SelectedPhoto.Image;
            }
        }

        public List<string> Extensions => _extensions;

        /// <summary>
        /// Created on first use and kept until a forced new panel clears it.
        /// </summary>
        public UIElement Panel => _viewer ?? (_viewer = new ImageViewer());
    }
}
