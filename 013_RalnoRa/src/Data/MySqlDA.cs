/*
 * Brings a MySQL schema up to the level this code expects at startup, then applies per-terminal
 * housekeeping. InitializeDatabase checks the server configuration and creates the schema when it
 * is absent. It reads the stored version, and when a rebuild is needed it drops views, runs the
 * schema initializers, and recreates indexes, foreign keys and views. It then runs the always-run
 * initializers, seed or demo commands, the update scripts and ReplaceSeries. The updatecheck
 * table, claimed by CheckIfOtherTerminalIsUpdatingDatabase and emptied by FreeUpdateControl, keeps
 * two terminals from rebuilding at once. IniFile flags and the _connection and _demoData fields
 * carry state between the steps.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dapper;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using MySqlConnector;
using System.IO;
using System.Text;

namespace RalnoRa.Data
{
    /// <summary>
    /// SQL data provider.
    /// </summary>
    public partial class MySqlDA : ISqlDA
    {
        #region Protected Members

        /// <summary>
        /// Runs the whole startup sequence in a fixed order. A new database is decided by the
        /// schema lookup, and the rebuild branch runs only for a new, unknown or older version or
        /// when the ini flags force it. logicUI and skipWindows decide where demo data comes from
        /// and whether preconfig and printer setup run. The exceptions this method rethrows stop
        /// startup.
        /// </summary>
        public void InitializeDatabase(ILogicUI logicUI, bool skipWindows, XDProg program, CountryCode countryCode, string clientVat)
        {
            // Both ini timeouts are saved here because the rebuild branch sets them to zero. They
            // are written back at the end of that branch or in the generic catch. Note that
            // cmdTimeout holds DbConnectionLifetime and commandTimeOut holds DbCommandTimeout.
            Int32 cmdTimeout = IniFile.DbConnectionLifetime;
            Int32 commandTimeOut = IniFile.DbCommandTimeout;
            var dbUniversal = new DbUniversal(DatabaseType.MySql, UserName, Password, Database, Server, Port, ExtraOptions);
            // The open and immediate close make connection errors surface before anything is
            // changed. Later steps only reuse this object's connection string and provider.
            dbUniversal.Open();
            dbUniversal.Close();
            var configProvider = new XConfigProvider(dbUniversal);

            // commands collects the seed SQL that runs near the end. i lives at method scope so
            // the generic catch can log commands[i] for whatever index was reached when the
            // failure happened.
            List<string> commands = new List<string>();
            int i = 0;
            bool newDatabase = false;

            try
            {
                try
                {
                    BuildMySQLConfigurationDictionary();

                    // The critical server check runs unless IgnoreMySQLVersionCheck is set. The
                    // warning check below also needs GlobalShownMySqlVersionCheck to be false.
                    if (!IniFile.IgnoreMySQLVersionCheck)
                    {
                        MySqlConfigurationCriticalCheck();
                    }

                    if (!IniFile.IgnoreMySQLVersionCheck && !GlobalVars.GlobalShownMySqlVersionCheck)
                    {
                        MySqlConfigurationWarningCheck();

                    }

                    try
                    {
                        // _connection is rebuilt from dbUniversal's connection string only when it
                        // is not already open.
                        if (_connection.State != ConnectionState.Open)
                        {
                            _connection = new MySqlConnection(dbUniversal.Connection().CurrentConnection().ConnectionString);
                            _connection.Open();
                        }
                        // Sets max_allowed_packet to 1073741824 bytes, which is 1024 × 1024 × 1024
                        // (1 GiB). Any failure is only printed to the console, so startup
                        // continues with the server's current limit.
                        MySqlCommand mysqlcmdMax = new MySqlCommand("set GLOBAL max_allowed_packet=1073741824", _connection);
                        mysqlcmdMax.ExecuteNonQuery();
                    }
                    catch (Exception ex) { Console.WriteLine("Set Max Allowed:{0}", ex.Message); }

                    SetSQLMode(dbUniversal);

                    // A schema with this name yields one row here. Zero rows mark the database as
                    // new, and the code then creates it with utf8 and utf8_general_ci.
                    var commandRunningCheck = new MySqlCommand("select 1 from information_schema.SCHEMATA where schema_name = @p_schema;", _connection);
                    commandRunningCheck.Parameters.AddWithValue("@p_schema", Database);
                    var drRunningCheck = new MySqlDataAdapter();
                    var dtRunningCheck = new DataTable();
                    drRunningCheck.SelectCommand = commandRunningCheck;
                    drRunningCheck.Fill(dtRunningCheck);

                    if (dtRunningCheck.Rows.Count == 0)
                    {
                        newDatabase = true;

                        // _demoData is taken from the UI when one is supplied, and otherwise set
                        // to an empty DemoDataBE unless skipWindows is true. With skipWindows true
                        // and no logicUI, the field keeps its previous value.
                        if (!skipWindows || logicUI != null)
                        {
                            _demoData = logicUI != null ? logicUI.GetDemoData() : new DemoDataBE();
                        }

                        // Doubling any backtick keeps the name a single quoted identifier. The
                        // same escaping is used in the USE statement below.
                        MySqlCommand mysqlcmd = new MySqlCommand("create database if not exists `" + Database.Replace("`", "``") + "` CHARACTER SET utf8 COLLATE utf8_general_ci;", _connection);
                        mysqlcmd.ExecuteNonQuery();
                    }


                    // The raw connection is closed and disposed here. From this point on,
                    // statements go through ExecuteCommand after USE has selected the schema.
                    _connection.Close();
                    _connection.Dispose();

                    ExecuteCommand("USE `" + Database.Replace("`", "``") + "`;");
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw;
                }

                // One IncrementSplashArgs instance is reused for every splash increment. Its
                // message changes as the phases advance.
                IncrementSplashArgs args = new IncrementSplashArgs();
                if (newDatabase)
                {
                    args.Message = Language.Translate(9997);
                }
                else
                {
                    args.Message = Language.Translate((program == XDProg.XDLive) ? 36845 : 36846);
                }

                SetSplashCounterArgs scounter = new SetSplashCounterArgs();
                // The value -1 in both variables means no version was read. That is always the
                // case for a new database, because GetVersion is only called for an existing one.
                decimal dbversion = -1;
                int dbversionDetail = -1;

                if (!newDatabase)
                {
                    dbversion = configProvider.GetVersion(IniFile.ConfigID, ref dbversionDetail);
                }



                // A stored version above 2.437 means the database is ahead of this code. This is
                // checked before the update lock is taken, so its catch does not free the lock.
                if (dbversion > 2.437m)
                {
                    throw new MustUpdateVersionException();
                }

                // Claims the update lock, or throws ApplicationIsAlreadyUpdatingException when
                // another terminal holds it. That exception passes through the generic catch,
                // which logs it and rethrows it.
                CheckIfOtherTerminalIsUpdatingDatabase();

                // Runs once per process for Portugal. A new database or a version detail below 218
                // fails at once. Otherwise every counter above zero, in a series whose
                // CertificationNumber is this application's, must have a checksum.
                if (!GlobalVars.GlobalShownCountersMessage && countryCode == CountryCode.Portugal)
                {
                    if (newDatabase || dbversionDetail < 218)
                    {
                        throw new CountersNotSignedException();
                    }

                    IDbDataParameter[] cmdParameters = new IDbDataParameter[1];
                    cmdParameters[0] = new MySqlParameter("@p_appid", Constant.SoftwareCertificateNumber);

                    try
                    {
                        DataTable dt = GetDataTable(@"
                        select
                            c.checksum
                            from xconfigdocumentscounters c
                            left join xconfigdocumentsseries s on
                                c.serieid = s.id
                            where
                                s.CertificationNumber = @p_appid AND c.Counter > 0
                        ", cmdParameters);

                        for (int i2 = 0; i2 < dt.Rows.Count; i2++)
                        {
                            // DBNull converts to an empty string, so a NULL checksum counts as
                            // unsigned just like an empty one. Query errors are also turned into
                            // CountersNotSignedException, whose outer catch frees the lock.
                            if (string.IsNullOrEmpty(dt.Rows[i2][0].ToString()))
                            {
                                throw new CountersNotSignedException();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Serie Check:" + ex.Message);
                        throw new CountersNotSignedException();
                    }
                }


                Console.WriteLine("CheckDatabase: {0}", IniFile.CheckDatabase);
                Console.WriteLine("VerifyDatabase: {0}", IniFile.VerifyDatabase);
                Console.WriteLine("Database: {0}", Database);
                // The rebuild runs for a new database, an unread version, a version below 2.437,
                // VerifyDatabase or CheckDatabase set to ON, or the development RunAlways flag. A
                // database exactly at 2.437 with both flags OFF skips it.
                if (newDatabase || dbversion == -1 || dbversion < 2.437m || IniFile.VerifyDatabase.ToUpper() == "ON" || IniFile.CheckDatabase.ToUpper() == "ON" || MySqlInitDevelopment.RunAlways)
                {
                    IniFile.DbCommandTimeout = 0;
                    IniFile.DbConnectionLifetime = 0;
                    // Errors while closing the existing connections are only logged. The rebuild
                    // then goes on with a fresh Open.
                    try
                    {
                        Close();
                        dbUniversal.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Error closing current connections.");
                        Log.Write(ex);
                    }

                    // When VerifyDatabase is ON, the per-user InternalCache folder under
                    // ApplicationData, keyed by SolroMex.Number, is deleted recursively.
                    if (string.Equals(IniFile.VerifyDatabase , "ON" , StringComparison.CurrentCultureIgnoreCase))
                    {
                        string cachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"XD People\" + SolroMex.Number + @"\InternalCache");
                        if (System.IO.Directory.Exists(cachePath))
                        {
                            System.IO.Directory.Delete(cachePath, true);
                        }
                    }

                    Open();


                    var initScriptList = GetInitList();
                    var initScriptListFinal = new List<DatabaseInitializerBase>();

                    // The full script list runs unless the only trigger was an older version or
                    // RunAlways. In that case only scripts whose RunFromVersion is at least the
                    // stored version, as converted by DecimalToFullInteger, are kept. If the
                    // conversion gives 2430, a script marked 2431 runs and one marked 2429 is
                    // skipped.
                    if (newDatabase || dbversion == -1 || IniFile.VerifyDatabase.ToUpper() == "ON" || IniFile.CheckDatabase.ToUpper() == "ON")
                    {
                        initScriptListFinal.AddRange(initScriptList);
                    }
                    else
                    {
                        var versionToRedefine = StringUtils.DecimalToFullInteger(dbversion, "N3");
                        foreach (var item in initScriptList)
                        {
                            if (versionToRedefine <= (int)item.RunFromVersion)
                            {
                                initScriptListFinal.Add(item);
                            }
                        }
                    }
                    if (MySqlInitDevelopment.RunAlways)
                    {
                        initScriptListFinal.Add(new MySqlInitDevelopment(this));
                    }



                    // The splash counter is sized from the full script list. The steps add up to N
                    // + 7 increments: two before the view drop, two for the index branch, one per
                    // script, and one each for indexes, foreign keys and views.
                    scounter.Count = initScriptList.Count + 7;
                    // Setting VerifyDatabase to ON here makes the later seed and update block run
                    // even when only the version triggered the rebuild.
                    IniFile.VerifyDatabase = "ON";
                    Db.OnResetSplashCounter(this, scounter);

                    Db.OnIncrementedSplash(this, args);

                    Db.OnIncrementedSplash(this, args);
                    // All views are dropped before tables are altered. MySqlInitViews recreates
                    // them at the end of this branch.
                    DropAllTableViews();
                    // With MySQLRebuildIndex set, every index on documentsbodys and
                    // documentsheaders is dropped ahead of the index creation step. The else
                    // branch still increments twice so the N + 7 count holds.
                    if (IniFile.MySQLRebuildIndex)
                    {
                        Db.OnIncrementedSplash(this, args);
                        DropAllIndexesFrom(Database, "documentsbodys");
                        Db.OnIncrementedSplash(this, args);
                        DropAllIndexesFrom(Database, "documentsheaders");
                    }
                    else
                    {
                        Db.OnIncrementedSplash(this, args);
                        Db.OnIncrementedSplash(this, args);
                    }


                    // Each script runs in three stages: its main commands, then one ALTER TABLE
                    // per dictionary entry (the key is the table, the value is the clause), then
                    // its post commands. Any failure frees the update lock before rethrowing, so
                    // other terminals are not blocked.
                    foreach (var item in initScriptListFinal)
                    {
                        try
                        {
                            Db.OnIncrementedSplash(this, args);
                            string resultCMD = item.GetExecuteCommands();
                            if (!string.IsNullOrEmpty(resultCMD))
                            {
                                ExecuteCommand(resultCMD);
                            }
                            foreach (var alter in item.GetColumnCreationDictionary())
                            {
                                resultCMD = "alter table `" + alter.Key + "` " + alter.Value;
                                ExecuteCommand(resultCMD);
                            }

                            resultCMD = item.GetPostExecuteCommands();
                            if (!string.IsNullOrEmpty(resultCMD))
                            {
                                ExecuteCommand(resultCMD);
                            }
                        }
                        catch (Exception)
                        {
                            FreeUpdateControl();
                                throw;
                        }
                    }


                    try
                    {
                        Db.OnIncrementedSplash(this, args);
                        // Index, foreign key and view failures are each logged and then replaced
                        // by a translated message exception. The original exception survives only
                        // in the log, and the update lock is freed first.
                        string resultCMD = GetIndexesCreationString();
                        if (!string.IsNullOrEmpty(resultCMD))
                        {
                            ExecuteCommand(resultCMD);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        FreeUpdateControl();
                        throw new Exception(Language.Translate(39231));
                    }

                    try
                    {
                        Db.OnIncrementedSplash(this, args);
                        string resultCMD = GetForeignKeysCreationString();
                        if (!string.IsNullOrEmpty(resultCMD))
                        {
                            ExecuteCommand(resultCMD);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        FreeUpdateControl();
                        throw new Exception(Language.Translate(39232));
                    }

                    try
                    {
                        Db.OnIncrementedSplash(this, args);
                        var viewInitializer = new MySqlInitViews(this);
                        string resultCMD = viewInitializer.GetExecuteCommands();
                        // The view initializer's main and post commands are joined and sent as a
                        // single batch.
                        resultCMD += viewInitializer.GetPostExecuteCommands();
                        if (!string.IsNullOrEmpty(resultCMD))
                        {
                            ExecuteCommand(resultCMD);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        FreeUpdateControl();
                        throw new Exception(Language.Translate(39233));
                    }
                    // Restores the ini timeouts that were saved at the top and zeroed for the
                    // rebuild.
                    IniFile.DbCommandTimeout = commandTimeOut;
                    IniFile.DbConnectionLifetime = cmdTimeout;
                }
                // Releases the update lock on the normal path. Everything after this runs without
                // holding it.
                FreeUpdateControl();
                args.Message = Language.Translate(5);


                // XDLive and XDLRestaurante skip this initializer. Every other program resets the
                // splash counter to 3, matching its three increments.
                switch (program)
                {
                    case XDProg.XDLive:
                    case XDProg.XDLRestaurante:
                        break;
                    default:
                        try
                        {
                            scounter.Count = 3;
                            Db.OnResetSplashCounter(this, scounter);
                            var initializerReceiptSantander = new MySqlInitRunAlwaysXDOnly(this);
                            Db.OnIncrementedSplash(this, args);
                            string resultCMD = initializerReceiptSantander.GetExecuteCommands();
                            if (!string.IsNullOrEmpty(resultCMD))
                            {
                                ExecuteCommand(resultCMD);
                            }
                            Db.OnIncrementedSplash(this, args);
                            foreach (var alter in initializerReceiptSantander.GetColumnCreationDictionary())
                            {
                                ExecuteCommand("alter table `" + alter.Key + "` " + alter.Value);
                            }

                            Db.OnIncrementedSplash(this, args);
                            resultCMD = initializerReceiptSantander.GetPostExecuteCommands();
                            if (!string.IsNullOrEmpty(resultCMD))
                            {
                                ExecuteCommand(resultCMD);
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            throw;
                        }
                        break;
                }

                // MySqlInitRunAlways is applied on every start, whether or not a rebuild happened.
                // It follows the same three stages as the script loop.
                try
                {
                    Db.OnIncrementedSplash(this, args);
                    var initializerAlways = new MySqlInitRunAlways(this);
                    string resultCMD = initializerAlways.GetExecuteCommands();
                    if (resultCMD != null)
                    {
                        ExecuteCommand(resultCMD);
                    }
                    Db.OnIncrementedSplash(this, args);
                    foreach (var alter in initializerAlways.GetColumnCreationDictionary())
                    {
                        ExecuteCommand("alter table `" + alter.Key + "` " + alter.Value);
                    }

                    Db.OnIncrementedSplash(this, args);
                    resultCMD = initializerAlways.GetPostExecuteCommands();
                    if (!string.IsNullOrEmpty(resultCMD))
                    {
                        ExecuteCommand(resultCMD);
                    }

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw;
                }


                try
                {

                    // If no entity has keyid '0', or the count query fails, CheckDatabase is
                    // forced ON. This makes the seed commands below run.
                    int count = Convert.ToInt32(ExecuteScalarCommand("select count(id) from entities where keyid='0';"));
                    if (count <= 0)
                    {
                        IniFile.CheckDatabase = "ON";
                    }

                }
                catch (Exception)
                {
                    IniFile.CheckDatabase = "ON";
                }

                bool runPreCfg = dbversionDetail == -1;
                List<string> postCommands = new List<string>();
                if (((IniFile.CheckDatabase.Trim().ToUpper() == "ON") || (IniFile.VerifyDatabase.Trim().ToUpper() == "ON")) || (newDatabase))
                {
                    // The check flag is read before both flags are saved as OFF. Saving them stops
                    // the next start from repeating the seed unless something sets a flag again.
                    var wasCheckDatabase = IniFile.CheckDatabase.Trim().ToUpper() == "ON";
                    IniFile.CheckDatabase = "OFF";
                    IniFile.VerifyDatabase = "OFF";
                    IniFile.Save();

                    if (wasCheckDatabase || newDatabase)
                    {
                        //DefaultData insert
                        commands.AddRange(new DemoDataBO().GetStandardInitialization());

                        // Without demo data from the UI, a DemoDataBE is built from XConfig.
                        // BusinessModel defaults to 1 and TaxCountryRegion to this country's code.
                        // Regions other than PT, PT-AC and PT-MA leave the default
                        // TaxCountryRegion value.
                        if (_demoData != null)
                        {
                            //Demo Data insert
                            commands.AddRange(DemoDataBO.GetInstance().GetBusinessInitializationMYSQL(_demoData));
                            switch (program)
                            {
                                case XDProg.XDLive:
                                    break;
                                case XDProg.XDLRestaurante:
                                    break;
                                default:
                                    commands.AddRange(DemoDataBO.GetInstance().GetDemo(_demoData));
                                    break;
                            }
                        }
                        else
                        {
                            DataRow drBusinessModel = GetDataRow("select ifnull(BusinessModel,1) from XConfig where Id=" + IniFile.ConfigID + ";");
                            DataRow drCountryRegion = GetDataRow("select ifnull(TaxCountryRegion,'" + Utils.Localization.GetCountryCode((int)countryCode) + "') from XConfig where Id=" + IniFile.ConfigID + ";");

                            _demoData = new DemoDataBE();
                            _demoData.BusinessModelDemo = (BusinessModel)Convert.ToInt32(drBusinessModel[0].ToString());
                            _demoData.XDProgram = program;
                            _demoData.DemoName = "";
                            _demoData.DemoNumber = -1;
                            switch (drCountryRegion[0].ToString())
                            {
                                case "PT":
                                    _demoData.TaxCountryRegion = TaxCountryRegion.PT;
                                    break;
                                case "PT-AC":
                                    _demoData.TaxCountryRegion = TaxCountryRegion.PTAC;
                                    break;
                                case "PT-MA":
                                    _demoData.TaxCountryRegion = TaxCountryRegion.PTMA;
                                    break;
                            }

                            //Demo Data insert
                            commands.AddRange(DemoDataBO.GetInstance().GetBusinessInitializationMYSQL(_demoData));
                        }

                    }

                    // A new database has its version read only now, after the schema exists.
                    // Anything below 2.437 is raised to 2.437 before it is stored, so 2.410 is
                    // written as 2.437.
                    if (dbversion == -1)
                    {
                        dbversion = configProvider.GetVersion(IniFile.ConfigID, ref dbversionDetail);
                    }
                    if (dbversion < 2.437m)
                    {
                        dbversion = 2.437m;
                    }

                    configProvider.UpdateVersion(IniFile.ConfigID, dbversion);

                    //Update Scripts
                    args.Message = Language.Translate(20449);
                    Db.OnIncrementedSplash(this, args);
                    RunUpdateScripts(ref dbversionDetail, false, program, countryCode, clientVat);

                    var taxGrProvider = new TaxGroupProvider(dbUniversal);
                    taxGrProvider.InitializeCountries();

                    if (_demoData != null)
                    {
                        postCommands = DemoDataBO.GetInstance().GetNewDatabaseFinalCommandsMYSQL(_demoData);
                    }
                }
                {
                    // A new splash phase counts the seed commands plus the post commands, even
                    // though the post commands only run when runPreCfg is true.
                    args = new IncrementSplashArgs();

                    args.Message = Language.Translate(9998);

                    scounter = new SetSplashCounterArgs();
                    scounter.Count = commands.Count + postCommands.Count;
                    Db.OnResetSplashCounter(this, scounter);
                }

                // XDLive and XDLRestaurante release document counters held exclusively by this
                // terminal. Other programs check for damaged document bodies by counter instead.
                switch (program)
                {
                    case XDProg.XDLive:
                    case XDProg.XDLRestaurante:
                        ExecuteCommand("update XConfigDocumentsCounters set ExclusiveTerminal = 0 where ExclusiveTerminal = " + IniFile.Terminal + ";");
                        break;
                    default:
                        var rp = new DocumentBodyBO(dbUniversal);
                        rp.VerifyDamagedBodiesByCounter();
                        break;
                }
                // Sale-zone objects held exclusively by this terminal are released for every
                // program.
                ExecuteCommand("update XConfigSaleZonesAreaObjects set ExclusiveTerminal = 0 where ExclusiveTerminal = " + IniFile.Terminal + ";");

                // ClientIdentifier is cleared when the number is "0" or the VAT equals the literal
                // checked here. Otherwise it stores AES_ENCRYPT of "number,vat", with both values
                // escaped for the string literal.
                if (SolroMex.Number == "0" || SolroMex.ClientVat == "123456789")
                {
                    ExecuteCommand("UPDATE XConfig SET ClientIdentifier = null");
                }
                else
                {
                    ExecuteCommand("UPDATE XConfig SET ClientIdentifier = AES_ENCRYPT('" + MySqlHelper.EscapeString(SolroMex.Number.ToString()) + "," + MySqlHelper.EscapeString(SolroMex.ClientVat.ToString()) + "','<client-identifier-key>')");
                }

                // Blank or whitespace-only commands are skipped. If command 3 fails, i is 3 and
                // the generic catch logs commands[3].
                for (i = 0; i < commands.Count; i++)
                {
                    Db.OnIncrementedSplash(this, args);
                    if (commands[i].Trim() != "")
                        ExecuteCommand(commands[i]);
                }

                // Only XDLive with demo data restores a mysql.demo dump. The dump comes from the
                // demo folder named by the cleaned DemoName.
                if (program == XDProg.XDLive)
                {
                    if (_demoData != null)
                    {
                        var pathFull = Constant.PathDemos + StringUtils.GetClearString(_demoData.DemoName) + System.IO.Path.DirectorySeparatorChar + "mysql.demo";
                        DemoDataUtil databaseSQ3Backup = new DemoDataUtil();
                        databaseSQ3Backup.RestoreMysqlDump(pathFull);
                    }
                }

                args.Message = Language.Translate(20449);
                Db.OnIncrementedSplash(this, args);
                RunUpdateScripts(ref dbversionDetail, true, program, countryCode, clientVat); //reexegute after demo data
                // Uncertified series are certified for every country except Angola.
                if (countryCode != CountryCode.Angola)
                {
                    DocumentSeriesProvider seriesProvider = new DocumentSeriesProvider(dbUniversal);
                    seriesProvider.CertifyUncertifiedSeries();
                }


                // XDLive skips preconfig entirely. The preconfig file is loaded on a new database
                // or when UsePreconfig is ON. The flag is saved as off before ApplyPreconfig, so a
                // failing apply is not retried on the next start.
                switch (program)
                {
                    case XDProg.XDLive:
                        break;
                    default:
                        if (!skipWindows)
                        {
                            //Preconfig load
                            PreConfigBO preconfig = new PreConfigBO();

                            if (newDatabase || IniFile.UsePreconfig.ToUpper() == "ON")
                            {
                                if (preconfig.Load(Constant.PathConfig + @"preconfig.xml"))
                                {
                                    //apply preconfig
                                    IniFile.UsePreconfig = "off";
                                    IniFile.Save();
                                    preconfig.ApplyPreconfig();
                                }
                                else if (newDatabase && IniFile.Terminal == 1)
                                {
                                    PrinterFixedBO printerFixedBO = new PrinterFixedBO();
                                    printerFixedBO.CreateDefaultOsPrinter();
                                }
                            }
                            else if (newDatabase && IniFile.Terminal == 1)
                            {
                                PrinterFixedBO printerFixedBO = new PrinterFixedBO();
                                printerFixedBO.CreateDefaultOsPrinter();
                            }
                        }
                        else if (program != XDProg.XDLRestaurante)
                        {
                            IniFile.UsePreconfig = "off";
                            IniFile.Save();
                        }

                        break;
                }

                {
                    if (runPreCfg)
                    {
                        for (i = 0; i < postCommands.Count; i++)
                        {
                            Db.OnIncrementedSplash(this, args);
                            if (postCommands[i].Trim() != "")
                                ExecuteCommand(postCommands[i]);
                        }
                    }
                }

                // ReplaceSeries is the last step. It swallows its own errors, so it cannot fail
                // startup.
                ReplaceSeries(args);
            }
            catch (MustUpdateVersionException)
            {
                throw;
            }
            catch (CountersNotSignedException)
            {
                FreeUpdateControl();
                throw;
            }
            catch (MySqlServerInvalidVersionException)
            {
                throw;
            }
            catch (MySqlServerLowerCaseTableNamesException)
            {
                throw;
            }
            catch (MySqlServerInnoDbException)
            {
                throw;
            }
            catch (MySqlServerNotRecommendedVersion)
            {
                throw;
            }
            catch (UnableToCheckMySQLServerConfigurationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                IniFile.DbCommandTimeout = commandTimeOut;
                IniFile.DbConnectionLifetime = cmdTimeout;
                if (commands != null && commands.Count >= i + 1)
                {
                    Log.Write(commands[i]);
                }
                throw;
            }
        }

        /// <summary>
        /// Moves every default that points at an expired series over to its successor. Expired
        /// means FinalDate has passed, NewSerieId is above 0 and the series is still active. The
        /// defaults updated are those of terminals, terminal document settings, users, sale-zone
        /// objects and covenant agreements. It does nothing once SolroMex.IsActiveProtectionExpired
        /// is true.
        /// </summary>
        private void ReplaceSeries(IncrementSplashArgs args)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                return;
            }
            args.Message = Language.Translate(45781);
            Db.OnIncrementedSplash(this, args);

            // All the statements run in one transaction. On error they are rolled back and only
            // logged, and startup continues.
            StartTransaction();

            try
            {
                StringBuilder s = new StringBuilder();
                // The WHERE clause tests series columns, so rows with no matching series are
                // excluded even though this is a LEFT JOIN.
                s.AppendLine(@"UPDATE xconfigterminals AS term
                              LEFT JOIN xconfigdocumentsseries AS serie
                                     ON term.DefaultSerieId = serie.Id 
                            SET 
                                term.DefaultSerieId = serie.NewSerieId
                            WHERE
                                serie.FinalDate <= NOW() AND serie.NewSerieId > 0 AND serie.Inactive = 0;");

                s.AppendLine(@"UPDATE TerminalDocDefaultsConfig AS tDocConf
                            LEFT JOIN xconfigdocumentsseries AS serie
                                   ON tDocConf.SerieId = serie.Id 
                            SET 
                                tDocConf.SerieId = serie.NewSerieId
                            WHERE
                                serie.FinalDate <= NOW() AND serie.NewSerieId > 0 AND serie.Inactive = 0;");

                s.AppendLine(@"UPDATE Users AS u
                            LEFT JOIN xconfigdocumentsseries AS serie
                                   ON u.DefaultSerieId = serie.Id 
                            SET 
                                u.DefaultSerieId = serie.NewSerieId
                            WHERE
                                serie.FinalDate <= NOW() AND serie.NewSerieId > 0 AND serie.Inactive = 0;");

                s.AppendLine(@"UPDATE xconfigsalezonesareaobjects AS u
                            LEFT JOIN xconfigdocumentsseries AS serie
                                   ON u.DefaultSerieId = serie.Id 
                            SET 
                                u.DefaultSerieId = serie.NewSerieId
                            WHERE
                                serie.FinalDate <= NOW() AND serie.NewSerieId > 0 AND serie.Inactive = 0;");

                s.AppendLine(@"UPDATE covenantsagreement AS c
                                LEFT JOIN
                            xconfigdocumentsseries AS s ON c.DocumentSerie = s.Id 
                        SET 
                            c.DocumentSerie = s.NewSerieId
                        WHERE
                            s.FinalDate <= NOW()
                                AND s.NewSerieId > 0
                                AND s.Inactive = 0;");

                // Deactivation must come last, because every earlier update only matches series
                // with Inactive = 0.
                s.AppendLine(@"UPDATE xconfigdocumentsseries SET Inactive = 1 WHERE FinalDate <= NOW() AND NewSerieId > 0;");


                ExecuteCommand(s.ToString());
                CommitTransaction();
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Appends IGNORE_SPACE to the global SQL mode. A global setting applies to sessions opened
        /// afterwards, and any failure is only printed to the console.
        /// </summary>
        private void SetSQLMode(DbUniversal context)
        {
            try
            {
                if (_connection.State != ConnectionState.Open)
                {
                    _connection = new MySqlConnection(context.Connection().CurrentConnection().ConnectionString);
                    _connection.Open();
                }
                MySqlCommand mysqlcmdSQLMode = new MySqlCommand("SET @@GLOBAL.SQL_MODE = CONCAT(@@GLOBAL.SQL_MODE, ',IGNORE_SPACE');", _connection);
                mysqlcmdSQLMode.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Console.WriteLine("SET global sql_mode:{0}", ex.Message);
            }

        }

        /// <summary>
        /// Runs one batch that creates updatecheck if needed, locks it, and selects a terminal
        /// number other than this one. It inserts this terminal's number only when no other
        /// terminal is present, then unlocks. A non-null result is another terminal's number: if
        /// terminal 1 holds the row, terminal 2 gets an exception carrying 1.
        /// </summary>
        public void CheckIfOtherTerminalIsUpdatingDatabase()
        {
            var terminalUpdating = ExecuteScalarCommand(string.Format(@"
                create table if not exists updatecheck (terminalnumber int);
                lock tables updatecheck write, updatecheck as u read;
                select distinct terminalnumber from updatecheck where terminalnumber <> {0} limit 1;
                insert into updatecheck (terminalnumber) select {0} from dual where not exists (select 1 from updatecheck as u where u.terminalnumber <> {0});
                unlock tables;",
                IniFile.Terminal));

            if (terminalUpdating != null)
                throw new ApplicationIsAlreadyUpdatingException(Convert.ToInt32(terminalUpdating));
        }

        /// <summary>
        /// Deletes every row in updatecheck, not just this terminal's, which lets any terminal
        /// start an update.
        /// </summary>
        public void FreeUpdateControl()
        {
            ExecuteCommand("delete from updatecheck;");
        }

        #region SQL Generic Scripts

        /// <summary>
        /// Builds one string of ALTER TABLE statements. Each constraint is added only when
        /// ConstraintExists reports it missing. The ReceiptsBodys and ReceiptsTaxDetails header and
        /// body keys are dropped when they are present. It returns an empty string when nothing
        /// needs changing, and the caller then skips execution.
        /// </summary>
        public string GetForeignKeysCreationString()
        {
            string returnData = string.Empty;
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_DocumentType"))
            {
                returnData += @"alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_DocumentType foreign key (DocumentTypeId) references XConfigDocumentsTypes(Id) on delete cascade;";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_Serie"))
            {
                returnData += @"alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_Serie foreign key (SerieId) references XConfigDocumentsSeries(Id) on delete cascade;";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_User"))
            {
                returnData += @"alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_User foreign key (CreationUserId) references Users(Id);";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_Currency"))
            {
                returnData += @"alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }
            if (ConstraintExists("ReceiptsBodys", "FK_ReceiptsBodys_ReceiptHeader"))
            {
                returnData += @"alter table ReceiptsBodys drop foreign key FK_ReceiptsBodys_ReceiptHeader;";
            }
            if (!ConstraintExists("ReceiptsBodys", "FK_ReceiptsBodys_Currency"))
            {
                returnData += @"alter table ReceiptsBodys add constraint FK_ReceiptsBodys_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }
            if (!ConstraintExists("ReceiptsPaymentDetails", "FK_ReceiptsPaymentDetails_PaymentType"))
            {
                returnData += @"alter table ReceiptsPaymentDetails add constraint FK_ReceiptsPaymentDetails_PaymentType foreign key (PaymentTypeId) references XConfigPaymentTypes(Id);";
            }
            if (!ConstraintExists("ItemsComplements", "FK_ItemsComplements_Items"))
            {
                returnData += @"alter table ItemsComplements add constraint FK_ItemsComplements_Items foreign key (ItemKeyId) references Items(KeyId) on delete cascade;";
            }
            if (!ConstraintExists("ItemsGroupsComplements", "FK_ItemsGroupsComplements_ItemsGroups"))
            {
                returnData += @"alter table ItemsGroupsComplements add constraint FK_ItemsGroupsComplements_ItemsGroups foreign key (GroupId) references ItemsGroups(Id) on delete cascade;";
            }
            if (ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_ReceiptBody"))
            {
                returnData += @"alter table ReceiptsTaxDetails drop foreign key FK_ReceiptsTaxDetails_ReceiptBody;";
            }
            if (!ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_PaymentType"))
            {
                returnData += @"alter table ReceiptsTaxDetails add constraint FK_ReceiptsTaxDetails_PaymentType foreign key (TaxId) references XConfigTaxes(Id);";
            }
            if (!ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_Currency"))
            {
                returnData += @"alter table ReceiptsTaxDetails add constraint FK_ReceiptsTaxDetails_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }
            if (!ConstraintExists("XConfigRegions", "FK_CountriesRegions"))
            {
                returnData += @"alter table XConfigRegions add constraint FK_CountriesRegions foreign key (CountryId) references XConfigCountries(Id);";
            }
            if (!ConstraintExists("DynamicReportTypes", "FK_DynamicReportTypes_DynamicReport"))
            {
                returnData += @"alter table DynamicReportTypes add constraint FK_DynamicReportTypes_DynamicReport foreign key (Guid) references DynamicReport(Guid) on delete cascade;";
            }
            if (!ConstraintExists("EntitiesTypes", "FK_EntityKeyId_Entities"))
            {
                returnData += @"alter table EntitiesTypes add constraint FK_EntityKeyId_Entities foreign key (EntityKeyId) references Entities(KeyId) on delete cascade on update cascade;";
            }

            if (!ConstraintExists("EntitiesTypes", "FK_EntityTypeId_EntityTypes"))
            {
                returnData += @"alter table EntitiesTypes add constraint FK_EntityTypeId_EntityTypes foreign key (EntityTypeId) references EntityTypes(Id) on delete cascade on update cascade;";
            }
            return returnData;
        }
        
        #endregion
        #endregion
    }
}
