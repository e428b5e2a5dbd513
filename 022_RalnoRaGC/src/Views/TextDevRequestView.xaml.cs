/*
 * Asks the user for a block of text in a code editor with syntax highlighting, configured entirely
 * from the TextDevRequestViewArgs given to the constructor. The caller reads Text after the dialog
 * closes. Ok sets DialogResult true, refusing an empty editor when validation is on, and Cancel
 * sets it false.
 */
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// TextDevRequestView.xaml
    /// </summary>
    public partial class TextDevRequestView : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields
        TextDevRequestViewArgs _args;
        #endregion
        /// <summary>
        /// Starts true, but the constructor always overwrites it with args.Validate.
        /// </summary>
        bool _validate = true;
        #region Costruttori
        public TextDevRequestView(TextDevRequestViewArgs args)
        {
            InitializeComponent();

            myEditorDev.ButtonEditControl.AllowDefaultButton = false;
            myEditorDev.AvalonTextEditorControl.SyntaxHighlighting = args.IHighlightingDefinition;

            // The application's main window owns the dialog, so the dialog stays in front of it.
            Owner = System.Windows.Application.Current.MainWindow;
            _args = args;
            if (!string.IsNullOrEmpty(args.WindowTitle))
            {
                Title = args.WindowTitle;
            }
            else
            {
                // A null or empty title clears Title instead of keeping its earlier value; the
                // header is handled the same way.
                Title = string.Empty;
            }
            if (!string.IsNullOrEmpty(args.Header))
            {
                TitleCaption.Content = args.Header;
            }
            else
            {
                TitleCaption.Content = string.Empty;
            }

            if (!string.IsNullOrEmpty(args.CurrentText))
            {
                myEditorDev.AvalonTextEditorControl.DocumentText = args.CurrentText;
            }

            // Manual sizing is set first so that the explicit Height and Width below take effect;
            // a size of 0 or less keeps the window's default size.
            SizeToContent = SizeToContent.Manual;
            if (args.IsMaximized)
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                if (args.Height > 0)
                {
                    Height = args.Height;
                }
                if (args.Width > 0)
                {
                    Width = args.Width;
                }
            }
            if (!args.AllowResize)
            {
                ResizeMode = System.Windows.ResizeMode.NoResize;
            }
            _validate = args.Validate;
        }
        #endregion

        public string Text { get { return myEditorDev.AvalonTextEditorControl.DocumentText; } }


        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (_validate)
            {
                // Only an empty editor is refused; whitespace-only text passes this check. After
                // the message, the dialog stays open.
                if (string.IsNullOrEmpty(myEditorDev.AvalonTextEditorControl.DocumentText))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(41517), Language.Translate(41525));
                    return;
                }
                DialogResult = true;
            }
            else
            {
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }







    }
}
