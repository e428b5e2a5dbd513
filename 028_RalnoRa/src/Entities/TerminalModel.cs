/*
 * Holds one terminal's settings as a single mutable object, along with two small holders for a
 * terminal's identity and a per-terminal sync flag. The constructor seeds every setting with a
 * default and creates the two nested configuration objects. After that, each assignment to Id is
 * pushed into both nested objects, so they carry the terminal's id without any extra call. Two
 * getters can override the stored value: PrintOnline depends on the client country code, and
 * SaveCustomerOnTables depends on the current program, both read from the global SolroMex state on
 * every access. Clone gives a shallow copy, and HasChanges compares the current hash code with the
 * one recorded at construction.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;



namespace RalnoRa.Entities
{
    [UniqueKeyId(new string[]{ "Id"})]
    [ClassTranslation(35521, 35522)]///Posto:Ficha de posto de trabalho
    public partial class TerminalBE : ExtendableObject
    { 
        // Recorded once, in the constructor, and read only by HasChanges. Clone copies it
        // unchanged, so a clone compares its own hash code with the value recorded for the object
        // it was copied from.
        private int _initialHashCode;
        private int _id;
        private string _description;
        private int _shift;
        private int _defaultObjectId;
        private int _defaultUserId;
        private int _defaultDocumentTypeId;
        private int _defaultSerieId;
        private int _initialPage;
        private bool _hasX64Device;
        private int _printSystemTimerTick;
        private int _documentSerie;
        private int _numDocCx;
        private String _drawerPort;
        private String _displayPort;
        private int _drawerDriver;
        private int _displayDriver;
        private String _tradeBalancePort;
        private String _scannerPort;
        private String _videoPort;
        private int _tradeBalanceDriver;
        private String _backuppath;
        private String _externalExe;
        private Boolean _printOnline;
        private Boolean _directBarcode;
        private Boolean _altBarcodeMode;
        private Boolean _hideBCInput;
        private String _boardType;
        private Boolean _keyboardonly;
        private String _initialDisplayMessage;
        private String _finalDisplayMessage;
        private int _displayTimout;
        private Boolean _requestBarNumber;
        private Boolean _dspLicenceMsg;
        private Boolean _closeMessages;
        private Boolean _unlimitedNumberTables;
        private int _idShop;
        private Boolean _blindClose;
        private double _cxMargin;
        private int _cxTries;
        // The constructor never assigns this field, so it starts at 0 while _cxTries starts at 3.
        // Nothing in this class ties the two together.
        private int _cxRTries;
        private int _bar;
        private Boolean _cardSystem;
        private Boolean _blockCashier;
        private Boolean _showConsumption;
        private Boolean _reasonsCancellation;
        private Boolean _startWithTables;
        private Boolean _showCustomerBoard;
        private Boolean _showFacObs;
        private Boolean _ordersById;
        private Boolean _priceIcome;
        private String _displayMessage;
        private Boolean _onlineVat;
        private Boolean _askNumberPersons;
        private int _defaultCurrency;
        private int _closeAccountEmail;
        private String _closeAccountEmailSubject;
        private String _closeAccountEmailBody;
        private DateTime _syncStamp;
        private Boolean _autoTableRefresh;
        private int _documentSortMode;
        private int _showTableTime;
        private Boolean _requestVatOnAccount;
        private Boolean _skipWelcome;
        private Boolean _checkDocumentReference;
        private int _famixInitialGroupId;
        private Boolean _readNumberOnly;
        private int _gridTextSize;
        private int _gridCellHeight;
        private int _backupSchedule;
        private Boolean _autoRecalculateDocument;
        private Boolean _showLastSaleInformation;
        private int _defaultWarehouseId;
        private Boolean _saveCustomerOnTables;
        private Boolean _recalculateOnTransfer;
        private Boolean _subtotalMaintainsBoard;
        private Boolean _SatFiscalBr;
        private int _FontSizePizzaItems;
        private int _defaultAccountId;
        private int _offlineSerieId;
        // Created in the constructor and given the terminal id as a string each time Id is set.
        private ListDocPrintConfig _listDocPrintConfig;
        private TerminalMisc _terminalMisc;
        // The constructor does not create this list, so EmailConfigs returns null until a list is
        // assigned.
        private List<EmailConfigurationBE> _emailConfigs;

        // Assigns a default to most settings. Fields it skips keep the language defaults: _id is
        // 0, _description and _cxRTries are null and 0, and flags such as _directBarcode,
        // _skipWelcome and _readNumberOnly are false.
        public TerminalBE()
        {
            // Taken first, before any of the assignments below, and never refreshed afterwards.
            _initialHashCode = this.GetHashCode();
            _shift = 0;
            _defaultObjectId = 0;
            _defaultUserId = 0;
            // Document type and serie default to 1 and the user to 0, so a new terminal points at
            // id 1 for both of these until it is configured.
            _defaultDocumentTypeId = 1;
            _defaultSerieId = 1;
            _initialPage = 0;
            _hasX64Device = false;
            _printSystemTimerTick = 2000;
            _documentSerie=0;
            _numDocCx = 0;
            _drawerPort = "";
            _drawerDriver = 0;
            _displayPort = "";
            _displayDriver = 0;
            _tradeBalancePort = "";
            _tradeBalanceDriver = 0;
            _scannerPort = "";
            _backuppath = "";
            _externalExe = "";
            _printOnline = true;
            // BoardType is a free string here, and "simple" is its starting value.
            _boardType = "simple";
            _keyboardonly = false;
            _initialDisplayMessage = "";
            _finalDisplayMessage = "";
            _displayTimout = 10000;
            _requestBarNumber = false;
            _dspLicenceMsg = false;
            _closeMessages = false;
            _unlimitedNumberTables = false;

            // The shop id and the default currency start at 1, while the default warehouse and
            // account ids are left at 0.
            _idShop = 1;
            _blindClose = false;
            _cxMargin = 0.00;
            _cxTries = 3;
            _bar = 0;
            _cardSystem = false;
            _blockCashier = false;
            _showConsumption = false;
            _reasonsCancellation = false;
            _startWithTables = false;
            _showCustomerBoard = false;
            _showFacObs = false;
            _ordersById = false;
            _priceIcome = false;
            _displayMessage = string.Empty;
            _onlineVat = false;
            _askNumberPersons = false;
            _defaultCurrency = 1;

            _closeAccountEmail = 0;
            _closeAccountEmailBody = "";
            _closeAccountEmailSubject = "";

            // Uses the local clock at the moment the object is built, so each new instance carries
            // its own creation time until SyncStamp is overwritten.
            _syncStamp = DateTime.Now;
            _autoTableRefresh = false;
            _documentSortMode = 0;
            _showTableTime = 0;
            _requestVatOnAccount = false;
            _videoPort = "";
            // Starts at -1, unlike the other id-like defaults in this constructor, which start at
            // 0 or 1.
            _famixInitialGroupId = -1;
            _gridTextSize = 9;
            _gridCellHeight = 31;
            _backupSchedule = 30;
            _subtotalMaintainsBoard = false;
            _SatFiscalBr = false;
            _FontSizePizzaItems = 10;
            
            _defaultAccountId = 0;
            _offlineSerieId = 0;
            // Both nested objects must exist before Id is first set, because the Id setter calls
            // into them without a null check.
            _listDocPrintConfig = new ListDocPrintConfig();
            _terminalMisc = new TerminalMisc();
        }
        

        // The terminal's key number, which the setter also copies into the nested configuration
        // objects.
        [BrowsableFlags(BrowsableFlagTypes.Table | BrowsableFlagTypes.Form)]
        [ColumnWidth(50)]
        [DisplayNameLocalized(31663, null)]///Número
        public int Id
        {
            get { return _id; }
            set {
                _id = value;
                // Passes the id as its decimal string, so Id = 7 hands "7" to both nested objects.
                // If ListDocPrintConfig or TerminalMisc is later replaced, the new object does not
                // get the id until Id is set again. If either one was set to null, this line
                // throws NullReferenceException.
                _listDocPrintConfig.SetSecundaryId(_id.ToString());
                _terminalMisc.SetSecundaryId(_id.ToString());
            }
        }
        [BrowsableFlags(BrowsableFlagTypes.Table | BrowsableFlagTypes.Form)]
        [DisplayNameLocalized(31664, null)]///Descrição
        [ColumnWidth(400)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        
        // Browsable(false) hides the property from designers and property grids that read
        // System.ComponentModel attributes. Properties without it, such as AltBarcodeMode or
        // DefaultUserId, stay visible there.
        [System.ComponentModel.Browsable(false)]
        public int BackupSchedule {
            get { return _backupSchedule; }
            set { _backupSchedule = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int Shift
        {
            get { return _shift; }
            set { _shift = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DefaultObjectId
        {
            get { return _defaultObjectId; }
            set { _defaultObjectId = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string ScannerPort
        {
            get { return _scannerPort; }
            set { _scannerPort = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string VideoPort {
            get { return _videoPort; }
            set { _videoPort = value; }
        }
        [DisplayNameLocalized(31783, null)]///Utilizador por omissão
        public int DefaultUserId
        {
            get { return _defaultUserId; }
            set { _defaultUserId = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int CloseAccountEmail {
            get { return _closeAccountEmail; }
            set { _closeAccountEmail = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int InitialPage
        {
            get { return _initialPage; }
            set { _initialPage = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool HasX64Device
        {
            get { return _hasX64Device; }
            set { _hasX64Device = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int PrintSystemTimerTick
        {
            get { return _printSystemTimerTick; }
            set { _printSystemTimerTick = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DocumentSerie
        {
            get { return _documentSerie; }
            set { _documentSerie = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int NumDocCX
        {
            get { return _numDocCx; }
            set { _numDocCx = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string DrawerPort
        {
            get { return _drawerPort; }
            set { _drawerPort = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string DisplayPort
        {
            get { return _displayPort; }
            set { _displayPort = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DrawerDriver
        {
            get { return _drawerDriver; }
            set { _drawerDriver = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DisplayDriver
        {
            get { return _displayDriver; }
            set { _displayDriver = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string TradeBalancePort
        {
            get { return _tradeBalancePort; }
            set { _tradeBalancePort = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int TradeBalanceDriver
        {
            get { return _tradeBalanceDriver; }
            set { _tradeBalanceDriver = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string BackupPath
        {
            get { return _backuppath; }
            set { _backuppath = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string ExternalExe
        {
            get { return _externalExe; }
            set { _externalExe = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool PrintOnline
        {
            get {
                // The country code is checked on every read, not only when the value is stored.
                // While it is 55, the getter reports true whatever was stored.
                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                {
                    return true;
                }
                return _printOnline; }
            set
            {
                // While the country code is 55, the setter also stores true and discards a false
                // from the caller. Because of this, the stored value is still true after the code
                // changes, unless it is set again.
                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                {
                    _printOnline = true;
                }
                else
                {
                    _printOnline = value;
                }
            }
        }
        [System.ComponentModel.Browsable(false)]
        public bool DirectBarcode
        {
            get { return _directBarcode; }
            set { _directBarcode = value; }
        }
        public bool AltBarcodeMode
        {
            get { return _altBarcodeMode; }
            set { _altBarcodeMode = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool HideBCInput
        {
            get { return _hideBCInput; }
            set { _hideBCInput = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string BoardType
        {
            get { return _boardType; }
            set { _boardType = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool KeyboardOnly
        {
            get { return _keyboardonly; }
            set { _keyboardonly = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string InitialDisplayMessage
        {
            get { return _initialDisplayMessage; }
            set { _initialDisplayMessage = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string FinalDisplayMessage
        {
            get { return _finalDisplayMessage; }
            set { _finalDisplayMessage = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DisplayTimout
        {
            get { return _displayTimout; }
            set { _displayTimout = value; }
        }
        [DisplayNameLocalized(31784, null)]///Tipo de Documento por omissão
        public int DefaultDocumentTypeId
        {
            get { return _defaultDocumentTypeId; }
            set { _defaultDocumentTypeId = value; }
        }
        
        [DisplayNameLocalized(31785, null)]///Série por omissão
        [BrowsableFlags(BrowsableFlagTypes.Table|BrowsableFlagTypes.Form)]
        public int DefaultSerieId
        {
            get { return _defaultSerieId; }
            set { _defaultSerieId = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool RequestBarNumber
        {
            get { return _requestBarNumber; }
            set { _requestBarNumber = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool DspLicenceMsg
        {
            get { return _dspLicenceMsg; }
            set { _dspLicenceMsg = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool CloseMessages
        {
            get { return _closeMessages; }
            set { _closeMessages = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool UnlimitedNumberTables
        {
            get { return _unlimitedNumberTables; }
            set { _unlimitedNumberTables = value; }
        }
        [DisplayNameLocalized(31786, null)]///Loja
        public int IdShop
        {
            get { return _idShop; }
            set { _idShop = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool BlindClose
        {
            get { return _blindClose; }
            set { _blindClose = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public double CxMargin
        {
            // A double with a default of 0.00. No range is enforced here, so negative values are
            // accepted as they are.
            get { return _cxMargin; }
            set { _cxMargin = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int CxTries
        {
            get { return _cxTries; }
            set { _cxTries = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int CxRemainingTries
        {
            // Reads and writes _cxRTries directly. Setting CxTries does not reset this value, and
            // this value is not limited to CxTries.
            get { return _cxRTries; }
            set { _cxRTries = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int Bar
        {
            get { return _bar; }
            set { _bar = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool CardSystem
        {
            get { return _cardSystem; }
            set { _cardSystem = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool BlockCashier
        {
            get { return _blockCashier; }
            set { _blockCashier = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool ShowConsumption
        {
            get { return _showConsumption; }
            set { _showConsumption = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool ReasonsCancellation
        {
            get { return _reasonsCancellation; }
            set { _reasonsCancellation = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool StartWithTables
        {
            get { return _startWithTables; }
            set { _startWithTables = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool ShowCustomerBoard
        {
            get { return _showCustomerBoard; }
            set { _showCustomerBoard = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool ShowFacObs
        {
            get { return _showFacObs; }
            set { _showFacObs = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool OrdersById
        {
            get { return _ordersById; }
            set { _ordersById = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool PriceIncome
        {
            get { return _priceIcome; }
            set { _priceIcome = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string DisplayMessage
        {
            get { return _displayMessage; }
            set { _displayMessage = value; }
        }
        [DisplayNameLocalized(31787, null)]///Usar Modo On Line do NIF 
        public bool OnlineVat
        {
            get { return _onlineVat; }
            set { _onlineVat = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool AskNumberPersons
        {
            get { return _askNumberPersons; }
            set { _askNumberPersons = value; }
        }
        [DisplayNameLocalized(31788, null)]///Moeda principal por omissão
        public int DefaultCurrency
        {
            get { return _defaultCurrency; }
            set { _defaultCurrency = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string CloseAccountEmailSubject {
            get { return _closeAccountEmailSubject; }
            set { _closeAccountEmailSubject = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public string CloseAccountEmailBody {
            get { return _closeAccountEmailBody; }
            set { _closeAccountEmailBody = value; }
        }


        // Settable freely. Without an assignment it keeps the local creation time set by the
        // constructor.
        [System.ComponentModel.Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool AutoTableRefresh {
            get { return _autoTableRefresh; }
            set { _autoTableRefresh = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int DocumentSortMode {
            get { return _documentSortMode; }
            set { _documentSortMode = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool RequestVatOnAccount
        {
            get { return _requestVatOnAccount; }
            set { _requestVatOnAccount = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int ShowTableTime {
            get { return _showTableTime; }
            set { _showTableTime = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool SkipWelcome {
            get { return _skipWelcome; }
            set { _skipWelcome = value; }
        }
        [DisplayNameLocalized(31789, null)]///Sem referência de documento também dá erro na impressão
        public bool CheckDocumentReference {
            get { return _checkDocumentReference;}
            set { _checkDocumentReference = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int FamixInitialGroupId {
            get { return _famixInitialGroupId; }
            set { _famixInitialGroupId = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public bool ReadNumberOnly {
            get { return _readNumberOnly; }
            set { _readNumberOnly = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int GridTextSize {
            get { return _gridTextSize; }
            set { _gridTextSize = value; }
        }
        [System.ComponentModel.Browsable(false)]
        public int GridCellHeight {
            get { return _gridCellHeight; }
            set { _gridCellHeight = value; }
        }

        public bool ShowLastSaleInformation {
            get { return _showLastSaleInformation; }
            set { _showLastSaleInformation = value; }
        }
        public bool AutoRecalculateDocument {
            get { return _autoRecalculateDocument; }
            set { _autoRecalculateDocument = value; }
        }
        [ColumnWidth(150)]
        [DisplayNameLocalized(32015, null)]///Armazém por omissão
        [WarehouseCellTemplate]
        [BrowsableFlags(BrowsableFlagTypes.Form|BrowsableFlagTypes.Table)]
        public int DefaultWarehouseId {
            get { return _defaultWarehouseId; }
            set { _defaultWarehouseId = value; }
        }
        public bool SaveCustomerOnTables {
            get {
                // Reports true whenever the current program is XDPro or XDHor, whatever is stored.
                // The setter below still stores the caller's value, so that value shows again when
                // the program is anything else. For example, after setting false under XDPro, the
                // getter returns true, and it returns false once the program is neither of the
                // two.
                if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDPro || RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.XDHor)
                {
                    return true;
                }
                return _saveCustomerOnTables; 
            }
            set { _saveCustomerOnTables = value; }
        }
        public bool RecalculateOnTransfer {
            get { return _recalculateOnTransfer; }
            set { _recalculateOnTransfer = value; }
        }
        public bool SubtotalMaintainsBoard {
            get { return _subtotalMaintainsBoard; }
            set { _subtotalMaintainsBoard = value; }
        }
        public bool SatFiscalBr
        {
            get { return _SatFiscalBr; }
            set { _SatFiscalBr = value; }
        }
        public int FontSizePizzaItems
        {
            get { return _FontSizePizzaItems; }
            set { _FontSizePizzaItems = value; }
        }
        public int DefaultAccountId
        {
            get { return _defaultAccountId; }
            set { _defaultAccountId = value; }
        } 
        // Marked Browsable(true) explicitly, so it stays visible in property grids, unlike most
        // settings around it.
        [DisplayNameLocalized(38521, null)]///Série para vendas offline
        [System.ComponentModel.Browsable(true)]
        public int OfflineSerieId
        {
            get { return _offlineSerieId; }
            set { _offlineSerieId = value; }
        }

        // An auto-property the constructor does not touch, so it is null until assigned. It has no
        // tie to OfflineSerieId in this class.
        public string OfflineSerieHolder { get; set; }
        // Assigning a new object here does not copy the current Id into it. Set Id afterwards if
        // the new object must carry it.
        [System.ComponentModel.Browsable(false)]
        public ListDocPrintConfig ListDocPrintConfig
        {
            get { return _listDocPrintConfig; }
            set { _listDocPrintConfig = value; }
        }
        // Same rule as ListDocPrintConfig: a replacement object only gets the terminal id on the
        // next Id assignment.
        [System.ComponentModel.Browsable(false)]
        public TerminalMisc TerminalMisc {
            get { return _terminalMisc; }
            set { _terminalMisc = value; }
        }
        // Returns null on a new instance, so callers that iterate it must assign a list first or
        // check for null.
        [System.ComponentModel.Browsable(false)]
        public List<EmailConfigurationBE> EmailConfigs {
            get { return _emailConfigs; }
            set { _emailConfigs = value; }
        }

        // MemberwiseClone copies fields one by one. The clone therefore shares the same
        // ListDocPrintConfig, TerminalMisc and EmailConfigs instances with the original, and
        // changes to those nested objects show through both. Value fields and string references
        // are copied, so assigning a setting on the clone leaves the original unchanged.
        public TerminalBE Clone()
        {
            return (TerminalBE)this.MemberwiseClone();
        }


        // Compares GetHashCode now with the value captured in the constructor, so the result
        // follows whatever GetHashCode computes for this type. It returns true only on a mismatch.
        // Equal hash codes report no changes, even if some fields differ.
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A small holder pairing a terminal's id and description with its shop id, with no link to
    /// TerminalBE in this class.
    /// </summary>
    public class TerminalIdentification
    {
        /// <summary>
        /// Leaves Id and IdShop at 0 and Description at null.
        /// </summary>
        public TerminalIdentification()
        {
        }
        /// <summary>
        /// Copies the three arguments as given. Description may be null, and no check is made on
        /// the ids.
        /// </summary>
        public TerminalIdentification(int id, string description, int idShop)
        {
            Id = id;
            Description = description;
            IdShop = idShop;
        }
        public int Id { get; set; }
        public string Description { get; set; }
        public int IdShop { get; set; }
    }
    /// <summary>
    /// Pairs a record id with a terminal number and a string flag. A new instance has both numbers
    /// at 0 and Flag at null.
    /// </summary>
    public class TerminalSyncBE
    {
        private int _id;
        private int _terminal;
        private string _flag;

        public TerminalSyncBE()
        {
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int Terminal
        {
            get { return _terminal; }
            set { _terminal = value; }
        }
        /// <summary>
        /// Stored as given, with no check on its content or on null.
        /// </summary>
        public string Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
    }



    /// <summary>
    /// Node in a tree of user menu actions; ChildActions holds the nested actions.
    /// </summary>
    /// <summary>
    /// Links a user group to a menu action, by numeric id and by key.
    /// </summary>
}
