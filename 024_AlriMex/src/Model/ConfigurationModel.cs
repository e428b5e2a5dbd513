/*
 * Plain settings object that MainController reads from an XML file. It holds the database choice
 * and connection details, colours and screen placement, customer search options, required customer
 * fields and the terminal id. Its constructor sets the defaults MainController uses when the file
 * cannot be read.
 */
using Gdk;
using Enums = DiscoCardVerification.Enums;

namespace AlriMex.Model {
	public class ConfigurationModel
	{
		private string logoURI;
		private string locationDatabase;
		/// <summary>
		/// LoadDatabase builds a database only for SQLITE or MYSQL; any other value leaves
		/// MainController without one.
		/// </summary>
		private Enums.DatabaseType databaseType;
		private Gdk.Color backgroundColor;
		private Gdk.Color boxesColor;
		private bool keyboardEnabled;
		private bool automaticUserId;
		/// <summary>
		/// Read only when DatabaseType is SQLITE; the five Mysql fields below are read only when it
		/// is MYSQL.
		/// </summary>
		private string databaseURI;
		private string mysqlHost;
		private int mysqlPort;
		private string mysqlUsername;
		private string mysqlPassword;
		private string mysqlDatabaseName;

		private bool searchByName;
		private bool searchByVat;
		private bool searchByAddress;
		private bool searchByTelephone;
        private bool isBlockingCustomersLessThan18;

        /// <summary>
        /// MainController turns this into a string to ask for messages addressed to this terminal.
        /// </summary>
        private int terminalId;

        public string MysqlPassword { get => mysqlPassword; set => mysqlPassword = value; }
        public string MysqlDatabaseName { get => mysqlDatabaseName; set => mysqlDatabaseName = value; }

        public bool SearchByAddress { get => searchByAddress; set => searchByAddress = value; }
        public bool SearchByName { get => searchByName; set => searchByName = value; }
        public bool IsBlockingCustomersLessThan18 { get => isBlockingCustomersLessThan18; set => isBlockingCustomersLessThan18 = value; }
        public bool SearchByTelephone { get => searchByTelephone; set => searchByTelephone = value; }
        public bool SearchByVat { get => searchByVat; set => searchByVat = value; }
        public string MysqlUsername { get => mysqlUsername; set => mysqlUsername = value; }
        public string LogoURI { get => logoURI; set => logoURI = value; }
        public string DatabaseURI { get => databaseURI; set => databaseURI = value; }
        public string MysqlHost { get => mysqlHost; set => mysqlHost = value; }
        public int MysqlPort { get => mysqlPort; set => mysqlPort = value; }
        public string LocationDatabase { get => locationDatabase; set => locationDatabase = value; }
        public Enums.DatabaseType DatabaseType { get => databaseType; set => databaseType = value; }
        public Gdk.Color BackgroundColor { get => backgroundColor; set => backgroundColor = value; }
        public Gdk.Color BoxesColor { get => boxesColor; set => boxesColor = value; }
        public bool KeyboardEnabled { get => keyboardEnabled; set => keyboardEnabled = value; }
        public bool AutomaticUserId { get => automaticUserId; set => automaticUserId = value; }
        public int TerminalId { get => terminalId; set => terminalId = value; }

        /// <summary>
        /// No defaults are set for these or the screen settings, so they start false or 0.
        /// </summary>
        public bool RequiresName { get; set; }
		public bool RequiresRG { get; set; }
		public bool RequiresCPF { get; set; }
		public bool RequiresBirthDate { get; set; }
		public bool RequiresGender { get; set; }
		public bool RequiresPhone { get; set; }
		public bool RequiresEmail { get; set; }
		public bool RequiresObs { get; set; }

		public int ScreenToAppear { get; set; }
		public bool UseFullScreen { get; set; }
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }

        /// <summary>
        /// Background becomes white and all four search options are on; keyboard, automatic user id
        /// and under-18 blocking stay false, and the boxes colour keeps its default value.
        /// </summary>
        public ConfigurationModel()
        {
            BackgroundColor = new Gdk.Color(255, 255, 255);
            searchByAddress = true;
            searchByName = true;

            searchByTelephone = true;
            searchByVat = true;
		}
	}
}
