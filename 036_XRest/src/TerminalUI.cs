/*
 * A window that loads, shows and edits the settings of one terminal: general options, printers,
 * cash drawer, display, trade balance, scanner, the X64 device, and cash and TPA machines. The
 * constructor builds the widgets and creates every data provider on one cloned database. It loads
 * the terminal whose id is in the ini file and fills the driver and port combos from global driver
 * lists and from the serial ports and printers found on this machine. It then reads the X64 base
 * config file and sets the cash and TPA machine selectors. When the window is closed, the print
 * system and keyboard command list are refreshed before it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using NLog;
using RalnoRa.PosDevices;


namespace XRest
{
    public partial class TerminalUI : Gtk.Window
    {
        #region Widgets

        private Gtk.Fixed fix;
        private Gtk.VBox vbox2;
        private Gtk.ScrolledWindow ScroolBarLarge;
        private Gtk.HBox hbox1;
        private Gtk.VBox vbox7;
        private NotebookXD notebook1;
        private Gtk.VBox vbox5;
        private Gtk.HBox hbox2;
        private Gtk.Label lblTerminalId;
        /// <summary>
        /// Spin button holding the id of the terminal being edited; the cash and TPA machine logic
        /// compares its text with the local terminal id from the ini file.
        /// </summary>
        private Gtk.SpinButton txtTerminalId;
        private Gtk.HBox hbox3;
        private Gtk.Label lblDescription;
        private XDctrTextWT txtDescription;
        private Gtk.HBox hboxLicense;
        private XDctrButtonWT btnLicense;
        private Gtk.HBox hboxWarehouse;
        private Gtk.Label lbWarehouse;
        private Gtk.ComboBox cmbWarehouse;
        private Gtk.HBox hboxTerminalSeries;
        private Gtk.Label lblTerminalSeries;
        private Gtk.ComboBox cbTerminalSeries;
        private Gtk.HBox hbox15;
        private Gtk.Label lblSaleZone;
        private Gtk.HBox hbox21;
        private Gtk.Label lblBar;
        private XDctrNumbersWT txtBar;
        private Gtk.HBox hbox7;
        private Gtk.Label lblDefaultWaiterId;
        private XDctrNumbersWT txtDefaultWaiterId;
        private Gtk.HBox hbox9;
        private Gtk.Label labelDefaultObjectId;
        private XDctrNumbersWT txtDefaultObjectId;
        private Gtk.HBox hbox13;
        private Gtk.Label labelDefaultDocumentId;
        private Gtk.ComboBox cmbDefaultDocument;
        private Gtk.HBox hbox11;
        private Gtk.Label labelDefaultSerieId;
        private Gtk.ComboBox cmbDefaultSerie;
        private Gtk.ComboBox cmbDefaultBusinessAccount;
        private Gtk.HBox hbox111;
        private Gtk.Label labelDefaultCurrencyId;
        private Gtk.ComboBox cmbDefaultCurrency;
        private Gtk.HBox hbox12;
        private Gtk.Label labelInitialPage;
        private XDctrNumbersWT txtInitialPage;
        private Gtk.CheckButton chkStartWithTables;
        private Gtk.HBox hboxFamixInitialGroupId;
        private Gtk.CheckButton chkUseFamixInitialGroupId;
        private Gtk.CheckButton chkCustomerSelectionConfirmation;
        private XDctrNumbersWT txtFamixInitialGroupId;
        private Gtk.HBox hbox16;
        private Gtk.Label labelTables;
        private Gtk.RadioButton rdbtnBoardTypeSimple;
        private Gtk.RadioButton rdbtnBoardTypeImage;
        private Gtk.HBox hbox17;
        private Gtk.Label lbBackup;
        private XDctrNumbersWT txBackup;
        private NotebookXD notebook2;
        private Gtk.VBox vbox4;
        private Gtk.HBox hboxFC;
        private Gtk.CheckButton ckBlind;
        private Gtk.HBox hbox22;
        private Gtk.Label lbTries;
        private XDctrNumbersWT entryTries;
        private Gtk.CheckButton ckBlockCashier;
        private Gtk.HBox hbox23;
        private Gtk.Label lbErrorMarge;
        private XDctrNumbersWT entryMargin;
        private NotebookXD notebook3;
        private Gtk.VBox vbox6;
        private Gtk.CheckButton chkX64;
        private Gtk.VBox vbox3;
        private Gtk.VBox X64Controls;
        private Gtk.HBox hbox19;
        private Gtk.Label labelX64Lic;
        private XDctrTextWT entryX64Lic;
        private Gtk.HBox hbox24;
        private Gtk.Label labelX64Port;
        /// <summary>
        /// Filled only from listComPorts, in the same order, so its positions match that array's
        /// indices.
        /// </summary>
        private Gtk.ComboBoxEntry cmbX64Port;
        private Gtk.HBox hbox25;
        private Gtk.Label lblX64Speed;
        private Gtk.ComboBox cmbX64Speed;
        private Gtk.HBox hbox26;
        private Gtk.Fixed fixed1;
        private XDctrButtonWT buttonX64Advanced;
        private Gtk.VBox vbox8;
        private NotebookXD notebook4;
        private Gtk.Table table4;
        private Gtk.ComboBox cmbDisplayDriver;
        private Gtk.ComboBox cmbDrawerDriver;
        private Gtk.ComboBox cmbOtherDriver;
        private Gtk.ComboBoxEntry cmbOtherPort;
        private Gtk.ComboBoxEntry cmbScannerPort;
        private Gtk.ComboBoxEntry cmbVideoPort;
        private Gtk.ComboBox cmbSubTotalDriver;
        private Gtk.ComboBoxEntry cmbSubTotalPort;
        private Gtk.ComboBox cmbTotalDriver;
        private Gtk.ComboBoxEntry cmbTotalPort;
        private Gtk.ComboBox cmbTradeBalanceDriver;
        private XDctrNumbersWT entryOtherTerminal;
        private XDctrNumbersWT entrySubTotalTerminal;
        private XDctrNumbersWT entryTotalTerminal;
        private XDctrNumbersWT entryDeliverySubTotalTerminal;
        private Gtk.ComboBox cmbDeliverySubTotalDriver;
        private Gtk.ComboBoxEntry cmbDeliverySubTotalPort;
        private Gtk.Entry entryDeliverySubTotalMap;
        private XDctrNumbersWT entryDeliverySubTotalQuantityCopies;
        private XDctrNumbersWT entryDeliveryTotalTerminal;
        private Gtk.ComboBox cmbDeliveryTotalDriver;
        private Gtk.ComboBoxEntry cmbDeliveryTotalPort;
        private Gtk.Entry entryDeliveryTotalMap;
        private XDctrNumbersWT entryDeliveryTotalQuantityCopies;
        private Gtk.Fixed fixed10;
        private Gtk.Fixed fixed11;
        private Gtk.Fixed fixed13;
        private XDctrButtonWT btDisplayAdd;
        private Gtk.Fixed fixed14;
        private Gtk.Fixed fixed15;
        private Gtk.Fixed fixed16;
        private XDctrButtonWT buttonExtraPrinters;
        private Gtk.Fixed fixed3;
        private Gtk.Fixed fixed4;
        private Gtk.Fixed fixed5;
        private Gtk.Fixed fixed6;
        private Gtk.Fixed fixed7;
        private Gtk.Fixed fixed9;
        private Gtk.HBox hbox30;
        private Gtk.ComboBoxEntry cmbTradeBalancePort;
        private Gtk.HBox hbox31;
        private Gtk.ComboBoxEntry cmbDisplayPort;
        private Gtk.HBox hbox32;
        private Gtk.ComboBoxEntry cmbDrawerPort;
        private Gtk.Label labelCloses;
        private Gtk.Label labelDisplay;
        private Gtk.Label labelDrawer;
        private Gtk.Label labelDriver;
        private Gtk.Label labelPort;
        private Gtk.Label labelPrintingCopies;
        private Gtk.Label labelReports;
        private Gtk.Label labelSubtotals;
        private Gtk.Label labelTerminalPrinter;
        private Gtk.Label labelVideo;
        private Gtk.Label labelTotals;
        private Gtk.Label labelTradeBalance;
        private Gtk.Label labelTradeBalance1;
        private Gtk.Entry txtOtherMap;
        private XDctrNumbersWT txtOtherPrintCopies;
        private Gtk.Entry txtSubTotalMap;
        private XDctrNumbersWT txtSubTotalPrintCopies;
        private Gtk.Entry txtTotalMap;
        private XDctrNumbersWT txtTotalPrintCopies;
        private NotebookXD notebook5;
        private Gtk.VBox vbox36;
        private Gtk.Label labelPathEXE;
        private Gtk.HBox hbox37;
        private Gtk.Entry txtExternalApplication;
        private XDctrButtonWT buttonExternalApplication;
        private NotebookXD notebook6;
        private Gtk.CheckButton chkOnlinePrint;
        private Gtk.CheckButton chkDirectBarcode;
        private Gtk.CheckButton chkAltBarcode;
        private Gtk.CheckButton chkHideBCInput;
        private Gtk.CheckButton chkOnlyKeyboard;
        private Gtk.CheckButton chkAutoShowVirtualKeyboard;
        private Gtk.CheckButton chkCloseMessages;
        private Gtk.CheckButton chkReasonsCancellation;
        private Gtk.CheckButton chkShowCustomerBoard;
        private Gtk.CheckButton chkShowFacObs;
        private Gtk.VBox vbox9;
        private Gtk.CheckButton chkRequestBarNumber;
        private Gtk.CheckButton chkUnlimitedNumberTables;
        private Gtk.CheckButton chkReadNumberOnly;
        private Gtk.CheckButton chkCardSystem;
        private Gtk.CheckButton chkCardSystemDelay;
        private XDctrNumbersWT txtCardSystemDelay;
        private Gtk.CheckButton chkShowConsumption;
        private Gtk.CheckButton chkAskNumberPersons;
        private Gtk.CheckButton chkPriceIncome;
        private Gtk.CheckButton chkOnlineVat;
        private Gtk.CheckButton chkButtonLongPress;
        private Gtk.CheckButton chkDocumentSortMode;
        private Gtk.CheckButton chkRequestVatOnAccount;
        private Gtk.CheckButton chkPrintOrdeOnCloseAccount;
        private Gtk.CheckButton chknTransferGuideMustBePrinted;
        private Gtk.CheckButton chkAssignToMenu;
        private Gtk.CheckButton chkShowTableTime;
        private Gtk.CheckButton chkCheckDocumentReference;
        private Gtk.CheckButton chkAutoRecalculateDocument;
        private Gtk.CheckButton chkShowLastSaleInformation;
        private Gtk.CheckButton chkSaveCustomerOnTables;
        private Gtk.CheckButton chkPartialTransfersSendCustomer;
        private Gtk.CheckButton chkTransfersSendCustomer;
        private Gtk.CheckButton chkRecalculateOnTransfer;
        private Gtk.CheckButton chkSoundOnMessages;
        private Gtk.CheckButton chkNameTableWithCustomer;
        private Gtk.CheckButton chkShowUserOnBoards;
        private Gtk.CheckButton chkAlwaysAskAlternativeTable;
        private Gtk.CheckButton chkFamixShowGroupItemsOnly;
        private Gtk.CheckButton chkShowPriceInItemsButtons;
        private Gtk.CheckButton chkUseShortDescription;
        private Gtk.CheckButton chkFamixShowNavigationBar;
        private Gtk.CheckButton chkFamixShowMultiLevelBar;
        private Gtk.CheckButton chkFamixSortItemGroupsByName;
        private Gtk.CheckButton chkFamixSortItemsByName;
        private Gtk.CheckButton chkSubtotalMaintainsBoard;
        private Gtk.CheckButton chkGraficTableSelection;
        private Gtk.CheckButton chkShowLineDiscount;
        private Gtk.CheckButton chkHideGridControls;
        private Gtk.CheckButton chkKeepTableArrowOrders;
        private XDctrButtonWT buttonTestPrinterSubTotal;
        private XDctrButtonWT buttonTestPrinterTotal;
        private XDctrButtonWT buttonTestPrinterOther;
        private XDctrButtonWT buttonTestDeliveryPrinterSubTotal;
        private XDctrButtonWT buttonTestDeliveryPrinterTotal;
        private Gtk.HBox hbox38;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonClose;
        private XDctrButtonWT buttonSave;
        private XDctrButtonWT btnEmailConfiguration;
        private XDctrButtonWT btnDropboxConfig;
        private XDctrButtonWT btnMobileDevicesConfig;
        private XDctrButtonWT btnSecondScreenConfig;
        private XDctrButtonWT btnCustomerItemWeight;
        private XDctrButtonWT btnLangConfigButton;
        private XDctrButtonWT btnEntityObsConfig;
        private XDctrButtonWT btnWarehouseConfig;
        private XDctrButtonWT btnDallasConfig;
        private XDctrButtonWT btnPriceTablePriorities;
        private XDctrButtonWT btnXPrinters;
        private XDctrButtonWT btnDocDefaults;
        private Gtk.Label labelGridTextSize;
        private Gtk.Label labelGridCellHeigh;
        private XDctrNumbersWT entryGridTextSize;
        private XDctrNumbersWT entryGridCellHeight;
        private Gtk.Label labelFontSizePizzaItems;
        private XDctrNumbersWT entryFontSizePizzaItems;

        #endregion

        #region Private fields

        /// <summary>
        /// Terminal being edited; set to an empty TerminalBE if loading by id throws.
        /// </summary>
        private RalnoRa.Entities.TerminalBE _terminal;
        private RalnoRa.Data.TerminalProvider _terminalProvider;
        private RalnoRa.Business.PrinterFixedBO _printerControl;
        private List<RalnoRa.Entities.WarehouseBE> _warehouseList;
        private X64BaseConf _x64BaseConfig;

        public static string _initialDisplayMessage;
        public static string _finalDisplayMessage;
        public static int _displayTimout;
        public static bool _dspLicenceMsg;

        /// <summary>
        /// Serial port names read once at construction; the X64 port selection relies on its order
        /// matching cmbX64Port.
        /// </summary>
        string[] listComPorts;

        private RalnoRa.Data.DocumentTypeProvider _docTypesControl;
        private RalnoRa.Data.DocumentSeriesProvider _docSeriesControl;
        private List<XConfigDocumentsTypesBE> _listDocType;
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        /// <summary>
        /// Accounts offered for online cashier linking; entry 0 is always a placeholder with Id 0,
        /// followed by the accounts that report IsOnlineCashier.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;

        private bool BlindCloseActive;
        private Gtk.CheckButton cbkAutoTableRefresh;
        private object currentFocusedObject;
        private CheckButton chkHideCashOpening;
        private XDctrNumbersWT txtSaleZone = new XDctrNumbersWT();
        private Entry txtEstablishmentFE = new Entry();
        private Gtk.ComboBox cbCashMachine;
        private XDctrButtonWT btCashMachine;
        private RalnoRa.ICashMachine _currentCashMachine;

        //TPA Machine
        private Gtk.ComboBox cbTpaMachine;
        private XDctrButtonWT btTpaMachine;
        private RalnoRa.PosDevices.ITpaMachine _currentTpaMachine;

        /// <summary>
        /// Reads the stored cash and TPA machine config of a terminal other than the local one.
        /// </summary>
        readonly RalnoRa.Data.ConfigProvider _configProvider = new RalnoRa.Data.ConfigProvider();

        /// <summary>
        /// 21 flags, replaced in the constructor by the loaded terminal's TerminalMisc.XPrinter
        /// array.
        /// </summary>
        private bool[] XPrinters = new bool[21];
        private Gtk.Window parentWindow;
        #endregion

        /// <summary>
        /// Setup order matters: widgets first, then handlers, then providers, then the terminal
        /// load, then combo contents, then selected values, which depend on the items already being
        /// in the combos.
        /// </summary>
        public TerminalUI(Gtk.Window parent)
            : base(Gtk.WindowType.Toplevel)
        {
            this.parentWindow = parent;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Normal;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            // One cloned database is shared by every provider this window creates, so its queries
            // use a separate connection object from Db.CurrentDatabase.
            var localDB = Db.CurrentDatabase.Clone();
            // A null result from GetAll is treated as an empty list, so the account list below
            // holds at least the placeholder.
            var accounts = (new BusinessAccountProvider(localDB).GetAll()
                                          ?? new List<BusinessAccount>());
            this._onlineCashierAccounts = new List<BusinessAccount>() { new BusinessAccount() { Id=0,Name= Language.Translate(10493) } }; // Sem conta associada
            this._onlineCashierAccounts.AddRange(
                accounts.Where(b => b.IsOnlineCashier())
            );


            // Must run before any widget use below, because the widget fields have no initializers
            // where they are declared.
            MyBuild();
            ActivateKeyboardEvents();

            this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);
            // Attached before the spin value is set from the ini file, so that later assignment
            // can raise this handler too.
            this.txtTerminalId.ValueChanged += OnTxtTerminalIdValueChanged;

            // Makes the error-margin entry use decimal formatting instead of the control's
            // default.
            this.entryMargin.FormatationType = XDctrNumbersWT.FormatType.Decimal;

            // Printer - CONFIG
            this._printerControl = new RalnoRa.Business.PrinterFixedBO(localDB);
            // Document type and series providers feed FillDocumentsSeries, called just below.
            this._docTypesControl = new RalnoRa.Data.DocumentTypeProvider(localDB);
            this._docSeriesControl = new DocumentSeriesProvider(localDB);
            this._terminalProvider = new TerminalProvider(localDB);
            this._terminal = new TerminalBE();

            // Driver-change handlers rewrite map file names and port lists; they are wired before
            // the driver items are appended.
            this.cmbTotalDriver.Changed += OnCmbTotalDriverChanged;
            this.cmbSubTotalDriver.Changed += OnCmbSubTotalDriverChanged;
            this.cmbOtherDriver.Changed += OnCmbOtherDriverChanged;

            this.cmbDeliveryTotalDriver.Changed += OnCmbTotalDeliveryDriverChanged;
            this.cmbDeliverySubTotalDriver.Changed += OnCmbSubTotalDeliveryDriverChanged;

            // Machines
            if (this.cbCashMachine != null)
            {
                // Handlers and the current machine are taken only when the combo exists.
                this.cbCashMachine.Changed += this.cbCashMachine_Changed;
                this.btCashMachine.Clicked += this.btCashMachine_Clicked;
                this._currentCashMachine = CashMachine.Current;
            }
            if (this.cbTpaMachine != null)
            {
                this.cbTpaMachine.Changed += this.cbTpaMachine_Changed;
                this.btTpaMachine.Clicked += this.btTpaMachine_Clicked;
                this._currentTpaMachine = TpaMachine.Current;
            }

            //List available documents/series on POS
            this.FillDocumentsSeries();

            // List warehouses
            this.FillWarehouses();


            #region SHOWING TERMINAL INFORMATION

            if (this.txtTerminalId != null)
            {
                // Shows the local terminal first; editing another terminal starts from this value.
                this.txtTerminalId.Value = IniFile.Terminal;
            }

            try
            {
                // Parses the spin text as an integer; a parse failure or a provider exception
                // drops into the catch, which keeps an empty TerminalBE and logs the error.
                this._terminal = this._terminalProvider.Get(Convert.ToInt32(this.txtTerminalId.Text));
                this.FillTerminalInformation();
            }
            catch (Exception ex)
            {
                this._terminal = new TerminalBE();
                Log.Write(ex);

            }

            #endregion

            //Fill Printers Driver
            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                // All five printer driver combos get the same KitchenPrintersDriversList in the
                // same order, so a combo position equals a list index.
                this.cmbSubTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }

            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                this.cmbTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }

            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                this.cmbOtherDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }

            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                this.cmbDeliverySubTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }

            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                this.cmbDeliveryTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }


            //Fill X64 Speeds

            XPrinters = _terminal.TerminalMisc.XPrinter;

            // Only two baud rates are offered; index 0 is 19200 and index 1 is 38400, with 19200
            // as the default.
            cmbX64Speed.AppendText("19200");
            cmbX64Speed.AppendText("38400");
            cmbX64Speed.Active = 0;

            //Fill Drawers Driver
            for (int i = 0; i < GlobalVars.DrawerDriversList.Length; i++)
            {
                this.cmbDrawerDriver.AppendText(GlobalVars.DrawerDriversList[i]);
            }

            //Fill Display Driver
            for (int i = 0; i < GlobalVars.DisplayDriversList.Length; i++)
            {
                this.cmbDisplayDriver.AppendText(GlobalVars.DisplayDriversList[i]);
            }

            //Fill Trade Balance Driver
            for (int i = 0; i < GlobalVars.TradeBalanceDriversList.Length; i++)
            {
                this.cmbTradeBalanceDriver.AppendText(GlobalVars.TradeBalanceDriversList[i]);
            }


            //Fill ports
            listComPorts = SerialPort.GetPortNames();
            // The drawer port list starts with a translated entry, then installed printers, then
            // serial ports, then the platform ports added further down.
            this.cmbDrawerPort.AppendText(Language.Translate(45691));

            foreach (String str in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                this.cmbDrawerPort.AppendText(str);

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbDrawerPort.AppendText(listComPorts[i]);
            }

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbDisplayPort.AppendText(listComPorts[i]);
            }

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbTradeBalancePort.AppendText(listComPorts[i]);
            }

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbScannerPort.AppendText(listComPorts[i]);
            }

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbVideoPort.AppendText(listComPorts[i]);
            }

            for (int i = 0; i < listComPorts.Length; i++)
            {
                this.cmbX64Port.AppendText(listComPorts[i]);
            }


            #region Fill SET Values

            if (_terminal != null)
            {
                // The X64 checkbox reflects the stored terminal only while license protection has
                // not expired; otherwise it keeps its built state.
                if (!SolroMex.IsActiveProtectionExpired)
                {
                    this.chkX64.Active = _terminal.HasX64Device;
                }

                // A null base config leaves the X64 licence, port and speed at their defaults.
                _x64BaseConfig = X64.GetConfigBase(Constant.PathXml + "baseconf.xml");

                if (_x64BaseConfig != null)
                {
                    this.entryX64Lic.Text = _x64BaseConfig.Licence.ToString();

                    for (int i = 0; i < listComPorts.Length; i++)
                    {
                        // Matches "COM" plus the stored port number, so ComPort 3 selects the
                        // entry "COM3"; if no name matches, the selection is left unchanged.
                        if (("COM" + _x64BaseConfig.ComPort) == listComPorts[i])
                        {
                            this.cmbX64Port.Active = i;
                        }
                    }

                    // Any stored baud rate other than 19200, including 38400 or an unexpected
                    // value, selects index 1.
                    if (_x64BaseConfig.Baudrate == 19200)
                    {
                        this.cmbX64Speed.Active = 0;
                    }
                    else
                    {
                        this.cmbX64Speed.Active = 1;
                    }


                }

            }

            #endregion

            //Fill Ports
            if (Environment.OSVersion.Platform == PlatformID.Win32NT ||
                Environment.OSVersion.Platform == PlatformID.Win32S ||
                Environment.OSVersion.Platform == PlatformID.Win32Windows ||
                Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                //LTP
                for (int i = 0; i < 5; i++)
                {
                    // On Windows-family platforms the drawer list gains LPT1 to LPT5; i + 1 makes
                    // the names one-based.
                    this.cmbDrawerPort.AppendText("LPT" + (i + 1));
                }

                //USB
                for (int i = 0; i < 5; i++)
                {
                    // Then USB001 to USB005, also one-based.
                    this.cmbDrawerPort.AppendText("USB00" + (i + 1));
                }
            }
            else
            {
                //LTP
                for (int i = 0; i < 5; i++)
                {
                    // On other platforms the drawer list gains zero-based device paths:
                    // /dev/usb/lp0 to /dev/usb/lp4 here, then /dev/usb0 to /dev/usb4 and /dev/lp0
                    // to /dev/lp4.
                    this.cmbDrawerPort.AppendText("/dev/usb/lp" + i);
                }

                //USB
                for (int i = 0; i < 5; i++)
                {
                    this.cmbDrawerPort.AppendText("/dev/usb" + i);
                }

                //LTP
                for (int i = 0; i < 5; i++)
                {
                    this.cmbDrawerPort.AppendText("/dev/lp" + i);
                }
            }


            //FILL Printers
            FillPrinters();

            //FILL DEVICES
            FillDevices();

            //END LOAD

            cmbDisplayDriver.Changed += (a, b) =>
            {
                // The display messages button is enabled for every display driver except the one
                // at index 0.
                if (cmbDisplayDriver.Active == 0)
                    btDisplayAdd.Sensitive = false;
                else
                    btDisplayAdd.Sensitive = true;
            };

            //BUTTON DISPLAY EXEMPLE
            this.btDisplayAdd.Clicked += (a) =>
            {
                // The driver at index 37 opens the messages dialog with 16; every other index uses
                // 20.
                if (cmbDisplayDriver.Active == 37) //POWERCOM
                {
                    new DisplayMessagesUI(_terminal, this, 16);
                }
                else
                {
                    new DisplayMessagesUI(_terminal, this, 20);
                }

            };

            buttonExtraPrinters.Clicked += a =>
            {
                // Opens the extra printers dialog with this window as its owner, then hides this
                // window.
                new XConfigExtraPrintersDG(this);
                this.HideAll();
            };

            // CASH MACHINE CONFIG
            this.UpdateCashMachineUI();

            // TPA MACHINE CONFIG
            this.UpdateTpaMachineUI();

            // Offline, the terminal id is locked to the local terminal.
            if (GlobalVars.IsOffline)
                SetOfflineMode();

            // The ini setting is trimmed and upper-cased before comparing, so " fullscreen " also
            // matches.
            if (RalnoRa.Utils.IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                this.Fullscreen();
            }
        }
        /// <summary>
        /// Sets the cash machine combo and config button; does nothing unless the cash machine
        /// module is licensed and protection has not expired. For the local terminal it shows the
        /// running machine; for any other terminal it shows that terminal's stored driver, read
        /// only.
        /// </summary>
        private void UpdateCashMachineUI()
        {
            if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.CashMachine))
                return;
            if (SolroMex.IsActiveProtectionExpired)
                return;


            // Combo positions are treated as indices into CashMachine.AllMachines; with no
            // configured machine, entry 0 is selected.
            cbCashMachine.Active = CashMachine.HasConfiguredMachine ? CashMachine.AllMachines.IndexOf(CashMachine.Current) : 0;

            // Enables configuration only when the current machine offers a config operation; this
            // line never disables the button.
            if (CashMachine.Current?.ShowConfigOperation != null)
                btCashMachine.Sensitive = true;

            // The running machine can be changed only when the edited terminal is the local one.
            if (IniFile.Terminal == Convert.ToInt32(txtTerminalId.Text))
            {
                this.cbCashMachine.Sensitive = true;
            }
            else
            {
                this.cbCashMachine.Sensitive = false;
                this.btCashMachine.Sensitive = false;
                // For another terminal, its stored config is loaded by terminal id and the combo
                // is set to the machine whose type name equals SelectedDriver; with no match
                // FindIndex returns -1, leaving no item selected.
                var config = new RalnoRa.Entities.CashMachineConfig() { Terminal = this._terminal.Id };
                this._configProvider.Get(config);

                this.cbCashMachine.Active = CashMachine.AllMachines.FindIndex(
                                                            c => c.GetType().Name == config.SelectedDriver
                                                        );
            }

        }

        /// <summary>
        /// Same rules as the cash machine UI, applied to the TPA module, TpaMachine.AllMachines and
        /// the stored TpaMachineConfig of a non-local terminal.
        /// </summary>
        private void UpdateTpaMachineUI()
        {

            if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TpaMachine))
                return;
            if (SolroMex.IsActiveProtectionExpired)
                return;

            // Entry 0 is chosen when no TPA machine is configured; otherwise the current machine's
            // index in AllMachines.
            cbTpaMachine.Active = TpaMachine.HasConfiguredMachine ? TpaMachine.AllMachines.IndexOf(TpaMachine.Current) : 0;

            if (TpaMachine.Current?.ShowConfigOperation != null)
                btTpaMachine.Sensitive = true;

            if (IniFile.Terminal == Convert.ToInt32(txtTerminalId.Text))
            {
                this.cbTpaMachine.Sensitive = true;
            }
            else
            {
                this.cbTpaMachine.Sensitive = false;
                this.btTpaMachine.Sensitive = false;
                var config = new RalnoRa.Entities.TpaMachineConfig() { Terminal = this._terminal.Id };
                // Fills the config with the stored values for that terminal; a SelectedDriver
                // matching no type name gives index -1.
                this._configProvider.Get(config);

                this.cbTpaMachine.Active = TpaMachine.AllMachines.FindIndex(
                    c => c.GetType().Name == config.SelectedDriver
                    );
            }
        }
        /// <summary>
        /// Forces the id to the local terminal and disables the spin button, so only this terminal
        /// can be edited while offline.
        /// </summary>
        private void SetOfflineMode()
        {
            txtTerminalId.Text = IniFile.Terminal.ToString();
            txtTerminalId.Sensitive = false;
        }

        //Fill Drivers 
        protected void OnCmbOtherDriverChanged(object sender, EventArgs e)
        {
            // Unlike the subtotal and total handlers, this one leaves the map file name unchanged.
            FillDriversOnCombos(cmbOtherDriver, cmbOtherPort);
        }

        /// <summary>
        /// Click em configurar máquina caixa
        /// </summary>
        /// <param name="button"></param>
        private void btCashMachine_Clicked(XDctrButtonWT button)
        {
            // Uses the combo position as an index into AllMachines, the same mapping used when the
            // combo is set, and runs the machine's config operation when it has one.
            if (CashMachine.AllMachines[cbCashMachine.Active].ShowConfigOperation != null)
                CashMachine.AllMachines[cbCashMachine.Active].ShowConfigOperation.Execute(null);
        }

        /// <summary>
        /// Mudança     
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCashMachine_Changed(object sender, EventArgs e)
        {
            // Ignores events raised by any control other than the cash machine combo.
            if (sender == null || (sender != cbCashMachine))
                return;

            // A negative Active, as left by a failed FindIndex, skips the update; otherwise the
            // button is enabled only if the chosen machine has a config operation and the edited
            // terminal is the local one.
            if (cbCashMachine.Active >= 0)
                btCashMachine.Sensitive = CashMachine.AllMachines[cbCashMachine.Active].ShowConfigOperation != null &&
                                          RalnoRa.Utils.IniFile.Terminal == Convert.ToInt32(txtTerminalId.Text);
        }

        /// <summary>
        /// Click em configurar máquina tpa
        /// </summary>
        /// <param name="button"></param>
        private void btTpaMachine_Clicked(XDctrButtonWT button)
        {
            // Same index mapping as the cash machine button, over TpaMachine.AllMachines.
            if (TpaMachine.AllMachines[cbTpaMachine.Active].ShowConfigOperation != null)
                TpaMachine.AllMachines[cbTpaMachine.Active].ShowConfigOperation.Execute(null);
        }

        /// <summary>
        /// Mudança     
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbTpaMachine_Changed(object sender, EventArgs e)
        {
            // Ignores events from any control other than the TPA combo.
            if (sender == null || (sender != cbTpaMachine))
                return;

            // Same rule as the cash machine combo: a config operation is required and the edited
            // terminal must be the local one.
            if (cbTpaMachine.Active >= 0)
                btTpaMachine.Sensitive = TpaMachine.AllMachines[cbTpaMachine.Active].ShowConfigOperation != null &&
                                          RalnoRa.Utils.IniFile.Terminal == Convert.ToInt32(txtTerminalId.Text);
        }

        /// <summary>
        /// Keeps the map name up to the first dot and sets the extension to .DOK, then refreshes
        /// the port combo for the chosen driver.
        /// </summary>
        protected void OnCmbSubTotalDriverChanged(object sender, EventArgs e)
        {
            // Split keeps text before the first dot: "KITCHEN.MAP" gives "KITCHEN", "A.B.C" gives
            // "A", and empty text gives "", which becomes ".DOK".
            string arqMap = txtSubTotalMap.Text.Split('.')[0];

            txtSubTotalMap.Text = arqMap + ".DOK";

            FillDriversOnCombos(cmbSubTotalDriver, cmbSubTotalPort);
        }

        /// <summary>
        /// Same rename as the subtotal handler: "BILL.TXT" becomes "BILL.DOK" before the total port
        /// combo is refreshed.
        /// </summary>
        protected void OnCmbTotalDriverChanged(object sender, EventArgs e)
        {
            string arqMap = txtTotalMap.Text.Split('.')[0];

            txtTotalMap.Text = arqMap + ".DOK";

            FillDriversOnCombos(cmbTotalDriver, cmbTotalPort);
        }

        /// <summary>
        /// The delivery handlers refresh only the port combo; their map entries are left as typed.
        /// </summary>
        protected void OnCmbSubTotalDeliveryDriverChanged(object sender, EventArgs e)
        {
            FillDriversOnCombos(cmbDeliverySubTotalDriver, cmbDeliverySubTotalPort);
        }

        protected void OnCmbTotalDeliveryDriverChanged(object sender, EventArgs e)
        {
            FillDriversOnCombos(cmbDeliveryTotalDriver, cmbDeliveryTotalPort);
        }

        protected void OnDestroyEvent(object o, Gtk.DestroyEventArgs args)
        {
        }

        /// <summary>
        /// On window close, re-runs the main window's print system setup and the keyboard mapper's
        /// command list refresh, then destroys this window.
        /// </summary>
        protected void OnDeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            MainWindow.InitializePrintSystem(null);
            KeyboardMapper.RefreshComandList();
           this.Destroy();
        }
    }
}
