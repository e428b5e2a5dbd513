/*
 * Central application controller, reached through a lazily created singleton. Its constructor
 * reads the XML configuration, falling back to defaults, and may start an inbox polling timer.
 * InitializeBio loads the ini settings, connects the shared Db and tries to build the fingerprint
 * engines. InitializeDatabase builds the SQLite or MySQL Database and loads series and session
 * settings. The timer handler polls this terminal's messages, hands each display to the GTK thread
 * and deletes the message, while View builds the main window on first use.
 */
using System;
using Gdk;
using Gtk;
using AlriMex;
using AlriMex.View;
using AlriMex.Model;
using AlriMex;
using System.Collections.Generic;
using FingerPrintEngine;
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Timers;
using Enums = DiscoCardVerification.Enums;
using UIUtils = DiscoCardVerification.UIUtils;
using Functions = RalnoRa.Utils.Functions;

namespace AlriMex.Controller {

	public class MainController
    {
        /// <summary>
        /// Static, so it is shared by all instances; this class never assigns it.
        /// </summary>
        public static UserBE GlobalUser;
        private List<SeriesDiscountBE> series;

        /// <summary>
        /// Filled by InitializeDatabase from the stored config; they keep their previous value,
        /// null at first, if that step fails.
        /// </summary>
        public string CardPrefix;
        public string CardSuffix;

        public CaptureEngine captureEngine;
        public IdentificationEngine identificationEngine;
        public MyPerson customerPerson;
        public RalnoRa.Business.DatabaseResourceManager resourceManager;

        private static MainController instance;
        private Gtk.Window view;
        private DateTime sessionDate;
        private Database database;
        private System.Timers.Timer timerMessage;
        private ConfigurationModel configuration;

        public static MainController Singleton
        {
            get
            {
                if (instance == null)
                {
                    MainController.instance = new MainController();
                }
                return instance;
            }
        }

        public Gtk.Window View
		{
            get
            {
                // The window is built with this controller, so the first read of View, including
                // through ExitApplication, creates it.
                if (view == null) {
                    view = new MainView(this);
                }

                return view;
			}

            // Only null is acted on: assigning a window is ignored, while null destroys the
            // current one so the next get builds a fresh MainView.
            set
            {
                if (value == null && view != null)
                {
                    view.Destroy();
                    view = null;
                }
            }
        }

        public Database Database { get => database; set => database = value; }
        public ConfigurationModel Configuration { get => configuration; set => configuration = value; }
        public List<SeriesDiscountBE> Series { get => series; set => series = value; }

        public DateTime SessionDate { get => sessionDate; set => sessionDate = value; }

		public MainController()
        {
            try
            {
                // On any read or parse failure the defaults from the ConfigurationModel
                // constructor are used instead.
                configuration = AlriMex.XmlSerializable.DeserializeFromXML<ConfigurationModel>(Constants.ConfigurationFileUri);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                configuration = new ConfigurationModel();
            }
            try
            {
                // Runs before InitializeDatabase sets Database; failures are only logged, so
                // construction still completes.
                LoadInBoxConfig();
            }
            catch (Exception e)
			{
                Functions.Log(e);
			}
        }

        public void InitializeDatabase()
        {
            try
            {
                LoadDatabase();
                // If the configured type is neither SQLITE nor MYSQL, LoadDatabase assigns
                // nothing, and with no earlier database this call throws and is logged below.
                series = database.SeriesModel.GetAllSeries();

                XConfigBE config = new RalnoRa.Data.XConfigMemoryHelper().Get(RalnoRa.Utils.IniFile.ConfigID);
                if (config == null)
                {
                    // Throwing skips the three assignments, so SessionDate and the card affixes
                    // keep their earlier values.
                    throw new Exception();
                }
                SessionDate = config.SessionDate;
                CardPrefix = config.CardPrefix;
                // The card suffix is kept in config.ItemPrefix, where the POS's settings save it.
                CardSuffix = config.ItemPrefix;
            }
            catch (Exception e)
            {
                Functions.Log(e);
            }
        }

        public void InitializeBio()
		{
            RalnoRa.Utils.IniFile.Load();
            RalnoRa.Data.Db.Configure();

            // At most two attempts, stopping at the first 0; for example, a failure followed by 0
            // carries on with err == 0.
            int err = -1;
            for (int i = 0; i < 2; i++)
            {
                err = RalnoRa.Data.Db.Connect();
                if (err == 0)
                    break;
            }

            if (err != 0)
            {
                Console.WriteLine("error database");
                // Returning here leaves resourceManager and both engines null.
                return;
            }
            try {
                resourceManager = new RalnoRa.Business.DatabaseResourceManager();
            } catch (Exception e) {
                Functions.Log(e);
            }
            // The fingerprint reader: without one the engines stay null and the terminal works
            // without fingerprints.
            try {
                captureEngine = new CaptureEngine();
                identificationEngine = new IdentificationEngine();
            } catch (Exception e) {
                Functions.Log(e);
            }
		}

		private void LoadDatabase() 
        {
            if (configuration.DatabaseType == Enums.DatabaseType.SQLITE)
            {
                database = new SQLite(configuration.DatabaseURI);
            }
            else if (configuration.DatabaseType == Enums.DatabaseType.MYSQL)
            {
                database = new MySQL(configuration.MysqlHost, configuration.MysqlPort, configuration.MysqlUsername, 
                                                        configuration.MysqlPassword, configuration.MysqlDatabaseName);
            }
        }

        public void LoadInBoxConfig()
        {
            // If DbSelect reports failure, a fresh default replaces any partly filled object, so
            // ActivateInbox comes from the default.
            InboxConfigBE config = new InboxConfigBE(false);
            ConfigBO configBO = ConfigBO.GetInstance(Database);
            if (!configBO.DbSelect(config))
            {
                config = new InboxConfigBE(false);
            }

            if (config.ActivateInbox)
            {
                //sqlite needs a bigger time interval because if is accessed too fast that it writes the message and see the changes while database is in use
                if (configuration.DatabaseType == Enums.DatabaseType.MYSQL)
                {
                    timerMessage = new System.Timers.Timer(3000);

                }
                else
                {
                    timerMessage = new System.Timers.Timer(7000);
                }
                timerMessage.Elapsed += OnTimerMessageElapsed;
                timerMessage.Enabled = config.ActivateInbox;
                timerMessage.Start();
            }
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so GTK work below is
        /// queued with Gtk.Application.Invoke.
        /// </summary>
        private void OnTimerMessageElapsed(object sender, ElapsedEventArgs e)
        {
            List<InboxBE> inboxMessages = null;

            InboxBO inboxBO = InboxBO.GetInstance(Database);
            int terminal = configuration.TerminalId;

            if (inboxBO.CheckMessages( terminal.ToString(), InboxBE.InboxMessageType.Terminal, out inboxMessages))
            {
                string messageTitle = string.Empty;
                for (int i = 0; i < inboxMessages.Count; i++)
                {
                    messageTitle = "Mensagem do Terminal " + inboxMessages[i].Sender;
                    // Polling stops before each display is queued and resumes only after
                    // ShowInboxMessage returns on the GTK thread.
                    timerMessage.Enabled = false;
                    // Per-iteration copies give each queued delegate its own message and title
                    // rather than the shared loop variables.
                    InboxBE message = inboxMessages[i];
                    string title = messageTitle;
                    Gtk.Application.Invoke(delegate
                    {

                        UIUtils.ShowInboxMessage(view, message.Priority, title, message.Message);

                        timerMessage.Enabled = true;
                    });
                    // Deleted on the timer thread right after queueing, before the message has
                    // been shown.
                    InboxBO.GetInstance(Database).DbDelete(message);
                }
            }
        }
        public void ExitApplication()
        {
            View.Destroy();
        }
    }
}
