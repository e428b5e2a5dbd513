/*
 * A modal GTK window lets the user edit the application's ConfigurationModel: database choice and
 * credentials, terminal id, logo and colours, target monitor and window size, searchable fields
 * and required customer fields. The constructor runs Build to create and wire the widget tree,
 * then Translate to overwrite most literal texts, then LoadConfiguration to copy the controller's
 * current Configuration into the widgets. Saving reads every widget into a brand-new
 * ConfigurationModel, normalizes a few values, writes it as XML to the configuration file, swaps
 * it into the controller and asks the controller to show its main view again. The two test buttons
 * open a throwaway MySQL or SQLite connection from the unsaved field values and report the outcome
 * in a message dialog, without touching the stored configuration.
 */
using System;
using Enums = DiscoCardVerification.Enums;
using UIUtils = DiscoCardVerification.UIUtils;
using Functions = RalnoRa.Utils.Functions;

namespace AlriMex
{
    /// <summary>
    /// Every widget field below is created in Build, so any method that touches one must run after
    /// Build has completed.
    /// </summary>
    public class ConfigurationView : Gtk.Window
	{
        /// <summary>
        /// Shared controller. Its Configuration is the object LoadConfiguration reads and
        /// SaveChanges replaces, and its View is the parent of several message dialogs and is reset
        /// after saving.
        /// </summary>
        AlriMex.Controller.MainController controller;

        /// <summary>
        /// Root container, filled by Build with three rows: header, notebook and bottom button bar.
        /// </summary>
        private Gtk.VBox vbox2;
        private Gtk.HBox hbox3;
        private Gtk.Label label3;
        private Gtk.Notebook notebook2;
        private Gtk.Table table2;
        /// <summary>
        /// Tests the MySQL credentials typed on the database page; Build wires it to
        /// OnBtnMySQLTestClicked.
        /// </summary>
        private Gtk.Button btnMySQLTest;
        /// <summary>
        /// Tests the SQLite location in txtDatabaseURI; Build wires it to OnButton6Clicked.
        /// </summary>
        private Gtk.Button button6;
        private Gtk.HBox hbox1;
        /// <summary>
        /// Terminal id as free text. SaveChanges stores it only when it parses as Int32.
        /// </summary>
        private Gtk.Entry entryTerminal;
        private Gtk.HBox hbox2;
        private Gtk.Label label7;
        /// <summary>
        /// SQLite location, passed unchanged to the SQLite constructor when testing and stored as
        /// DatabaseURI when saving.
        /// </summary>
        private Gtk.Entry txtDatabaseURI;
        private Gtk.HBox hbox6;
        private Gtk.Label label13;
        private Gtk.Entry txtMySqlHost;
        private Gtk.Label labelMySQLPort;
        /// <summary>
        /// Port kept as free text. Both SaveChanges and the MySQL test fall back to 3308 when it
        /// does not parse.
        /// </summary>
        private Gtk.Entry txtMySqlPort;
        private Gtk.Label label14;
        private Gtk.Entry txtMySqlUser;
        private Gtk.Label label15;
        /// <summary>
        /// Masked entry. Build sets Visibility to false, so only InvisibleChar is drawn.
        /// </summary>
        private Gtk.Entry txtMySqlPassword;
        private Gtk.Label label21;
        private Gtk.Entry txtMySqlDatabaseName;
        private Gtk.Label lbTerminal;
        /// <summary>
        /// The two radio buttons share one group, so exactly one database type is selected at a
        /// time.
        /// </summary>
        private Gtk.RadioButton rbMySQL;
        private Gtk.RadioButton rbSQLite;
        private Gtk.Label label4;
        private Gtk.Table table3;
        /// <summary>
        /// Background and box colours, copied to and from the Gdk colours in the configuration.
        /// </summary>
        private Gtk.ColorButton cbBackground;
        private Gtk.ColorButton cbBoxColor;
        private Gtk.CheckButton chkFullScreen;
        /// <summary>
        /// Text combo with one entry per monitor. Its Active index is stored as ScreenToAppear.
        /// </summary>
        private Gtk.ComboBox comboScreen;
        private Gtk.FileChooserButton fcLogo;
        private Gtk.Fixed fixed1;
        private Gtk.Label label2;
        private Gtk.Label label6;
        private Gtk.Label label8;
        private Gtk.Label label9;
        private Gtk.Label labelHeight;
        private Gtk.Label labelWidth;
        /// <summary>
        /// Window height and width spin buttons, limited to 1..5000 and hidden while chkFullScreen
        /// is checked.
        /// </summary>
        private Gtk.SpinButton txtScreenHeight;
        private Gtk.SpinButton txtScreenWidth;
        private Gtk.Label label11;
        private Gtk.VBox vbox5;
        /// <summary>
        /// Search checkboxes, mapped to SearchByName, SearchByTelephone and SearchByVat.
        /// </summary>
        private Gtk.CheckButton chkSearchName;
        private Gtk.CheckButton chkSearchMobilePhone;
        private Gtk.CheckButton chkSearchVAT;
        private Gtk.Label label10;
        private Gtk.VBox vbox4;
        private Gtk.CheckButton chkKeyboard;
        private Gtk.CheckButton chkBlockLessThan18;
        private Gtk.Label label5;
        private Gtk.HBox hbox5;
        private Gtk.VBox vbox8;
        /// <summary>
        /// Required-field checkboxes. At least one of name, RG and CPF is kept checked by
        /// LoadConfiguration and SaveChanges.
        /// </summary>
        private Gtk.CheckButton chkValidateName;
        private Gtk.CheckButton chkValidateRG;
        private Gtk.CheckButton chkValidateCPF;
        private Gtk.CheckButton chkValidateBirthDate;
        private Gtk.VBox vbox12;
        private Gtk.CheckButton chkValidateGender;
        private Gtk.CheckButton chkValidatePhone;
        private Gtk.CheckButton chkValidateEmail;
        private Gtk.CheckButton chkValidateObs;
        private Gtk.Label label12;
        private Gtk.HBox hbox4;
        /// <summary>
        /// Save button, handled by OnButton889Clicked.
        /// </summary>
        private Gtk.Button button889;
        private Gtk.Fixed fixed2;
        /// <summary>
        /// Holds a translated prefix followed by the client name appended in LoadConfiguration.
        /// </summary>
        private Gtk.Label lblLicenseReference;
        private Gtk.Label label1;
        /// <summary>
        /// Exit button, handled by OnButton890Clicked. It destroys the window without saving.
        /// </summary>
        private Gtk.Button button890;

        /// <summary>
        /// Configuration view constructor
        /// </summary>
        /// <param name="parent">Parent window to stay on top off</param>
        /// <param name="controller">Controller instance</param>
		public ConfigurationView( Gtk.Window parent, AlriMex.Controller.MainController controller) : base (Gtk.WindowType.Toplevel)
		{
            // Parent and TransientFor tie this window to the given parent, and Modal blocks input
            // to other windows while it is open.
            Parent = parent;
            TransientFor = parent;
			Modal = true;

            this.controller = controller;

            // Build must come first. Every later step uses the widget fields it creates, and it
            // also shows the window and connects the four button handlers.
            Build();
            
            // Translate runs before LoadConfiguration because it resets lblLicenseReference, which
            // LoadConfiguration then extends with the client name. In the reverse order the name
            // would be overwritten.
            Translate();
			// The handler is attached before LoadConfiguration. That way, when the saved flag
			// changes chkFullScreen.Active, the Toggled event hides or shows the size fields.
			chkFullScreen.Toggled += delegate {
				CheckFullScreenFlag();
			};
            // Runs after Build so that the window exists before its background is changed.
            UIInitialize();

            LoadConfiguration();
            // The visibility pass is repeated because Toggled fires only when Active actually
            // changes. A saved false leaves the box at its initial unchecked state and raises no
            // event.
            CheckFullScreenFlag();
        }

		/// <summary>
		/// Show or hide monitor resolution according to fullscreen checkbox
		/// </summary>
		public void CheckFullScreenFlag()
		{
			// Width and height only matter in windowed mode, so both labels and both spin buttons
			// are hidden while full screen is checked and shown otherwise. Their values are still
			// read and saved in either case.
			labelWidth.Visible = !chkFullScreen.Active;
			labelHeight.Visible = !chkFullScreen.Active;
			txtScreenHeight.Visible = !chkFullScreen.Active;
			txtScreenWidth.Visible = !chkFullScreen.Active;
		}

		/// <summary>
		/// Translate dialog based on system language
		/// </summary>
		public void Translate()
		{
            // Each text is looked up by numeric id in Functions.Lang and replaces the literal set
            // in Build. The window title and the header share one id.
            this.Title = Functions.Lang.Translate(2019);
            // The bold tags render as markup because Build set UseMarkup on label3.
            this.label3.LabelProp = "<b>" + Functions.Lang.Translate(2019) + "</b>";
            this.btnMySQLTest.Label = Functions.Lang.Translate(14491);
            // Both test buttons receive the same translated text.
            this.button6.Label = Functions.Lang.Translate(14491);
            this.label4.LabelProp = Functions.Lang.Translate(4038);
            this.fcLogo.Title = Functions.Lang.Translate(14494);
            this.label6.LabelProp = Functions.Lang.Translate(14514);
            this.label8.LabelProp = Functions.Lang.Translate(14499);
            this.label9.LabelProp = Functions.Lang.Translate(14498);
            this.label11.LabelProp = Functions.Lang.Translate(14500);
            this.chkSearchName.Label = Functions.Lang.Translate(10012);
            this.chkSearchMobilePhone.Label = Functions.Lang.Translate(2503);
            this.chkSearchVAT.Label = Functions.Lang.Translate(14298);
            this.label10.LabelProp = Functions.Lang.Translate(10432);
            this.chkKeyboard.Label = Functions.Lang.Translate(13546);
            this.chkBlockLessThan18.Label = Functions.Lang.Translate(14515);
            this.label5.LabelProp = Functions.Lang.Translate(1014);
            this.button889.Label = Functions.Lang.Translate(2022);
            // Sets only the prefix. LoadConfiguration appends the client name afterwards, so a
            // later call to Translate would remove that name again.
            this.lblLicenseReference.LabelProp = Functions.Lang.Translate(14486);
            // A fixed suffix is appended after the translated word, replacing the literal Build
            // put in label1.
            this.label1.LabelProp = "- " + Functions.Lang.Translate(14487) + " 2018.08";
        }

		/// <summary>
		/// Load configuration from Configuration model into UI
		/// </summary>
		private void LoadConfiguration()
		{
			// Copies each stored setting into its widget. The only writes back into
			// controller.Configuration are the port default and the forced name requirement
			// further down.
			fcLogo.SetFilename(controller.Configuration.LogoURI);
			cbBackground.Color = controller.Configuration.BackgroundColor;
			cbBoxColor.Color = controller.Configuration.BoxesColor;
            chkKeyboard.Active = controller.Configuration.KeyboardEnabled;
			txtDatabaseURI.Text = controller.Configuration.DatabaseURI;
			txtMySqlHost.Text = controller.Configuration.MysqlHost;
            // A zero or negative stored port is replaced by 3308 in the shared Configuration
            // object itself, before the text is shown. The controller therefore sees 3308 even if
            // the window is closed without saving.
            if (controller.Configuration.MysqlPort <= 0) controller.Configuration.MysqlPort = 3308;
            txtMySqlPort.Text = Convert.ToString(controller.Configuration.MysqlPort);
            txtMySqlUser.Text = controller.Configuration.MysqlUsername;
			txtMySqlPassword.Text = controller.Configuration.MysqlPassword; 
            txtMySqlDatabaseName.Text = controller.Configuration.MysqlDatabaseName;
			chkSearchMobilePhone.Active = controller.Configuration.SearchByTelephone;
			chkSearchVAT.Active = controller.Configuration.SearchByVat;
			chkSearchName.Active = controller.Configuration.SearchByName;
            chkBlockLessThan18.Active = controller.Configuration.IsBlockingCustomersLessThan18;
            // Any DatabaseType other than MYSQL selects SQLite. Because both radios share one
            // group, activating one clears the other.
            if (controller.Configuration.DatabaseType == Enums.DatabaseType.MYSQL) 
			{
				rbMySQL.Active = true; 
			} else { 
				rbSQLite.Active = true;
			}

            // The client name is appended to the prefix Translate set, not assigned over it.
            lblLicenseReference.Text += RalnoRa.Utils.SolroMex.ClientFiscalName;

            // Shown as text; SaveChanges parses it back with Int32.TryParse.
            entryTerminal.Text = controller.Configuration.TerminalId.ToString();

            chkValidateName.Active = controller.Configuration.RequiresName;
            chkValidateRG.Active = controller.Configuration.RequiresRG;
            chkValidateCPF.Active = controller.Configuration.RequiresCPF;
            chkValidateBirthDate.Active = controller.Configuration.RequiresBirthDate;
            chkValidateGender.Active = controller.Configuration.RequiresGender;
            chkValidatePhone.Active = controller.Configuration.RequiresPhone;
            chkValidateEmail.Active = controller.Configuration.RequiresEmail;
            chkValidateObs.Active = controller.Configuration.RequiresObs;

            // At least one identifying field among name, RG and CPF must be required. If the
            // stored settings require none, name is switched on both in the checkbox and in
            // controller.Configuration. Example: RequiresName, RequiresRG and RequiresCPF all
            // false load as name checked, RG and CPF unchecked.
            if (!chkValidateName.Active && !chkValidateRG.Active && !chkValidateCPF.Active) {
                chkValidateName.Active = true;
                controller.Configuration.RequiresName = true;
            }

            //get monitors to allow application to choose to be in this specified screen
            try {
                // Adds one entry per monitor of the default screen, so entry i is monitor i and
                // ScreenToAppear can be used directly as the combo index. An exception while
                // querying the display is logged and printed, and the combo keeps whatever entries
                // were already added.
                for (int i = 0; i < Gdk.Display.Default.DefaultScreen.NMonitors; i++) {
                    comboScreen.AppendText("Monitor " + i);
                }
            } catch (Exception e) {
                Functions.Log(e.Message);
                Console.WriteLine(e.Message);
            }
            // Set only after the entries exist, because the index refers to them.
            comboScreen.Active = controller.Configuration.ScreenToAppear;
            // If this changes Active, Toggled fires and CheckFullScreenFlag runs through the
            // handler the constructor attached.
            chkFullScreen.Active = controller.Configuration.UseFullScreen;
            // Stored sizes go into spin buttons limited to 1..5000, and anything then below 320
            // wide or 200 high is replaced by 1024 by 768. Example: a stored width of 0 becomes 1
            // in the spin button, which is under 320, so 1024 is shown.
            txtScreenWidth.Value = controller.Configuration.ScreenWidth;
            txtScreenHeight.Value = controller.Configuration.ScreenHeight;
            if (txtScreenWidth.ValueAsInt < 320) {
                txtScreenWidth.Value = 1024;
            }
            if (txtScreenHeight.ValueAsInt < 200) {
                txtScreenHeight.Value = 768;
            }
        }

        /// <summary>
        /// Only paints the window background white in the normal state.
        /// </summary>
        private void UIInitialize ()
        {
            this.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (255, 255, 255));
        }

		/// <summary>
		/// Closes the window without saving. Nothing edited here reaches controller.Configuration,
		/// apart from the in-place changes LoadConfiguration made when the window opened.
		/// </summary>
		protected void OnButton890Clicked(object sender, EventArgs e)
		{
			Destroy ();
		}

		/// <summary>
		/// Save button handler; all of the work is done in SaveChanges.
		/// </summary>
		protected void OnButton889Clicked(object sender, EventArgs e)
		{
			//gravar alterações
            SaveChanges ();
		}

		/// <summary>
		/// Builds a fresh ConfigurationModel from the widgets instead of editing
		/// controller.Configuration. Any property not assigned below therefore keeps the new
		/// model's initial value, not the previous setting. An exception before the window is
		/// hidden shows a translated error dialog, and the window stays open.
		/// </summary>
		private void SaveChanges()
		{
            Model.ConfigurationModel _cm = new Model.ConfigurationModel();

            try
            {//tentar guardar informação
                _cm.LogoURI = fcLogo.Filename;
                _cm.BackgroundColor = cbBackground.Color;
                _cm.BoxesColor = cbBoxColor.Color;
                // Only rbSQLite is read. When it is not checked the type is saved as MYSQL, which
                // relies on the shared radio group leaving one of the two active.
                _cm.DatabaseType = rbSQLite.Active ? Enums.DatabaseType.SQLITE : Enums.DatabaseType.MYSQL;
                _cm.DatabaseURI = txtDatabaseURI.Text;
                _cm.MysqlHost = txtMySqlHost.Text;
                int port;
                // Empty or non-numeric port text, such as "33a8", is saved as 3308. A parsed value
                // is stored as it is, including 0 or a negative number, which LoadConfiguration
                // turns into 3308 on the next load.
                if (!Int32.TryParse(txtMySqlPort.Text, out port)) port = 3308;
                _cm.MysqlPort = port;
                _cm.MysqlUsername = txtMySqlUser.Text;
                _cm.MysqlPassword = txtMySqlPassword.Text;
                _cm.MysqlDatabaseName = txtMySqlDatabaseName.Text;
                _cm.SearchByTelephone = chkSearchMobilePhone.Active;
                _cm.SearchByVat = chkSearchVAT.Active;
                _cm.SearchByName = chkSearchName.Active;
                _cm.IsBlockingCustomersLessThan18 = chkBlockLessThan18.Active;
                _cm.KeyboardEnabled = chkKeyboard.Active;

                int terminalId;
                // If the text does not parse, TerminalId is never assigned and keeps the fresh
                // model's initial value, not the previously loaded id.
                if (Int32.TryParse(entryTerminal.Text, out terminalId))
                {
                    _cm.TerminalId = terminalId;
                }

                _cm.RequiresName = chkValidateName.Active;
                _cm.RequiresRG = chkValidateRG.Active;
                _cm.RequiresCPF = chkValidateCPF.Active;
                _cm.RequiresBirthDate = chkValidateBirthDate.Active;
                _cm.RequiresGender = chkValidateGender.Active;
                _cm.RequiresPhone = chkValidatePhone.Active;
                _cm.RequiresEmail = chkValidateEmail.Active;
                _cm.RequiresObs = chkValidateObs.Active;

                // Same rule as in LoadConfiguration: when none of name, RG and CPF is checked,
                // name is forced on in both the saved model and the checkbox the user sees.
                if (!_cm.RequiresName && !_cm.RequiresRG && !_cm.RequiresCPF)
                {
                    _cm.RequiresName = true;
                    chkValidateName.Active = true;
                }

                // ComboBox.Active is -1 when no entry is selected, for example when the monitor
                // list could not be read. That case is stored as monitor 0.
                if (comboScreen.Active < 0) _cm.ScreenToAppear = 0;
                else _cm.ScreenToAppear = comboScreen.Active;

                _cm.UseFullScreen = chkFullScreen.Active;
                _cm.ScreenWidth = txtScreenWidth.ValueAsInt;
                _cm.ScreenHeight = txtScreenHeight.ValueAsInt;
                // Size limits apply only in windowed mode; in full screen the spin values are
                // saved untouched. The test uses <= here but < when loading, so a width of exactly
                // 320 loads unchanged yet is saved as 1024. Likewise a height of exactly 200 is
                // saved as 768.
                if (!_cm.UseFullScreen)
                {
                    if (_cm.ScreenWidth <= 320) _cm.ScreenWidth = 1024;
                    if (_cm.ScreenHeight <= 200) _cm.ScreenHeight = 768;
                }
                // The file is written before controller.Configuration is replaced. A serialization
                // exception therefore reaches the outer catch while the old configuration is still
                // in force.
                AlriMex.XmlSerializable.SerializeToXML<AlriMex.Model.ConfigurationModel>(Constants.ConfigurationFileUri, _cm);
                // From here the controller uses the new object, and the old one with
                // LoadConfiguration's in-place edits is no longer referenced by it.
                controller.Configuration = _cm;
                // The settings window is hidden rather than destroyed before the main view is
                // shown again.
                this.Hide();

                try
                {
                    // Clears the controller's view reference and immediately reads View again to
                    // show it. What that read returns is decided by the controller's property.
                    controller.View = null; //must reopen form if isn't fullscreen
                    controller.View.Show();
                } 
                catch (Exception ex) 
                { 
                    // If showing the main view throws, the error is logged, the singleton
                    // controller's Database is cleared and the current process is killed. The
                    // application ends at that point.
                    Functions.Log(ex);
                    Controller.MainController.Singleton.Database = null;
                    System.Diagnostics.Process.GetCurrentProcess().Kill(); //disable running process
                }
            } catch(Exception) { 
                // The error dialog uses controller.View as its parent, not this window.
                UIUtils.ShowMessageDialog(controller.View, Functions.Lang.Translate(14481));
            }
		}

		/// <summary>
		/// Test button event for MySQL database. It tries to make a connection 
		/// with used credentials and announce the result to the user.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnBtnMySQLTestClicked (object sender, EventArgs e)
		{
            // Same port fallback as SaveChanges, so unparsable text is tested against 3308. The
            // test uses the unsaved field values, so a successful test changes nothing stored
            // until Save is pressed.
            int port;           
            if (!Int32.TryParse(txtMySqlPort.Text, out port)) port = 3308;
            // Arguments are host, port, user, password and database name, taken directly from the
            // five MySQL entries.
            Database mysql = new MySQL(txtMySqlHost.Text, port, txtMySqlUser.Text, txtMySqlPassword.Text, txtMySqlDatabaseName.Text);
			System.Data.DataTable _result = new System.Data.DataTable ();

			try
			{//tentar ligar
				// An exception from opening or querying skips the remaining steps and shows the
				// failure message in the catch.
				mysql.OpenConnection();
                // Reaching the server is not enough: the probe query on XConfig must return a
                // non-null table. A null result shows the same message id as a failed connection,
                // while any table, even an empty one, shows the success message.
                if(mysql.GetDataTable("SELECT Id FROM XConfig") == null) //connection is ok, but
                {
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(12234));
                } else
                {
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14482));
                }
				// The connection is closed only on the paths that did not throw.
				mysql.CloseConnection();
			} catch(Exception) {					
                UIUtils.ShowMessageDialog(controller.View, Functions.Lang.Translate(12234));
            }
		}

		/// <summary>
		/// Test button event for SQLite database. It tries to make a connection 
		/// with specified database and announce the result to the user.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnButton6Clicked (object sender, EventArgs e)
		{
            // Same probe as the MySQL test, but against the location in txtDatabaseURI. Every
            // dialog in this handler uses controller.View as its parent.
            Database sqlite = new SQLite (txtDatabaseURI.Text);
			System.Data.DataTable _result = new System.Data.DataTable ();

			try
			{//tentar ligar
				sqlite.OpenConnection();
                // A connection that opens but returns null for the probe query reports the same
                // message id as one that cannot open at all.
                if (sqlite.GetDataTable("SELECT Id FROM XConfig") == null) //connection is ok, but
                {
                    UIUtils.ShowMessageDialog(controller.View, Functions.Lang.Translate(12234));
                }
                else
                {
                    UIUtils.ShowMessageDialog(controller.View, Functions.Lang.Translate(14482));
                }

                // The connection is closed only when opening and querying did not throw.
                sqlite.CloseConnection();
			} catch(Exception) { //doesn't manage to connect
                UIUtils.ShowMessageDialog(controller.View, Functions.Lang.Translate(12234));
            }
		}

        /// <summary>
        /// Creates every widget field, lays them out, shows the window and connects the four button
        /// handlers. The constructor relies on all of this before Translate and LoadConfiguration
        /// run.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "AlriMex.ConfigurationView";
            // Literal texts set in this method stay visible only where Translate does not
            // overwrite them, such as the required-field checkboxes, the monitor and size labels
            // and the short database field prefixes.
            this.Title = Mono.Unix.Catalog.GetString("Configuraçoes");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.BorderWidth = 10;

            // vbox2 holds, in order, the header row, the notebook and the bottom bar. None of them
            // expands.
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            this.label3 = new Gtk.Label();
            this.label3.Name = "label3";
            this.label3.LabelProp = Mono.Unix.Catalog.GetString("<b>Configurações</b>");
            this.label3.UseMarkup = true;
            this.hbox3.Add(this.label3);
            Gtk.Box.BoxChild label3Child = (Gtk.Box.BoxChild)this.hbox3[this.label3];
            label3Child.Position = 0;
            label3Child.Expand = false;
            label3Child.Fill = false;
            this.vbox2.Add(this.hbox3);
            Gtk.Box.BoxChild hbox3Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox3];
            hbox3Child.Position = 0;
            hbox3Child.Expand = false;
            hbox3Child.Fill = false;

            // The notebook pages are added in positions 0 to 4: database, style, search, others
            // and required information.
            this.notebook2 = new Gtk.Notebook();
            this.notebook2.CanFocus = true;
            this.notebook2.Name = "notebook2";
            this.notebook2.CurrentPage = 0;

            // Database page
            this.table2 = new Gtk.Table(3, 3, false);
            // Three rows by three columns. Row 0 holds the SQLite radio, its location field and
            // its test button; row 1 the MySQL radio, the credential fields and their test button;
            // row 2 the terminal label and entry.
            this.table2.Name = "table2";
            this.table2.RowSpacing = 6;
            this.table2.ColumnSpacing = 6;
            this.table2.BorderWidth = 5;

            this.btnMySQLTest = new Gtk.Button();
            this.btnMySQLTest.CanFocus = true;
            this.btnMySQLTest.Name = "btnMySQLTest";
            this.btnMySQLTest.UseUnderline = true;
            this.btnMySQLTest.Label = Mono.Unix.Catalog.GetString("Testar ligação");
            this.table2.Add(this.btnMySQLTest);
            Gtk.Table.TableChild btnMySQLTestChild = (Gtk.Table.TableChild)this.table2[this.btnMySQLTest];
            btnMySQLTestChild.TopAttach = 1;
            btnMySQLTestChild.BottomAttach = 2;
            btnMySQLTestChild.LeftAttach = 2;
            btnMySQLTestChild.RightAttach = 3;
            btnMySQLTestChild.XOptions = Gtk.AttachOptions.Fill;
            btnMySQLTestChild.YOptions = Gtk.AttachOptions.Fill;

            // Only the columns of button6 are set, so it keeps row 0 and sits beside the SQLite
            // location.
            this.button6 = new Gtk.Button();
            this.button6.CanFocus = true;
            this.button6.Name = "button6";
            this.button6.UseUnderline = true;
            this.button6.Label = Mono.Unix.Catalog.GetString("Testar ligação");
            this.table2.Add(this.button6);
            Gtk.Table.TableChild button6Child = (Gtk.Table.TableChild)this.table2[this.button6];
            button6Child.LeftAttach = 2;
            button6Child.RightAttach = 3;
            button6Child.XOptions = Gtk.AttachOptions.Fill;
            button6Child.YOptions = Gtk.AttachOptions.Fill;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // The terminal entry is placed in row 2, column 1, inside hbox1 without expanding.
            this.entryTerminal = new Gtk.Entry();
            this.entryTerminal.CanFocus = true;
            this.entryTerminal.Name = "entryTerminal";
            this.entryTerminal.IsEditable = true;
            this.entryTerminal.InvisibleChar = '●';
            this.hbox1.Add(this.entryTerminal);
            Gtk.Box.BoxChild entryTerminalChild = (Gtk.Box.BoxChild)this.hbox1[this.entryTerminal];
            entryTerminalChild.Position = 0;
            entryTerminalChild.Expand = false;
            entryTerminalChild.Fill = false;
            this.table2.Add(this.hbox1);
            Gtk.Table.TableChild hbox1Child = (Gtk.Table.TableChild)this.table2[this.hbox1];
            hbox1Child.TopAttach = 2;
            hbox1Child.BottomAttach = 3;
            hbox1Child.LeftAttach = 1;
            hbox1Child.RightAttach = 2;
            hbox1Child.YOptions = Gtk.AttachOptions.Fill;

            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.label7 = new Gtk.Label();
            this.label7.Name = "label7";
            this.label7.Xalign = 1F;
            this.label7.LabelProp = Mono.Unix.Catalog.GetString("L:");
            this.hbox2.Add(this.label7);
            Gtk.Box.BoxChild label7Child = (Gtk.Box.BoxChild)this.hbox2[this.label7];
            label7Child.Position = 0;
            label7Child.Expand = false;
            label7Child.Fill = false;
            // The SQLite location entry follows its prefix label in hbox2 and is the only child
            // there allowed to expand.
            this.txtDatabaseURI = new Gtk.Entry();
            this.txtDatabaseURI.CanFocus = true;
            this.txtDatabaseURI.Name = "txtDatabaseURI";
            this.txtDatabaseURI.IsEditable = true;
            this.txtDatabaseURI.InvisibleChar = '●';
            this.hbox2.Add(this.txtDatabaseURI);
            ((Gtk.Box.BoxChild)this.hbox2[this.txtDatabaseURI]).Position = 1;
            this.table2.Add(this.hbox2);
            Gtk.Table.TableChild hbox2Child = (Gtk.Table.TableChild)this.table2[this.hbox2];
            hbox2Child.LeftAttach = 1;
            hbox2Child.RightAttach = 2;
            hbox2Child.YOptions = Gtk.AttachOptions.Fill;

            // hbox6 holds five label and entry pairs in positions 0 to 9: host, port, user,
            // password and database name.
            this.hbox6 = new Gtk.HBox();
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;
            this.label13 = new Gtk.Label();
            this.label13.Name = "label13";
            this.label13.Xalign = 1F;
            this.label13.LabelProp = Mono.Unix.Catalog.GetString("SP:");
            this.hbox6.Add(this.label13);
            Gtk.Box.BoxChild label13Child = (Gtk.Box.BoxChild)this.hbox6[this.label13];
            label13Child.Position = 0;
            label13Child.Expand = false;
            label13Child.Fill = false;
            this.txtMySqlHost = new Gtk.Entry();
            this.txtMySqlHost.WidthRequest = 100;
            this.txtMySqlHost.CanFocus = true;
            this.txtMySqlHost.Name = "txtMySqlHost";
            this.txtMySqlHost.IsEditable = true;
            this.txtMySqlHost.InvisibleChar = '●';
            this.hbox6.Add(this.txtMySqlHost);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMySqlHost]).Position = 1;
            this.labelMySQLPort = new Gtk.Label();
            this.labelMySQLPort.Name = "labelMySQLPort";
            this.labelMySQLPort.Xalign = 1F;
            this.labelMySQLPort.LabelProp = Mono.Unix.Catalog.GetString("P:");
            this.hbox6.Add(this.labelMySQLPort);
            Gtk.Box.BoxChild labelMySQLPortChild = (Gtk.Box.BoxChild)this.hbox6[this.labelMySQLPort];
            labelMySQLPortChild.Position = 2;
            labelMySQLPortChild.Expand = false;
            labelMySQLPortChild.Fill = false;
            this.txtMySqlPort = new Gtk.Entry();
            this.txtMySqlPort.WidthRequest = 40;
            this.txtMySqlPort.CanFocus = true;
            this.txtMySqlPort.Name = "txtMySqlPort";
            // Pre-filled with 3308, the same value used when the port text does not parse.
            // LoadConfiguration overwrites it with the stored port.
            this.txtMySqlPort.Text = Mono.Unix.Catalog.GetString("3308");
            this.txtMySqlPort.IsEditable = true;
            this.txtMySqlPort.InvisibleChar = '●';
            this.txtMySqlPort.Xalign = 1F;
            this.hbox6.Add(this.txtMySqlPort);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMySqlPort]).Position = 3;
            this.label14 = new Gtk.Label();
            this.label14.Name = "label14";
            this.label14.Xalign = 1F;
            this.label14.LabelProp = Mono.Unix.Catalog.GetString("U:");
            this.hbox6.Add(this.label14);
            Gtk.Box.BoxChild label14Child = (Gtk.Box.BoxChild)this.hbox6[this.label14];
            label14Child.Position = 4;
            label14Child.Expand = false;
            label14Child.Fill = false;
            this.txtMySqlUser = new Gtk.Entry();
            this.txtMySqlUser.WidthRequest = 40;
            this.txtMySqlUser.CanFocus = true;
            this.txtMySqlUser.Name = "txtMySqlUser";
            this.txtMySqlUser.IsEditable = true;
            this.txtMySqlUser.InvisibleChar = '●';
            this.hbox6.Add(this.txtMySqlUser);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMySqlUser]).Position = 5;
            this.label15 = new Gtk.Label();
            this.label15.Name = "label15";
            this.label15.Xalign = 1F;
            this.label15.LabelProp = Mono.Unix.Catalog.GetString("S:");
            this.hbox6.Add(this.label15);
            Gtk.Box.BoxChild label15Child = (Gtk.Box.BoxChild)this.hbox6[this.label15];
            label15Child.Position = 6;
            label15Child.Expand = false;
            label15Child.Fill = false;
            this.txtMySqlPassword = new Gtk.Entry();
            this.txtMySqlPassword.WidthRequest = 40;
            this.txtMySqlPassword.CanFocus = true;
            this.txtMySqlPassword.Name = "txtMySqlPassword";
            this.txtMySqlPassword.IsEditable = true;
            // With Visibility false the entry draws InvisibleChar instead of the typed password.
            this.txtMySqlPassword.Visibility = false;
            this.txtMySqlPassword.InvisibleChar = '●';
            this.hbox6.Add(this.txtMySqlPassword);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMySqlPassword]).Position = 7;
            this.label21 = new Gtk.Label();
            this.label21.Name = "label21";
            this.label21.Xalign = 1F;
            this.label21.LabelProp = Mono.Unix.Catalog.GetString("BD:");
            this.hbox6.Add(this.label21);
            Gtk.Box.BoxChild label21Child = (Gtk.Box.BoxChild)this.hbox6[this.label21];
            label21Child.Position = 8;
            label21Child.Expand = false;
            label21Child.Fill = false;
            this.txtMySqlDatabaseName = new Gtk.Entry();
            this.txtMySqlDatabaseName.WidthRequest = 100;
            this.txtMySqlDatabaseName.CanFocus = true;
            this.txtMySqlDatabaseName.Name = "txtMySqlDatabaseName";
            this.txtMySqlDatabaseName.IsEditable = true;
            this.txtMySqlDatabaseName.InvisibleChar = '●';
            this.hbox6.Add(this.txtMySqlDatabaseName);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMySqlDatabaseName]).Position = 9;
            this.table2.Add(this.hbox6);
            Gtk.Table.TableChild hbox6Child = (Gtk.Table.TableChild)this.table2[this.hbox6];
            hbox6Child.TopAttach = 1;
            hbox6Child.BottomAttach = 2;
            hbox6Child.LeftAttach = 1;
            hbox6Child.RightAttach = 2;
            hbox6Child.YOptions = Gtk.AttachOptions.Fill;

            this.lbTerminal = new Gtk.Label();
            this.lbTerminal.Name = "lbTerminal";
            this.lbTerminal.LabelProp = Mono.Unix.Catalog.GetString("Terminal Id:");
            this.table2.Add(this.lbTerminal);
            Gtk.Table.TableChild lbTerminalChild = (Gtk.Table.TableChild)this.table2[this.lbTerminal];
            lbTerminalChild.TopAttach = 2;
            lbTerminalChild.BottomAttach = 3;
            lbTerminalChild.XOptions = Gtk.AttachOptions.Fill;
            lbTerminalChild.YOptions = Gtk.AttachOptions.Fill;

            this.rbMySQL = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("MySQL"));
            this.rbMySQL.Name = "rbMySQL";
            this.rbMySQL.DrawIndicator = true;
            this.rbMySQL.UseUnderline = true;
            // A new empty SList starts a fresh radio group. rbSQLite joins it below, so only one
            // of the two can be active, and SaveChanges depends on this when it reads rbSQLite
            // alone.
            this.rbMySQL.Group = new GLib.SList(IntPtr.Zero);
            this.table2.Add(this.rbMySQL);
            Gtk.Table.TableChild rbMySQLChild = (Gtk.Table.TableChild)this.table2[this.rbMySQL];
            rbMySQLChild.TopAttach = 1;
            rbMySQLChild.BottomAttach = 2;
            rbMySQLChild.XOptions = Gtk.AttachOptions.Fill;
            rbMySQLChild.YOptions = Gtk.AttachOptions.Fill;

            this.rbSQLite = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("SQLite"));
            this.rbSQLite.Name = "rbSQLite";
            this.rbSQLite.DrawIndicator = true;
            this.rbSQLite.UseUnderline = true;
            // Sharing rbMySQL's group links the two buttons. rbSQLite keeps the default attach
            // values, placing it in row 0, column 0.
            this.rbSQLite.Group = this.rbMySQL.Group;
            this.table2.Add(this.rbSQLite);
            Gtk.Table.TableChild rbSQLiteChild = (Gtk.Table.TableChild)this.table2[this.rbSQLite];
            rbSQLiteChild.XOptions = Gtk.AttachOptions.Fill;
            rbSQLiteChild.YOptions = Gtk.AttachOptions.Fill;

            this.notebook2.Add(this.table2);
            this.label4 = new Gtk.Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = Mono.Unix.Catalog.GetString("Base de dados");
            this.notebook2.SetTabLabel(this.table2, this.label4);
            this.label4.ShowAll();

            // Style page
            this.table3 = new Gtk.Table(4, 4, false);
            // Four rows by four columns. Row 0 holds the logo label and a file chooser spanning
            // columns 1 to 3; row 1 the two colour buttons and their labels; row 2 the monitor
            // combo and the width field; row 3 an empty Fixed spacer, the full-screen box and the
            // height field.
            this.table3.Name = "table3";
            this.table3.RowSpacing = 6;
            this.table3.ColumnSpacing = 6;
            this.table3.BorderWidth = 5;

            this.cbBackground = new Gtk.ColorButton();
            this.cbBackground.CanFocus = true;
            // The event mask lets the colour buttons receive button press, release and motion
            // events.
            this.cbBackground.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            this.cbBackground.Name = "cbBackground";
            this.table3.Add(this.cbBackground);
            Gtk.Table.TableChild cbBackgroundChild = (Gtk.Table.TableChild)this.table3[this.cbBackground];
            cbBackgroundChild.TopAttach = 1;
            cbBackgroundChild.BottomAttach = 2;
            cbBackgroundChild.LeftAttach = 1;
            cbBackgroundChild.RightAttach = 2;
            cbBackgroundChild.XOptions = Gtk.AttachOptions.Fill;
            cbBackgroundChild.YOptions = Gtk.AttachOptions.Fill;

            this.cbBoxColor = new Gtk.ColorButton();
            this.cbBoxColor.CanFocus = true;
            this.cbBoxColor.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            this.cbBoxColor.Name = "cbBoxColor";
            this.table3.Add(this.cbBoxColor);
            Gtk.Table.TableChild cbBoxColorChild = (Gtk.Table.TableChild)this.table3[this.cbBoxColor];
            cbBoxColorChild.TopAttach = 1;
            cbBoxColorChild.BottomAttach = 2;
            cbBoxColorChild.LeftAttach = 3;
            cbBoxColorChild.RightAttach = 4;
            cbBoxColorChild.XOptions = Gtk.AttachOptions.Fill;
            cbBoxColorChild.YOptions = Gtk.AttachOptions.Fill;

            // No initial Active is set, so the box starts unchecked. LoadConfiguration then sets
            // it from UseFullScreen.
            this.chkFullScreen = new Gtk.CheckButton();
            this.chkFullScreen.CanFocus = true;
            this.chkFullScreen.Name = "chkFullScreen";
            this.chkFullScreen.Label = Mono.Unix.Catalog.GetString("Utilizar Ecrã Completo");
            this.chkFullScreen.DrawIndicator = true;
            this.chkFullScreen.UseUnderline = true;
            this.table3.Add(this.chkFullScreen);
            Gtk.Table.TableChild chkFullScreenChild = (Gtk.Table.TableChild)this.table3[this.chkFullScreen];
            chkFullScreenChild.TopAttach = 3;
            chkFullScreenChild.BottomAttach = 4;
            chkFullScreenChild.LeftAttach = 1;
            chkFullScreenChild.RightAttach = 2;
            chkFullScreenChild.XOptions = Gtk.AttachOptions.Fill;
            chkFullScreenChild.YOptions = Gtk.AttachOptions.Fill;

            // NewText creates a text-only combo, which AppendText in LoadConfiguration requires.
            this.comboScreen = Gtk.ComboBox.NewText();
            this.comboScreen.Name = "comboScreen";
            this.table3.Add(this.comboScreen);
            Gtk.Table.TableChild comboScreenChild = (Gtk.Table.TableChild)this.table3[this.comboScreen];
            comboScreenChild.TopAttach = 2;
            comboScreenChild.BottomAttach = 3;
            comboScreenChild.LeftAttach = 1;
            comboScreenChild.RightAttach = 2;
            comboScreenChild.XOptions = Gtk.AttachOptions.Fill;
            comboScreenChild.YOptions = Gtk.AttachOptions.Fill;

            // Open mode lets the user pick an existing file. The chosen path is stored as LogoURI.
            this.fcLogo = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select a File"), Gtk.FileChooserAction.Open);
            this.fcLogo.WidthRequest = 400;
            this.fcLogo.Name = "fcLogo";
            this.table3.Add(this.fcLogo);
            Gtk.Table.TableChild fcLogoChild = (Gtk.Table.TableChild)this.table3[this.fcLogo];
            fcLogoChild.LeftAttach = 1;
            fcLogoChild.RightAttach = 4;
            fcLogoChild.XOptions = Gtk.AttachOptions.Fill;
            fcLogoChild.YOptions = Gtk.AttachOptions.Fill;

            // Empty spacer that fills column 0 of row 3 next to the full-screen box.
            this.fixed1 = new Gtk.Fixed();
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            this.table3.Add(this.fixed1);
            Gtk.Table.TableChild fixed1Child = (Gtk.Table.TableChild)this.table3[this.fixed1];
            fixed1Child.TopAttach = 3;
            fixed1Child.BottomAttach = 4;
            fixed1Child.XOptions = Gtk.AttachOptions.Fill;
            fixed1Child.YOptions = Gtk.AttachOptions.Fill;

            this.label2 = new Gtk.Label();
            this.label2.Name = "label2";
            this.label2.Xalign = 0F;
            this.label2.LabelProp = Mono.Unix.Catalog.GetString("Utilizar Monitor:");
            this.table3.Add(this.label2);
            Gtk.Table.TableChild label2Child = (Gtk.Table.TableChild)this.table3[this.label2];
            label2Child.TopAttach = 2;
            label2Child.BottomAttach = 3;
            label2Child.XOptions = Gtk.AttachOptions.Fill;
            label2Child.YOptions = Gtk.AttachOptions.Fill;

            this.label6 = new Gtk.Label();
            this.label6.Name = "label6";
            this.label6.Xalign = 0F;
            this.label6.LabelProp = Mono.Unix.Catalog.GetString("Localização do logo:");
            this.table3.Add(this.label6);
            Gtk.Table.TableChild label6Child = (Gtk.Table.TableChild)this.table3[this.label6];
            label6Child.XOptions = Gtk.AttachOptions.Fill;
            label6Child.YOptions = Gtk.AttachOptions.Fill;

            this.label8 = new Gtk.Label();
            this.label8.Name = "label8";
            this.label8.Xalign = 0F;
            this.label8.LabelProp = Mono.Unix.Catalog.GetString("Cor de fundo:");
            this.table3.Add(this.label8);
            Gtk.Table.TableChild label8Child = (Gtk.Table.TableChild)this.table3[this.label8];
            label8Child.TopAttach = 1;
            label8Child.BottomAttach = 2;
            label8Child.XOptions = Gtk.AttachOptions.Fill;
            label8Child.YOptions = Gtk.AttachOptions.Fill;

            this.label9 = new Gtk.Label();
            this.label9.Name = "label9";
            this.label9.Xalign = 0F;
            this.label9.LabelProp = Mono.Unix.Catalog.GetString("Cor de caixas:");
            this.table3.Add(this.label9);
            Gtk.Table.TableChild label9Child = (Gtk.Table.TableChild)this.table3[this.label9];
            label9Child.TopAttach = 1;
            label9Child.BottomAttach = 2;
            label9Child.LeftAttach = 2;
            label9Child.RightAttach = 3;
            label9Child.XOptions = Gtk.AttachOptions.Fill;
            label9Child.YOptions = Gtk.AttachOptions.Fill;

            this.labelHeight = new Gtk.Label();
            this.labelHeight.Name = "labelHeight";
            this.labelHeight.Xalign = 0F;
            this.labelHeight.LabelProp = Mono.Unix.Catalog.GetString("Altura da Janela:");
            this.table3.Add(this.labelHeight);
            Gtk.Table.TableChild labelHeightChild = (Gtk.Table.TableChild)this.table3[this.labelHeight];
            labelHeightChild.TopAttach = 3;
            labelHeightChild.BottomAttach = 4;
            labelHeightChild.LeftAttach = 2;
            labelHeightChild.RightAttach = 3;
            labelHeightChild.XOptions = Gtk.AttachOptions.Fill;
            labelHeightChild.YOptions = Gtk.AttachOptions.Fill;

            this.labelWidth = new Gtk.Label();
            this.labelWidth.Name = "labelWidth";
            this.labelWidth.Xalign = 0F;
            this.labelWidth.LabelProp = Mono.Unix.Catalog.GetString("Largura da Janela:");
            this.table3.Add(this.labelWidth);
            Gtk.Table.TableChild labelWidthChild = (Gtk.Table.TableChild)this.table3[this.labelWidth];
            labelWidthChild.TopAttach = 2;
            labelWidthChild.BottomAttach = 3;
            labelWidthChild.LeftAttach = 2;
            labelWidthChild.RightAttach = 3;
            labelWidthChild.XOptions = Gtk.AttachOptions.Fill;
            labelWidthChild.YOptions = Gtk.AttachOptions.Fill;

            // Range 1 to 5000 with step 1. The initial 768 and 1024 match the sizes
            // LoadConfiguration and SaveChanges fall back to.
            this.txtScreenHeight = new Gtk.SpinButton(1, 5000, 1);
            this.txtScreenHeight.CanFocus = true;
            this.txtScreenHeight.Name = "txtScreenHeight";
            this.txtScreenHeight.Adjustment.PageIncrement = 10;
            this.txtScreenHeight.ClimbRate = 1;
            this.txtScreenHeight.Numeric = true;
            this.txtScreenHeight.Value = 768;
            this.table3.Add(this.txtScreenHeight);
            Gtk.Table.TableChild txtScreenHeightChild = (Gtk.Table.TableChild)this.table3[this.txtScreenHeight];
            txtScreenHeightChild.TopAttach = 3;
            txtScreenHeightChild.BottomAttach = 4;
            txtScreenHeightChild.LeftAttach = 3;
            txtScreenHeightChild.RightAttach = 4;
            txtScreenHeightChild.XOptions = Gtk.AttachOptions.Fill;
            txtScreenHeightChild.YOptions = Gtk.AttachOptions.Fill;

            this.txtScreenWidth = new Gtk.SpinButton(1, 5000, 1);
            this.txtScreenWidth.CanFocus = true;
            this.txtScreenWidth.Name = "txtScreenWidth";
            this.txtScreenWidth.Adjustment.PageIncrement = 10;
            this.txtScreenWidth.ClimbRate = 1;
            this.txtScreenWidth.Numeric = true;
            this.txtScreenWidth.Value = 1024;
            this.table3.Add(this.txtScreenWidth);
            Gtk.Table.TableChild txtScreenWidthChild = (Gtk.Table.TableChild)this.table3[this.txtScreenWidth];
            txtScreenWidthChild.TopAttach = 2;
            txtScreenWidthChild.BottomAttach = 3;
            txtScreenWidthChild.LeftAttach = 3;
            txtScreenWidthChild.RightAttach = 4;
            txtScreenWidthChild.XOptions = Gtk.AttachOptions.Fill;
            txtScreenWidthChild.YOptions = Gtk.AttachOptions.Fill;

            // The style page becomes notebook page 1, after the database page.
            this.notebook2.Add(this.table3);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.table3]).Position = 1;
            this.label11 = new Gtk.Label();
            this.label11.Name = "label11";
            this.label11.LabelProp = Mono.Unix.Catalog.GetString("Estilo");
            this.notebook2.SetTabLabel(this.table3, this.label11);
            this.label11.ShowAll();

            // Search page
            this.vbox5 = new Gtk.VBox();
            // Search page: three checkboxes that SaveChanges stores as SearchByName,
            // SearchByTelephone and SearchByVat. Their initial checked state is replaced by
            // LoadConfiguration.
            this.vbox5.Name = "vbox5";
            this.vbox5.Spacing = 6;
            this.vbox5.BorderWidth = 10;

            this.chkSearchName = new Gtk.CheckButton();
            this.chkSearchName.CanFocus = true;
            this.chkSearchName.Name = "chkSearchName";
            this.chkSearchName.Label = Mono.Unix.Catalog.GetString("Nome");
            this.chkSearchName.Active = true;
            this.chkSearchName.DrawIndicator = true;
            this.chkSearchName.UseUnderline = true;
            this.vbox5.Add(this.chkSearchName);
            Gtk.Box.BoxChild chkSearchNameChild = (Gtk.Box.BoxChild)this.vbox5[this.chkSearchName];
            chkSearchNameChild.Position = 0;
            chkSearchNameChild.Expand = false;
            chkSearchNameChild.Fill = false;

            this.chkSearchMobilePhone = new Gtk.CheckButton();
            this.chkSearchMobilePhone.CanFocus = true;
            this.chkSearchMobilePhone.Name = "chkSearchMobilePhone";
            this.chkSearchMobilePhone.Label = Mono.Unix.Catalog.GetString("Telefone");
            this.chkSearchMobilePhone.Active = true;
            this.chkSearchMobilePhone.DrawIndicator = true;
            this.chkSearchMobilePhone.UseUnderline = true;
            this.vbox5.Add(this.chkSearchMobilePhone);
            Gtk.Box.BoxChild chkSearchMobilePhoneChild = (Gtk.Box.BoxChild)this.vbox5[this.chkSearchMobilePhone];
            chkSearchMobilePhoneChild.Position = 1;
            chkSearchMobilePhoneChild.Expand = false;
            chkSearchMobilePhoneChild.Fill = false;

            this.chkSearchVAT = new Gtk.CheckButton();
            this.chkSearchVAT.CanFocus = true;
            this.chkSearchVAT.Name = "chkSearchVAT";
            this.chkSearchVAT.Label = Mono.Unix.Catalog.GetString("RG");
            this.chkSearchVAT.Active = true;
            this.chkSearchVAT.DrawIndicator = true;
            this.chkSearchVAT.UseUnderline = true;
            this.vbox5.Add(this.chkSearchVAT);
            Gtk.Box.BoxChild chkSearchVATChild = (Gtk.Box.BoxChild)this.vbox5[this.chkSearchVAT];
            chkSearchVATChild.Position = 2;
            chkSearchVATChild.Expand = false;
            chkSearchVATChild.Fill = false;

            this.notebook2.Add(this.vbox5);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.vbox5]).Position = 2;
            this.label10 = new Gtk.Label();
            this.label10.Name = "label10";
            this.label10.LabelProp = Mono.Unix.Catalog.GetString("Pesquisa");
            this.notebook2.SetTabLabel(this.vbox5, this.label10);
            this.label10.ShowAll();

            // Others page
            this.vbox4 = new Gtk.VBox();
            // Others page: keyboard and under-18 blocking flags, both starting unchecked until
            // LoadConfiguration sets them.
            this.vbox4.Name = "vbox4";
            this.vbox4.Spacing = 6;
            this.vbox4.BorderWidth = 10;

            this.chkKeyboard = new Gtk.CheckButton();
            this.chkKeyboard.CanFocus = true;
            this.chkKeyboard.Name = "chkKeyboard";
            this.chkKeyboard.Label = Mono.Unix.Catalog.GetString("Teclado");
            this.chkKeyboard.DrawIndicator = true;
            this.chkKeyboard.UseUnderline = true;
            this.vbox4.Add(this.chkKeyboard);
            Gtk.Box.BoxChild chkKeyboardChild = (Gtk.Box.BoxChild)this.vbox4[this.chkKeyboard];
            chkKeyboardChild.Position = 0;
            chkKeyboardChild.Expand = false;
            chkKeyboardChild.Fill = false;

            this.chkBlockLessThan18 = new Gtk.CheckButton();
            this.chkBlockLessThan18.CanFocus = true;
            this.chkBlockLessThan18.Name = "chkBlockLessThan18";
            this.chkBlockLessThan18.Label = Mono.Unix.Catalog.GetString("Bloquear entrada a menores de 18 anos");
            this.chkBlockLessThan18.DrawIndicator = true;
            this.chkBlockLessThan18.UseUnderline = true;
            this.vbox4.Add(this.chkBlockLessThan18);
            Gtk.Box.BoxChild chkBlockLessThan18Child = (Gtk.Box.BoxChild)this.vbox4[this.chkBlockLessThan18];
            chkBlockLessThan18Child.Position = 1;
            chkBlockLessThan18Child.Expand = false;
            chkBlockLessThan18Child.Fill = false;

            this.notebook2.Add(this.vbox4);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.vbox4]).Position = 3;
            this.label5 = new Gtk.Label();
            this.label5.Name = "label5";
            this.label5.LabelProp = Mono.Unix.Catalog.GetString("Outros");
            this.notebook2.SetTabLabel(this.vbox4, this.label5);
            this.label5.ShowAll();

            // Required information page
            this.hbox5 = new Gtk.HBox();
            // Required information page: two columns of four checkboxes, all starting checked
            // until LoadConfiguration copies the stored Requires values.
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;

            this.vbox8 = new Gtk.VBox();
            this.vbox8.Name = "vbox8";
            this.vbox8.Spacing = 6;

            this.chkValidateName = new Gtk.CheckButton();
            this.chkValidateName.CanFocus = true;
            this.chkValidateName.Name = "chkValidateName";
            this.chkValidateName.Label = Mono.Unix.Catalog.GetString("Nome");
            this.chkValidateName.Active = true;
            this.chkValidateName.DrawIndicator = true;
            this.chkValidateName.UseUnderline = true;
            this.vbox8.Add(this.chkValidateName);
            Gtk.Box.BoxChild chkValidateNameChild = (Gtk.Box.BoxChild)this.vbox8[this.chkValidateName];
            chkValidateNameChild.Position = 0;
            chkValidateNameChild.Expand = false;
            chkValidateNameChild.Fill = false;

            this.chkValidateRG = new Gtk.CheckButton();
            this.chkValidateRG.CanFocus = true;
            this.chkValidateRG.Name = "chkValidateRG";
            this.chkValidateRG.Label = Mono.Unix.Catalog.GetString("Registo Geral (RG)");
            this.chkValidateRG.Active = true;
            this.chkValidateRG.DrawIndicator = true;
            this.chkValidateRG.UseUnderline = true;
            this.vbox8.Add(this.chkValidateRG);
            Gtk.Box.BoxChild chkValidateRGChild = (Gtk.Box.BoxChild)this.vbox8[this.chkValidateRG];
            chkValidateRGChild.Position = 1;
            chkValidateRGChild.Expand = false;
            chkValidateRGChild.Fill = false;

            this.chkValidateCPF = new Gtk.CheckButton();
            this.chkValidateCPF.CanFocus = true;
            this.chkValidateCPF.Name = "chkValidateCPF";
            this.chkValidateCPF.Label = Mono.Unix.Catalog.GetString("CPF / CNPJ");
            this.chkValidateCPF.Active = true;
            this.chkValidateCPF.DrawIndicator = true;
            this.chkValidateCPF.UseUnderline = true;
            this.vbox8.Add(this.chkValidateCPF);
            Gtk.Box.BoxChild chkValidateCPFChild = (Gtk.Box.BoxChild)this.vbox8[this.chkValidateCPF];
            chkValidateCPFChild.Position = 2;
            chkValidateCPFChild.Expand = false;
            chkValidateCPFChild.Fill = false;

            this.chkValidateBirthDate = new Gtk.CheckButton();
            this.chkValidateBirthDate.CanFocus = true;
            this.chkValidateBirthDate.Name = "chkValidateBirthDate";
            this.chkValidateBirthDate.Label = Mono.Unix.Catalog.GetString("Data de Nascimento");
            this.chkValidateBirthDate.Active = true;
            this.chkValidateBirthDate.DrawIndicator = true;
            this.chkValidateBirthDate.UseUnderline = true;
            this.vbox8.Add(this.chkValidateBirthDate);
            Gtk.Box.BoxChild chkValidateBirthDateChild = (Gtk.Box.BoxChild)this.vbox8[this.chkValidateBirthDate];
            chkValidateBirthDateChild.Position = 3;
            chkValidateBirthDateChild.Expand = false;
            chkValidateBirthDateChild.Fill = false;

            this.hbox5.Add(this.vbox8);
            ((Gtk.Box.BoxChild)this.hbox5[this.vbox8]).Position = 0;

            this.vbox12 = new Gtk.VBox();
            this.vbox12.Name = "vbox12";
            this.vbox12.Spacing = 6;

            this.chkValidateGender = new Gtk.CheckButton();
            this.chkValidateGender.CanFocus = true;
            this.chkValidateGender.Name = "chkValidateGender";
            this.chkValidateGender.Label = Mono.Unix.Catalog.GetString("Sexo");
            this.chkValidateGender.Active = true;
            this.chkValidateGender.DrawIndicator = true;
            this.chkValidateGender.UseUnderline = true;
            this.vbox12.Add(this.chkValidateGender);
            Gtk.Box.BoxChild chkValidateGenderChild = (Gtk.Box.BoxChild)this.vbox12[this.chkValidateGender];
            chkValidateGenderChild.Position = 0;
            chkValidateGenderChild.Expand = false;
            chkValidateGenderChild.Fill = false;

            this.chkValidatePhone = new Gtk.CheckButton();
            this.chkValidatePhone.CanFocus = true;
            this.chkValidatePhone.Name = "chkValidatePhone";
            this.chkValidatePhone.Label = Mono.Unix.Catalog.GetString("Telefone");
            this.chkValidatePhone.Active = true;
            this.chkValidatePhone.DrawIndicator = true;
            this.chkValidatePhone.UseUnderline = true;
            this.vbox12.Add(this.chkValidatePhone);
            Gtk.Box.BoxChild chkValidatePhoneChild = (Gtk.Box.BoxChild)this.vbox12[this.chkValidatePhone];
            chkValidatePhoneChild.Position = 1;
            chkValidatePhoneChild.Expand = false;
            chkValidatePhoneChild.Fill = false;

            this.chkValidateEmail = new Gtk.CheckButton();
            this.chkValidateEmail.CanFocus = true;
            this.chkValidateEmail.Name = "chkValidateEmail";
            this.chkValidateEmail.Label = Mono.Unix.Catalog.GetString("Email");
            this.chkValidateEmail.Active = true;
            this.chkValidateEmail.DrawIndicator = true;
            this.chkValidateEmail.UseUnderline = true;
            this.vbox12.Add(this.chkValidateEmail);
            Gtk.Box.BoxChild chkValidateEmailChild = (Gtk.Box.BoxChild)this.vbox12[this.chkValidateEmail];
            chkValidateEmailChild.Position = 2;
            chkValidateEmailChild.Expand = false;
            chkValidateEmailChild.Fill = false;

            this.chkValidateObs = new Gtk.CheckButton();
            this.chkValidateObs.CanFocus = true;
            this.chkValidateObs.Name = "chkValidateObs";
            this.chkValidateObs.Label = Mono.Unix.Catalog.GetString("Observações");
            this.chkValidateObs.Active = true;
            this.chkValidateObs.DrawIndicator = true;
            this.chkValidateObs.UseUnderline = true;
            this.vbox12.Add(this.chkValidateObs);
            Gtk.Box.BoxChild chkValidateObsChild = (Gtk.Box.BoxChild)this.vbox12[this.chkValidateObs];
            chkValidateObsChild.Position = 3;
            chkValidateObsChild.Expand = false;
            chkValidateObsChild.Fill = false;

            this.hbox5.Add(this.vbox12);
            ((Gtk.Box.BoxChild)this.hbox5[this.vbox12]).Position = 1;

            // Required information becomes the last notebook page, position 4.
            this.notebook2.Add(this.hbox5);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.hbox5]).Position = 4;
            this.label12 = new Gtk.Label();
            this.label12.Name = "label12";
            this.label12.LabelProp = Mono.Unix.Catalog.GetString("Informação Obrigatória");
            this.notebook2.SetTabLabel(this.hbox5, this.label12);
            this.label12.ShowAll();

            // The notebook sits in the middle row of vbox2, between the header and the bottom bar.
            this.vbox2.Add(this.notebook2);
            Gtk.Box.BoxChild notebook2Child = (Gtk.Box.BoxChild)this.vbox2[this.notebook2];
            notebook2Child.Position = 1;
            notebook2Child.Expand = false;
            notebook2Child.Fill = false;

            // Bottom bar
            this.hbox4 = new Gtk.HBox();
            // Bottom bar order: save button, spacer, license label, version label, exit button.
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;

            this.button889 = new Gtk.Button();
            this.button889.CanFocus = true;
            this.button889.Name = "button889";
            this.button889.UseUnderline = true;
            this.button889.Label = Mono.Unix.Catalog.GetString("Salvar");
            Gtk.Image saveImage = new Gtk.Image();
            // The icon is loaded from an embedded resource by its full name, which must match a
            // resource in the assembly.
            saveImage.Pixbuf = Gdk.Pixbuf.LoadFromResource("AlriMex.resources.images.save_btn.png");
            this.button889.Image = saveImage;
            this.hbox4.Add(this.button889);
            Gtk.Box.BoxChild button889Child = (Gtk.Box.BoxChild)this.hbox4[this.button889];
            button889Child.Position = 0;
            button889Child.Expand = false;
            button889Child.Fill = false;

            // Empty spacer separating the save button from the labels.
            this.fixed2 = new Gtk.Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;
            this.hbox4.Add(this.fixed2);
            ((Gtk.Box.BoxChild)this.hbox4[this.fixed2]).Position = 1;

            this.lblLicenseReference = new Gtk.Label();
            this.lblLicenseReference.Name = "lblLicenseReference";
            // Only the prefix is set here. Translate replaces it, and LoadConfiguration then
            // appends the client name.
            this.lblLicenseReference.LabelProp = Mono.Unix.Catalog.GetString("Licenciado a: ");
            this.hbox4.Add(this.lblLicenseReference);
            Gtk.Box.BoxChild lblLicenseReferenceChild = (Gtk.Box.BoxChild)this.hbox4[this.lblLicenseReference];
            lblLicenseReferenceChild.Position = 2;
            lblLicenseReferenceChild.Expand = false;
            lblLicenseReferenceChild.Fill = false;

            this.label1 = new Gtk.Label();
            this.label1.Name = "label1";
            this.label1.LabelProp = Mono.Unix.Catalog.GetString("- Versão 2013.02");
            this.hbox4.Add(this.label1);
            Gtk.Box.BoxChild label1Child = (Gtk.Box.BoxChild)this.hbox4[this.label1];
            label1Child.Position = 3;
            label1Child.Expand = false;
            label1Child.Fill = false;

            this.button890 = new Gtk.Button();
            this.button890.CanFocus = true;
            this.button890.Name = "button890";
            this.button890.UseUnderline = true;
            this.button890.Label = Mono.Unix.Catalog.GetString("Sair");
            Gtk.Image exitImage = new Gtk.Image();
            exitImage.Pixbuf = Gdk.Pixbuf.LoadFromResource("AlriMex.resources.images.exit_btn.png");
            this.button890.Image = exitImage;
            this.hbox4.Add(this.button890);
            Gtk.Box.BoxChild button890Child = (Gtk.Box.BoxChild)this.hbox4[this.button890];
            button890Child.Position = 4;
            button890Child.Expand = false;
            button890Child.Fill = false;

            this.vbox2.Add(this.hbox4);
            Gtk.Box.BoxChild hbox4Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox4];
            hbox4Child.Position = 2;
            hbox4Child.Expand = false;
            hbox4Child.Fill = false;

            // ShowAll makes every child visible, including the size fields that
            // CheckFullScreenFlag may hide later.
            this.Add(this.vbox2);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            // Initial window size before the user resizes it.
            this.DefaultWidth = 661;
            this.DefaultHeight = 261;
            // The window is shown at this point, before the constructor translates it and loads
            // the stored values.
            this.Show();
            // Handlers are attached last, once all widgets exist. OnButton6Clicked tests SQLite,
            // OnBtnMySQLTestClicked tests MySQL, OnButton889Clicked saves and OnButton890Clicked
            // closes.
            this.button6.Clicked += new EventHandler(this.OnButton6Clicked);
            this.btnMySQLTest.Clicked += new EventHandler(this.OnBtnMySQLTestClicked);
            this.button889.Clicked += new EventHandler(this.OnButton889Clicked);
            this.button890.Clicked += new EventHandler(this.OnButton890Clicked);
        }
	}
}
