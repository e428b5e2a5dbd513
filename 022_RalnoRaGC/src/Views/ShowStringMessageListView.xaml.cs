/*
 * Dialog window that shows a message, a list of detail strings and a set of buttons, and records
 * which button closed it. The constructor stores the inputs, builds the XAML, sets the button
 * layout and makes the window its own DataContext so the XAML can bind to its properties. Each
 * button click sets Result before closing, so the caller reads Result once the window has closed.
 * The window cannot stay maximized, and a hyperlink copies the detail lines to the clipboard.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ShowStringMessageListView.xaml
    /// </summary>
    public partial class ShowStringMessageListView : DevExpress.Xpf.Core.DXWindow
    { 
        private string _messageBoxText;
        private string _caption;
        private List<string> _listDetails;
        private MessageButton _button;
        private string _icon;

        public ShowStringMessageListView(string messageBoxText, string caption, List<string> listDetails, MessageButton button, string icon)
        {
            // Built with this window and a new style object before InitializeComponent runs.
            Utils.DXToolWindow window = new Utils.DXToolWindow(this, new Utils.DXToolWindowStyle());
            this.Title = caption;
            _icon = icon;
            _messageBoxText = messageBoxText;
            _caption = caption;
            _listDetails = listDetails;
            InitializeComponent();
            // Must come after InitializeComponent, because the Button setter changes the
            // visibility of buttonOk, buttonCancel, buttonYes and buttonNo, which do not exist
            // before that call.
            Button = button;
            // Binding to itself lets the XAML read MessageBoxText, ListDetails and IconI directly.
            DataContext = this;
        }

        public string MessageBoxText
        {
            get { return _messageBoxText; }
            set { _messageBoxText = value; }
        }

        public List<string> ListDetails
        {
            get { return _listDetails; }
            set { _listDetails = value; }
        }

        /// <summary>
        /// The setter first collapses all four buttons and then shows the ones needed. For example,
        /// YesNoCancel shows Yes, No and Cancel, while any value not in the switch leaves every
        /// button hidden.
        /// </summary>
        public MessageButton Button
        {
            get { return _button; }
            set
            {
                _button = value;
                buttonCancel.Visibility = System.Windows.Visibility.Collapsed;
                buttonOk.Visibility = System.Windows.Visibility.Collapsed;
                buttonYes.Visibility = System.Windows.Visibility.Collapsed;
                buttonNo.Visibility = System.Windows.Visibility.Collapsed;

                switch (_button)
                {
                    case MessageButton.OK:
                        buttonOk.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case MessageButton.OKCancel:
                        buttonCancel.Visibility = System.Windows.Visibility.Visible;
                        buttonOk.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case MessageButton.YesNo:
                        buttonYes.Visibility = System.Windows.Visibility.Visible;
                        buttonNo.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case MessageButton.YesNoCancel:
                        buttonYes.Visibility = System.Windows.Visibility.Visible;
                        buttonNo.Visibility = System.Windows.Visibility.Visible;
                        buttonCancel.Visibility = System.Windows.Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        public string IconI
        {
            get { return _icon; }
            set { _icon = value; }
        }


        /// <summary>
        /// Keeps the default MessageResult value if the window is closed without clicking a button.
        /// </summary>
        public MessageResult Result { get; set; }

        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Result = MessageResult.OK;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Result = MessageResult.Cancel;
            this.Close();
        }

        private void buttonYes_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Result = MessageResult.Yes;
            this.Close();
        }

        private void buttonNo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Result = MessageResult.No;
            this.Close();
        }

        /// <summary>
        /// Switches a maximized window back to Normal, so the dialog never stays maximized.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The lines are joined with a newline; for example, ["a", "b"] becomes "a\nb". A
                // null list or a clipboard failure raises an exception that the empty catch
                // swallows, so the click then does nothing.
                String copyString = String.Join("\n", _listDetails);
                System.Windows.Clipboard.SetText(copyString);
            }
            catch { }
        }
    }
}
