/*
 * Brings the MySQL database to a usable state at startup. It checks the server configuration,
 * creates the schema when it is missing, and rebuilds or upgrades the structure when a new schema,
 * the stored version or the ini flags call for it. Structure work runs in a fixed order while a
 * per-database update control is held: drop views, optionally drop indexes on two tables, run each
 * initializer, then create indexes, foreign keys and views. Run-always initializers, seed SQL,
 * update scripts, series certification and preconfig follow. Splash events report progress
 * throughout, and IniFile timeouts and flags are changed and restored along the way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Interfaces;
using RalnoRa.Business;
using RalnoRa.Exceptions;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Runs the whole startup sequence for one database. logicUI supplies demo choices for a
        /// new schema and may be null, in which case a default DemoDataBE is used. skipWindows set
        /// to true skips choosing demo data and the preconfig step. Most exceptions are logged and
        /// rethrown; the named configuration, version and counter exceptions pass through the catch
        /// list unchanged.
        /// </summary>
        public void InitializeDatabase(ILogicUI logicUI, bool skipWindows)
        {
            // The current ini timeouts are saved here because the structure phase sets both to
            // zero. They are written back when that phase succeeds, or in the generic catch when
            // anything fails.
            int myConnectionLifeTime = IniFile.DbConnectionLifetime;
            int myCommandTimeout = IniFile.DbCommandTimeout;
            // This is a second connection, separate from _connection. It is handed to
            // XConfigProvider here and later to DocumentBodyBO and DocumentSeriesProvider, and it
            // is opened and closed once before any of them use it.
            DbUniversal connection = new DbUniversal(DatabaseType.MySql, _userName, _password, _database, _server, _port, _extraOptions, "");
            connection.Open();
            connection.Close();
            XConfigProvider provider = new XConfigProvider(connection);

            // Collects the seed SQL built after the structure phase. The loop that runs it uses
            // the method-level i, so the generic catch can log the statement at that index when a
            // statement fails.
            List<string> execute_init_sql = new List<string>();
            int i = 0;

            // isStructure becomes true only when the schema did not exist, and it then drives full
            // creation, seeding, preconfig and the fixed rows inserted for country code 34.
            // updateControlTaken tells the finally block whether FreeUpdateControl still has to
            // run.
            bool isStructure = false;
            bool updateControlTaken = false;

            try
            {
                try
                {
                    // Server configuration checks. The critical check runs on every start unless
                    // IgnoreMySQLVersionCheck is set. The warning and user checks are also skipped
                    // once their GlobalVars flags show they were already shown.
                    BuildMySQLConfigurationDictionary();

                    if (!IniFile.IgnoreMySQLVersionCheck)
                    {
                        MySqlConfigurationCriticalCheck();
                    }

                    if (!IniFile.IgnoreMySQLVersionCheck && !GlobalVars.GlobalShownMySqlVersionCheck)
                    {
                        MySqlConfigurationWarningCheck();
                    }

                    if (!IniFile.IgnoreMySQLVersionCheck && !GlobalVars.GlobalShownMySqlUserCheck)
                    {
                        MySqlConfigurationUserCheck();
                    }

                    try
                    {
                        // Raises the server-wide packet limit to 1073741824 bytes (1 GiB) so large
                        // batches of statements fit. Setting a GLOBAL variable needs a server
                        // privilege the account may lack, so a failure is only written to the
                        // console and startup continues.
                        var setMaxAllowedPacket = new MySqlCommand($"set GLOBAL max_allowed_packet=1073741824", _connection);
                        setMaxAllowedPacket.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Set Max Allowed:{0}", ex.Message);

                    }

                    // Looks the schema up in information_schema by parameter instead of selecting
                    // it. A missing schema then gives zero rows rather than an error.
                    MySqlCommand cmd = new MySqlCommand("select 1 from information_schema.SCHEMATA where schema_name = @p_database;", _connection);
                    cmd.Parameters.AddWithValue("@p_database", _database);

                    MySqlDataAdapter adapter = new MySqlDataAdapter();
                    DataTable dataTabe = new DataTable();
                    adapter.SelectCommand = cmd;
                    adapter.Fill(dataTabe);

                    // Zero rows means a new database. Unless skipWindows is set, demo data comes
                    // from the UI when one is given and is a default DemoDataBE otherwise. With
                    // skipWindows set, _demoData keeps whatever value it already had.
                    if (dataTabe.Rows.Count == 0)
                    {
                        isStructure = true;
                        if (skipWindows == false)
                        {
                            if (logicUI != null)
                            {
                                _demoData = logicUI.GetDemoData();
                            }
                            else
                            {
                                _demoData = new DemoDataBE();
                            }
                        }

                        // Backticks in the name are doubled so the whole name stays one quoted
                        // identifier; for example a`b becomes `a``b`. The same escaping is used in
                        // the USE statement below.
                        MySqlCommand cmdDbCreate = new MySqlCommand($"create database if not exists `{_database.Replace("`", "``")}` CHARACTER SET utf8 COLLATE utf8_general_ci;", _connection);
                        cmdDbCreate.ExecuteNonQuery();
                    }
                    // The server-level connection is not used again in this method. Later
                    // statements go through ExecuteCommand, GetDataTable and the related helpers.
                    _connection.Close();
                    _connection.Dispose();

                    ExecuteCommand($"USE `{_database.Replace("`", "``")}`;");
                }
                catch (Exception ex)
                {
                    // Any failure in the setup and check steps is logged here first, then rethrown
                    // to the outer catch list.
                    Log.Write(ex);
                    throw (ex);
                }

                IncrementSplashArgs incremenetSplashArgs = new IncrementSplashArgs();

                SetSplashCounterArgs setCounterSplashArgs = new SetSplashCounterArgs();

                //Mensagem inicial splash
                if (isStructure)
                {
                    // The splash text depends on whether the schema is new. For an existing schema
                    // it also depends on whether SolroMex.XDProgram is the Enterprise edition.
                    incremenetSplashArgs.Message = Language.Translate("Checking Database Structure");
                }
                else if (SolroMex.XDProgram == License.XDProg.XDEnterprise)
                {
                    incremenetSplashArgs.Message = Language.Translate("Checking Database Structure Enterprise");
                }
                else
                {
                    incremenetSplashArgs.Message = Language.Translate("Checking Database Structure Professional");
                }

                // The value -1 means "version not read". It stays -1 for a new schema, which
                // forces the full initializer list and a version read once the structure exists.
                // GetVersion fills numIterations through ref.
                decimal dbVersion = -1;
                int numIterations = -1;

                if (!isStructure)
                {
                    dbVersion = provider.GetVersion(IniFile.ConfigID, ref numIterations);
                }

                // A stored version above 2.294 stops startup with MustUpdateVersionException. This
                // happens before the update control is taken, so the finally block has nothing to
                // release.
                if (dbVersion > 2.294m)
                {
                    throw new MustUpdateVersionException();
                }

                // Runs before any structure change, so two terminals do not upgrade the same
                // database at once. FreeUpdateControl releases this control after the structure
                // phase, or in the finally below when anything fails before that.
                CheckIfOtherTerminalIsUpdatingDatabase();
                // The flag is set only after the call returns. If the check throws, the finally
                // block does not free a control this terminal never took.
                updateControlTaken = true;

                // This signature check is skipped once GlobalVars.GlobalShownCountersMessage is
                // set, and it runs only for client country code 351. A new schema, or
                // numIterations below 218, fails at once. Otherwise every counter whose series
                // carries the software certificate number must have a non-empty checksum.
                if (GlobalVars.GlobalShownCountersMessage == false)
                {
                    if (SolroMex.ClientCountryCode == 351)
                    {
                        //Check if all series are signed and not empty

                        if (isStructure || numIterations < 218)
                        {
                            throw new CountersNotSignedException();
                        }

                        // The where clause filters on the joined series, so counters without a
                        // matching series row drop out because s.CertificationNumber is null for
                        // them. Only counters of series with this certification number are
                        // checked.
                        string query = @"
                        select
                            c.checksum
                            from xconfigdocumentscounters c
                            left join xconfigdocumentsseries s on
                                c.serieid = s.id
                            where
                                s.CertificationNumber = @p_appid

                        ";

                        DataTable dtSigned = null;
                        MySqlParameter[] parameters = new MySqlParameter[] { new MySqlParameter("@p_appid", Utils.Constant.SoftwareCertificateNumber) };

                        try
                        {
                            dtSigned = GetDataTable(query, parameters);
                            for (int p = 0; p < dtSigned.Rows.Count; p++)
                            {
                                // A null checksum arrives as DBNull, whose ToString is empty. Null
                                // and empty checksums therefore fail the same way.
                                if (string.IsNullOrEmpty(dtSigned.Rows[p][0].ToString()))
                                {
                                    throw (new CountersNotSignedException());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any error in this block, including a failed query, is turned into
                            // CountersNotSignedException, so the caller sees one outcome for the
                            // whole check.
                            Console.WriteLine("Serie Check:" + ex.Message);
                            throw (new CountersNotSignedException());
                        }

                    }
                }

                Console.WriteLine("CheckDatabase: {0}", IniFile.CheckDatabase);
                Console.WriteLine("VerifyDatabase: {0}", IniFile.VerifyDatabase);
                Console.WriteLine("Database: {0}", _database);

                // The structure phase runs for a new schema, an unread version (-1), a version
                // below 2.294, or when VerifyDatabase or CheckDatabase is ON in any letter case.
                // With exactly 2.294 and both flags off, it is skipped entirely.
                if (isStructure || dbVersion == -1 || dbVersion < 2.294m || IniFile.VerifyDatabase.ToUpper() == "ON" || IniFile.CheckDatabase.ToUpper() == "ON")
                {
                    // Both ini timeouts are set to zero while the DDL below runs. The saved values
                    // are written back after the views are created.
                    IniFile.DbCommandTimeout = 0;
                    IniFile.DbConnectionLifetime = 0;

                    try
                    {
                        // Both connections are closed, then Open gives a new connection for the
                        // structure statements. A failure while closing is only logged.
                        this.Close();
                        connection.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Error closing current connections.");
                        Log.Write(ex);
                    }

                    Open();

                    //scripts SQL (CRIAR ESTRUTURA DA BASE DE DADOS)
                    List<DatabaseInitializerBase> dbInitAll = GetInitList();
                    List<DatabaseInitializerBase> dbInitList = new List<DatabaseInitializerBase>();

                    // This condition matches the one above except for the old-version case. The
                    // else branch is therefore reached only when the version is below 2.294 and
                    // both flags are off. It keeps initializers whose RunFromVersion is at least
                    // the version converted by StringUtils.DecimalToFullInteger with format N3.
                    if (isStructure || dbVersion == -1 || IniFile.VerifyDatabase.ToUpper() == "ON" || IniFile.CheckDatabase.ToUpper() == "ON")
                    {
                        dbInitList.AddRange(dbInitAll);
                    }
                    else
                    {
                        int i_dbVersion = StringUtils.DecimalToFullInteger(dbVersion, "N3");
                        for (int x = 0; x < dbInitAll.Count; x++)
                        {
                            if (i_dbVersion <= dbInitAll[x].RunFromVersion)
                            {
                                dbInitList.Add(dbInitAll[x]);
                            }
                        }
                    }

                    // The counter counts 2 increments here, 2 in the index branch, one per listed
                    // initializer, and 3 for indexes, keys and views, giving Count + 7. It uses
                    // dbInitAll, so it matches exactly only when the full list runs.
                    setCounterSplashArgs.Count = dbInitAll.Count + 7;
                    // VerifyDatabase is set ON in memory only. This makes the seeding block after
                    // the run-always initializers run even when this phase was triggered just by
                    // an old version.
                    IniFile.VerifyDatabase = "ON";
                    Db.OnResetSplashCounter(this, setCounterSplashArgs);

                    Db.OnIncrementedSplash(this, incremenetSplashArgs);
                    Db.OnIncrementedSplash(this, incremenetSplashArgs);

                    // Views are dropped before any table changes. MySqlInitViews recreates them at
                    // the end of this phase.
                    DropAllTableViews();

                    // With MySQLRebuildIndex set, every index on documentsbodys and
                    // documentsheaders is dropped, so GetIndexesCreationString can build them
                    // again. Both branches send two increments, which keeps the counter total the
                    // same.
                    if (IniFile.MySQLRebuildIndex)
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        DropAllIndexesFrom(_database, "documentsbodys");
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        DropAllIndexesFrom(_database, "documentsheaders");
                    }
                    else
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                    }

                    Dictionary<string, string> columnCreationDictionary;

                    string sb = string.Empty;
                    // Each initializer runs in three steps: its commands, then one ALTER TABLE per
                    // column dictionary entry, then its post commands. The key is the table and
                    // the value is the clause, so ("items", "add x int") becomes alter table
                    // `items` add x int. Empty command strings are skipped.
                    for (int x = 0; x < dbInitList.Count; x++)
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);

                        sb = dbInitList[x].GetExecuteCommands();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }

                        columnCreationDictionary = dbInitList[x].GetColumnCreationDictionary();

                        foreach (KeyValuePair<string, string> kvp in columnCreationDictionary)
                        {
                            sb = $"alter table `{kvp.Key}` {kvp.Value}";
                            ExecuteCommand(sb);
                        }

                        sb = dbInitList[x].GetPostExecuteCommands();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }
                    }

                    // Indexes, foreign keys and views each throw their own translated error. The
                    // original exception appears only in the log, and the generic catch then logs
                    // the new exception and rethrows it.
                    try
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        sb = GetIndexesCreationString();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw new Exception(Language.Translate("Erro ao criar índices."));
                    }

                    try
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        sb = GetForeignKeysCreationString();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw new Exception(Language.Translate("Erro ao criar chaves de integridade."));
                    }

                    try
                    {
                        Db.OnIncrementedSplash(this, incremenetSplashArgs);
                        MySqlInitViews mySqlInitViews = new MySqlInitViews(this);

                        sb = mySqlInitViews.GetExecuteCommands();
                        sb += mySqlInitViews.GetPostExecuteCommands();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw new Exception(Language.Translate("Erro ao criar vistas."));
                    }

                    // The saved timeouts are restored only on this success path. A failure inside
                    // the phase relies on the generic catch to restore them.
                    IniFile.DbCommandTimeout = myCommandTimeout;
                    IniFile.DbConnectionLifetime = myConnectionLifeTime;
                }

                // The flag is cleared before the release, so the finally block does not free the
                // control a second time if a later step throws.
                updateControlTaken = false;
                FreeUpdateControl();

                // This message is used for the increments of the run-always initializers below.
                incremenetSplashArgs.Message = Language.Translate("Refreshing database structure");

                /*                 FIM DE CRIAÇÃO DA BASE DE DADOS                  */

                if (SolroMex.XDProgram != License.XDProg.XDEnterprise && SolroMex.XDProgram != License.XDProg.XDEnterpriseSL)
                {
                    try
                    {
                        // Editions other than XDEnterprise and XDEnterpriseSL first run
                        // MySqlInitRunAlwaysXDOnly in the same three steps. The counter is reset
                        // to 3, which matches the three increments in this block.
                        setCounterSplashArgs.Count = 3;
                        Db.OnResetSplashCounter(this, setCounterSplashArgs);

                        MySqlInitRunAlwaysXDOnly initializerXD = new MySqlInitRunAlwaysXDOnly(this);

                        Db.OnIncrementedSplash(this, incremenetSplashArgs);

                        string sb = initializerXD.GetExecuteCommands();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }

                        Db.OnIncrementedSplash(this, incremenetSplashArgs);

                        foreach (KeyValuePair<string, string> kvp in initializerXD.GetColumnCreationDictionary())
                        {
                            ExecuteCommand($"alter table `{kvp.Key}` {kvp.Value}");
                        }

                        Db.OnIncrementedSplash(this, incremenetSplashArgs);

                        sb = initializerXD.GetPostExecuteCommands();
                        if (!string.IsNullOrEmpty(sb))
                        {
                            ExecuteCommand(sb);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        throw;
                    }
                }

                try
                {
                    // This block runs for every edition that reaches this point: commands, column
                    // alters, then post commands. Its three increments are not covered by any
                    // counter reset made for it.
                    Db.OnIncrementedSplash(this, incremenetSplashArgs);

                    MySqlInitRunAlways initializer = new MySqlInitRunAlways(this);

                    string sb = initializer.GetExecuteCommands();
                    if (sb != null)
                    {
                        ExecuteCommand(sb);
                    }

                    Db.OnIncrementedSplash(this, incremenetSplashArgs);

                    foreach (KeyValuePair<string, string> kvp in initializer.GetColumnCreationDictionary())
                    {
                        ExecuteCommand($"alter table `{kvp.Key}` {kvp.Value}");
                    }

                    Db.OnIncrementedSplash(this, incremenetSplashArgs);
                    sb = initializer.GetPostExecuteCommands();
                    if (!string.IsNullOrEmpty(sb))
                    {
                        ExecuteCommand(sb);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw;
                }

                try
                {
                    // A row in entities with keyid '0' is expected. When none exists, or the query
                    // fails, CheckDatabase is forced ON so the seeding block below runs.
                    int x = Convert.ToInt32(ExecuteScalarCommand("select count(id) from entities where keyid='0';"));
                    if (x <= 0)
                    {
                        IniFile.CheckDatabase = "ON";
                    }
                }
                catch (Exception)
                {
                    IniFile.CheckDatabase = "ON";
                }

                // Seeding runs when either flag is ON or the schema is new. Both flags are set OFF
                // and saved to the ini file before any of the seeding work starts.
                if (IniFile.CheckDatabase.Trim().ToUpper() == "ON" || IniFile.VerifyDatabase.Trim().ToUpper() == "ON" || isStructure == true)
                {
                    IniFile.CheckDatabase = "OFF";
                    IniFile.VerifyDatabase = "OFF";

                    IniFile.Save();

                    // Standard SQL is collected first. Business SQL comes from the chosen demo
                    // data, with demo SQL added for non-enterprise editions. These statements are
                    // only collected here and run after the counter reset further down.
                    execute_init_sql.AddRange(DemoDataBO.GetInstance().GetStandardInitializationMYSQL());
                    if (_demoData != null)
                    {
                        execute_init_sql.AddRange(DemoDataBO.GetInstance().GetBusinessInitializationMYSQL(_demoData));
                        if (SolroMex.XDProgram != License.XDProg.XDEnterprise && SolroMex.XDProgram != License.XDProg.XDEnterpriseSL)
                        {
                            execute_init_sql.AddRange(DemoDataBO.GetInstance().GetDemo(_demoData));
                        }
                    }
                    else
                    {
                        // Without chosen demo data, a DemoDataBE is built from the BusinessModel
                        // of the XConfig row for IniFile.ConfigID, with 1 used when that column is
                        // null. The demo name is empty and the demo number is -1.
                        DataRow dr = GetDataRow("select ifnull(BusinessModel,1) from XConfig where Id=" + IniFile.ConfigID + ";");
                        _demoData = new DemoDataBE();
                        _demoData.BusinessModelDemo = (BusinessModel)Convert.ToInt32(dr[0].ToString());
                        _demoData.XDProgram = SolroMex.XDProgram;
                        _demoData.DemoName = "";
                        _demoData.DemoNumber = -1;
                        execute_init_sql.AddRange(DemoDataBO.GetInstance().GetBusinessInitializationMYSQL(_demoData));
                    }

                    // A new schema had no version read, so the version is read now that the tables
                    // exist. Anything below 2.294 is raised before saving; for example, a stored
                    // 2.280 is written back as 2.294.
                    if (dbVersion == -1)
                    {
                        dbVersion = provider.GetVersion(IniFile.ConfigID, ref numIterations);
                    }

                    if (dbVersion < 2.294m)
                    {
                        dbVersion = 2.294m;
                    }

                    provider.UpdateVersion(IniFile.ConfigID, dbVersion);

                    incremenetSplashArgs.Message = Language.Translate("Updating database...");
                    Db.OnIncrementedSplash(this, incremenetSplashArgs);

                    // Update scripts run here with the iteration count from GetVersion, followed
                    // by country initialization.
                    RunUpdateScripts(numIterations);
                    InitializeCountries();
                }

                /*        DEMO         */
                incremenetSplashArgs = new IncrementSplashArgs();

                incremenetSplashArgs.Message = Language.Translate("Configuring Management");

                // A fresh counter is sized to the seed statement count. Each statement sends one
                // increment, including blank ones that are skipped.
                setCounterSplashArgs = new SetSplashCounterArgs();
                setCounterSplashArgs.Count = execute_init_sql.Count;
                Db.OnResetSplashCounter(this, setCounterSplashArgs);

                // Non-enterprise editions check document bodies by counter. Enterprise editions
                // release the document counters held exclusively by this terminal. Sale zone
                // objects held by this terminal are released for every edition.
                if (SolroMex.XDProgram != License.XDProg.XDEnterprise && SolroMex.XDProgram != License.XDProg.XDEnterpriseSL)
                {
                    new DocumentBodyBO(connection).VerifyDamagedBodiesByCounter();
                }
                else
                {
                    ExecuteCommand($"update XConfigDocumentsCounters set ExclusiveTerminal = 0 where ExclusiveTerminal = {IniFile.Terminal};");
                }

                ExecuteCommand($"update XConfigSaleZonesAreaObjects set ExclusiveTerminal = 0 where ExclusiveTerminal = {IniFile.Terminal};");

                // ClientIdentifier is cleared when SolroMex.Number is "0" or ClientVat equals the
                // listed value. Otherwise both values are escaped with MySqlHelper.EscapeString,
                // joined by a comma and stored through AES_ENCRYPT. The escaping keeps a quote in
                // either value from ending the SQL literal.
                if (SolroMex.Number== "0" || SolroMex.ClientVat== "123456789")
                {
                    ExecuteCommand($"UPDATE XConfig SET ClientIdentifier = null");
                }
                else
                {
                    ExecuteCommand($"UPDATE XConfig SET ClientIdentifier = AES_ENCRYPT('{MySqlHelper.EscapeString(SolroMex.Number)},{MySqlHelper.EscapeString(SolroMex.ClientVat)}','CLIENT_IDENTIFIER_KEY_PLACEHOLDER')");
                }

                // This loop uses the method-level i so the generic catch can log the statement
                // being run. Entries that are empty after trimming are skipped, but they still
                // advance the counter.
                for (i = 0; i < execute_init_sql.Count; i++)
                {
                    Db.OnIncrementedSplash(this, incremenetSplashArgs);

                    if (execute_init_sql[i].Trim() != "")
                    {
                        ExecuteCommand(execute_init_sql[i]);
                    }
                }

                if (SolroMex.XDProgram == License.XDProg.XDEnterprise || SolroMex.XDProgram == License.XDProg.XDEnterpriseSL)
                {
                    // Enterprise editions with demo data restore the mysql.demo dump from a folder
                    // under Constant.PathDemos. The folder name is the demo name cleaned by
                    // StringUtils.GetClearString.
                    if (_demoData != null)
                    {
                        string dataToBCopied = Constant.PathDemos + StringUtils.GetClearString(_demoData.DemoName, false) + System.IO.Path.DirectorySeparatorChar + "mysql.demo";

                        DemoDataUtil du = new DemoDataUtil();
                        du.RestoreMysqlDump(dataToBCopied);
                    }
                }

                incremenetSplashArgs.Message = Language.Translate("Updating database...");
                Db.OnIncrementedSplash(this, incremenetSplashArgs);
                // Update scripts run a second time, now after the seed data. This call runs on
                // every start that gets here, not only when seeding ran.
                RunUpdateScripts(numIterations);

                // Series certification uses the DbUniversal connection opened at the start of the
                // method.
                DocumentSeriesProvider provider2 = new DocumentSeriesProvider(connection);
                provider2.CertifyUncertifiedSeries();

                if (skipWindows == false && (SolroMex.XDProgram != License.XDProg.XDEnterprise || SolroMex.XDProgram == License.XDProg.XDEnterpriseSL))
                {
                    //Load preconfig if file preconfig.xml is present
                    PreConfigBO preconfig_bo = new PreConfigBO();

                    // Preconfig is considered for a new schema or when UsePreconfig is ON. A
                    // successful load saves UsePreconfig as off before applying, so it is not
                    // applied again on the next start. When nothing loads, a new schema on
                    // terminal 1 gets a default OS printer instead.
                    if (isStructure || IniFile.UsePreconfig.ToUpper() == "ON")
                    {
                        if (preconfig_bo.Load(Constant.PathConfig + "preconfig.xml") == true)
                        {
                            IniFile.UsePreconfig = "off";
                            IniFile.Save();

                            preconfig_bo.ApplyPreconfig();
                        }
                        else
                        {
                            if (isStructure && IniFile.Terminal == 1)
                            {
                                PrinterFixedBO printerFixedBO = new PrinterFixedBO();
                                printerFixedBO.CreateDefaultOsPrinter();
                            }
                        }
                    }
                }
                else
                {
                    if (SolroMex.XDProgram != License.XDProg.XDEnterprise && SolroMex.XDProgram != License.XDProg.XDEnterpriseSL)
                    {
                        // On this branch, non-enterprise editions turn UsePreconfig off and save
                        // it without loading any file.
                        IniFile.UsePreconfig = "off";
                        IniFile.Save();
                    }
                }

                // New schemas with client country code 34 get fixed rows for taxes, regions, tax
                // types, tax codes, tax groups and two document types. INSERT IGNORE skips rows
                // whose keys already exist, so running this again does not fail on duplicates.
                if (isStructure && SolroMex.ClientCountryCode == 34)
                {
                    ExecuteCommand("INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (1,'General',21.000,'','GEN','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (2,'Reducido',10.000,'','RED','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (3,'Super Reducido',4.000,'','SUP','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (4,'General',7.000,'','GEN','IGIC','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (5,'Reducido',3.000,'','RED','IGIC','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (6,'Incrementado',9.500,'','INC','IGIC','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (7,'1ª Necesidad',0.000,'','NEC','IGIC','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (8,'Especial',20.000,'','ESP','IGIC','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (9,'General',4.000,'','GEN','IPSI','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (10,'Reducido',2.000,'','RED','IPSI','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (11,'Diversos',9.000,'','DIV','IPSI','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (12,'IVA General',21.000,'','NOR','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (13,'Recargo General',5.200,null,'NOR','RE','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (14,'IVA Reducido',10.000,null,'INT','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (15,'Recargo Reducido',1.400,null,'INT','RE','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (16,'IVA Super Reducido',4.000,null,'RED','IVA','');\r\n                                    INSERT IGNORE INTO `xconfigtaxes`(`Id`,`Description`,`Tax`,`DocumentDescription`,`TaxCode`,`TaxType`,`ExemptionKeyId`) values (17,'Recargo Super Reducido',0.5000,null,'RED','RE','');\r\n\r\n                                    INSERT IGNORE INTO `xconfigregions`(`Id`,`KeyId`,`CountryId`,`Description`) values (1,'ES',34,'Espanha');\r\n                                    INSERT IGNORE INTO `xconfigregions`(`Id`,`KeyId`,`CountryId`,`Description`) values (2,'CM',34,'Ceuta y Melilla');\r\n                                    INSERT IGNORE INTO `xconfigregions`(`Id`,`KeyId`,`CountryId`,`Description`) values (3,'IC',34,'Islas Canarias');\r\n                                    INSERT IGNORE INTO `xconfigregions`(`Id`,`KeyId`,`CountryId`,`Description`) values (4,'ESRE',34,'Recargo equivalencia');\r\n\r\n                                    INSERT IGNORE INTO `xconfigtaxestypes`(`keyid`,`description`) values ('IGIC','Impuesto General Indirecto Canario');\r\n                                    INSERT IGNORE INTO `xconfigtaxestypes`(`keyid`,`description`) values ('IPSI','Impuesto Producción, Servicios y la Impo');\r\n                                    INSERT IGNORE INTO `xconfigtaxestypes`(`keyid`,`description`) values ('IVA','Impuesto Valor Añadido');\r\n                                    INSERT IGNORE INTO `xconfigtaxestypes`(`keyid`,`description`) values ('RE','Recargo Equivalencia');\r\n\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (1,'General');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (2,'Reducido');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (3,'Super Reducido');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (4,'General');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (5,'Reducido');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (6,'Incrementado');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (7,'1ª Necesidad');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (8,'Especial');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (9,'General');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (10,'Reducido');\r\n                                    INSERT IGNORE INTO `xconfigtaxescodes`(`id`,`description`) values (11,'Diversos');\r\n\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (1,'IVA',1,1);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (1,'IVA',4,12);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (1,'RE',4,13);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (2,'IVA',1,2);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (2,'IVA',4,14);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (2,'RE',4,15);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (3,'IVA',1,3);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (3,'IVA',4,16);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (3,'RE',4,17);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (4,'IGIC',3,4);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (5,'IGIC',3,5);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (6,'IGIC',3,6);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (7,'IGIC',3,7);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (8,'IGIC',3,8);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (9,'IPSI',2,9);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (10,'IPSI',2,10);\r\n                                    INSERT IGNORE INTO `xconfigtaxesgroups`(`taxcodeId`,`taxtypekeyid`,`regionid`,`taxId`) values (11,'IPSI',2,11);\r\n\r\n                                    INSERT IGNORE INTO `xconfigdocumentstypes`(`EntityType`,`Description`,`CheckingAccountFlow`,`StockFlow`,`KeyId`,`DocumentType`,`CashierFlow`,`InvoiceType`,`PrintSystemType`,`CertificationPT`,`LimitValue`,`NifLimit`,`FullInfoLimit`,`ReplacementDocumentTypeId`,`GlobalDocument`,`KeepPDF`,`Keep`,`Instances`,`ReportLayout`,`IsTaxIncluded`,`SendEmail`,`IsValued`,`StockBehaviour`,`DefaultEntityType`) values (0,'Factura Rectificativa',1,2,'FRT',0,1,'FRT',0,0,0.000000,0.000000,0.000000,null,0,0,0,1,'00000000-0000-0000-0000-000000000000',0,0,1,0,0);\r\n                                    INSERT IGNORE INTO `xconfigdocumentstypes`(`EntityType`,`Description`,`CheckingAccountFlow`,`StockFlow`,`KeyId`,`DocumentType`,`CashierFlow`,`InvoiceType`,`PrintSystemType`,`CertificationPT`,`LimitValue`,`NifLimit`,`FullInfoLimit`,`ReplacementDocumentTypeId`,`GlobalDocument`,`KeepPDF`,`Keep`,`Instances`,`ReportLayout`,`IsTaxIncluded`,`SendEmail`,`IsValued`,`StockBehaviour`,`DefaultEntityType`) values (0,'Remesa Bancaria',0,0,'RBC',4,0,'RBC',0,0,0.000000,0.000000,0.000000,null,0,0,0,1,'00000000-0000-0000-0000-000000000000',0,0,1,0,0);");
                }

                // The global flag is set when the customerbardiscount table exists. Nothing in
                // this method clears it.
                if (TableExists("customerbardiscount"))
                {
                    GlobalVars.GlobalUsingCustomerBarDiscount = true;
                }
            }
            catch (MustUpdateVersionException)
            {
                // These specific configuration, version and counter exceptions are rethrown
                // unchanged and are not logged here, so the caller can react to each type.
                throw;
            }
            catch (CountersNotSignedException)
            {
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
                // The saved timeouts are restored in case the structure phase zeroed them. Then
                // the seed statement at index i is logged when one exists. After the loop
                // completes, i equals Count, so Count >= i + 1 is false and nothing is logged; a
                // failure before the loop logs entry 0 if the list has any entries.
                IniFile.DbCommandTimeout = myCommandTimeout;
                IniFile.DbConnectionLifetime = myConnectionLifeTime;
                Log.Write(ex);
                if (execute_init_sql != null && execute_init_sql.Count >= i + 1)
                {
                    Log.Write(execute_init_sql[i]);
                }
                throw (ex);
            }
            finally
            {
                // The update control is released only when it was taken and not already freed
                // after the structure phase.
                if (updateControlTaken)
                {
                    FreeUpdateControl();
                }
            }
        }
    }
}
