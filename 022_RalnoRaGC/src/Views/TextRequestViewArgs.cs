/*
 * Carries the settings read by the TextRequestView constructor that takes args: captions, starting
 * or default text, length limit, window size, resizing, editor key handling and validation. The
 * view reads these values only once, when it is constructed.
 */
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// TextRequestViewArgs (RalnoRa.GC.Views)
    /// </summary>
    public class TextRequestViewArgs
    {
        #region Fields
        private string _windowTitle;
        private string _header;
        private string _currentText;
        /// <summary>
        /// Values of 0 or less leave the editor's MaxLength unchanged.
        /// </summary>
        private int _maxLength;
        private bool _validate;
        /// <summary>
        /// 0 keeps the window's own size; these values are ignored when IsMaximized is true.
        /// </summary>
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// If left false, the window cannot be resized.
        /// </summary>
        private bool _allowResize;
        private bool _acceptsTab;
        private bool _acceptsReturn;
        private bool _isMaximized;
        #endregion

        #region Properties
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        /// <summary>
        /// When true, Ok refuses empty or whitespace-only text unless DefaultText fills an empty
        /// box.
        /// </summary>
        public bool Validate
        {
            get { return _validate; }
            set { _validate = value; }
        }

        public string Header
        {
            get
            {
                return _header;
            }

            set
            {
                _header = value;
            }
        }

        public string WindowTitle
        {
            get
            {
                return _windowTitle;
            }

            set
            {
                _windowTitle = value;
            }
        }

        public string CurrentText
        {
            get
            {
                return _currentText;
            }

            set
            {
                _currentText = value;
            }
        }

        public bool AllowResize
        {
            get { return _allowResize; }
            set { _allowResize = value; }
        }

        public bool AcceptsTab
        {
            get
            {
                return _acceptsTab;
            }

            set
            {
                _acceptsTab = value;
            }
        }

        public bool AcceptsReturn
        {
            get
            {
                return _acceptsReturn;
            }

            set
            {
                _acceptsReturn = value;
            }
        }

        public bool IsMaximized
        {
            get { return _isMaximized; }
            set { _isMaximized = value; }
        }

        /// <summary>
        /// When set, this text replaces CurrentText in the editor and is fully selected, so typing
        /// overwrites it. With validation on, an empty box on Ok falls back to this text.
        /// </summary>
        public string DefaultText { get; set; }
        /// <summary>
        /// Assigned to the editor's NullText, which the editor shows while it has no text.
        /// </summary>
        public string NullText { get; set; }
        #endregion
    }
}
