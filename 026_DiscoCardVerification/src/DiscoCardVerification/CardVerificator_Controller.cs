/*
 * Checks cards on a terminal. On construction it reads preferences from config.xml, connects to
 * SQLite or MySQL as they specify, and preloads blocked cards, the session date, series discounts
 * and barcode masks. Most card queries then open and close the shared Database around their SQL
 * and filter closed documents by the loaded session date. They cover a card's open lines in the
 * temporary table, its last closed document and its minimum consumption. The instance from
 * GetInstance is also the connection source for ConfigBO and InboxBO, and LoadInBoxConfig starts a
 * timer that polls the inbox and shows messages on the view.
 */
#region Usings

using Cairo;
using Gdk;
using Gtk;
using MySql.Data.MySqlClient;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Timers;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using ZennoVex;
using Timer = System.Timers.Timer;
using DataTable = System.Data.DataTable;
using System.Data;

#endregion

namespace DiscoCardVerification
{
    public class CardVerificator_Controller
    {
        #region Atributes

        /// <summary>
        /// Connection wrapper assigned in LoadDatabase. It stays null when config.xml can't be read
        /// or the database type is unknown, which is why IsOpenTablesOnceIsEnable and
        /// IsInitializedCardsOnly check for null before querying.
        /// </summary>
        private Database database;

        /// <summary>
        /// Series ranges with their minimum consumption, loaded once at startup;
        /// RetrieveMinimumConsumptionForCard searches them by card number.
        /// </summary>
        private List<SeriesDiscountBE> _consumosMinimos;

        public Database Database
        {
            get { return database; }
            set { database = value; }
        }



        /// <summary>
        /// Static, so every controller shares one list; each run of LoadPreferences overwrites it.
        /// </summary>
        private static List<BarcodeMaskBE> _barcodeMasksList;
        private List<LockedCardsBE> _globalBlockedCards;

        private CardVerificatorDG _view;
        private PreferencesBE _preferences;
        /// <summary>
        /// Session date read from the database at startup. Its date part filters DocumentsHeaders
        /// and DocumentsBodys, and GetCurrentSessionDate joins it with the local clock time.
        /// </summary>
        private DateTime _sessionDate;
        /// <summary>
        /// Chooses the SQL cast spelling in the XConfig flag queries and the shorter inbox polling
        /// interval.
        /// </summary>
        private bool _isMySql;

        /// <summary>
        /// For SQLite, the database URI with "xd.db" removed; empty for MySQL.
        /// </summary>
        public string DbPath;

        /// <summary>
        /// Inbox polling timer, created only by LoadInBoxConfig. Its Elapsed handler runs off the
        /// GTK main thread, so view calls go through Application.Invoke.
        /// </summary>
        private Timer _timerMessage;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the shared instance on first call and returns the same one afterwards; creating
        /// it loads preferences and connects to the database.
        /// </summary>
        public static CardVerificator_Controller GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CardVerificator_Controller();
            }
            return _instance;
        }

        /// <summary>
        /// The constructor is public and does the full load, so a directly built controller is
        /// separate from the one GetInstance returns, which is the one ConfigBO and InboxBO query.
        /// </summary>
        public CardVerificator_Controller()
        {
            LoadPreferences();
        }

        #endregion

        


        #region Properties

        public List<SeriesDiscountBE> SeriesDiscount
        {
            get { return _consumosMinimos; }
            set { _consumosMinimos = value; }
        }


        public List<LockedCardsBE> GlobalBlockedCards
        {
            get { return _globalBlockedCards; }
            set { _globalBlockedCards = value; }
        }

        public static List<BarcodeMaskBE> BarcodeMasksList
        {
            get { return _barcodeMasksList; }
            set { _barcodeMasksList = value; }
        }
        public CardVerificatorDG View
        {
            get { return _view; }
            set { _view = value; }
        }

        public PreferencesBE Preferences
        {
            get { return _preferences; }
            set { _preferences = value; }
        }

        #endregion

        private static CardVerificator_Controller _instance;
        
        /// <summary>
        /// Método para inicializar a página inicial.
        /// </summary>
        public CardVerificatorDG RetrieveNewView()
        {
            // Each call builds a new view and replaces _view, which the inbox timer later uses to
            // show messages.
            _view = new CardVerificatorDG(this);

            return _view;
        }

        
        
        /// <summary>
        /// Two independent stages. An exception while reading config.xml or connecting switches to
        /// default preferences with no database. The second stage preloads lookup data, and any
        /// failure there is only logged, leaving the fields after the failing call unset.
        /// </summary>
        private void LoadPreferences()
        {
            try
            {
                // LoadDatabase runs only after deserialization succeeds, and an exception from
                // either step puts the defaults below in place.
                _preferences = XMLStringSerializer.XmlDeserializeFromString<PreferencesBE>("config.xml", false);
                LoadDatabase();
            }
            catch (Exception)
            {
                // Defaults put the terminal in card consultation mode with pictures, video and
                // customer photos off and an empty database URI; DatabaseType is not set here.
                _preferences = new PreferencesBE()
                {
                    BackgroundColor = UIUtils.ToGdkColor(new Cairo.Color(1, 0, 0)),
                    WindowColor = new Gdk.Color(255, 255, 255),
                    TextColor = new Gdk.Color(255, 255, 255),
                    TerminalType = Enums.TerminalType.CARD_CONSULTATION,
                    PictureEnabled = false,
                    VideoEnabled = false,
                    TerminalId = 0,
                    CardPrefix = "",
                    CardSufix = "",
                    DatabaseURI = string.Empty,
                    ShowCustomerPhotoEnabled=false,
                    TerminalCloseCardsToZero=false
                };
            }
            try
            {
                // After a fallback these controllers receive a null database. An exception in any
                // call skips the loads after it.
                GlobalBlockedCards = new LockedCardController(_preferences, database).GetList();

                _sessionDate = new XCardController(database).GetSessionDate();

                _consumosMinimos = new SeriesDiscountController(database).RetrieveSeriesDiscount( _preferences);

                _barcodeMasksList = RetrieveBarcodeMasksList(_preferences);

                // The returned flag is not stored; the call only reads XConfig.
                IsOpenTablesOnceIsEnable();
            }
            catch (Exception ex)
            {
                Functions.Log(ex);
            }

        }

        #region Private
        /// <summary>
        /// Builds two connections from the same preferences: the Database object used by this
        /// controller's queries, and a DbUniversal registered as Db.CurrentDatabase and connected,
        /// which updateCardStatus uses.
        /// </summary>
        private void LoadDatabase()
        {
            DbUniversal dbUnivesal = new DbUniversal();
            switch (_preferences.DatabaseType)
            {
                case Enums.DatabaseType.SQLITE:
                    _isMySql = false;
                    DbPath = Preferences.DatabaseURI.Replace("xd.db", "");
                    database = new SQLite(_preferences.DatabaseURI);
                    dbUnivesal.DbType = 2;
                    dbUnivesal.Server = "";
                    dbUnivesal.Port = 0;
                    dbUnivesal.UserName = "";
                    dbUnivesal.Password = "";
                    dbUnivesal.Database = _preferences.DatabaseURI;
                    dbUnivesal.ExtraOptions = IniFile.DbExtraOptions;
                    dbUnivesal.Driver = IniFile.DbDriver;
                    break;
                case Enums.DatabaseType.MYSQL:
                    _isMySql = true;
                    DbPath = "";
                    // A port of zero or below is replaced with 3308 and written back into the
                    // preferences, so both connections built below get the same port.
                    if (_preferences.MysqlPort <= 0)
                    {
                        _preferences.MysqlPort = 3308;
                    }
                    database = new MySQL(_preferences.MysqlHost, _preferences.MysqlPort, _preferences.MysqlUsername,
                        _preferences.MysqlPassword, _preferences.MysqlDatabaseName);
                    dbUnivesal.DbType = 1;
                    dbUnivesal.Server = _preferences.MysqlHost;
                    dbUnivesal.Port = _preferences.MysqlPort;
                    dbUnivesal.UserName = _preferences.MysqlUsername;
                    dbUnivesal.Password = _preferences.MysqlPassword;
                    dbUnivesal.Database = _preferences.MysqlDatabaseName;
                    dbUnivesal.ExtraOptions = IniFile.DbExtraOptions;
                    dbUnivesal.Driver = IniFile.DbDriver;
                    break;
                // An unknown type leaves database unassigned, but the unfilled DbUniversal is
                // still registered and Db.Connect is still called.
                default:
                    Console.WriteLine("Tipo de base de dados desconhecida...");
                    break;
            }

            Db.CurrentDatabase = dbUnivesal;
            Db.Connect();
        }

        #endregion

        #region Public Methods

       /// <summary>
       /// Starts inbox polling only on card consultation terminals whose stored inbox configuration
       /// has ActivateInbox set; otherwise it returns without creating a timer. The interval is 3
       /// seconds for MySQL and 7 seconds for SQLite.
       /// </summary>
       public void LoadInBoxConfig()
       {
            if (Preferences.TerminalType != Enums.TerminalType.CARD_CONSULTATION)
            {
                return;
            }

            InboxConfigBE inboxConfig = new InboxConfigBE(false);

            // DbSelect fills inboxConfig in place. When it fails, a fresh instance built the same
            // way replaces anything it may have partly filled.
            if (!ConfigBO.GetInstance().DbSelect(inboxConfig))
            {
                inboxConfig = new InboxConfigBE(false);
            }

            if (!inboxConfig.ActivateInbox)
            {
                return;
            }

            _timerMessage = new Timer(_isMySql ? 3000 : 7000);
            _timerMessage.Elapsed += OnTimerMessageElapsed;
            _timerMessage.Enabled = inboxConfig.ActivateInbox;
            _timerMessage.Start();
        }

        
        /// <summary>
        /// Fetches text messages addressed to this terminal's id. For each one it pauses the timer,
        /// queues the dialog on the GTK main thread and deletes the message from Inbox at once,
        /// without waiting for the dialog. The timer is re-enabled inside the queued callback after
        /// the dialog call returns.
        /// </summary>
        private void OnTimerMessageElapsed(object sender, ElapsedEventArgs e)
        {
            List<InboxBE> inboxMessageList;
            if (!InboxBO.GetInstance().CheckMessages(Preferences.TerminalId.ToString(), InboxBE.InboxMessageType.MessageText, out inboxMessageList))
            {
                return;
            }

            foreach (InboxBE message in inboxMessageList)
            {
                string messageTitle = "Mensagem do Terminal " + message.Sender;

                _timerMessage.Enabled = false;
                Application.Invoke((a, @as) =>
                {
                    _view.ShowInboxMessage(message.Priority, messageTitle, message.Message);
                    _timerMessage.Enabled = true;
                });
                InboxBO.GetInstance().DbDelete(message);
            }

            
        }


        #endregion



        #region private Methods

        #region ConsumosMinimos

        /// <summary>
        /// Maps each row's ItemKeyId, ItemDescription, Total and Quantity columns to a
        /// DocumentBodyBE. Total and Quantity go through decimal.Parse in the current culture, so
        /// text that isn't a decimal there throws FormatException.
        /// </summary>
        private List<DocumentBodyBE> DataTableToList(DataTable queryResultDT)
        {

            List<DocumentBodyBE> list_deserialized = new List<DocumentBodyBE>();

            for (int i = 0; i < queryResultDT.Rows.Count; i++)
            {
                list_deserialized.Add(
                    new DocumentBodyBE()
                    {
                        ItemKeyId = queryResultDT.Rows[i]["ItemKeyId"].ToString(),
                        ItemDescription = queryResultDT.Rows[i]["ItemDescription"].ToString(),
                        Total = decimal.Parse(queryResultDT.Rows[i]["Total"].ToString()),
                        Quantity = decimal.Parse(queryResultDT.Rows[i]["Quantity"].ToString())
                    });
            }
            return list_deserialized;
        }

          /// <summary>
          /// Takes the last series range that contains cardId, with both ends inclusive, so when
          /// ranges overlap the later entry in the loaded list wins. Example: ranges 1–100 at 10
          /// and 50–60 at 20 give 20 for card 55 and 10 for card 70. A card outside every range
          /// gets 0.
          /// </summary>
          public decimal RetrieveMinimumConsumptionForCard(int cardId)
        {
            var minimumConsumption = 0.0m;
            var valor = _consumosMinimos.Where(x => cardId >= x.StartSerie && cardId <= x.EndSerie).LastOrDefault();

            if (valor != null)
            {
                minimumConsumption = valor.MinConsumption;
            }
            else
            {
                minimumConsumption = 0.0m;
            }
            return minimumConsumption;
        }

        /// <summary>
        /// Returns the sum of Total over the card's rows in tmpdocumentstables. When the card has
        /// no rows, SUM yields NULL, the parse fails and 0 is returned.
        /// </summary>
        public decimal CardHasTemporaryDocuments(int cardId)
        {
            decimal total = 0.0m;
            database.OpenConnection();
            DataTable queryResultDT = new DataTable();
            queryResultDT = database.GetDataTable("select SUM(Total) as Total from tmpdocumentstables where salezoneareaobjectid = " + cardId);
            if (queryResultDT != null)
            {
                decimal.TryParse(queryResultDT.Rows[0][0].ToString(), out total);
            }
            database.CloseConnection();
            return total;

        }

        public int CopyTemporaryDocumentsToHistory(int cardId)
        {
            database.OpenConnection();
            // Two statements in one command: first every temporary row for the card is appended to
            // documentsbodysopen, then those rows are deleted from tmpdocumentstables. SELECT *
            // only works if both tables have the same column layout.
            int queryResult = database.ExecuteCommand("INSERT INTO documentsbodysopen SELECT * FROM tmpdocumentstables where SaleZoneAreaObjectId = " + cardId + "; delete from tmpdocumentstables where SaleZoneAreaObjectId = " + cardId+";");
            database.CloseConnection();
            return queryResult;
        }

        /// <summary>
        /// Returns the card's still-open lines from TmpDocumentsTables: null when the query returns
        /// no table, an empty list when there are no rows.
        /// </summary>
        public List<DocumentBodyBE> RetrieveNonClosedDocumentBodyListForCard(int cardId)
        {
            List<DocumentBodyBE> _documentsBody = new List<DocumentBodyBE>();

            DataTable queryResultDT = new DataTable();
            database.OpenConnection();
            queryResultDT = database.GetDataTable("SELECT * FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = " + cardId);
            if (queryResultDT != null)
            {
                _documentsBody = DataTableToList(queryResultDT);
            }
            else
            {
                _documentsBody = null;
            }
            database.CloseConnection();
            return _documentsBody;

        }

        #endregion

        #region Consultation

        /// <summary>
        /// Never returns null. A null result or any exception gives an empty list, and the
        /// exception is logged and printed.
        /// </summary>
        public List<BarcodeMaskBE> RetrieveBarcodeMasksList(PreferencesBE prefs)
        {

            try
            {
                List<BarcodeMaskBE> _barcode_masks_list = new List<BarcodeMaskBE>();

                ConfigController configController = new ConfigController(database, prefs);

                _barcode_masks_list = configController.GetAll<BarcodeMaskBE>();

                if (_barcode_masks_list == null)
                {
                    _barcode_masks_list = new List<BarcodeMaskBE>();
                }
                return _barcode_masks_list;
            }
            catch (Exception ex)
            {
                Functions.Log(ex);
                Console.WriteLine(ex);
                return new List<BarcodeMaskBE>();
            }
        }

        /// <summary>
        /// Total of the card's newest DocumentsHeaders row (highest Id) created on the session
        /// date. It is 0 when no such row exists, and ifnull turns a NULL Total into 0.
        /// </summary>
        public decimal RetrieveLastTotalForClosedCard(int cardId)
        {
            decimal total = 0.0m;
            DataTable queryResultDT = new DataTable();

            database.OpenConnection();

            queryResultDT =
                database.GetDataTable(
                    "SELECT ifnull(Total, 0) AS Total FROM DocumentsHeaders WHERE SaleZoneAreaObjectId = " + cardId + " AND date(CreationDate) = '" + _sessionDate.ToString("yyyy-MM-dd") + "' ORDER BY Id DESC LIMIT 1");

            if (queryResultDT != null)
            {
                if (queryResultDT.Rows.Count > 0)
                {
                    total = Convert.ToDecimal(queryResultDT.Rows[0]["Total"].ToString());
                }
            }
            database.CloseConnection();
            return total;
        }

        /// <summary>
        /// Three chained queries, each run only if the previous one returned rows. The first
        /// confirms the card has Status 2 in XConfigSaleZonesAreaObjects, the second takes the
        /// Number of its newest header on the session date, and the third loads that document's
        /// body lines for the same date. Any miss returns an empty list.
        /// </summary>
        public List<DocumentBodyBE> RetrieveClosedDocumentBodyListForCard(int cardId)
        {
            List<DocumentBodyBE> _documentsBody = new List<DocumentBodyBE>();

            DataTable queryResultDT = new DataTable();

            database.OpenConnection();

            queryResultDT = database.GetDataTable("SELECT Id FROM XConfigSaleZonesAreaObjects WHERE Id = " + cardId + " AND  Status = 2 ");
            if (queryResultDT != null)
            {
                if (queryResultDT.Rows.Count > 0)
                {
                    queryResultDT = database.GetDataTable(
                       "SELECT Number FROM DocumentsHeaders WHERE SaleZoneAreaObjectId = " + cardId + " AND date(CreationDate) = '" + _sessionDate.ToString("yyyy-MM-dd") + "' ORDER BY Id DESC LIMIT 1;");

                    if (queryResultDT != null)
                    {
                        if (queryResultDT.Rows.Count > 0)
                        {
                            // Body lines are matched by document Number and session date only, not
                            // by card.
                            queryResultDT =
                                database.GetDataTable("SELECT ItemKeyId, ItemDescription,Total,Quantity FROM DocumentsBodys WHERE Number = " + queryResultDT.Rows[0]["Number"]?.ToString() + " AND date(CreationDate) = '" +
                                                      _sessionDate.ToString("yyyy-MM-dd") + "'");

                            if (queryResultDT != null)
                            {
                                if (queryResultDT.Rows.Count > 0)
                                {
                                    _documentsBody = DataTableToList(queryResultDT);
                                }
                            }
                        }
                    }
                }
            }

            database.CloseConnection();
            return _documentsBody;



        }

        /// <summary>
        /// verifica se na base de dados a opção OpenTablesOnce esta activa
        /// </summary>
        public bool IsOpenTablesOnceIsEnable()
        {
            // Reads OpenTablesOnce from the first XConfig row. NULL counts as 0 and any nonzero
            // value means enabled. It returns false when there is no database or no row, and only
            // the name of the cast type differs between dialects.
            bool isEnable = false;

            if (database == null)
            {
                return false;
            }
            database.OpenConnection();

            DataTable resultDataTable;
            if (_isMySql)
            {
                resultDataTable = database.GetDataTable("SELECT cast(ifnull(OpenTablesOnce,0) as signed) FROM XConfig");
            }
            else
            {
                resultDataTable =
               database.GetDataTable("SELECT cast(ifnull(OpenTablesOnce,0) as integer) FROM XConfig");
            }


            if (resultDataTable != null)
            {
                if (resultDataTable.Rows.Count > 0)
                {
                    int status = 1;
                    // On failure TryParse overwrites the initial 1 with 0, so a value that isn't
                    // an integer reads as disabled.
                    int.TryParse(resultDataTable.Rows[0][0].ToString(), out status);

                    if (status == 0)
                    {
                        isEnable = false;
                    }
                    else
                    {
                        isEnable = true;
                    }
                }
            }
            database.CloseConnection();

            return isEnable;
        }


        /// <summary>
        /// Retorna estado da variável InizializedCardsOnly
        /// </summary>
        public bool IsInitializedCardsOnly()
        {
            // Follows the same steps as IsOpenTablesOnceIsEnable for the InitializedCardsOnly
            // column, including false for a missing database or row and for a value that doesn't
            // parse.
            if (database == null)
            {
                return false;
            }

            bool isEnabled = false;

            database.OpenConnection();
            DataTable resultDataTable;
            if (_isMySql)
            {
                resultDataTable = database.GetDataTable("SELECT cast(ifnull(InitializedCardsOnly,0) as signed) FROM XConfig");
            }
            else
            {
                resultDataTable = database.GetDataTable("SELECT cast(ifnull(InitializedCardsOnly,0) as integer) FROM XConfig");
            }

            if (resultDataTable != null)
            {
                if (resultDataTable.Rows.Count > 0)
                {
                    int status = 1;
                    int.TryParse(resultDataTable.Rows[0][0].ToString(), out status);

                    if (status == 0)
                    {
                        isEnabled = false;
                    }
                    else
                    {
                        isEnabled = true;
                    }
                }
            }
            database.CloseConnection();

            return isEnabled;
        }

        /// <summary>
        /// retorna o valor da data actual
        /// sessionDate + hora do cliente
        /// </summary>
        public DateTime GetCurrentSessionDate()
        {
            // Joins the session's year, month and day with the local wall-clock time. A session on
            // day D checked at 01:20:07 gives D at 01:20:07, so past midnight the result still
            // carries the session's day.
            var currentDate =
                Convert.ToDateTime(_sessionDate.Year + "-" + _sessionDate.Month + "-" + _sessionDate.Day + " " + DateTime.Now.ToString("HH:mm:ss"));

            return currentDate;
        }

        public int updateCardStatus(int status, int id)
        {
            // Runs through Db.CurrentDatabase, the DbUniversal set up in LoadDatabase, rather than
            // the Database field, and does not open or close a connection around the command.
            return Db.CurrentDatabase.ExecuteCommand($"update XConfigSaleZonesAreaObjects set Status = {status} where Id ={id};");
        }
        #endregion

        #endregion
    }
}
