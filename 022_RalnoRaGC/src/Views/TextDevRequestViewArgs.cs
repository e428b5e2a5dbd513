/*
 * Carries the settings for a TextDevRequestView: title, header, starting text, window size and
 * resizing, whether empty input is refused, and the syntax highlighting for its editor. The view
 * reads every value once in its constructor, so changes made after the window is built have no
 * effect.
 */
namespace RalnoRa.GC.Views
{
    /// <summary>
    /// TextDevRequestViewArgs (RalnoRa.GC.Views)
    /// </summary>
    public class TextDevRequestViewArgs
    {
        #region Fields
        private string _windowTitle;
        private string _header;
        private string _currentText;
        /// <summary>
        /// False unless set, so by default Ok accepts an empty editor.
        /// </summary>
        private bool _validate;
        /// <summary>
        /// A width or height of 0 or less leaves the window's own size. Positive values are applied
        /// only when IsMaximized is false.
        /// </summary>
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// False by default, which gives the window ResizeMode.NoResize.
        /// </summary>
        private bool _allowResize;
        private bool _isMaximized;
        /// <summary>
        /// Assigned directly to the editor's SyntaxHighlighting; a null value is passed through
        /// unchanged.
        /// </summary>
        private ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition _iHighlightingDefinition;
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

        public bool IsMaximized
        {
            get { return _isMaximized; }
            set { _isMaximized = value; }
        }

        public ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition IHighlightingDefinition
        {
            get
            {
                return _iHighlightingDefinition;
            }

            set
            {
                _iHighlightingDefinition = value;
            }
        }
        #endregion
    }
}
