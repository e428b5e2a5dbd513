using DiscoCardVerification;
using RalnoRa.Utils;

namespace SytaRix
{
    /// <summary>The board's settings, kept in config.xml (Constants.ConfigurationFileUri).</summary>
    public class ConfigurationModel
    {
        public Gdk.Color BackgroundColor { get; set; } = new Gdk.Color(60, 60, 60);
        public Gdk.Color BoxesColor { get; set; } = new Gdk.Color(0, 102, 153);

        public Enums.DatabaseType DatabaseType { get; set; } = Enums.DatabaseType.SQLITE;
        /// <summary>The SQLite file, the installation's POS database unless set.</summary>
        public string DatabaseURI { get; set; } = Constant.PathDatabase + "xd.db";
        public string MysqlHost { get; set; } = "";
        public int MySqlPort { get; set; } = 3306;
        public string MysqlUsername { get; set; } = "";
        public string MysqlPassword { get; set; } = "";
        public string MysqlDatabaseName { get; set; } = "";

        /// <summary>The printers (1 to 20, comma separated) whose items the board shows; empty shows all.</summary>
        public string Terminal { get; set; } = "";
        /// <summary>Tables (comma separated) the board leaves out.</summary>
        public string BoardsToExclude { get; set; } = "";
        /// <summary>Seconds between two looks at the POS's open tables.</summary>
        public int SecondsToRefresh { get; set; } = 10;

        /// <summary>A closed table's items are written as kitchen requests for the POS.</summary>
        public bool NotifyXD { get; set; }
        /// <summary>The tables' state (prepared items, closed tables) is kept between starts.</summary>
        public bool SaveState { get; set; }
        /// <summary>Lines read before stay on the board beside the new ones.</summary>
        public bool IsShowingClosedRequests { get; set; }
        public bool PlaySoundOnChanges { get; set; }
        public bool ShowByOrders { get; set; }
        public bool OrderDesc { get; set; }

        public bool UseFullScreen { get; set; }
        public int ScreenToAppear { get; set; }
        public int ScreenWidth { get; set; } = 1024;
        public int ScreenHeight { get; set; } = 768;
    }
}
