/*
 * Asks the user for one piece of text in a DevExpress text editor and returns it through Text once
 * the dialog closes. Two constructors take the title, explanation, starting text and length limit
 * as parameters. The third takes a TextRequestViewArgs, which also sets size, resizing, key
 * handling, placeholder and default text. When validation is on, Ok checks the text, possibly
 * replacing an empty entry with the default text, and then sets DialogResult true; Cancel sets it
 * false.
 */
using DevExpress.Xpf.Core.Native;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// TextRequestView.xaml
    /// </summary>
    public partial class TextRequestView : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields
        /// <summary>
        /// Set only by the parameter constructor; the args constructor leaves it at 0, so Ok's
        /// length check applies only to windows built from parameters.
        /// </summary>
        int _maxLength;
        /// <summary>
        /// Null when the window is built from parameters, which is why Ok reads DefaultText with ?.
        /// </summary>
        TextRequestViewArgs _args;
        #endregion
        /// <summary>
        /// The parameter constructors keep this true; the args constructor copies args.Validate.
        /// </summary>
        bool _validate = true;
        #region Costruttori
        public TextRequestView(string WindowTitle, string Explanation, string currentText, int maxLength, Window owner = null)
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();

            if (owner == null)
            {
                Owner = System.Windows.Application.Current.MainWindow;
            }
            else
            {
                Owner = owner;
            }
            this.Title = WindowTitle;
            this.TitleCaption.Content = Explanation;

            if (maxLength > 0)
            {
                this.RequestedText.MaxLength = maxLength;
                _maxLength = maxLength;
            }

            if (!string.IsNullOrEmpty(currentText))
            {
                this.RequestedText.Text = currentText;
                // Puts the caret at the end of the given text; for example, "abc" puts it at
                // position 3.
                this.RequestedText.SelectionStart = currentText.Length;
            }
        }

        /// <summary>
        /// Named form: a title, the explanation and the length limit, with no current text.
        /// </summary>
        public TextRequestView(string title, string description, int textMaxLength) : this(title, description, null, textMaxLength) { }

        public TextRequestView(TextRequestViewArgs args)
        {
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();

            // Unlike in the parameter constructors, the owner here comes from App.ContextWindow.
            Owner = App.ContextWindow();
            _args = args;
            if (!string.IsNullOrEmpty(args.WindowTitle))
            {
                Title = args.WindowTitle;
            }
            else
            {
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


            if (args.MaxLength > 0)
            {
                RequestedText.MaxLength = args.MaxLength;
            }
            if (!string.IsNullOrEmpty(args.NullText))
            {
                RequestedText.NullText = args.NullText;
            }
            if (!string.IsNullOrEmpty(args.CurrentText))
            {
                RequestedText.Text = args.CurrentText;
                RequestedText.SelectionStart = args.CurrentText.Length;
            }
            // Runs after CurrentText, so a DefaultText wins: it replaces the current text and is
            // fully selected. For example, "Note" selects positions 0 through 4.
            if (!string.IsNullOrEmpty(args.DefaultText))
            {
                RequestedText.Text = args.DefaultText;
                RequestedText.SelectionStart = 0;
                RequestedText.SelectionLength = args.DefaultText.Length;
            }


            // Manual sizing lets the Height and Width below apply; a size of 0 keeps the default
            // size.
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
            RequestedText.AcceptsTab = _args.AcceptsTab;
            RequestedText.AcceptsReturn = _args.AcceptsReturn;
            RequestedText.NullText = _args.NullText;
            _validate = args.Validate;
        }
        #endregion

        public string Text { get { return RequestedText.Text; } }


        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (_validate)
            {
                string temp = RequestedText.Text;
                // An empty box falls back to the default text. For example, "" with DefaultText
                // "N/A" accepts "N/A" and writes it back into the box.
                if (string.IsNullOrEmpty(RequestedText.Text))
                {
                    temp = _args?.DefaultText;
                }
                // Whitespace-only input, or an empty box with no default text, shows a message and
                // keeps the dialog open.
                if (string.IsNullOrWhiteSpace(temp))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(41517), Language.Translate(41525));
                    return;
                }
                // With _maxLength 10, an 11-character entry is refused, and the message includes
                // the limit.
                if (_maxLength > 0 && temp.Length > _maxLength)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(41517), Language.Translate(41526, _maxLength.ToString()));
                    return;
                }
                RequestedText.Text = temp;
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
