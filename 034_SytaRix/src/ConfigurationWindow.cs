/*
 * Shows a modal settings window over the main window, fills its widgets from the controller's
 * current configuration, and turns them back into a new configuration model on save. The
 * constructor calls Build, UIInitialize, LoadConfiguration and Translate in that order, so every
 * widget exists before it is filled or relabelled. Saving writes the model to the configuration
 * file, hands it to the controller and restarts the application. The two test buttons open a
 * short-lived MySQL or SQLite connection from the fields as currently typed and report the outcome
 * in a dialog. The full-screen check box hides or shows the width and height fields.
 */
using System;
using SytaRix.Functions;
using DiscoCardVerification;
using RalnoRa.Utils;

namespace SytaRix
{
    public partial class ConfigurationWindow : Gtk.Window
    {
        #region Private Fields

        /// <summary>
        /// Source of the configuration being edited, of the view used as owner for message dialogs,
        /// and of the restart and exit actions.
        /// </summary>
        private MainController controller;
        /// <summary>
        /// Kept so that closing this window can hide and show the main window again.
        /// </summary>
        private MainWindow parent;

        #endregion Private Fields

        #region Public Constructors

        public ConfigurationWindow(MainWindow parent, MainController controller) : base(Gtk.WindowType.Toplevel)
        {
            // Transient, modal and parented to the main window, so input to the main window is
            // blocked while settings are open.
            this.Parent = parent;
            this.parent = parent;
            this.TransientFor = parent;
            this.Modal = true;

            this.controller = controller;

            // Build must run first; every later step reads or writes widgets it creates.
            this.Build();
            UIInitialize();

            LoadConfiguration();

            Translate();

            #region events

            // The Toggled handler is attached only after LoadConfiguration has set the check box,
            // so the loaded full-screen state is applied here on redraw instead.
            this.ExposeEvent += (sender, e) =>
            {
                CheckVisibility();
            };

            this.chkFullScreen.Toggled += (sender, e) =>
            {
                CheckVisibility();
            };

            #endregion
        }

        #endregion Public Constructors

        #region Private Methods

        private void LoadConfiguration()
        {
            this.cbBackground.Color = controller.Configuration.BackgroundColor;
            this.cbBoxColor.Color = controller.Configuration.BoxesColor;
            try
            {
                // Adds one entry per monitor, "Monitor 0" to "Monitor n-1", so the combo index
                // matches the monitor index stored in ScreenToAppear.
                for (int i = 0; i < Gdk.Display.Default.DefaultScreen.NMonitors; i++)
                {
                    this.comboScreen.AppendText("Monitor " + i);
                }
            }
            catch (Exception exc)
            {
                // On failure the list stays empty and loading continues.
                Functions.Functions.Log(exc.Message);
				Console.WriteLine (exc.Message);
            }

            this.txtDatabaseURI.Text = controller.Configuration.DatabaseURI;
            this.txtMySqlHost.Text = controller.Configuration.MysqlHost;
            this.txtMySqlPort.Text = controller.Configuration.MySqlPort.ToString();
            this.txtMySqlUser.Text = controller.Configuration.MysqlUsername;
            this.txtMySqlPassword.Text = controller.Configuration.MysqlPassword;
            this.txtMySqlDatabaseName.Text = controller.Configuration.MysqlDatabaseName;
            this.txtTerminal.Text = controller.Configuration.Terminal ?? "";
            this.chkSendMessage.Active = controller.Configuration.NotifyXD;
            this.chkSaveState.Active = controller.Configuration.SaveState;
            this.chkIsShowingClosedRequests.Active = controller.Configuration.IsShowingClosedRequests;
            this.chkPlaySoundOnChanges.Active = controller.Configuration.PlaySoundOnChanges;
            this.chkShowByOrders.Active = controller.Configuration.ShowByOrders;
            this.chkOrderDesc.Active = controller.Configuration.OrderDesc;
            this.txtRefreshTime.Text = controller.Configuration.SecondsToRefresh.ToString() ?? "";
            this.txtBoardsToExclude.Text = controller.Configuration.BoardsToExclude ?? "";
            this.txtWidth.Value = (double)controller.Configuration.ScreenWidth;
            this.txtHeight.Value = (double)controller.Configuration.ScreenHeight;
            this.chkFullScreen.Active = controller.Configuration.UseFullScreen;
            this.comboScreen.Active = controller.Configuration.ScreenToAppear;

            // If the stored index leaves no selection, Active reads negative and falls back to the
            // first entry.
            if (this.comboScreen.Active < 0)
                this.comboScreen.Active = 0;

            // Any database type other than MYSQL selects SQLite; both radio buttons share one
            // group, so activating one clears the other.
            if (controller.Configuration.DatabaseType == Enums.DatabaseType.MYSQL)
            {
                this.rbMySQL.Active = true;
            }
            else
            {
                this.rbSQLite.Active = true;
            }
        }

        private void UIInitialize()
        {
            // Sets a white background and appends the client fiscal name to the license label.
            this.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            lblLicenseReference.Text += SolroMex.ClientFiscalName;
        }

        protected void OnbtCloseClicked(object sender, EventArgs e)
        {
            // Destroys this window first, then hides and shows the parent.
            this.Destroy();
            this.parent.Hide();
            this.parent.Show();
        }

        protected void OnSaveClicked(object sender, EventArgs e)
        {
            SaveChanges();
        }

        /// <summary>
        /// Builds a fresh model from the widgets instead of editing the current one, so any model
        /// property not assigned below keeps whatever a new instance starts with.
        /// </summary>
        private void SaveChanges()
        {
            ConfigurationModel model = new ConfigurationModel();
            try
            {
                model.BackgroundColor = this.cbBackground.Color;
                model.BoxesColor = this.cbBoxColor.Color;
                // SQLite only when its radio button is active; otherwise MySQL.
                model.DatabaseType = this.rbSQLite.Active ? Enums.DatabaseType.SQLITE : Enums.DatabaseType.MYSQL;
                model.DatabaseURI = this.txtDatabaseURI.Text;
                model.MysqlHost = this.txtMySqlHost.Text;
                int port = 0;
                // Non-numeric text such as "" or "33o6" falls back to 3306; a negative number such
                // as "-1" is kept.
                if (!int.TryParse(this.txtMySqlPort.Text, out port))
                {
                    port = 3306;
                }
                model.MySqlPort = port;
                model.MysqlUsername = this.txtMySqlUser.Text;
                model.MysqlPassword = this.txtMySqlPassword.Text;
                model.MysqlDatabaseName = this.txtMySqlDatabaseName.Text;
                model.NotifyXD = this.chkSendMessage.Active;
                model.SaveState = this.chkSaveState.Active;
                model.IsShowingClosedRequests = this.chkIsShowingClosedRequests.Active;
                model.PlaySoundOnChanges = this.chkPlaySoundOnChanges.Active;
                model.OrderDesc = this.chkOrderDesc.Active;
                model.ShowByOrders = this.chkShowByOrders.Active;
                int seconds = 10;
                // A failed TryParse leaves seconds at 0, hence the reassignment: "abc" gives 10,
                // while "0" is kept as 0.
                if (!int.TryParse(this.txtRefreshTime.Text, out seconds))
                {
                    seconds = 10;
                }
                model.SecondsToRefresh = seconds;
                model.Terminal = this.txtTerminal.Text;
                model.BoardsToExclude = this.txtBoardsToExclude.Text;
                model.UseFullScreen = this.chkFullScreen.Active;
                model.ScreenToAppear = this.comboScreen.Active;
                model.ScreenWidth = this.txtWidth.ValueAsInt;
                model.ScreenHeight = this.txtHeight.ValueAsInt;

                // Enforces a floor on top of the spin buttons' 1 to 5000 range, e.g. 300 by 200
                // becomes 640 by 480.
                if (model.ScreenWidth < 640)
                    model.ScreenWidth = 640;

                if (model.ScreenHeight < 480)
                    model.ScreenHeight = 480;

                // The file is written before the controller's configuration is replaced; if this
                // throws, the catch logs it and the window stays open with the old configuration
                // in force.
                XmlSerializable.SerializeToXML<ConfigurationModel>(Constants.ConfigurationFileUri, model);

                controller.Configuration = model;
                // The window is destroyed before the controller restarts.
                this.Destroy();
                controller.RestartApplication();
            }
            catch (Exception exc)
            {
                Functions.Functions.Log(exc.ToString());
            }
        }

        /// <summary>
        /// Tests the connection from the fields as typed, so it works before anything is saved; the
        /// port uses the same 3306 fallback as SaveChanges.
        /// </summary>
        protected void OnBtnMySQLTestClicked(object sender, EventArgs e)
        {
            try
            {
                int port = 0;
                if (!int.TryParse(this.txtMySqlPort.Text, out port))
                {
                    port = 3306;
                }
                SytaRix.Database database = new SytaRix.MySQL(this.txtMySqlHost.Text, port, this.txtMySqlUser.Text, this.txtMySqlPassword.Text, this.txtMySqlDatabaseName.Text);
                System.Data.DataTable dt = new System.Data.DataTable();

                database.OpenConnection();
                // A null table shows message 7, anything else shows message 14482; an exception
                // also shows message 7.
                dt = database.GetDataTable("SELECT Id FROM XConfig");
                if (dt == null)
                {
                    UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(7));
                }
                else
                {
                    UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(14482));
                }

                database.CloseConnection();
            }
            catch (Exception exc)
            {
                Functions.Functions.Log(exc.Message);
                UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(7));
            }
        }

        protected void OnButton6Clicked(object sender, EventArgs e)
        {
            // Same check as the MySQL test, against the SQLite file named in the URI field.
            Database db = new SQLite(this.txtDatabaseURI.Text);
            System.Data.DataTable dt = new System.Data.DataTable();

            try
            {
                db.OpenConnection();
                dt = db.GetDataTable("SELECT CardPrefix,ItemPrefix FROM XConfig");
                if (dt == null)
                {
                    UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(7));
                }
                else
                {
                    UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(14482));
                }

                db.CloseConnection();
            }
            catch (Exception)
            {
                UIUtils.ShowMessageDialog(this.controller.View, Functions.Lang.Translate(7));
            }
        }

        protected void OnBtnExitApplicationClicked(object sender, EventArgs e)
        {
            // Destroys this window before asking the controller to exit.
            this.Destroy();
            controller.ExitApplication();
        }

        private void Translate()
        {
            // Replaces designer texts with catalog entries looked up by numeric id; widgets not
            // listed here keep their designer strings.
            this.lbConfigurationTitle.Text = Lang.Translate(2019);

            this.lbTab1.Text = Lang.Translate(14493);
            this.lbtab2.Text = Lang.Translate(4006);
            this.lbtab3.Text = Lang.Translate(14500);

            this.lbBackGroundColor.Text = Lang.Translate(14499);
            this.lbBorderColor.Text = Lang.Translate(14498);

            this.btSave.Label = Lang.Translate(31);
            this.btClose.Label = Lang.Translate(12228);
            this.btnExitApplication.Label = Lang.Translate(37);
            this.lblLicenseReference.Text = Lang.Translate(14486);
            // Appends a fixed version suffix to the translated prefix.
            this.lbversion.Text = Lang.Translate(14487) + " 2017.12";
            // Both test buttons use the same catalog entry.
            this.button6.Label = Lang.Translate(14491);
            this.btnMySQLTest.Label = Lang.Translate(14491);
            this.lbRefresh.Text = Lang.Translate(15021);
            this.lbPrinterItems.Text = Lang.Translate(20119);
            this.chkSendMessage.Label = Lang.Translate(20120);
            this.chkSaveState.Label = Lang.Translate(20121);
            this.chkIsShowingClosedRequests.Label = Lang.Translate(20122);
        }

        private void CheckVisibility()
        {
            // The width and height widgets show only when full screen is off.
            this.labelWidth.Visible = !this.chkFullScreen.Active;
            this.labelHeight.Visible = !this.chkFullScreen.Active;
            this.txtWidth.Visible = !this.chkFullScreen.Active;
            this.txtHeight.Visible = !this.chkFullScreen.Active;
        }

        #endregion Private Methods
    }
}
