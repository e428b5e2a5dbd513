using System;
using System.Globalization;
using Gtk;

namespace VelteNex
{
    /// <summary>
    /// The monitor's window: for the session shown, the income of each card series and of each
    /// terminal, and the cards by status, refreshed every DiscoOnlineInterval seconds; another
    /// session date may be typed to see that day.
    /// </summary>
    public class MainWindow : Window
    {
        private readonly MainController controller;
        private readonly Entry sessionEntry = new Entry { WidthChars = 10 };
        private readonly ListStore series = new ListStore(typeof(string), typeof(int), typeof(string));
        private readonly ListStore terminals = new ListStore(typeof(int), typeof(string));
        private readonly ListStore cards = new ListStore(typeof(string), typeof(int), typeof(string));

        public MainWindow(MainController controller) : base("VelteNex")
        {
            this.controller = controller;
            SetDefaultSize(900, 500);
            DeleteEvent += (o, args) => Application.Quit();

            var show = new Button("Show");
            show.Clicked += (o, args) => ChangeSession();
            sessionEntry.Activated += (o, args) => ChangeSession();
            var session = new HBox(false, 6);
            session.PackStart(new Label("Session"), false, false, 0);
            session.PackStart(sessionEntry, false, false, 0);
            session.PackStart(show, false, false, 0);

            var lists = new HBox(true, 6);
            lists.PackStart(List("Series", series, "Series", "Cards", "Total"), true, true, 0);
            lists.PackStart(List("Terminals", terminals, "Terminal", "Total"), true, true, 0);
            lists.PackStart(List("Cards", cards, "Status", "Cards", "Total"), true, true, 0);

            var page = new VBox(false, 6) { BorderWidth = 6 };
            page.PackStart(session, false, false, 0);
            page.PackStart(lists, true, true, 0);
            Add(page);

            Refresh();
            GLib.Timeout.Add((uint)Math.Max(1, MainController.RefreshInterval) * 1000, () =>
            {
                Refresh();
                return true;
            });
        }

        /// <summary>The session's income and cards read again from the database.</summary>
        public void Refresh()
        {
            sessionEntry.Text = controller.SessionDate.ToString("yyyy-MM-dd");
            series.Clear();
            foreach (SeriesOnlineIncomeController.SeriesStruct serie in new SeriesOnlineIncomeController(controller).RetrieveSeriesOnlineIncomeList())
                series.AppendValues(serie.SerieName, serie.TotalCount, serie.Total.ToString("0.00"));
            terminals.Clear();
            foreach (TerminalsOnlineIncomeController.TotbyTerminalStruct terminal in new TerminalsOnlineIncomeController(controller).RetrieveTerminalsOnlineIncomeList())
                terminals.AppendValues(terminal.Number, terminal.Total.ToString("0.00"));
            cards.Clear();
            foreach (XCardOnlineStatusController.StatusCards status in new XCardOnlineStatusController(controller).RetrieveCardsByStatus())
                cards.AppendValues(status.CardStatus, status.TotalCards, status.TotalIncome.ToString("0.00"));
        }

        /// <summary>Shows the session of the date typed (yyyy-MM-dd); another text is ignored.</summary>
        private void ChangeSession()
        {
            DateTime date;
            if (!DateTime.TryParseExact(sessionEntry.Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return;
            controller.SessionDate = date;
            new XCardOnlineStatusController(controller).ChangeSessionDate(date);
            Refresh();
        }

        private static Widget List(string title, ListStore store, params string[] headers)
        {
            var view = new TreeView(store);
            for (int i = 0; i < headers.Length; i++)
                view.AppendColumn(headers[i], new CellRendererText(), "text", i);
            var scroll = new ScrolledWindow();
            scroll.Add(view);
            var frame = new Frame(title);
            frame.Add(scroll);
            return frame;
        }
    }
}
