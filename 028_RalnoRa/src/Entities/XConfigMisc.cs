/*
 * Holds a broad set of general application settings as one IConfig record with Id "XConfigMisc"
 * and an empty SecondaryId, plus a plain totals structure for accounting summaries. Defaults come
 * from field initializers and the constructor. Some of them depend on the current culture, the
 * barcode country prefix and values read from SolroMex. Serialize writes the object as JSON with
 * Json.NET. Deserialize parses the JSON into a fresh instance, which starts from those same
 * defaults, then copies each setting onto this one through the property setters, so their checks
 * and side effects run in the order of the copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class XConfigMisc : IConfig
    {
        /// <summary>
        /// How MarginType reads a margin: as a share of the retail price (1, so it stays below
        /// 100), else as a markup on the cost (0).
        /// </summary>
        public enum MarginTypes
        {
            /// <summary>
            /// Only the value 1 is named. MarginType is a plain int, so 0 selects the other reading
            /// without an enum member and is compared as a number.
            /// </summary>
            NegativeMargin = 1
        }

        /// <summary>
        /// This field and the three after it have no initializer, so they start at their type
        /// defaults.
        /// </summary>
        private EntitySaveBehavior _onEntitySaveBehavior;
        private bool _schedulerCrmLink;
        private int _taxUsedGoods;
        private bool _discountOnNetAmount;
        /// <summary>
        /// Initializers bypass the property setters, so this default is stored without the
        /// Enum.IsDefined check that BarCodeRefType applies.
        /// </summary>
        private int _barCodeRefType = 128;
        /// <summary>
        /// Computed for each new instance from BarcodeGenerator when the object is created.
        /// </summary>
        private string _barCodeRefPrefix = BarcodeGenerator.CountryBarCodePrefix().ToString();
        private bool _barCodeRefAuto = false;
        private int _quantityDecimalsType = 0;
        /// <summary>
        /// Starts at the current culture's decimal digit count, for example 2 under en-US; setting
        /// QuantityDecimalsType to 0 resets it to that count.
        /// </summary>
        private int _quantityDecimalsPlaces = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
        private string _welcomePanel = "true";
        private string _dashboardPanel = "true";
        private int _BusinessArea = 0;
        private bool _AllowAccountMatching = false;
        private ConfigPriorities _configPriority = ConfigPriorities.TableEmployeeTerminal;
        private List<PriceTablePriorities> _priceTablePrioritiesList = new List<PriceTablePriorities>();

        public XConfigMisc()
        {
            // Network defaults target the loopback address on port 8988, with the advanced network
            // setup turned off.
            DefaultNetworkIP = "127.0.0.1";
            DefaultNetworkPort = 8988;
            UsingAdvancedNetworkConfiguration = false;
            // SyncType becomes 1 when MaxTerminalNumber is 1 or XDProgram is neither of the two
            // License.XDProg values listed, and 0 otherwise. So only a multi-terminal install of
            // one of those two programs gets 0.
            if ((SolroMex.MaxTerminalNumber == 1) || (SolroMex.XDProgram != License.XDProg.People && SolroMex.XDProgram != License.XDProg.PCCentral))
            {
                SyncType = 1;
            }
            else
            {
                SyncType = 0;
            }
            CheckForUpdatesOnStartup = true;
        }

        #region interface IConfig

        public string Id
        {
            get { return "XConfigMisc"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        #endregion

        public string DefaultNetworkIP { get; set; }
        public int DefaultNetworkPort { get; set; }
        public bool UsingAdvancedNetworkConfiguration { get; set; }

        public bool IncludeSentDocumentsInCrm { get; set; }
        public int PriorityId { get; set; }
        public int StateId { get; set; }
        public int TaskId { get; set; }
        public int MarginType { get; set; }
        public bool VisibleTable1 { get; set; }
        public bool VisibleTable2 { get; set; }
        public bool VisibleTable3 { get; set; }
        public string NameTable1 { get; set; }
        public string NameTable2 { get; set; }
        public string NameTable3 { get; set; }
        public EntitySaveBehavior OnEntitySaveBehavior
        {
            get { return _onEntitySaveBehavior; }
            set { _onEntitySaveBehavior = value; }
        }

        public bool BarCodeRefAuto
        {
            get { return _barCodeRefAuto; }
            set { _barCodeRefAuto = value; }
        }

        public int BarCodeRefType
        {
            get { return _barCodeRefType; }
            // Values not defined in BarCodeFormat are dropped and the previous type stays. Any
            // exception from the check is swallowed with the same result.
            set
            {
                try
                {
                    if (Enum.IsDefined(typeof(BarCodeFormat), value))
                    {
                        _barCodeRefType = value;
                    }
                }
                catch
                {

                }
            }
        }

        public string BarCodeRefPrefix
        {
            get { return _barCodeRefPrefix; }
            set { _barCodeRefPrefix = value; }
        }

        public int QuantityDecimalsType
        {
            get { return _quantityDecimalsType; }
            set
            {
                // An undefined value leaves the stored type as it was. A value of 0 resets the
                // decimal places to the culture default whatever the check returned.
                try
                {
                    if (Enum.IsDefined(typeof(RalnoRa.Utils.QuantityDecimalsType), value))
                    {
                        _quantityDecimalsType = value;
                    }
                    if (value == 0)
                    {
                        _quantityDecimalsPlaces = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Set directly without checks; a count of 0 or less simply yields no decimal part in
        /// QuantityMask.
        /// </summary>
        public int QuantityDecimalsPlaces
        {
            get { return _quantityDecimalsPlaces; }
            set { _quantityDecimalsPlaces = value; }
        }

        /// <summary>
        /// Builds a grouped integer mask, then appends a dot and one 0 per decimal place: 3 places
        /// give "#,###,###,###,##0.000", while 0 or fewer places give no decimal part.
        /// </summary>
        public string QuantityMask()
        {
            string mask = "#,###,###,###,##0";
            if (_quantityDecimalsPlaces > 0)
            {
                mask += String.Format("." + new String('0', _quantityDecimalsPlaces));
            }
            return mask;
        }
        public string WelcomePanel
        {
            get { return _welcomePanel; }
            set { _welcomePanel = value; }
        }

        public string DashboardPanel
        {
            get { return _dashboardPanel; }
            set { _dashboardPanel = value; }
        }

        public bool SchedulerCrmLink
        {
            get { return _schedulerCrmLink; }
            set { _schedulerCrmLink = value; }
        }

        public int SyncType { get; set; }

        public int TaxUsedGoods
        {
            get { return _taxUsedGoods; }
            set { _taxUsedGoods = value; }
        }

        public bool CheckForUpdatesOnStartup { get; set; }

        public int BusinessArea
        {
            get { return _BusinessArea; }
            set { _BusinessArea = value; }
        }

        public bool AllowAccountMatching
        {
            get { return _AllowAccountMatching; }
            set { _AllowAccountMatching = value; }
        }

        public bool UsingCustomerBarDiscount { get; set; }

        public bool CalculateItemAveragePriceByComposition { get; set; }

        public bool PosUsesPermissionGroups { get; set; }

        public bool AllowSalesWithEcoTax { get; set; }

        public ConfigPriorities ConfigPriority
        {
            get { return _configPriority; }
            set { _configPriority = value; }
        }

        /// <summary>
        /// Starts as an empty list; Deserialize replaces it with the parsed object's list
        /// reference.
        /// </summary>
        public List<PriceTablePriorities> PriceTablePrioritiesList
        {
            get { return _priceTablePrioritiesList; }
            set { _priceTablePrioritiesList = value; }
        }

        public bool DiscountOnNetAmount
        {
            get { return _discountOnNetAmount; }
            set { _discountOnNetAmount = value; }
        }

        /// <summary>
        /// Json.NET writes every public property that has a getter, so the output also contains the
        /// constant Id and SecondaryId; QuantityMask is a method and is not written.
        /// </summary>
        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            else
            {
                return "";
            }
        }

        public bool Deserialize(string objectString)
        {
            XConfigMisc obj;
            try
            {
                // Parsing into a separate object means that settings missing from the JSON arrive
                // with this class's defaults and overwrite the current values. A parse error
                // returns false before any copy and leaves this instance untouched.
                obj = JsonConvert.DeserializeObject<XConfigMisc>(objectString);
            }
            catch (Exception e)
            {
                Log.Write(e);
                System.Console.WriteLine(e.Message);
                return false;
            }
            if (obj != null)
            {
                IncludeSentDocumentsInCrm = obj.IncludeSentDocumentsInCrm;
                PriorityId = obj.PriorityId;
                StateId = obj.StateId;
                TaskId = obj.TaskId;
                DefaultNetworkIP = obj.DefaultNetworkIP;
                DefaultNetworkPort = obj.DefaultNetworkPort;
                UsingAdvancedNetworkConfiguration = obj.UsingAdvancedNetworkConfiguration;
                OnEntitySaveBehavior = obj.OnEntitySaveBehavior;
                MarginType = obj.MarginType;
                VisibleTable1 = obj.VisibleTable1;
                VisibleTable2 = obj.VisibleTable2;
                VisibleTable3 = obj.VisibleTable3;
                NameTable1 = obj.NameTable1;
                NameTable2 = obj.NameTable2;
                NameTable3 = obj.NameTable3;
                BarCodeRefAuto = obj.BarCodeRefAuto;
                // Goes through the checking setter, so a stored type that BarCodeFormat does not
                // define is ignored and the current value is kept.
                BarCodeRefType = obj.BarCodeRefType;
                BarCodeRefPrefix = obj.BarCodeRefPrefix;
                SyncType = obj.SyncType;
                // Places are copied before the type. When the loaded type is 0, its setter then
                // replaces the loaded places with the culture default. Swapping these two lines
                // would keep the loaded places instead.
                QuantityDecimalsPlaces = obj.QuantityDecimalsPlaces;
                QuantityDecimalsType = obj.QuantityDecimalsType;
                WelcomePanel = obj.WelcomePanel;
                DashboardPanel = obj.DashboardPanel;
                CheckForUpdatesOnStartup = obj.CheckForUpdatesOnStartup;
                SchedulerCrmLink = obj.SchedulerCrmLink;
                TaxUsedGoods = obj.TaxUsedGoods;
                BusinessArea = obj.BusinessArea;
                AllowAccountMatching = obj.AllowAccountMatching;
                UsingCustomerBarDiscount = obj.UsingCustomerBarDiscount;
                ConfigPriority = obj.ConfigPriority;
                CalculateItemAveragePriceByComposition = obj.CalculateItemAveragePriceByComposition;
                PosUsesPermissionGroups = obj.PosUsesPermissionGroups;
                AllowSalesWithEcoTax = obj.AllowSalesWithEcoTax;
                PriceTablePrioritiesList = obj.PriceTablePrioritiesList;
                DiscountOnNetAmount = obj.DiscountOnNetAmount;
                AdvancedFlags = obj.AdvancedFlags;
                AllowCardReactivationOnDiscoP = obj.AllowCardReactivationOnDiscoP;
                SalesQuantityDecimalsPlaces = obj.SalesQuantityDecimalsPlaces;
                PurchaseQuantityDecimalsPlaces = obj.PurchaseQuantityDecimalsPlaces;
                StockQuantityDecimalsPlaces = obj.StockQuantityDecimalsPlaces;
                AdvancementFunctionSettings = obj.AdvancementFunctionSettings;
                ItemAutoCreationSettings = obj.ItemAutoCreationSettings;
                ItemContractDocumentType = obj.ItemContractDocumentType;
                HoldingTaxLimit = obj.HoldingTaxLimit;
                LastSaftSubmissionDate = obj.LastSaftSubmissionDate;
                LoadDateAdditionMinutes = obj.LoadDateAdditionMinutes;
                PrintQRCode = obj.PrintQRCode;
                DefaultXDOrdersPort = obj.DefaultXDOrdersPort;
                SuggestedTipPercent = obj.SuggestedTipPercent;
                AOTaxRegime = obj.AOTaxRegime;
                DeductibleTax = obj.DeductibleTax;
                AO_IncludeYearInDocIdentifiers = obj.AO_IncludeYearInDocIdentifiers;
                MBReferenceServiceId = obj.MBReferenceServiceId;
                OnlineShopId = obj.OnlineShopId;
                EmailDayCloseScriptFilePath = obj.EmailDayCloseScriptFilePath;
                MandatorySeriesIdentificationCode = obj.MandatorySeriesIdentificationCode;
                SeriesIdentificationCodeDate = obj.SeriesIdentificationCodeDate;
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Plain row of tax identifiers and descriptions held as strings (TaxValue included), plus net,
    /// tax, holding-tax and overall totals as decimals. The constructor makes every string empty
    /// rather than null and every total 0.
    /// </summary>
    public class AccountingResumeStructure
    {
        string taxId;
        string taxValue;
        string taxDescription;
        string taxCode;
        string taxDocumentdescription;
        decimal totalNet;
        decimal taxesValue;
        decimal totalHoldingTaxes;
        decimal total;

        public AccountingResumeStructure()
        {
            taxId = "";
            taxValue = "";
            taxDescription = "";
            taxCode = "";
            taxDocumentdescription = "";
            totalNet = 0;
            taxesValue = 0;
            totalHoldingTaxes = 0;
            total = 0;
        }

        public string TaxId { get => taxId; set => taxId = value; }
        public string TaxValue { get => taxValue; set => taxValue = value; }
        public string TaxCode { get => taxCode; set => taxCode = value; }
        public string TaxDescription { get => taxDescription; set => taxDescription = value; }
        public string TaxDocumentdescription { get => taxDocumentdescription; set => taxDocumentdescription = value; }
        public decimal TotalNet { get => totalNet; set => totalNet = value; }
        public decimal TaxesValue { get => taxesValue; set => taxesValue = value; }
        public decimal TotalHoldingTaxes { get => totalHoldingTaxes; set => totalHoldingTaxes = value; }
        public decimal Total { get => total; set => total = value; }
    }
}
