/*
 * Shows a small undecorated dialog with a flavor heading and a comment entry, and hands back the
 * entered comment through ItemReturn. SelectItem runs it modally; Cancel returns an empty string,
 * while OK, Enter with text, or closing the on-screen keyboard with text return the entry's text.
 * Closing the window itself destroys it without setting ItemReturn, so SelectItem then returns
 * null.
 */
using Gdk;
using Gtk;
using Pango;
using RalnoRa.Utils;

namespace XRest
{
    public class PizzaCommentUI : Dialog
    {
        private Gtk.Window parentWindow;

        private VBox _MainVBox;

        private Fixed _MainFixed;

        private VBox vboxControls;

        private Gtk.Entry entryComment;

        private string Flavor;

        private int winWidth = ViewUtils.scale(480);

        private int winHeight = ViewUtils.scaleHeight(250);

        /// <summary>
        /// Null until Cancel, OK, Enter or the on-screen keyboard path sets it.
        /// </summary>
        public string ItemReturn;

        public PizzaCommentUI(Gtk.Window parent, string flavor)
        {
            parentWindow = parent;

            TransientFor = parent;

            TypeHint = Gdk.WindowTypeHint.Dialog;

            Flavor = flavor;

            SetSizeRequest(winWidth, winHeight);

            MyBuild();

            DeleteEvent += delegate
            {
                Destroy();
            };
        }
        
        private void MyBuild()
        {
            Name = "XRest.PizzaCommentUI";

            Title = string.Format("");

            TypeHint = Gdk.WindowTypeHint.Utility;

            WindowPosition = Gtk.WindowPosition.CenterOnParent;

            Decorated = false;

            WidthRequest = winWidth;

            HeightRequest = winHeight;

            // Drops the Dialog's built-in VBox so the Fixed with its own layout becomes the only
            // child.
            Remove(base.VBox);

            _MainFixed = new Gtk.Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, winWidth, winHeight);

            _MainFixed.WidthRequest = winWidth;

            _MainFixed.HeightRequest = winHeight;

            _MainVBox = new VBox();

            _MainVBox.Spacing = 10;

            _MainVBox.BorderWidth = 15u;

            _MainVBox.WidthRequest = winWidth;

            _MainVBox.HeightRequest = winHeight;

            _MainFixed.Put(_MainVBox, 0, 0);

            vboxControls = new VBox();

            vboxControls.Spacing = 10;

            vboxControls.BorderWidth = 15u;
            
            _MainVBox.PackStart(vboxControls, expand: true, fill: true, 3u);

            DrawWidgets();

            HBox w = new HBox();

            XDctrButtonWT b = new XDctrButtonWT(ButtonType.Cancel);

            b.Clicked += delegate
            {
                ReturnValue("");
            };

            w.PackStart(b, expand: true, fill: true, 3u);

            b = new XDctrButtonWT(ButtonType.Ok);

            b.Clicked += delegate
            {
                ReturnValue(entryComment.Text);
            };

            w.PackStart(b, expand: true, fill: true, 3u);

            _MainVBox.PackStart(w, expand: true, fill: true, 3u);
            
            Add(_MainFixed);

            // Show() alone maps only the window, so the children are shown explicitly first.
            if (base.Child != null)
            {
                base.Child.ShowAll();
            }

            Show();
        }

        private void DrawWidgets()
        {
            Gtk.HBox hBox = new Gtk.HBox();

            Label label1 = new Gtk.Label(Flavor);

            label1.ModifyFont(Pango.FontDescription.FromString("Cambria 18"));

            label1.ModifyFg(StateType.Normal, new Gdk.Color(byte.MaxValue, byte.MaxValue, byte.MaxValue));

            // Flavor is escaped before going into markup so characters such as '&' or '<' render
            // literally; 'OBS:' below is a fixed literal with nothing to escape.
            label1.Markup = "<b>" + GLib.Markup.EscapeText(label1.Text) + "</b>";
            
            vboxControls.PackStart(label1, expand: false, fill: false, 3u);
            
            label1 = new Gtk.Label("OBS:");

            label1.ModifyFont(Pango.FontDescription.FromString("Calibri 18"));

            label1.ModifyFg(StateType.Normal, new Gdk.Color(byte.MaxValue, byte.MaxValue, byte.MaxValue));

            label1.Markup = "<b>" + label1.Text + "</b>";

            XDctrButtonWT xDctrButtonWT = new XDctrButtonWT(ButtonType.KeyBoard);

            xDctrButtonWT.SetSizeRequest(ViewUtils.scale(40), ViewUtils.scaleHeight(50));

            xDctrButtonWT.Clicked += OpenObsKeyboard;

            entryComment = new Gtk.Entry();

            entryComment.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(50));

            entryComment.ModifyFont(Pango.FontDescription.FromString("Calibri 12"));

            entryComment.KeyReleaseEvent += OnObsKeyReleaseEvent;

            hBox.PackStart(label1, expand: false, fill: false, 3u);

            hBox.PackStart(entryComment, expand: false, fill: false, 3u);

            hBox.PackStart(xDctrButtonWT, expand: false, fill: false, 3u);

            vboxControls.PackStart(hBox, expand: false, fill: false, 3u);
        }

        /// <summary>
        /// Opens KeyboardWT on the comment entry; when that keyboard is destroyed with text in the
        /// entry, the dialog returns that text at once.
        /// </summary>
        private void OpenObsKeyboard(XDctrButtonWT button)
        {
            KeyboardWT keyboard = new KeyboardWT(this, ref entryComment, false);

            keyboard.Modal = true;

            ShowAll();

            entryComment.GrabFocus();

            keyboard.Destroyed += delegate
            {
                if (!string.IsNullOrEmpty(entryComment.Text))
                {
                    ReturnValue(entryComment.Text);
                }
            };
        }

        private void OnObsKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Enter on an empty entry does nothing and the dialog stays open.
            if (args.Event.Key == Gdk.Key.Return && !string.IsNullOrEmpty(entryComment.Text))
            {
                ReturnValue(entryComment.Text);
            }
        }

        /// <summary>
        /// Destroying the dialog ends the Run() in SelectItem.
        /// </summary>
        private void ReturnValue(string text)
        {
            ItemReturn = text;

            Destroy();
        }

        /// <summary>
        /// Blocks until one of the return paths or a window close destroys the dialog, then returns
        /// ItemReturn.
        /// </summary>
        public string SelectItem()
        {
            Modal = true;

            this.Run();

            Destroy();

            return ItemReturn;
        }

    }
}
