using System;
using Gdk;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// A table's button on the tables screen (TablesDG): the picture of its state (free, occupied,
    /// in action or ready), its number or name, and for a table in use its total and the time since
    /// it was opened. Touching it raises OnButtonClick with the table's number.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class ButtonBoardWT : EventBox
    {
        public delegate void ButtonBoardClickedHandler(int number);

        /// <summary>The table's number, given to the handlers when the button is touched.</summary>
        public event ButtonBoardClickedHandler OnButtonClick;

        /// <summary>
        /// The pictures of the states, by BoardStatus value (slot 6 is the clock shown beside the
        /// opening time); MainWindow.GlobalBoardPixbufs is this array, loaded from the skin's tables
        /// folder at start. Without it each state has a plain colour.
        /// </summary>
        public static Pixbuf[] StatusPixbufs;

        private const int ButtonWidth = 90;
        private const int ButtonHeight = 110;

        public int Number { get; }
        public decimal Total { get; }
        public BoardStatus Status { get; }
        public string Description { get; }
        public DateTime LoginDate { get; }
        public DateTime LogoutDate { get; }
        public int InitialUser { get; }

        public ButtonBoardWT(int number, decimal total, BoardStatus status, string description, DateTime loginDate, DateTime logoutDate, int initialUser)
        {
            Number = number;
            Total = total;
            Status = status;
            Description = string.IsNullOrEmpty(description) ? number.ToString() : description;
            LoginDate = loginDate;
            LogoutDate = logoutDate;
            InitialUser = initialUser;
            Build();
        }

        /// <summary>
        /// The name of a state's picture in the skin's tables folder ("unused", "occupied", "action";
        /// every other state is "ready").
        /// </summary>
        public static string GetColorStatus(int status)
        {
            if (status == (int)BoardStatus.FREE) return "unused";
            if (status == (int)BoardStatus.OPEN) return "occupied";
            if (status == (int)BoardStatus.ACTION) return "action";
            return "ready";
        }

        /// <summary>Whether the table is in use, so its total and opening time are shown.</summary>
        public bool InUse
        {
            get { return Status != BoardStatus.FREE; }
        }

        /// <summary>The time the table has been open, as hours and minutes; empty when it is free or not opened.</summary>
        public string OpenTime
        {
            get
            {
                if (!InUse || LoginDate == DateTime.MinValue || LoginDate > DateTime.Now)
                    return string.Empty;
                TimeSpan open = DateTime.Now - LoginDate;
                return ((int)open.TotalHours).ToString("00") + ":" + open.Minutes.ToString("00");
            }
        }

        private void Build()
        {
            Name = "ButtonBoardWT" + Number;
            WidthRequest = ViewUtils.scale(ButtonWidth);
            HeightRequest = ViewUtils.scaleHeight(ButtonHeight);

            Pixbuf picture = StatusPixbufs != null && (int)Status >= 0 && (int)Status < StatusPixbufs.Length ? StatusPixbufs[(int)Status] : null;
            if (picture == null)
                ModifyBg(StateType.Normal, GetStatusColor());

            var area = new Fixed { HasWindow = false };
            if (picture != null)
                area.Put(new Gtk.Image(picture.ScaleSimple(WidthRequest, HeightRequest, InterpType.Bilinear)), 0, 0);

            var text = new VBox(false, 0) { WidthRequest = WidthRequest, HeightRequest = HeightRequest };
            var name = new Label(Description) { Wrap = true, Justify = Justification.Center, WidthRequest = WidthRequest };
            name.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scaleHeight(14)));
            text.PackStart(name, true, true, 0);
            if (InUse)
            {
                var total = new Label(Total.ToString("N2"));
                text.PackStart(total, false, false, 0);
                string openTime = OpenTime;
                if (openTime.Length > 0)
                {
                    var time = new HBox(false, 2);
                    Pixbuf clock = StatusPixbufs != null && StatusPixbufs.Length > 6 ? StatusPixbufs[6] : null;
                    if (clock != null)
                        time.PackStart(new Gtk.Image(clock), false, false, 0);
                    time.PackStart(new Label(openTime), true, true, 0);
                    text.PackStart(time, false, false, 2);
                }
            }
            area.Put(text, 0, 0);
            Add(area);

            ButtonReleaseEvent += (o, args) => Click();
        }

        /// <summary>Touches the button: the handlers get the table's number (not while it is insensitive).</summary>
        public void Click()
        {
            if (Sensitive)
                OnButtonClick?.Invoke(Number);
        }

        private Gdk.Color GetStatusColor()
        {
            switch (GetColorStatus((int)Status))
            {
                case "unused": return new Gdk.Color(0x4c, 0xaf, 0x50);
                case "occupied": return new Gdk.Color(0xe5, 0x39, 0x35);
                case "action": return new Gdk.Color(0xfb, 0xc0, 0x2d);
                default: return new Gdk.Color(0x1e, 0x88, 0xe5);
            }
        }
    }
}
