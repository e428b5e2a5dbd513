/*
 * Builds and runs a tabbed GTK preferences panel for a card terminal, covering terminal type,
 * database connection, visual styles, video and pictures, and card display options. The
 * constructor first lays out every widget in Build and replaces their texts through Translate. It
 * then fills the widgets from the controller's current PreferencesBE in LoadPreferencesData.
 * Saving reads the widgets back into a new PreferencesBE, serializes it with "config.xml", swaps
 * it into the controller and tears down the current view; the save button also asks the controller
 * for a new view. Cancel only hides the panel and may raise CardVerificationRequested. Two test
 * buttons open a SQLite or MySQL connection and copy the XConfig values into the prefix and suffix
 * entries.
 */
using System;
using System.Data;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using ZennoVex;

namespace DiscoCardVerification
{
    /// <summary>
    /// A GTK Bin that holds the whole preferences panel and works through the
    /// CardVerificator_Controller passed to its constructor, using its View, Preferences and
    /// RetrieveNewView. ToolboxItem(true) marks the class as a component that a visual designer may
    /// list in its toolbox.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class PreferencesWT : Bin
    {
        /// <summary>
        /// Raised only by the cancel handler, and only when the controller's stored terminal type
        /// is VERIFICATION. It carries EventArgs.Empty, so subscribers have to read any state they
        /// need from the controller themselves.
        /// </summary>
        public event EventHandler<EventArgs> CardVerificationRequested;

        private Gtk.HBox hbox3;
        private Gtk.Notebook notebook2;
        private Gtk.Table table3;
        /// <summary>
        /// Wired to OnButton4Clicked, the same handler as the save button, so closing the terminal
        /// saves the preferences first. LoadUISettings adds a second handler that quits the GTK
        /// application once that one has returned.
        /// </summary>
        private Gtk.Button btnCloseTerminal;
        private Gtk.HBox hbox1;
        private Gtk.Label label11;
        /// <summary>
        /// Edits TimeoutPaymentShow in seconds. On save it is read with TryParse, so empty or
        /// non-numeric text saves 0 instead of aborting the save.
        /// </summary>
        private Gtk.Entry txtSeconds;
        private Gtk.Label label2;
        private Gtk.HBox hbox6;
        private Gtk.Label lblLicenseReference;
        private Gtk.Label label12;
        private Gtk.RadioButton rbCardConsultation;
        private Gtk.RadioButton rbCardVerification;
        private Gtk.Label label3;
        private Gtk.Table table1;
        /// <summary>
        /// Tests the MySQL fields in row 1 of the data page through OnBtnMySQLTestClicked. On
        /// success it overwrites the prefix and suffix entries.
        /// </summary>
        private Gtk.Button btnMySQLTest;
        /// <summary>
        /// Tests the SQLite URI entry in row 0 of the data page through OnButton6Clicked. It shares
        /// its translated label with btnMySQLTest.
        /// </summary>
        private Gtk.Button button6;
        private Gtk.HBox hbox2;
        private Gtk.Label label5;
        private Gtk.Entry txtDatabaseURI;
        private Gtk.HBox hbox4;
        private Gtk.Label label13;
        private Gtk.Entry txtMySqlHost;
        private Gtk.Label label23;
        private Gtk.Entry txtMySqlPort;
        private Gtk.Label label14;
        private Gtk.Entry txtMySqlUser;
        private Gtk.Label label15;
        private Gtk.Entry txtMySqlPassword;
        private Gtk.Entry txtMySqlDatabaseName;
        private Gtk.Label label21;
        private Gtk.HBox hbox5;
        private Gtk.Entry txtTerminalid;
        private Gtk.Label label22;
        /// <summary>
        /// Holds CardNumberFontSize. LoadPreferencesData shows 18 here when the stored value is 0,
        /// and save parses the text with int.Parse.
        /// </summary>
        private Gtk.Entry txtCardNumberSize;
        private Gtk.Label label8;
        private Gtk.RadioButton rbMySQL;
        private Gtk.RadioButton rbSQLite;
        private Gtk.Label label4;
        private Gtk.VBox vbox1;
        private Gtk.Table table2;
        /// <summary>
        /// Clear buttons for the logo and advertising choosers. Each one passes the literal name
        /// "empty" to its chooser, and that chooser's Filename is what save stores.
        /// </summary>
        private Gtk.Button button1;
        private Gtk.Button button2;
        private Gtk.FileChooserButton fcbLogo;
        private Gtk.FileChooserButton fcbPub;
        private Gtk.Label label6;
        private Gtk.Label label9;
        private Gtk.Table table5;
        private Gtk.ColorButton cbColorStyleBg;
        private Gtk.ColorButton cbColorStyleText;
        private Gtk.ColorButton cbColorStyleWindowBg;
        private Gtk.Label label17;
        private Gtk.Label label18;
        private Gtk.Label label19;
        private Gtk.Label label10;
        private Gtk.Table table4;
        private Gtk.CheckButton chkPictures;
        private Gtk.CheckButton chkVideo;
        /// <summary>
        /// A FolderChooserWT rather than a Gtk.FileChooserButton. This class reads and writes it
        /// only through FolderName.
        /// </summary>
        private FolderChooserWT fcbPictures;
        private Gtk.FileChooserButton fcbVideo;
        private Gtk.Label label16;
        private Gtk.Label label20;
        private Gtk.Label label7;
        private Gtk.Entry txtPictureSeconds;
        private Gtk.Label label1;
        private Gtk.Table table6;
        private Gtk.CheckButton chkNumbersOnly;
        private Gtk.CheckButton chkShowCustomer;
        private Gtk.CheckButton chkShowCustomerBalance;
        private Gtk.HBox hbox7;
        private Gtk.Label label24;
        private Gtk.Entry txtPrefix;
        private Gtk.Label label25;
        private Gtk.Entry txtSufix;
        private Gtk.Label label26;
        private Gtk.VBox vbox2;
        private Gtk.Button button4;
        private Gtk.Button button5;
        private Gtk.CheckButton chkTerminalCloseCardsToZero;
        private Gtk.CheckButton chkShowCustomerPhoto;
        private Gtk.Label label27;
        private Gtk.Entry txtInactivitySeconds;

        /// <summary>
        /// Parent window for every message dialog this panel shows. It is taken from
        /// controller.View once in the constructor and not reassigned later.
        /// </summary>
        private GWindow _parentWindow;
        /// <summary>
        /// The preferences the widgets were loaded from, taken once from controller.Preferences.
        /// Saving builds a separate PreferencesBE and stores it on the controller, leaving this
        /// reference unchanged.
        /// </summary>
        private PreferencesBE preferences;
        /// <summary>
        /// Supplies View, Preferences and RetrieveNewView. Cancel reads controller.Preferences at
        /// click time, so it sees whatever the last successful save stored there.
        /// </summary>
        private CardVerificator_Controller controller;

        #region Constructors
        /// <summary>
        /// The order of these calls matters. Build must run first because Translate and both load
        /// methods dereference the widget fields. The controller, its View and its Preferences must
        /// be stored before LoadUISettings and LoadPreferencesData run. A null controller throws at
        /// controller.View, after Build and Translate have already run.
        /// </summary>
        public PreferencesWT(CardVerificator_Controller controller) : base()
        {
            Build();

            Translate();

            this._parentWindow = controller.View;
            this.controller = controller;
            this.preferences = controller.Preferences;

            this.LoadUISettings();
            this.LoadPreferencesData();
        }
        #endregion
        #region Layout

        /// <summary>
        /// Creates the whole widget tree: an outer horizontal box with the five-page notebook on
        /// the left and the save/cancel column on the right. Each page is a table or box whose
        /// children are placed by Top/Bottom (row) and Left/Right (column) attach values, and zero
        /// is the default. Click handlers are connected at the very end, after every widget exists.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer.Attach(this);
            // 630 pixels matches the width given in the video and picture labels on the fourth
            // page.
            this.WidthRequest = 630;
            // The panel is moved to position 350,580 only when
            // CardVerificatorDG.CheckCardVerification() returns true; otherwise its position is
            // left to the container.
            if (CardVerificatorDG.CheckCardVerification())
            {
                this.SetUposition(350, 580);
            }
            this.Name = "DiscoCardVerification.PreferencesWT";
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            this.notebook2 = new Gtk.Notebook();
            this.notebook2.CanFocus = true;
            this.notebook2.Name = "notebook2";
            this.notebook2.CurrentPage = 4;

            // Terminal type page
            this.table3 = new Gtk.Table(3, 2, false);
            // A 3-row, 2-column grid. Column 0 holds the verification radio (row 0), the
            // consultation radio (row 1) and the licence label (row 2). Column 1 holds the timeout
            // entry, the close button and the version label in the same rows.
            this.table3.Name = "table3";
            this.table3.RowSpacing = 6;
            this.table3.ColumnSpacing = 6;
            this.table3.BorderWidth = 5;
            this.btnCloseTerminal = new Gtk.Button();
            this.btnCloseTerminal.HeightRequest = 30;
            this.btnCloseTerminal.CanFocus = true;
            this.btnCloseTerminal.Name = "btnCloseTerminal";
            this.btnCloseTerminal.UseUnderline = true;
            // Translate overwrites this text right after Build returns. Widgets that Translate
            // does not touch keep the text set here.
            this.btnCloseTerminal.Label = Mono.Unix.Catalog.GetString("Fechar terminal");
            Gtk.Image closeImage = new Gtk.Image();
            closeImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-close", Gtk.IconSize.Menu);
            this.btnCloseTerminal.Image = closeImage;
            this.table3.Add(this.btnCloseTerminal);
            Gtk.Table.TableChild closeTerminalChild = (Gtk.Table.TableChild)this.table3[this.btnCloseTerminal];
            closeTerminalChild.TopAttach = 1;
            closeTerminalChild.BottomAttach = 2;
            closeTerminalChild.LeftAttach = 1;
            closeTerminalChild.RightAttach = 2;
            closeTerminalChild.XOptions = Gtk.AttachOptions.Fill;
            closeTerminalChild.YOptions = Gtk.AttachOptions.Fill;
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            this.label11 = new Gtk.Label();
            this.label11.Name = "label11";
            this.label11.LabelProp = Mono.Unix.Catalog.GetString("Tempo para consulta:");
            this.hbox1.Add(this.label11);
            // Expand and Fill are false so the label keeps its natural width. The entry added next
            // keeps the box defaults and takes the extra horizontal space.
            Gtk.Box.BoxChild label11Child = (Gtk.Box.BoxChild)this.hbox1[this.label11];
            label11Child.Position = 0;
            label11Child.Expand = false;
            label11Child.Fill = false;
            this.txtSeconds = new Gtk.Entry();
            this.txtSeconds.WidthRequest = 50;
            this.txtSeconds.CanFocus = true;
            this.txtSeconds.Name = "txtSeconds";
            this.txtSeconds.IsEditable = true;
            // InvisibleChar is only drawn when Visibility is false. Of these entries only
            // txtMySqlPassword sets that, so elsewhere the setting has no visible effect.
            this.txtSeconds.InvisibleChar = '●';
            this.hbox1.Add(this.txtSeconds);
            ((Gtk.Box.BoxChild)this.hbox1[this.txtSeconds]).Position = 1;
            this.label2 = new Gtk.Label();
            this.label2.Name = "label2";
            this.label2.LabelProp = Mono.Unix.Catalog.GetString("(segundos)");
            this.hbox1.Add(this.label2);
            Gtk.Box.BoxChild label2Child = (Gtk.Box.BoxChild)this.hbox1[this.label2];
            label2Child.Position = 2;
            label2Child.Expand = false;
            label2Child.Fill = false;
            this.table3.Add(this.hbox1);
            Gtk.Table.TableChild hbox1Child = (Gtk.Table.TableChild)this.table3[this.hbox1];
            hbox1Child.LeftAttach = 1;
            hbox1Child.RightAttach = 2;
            hbox1Child.XOptions = Gtk.AttachOptions.Fill;
            hbox1Child.YOptions = Gtk.AttachOptions.Fill;
            this.hbox6 = new Gtk.HBox();
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;
            // Translate sets the start of this text, and LoadUISettings later appends
            // SolroMex.ClientFiscalName to it, in that order.
            this.lblLicenseReference = new Gtk.Label();
            this.lblLicenseReference.Name = "lblLicenseReference";
            this.lblLicenseReference.Xalign = 1F;
            this.lblLicenseReference.LabelProp = Mono.Unix.Catalog.GetString("Licenciado a: ");
            this.hbox6.Add(this.lblLicenseReference);
            Gtk.Box.BoxChild licenseReferenceChild = (Gtk.Box.BoxChild)this.hbox6[this.lblLicenseReference];
            licenseReferenceChild.Position = 2;
            licenseReferenceChild.Expand = false;
            licenseReferenceChild.Fill = false;
            this.table3.Add(this.hbox6);
            Gtk.Table.TableChild hbox6Child = (Gtk.Table.TableChild)this.table3[this.hbox6];
            hbox6Child.TopAttach = 2;
            hbox6Child.BottomAttach = 3;
            hbox6Child.YOptions = Gtk.AttachOptions.Fill;
            this.label12 = new Gtk.Label();
            this.label12.Name = "label12";
            this.label12.Xalign = 1F;
            // Translate replaces this with a translated word followed by a fixed version suffix.
            this.label12.LabelProp = Mono.Unix.Catalog.GetString("Versão 2013.14");
            this.table3.Add(this.label12);
            Gtk.Table.TableChild label12Child = (Gtk.Table.TableChild)this.table3[this.label12];
            label12Child.TopAttach = 2;
            label12Child.BottomAttach = 3;
            label12Child.LeftAttach = 1;
            label12Child.RightAttach = 2;
            label12Child.XOptions = Gtk.AttachOptions.Fill;
            label12Child.YOptions = Gtk.AttachOptions.Fill;
            this.rbCardConsultation = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("Consulta do cartão"));
            this.rbCardConsultation.CanFocus = true;
            this.rbCardConsultation.Name = "rbCardConsultation";
            this.rbCardConsultation.DrawIndicator = true;
            this.rbCardConsultation.UseUnderline = true;
            // An empty SList starts a new radio group. rbCardVerification joins it below through
            // Group, so only one of the two terminal types can be active at a time.
            this.rbCardConsultation.Group = new GLib.SList(IntPtr.Zero);
            this.table3.Add(this.rbCardConsultation);
            Gtk.Table.TableChild consultationChild = (Gtk.Table.TableChild)this.table3[this.rbCardConsultation];
            consultationChild.TopAttach = 1;
            consultationChild.BottomAttach = 2;
            consultationChild.YOptions = Gtk.AttachOptions.Fill;
            this.rbCardVerification = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("Verificação de pagamento"));
            this.rbCardVerification.CanFocus = true;
            this.rbCardVerification.Name = "rbCardVerification";
            this.rbCardVerification.DrawIndicator = true;
            this.rbCardVerification.UseUnderline = true;
            this.rbCardVerification.Group = this.rbCardConsultation.Group;
            this.table3.Add(this.rbCardVerification);
            ((Gtk.Table.TableChild)this.table3[this.rbCardVerification]).YOptions = Gtk.AttachOptions.Fill;
            // Added first, so this page takes notebook position 0 without setting Position.
            this.notebook2.Add(this.table3);
            this.label3 = new Gtk.Label();
            this.label3.Name = "label3";
            this.label3.LabelProp = Mono.Unix.Catalog.GetString("Tipo de terminal");
            this.notebook2.SetTabLabel(this.table3, this.label3);
            this.label3.ShowAll();

            // Data page
            this.table1 = new Gtk.Table(3, 3, false);
            // A 3-row, 3-column grid. Row 0 is SQLite: its radio, the URI box and the SQLite test
            // button. Row 1 is MySQL: its radio, the connection fields and btnMySQLTest. Row 2
            // holds the Terminal Id label, then the terminal id and card size entries.
            this.table1.Name = "table1";
            this.table1.RowSpacing = 6;
            this.table1.ColumnSpacing = 6;
            this.table1.BorderWidth = 5;
            this.btnMySQLTest = new Gtk.Button();
            this.btnMySQLTest.CanFocus = true;
            this.btnMySQLTest.Name = "btnMySQLTest";
            this.btnMySQLTest.UseUnderline = true;
            this.btnMySQLTest.Label = Mono.Unix.Catalog.GetString("Testar ligação");
            this.table1.Add(this.btnMySQLTest);
            Gtk.Table.TableChild mySqlTestChild = (Gtk.Table.TableChild)this.table1[this.btnMySQLTest];
            mySqlTestChild.TopAttach = 1;
            mySqlTestChild.BottomAttach = 2;
            mySqlTestChild.LeftAttach = 2;
            mySqlTestChild.RightAttach = 3;
            mySqlTestChild.XOptions = Gtk.AttachOptions.Fill;
            mySqlTestChild.YOptions = Gtk.AttachOptions.Fill;
            this.button6 = new Gtk.Button();
            this.button6.CanFocus = true;
            this.button6.Name = "button6";
            this.button6.UseUnderline = true;
            this.button6.Label = Mono.Unix.Catalog.GetString("Testar ligação");
            this.table1.Add(this.button6);
            Gtk.Table.TableChild button6Child = (Gtk.Table.TableChild)this.table1[this.button6];
            button6Child.LeftAttach = 2;
            button6Child.RightAttach = 3;
            button6Child.XOptions = Gtk.AttachOptions.Fill;
            button6Child.YOptions = Gtk.AttachOptions.Fill;
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.label5 = new Gtk.Label();
            this.label5.Name = "label5";
            this.label5.Xalign = 1F;
            this.label5.LabelProp = Mono.Unix.Catalog.GetString("L:");
            this.hbox2.Add(this.label5);
            Gtk.Box.BoxChild label5Child = (Gtk.Box.BoxChild)this.hbox2[this.label5];
            label5Child.Position = 0;
            label5Child.Expand = false;
            label5Child.Fill = false;
            // The "URI" text only lasts until LoadPreferencesData copies DatabaseURI into the
            // entry.
            this.txtDatabaseURI = new Gtk.Entry();
            this.txtDatabaseURI.CanFocus = true;
            this.txtDatabaseURI.Name = "txtDatabaseURI";
            this.txtDatabaseURI.Text = Mono.Unix.Catalog.GetString("URI");
            this.txtDatabaseURI.IsEditable = true;
            this.txtDatabaseURI.InvisibleChar = '●';
            this.hbox2.Add(this.txtDatabaseURI);
            ((Gtk.Box.BoxChild)this.hbox2[this.txtDatabaseURI]).Position = 1;
            this.table1.Add(this.hbox2);
            Gtk.Table.TableChild hbox2Child = (Gtk.Table.TableChild)this.table1[this.hbox2];
            hbox2Child.LeftAttach = 1;
            hbox2Child.RightAttach = 2;
            hbox2Child.YOptions = Gtk.AttachOptions.Fill;
            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;
            this.label13 = new Gtk.Label();
            this.label13.Name = "label13";
            this.label13.Xalign = 1F;
            this.label13.LabelProp = Mono.Unix.Catalog.GetString("S:");
            this.hbox4.Add(this.label13);
            Gtk.Box.BoxChild label13Child = (Gtk.Box.BoxChild)this.hbox4[this.label13];
            label13Child.Position = 0;
            label13Child.Expand = false;
            label13Child.Fill = false;
            this.txtMySqlHost = new Gtk.Entry();
            this.txtMySqlHost.WidthRequest = 75;
            this.txtMySqlHost.CanFocus = true;
            this.txtMySqlHost.Name = "txtMySqlHost";
            this.txtMySqlHost.IsEditable = true;
            this.txtMySqlHost.InvisibleChar = '●';
            this.hbox4.Add(this.txtMySqlHost);
            ((Gtk.Box.BoxChild)this.hbox4[this.txtMySqlHost]).Position = 1;
            this.label23 = new Gtk.Label();
            this.label23.Name = "label23";
            this.label23.Xalign = 1F;
            this.label23.LabelProp = Mono.Unix.Catalog.GetString("P:");
            this.hbox4.Add(this.label23);
            Gtk.Box.BoxChild label23Child = (Gtk.Box.BoxChild)this.hbox4[this.label23];
            label23Child.Position = 2;
            label23Child.Expand = false;
            label23Child.Fill = false;
            this.txtMySqlPort = new Gtk.Entry();
            this.txtMySqlPort.WidthRequest = 45;
            this.txtMySqlPort.CanFocus = true;
            this.txtMySqlPort.Name = "txtMySqlPort";
            // LoadPreferencesData replaces this text with the stored MysqlPort.
            this.txtMySqlPort.Text = Mono.Unix.Catalog.GetString("3308");
            this.txtMySqlPort.IsEditable = true;
            this.txtMySqlPort.InvisibleChar = '●';
            this.txtMySqlPort.Xalign = 1F;
            this.hbox4.Add(this.txtMySqlPort);
            ((Gtk.Box.BoxChild)this.hbox4[this.txtMySqlPort]).Position = 3;
            this.label14 = new Gtk.Label();
            this.label14.Name = "label14";
            this.label14.Xalign = 1F;
            this.label14.LabelProp = Mono.Unix.Catalog.GetString("U:");
            this.hbox4.Add(this.label14);
            Gtk.Box.BoxChild label14Child = (Gtk.Box.BoxChild)this.hbox4[this.label14];
            label14Child.Position = 4;
            label14Child.Expand = false;
            label14Child.Fill = false;
            this.txtMySqlUser = new Gtk.Entry();
            this.txtMySqlUser.WidthRequest = 40;
            this.txtMySqlUser.CanFocus = true;
            this.txtMySqlUser.Name = "txtMySqlUser";
            this.txtMySqlUser.IsEditable = true;
            this.txtMySqlUser.InvisibleChar = '●';
            this.hbox4.Add(this.txtMySqlUser);
            ((Gtk.Box.BoxChild)this.hbox4[this.txtMySqlUser]).Position = 5;
            this.label15 = new Gtk.Label();
            this.label15.Name = "label15";
            this.label15.Xalign = 1F;
            this.label15.LabelProp = Mono.Unix.Catalog.GetString("S:");
            this.hbox4.Add(this.label15);
            Gtk.Box.BoxChild label15Child = (Gtk.Box.BoxChild)this.hbox4[this.label15];
            label15Child.Position = 6;
            label15Child.Expand = false;
            label15Child.Fill = false;
            this.txtMySqlPassword = new Gtk.Entry();
            this.txtMySqlPassword.WidthRequest = 40;
            this.txtMySqlPassword.CanFocus = true;
            this.txtMySqlPassword.Name = "txtMySqlPassword";
            this.txtMySqlPassword.IsEditable = true;
            // Masks the password with the invisible character, which is the only entry in the
            // panel that does so.
            this.txtMySqlPassword.Visibility = false;
            this.txtMySqlPassword.InvisibleChar = '●';
            this.hbox4.Add(this.txtMySqlPassword);
            ((Gtk.Box.BoxChild)this.hbox4[this.txtMySqlPassword]).Position = 7;
            this.txtMySqlDatabaseName = new Gtk.Entry();
            this.txtMySqlDatabaseName.WidthRequest = 60;
            this.txtMySqlDatabaseName.CanFocus = true;
            this.txtMySqlDatabaseName.Name = "txtMySqlDatabaseName";
            this.txtMySqlDatabaseName.IsEditable = true;
            this.txtMySqlDatabaseName.InvisibleChar = '●';
            this.hbox4.Add(this.txtMySqlDatabaseName);
            Gtk.Box.BoxChild databaseNameChild = (Gtk.Box.BoxChild)this.hbox4[this.txtMySqlDatabaseName];
            // End-packed children are laid out from the right edge in list order. The database
            // entry (position 8) therefore sits at the far right, and the "BD:" label (position 9)
            // sits just to its left.
            databaseNameChild.PackType = Gtk.PackType.End;
            databaseNameChild.Position = 8;
            this.label21 = new Gtk.Label();
            this.label21.Name = "label21";
            this.label21.Xalign = 1F;
            this.label21.LabelProp = Mono.Unix.Catalog.GetString("BD:");
            this.hbox4.Add(this.label21);
            Gtk.Box.BoxChild label21Child = (Gtk.Box.BoxChild)this.hbox4[this.label21];
            label21Child.PackType = Gtk.PackType.End;
            label21Child.Position = 9;
            label21Child.Expand = false;
            label21Child.Fill = false;
            this.table1.Add(this.hbox4);
            Gtk.Table.TableChild hbox4Child = (Gtk.Table.TableChild)this.table1[this.hbox4];
            hbox4Child.TopAttach = 1;
            hbox4Child.BottomAttach = 2;
            hbox4Child.LeftAttach = 1;
            hbox4Child.RightAttach = 2;
            hbox4Child.YOptions = Gtk.AttachOptions.Fill;
            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;
            // Saved with int.Parse. Text that is not a whole number throws, which aborts the whole
            // save and shows the error dialog.
            this.txtTerminalid = new Gtk.Entry();
            this.txtTerminalid.WidthRequest = 100;
            this.txtTerminalid.CanFocus = true;
            this.txtTerminalid.Name = "txtTerminalid";
            this.txtTerminalid.IsEditable = true;
            this.txtTerminalid.InvisibleChar = '●';
            this.hbox5.Add(this.txtTerminalid);
            ((Gtk.Box.BoxChild)this.hbox5[this.txtTerminalid]).Position = 0;
            this.label22 = new Gtk.Label();
            this.label22.Name = "label22";
            this.label22.Xalign = 1F;
            this.label22.LabelProp = Mono.Unix.Catalog.GetString("Tam. Cartão:");
            this.hbox5.Add(this.label22);
            Gtk.Box.BoxChild label22Child = (Gtk.Box.BoxChild)this.hbox5[this.label22];
            label22Child.Position = 1;
            label22Child.Expand = false;
            label22Child.Fill = false;
            this.txtCardNumberSize = new Gtk.Entry();
            this.txtCardNumberSize.WidthRequest = 100;
            this.txtCardNumberSize.CanFocus = true;
            this.txtCardNumberSize.Name = "txtCardNumberSize";
            this.txtCardNumberSize.IsEditable = true;
            this.txtCardNumberSize.InvisibleChar = '●';
            this.hbox5.Add(this.txtCardNumberSize);
            ((Gtk.Box.BoxChild)this.hbox5[this.txtCardNumberSize]).Position = 2;
            this.table1.Add(this.hbox5);
            Gtk.Table.TableChild hbox5Child = (Gtk.Table.TableChild)this.table1[this.hbox5];
            hbox5Child.TopAttach = 2;
            hbox5Child.BottomAttach = 3;
            hbox5Child.LeftAttach = 1;
            hbox5Child.RightAttach = 2;
            hbox5Child.YOptions = Gtk.AttachOptions.Fill;
            this.label8 = new Gtk.Label();
            this.label8.Name = "label8";
            this.label8.Xalign = 1F;
            this.label8.LabelProp = Mono.Unix.Catalog.GetString("Terminal Id:");
            this.table1.Add(this.label8);
            Gtk.Table.TableChild label8Child = (Gtk.Table.TableChild)this.table1[this.label8];
            label8Child.TopAttach = 2;
            label8Child.BottomAttach = 3;
            label8Child.XOptions = Gtk.AttachOptions.Fill;
            label8Child.YOptions = Gtk.AttachOptions.Fill;
            this.rbMySQL = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("MySQL"));
            this.rbMySQL.Name = "rbMySQL";
            this.rbMySQL.DrawIndicator = true;
            this.rbMySQL.UseUnderline = true;
            // A second, independent radio group, so the database choice does not interfere with
            // the terminal type choice. rbSQLite joins it below.
            this.rbMySQL.Group = new GLib.SList(IntPtr.Zero);
            this.table1.Add(this.rbMySQL);
            Gtk.Table.TableChild mySqlChild = (Gtk.Table.TableChild)this.table1[this.rbMySQL];
            mySqlChild.TopAttach = 1;
            mySqlChild.BottomAttach = 2;
            mySqlChild.XOptions = Gtk.AttachOptions.Fill;
            mySqlChild.YOptions = Gtk.AttachOptions.Fill;
            this.rbSQLite = new Gtk.RadioButton(Mono.Unix.Catalog.GetString("SQLite"));
            this.rbSQLite.Name = "rbSQLite";
            this.rbSQLite.DrawIndicator = true;
            this.rbSQLite.UseUnderline = true;
            this.rbSQLite.Group = this.rbMySQL.Group;
            this.table1.Add(this.rbSQLite);
            Gtk.Table.TableChild sqliteChild = (Gtk.Table.TableChild)this.table1[this.rbSQLite];
            sqliteChild.XOptions = Gtk.AttachOptions.Fill;
            sqliteChild.YOptions = Gtk.AttachOptions.Fill;
            this.notebook2.Add(this.table1);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.table1]).Position = 1;
            this.label4 = new Gtk.Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = Mono.Unix.Catalog.GetString("Dados");
            this.notebook2.SetTabLabel(this.table1, this.label4);
            this.label4.ShowAll();

            // Styles page
            this.vbox1 = new Gtk.VBox();
            // The styles page stacks two one-row tables: image files on top and colors below.
            // Neither expands, so both keep their natural height.
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            // Columns 0 to 5 hold the logo label, the logo chooser, the logo clear button, the
            // advertising label, the advertising chooser and its clear button.
            this.table2 = new Gtk.Table(1, 6, false);
            this.table2.Name = "table2";
            this.table2.RowSpacing = 6;
            this.table2.ColumnSpacing = 6;
            this.table2.BorderWidth = 5;
            this.button1 = new Gtk.Button();
            this.button1.CanFocus = true;
            this.button1.Name = "button1";
            this.button1.UseUnderline = true;
            Gtk.Image clearLogoImage = new Gtk.Image();
            clearLogoImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-cut", Gtk.IconSize.Menu);
            this.button1.Image = clearLogoImage;
            this.table2.Add(this.button1);
            Gtk.Table.TableChild button1Child = (Gtk.Table.TableChild)this.table2[this.button1];
            button1Child.LeftAttach = 2;
            button1Child.RightAttach = 3;
            button1Child.XOptions = Gtk.AttachOptions.Fill;
            button1Child.YOptions = Gtk.AttachOptions.Fill;
            this.button2 = new Gtk.Button();
            this.button2.CanFocus = true;
            this.button2.Name = "button2";
            this.button2.UseUnderline = true;
            Gtk.Image clearPubImage = new Gtk.Image();
            clearPubImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-cut", Gtk.IconSize.Menu);
            this.button2.Image = clearPubImage;
            this.table2.Add(this.button2);
            Gtk.Table.TableChild button2Child = (Gtk.Table.TableChild)this.table2[this.button2];
            button2Child.LeftAttach = 5;
            button2Child.RightAttach = 6;
            button2Child.XOptions = Gtk.AttachOptions.Fill;
            button2Child.YOptions = Gtk.AttachOptions.Fill;
            this.fcbLogo = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select a File"), Gtk.FileChooserAction.Open);
            this.fcbLogo.Name = "fcbLogo";
            this.table2.Add(this.fcbLogo);
            Gtk.Table.TableChild logoChild = (Gtk.Table.TableChild)this.table2[this.fcbLogo];
            logoChild.LeftAttach = 1;
            logoChild.RightAttach = 2;
            logoChild.YOptions = Gtk.AttachOptions.Fill;
            this.fcbPub = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select a File"), Gtk.FileChooserAction.Open);
            this.fcbPub.Name = "fcbPub";
            this.table2.Add(this.fcbPub);
            Gtk.Table.TableChild pubChild = (Gtk.Table.TableChild)this.table2[this.fcbPub];
            pubChild.LeftAttach = 4;
            pubChild.RightAttach = 5;
            pubChild.YOptions = Gtk.AttachOptions.Fill;
            this.label6 = new Gtk.Label();
            this.label6.Name = "label6";
            this.label6.Xalign = 0F;
            this.label6.LabelProp = Mono.Unix.Catalog.GetString("Logotipo (700x700):");
            this.table2.Add(this.label6);
            Gtk.Table.TableChild label6Child = (Gtk.Table.TableChild)this.table2[this.label6];
            label6Child.XOptions = Gtk.AttachOptions.Fill;
            label6Child.YOptions = Gtk.AttachOptions.Fill;
            this.label9 = new Gtk.Label();
            this.label9.Name = "label9";
            this.label9.Xalign = 0F;
            this.label9.LabelProp = Mono.Unix.Catalog.GetString("Publicidade (650x120):");
            this.table2.Add(this.label9);
            Gtk.Table.TableChild label9Child = (Gtk.Table.TableChild)this.table2[this.label9];
            label9Child.LeftAttach = 3;
            label9Child.RightAttach = 4;
            label9Child.XOptions = Gtk.AttachOptions.Fill;
            label9Child.YOptions = Gtk.AttachOptions.Fill;
            this.vbox1.Add(this.table2);
            Gtk.Box.BoxChild table2Child = (Gtk.Box.BoxChild)this.vbox1[this.table2];
            table2Child.Position = 0;
            table2Child.Expand = false;
            table2Child.Fill = false;
            // Widgets are paired by column, not by name. label18 sits next to cbColorStyleBg,
            // label17 next to cbColorStyleText, and label19 next to cbColorStyleWindowBg.
            this.table5 = new Gtk.Table(1, 6, false);
            this.table5.Name = "table5";
            this.table5.RowSpacing = 6;
            this.table5.ColumnSpacing = 6;
            this.table5.BorderWidth = 5;
            this.cbColorStyleBg = new Gtk.ColorButton();
            this.cbColorStyleBg.CanFocus = true;
            this.cbColorStyleBg.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            this.cbColorStyleBg.Name = "cbColorStyleBg";
            this.table5.Add(this.cbColorStyleBg);
            Gtk.Table.TableChild colorBgChild = (Gtk.Table.TableChild)this.table5[this.cbColorStyleBg];
            colorBgChild.LeftAttach = 1;
            colorBgChild.RightAttach = 2;
            colorBgChild.XOptions = Gtk.AttachOptions.Fill;
            colorBgChild.YOptions = Gtk.AttachOptions.Fill;
            this.cbColorStyleText = new Gtk.ColorButton();
            this.cbColorStyleText.CanFocus = true;
            this.cbColorStyleText.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            this.cbColorStyleText.Name = "cbColorStyleText";
            this.table5.Add(this.cbColorStyleText);
            Gtk.Table.TableChild colorTextChild = (Gtk.Table.TableChild)this.table5[this.cbColorStyleText];
            colorTextChild.LeftAttach = 3;
            colorTextChild.RightAttach = 4;
            colorTextChild.XOptions = Gtk.AttachOptions.Fill;
            colorTextChild.YOptions = Gtk.AttachOptions.Fill;
            this.cbColorStyleWindowBg = new Gtk.ColorButton();
            this.cbColorStyleWindowBg.CanFocus = true;
            this.cbColorStyleWindowBg.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            this.cbColorStyleWindowBg.Name = "cbColorStyleWindowBg";
            this.table5.Add(this.cbColorStyleWindowBg);
            Gtk.Table.TableChild colorWindowBgChild = (Gtk.Table.TableChild)this.table5[this.cbColorStyleWindowBg];
            colorWindowBgChild.LeftAttach = 5;
            colorWindowBgChild.RightAttach = 6;
            colorWindowBgChild.XOptions = Gtk.AttachOptions.Fill;
            colorWindowBgChild.YOptions = Gtk.AttachOptions.Fill;
            this.label17 = new Gtk.Label();
            this.label17.Name = "label17";
            this.label17.Xalign = 0F;
            this.label17.LabelProp = Mono.Unix.Catalog.GetString("Cor de texto:");
            this.table5.Add(this.label17);
            Gtk.Table.TableChild label17Child = (Gtk.Table.TableChild)this.table5[this.label17];
            label17Child.LeftAttach = 2;
            label17Child.RightAttach = 3;
            label17Child.XOptions = Gtk.AttachOptions.Fill;
            label17Child.YOptions = Gtk.AttachOptions.Fill;
            this.label18 = new Gtk.Label();
            this.label18.Name = "label18";
            this.label18.Xalign = 0F;
            this.label18.LabelProp = Mono.Unix.Catalog.GetString("Cor de caixas:");
            this.table5.Add(this.label18);
            Gtk.Table.TableChild label18Child = (Gtk.Table.TableChild)this.table5[this.label18];
            label18Child.XOptions = Gtk.AttachOptions.Fill;
            label18Child.YOptions = Gtk.AttachOptions.Fill;
            this.label19 = new Gtk.Label();
            this.label19.Name = "label19";
            this.label19.Xalign = 0F;
            this.label19.LabelProp = Mono.Unix.Catalog.GetString("Cor de fundo:");
            this.table5.Add(this.label19);
            Gtk.Table.TableChild label19Child = (Gtk.Table.TableChild)this.table5[this.label19];
            label19Child.LeftAttach = 4;
            label19Child.RightAttach = 5;
            label19Child.XOptions = Gtk.AttachOptions.Fill;
            label19Child.YOptions = Gtk.AttachOptions.Fill;
            this.vbox1.Add(this.table5);
            Gtk.Box.BoxChild table5Child = (Gtk.Box.BoxChild)this.vbox1[this.table5];
            table5Child.Position = 1;
            table5Child.Expand = false;
            table5Child.Fill = false;
            this.notebook2.Add(this.vbox1);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.vbox1]).Position = 2;
            this.label10 = new Gtk.Label();
            this.label10.Name = "label10";
            this.label10.LabelProp = Mono.Unix.Catalog.GetString("Estilos");
            this.notebook2.SetTabLabel(this.vbox1, this.label10);
            this.label10.ShowAll();

            // Video / pictures page
            this.table4 = new Gtk.Table(3, 6, false);
            // Column 0 holds the video and picture labels. Column 1 holds the video file chooser,
            // the picture folder chooser and two timing labels. Column 2 holds the two "active"
            // checkboxes and the two seconds entries.
            this.table4.Name = "table4";
            this.table4.RowSpacing = 6;
            this.table4.ColumnSpacing = 6;
            this.table4.BorderWidth = 5;
            this.chkPictures = new Gtk.CheckButton();
            this.chkPictures.CanFocus = true;
            this.chkPictures.Name = "chkPictures";
            this.chkPictures.Label = Mono.Unix.Catalog.GetString("Ativo");
            this.chkPictures.DrawIndicator = true;
            this.chkPictures.UseUnderline = true;
            this.table4.Add(this.chkPictures);
            Gtk.Table.TableChild picturesChild = (Gtk.Table.TableChild)this.table4[this.chkPictures];
            picturesChild.TopAttach = 1;
            picturesChild.BottomAttach = 2;
            picturesChild.LeftAttach = 2;
            picturesChild.RightAttach = 3;
            picturesChild.YOptions = Gtk.AttachOptions.Fill;
            this.chkVideo = new Gtk.CheckButton();
            this.chkVideo.CanFocus = true;
            this.chkVideo.Name = "chkVideo";
            this.chkVideo.Label = Mono.Unix.Catalog.GetString("Ativo");
            this.chkVideo.DrawIndicator = true;
            this.chkVideo.UseUnderline = true;
            this.table4.Add(this.chkVideo);
            Gtk.Table.TableChild videoChild = (Gtk.Table.TableChild)this.table4[this.chkVideo];
            videoChild.LeftAttach = 2;
            videoChild.RightAttach = 3;
            videoChild.YOptions = Gtk.AttachOptions.Fill;
            // The pictures chooser takes a folder, while the video chooser takes a single file
            // filtered in LoadUISettings.
            this.fcbPictures = new FolderChooserWT("Choose Folder");
            this.fcbPictures.WidthRequest = 150;
            this.fcbPictures.Name = "fcbPictures";
            this.table4.Add(this.fcbPictures);
            Gtk.Table.TableChild picturesFolderChild = (Gtk.Table.TableChild)this.table4[this.fcbPictures];
            picturesFolderChild.TopAttach = 1;
            picturesFolderChild.BottomAttach = 2;
            picturesFolderChild.LeftAttach = 1;
            picturesFolderChild.RightAttach = 2;
            picturesFolderChild.XOptions = Gtk.AttachOptions.Fill;
            picturesFolderChild.YOptions = Gtk.AttachOptions.Fill;
            this.fcbVideo = new Gtk.FileChooserButton(Mono.Unix.Catalog.GetString("Select a File"), Gtk.FileChooserAction.Open);
            this.fcbVideo.WidthRequest = 150;
            this.fcbVideo.Name = "fcbVideo";
            this.table4.Add(this.fcbVideo);
            Gtk.Table.TableChild videoFileChild = (Gtk.Table.TableChild)this.table4[this.fcbVideo];
            videoFileChild.LeftAttach = 1;
            videoFileChild.RightAttach = 2;
            videoFileChild.XOptions = Gtk.AttachOptions.Fill;
            videoFileChild.YOptions = Gtk.AttachOptions.Fill;
            this.label16 = new Gtk.Label();
            this.label16.Name = "label16";
            this.label16.Xalign = 0F;
            this.label16.LabelProp = Mono.Unix.Catalog.GetString("Localização do vídeo (630x450)");
            this.table4.Add(this.label16);
            Gtk.Table.TableChild label16Child = (Gtk.Table.TableChild)this.table4[this.label16];
            label16Child.XOptions = Gtk.AttachOptions.Fill;
            label16Child.YOptions = Gtk.AttachOptions.Fill;
            this.label20 = new Gtk.Label();
            this.label20.Name = "label20";
            this.label20.Xalign = 0F;
            this.label20.LabelProp = Mono.Unix.Catalog.GetString("Localização das imagens (630x450)");
            this.table4.Add(this.label20);
            Gtk.Table.TableChild label20Child = (Gtk.Table.TableChild)this.table4[this.label20];
            label20Child.TopAttach = 1;
            label20Child.BottomAttach = 2;
            label20Child.XOptions = Gtk.AttachOptions.Fill;
            label20Child.YOptions = Gtk.AttachOptions.Fill;
            this.label7 = new Gtk.Label();
            this.label7.Name = "label7";
            this.label7.LabelProp = Mono.Unix.Catalog.GetString("Tempo (segundos):");
            this.table4.Add(this.label7);
            Gtk.Table.TableChild label7Child = (Gtk.Table.TableChild)this.table4[this.label7];
            label7Child.TopAttach = 2;
            label7Child.BottomAttach = 3;
            label7Child.LeftAttach = 1;
            label7Child.RightAttach = 2;
            label7Child.XOptions = Gtk.AttachOptions.Fill;
            label7Child.YOptions = Gtk.AttachOptions.Fill;
            this.txtPictureSeconds = new Gtk.Entry();
            this.txtPictureSeconds.WidthRequest = 20;
            this.txtPictureSeconds.CanFocus = true;
            this.txtPictureSeconds.Name = "txtPictureSeconds";
            this.txtPictureSeconds.IsEditable = true;
            this.txtPictureSeconds.InvisibleChar = '●';
            this.table4.Add(this.txtPictureSeconds);
            Gtk.Table.TableChild pictureSecondsChild = (Gtk.Table.TableChild)this.table4[this.txtPictureSeconds];
            pictureSecondsChild.TopAttach = 2;
            pictureSecondsChild.BottomAttach = 3;
            pictureSecondsChild.LeftAttach = 2;
            pictureSecondsChild.RightAttach = 3;
            pictureSecondsChild.YOptions = Gtk.AttachOptions.Fill;
            this.label27 = new Gtk.Label();
            this.label27.Name = "label27";
            this.label27.LabelProp = Mono.Unix.Catalog.GetString("Tempo de inactividade (seg.)");
            this.table4.Add(this.label27);
            Gtk.Table.TableChild label27Child = (Gtk.Table.TableChild)this.table4[this.label27];
            // Row 3 is past the three rows the table was created with. GTK enlarges the table when
            // a child's bottom attach exceeds its row count, so the inactivity row still appears.
            label27Child.TopAttach = 3;
            label27Child.BottomAttach = 4;
            label27Child.LeftAttach = 1;
            label27Child.RightAttach = 2;
            label27Child.XOptions = Gtk.AttachOptions.Fill;
            label27Child.YOptions = Gtk.AttachOptions.Fill;
            this.txtInactivitySeconds = new Gtk.Entry();
            this.txtInactivitySeconds.WidthRequest = 20;
            this.txtInactivitySeconds.CanFocus = true;
            this.txtInactivitySeconds.Name = "txtInactivitySeconds";
            this.txtInactivitySeconds.IsEditable = true;
            this.txtInactivitySeconds.InvisibleChar = '●';
            this.table4.Add(this.txtInactivitySeconds);
            Gtk.Table.TableChild inactivitySecondsChild = (Gtk.Table.TableChild)this.table4[this.txtInactivitySeconds];
            inactivitySecondsChild.TopAttach = 3;
            inactivitySecondsChild.BottomAttach = 4;
            inactivitySecondsChild.LeftAttach = 2;
            inactivitySecondsChild.RightAttach = 3;
            inactivitySecondsChild.YOptions = Gtk.AttachOptions.Fill;
            this.notebook2.Add(this.table4);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.table4]).Position = 3;
            this.label1 = new Gtk.Label();
            this.label1.Name = "label1";
            this.label1.LabelProp = Mono.Unix.Catalog.GetString("Vídeo / Imagens");
            this.notebook2.SetTabLabel(this.table4, this.label1);
            this.label1.ShowAll();

            // Other options page
            this.table6 = new Gtk.Table(4, 2, false);
            // Column 0 holds the show-name, show-balance, numbers-only and show-photo checkboxes
            // in rows 0 to 3, with the prefix/suffix box in row 4. Column 1 holds only the
            // close-cards-to-zero checkbox in row 4, which enlarges the 4-row table to 5 rows.
            this.table6.Name = "table6";
            this.table6.RowSpacing = 6;
            this.table6.ColumnSpacing = 6;
            this.table6.BorderWidth = 5;
            this.chkNumbersOnly = new Gtk.CheckButton();
            this.chkNumbersOnly.CanFocus = true;
            this.chkNumbersOnly.Name = "chkNumbersOnly";
            this.chkNumbersOnly.Label = Mono.Unix.Catalog.GetString("Apenas leitura numérica dos Cartões");
            this.chkNumbersOnly.DrawIndicator = true;
            this.chkNumbersOnly.UseUnderline = true;
            this.table6.Add(this.chkNumbersOnly);
            Gtk.Table.TableChild numbersOnlyChild = (Gtk.Table.TableChild)this.table6[this.chkNumbersOnly];
            numbersOnlyChild.TopAttach = 2;
            numbersOnlyChild.BottomAttach = 3;
            numbersOnlyChild.YOptions = Gtk.AttachOptions.Fill;
            this.chkShowCustomer = new Gtk.CheckButton();
            this.chkShowCustomer.CanFocus = true;
            this.chkShowCustomer.Name = "chkShowCustomer";
            this.chkShowCustomer.Label = Mono.Unix.Catalog.GetString("Mostrar nome do cliente");
            this.chkShowCustomer.DrawIndicator = true;
            this.chkShowCustomer.UseUnderline = true;
            this.table6.Add(this.chkShowCustomer);
            ((Gtk.Table.TableChild)this.table6[this.chkShowCustomer]).YOptions = Gtk.AttachOptions.Fill;
            this.chkShowCustomerBalance = new Gtk.CheckButton();
            this.chkShowCustomerBalance.CanFocus = true;
            this.chkShowCustomerBalance.Name = "chkShowCustomerBalance";
            this.chkShowCustomerBalance.Label = Mono.Unix.Catalog.GetString("Mostrar saldo do cliente");
            this.chkShowCustomerBalance.DrawIndicator = true;
            this.chkShowCustomerBalance.UseUnderline = true;
            this.table6.Add(this.chkShowCustomerBalance);
            Gtk.Table.TableChild showBalanceChild = (Gtk.Table.TableChild)this.table6[this.chkShowCustomerBalance];
            showBalanceChild.TopAttach = 1;
            showBalanceChild.BottomAttach = 2;
            showBalanceChild.YOptions = Gtk.AttachOptions.Fill;
            this.chkShowCustomerPhoto = new Gtk.CheckButton();
            this.chkShowCustomerPhoto.CanFocus = true;
            this.chkShowCustomerPhoto.Name = "chkShowCustomerPhoto";
            this.chkShowCustomerPhoto.Label = Mono.Unix.Catalog.GetString("Mostrar foto do cliente");
            this.chkShowCustomerPhoto.DrawIndicator = true;
            this.chkShowCustomerPhoto.UseUnderline = true;
            this.table6.Add(this.chkShowCustomerPhoto);
            Gtk.Table.TableChild showPhotoChild = (Gtk.Table.TableChild)this.table6[this.chkShowCustomerPhoto];
            showPhotoChild.TopAttach = 3;
            showPhotoChild.BottomAttach = 4;
            showPhotoChild.YOptions = Gtk.AttachOptions.Fill;
            this.chkTerminalCloseCardsToZero = new Gtk.CheckButton();
            this.chkTerminalCloseCardsToZero.CanFocus = true;
            this.chkTerminalCloseCardsToZero.Name = "chkTerminalCloseCardsToZero";
            this.chkTerminalCloseCardsToZero.Label = Mono.Unix.Catalog.GetString("Fecha cartões a zero");
            this.chkTerminalCloseCardsToZero.DrawIndicator = true;
            this.chkTerminalCloseCardsToZero.UseUnderline = true;
            this.table6.Add(this.chkTerminalCloseCardsToZero);
            Gtk.Table.TableChild closeCardsChild = (Gtk.Table.TableChild)this.table6[this.chkTerminalCloseCardsToZero];
            closeCardsChild.TopAttach = 4;
            closeCardsChild.BottomAttach = 5;
            closeCardsChild.LeftAttach = 1;
            closeCardsChild.RightAttach = 2;
            closeCardsChild.YOptions = Gtk.AttachOptions.Fill;
            this.hbox7 = new Gtk.HBox();
            this.hbox7.Name = "hbox7";
            this.hbox7.Spacing = 6;
            this.label24 = new Gtk.Label();
            this.label24.Name = "label24";
            this.label24.LabelProp = Mono.Unix.Catalog.GetString("Prefixo :");
            this.hbox7.Add(this.label24);
            Gtk.Box.BoxChild label24Child = (Gtk.Box.BoxChild)this.hbox7[this.label24];
            label24Child.Position = 0;
            label24Child.Expand = false;
            label24Child.Fill = false;
            // Filled from CardPrefix when the panel loads. A successful SQLite or MySQL test
            // overwrites it with the database value.
            this.txtPrefix = new Gtk.Entry();
            this.txtPrefix.WidthRequest = 30;
            this.txtPrefix.CanFocus = true;
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.IsEditable = true;
            this.txtPrefix.InvisibleChar = '●';
            this.hbox7.Add(this.txtPrefix);
            ((Gtk.Box.BoxChild)this.hbox7[this.txtPrefix]).Position = 1;
            this.label25 = new Gtk.Label();
            this.label25.Name = "label25";
            this.label25.LabelProp = Mono.Unix.Catalog.GetString("Sufixo :");
            this.hbox7.Add(this.label25);
            Gtk.Box.BoxChild label25Child = (Gtk.Box.BoxChild)this.hbox7[this.label25];
            label25Child.Position = 2;
            label25Child.Expand = false;
            label25Child.Fill = false;
            this.txtSufix = new Gtk.Entry();
            this.txtSufix.WidthRequest = 30;
            this.txtSufix.CanFocus = true;
            this.txtSufix.Name = "txtSufix";
            this.txtSufix.IsEditable = true;
            this.txtSufix.InvisibleChar = '●';
            this.hbox7.Add(this.txtSufix);
            ((Gtk.Box.BoxChild)this.hbox7[this.txtSufix]).Position = 3;
            this.table6.Add(this.hbox7);
            Gtk.Table.TableChild hbox7Child = (Gtk.Table.TableChild)this.table6[this.hbox7];
            hbox7Child.TopAttach = 4;
            hbox7Child.BottomAttach = 5;
            hbox7Child.YOptions = Gtk.AttachOptions.Fill;
            this.notebook2.Add(this.table6);
            ((Gtk.Notebook.NotebookChild)this.notebook2[this.table6]).Position = 4;
            this.label26 = new Gtk.Label();
            this.label26.Name = "label26";
            this.label26.LabelProp = Mono.Unix.Catalog.GetString("Outros");
            this.notebook2.SetTabLabel(this.table6, this.label26);
            this.label26.ShowAll();
            this.hbox3.Add(this.notebook2);
            ((Gtk.Box.BoxChild)this.hbox3[this.notebook2]).Position = 0;

            // Save / cancel buttons
            this.vbox2 = new Gtk.VBox();
            // The right-hand column of the panel. Neither button expands, so both keep the
            // 47-pixel height they request.
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Save button. OnButton4Clicked compares the sender's Name with this button's Name to
            // decide whether to request a new view.
            this.button4 = new Gtk.Button();
            this.button4.HeightRequest = 47;
            this.button4.CanFocus = true;
            this.button4.Name = "button4";
            this.button4.UseUnderline = true;
            this.button4.Label = Mono.Unix.Catalog.GetString("Guardar");
            Gtk.Image saveImage = new Gtk.Image();
            saveImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-apply", Gtk.IconSize.Menu);
            this.button4.Image = saveImage;
            this.vbox2.Add(this.button4);
            Gtk.Box.BoxChild button4Child = (Gtk.Box.BoxChild)this.vbox2[this.button4];
            button4Child.Position = 0;
            button4Child.Expand = false;
            button4Child.Fill = false;
            this.button5 = new Gtk.Button();
            this.button5.HeightRequest = 47;
            this.button5.CanFocus = true;
            this.button5.Name = "button5";
            this.button5.UseUnderline = true;
            // Set without the catalog lookup used elsewhere. Translate overwrites it in either
            // case.
            this.button5.Label = "Cancelar";
            Gtk.Image cancelImage = new Gtk.Image();
            cancelImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-cancel", Gtk.IconSize.Menu);
            this.button5.Image = cancelImage;
            this.vbox2.Add(this.button5);
            Gtk.Box.BoxChild button5Child = (Gtk.Box.BoxChild)this.vbox2[this.button5];
            button5Child.Position = 1;
            button5Child.Expand = false;
            button5Child.Fill = false;
            this.hbox3.Add(this.vbox2);
            Gtk.Box.BoxChild vbox2Child = (Gtk.Box.BoxChild)this.hbox3[this.vbox2];
            vbox2Child.Position = 1;
            vbox2Child.Expand = false;
            vbox2Child.Fill = false;
            // The panel's single child is the outer box. ShowAll makes every descendant visible,
            // and Hide then keeps the panel itself hidden until other code shows it.
            this.Add(this.hbox3);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.Hide();
            // The close and save buttons share the save handler. Their different Names select
            // different endings inside it.
            this.btnCloseTerminal.Clicked += new EventHandler(this.OnButton4Clicked);
            this.button6.Clicked += new EventHandler(this.OnButton6Clicked);
            this.btnMySQLTest.Clicked += new EventHandler(this.OnBtnMySQLTestClicked);
            this.button2.Clicked += new EventHandler(this.OnButton2Clicked);
            this.button1.Clicked += new EventHandler(this.OnButton1Clicked);
            // The two checkbox handlers switch each other off. At most one of video and pictures
            // stays checked after a click.
            this.chkVideo.Clicked += new EventHandler(this.OnChkVideoClicked);
            this.chkPictures.Clicked += new EventHandler(this.OnChkPicturesClicked);
            this.button4.Clicked += new EventHandler(this.OnButton4Clicked);
            this.button5.Clicked += new EventHandler(this.OnButton5Clicked);
        }
        #endregion
        #region Mthods

        /// <summary>
        /// Overwrites the texts set in Build with strings looked up by numeric ID in
        /// Functions.Lang. It must run after Build because every target field is created there.
        /// Widgets not listed here keep their Build text, for example the numbers-only,
        /// customer-photo and close-cards-to-zero checkboxes, the prefix and suffix labels, and the
        /// database page's field labels.
        /// </summary>
        public void Translate()
        {
            btnCloseTerminal.Label = Functions.Lang.Translate(14483);
            label11.LabelProp = Functions.Lang.Translate(14484);
            label2.LabelProp = Functions.Lang.Translate(14485);
            lblLicenseReference.LabelProp = Functions.Lang.Translate(14486);
            // A fixed version suffix is appended to the translated word, so the version text is
            // never translated.
            label12.LabelProp = Functions.Lang.Translate(14487) + " 2024.02";
            rbCardConsultation.Label = Functions.Lang.Translate(14488);
            rbCardVerification.Label = Functions.Lang.Translate(14489);
            label3.LabelProp = Functions.Lang.Translate(14490);
            btnMySQLTest.Label = Functions.Lang.Translate(14491);
            // Both connection test buttons use the same translated text.
            button6.Label = Functions.Lang.Translate(14491);
            label22.LabelProp = Functions.Lang.Translate(14492);
            label4.LabelProp = Functions.Lang.Translate(14493);
            fcbLogo.Title = Functions.Lang.Translate(14494);
            fcbPub.Title = Functions.Lang.Translate(14494);
            // The pixel sizes are appended after translation, so they stay the same in every
            // language.
            label6.LabelProp = Functions.Lang.Translate(14495) + " (700x700)";
            label9.LabelProp = Functions.Lang.Translate(14496) + " (650x120)";
            label17.LabelProp = Functions.Lang.Translate(14497);
            label18.LabelProp = Functions.Lang.Translate(14498);
            label19.LabelProp = Functions.Lang.Translate(14499);
            label10.LabelProp = Functions.Lang.Translate(14500);
            chkPictures.Label = Functions.Lang.Translate(14501);
            chkVideo.Label = Functions.Lang.Translate(14501);
            fcbVideo.Title = Functions.Lang.Translate(14494);
            label16.LabelProp = Functions.Lang.Translate(14503) + " (630x450)";
            label20.LabelProp = Functions.Lang.Translate(14504) + " (630x450)";
            label7.LabelProp = Functions.Lang.Translate(14505);
            label1.LabelProp = Functions.Lang.Translate(14506);
            chkShowCustomer.Label = Functions.Lang.Translate(14507);
            chkShowCustomerBalance.Label = Functions.Lang.Translate(14508);
            label26.LabelProp = Functions.Lang.Translate(14192);
            button4.Label = Functions.Lang.Translate(31); //Save
            button5.Label = Functions.Lang.Translate(2112); //Cancel
        }

        /// <summary>
        /// Sets up what does not depend on stored values: file filters for the three file choosers,
        /// the quit handler for the close button and the licence holder name.
        /// </summary>
        void LoadUISettings()
        {
            // The filter matches files by name pattern, and its Name is the caption the chooser
            // shows for it. The logo and advertising choosers each get their own filter object
            // with the same two image patterns.
            this.fcbLogo.Filter = new Gtk.FileFilter();
            this.fcbLogo.Filter.AddPattern("*.png");
            this.fcbLogo.Filter.AddPattern("*.jpg");
            this.fcbLogo.Filter.Name = "*.png or *.jpg";
            this.fcbPub.Filter = new Gtk.FileFilter();
            this.fcbPub.Filter.AddPattern("*.png");
            this.fcbPub.Filter.AddPattern("*.jpg");
            this.fcbPub.Filter.Name = "*.png or *.jpg";
            this.fcbVideo.Filter = new Gtk.FileFilter();
            this.fcbVideo.Filter.AddPattern("*.mp4");
            this.fcbVideo.Filter.AddPattern("*.mov");
            this.fcbVideo.Filter.AddPattern("*.avi");
            this.fcbVideo.Filter.Name = "*.mp4, *.mov or *.avi";
            // Connected after the save handler from Build, so GTK calls it after OnButton4Clicked
            // has returned. Clicking close therefore saves, then quits the application.
            this.btnCloseTerminal.Clicked += (object sender, EventArgs e) => Gtk.Application.Quit();

            // Appends to the translated prefix Translate set earlier, so the label reads that
            // prefix followed by SolroMex.ClientFiscalName.
            this.lblLicenseReference.Text += SolroMex.ClientFiscalName;
        }
        /// <summary>
        /// Copies this.preferences into the widgets, one setting per widget. It must run after the
        /// preferences field is set. Setting Active on the checkboxes and radio buttons fires their
        /// click handlers whenever the state changes, so the video/picture exclusion also applies
        /// while loading.
        /// </summary>
        void LoadPreferencesData()
        {
            this.fcbLogo.SetFilename(preferences.LogoURI);
            this.fcbPub.SetFilename(preferences.PubURI);
            // Only the background color goes through UIUtils.ToGdkColor. The text and window
            // colors are assigned as they are, and save reads all three straight from the buttons.
            this.cbColorStyleBg.Color = UIUtils.ToGdkColor(preferences.BackgroundColor);
            this.cbColorStyleText.Color = preferences.TextColor;
            this.cbColorStyleWindowBg.Color = preferences.WindowColor;
            this.fcbVideo.SetFilename(preferences.VideoURI);
            // A null PicturesURI becomes an empty folder name.
            this.fcbPictures.FolderName = (preferences.PicturesURI != null) ? preferences.PicturesURI : string.Empty;
            // Order matters here. If both VideoEnabled and PictureEnabled are true, checking video
            // first fires OnChkVideoClicked, which has nothing to uncheck. Checking pictures then
            // fires OnChkPicturesClicked, which unchecks video, so pictures wins.
            this.chkVideo.Active = preferences.VideoEnabled;
            this.txtSeconds.Text = preferences.TimeoutPaymentShow.ToString();
            this.chkPictures.Active = preferences.PictureEnabled;
            this.txtPictureSeconds.Text = preferences.TimeoutPictureDelay.ToString();
            this.chkShowCustomer.Active = preferences.ShowCustomerNameEnabled;
            this.chkShowCustomerBalance.Active = preferences.ShowCustomerBalanceEnabled;
            this.chkNumbersOnly.Active = preferences.NumbersOnly;
            this.txtPrefix.Text = preferences.CardPrefix;
            this.txtSufix.Text = preferences.CardSufix;
            this.chkShowCustomerPhoto.Active = preferences.ShowCustomerPhotoEnabled;

            this.txtInactivitySeconds.Text = preferences.TimeoutInactivityDelay.ToString();
            // A stored 0 is shown as 18, while a stored 24 is shown as "24". Saving the untouched
            // panel therefore turns a stored 0 into 18.
            this.txtCardNumberSize.Text = (preferences.CardNumberFontSize == 0) ? "18" : preferences.CardNumberFontSize.ToString();

            this.chkTerminalCloseCardsToZero.Active = preferences.TerminalCloseCardsToZero;

            this.txtTerminalid.Text = preferences.TerminalId.ToString();
            // Only VERIFICATION selects the verification radio. CONSULTATION and every other value
            // fall through to the consultation radio, which also switches off its partner in the
            // radio group.
            switch (preferences.TerminalType)
            {
                case Enums.TerminalType.VERIFICATION:
                    this.rbCardVerification.Active = true;
                    break;
                case Enums.TerminalType.CONSULTATION:
                default:
                    this.rbCardConsultation.Active = true;
                    break;
            }

            // The SQLite URI and all MySQL fields are loaded whatever DatabaseType is, so
            // switching the radio button does not lose the other backend's values.
            this.txtDatabaseURI.Text = preferences.DatabaseURI;
            this.txtMySqlHost.Text = preferences.MysqlHost;
            this.txtMySqlPort.Text = preferences.MysqlPort.ToString();
            this.txtMySqlUser.Text = preferences.MysqlUsername;
            this.txtMySqlPassword.Text = preferences.MysqlPassword;
            this.txtMySqlDatabaseName.Text = preferences.MysqlDatabaseName;
            
            // Only MYSQL selects the MySQL radio; any other DatabaseType shows SQLite as selected.
            if (preferences.DatabaseType == Enums.DatabaseType.MYSQL)
            {
                this.rbMySQL.Active = true;
            }
            else
            {
                this.rbSQLite.Active = true;
            }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Cancel handler. It writes nothing back, so stored preferences stay as they were. The
        /// widgets keep whatever the user typed, and the constructor is the only caller of
        /// LoadPreferencesData.
        /// </summary>
        protected void OnButton5Clicked(object sender, EventArgs e)
        {
            // Cleared on cancel exactly as on a successful save, so code that reads
            // CommandReceiver.flagConfiguration sees the panel as closed either way.
            CommandReceiver.flagConfiguration = false;
            this.Hide();
            // Tests the controller's stored terminal type rather than the radio buttons. Selecting
            // verification and then cancelling does not raise the event unless verification was
            // already saved.
            if (controller.Preferences.TerminalType == Enums.TerminalType.VERIFICATION)
            {
                CardVerificationRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Save handler for both the save and close buttons. It fills a new PreferencesBE from
        /// every widget, serializes it and puts it on the controller, then hides the panel. It also
        /// kills any video process, destroys the current view and, for the save button only, asks
        /// the controller for a new view. Any exception thrown before serialization leaves the file
        /// and the controller's preferences unchanged.
        /// </summary>
        protected void OnButton4Clicked(object sender, EventArgs e)
        {
            // Try to save preference in config.xml and reload the view
            PreferencesBE NewPreferences = new PreferencesBE();

            try
            {
                NewPreferences.LogoURI = this.fcbLogo.Filename;
                NewPreferences.PubURI = this.fcbPub.Filename;
                NewPreferences.BackgroundColor = this.cbColorStyleBg.Color;
                NewPreferences.TextColor = this.cbColorStyleText.Color;
                NewPreferences.WindowColor = this.cbColorStyleWindowBg.Color;
                // Any state other than consultation is saved as VERIFICATION, matching the
                // two-button radio group.
                NewPreferences.TerminalType = (this.rbCardConsultation.Active) ? Enums.TerminalType.CONSULTATION : Enums.TerminalType.VERIFICATION;
                NewPreferences.CardPrefix = this.txtPrefix.Text;
                NewPreferences.CardSufix = this.txtSufix.Text;
                // Likewise, any state other than SQLite is saved as MYSQL.
                NewPreferences.DatabaseType = (this.rbSQLite.Active) ? Enums.DatabaseType.SQLITE : Enums.DatabaseType.MYSQL;
                NewPreferences.VideoURI = this.fcbVideo.Filename;
                // The folder name is saved as read, so an empty folder name, as loaded from a null
                // PicturesURI, stays empty.
                NewPreferences.PicturesURI = fcbPictures.FolderName;
                NewPreferences.VideoEnabled = this.chkVideo.Active;
                NewPreferences.PictureEnabled = this.chkPictures.Active;
                // int.Parse throws on empty or non-numeric text, for example "5s". The catch below
                // then logs the error and shows the error dialog, and nothing is saved. The same
                // applies to the card size, inactivity and terminal id entries.
                NewPreferences.TimeoutPictureDelay = int.Parse(this.txtPictureSeconds.Text);
                NewPreferences.ShowCustomerNameEnabled = this.chkShowCustomer.Active;
                NewPreferences.ShowCustomerBalanceEnabled = this.chkShowCustomerBalance.Active;
                NewPreferences.NumbersOnly = this.chkNumbersOnly.Active;
                NewPreferences.ShowCustomerPhotoEnabled = this.chkShowCustomerPhoto.Active;
                NewPreferences.CardNumberFontSize = int.Parse(this.txtCardNumberSize.Text);
                NewPreferences.TimeoutInactivityDelay = int.Parse(this.txtInactivitySeconds.Text);
                NewPreferences.TerminalCloseCardsToZero = this.chkTerminalCloseCardsToZero.Active;

                // Compatibility fields
                NewPreferences.TimeoutPaymentShow = 0;
                // Also parsed strictly, so an empty terminal id aborts the save.
                NewPreferences.TerminalId = int.Parse(txtTerminalid.Text);
                NewPreferences.DatabaseURI = this.txtDatabaseURI.Text;
                // val is reused: it first carries the MySQL port and is then reused to read the
                // payment timeout.
                int val = 0;
                // An unparsable port falls back to 3308. For example, "" saves 3308 and "3306"
                // saves 3306.
                if (!int.TryParse(txtMySqlPort.Text, out val))
                    val = 3308;
                NewPreferences.MysqlHost = this.txtMySqlHost.Text;
                NewPreferences.MysqlPort = val;
                NewPreferences.MysqlUsername = this.txtMySqlUser.Text;
                NewPreferences.MysqlPassword = this.txtMySqlPassword.Text;
                NewPreferences.MysqlDatabaseName = this.txtMySqlDatabaseName.Text;
                // TimeoutPaymentShow was set to 0 above, so "15" saves 15 while "" or "abc" keeps
                // 0, even though a failed TryParse also writes 0 into val.
                if (int.TryParse(this.txtSeconds.Text, out val))
                    NewPreferences.TimeoutPaymentShow = val;

                // Serialization comes before the controller update. If it throws, the catch runs
                // and the controller keeps its previous preferences.
                XMLStringSerializer.XmlSerializeToString(NewPreferences, "config.xml");
                // From here on, cancel and the rest of the application read the new object through
                // controller.Preferences.
                controller.Preferences = NewPreferences;
                CommandReceiver.flagConfiguration = false;
                this.Hide();
                try
                {
                    // Kills the view's video process if there is one. Errors, such as a process
                    // that has already exited, are ignored so they cannot stop the view teardown
                    // that follows.
                    this.controller.View.VideoProcess?.Kill();
                }
                catch (Exception) { }

                try
                {
                    // Any error destroying the view is ignored too, so the remaining steps still
                    // run.
                    this.controller.View.Destroy();
                }
                catch { }
                // Both possible senders are Buttons. Only the save button requests a new view. The
                // close button skips this because its quit handler runs next.
                if ((sender as Button).Name == button4.Name)
                {
                    this.controller.RetrieveNewView();
                }
            }
            catch (Exception E)
            {
                // Logs the exception and shows a translated error dialog over the parent window.
                // Neither the saved file nor the controller's preferences have changed at this
                // point.
                Functions.Log(E);
                UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(14480));
            }

        }

        /// <summary>
        /// This tests the SQLite file in the URI entry and copies the configured card prefix and
        /// suffix into the prefix and suffix entries.
        /// </summary>
        void TestConnectionAndRetrievePrefixes()
        {
            // The URI entry text is passed as-is. Any exception from opening the connection or
            // running the query lands in the catch and shows the failure message.
            Database db = new SQLite(txtDatabaseURI.Text);
            DataTable result = new DataTable();
            try
            {
                db.OpenConnection();
                result = db.GetDataTable("SELECT CardPrefix,ItemPrefix FROM XConfig");
                // A null result shows the same failure message as the catch below, and the prefix
                // and suffix entries are left untouched.
                if (result == null)
                {
                    UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(7));
                }
                else
                {
                    // Success
                    this.txtPrefix.Text = result.Rows[0][0].ToString();
                    // Column 0 (CardPrefix) has just filled the prefix entry; column 1
                    // (ItemPrefix) fills the suffix entry. With zero rows, Rows[0] throws
                    // IndexOutOfRangeException, which the catch turns into the failure message.
                    this.txtSufix.Text = result.Rows[0][1].ToString();
                    UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(14482));
                }

                // Reached on both the null-result and success paths. An exception skips straight
                // to the catch instead.
                db.CloseConnection();
            }
            catch(Exception)
            {
                UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(7));
            }
        }

        /// <summary>
        /// Click handler of the SQLite test button in row 0 of the data page.
        /// </summary>
        protected void OnButton6Clicked(object sender, EventArgs e)
        {
            TestConnectionAndRetrievePrefixes();
        }

        /// <summary>
        /// Any click on the pictures checkbox, checking or unchecking, forces video off. The call
        /// only fires the video handler when video was actually on, and the chain stops as soon as
        /// a state no longer changes.
        /// </summary>
        protected void OnChkPicturesClicked(object sender, EventArgs e)
        {
            this.chkVideo.Active = false;
        }

        /// <summary>
        /// The mirror of the pictures handler: any click on video forces pictures off.
        /// </summary>
        protected void OnChkVideoClicked(object sender, EventArgs e)
        {
            this.chkPictures.Active = false;
        }
        /// <summary>
        /// Clears the advertising image choice by passing the literal name "empty" to the chooser.
        /// </summary>
        protected void OnButton2Clicked(object sender, EventArgs e)
        {
            this.fcbPub.SetFilename("empty");
        }

        /// <summary>
        /// Clears the logo image choice in the same way.
        /// </summary>
        protected void OnButton1Clicked(object sender, EventArgs e)
        {
            this.fcbLogo.SetFilename("empty");
        }

        /// <summary>
        /// Builds a MySQL connection straight from the entries without saving anything. On success
        /// it overwrites the prefix and suffix entries just like the SQLite test.
        /// </summary>
        protected void OnBtnMySQLTestClicked(object sender, EventArgs e)
        {
            int port = 0;
            // An unparsable port falls back to 3306 for this test. For example, "abc" connects to
            // 3306 and "3310" connects to 3310.
            if (!int.TryParse(txtMySqlPort.Text, out port))
                port = 3306;

            // Arguments are passed in the order host, port, user, password and database name, each
            // taken from its entry as typed.
            Database db = new MySQL(txtMySqlHost.Text, port, txtMySqlUser.Text, txtMySqlPassword.Text
                                    , txtMySqlDatabaseName.Text);
            DataTable result = new DataTable();
            try
            {
                db.OpenConnection();
                // This uses the same query and result handling as the SQLite test. The first row's
                // two columns become the card prefix and suffix in the prefix and suffix entries.
                result = db.GetDataTable("SELECT CardPrefix, ItemPrefix FROM XConfig");
                // A null result shows the failure message and leaves the prefix and suffix entries
                // as they were.
                if (result == null)
                {
                    UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(7));
                }
                else
                {
                    // Success
                    this.txtPrefix.Text = result.Rows[0][0].ToString();
                    this.txtSufix.Text = result.Rows[0][1].ToString();
                    UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(14482));
                }

                // Skipped when opening or querying throws, because control jumps to the catch.
                db.CloseConnection();
            }
            catch (Exception)
            {
                // Every exception type ends here, including a failed connection and an empty
                // result table, and all of them show the same failure message.
                UIUtils.ShowMessageDialog(_parentWindow, Functions.Lang.Translate(7));
            }
        }
        #endregion
    }
}
