/*
 * Holds one loaded licence in static state for the whole process and builds the user-facing
 * licence messages from it. Load copies every field of a LicenceData into private statics. It may
 * then refresh the work date and verification code online, and it decides validity and
 * active-protection expiry from the requested program. Last, it merges in modules from
 * ModuleLoader and sets the table limit and the process-wide Constant values. Properties and
 * message builders only read that state, so they show whatever the last Load left behind, and
 * before any Load they return the field initialisers. LoadOnlineLicense downloads a licence,
 * writes it to disk and the database, and can call Load again; some getters, such as
 * IsActiveProtectionExpired, change state when read.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.License;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Net.NetworkInformation;
using RalnoRa.Business;
using Newtonsoft.Json;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Class for Loading XD Licences
    /// </summary>
    public static class SolroMex
    {
        #region Application Licence Key

        /// <summary>
        /// The three version keys are kept as strings so they can feed both LicenceKeys and the
        /// Guid array below, whose constructors parse them when the class is initialised.
        /// </summary>
        internal const string XD2017_LICENCEKEY = "00000000-0000-0000-0000-000000002017";
        internal const string XD2018_LICENCEKEY = "00000000-0000-0000-0000-000000002018";
        internal const string XD2019_LICENCEKEY = "00000000-0000-0000-0000-000000002019";

        #endregion

        /// <summary>
        /// Lists all three keys in order, whereas AllowLicenseVersionKeys accepts only the first
        /// two of them.
        /// </summary>
        internal static readonly string[] LicenceKeys = { XD2017_LICENCEKEY, XD2018_LICENCEKEY, XD2019_LICENCEKEY };

        /// <summary>
        /// Versions key's allowed on the application
        /// </summary>
        private static readonly Guid[] AllowLicenseVersionKeys = { new Guid(XD2017_LICENCEKEY), new Guid(XD2018_LICENCEKEY) };

        /// <summary>
        /// Holds the last LicenceData passed to Load and is returned as is by GetObject; it stays
        /// set even when Load later marks the licence invalid.
        /// </summary>
        private static LicenceData _licencesData;
        /// <summary>
        /// Days of grace added to the protection date or work date for subscriptions. With a
        /// protection date on the 1st, the expiry flag turns on from the 22nd, because on the 21st
        /// the dates are equal and the checks need CompareTo greater than zero.
        /// </summary>
        public const double SUBSCRIPTION_TOLERANCE = 20;
        public const double SUBSCRIPTION_WARNING = 10;
        /// <summary>
        /// One shared reader, used by Load, LoadToPreview and IntegrityCheck for both files and
        /// JSON text.
        /// </summary>
        private static LicenceProvider _provider = new LicenceProvider();

        /// <summary>
        /// Built from the current working directory, so it points two directories above wherever
        /// the process was started, into cfg; ValidateRev checks it on every call.
        /// </summary>
        private static string FilePathRev = Directory.GetCurrentDirectory() + "//..//..//cfg//rev.lic";

        #region Properties

        private static string _xdNumber = "";
        private static DateTime _xdCreationDate = new DateTime();
        private static XDProg _xdProg = XDProg.Null;
        /// <summary>
        /// The line starts at Empresarial before any Load and goes back to it when a Load fails
        /// while copying fields.
        /// </summary>
        private static XDProgLine _xdProgLine = XDProgLine.Empresarial;
        /// <summary>
        /// Holds the licence's real program line once Load has replaced _xdProgLine with XDExpired,
        /// so XDProduct can still map the product from it.
        /// </summary>
        private static XDProgLine _xdActualProgLine = XDProgLine.Null;
        private static XDProg _xdDefaultProg = XDProg.Null;
        /// <summary>
        /// Value before any Load; the reset after a failed load uses year 1 instead.
        /// </summary>
        private static DateTime _xdDateWork = new DateTime(1900, 1, 1);
        private static DateTime _xdActiveProtectionDate = new DateTime();
        private static int _xdActiveProtectionType = 0;
        private static string _clientComercialName = "";
        private static string _clientFiscalName = "";
        private static string _clientAddress = "";
        private static string _clientPostalCode = "";
        private static string _clientCity = "";
        private static string _clientState = "";
        private static int _clientCountryCode = 0;
        private static string _clientVat = "";
        private static int _maxTerminalNumber = 0;
        private static int _maxTableNumber = 0;
        private static string _partnerKeyId = "";
        private static string _partnerName = "";
        private static string _subPartnerKeyId = "";
        private static string _subPartnerName = "";
        private static string _clientPhoneNumber = "";
        private static string _clientEmail = "";
        private static string _xdModules = "";
        /// <summary>
        /// Module list from the licence, extended in place by Load and ReloadLicenceModules;
        /// IsModuleActive searches it by KeyId.
        /// </summary>
        private static List<Module> _clientModules = new List<Module>();
        /// <summary>
        /// Stays false until a Load copies a valid flag and passes the product checks.
        /// </summary>
        private static bool _validLicense = false;
        private static bool _validLicenseVersion;
        /// <summary>
        /// Written only by the expiry checks in Load; the IsActiveProtectionExpired getter can
        /// report false while this stays true.
        /// </summary>
        private static bool _isActiveProtectionExpired = false;
        /// <summary>
        /// MinValue means no override. A later date set here replaces the licence's protection date
        /// for Subscricao licences.
        /// </summary>
        private static DateTime _calculateAPFromSMSCode = DateTime.MinValue;

        /// <summary>
        /// XD number
        /// </summary>
        public static string Number
        {
            get
            {
                return _xdNumber;
            }
        }

        /// <summary>
        /// Creation date of the Licence
        /// </summary>
        public static DateTime CreationDate
        {
            get
            {
                return _xdCreationDate;
            }
        }

        /// <summary>
        /// XD Default program
        /// </summary>
        public static XDProg DefaultXDProg
        {
            get
            {
                return _xdDefaultProg;
            }
            set { _xdDefaultProg = value; }
        }

        /// <summary>
        /// Proper XD Program
        /// </summary>
        public static XDProg XDProgram
        {
            // Falls back to DefaultXDProg only when the licence named no program, so a program
            // from the licence always wins over the default.
            get
            {
                var xdProgram = _xdProg;
                if (_xdProg == XDProg.Null && _xdDefaultProg != XDProg.Null)
                {
                    xdProgram = _xdDefaultProg;
                }

                return xdProgram;
            }
        }

        /// <summary>
        /// Get only XD-Program Line
        /// </summary>
        public static XDProgLine XDProgramLine
        {
            get
            {
                return (_xdProgLine);
            }
        }


        /// <summary>
        /// Get License Actual Program Line
        /// </summary>
        public static XDProgLine XDActualProgramLine
        {
            get
            {
                return (_xdActualProgLine);
            }
        }

        /// <summary>
        /// Get XD Product - Program -> Program Line (Ex.: XD-Rest -> Tablet)
        /// </summary>
        public static XDProducts XDProduct
        {
            // While Load has flagged the line as XDExpired, the saved actual line is passed to the
            // converter, so the product is mapped from the licence's real line instead of the
            // marker.
            get
            {
                var compareProdLine = _xdProgLine;

                if (_xdProgLine == XDProgLine.XDExpired)
                {
                    compareProdLine = _xdActualProgLine;
                }

                var prod = RalnoRa.License.Converter.ProductConverter(_xdProg, compareProdLine);

                if (prod != XDProducts.Null && _clientModules.Any(x => x.KeyId == 62.ToString()))
                {
                    if (_xdNumber != null && _xdNumber.Trim().StartsWith("XDBR"))
                    {
                        if (prod == XDProducts.XDSPA)
                        {
                            prod = XDProducts.XDSPA;
                        }
                    }
                }

                return prod;
            }
        }

        /// <summary>
        /// Working Date written in Licence
        /// </summary>
        public static DateTime DateWork
        {
            get
            {
                return (_xdDateWork);
            }
        }

        /// <summary>
        /// Date of Active Protection
        /// </summary>
        public static DateTime XDActiveProtectionDate
        {
            // Returns the override date only when it is set, later than the licence date and the
            // model is Subscricao. In every other case, Subscricao_MixedSoft included, the licence
            // value is used. Load's expiry checks, ReplaceLicenseInfo and the message builders all
            // read the date through here.
            get
            {
                if (_calculateAPFromSMSCode != DateTime.MinValue && _calculateAPFromSMSCode > _xdActiveProtectionDate && BusinessModel == XDBusinessModels.Subscricao)
                {
                    return _calculateAPFromSMSCode;
                }
                else
                {
                    return (_xdActiveProtectionDate);
                }
            }
        }

        /// <summary>
        /// Active Protection Type
        /// </summary>
        public static int XDActiveProtectionType
        {
            get
            {
                return _xdActiveProtectionType;
            }
        }

        /// <summary>
        /// Client's Company commercial Name
        /// </summary>
        public static string ClientComercialName
        {
            get
            {
                return (_clientComercialName);
            }
        }

        /// <summary>
        /// Client's Company Fiscal Name
        /// </summary>
        public static string ClientFiscalName
        {
            get
            {
                return (_clientFiscalName);
            }
        }

        /// <summary>
        /// Client's company address
        /// </summary>
        public static string ClientAddress
        {
            get
            {
                return (_clientAddress);
            }
        }

        /// <summary>
        /// Client's Company postal code
        /// </summary>
        public static string ClientPostalCode
        {
            get
            {
                return (_clientPostalCode);
            }
        }

        /// <summary>
        /// Client's Company city
        /// </summary>
        public static string ClientCity
        {
            get
            {
                return (_clientCity);
            }
        }

        /// <summary>
        /// Client's state
        /// </summary>
        public static string ClientState
        {
            get
            {
                return (_clientState);
            }
        }

        /// <summary>
        /// Client's Company Country
        /// </summary>
        public static string ClientCountry
        {
            // Turns the numeric country code into a key with Localization.GetCountryCode and looks
            // that key up in the ISO 3166-1 alpha-2 table returned by GetISO31661Alpha2.
            get
            {
                return (Localization.GetISO31661Alpha2()[Localization.GetCountryCode(_clientCountryCode)]);
            }
        }

        /// <summary>
        /// Client's country code
        /// </summary>
        public static int ClientCountryCode
        {
            get
            {
                return (_clientCountryCode);
            }
        }

        /// <summary>
        /// Client's Company VAT
        /// </summary>
        public static string ClientVat
        {
            get
            {
                return (_clientVat);
            }
        }

        /// <summary>
        /// Maximum terminals allowed
        /// </summary>
        public static int MaxTerminalNumber
        {
            get
            {
                return (_maxTerminalNumber);
            }
        }

        /// <summary>
        /// Maximum tables allowed
        /// </summary>
        public static int MaxTableNumber
        {
            get
            {
                return (_maxTableNumber);
            }
        }

        /// <summary>
        /// Check if is demo
        /// </summary>
        public static bool IsDemo
        {
            get
            {
                return (_isDemo);
            }
        }

        /// <summary>
        /// Partner KeyId
        /// </summary>
        public static string PartnerKeyId
        {
            get
            {
                return (_partnerKeyId);
            }
        }

        /// <summary>
        /// Partner name
        /// </summary>
        public static string PartnerName
        {
            get
            {
                return (_partnerName);
            }
        }

        /// <summary>
        /// SubPartner KeyId
        /// </summary>
        public static string SubPartnerKeyId
        {
            get
            {
                return (_subPartnerKeyId);
            }
        }

        /// <summary>
        /// SubPartner name
        /// </summary>
        public static string SubPartnerName
        {
            get
            {
                return (_subPartnerName);
            }
        }

        /// <summary>
        /// Client's Phone Number
        /// </summary>
        public static string ClientPhoneNumber
        {
            get
            {
                return (_clientPhoneNumber);
            }
        }

        /// <summary>
        /// Client's Email
        /// </summary>
        public static string ClientEmail
        {
            get
            {
                return (_clientEmail);
            }
        }

        /// <summary>
        /// When Load wipes the fields after a failure, _isDemo is set to true, not false.
        /// </summary>
        static bool _isDemo;
        /// <summary>
        /// Load sets this when the licence country code is 351.
        /// </summary>
        static bool _isPT;

        /// <summary>
        /// Business model of XD Licence
        /// </summary>
        static XDBusinessModels _businessModel;
        public static XDBusinessModels BusinessModel
        {
            get
            {
                return _businessModel;
            }
        }

        static int _revision;
        public static int Revision
        {
            get
            {
                return _revision; ;
            }
        }

        static DateTime _revisionDate;
        public static DateTime RevisionDate
        {
            get
            {
                return _revisionDate; ;
            }
        }

        static string _xdLicenseVersion;
        public static string XDLicenseVersion
        {
            get
            {
                return _xdLicenseVersion; ;
            }
        }

        /// <summary>
        /// Key for the Validation of multiple Licences versions
        /// </summary>
        static Guid _versionKey;
        /// <summary>
        /// Copied from the licence; Load checks it against AllowLicenseVersionKeys to set
        /// ValidLicenseVersion.
        /// </summary>
        public static Guid VersionKey
        {
            get
            {
                return _versionKey;
            }
        }

        static string _parentLicenseNumber;
        public static string ParentLicenseNumber
        {
            get
            {
                return _parentLicenseNumber;
            }
        }

        static bool _boot004;
        public static bool Boot004
        {
            get
            {
                return _boot004;
            }
        }

        /// <summary>
        /// String containing with modules Hexadecimal Values
        /// used for internal purposes
        /// **Don't use**
        /// </summary>
        public static string ModulesString
        {
            get
            {
                return (_xdModules);
            }
        }


        #endregion

        /// <summary>
        /// Valid Licence
        /// </summary>
        public static bool ValidLicense
        {
            get
            {
                return (_validLicense);
            }
        }

        /// <summary>
        /// Check if client has active protection
        /// </summary>
        public static bool IsActiveProtectionExpired
        {
            // Reading this property has side effects. When the stored flag is set and
            // CodeVerificationManager.Verify succeeds, it reports not expired and, for Subscricao,
            // moves the override date to the last day of the current month, which
            // XDActiveProtectionDate then returns. The stored flag is left true, so the check runs
            // again on every read.
            get
            {
                if (_isActiveProtectionExpired)
                {
                    CodeVerificationManager servVerification = new CodeVerificationManager();
                    if (servVerification.Verify(-9999, null))
                    {
                        if (BusinessModel == XDBusinessModels.Subscricao)
                        {
                            // Example: in a 30-day month the override becomes day 30 of the
                            // current month and year; DaysInMonth also gives the right last day
                            // for February in leap years.
                            int nextYear = DateTime.Now.Year, nextMonth = DateTime.Now.Month;
                            _calculateAPFromSMSCode =  new DateTime(nextYear, nextMonth, DateTime.DaysInMonth(nextYear, nextMonth));                           
                        }

                        return false;
                    }
                }
                return _isActiveProtectionExpired;
            }
        }

        /// <summary>
        /// Country == Portugal
        /// </summary>
        public static bool IsPT
        {
            get
            {
                return _isPT;
            }
        }

        /// <summary>
        /// The licence's product is one of the GC (Gestão Comercial) products.
        /// </summary>
        public static bool IsGC
        {
            // Computed from XDProduct on every read, so it follows the line swap that Load makes
            // for expired protection.
            get { return XDProduct.IsGC(); }
        }

        /// <summary>
        /// Either subscription business model.
        /// </summary>
        public static bool IsSubscription
        {
            // Counts both subscription models, while the tolerance in Load and the override in
            // XDActiveProtectionDate apply only to plain Subscricao.
            get { return BusinessModel == XDBusinessModels.Subscricao || BusinessModel == XDBusinessModels.Subscricao_MixedSoft; }
        }

        /// <summary>
        /// True when the net sales of the current quarter plus this amount go over the startup limit.
        /// </summary>
        public static bool IsStartupSalesAboveLimit(decimal amount)
        {
            // Queries the current startup sales on every call and returns true only when the sum
            // is strictly greater than StartupLimit, so reaching the limit exactly still counts as
            // within it.
            return new SalesDocumentProvider().GetCurrentStartupSales(DateTime.Now) + amount > SalesDocumentProvider.StartupLimit;
        }

        /// <summary>
        /// Valid Licence Version - Used for backwards compatibility
        /// </summary>
        public static bool ValidLicenseVersion
        {
            get
            {
                return _validLicenseVersion;
            }
        }

        /// <summary>
        /// IsBrDemo
        /// </summary>
        public static bool IsBRDemo
        {
            get
            {
                // Compares the VAT string exactly against three fixed values, so any change in
                // spacing or punctuation makes the result false.
                return _clientVat.Equals("00.000.000/0000-00") || _clientVat.Equals("11.111.111/0001-00") || _clientVat.Equals("999.999.999-99");
            }
        }

        /// <summary>
        /// Sets the override directly; it only affects XDActiveProtectionDate when it is later than
        /// the licence date on a Subscricao licence.
        /// </summary>
        public static void SetCalculateAPFromSMSCode(DateTime date)
        {
            _calculateAPFromSMSCode = date;
        }

        /// <summary>
        /// Reads a licence file without touching the static state, so its contents can be shown
        /// before it is loaded; any read error is printed to the console and returns null.
        /// </summary>
        public static LicenceData LoadToPreview(String licencePath)
        {
            try
            {
                return _provider.Get(licencePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Adds modules from ModuleLoader for the current XDProduct whose KeyId is not already in
        /// the list, leaving existing entries as they are. A duplicate KeyId in the current list
        /// makes ToDictionary throw; the error is logged and nothing is added.
        /// </summary>
        public static void ReloadLicenceModules()
        {
            try
            {
                var modulesDB = ModuleLoader.LoadModulesLicence(XDProduct);
                var _clientModules_dict = _clientModules.ToDictionary(x => x.KeyId);

                foreach (var m in modulesDB)
                {
                    if (!_clientModules_dict.ContainsKey(m.KeyId))
                    {
                        _clientModules.Add(m);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Shortcut for Load with XDProg.Null, which marks an SGRE licence invalid.
        /// </summary>
        public static void Load(string licencePath)
        {
            Load(licencePath, XDProg.Null);
        }

        public static void Load(string licencePath, XDProg applicationType)
        {
            // _provider.Get is evaluated before the inner Load runs, so errors while reading the
            // file reach the caller instead of the inner catch.
            Load(_provider.Get(licencePath), applicationType);
        }

        internal static void Load(LicenceData licData, XDProg applicationType)
        {
            // Set only when copying the licence fields fails; it later decides whether all static
            // fields are wiped.
            bool cleanAll = false;
            try
            {
                // Any exception in this block, a null licData included, lands in the catch below
                // and makes the licence invalid.
                _licencesData = licData;

                _xdNumber = _licencesData.Number;

                _xdCreationDate = _licencesData.CreationDate;

                // The numeric program and line are cast to the enums without any range check.
                _xdProg = (XDProg)_licencesData.Program;
                _xdProgLine = (XDProgLine)_licencesData.ProgramLine;

                _xdDateWork = _licencesData.DateWork;

                _xdActiveProtectionDate = _licencesData.ActiveProtectionDate;
                _xdActiveProtectionType = _licencesData.ActiveProtectionType;
                _maxTerminalNumber = _licencesData.MaxTerminalNumber;
                _maxTableNumber = _licencesData.MaxTableNumber;

                _clientComercialName = _licencesData.ComercialName;
                _clientFiscalName = _licencesData.FiscalName;
                _clientAddress = _licencesData.Address;
                _clientPostalCode = _licencesData.PostalCode;
                _clientCity = _licencesData.City;
                _clientState = _licencesData.State;
                _clientCountryCode = _licencesData.CountryCode;
                _clientVat = _licencesData.Vat;
                // Null or empty phone and email both become empty strings.
                _clientPhoneNumber = !String.IsNullOrEmpty(_licencesData.PhoneNumber) ? _licencesData.PhoneNumber : "";
                _clientEmail = !String.IsNullOrEmpty(_licencesData.Email) ? _licencesData.Email : "";

                //Modules
                _xdModules = _licencesData.ModulesString;
                _clientModules = _licencesData.Modules;

                //Others
                _isDemo = _licencesData.IsDemo;
                _partnerKeyId = _licencesData.PartnerKeyId;
                _partnerName = _licencesData.PartnerName;
                _subPartnerKeyId = _licencesData.SubPartnerKeyId;
                _subPartnerName = _licencesData.SubPartnerName;

                // The business model read here decides which expiry rule and online update apply
                // further down.
                _businessModel = (XDBusinessModels)_licencesData.BusinessModel;

                _revision = _licencesData.Revision;
                _revisionDate = _licencesData.RevisionDate;
                _xdLicenseVersion = _licencesData.XDLicenseVersion;

                _versionKey = _licencesData.VersionKey;

                _parentLicenseNumber = _licencesData.ParentLicenseNumber;
                _boot004 = _licencesData.Boot004;

                // Validity starts from the licence's own flag, and the later steps only keep it or
                // set it to false.
                _validLicense = _licencesData.ValidLicense;
                // Only the first two keys of LicenceKeys pass. A licence with the third key or any
                // other key still loads but reports ValidLicenseVersion as false.
                _validLicenseVersion = AllowLicenseVersionKeys.Contains(_versionKey);

                _isPT = _clientCountryCode == 351;

            }
            catch
            {
                // A failure part-way through can leave some fields from the new licence and some
                // from before; cleanAll lets the reset below clear them all.
                _validLicense = false;
                cleanAll = true;
            }


            //Try to update code
            if (_validLicense && NetworkUtils.CheckForInternetConnection())
            {
                // Every online failure is swallowed, leaving the values from the file, or any
                // already updated, in place.
                try
                {
                    TorveVo torveVo = new TorveVo();
                    _xdDateWork = torveVo.GetDateWork();

                    if (_businessModel == XDBusinessModels.Subscricao)
                    {
                        // For Subscricao the protection date follows the online work date, so the
                        // expiry checks below are measured from it.
                        _xdActiveProtectionDate = _xdDateWork;

                        LicenseCodeProvider provider = new LicenseCodeProvider();
                        // Stores the verification code per licence number: a new record when none
                        // exists, an update only when the code changed, and no write when it
                        // already matches.
                        LicenseCode code = provider.Get(_xdNumber);
                        // A code that cannot be converted to a long throws here, which ends the
                        // online step after the dates above have already changed.
                        long newCode = Convert.ToInt64(torveVo.GetVerificationCode());
                        if (code == null)
                        {
                            code = new LicenseCode() { LicenseNumber = _xdNumber, Code = newCode };

                            provider.Save(code, true);
                        }
                        else
                        {
                            if (code.Code != newCode)
                            {
                                code.Code = newCode;

                                provider.Save(code, false);
                            }
                        }
                    }
                }
                catch { }
            }

            //Validacao dos produtos + active protection
            if (_validLicense && applicationType == XDProg.SGRE)
            {
                // This branch handles a licence for another program opened as SGRE. A
                // non-subscription whose protection has passed is rejected. Every other case stays
                // valid, but its line is replaced by XDExpired, with the real line saved for
                // XDProduct.
                if (_xdProg != XDProg.SGRE)
                {
                    // CompareTo greater than zero means today is strictly after the protection
                    // date, so the protection date itself still counts as covered.
                    if (_businessModel != XDBusinessModels.Subscricao && DateTime.Now.Date.CompareTo(XDActiveProtectionDate) > 0)
                    {
                        _validLicense = false;
                        _isActiveProtectionExpired = true;
                    }
                    else
                    {
                        // Reached for non-subscriptions still within protection, where the flag
                        // comes out false, and for Subscricao, whose flag allows
                        // SUBSCRIPTION_TOLERANCE extra days.
                        if (_businessModel != XDBusinessModels.Subscricao)
                        {
                            _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate) > 0;
                        }
                        else
                        {
                            _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate.AddDays(SUBSCRIPTION_TOLERANCE)) > 0;
                        }

                        _xdActualProgLine = _xdProgLine;
                        _xdProgLine = RalnoRa.License.XDProgLine.XDExpired;
                    }
                }
                else
                {
                    // Inside this branch both values are SGRE, so the licence stays valid and only
                    // the expiry flag is computed.
                    _validLicense = (_xdProg == applicationType);

                    if (_businessModel == XDBusinessModels.Subscricao)
                    {
                        _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate.AddDays(SUBSCRIPTION_TOLERANCE)) > 0;
                    }
                    else
                    {
                        _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate) > 0;
                    }
                }

            }
            else if (_validLicense && applicationType == XDProg.Null)
            {
                // Without a requested program an SGRE licence is refused, while other programs
                // keep their validity and get the usual expiry flag. An applicationType other than
                // SGRE or Null skips both branches, so the expiry flag is not touched at all.
                _validLicense = _xdProg != XDProg.SGRE;

                if (_businessModel == XDBusinessModels.Subscricao)
                {
                    _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate.AddDays(SUBSCRIPTION_TOLERANCE)) > 0;
                }
                else
                {
                    _isActiveProtectionExpired = DateTime.Now.Date.CompareTo(XDActiveProtectionDate) > 0;
                }
            }

            // Modules are merged only for a valid licence, using XDProduct after the line swap
            // above. This ToDictionary is outside any try, so duplicate KeyIds in the licence's
            // list make Load throw.
            var modulesDB = new List<Module>();
            if(_validLicense)
            {
                modulesDB = ModuleLoader.LoadModulesLicence(XDProduct);
                var _clientModules_dict = _clientModules.ToDictionary(x => x.KeyId);

                foreach (var m in modulesDB)
                {
                    if (!_clientModules_dict.ContainsKey(m.KeyId))
                    {
                        _clientModules.Add(m);
                    }
                }
            }
            

            if (!_validLicense)
            {
                // Fields are wiped only when copying failed. A licence made invalid by the product
                // or protection checks keeps its data for display and messages.
                if (cleanAll == true)
                {
                    _xdNumber = "";
                    _xdCreationDate = new DateTime();
                    _xdProg = XDProg.Null;
                    _xdProgLine = XDProgLine.Empresarial;
                    _xdDateWork = new DateTime(1, 1, 1);
                    _xdActiveProtectionDate = new DateTime();
                    _xdActiveProtectionType = 0;
                    _clientComercialName = "";
                    _clientFiscalName = "";
                    _clientAddress = "";
                    _clientPostalCode = "";
                    _clientCity = "";
                    _clientState = "";
                    _clientCountryCode = 0;
                    _clientVat = "";
                    _maxTerminalNumber = 0;
                    _maxTableNumber = 0;
                    _isDemo = true;
                    _xdModules = "";

                    _clientModules = new List<Module>();
                    _partnerKeyId = "";
                    _partnerName = "";
                    _clientPhoneNumber = "";
                    _clientEmail = "";

                    // The business model goes back to its zero value. Fields not listed here, such
                    // as the sub-partner values, version key, parent number and Boot004, keep what
                    // they held before.
                    _businessModel = 0;
                    _revision = 0;
                    _revisionDate = new DateTime();
                }
            }

            //Max Tables check
            //Restaurante 1 -> Standard ; 2 -> Tablet
            if (XDProduct == XDProducts.XDRESTS ||
                XDProduct == XDProducts.XDRESTT)
            {
                // The table limit is set from the product every time, replacing the value read
                // from the licence: XDRESTS and XDRESTT give 1, XDHOTWEB gives 3, and anything
                // else gives 0, an invalid licence included.
                _maxTableNumber = 1;
            }
            else if (XDProduct == XDProducts.XDHOTWEB)
            {
                _maxTableNumber = 3;
            }
            else
            {
                _maxTableNumber = 0;
            }

            // Sets process-wide Constant values from the resolved program and country. XDProgram
            // falls back to DefaultXDProg, so a wiped licence can still match a branch. Country
            // codes 34 and 55 get the same values, and the Bo branch leaves
            // SoftwareCertificateNumber at whatever it held before.
            if (XDProgram == XDProg.Pos && ClientCountryCode == 34/*ES*/)
            {
                Constant.ApplicationName = "XDComercio";
                Constant.ApplicationType = "pos";
                Constant.SoftwareCertificateNumber = "1523";
            }
            else if (XDProgram == XDProg.Pos && ClientCountryCode == 55/*BR*/)
            {
                Constant.ApplicationName = "XDComercio";
                Constant.ApplicationType = "pos";
                Constant.SoftwareCertificateNumber = "1523";
            }
            else if (XDProgram == XDProg.Pos)
            {
                Constant.ApplicationName = "XDPos";
                Constant.ApplicationType = "pos";
                Constant.SoftwareCertificateNumber = "1523";
            }
            else if (XDProgram == XDProg.Bo)
            {
                Constant.ApplicationName = "NordeMex";
                Constant.ApplicationType = "disco";
            }
            else if (XDProgram == XDProg.Rest)
            {
                Constant.ApplicationName = "XDRest";
                Constant.ApplicationType = "rest";
                Constant.SoftwareCertificateNumber = "1522";
            }
            else if (XDProgram == XDProg.SGRE)
            {
                // SGRE and XDRetail also set the company VAT, name and product tax ID constants,
                // which the other branches leave unchanged.
                Constant.ApplicationName = "XD Gestão Comercial";
                Constant.ApplicationType = "gc";
                Constant.SoftwareCertificateNumber = "2123";
                Constant.CompanyVat = "510221238";
                Constant.CompanyName = "RALNORA LDA";
                Constant.CompanyProductTaxID = "510221238";
            }
            else if (XDProgram == XDProg.XDRetail)
            {
                Constant.ApplicationName = "XD Retail";
                Constant.ApplicationType = "retail";
                Constant.SoftwareCertificateNumber = "2611";
                Constant.CompanyVat = "510221238";
                Constant.CompanyName = "RALNORA LDA";
                Constant.CompanyProductTaxID = "510221238";
            }
            else if (XDProgram == XDProg.XDSPA)
            {
                Constant.ApplicationName = "XDSpa";
                Constant.ApplicationType = "spa";
                Constant.SoftwareCertificateNumber = "1523";
            }
        }

        public static bool IsModuleActive(LicenseModules module)
        {
            // A demo licence with this exact VAT reports every module as active without looking at
            // the module list.
            if (_isDemo && _clientVat == "999999990")
            {
                return true;
            }

            // The enum's numeric value, as a string, is the KeyId searched for.
            return IsModuleActive(Convert.ToInt32(module).ToString());
        }

        public static bool IsModuleActive(string keyId)
        {
            // Exact, case-sensitive match on KeyId, giving false when the list is empty.
            return _clientModules.Any(x => x.KeyId == keyId);
        }

        public static Serialize.ControlBE ValidateRev()
        {
            // Returns null when the file is missing or deserializes to null; the message builders
            // then end the dealer sentence with a full stop.
            if (File.Exists(FilePathRev))
            {
                Serialize.ControlBE  rev = Serialize.DeserializeFromXML <Serialize.ControlBE >(FilePathRev );

                if (rev != null)
                {
                    return rev;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static string ReplaceLicenseInfo(string licenseText)
        {
            // Each token is replaced in turn, so a value that itself contains a later token is
            // replaced too. <<BR>> becomes a newline only in text present at that point, which
            // includes the client values inserted above but not the partner, phone and email
            // values inserted afterwards.
            licenseText = licenseText.Replace("[$LIC_COMPANYNAME]", ClientComercialName);
            licenseText = licenseText.Replace("[$LIC_FISCALNAME]", ClientFiscalName);
            licenseText = licenseText.Replace("[$LIC_ADDRESS]", ClientAddress);
            licenseText = licenseText.Replace("[$LIC_POSTALCODE]", ClientPostalCode);
            licenseText = licenseText.Replace("[$LIC_CITY]", ClientCity);
            licenseText = licenseText.Replace("[$LIC_STATE]", ClientState);
            licenseText = licenseText.Replace("[$LIC_COUNTRY]", ClientCountry);
            licenseText = licenseText.Replace("[$LIC_COUNTRYCODE]", ClientCountryCode.ToString());
            licenseText = licenseText.Replace("[$LIC_VAT]", ClientVat);
            // Dates use yyyy-MM-dd. The validation date comes through XDActiveProtectionDate, so a
            // subscription override shows up here.
            licenseText = licenseText.Replace("[$LIC_CREATION]", CreationDate.ToString("yyyy-MM-dd"));
            licenseText = licenseText.Replace("[$LIC_VALIDATION]", XDActiveProtectionDate.ToString("yyyy-MM-dd"));
            licenseText = licenseText.Replace("[$LIC_NTERMINALS]", MaxTerminalNumber.ToString());
            licenseText = licenseText.Replace("[$LIC_NTABLES]", MaxTableNumber.ToString());
            licenseText = licenseText.Replace("[$LIC_XDPROGRAM]", XDProgram.ToString());
            licenseText = licenseText.Replace("[$LIC_XDPROGRAMLINE]", XDProgramLine.ToString());
            licenseText = licenseText.Replace("<<BR>>", "\n");

            licenseText = licenseText.Replace("[$LIC_PARTNERKEYID]", PartnerKeyId);
            licenseText = licenseText.Replace("[$LIC_PARTNERNAME]", PartnerName);
            licenseText = licenseText.Replace("[$LIC_SUMPARTNERKEYID]", SubPartnerKeyId);
            licenseText = licenseText.Replace("[$LIC_SUMPARTNERNAME]", SubPartnerName);
            licenseText = licenseText.Replace("[$LIC_CLIENTPHONENUMBER]", ClientPhoneNumber);
            licenseText = licenseText.Replace("[$LIC_CLIENTEMAIL]", ClientEmail);

            return licenseText;
        }

        public static LicenceData GetObject()
        {
            // Returns the raw LicenceData from the last Load, or null before any Load.
            return _licencesData;
        }

        /// <summary>
        /// Returns the message to be shown the user when the verification of functSafePWDate fails.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <param name="functionDate">the date of the function</param>
        /// <returns></returns>
        public static string GetInvalidDateFunctionMessage(DateTime functionDate)
        {
            string message;

            // The language picks the template: BR, AO, MZ and PT share the Portuguese text, ES
            // gets the Spanish one, and anything else gets English. Upper-casing makes the match
            // case-insensitive.
            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\nA funcionalidade que deseja executar foi criada à data de <<FUNCTIONDATE>>." +
                        "A XD garante a todos os seus clientes Um (1) Ano de actualizações funcionais e legais gratuitas.\n\n" +
                        "A Sua licença foi criada em <<LICDATE>> .\n" +
                        "O Seu plano Active Protection Expirou em <<LICACTIVEPROTECTION>> .\n\n" +
                        "Para beneficiar desta funcionalidade \ncontacte o seu distribuidor XD<<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\nLa función que desea ejecutar fue creado en la fecha de <<FUNCTIONDATE>>." +
                        "XD garantiza a todos sus clientes un (1) año de actualizaciones gratuitas funcionales y legal.\n\n" +
                        "Su licencia fue creado en <<LICDATE>> .\n" +
                        "Tu plan Active Protection expiró en <<LICACTIVEPROTECTION>> .\n\n" +
                        "Si desea utilizar esta función, por favor póngase en \n" +
                        "contato con su distribuidor XD<<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n\nThe feature you want to run was created at the date of <<FUNCTIONDATE>>." +
                        "XD guarantees to all its customers One (1) Year of free updates both functional and legal.\n\n" +
                        "Your license was created in <<LICDATE>> .\n" +
                        "Your Active Protection plan expired in <<LICACTIVEPROTECTION>> .\n\n" +
                        "If you want to use this feature \nplease contact your XD distributor<<DEALER>>";
                    break;
            }

            message = message.Replace("<<FUNCTIONDATE>>", functionDate.ToString("yyyy-MM-dd"));
            message = message.Replace("<<LICDATE>>", CreationDate.ToString("yyyy-MM-dd"));
            message = message.Replace("<<LICACTIVEPROTECTION>>", XDActiveProtectionDate.ToString("yyyy-MM-dd"));
            // When a revision file exists, its Content follows a colon and a newline in place of
            // <<DEALER>>; without it the sentence ends with a full stop.
            Serialize.ControlBE revision = ValidateRev();

            if (revision == null)
            {
                message = message.Replace("<<DEALER>>", ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", ":\n" + revision.Content);
            }

            return message;
        }

        /// <summary>
        /// Returns the message to be shown the user when the Active Protection is expired.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetExpiredActiveProtectionForBackofficeMessage()
        {
            string message;

            // Uses the same language choice and revision-file dealer text as
            // GetInvalidDateFunctionMessage, with only the protection date filled in.
            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n" +
                        "O uso do XD BACKOFFICE está limitado à validade do seu plano Active Protection.\n\n" +
                        "O seu contrato expirou em <<LICACTIVEPROTECTION>> .\n\n" +
                        "Para beneficiar desta funcionalidade \ncontacte o seu distribuidor XD<<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\nLa utilizatión del XD BACKOFFICE esta limitado a la validad de su plan Active Protection.\n\n" +
                              "Su contrato expiró en <<LICACTIVEPROTECTION>> .\n\n" +
                              "Si desea utilizar esta función, por favor póngase en \n" +
                              "contato con su distribuidor XD<<DEALER>>";
                    break;
                default:
                    message = "Dear XD user,\n\n" +
                        "XD BACKOFFICE usage is tied to the duration of your Active Protection Plan\n\n" +
                    "Your Active Protection plan expired in <<LICACTIVEPROTECTION>> .\n\n" +
                    "If you want to use this feature \nplease contact your XD distributor<<DEALER>>";
                    break;
            }

            message = message.Replace("<<LICACTIVEPROTECTION>>", XDActiveProtectionDate.ToString("yyyy-MM-dd"));
            Serialize.ControlBE revision = ValidateRev();

            if (revision == null)
            {
                message = message.Replace("<<DEALER>>", ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", ":\n" + revision.Content);
            }

            return message;
        }

        public static string GetInvalidLicenseMessage()
        {
            string message = "";

            // Chooses the text by licence country code, not by language. Zero, the value after a
            // failed load, is treated as 351, so the Portuguese text is shown.
            int countryCode = _clientCountryCode;
            if (countryCode == 0)
                countryCode = 351;

            switch (countryCode)
            {
                case 55:
                case 244:
                case 258:
                case 351:
                    message = "Prezado Utilizador XD, \n" +
                    "O Ficheiro de Licenciamento que está a usar não é válido.\n" +
                    "\n" +
                    "Os possíveis motivos são :\n" +
                    "- Versão de licenciamento diferente da versão atual.\n" +
                    "- Ficheiro de licenciamento corrompido.\n" +
                    "- Ficheiro de licenciamento inexistente.\n" +
                    "\n" +
                    "Por favor contate o seu distribuidor para substituição\n" +
                    "do ficheiro de licenciamento.\n";
                    break;
                case 34:
                    message = "Estimado usuario XD,\n" +
                    "El archivo de licencia que está utilizando no es válida.\n" +
                    "\n" +
                    "Las posibles razones son:\n" +
                    "- Versión Licencias diferente de la versión actual.\n" +
                    "- Archivo de licencia corrompido.\n" +
                    "- No existe el archivo de licencia.";
                    break;
                default:
                    message = "Dear XD user,\n" +
                        "The license file in use is Invalid.\n" +
                        "\n" +
                        "Possible reasons are:\n" +
                        "- Version of the license file is different than the application version.\n" +
                        "- License file is corrupted.\n" +
                        "- License file does not exists.";
                    break;
            }

            return message;
        }

        /// <summary>
        /// Returns the message to be shown the user when the licence dateWork was expired.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <param name="currentDate">Current Date</param>
        /// <param name="licenseDateWork">Date work in the license</param>
        /// <returns></returns>
        public static string GetDataWorkWarningMessage(DateTime currentDate, DateTime licenseDateWork)
        {
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    // Only the Portuguese-language branch has a separate demo text, and that text
                    // has no days-left or limit-date placeholders.
                    if (IsDemo)
                    {
                        message = "Prezado Utilizador XD,\n\n" +
                        "A licença demonstrativa em utilização expirou em <<FUNCTIONDATE>>.\n" +
                        "Por favor aceda ao site da XD para download de demonstrativo mais atualizado.\n";
                    }
                    else
                    {
                        message = "Prezado Utilizador XD,\n\n" +
                        "O contrato de utilização da licença venceu em <<FUNCTIONDATE>>.\n" +
                        "Dentro de <<DAYSLEFT>> dia(s) o seu sistema ficará impedido de \n" +
                        "realizar novos documentos (a partir de <<LIMITDATE>>).\n" +
                        "No caso de a situação já estar regularizada lamentamos \n" +
                        "desde já este aviso e pedimos-lhe que \n" +
                        "contacte o seu distribuidor XD<<DEALER>>";
                    }
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n\n" +
                        "La licencia de uso es válido hasta la fecha de <<FUNCTIONDATE>>.\n" +
                        "Si está utilizando una versión de demostración, descargue\n" +
                        "desde el sitio XD una versión más reciente.\n" +
                        "\n" +
                        "Si su licencia es temporal (festival, negocio de temporada),\n" +
                        "para la ampliación de la licencia por favor póngase en\n" +
                        "contato con su distribuidor XD<<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n\n" +
                        "The license in use is valid until the date of <<FUNCTIONDATE>>.\n" +
                    "If you're using a demo version please download from XD site a newer version.\n" +
                    "\n" +
                    "If your license is temporary (festival, seasonal business),\n" +
                    "for license extension please contact your XD distributor<<DEALER>>";
                    break;
            }

            // Days left are counted from the DateWork property plus SUBSCRIPTION_TOLERANCE, not
            // from the licenseDateWork argument. TimeSpan.Days truncates: with DateWork on the
            // 10th and currentDate at noon on the 15th, 14.5 days show as 14, and the limit date
            // is the 30th.
            String daysLeft = (DateWork.AddDays(SUBSCRIPTION_TOLERANCE).Subtract(currentDate)).Days.ToString();
            // ToShortDateString follows the current culture, unlike the fixed formats used for the
            // other dates.
            String limitDate = DateWork.AddDays(SUBSCRIPTION_TOLERANCE).ToShortDateString();

            // The argument, not DateWork, fills the expiry date shown in the text.
            message = message.Replace("<<FUNCTIONDATE>>", licenseDateWork.ToString("yyyy-MM-dd"));
            message = message.Replace("<<LICDATE>>", CreationDate.ToString("yyyy-MM-dd"));

            if (BusinessModel == XDBusinessModels.Subscricao || BusinessModel == XDBusinessModels.Subscricao_MixedSoft)
            {
                message = message.Replace("<<LICACTIVEPROTECTION>>", licenseDateWork.ToString("yyyy-MM-dd"));
            }
            else
            {
                message = message.Replace("<<LICACTIVEPROTECTION>>", XDActiveProtectionDate.ToString("yyyy-MM-dd"));
            }


            message = message.Replace("<<DAYSLEFT>>", daysLeft);
            message = message.Replace("<<LIMITDATE>>", limitDate);
            Serialize.ControlBE revision = ValidateRev();

            if (revision == null)
            {
                message = message.Replace("<<DEALER>>", ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", ":\n" + revision.Content);
            }

            return message;
        }

        /// <summary>
        /// Returns the message to be shown the user when the licence dateWork was expired.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetDataWorkErrorMessage()
        {
            // Uses the licence work date, which after an online refresh in Load is the date from
            // the service.
            return GetDataWorkErrorMessage(DateWork);
        }

        /// <summary>
        /// Returns the message to be shown the user when the licence dateWork was expired.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetDataWorkErrorMessage(DateTime workDate)
        {
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n\n" +
                        "A licença que está a usar é válida até <<FUNCTIONDATE>> e o seu período de validade expirou.\n" +
                        "Caso esteja a usar uma licença demonstrativa, aceda ao site da XD para download de demonstrativo mais actualizado.\n" +
                        "\n" +
                        "Caso tenha adquirido uma licença temporária\n" +
                        "(festival, negócio sazonal), para uma extensão da licença\n" +
                        "contacte o seu distribuidor XD<<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n" +
                        "La licencia de uso es válido hasta la fecha de <<FUNCTIONDATE>> y ha expirado.\n" +
                        "Si está utilizando una versión de demostración, descargue desde el sitio XD una versión más reciente.\n" +
                        "\n" +
                        "Si su licencia es temporal (festival, negocio de temporada),\n" +
                        "para la ampliación de la licencia por favor póngase en\n" +
                        "contato con su distribuidor XD<<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n" +
                    "The license in use is valid until the date of <<FUNCTIONDATE>> and has expired." +
                    "If you're using a demo version please download from XD site a newer version.\n" +
                    "\n" +
                    "If your license is temporary (festival, seasonal business),\n" +
                    "for license extension please contact your XD distributor<<DEALER>>";
                    break;
            }

            // This message formats dates as dd-MM-yyyy, unlike the yyyy-MM-dd used by the other
            // date messages.
            message = message.Replace("<<FUNCTIONDATE>>", workDate.ToString("dd-MM-yyyy"));
            message = message.Replace("<<LICDATE>>", CreationDate.ToString("dd-MM-yyyy"));
            message = message.Replace("<<LICACTIVEPROTECTION>>", XDActiveProtectionDate.ToString("dd-MM-yyyy"));
            Serialize.ControlBE revision = ValidateRev();

            if (revision == null)
            {
                message = message.Replace("<<DEALER>>", ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", ":\n" + revision.Content);
            }

            return message;
        }

        /// <summary>
        /// Returns the message to be shown the user when the application is in consultation mode.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetConsultationModeMessage()
        {
            // Has no placeholders: the text is fixed per language and ignores licence state and
            // the revision file.
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n\n" +
                        "A aplicação encontra-se em modo de consulta.\n" +
                        "\n" +
                        "Caso esteja a usar uma licença demonstrativa, aceda ao site da XD para download de demonstrativo mais actualizado.\n" +
                        "\n" +
                        "Caso tenha adquirido uma licença temporária\n" +
                        "(festival, negócio sazonal), para uma extensão da licença\n" +
                        "contacte o seu distribuidor XD.";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n" +
                        "La aplicación se encuentra en modo de consulta.\n" +
                        "\n" +
                        "Si está utilizando una versión de demostración, " +
                        "descargue desde el sitio XD una versión más reciente.\n" +
                        "\n" +
                        "Si su licencia es temporal (festival, negocio de temporada),\n" +
                        "para la ampliación de la licencia por favor póngase en\n" +
                        "contato con su distribuidor XD.";
                    break;
                default:
                    message = "Dear User XD,\n" +
                    "The application is in consultation mode.\n" +
                    "\n" +
                    "If you're using a demo version please download from XD site a newer version.\n" +
                    "\n" +
                    "If your license is temporary (festival, seasonal business),\n" +
                    "for license extension please contact your XD distributor.";
                    break;
            }

            return message;

        }

        /// <summary>
        /// Returns the message to be shown the user when the LicPartnerBlock date is warning.
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetLicPartnerBlockWarningMessage(DateTime licPartnerBlockDate)
        {
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n\n" +
                    "A aplicação vai entrar em modo de consulta a partir \n" +
                    "do dia <<LICPARTNERBLOCKDATE>> não permitindo a emissão de novos documentos.\n" +
                    "\n" +
                    "Por favor entre em contacto com o seu distribuidor XD <<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n" +
                    "La aplicación entrará en modo de consulta a partir \n" +
                    "del día <<LICPARTNERBLOCKDATE>> no permitiendo la emisión de nuevos documentos.\n" +
                    "\n" +
                    "Por favor, póngase en contacto con su distribuidor XD <<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n" +
                    "The application will enter in consultation mode from \n" +
                    "day <<LICPARTNERBLOCKDATE>> not allowing the issuance of new documents\n" +
                    "Please contact your XD distributor <<DEALER>>";
                    break;
            }

            // The dealer name comes from the licence, not the revision file: the sub-partner
            // first, then the partner, otherwise a full stop.
            if (String.IsNullOrEmpty(SubPartnerName))
            {
                message = message.Replace("<<DEALER>>", !String.IsNullOrEmpty(PartnerName) ? PartnerName : ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", SubPartnerName);
            }

            // The block date is formatted as dd-MM-yyyy.
            message = message.Replace("<<LICPARTNERBLOCKDATE>>", licPartnerBlockDate.ToString("dd-MM-yyyy"));

            return message;
        }

        /// <summary>
        /// Returns the message to be shown the user when the LicPartnerBlock date is .
        /// The message will take into account the XDLanguage.
        /// </summary>
        /// <returns></returns>
        public static string GetLicPartnerBlockErrorMessage(DateTime licPartnerBlockDate)
        {
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n\n" +
                        "A licença que está a utilizar foi bloqueada no dia <<LICPARTNERBLOCKDATE>>.\n" +
                        "\n" +
                        "A aplicação entrará em modo de consulta não permitindo a emissão de novos documentos.\n" +
                        "\n" +
                        "Para o desbloqueio da licença por favor entre em contacto \n" +
                        "com o seu distribuidor XD <<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n" +
                        "La licencia que está utilizando se ha bloqueado el día <<LICPARTNERBLOCKDATE>>.\n" +
                        "\n" +
                        "La aplicación entrará en modo de consulta no permitiendo la emisión de nuevos documentos.\n" +
                        "Para el desbloqueo de la licencia por favor, póngase en contacto con su distribuidor XD <<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n" +
                        "The license you are using has been locked on the day <<LICPARTNERBLOCKDATE>>.\n" +
                        "\n" +
                        "The application will enter into consultation mode not allowing the issuance of new documents\n" +
                        "To unlock the license please contact your XD distributor <<DEALER>>";
                    break;
            }

            // Same dealer choice as the warning message above.
            if (String.IsNullOrEmpty(SubPartnerName))
            {
                message = message.Replace("<<DEALER>>", !String.IsNullOrEmpty(PartnerName) ? PartnerName : ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", SubPartnerName);
            }

            message = message.Replace("<<LICPARTNERBLOCKDATE>>", licPartnerBlockDate.ToString("dd-MM-yyyy"));

            return message;
        }

        /// <summary>
        /// Uses the same dealer choice as the partner-block messages, with no date in the text.
        /// </summary>
        public static string GetLicCanceledMessage()
        {
            string message;

            switch (IniFile.Lang.ToUpper())
            {
                case "BR":
                case "AO":
                case "MZ":
                case "PT":
                    message = "Prezado Utilizador XD,\n\n" +
                        "A licença que está a utilizar está cancelada.\n" +
                        "\n" +
                        "A aplicação entrará em modo de consulta não permitindo a emissão de novos documentos.\n" +
                        "\n" +
                        "Para o desbloqueio da licença por favor entre em contacto \n" +
                        "com o seu distribuidor XD <<DEALER>>";
                    break;
                case "ES":
                    message = "Estimado usuario XD,\n" +
                        "La licencia que está utilizando está cancelada.\n" +
                        "\n" +
                        "La aplicación entrará en modo de consulta no permitiendo la emisión de nuevos documentos.\n" +
                        "Para el desbloqueo de la licencia por favor, póngase en contacto con su distribuidor XD <<DEALER>>";
                    break;
                default:
                    message = "Dear User XD,\n" +
                        "The license you are using is canceled.\n" +
                        "\n" +
                        "The application will enter into consultation mode not allowing the issuance of new documents\n" +
                        "To unlock the license please contact your XD distributor <<DEALER>>";
                    break;
            }

            if (String.IsNullOrEmpty(SubPartnerName))
            {
                message = message.Replace("<<DEALER>>", !String.IsNullOrEmpty(PartnerName) ? PartnerName : ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", SubPartnerName);
            }

            return message;
        }

        /// <summary>
        /// Asks the service for a licence for this Number, Constant.VersionKey and current
        /// Revision. Returns false when nothing usable comes back, and true once the file and the
        /// database have been updated.
        /// </summary>
        public static bool LoadOnlineLicense(bool loadInmemory)
        {
            try
            {
                TorveVoServiceManager sm = new TorveVoServiceManager();
                RalnoRa.License.LicenseObject lo = sm.DownloadAvailableLicense(Number, Constant.VersionKey, Revision);

                // The downloaded text must parse and report ValidLicense before anything is
                // written to disk.
                if (lo != null
                    && !String.IsNullOrWhiteSpace(lo.LicenseData)
                    && IntegrityCheck(lo.LicenseData))
                {
                    string filename = "";
                    // Overwrites the existing licence file when there is one; otherwise it writes
                    // to a path relative to the working directory.
                    if (File.Exists(Constant.PathLicense + Constant.LicFile))
                    {
                        filename = Constant.PathLicense + Constant.LicFile;
                    }

                    if (String.IsNullOrWhiteSpace(filename))
                    {
                        filename = "..//..//cfg//xd.lic";
                    }

                    System.IO.File.WriteAllText(filename, lo.LicenseData);
                    LicenceManager lm = new LicenceManager();
                    // The database copy is taken from the file just written, so a failed write
                    // stops both.
                    lm.SaveLicenceToDatabase(filename);

                    if (loadInmemory)
                    {
                        // An SGRE licence is reloaded as SGRE, because Load with XDProg.Null would
                        // mark it invalid; XDProgram is read here, before the reload replaces it.
                        var app = XDProg.Null;

                        // XDGC
                        if (XDProgram == XDProg.SGRE)
                        {
                            app = XDProg.SGRE;
                        }

                        // Reloads from Constant.PathLicense plus Constant.LicFile, even when the
                        // fallback path above was the one written.
                        Load(Constant.PathLicense + Constant.LicFile, app);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and then passed on to the caller instead of being turned into
                // false.
                Log.Write(ex);
                throw ex;
            }
        }

        private static bool IntegrityCheck(string licenseData)
        {
            try
            {
                // Parses the JSON with the shared provider only to read its ValidLicense flag; any
                // parse error counts as failure.
                var license = _provider.GetFromJson(licenseData);
                return license.ValidLicense;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the localized message
        /// </summary>
        /// <returns></returns>
        public static string GetActiveProtectionRestrictionMessage(string funcionMessage = null)
        {
            string message = "";

            // A non-null funcionMessage selects the first translated format and is inserted into
            // it; otherwise the second format is used with a null argument. <<DEALER>> is appended
            // and then filled from the revision file, as in the other messages.
            if (funcionMessage != null)
            {
                message = string.Format(
                Localization.Language.Translate(38328),
                    funcionMessage) + "<<DEALER>>";
            }
            else
            {
                message = string.Format(
                    Localization.Language.Translate(38329),
                    funcionMessage) + "<<DEALER>>";
            }

            Serialize.ControlBE revision = ValidateRev();

            if (revision == null)
            {
                message = message.Replace("<<DEALER>>", ".");
            }
            else
            {
                message = message.Replace("<<DEALER>>", ":\n" + revision.Content);
            }

            return message;
        }
    }
}
