/*
 * Shows a small borderless, non-modal popup holding a translated title, the given word-wrapped
 * message and an OK button that destroys the window. The constructor stores the parent and message
 * and then calls MyBuild, which lays out the widgets, places the popup relative to the parent and
 * shows it at once, so creating an instance is enough to display it. No result is reported back to
 * the caller.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa;

namespace XRest
{
    public class NotificationUI : Window
    {
        /// <summary>
        /// These stay 0 when there is no parent, so the popup is then moved to screen position (0,
        /// 0).
        /// </summary>
        private int x;
        private int y;

        private Gtk.Fixed fix;
        private Gtk.VBox mainVBox;

        private Gtk.Window _parentWindow;

        /// <summary>
        /// Field initializers run before the constructor body, so these scaled sizes are already
        /// set when MyBuild positions and sizes the window.
        /// </summary>
        private int formWidth = ViewUtils.scale(300);
        private int formHeight = ViewUtils.scaleHeight(250);


        private Gtk.Label labelTitle;
        private Gtk.Label labelMessage;

        private string _message;

        private XDctrButtonWT buttonOk;

        public NotificationUI(Gtk.Window parent, string message) : base(Gtk.WindowType.Popup)
        {
            _parentWindow = parent;
            _message = message;
            MyBuild();
        }

        public void MyBuild()
        {
            this.Name = "XRest.AppTaskUI";
            this.Title = Language.Translate(39409);
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.None;

            if (_parentWindow != null)
            {
                // The parent's position is offset by the scaled width and height less the form
                // size; e.g. parent at (100, 50), ScaleWidth 1024 and formWidth 300 give x = 100 +
                // 1024 - 300 = 824.
                _parentWindow.GetPosition(out x, out y);
                x += IniFile.ScaleWidth - formWidth;
                y += IniFile.ScaleHeight - formHeight;
            }

            this.Move(x, y);

            this.Modal = false;
            this.Decorated = false;
            this.BorderWidth = 3;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = _parentWindow;

            this.WidthRequest = formWidth;
            this.HeightRequest = formHeight;

            fix = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            Add(fix);

            mainVBox = new Gtk.VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint) ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;

            labelTitle = new Gtk.Label(Language.Translate(41051));
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H3);
            mainVBox.PackStart(labelTitle, false, true, 6);

            labelMessage = new Gtk.Label(_message);
            labelMessage.Xalign = 0.5F;
            labelMessage.LineWrapMode = Pango.WrapMode.Word;
            labelMessage.LineWrap = true;
            SkinUtilsUI.Font.SetLabelFont(labelMessage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            mainVBox.PackStart(labelMessage, true, true, 6);

            var botoes = new Gtk.HBox();
            // An empty expanding Fixed fills the left of the row, pushing the OK button to the
            // right edge.
            botoes.PackStart(new Gtk.Fixed(), true, true, 6);

            buttonOk = new XDctrButtonWT(ButtonType.OK);
            buttonOk.Clicked += OnButtonClicked;
            botoes.PackStart(buttonOk, false, false, 6);

            mainVBox.PackStart(botoes, false, false, 6);

            fix.Put(mainVBox, 0, 0);

            this.ShowAll();
        }

        private void OnButtonClicked(XDctrButtonWT button)
        {
            // The window is destroyed rather than hidden, so it cannot be shown again.
            Destroy();
        }
    }
}
