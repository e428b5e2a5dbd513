/*
 * Shows a waiting overlay: a white panel centered in a fixed-size area, holding a blue-bordered
 * spinner animation and, optionally, a close icon. When built with a content parent, Start and
 * Stop run on the GTK main thread through Application.Invoke and add the overlay to that parent
 * first if it is missing. After each Start, the first expose hooks key release on the toplevel
 * window. From then on, a space key release or a double click on the spinner opens a SnakeWindow
 * until Stop unhooks it.
 */
using System;
using Gtk;
using System.Linq;

namespace XRest
{
    public class WaitingWT : Gtk.Fixed
    {
        private Window _parent;
        private Fixed _contentParent;
        private Fixed _content;
        private EventBox _close;
        private int _innerWidth = RalnoRa.Utils.ViewUtils.scale(300);
        private int _innerHeight = RalnoRa.Utils.ViewUtils.scaleHeight(200);
        public EventHandler ClosedEvent = null;

        public WaitingWT(Fixed contentParent)
        {
            _contentParent = contentParent;
            // An allocation of 1x1 means the parent has not been laid out yet, so building waits
            // for the parent's first expose, when its real size is known.
            if (_contentParent.Allocation.Width == 1 && _contentParent.Allocation.Height == 1)
                _contentParent.ExposeEvent += ContentParent_ExposeEvent;
            else
                Build(_contentParent.Allocation.Width, _contentParent.Allocation.Height);
        }

        public WaitingWT(int width, int height)
        {
            Build(width, height);
        }

        private void ContentParent_ExposeEvent(object o, ExposeEventArgs args)
        {
            // Unsubscribing first makes the deferred Build run once only.
            _contentParent.ExposeEvent -= ContentParent_ExposeEvent;
            Build(_contentParent.Allocation.Width, _contentParent.Allocation.Height);
        }

        private void Build(int width, int height)
        {
            // The inner panel is clamped to the overlay size. For example, width 250 against a
            // scaled 300 gives a panel 250 wide.
            if (_innerWidth > width)
                _innerWidth = width;

            if (_innerHeight > height)
                _innerHeight = height;

            var image = new Gtk.Image();
            image.PixbufAnimation = new Gdk.PixbufAnimation(RalnoRa.Utils.Constant.PathImageControls + "spinner.gif"); ;

            var imageBox = new EventBox
            {
                Child = image,
                BorderWidth = (uint)RalnoRa.Utils.ViewUtils.scale(7)
            };
            imageBox.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
            imageBox.ButtonPressEvent += ShowSnake;

            var eventBox = new EventBox
            {
                Child = imageBox,
                WidthRequest = _innerWidth,
                HeightRequest = _innerHeight
            };
            eventBox.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));

            _close = new EventBox
            {
                Child = new Gtk.Image()
                {
                    Pixbuf = new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageCommonControls + "cross.png", RalnoRa.Utils.ViewUtils.scale(25), RalnoRa.Utils.ViewUtils.scaleHeight(25))
                }
            };
            _close.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
            _close.ButtonPressEvent += delegate
            {
                if (ClosedEvent != null)
                    ClosedEvent(this, new EventArgs());
            };
            _close.ShowAll();

            _content = new Fixed
            {
                Child = eventBox,
                WidthRequest = _innerWidth,
                HeightRequest = _innerHeight
            };

            SetSizeRequest(width, height);
            // Destroying the overlay runs Stop, which detaches the key handler from the toplevel
            // window.
            DestroyEvent += delegate
            {
                Stop();
            };
            // A windowless event box of the full requested size fills the area behind the centered
            // panel.
            Add(new EventBox { Visible = true, VisibleWindow = false, WidthRequest = width, HeightRequest = height });
            // Centers the panel. For example, width 800 with an inner width of 300 puts it at x =
            // 250.
            Put(_content, (width - _innerWidth) / 2, (height - _innerHeight) / 2);
        }

        public void Start()
        {
            // Built from a width and height, the overlay has no content parent, so the caller must
            // add it to a container and call Start on the GTK thread.
            if (_contentParent == null)
                Starting();
            else
                Application.Invoke(delegate
                {
                    if (!_contentParent.Children.Contains(this))
                        _contentParent.Add(this);

                    Starting();
                });
        }

        public void Stop()
        {
            if (_contentParent == null)
                Stoping();
            else
                Application.Invoke(delegate
                {
                    if (!_contentParent.Children.Contains(this))
                        _contentParent.Add(this);

                    Stoping();
                });
        }

        private void Starting()
        {
            Visible = true;
            // Hooking the window waits for the first expose, because Parent and its window are
            // only reliable once the overlay has been drawn.
            ExposeEvent += WaitingExposeEvent;
            ShowAll();
        }

        private void Stoping()
        {
            Visible = false;
            // Clearing _parent makes ShowSnake ignore events until the next Start and expose hook
            // the window again.
            if (_parent != null)
                _parent.KeyReleaseEvent -= ShowSnake;
            _parent = null;
        }

        private void WaitingExposeEvent(object sender, EventArgs e)
        {
            // One-shot handler: it is re-added by each Starting call.
            ExposeEvent -= WaitingExposeEvent;

            _parent = Parent.GetParentWindow();
            if (_parent != null)
                _parent.KeyReleaseEvent += ShowSnake;

            // The close icon is added or removed depending on whether ClosedEvent has a handler at
            // this moment, so ClosedEvent must be set before Start.
            if (ClosedEvent != null)
            {
                if (!_content.Children.Contains(_close))
                    _content.Put(_close, _innerWidth - RalnoRa.Utils.ViewUtils.scale(34), RalnoRa.Utils.ViewUtils.scale(9));
            }
            else if (_content.Children.Contains(_close))
                _content.Remove(_close);
        }

        private void ShowSnake(object sender, EventArgs e)
        {
            // Acts only while hooked and visible, on a space key release from the window or a
            // double click (TwoButtonPress) on the spinner. Each qualifying event opens a new
            // SnakeWindow.
            if (_parent != null && Visible && e != null &&
                (e is KeyReleaseEventArgs && ((KeyReleaseEventArgs)e).Event.Key == Gdk.Key.space ||
                e is ButtonPressEventArgs && ((ButtonPressEventArgs)e).Event.Type == Gdk.EventType.TwoButtonPress))
                new SnakeWindow(_parent, 400, 300);
        }
    }
}
