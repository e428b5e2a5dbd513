/*
 * A modal, undecorated GTK dialog collects database connection settings for either MySQL or
 * SQLite, prefilled from IniFile or from built-in and brand defaults. The combo's selected index
 * drives everything. Index 1 means SQLite and any other index means MySQL, which decides both the
 * panel shown and the fields UpdateINI writes back. Test and OK first validate the database name,
 * then call TestDbConnection, which saves the settings and, for MySQL, tries to connect. Cancel,
 * once confirmed, deletes a configuration file and shuts the application down. Focusing an input
 * records it as the target of the on-screen keyboard button.
 */
using System;
using System.IO;

using Gtk;
using Gdk;

using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;


using Window = Gtk.Window;


using static RalnoRa.Utils.Localization;



namespace XRest
{
    /// <summary>
    /// Replaces the Dialog's stock VBox with its own Fixed-based layout, and builds and fills
    /// itself from the constructor.
    /// </summary>
    public class InitializeDatabaseConfiguration : Gtk.Dialog
    {
        /// <summary>
        /// The size of both the Fixed background and the dialog; mainVBox is inset 10 px on each
        /// side, so it requests 380 by 380.
        /// </summary>
        private int width = 400;
        private int height = 400;
        /// <summary>
        /// The last input that received focus, set by ActivateKeyboard and read by OpenKeyboard; it
        /// stays null until some entry is focused.
        /// </summary>
        private object currentEntry;

        private Gtk.Fixed mainFixed;
        private Gtk.VBox mainVBox;

        private Gtk.VBox vboxMySQL;
        private Gtk.VBox vboxSQLite;

        private Gtk.HBox hboxButtons;

        private Gtk.Label labelTitle;

        private Gtk.ComboBox comboDbType;
        private EntryXD textboxMySQLServer;
        private EntryXD textboxMySQLPort;
        private EntryXD textboxMySQLDatabase;
        private EntryXD textboxMySQLUser;
        private EntryXD textboxMySQLPassword;
        private EntryXD textboxSQlite;

        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonTest;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonKeyboard;

        /// <summary>
        /// Chooses which file Cancel deletes under PathConfig: LicFile when false, IniFile when
        /// true.
        /// </summary>
        private bool _keepLicFile;

        /// <summary>
        /// The dialog is built, shown and filled before the constructor returns.
        /// </summary>
        public InitializeDatabaseConfiguration(bool keepLicFile = false)
        {
            _keepLicFile = keepLicFile;

            MyBuild();
        }

        public void MyBuild()
        {
            // A Gtk.Bin holds a single child, so the default VBox has to be removed before
            // mainFixed can be added.
            this.Remove(this.VBox);

            mainFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, width, height);
            this.Add(mainFixed);

            mainVBox = new VBox();
            mainVBox.WidthRequest = width - 20;
            mainVBox.HeightRequest = height - 20;
            mainFixed.Put(mainVBox, 10, 10);

            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TypeHint = WindowTypeHint.Dialog;
            if (SolroMex.XDProgram == XDProg.Pos)
            {
                this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdpos.ico");
                // The title is the brand's ProductPrefix, or "XD" when no brand is set, plus the
                // program suffix; with no brand this gives "XDPos".
                this.Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Pos";
            }
            else if (SolroMex.XDProgram == XDProg.Disco)
            {
                this.Icon = ResourceManagerUtil.GetPixbuf("icon.nordemex.ico");
                this.Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Disco";
            }
            else if (SolroMex.XDProgram == XDProg.Spa)
            {
                this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdspa.ico");
                this.Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Spa";
            }
            else
            {
                this.Icon = ResourceManagerUtil.GetPixbuf("icon.xdrest.ico");
                this.Title = (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + "Rest";
            }






            labelTitle = new Label(Language.Translate(20436));
            labelTitle.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H1);
            SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");
            mainVBox.PackStart(labelTitle, false, false, 6);

            HBox hbox1 = new HBox();
            comboDbType = ComboBox.NewText();
            comboDbType.AppendText("MySQL");
            // Spa builds get only the MySQL item, so index 1 can never be selected there and every
            // SQLite branch below is unreachable.
            if (SolroMex.XDProgram != XDProg.Spa)
            {
                comboDbType.AppendText("SQLite");
            }
            comboDbType.WidthRequest = 200;
            comboDbType.HeightRequest = 40;
            comboDbType.Changed += new EventHandler(OnComboDbTypeChanged);
            // The expanding empty Fixed widgets on both sides keep the fixed-width combo centred.
            hbox1.PackStart(new Fixed(), true, false, 6);
            hbox1.PackStart(comboDbType, false, false, 6);
            hbox1.PackStart(new Fixed(), true, false, 6);
            mainVBox.PackStart(hbox1, false, false, 6);

            vboxMySQL = new VBox();

            HBox hbox2 = new HBox();
            Label label1 = new Label(Language.Translate(4040) + ":");
            label1.Xalign = 1f;
            label1.WidthRequest = 100;
            SkinUtilsUI.Font.SetLabelFont(label1, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(label1, "");
            hbox2.PackStart(label1, false, false, 6);
            this.textboxMySQLServer = new EntryXD();
            this.textboxMySQLServer.WidthRequest = 200;
            this.textboxMySQLServer.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox2.PackStart(textboxMySQLServer, false, false, 6);
            hbox2.PackStart(new Fixed(), false, true, 6);
            vboxMySQL.PackStart(hbox2, false, true, 6);

            HBox hbox3 = new HBox();
            Label label2 = new Label(Language.Translate(4079) + " :");
            label2.Xalign = 1f;
            label2.WidthRequest = 100;
            SkinUtilsUI.Font.SetLabelFont(label2, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(label2, "");
            hbox3.PackStart(label2, false, false, 6);
            this.textboxMySQLPort = new EntryXD();
            this.textboxMySQLPort.WidthRequest = 100;
            // Integer format makes OpenKeyboard show the numeric keyboard for this field instead
            // of the text keyboard.
            this.textboxMySQLPort.Format = EntryXD.FormatType.Integer;
            this.textboxMySQLPort.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox3.PackStart(textboxMySQLPort, false, false, 6);
            hbox3.PackStart(new Fixed(), false, true, 6);
            vboxMySQL.PackStart(hbox3, false, true, 6);

            vboxMySQL.Visible = false;
            mainVBox.PackStart(vboxMySQL, false, false, 6);
            HBox hbox4 = new HBox();
            Label label4 = new Label(Language.Translate(6006) + " :");
            label4.Xalign = 1f;
            label4.WidthRequest = 100;
            SkinUtilsUI.Font.SetLabelFont(label4, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(label4, "");
            hbox4.PackStart(label4, false, false, 6);
            this.textboxMySQLUser = new EntryXD();
            this.textboxMySQLUser.WidthRequest = 100;
            this.textboxMySQLUser.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox4.PackStart(textboxMySQLUser, false, false, 6);
            hbox4.PackStart(new Fixed(), false, true, 6);
            vboxMySQL.PackStart(hbox4, false, true, 6);

            HBox hbox5 = new HBox();
            Label label5 = new Label(Language.Translate(20437) + " :");
            label5.Xalign = 1f;
            label5.WidthRequest = 100;
            SkinUtilsUI.Font.SetLabelFont(label5, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(label5, "");
            hbox5.PackStart(label5, false, false, 6);
            this.textboxMySQLPassword = new EntryXD();
            this.textboxMySQLPassword.WidthRequest = 100;
            // Visibility false masks the typed password characters.
            this.textboxMySQLPassword.Visibility = false;
            this.textboxMySQLPassword.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox5.PackStart(textboxMySQLPassword, false, false, 6);
            hbox5.PackStart(new Fixed(), false, true, 6);
            vboxMySQL.PackStart(hbox5, false, true, 6);

            HBox hbox6 = new HBox();
            Label label6 = new Label(Language.Translate(20438) + " :");
            label6.Xalign = 1f;
            label6.WidthRequest = 100;
            SkinUtilsUI.Font.SetLabelFont(label6, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(label6, "");
            hbox6.PackStart(label6, false, false, 6);
            this.textboxMySQLDatabase = new EntryXD();
            this.textboxMySQLDatabase.WidthRequest = 150;
            this.textboxMySQLDatabase.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox6.PackStart(textboxMySQLDatabase, false, false, 6);
            hbox6.PackStart(new Fixed(), false, true, 6);
            vboxMySQL.PackStart(hbox6, false, true, 6);


            vboxMySQL.Visible = false;
            mainVBox.PackStart(vboxMySQL, false, false, 6);
            vboxSQLite = new VBox();
            vboxSQLite.PackStart(new Fixed(), true, true, 6);
            // The SQLite panel has only one field, the database name that UpdateINI stores as
            // DbName.
            Label labelDatabase = new Label(Language.Translate(20435) + " :");
            labelDatabase.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(labelDatabase, true, SkinUtilsUI.Font.FontSize.H4);
            SkinUtilsUI.Font.SetLabelFontColor(labelDatabase, "");
            vboxSQLite.PackStart(labelDatabase, false, false, 6);
            HBox hbox = new HBox();
            textboxSQlite = new EntryXD();
            textboxSQlite.WidthRequest = 350;
            textboxSQlite.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hbox.PackStart(new Fixed(), false, true, 6);
            hbox.PackStart(textboxSQlite, false, false, 6);
            hbox.PackStart(new Fixed(), false, true, 6);
            vboxSQLite.PackStart(hbox, false, true, 6);
            mainVBox.PackStart(vboxSQLite, false, false, 6);

            // This expanding filler pushes the button row to the bottom of the dialog.
            mainVBox.PackStart(new Fixed(), true, true, 6);

            hboxButtons = new HBox();
            // The keyboard button acts on currentEntry; ActivateKeyboard enables it only while a
            // supported input has focus.
            this.buttonKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            this.buttonKeyboard.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OpenKeyboard);
            hboxButtons.PackStart(this.buttonKeyboard, false, false, 6);
            this.hboxButtons.PackStart(new Fixed(), false, true, 6);
            buttonTest = new XDctrButtonWT(ButtonType.OkWithOutIcon);
            buttonTest.Text = Language.Translate(30301);//Testar
            buttonTest.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonTestClicked);
            hboxButtons.PackStart(buttonTest, false, false, 6);
            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);
            hboxButtons.PackStart(buttonCancel, false, false, 6);
            buttonOk = new XDctrButtonWT(ButtonType.OkWithOutIcon);
            buttonOk.Text = Language.Translate(20);//OK
            buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonOkClicked);
            hboxButtons.PackStart(buttonOk, false, false, 6);
            mainVBox.PackStart(hboxButtons, false, false, 6);

            this.WidthRequest = width;
            this.HeightRequest = height;

            mainVBox.ShowAll();
            // ShowAll makes both database panels visible, so FillValues must run afterwards to
            // hide the inactive one.
            this.ShowAll();

            FillValues();
        }

        /// <summary>
        /// After a Yes answer the chosen file is deleted; any deletion error, such as a missing
        /// file, is swallowed so that the quit and shutdown still happen.
        /// </summary>
        private void OnButtonCancelClicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(20275) + " ?") == MessageDG.MessageResponse.Yes)
            {
                try
                {
                    if (!_keepLicFile)
                        File.Delete(RalnoRa.Utils.Constant.PathConfig + RalnoRa.Utils.Constant.LicFile);
                    else
                        File.Delete(RalnoRa.Utils.Constant.PathConfig + RalnoRa.Utils.Constant.IniFile);
                }
                catch
                {
                    
                }

                Gtk.Application.Quit();
                RalnoRa.Utils.Shutdown.Now(false);
            }
        }

        /// <summary>
        /// This only reports the outcome, but TestDbConnection also saves the entered settings to
        /// IniFile, so pressing Test alone persists them.
        /// </summary>
        private void OnButtonTestClicked(XDctrButtonWT button)
        {
            if (!ValidateDatabaseName())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20432));
                return;
            }
            else if (!TestDbConnection())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20433));
                return;
            }
            else
            {
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(14390));
            }
        }

        /// <summary>
        /// An invalid name keeps the dialog open. A failed connection asks a Yes/No question: Yes
        /// shuts the application down and No returns to the dialog. Otherwise the dialog is
        /// destroyed, with the settings already saved by TestDbConnection. For SQLite the
        /// connection step always succeeds.
        /// </summary>
        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            if (!ValidateDatabaseName())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20432));
                return;
            }
            else if (!TestDbConnection())
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(20434)) == MessageDG.MessageResponse.Yes)
                {
                    Gtk.Application.Quit();
                    RalnoRa.Utils.Shutdown.Now(false);
                }
                else
                {
                    return;
                }
            }

            Destroy();
        }

        /// <summary>
        /// Selects index 1 only when IniFile says SQLITE and the program is not Spa. Empty or zero
        /// settings fall back to defaults: server "localhost", port 3308, user "root", and the
        /// brand defaults (or "xd") for the name and password.
        /// </summary>
        private void FillValues()
        {
            if (IniFile.DbType == DbTypes.SQLITE && SolroMex.XDProgram != XDProg.Spa)
            {
                comboDbType.Active = 1;
            }
            else
            {
                comboDbType.Active = 0;
            }
            
            this.textboxMySQLServer.Text = string.IsNullOrEmpty(IniFile.DbServer) ? "localhost" : IniFile.DbServer;
            this.textboxMySQLPort.Text = IniFile.DbPort == 0 ? "3308" : IniFile.DbPort.ToString();
            // Both name textboxes read the same IniFile.DbName when it is set; only when it is
            // empty do their defaults differ.
            this.textboxMySQLDatabase.Text = string.IsNullOrEmpty(IniFile.DbName) ? Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultDbName : IniFile.DbName;
            this.textboxMySQLUser.Text = string.IsNullOrEmpty(IniFile.DbUser) ? "root" : IniFile.DbUser;
            this.textboxMySQLPassword.Text = string.IsNullOrEmpty(IniFile.DbPassword) ? Branding.CurrentBrand == null ? "xd": Branding.CurrentBrand.DefaultPassword : IniFile.DbPassword;

            // The SQLite default appends ".db" to the default name, giving "xd.db" when no brand
            // is set.
            this.textboxSQlite.Text = string.IsNullOrEmpty(IniFile.DbName) ? (Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultDbName) + ".db" : IniFile.DbName;

            // Called directly so that panel visibility matches the selected index after ShowAll
            // has shown both panels.
            OnComboDbTypeChanged(this.comboDbType, null);
        }

        /// <summary>
        /// Index 1 writes DbType 2 and only DbName, leaving the stored MySQL server, user, password
        /// and port untouched. Any other index writes DbType 1 with all five MySQL fields. Both
        /// branches set the check and verify flags to "ON" and save the file.
        /// </summary>
        public void UpdateINI()
        {
            if (comboDbType.Active == 1)
            {
                IniFile.DbType = 2;
                IniFile.DbName = this.textboxSQlite.Text;
            }
            else
            {
                IniFile.DbType = 1;
                IniFile.DbName = this.textboxMySQLDatabase.Text;
                IniFile.DbUser = this.textboxMySQLUser.Text;
                IniFile.DbPassword = this.textboxMySQLPassword.Text;
                IniFile.DbServer = this.textboxMySQLServer.Text;
                IniFile.DbPort = this.textboxMySQLPort.GetInteger();
            }
            IniFile.CheckDatabase = "ON";
            IniFile.VerifyDatabase = "ON";
            IniFile.Save();
        }

        protected void OnComboDbTypeChanged(object sender, EventArgs e)
        {
            if (comboDbType.Active == 1)
            {
                vboxMySQL.Visible = false;
                vboxSQLite.Visible = true;
            }
            else
            {
                vboxMySQL.Visible = true;
                vboxSQLite.Visible = false;
            }
        }

        /// <summary>
        /// Dispatches on the same combo index as UpdateINI, so the name that is validated is the
        /// one that will be saved.
        /// </summary>
        public bool ValidateDatabaseName()
        {
            if (comboDbType.Active == 1)
            {
                return ValidateSQLiteDatabaseName(textboxSQlite.Text);
            }
            else
            {
                return ValidateMySQLDatabaseName(textboxMySQLDatabase.Text);
            }


        }

        /// <summary>
        /// Rejects, in order, an empty name, a name made only of digits, one with non-standard
        /// characters as StringUtils defines them, and one starting with '-' or '_'. For example,
        /// "" and "2024" fail the first two checks and "-shop" fails the last one.
        /// </summary>
        public bool ValidateMySQLDatabaseName(string dbname)
        {
            if (string.IsNullOrEmpty(dbname))
            {
                return false;
            }

            if (StringUtils.ContainsDigitsOnly(dbname))
            {
                return false;
            }

            if (StringUtils.ContainsNonStandardChars(dbname))
            {
                return false;
            }

            if (dbname.StartsWith("-") || dbname.StartsWith("_"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For SQLite the only requirement is a non-empty name; no path or extension check is made.
        /// </summary>
        public bool ValidateSQLiteDatabaseName(string dbname)
        {
            if (string.IsNullOrEmpty(dbname))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The SQLite branch makes no connection attempt; it only saves the settings and reports
        /// success.
        /// </summary>
        public bool TestDbConnection()
        {
            if (comboDbType.Active == 1)
            {
                UpdateINI();
                return true;
            }
            else
            {
                return TestMySQLDatabaseConnection();
            }
        }

        /// <summary>
        /// Saves the user's settings, then points DbName at information_schema so that the
        /// connection does not depend on the target database already existing. Connect returning 0
        /// counts as success. Exceptions are logged and reported as false.
        /// </summary>
        public bool TestMySQLDatabaseConnection()
        {
            bool isConnected = false;
            try
            {
                UpdateINI();

                // This override lives only in IniFile's in-memory value; the finally block writes
                // the textbox value back and saves again.
                IniFile.DbName = "information_schema";

                Db.Configure();

                int result = Db.Connect();

                // The loop allows two retries 500 ms apart, so there are at most three attempts
                // and about one second of waiting before giving up.
                for (int i = 0; i < 2; i++)
                {
                    if (result == 0)
                        break;

                    System.Threading.Thread.Sleep(500);
                    result = Db.Connect();
                }

                if (result == 0)
                {
                    isConnected = true;
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);

                isConnected = false;
            }
            finally
            {
                // Runs on success, on failure and after an exception alike, so the saved settings
                // always end with the user's database name.
                IniFile.DbName = this.textboxMySQLDatabase.Text;
                UpdateINI();
            }

            return isConnected;
        }

        /// <summary>
        /// Does nothing until an input has been focused. The exact-type checks mean that subclasses
        /// of EntryXD or TextView match neither branch.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentEntry != null)
            {
                if (currentEntry.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentEntry as EntryXD;

                    XDctrNumericKeyboardWT numericKeyboard;

                    // Integer-format entries use the numeric keyboard; other EntryXD fields use
                    // the text keyboard, which receives the entry by reference.
                    if (entry.Format == EntryXD.FormatType.Integer)
                    {
                        numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");

                        // The value returned by Run is cast to int and written as the entry's
                        // text.
                        int Value = (int)numericKeyboard.Run();

                        entry.Text = Value.ToString();
                    }
                    else
                    {
                        EntryXD entryxd = currentEntry as EntryXD;

                        new KeyboardWT(this, ref entryxd, true);

                    }
                }
                else if (currentEntry.GetType() == typeof(TextView))
                {
                    TextView entry = currentEntry as TextView;

                    // The text keyboard is made modal, with the TextView passed by reference.
                    KeyboardWT keyboard = new KeyboardWT(this, ref entry, true, true);
                    keyboard.Modal = true;
                }
            }
        }

        /// <summary>
        /// Disables the keyboard button first and re-enables it only when the sender is exactly an
        /// Entry, TextView or EntryXD that currently has focus. currentEntry is not cleared when
        /// nothing matches, so it keeps the previous widget while the button is disabled.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(Entry))
            {
                if ((sender as Entry).IsFocus)
                {
                    currentEntry = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(TextView))
            {
                if ((sender as TextView).IsFocus)
                {
                    currentEntry = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus)
                {
                    currentEntry = sender;
                    buttonKeyboard.Sensitive = true;
                }
            }
        }
    }
}
