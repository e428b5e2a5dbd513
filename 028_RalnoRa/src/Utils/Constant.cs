/*
 * Holds the program's shared settings as static members of Constant: fixed texts, file names, enum
 * codes, licence keys and folder paths, plus methods that build paths and certification texts.
 * Folder paths come in two kinds. Some are static fields computed once from GetApplicationPath
 * when the type first initializes. Others are properties rebuilt on every read from PathImage,
 * CurrentSkinFolder or SolroMex.XDProgram, and only these follow later changes. PathReportA4 and
 * PathDocumentsA4 look on disk for a custom layout folder, then a language folder, then a default
 * one. GetFiscalData and FiscalData build footer text from the certification number, the licence
 * country and the running program, and InternalVersionToAppVersion maps internal version strings
 * through a table it fills on its first call.
 */
using System;
using System.Collections.Generic;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Reflection;
using System.IO;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Static field initializers run once, in the order written, the first time Constant is
    /// touched. Several depend on earlier ones: PathSkinConfigFile reads PathCurrentSkin, which
    /// needs _pathImage and CurrentSkinFolder set above it, and VersionKey parses
    /// SolroMex.LicenceKeys[0]. An exception in any initializer surfaces as
    /// TypeInitializationException, and after that every use of Constant in the process fails.
    /// </summary>
    public class Constant
    {
        //XD-INFO
        public const string ApplicationCopyrightInfo = "Copyright © 2012/2018 XD People, Ltd.";

        /// <summary>
        /// Key of the batch a batch-controlled item's line takes when its batch is not known at the
        /// sale (one such batch per item and attribute).
        /// </summary>
        public const string UnknownBatchKeyId = "UNKNOWN";

        /// <summary>
        /// Phrases of the POS customer chooser (its buttons and grid columns), by key; the phrase
        /// table holds numbered phrases only, so Language.Translate shows these as written.
        /// </summary>
        public const string SELECT = "Select";
        public const string CANCEL = "Cancel";
        /// <summary>
        /// The key and its text differ here: the RETURN key is shown to the user as the word Clear.
        /// </summary>
        public const string RETURN = "Clear";
        public const string FINAL_CUSTOMER = "Final customer";
        public const string TEMP_CUSTOMER = "Temporary customer";
        public const string DATA = "Details";
        public const string NO_CUSTOMER_SELECTED = "No customer selected";
        public const string CODE = "Code";
        public const string NAME = "Name";
        public const string VAT = "VAT number";
        public const string PHONE = "Phone";
        public const string MOBILE = "Mobile";
        public const string ADDRESS = "Address";
        public const string POSTAL_CODE = "Postal code";
        public const string STATE = "State";
        public const string CITY = "City";
        public const string EMAIL = "Email";
        public const string CONTACT = "Contact";
        public const string CONTACT_PHONE = "Contact phone";
        public const string FAX = "Fax";
        public const string CUSTOMER_CARD = "Customer card";
        public const string IDENTIFICATION_NUMBER = "Identification number";
        public const string BANK = "Bank";
        /// <summary>
        /// A decimal const is copied into every compiled caller, so other assemblies see a new
        /// value only once they are rebuilt; the same holds for every public const in this class.
        /// 2.294m keeps its three decimals in ToString, giving 2.294, or 2,294 under a culture that
        /// uses a comma as its decimal separator.
        /// </summary>
        public const decimal ApplicationVersionNumber = 2.294m;

        /// <summary>
        /// Portuguese invoices carry the QR code from this date and the ATCUD from the next; the
        /// *_AP_DATE values are the active-protection dates a licence needs for each.
        /// </summary>
        public static readonly DateTime QRCODE_DATE = new DateTime(2022, 1, 1);
        /// <summary>
        /// DateTime has no constant form, so these are static readonly fields set when Constant
        /// initializes; unlike the const members, a changed value is seen by other assemblies
        /// without rebuilding them.
        /// </summary>
        public static readonly DateTime QRCODE_AP_DATE = new DateTime(2022, 1, 1);
        public static readonly DateTime ATCUD_DATE = new DateTime(2023, 1, 1);
        public static readonly DateTime ATCUD_AP_DATE = new DateTime(2023, 1, 1);

        /// <summary>
        /// Client country codes (the licence's ClientCountryCode).
        /// </summary>
        public enum Country
        {
            /// <summary>
            /// GetFiscalData compares SolroMex.ClientCountryCode with the bare number 351 rather
            /// than with this member, so renumbering Portugal does not change that check.
            /// </summary>
            Portugal = 351
        }

        /// <summary>
        /// The ini file's DbType.
        /// </summary>
        public enum DbType
        {
            /// <summary>
            /// A C# cast from int to an enum does not check the value, so a number other than 1
            /// yields an unnamed DbType rather than an error.
            /// </summary>
            MySql = 1
        }

        /// <summary>
        /// Printer drivers as stored in XConfigPrinters.DriverId; 0 is no driver.
        /// </summary>
        public enum DriversId
        {
            /// <summary>
            /// Only EPSONTM is numbered explicitly, and each later member takes the previous value
            /// plus one, so OSPRINTER is 2, ELGINFB is 8 and EPSONFIT is 9.
            /// XConfigPrinters.DriverId stores these numbers, so inserting or reordering members
            /// would move stored printers onto other drivers; new members belong at the end.
            /// </summary>
            EPSONTM = 1,
            OSPRINTER,
            EPSONFB,
            BEMATECHFB,
            DARUMAFB,
            ZEBRATLP,
            SWEDAFB,
            ELGINFB,
            EPSONFIT
        }

        /// <summary>
        /// A plain mutable flag that starts false; nothing in this class sets or reads it.
        /// </summary>
        public static bool IsApplicationInitializing = false;

        /// <summary>
        /// The three scale factors start equal but are separate mutable fields, so changing one
        /// leaves the other two unchanged.
        /// </summary>
        public static double scaleSize = 0.21875;
        public static double scaleSizeWidth = 0.21875;
        public static double scaleSizeHeight = 0.21875;
        /* NEVER CHANGE this value to 0! */
        /*  Standard TableSpacing is 5!  */
        public static uint TableSpacing = Convert.ToUInt32(ViewUtils.scale(5));
        /// <summary>
        /// Parsed once at type initialization from the first entry of SolroMex.LicenceKeys. If that
        /// entry is not in a format the Guid constructor accepts, it throws FormatException, and
        /// the whole Constant type fails to initialize.
        /// </summary>
        public static readonly Guid VersionKey = new Guid(SolroMex.LicenceKeys[0]);

        /// <summary>
        /// When IsUpdateSeriesLastVersion is set, this returns the licence key that follows
        /// VersionKey in SolroMex.LicenceKeys. In every other case it returns VersionKey itself.
        /// Because IsUpdateSeriesLastVersion is a readonly false, the getter always returns
        /// VersionKey as the code stands.
        /// </summary>
        public static Guid ExpectedKeyAfterUpdate
        {
            get
            {
                if (IsUpdateSeriesLastVersion)
                {
                    int index = 0;
                    // Guid.ToString gives the lowercase hyphenated form, which is upper-cased
                    // here, so an entry matches only if it is stored as uppercase hyphenated text;
                    // lowercase or braced entries are passed over. If nothing matches, the loop
                    // ends with index equal to Length.
                    for (index = 0; index < SolroMex.LicenceKeys.Length; index++)
                        if (SolroMex.LicenceKeys[index].Equals(VersionKey.ToString().ToUpper()))
                            break;
                    // Covers both edges. When nothing matches, index equals Length; when the match
                    // is the last entry, index + 1 equals Length. Both fail this test and fall
                    // back to VersionKey. Example: with three keys and a match at index 0, 0 + 1
                    // <= 2 holds and the key at index 1 is returned.
                    if (index + 1 <= SolroMex.LicenceKeys.Length - 1)
                        return new Guid(SolroMex.LicenceKeys[index + 1]);
                    return VersionKey;
                }
                else return VersionKey;
            }
        }

        /// <summary>
        /// The getter above reads this field when it runs, not during initialization, so declaring
        /// it after VersionKey does no harm.
        /// </summary>
        public static readonly bool IsUpdateSeriesLastVersion = false;

        // Variaveis Certificação SAFT-PT e AGT Angola
        private static string CommonVersion = "2018.16";
        /// <summary>
        /// Evaluated on every read, so it follows GlobalVars.XDRetailCertificationMode as that
        /// changes; with the mode off it returns CommonVersion.
        /// </summary>
        public static string ApplicationVersion { get { return (GlobalVars.XDRetailCertificationMode) ? "1" : CommonVersion; } }
        /// <summary>
        /// FiscalData and the fallback branches of GetFiscalData read this when they run, so
        /// assigning it changes the number printed in every later footer built through those paths.
        /// </summary>
        public static string SoftwareCertificateNumber = "1522";// Do not change this value for XDGC !//
        public static string CompanyProductTaxID = "123456789";
        public static string CompanyName = "Example Software LDA";
        public static string CompanyVat = "123456789";
        /// <summary>
        /// Also names a folder: PathImageSystem resolves to the current skin's
        /// system/&lt;ApplicationType&gt;/ folder, so changing this value points the system images
        /// at another folder.
        /// </summary>
        public static string ApplicationType = "rest"; // special ApplicationTypes
        public static string ApplicationName = "XDRest";
        // Footers of the licence warnings (ActiveProtectionWarningView) when the work date runs out.
        public static string RenewalLicence = "Please contact your reseller to renew your licence.";
        public static string RenewalLicenceLastDay = "Your licence ends today: please contact your reseller to renew it.";
        //FILE NAMES
        public static string IniFile = "xd.ini";
        public static string LogFile = "xd.log";
        public static string LangFile = "xd.lng";
        public static string LicFile = "xd.lic";

        public static string DOKProductionOrder = "PRODUCTION_ORDER.DOK";
        public static string DOKSubtotal = "SUBTOTAL.DOK";
        public static string DOKInvoice = "INVOICE.DOK";
        public static string DOKDayClose = "DAY_CLOSE.DOK";
        /// <summary>
        /// Uses the same layout file as DOKDayClose, so the day close and its consultation share
        /// one layout; giving the consultation its own layout means changing this value.
        /// </summary>
        public static string DOKDayCloseConsult = "DAY_CLOSE.DOK";
        public static string DOKTablesInfo = "TABLES_INFO.DOK";
        public static string DOKCashierOperation = "CASHIER_OPERATION.DOK";
        public static string DOKCashierClosure = "CASHIER_CLOSURE.DOK";
        public static string DOKItems = "ITEMS.DOK";
        public static string DOKAccounting = "ACCOUNTING.DOK";
        public static string DOKReports = "REPORTS.DOK";
        public static string DOKReceiptManual = "RECEIPT_MANUAL.DOK";
        public static string DOKCustomerExtract = "CUSTOMER_EXTRACT.DOK";
        public static string DOKSeriesList = "SERIES_LIST.DOK";
        public static string DOKProfit = "PROFIT.DOK";
        public static string DOKItemBarcodes = "ITEM_BARCODES.DOK";
        public static string DOKCustomerExtractAnalytic = "CUSTOMER_EXTRACT_ANALYTIC.DOK";
        public static string DOKReceipt = "RECEIPT.DOK";
        public static string DOKUserCheck = "USER_CHECK.DOK";
        //SUB-DIRECTORIES NAMES
        public static string CurrentSkinFolder = "Base";
        //XML FILE NAMES
        public const string XmlFileComboBoxFunctionButton = "POS_COMBO_BOX_FUNCTION_BUTTON.xml";
        public const string XmlFileComboBoxFunctionButtonKeyConf = "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD.xml";
        public const string XmlFileComboBoxFunctionButtonKeyOlnyConf = "POS_COMBO_BOX_FUNCTION_BUTTON_KEYBOARD_ONLY.xml";
        public const string XmlFileComboBoxScriptButton = "POS_COMBO_BOX_SCRIPT_BUTTON.xml";
        public const string XmlFileXmlButtonBE = "POS_XML_BUTTON_BE.xml";
        public const string XmlFileXmlButtonMatrixBE = "POS_XML_BUTTON_MATRIX_BE.xml";
        public const string XmlFileXmlBoardZones = "POS_XML_BOARD_ZONES.xml";
        /// <summary>
        /// Chosen on each read from SolroMex.XDProgram, so the file name follows the running
        /// program: XDPosSPA gets its own array file and every other program gets the rooms file.
        /// </summary>
        public static string XmlFileArrayOfRooms
        {
            get
            {
                if (SolroMex.XDProgram == XDProg.XDPosSPA)
                    return "POS_XML_ARRAY_OF_SPA.xml";
                else
                    return "POS_XML_ARRAY_OF_ROOMS.xml";
            }
        }
        //XML TEMP
        public const string XmlTMP = "TMP";
        public const string XmlOrder = "PEDIDO";
        /// <summary>
        /// Composite format strings: string.Format fills the {0} slot, so string.Format(XmlTmpPage,
        /// 3) gives EXP_PAG_3_PAGE.xml and the same call on XmlTmpButton gives
        /// EXP_PAG_3_BUTTON.xml.
        /// </summary>
        public const string XmlTmpPage = "EXP_PAG_{0}_PAGE.xml";
        public const string XmlTmpButton = "EXP_PAG_{0}_BUTTON.xml";

        /// <summary>
        /// Plain strings, so any match against them is by exact text: under default string equality
        /// TopLeft and topleft are different values.
        /// </summary>
        public const string ButtonAlignCenter = "Center";
        public const string ButtonAlignBottom = "Bottom";
        public const string ButtonAlignTop = "Top";
        public const string ButtonAlignTopLeft = "TopLeft";
        public const string ButtonAlignTopCenter = "TopCenter";
        public const string ButtonAlignTopRight = "TopRight";
        public const string ButtonAlignCenterLeft = "CenterLeft";
        public const string ButtonAlignCenterCenter = "CenterCenter";
        public const string ButtonAlignCenterRight = "CenterRight";
        public const string ButtonAlignBottomLeft = "BottomLeft";
        public const string ButtonAlignBottomCenter = "BottomCenter";
        public const string ButtonAlignBottomRight = "BottomRight";

        public const string CommonTextXCompany = "RalnoRa";
        public const string CommonTextSelect = "[ Select ]";

        /// <summary>
        /// Computed once at type initialization from the working directory at that moment, and ends
        /// with a separator. It does not follow later changes to PathImage, although it lies under
        /// the same images folder.
        /// </summary>
        public static string PathStyle = Path.Combine(GetApplicationPath(), "images", "common", "style") + Path.DirectorySeparatorChar;
        /* Cor/image folder */
        private static string _pathImage = Path.Combine(GetApplicationPath(), "images") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Setting PathImage moves every property below that is built from it, including all skin
        /// paths through PathCurrentSkin. It does not move fields computed at type initialization,
        /// such as PathStyle and PathSkinConfigFile. A new value needs a trailing separator,
        /// because PathImageUsers and PathImageCommonControls join to it with plain concatenation.
        /// </summary>
        public static string PathImage { get { return _pathImage; } set { _pathImage = value; } }

        /// <summary>
        /// Evaluated once when Constant initializes, so it keeps the skin folder of that moment;
        /// later changes to CurrentSkinFolder or PathImage do not move it. It must stay below
        /// _pathImage in the source: above it, PathCurrentSkin would see a null PathImage and
        /// Path.Combine would throw ArgumentNullException during type initialization.
        /// </summary>
        public static string PathSkinConfigFile = Path.Combine(PathCurrentSkin, "skin.cfg");
        /// <summary>
        /// GetApplicationPath ends with a separator, so these fields come out as
        /// &lt;root&gt;/&lt;folder&gt;/ whether the folder name is passed to Path.Combine
        /// separately or glued on with +. Path.Combine given one argument returns it unchanged.
        /// </summary>
        public static string PathECF = Path.Combine(GetApplicationPath(), "docECF") + Path.DirectorySeparatorChar;
        public static string PathServerDatabase = "";
        public static string PathDatabase = Path.Combine(GetApplicationPath(), "db") + Path.DirectorySeparatorChar;
        public static string PathXml = Path.Combine(GetApplicationPath(), "dbconf") + Path.DirectorySeparatorChar;
        /// <summary>
        /// PathConfig and PathLicense resolve to the same cfg folder, and PathDemos puts a demo
        /// folder inside it.
        /// </summary>
        public static string PathConfig = Path.Combine(GetApplicationPath() + "cfg") + Path.DirectorySeparatorChar;
        public static string PathDemos = Path.Combine(PathConfig + "demo") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Unlike the other paths, this one starts from the folder of the executing assembly rather
        /// than the working directory, and it is built by plain concatenation without Path.Combine.
        /// </summary>
        public static string TorveVoPublicKey = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//..//..//cfg//xd.pem";
        public static string PathLicense = Path.Combine(GetApplicationPath() + "cfg") + Path.DirectorySeparatorChar;
        public static string PathLog = Path.Combine(GetApplicationPath() + "errorlog") + Path.DirectorySeparatorChar;
        public static string PathScripts = Path.Combine(GetApplicationPath() + "scripts") + Path.DirectorySeparatorChar;
        public static string PathDocLayout = Path.Combine(GetApplicationPath() + "doclayout") + Path.DirectorySeparatorChar;
        public static string PathTempTickets = Path.Combine(GetApplicationPath() + "tempTickets") + Path.DirectorySeparatorChar;
        public static string PathXD360Connector = Path.Combine(GetApplicationPath() + "bin", "xd360") + Path.DirectorySeparatorChar;
        /// <summary>
        /// PathPOSBin and PathGCBin are the same bin/debug folder under the application root.
        /// </summary>
        public static string PathPOSBin = Path.Combine(GetApplicationPath() + "bin", "debug") + Path.DirectorySeparatorChar;
        public static string PathGCBin = Path.Combine(GetApplicationPath() + "bin", "debug") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Every property from here on is rebuilt on each read, so it follows the current PathImage
        /// and CurrentSkinFolder. None of them checks that its folder exists, except the four
        /// thumbs properties, which create theirs.
        /// </summary>
        public static string PathSkins { get { return Path.Combine(PathImage, "skins") + Path.DirectorySeparatorChar; } }
        /// <summary>
        /// Example: with PathImage set to /app/images/ and CurrentSkinFolder set to Base, this
        /// gives /app/images/skins/Base/, the root of every skin-relative path below.
        /// </summary>
        public static string PathCurrentSkin { get { return Path.Combine(PathImage, "skins", CurrentSkinFolder) + Path.DirectorySeparatorChar; } }
        public static string PathStyleImageColor
        {
            get { return Path.Combine(PathCurrentSkin, "system", "buttons") + Path.DirectorySeparatorChar; }
        }
        public static string PathStyleImageColorThumbs
        {
            get
            {
                // Directory.CreateDirectory also creates any missing parent folders, so the first
                // read makes system/thumbs/buttons under the skin in one step. Reading this
                // property can therefore throw IOException or UnauthorizedAccessException when the
                // skin folder cannot be written.
                var path = Path.Combine(PathCurrentSkin, "system", "thumbs", "buttons") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string PathStyleImageIcon
        {
            get { return Path.Combine(PathCurrentSkin, "system", "functions") + Path.DirectorySeparatorChar; }
        }
        public static string PathStyleImageIconThumbs
        {
            get
            {
                // Same create-on-read rule as the button thumbs. The check runs on every read, so
                // a folder deleted while the program runs is recreated on the next access.
                var path = Path.Combine(PathCurrentSkin, "system", "thumbs", "functions") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string PathRVCImages
        {
            get { return Path.Combine(PathCurrentSkin, "roomdesign") + Path.DirectorySeparatorChar; }
        }
        public static string PathImageReserves
        {
            get { return Path.Combine(PathCurrentSkin, "reserves") + Path.DirectorySeparatorChar; }
        }
        public static string PathImageSystem
        {
            // Example: with ApplicationType rest and skin Base, this resolves to
            // <images>/skins/Base/system/rest/.
            get { return Path.Combine(PathCurrentSkin, "system", ApplicationType) + Path.DirectorySeparatorChar; }
        }
        public static string PathImageControls { get { return Path.Combine(PathCurrentSkin, "system", "controls") + Path.DirectorySeparatorChar; } }
        public static string PathImageTables { get { return Path.Combine(PathCurrentSkin, "tables") + Path.DirectorySeparatorChar; } }
        public static string PathImagePageConfig { get { return Path.Combine(PathCurrentSkin, "system", "pageconfig") + Path.DirectorySeparatorChar; } }
        public static string PathAppIcon { get { return Path.Combine(PathImage, "common", "icon") + Path.DirectorySeparatorChar; } }
        /// <summary>
        /// PathImageMenu and PathUserItems, further below, build the same user/items folder.
        /// </summary>
        public static string PathImageMenu { get { return Path.Combine(PathImage, "user", "items") + Path.DirectorySeparatorChar; } }
        public static string PathImageKeyboard
        {
            get
            {
                // Picked on each read from SolroMex.XDProgram: XDPosSPA uses common/keyboard_spa
                // and every other program uses common/keyboard.
                if (SolroMex.XDProgram == XDProg.XDPosSPA)
                    return Path.Combine(PathImage, "common", "keyboard_spa") + Path.DirectorySeparatorChar;
                else
                    return Path.Combine(PathImage, "common", "keyboard") + Path.DirectorySeparatorChar;
            }
        }
        /// <summary>
        /// All four icon properties return the same system/icons folder; the size and state in
        /// their names do not change the path.
        /// </summary>
        public static string PathImageIcons16x16 { get { return Path.Combine(PathImage, "system", "icons") + Path.DirectorySeparatorChar; } }
        public static string PathImageIcons32x32 { get { return Path.Combine(PathImage, "system", "icons") + Path.DirectorySeparatorChar; } }
        public static string PathImageIconsState { get { return Path.Combine(PathImage, "system", "icons") + Path.DirectorySeparatorChar; } }
        public static string PathImageIconsWhite { get { return Path.Combine(PathImage, "system", "icons") + Path.DirectorySeparatorChar; } }
        public static string PathImageUsers
        {
            get
            {
                // Unlike most properties here, this joins PathImage and common with +, so it needs
                // PathImage to end in a separator, as the default value does. XDPosSPA picks
                // users_spa and every other program picks users.
                if (SolroMex.XDProgram == XDProg.XDPosSPA)
                    return Path.Combine(PathImage + "common", "users_spa") + Path.DirectorySeparatorChar;
                else
                    return Path.Combine(PathImage + "common", "users") + Path.DirectorySeparatorChar;
            }
        }
        public static string PathImageCommonControls
        {
            // Same concatenation as PathImageUsers, with the same need for a trailing separator on
            // PathImage.
            get { return Path.Combine(PathImage + "common", "controls") + Path.DirectorySeparatorChar; }
        }
        public static string PathImageMenuCombo { get { return Path.Combine(PathCurrentSkin, "menucombo") + Path.DirectorySeparatorChar; } }
        public static string PathImageDelivery { get { return Path.Combine(PathCurrentSkin, "delivery") + Path.DirectorySeparatorChar; } }
        public static string PathImageReports { get { return Path.Combine(PathCurrentSkin, "reports") + Path.DirectorySeparatorChar; } }
        public static string PathImageCurrency { get { return Path.Combine(PathImage, "common", "currency") + Path.DirectorySeparatorChar; } }
        /// <summary>
        /// The currency folders are built from PathImageCurrency, so they sit under
        /// images/common/currency/ and move with PathImage.
        /// </summary>
        public static string PathImageCurrencyEuro { get { return Path.Combine(PathImageCurrency, "euro") + Path.DirectorySeparatorChar; } }
        public static string PathImageCurrencyReal { get { return Path.Combine(PathImageCurrency, "real") + Path.DirectorySeparatorChar; } }
        public static string PathImageCurrencyKwanza { get { return Path.Combine(PathImageCurrency, "kwanza") + Path.DirectorySeparatorChar; } }
        public static string PathImageCurrencyCard { get { return Path.Combine(PathImageCurrency, "cards") + Path.DirectorySeparatorChar; } }
        public static string PathImageCurrencyPayments { get { return Path.Combine(PathImageCurrency, "payments") + Path.DirectorySeparatorChar; } }
        public static string PathImageExchangeTable { get { return Path.Combine(PathCurrentSkin, "exchangetable") + Path.DirectorySeparatorChar; } }
        public static string PathUserButtons { get { return Path.Combine(PathImage, "user", "buttons") + Path.DirectorySeparatorChar; } }
        public static string PathUserButtonThumbs
        {
            get
            {
                // Creates user/thumbs/buttons under PathImage, with any missing parents, when it
                // is first read. It sits under the user folder, not the skin, so changing
                // CurrentSkinFolder does not move it.
                var path = Path.Combine(PathImage, "user", "thumbs", "buttons") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string PathUserItems { get { return Path.Combine(PathImage, "user", "items") + Path.DirectorySeparatorChar; } }
        public static string PathUserItemThumbs
        {
            get
            {
                // Same create-on-read rule as the user button thumbs, for user/thumbs/items.
                var path = Path.Combine(PathImage, "user", "thumbs", "items") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string PathImagePaymentTypes
        {
            get { return Path.Combine(PathImage, "common", "paymenttypes") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Returns the folder, ending in a separator, that holds a report layout file. It tries
        /// three places in order and returns the first whose file exists: doclayout/Reports/custom,
        /// then the folder named by IniFile.Lang lowercased and trimmed, then doclayout/Reports,
        /// which is returned without checking. Example: report sales.rpt with Lang " PT " probes
        /// Reports/custom/sales.rpt, then Reports/pt/sales.rpt, then falls back to Reports/.
        /// </summary>
        public static string PathReportA4(string report)
        {
            // A custom copy wins over the language copy, so a layout placed in custom overrides
            // the shipped one for every language. A null or empty report leaves the probed path as
            // the folder itself; File.Exists returns false for a folder, so both probes fail and
            // the base folder comes back.
            if (File.Exists(Path.Combine(GetApplicationPath() + "doclayout", "Reports", "custom") + Path.DirectorySeparatorChar + report))
                return Path.Combine(GetApplicationPath() + "doclayout", "Reports", "custom") + Path.DirectorySeparatorChar;
            // The class is named in full because inside Constant the simple name IniFile binds to
            // the string field above, not to the class. Lang is read only when the custom probe
            // fails, and a null Lang at that point throws NullReferenceException from ToLower.
            if (File.Exists(Path.Combine(GetApplicationPath() + "doclayout", "Reports", RalnoRa.Utils.IniFile.Lang.ToLower().Trim()) + Path.DirectorySeparatorChar + report))
                return Path.Combine(GetApplicationPath() + "doclayout", "Reports", RalnoRa.Utils.IniFile.Lang.ToLower().Trim()) + Path.DirectorySeparatorChar;
            return Path.Combine(GetApplicationPath() + "doclayout", "Reports") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Finds the A4 document layout folder the same way PathReportA4 finds report folders, but
        /// under doclayout/A4. One difference: a null or empty report checks for the language
        /// folder itself instead of a file.
        /// </summary>
        public static string PathDocumentsA4(string report)
        {
            if (string.IsNullOrEmpty(report))
            {
                // Uses Directory.Exists because there is no file name to probe, and this branch
                // skips the custom folder. Example: Lang en with doclayout/A4/en present returns
                // that folder; otherwise doclayout/A4/ comes back.
                if (Directory.Exists(Path.Combine(GetApplicationPath() + "doclayout", "A4", RalnoRa.Utils.IniFile.Lang.ToLower().Trim())))
                    return Path.Combine(GetApplicationPath() + "doclayout", "A4", RalnoRa.Utils.IniFile.Lang.ToLower().Trim()) + Path.DirectorySeparatorChar;
                return Path.Combine(GetApplicationPath() + "doclayout", "A4") + Path.DirectorySeparatorChar;
            }
            // With a name given, the probe order matches PathReportA4: custom, then the language
            // folder, then the base folder without a check.
            if (File.Exists(Path.Combine(GetApplicationPath() + "doclayout", "A4", "custom") + Path.DirectorySeparatorChar + report))
                return Path.Combine(GetApplicationPath() + "doclayout", "A4", "custom") + Path.DirectorySeparatorChar;
            if (File.Exists(Path.Combine(GetApplicationPath() + "doclayout", "A4", RalnoRa.Utils.IniFile.Lang.ToLower().Trim()) + Path.DirectorySeparatorChar + report))
                return Path.Combine(GetApplicationPath() + "doclayout", "A4", RalnoRa.Utils.IniFile.Lang.ToLower().Trim()) + Path.DirectorySeparatorChar;
            return Path.Combine(GetApplicationPath() + "doclayout", "A4") + Path.DirectorySeparatorChar;
        }

        public static bool wSmall, hSmall, isBase;
        public static int resolutionWidth;
        public static int resolutionHeight;
        public static string GlobalApplicationBinaryFolder;

        /// <summary>
        /// Climbs two levels from the current working directory, not from the executable's folder,
        /// so starting the program from another directory moves every path derived from this one.
        /// Example: working directory /app/bin/debug gives /app/bin/debug/../../, which the file
        /// system resolves to /app/. The result keeps the .. parts and ends with a separator, and
        /// the + joins above rely on that.
        /// </summary>
        public static string GetApplicationPath()
        {
            return Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar;
        }
        /// <summary>
        /// Rebuilt on each read. The XDPosGC program gets a text that names its product, and every
        /// other program gets the short form. Both embed SoftwareCertificateNumber as it stands at
        /// that moment, followed by /AT.
        /// </summary>
        public static string FiscalData
        {
            get
            {
                if (SolroMex.XDProgram == XDProg.XDPosGC)
                    return "-Processado por programa certificado XD Gestão Comercial N." + Constant.SoftwareCertificateNumber + "/AT";
                return "-Processado por programa certificado N." + Constant.SoftwareCertificateNumber + "/AT";
            }
        }
        /// <summary>
        /// Builds the certification footer for a document. It only applies when
        /// SolroMex.ClientCountryCode is 351; for every other country it returns an empty string.
        /// The "[$SIGNATUREPT]" token is left in the text as a literal, and this method does not
        /// replace it.
        /// </summary>
        public static string GetFiscalData(XConfigDocumentsSeriesBE xconfigDocumentSerie, DocumentHeaderBE document)
        {
            // 351 is the value of Country.Portugal; any other code skips all text building and
            // falls through to the empty result.
            if (SolroMex.ClientCountryCode == 351)
            {
                string fiscalData = "[$SIGNATUREPT]-Processado por programa\ncertificado ";
                // The signed header, which carries the [$SIGNATUREPT] token, is kept only when
                // there is a document whose SignatureHashPT is neither empty nor "0". A null
                // document, an empty hash or "0" switches to the unsigned header, which has no
                // token. Both headers break the line after "programa".
                if (document == null || string.IsNullOrEmpty(document.SignatureHashPT) || document.SignatureHashPT == "0")
                    fiscalData = "Emitido por programa\ncertificado ";
                if (xconfigDocumentSerie != null)
                {
                    // prefix holds the header chosen above. Each listed case appends N., the
                    // serie's own CertificationNumber, then /AT- and that case's product suffix.
                    // Example: a signed document on a serie numbered 1522 yields the signed
                    // header, then N.1522/AT- and the suffix for 1522.
                    string prefix = fiscalData;
                    switch (xconfigDocumentSerie.CertificationNumber)
                    {
                        case 1522:  // XDRest
                            return fiscalData = prefix + "N." + xconfigDocumentSerie.CertificationNumber + "/AT-XDRest";
                        case 1523:  // XDPos
                            return fiscalData = prefix + "N." + xconfigDocumentSerie.CertificationNumber + "/AT-XDPos";
                        case 2123:  // XDPos GC
                            return fiscalData = prefix + "N." + xconfigDocumentSerie.CertificationNumber + "/AT-XD Gestão Comercial";
                        case 2611:  // XDPos Retail
                            return fiscalData = prefix + "N." + xconfigDocumentSerie.CertificationNumber + "/AT-XD Retail";
                        // Any unlisted number falls back to SoftwareCertificateNumber. The product
                        // suffix then comes from SolroMex.XDProgram: SPA and Pos get XDPos, and
                        // everything else gets XDRest.
                        default:    // XDPos or XDRest
                            if (SolroMex.XDProgram == XDProg.XDPosSPA || SolroMex.XDProgram == XDProg.XDPos)
                                return fiscalData = fiscalData + "N." + SoftwareCertificateNumber + "/AT-XDPos";
                            else
                                return fiscalData = fiscalData + "N." + SoftwareCertificateNumber + "/AT-XDRest";
                    }
                }
                else
                {
                    // With no serie there is no CertificationNumber to read, so this branch
                    // matches the default case: SoftwareCertificateNumber plus the suffix picked
                    // from SolroMex.XDProgram.
                    if (SolroMex.XDProgram == XDProg.XDPosSPA || SolroMex.XDProgram == XDProg.XDPos)
                        return fiscalData = fiscalData + "N." + SoftwareCertificateNumber + "/AT-XDPos";
                    else
                        return fiscalData = fiscalData + "N." + SoftwareCertificateNumber + "/AT-XDRest";
                }
            }
            return "";
        }
        public static int SleepTimePage = 50;
        public static int MaxCaractersListItems = 10;

        /// <summary>
        /// Returns the start-up warning that billing series become bound to the licence. The demo
        /// text omits licence details. The full text embeds the current SolroMex number, names and
        /// VAT, read at call time, so it reflects whatever licence is loaded.
        /// </summary>
        public static string GetCountersMessage(bool isDemo)
        {
            string msg = "";
            // The demo text is a fixed literal, while the other text reads SolroMex at call time.
            // C# string concatenation treats a null value as empty, so a missing licence value
            // leaves a blank after its label rather than throwing.
            if (isDemo)
                msg = "Prezado Utilizador,\nEstá a usar uma licença demonstrativa. \nAs séries de faturação vão ficar associadas a esta licença.\nAo colocar a licença final deverá garantir que elimina todos os movimentos de demonstração para poder utilizar as séries de faturação com a nova licença.\n\nContinuar o arranque da aplicação?";
            else
                msg = "Prezado Utilizador,\nAs séries de faturação vão ficar associadas à licença :\nNumero: " + SolroMex.Number +
                    "\nNome Fiscal: " + SolroMex.ClientFiscalName +
                    "\nNome Comercial: " + SolroMex.ClientComercialName +
                    "\nContribuinte: " + SolroMex.ClientVat + "\n\nSerá necessário efetuar a retificação de licença para conseguir utilizar esta base de dados com outra licença. Continuar?";
            return msg;
        }

        /// <summary>
        /// A shared mutable list created once at type initialization and kept in the order written.
        /// Any code that adds or removes types changes it for every later reader.
        /// </summary>
        public static List<Type> Entitys = new List<Type>(){
                typeof(UserBE), typeof(Entity), typeof(ItemBE),
                typeof(SalesZone), typeof(ItemGroupBE), typeof(XDfree01), 
                typeof(XDfree02), typeof(XDfree03), typeof(Document), 
                typeof(ServiceOrder), typeof(ProductionOrder), typeof(ItemBarcodeBE)};

        /// <summary>
        /// Null until the first InternalVersionToAppVersion call fills it; later calls reuse the
        /// filled table.
        /// </summary>
        private static Dictionary<String, String> internalVersionDescriptor;
        public static string InternalVersionToAppVersion(string intVersion)
        {
            // Filled on the first call only. The field is assigned before the Adds, and
            // Dictionary.Add throws ArgumentException on a repeated key. A duplicate entry would
            // therefore fail the first call and leave later calls reading a partly filled table,
            // so every key below must stay unique. Several keys may share one value.
            if (internalVersionDescriptor == null)
            {
                internalVersionDescriptor = new Dictionary<string, string>();
                internalVersionDescriptor.Add("1.152", "2014.01");
                internalVersionDescriptor.Add("1.153", "2014.01");
                internalVersionDescriptor.Add("1.154", "2014.01");
                internalVersionDescriptor.Add("1.155", "2014.01");
                internalVersionDescriptor.Add("1.156", "2014.02");
                internalVersionDescriptor.Add("1.157", "2014.03");
                internalVersionDescriptor.Add("1.158", "2014.04");
                internalVersionDescriptor.Add("1.159", "2014.05");
                internalVersionDescriptor.Add("1.160", "2014.06");
                internalVersionDescriptor.Add("1.161", "2014.07");
                internalVersionDescriptor.Add("1.162", "2014.08");
                internalVersionDescriptor.Add("1.163", "2014.09");
                internalVersionDescriptor.Add("1.164", "2014.10");
                internalVersionDescriptor.Add("1.165", "2014.11");
                internalVersionDescriptor.Add("1.166", "2014.12");
                internalVersionDescriptor.Add("1.167", "2014.13");
                internalVersionDescriptor.Add("1.168", "2014.14");
                internalVersionDescriptor.Add("1.169", "2014.15");
                internalVersionDescriptor.Add("1.170", "2014.16");
                internalVersionDescriptor.Add("1.171", "2014.17");
                internalVersionDescriptor.Add("1.172", "2014.18");
                internalVersionDescriptor.Add("1.173", "2014.19");
                internalVersionDescriptor.Add("1.174", "2014.20");
                internalVersionDescriptor.Add("1.175", "2014.21");
                internalVersionDescriptor.Add("1.176", "2014.22");
                internalVersionDescriptor.Add("1.177", "2014.23");
                internalVersionDescriptor.Add("1.178", "2014.24");
                internalVersionDescriptor.Add("1.179", "2014.25");
                internalVersionDescriptor.Add("1.180", "2014.26");
                internalVersionDescriptor.Add("1.181", "2014.27");
                internalVersionDescriptor.Add("1.182", "2014.28");
                internalVersionDescriptor.Add("1.183", "2014.29");
                internalVersionDescriptor.Add("1.184", "2014.30");
                internalVersionDescriptor.Add("1.185", "2014.31");
                internalVersionDescriptor.Add("1.186", "2014.32");
                internalVersionDescriptor.Add("1.187", "2014.33");
                internalVersionDescriptor.Add("1.188", "2014.34");
                internalVersionDescriptor.Add("1.189", "2014.35");
                internalVersionDescriptor.Add("1.190", "2014.36");
                internalVersionDescriptor.Add("1.191", "2014.37");
                internalVersionDescriptor.Add("1.192", "2014.38");
                internalVersionDescriptor.Add("1.193", "2014.39");
                internalVersionDescriptor.Add("1.194", "2014.40");
                internalVersionDescriptor.Add("1.195", "2014.41");
                internalVersionDescriptor.Add("1.196", "2014.42");
                internalVersionDescriptor.Add("1.197", "2014.43");
                internalVersionDescriptor.Add("1.198", "2014.44");
                internalVersionDescriptor.Add("1.199", "2014.45");
                internalVersionDescriptor.Add("1.200", "2014.46");
                internalVersionDescriptor.Add("1.201", "2014.47");
                internalVersionDescriptor.Add("1.202", "2014.48");
                internalVersionDescriptor.Add("1.203", "2014.49");
                internalVersionDescriptor.Add("1.204", "2014.50");
                internalVersionDescriptor.Add("1.205", "2014.51");
                internalVersionDescriptor.Add("1.206", "2014.52");
                internalVersionDescriptor.Add("1.207", "2014.53");
                internalVersionDescriptor.Add("1.208", "2014.54");
                internalVersionDescriptor.Add("1.209", "2014.55");
                internalVersionDescriptor.Add("1.210", "2014.56");
                internalVersionDescriptor.Add("1.211", "2014.57");
                internalVersionDescriptor.Add("1.212", "2014.58");
                internalVersionDescriptor.Add("1.213", "2014.59");
                internalVersionDescriptor.Add("1.214", "2014.60");
                internalVersionDescriptor.Add("1.215", "2014.61");
                internalVersionDescriptor.Add("1.216", "2014.62");
                internalVersionDescriptor.Add("1.217", "2014.63");
                internalVersionDescriptor.Add("1.218", "2014.64");
                internalVersionDescriptor.Add("1.219", "2014.65");
                internalVersionDescriptor.Add("1.220", "2014.66");
                internalVersionDescriptor.Add("1.221", "2014.67");
                internalVersionDescriptor.Add("1.222", "2014.68");
                internalVersionDescriptor.Add("1.223", "2014.69");
                internalVersionDescriptor.Add("1.224", "2014.70");
                internalVersionDescriptor.Add("1.225", "2014.71");
                internalVersionDescriptor.Add("1.226", "2014.72");
                internalVersionDescriptor.Add("1.227", "2014.73");
                internalVersionDescriptor.Add("1.228", "2014.74");
                internalVersionDescriptor.Add("1.229", "2014.75");
                internalVersionDescriptor.Add("1.230", "2014.76");
                internalVersionDescriptor.Add("1.231", "2014.77");
                internalVersionDescriptor.Add("2.050", "2015.00");
                internalVersionDescriptor.Add("2.051", "2015.00");
                internalVersionDescriptor.Add("2.052", "2015.00");
                internalVersionDescriptor.Add("2.053", "2015.00");
                internalVersionDescriptor.Add("2.054", "2015.00");
                internalVersionDescriptor.Add("2.055", "2015.01");
                internalVersionDescriptor.Add("2.056", "2015.01");
                internalVersionDescriptor.Add("2.057", "2015.02");
                internalVersionDescriptor.Add("2.058", "2015.02");
                internalVersionDescriptor.Add("2.059", "2015.02");
                internalVersionDescriptor.Add("2.060", "2015.02");
                internalVersionDescriptor.Add("2.061", "2015.02");
                internalVersionDescriptor.Add("2.062", "2015.02");
                internalVersionDescriptor.Add("2.063", "2015.03");
                internalVersionDescriptor.Add("2.064", "2015.04");
                internalVersionDescriptor.Add("2.065", "2015.05");
                internalVersionDescriptor.Add("2.066", "2015.06");
                internalVersionDescriptor.Add("2.067", "2015.07");
                internalVersionDescriptor.Add("2.068", "2015.07");
                internalVersionDescriptor.Add("2.069", "2015.08");
                internalVersionDescriptor.Add("2.070", "2015.09");
                internalVersionDescriptor.Add("2.071", "2015.10");
                internalVersionDescriptor.Add("2.072", "2015.10");
                internalVersionDescriptor.Add("2.073", "2015.11");
                internalVersionDescriptor.Add("2.074", "2015.12");
                internalVersionDescriptor.Add("2.075", "2015.13");
                internalVersionDescriptor.Add("2.076", "2015.13");
                internalVersionDescriptor.Add("2.077", "2015.14");
                internalVersionDescriptor.Add("2.078", "2015.14");
                internalVersionDescriptor.Add("2.079", "2015.15");
                internalVersionDescriptor.Add("2.080", "2015.15");
                internalVersionDescriptor.Add("2.081", "2015.15");
                internalVersionDescriptor.Add("2.082", "2015.16");
                internalVersionDescriptor.Add("2.083", "2015.16");
                internalVersionDescriptor.Add("2.084", "2015.17");
                internalVersionDescriptor.Add("2.085", "2015.18");
                internalVersionDescriptor.Add("2.086", "2015.19");
                internalVersionDescriptor.Add("2.087", "2015.21");
                internalVersionDescriptor.Add("2.088", "2015.22");
                internalVersionDescriptor.Add("2.089", "2015.23");
                internalVersionDescriptor.Add("2.090", "2015.24");
                internalVersionDescriptor.Add("2.091", "2015.25");
                internalVersionDescriptor.Add("2.092", "2015.26");
                internalVersionDescriptor.Add("2.093", "2015.27");
                internalVersionDescriptor.Add("2.094", "2015.28");
                internalVersionDescriptor.Add("2.095", "2015.29");
                internalVersionDescriptor.Add("2.096", "2015.30");
                internalVersionDescriptor.Add("2.097", "2015.31");
                internalVersionDescriptor.Add("2.098", "2015.32");
                internalVersionDescriptor.Add("2.099", "2015.33");
                internalVersionDescriptor.Add("2.100", "2015.34");
                internalVersionDescriptor.Add("2.101", "2015.35");
                internalVersionDescriptor.Add("2.102", "2015.36");
                internalVersionDescriptor.Add("2.103", "2015.37");
                internalVersionDescriptor.Add("2.104", "2015.38");
                internalVersionDescriptor.Add("2.105", "2015.55");
                internalVersionDescriptor.Add("2.106", "2015.56");
                internalVersionDescriptor.Add("2.107", "2015.57");
                internalVersionDescriptor.Add("2.108", "2015.58");
                internalVersionDescriptor.Add("2.109", "2015.59");
                internalVersionDescriptor.Add("2.110", "2015.60");
                internalVersionDescriptor.Add("2.111", "2015.61");
                internalVersionDescriptor.Add("2.112", "2015.62");
                internalVersionDescriptor.Add("2.113", "2015.63");
                internalVersionDescriptor.Add("2.114", "2015.64");
                internalVersionDescriptor.Add("2.115", "2015.65");
                internalVersionDescriptor.Add("2.116", "2015.66");
                internalVersionDescriptor.Add("2.117", "2015.67");
                internalVersionDescriptor.Add("2.118", "2015.68");
                internalVersionDescriptor.Add("2.119", "2015.69");
                internalVersionDescriptor.Add("2.120", "2015.70");
                internalVersionDescriptor.Add("2.121", "2015.71");
                internalVersionDescriptor.Add("2.122", "2015.72");
                internalVersionDescriptor.Add("2.123", "2015.73");
                internalVersionDescriptor.Add("2.124", "2015.73");
                internalVersionDescriptor.Add("2.125", "2015.74");
                internalVersionDescriptor.Add("2.126", "2015.75");
                internalVersionDescriptor.Add("2.127", "2015.76");
                internalVersionDescriptor.Add("2.128", "2015.77");
                internalVersionDescriptor.Add("2.129", "2015.78");
                internalVersionDescriptor.Add("2.130", "2015.79");
                internalVersionDescriptor.Add("2.131", "2015.80");
                internalVersionDescriptor.Add("2.132", "2015.81");
                internalVersionDescriptor.Add("2.133", "2015.82");
                internalVersionDescriptor.Add("2.134", "2015.83");
                internalVersionDescriptor.Add("2.135", "2015.84");
                internalVersionDescriptor.Add("2.136", "2015.85");
                internalVersionDescriptor.Add("2.137", "2015.86");
                internalVersionDescriptor.Add("2.138", "2015.87");
                internalVersionDescriptor.Add("2.139", "2015.88");
                internalVersionDescriptor.Add("2.140", "2015.89");
                internalVersionDescriptor.Add("2.141", "2015.90");
                internalVersionDescriptor.Add("2.142", "2015.91");
                internalVersionDescriptor.Add("2.143", "2015.92");
                internalVersionDescriptor.Add("2.144", "2015.93");
                internalVersionDescriptor.Add("2.145", "2015.94");
                internalVersionDescriptor.Add("2.146", "2015.95");
                internalVersionDescriptor.Add("2.147", "2015.96");
                internalVersionDescriptor.Add("2.148", "2015.97");
                internalVersionDescriptor.Add("2.149", "2015.98");
                internalVersionDescriptor.Add("2.150", "2015.99");
                internalVersionDescriptor.Add("2.151", "2015.100");
                internalVersionDescriptor.Add("2.152", "2015.101");
                internalVersionDescriptor.Add("2.153", "2015.102");
                internalVersionDescriptor.Add("2.154", "2015.103");
                internalVersionDescriptor.Add("2.155", "2015.104");
                internalVersionDescriptor.Add("2.156", "2015.105");
                internalVersionDescriptor.Add("2.157", "2015.106");
                internalVersionDescriptor.Add("2.158", "2015.107");
                internalVersionDescriptor.Add("2.159", "2015.108");
                internalVersionDescriptor.Add("2.160", "2015.109");
                internalVersionDescriptor.Add("2.161", "2015.110");
                internalVersionDescriptor.Add("2.162", "2015.111");
                internalVersionDescriptor.Add("2.163", "2015.112");
                internalVersionDescriptor.Add("2.164", "2015.113");
                internalVersionDescriptor.Add("2.165", "2015.114");
                internalVersionDescriptor.Add("2.166", "2015.115");
                internalVersionDescriptor.Add("2.167", "2015.116");
                internalVersionDescriptor.Add("2.168", "2015.117");
                internalVersionDescriptor.Add("2.169", "2015.118");
                internalVersionDescriptor.Add("2.170", "2015.119");
                internalVersionDescriptor.Add("2.171", "2015.120");
                internalVersionDescriptor.Add("2.172", "2015.121");
                internalVersionDescriptor.Add("2.173", "2015.122");
                internalVersionDescriptor.Add("2.174", "2015.123");
                internalVersionDescriptor.Add("2.175", "2015.124");
                internalVersionDescriptor.Add("2.176", "2015.125");
                internalVersionDescriptor.Add("2.177", "2016.1");
                internalVersionDescriptor.Add("2.178", "2016.2");
                internalVersionDescriptor.Add("2.179", "2016.3");
                internalVersionDescriptor.Add("2.180", "2016.4");
                internalVersionDescriptor.Add("2.181", "2016.5");
                internalVersionDescriptor.Add("2.182", "2016.6");
                internalVersionDescriptor.Add("2.183", "2016.7");
                internalVersionDescriptor.Add("2.184", "2016.8");
                internalVersionDescriptor.Add("2.185", "2016.9");
                internalVersionDescriptor.Add("2.186", "2016.10");
                internalVersionDescriptor.Add("2.187", "2016.11");
                internalVersionDescriptor.Add("2.188", "2016.12");
                internalVersionDescriptor.Add("2.189", "2016.13");
                internalVersionDescriptor.Add("2.190", "2016.14");
                internalVersionDescriptor.Add("2.191", "2016.15");
                internalVersionDescriptor.Add("2.192", "2016.16");
                internalVersionDescriptor.Add("2.193", "2016.17");
                internalVersionDescriptor.Add("2.194", "2016.18");
                internalVersionDescriptor.Add("2.195", "2016.19");
                internalVersionDescriptor.Add("2.196", "2016.20");
                internalVersionDescriptor.Add("2.197", "2016.21");
                internalVersionDescriptor.Add("2.198", "2016.22");
                internalVersionDescriptor.Add("2.199", "2016.23");
                internalVersionDescriptor.Add("2.200", "2016.24");
                internalVersionDescriptor.Add("2.201", "2016.25");
                internalVersionDescriptor.Add("2.202", "2016.26");
                internalVersionDescriptor.Add("2.203", "2016.27");
                internalVersionDescriptor.Add("2.204", "2016.28");
                internalVersionDescriptor.Add("2.205", "2016.29");
                internalVersionDescriptor.Add("2.206", "2016.30");
                internalVersionDescriptor.Add("2.207", "2016.31");
                internalVersionDescriptor.Add("2.208", "2016.32");
                internalVersionDescriptor.Add("2.209", "2016.33");
                internalVersionDescriptor.Add("2.210", "2016.34");
                internalVersionDescriptor.Add("2.211", "2017.01");
                internalVersionDescriptor.Add("2.212", "2017.02");
                internalVersionDescriptor.Add("2.213", "2017.03");
                internalVersionDescriptor.Add("2.214", "2017.04");
                internalVersionDescriptor.Add("2.215", "2017.05");
                internalVersionDescriptor.Add("2.216", "2017.06");
                internalVersionDescriptor.Add("2.217", "2017.07");
                internalVersionDescriptor.Add("2.218", "2017.08");
                internalVersionDescriptor.Add("2.219", "2017.09");
                internalVersionDescriptor.Add("2.220", "2017.10");
                internalVersionDescriptor.Add("2.221", "2017.11");
                internalVersionDescriptor.Add("2.222", "2017.12");
                internalVersionDescriptor.Add("2.223", "2017.13");
                internalVersionDescriptor.Add("2.224", "2017.14");
                internalVersionDescriptor.Add("2.225", "2017.15");
                internalVersionDescriptor.Add("2.226", "2017.16");
                internalVersionDescriptor.Add("2.227", "2017.17");
                internalVersionDescriptor.Add("2.228", "2017.18");
                internalVersionDescriptor.Add("2.229", "2017.19");
                internalVersionDescriptor.Add("2.230", "2017.20");
                internalVersionDescriptor.Add("2.231", "2017.21");
                internalVersionDescriptor.Add("2.232", "2017.22");
                internalVersionDescriptor.Add("2.233", "2017.23");
                internalVersionDescriptor.Add("2.234", "2017.24");
                internalVersionDescriptor.Add("2.235", "2017.25");
                internalVersionDescriptor.Add("2.236", "2017.26");
                internalVersionDescriptor.Add("2.237", "2017.27");
                internalVersionDescriptor.Add("2.238", "2017.28");
                internalVersionDescriptor.Add("2.239", "2017.29");
                internalVersionDescriptor.Add("2.240", "2017.30");
                internalVersionDescriptor.Add("2.241", "2017.31");
                internalVersionDescriptor.Add("2.242", "2017.32");
                internalVersionDescriptor.Add("2.243", "2017.33");
                internalVersionDescriptor.Add("2.244", "2017.34");
                internalVersionDescriptor.Add("2.245", "2017.35");
                internalVersionDescriptor.Add("2.246", "2017.36");
                internalVersionDescriptor.Add("2.247", "2017.37");
                internalVersionDescriptor.Add("2.248", "2017.38");
                internalVersionDescriptor.Add("2.249", "2017.39");
                internalVersionDescriptor.Add("2.250", "2017.40");
                internalVersionDescriptor.Add("2.251", "2017.41");
                internalVersionDescriptor.Add("2.252", "2017.42");
                internalVersionDescriptor.Add("2.253", "2017.43");
                internalVersionDescriptor.Add("2.254", "2017.44");
                internalVersionDescriptor.Add("2.255", "2017.45");
                internalVersionDescriptor.Add("2.256", "2017.46");
                internalVersionDescriptor.Add("2.257", "2017.47");
                internalVersionDescriptor.Add("2.258", "2017.48");
                internalVersionDescriptor.Add("2.259", "2017.49");
                internalVersionDescriptor.Add("2.260", "2017.50");
                internalVersionDescriptor.Add("2.261", "2017.51");
                internalVersionDescriptor.Add("2.262", "2017.52");
                internalVersionDescriptor.Add("2.263", "2017.53");
                internalVersionDescriptor.Add("2.264", "2017.54");
                internalVersionDescriptor.Add("2.265", "2017.55");
                internalVersionDescriptor.Add("2.266", "2017.56");
                internalVersionDescriptor.Add("2.267", "2017.57");
                internalVersionDescriptor.Add("2.268", "2017.58");
                internalVersionDescriptor.Add("2.269", "2017.59");
                internalVersionDescriptor.Add("2.270", "2017.60");
                internalVersionDescriptor.Add("2.271", "2017.61");
                internalVersionDescriptor.Add("2.272", "2017.62");
                internalVersionDescriptor.Add("2.273", "2017.63");
                internalVersionDescriptor.Add("2.274", "2017.63");
                internalVersionDescriptor.Add("2.275", "2017.64");
                internalVersionDescriptor.Add("2.276", "2017.65");
                internalVersionDescriptor.Add("2.277", "2017.66");
                internalVersionDescriptor.Add("2.278", "2017.67");
                internalVersionDescriptor.Add("2.279", "2018.01");
                internalVersionDescriptor.Add("2.280", "2018.02");
                internalVersionDescriptor.Add("2.281", "2018.03");
                internalVersionDescriptor.Add("2.282", "2018.04");
                internalVersionDescriptor.Add("2.283", "2018.05");
                internalVersionDescriptor.Add("2.284", "2018.06");
                internalVersionDescriptor.Add("2.285", "2018.07");
                internalVersionDescriptor.Add("2.286", "2018.08");
                internalVersionDescriptor.Add("2.287", "2018.09");
                internalVersionDescriptor.Add("2.288", "2018.10");
                internalVersionDescriptor.Add("2.289", "2018.11");
                internalVersionDescriptor.Add("2.290", "2018.12");
                internalVersionDescriptor.Add("2.291", "2018.13");
                internalVersionDescriptor.Add("2.292", "2018.14");
            }

            // Null or empty input returns an empty string before any lookup. That is the same
            // result as an unknown version, so a caller cannot tell the two apart.
            if (string.IsNullOrEmpty(intVersion))
                return "";

            // Replaces a comma decimal separator, so text from a decimal formatted under a culture
            // that writes 2,150 still matches. After that the match is exact text: 2,150 becomes
            // 2.150 and is found, while 2.15 is not, because the keys keep three decimals.
            string intVersionResult = intVersion.Replace(",", ".");

            // A version missing from the table returns an empty string rather than throwing.
            if (internalVersionDescriptor.ContainsKey(intVersionResult))
                return internalVersionDescriptor[intVersionResult];
            return "";
        }

        /// <summary>The names of the bound properties the series screen raises (XConfigDocumentsSeriesViewModel).</summary>
        public static class BindingsProperty
        {
            /// <summary>
            /// Each value equals the name of its constant and must match the property name the view
            /// model raises, so a rename has to change both together.
            /// </summary>
            public const string Title = "Title";
            public const string Serie = "Serie";
            public const string SerieId = "SerieId";
            public const string SerieFinalDate = "SerieFinalDate";
            public const string SerieNewSerieId = "SerieNewSerieId";
            public const string SourceBilling = "SourceBilling";
            public const string SourceBillingList = "SourceBillingList";
            public const string CertificationApplication = "CertificationApplication";
            public const string CertificationApplicationList = "CertificationApplicationList";
            public const string CertificationApplicationFromList = "CertificationApplicationFromList";
            public const string CertificationApplicationRequired = "CertificationApplicationRequired";
            public const string CanEditCertificationApplication = "CanEditCertificationApplication";
            public const string CanChangeCertificationApplication = "CanChangeCertificationApplication";
            public const string CanChangeOfflineState = "CanChangeOfflineState";
            public const string ReplaceInfo = "ReplaceInfo";
            public const string ReplaceInfoVisible = "ReplaceInfoVisible";
            public const string WhithoutDocuments = "WhithoutDocuments";
        }
    }
}
