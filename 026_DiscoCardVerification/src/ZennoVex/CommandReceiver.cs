using System.Linq;
using System.Text;
using DiscoCardVerification;
using Gtk;

namespace ZennoVex
{
    /// <summary>
    /// The card reader of the terminal: it types the card number on the keyboard and ends it
    /// with Enter. The number read (the preferences' card prefix and suffix taken off) is shown
    /// on the verification window. While the configuration is open, what is typed in its fields
    /// is not read as a card.
    /// </summary>
    public class CommandReceiver
    {
        public static bool flagConfiguration;

        private readonly CardVerificatorDG _view;
        private readonly CardVerificator_Controller _controller;
        private readonly StringBuilder _typed = new StringBuilder();

        public CommandReceiver(CardVerificatorDG view, CardVerificator_Controller controller)
        {
            _view = view;
            _controller = controller;
            _view.KeyPressEvent += OnKeyPress;
        }

        [GLib.ConnectBefore]
        private void OnKeyPress(object o, KeyPressEventArgs args)
        {
            if (flagConfiguration && _view.Focus is Entry)
                return;

            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                int cardNumber;
                if (int.TryParse(CardNumber(_typed.ToString()), out cardNumber))
                    _view.ShowCardStatus(cardNumber);
                _typed.Clear();
                args.RetVal = true;
                return;
            }

            char typed = (char)Gdk.Keyval.ToUnicode(args.Event.KeyValue);
            if (typed != '\0' && !char.IsControl(typed))
                _typed.Append(typed);
        }

        /// <summary>The card number in what the reader typed: its prefix and suffix off, and only its digits when the terminal reads numbers only.</summary>
        private string CardNumber(string typed)
        {
            PreferencesBE preferences = _controller.Preferences;
            if (!string.IsNullOrEmpty(preferences.CardPrefix) && typed.StartsWith(preferences.CardPrefix))
                typed = typed.Substring(preferences.CardPrefix.Length);
            if (!string.IsNullOrEmpty(preferences.CardSufix) && typed.EndsWith(preferences.CardSufix))
                typed = typed.Substring(0, typed.Length - preferences.CardSufix.Length);
            return preferences.NumbersOnly ? new string(typed.Where(char.IsDigit).ToArray()) : typed;
        }
    }
}
