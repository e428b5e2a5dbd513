using Gtk;
using RalnoRa.Utils;

namespace DiscoCardVerification
{
    /// <summary>
    /// A terminal window: it takes the size of the terminal's screen resolution and speaks the
    /// terminal's language.
    /// </summary>
    public class GWindow : Window
    {
        public GWindow(WindowType type) : base(type)
        {
        }

        protected static Languages Lang => Functions.Lang;

        public void SetResolutionWidth(int width)
        {
            WidthRequest = width;
        }

        public void SetResolutionHeight(int height)
        {
            HeightRequest = height;
        }
    }
}
