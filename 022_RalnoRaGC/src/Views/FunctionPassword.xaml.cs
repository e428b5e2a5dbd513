using System.Windows;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Asks for a password (MessageDispatcherClient.ValidateFunctionPassword/ValidatePassword). With
    /// a password to check, OK closes the dialog only when the typed text is that password (its SHA-1
    /// hash with UseHash); without one, OK closes it and Password is what was typed.
    /// </summary>
    public partial class FunctionPassword : Window
    {
        private readonly string _password;
        private readonly bool _usePasswordBox;

        public FunctionPassword(string title, string description) : this(title, description, null, true)
        {
        }

        public FunctionPassword(string title, string description, string password, bool usePasswordBox)
        {
            InitializeComponent();
            Title = title;
            textDescription.Text = description;
            _password = password;
            _usePasswordBox = usePasswordBox;
            passwordBox.Visibility = usePasswordBox ? Visibility.Visible : Visibility.Collapsed;
            textBox.Visibility = usePasswordBox ? Visibility.Collapsed : Visibility.Visible;
            buttonOk.Content = Language.Translate(35);
            buttonCancel.Content = Language.Translate(2112);
        }

        /// <summary>The password's text is hashed before it is compared.</summary>
        public bool UseHash { get; set; }

        public string Password
        {
            get { return _usePasswordBox ? passwordBox.Password : textBox.Text; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            bool valid = _password == null || (UseHash ? Hash.CheckHash(Password, _password, Hash.HashType.SHA1) : Password == _password);
            if (valid)
                DialogResult = true;
            else
                labelWrongPassword.Visibility = Visibility.Visible;
        }
    }
}
