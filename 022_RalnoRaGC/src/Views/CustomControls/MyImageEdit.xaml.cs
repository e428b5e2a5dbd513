/*
 * Image editor that fills its EditValue from a dropped image file, a photo window or a scan
 * window, and opens a viewer window for the current picture. A dropped file arrives as a byte
 * array, while the photo and scan windows supply a Stream, so EditValue can hold either form and
 * ShowImage handles both. ShowImage prefers PictureGuid: when it is set, the viewer loads the
 * picture by that id. Otherwise it reads the bytes held in EditValue. The class raises its own
 * PropertyChanged so the clear button can notify bindings of HavePicture.
 */
using DevExpress.Xpf.Core.Native;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;

using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Popups;
using System.Runtime.CompilerServices;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Interaction logic for MyImageEdit.xaml
    /// </summary>
    public partial class MyImageEdit : INotifyPropertyChanged
    {

        public static DependencyProperty BitmapImageProperty = DependencyProperty.Register(nameof(BitmapImage), typeof(System.Drawing.Bitmap), typeof(MyImageEdit));
        public Bitmap BitmapImage
        {
            get { return (Bitmap)GetValue(BitmapImageProperty); }
            set { SetValue(BitmapImageProperty, value); }
        }
        /// <summary>
        /// Guid.Empty means no stored picture id, in which case ShowImage falls back to the content
        /// of EditValue.
        /// </summary>
        public static DependencyProperty PictureGuidProperty = DependencyProperty.Register(nameof(PictureGuid), typeof(System.Guid), typeof(MyImageEdit));
        public Guid PictureGuid
        {
            get { return (Guid)GetValue(PictureGuidProperty); }
            set { SetValue(PictureGuidProperty, value); }
        }

        public static DependencyProperty ThumbGuidProperty = DependencyProperty.Register(nameof(ThumbGuid), typeof(System.Guid), typeof(MyImageEdit));
        public Guid ThumbGuid
        {
            get { return (Guid)GetValue(ThumbGuidProperty); }
            set { SetValue(ThumbGuidProperty, value); }
        }

        public MyImageEdit()
        {
            InitializeComponent();
            AllowDrop = true;
            Drop += MyImageEdit_Drop;
        }

        /// <summary>
        /// Only the first dropped path is used, and only if its extension is .png, .jpg, .jpeg or
        /// .bmp in any letter case. The file is read whole into a byte array. Read errors are
        /// written to the console, and EditValue keeps its previous value.
        /// </summary>
        private void MyImageEdit_Drop(object sender, DragEventArgs e)
        {
            string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop);
            if ((fileList != null) && (fileList.Length > 0))
            {
                var file = fileList[0];
                if (Path.GetExtension(file).ToUpper().Equals(".PNG") || Path.GetExtension(file).ToUpper().Equals(".JPG") || Path.GetExtension(file).ToUpper().Equals(".JPEG") || Path.GetExtension(file).ToUpper().Equals(".BMP"))
                {
                    try
                    {
                        using (var fileStream = File.OpenRead(file))
                        {
                            var bytes = StreamExtension.GetDataFromStream(fileStream);
                            EditValue = bytes;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }

            }



        }


        private void ImageEditClearToolButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditValue = null;
            this.BitmapImage = null;
            this.RaisePropertyChanged("HavePicture");
        }

        private void ImageViewToolButton_Click(object sender, RoutedEventArgs e)
        {
            ShowImage();
        }

        private void ImageEdit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowImage();


        }

        private void ShowImage()
        {

            if (Guid.Empty.Equals(PictureGuid) && this.EditValue != null)
            {
                var bytes = this.EditValue as byte[];
                if (bytes == null)
                {
                    // Anything that is not a byte array is cast to Stream. A seekable stream is
                    // rewound first so the copy starts from the beginning even if the stream was
                    // read before.
                    var stream = (Stream)this.EditValue;
                    if (stream.CanSeek)
                        stream.Position = 0;
                    bytes = StreamExtension.GetDataFromStream(stream);
                }
                using (var memoryStream = new MemoryStream(bytes))
                {
                    PictureViewer pictureViewer = new PictureViewer(memoryStream);
                    pictureViewer.Show();
                }
            }


            // Checked separately from the branch above, so when a PictureGuid is set only the
            // id-based viewer opens.
            if (!Guid.Empty.Equals(PictureGuid))
            {
                PictureViewer pictureViewer = new PictureViewer(PictureGuid);
                pictureViewer.Show();
            }

        }

        private void ImageEditToolButton_Click(object sender, RoutedEventArgs e)
        {
            TakePhotoView takePhoto = new TakePhotoView();
            takePhoto.Show();
            // The handler is attached after Show. When the window reports an image, that stream
            // becomes EditValue and the window closes itself; the scan button below follows the
            // same pattern.
            takePhoto.ImageRequest += (image, ev) =>
            {
                this.EditValue = (Stream)image;
                takePhoto.Close();
            };
        }

        private void ScanImageEditToolButton_Click(object sender, RoutedEventArgs e)
        {
            ScanDocView scanDoc = new ScanDocView();
            scanDoc.Show();
            scanDoc.ImageRequest += (image, ev) =>
            {
                this.EditValue = (Stream)image;
                scanDoc.Close();
            };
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
