using System;
using System.IO;
using System.Threading;
using DiscoCardVerification;
using Gtk;
using RalnoRa.Utils;

namespace SytaRix
{
    /// <summary>
    /// The board's controller: its settings (config.xml), its database and its window. Every
    /// SecondsToRefresh seconds it looks whether the POS's open lines changed; when they did it
    /// reads them again and asks the window to rebuild the board.
    /// </summary>
    public class MainController
    {
        private static MainController singleton;
        private Timer refresh;

        /// <summary>Set when the lines changed; the window rebuilds the board on its own thread and clears it.</summary>
        public static bool NeedsGuiRefresh;

        public static MainController Singleton => singleton ?? (singleton = new MainController());

        /// <summary>The board's content is new (raised on the window's thread).</summary>
        public event System.Action NewTableContent;

        public ConfigurationModel Configuration { get; set; }

        public Database Database { get; private set; }

        public MainWindow View { get; private set; }

        private MainController()
        {
            Configuration = File.Exists(Constants.ConfigurationFileUri)
                ? XmlSerializable.DeserializeFromXML<ConfigurationModel>(Constants.ConfigurationFileUri)
                : new ConfigurationModel();
        }

        /// <summary>Opens the database and the board at the configured size, and starts looking at the lines.</summary>
        public void Start()
        {
            Database = Configuration.DatabaseType == Enums.DatabaseType.MYSQL
                ? new MySQL(Configuration.MysqlHost, Configuration.MySqlPort, Configuration.MysqlUsername, Configuration.MysqlPassword, Configuration.MysqlDatabaseName)
                : (Database)new SQLite(Configuration.DatabaseURI);
            Database.DocumentsBodysModel.LoadItems();

            Gdk.Screen screen = Gdk.Screen.Default;
            int width = Configuration.UseFullScreen ? screen.Width : Configuration.ScreenWidth;
            int height = Configuration.UseFullScreen ? screen.Height : Configuration.ScreenHeight;
            ViewUtils.ScreenWidth = width;
            ViewUtils.ScreenHeight = height;
            View = new MainWindow(this, width, height);
            NewTableContent?.Invoke();

            refresh = new Timer(state => LookAtLines(), null, Configuration.SecondsToRefresh * 1000, Configuration.SecondsToRefresh * 1000);
        }

        /// <summary>Reads the lines again when they changed since the last look.</summary>
        public void LookAtLines()
        {
            DocumentsBodysModelSQL lines = Database.DocumentsBodysModel;
            if (lines.IsTempDocumentsBodysChanged(Configuration.Terminal ?? "", Configuration.BoardsToExclude ?? ""))
            {
                lines.GetAllTempDocumentsBodys(false, Configuration.Terminal ?? "", Configuration.ShowByOrders, Configuration.OrderDesc, Configuration.BoardsToExclude ?? "");
                NeedsGuiRefresh = true;
            }
        }

        /// <summary>After new settings: the board opens again on them.</summary>
        public void RestartApplication()
        {
            refresh?.Dispose();
            View?.Destroy();
            NewTableContent = null;
            Start();
        }

        public void ExitApplication()
        {
            refresh?.Dispose();
            Application.Quit();
        }
    }
}
