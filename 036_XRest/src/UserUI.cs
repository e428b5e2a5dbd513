/*
 * Runs a modal Gtk window that creates, loads, edits and deletes user records, together with their
 * permissions, default document settings, two per-user printer slots, printer flags and a hashed
 * sales key. The constructor builds the widgets through MyBuild, fills the lookup combos and puts
 * the next free id into entryNumero. Return in that box, the arrow buttons and the search dialog
 * each can call OnIDTextInsert, which clears the form and copies the fetched record into the
 * widgets and into the user field. OnBtSaveClicked copies the widgets back into that record or a
 * new one, saves it, rewrites the printer slots through InsertUserPrinter and resets the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Drawing.Printing;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// MyBuild creates the fields from fix through buttonUserGroupConfig. Some of them, such as the
    /// permission and printer check buttons, exist even when MyBuild leaves them out of the layout,
    /// and OnBtSaveClicked still copies their Active values into the record. The fields after them
    /// hold the loaded record, the lookup lists whose order the combos mirror, and the state that
    /// ties the touch keyboard, the scanner and the DallasKey input to the form.
    /// </summary>
    public class UserUI : Gtk.Window
    {
        private Gtk.Fixed fix;
        private Gtk.VBox vbox2;
        private Gtk.ScrolledWindow ScroolBarLarge;
        private Gtk.HBox hbox2;
        private NotebookXD notebook1;
        private Gtk.VBox vbox3;
        private Gtk.HBox hbox3;
        private Gtk.VBox vbox4;
        private NotebookXD notebook4;
        private Gtk.HBox hbox4;
        private Gtk.VBox vbox5;
        private Gtk.Label labelNumero;
        private Gtk.Label labelNome;
        private Gtk.Label labelMorada;
        private Gtk.Label labelCPostal;
        private Gtk.Label labelLocalidade;
        private Gtk.Label labelCidade;
        private Gtk.Label labelPais;
        private Gtk.Label labelBI;
        private Gtk.Label labelNif;
        private Gtk.Label labelDataNascimento;
        private Gtk.Label labelTelefone;
        private Gtk.Label labelTelemovel;
        private Gtk.Label labelEmail;
        private Gtk.Label labelSalesKeyId;
        private EntryXD entryNumero;
        private XDctrButtonWT btSearch;
        private FormatedEntryWT entryNome;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView textviewMorada;
        private FormatedEntryWT entryCPostal;
        private FormatedEntryWT entryLocalidade;
        private FormatedEntryWT entryCidade;
        private Gtk.ComboBox cbCountry;
        private Gtk.ComboBox comboUserGroup;
        private FormatedEntryWT entryBI;
        private FormatedEntryWT entryNif;
        private FormatedEntryWT entryDataNascimento;
        private FormatedEntryWT entryTelefone;
        private FormatedEntryWT entryTelemovel;
        private FormatedEntryWT entryEmail;
        private Gtk.Entry entrySaleKeyId;
        private NotebookXD notebook5;
        private Gtk.HBox hbox8;
        private Gtk.Label label4;
        private Gtk.Label label5;
        private Gtk.VBox vbox12;
        private Gtk.CheckButton cbFixUsers;
        private Gtk.CheckButton cbStartupPasswordRequest;
        private Gtk.Entry entryLastLogin;
        private Gtk.Entry entryNLogins;
        private Gtk.VBox vbox6;
        private XDctrButtonWT btLoad;
        private Gtk.Image photo;
        private NotebookXD notebook3;
        private Gtk.HBox hbox6;
        private Gtk.VBox vbox7;
        private Gtk.Label labelLimite2;
        private Gtk.Label labelLimite1;
        private Gtk.Label labelLimite;
        private Gtk.Label labelUltimaVenda;
        private Gtk.Label labelComissao;
        private Gtk.Label labelPassword;
        private Gtk.Label lbX64;
        private Gtk.Label labelObservaçoes;
        private Gtk.CheckButton chkIsResource;
        private Gtk.CheckButton chkShowOnlyOwnedEvents;
        private NotebookXD notebookInternalConsumption;
        private Gtk.CheckButton chkInternalConsumption;
        private Gtk.Label labelInternalConsumption;
        private FormatedEntryWT txtICCustomerKeyId;
        private Gtk.ComboBox cmbDefaultBusinessAccount;
        private Gtk.ComboBox cmbDocumentTypes;
        private Gtk.ComboBox cmbDocumentSeries;
        private FormatedEntryWT entryLimite;
        private FormatedEntryWT entryUltimaVenda;
        private FormatedEntryWT entryComissao;
        private Gtk.Entry entryPassword;
        private EntryXD entryX64Password;
        private Gtk.ScrolledWindow GtkScrolledWindow1;
        private Gtk.TextView textviewObservacoes;
        private NotebookXD notebook6;
        private Gtk.CheckButton checkRegisterCancel;
        private Gtk.CheckButton checkRegisterChange;
        private Gtk.CheckButton checkTransferencias;
        private Gtk.CheckButton checkAbreGaveta;
        private Gtk.CheckButton checkNavigate;
        private Gtk.Label labelMaxDiscount;
        private FormatedEntryWT entryMaxDiscount;
        private Gtk.CheckButton checkDesconto;
        private Gtk.CheckButton checkConta;
        private Gtk.CheckButton checkPartialPayment;
        private Gtk.CheckButton checkManager;
        private Gtk.CheckButton checkSupervisor;
        private Gtk.CheckButton chkIsDeliveryMan;
        private Gtk.CheckButton chkIsPublicRelations;
        private Gtk.CheckButton chkIsInactive;
        private Gtk.Label labelProfile;
        private Gtk.ComboBox cmbProfile;
        private Gtk.VBox vbox13;
        private NotebookXD notebook8;
        private Gtk.HBox hbox9;
        private Gtk.VBox vbox14;
        private Gtk.Fixed fixed2;
        private Gtk.Label labelSubtotals;
        private Gtk.Label labelTotals;
        private Gtk.VBox vbox18;
        private Gtk.Label labelTerminal;
        private XDctrNumbersWT entrySubTotalTerminal;
        private XDctrNumbersWT entryTotalTerminal;
        private Gtk.VBox vbox15;
        private Gtk.Label labelDriver;
        private Gtk.ComboBox cmbSubTotalDriver;
        private Gtk.ComboBox cmbTotalDriver;
        private Gtk.VBox vbox16;
        private Gtk.Label labelPort;
        private Gtk.ComboBoxEntry cmbSubTotalPort;
        private Gtk.ComboBoxEntry cmbTotalPort;
        private Gtk.VBox vbox17;
        private Gtk.Label labelReport;
        private Gtk.Entry txtSubTotalMap;
        private Gtk.Entry txtTotalMap;
        private Gtk.VBox vbox20;
        private Gtk.Label labelNumCopies;
        private XDctrNumbersWT txtSubTotalPrintCopies;
        private XDctrNumbersWT txtTotalPrintCopies;
        private Gtk.HSeparator hseparator1;
        private NotebookXD notebook7;
        private Gtk.Table table2;
        private Gtk.CheckButton checkbutton1;
        private Gtk.CheckButton checkbutton10;
        private Gtk.CheckButton checkbutton11;
        private Gtk.CheckButton checkbutton12;
        private Gtk.CheckButton checkbutton13;
        private Gtk.CheckButton checkbutton14;
        private Gtk.CheckButton checkbutton15;
        private Gtk.CheckButton checkbutton16;
        private Gtk.CheckButton checkbutton17;
        private Gtk.CheckButton checkbutton18;
        private Gtk.CheckButton checkbutton19;
        private Gtk.CheckButton checkbutton2;
        private Gtk.CheckButton checkbutton20;
        private Gtk.CheckButton checkbutton3;
        private Gtk.CheckButton checkbutton4;
        private Gtk.CheckButton checkbutton5;
        private Gtk.CheckButton checkbutton6;
        private Gtk.CheckButton checkbutton7;
        private Gtk.CheckButton checkbutton8;
        private Gtk.CheckButton checkbutton9;
        private Gtk.HBox hbox1;
        private Gtk.HBox hbox14;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT btDelete;
        private XDctrButtonWT btClose;
        private XDctrButtonWT btSave;
        private XDctrButtonWT btResetPassword;
        private XDctrButtonWT btResetSalesKeyId;
        private XDctrButtonWT leftSwitch;
        private XDctrButtonWT rightSwitch;
        private XDctrButtonWT buttonUserGroupConfig;

        /// <summary>
        /// One provider instance serves the next free id, fetching by id, saving, deleting, the
        /// documents check before delete and the sales key lookup. Only OnBtSearchClicked creates a
        /// separate UserProvider.
        /// </summary>
        private UserProvider _userProvider = new UserProvider();
        /// <summary>
        /// Becomes true after any successful save or delete and is never reset. onDeleteEvent reads
        /// it once on close to decide whether GlobalVars.LoadListEmployees must run, so the global
        /// employee list is reloaded at most once per window.
        /// </summary>
        private bool reloadFlag;
        /// <summary>
        /// Record currently shown. OnIDTextInsert replaces it only when entryNumero holds a
        /// parsable number, and then sets it to whatever the provider returns for that id.
        /// OnBtSaveClicked replaces it with the fetched or newly built record, and CleanEntrys
        /// leaves it as it is. Delete acts on it, and RefreshComboGroups uses its GroupId to
        /// reselect the group.
        /// </summary>
        private RalnoRa.Entities.UserBE user;
        private Gtk.Window parentWindow;
        /// <summary>
        /// Path of the chosen photo, set by LoadPhoto and by OnIDTextInsert. An empty value makes
        /// save store default.png. Otherwise save keeps only the cleaned file name, so a record
        /// loaded with image a.png and saved unchanged keeps a.png.
        /// </summary>
        private string PhotoFilePath = "";
        private XDctrButtonWT fChooser;
        /// <summary>
        /// Refilled by a fresh GetAll on every search and handed to the quick search dialog;
        /// nothing else reads it.
        /// </summary>
        private List<UserBE> listOfUsers;
        /// <summary>
        /// Serial port names from SerialPort.GetPortNames, appended to both port combos after the
        /// installed printers.
        /// </summary>
        private String[] listComPorts;
        /// <summary>
        /// Scratch printer record shared by both slots. OnIDTextInsert loads slot 1 and then slot 2
        /// into it, and InsertUserPrinter builds a new one per slot before saving, so its value
        /// between calls carries no meaning.
        /// </summary>
        private PrinterFixedBE _printer;
        /// <summary>
        /// GetUserPrinter(userId, 1) and GetUserPrinter(userId, 2) give the printer row ids of the
        /// two slots. This class always pairs slot 1 with the subtotal widgets and slot 2 with the
        /// total widgets, and stores the same ids in SContaPrinterId and FContaPrinterId.
        /// </summary>
        private PrinterFixedBO _printerController;
        /// <summary>
        /// Configuration loaded in the constructor for IniFile.ConfigID. Save reads
        /// UserPasswordRequired from it to decide whether an empty password is refused.
        /// </summary>
        private XConfigBE _xconfig;

        private DocumentTypeProvider _docTypesControl;
        private DocumentSeriesProvider _docSeriesControl;
        /// <summary>
        /// Document types in combo order after the leading none entry. Combo index i shows
        /// _listDocType[i - 1], and index 0 means no default type.
        /// </summary>
        private List<XConfigDocumentsTypesBE> _listDocType;
        /// <summary>
        /// Filtered series list mirrored by cmbDocumentSeries, with the same one-entry offset as
        /// _listDocType.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        
        /// <summary>
        /// Index 0 is a placeholder account with Id 0, followed by the online cashier accounts.
        /// cmbDefaultBusinessAccount is built from this list without an offset, so selecting the
        /// placeholder saves DefaultAccountId 0.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;

        /// <summary>
        /// Groups in the same order as the comboUserGroup rows, with no placeholder. Combo index i
        /// is _userGroupList[i], and -1 means no group is chosen.
        /// </summary>
        private List<UserGroupBE> _userGroupList;
        private UserGroupProvider _userGroupProvider;

        /// <summary>
        /// Last editable widget that received focus, as recorded by ActivateKeyboard; OpenKeyboard
        /// writes the keyboard result into it. It keeps its previous value when focus moves to a
        /// widget of a type ActivateKeyboard does not handle.
        /// </summary>
        private object currentFocusedObject;
        
        /// <summary>
        /// Order matters here. The account list must exist before MyBuild, because MyBuild builds
        /// cmbDefaultBusinessAccount from it. The providers must exist before InitializeCombos,
        /// which calls GetAll on them and then RefreshComboGroups. Entry formats, the country list,
        /// the device lists and the focus handlers can only be set after MyBuild has created the
        /// widgets.
        /// </summary>
        public UserUI(Gtk.Window parent) :
                base(Gtk.WindowType.Toplevel)
        {
            this.Decorated = true;
            // Modal and transient for the caller, so the window stays above it and blocks its
            // input until closed.
            this.Modal = true;
            this.parentWindow = parent;
            TransientFor = parent;
            FormatedEntryWT entry = new FormatedEntryWT();
            reloadFlag = false;
            // GetAll may return null; in that case the fallback empty list leaves only the
            // placeholder in the account combo.
            var businessAccounts = new BusinessAccountProvider().GetAll() ?? new List<BusinessAccount>();
            // The placeholder must come first so that combo index 0 maps to Id 0.
            _onlineCashierAccounts = new List<BusinessAccount> {new BusinessAccount {Id = 0, Name = "("+Language.Translate(10493)+")"}};
            _onlineCashierAccounts.AddRange(businessAccounts.Where(b => b.IsOnlineCashier()));
            
            this.MyBuild();
            // Only the text FULLSCREEN switches to full screen, compared ignoring case and
            // surrounding spaces.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                this.Fullscreen();
            }
            // Translate has an empty body; the visible texts come from the Language.Translate
            // calls inside MyBuild.
            Translate();
            // These providers are only read by InitializeCombos and RefreshComboGroups, so they
            // must be assigned before the next call.
            _docTypesControl = new DocumentTypeProvider();
            _docSeriesControl = new DocumentSeriesProvider();
            _userGroupProvider = new UserGroupProvider();

            this.InitializeCombos();
            // A new window starts in create mode for the next free id, so the fields are enabled.
            // Offline mode still forces them off inside EnableDisableEntrys.
            this.EnableDisableEntrys(true);
            // Loading is triggered on key release rather than on each text change, so typing
            // several digits does not fetch the intermediate ids. EntryKeyPress only reacts to
            // Return.
            entryNumero.KeyReleaseEvent += EntryKeyPress;
            // The first column of the returned row holds the next free id. This value is what save
            // uses if nothing else is typed.
            DataRow row = _userProvider.GetNextFreeUserId();
            entryNumero.Text = row[0].ToString();
            // Entry formats are set here rather than in MyBuild. Where a field is assigned twice,
            // as entryLimite and entryEmail are, the later assignment is the one in effect, so
            // entryEmail ends with the Email format.
            entryNome.EntryType = FormatedEntryWT.FormatType.All;
            entryCPostal.EntryType = FormatedEntryWT.FormatType.NumbersAndLaters;
            entryLocalidade.EntryType = FormatedEntryWT.FormatType.NumbersAndLaters;
            entryCidade.EntryType = FormatedEntryWT.FormatType.NumbersAndLaters;
            entryBI.EntryType = FormatedEntryWT.FormatType.NumbersOnly;
            // Allows up to 11 digits. The create path of save shows how values beyond int range
            // are handled.
            entryBI.MaxCharacters = 11;
            entryNif.EntryType = FormatedEntryWT.FormatType.NumbersOnly;
            entryLimite.EntryType = FormatedEntryWT.FormatType.Decimal;
            entryDataNascimento.EntryType = FormatedEntryWT.FormatType.Date;
            entryTelefone.EntryType = FormatedEntryWT.FormatType.NumbersOnly;
            entryTelemovel.EntryType = FormatedEntryWT.FormatType.NumbersOnly;
            entryEmail.EntryType = FormatedEntryWT.FormatType.NumbersAndLaters;
            entryLimite.EntryType = FormatedEntryWT.FormatType.Decimal;
            entryUltimaVenda.EntryType = FormatedEntryWT.FormatType.Date;
            entryComissao.EntryType = FormatedEntryWT.FormatType.Decimal;
            entryMaxDiscount.EntryType = FormatedEntryWT.FormatType.Decimal;
            entryEmail.EntryType = FormatedEntryWT.FormatType.Email;
            txtICCustomerKeyId.EntryType = FormatedEntryWT.FormatType.NumbersAndLaters;

            // The combo is rebuilt with one text renderer bound to column 0 of a single-column
            // store. Rows are appended in the enumeration order of GetISO31661Alpha2, so a combo
            // index is a position in that dictionary. Save and the internal consumption check turn
            // it back into the country key with Keys.ElementAtOrDefault, and OnIDTextInsert turns
            // a key into an index by counting.
            cbCountry.Clear();
            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            cbCountry.PackStart(cell, false);
            cbCountry.AddAttribute(cell, "text", 0);

            Gtk.ListStore store = new Gtk.ListStore(typeof(string));
            cbCountry.Model = store;

            // Only the dictionary values are shown. The keys stay in the dictionary and are looked
            // up by position when saving.
            foreach (KeyValuePair<string, string> item in Localization.GetISO31661Alpha2())
            {
                store.AppendValues(item.Value);
            }
            // Default country position. CleanEntrys also uses it, and it is the fallback when a
            // loaded record's country key is not found.
            cbCountry.Active = Localization.GetCountryPosition();
            
            fChooser = new XDctrButtonWT(ButtonType.ButtonAction);
            fChooser.Text = Language.Translate(4314);
            fChooser.SetSizeRequest(150, 25);
            fChooser.Clicked += delegate
            {
                ImageSelectorDG imageSelector = new ImageSelectorDG(this);
                PhotoFilePath = imageSelector.GetImagePath();
            };

            // btLoad copies the chosen image into the users image folder; see LoadPhoto.
            btLoad.Clicked += LoadPhoto;
            // Closing from the title bar and clicking the Close button both end in onDeleteEvent,
            // which releases the serial mapper and destroys the window.
            DeleteEvent += onDeleteEvent;
            // Destroyed fires after Destroy, so the DallasKey listener is stopped on every close
            // path.
            Destroyed += this.OnDestroyedEvent;
            _printerController = new PrinterFixedBO();
            // Fills the driver and port combos before any record is loaded, so OnIDTextInsert can
            // select a stored DriverId by index.
            FillDevices();
            // Relabels the twenty printer check buttons from the configuration before the window
            // is used.
            UpdatePrinterNames();
            // Loaded separately from the copy that UpdatePrinterNames fetched the same way a line
            // earlier.
            XConfigMemoryHelper _xconfigMemory = new XConfigMemoryHelper();
            _xconfig = _xconfigMemory.Get(IniFile.ConfigID);
            // The keyboard button stays disabled until ActivateKeyboard sees a supported widget
            // gain focus.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;
            // Every text input forwards its focus-in to ActivateKeyboard. For FormatedEntryWT the
            // handler is attached to its Child, and for XDctrNumbersWT to its CurrentEntry. The
            // sender that ActivateKeyboard receives is therefore that inner widget, and its
            // exact-type checks apply to the inner widget, not to the wrapper.
            txtSubTotalMap.FocusInEvent += this.ActivateKeyboard;
            txtSubTotalPrintCopies.CurrentEntry.FocusInEvent += this.ActivateKeyboard;
            txtTotalMap.FocusInEvent += this.ActivateKeyboard;
            txtTotalPrintCopies.CurrentEntry.FocusInEvent += this.ActivateKeyboard;
            entryNumero.FocusInEvent += this.ActivateKeyboard;
            entryNif.Child.FocusInEvent += this.ActivateKeyboard;
            entryBI.Child.FocusInEvent += this.ActivateKeyboard;
            entryCidade.Child.FocusInEvent += this.ActivateKeyboard;
            entryComissao.Child.FocusInEvent += this.ActivateKeyboard;
            entryMaxDiscount.Child.FocusInEvent += this.ActivateKeyboard;
            entryCPostal.Child.FocusInEvent += this.ActivateKeyboard;
            entryDataNascimento.Child.FocusInEvent += this.ActivateKeyboard;
            entryEmail.Child.FocusInEvent += this.ActivateKeyboard;
            entryLimite.Child.FocusInEvent += this.ActivateKeyboard;
            entryLocalidade.Child.FocusInEvent += this.ActivateKeyboard;
            entryNome.Child.FocusInEvent += this.ActivateKeyboard;
            entryPassword.FocusInEvent += this.ActivateKeyboard;
            entryX64Password.FocusInEvent += this.ActivateKeyboard;
            entrySubTotalTerminal.CurrentEntry.FocusInEvent += this.ActivateKeyboard;
            entryTelefone.Child.FocusInEvent += this.ActivateKeyboard;
            entryTelemovel.Child.FocusInEvent += this.ActivateKeyboard;
            entryTotalTerminal.CurrentEntry.FocusInEvent += this.ActivateKeyboard;
            textviewMorada.FocusInEvent += this.ActivateKeyboard;
            textviewObservacoes.FocusInEvent += this.ActivateKeyboard;
            entrySaleKeyId.FocusInEvent += this.ActivateKeyboard;
            txtICCustomerKeyId.Child.FocusInEvent += this.ActivateKeyboard;
            // The arrow buttons step the id down or up by one and load the result.
            leftSwitch.Clicked += HandlerLeftSwitchClicked;
            rightSwitch.Clicked += HandlerRightSwitchClicked;
            
            // Barcode reads from the serial mapper go straight into the sales key entry.
            // SerialPortMapper.Destroy in onDeleteEvent is the matching teardown.
            SerialPortMapper.Initialize();
            SerialPortMapper.BarcodeReadCompleted += OnSerialScannerRead;

            // The DallasKey listener is started only when the terminal configuration and its misc
            // section exist and UseDallasKey is set. Each null check guards the property access
            // that follows it.
            if(IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null &&
               IniFile.TerminalConfiguration.TerminalMisc.UseDallasKey)
            {
                // Any failure while creating or starting the listener is written to the console
                // and the log, and the window continues without it. If the DallasKey constructor
                // itself fails, _dallas stays null and OnDestroyedEvent skips the stop call.
                try
                {
                    Console.WriteLine("DALLAS is AT {0} with preamble {1} and postamble {2} and separator {3}", IniFile.TerminalConfiguration.TerminalMisc.DallasPort, IniFile.TerminalConfiguration.TerminalMisc.DallasPreamble, IniFile.TerminalConfiguration.TerminalMisc.DallasPostamble, IniFile.TerminalConfiguration.TerminalMisc.DallasSeparator);
                    // Every connection setting, including the removal action, comes from the
                    // terminal configuration.
                    _dallas = new DallasKey(IniFile.TerminalConfiguration.TerminalMisc.DallasPort, IniFile.TerminalConfiguration.TerminalMisc.DallasPreamble, IniFile.TerminalConfiguration.TerminalMisc.DallasPostamble, IniFile.TerminalConfiguration.TerminalMisc.DallasSeparator, IniFile.TerminalConfiguration.TerminalMisc.DallasRemovalAction);
                    _dallas.KeyInserted += OnDallasKeyInserted;
                    _dallas.KeyRemoved += OnDallasKeyRemoved;
                    _dallas.StartListening();
                    Console.WriteLine("DALLAS IS ONLINE!");
                }
                catch (Exception e)
                {
                    Console.WriteLine("DALLAS ERROR!");
                    Console.WriteLine(e);
                    Log.Write("DALLAS ERROR!");
                    Log.Write(e);
                }
            }

        }
        
        /// <summary>
        /// Stays null unless the constructor created a listener; OnDestroyedEvent stops it and
        /// clears the reference.
        /// </summary>
        private DallasKey _dallas;
        
        /// <summary>
        /// Removing the key leaves entrySaleKeyId unchanged, so the last read serial stays in the
        /// form.
        /// </summary>
        private void OnDallasKeyRemoved(object sender, DallasKey.KeyRemovedArgs e)
        {
        }
        
        /// <summary>
        /// The serial number is written as plain text. Save hashes it with MD5 before checking for
        /// duplicates and storing it.
        /// </summary>
        private void OnDallasKeyInserted(object sender, DallasKey.KeyInsertedArgs e)
        {
            entrySaleKeyId.Text = e.SerialNumber;
        }
        
        /// <summary>
        /// Unparsable text counts as 0. The candidate id is one less than the current one, and only
        /// ids above zero are loaded. From 5 it loads 4; from 1 it computes 0 and does nothing;
        /// from empty text it computes -1 and does nothing.
        /// </summary>
        private void HandlerLeftSwitchClicked(object sender)
        {
            int value = 0;
            int.TryParse(entryNumero.Text, out value);
            value--;//reduzir id
            if (value > 0)
            {
                entryNumero.Text = value.ToString();
                this.OnIDTextInsert(null, null);
                return;
            }
            value++;//repor id
        }

        /// <summary>
        /// Unparsable or empty text counts as 0, so the first click loads id 1, and from 7 it loads
        /// 8. Under the default unchecked arithmetic, the positive check only fails when
        /// int.MaxValue wraps to a negative number.
        /// </summary>
        private void HandlerRightSwitchClicked(object sender)
        {
            int value = 0;
            int.TryParse(entryNumero.Text, out value);
            value++;//aumentar id
            
            if (value > 0)
            {
                entryNumero.Text = value.ToString();
                this.OnIDTextInsert(null, null);
            }
        }

        /// <summary>
        /// Stops the DallasKey listener and drops the reference when the window is destroyed. This
        /// runs on every close path because onDeleteEvent ends with Destroy.
        /// </summary>
        private void OnDestroyedEvent(object sender, EventArgs e)
        {
            if (_dallas != null)
            {
                _dallas.StopListening();
                _dallas = null;
            }
        }

        /// <summary>
        /// Called by SerialPortMapper with the raw read text. As with the DallasKey path, hashing
        /// waits until save.
        /// </summary>
        void OnSerialScannerRead(string stringMapper)
        {
            entrySaleKeyId.Text = stringMapper;
        }

        /// <summary>
        /// Creates and lays out every widget, wires the four bottom buttons only at the end, and
        /// applies offline mode. It reads GlobalVars configuration and SolroMex program flags to
        /// decide which sections are packed. It also reads _onlineCashierAccounts, which is why the
        /// constructor fills that list first.
        /// </summary>
        protected virtual void MyBuild()
        {
            this.Name = "XRest.UserDG";
            this.Title = Language.Translate(4297); //"Utilizadores";
            this.TypeHint = global::Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
            this.Resizable = false;
            this.AllowGrow = false;
            // Overrides the Decorated = true set in the constructor before MyBuild runs, so the
            // window ends up without decorations.
            this.Decorated = false;
            // The base size of 1024 by 768 is scaled for the screen through ViewUtils.
            this.WidthRequest = RalnoRa.Utils.ViewUtils.scale(1024);
            this.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(768);
            this.fix = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix,ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            this.Add(this.fix);
            this.ScroolBarLarge = new Gtk.ScrolledWindow();
            this.ScroolBarLarge.CanFocus = true;
            this.ScroolBarLarge.Name = "ScroolBarLarge";
            this.ScroolBarLarge.ShadowType = global::Gtk.ShadowType.In;
            // The viewport holds hbox2, so the tab area can scroll inside ScroolBarLarge while the
            // button row below stays in place.
            global::Gtk.Viewport w26 = new global::Gtk.Viewport();
            w26.ShadowType = global::Gtk.ShadowType.None;
            // Container child ScroolBarLarge.Gtk.Container+ContainerChild
            this.vbox2 = new global::Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.BorderWidth = ((uint)(10));
            this.vbox2.WidthRequest = RalnoRa.Utils.ViewUtils.scale(1024);
            this.vbox2.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(768);
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox2 = new global::Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            // Container child hbox2.Gtk.Box+BoxChild
            this.notebook1 = new NotebookXD();
            this.notebook1.Name = "notebook1";
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.vbox3 = new global::Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox3 = new global::Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            this.vbox4 = new global::Gtk.VBox();
            this.vbox4.Name = "vbox4";
            this.vbox4.Spacing = 6;
            // Container child vbox4.Gtk.Box+BoxChild
            this.notebook4 = new NotebookXD();
            this.notebook4.Name = "notebook4";
            // Container child notebook4.Gtk.Notebook+NotebookChild
            this.hbox4 = new global::Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;
            this.hbox4.BorderWidth = ((uint)(6));
            // Container child hbox4.Gtk.Box+BoxChild
            this.vbox5 = new global::Gtk.VBox();
            this.vbox5.Name = "vbox5";
            this.vbox5.Spacing = 6;
            // Container child vbox5.Gtk.Box+BoxChild
            global::Gtk.HBox w1 = new global::Gtk.HBox();
            global::Gtk.VBox w2 = new global::Gtk.VBox();
            
            // The photo box is 100 by 100. The default image is set only when default.png exists
            // in the users image folder; otherwise the image stays empty.
            this.photo = new global::Gtk.Image();
            this.photo.WidthRequest = 100;
            this.photo.HeightRequest = 100;
            if (System.IO.File.Exists(RalnoRa.Utils.Constant.PathImageUsers + "default.png"))
            {
                this.photo.Pixbuf = new global::Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageUsers + "default.png", 100, 100, false);
            }
            w2.PackStart(this.photo, false, false, 1);
            this.btLoad = new XDctrButtonWT(ButtonType.ButtonAction);
            this.btLoad.HeightRequest = 30;
            this.btLoad.Name = "btLoad";
            this.btLoad.Text = RalnoRa.Utils.Localization.Language.Translate(4314);
            w2.PackStart(this.btLoad, false, false, 1);
            w1.PackStart(w2, false, false, 1);
            global::Gtk.VBox w6 = new global::Gtk.VBox();
            global::Gtk.HBox w7 = new global::Gtk.HBox();
            this.labelNumero = new global::Gtk.Label();
            this.labelNumero.HeightRequest = 23;
            this.labelNumero.Name = "labelNumero";
            this.labelNumero.Xalign = 0f;
            this.labelNumero.LabelProp = String.Format(Language.Translate(4300));
            w6.PackStart(this.labelNumero, false, false, 1);
            this.entryNumero = new EntryXD();
            this.entryNumero.WidthRequest = 80;
            this.entryNumero.CanFocus = true;
            this.entryNumero.Name = "entryNumero";
            this.entryNumero.HasFrame = true;
            // Integer format restricts the id box to numbers. Save still checks GetInteger and
            // ContainsLetter before converting the text.
            this.entryNumero.Format = EntryXD.FormatType.Integer;
            this.entryNumero.IsEditable = true;
            this.entryNumero.InvisibleChar = '?';
            this.btSearch = new XDctrButtonWT(ButtonType.ButtonSearch);
            this.btSearch.SetSizeRequest(35, 25);
            this.btSearch.Name = "btSearch";
            this.btSearch.Text = string.Empty;
            // The arrow images are loaded only if their files exist. Without them the buttons show
            // neither text nor image.
            leftSwitch = new XDctrButtonWT();
            if (System.IO.File.Exists(RalnoRa.Utils.Constant.PathImageReports + "leftarrow.png"))
            {
                leftSwitch.Image = new global::Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageReports + "leftarrow.png", 35, 30, false);
            }
            leftSwitch.Text = String.Empty;
            
            rightSwitch = new XDctrButtonWT();
            if (System.IO.File.Exists(RalnoRa.Utils.Constant.PathImageReports + "rightarrow.png"))
            {
                rightSwitch.Image = new global::Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageReports + "rightarrow.png", 35, 30, false);
            }
            rightSwitch.Text = String.Empty;

            // Search, left arrow, id entry and right arrow are packed in that order in one row.
            w7.PackStart(this.btSearch, false, false, 1);
            w7.PackStart(leftSwitch, false, false, 1);
            w7.PackStart(this.entryNumero, false, false, 1);
            w7.PackStart(rightSwitch, false, false, 1);
            
            w6.PackStart(w7, false, false, 1);
            w1.PackStart(w6, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelNome = new global::Gtk.Label();
            this.labelNome.HeightRequest = 23;
            this.labelNome.Name = "labelNome";
            this.labelNome.Xalign = 0f;
            this.labelNome.LabelProp = String.Format(Language.Translate(31884) + ":");
            w1.PackStart(this.labelNome, true, true, 1);
            this.entryNome = new FormatedEntryWT();
            this.entryNome.WidthRequest = 250;
            // The name is limited to 40 characters, and save refuses an empty name.
            this.entryNome.MaxCharacters = 40;
            w1.PackStart(this.entryNome, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelMorada = new global::Gtk.Label();
            this.labelMorada.Name = "labelMorada";
            this.labelMorada.Xalign = 0f;
            this.labelMorada.LabelProp = String.Format(Language.Translate(31885) + ":");
            w1.PackStart(this.labelMorada, true, true, 1);
            this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
            this.GtkScrolledWindow.HeightRequest = 60;
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
            // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
            this.textviewMorada = new global::Gtk.TextView();
            this.textviewMorada.CanFocus = true;
            this.textviewMorada.Name = "textviewMorada";
            this.textviewMorada.WidthRequest = 190;
            // With AcceptsTab false, Tab moves focus out of the address box instead of inserting a
            // tab character.
            this.textviewMorada.AcceptsTab = false;
            this.GtkScrolledWindow.Add(this.textviewMorada);
            w1.PackStart(this.GtkScrolledWindow, true, true, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelCPostal = new global::Gtk.Label();
            this.labelCPostal.HeightRequest = 23;
            this.labelCPostal.Name = "labelCPostal";
            this.labelCPostal.Xalign = 0f;
            this.labelCPostal.LabelProp = String.Format(Language.Translate(4258) + ":");
            w1.PackStart(this.labelCPostal, true, true, 1);
            this.entryCPostal = new FormatedEntryWT();
            this.entryCPostal.WidthRequest = 250;
            w1.PackStart(this.entryCPostal, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelLocalidade = new global::Gtk.Label();
            this.labelLocalidade.HeightRequest = 23;
            this.labelLocalidade.Name = "labelLocalidade";
            this.labelLocalidade.Xalign = 0f;
            this.labelLocalidade.LabelProp = String.Format(Language.Translate(31888) + ":");
            w1.PackStart(this.labelLocalidade, true, true, 1);
            this.entryLocalidade = new FormatedEntryWT();
            this.entryLocalidade.WidthRequest = 250;
            w1.PackStart(this.entryLocalidade, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelCidade = new global::Gtk.Label();
            this.labelCidade.HeightRequest = 23;
            this.labelCidade.Name = "labelCidade";
            this.labelCidade.Xalign = 0f;
            this.labelCidade.LabelProp = String.Format(Language.Translate(31887) + ":");
            w1.PackStart(this.labelCidade, true, true, 1);
            this.entryCidade = new FormatedEntryWT();
            this.entryCidade.WidthRequest = 250;
            w1.PackStart(this.entryCidade, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelPais = new global::Gtk.Label();
            this.labelPais.HeightRequest = 23;
            this.labelPais.Name = "labelPais";
            this.labelPais.Xalign = 0f;
            this.labelPais.LabelProp = String.Format(Language.Translate(31889) + ":");
            w1.PackStart(this.labelPais, true, true, 1);
            this.cbCountry = new global::Gtk.ComboBox();
            this.cbCountry.WidthRequest = 250;
            w1.PackStart(this.cbCountry, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelBI = new global::Gtk.Label();
            this.labelBI.HeightRequest = 23;
            this.labelBI.Name = "labelBI";
            this.labelBI.Xalign = 0f;
            this.labelBI.LabelProp = String.Format(Language.Translate(41987) + ":");
            w1.PackStart(this.labelBI, true, true, 1);
            this.entryBI = new FormatedEntryWT();
            this.entryBI.WidthRequest = 250;
            w1.PackStart(this.entryBI, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelNif = new global::Gtk.Label();
            this.labelNif.HeightRequest = 23;
            this.labelNif.Name = "labelNif";
            this.labelNif.Xalign = 0f;
            this.labelNif.LabelProp = String.Format(Language.Translate(4262) + ":");
            w1.PackStart(this.labelNif, true, true, 1);
            this.entryNif = new FormatedEntryWT();
            this.entryNif.WidthRequest = 250;
            w1.PackStart(this.entryNif, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelDataNascimento = new global::Gtk.Label();
            this.labelDataNascimento.HeightRequest = 23;
            this.labelDataNascimento.Name = "labelDataNascimento";
            this.labelDataNascimento.Xalign = 0f;
            this.labelDataNascimento.LabelProp = String.Format(Language.Translate(4263) + ":");
            w1.PackStart(this.labelDataNascimento, true, true, 1);
            this.entryDataNascimento = new FormatedEntryWT();
            this.entryDataNascimento.WidthRequest = 250;
            w1.PackStart(this.entryDataNascimento, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelTelefone = new global::Gtk.Label();
            this.labelTelefone.HeightRequest = 23;
            this.labelTelefone.Name = "labelTelefone";
            this.labelTelefone.Xalign = 0f;
            this.labelTelefone.LabelProp = String.Format(Language.Translate(4264) + ":");
            w1.PackStart(this.labelTelefone, true, true, 1);
            this.entryTelefone = new FormatedEntryWT();
            this.entryTelefone.WidthRequest = 250;
            w1.PackStart(this.entryTelefone, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelTelemovel = new global::Gtk.Label();
            this.labelTelemovel.HeightRequest = 23;
            this.labelTelemovel.Name = "labelTelemovel";
            this.labelTelemovel.Xalign = 0f;
            this.labelTelemovel.LabelProp = String.Format(Language.Translate(4266) + ":");
            w1.PackStart(this.labelTelemovel, true, true, 1);
            this.entryTelemovel = new FormatedEntryWT();
            this.entryTelemovel.WidthRequest = 250;
            w1.PackStart(this.entryTelemovel, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            this.labelEmail = new global::Gtk.Label();
            this.labelEmail.HeightRequest = 23;
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Xalign = 0f;
            this.labelEmail.LabelProp = String.Format(Language.Translate(4267) + ":");
            w1.PackStart(this.labelEmail, true, true, 1);
            this.entryEmail = new FormatedEntryWT();
            this.entryEmail.WidthRequest = 250;
            w1.PackStart(this.entryEmail, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            // Container child vbox5.Gtk.Box+BoxChild
            w1 = new global::Gtk.HBox();
            labelSalesKeyId = new Gtk.Label();
            labelSalesKeyId.HeightRequest = 23;
            labelSalesKeyId.Name = "labelSalesKeyId";
            labelSalesKeyId.Xalign = 0F;
            labelSalesKeyId.LabelProp = Language.Translate(38570) + ":"; //KID
            w1.PackStart(labelSalesKeyId, true, true, 1);
            // The sales key entry is masked. After a record loads it shows the stored MD5 hash, so
            // save can tell an untouched value from a new one by comparing the text with
            // user.SalesKeyId.
            entrySaleKeyId = new Gtk.Entry();
            entrySaleKeyId.Visibility = false;
            entrySaleKeyId.InvisibleChar = '●';
            entrySaleKeyId.WidthRequest = 225;
            w1.PackStart(entrySaleKeyId, false, false, 1);
            // Clearing the entry makes save store an empty sales key for an existing user. For a
            // new user, an empty entry leaves SalesKeyId unset.
            btResetSalesKeyId = new XDctrButtonWT(ButtonType.ButtonRemove);
            if (File.Exists(Constant.PathImageControls + "delete.png"))
            {
                btResetSalesKeyId.Image = new global::Gdk.Pixbuf(Constant.PathImageControls + "delete.png", 23, 23);
            }
            btResetSalesKeyId.Text = string.Empty;
            btResetSalesKeyId.SetSizeRequest(25, 25);
            btResetSalesKeyId.Clicked += delegate(XDctrButtonWT sender)
            {
                entrySaleKeyId.Text = string.Empty;
            };
            w1.PackStart(btResetSalesKeyId, false, false, 1);
            this.vbox5.PackStart(w1, false, false, 0);
            this.hbox4.Add(this.vbox5);
            // The BoxChild lookups adjust packing after Add. Expand and Fill set to false keep
            // each section at its requested size instead of stretching it.
            global::Gtk.Box.BoxChild w58 = ((global::Gtk.Box.BoxChild)(this.hbox4[this.vbox5]));
            w58.Position = 0;
            w58.Expand = false;
            w58.Fill = false;
            this.notebook4.AddNewTab(Language.Translate(4297), null, this.hbox4);
            this.vbox4.Add(this.notebook4);
            global::Gtk.Box.BoxChild w60 = ((global::Gtk.Box.BoxChild)(this.vbox4[this.notebook4]));
            w60.Position = 0;
            w60.Expand = false;
            w60.Fill = false;
            this.hbox3.Add(this.vbox4);
            global::Gtk.Box.BoxChild w61 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.vbox4]));
            w61.Position = 1;
            w61.Expand = false;
            w61.Fill = false;
            // Container child hbox3.Gtk.Box+BoxChild
            this.vbox6 = new global::Gtk.VBox();
            this.vbox6.Name = "vbox6";
            this.vbox6.Spacing = 6;
            // Container child vbox6.Gtk.Box+BoxChild
            this.notebook3 = new NotebookXD();
            this.notebook3.Name = "notebook3";
            // Container child notebook3.Gtk.Notebook+NotebookChild
            global::Gtk.VBox w63 = new global::Gtk.VBox();
            // Common label width, so the label columns in the right-hand panels line up.
            int Width = 120;
            //Doc type combo
            this.labelLimite2 = new global::Gtk.Label();
            this.labelLimite2.HeightRequest = 23;
            this.labelLimite2.WidthRequest = Width;
            this.labelLimite2.Name = "labelLimite2";
            this.labelLimite2.Xalign = 0f;
            this.labelLimite2.LabelProp = Language.Translate(4316) + ":";
            // These NewText combos receive their none entry and document rows later, in
            // InitializeCombos.
            this.cmbDocumentTypes = Gtk.ComboBox.NewText();
            this.cmbDocumentTypes.HeightRequest = 23;
            this.cmbDocumentTypes.Name = "cmbDocumentTypes";
            Gtk.HBox hboxDocType = new Gtk.HBox();
            hboxDocType.PackStart(labelLimite2, false, false, 6);
            hboxDocType.PackStart(cmbDocumentTypes, true, true, 6);
            w63.PackStart(hboxDocType, true, true, 6);
            //Series typo combo
            this.labelLimite1 = new global::Gtk.Label();
            this.labelLimite1.HeightRequest = 23;
            this.labelLimite1.WidthRequest = Width;
            this.labelLimite1.Name = "labelLimite1";
            this.labelLimite1.Xalign = 0f;
            this.labelLimite1.LabelProp = Language.Translate(4317) + ":";
            this.cmbDocumentSeries = Gtk.ComboBox.NewText();
            this.cmbDocumentSeries.HeightRequest = 23;
            this.cmbDocumentSeries.Name = "cmbDocumentSeries";
            
            Gtk.HBox hboxDocSerie = new Gtk.HBox();
            hboxDocSerie.PackStart(labelLimite1, false, false, 6);
            hboxDocSerie.PackStart(cmbDocumentSeries, true, true, 6);
            w63.PackStart(hboxDocSerie, true, true, 6);
            
            //Default business account combo
            var labelDefaultBusinessAccount = new Gtk.Label { Name = "labelDefaultBusinessAccount", LabelProp = $"{Language.Translate(46105)}:", HeightRequest = 23, WidthRequest = Width, Xalign = 0 };
            // Built from the account names in list order, so the combo index is the index in
            // _onlineCashierAccounts with no offset.
            cmbDefaultBusinessAccount = new Gtk.ComboBox(_onlineCashierAccounts.Select(x => x.Name).ToArray()){HeightRequest = 23, Name = "cmbDefaultBusinessAccount"};
            var hboxDefaultBusinessAccount = new Gtk.HBox();
            hboxDefaultBusinessAccount.PackStart(labelDefaultBusinessAccount, false, false, 6);
            hboxDefaultBusinessAccount.PackStart(cmbDefaultBusinessAccount, true, true, 6);
            w63.PackStart(hboxDefaultBusinessAccount, true, true, 6);
            
            //Limit
            this.labelLimite = new global::Gtk.Label();
            this.labelLimite.HeightRequest = 23;
            this.labelLimite.WidthRequest = Width;
            this.labelLimite.Name = "labelLimite";
            this.labelLimite.Xalign = 0f;
            this.labelLimite.LabelProp = Language.Translate(4318) + ":";
            this.entryLimite = new FormatedEntryWT();
            Gtk.HBox hboxLimite = new Gtk.HBox();
            hboxLimite.PackStart(labelLimite, false, false, 6);
            hboxLimite.PackStart(entryLimite, true, true, 6);
            w63.PackStart(hboxLimite, true, true, 6);
            //Last sale
            this.labelUltimaVenda = new global::Gtk.Label();
            this.labelUltimaVenda.HeightRequest = 23;
            this.labelUltimaVenda.WidthRequest = Width;
            this.labelUltimaVenda.Name = "labelUltimaVenda";
            this.labelUltimaVenda.Xalign = 0f;
            this.labelUltimaVenda.LabelProp = Language.Translate(4319) + ":";
            this.entryUltimaVenda = new FormatedEntryWT();
            Gtk.HBox hboxUltimaVenda = new Gtk.HBox();
            hboxUltimaVenda.PackStart(labelUltimaVenda, false, false, 6);
            hboxUltimaVenda.PackStart(entryUltimaVenda, true, true, 6);
            w63.PackStart(hboxUltimaVenda, true, true, 6);
            //comission
            this.labelComissao = new global::Gtk.Label();
            this.labelComissao.HeightRequest = 23;
            this.labelComissao.WidthRequest = Width;
            this.labelComissao.Name = "labelComissao";
            this.labelComissao.Xalign = 0f;
            this.labelComissao.LabelProp = Language.Translate(31246) + " (%):";
            this.entryComissao = new FormatedEntryWT();
            Gtk.HBox hboxComissao = new Gtk.HBox();
            hboxComissao.PackStart(labelComissao, false, false, 6);
            hboxComissao.PackStart(entryComissao, true, true, 6);
            w63.PackStart(hboxComissao, true, true, 6);
            //maximum discount
            this.labelMaxDiscount = new global::Gtk.Label();
            this.labelMaxDiscount.HeightRequest = 23;
            this.labelMaxDiscount.WidthRequest = Width;
            this.labelMaxDiscount.Name = "labelMaxDiscount";
            this.labelMaxDiscount.Xalign = 0f;
            this.labelMaxDiscount.LabelProp = Language.Translate(12280) + " (%):";
            this.entryMaxDiscount = new FormatedEntryWT();
            // Default maximum discount of 100; save also uses 100 when the field is empty.
            entryMaxDiscount.Text = "100";
            Gtk.HBox hboxMaxDiscount = new Gtk.HBox();
            hboxMaxDiscount.PackStart(labelMaxDiscount, false, false, 6);
            hboxMaxDiscount.PackStart(entryMaxDiscount, true, true, 6);
            w63.PackStart(hboxMaxDiscount, true, true, 6);
            //observations
            this.labelObservaçoes = new global::Gtk.Label();
            this.labelObservaçoes.HeightRequest = 23;
            this.labelObservaçoes.WidthRequest = Width;
            this.labelObservaçoes.Name = "labelObservaçoes";
            this.labelObservaçoes.Xalign = 0f;
            this.labelObservaçoes.LabelProp = Language.Translate(20051) + ":";
            this.GtkScrolledWindow1 = new global::Gtk.ScrolledWindow();
            this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
            this.GtkScrolledWindow1.ShadowType = global::Gtk.ShadowType.In;
            // Container child GtkScrolledWindow1.Gtk.Container+ContainerChild
            this.textviewObservacoes = new global::Gtk.TextView();
            this.textviewObservacoes.CanFocus = true;
            this.textviewObservacoes.Name = "textviewObservacoes";
            this.textviewObservacoes.AcceptsTab = false;
            this.GtkScrolledWindow1.Add(this.textviewObservacoes);
            Gtk.HBox hboxObservacoes = new Gtk.HBox();
            hboxObservacoes.PackStart(labelObservaçoes, false, false, 6);
            hboxObservacoes.PackStart(GtkScrolledWindow1, true, true, 6);
            w63.PackStart(hboxObservacoes, true, true, 6);
            //Perfil
            labelProfile = new Gtk.Label();
            labelProfile.HeightRequest = 23;
            labelProfile.WidthRequest = Width;
            labelProfile.Name = "labelProfile";
            labelProfile.Xalign = 0F;
            labelProfile.LabelProp = Language.Translate(38800);
            // Three profile entries. Save casts the active index to UserProfile, and load casts
            // the profile back to an index. The entries must therefore stay in the order of the
            // enum's numeric values, starting at 0.
            cmbProfile = new Gtk.ComboBox(new string[]
            {
                Language.Translate(38797), Language.Translate(38798), Language.Translate(38799)
            });
            cmbProfile.Active = 0;
            Gtk.HBox hboxProfile = new Gtk.HBox();
            hboxProfile.PackStart(labelProfile, false, false, 6);
            hboxProfile.PackStart(cmbProfile, true, true, 6);
            w63.PackStart(hboxProfile, true, true, 6);
            //Is Public relations
            Gtk.Fixed fixed32 = new Gtk.Fixed { WidthRequest = Width };
            chkIsPublicRelations = new Gtk.CheckButton { Xalign = 1f, Label = Language.Translate(39933) };
            var hbo32 = new Gtk.HBox();
            hbo32.PackStart(fixed32, false, false, 6);
            hbo32.PackStart(chkIsPublicRelations, true, true, 6);
            // The public relations check is shown only for the Expenses program. It is still
            // always created, and its Active value is always saved.
            if (SolroMex.XDProgram == XDProg.Expenses)
            {
                w63.PackStart(hbo32, true, true, 6);
            }
            //Takeaway options
            Gtk.Fixed fixed3 = new Gtk.Fixed { WidthRequest = Width };
            this.chkIsDeliveryMan = new Gtk.CheckButton { Xalign = 1f, Label=string.Format(Language.Translate(14059))};
            var hbo3 = new Gtk.HBox();
            hbo3.PackStart(fixed3, false, false, 6);
            hbo3.PackStart(chkIsDeliveryMan, true, true, 6);
            w63.PackStart(hbo3, true, true, 6);
            //Resource
            Gtk.Fixed fixed4 = new Gtk.Fixed { WidthRequest = Width };
            chkIsResource = new Gtk.CheckButton();
            chkIsResource.Name = "chkIsResource";
            chkIsResource.Label = Language.Translate(20439);
            // Show only owned events applies only to a resource: checking the resource box enables
            // it, and unchecking clears and disables it. The handler reads chkShowOnlyOwnedEvents
            // at click time, so it works even though that field is assigned a few lines below.
            chkIsResource.Clicked += (a, b) =>
            {
                if (chkIsResource.Active)
                {
                    chkShowOnlyOwnedEvents.Sensitive = true;
                }
                else
                {
                    chkShowOnlyOwnedEvents.Active = false;
                    chkShowOnlyOwnedEvents.Sensitive = false;
                }
            };
            Gtk.HBox hbo4 = new Gtk.HBox();
            hbo4.PackStart(fixed4, false, false, 6);
            hbo4.PackStart(chkIsResource, false, false, 6);
            w63.PackStart(hbo4, true, true, 6);
            //Show only owned Events
            Gtk.Fixed fixed5 = new Gtk.Fixed { WidthRequest = Width };
            // Its enabled state is also recomputed from chkIsResource in EnableDisableEntrys.
            chkShowOnlyOwnedEvents = new Gtk.CheckButton();
            chkShowOnlyOwnedEvents.Name = "chkShowOnlyOwnedEvents";
            chkShowOnlyOwnedEvents.Label = Language.Translate(37327);
            Gtk.HBox hbo5 = new Gtk.HBox();
            hbo5.PackStart(fixed5, false, false, 6);
            hbo5.PackStart(chkShowOnlyOwnedEvents, false, false, 6);
            w63.PackStart(hbo5, true, true, 6);
            
            //Inactive option
            chkIsInactive = new Gtk.CheckButton { Name = "chkIsInactive"};
            // The inactive flag is copied to user.Inactive in both save paths.
            chkIsInactive.Label = Language.Translate(30975);
            var hboxInactive = new Gtk.HBox();
            hboxInactive.PackStart(new Gtk.Fixed {WidthRequest = Width}, false, false, 6);
            hboxInactive.PackStart(chkIsInactive, false, false, 6);
            w63.PackStart(hboxInactive, true, true, 6);
            
            this.notebook3.AddNewTab(Language.Translate(4315), null, w63);
            this.vbox6.Add(this.notebook3);
            global::Gtk.Box.BoxChild w78 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.notebook3]));
            w78.Position = 1;
            w78.Expand = false;
            w78.Fill = false;
            // Container child vbox6.Gtk.Box+BoxChild
            this.notebook6 = new NotebookXD();
            this.notebook6.Name = "notebook6";
            // Container child notebook6.Gtk.Notebook+NotebookChild
            this.checkRegisterCancel = new global::Gtk.CheckButton();
            // The permission checks start active. CleanEntrys restores the same defaults, except
            // checkNavigate, which it clears.
            this.checkRegisterCancel.WidthRequest = Width;
            this.checkRegisterCancel.CanFocus = true;
            this.checkRegisterCancel.Name = "checkRegisterCancel";
            this.checkRegisterCancel.Label = Language.Translate(4324);
            this.checkRegisterCancel.DrawIndicator = true;
            this.checkRegisterCancel.UseUnderline = true;
            this.checkRegisterCancel.Active = true;
            this.checkRegisterCancel.WidthRequest = 150;
            this.checkRegisterChange = new global::Gtk.CheckButton();
            this.checkRegisterChange.WidthRequest = Width;
            this.checkRegisterChange.CanFocus = true;
            this.checkRegisterChange.Name = "checkRegisterChange";
            this.checkRegisterChange.Label = Language.Translate(4325);
            this.checkRegisterChange.DrawIndicator = true;
            this.checkRegisterChange.UseUnderline = true;
            this.checkRegisterChange.Active = true;
            this.checkRegisterChange.WidthRequest = 150;
            this.checkTransferencias = new global::Gtk.CheckButton();
            this.checkTransferencias.WidthRequest = Width;
            this.checkTransferencias.CanFocus = true;
            this.checkTransferencias.Name = "checkTransferencias";
            this.checkTransferencias.Label = Language.Translate(4326);
            this.checkTransferencias.DrawIndicator = true;
            this.checkTransferencias.UseUnderline = true;
            this.checkTransferencias.Active = true;
            this.checkTransferencias.WidthRequest = 150;
            this.checkAbreGaveta = new global::Gtk.CheckButton();
            this.checkAbreGaveta.WidthRequest = Width;
            this.checkAbreGaveta.CanFocus = true;
            this.checkAbreGaveta.Name = "checkAbreGaveta";
            this.checkAbreGaveta.Label = Language.Translate(4327);
            this.checkAbreGaveta.DrawIndicator = true;
            this.checkAbreGaveta.UseUnderline = true;
            this.checkAbreGaveta.Active = true;
            this.checkAbreGaveta.WidthRequest = 150;
            this.checkNavigate = new global::Gtk.CheckButton();
            this.checkNavigate.WidthRequest = Width;
            this.checkNavigate.CanFocus = true;
            this.checkNavigate.Name = "checkNavigate";
            this.checkNavigate.Label = Language.Translate(5037);
            this.checkNavigate.DrawIndicator = true;
            this.checkNavigate.UseUnderline = true;
            this.checkNavigate.Active = true;
            this.checkNavigate.WidthRequest = 150;
            this.checkDesconto = new global::Gtk.CheckButton();
            this.checkDesconto.CanFocus = true;
            this.checkDesconto.Name = "checkDesconto";
            this.checkDesconto.Label = Language.Translate(4328);
            this.checkDesconto.DrawIndicator = true;
            this.checkDesconto.UseUnderline = true;
            this.checkDesconto.Active = true;
            this.checkConta = new global::Gtk.CheckButton();
            this.checkConta.CanFocus = true;
            this.checkConta.Name = "checkConta";
            this.checkConta.Label = Language.Translate(4329);
            this.checkConta.DrawIndicator = true;
            this.checkConta.UseUnderline = true;
            this.checkConta.Active = true;
            this.checkPartialPayment = new global::Gtk.CheckButton();
            this.checkPartialPayment.CanFocus = true;
            this.checkPartialPayment.Name = "checkPartialPayment";
            this.checkPartialPayment.Label = Language.Translate(4330);
            this.checkPartialPayment.DrawIndicator = true;
            this.checkPartialPayment.UseUnderline = true;
            this.checkPartialPayment.Active = true;
            this.checkManager = new global::Gtk.CheckButton();
            this.checkManager.CanFocus = true;
            this.checkManager.Name = "checkManager";
            this.checkManager.Label = Language.Translate(5042);
            this.checkManager.DrawIndicator = true;
            this.checkManager.UseUnderline = true;
            this.checkManager.Active = true;
            this.checkSupervisor = new global::Gtk.CheckButton();
            this.checkSupervisor.CanFocus = true;
            this.checkSupervisor.Name = "checkSupervisor";
            this.checkSupervisor.Label = Language.Translate(4331);
            this.checkSupervisor.DrawIndicator = true;
            this.checkSupervisor.UseUnderline = true;
            this.checkSupervisor.Active = true;
            // A combo is always created here so that EnableDisableEntrys, CleanEntrys,
            // RefreshComboGroups and save can use it. The permission groups branch replaces it
            // with a new combo that is actually packed.
            this.comboUserGroup = Gtk.ComboBox.NewText();
            global::Gtk.VBox w64 = new global::Gtk.VBox();
            // With permission groups on, only the supervisor check, the group combo and the group
            // button are shown. The other permission checks are still created, keep their defaults
            // or loaded values, and save still copies them into the record.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups)
            {
                w64.PackStart(checkSupervisor, false, false, 6);
                
                Gtk.Label labelUserGroup = new global::Gtk.Label(Language.Translate(36746));
                labelUserGroup.WidthRequest = Width;
                labelUserGroup.Xalign = 0;
                comboUserGroup = Gtk.ComboBox.NewText();
                
                buttonUserGroupConfig = new XDctrButtonWT(ButtonType.ButtonSave);
                buttonUserGroupConfig.Text = Language.Translate(40530);
                buttonUserGroupConfig.HeightRequest = 45;
                buttonUserGroupConfig.WidthRequest = Width;
                // Opens the group editor for the selected group, or with null when none is
                // selected. When the editor is destroyed, the group list is reloaded and the
                // loaded user's group is reselected, so new or renamed groups appear without
                // reopening this window.
                buttonUserGroupConfig.Clicked += delegate
                {
                    UserGroupBE group = null;
                    if (comboUserGroup.Active >= 0)
                        group = _userGroupList[comboUserGroup.Active];
                    UserGroupUI dialog = new UserGroupUI(this, group) {Modal = true};
                    dialog.Destroyed += (e, args) =>
                    {
                        this.RefreshComboGroups();
                    };
                    dialog.ShowAll();
                };
                
                var hboxUserGroup = new Gtk.HBox();
                hboxUserGroup.PackStart(labelUserGroup, false, false, 6);
                hboxUserGroup.PackStart(comboUserGroup, true, true, 6);
                w64.PackStart(hboxUserGroup, false, false, 6);

                var hboxUserGroupConfig = new Gtk.HBox();
                hboxUserGroupConfig.PackStart(new Gtk.Fixed {WidthRequest = Width}, false, false, 6);
                hboxUserGroupConfig.PackStart(buttonUserGroupConfig, true, true, 6);
                w64.PackStart(hboxUserGroupConfig, false, false, 6);
            }
            else
            {
                // Without permission groups, the ten permission checks are laid out in five rows
                // of two.
                Gtk.HBox hbox1 = new Gtk.HBox();
                hbox1.PackStart(checkRegisterCancel, false, false, 6);
                hbox1.PackStart(checkDesconto, false, false, 6);
                w64.PackStart(hbox1, false, false, 6);
                
                Gtk.HBox hbox2 = new Gtk.HBox();
                hbox2.PackStart(checkRegisterChange, false, false, 6);
                hbox2.PackStart(checkConta, false, false, 6);
                w64.PackStart(hbox2, false, false, 6);
                
                Gtk.HBox hbox3 = new Gtk.HBox();
                hbox3.PackStart(checkTransferencias, false, false, 6);
                hbox3.PackStart(checkPartialPayment, false, false, 6);
                w64.PackStart(hbox3, false, false, 6);
                
                Gtk.HBox hbox4 = new Gtk.HBox();
                hbox4.PackStart(checkAbreGaveta, false, false, 6);
                hbox4.PackStart(checkManager, false, false, 6);
                w64.PackStart(hbox4, false, false, 6);
                
                Gtk.HBox hbox5 = new Gtk.HBox();
                hbox5.PackStart(checkNavigate, false, false, 6);
                hbox5.PackStart(checkSupervisor, false, false, 6);
                w64.PackStart(hbox5, false, false, 6);
            }


            // Container child vbox6.Gtk.Box+BoxChild
            this.notebook6.AddNewTab(Language.Translate(4322), null, w64);
            this.vbox6.Add(this.notebook6);
            global::Gtk.Box.BoxChild w78b = ((global::Gtk.Box.BoxChild)(this.vbox6[this.notebook6]));
            w78b.Position = 2;
            w78b.Expand = false;
            w78b.Fill = false;
            this.hbox3.Add(this.vbox6);
            global::Gtk.Box.BoxChild w80 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.vbox6]));
            w80.Position = 1;
            w80.Expand = false;
            w80.Fill = false;
            this.vbox3.Add(this.hbox3);
            global::Gtk.Box.BoxChild w81 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
            w81.Position = 0;
            w81.Expand = false;
            w81.Fill = false;
            // w2 is reused here as the column that holds the login tab and the internal
            // consumption tab.
            w2 = new global::Gtk.VBox();
            this.notebook5 = new NotebookXD();
            this.notebook5.Name = "notebook5";
            // Container child notebook5.Gtk.Notebook+NotebookChild
            this.vbox12 = new global::Gtk.VBox();
            this.vbox12.Name = "vbox12";
            this.vbox12.BorderWidth = ((uint)(6));
            this.vbox12.Spacing = 6;
            // Container child vbox12.Gtk.Box+BoxChild
            this.hbox8 = new global::Gtk.HBox();
            // Active by default. CleanEntrys restores true, and both save paths copy the value.
            cbStartupPasswordRequest = new global::Gtk.CheckButton(Language.Translate(20126));
            cbStartupPasswordRequest.Active = true;
            this.hbox8.PackStart(cbStartupPasswordRequest, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            this.hbox8 = new global::Gtk.HBox();
            // Inactive by default; OnIDTextInsert sets it from user.FixedUser.
            cbFixUsers = new global::Gtk.CheckButton(Language.Translate(20512));
            cbFixUsers.Active = false;
            this.hbox8.PackStart(cbFixUsers, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            this.hbox8 = new global::Gtk.HBox();
            this.labelPassword = new global::Gtk.Label();
            this.labelPassword.HeightRequest = 23;
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Xalign = 0f;
            this.labelPassword.LabelProp = Language.Translate(20437) + ":";
            this.hbox8.PackStart(this.labelPassword, true, true, 1);
            // The password entry is masked and, after a load, holds the stored password value.
            // Save rehashes only when the text differs from user.Password, so an untouched field
            // keeps the stored password.
            this.entryPassword = new global::Gtk.Entry();
            this.entryPassword.HeightRequest = 23;
            this.entryPassword.CanFocus = true;
            this.entryPassword.Name = "entryPassword";
            this.entryPassword.IsEditable = true;
            this.entryPassword.Visibility = false;
            this.entryPassword.InvisibleChar = '●';
            // Empties the password entry. What an empty entry means is decided at save: it is
            // refused when UserPasswordRequired is set, and otherwise stored as an empty password.
            btResetPassword = new XDctrButtonWT(ButtonType.ButtonRemove);
            if (File.Exists(Constant.PathImageControls + "delete.png"))
            {
                btResetPassword.Image = new global::Gdk.Pixbuf(Constant.PathImageControls + "delete.png", 23, 23);
            }
            btResetPassword.Text = string.Empty;
            btResetPassword.SetSizeRequest(25, 25);
            btResetPassword.Clicked += delegate(XDctrButtonWT sender)
            {
                entryPassword.Text = string.Empty;
            };
            this.hbox8.PackStart(btResetPassword, false, false, 1);
            this.hbox8.PackStart(this.entryPassword, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            // Container child vbox12.Gtk.Box+BoxChild
            this.hbox8 = new global::Gtk.HBox();
            this.lbX64 = new global::Gtk.Label();
            this.lbX64.LabelProp = Language.Translate(20437) + " X64:";
            this.lbX64.HeightRequest = 23;
            this.lbX64.Xalign = 0;
            // Integer-only entry of at most 6 characters. Its text is saved as is, without
            // hashing.
            this.entryX64Password = new EntryXD();
            this.entryX64Password.HeightRequest = 23;
            this.entryX64Password.HasFrame = true;
            this.entryX64Password.Format = EntryXD.FormatType.Integer;
            this.entryX64Password.Xalign = 0;
            this.entryX64Password.MaxLength = 6;
            this.hbox8.PackStart(this.lbX64, true, true, 1);
            this.hbox8.PackStart(this.entryX64Password, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            this.hbox8 = new global::Gtk.HBox();
            this.label4 = new global::Gtk.Label();
            this.label4.HeightRequest = 23;
            this.label4.Name = "label4";
            this.label4.Xalign = 0f;
            this.label4.LabelProp = Language.Translate(31251) + ":";
            this.hbox8.PackStart(this.label4, true, true, 1);
            // Read-only displays of LastLogin and Logins. OnIDTextInsert fills them, and they are
            // never saved.
            this.entryLastLogin = new global::Gtk.Entry();
            this.entryLastLogin.CanFocus = true;
            this.entryLastLogin.Name = "entryLastLogin";
            this.entryLastLogin.IsEditable = false;
            this.entryLastLogin.InvisibleChar = '?';
            this.entryLastLogin.Xalign = 1f;
            this.hbox8.PackStart(this.entryLastLogin, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            // Container child vbox12.Gtk.Box+BoxChild
            this.hbox8 = new global::Gtk.HBox();
            this.label5 = new global::Gtk.Label();
            this.label5.HeightRequest = 23;
            this.label5.Name = "label5";
            this.label5.Xalign = 0f;
            this.label5.LabelProp = Language.Translate(4341) + ":";
            this.hbox8.PackStart(this.label5, true, true, 1);
            this.entryNLogins = new global::Gtk.Entry();
            this.entryNLogins.CanFocus = true;
            this.entryNLogins.Name = "entryNLogins";
            this.entryNLogins.IsEditable = false;
            this.entryNLogins.InvisibleChar = '?';
            this.entryNLogins.Xalign = 1f;
            this.hbox8.PackStart(this.entryNLogins, false, false, 1);
            this.vbox12.PackStart(this.hbox8, false, true, 0);
            this.notebook5.AddNewTab(Language.Translate(4339), null, this.vbox12);
            w2.Add(this.notebook5);
            global::Gtk.Box.BoxChild w94 = ((global::Gtk.Box.BoxChild)(w2[this.notebook5]));
            w94.Position = 0;
            w94.Expand = false;
            w94.Fill = false;
            // Internal consumption section: a check that links the user to a customer account, and
            // the key of that account.
            this.notebookInternalConsumption = new NotebookXD();
            this.notebookInternalConsumption.Name = "notebookInternalConsumption";
            global::Gtk.VBox vboxIc = new global::Gtk.VBox();
            vboxIc.Name = "vboxIC";
            vboxIc.Spacing = 6;
            vboxIc.BorderWidth = ((uint)(6));
            this.chkInternalConsumption = new global::Gtk.CheckButton(Language.Translate(14432));
            // Toggled fires whenever Active changes, including when OnIDTextInsert sets it from a
            // loaded record. Loading a user with internal consumption can therefore run the whole
            // lookup and creation logic of OnChkInternalConsumptionToggled.
            this.chkInternalConsumption.Toggled += OnChkInternalConsumptionToggled;
            vboxIc.Add(this.chkInternalConsumption);
            Gtk.HBox hboxIc = new global::Gtk.HBox();
            hboxIc.Name = "hboxIC";
            this.labelInternalConsumption = new global::Gtk.Label(Language.Translate(14433) + ":");
            this.labelInternalConsumption.WidthRequest = Width;
            this.labelInternalConsumption.Xalign = 0;
            hboxIc.PackStart(labelInternalConsumption, false, false, 1);
            // Customer key of the linked account; save stores it trimmed and in upper case.
            this.txtICCustomerKeyId = new FormatedEntryWT();
            this.txtICCustomerKeyId.Name = "txtICCustomerKeyId";
            hboxIc.PackStart(txtICCustomerKeyId, false, false, 1);
            vboxIc.PackStart(hboxIc, false, false, 0);
            this.notebookInternalConsumption.AddNewTab(Language.Translate(14430), null, vboxIc);
            w2.PackStart(notebookInternalConsumption, false, false, 0);
            this.hbox3.Add(w2);
            global::Gtk.Box.BoxChild sw3 = ((global::Gtk.Box.BoxChild)(this.hbox3[w2]));
            sw3.Position = 2;
            sw3.Expand = false;
            sw3.Fill = false;
            this.notebook1.AddNewTab(Language.Translate(4298), null, this.vbox3);
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.vbox13 = new global::Gtk.VBox();
            this.vbox13.Name = "vbox13";
            this.vbox13.Spacing = 6;
            // Container child vbox13.Gtk.Box+BoxChild
            this.notebook8 = new NotebookXD();
            this.notebook8.Name = "notebook8";
            // Container child notebook8.Gtk.Notebook+NotebookChild
            this.hbox9 = new global::Gtk.HBox();
            this.hbox9.Name = "hbox9";
            this.hbox9.Spacing = 6;
            this.hbox9.BorderWidth = ((uint)(6));
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox14 = new global::Gtk.VBox();
            this.vbox14.Name = "vbox14";
            this.vbox14.Spacing = 6;
            // Container child vbox14.Gtk.Box+BoxChild
            this.fixed2 = new global::Gtk.Fixed();
            // Empty spacer the height of the column headers, so the Subtotals and Totals labels
            // line up with the rows of combos beside them.
            this.fixed2.HeightRequest = 25;
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;
            this.vbox14.Add(this.fixed2);
            global::Gtk.Box.BoxChild w96 = ((global::Gtk.Box.BoxChild)(this.vbox14[this.fixed2]));
            w96.Position = 0;
            w96.Expand = false;
            w96.Fill = false;
            // Container child vbox14.Gtk.Box+BoxChild
            this.labelSubtotals = new global::Gtk.Label();
            this.labelSubtotals.HeightRequest = 25;
            this.labelSubtotals.Name = "labelSubtotals";
            this.labelSubtotals.Xalign = 0f;
            this.labelSubtotals.LabelProp = Language.Translate(4005); //"Subtotais";
            this.vbox14.Add(this.labelSubtotals);
            global::Gtk.Box.BoxChild w97 = ((global::Gtk.Box.BoxChild)(this.vbox14[this.labelSubtotals]));
            w97.Position = 1;
            w97.Expand = false;
            w97.Fill = false;
            // Container child vbox14.Gtk.Box+BoxChild
            this.labelTotals = new global::Gtk.Label();
            this.labelTotals.HeightRequest = 25;
            this.labelTotals.Name = "labelTotals";
            this.labelTotals.Xalign = 0f;
            this.labelTotals.LabelProp = Language.Translate(4090); //"Totais";
            this.vbox14.Add(this.labelTotals);
            global::Gtk.Box.BoxChild w98 = ((global::Gtk.Box.BoxChild)(this.vbox14[this.labelTotals]));
            w98.Position = 2;
            w98.Expand = false;
            w98.Fill = false;
            this.hbox9.Add(this.vbox14);
            global::Gtk.Box.BoxChild w99 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox14]));
            w99.Position = 0;
            w99.Expand = false;
            w99.Fill = false;
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox18 = new global::Gtk.VBox();
            this.vbox18.Name = "vbox18";
            this.vbox18.Spacing = 6;
            // Container child vbox18.Gtk.Box+BoxChild
            this.labelTerminal = new global::Gtk.Label();
            this.labelTerminal.HeightRequest = 25;
            this.labelTerminal.Name = "labelTerminal";
            this.labelTerminal.LabelProp = Language.Translate(4333); //"Terminal";
            this.vbox18.Add(this.labelTerminal);
            global::Gtk.Box.BoxChild w106 = ((global::Gtk.Box.BoxChild)(this.vbox18[this.labelTerminal]));
            w106.Position = 0;
            w106.Expand = false;
            w106.Fill = false;
            // Container child vbox18.Gtk.Box+BoxChild
            this.entrySubTotalTerminal = new XDctrNumbersWT();
            // Terminal number of the subtotal slot. After the record is saved, 0 is refused when a
            // driver is chosen.
            this.entrySubTotalTerminal.WidthRequest = 50;
            this.vbox18.Add(this.entrySubTotalTerminal);
            global::Gtk.Box.BoxChild w107 = ((global::Gtk.Box.BoxChild)(this.vbox18[this.entrySubTotalTerminal]));
            w107.Position = 1;
            w107.Expand = false;
            w107.Fill = false;
            // Container child vbox18.Gtk.Box+BoxChild
            this.entryTotalTerminal = new XDctrNumbersWT();
            this.entryTotalTerminal.WidthRequest = 50;
            this.vbox18.Add(this.entryTotalTerminal);
            global::Gtk.Box.BoxChild w108 = ((global::Gtk.Box.BoxChild)(this.vbox18[this.entryTotalTerminal]));
            w108.Position = 2;
            w108.Expand = false;
            w108.Fill = false;
            this.hbox9.Add(this.vbox18);
            global::Gtk.Box.BoxChild w109 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox18]));
            w109.Position = 1;
            w109.Expand = false;
            w109.Fill = false;
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox15 = new global::Gtk.VBox();
            this.vbox15.Name = "vbox15";
            this.vbox15.Spacing = 6;
            // Container child vbox15.Gtk.Box+BoxChild
            this.labelDriver = new global::Gtk.Label();
            this.labelDriver.HeightRequest = 25;
            this.labelDriver.Name = "labelDriver";
            this.labelDriver.LabelProp = Language.Translate(4334); //"Driver";
            this.vbox15.Add(this.labelDriver);
            global::Gtk.Box.BoxChild w110 = ((global::Gtk.Box.BoxChild)(this.vbox15[this.labelDriver]));
            w110.Position = 0;
            w110.Expand = false;
            w110.Fill = false;
            // Container child vbox15.Gtk.Box+BoxChild
            this.cmbSubTotalDriver = Gtk.ComboBox.NewText();
            // The driver combos list GlobalVars.KitchenPrintersDriversList in order. Save and
            // InsertUserPrinter treat index 0 as no printer.
            this.cmbSubTotalDriver.WidthRequest = 100;
            this.cmbSubTotalDriver.HeightRequest = 25;
            this.cmbSubTotalDriver.Name = "cmbSubTotalDriver";
            this.vbox15.Add(this.cmbSubTotalDriver);
            global::Gtk.Box.BoxChild w111 = ((global::Gtk.Box.BoxChild)(this.vbox15[this.cmbSubTotalDriver]));
            w111.Position = 1;
            w111.Expand = false;
            w111.Fill = false;
            // Container child vbox15.Gtk.Box+BoxChild
            this.cmbTotalDriver = Gtk.ComboBox.NewText();
            this.cmbTotalDriver.HeightRequest = 25;
            this.cmbTotalDriver.Name = "cmbTotalDriver";
            this.vbox15.Add(this.cmbTotalDriver);
            global::Gtk.Box.BoxChild w112 = ((global::Gtk.Box.BoxChild)(this.vbox15[this.cmbTotalDriver]));
            w112.Position = 2;
            w112.Expand = false;
            w112.Fill = false;
            this.hbox9.Add(this.vbox15);
            global::Gtk.Box.BoxChild w113 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox15]));
            w113.Position = 2;
            w113.Expand = false;
            w113.Fill = false;
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox16 = new global::Gtk.VBox();
            this.vbox16.Name = "vbox16";
            this.vbox16.Spacing = 6;
            // Container child vbox16.Gtk.Box+BoxChild
            this.labelPort = new global::Gtk.Label();
            this.labelPort.HeightRequest = 25;
            this.labelPort.Name = "labelPort";
            this.labelPort.LabelProp = Language.Translate(4335); //"Porta";
            this.vbox16.Add(this.labelPort);
            global::Gtk.Box.BoxChild w114 = ((global::Gtk.Box.BoxChild)(this.vbox16[this.labelPort]));
            w114.Position = 0;
            w114.Expand = false;
            w114.Fill = false;
            // Container child vbox16.Gtk.Box+BoxChild
            this.cmbSubTotalPort = Gtk.ComboBoxEntry.NewText();
            // A ComboBoxEntry, so a port that is not in the list can be typed. InsertUserPrinter
            // stores ActiveText, which is the typed text.
            this.cmbSubTotalPort.WidthRequest = 100;
            this.cmbSubTotalPort.Name = "cmbSubTotalPort";
            this.vbox16.Add(this.cmbSubTotalPort);
            global::Gtk.Box.BoxChild w115 = ((global::Gtk.Box.BoxChild)(this.vbox16[this.cmbSubTotalPort]));
            w115.Position = 1;
            w115.Expand = false;
            w115.Fill = false;
            // Container child vbox16.Gtk.Box+BoxChild
            this.cmbTotalPort = Gtk.ComboBoxEntry.NewText();
            this.cmbTotalPort.WidthRequest = 100;
            this.cmbTotalPort.Name = "cmbTotalPort";
            this.vbox16.Add(this.cmbTotalPort);
            global::Gtk.Box.BoxChild w116 = ((global::Gtk.Box.BoxChild)(this.vbox16[this.cmbTotalPort]));
            w116.Position = 2;
            w116.Expand = false;
            w116.Fill = false;
            this.hbox9.Add(this.vbox16);
            global::Gtk.Box.BoxChild w117 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox16]));
            w117.Position = 3;
            w117.Expand = false;
            w117.Fill = false;
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox17 = new global::Gtk.VBox();
            this.vbox17.Name = "vbox17";
            this.vbox17.Spacing = 6;
            // Container child vbox17.Gtk.Box+BoxChild
            this.labelReport = new global::Gtk.Label();
            this.labelReport.HeightRequest = 25;
            this.labelReport.Name = "labelReport";
            this.labelReport.LabelProp = Language.Translate(4336); //"Reporte";
            this.vbox17.Add(this.labelReport);
            global::Gtk.Box.BoxChild w118 = ((global::Gtk.Box.BoxChild)(this.vbox17[this.labelReport]));
            w118.Position = 0;
            w118.Expand = false;
            w118.Fill = false;
            // Container child vbox17.Gtk.Box+BoxChild
            this.txtSubTotalMap = new global::Gtk.Entry();
            this.txtSubTotalMap.WidthRequest = 100;
            this.txtSubTotalMap.HeightRequest = 25;
            this.txtSubTotalMap.CanFocus = true;
            this.txtSubTotalMap.Name = "txtSubTotalMap";
            // Default map name for the subtotal slot. CleanEntrys restores it, and it is also used
            // when a loaded printer has no map.
            this.txtSubTotalMap.Text = Constant.DOKSubtotal; //"Documento de Casa";
            this.txtSubTotalMap.IsEditable = true;
            this.txtSubTotalMap.InvisibleChar = '?';
            this.vbox17.Add(this.txtSubTotalMap);
            global::Gtk.Box.BoxChild w119 = ((global::Gtk.Box.BoxChild)(this.vbox17[this.txtSubTotalMap]));
            w119.Position = 1;
            w119.Expand = false;
            w119.Fill = false;
            // Container child vbox17.Gtk.Box+BoxChild
            this.txtTotalMap = new global::Gtk.Entry();
            this.txtTotalMap.WidthRequest = 100;
            this.txtTotalMap.HeightRequest = 25;
            this.txtTotalMap.CanFocus = true;
            this.txtTotalMap.Name = "txtTotalMap";
            this.txtTotalMap.Text = Constant.DOKInvoice; //"Documento de Venda";
            this.txtTotalMap.IsEditable = true;
            this.txtTotalMap.InvisibleChar = '?';
            this.vbox17.Add(this.txtTotalMap);
            global::Gtk.Box.BoxChild w120 = ((global::Gtk.Box.BoxChild)(this.vbox17[this.txtTotalMap]));
            w120.Position = 2;
            w120.Expand = false;
            w120.Fill = false;
            this.hbox9.Add(this.vbox17);
            global::Gtk.Box.BoxChild w121 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox17]));
            w121.Position = 4;
            w121.Expand = false;
            w121.Fill = false;
            // Container child hbox9.Gtk.Box+BoxChild
            this.vbox20 = new global::Gtk.VBox();
            this.vbox20.Name = "vbox20";
            this.vbox20.Spacing = 6;
            // Container child vbox20.Gtk.Box+BoxChild
            this.labelNumCopies = new global::Gtk.Label();
            this.labelNumCopies.HeightRequest = 25;
            this.labelNumCopies.Name = "labelNumCopies";
            this.labelNumCopies.LabelProp = Language.Translate(4337); //"Qtd";
            this.vbox20.Add(this.labelNumCopies);
            global::Gtk.Box.BoxChild w122 = ((global::Gtk.Box.BoxChild)(this.vbox20[this.labelNumCopies]));
            w122.Position = 0;
            w122.Expand = false;
            w122.Fill = false;
            // Container child vbox20.Gtk.Box+BoxChild
            this.txtSubTotalPrintCopies = new XDctrNumbersWT();
            // Copy counts start at 1, set by FillDevices and CleanEntrys. InsertUserPrinter turns
            // 0 or unparsable text into 1.
            this.txtSubTotalPrintCopies.WidthRequest = 50;
            this.vbox20.Add(this.txtSubTotalPrintCopies);
            global::Gtk.Box.BoxChild w123 = ((global::Gtk.Box.BoxChild)(this.vbox20[this.txtSubTotalPrintCopies]));
            w123.Position = 1;
            w123.Expand = false;
            w123.Fill = false;
            // Container child vbox20.Gtk.Box+BoxChild
            this.txtTotalPrintCopies = new XDctrNumbersWT();
            this.txtTotalPrintCopies.WidthRequest = 50;
            this.vbox20.Add(this.txtTotalPrintCopies);
            global::Gtk.Box.BoxChild w124 = ((global::Gtk.Box.BoxChild)(this.vbox20[this.txtTotalPrintCopies]));
            w124.Position = 2;
            w124.Expand = false;
            w124.Fill = false;
            this.hbox9.Add(this.vbox20);
            global::Gtk.Box.BoxChild w125 = ((global::Gtk.Box.BoxChild)(this.hbox9[this.vbox20]));
            w125.Position = 5;
            w125.Expand = false;
            w125.Fill = false;
            this.notebook8.AddNewTab(Language.Translate(4332), null, this.hbox9);
            this.vbox13.Add(this.notebook8);
            global::Gtk.Box.BoxChild w127 = ((global::Gtk.Box.BoxChild)(this.vbox13[this.notebook8]));
            w127.Position = 0;
            w127.Expand = false;
            w127.Fill = false;
            // Container child vbox13.Gtk.Box+BoxChild
            this.hseparator1 = new global::Gtk.HSeparator();
            this.hseparator1.Name = "hseparator1";
            this.vbox13.Add(this.hseparator1);
            global::Gtk.Box.BoxChild w128 = ((global::Gtk.Box.BoxChild)(this.vbox13[this.hseparator1]));
            w128.Position = 1;
            w128.Expand = false;
            w128.Fill = false;
            // Container child vbox13.Gtk.Box+BoxChild
            this.notebook7 = new NotebookXD();
            this.notebook7.Name = "notebook7";
            // Container child notebook7.Gtk.Notebook+NotebookChild
            this.table2 = new global::Gtk.Table(((uint)(5)), ((uint)(4)), false);
            this.table2.Name = "table2";
            this.table2.RowSpacing = ((uint)(6));
            this.table2.ColumnSpacing = ((uint)(6));
            this.table2.BorderWidth = ((uint)(6));
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton1 = new global::Gtk.CheckButton();
            // Each label is the same translated text followed by the button's number, so unnamed
            // printers stay distinguishable.
            this.checkbutton1.CanFocus = true;
            this.checkbutton1.Name = "checkbutton1";
            this.checkbutton1.Label = String.Format(Language.Translate(4238) + " 1");
            this.checkbutton1.DrawIndicator = true;
            this.checkbutton1.UseUnderline = true;
            this.table2.Add(this.checkbutton1);
            global::Gtk.Table.TableChild w129 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton1]));
            w129.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton10 = new global::Gtk.CheckButton();
            this.checkbutton10.CanFocus = true;
            this.checkbutton10.Name = "checkbutton10";
            this.checkbutton10.Label = String.Format(Language.Translate(4238) + " 10");
            this.checkbutton10.DrawIndicator = true;
            this.checkbutton10.UseUnderline = true;
            this.table2.Add(this.checkbutton10);
            global::Gtk.Table.TableChild w130 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton10]));
            w130.TopAttach = ((uint)(4));
            w130.BottomAttach = ((uint)(5));
            w130.LeftAttach = ((uint)(1));
            w130.RightAttach = ((uint)(2));
            w130.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton11 = new global::Gtk.CheckButton();
            this.checkbutton11.CanFocus = true;
            this.checkbutton11.Name = "checkbutton11";
            this.checkbutton11.Label = String.Format(Language.Translate(4238) + " 11");
            this.checkbutton11.DrawIndicator = true;
            this.checkbutton11.UseUnderline = true;
            this.table2.Add(this.checkbutton11);
            global::Gtk.Table.TableChild w131 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton11]));
            w131.LeftAttach = ((uint)(2));
            w131.RightAttach = ((uint)(3));
            w131.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton12 = new global::Gtk.CheckButton();
            this.checkbutton12.CanFocus = true;
            this.checkbutton12.Name = "checkbutton12";
            this.checkbutton12.Label = String.Format(Language.Translate(4238) + " 12");
            this.checkbutton12.DrawIndicator = true;
            this.checkbutton12.UseUnderline = true;
            this.table2.Add(this.checkbutton12);
            global::Gtk.Table.TableChild w132 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton12]));
            w132.TopAttach = ((uint)(1));
            w132.BottomAttach = ((uint)(2));
            w132.LeftAttach = ((uint)(2));
            w132.RightAttach = ((uint)(3));
            w132.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton13 = new global::Gtk.CheckButton();
            this.checkbutton13.CanFocus = true;
            this.checkbutton13.Name = "checkbutton13";
            this.checkbutton13.Label = String.Format(Language.Translate(4238) + " 13");
            this.checkbutton13.DrawIndicator = true;
            this.checkbutton13.UseUnderline = true;
            this.table2.Add(this.checkbutton13);
            global::Gtk.Table.TableChild w133 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton13]));
            w133.TopAttach = ((uint)(2));
            w133.BottomAttach = ((uint)(3));
            w133.LeftAttach = ((uint)(2));
            w133.RightAttach = ((uint)(3));
            w133.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton14 = new global::Gtk.CheckButton();
            this.checkbutton14.CanFocus = true;
            this.checkbutton14.Name = "checkbutton14";
            this.checkbutton14.Label = String.Format(Language.Translate(4238) + " 14");
            this.checkbutton14.DrawIndicator = true;
            this.checkbutton14.UseUnderline = true;
            this.table2.Add(this.checkbutton14);
            global::Gtk.Table.TableChild w134 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton14]));
            w134.TopAttach = ((uint)(3));
            w134.BottomAttach = ((uint)(4));
            w134.LeftAttach = ((uint)(2));
            w134.RightAttach = ((uint)(3));
            w134.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton15 = new global::Gtk.CheckButton();
            this.checkbutton15.CanFocus = true;
            this.checkbutton15.Name = "checkbutton15";
            this.checkbutton15.Label = String.Format(Language.Translate(4238) + " 15");
            this.checkbutton15.DrawIndicator = true;
            this.checkbutton15.UseUnderline = true;
            this.table2.Add(this.checkbutton15);
            global::Gtk.Table.TableChild w135 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton15]));
            w135.TopAttach = ((uint)(4));
            w135.BottomAttach = ((uint)(5));
            w135.LeftAttach = ((uint)(2));
            w135.RightAttach = ((uint)(3));
            w135.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton16 = new global::Gtk.CheckButton();
            this.checkbutton16.CanFocus = true;
            this.checkbutton16.Name = "checkbutton16";
            this.checkbutton16.Label = String.Format(Language.Translate(4238) + " 16");
            this.checkbutton16.DrawIndicator = true;
            this.checkbutton16.UseUnderline = true;
            this.table2.Add(this.checkbutton16);
            global::Gtk.Table.TableChild w136 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton16]));
            w136.LeftAttach = ((uint)(3));
            w136.RightAttach = ((uint)(4));
            w136.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton17 = new global::Gtk.CheckButton();
            this.checkbutton17.CanFocus = true;
            this.checkbutton17.Name = "checkbutton17";
            this.checkbutton17.Label = String.Format(Language.Translate(4238) + " 17");
            this.checkbutton17.DrawIndicator = true;
            this.checkbutton17.UseUnderline = true;
            this.table2.Add(this.checkbutton17);
            global::Gtk.Table.TableChild w137 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton17]));
            w137.TopAttach = ((uint)(1));
            w137.BottomAttach = ((uint)(2));
            w137.LeftAttach = ((uint)(3));
            w137.RightAttach = ((uint)(4));
            w137.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton18 = new global::Gtk.CheckButton();
            this.checkbutton18.CanFocus = true;
            this.checkbutton18.Name = "checkbutton18";
            this.checkbutton18.Label = String.Format(Language.Translate(4238) + " 18");
            this.checkbutton18.DrawIndicator = true;
            this.checkbutton18.UseUnderline = true;
            this.table2.Add(this.checkbutton18);
            global::Gtk.Table.TableChild w138 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton18]));
            w138.TopAttach = ((uint)(2));
            w138.BottomAttach = ((uint)(3));
            w138.LeftAttach = ((uint)(3));
            w138.RightAttach = ((uint)(4));
            w138.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton19 = new global::Gtk.CheckButton();
            this.checkbutton19.CanFocus = true;
            this.checkbutton19.Name = "checkbutton19";
            this.checkbutton19.Label = String.Format(Language.Translate(4238) + " 19");
            this.checkbutton19.DrawIndicator = true;
            this.checkbutton19.UseUnderline = true;
            this.table2.Add(this.checkbutton19);
            global::Gtk.Table.TableChild w139 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton19]));
            w139.TopAttach = ((uint)(3));
            w139.BottomAttach = ((uint)(4));
            w139.LeftAttach = ((uint)(3));
            w139.RightAttach = ((uint)(4));
            w139.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton2 = new global::Gtk.CheckButton();
            this.checkbutton2.CanFocus = true;
            this.checkbutton2.Name = "checkbutton2";
            this.checkbutton2.Label = String.Format(Language.Translate(4238) + " 2");
            this.checkbutton2.DrawIndicator = true;
            this.checkbutton2.UseUnderline = true;
            this.table2.Add(this.checkbutton2);
            global::Gtk.Table.TableChild w140 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton2]));
            w140.TopAttach = ((uint)(1));
            w140.BottomAttach = ((uint)(2));
            w140.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton20 = new global::Gtk.CheckButton();
            this.checkbutton20.CanFocus = true;
            this.checkbutton20.Name = "checkbutton20";
            this.checkbutton20.Label = String.Format(Language.Translate(4238) + " 20");
            this.checkbutton20.DrawIndicator = true;
            this.checkbutton20.UseUnderline = true;
            this.table2.Add(this.checkbutton20);
            global::Gtk.Table.TableChild w141 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton20]));
            w141.TopAttach = ((uint)(4));
            w141.BottomAttach = ((uint)(5));
            w141.LeftAttach = ((uint)(3));
            w141.RightAttach = ((uint)(4));
            w141.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton3 = new global::Gtk.CheckButton();
            this.checkbutton3.CanFocus = true;
            this.checkbutton3.Name = "checkbutton3";
            this.checkbutton3.Label = String.Format(Language.Translate(4238) + " 3");
            this.checkbutton3.DrawIndicator = true;
            this.checkbutton3.UseUnderline = true;
            this.table2.Add(this.checkbutton3);
            global::Gtk.Table.TableChild w142 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton3]));
            w142.TopAttach = ((uint)(2));
            w142.BottomAttach = ((uint)(3));
            w142.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton4 = new global::Gtk.CheckButton();
            this.checkbutton4.CanFocus = true;
            this.checkbutton4.Name = "checkbutton4";
            this.checkbutton4.Label = String.Format(Language.Translate(4238) + " 4");
            this.checkbutton4.DrawIndicator = true;
            this.checkbutton4.UseUnderline = true;
            this.table2.Add(this.checkbutton4);
            global::Gtk.Table.TableChild w143 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton4]));
            w143.TopAttach = ((uint)(3));
            w143.BottomAttach = ((uint)(4));
            w143.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton5 = new global::Gtk.CheckButton();
            this.checkbutton5.CanFocus = true;
            this.checkbutton5.Name = "checkbutton5";
            this.checkbutton5.Label = String.Format(Language.Translate(4238) + " 5");
            this.checkbutton5.DrawIndicator = true;
            this.checkbutton5.UseUnderline = true;
            this.table2.Add(this.checkbutton5);
            global::Gtk.Table.TableChild w144 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton5]));
            w144.TopAttach = ((uint)(4));
            w144.BottomAttach = ((uint)(5));
            w144.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton6 = new global::Gtk.CheckButton();
            this.checkbutton6.CanFocus = true;
            this.checkbutton6.Name = "checkbutton6";
            this.checkbutton6.Label = String.Format(Language.Translate(4238) + " 6");
            this.checkbutton6.DrawIndicator = true;
            this.checkbutton6.UseUnderline = true;
            this.table2.Add(this.checkbutton6);
            global::Gtk.Table.TableChild w145 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton6]));
            w145.LeftAttach = ((uint)(1));
            w145.RightAttach = ((uint)(2));
            w145.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton7 = new global::Gtk.CheckButton();
            this.checkbutton7.CanFocus = true;
            this.checkbutton7.Name = "checkbutton7";
            this.checkbutton7.Label = String.Format(Language.Translate(4238) + " 7");
            this.checkbutton7.DrawIndicator = true;
            this.checkbutton7.UseUnderline = true;
            this.table2.Add(this.checkbutton7);
            global::Gtk.Table.TableChild w146 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton7]));
            w146.TopAttach = ((uint)(1));
            w146.BottomAttach = ((uint)(2));
            w146.LeftAttach = ((uint)(1));
            w146.RightAttach = ((uint)(2));
            w146.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton8 = new global::Gtk.CheckButton();
            this.checkbutton8.CanFocus = true;
            this.checkbutton8.Name = "checkbutton8";
            this.checkbutton8.Label = String.Format(Language.Translate(4238) + " 8");
            this.checkbutton8.DrawIndicator = true;
            this.checkbutton8.UseUnderline = true;
            this.table2.Add(this.checkbutton8);
            global::Gtk.Table.TableChild w147 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton8]));
            w147.TopAttach = ((uint)(2));
            w147.BottomAttach = ((uint)(3));
            w147.LeftAttach = ((uint)(1));
            w147.RightAttach = ((uint)(2));
            w147.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.checkbutton9 = new global::Gtk.CheckButton();
            this.checkbutton9.CanFocus = true;
            this.checkbutton9.Name = "checkbutton9";
            this.checkbutton9.Label = String.Format(Language.Translate(4238) + " 9");
            this.checkbutton9.DrawIndicator = true;
            this.checkbutton9.UseUnderline = true;
            this.table2.Add(this.checkbutton9);
            global::Gtk.Table.TableChild w148 = ((global::Gtk.Table.TableChild)(this.table2[this.checkbutton9]));
            w148.TopAttach = ((uint)(3));
            w148.BottomAttach = ((uint)(4));
            w148.LeftAttach = ((uint)(1));
            w148.RightAttach = ((uint)(2));
            w148.YOptions = global::Gtk.AttachOptions.Fill;
            // The printer flags tab is added only outside the Restaurant program, and for the
            // Vehicles line only in CarCenter. When the tab is left out, the check buttons still
            // exist: OnIDTextInsert fills them, CleanEntrys clears them, and save writes them into
            // XPrinter1 to XPrinter20.
            if (!(SolroMex.XDProgram == XDProg.Restaurant))
            {
                if (SolroMex.XDProgramLine != XDProgLine.Vehicles ||
                    SolroMex.XDProduct == XDProducts.CarCenter)
                {
                    this.notebook7.AddNewTab(Language.Translate(4338), null, this.table2);
                    this.vbox13.Add(this.notebook7);
                }
            }
            global::Gtk.Box.BoxChild w150 = ((global::Gtk.Box.BoxChild)(this.vbox13[this.notebook7]));
            w150.Position = 2;
            w150.Expand = false;
            w150.Fill = false;
            this.notebook1.AddNewTab(Language.Translate(4299), null, this.vbox13);
            this.hbox2.Add(this.notebook1);
            global::Gtk.Box.BoxChild w151 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.notebook1]));
            w151.Position = 0;
            w26.Add(this.hbox2);
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Box+BoxChild
            this.hbox14 = new global::Gtk.HBox();
            this.hbox14.Name = "hbox14";
            this.hbox14.Spacing = 6;
            // keyboardButton starts disabled in the constructor, and ActivateKeyboard enables it.
            this.keyboardButton = new XDctrButtonWT(ButtonType.ButtonKeyboard);
            this.keyboardButton.Name = "keyboardButton";
            global::Gtk.Alignment w153 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            global::Gtk.HBox w154 = new global::Gtk.HBox();
            w154.Spacing = 2;
            global::Gtk.Image w155 = new global::Gtk.Image();
            w154.Add(w155);
            global::Gtk.Label w156 = new global::Gtk.Label();
            w154.Add(w156);
            w153.Add(w154);
            this.hbox14.Add(this.keyboardButton);
            global::Gtk.Box.BoxChild w157 = ((global::Gtk.Box.BoxChild)(this.hbox14[this.keyboardButton]));
            w157.Position = 0;
            w157.Expand = false;
            w157.Fill = false;
            this.hbox1.Add(this.hbox14);
            global::Gtk.Box.BoxChild w158 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.hbox14]));
            w158.Position = 0;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btDelete = new XDctrButtonWT(ButtonType.ButtonRemove);
            // Delete is disabled in offline mode; see SetOfflineMode.
            this.btDelete.Name = "btDelete";
            global::Gtk.Alignment w159 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            global::Gtk.HBox w160 = new global::Gtk.HBox();
            w160.Spacing = 2;
            global::Gtk.Image w161 = new global::Gtk.Image();
            w161.Pixbuf = this.RenderIcon("gtk-delete", global::Gtk.IconSize.Menu, "");
            w160.Add(w161);
            global::Gtk.Label w162 = new global::Gtk.Label();
            w162.LabelProp = Language.Translate(28);
            w162.UseUnderline = true;
            w160.Add(w162);
            w159.Add(w160);
            this.hbox1.Add(this.btDelete);
            global::Gtk.Box.BoxChild w163 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.btDelete]));
            w163.Position = 2;
            w163.Expand = false;
            w163.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btClose = new XDctrButtonWT(ButtonType.ButtonExit);
            this.btClose.CanFocus = true;
            global::Gtk.Alignment w164 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            global::Gtk.HBox w165 = new global::Gtk.HBox();
            w165.Spacing = 2;
            global::Gtk.Image w166 = new global::Gtk.Image();
            w165.Add(w166);
            global::Gtk.Label w167 = new global::Gtk.Label();
            w167.LabelProp = Language.Translate(25);
            w167.UseUnderline = true;
            w165.Add(w167);
            w164.Add(w165);
            this.hbox1.Add(this.btClose);
            global::Gtk.Box.BoxChild w168 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.btClose]));
            w168.Position = 3;
            w168.Expand = false;
            w168.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.btSave = new XDctrButtonWT(ButtonType.ButtonSave);
            this.btSave.Name = "btSave";
            global::Gtk.Alignment w169 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            global::Gtk.HBox w170 = new global::Gtk.HBox();
            w170.Spacing = 2;
            global::Gtk.Image w171 = new global::Gtk.Image();
            w171.Pixbuf = this.RenderIcon("gtk-floppy", global::Gtk.IconSize.Menu, "");
            w170.Add(w171);
            global::Gtk.Label w172 = new global::Gtk.Label();
            w172.LabelProp = Language.Translate(31);
            w172.UseUnderline = true;
            w170.Add(w172);
            w169.Add(w170);
            this.hbox1.Add(this.btSave);
            global::Gtk.Box.BoxChild w173 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.btSave]));
            w173.Position = 4;
            w173.Expand = false;
            w173.Fill = false;
            this.ScroolBarLarge.Add(w26);
            this.vbox2.Add(this.ScroolBarLarge);
            global::Gtk.Box.BoxChild w175 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.ScroolBarLarge]));
            w175.Position = 0;
            this.vbox2.Add(this.hbox1);
            global::Gtk.Box.BoxChild w176 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox1]));
            w176.Position = 1;
            w176.Expand = false;
            w176.Fill = false;
            this.Add(this.vbox2);
            
            this.fix.Put(this.vbox2, 0, 0);
            
            // ShowAll on the child runs before Show, so every packed widget is visible when the
            // window maps.
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.Show();
            // Offline mode is applied once, at the end of the build. EnableDisableEntrys also
            // forces the fields off while offline, so later loads keep them disabled.
            if (GlobalVars.IsOffline)
            {
                SetOfflineMode();
            }
            
            // The bottom buttons are wired after offline mode is applied. Offline, btDelete is
            // still wired but insensitive.
            this.btSearch.Clicked += OnBtSearchClicked;
            this.btDelete.Clicked += OnBtDeleteClicked;
            this.btClose.Clicked += OnBtCloseClicked;
            this.btSave.Clicked += this.OnBtSaveClicked;
        }
        
        /// <summary>
        /// Locks everything except the id box, search, arrows and printer settings. This matches
        /// the offline save path, which writes only the printer flags and printer slots of an
        /// existing user and refuses new users. Both terminal numbers are forced to this terminal
        /// and disabled, so printer slots saved offline point to the local terminal.
        /// </summary>
        private void SetOfflineMode()
        {
            btDelete.Sensitive = false;
            notebookInternalConsumption.Sensitive = false;
            notebook3.Sensitive = false;
            notebook5.Sensitive = false;
            notebook6.Sensitive = false;
            
            entryNome.Sensitive = false;
            textviewMorada.Sensitive = false;
            entryCPostal.Sensitive = false;
            entryLocalidade.Sensitive = false;
            entryCidade.Sensitive = false;
            cbCountry.Sensitive = false;
            entryBI.Sensitive = false;
            entryNif.Sensitive = false;
            entryDataNascimento.Sensitive = false;
            entryTelefone.Sensitive = false;
            entryTelemovel.Sensitive = false;
            entryEmail.Sensitive = false;
            entrySaleKeyId.Sensitive = false;
            btLoad.Sensitive = false;
            
            entrySubTotalTerminal.Text = IniFile.Terminal.ToString();
            entrySubTotalTerminal.Sensitive = false;
            entryTotalTerminal.Text = IniFile.Terminal.ToString();
            entryTotalTerminal.Sensitive = false;
        }
        
        /// <summary>
        /// Runs when the internal consumption check becomes active and makes sure a customer entity
        /// exists for this user. It stops as soon as an entity with the typed key exists. Otherwise
        /// it requires NIF, city, postal code and address, validates the NIF for the selected
        /// country, and reuses an entity with the same NIF or generates a key. If no entity was
        /// found, it creates and saves one. Each refusal unchecks the box, which re-enters this
        /// handler and returns at the first test.
        /// </summary>
        protected void OnChkInternalConsumptionToggled(object sender, EventArgs e)
        {
            //Verificar se está activo o internal consumption
            if (!chkInternalConsumption.Active)
                return;
            Entity entity = null;
            
            #region Procurar a conta de cliente
            // Keys are compared trimmed and upper-cased on both sides, so the match ignores case.
            // An empty key skips the lookup.
            if (txtICCustomerKeyId.Text.Trim() != "")
                entity = GlobalVars.GlobalListEntity.FirstOrDefault
                    (o => o.KeyId.Trim().ToUpper() == txtICCustomerKeyId.Text.Trim().ToUpper());
            if (entity != null)
                return;
            #endregion

            #region Confirmar se a ficha tem NIF e todos os campos de faturação preenchidos
            // These four fields are required for a billing account. If any is empty, the message
            // is shown and the check is undone.
            if (entryNif.Text == "" || entryCidade.Text == "" || entryCPostal.Text == "" || textviewMorada.Buffer.Text == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(318));
                chkInternalConsumption.Active = false;
                return;
            }
            // The NIF is validated against the country key at the combo's position. An invalid NIF
            // can still be accepted by answering Yes.
            if (!FunctionValidation.ValidateVat(entryNif.Text,Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active)))
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13566)) != MessageDG.MessageResponse.Yes)
                {
                    chkInternalConsumption.Active = false;
                    return;
                }
            }
            #endregion

            #region Procurar por NIF se a conta já existe em caso de não estar preenchida a KEYID
            // The empty-NIF case has already returned above, so this block runs whenever the code
            // reaches it. An entity whose Vat matches exactly is reused, and its key is copied
            // into the key field after an info message.
            if (entryNif.Text != "")
            {
                entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.Vat == entryNif.Text);
                if (entity != null)
                {
                    MessageDG.ShowInfo(null, Constant.ApplicationName, Language.Translate(14442));
                    txtICCustomerKeyId.Text = entity.KeyId.Trim().ToUpper();
                }
                else if (txtICCustomerKeyId.Text.Trim() == "")
                {
                    // Runs only when no entity has this NIF and no key was typed. The key becomes
                    // EMP followed by the id text, so id 15 gives EMP15. An entity already using
                    // exactly that key is then reused.
                    txtICCustomerKeyId.Text = "EMP" + entryNumero.Text;
                    entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == txtICCustomerKeyId.Text);
                }
            }
            #endregion

            #region Caso a conta de cliente não exista, criar uma nova
            // Reached when the typed key, the NIF and the generated key all found nothing. The new
            // entity copies the form's personal fields and the typed or generated key.
            if (entity == null)
            {
                #region Criar nova Entity
                entity = new Entity();
                entity.KeyId = txtICCustomerKeyId.Text;
                entity.Name = entryNome.Text;
                entity.Vat = entryNif.Text;
                entity.Address = textviewMorada.Buffer.Text;
                entity.PostalCode = entryCPostal.Text;
                entity.State = entryLocalidade.Text;
                entity.City = entryCidade.Text;
                // The country key is taken by combo position, as in save.
                entity.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active);
                entity.IdentificationNumber = entryBI.Text;
                entity.Phone1 = entryTelefone.Text;
                entity.MobilePhone1 = entryTelemovel.Text;
                entity.Email1 = entryEmail.Text;
                // The price line comes from the global configuration's ICPriceLine, not from the
                // form.
                entity.PriceLine = GlobalVars.GlobalXConfigBE.ICPriceLine;
                #endregion
                try
                {
                    var controller = new EntityProvider();
                    controller.Save(entity, true);
                    // After a successful save, the entity is reported to DataOperationsManager and
                    // added to memory, so the GlobalListEntity lookups above find it next time.
                    DataOperationsManager.OnCreate(entity);
                    GlobalVars.AddEntityToMemory(entity);
                }
                catch (Exception ex)
                {
                    // On failure the error is shown and the check stays active. Save will still
                    // store whatever key is in the field.
                    MessageDG.ShowError(this, Language.Translate(64), ex.Message);
                    return;
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Empty. The constructor calls it, but every text is already set during MyBuild.
        /// </summary>
        public void Translate()
        {
        }
        
        /// <summary>
        /// Shared close path for the title bar and the Close button; the button passes null args,
        /// and args is not read. It reinitialises the print system and reloads employees only if
        /// something was saved or deleted. It then releases the serial mapper and destroys the
        /// window, which in turn triggers OnDestroyedEvent.
        /// </summary>
        private void onDeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            MainWindow.InitializePrintSystem(null);
            if (reloadFlag)
            {
                GlobalVars.LoadListEmployees();
            }

            SerialPortMapper.Destroy();
            Destroy();
        }
        
        /// <summary>
        /// Validates the form, then either updates the existing record with this id or creates a
        /// new one, and saves it. It then checks the printer terminals, rewrites the printer slots,
        /// clears the form and proposes the next free id. Any exception, including the deliberate
        /// ones carrying translated messages, is logged and shown, and stops the remaining steps.
        /// </summary>
        protected void OnBtSaveClicked(XDctrButtonWT sender)
        {
            try
            {
                // Same NIF question as in the internal consumption handler. Answering No unchecks
                // the box and aborts the save before anything is written.
                if (chkInternalConsumption.Active &&
                    !FunctionValidation.ValidateVat(entryNif.Text, Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active)))
                {
                    if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13566)) != MessageDG.MessageResponse.Yes)
                    {
                        chkInternalConsumption.Active = false;
                        return;
                    }
                }

                // Refuses ids of 0 or below before anything is fetched.
                if (entryNumero.GetInteger() <= 0)
                    throw new Exception(Language.Translate(45518));

                // A letter in the id text is refused before Convert.ToInt32 is reached.
                if (FormatedEntryWT.ContainsLetter(entryNumero.Text))
                {
                    throw new Exception(Language.Translate(10488)); //Deve inserir um código válido
                }
                // An existing record selects the update path, and a null result selects the create
                // path. Which path runs depends only on the id text. Changing the id of a loaded
                // record and saving therefore updates or creates the record with the new id; the
                // originally loaded record is not touched.
                user = _userProvider.Get(Convert.ToInt32(entryNumero.Text));
                if(user != null)
                {
                    // Offline, an existing record keeps every loaded value except the printer
                    // flags and printer slot ids that are set after this block.
                    if (GlobalVars.IsOffline == false)
                    {
                        if (FormatedEntryWT.ContainsLetter(entryNumero.Text))
                        {
                            throw new Exception(Language.Translate(10488)); //Deve inserir um código válido
                        }
                        // Reassigns the id parsed from the same text that was used to fetch the
                        // record.
                        user.Id = Convert.ToInt32(entryNumero.Text); //We can edit the user Id, to let the client change the id if he wants to.
                        if (entryNome.Text == "")
                        {
                            throw new Exception(Language.Translate(2052)); //Deve escrever o nome do utilizador
                        }
                        user.Name = entryNome.Text;
                        user.Address = textviewMorada.Buffer.Text;
                        user.PostalCode = entryCPostal.Text;
                        user.City = entryCidade.Text;
                        user.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active);
                        user.State = entryLocalidade.Text;
                        // TryParse leaves 0 when the text is empty or not a number, so the update
                        // path stores 0 instead of failing.
                        int BI;
                        int.TryParse(entryBI.Text, out BI);
                        user.BI = BI;
                        user.Vat = entryNif.Text;
                        // An empty or unparsable date becomes DateTime.MinValue, which
                        // OnIDTextInsert later shows as 0001-01-01.
                        DateTime Date;
                        DateTime.TryParse(entryDataNascimento.Text, out Date);
                        user.BirthDate = Date;
                        user.Phone = entryTelefone.Text;
                        user.MobilePhone = entryTelemovel.Text;
                        // A non-empty email must match FormatedEntryWT.emailRegex; an empty one
                        // clears the stored email.
                        if (entryEmail.Text != "")
                        {
                            if (FormatedEntryWT.emailRegex(entryEmail.Text))
                            {
                                user.Email = entryEmail.Text;
                            }
                            else
                            {
                                throw new Exception(Language.Translate(112)); //Email Inválido
                            }
                        }
                        else
                        {
                            user.Email = "";
                        }
                        // An empty customer key forces InternalConsumption off, whatever the check
                        // shows.
                        user.ICCustomerKeyId = txtICCustomerKeyId.Text.Trim().ToUpper();
                        user.InternalConsumption = chkInternalConsumption.Active;
                        if (user.ICCustomerKeyId == "")
                            user.InternalConsumption = false;

                        user.Obs = textviewObservacoes.Buffer.Text;
                        user.IsSchedulerResource = chkIsResource.Active;
                        user.SchedulerOwnEvents = chkShowOnlyOwnedEvents.Active;
                        // One helper variable carries both the limit and the commission. Each
                        // TryGetDecimal call overwrites it before its value is copied.
                        decimal DecimalHelper;

                        //Para a limite
                        StringUtils.TryGetDecimal(entryLimite.Text, out DecimalHelper);
                        user.Limits = DecimalHelper;
                        //Para a data
                        DateTime date;
                        // The same MinValue fallback as for the birth date.
                        DateTime.TryParse(entryUltimaVenda.Text, out date);
                        user.LastSale = date;
                        //Para a comissao
                        StringUtils.TryGetDecimal(entryComissao.Text, out DecimalHelper);
                        user.Commission = DecimalHelper;

                        user.Discount = checkDesconto.Active;
                        user.RegisterChange = checkRegisterChange.Active;
                        user.RegisterCancel = checkRegisterCancel.Active;
                        user.Transfers = checkTransferencias.Active;
                        // Supervisor and IsAdmin are both taken from checkSupervisor.
                        // OnIDTextInsert shows the check when either is set, so saving an admin
                        // that is not a supervisor sets both.
                        user.Supervisor = checkSupervisor.Active;
                        user.IsAdmin = checkSupervisor.Active;
                        user.OpenDrawer = checkAbreGaveta.Active;
                        user.PartialPayments = checkPartialPayment.Active;
                        user.CloseAccount = checkConta.Active;
                        user.Navigate = checkNavigate.Active;
                        user.Manager = checkManager.Active;
                        user.DeliveryMan = chkIsDeliveryMan.Active;
                        user.IsPublicRelations = chkIsPublicRelations.Active;
                        user.X64Password = entryX64Password.Text;
                        user.Inactive = chkIsInactive.Active;
                        
                        // With no group selected, GroupId keeps its loaded value.
                        if (comboUserGroup.Active >= 0)
                            user.GroupId = _userGroupList[comboUserGroup.Active].Id;
                        
                        user.StartupPasswordRequest = cbStartupPasswordRequest.Active;
                        user.FixedUser = cbFixUsers.Active;

                        // The series combo index is one ahead of the list because of the none
                        // entry. Index 3 stores _listDocSeries[2].Id, and index 0 or -1 stores 0.
                        if (cmbDocumentSeries.Active <= 0)
                            user.DefaultSerieId = 0;
                        else
                            user.DefaultSerieId = _listDocSeries[cmbDocumentSeries.Active - 1].Id;
                        // ElementAtOrDefault returns null for -1 or an out-of-range index, and the
                        // null checks turn that into 0, the same value as the placeholder.
                        user.DefaultAccountId = _onlineCashierAccounts.ElementAtOrDefault(cmbDefaultBusinessAccount.Active)?.Id ?? 0;
                        // Same one-entry offset as for the series combo.
                        if (cmbDocumentTypes.Active <= 0)
                            user.DefaultDocumentTypeId = 0;
                        else
                            user.DefaultDocumentTypeId = _listDocType[cmbDocumentTypes.Active - 1].Id;
                        // The profile index is cast straight to the enum; see the order note where
                        // cmbProfile is built.
                        if (cmbProfile.Active >= 0)
                        {
                            user.Profile = (UserProfile) cmbProfile.Active;
                        }

                        // With passwords required, an empty entry is refused. Otherwise a changed
                        // text is hashed with SHA1 and ChangePassword is set. Because the entry
                        // was loaded with the stored value, an untouched field equals
                        // user.Password and nothing changes.
                        if (_xconfig.UserPasswordRequired)
                        {
                            
                            if (entryPassword.Text != "")
                            {
                                if(entryPassword.Text != user.Password){
                                    user.Password = Hash.GetHash(entryPassword.Text, Hash.HashType.SHA1);
                                    user.ChangePassword = 1;
                                    MessageDG.ShowInfo(this, "", Language.Translate(15064));
                                }
                            }
                            else
                            {
                                throw new Exception(Language.Translate(2053));
                            }
                        }else{
                            // When passwords are optional, an empty entry clears the stored
                            // password and still sets ChangePassword, with the same info message.
                            // A changed non-empty entry is hashed as in the required case.
                            if( entryPassword.Text == "") {
                                
                                user.Password = entryPassword.Text;
                                user.ChangePassword = 1;
                                MessageDG.ShowInfo(this, "", Language.Translate(15064));
                            }else{
                                if(entryPassword.Text != user.Password){
                                    user.Password = RalnoRa.Utils.Hash.GetHash(entryPassword.Text, Hash.HashType.SHA1);
                                    user.ChangePassword = 1;
                                    MessageDG.ShowInfo(this, "", Language.Translate(15064));
                                }
                            }
                        }
                        // Only the cleaned file name is stored. LoadPhoto copied the image into
                        // the users image folder under that same cleaned name, and OnIDTextInsert
                        // rebuilds the full path from it.
                        if (!string.IsNullOrEmpty(PhotoFilePath))
                        {
                            string pathh = StringUtils.GetClearString(System.IO.Path.GetFileName(PhotoFilePath));
                            user.ImagePath = pathh;
                        }
                        else
                        {
                            user.ImagePath = "default.png";
                        }
                        // Empty means 100; any other text goes through
                        // StringUtils.StringToDecimal.
                        user.MaxDiscount = String.IsNullOrEmpty(entryMaxDiscount.Text) ? 100 : StringUtils.StringToDecimal(entryMaxDiscount.Text);
                        
                        // The entry holds the stored MD5 hash after a load, so an untouched value
                        // matches user.SalesKeyId and is skipped. An empty entry clears the key. A
                        // new value is hashed, and refused if another user already has that hash.
                        if (entrySaleKeyId.Text == "")
                            user.SalesKeyId = entrySaleKeyId.Text;
                        else if (entrySaleKeyId.Text != user.SalesKeyId)
                        {
                            // With ReadNumberOnly, the entry text is first replaced by the result
                            // of StringUtils.GetDigitsFromString, so the duplicate check and the
                            // stored hash both use that reduced text.
                            if (IniFile.TerminalConfiguration.ReadNumberOnly)
                            {
                                entrySaleKeyId.Text =
                                    RalnoRa.Utils.StringUtils.GetDigitsFromString(entrySaleKeyId.Text);
                            }
                            //verifica que salesKeyId nao existe na base de dados
                            int existingUser = _userProvider.SalesKeyIdExists(Hash.GetHash(entrySaleKeyId.Text.Trim(), Hash.HashType.MD5));
                            // A hit on the same user id is allowed, so re-saving a record with its
                            // own key passes. A hit on another id throws, with that id in the
                            // message.
                            if (existingUser > 0 && existingUser != user.Id)
                            {
                                throw new Exception(Language.Translate(15061, existingUser.ToString()));
                            }
                            
                            if (IniFile.TerminalConfiguration.ReadNumberOnly)
                            {
                                user.SalesKeyId = RalnoRa.Utils.StringUtils.GetDigitsFromString(user.SalesKeyId);
                            }
                            
                            // The stored value is the MD5 hash of the trimmed entry text, which is
                            // the same value the duplicate check looked up.
                            user.SalesKeyId = RalnoRa.Utils.Hash.GetHash(entrySaleKeyId.Text.Trim(), Hash.HashType.MD5);
                        }
                    }

                    // The printer flags and slot ids are written for every existing record, online
                    // or offline.
                    user.XPrinter1 = checkbutton1.Active;
                    user.XPrinter2 = checkbutton2.Active;
                    user.XPrinter3 = checkbutton3.Active;
                    user.XPrinter4 = checkbutton4.Active;
                    user.XPrinter5 = checkbutton5.Active;
                    user.XPrinter6 = checkbutton6.Active;
                    user.XPrinter7 = checkbutton7.Active;
                    user.XPrinter8 = checkbutton8.Active;
                    user.XPrinter9 = checkbutton9.Active;

                    user.XPrinter10 = checkbutton10.Active;
                    user.XPrinter11 = checkbutton11.Active;
                    user.XPrinter12 = checkbutton12.Active;
                    user.XPrinter13 = checkbutton13.Active;
                    user.XPrinter14 = checkbutton14.Active;
                    user.XPrinter15 = checkbutton15.Active;
                    user.XPrinter16 = checkbutton16.Active;
                    user.XPrinter17 = checkbutton17.Active;
                    user.XPrinter18 = checkbutton18.Active;
                    user.XPrinter19 = checkbutton19.Active;
                    user.XPrinter20 = checkbutton20.Active;

                    // The slot ids are recomputed from the user id rather than kept from the
                    // loaded record.
                    user.SContaPrinterId = _printerController.GetUserPrinter(user.Id, 1);
                    user.FContaPrinterId = _printerController.GetUserPrinter(user.Id, 2);
                    // False is passed for an existing record and true for a new one. A false
                    // result aborts with a message before the printer slots are touched.
                    if (DataOperationsManager.Save(_userProvider, user, false) == false)
                    {
                        throw new Exception(Language.Translate(2060));
                    }
                    // Marks the global employee list for reloading when the window closes.
                    reloadFlag = true;
                }
                else
                {
                    // New records cannot be created offline. The window shows a plain OFFLINE
                    // message and nothing is saved.
                    if (GlobalVars.IsOffline)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, "OFFLINE");
                        return;
                    }
                    // The new record is built from scratch. Unlike on the update path, empty
                    // optional fields keep the entity's defaults instead of being overwritten.
                    user = new UserBE();
                    // Repeats the letter check before converting the id.
                    if (entryNumero.Text != "")
                    {
                        if (FormatedEntryWT.ContainsLetter(entryNumero.Text))
                        {
                            throw new Exception(Language.Translate(10488)); //Deve inserir um código válido
                        }
                        user.Id = Convert.ToInt32(entryNumero.Text);
                    }
                    if (entryNome.Text == "")
                    {
                        throw new Exception(Language.Translate(2052)); //Deve escrever o nome do utilizador
                    }
                    user.Name = entryNome.Text;
                    user.Address = textviewMorada.Buffer.Text;
                    user.PostalCode = entryCPostal.Text;
                    if (entryCidade.Text != "")
                    {
                        user.City = entryCidade.Text;
                    }
                    user.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active);
                    if (entryLocalidade.Text != "")
                    {
                        user.State = entryLocalidade.Text;
                    }
                    // Convert.ToInt32 throws on text that is not an int, including 11-digit values
                    // above 2147483647. The outer handler shows the message, and nothing is saved.
                    if (entryBI.Text != "")
                    {
                        user.BI = Convert.ToInt32(entryBI.Text);
                    }
                    if (entryNif.Text != "")
                    {
                        user.Vat = entryNif.Text;
                    }
                    // An unparsable birth date is swallowed, and BirthDate keeps its default.
                    if (entryDataNascimento.Text != "")
                    {
                        try
                        {
                            user.BirthDate = Convert.ToDateTime(entryDataNascimento.Text);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (entryTelefone.Text != "")
                    {
                        user.Phone = entryTelefone.Text;
                    }
                    if (entryTelemovel.Text != "")
                    {
                        user.MobilePhone = entryTelemovel.Text;
                    }
                    if (entryEmail.Text != "")
                    {
                        if (FormatedEntryWT.emailRegex(entryEmail.Text))
                        {
                            user.Email = entryEmail.Text;
                        }
                        else
                        {
                            throw new Exception(Language.Translate(112)); //Email Inválido
                        }
                    }
                    // Same key normalisation and internal consumption rule as on the update path.
                    user.ICCustomerKeyId = txtICCustomerKeyId.Text.Trim().ToUpper();
                    user.InternalConsumption = chkInternalConsumption.Active;
                    if (user.ICCustomerKeyId == "")
                        user.InternalConsumption = false;
                    
                    user.Obs = textviewObservacoes.Buffer.Text;
                    user.IsSchedulerResource = chkIsResource.Active;
                    user.SchedulerOwnEvents = chkShowOnlyOwnedEvents.Active;
                    // Here the limit and commission go through StringToDecimal, and only when
                    // their text is not empty.
                    if (entryLimite.Text != "")
                    {
                        user.Limits = StringUtils.StringToDecimal(entryLimite.Text);
                    }
                    if (entryUltimaVenda.Text != "")
                    {
                        try
                        {
                            user.LastSale = Convert.ToDateTime(entryUltimaVenda.Text);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (entryComissao.Text != "")
                    {
                        user.Commission = StringUtils.StringToDecimal(entryComissao.Text);
                    }
                    user.Discount = checkDesconto.Active;
                    user.RegisterChange = checkRegisterChange.Active;
                    user.RegisterCancel = checkRegisterCancel.Active;
                    user.Transfers = checkTransferencias.Active;
                    // Supervisor and IsAdmin again both follow checkSupervisor.
                    user.Supervisor = checkSupervisor.Active;
                    user.IsAdmin = checkSupervisor.Active;
                    user.OpenDrawer = checkAbreGaveta.Active;
                    user.PartialPayments = checkPartialPayment.Active;
                    user.CloseAccount = checkConta.Active;
                    user.Navigate = checkNavigate.Active;
                    user.Manager = checkManager.Active;
                    user.DeliveryMan = chkIsDeliveryMan.Active;
                    user.IsPublicRelations = chkIsPublicRelations.Active;
                    user.X64Password = entryX64Password.Text;
                    user.Inactive = chkIsInactive.Active;

                    if (comboUserGroup.Active >= 0)
                        user.GroupId = _userGroupList[comboUserGroup.Active].Id;
                    
                    user.StartupPasswordRequest = cbStartupPasswordRequest.Active;
                    
                    if (cmbDocumentSeries.Active <= 0)
                        user.DefaultSerieId = 0;
                    else
                        user.DefaultSerieId = _listDocSeries[cmbDocumentSeries.Active - 1].Id;
                    // Same account, series and type mapping as on the update path.
                    user.DefaultAccountId = _onlineCashierAccounts.ElementAtOrDefault(cmbDefaultBusinessAccount.Active)?.Id ?? 0;
                    if (cmbDocumentTypes.Active <= 0)
                        user.DefaultDocumentTypeId = 0;
                    else
                        user.DefaultDocumentTypeId = _listDocType[cmbDocumentTypes.Active - 1].Id;
                    if (cmbProfile.Active >= 0)
                    {
                        user.Profile = (UserProfile) cmbProfile.Active;
                    }
                    // Password rules for a new record. In required mode an empty entry is refused
                    // and a typed text is hashed. In optional mode an empty password is stored or
                    // the text is hashed. ChangePassword is set to 1 in each accepted case.
                    if (_xconfig.UserPasswordRequired)
                    {
                        
                        if (entryPassword.Text != "")
                        {

                            if(entryPassword.Text != user.Password){
                                user.Password = Hash.GetHash(entryPassword.Text, Hash.HashType.SHA1);
                                user.ChangePassword = 1;
                                MessageDG.ShowInfo(this, "", Language.Translate(15064));
                            }
                        }
                        else
                        {
                            throw new Exception(Language.Translate(2053));
                        }
                    }else{
                        if( entryPassword.Text == "") {
                            user.Password = entryPassword.Text;
                            user.ChangePassword = 1;
                            MessageDG.ShowInfo(this, "", Language.Translate(15064));
                        }else{
                            user.Password = RalnoRa.Utils.Hash.GetHash(entryPassword.Text, Hash.HashType.SHA1);
                            user.ChangePassword = 1;
                            MessageDG.ShowInfo(this, "", Language.Translate(15064));
                        }
                    }
                    // Same photo rule as on the update path.
                    if (!string.IsNullOrEmpty(PhotoFilePath))
                    {
                        string pathh = StringUtils.GetClearString(System.IO.Path.GetFileName(PhotoFilePath));
                        user.ImagePath = pathh;
                    }
                    else
                    {
                        user.ImagePath = "default.png";
                    }
                    
                    user.XPrinter1 = checkbutton1.Active;
                    user.XPrinter2 = checkbutton2.Active;
                    user.XPrinter3 = checkbutton3.Active;
                    user.XPrinter4 = checkbutton4.Active;
                    user.XPrinter5 = checkbutton5.Active;
                    user.XPrinter6 = checkbutton6.Active;
                    user.XPrinter7 = checkbutton7.Active;
                    user.XPrinter8 = checkbutton8.Active;
                    user.XPrinter9 = checkbutton9.Active;
                    
                    user.XPrinter10 = checkbutton10.Active;
                    user.XPrinter11 = checkbutton11.Active;
                    user.XPrinter12 = checkbutton12.Active;
                    user.XPrinter13 = checkbutton13.Active;
                    user.XPrinter14 = checkbutton14.Active;
                    user.XPrinter15 = checkbutton15.Active;
                    user.XPrinter16 = checkbutton16.Active;
                    user.XPrinter17 = checkbutton17.Active;
                    user.XPrinter18 = checkbutton18.Active;
                    user.XPrinter19 = checkbutton19.Active;
                    user.XPrinter20 = checkbutton20.Active;
                    
                    // The slot ids for the new id are computed before the record exists in the
                    // database.
                    user.SContaPrinterId = _printerController.GetUserPrinter(user.Id, 1);
                    user.FContaPrinterId = _printerController.GetUserPrinter(user.Id, 2);
                    
                    user.MaxDiscount = String.IsNullOrEmpty(entryMaxDiscount.Text) ? 100 : StringUtils.StringToDecimal(entryMaxDiscount.Text);
                    
                    // Whitespace-only text is treated as no key. Otherwise the trimmed text is
                    // hashed and checked against other users exactly as on the update path.
                    if (!String.IsNullOrWhiteSpace(entrySaleKeyId.Text))
                    {
                        //verifica que salesKeyId nao existe na base de dados
                        int existingUser = _userProvider.SalesKeyIdExists(Hash.GetHash(entrySaleKeyId.Text.Trim(), Hash.HashType.MD5));
                        if (existingUser > 0 && existingUser != user.Id)
                        {
                            throw new Exception(Language.Translate(15061, existingUser.ToString()));
                        }
                        user.SalesKeyId = RalnoRa.Utils.Hash.GetHash(entrySaleKeyId.Text.Trim(), Hash.HashType.MD5);
                    }
                    
                    // A false result aborts with a message before the printer slots are written.
                    if (DataOperationsManager.Save(_userProvider, user, true) == false)
                    {
                        throw new Exception(Language.Translate(2060));
                    }
                    reloadFlag = true;
                }
                
                //Fazer verificações sobre os combos dos drivers
                if (cmbSubTotalDriver.Active != 0 && !string.IsNullOrEmpty(entrySubTotalTerminal.Text))
                {
                    // This runs after the record has been saved. When a driver is chosen and a
                    // terminal number is typed, 0 is refused with a message. The throw skips
                    // InsertUserPrinter and the form reset, leaving the saved record and the old
                    // printer slots in place. A negative number makes Convert.ToUInt32 throw an
                    // OverflowException, which is handled the same way.
                    if (Convert.ToUInt32(entrySubTotalTerminal.Text) <= 0)
                        throw new Exception(Language.Translate(10491));
                }
                // Same check for the total slot.
                if (cmbTotalDriver.Active != 0 && !string.IsNullOrEmpty(entryTotalTerminal.Text))
                {
                    if (Convert.ToUInt32(entryTotalTerminal.Text) <= 0)
                        throw new Exception(Language.Translate(10491));
                }
                //Inserir os dados da impressora
                InsertUserPrinter(user.Id);
                // The printer slots are rewritten for the saved id, then the form is cleared and
                // the next free id proposed. user still refers to the saved record.
                this.CleanEntrys();
                DataRow row = _userProvider.GetNextFreeUserId();
                entryNumero.Text = row[0].ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as an info message over the calling window, not over
                // this one.
                Log.Write(ex);
                MessageDG.ShowInfo(parentWindow, Constant.ApplicationName, ex.Message);
            }
        }
        
        /// <summary>
        /// Deletes the loaded record after confirmation, and does nothing when no record is loaded.
        /// The employee number currently in GlobalVars cannot be deleted.
        /// </summary>
        protected void OnBtDeleteClicked(XDctrButtonWT sender)
        {
            if (user != null)
            {
                if (user.Id == GlobalVars.GlobalEmployeeNumber)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName,
                        Language.Translate(15086)); // Código inválido, não pode ser eliminado
                    return;
                }
                
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63),
                    Language.Translate(32411)) == MessageDG.MessageResponse.Yes)
                {
                    // Only records with no associated documents are deleted; otherwise an info
                    // message is shown. After deleting, DataOperationsManager is notified, the
                    // employee list is marked for reload, and the form is reset to the next free
                    // id.
                    if (!_userProvider.HasDocumentsAssociated(user.Id))
                    {
                        _userProvider.Delete(user);
                        DataOperationsManager.OnDelete(user);
                        reloadFlag = true;
                        this.CleanEntrys();
                        DataRow row = _userProvider.GetNextFreeUserId();
                        entryNumero.Text = row[0].ToString();
                    }
                    else
                    {
                        MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(32416));
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same path as closing from the title bar; the null event args are never read.
        /// </summary>
        protected void OnBtCloseClicked(XDctrButtonWT sender)
        {
            onDeleteEvent(this, null);
        }

        /// <summary>
        /// Clears the form, then fetches the record for the id text and copies it into every
        /// widget. An empty id disables the fields. When the text is empty or not a number, user
        /// keeps its previous value and the widgets are refilled from it. When the provider returns
        /// null, the cleared form remains.
        /// </summary>
        private void OnIDTextInsert(object sender, EventArgs args)
        {
            this.CleanEntrys();
            
            if (entryNumero.Text != "")
            {
                this.EnableDisableEntrys(true);
                int id;
                if (int.TryParse(entryNumero.Text, out id))
                {
                    user = _userProvider.Get(id);
                }
            }
            else
            {
                this.EnableDisableEntrys(false);
            }
            if (user != null)
            {
                // Writes the record's id back, which normalises the text: 007 becomes 7.
                entryNumero.Text = user.Id.ToString();
                entryNome.Text = user.Name;
                textviewMorada.Buffer.Text = user.Address;
                entryCPostal.Text = user.PostalCode;
                // Turns the country key into a combo position by counting through the same
                // dictionary that filled the combo. Each non-matching key resets the combo to the
                // default position, and a match, if any, overrides it. A key at position 2 is
                // reached after two resets and selects 2; an unknown or empty key leaves the
                // default.
                int countryNumber = 0;
                foreach (KeyValuePair<string, string> kp in Localization.GetISO31661Alpha2())
                {
                    if (kp.Key == user.Country)
                    {
                        cbCountry.Active = countryNumber;
                        break;
                    }
                    cbCountry.Active = Localization.GetCountryPosition();
                    countryNumber++;
                }
                entryLocalidade.Text = user.State;
                entryCidade.Text = user.City;
                entryNif.Text = user.Vat.ToString();
                entryTelefone.Text = user.Phone;
                entryBI.Text = user.BI.ToString();
                entryTelemovel.Text = user.MobilePhone;
                entryEmail.Text = user.Email;
                txtICCustomerKeyId.Text = user.ICCustomerKeyId;
                chkInternalConsumption.Active = user.InternalConsumption;
                textviewObservacoes.Buffer.Text = user.Obs;
                chkIsResource.Active = user.IsSchedulerResource;
                chkShowOnlyOwnedEvents.Active = user.SchedulerOwnEvents;
                entryLimite.Text = user.Limits.ToString();
                // Dates show as yyyy-MM-dd. An unset DateTime.MinValue therefore shows as
                // 0001-01-01 and saves back as the same value.
                entryDataNascimento.Text = $"{user.BirthDate:yyyy-MM-dd}";
                entryUltimaVenda.Text = $"{user.LastSale:yyyy-MM-dd}";
                entryComissao.Text = user.Commission.ToString();
                // The stored password value goes into the masked entry; save compares against it
                // to detect a change.
                entryPassword.Text = string.IsNullOrEmpty(user.Password) ? "" : user.Password;
                entryX64Password.Text = user.X64Password;
                checkRegisterChange.Active = user.RegisterChange;
                checkRegisterCancel.Active = user.RegisterCancel;
                checkTransferencias.Active = user.Transfers;
                // The supervisor check is shown active when either Supervisor or IsAdmin is set.
                checkSupervisor.Active = user.Supervisor || user.IsAdmin;
                checkAbreGaveta.Active = user.OpenDrawer;
                checkDesconto.Active = user.Discount;
                checkConta.Active = user.CloseAccount;
                checkNavigate.Active = user.Navigate;
                checkPartialPayment.Active = user.PartialPayments;
                checkManager.Active = user.Manager;
                chkIsDeliveryMan.Active = user.DeliveryMan;
                chkIsPublicRelations.Active = user.IsPublicRelations;
                chkIsInactive.Active = user.Inactive;
                // Index of the user's group in _userGroupList, or -1 to show no group.
                comboUserGroup.Active = GetGroupListIndex(user.GroupId);
                cbStartupPasswordRequest.Active = user.StartupPasswordRequest;
                cbFixUsers.Active = user.FixedUser;
                // Shown to the minute. These two fields are display only.
                entryLastLogin.Text = $"{user.LastLogin:yyyy-MM-dd HH:mm}";
                entryNLogins.Text = user.Logins.ToString();
                // The photo is shown from the users image folder, falling back to default.png. If
                // neither file exists, the image set by CleanEntrys stays.
                PhotoFilePath = user.ImagePath;
                if (File.Exists(Constant.PathImageUsers + user.ImagePath))
                {
                    photo.Pixbuf = new global::Gdk.Pixbuf(Constant.PathImageUsers + user.ImagePath, 100, 100, false);
                }
                else if (File.Exists(Constant.PathImageUsers + "default.png"))
                {
                    photo.Pixbuf = new Gdk.Pixbuf(Constant.PathImageUsers + "default.png", 100, 100, false);
                }
                // Slot 1 fills the subtotal widgets. The stored terminal is used only online and
                // when above 0; otherwise this terminal's number is shown. An empty map falls back
                // to the default subtotal map. DriverId is used as a combo index, which
                // round-trips because InsertUserPrinter saves the combo index as DriverId.
                _printer =
                _printerController.LoadPrintingInformation(_printerController.GetUserPrinter(user.Id, 1));
                if (_printer != null)
                {
                    if (GlobalVars.IsOffline == false && _printer.TerminalId > 0)
                        entrySubTotalTerminal.Text = _printer.TerminalId.ToString();
                    else
                    {
                        entrySubTotalTerminal.Text = IniFile.Terminal.ToString();
                    }
                    cmbSubTotalPort.Entry.Text = _printer.Port;
                    if (!string.IsNullOrEmpty(_printer.PrinterMap))
                    {
                        txtSubTotalMap.Text = _printer.PrinterMap;
                    }
                    else
                    {
                        txtSubTotalMap.Text = Constant.DOKSubtotal; //"Documento de Casa";
                    }
                    cmbSubTotalDriver.Active = _printer.DriverId;
                    txtSubTotalPrintCopies.Text = _printer.NumberCopies.ToString();
                }
                // Slot 2 fills the total widgets under the same rules.
                _printer =
                _printerController.LoadPrintingInformation(_printerController.GetUserPrinter(user.Id, 2));
                if (_printer != null)
                {
                    if (GlobalVars.IsOffline == false && _printer.TerminalId > 0)
                        entryTotalTerminal.Text = _printer.TerminalId.ToString();
                    else
                    {
                        entryTotalTerminal.Text = IniFile.Terminal.ToString();
                    }
                    cmbTotalPort.Entry.Text = _printer.Port;
                    if (!string.IsNullOrEmpty(_printer.PrinterMap))
                    {
                        txtTotalMap.Text = _printer.PrinterMap;
                    }
                    else
                    {
                        txtTotalMap.Text = Constant.DOKInvoice; //"Documento de Venda";
                    }
                    cmbTotalDriver.Active = _printer.DriverId;
                    txtTotalPrintCopies.Text = _printer.NumberCopies.ToString();
                }
                // Found index plus one for the none entry. A series at list position 2 selects row
                // 3, and an unknown id gives -1 + 1 = 0, the none entry.
                cmbDocumentSeries.Active = GetSerieComboIndex(user.DefaultSerieId) + 1;
                // FindIndex returns -1 for an unknown account, which leaves the combo without a
                // selection; save maps that to 0.
                cmbDefaultBusinessAccount.Active = _onlineCashierAccounts.FindIndex(x => x.Id == user?.DefaultAccountId);
                cmbDocumentTypes.Active = GetDocTypeComboIndex(user.DefaultDocumentTypeId) + 1;
                // The enum value is used directly as the profile index.
                cmbProfile.Active = (int) user.Profile;
                checkbutton1.Active = user.XPrinter1;
                checkbutton2.Active = user.XPrinter2;
                checkbutton3.Active = user.XPrinter3;
                checkbutton4.Active = user.XPrinter4;
                checkbutton5.Active = user.XPrinter5;
                checkbutton6.Active = user.XPrinter6;
                checkbutton7.Active = user.XPrinter7;
                checkbutton8.Active = user.XPrinter8;
                checkbutton9.Active = user.XPrinter9;
                
                checkbutton10.Active = user.XPrinter10;
                checkbutton11.Active = user.XPrinter11;
                checkbutton12.Active = user.XPrinter12;
                checkbutton13.Active = user.XPrinter13;
                checkbutton14.Active = user.XPrinter14;
                checkbutton15.Active = user.XPrinter15;
                checkbutton16.Active = user.XPrinter16;
                checkbutton17.Active = user.XPrinter17;
                checkbutton18.Active = user.XPrinter18;
                checkbutton19.Active = user.XPrinter19;
                checkbutton20.Active = user.XPrinter20;

                // A value of 100 is shown as 100. Other values are formatted with no decimals, so
                // 12.4 shows as 12, and saving again stores the shown value.
                entryMaxDiscount.Text = (user.MaxDiscount == 100) ? "100" : user.MaxDiscount.ToString("0");
                // The stored MD5 hash goes into the masked entry, which is what save compares
                // against.
                entrySaleKeyId.Text = user.SalesKeyId;
            }
        }
        
        /// <summary>
        /// Fetches every user with a new provider, lets the quick search dialog pick one, and loads
        /// it through OnIDTextInsert. A null list shows a message; exceptions are only logged.
        /// </summary>
        protected void OnBtSearchClicked(XDctrButtonWT sender)
        {
            try
            {
                UserProvider controller = new UserProvider();
                listOfUsers = controller.GetAll();
                if (listOfUsers != null)
                {
                    QuickListSearchUI<UserBE> quickSearch =
                        new QuickListSearchUI<UserBE>(this, listOfUsers, QuickSearchTypes.Users);
                    UserBE selectedItem = quickSearch.GetSelectedItem();
                    if (selectedItem != null)
                    {
                        this.entryNumero.Text = selectedItem.Id.ToString();
                        this.OnIDTextInsert(null, null);
                    }
                }
                else
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(2054));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        
        /// <summary>
        /// Loads on key release, and only for Return; other keys just edit the text.
        /// </summary>
        protected void EntryKeyPress(object sender, Gtk.KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return)
            {
                OnIDTextInsert(sender, args);
            }
        }
        
        /// <summary>
        /// Enables or disables the editable record fields, and forces the state to false while
        /// offline. The owned events check is enabled only when the resource check is active.
        /// Printer widgets, the document and account combos, the profile, the delivery, public
        /// relations and inactive checks, and the two login checks are left as they are.
        /// </summary>
        private void EnableDisableEntrys(bool state)
        {
            if (GlobalVars.IsOffline)
                state = false;

            entryNome.Sensitive = state;
            textviewMorada.Sensitive = state;
            entryCPostal.Sensitive = state;
            cbCountry.Sensitive = state;
            entryLocalidade.Sensitive = state;
            entryCidade.Sensitive = state;
            entryNif.Sensitive = state;
            entryTelefone.Sensitive = state;
            entryTelemovel.Sensitive = state;
            entryEmail.Sensitive = state;
            txtICCustomerKeyId.Sensitive = state;
            chkInternalConsumption.Sensitive = state;
            textviewObservacoes.Sensitive = state;
            chkIsResource.Sensitive = state;
            chkShowOnlyOwnedEvents.Sensitive = state && chkIsResource.Active;
            entryBI.Sensitive = state;
            entryLimite.Sensitive = state;
            entryDataNascimento.Sensitive = state;
            entryUltimaVenda.Sensitive = state;
            entryComissao.Sensitive = state;
            entryPassword.Sensitive = state;
            entryX64Password.Sensitive = state;
            checkRegisterChange.Sensitive = state;
            checkRegisterCancel.Sensitive = state;
            checkTransferencias.Sensitive = state;
            checkSupervisor.Sensitive = state;
            checkAbreGaveta.Sensitive = state;
            checkDesconto.Sensitive = state;
            checkConta.Sensitive = state;
            checkPartialPayment.Sensitive = state;
            checkNavigate.Sensitive = state;
            checkManager.Sensitive = state;
            entryMaxDiscount.Sensitive = state;
            entrySaleKeyId.Sensitive = state;
            comboUserGroup.Sensitive = state;
        }
        
        /// <summary>
        /// Resets the widgets to the create-mode defaults without touching user or entryNumero. If
        /// chkInternalConsumption was active, setting it to false re-enters its toggle handler,
        /// which returns at once.
        /// </summary>
        private void CleanEntrys()
        {
            entryNome.Text = string.Empty;
            textviewMorada.Buffer.Text = string.Empty;
            entryCPostal.Text = string.Empty;
            entryLocalidade.Text = string.Empty;
            entryCidade.Text = string.Empty;
            
            cbCountry.Active = Localization.GetCountryPosition();
            entryNif.Text = string.Empty;
            entryTelefone.Text = string.Empty;
            entryBI.Text = string.Empty;
            entryTelemovel.Text = string.Empty;
            entryEmail.Text = string.Empty;
            txtICCustomerKeyId.Text = string.Empty;
            chkInternalConsumption.Active = false;
            textviewObservacoes.Buffer.Text = string.Empty;
            chkIsResource.Active = false;
            chkShowOnlyOwnedEvents.Active = false;
            entryLimite.Text = string.Empty;
            entryDataNascimento.Text = string.Empty;
            entryUltimaVenda.Text = string.Empty;
            entryComissao.Text = string.Empty;
            entryPassword.Text = string.Empty;
            entryX64Password.Text = string.Empty;
            checkRegisterChange.Active = true;
            checkRegisterCancel.Active = true;
            checkTransferencias.Active = true;
            checkSupervisor.Active = true;
            checkAbreGaveta.Active = true;
            checkDesconto.Active = true;
            checkConta.Active = true;
            checkPartialPayment.Active = true;
            entryLastLogin.Text = string.Empty;
            entryNLogins.Text = string.Empty;
            checkNavigate.Active = false;
            checkManager.Active = true;
            cbStartupPasswordRequest.Active = true;
            cbFixUsers.Active = false;
            chkIsInactive.Active = false;
            //Printers
            entrySubTotalTerminal.Text = IniFile.Terminal.ToString();
            entryTotalTerminal.Text = IniFile.Terminal.ToString();
            cmbSubTotalDriver.Active = 0;
            cmbSubTotalPort.Active = 0;
            cmbTotalDriver.Active = 0;
            cmbTotalDriver.Active = 0;
            cmbTotalPort.Active = 0;
            txtSubTotalPrintCopies.Text = "1";
            txtTotalPrintCopies.Text = "1";
            txtSubTotalMap.Text = Constant.DOKSubtotal; //"Documento de Casa";
            txtTotalMap.Text = Constant.DOKInvoice; //"Documento de Venda";

            checkbutton1.Active = false;
            checkbutton2.Active = false;
            checkbutton3.Active = false;
            checkbutton4.Active = false;
            checkbutton5.Active = false;
            checkbutton6.Active = false;
            checkbutton7.Active = false;
            checkbutton8.Active = false;
            checkbutton9.Active = false;
            checkbutton10.Active = false;
            checkbutton11.Active = false;
            checkbutton12.Active = false;
            checkbutton13.Active = false;
            checkbutton14.Active = false;
            checkbutton15.Active = false;
            checkbutton16.Active = false;
            checkbutton17.Active = false;
            checkbutton18.Active = false;
            checkbutton19.Active = false;
            checkbutton20.Active = false;
            cmbDocumentTypes.Active = 0;
            cmbDocumentSeries.Active = 0;
            cmbDefaultBusinessAccount.Active = 0;
            
            cmbProfile.Active = 0;
            entryMaxDiscount.Text = "100";
            entrySaleKeyId.Text = "";
            PhotoFilePath = String.Empty;
            
            if (File.Exists(Constant.PathImageUsers + "default.png"))
                photo.Pixbuf = new Gdk.Pixbuf(Constant.PathImageUsers + "default.png", 100, 100, false);
            // -1 shows no group, so save leaves GroupId unchanged unless a group is picked.
            comboUserGroup.Active = -1;
        }

        /// <summary>
        /// Lets the user pick an image, copies it into the users image folder under the name
        /// cleaned by StringUtils.GetClearString, and shows it. An existing file with that name is
        /// not overwritten, and that existing file is shown instead. PhotoFilePath keeps the full
        /// source path; save reduces it to the same cleaned name. Errors are only logged.
        /// </summary>
        protected void LoadPhoto(XDctrButtonWT sender)
        {
            try
            {
                ImageSelectorDG imageSelector = new ImageSelectorDG(this);
                PhotoFilePath = imageSelector.GetImagePath();
                // An empty choice leaves PhotoFilePath empty, so save would store default.png.
                if (string.IsNullOrEmpty(PhotoFilePath))
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(10492));
                }
                string photoFilePath = PhotoFilePath;
                string fileName = StringUtils.GetClearString(System.IO.Path.GetFileName(photoFilePath));
                string newPath = Constant.PathImageUsers + fileName;
                // Creates the folder on first use, so the copy has a destination.
                if (!Directory.Exists(Constant.PathImageUsers))
                {
                    Directory.CreateDirectory(Constant.PathImageUsers);
                }
                if (!File.Exists(newPath))
                {
                    File.Copy(photoFilePath, newPath);
                }
                if (File.Exists(newPath))
                {
                    photo.Pixbuf = new Gdk.Pixbuf(newPath, 100, 100, false);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }
        
        /// <summary>
        /// Fills both driver combos with the kitchen driver list, so a combo index equals the list
        /// index; InsertUserPrinter stores that index as DriverId. Each port combo gets the
        /// installed printers, then the serial ports, then fixed device names chosen by platform. A
        /// failure is logged and leaves the combos partly filled.
        /// </summary>
        private void FillDevices()
        {
            try
            {
                for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
                {
                    cmbSubTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
                }
                for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
                {
                    cmbTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
                }
                for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                {
                    cmbSubTotalPort.AppendText(PrinterSettings.InstalledPrinters[i]);
                }
                for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++)
                {
                    cmbTotalPort.AppendText(PrinterSettings.InstalledPrinters[i]);
                }
                listComPorts = SerialPort.GetPortNames();
                for (int i = 0; i < listComPorts.Length; i++)
                {
                    cmbSubTotalPort.AppendText(listComPorts[i]);
                }
                for (int i = 0; i < listComPorts.Length; i++)
                {
                    cmbTotalPort.AppendText(listComPorts[i]);
                }
                // Windows platforms get LPT1 to LPT5 and USB001 to USB005; for i = 0 the names are
                // LPT1 and USB001.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        cmbSubTotalPort.AppendText("LPT" + (i + 1).ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbSubTotalPort.AppendText("USB00" + (i + 1).ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbTotalPort.AppendText("LPT" + (i + 1).ToString());
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbTotalPort.AppendText("USB00" + (i + 1).ToString());
                    }
                }
                else
                {
                    // Other platforms get /dev/usb/lp0 to lp4, /dev/usb0 to usb4 and /dev/lp0 to
                    // lp4, numbered from 0.
                    for (int i = 0; i < 5; i++)
                    {
                        cmbSubTotalPort.AppendText("/dev/usb/lp" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbSubTotalPort.AppendText("/dev/usb" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbSubTotalPort.AppendText("/dev/lp" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbTotalPort.AppendText("/dev/usb/lp" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbTotalPort.AppendText("/dev/usb" + i);
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        cmbTotalPort.AppendText("/dev/lp" + i);
                    }
                }
                // Copy counts start at 1.
                txtSubTotalPrintCopies.Text = "1";
                txtTotalPrintCopies.Text = "1";
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
            }
        }
        
        /// <summary>
        /// Rewrites the two printer slots of a user. Both slot rows are deleted by the ids
        /// GetUserPrinter returns. Each slot whose driver combo is not at index 0 is then saved
        /// again under the same id, so choosing driver index 0 removes that slot. Errors are only
        /// logged, and the user record is already saved when this runs.
        /// </summary>
        private void InsertUserPrinter(int userId)
        {
            try
            {
                // The command text deletes the xconfigprinters rows whose id is either slot id. It
                // is built by concatenating the two integer ids.
                string rawQuery = "delete from xconfigprinters where id = " + _printerController.GetUserPrinter(userId, 1).ToString() +
                        " or id = " + _printerController.GetUserPrinter(userId, 2).ToString() + ";";
                Db.CurrentDatabase.ExecuteCommand(rawQuery);

                if (cmbSubTotalDriver.Active != 0)
                {
                    _printer = new PrinterFixedBE();
                    _printer.Id = _printerController.GetUserPrinter(userId, 1);
                    // An empty terminal leaves TerminalId at its default. Other text goes through
                    // Convert.ToInt32, which throws on non-numbers; the catch below handles that.
                    if (entrySubTotalTerminal.Text != "")
                    {
                        _printer.TerminalId = Convert.ToInt32(entrySubTotalTerminal.Text);
                    }
                    if (cmbSubTotalDriver.ActiveText != "")
                    {
                        // DriverId keeps the combo index, and Driver keeps the string
                        // GetPrinterDriverString returns for it. OnIDTextInsert selects the combo
                        // by DriverId.
                        _printer.Driver = _printerController.GetPrinterDriverString(cmbSubTotalDriver.Active);
                        _printer.DriverId = cmbSubTotalDriver.Active;
                    }
                    // ActiveText of the combo entry, so a typed port is saved as well.
                    if (cmbSubTotalPort.ActiveText != "")
                    {
                        _printer.Port = cmbSubTotalPort.ActiveText;
                    }
                    _printer.PrinterMap = txtSubTotalMap.Text;
                    int num = 0;
                    // The copy count must be positive; 0, a negative number or unparsable text
                    // saves 1.
                    int.TryParse(txtSubTotalPrintCopies.Text, out num);
                    if (num > 0)
                    {
                        _printer.NumberCopies = num;
                    }
                    else
                    {
                        _printer.NumberCopies = 1;
                    }
                    _printerController.SavePrintingInformation(_printer, 1);
                }
                // Same steps for the total slot, saved as slot 2.
                if (cmbTotalDriver.Active != 0)
                {
                    _printer = new PrinterFixedBE();
                    _printer.Id = _printerController.GetUserPrinter(userId, 2);
                    if (entryTotalTerminal.Text != "")
                    {
                        _printer.TerminalId = Convert.ToInt32(entryTotalTerminal.Text);
                    }
                    if (cmbTotalDriver.ActiveText != "")
                    {
                        _printer.Driver = _printerController.GetPrinterDriverString(cmbTotalDriver.Active);
                        _printer.DriverId = cmbTotalDriver.Active;
                    }
                    if (cmbTotalPort.ActiveText != "")
                    {
                        _printer.Port = cmbTotalPort.ActiveText;
                    }
                    _printer.PrinterMap = txtTotalMap.Text;
                    int num = 0;
                    int.TryParse(txtTotalPrintCopies.Text, out num);
                    if (num > 0)
                    {
                        _printer.NumberCopies = num;
                    }
                    else
                    {
                        _printer.NumberCopies = 1;
                    }
                    _printerController.SavePrintingInformation(_printer, 2);
                }
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
            }
        }
        
        /// <summary>
        /// Uses the configuration's Printer1 to Printer20 names as labels. A null name keeps the
        /// label built in MyBuild, and a null configuration leaves all labels unchanged.
        /// </summary>
        private void UpdatePrinterNames()
        {
            XConfigBE config = new XConfigBE();
            XConfigMemoryHelper _xconfigMemory = new XConfigMemoryHelper();
            config = _xconfigMemory.Get(IniFile.ConfigID);
            if (config != null)
            {
                if (config.Printer1 != null)
                {
                    checkbutton1.Label = config.Printer1;
                }
                if (config.Printer2 != null)
                {
                    checkbutton2.Label = config.Printer2;
                }
                if (config.Printer3 != null)
                {
                    checkbutton3.Label = config.Printer3;
                }
                if (config.Printer4 != null)
                {
                    checkbutton4.Label = config.Printer4;
                }
                if (config.Printer5 != null)
                {
                    checkbutton5.Label = config.Printer5;
                }
                if (config.Printer6 != null)
                {
                    checkbutton6.Label = config.Printer6;
                }
                if (config.Printer7 != null)
                {
                    checkbutton7.Label = config.Printer7;
                }
                if (config.Printer8 != null)
                {
                    checkbutton8.Label = config.Printer8;
                }
                if (config.Printer9 != null)
                {
                    checkbutton9.Label = config.Printer9;
                }

                if (config.Printer10 != null)
                {
                    checkbutton10.Label = config.Printer10;
                }
                if (config.Printer11 != null)
                {
                    checkbutton11.Label = config.Printer11;
                }
                if (config.Printer12 != null)
                {
                    checkbutton12.Label = config.Printer12;
                }
                if (config.Printer13 != null)
                {
                    checkbutton13.Label = config.Printer13;
                }
                if (config.Printer14 != null)
                {
                    checkbutton14.Label = config.Printer14;
                }
                if (config.Printer15 != null)
                {
                    checkbutton15.Label = config.Printer15;
                }
                if (config.Printer16 != null)
                {
                    checkbutton16.Label = config.Printer16;
                }
                if (config.Printer17 != null)
                {
                    checkbutton17.Label = config.Printer17;
                }
                if (config.Printer18 != null)
                {
                    checkbutton18.Label = config.Printer18;
                }
                if (config.Printer19 != null)
                {
                    checkbutton19.Label = config.Printer19;
                }
                if (config.Printer20 != null)
                {
                    checkbutton20.Label = config.Printer20;
                }
            }
        }
        
        private void InitializeCombos()
        {
            _listDocType = _docTypesControl.GetAll();
            _listDocSeries = _docSeriesControl.GetAll()
                .Where(s=>!s.Inactive && !s.Offline && s.SourceBilling != (int)SourceBilling.I && s.SourceBilling != (int)SourceBilling.Z).ToList();
            cmbDocumentTypes.AppendText("(" + Language.Translate(10493) + ")"); //nenhum
            for (int i = 0; i < _listDocType.Count; i++)
            {
                cmbDocumentTypes.AppendText(_listDocType[i].Description);
            }
            
            cmbDocumentSeries.AppendText("(" + Language.Translate(10493) + ")"); //nenhuma
            for (int i = 0; i < _listDocSeries.Count; i++)
            {
                cmbDocumentSeries.AppendText(_listDocSeries[i].Description);
            }
            
            RefreshComboGroups();
        }
        
        /// <summary>
        /// Linear search for a series id in the filtered list, returning its list position or -1.
        /// Callers add 1 for the none entry.
        /// </summary>
        private int GetSerieComboIndex(int id)
        {
            for (int i = 0; i < _listDocSeries.Count; i++)
            {
                 if (_listDocSeries[i].Id == id)
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// Same search over the document types.
        /// </summary>
        private int GetDocTypeComboIndex(int id)
        {
            for (int i = 0; i < _listDocType.Count; i++)
            {
                if (_listDocType[i].Id == id)
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// Records the focused widget and enables the keyboard button only for four exact types:
        /// Gtk.Entry, Gtk.TextView, FormatedEntryWT and EntryXD, and only while IsFocus is true.
        /// GetType() equality does not match subclasses. Any other sender leaves the button
        /// disabled and keeps the previous currentFocusedObject.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }
        
        /// <summary>
        /// Opens the matching on-screen keyboard for the recorded widget, dispatching on its exact
        /// type. A Gtk.Entry named XDctrNumbersEntry, or an EntryXD not in text format, gets the
        /// numeric keyboard, whose result is written back as a decimal string. Other entries and
        /// text views get KeyboardWT, which receives the widget by ref.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
                {
                    Gtk.Entry dialogEntry = currentFocusedObject as Gtk.Entry;
                    // This name marks the inner entry of a numeric widget, and such entries get
                    // the numeric keyboard.
                    if (dialogEntry.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT xdctrNumericKeyboard =
                            new XDctrNumericKeyboardWT(this, "", false, "");
                        decimal value = (decimal)xdctrNumericKeyboard.Run();
                        dialogEntry.Text = value.ToString();
                    }
                    else
                    {
                        Gtk.Entry dialogEntry2 = currentFocusedObject as Gtk.Entry;
                        // KeyboardWT receives the entry by ref and edits it; ShowAll then shows
                        // this window's widgets again.
                        new KeyboardWT(this, ref dialogEntry2);
                        this.ShowAll();
                    }
                }
                else
                {
                    if (currentFocusedObject.GetType() == typeof(EntryXD))
                    {
                        EntryXD entryXD = currentFocusedObject as EntryXD;
                        if (entryXD.Format == EntryXD.FormatType.Text)
                        {
                            var dialogEntry = currentFocusedObject as Gtk.Entry;
                            new KeyboardWT(this, ref dialogEntry);
                            this.ShowAll();
                        }
                        else
                        {
                            XDctrNumericKeyboardWT xdctrNumericKeyboard =
                                new XDctrNumericKeyboardWT(this, "", false, "");
                            decimal value = (decimal)xdctrNumericKeyboard.Run();
                            entryXD.Text = value.ToString();
                        }
                        // Keyboard input does not raise the key release that normally loads an id,
                        // so the id box is loaded explicitly here.
                        if (entryXD.Name == "entryNumero")
                        {
                            OnIDTextInsert(entryXD, null);
                        }
                    }
                    else
                    {
                        // Text views get the text keyboard as a modal window; there is no numeric
                        // case for them.
                        if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                        {
                            Gtk.TextView dialogTextView = currentFocusedObject as Gtk.TextView;
                            KeyboardWT dialog2 = new KeyboardWT(this, ref dialogTextView);
                            dialog2.Modal = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Reloads the groups and rebuilds the combo's renderer and model from scratch, so repeated
        /// calls do not stack renderers. Rows follow _userGroupList order, which keeps combo index
        /// equal to list index. The loaded user's group is then reselected, or the selection is
        /// cleared.
        /// </summary>
        public void RefreshComboGroups()
        {
            _userGroupList = _userGroupProvider.GetAll();
            comboUserGroup.Clear();
            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            comboUserGroup.PackStart(cell, false);
            comboUserGroup.AddAttribute(cell, "text", 0);
            Gtk.ListStore store = new Gtk.ListStore(typeof(string));
            comboUserGroup.Model = store;

            for (int i = 0; i < _userGroupList.Count; i++)
            {
                store.AppendValues(_userGroupList[i].Description);
            }
            if (user != null)
            {
                comboUserGroup.Active = GetGroupListIndex(user.GroupId);
            }
            else
            {
                comboUserGroup.Active = -1;
            }
        }
        
        /// <summary>
        /// Position of the group id in _userGroupList, or -1 when the list is missing or holds no
        /// such id. If ids repeat, the first match wins.
        /// </summary>
        public int GetGroupListIndex(int groupId)
        {
            int index = -1;
            if (_userGroupList != null)
            {
                for (int i = 0; i < _userGroupList.Count; i++)
                {
                    if (_userGroupList[i].Id == groupId)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
    }
}
