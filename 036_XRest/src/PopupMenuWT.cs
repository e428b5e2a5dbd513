using Gtk;

namespace XRest
{
    /// <summary>
    /// A small window of widgets one under the other (check buttons, an OK button...), opened at the pointer by
    /// Popup and closed by its owner (Destroy) or by Escape.
    /// </summary>
    public class PopupMenuWT : Window
    {
        private readonly VBox _items = new VBox(false, 2) { BorderWidth = 4 };

        public PopupMenuWT() : base(WindowType.Popup)
        {
            var frame = new Frame { ShadowType = ShadowType.Out };
            frame.Add(_items);
            base.Add(frame);
            Modal = true;
            KeyPressEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Escape)
                    Destroy();
            };
        }

        /// <summary>Puts the widget under the ones already there.</summary>
        public new void Add(Widget widget)
        {
            _items.PackStart(widget, false, false, 0);
        }

        public void Popup()
        {
            int x, y;
            Display.GetPointer(out x, out y);
            Move(x, y);
            ShowAll();
        }
    }
}
