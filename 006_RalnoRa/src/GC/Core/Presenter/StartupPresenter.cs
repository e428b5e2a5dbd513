/*
 * Runs application startup for a UI through the ILogicUI contract: it reads and writes the
 * connection and language settings held by the static IniFile, loads and checks the licence
 * through SolroMex, opens the database connection and picks the user who will log in.
 * StartApplication is the main path: it loads the settings file, then the licence, then connects,
 * optionally prepares the offline database and restores the last user, reporting progress through
 * the splash events and returning a StartupState for the UI to act on. Most properties pass
 * straight through to IniFile or SystemSettings, so setting them changes process-wide state rather
 * than presenter state. For a new database, CurrentBusinessModel and TaxCountryRegion must be set
 * before CurrentDemoCode, because the demo code setter builds the DemoDataBE from them. CanExecute
 * allows "APPLYNEWDATABASE" only once that object exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class StartupPresenter : ILogicUI
    {
        #region Events
        /// <summary>
        /// Raised through OnIncrementedSplash with a translated stage message. StartApplication
        /// raises it three times after resetting the counter: before loading settings, before the
        /// licence and before the database connection.
        /// </summary>
        public event EventHandler<IncrementSplashArgs> IncrementedSplash;
        public event EventHandler<SetSplashCounterArgs> SetSplashCounter;
        /// <summary>
        /// StartApplication raises this once with Count 3, which matches the three
        /// IncrementedSplash raises that follow it.
        /// </summary>
        public event EventHandler<SetSplashCounterArgs> ResetSplashCounter;
        #endregion

        #region Class Fields        
        /// <summary>
        /// Describes the database to create. It is cleared when the business model really changes
        /// and rebuilt each time CurrentDemoCode is set. While it is null, CanExecute refuses
        /// APPLYNEWDATABASE and GetDemoData returns null.
        /// </summary>
        private DemoDataBE _demoData;
        private BusinessModel _currentBusinessModel;
        private DemoCodes _currentDemoCode;
        private UserBE _selectedUser;
        /// <summary>
        /// Path of a licence file chosen by the user, where empty means none has been chosen.
        /// SaveCurrentSettings copies the file only when this is non-empty, and CanExecute treats
        /// null or whitespace as not chosen.
        /// </summary>
        private string _licenseFile;
        private string _databaseErrorDetail;
        private TaxCountryRegion _taxCountryRegion;
        private string _continueCancelMessage;
        private string _defaultsWarning;
        /// <summary>
        /// Created only in StartApplication when the offline system is active.
        /// LoadInitialDatabaseConfigurations calls Start on it under the same setting, so
        /// StartApplication must run first.
        /// </summary>
        private OfflineDatabaseManager offlineManager;
        #endregion

        #region Constructors
        public StartupPresenter()
        {
            // Defaults and the matching language are loaded only when IniFile reports that its
            // defaults are not loaded yet, so a second presenter reuses the static values already
            // in place.
            if (!IniFile.DefaultValuesLoaded())
            {
                IniFile.LoadDefaultValues();

                Localization.Language = new Languages(IniFile.Lang);
            }

            // Starts empty so that SaveCurrentSettings skips the licence copy until a file is
            // chosen.
            _licenseFile = "";
        }       
        #endregion

        #region Class Properties
        public BusinessModel CurrentBusinessModel
        {
            get
            {
                return _currentBusinessModel;
            }
            set
            {
                // Only a real change clears _demoData, because a demo built for the old model no
                // longer matches. Assigning the same model again keeps the current demo data.
                if (value != _currentBusinessModel)
                {
                    _currentBusinessModel = value;
                    _demoData = null;
                }
            }
        }

        public TaxCountryRegion TaxCountryRegion
        {
            get
            {
                return _taxCountryRegion;
            }
            set
            {
                _taxCountryRegion = value;
            }
        }

        public DemoDataBE DemoData
        {
            get
            {
                return _demoData;
            }
            set
            {
                _demoData = value;

            }
        }

        public DemoCodes CurrentDemoCode
        {
            get
            {
                return _currentDemoCode;
            }
            set
            {
                // Each assignment builds a fresh DemoDataBE from the program, the current business
                // model and the tax region, so those values must be set beforehand. The display
                // name comes from GetAvailableDemos for the current model. If the code is not in
                // that list, DemoName keeps whatever value DemoDataBE starts with.
                _currentDemoCode = value;
                _demoData = new DemoDataBE();
                _demoData.XDProgram = SolroMex.XDProgram;
                _demoData.BusinessModelDemo = _currentBusinessModel;
                _demoData.TaxCountryRegion = _taxCountryRegion;

                // The first pair whose key equals the code supplies the name, and it depends on
                // _currentBusinessModel and the licensed program at the moment of assignment.
                var selectedDemo = GetAvailableDemos().Where(o => o.Key == _currentDemoCode).ToList();

                if (selectedDemo != null && selectedDemo.Count > 0)
                {
                    _demoData.DemoName = selectedDemo[0].Value;
                }

                _demoData.DemoNumber = 999;
            }
        }

        public string LicenseFile
        {
            get { return _licenseFile; }
            set { _licenseFile = value; }
        }

        /// <summary>
        /// Set by DatabaseExists when the existence check throws. A later successful check does not
        /// clear it.
        /// </summary>
        public string DatabaseErrorDetail
        {
            get { return _databaseErrorDetail; }
            set { _databaseErrorDetail = value; }
        }

        public string ContinueCancelMessage
        {
            get { return _continueCancelMessage; }
            set { _continueCancelMessage = value; }
        }

        public string DefaultsWarning
        {
            get { return _defaultsWarning; }
            set { _defaultsWarning = value; }
        }

        public string LicenseErrorDetail
        {
            // The value is always read from SolroMex, and the setter discards anything assigned.
            get { return SolroMex.GetInvalidLicenseMessage(); }
            set { }
        }

        /// <summary>
        /// This property and the connection properties below it read and write IniFile directly, so
        /// a change is seen by every user of IniFile. The values are written out when IniFile.Save
        /// runs, as in SaveCurrentSettings and InitializeDatabaseConnection.
        /// </summary>
        public int TerminalId
        {
            get { return RalnoRa.Utils.IniFile.Terminal; }
            set { RalnoRa.Utils.IniFile.Terminal = value; }
        }

        public int DatabaseType
        {
            get { return RalnoRa.Utils.IniFile.DbType; }
            set { RalnoRa.Utils.IniFile.DbType = value; }
        }

        public string DatabaseServer
        {
            get { return RalnoRa.Utils.IniFile.DbServer; }
            set { RalnoRa.Utils.IniFile.DbServer = value; }
        }

        public int DatabasePort
        {
            get { return RalnoRa.Utils.IniFile.DbPort; }
            set { RalnoRa.Utils.IniFile.DbPort = value; }
        }

        public string DatabaseName
        {
            get { return RalnoRa.Utils.IniFile.DbName; }
            set { RalnoRa.Utils.IniFile.DbName = value; }
        }

        public string DatabaseUser
        {
            get { return RalnoRa.Utils.IniFile.DbUser; }
            set { RalnoRa.Utils.IniFile.DbUser = value; }
        }

        public string DatabasePassword
        {
            get { return RalnoRa.Utils.IniFile.DbPassword; }
            set { RalnoRa.Utils.IniFile.DbPassword = value; }
        }

        public UserBE CurrentUser
        {
            get
            { return SystemSettings.CurrentUser; }
            set
            {
                // value must not be null, because value.Id is read next. The id is published to
                // GlobalVars. A user without preferences gets the terminal preferences, or new
                // defaults when loading returns null.
                SystemSettings.CurrentUser = value;

                GlobalVars.GlobalEmployeeNumber = value.Id;

                if (SystemSettings.CurrentUser.Preferences == null)
                {
                    var pref = ConfigHelper.Load<Preferences>(SecondaryIdMode.Terminal);

                    if (pref == null)
                    {
                        pref = new Preferences();
                    }

                    SystemSettings.CurrentUser.Preferences = pref; //adicionado por causa da config da última factura
                }
            }
        }

        public UserBE SelectedUser
        {
            get
            {
                // When no user is set and the employee list is loaded, a default is picked lazily.
                // The last logged-in user is preferred if it is still active and not a kitchen
                // profile. Otherwise the first employee in the list is taken, with no profile or
                // inactive filter. Example: LastUserId 5 whose employee has the Kitchen profile
                // gives list[0]. SingleOrDefault throws if two employees share that id.
                if (_selectedUser == null && GlobalVars.GlobalListEmployee != null)
                {
                    //find last loged in
                    if (IniFile.LastUserId > 0)
                    {
                        _selectedUser = (from o in GlobalVars.GlobalListEmployee
                                         where o.Id == IniFile.LastUserId && o.Profile != UserProfile.Kitchen && !o.Inactive
                                         select o).SingleOrDefault();
                    }

                    if (GlobalVars.GlobalListEmployee.Count > 0 && _selectedUser == null)
                    {
                        _selectedUser = GlobalVars.GlobalListEmployee[0];
                    }
                }

                return _selectedUser;
            }
            set
            {
                _selectedUser = value;

                // Missing preferences are filled in. Id 0 gets fresh defaults without loading. Any
                // other id loads the terminal preferences, and a load that throws or returns null
                // also falls back to defaults, so preference loading never makes this setter fail.
                if ((value != null) && (value.Preferences == null))
                {
                    Preferences pref = null;

                    if (value.Id == 0)
                    {
                        pref = new Preferences();
                    }
                    else
                    {
                        try
                        {
                            pref = ConfigHelper.Load<Preferences>(SecondaryIdMode.Terminal);

                            if (pref == null)
                            {
                                pref = new Preferences();
                            }
                        }
                        catch
                        {
                            pref = new Preferences();
                        }
                    }

                    _selectedUser.Preferences = pref;
                }
            }
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// Gets the demo licenses.
        /// </summary>
        /// <returns>List of the file names.</returns>
        public string[] GetDemoLicenses()
        {
            // A missing demos folder gives null rather than an empty array. GetLicenseList handles
            // both cases through its null and Count checks on StartupData.DemoLicenses.
            if (!System.IO.Directory.Exists(Constant.PathDemos))
            {
                return null;
            }

            return System.IO.Directory.GetFiles(Constant.PathDemos, "*.lic.gc");
        }

        /// <summary>
        /// Returns the languages defined in the application.
        /// </summary>
        public List<KeyValuePair<string, string>> GetApplicationLanguages()
        {
            return Localization.GetApplicationLanguages();
        }
        /// <summary>
        /// Builds display-name/path pairs from sd.DemoLicenses. A file is kept when its path ends
        /// with the language code followed by .lic.gc; when lang is EN or empty, every file is
        /// kept. Example: with lang PT, a path ending demoPT.lic.gc becomes the key demoPT with the
        /// full path as its value, while demoES.lic.gc is dropped.
        /// </summary>
        public List<KeyValuePair<string, string>> GetLicenseList(StartupData sd, string lang)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            if (sd.DemoLicenses != null && sd.DemoLicenses.Count() > 0)
            {
                try
                {
                    for (int i = 0; i < sd.DemoLicenses.Count(); i++)
                    {
                        if (sd.DemoLicenses[i].EndsWith(lang + ".lic.gc") || lang == "EN" || lang == "")
                        {
                            result.Add(new KeyValuePair<string, string>(System.IO.Path.GetFileName(sd.DemoLicenses[i]).Replace(".lic.gc", ""), sd.DemoLicenses[i]));
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any exception while walking the list is logged, and the pairs collected up
                    // to that point are still returned.
                    Log.Write(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the applications business models avaiable for the type of license.
        /// </summary>
        public List<KeyValuePair<BusinessModel, string>> GetApplicationBusinessModelList()
        {
            // Without a valid licence the list is empty. A recognised client country code yields
            // only that country's model. Any other code yields a manual entry using
            // default(BusinessModel) plus five country models. Example: code 55 gives only
            // BR_SPAULO.
            List<KeyValuePair<BusinessModel, string>> models = new List<KeyValuePair<BusinessModel, string>>();

            if (SolroMex.ValidLicense)
            {
                switch (SolroMex.ClientCountryCode)
                {
                    case 351: // Portugal
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.PT_AT, "Portugal - Certificação AT"));
                        break;
                    case 55: // Brazil
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.BR_SPAULO, "Brasil - Sistema Fiscal Paulista"));
                        break;
                    case 34: // Spain
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.ES_ES, "España - Sistema Fiscal"));
                        break;
                    case 244: // Angola
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.PT_AO, "Angola - Sistema Fiscal Angolano"));
                        break;
                    case 258: // Mozambique
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.PT_MZ, "Moçambique - Sistema Fiscal Moçambique"));
                        break;
                    case 33: // France
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.FR_FR, "France - Le systéme fiscal Français"));
                        break;
                    default:
                        // default(BusinessModel) is the enum's zero value, used here as the manual
                        // international choice.
                        models.Add(new KeyValuePair<BusinessModel, string>(default(BusinessModel), "Manual - International Configuration"));
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.PT_AT, "Portugal - Certificação AT"));
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.BR_SPAULO, "Brasil - Sistema Fiscal Paulista"));
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.ES_ES, "España - Sistema Fiscal"));
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.PT_AO, "Angola - Sistema Fiscal Angolano"));
                        models.Add(new KeyValuePair<BusinessModel, string>(BusinessModel.FR_FR, "France - Le systéme fiscal Français"));
                        break;
                }
            }

            return models;
        }
                
        /// <summary>
        /// Returns available database types.
        /// </summary>
        public List<KeyValuePair<int, string>> GetDatabaseTypes()
        {
            // Only this type is offered, and CanExecute also accepts database settings only when
            // DbType is this value.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>((int)DatabaseTypes.MySql,"MySql / MariaDB")
            };
        }

        /// <summary>
        /// Returns availables demos for the current license and business model.
        /// </summary>
        public List<KeyValuePair<DemoCodes, string>> GetAvailableDemos()
        {
            // Demos are chosen first by the licensed program, then by _currentBusinessModel. The
            // GC, PON and DISCO branches exclude each other. For GC, a model outside the listed
            // cases gives an empty list, while PON and DISCO fall back to a single UNKNOWN
            // empty-database entry. Programs matching none of the three only get what the block
            // below adds.
            List<KeyValuePair<DemoCodes, string>> demos = new List<KeyValuePair<DemoCodes, string>>();

            if ((XDProg)SolroMex.XDProgram == XDProg.GC)
            {
                switch (_currentBusinessModel)
                {
                    case BusinessModel.PT_AT:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_REST_EMPTY, "Base de Dados Vazia (REST)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_REST_DEMO1, "Restaurante Demonstrativo"));
                        break;
                    case BusinessModel.BR_SPAULO:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_REST_EMPTY, "Banco de Dados Vazio (REST)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_REST_DEMO1, "Restaurante XD Brasil Demonstrativo"));
                        break;
                    case BusinessModel.ES_ES:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.ESES_REST_EMPTY, "Base de Datos Vacia (REST)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.ESES_REST_DEMO1, "Restauración XD (REST)"));
                        break;
                    case BusinessModel.PT_AO:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_REST_EMPTY, "Base de Dados Vazia (REST-Angola)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_REST_DEMO1, "Restaurante Demonstrativo Angola"));
                        break;
                    case BusinessModel.EN_UK:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.UNKNOWN_REST_EMPTY, "Empty Database (REST)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.UNKNOWN_REST_DEMO1, "Demo Restaurant"));
                        break;
                }
            }
            else
            {
                if ((XDProg)SolroMex.XDProgram == XDProg.PON)
                {
                    switch (_currentBusinessModel)
                    {
                        case BusinessModel.PT_AT:
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_POS_EMPTY, "Base de Dados Vazia (POS)"));
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_POS_DEMO1, "POS Demonstrativo"));
                            break;
                        case BusinessModel.BR_SPAULO:
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_POS_EMPTY, "Banco de Dados Vazio (PDV)"));
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_POS_DEMO1, "Demonstrativo Brasil (PDV)"));
                            break;
                        case BusinessModel.ES_ES:
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.ESES_POS_EMPTY, "Base de Datos Vacia (Comercio)"));
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.ESES_POS_DEMO1, "Tienda XD (Comercio)"));
                            break;
                        case BusinessModel.PT_AO:
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_POS_EMPTY, "Base de Dados Vazia (POS-Angola)"));
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_POS_DEMO1, "POS Demonstrativo Angola"));
                            break;
                        default:
                            demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.UNKNOWN_POS_EMPTY, "Empty Database (POS)"));
                            break;
                    }
                }
                else
                {
                    if ((XDProg)SolroMex.XDProgram == XDProg.DISCO)
                    {
                        switch (_currentBusinessModel)
                        {
                            case BusinessModel.PT_AT:
                                demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_DISCO_EMPTY, "Base de Dados Vazia (DISCO)"));
                                break;
                            case BusinessModel.BR_SPAULO:
                                demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_DISCO_EMPTY, "Banco de Dados Vazio (DISCO)"));
                                break;
                            case BusinessModel.ES_ES:
                                demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.ESES_DISCO_EMPTY, "Base de Datos Vacia (DISCO)"));
                                break;
                            case BusinessModel.PT_AO:
                                demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_DISCO_EMPTY, "Base de Dados Vazia (DISCO)"));
                                break;
                            default:
                                demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.UNKNOWN_DISCO_EMPTY, "Empty Database (DISCO)"));
                                break;
                        }
                    }
                }
            }

            // This block is tested separately and appends to the list. Example: GCSTORE with PT_AT
            // yields the empty database and two demos, three entries in all. Any model without its
            // own case gets a single PTAT_GC_EMPTY entry.
            if ((XDProg)SolroMex.XDProgram == XDProg.GCSTORE ||
               ((XDProg)SolroMex.XDProgram == XDProg.GC_MULTIBRANCH))
            {
                switch (_currentBusinessModel)
                {
                    case BusinessModel.PT_AT:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_GC_EMPTY, "Base de dados vazia (GC)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_GC_DEMO1, "GC Demonstrativo"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_GC_DEMO2, "GC Demonstrativo com Faturação"));
                        break;
                    case BusinessModel.BR_SPAULO:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_GC_EMPTY, "Banco de dados vazio (GC)"));
                        break;
                    case BusinessModel.ES_ES:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.BRSP_GC_EMPTY, "Base de datos vacia (GC)"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.SP_GC_DEMO1, "GC España Demostrativo"));
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.SP_GC_DEMO2, "GC España Demostrativo con Facturación"));
                        break;
                    case BusinessModel.PT_AO:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAO_GC_EMPTY, "Base de dados vazia (GC)"));
                        break;
                    case BusinessModel.PT_MZ:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTMZ_GC_EMPTY, "Base de dados vazia (GC)"));
                        break;
                    case BusinessModel.FR_FR:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTMZ_GC_EMPTY, "Base de données vide (GC)"));
                        break;
                    default:
                        demos.Add(new KeyValuePair<DemoCodes, string>(DemoCodes.PTAT_GC_EMPTY, "Empty database (GC)"));
                        break;
                }
            }


            return demos;
        }

        /// <summary>
        /// Saves the current settings.
        /// </summary>
        public void SaveCurrentSettings()
        {
            // The chosen licence is copied into the licence folder, and IniFile is saved in
            // finally. A failed copy is therefore only logged and does not stop the settings being
            // written. File.Copy without overwrite throws when a licence file already exists
            // there.
            try
            {
                if (_licenseFile != "")
                {
                    System.IO.File.Copy(_licenseFile, Constant.PathLicense + Constant.LicFile);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                IniFile.Save();
            }
        }

        /// <summary>
        /// Returns the new database configurations.
        /// </summary>
        public DemoDataBE GetDemoData()
        {
            // Returns the same object as the DemoData property. It is null until a demo code is
            // set, and again after the business model changes.
            return _demoData;
        }

        /// <summary>
        /// Initializes the current license keys for the application to run.
        /// </summary>
        public LicenseState InitializeLicense()
        {
            // A missing file returns before SolroMex.Load, so SolroMex is not loaded. The
            // licence is always loaded as the GCSTORE program.
            if (!System.IO.File.Exists(Constant.PathLicense + Constant.LicFile))
            {
                return LicenseState.DoesntExist;
            }

            SolroMex.Load(Constant.PathLicense + Constant.LicFile, XDProg.GCSTORE);

            // A valid licence still needs a valid version. A valid licence with a bad version maps
            // to InvalidVersion, and any invalid licence maps to Invalid whatever its version.
            if (SolroMex.ValidLicense)
            {
                return SolroMex.ValidLicenseVersion ? LicenseState.Valid : LicenseState.InvalidVersion;
            }

            return LicenseState.Invalid;
        }

        /// <summary>
        /// Initializes the database connection.
        /// </summary>
        public bool InitializeDatabaseConnection()
        {
            IniFile.Save();
            Db.Configure();
            Db.ConnectionRetriesExceeded += Db_ConnectionRetriesExceeded;

            int result = RalnoRa.Data.Db.Connect();

            // Retry twice while the connection fails (2 - Database does not exists)
            for (int attempt = 0; attempt < 2; attempt++)
            {
                // Codes 0 and 2 stop retrying at once. Any other code gets up to two more tries
                // 500 ms apart, so Connect is called at most three times. Only 0 makes the method
                // return true, so a missing database (2) returns false.
                if (result == 0 || result == 2)
                {
                    break;
                }

                System.Threading.Thread.Sleep(500);
                result = RalnoRa.Data.Db.Connect();
            }

            Db.ConnectionRetriesExceeded -= Db_ConnectionRetriesExceeded;

            return result == 0;
        }

        /// <summary>
        /// Handles the ConnectionRetriesExceeded event of the database.
        /// </summary>
        private void Db_ConnectionRetriesExceeded(object sender, EventArgs e)
        {
            // Detaches before throwing so the handler is not left on Db's static event.
            // StartApplication catches this exception type and returns
            // StartupState.ConnectionRetriesExceeded.
            Db.ConnectionRetriesExceeded -= Db_ConnectionRetriesExceeded;
            throw new ConnectionRetriesExceeded();
        }

        /// <summary>
        /// Checks if the current database exists.
        /// </summary>
        public DatabaseCheckState DatabaseExists()
        {
            // In offline mode, the name checked is the configured name with _offline appended; for
            // example, DbName shop becomes shop_offline.
            bool exists;

            try
            {
                if (GlobalVars.IsOffline)
                {
                    exists = Db.DatabaseExists(IniFile.DbName + "_offline");
                }
                else
                {
                    exists = Db.DatabaseExists(IniFile.DbName);
                }
            }
            catch (Exception ex)
            {
                // A failed check records the message and leaves the IniFile flags untouched.
                DatabaseErrorDetail = ex.Message;

                return DatabaseCheckState.ErrorChecking;
            }

            if (exists)
            {
                return DatabaseCheckState.Exists;
            }

            // A missing database switches both flags ON in IniFile, where StartApplication reads
            // them again on the next offline initialisation.
            RalnoRa.Utils.IniFile.VerifyDatabase = "ON";
            RalnoRa.Utils.IniFile.CheckDatabase = "ON";
            return DatabaseCheckState.NotExists;
        }

        #region Commands
        /// <summary>
        /// Check the possibility to execute the command.
        /// </summary>
        public bool CanExecute(CommandParameter param)
        {

            // A null parameter always allows the command. Action is upper-cased before matching,
            // so matching ignores case and a null Action throws. Unknown actions are refused.
            if (param == null)
            {
                return true;
            }

            switch (param.Action.ToUpper())
            {
                case "APPLYLANGUAGE":
                    return IniFile.Lang.Trim() != string.Empty;
                case "APPLYLICENSE":
                    return _licenseFile == null ? false : _licenseFile.Trim() != "";
                case "APPLYDATABASECONFIG":
                    // Requires MySql with a non-blank server, name and user. Port and password are
                    // not checked.
                    if (IniFile.DbType == (int)DatabaseTypes.MySql)
                    {
                        return ((IniFile.DbServer.Trim() != "") && (IniFile.DbName.Trim() != "") && (IniFile.DbUser.Trim() != ""));
                    }
                    else
                    {
                        return false;
                    }
                case "APPLYNEWDATABASE":
                    return _demoData == null ? false : true;
                default:
                    return false;
            }
        }
        #endregion
        
        /// <summary>
        /// Loads a list with available users to login
        /// </summary>
        /// <returns>List of UserBE objects</returns>
        public List<UserBE> GetUsersList()
        {
            // Loads the employee list into GlobalVars on first use. Active non-kitchen employees
            // are listed, and administrators are listed too even when inactive or kitchen, because
            // the IsAdmin test is ORed with the other two.
            List<UserBE> users = new List<UserBE>();

            if (GlobalVars.GlobalListEmployee == null)
            {
                GlobalVars.LoadListEmployees();
            }

            users.AddRange(from x in GlobalVars.GlobalListEmployee
                           where (x.Profile != UserProfile.Kitchen && !x.Inactive) || x.IsAdmin == true
                           select x);

            return users;
        }

        /// <summary>
        /// Validate the password of the selected user
        /// </summary>
        /// <param name="password">Password string</param>
        /// <returns>True or False</returns>
        public bool ValidateSeletedUser(string password)
        {
            // Works on _selectedUser as stored, without the lazy default of the SelectedUser
            // getter, so SelectedUser should be read or set first. On success the last login is
            // updated and the user becomes CurrentUser, which also sets GlobalEmployeeNumber and
            // fills missing preferences.
            UserProvider prv = new UserProvider();

            if (prv.ValidateUserCredentials(_selectedUser, password))
            {
                prv.UpdateLastLogin(_selectedUser);

                CurrentUser = _selectedUser;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the initial configurations
        /// </summary>
        public void LoadInitialDatabaseConfigurations()
        {
            try
            {
                // Passes this presenter to Db.InitializeDatabase. The offline service starts only
                // when the offline system is active and the terminal is not already offline. Any
                // exception is rethrown unchanged.
                Db.InitializeDatabase(this);

                // Check if terminal is ready to start its offline database service
                if (IniFile.OfflineSystemActive)
                {
                    if (GlobalVars.IsOffline == false)
                    {
                        offlineManager.Start();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the initial configurations
        /// </summary>
        public void LoadInitialConfigurations(bool allowBackground)
        {
            // Forwards allowBackground to GlobalVars unchanged.
            GlobalVars.LoadInitialConfigurations(allowBackground);
        }

        /// <summary>
        /// Saves the current settings.
        /// </summary>
        public void SaveInitialUserIdSettings()
        {
            // Stores the selected user's id, or 0 when there is none, and then saves. The value 0
            // makes StartApplication and the SelectedUser getter skip the last-user lookup on the
            // next start. This reads the field, so no lazy default is applied.
            if (_selectedUser != null)
            {
                IniFile.LastUserId = _selectedUser.Id;
            }
            else
            {
                IniFile.LastUserId = 0;
            }

            SaveCurrentSettings();
        }

        /// <summary>
        /// Method to first verification of the states to run the application
        /// </summary>
        /// <returns></returns>
        public StartupState StartApplication()
        {
            // Returns Ready at once when GlobalShownCountersMessage is set, skipping every check
            // below. Otherwise the steps run in order: settings file, language, licence, database
            // connection, offline database and last user.
            if (GlobalVars.GlobalShownCountersMessage)
            {
                return StartupState.Ready;
            }

            // With no settings file, FirstRun is returned before the licence or the database is
            // touched.
            if (!IniFile.Exists())
            {
                // Reload database vars
                this.DatabaseName = IniFile.DbName;
                this.DatabaseServer = IniFile.DbServer;
                this.DatabasePort = IniFile.DbPort;
                this.DatabaseUser = IniFile.DbUser;
                this.DatabasePassword = IniFile.DbPassword;
                return StartupState.FirstRun;
            }

            this.OnResetSplashCounter(3);
            this.OnIncrementedSplash(Localization.Language.Translate(38630));
            IniFile.Load();

            // The language is rebuilt only when the loaded settings name a different language,
            // compared without regard to case.
            if (!Localization.Language.CurrentLanguage.Equals(IniFile.Lang, StringComparison.InvariantCultureIgnoreCase))
            {
                Localization.Language = new Languages(IniFile.Lang);
            }

            this.OnIncrementedSplash(Localization.Language.Translate(38631));
            LicenseState licenseState = InitializeLicense();

            // An invalid licence splits by active protection: an expired protection gives
            // ExpiredActiveProtection and anything else gives InvalidLicense. A valid licence
            // falls through to the version check and then to the connection step.
            if (licenseState == LicenseState.DoesntExist)
            {
                return StartupState.NewLicense;
            }
            else
            {
                if (licenseState == LicenseState.Invalid)
                {
                    if (SolroMex.IsActiveProtectionExpired)
                    {
                        return StartupState.ExpiredActiveProtection;
                    }
                    else
                    {
                        return StartupState.InvalidLicense;
                    }
                }
            }

            if (licenseState == LicenseState.InvalidVersion)
            {
                return StartupState.InvalidLicenseVersion;
            }

            this.OnIncrementedSplash(Localization.Language.Translate(38632));

            try
            {
                // Only a ConnectionRetriesExceeded exception stops startup at this step. Other
                // exceptions propagate to the caller.
                InitializeDatabaseConnection();
            }
            catch (ConnectionRetriesExceeded)
            {
                return StartupState.ConnectionRetriesExceeded;
            }
           
            if (IniFile.OfflineSystemActive)
            {
                // Both flags are read before the offline database is prepared and set back to ON
                // afterwards if they were ON, so InitializeOfflineDatabase cannot leave them
                // cleared. A flag that was off stays however InitializeOfflineDatabase leaves it.
                bool _checkDb = (RalnoRa.Utils.IniFile.CheckDatabase.Trim().ToUpper() == "ON");
                bool _verifyDb = (RalnoRa.Utils.IniFile.VerifyDatabase.Trim().ToUpper() == "ON");

                offlineManager = new OfflineDatabaseManager();
                offlineManager.InitializeOfflineDatabase();

                if (_checkDb)
                {
                    IniFile.CheckDatabase = "ON";
                }

                if (_verifyDb)
                {
                    IniFile.VerifyDatabase = "ON";
                }
            }

            // Restores the last user through the SelectedUser setter, which also fills in
            // preferences. If the lookup throws, a blank UserBE is selected instead, so startup
            // still reaches Ready.
            if (RalnoRa.Utils.IniFile.LastUserId > 0)
            {
                RalnoRa.Data.UserProvider prv = new RalnoRa.Data.UserProvider();

                try
                {
                    SelectedUser = prv.Get(RalnoRa.Utils.IniFile.LastUserId);
                }
                catch
                {
                    SelectedUser = new RalnoRa.Entities.UserBE();
                }
            }
            return StartupState.Ready;
        }

        /// <summary>
        /// Raises the SplashCount event.
        /// </summary>
        /// <param name="count">Number defined.</param>
        private void OnSetSplashCounter(int count)
        {
            // Raises SetSplashCounter with the given count only when a handler is attached.
            if (this.SetSplashCounter != null)
            {
                SetSplashCounterArgs args = new SetSplashCounterArgs();
                args.Count = count;
                this.SetSplashCounter(this, args);
            }
        }

        /// <summary>
        /// Raises the SplashCount event.
        /// </summary>
        /// <param name="count">Number defined.</param>
        private void OnResetSplashCounter(int count)
        {
            // Raises ResetSplashCounter with the given count only when a handler is attached.
            if (this.ResetSplashCounter != null)
            {
                SetSplashCounterArgs args = new SetSplashCounterArgs();
                args.Count = count;
                this.ResetSplashCounter(this, args);
            }
        }

        /// <summary>
        /// Raises the IncrementedSplash event.
        /// </summary>
        /// <param name="message">The message to be displayed.</param>
        private void OnIncrementedSplash(string message)
        {
            // Raises IncrementedSplash with the message only when a handler is attached.
            if (this.IncrementedSplash != null)
            {
                IncrementSplashArgs args = new IncrementSplashArgs();
                args.Message = message;
                this.IncrementedSplash(this, args);
            }
        }

        /// <summary>
        /// Method to verification and delete old configs
        /// </summary>
        /// <returns></returns>
        public void CancelStartupConfigurations()
        {
            try
            {
                // Deletes the settings file and then the licence file from the config folder when
                // they are present. A failure is logged, and any file not yet deleted is kept.
                var file = Constant.PathConfig + Constant.IniFile;

                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }

                file = Constant.PathConfig + Constant.LicFile;

                if (System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);             
            }
        }


        #endregion

        #region Enumerators
        /// <summary>
        /// Codes returned by GetAvailableDemos and stored by CurrentDemoCode. Their numeric values
        /// follow declaration order from 0, so inserting a member shifts every later value.
        /// </summary>
        public enum DemoCodes
        {
            PTAT_REST_EMPTY,
            PTAT_REST_DEMO1,
            BRSP_REST_EMPTY,
            BRSP_REST_DEMO1,
            ESES_REST_EMPTY,
            ESES_REST_DEMO1,
            PTAO_REST_EMPTY,
            PTAO_REST_DEMO1,
            UNKNOWN_REST_EMPTY,
            UNKNOWN_REST_DEMO1,
            PTAT_POS_EMPTY,
            PTAT_POS_DEMO1,
            BRSP_POS_EMPTY,
            BRSP_POS_DEMO1,
            ESES_POS_EMPTY,
            ESES_POS_DEMO1,
            PTAO_POS_EMPTY,
            PTAO_POS_DEMO1,
            UNKNOWN_POS_EMPTY,
            PTAT_DISCO_EMPTY,
            BRSP_DISCO_EMPTY,
            ESES_DISCO_EMPTY,
            PTAO_DISCO_EMPTY,
            UNKNOWN_DISCO_EMPTY,
            PTAT_GC_EMPTY,
            PTAT_GC_DEMO1,
            PTAT_GC_DEMO2,
            BRSP_GC_EMPTY,
            PTAO_GC_EMPTY,
            PTMZ_GC_EMPTY,
            SP_GC_DEMO1,
            SP_GC_DEMO2,
            UNKNOWN_GC_EMPTY

        }

        /// <summary>
        /// Stored as an int in IniFile.DbType and compared there by CanExecute and
        /// GetDatabaseTypes, so renumbering changes how saved settings are read.
        /// </summary>
        public enum DatabaseTypes
        {
            MySql = 1,
            Sqlite = 2
        }

        /// <summary>
        /// Results of StartApplication. Ready is also returned by the early shortcut taken when the
        /// counters message has already been shown.
        /// </summary>
        public enum StartupState
        {
            FirstRun = 1,
            NewLicense = 2,
            InvalidLicense = 3,
            Ready = 4,
            ExpiredActiveProtection = 5,
            InvalidLicenseVersion = 6,
            ConnectionRetriesExceeded = 7,
        }

        /// <summary>
        /// When ErrorChecking is returned, its message is in DatabaseErrorDetail.
        /// </summary>
        public enum DatabaseCheckState
        {
            ErrorChecking,
            NotExists,
            Exists
        }

        /// <summary>
        /// InitializeLicense can return each of these values. StartApplication maps every value
        /// except Valid to its own StartupState.
        /// </summary>
        public enum LicenseState
        {
            DoesntExist = 1,
            Invalid = 2,
            Valid = 3,
            InvalidVersion = 4
        }
        #endregion
    }
}
