/*
 * Shows one picture, either loaded through PictureResourceManager for the Guid given to the
 * constructor or read from a file path assigned to WidgetImage. The raw bytes are kept in a Stream
 * (CustomerImage) and decoded into a System.Drawing Bitmap (CustomerBitmap). Each setter raises
 * PropertyChanged so bindings refresh. SaveImage and DeleteImage pass the current bitmap, or the
 * stored picture's Guid, back to PictureResourceManager. The Unloaded handler disposes the bitmap
 * and stream.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using System.Windows.Controls;
using System.Windows;

namespace RalnoRa.GC.Views.Widgets
{
    public partial class ImageView : UserControl, INotifyPropertyChanged
    {
        #region Properties
        private string _widgetImage;
        public string WidgetImage
        {
            get { return _widgetImage; }
            set 
            {
                // The path is stored before the read, so it is kept even if the file cannot be
                // opened. Any exception while opening or copying is swallowed, and CustomerImage
                // then keeps its previous value.
                _widgetImage = value;
                try
                {
                    using (var fs = new FileStream(_widgetImage, FileMode.Open))
                    {
                        // The file is copied into memory so the image data outlives the
                        // FileStream, which closes at the end of the using block.
                        MemoryStream ms = new MemoryStream();
                        fs.Position = 0;
                        fs.CopyTo(ms);
                        // The stream's position is left at its end here; the CustomerImage getter
                        // rewinds it before decoding.
                        CustomerImage = ms;
                    }
                }
                catch { }
                
                OnPropertyChanged("WidgetImage");
            }
        }
        
        private Stream _customerImage;
        public Stream CustomerImage
        {
            get 
            {
                if (_customerImage != null)
                {
                    // Every read decodes a new CustomerBitmap from the stream and raises its
                    // change notification. The stream is rewound to 0 before decoding and again
                    // afterwards, so the next reader also starts at the first byte.
                    _customerImage.Position = 0;
                    CustomerBitmap = new Bitmap(_customerImage);
                    _customerImage.Position = 0;
                }
                return _customerImage;
            }
            set
            {
                _customerImage = value;
                OnPropertyChanged("CustomerImage");
            }
        }

        private Bitmap _customerBitmap;
        public Bitmap CustomerBitmap
        {
            get { return _customerBitmap; }
            set
            {
                _customerBitmap = value;
                OnPropertyChanged("CustomerBitmap");
            }
        }

        private Guid _guid;
        #endregion Properties

        #region Constructors
        public ImageView(Guid guid)
        {
            InitializeComponent();
            // The control is its own DataContext, so the XAML binds directly to WidgetImage,
            // CustomerImage and CustomerBitmap.
            this.DataContext = this;

            // GetImage reads _guid, so the field must be set before the call.
            _guid = guid;
            this.GetImage();
        }
        #endregion // Constructors

        #region Methods
        public void GetImage()
        {
            // Guid.Empty clears the stream. Any other Guid fetches the stored picture, and a null
            // result leaves CustomerBitmap unchanged.
            if (!Guid.Empty.Equals(_guid))
            {
                if (_guid != null)
                {
                    PictureResourceManager m = new PictureResourceManager();
                    // The field is written without the setter; the single notification at the end
                    // covers both branches.
                    this._customerImage = m.GetImageStream(this._guid);
                    if (this._customerImage != null)
                        CustomerBitmap = new Bitmap(this._customerImage);
                }
            }
            else
            {
                this._customerImage = null;
            }
            // Raising CustomerImage makes bindings read its getter, which decodes the bitmap again
            // from the stream.
            OnPropertyChanged("CustomerImage");
        }

        /// <summary>
        /// Does nothing without a bitmap. Otherwise it deletes whatever is stored under the given
        /// Guid, ignoring any failure of that delete, and then saves CustomerBitmap under that
        /// Guid.
        /// </summary>
        public void SaveImage( Guid guid )
        {
            if (this.CustomerBitmap != null)
            {
                PictureResourceManager m = new PictureResourceManager();

                try
                {
                    m.Delete<byte[]>(guid);
                }
                catch { }

                guid = m.SavePicture(guid, this.CustomerBitmap);
            }
        }

        /// <summary>
        /// Deletes the picture stored under the constructor's Guid, only while a bitmap is loaded.
        /// A failure is shown to the user through MessageDispatcher instead of propagating.
        /// </summary>
        public void DeleteImage()
        {
            if (this.CustomerBitmap != null)
            {
                PictureResourceManager m = new PictureResourceManager();
                try
                {
                    m.Delete<byte[]>(this._guid);
                }
                catch (Exception ex)
                {
                   MessageDispatcher.Show(ex.Message, RalnoRa.Utils.Localization.Language.Translate(32275));
                }
            }
        }
        #endregion // Methods

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null reference.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged Members

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_customerBitmap != null)
            {
                _customerBitmap.Dispose();
                _customerImage.Close();
            }
        }
    }
}
