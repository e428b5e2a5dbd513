using System;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// A new SQLite database created as the programs create it (IniFile, Db.Configure, Db.Connect,
    /// Db.InitializeDatabase without screens), with the configuration lists loaded as at start, a
    /// customer "C1", the payment type 2 that sends the sale to the customer's account and two
    /// items taxed at 23%: "A" at 10.00 and "B" at 5.00 (tax included), beside what a new
    /// database has (warehouse 1, the terminal on it, the document types).
    /// With DatabaseType.MySql the same database is made on the MariaDB server that
    /// RALNORA_TEST_MYSQL_* name, under a name of its own, and dropped at the end.
    /// </summary>
    public sealed class SalesDatabase : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnora-sales-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _paths = { Constant.PathConfig, Constant.PathDatabase, Constant.PathLog };
        private readonly UserBE _user = SystemSettings.CurrentUser;
        private readonly string _keysPath = XDCrypt.KeysPath;
        private readonly string _mySqlDatabase;

        /// <summary>
        /// False when no MariaDB server is configured for the tests (and none is required), so a
        /// test of a MariaDB-only job has nothing to run on.
        /// </summary>
        public static bool MySqlConfigured()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER")))
                return true;
            Xunit.Assert.True(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_REQUIRED")), "RALNORA_TEST_MYSQL_SERVER is not set");
            return false;
        }

        /// <summary>A part's folder in the repository (036_XRest, ...), found upward from the tests' own folder.</summary>
        public static string PartFolder(string part)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, part)))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(folder, part);
        }

        public SalesDatabase() : this(DatabaseType.SQLite)
        {
        }

        public SalesDatabase(int type)
        {
            Directory.CreateDirectory(_folder);
            Constant.PathConfig = Constant.PathDatabase = Constant.PathLog = _folder + Path.DirectorySeparatorChar;
            IniFile.LoadDefaultValues();
            IniFile.ConfigID = 1;
            IniFile.Terminal = 1;
            IniFile.CheckDatabase = IniFile.VerifyDatabase = IniFile.UsePreconfig = "OFF";
            IniFile.DbType = type;
            IniFile.DbName = Path.Combine(_folder, "xd.db");
            if (type == DatabaseType.MySql)
            {
                IniFile.DbServer = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
                IniFile.DbPort = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
                IniFile.DbUser = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
                IniFile.DbPassword = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
                IniFile.DbName = _mySqlDatabase = "ralnora_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            }
            Localization.Language = new Languages("EN");
            // The installation's signing key of the program (none ships with the product).
            XDCrypt.KeysPath = Directory.CreateDirectory(Path.Combine(_folder, "keys")).FullName;
            using (var key = new System.Security.Cryptography.RSACryptoServiceProvider(1024))
                File.WriteAllText(Path.Combine(XDCrypt.KeysPath, SolroMex.DefaultXDProg + ".key"), key.ToXmlString(true));
            Db.Configure();
            Db.Connect();
            try
            {
                Db.InitializeDatabase(null, true);
            }
            catch (RalnoRa.Exceptions.MySqlServerNotRecommendedVersion)
            {
                GlobalVars.GlobalShownMySqlVersionCheck = true;
                Db.InitializeDatabase(null, true);
            }

            new EntityProvider(Context).Save(new Entity { KeyId = "C1", Name = "Customer", Vat = "123456789", City = "Porto" }, true);
            new ItemProvider(Context).Save(new ItemBE { KeyId = "A", Description = "Item A", RetailPrice1 = 10m, NetPrice1 = 8.13m, Tax1 = 1, GroupId = 1 }, true);
            new ItemProvider(Context).Save(new ItemBE { KeyId = "B", Description = "Item B", RetailPrice1 = 5m, NetPrice1 = 4.07m, Tax1 = 1, GroupId = 1 }, true);
            new PaymentTypeProvider(Context).Save(new PaymentTypeBE { Id = 2, Description = "On account", SendToCheckingAccount = true, PaymentMechanism = "OU" }, true);
            GlobalVars.LoadInitialConfigurations();
            // The administrator logs in, as at the POS.
            GlobalVars.GlobalEmployeeNumber = 1;
        }

        public DbUniversal Context => Db.CurrentDatabase;

        /// <summary>
        /// The check on this database, then (where a MariaDB server is configured) on a MariaDB one made as this one
        /// was; this one is the current database again after. The check is given the database's name.
        /// </summary>
        public void CheckAlsoOnMariaDb(Action<string> check)
        {
            DbUniversal sqlite = Context;
            try
            {
                check("SQLite");
                if (MySqlConfigured())
                    using (new SalesDatabase(DatabaseType.MySql))
                        check("MariaDB");
            }
            finally
            {
                Db.CurrentDatabase = sqlite;
            }
        }

        public void Dispose()
        {
            try
            {
                if (_mySqlDatabase != null)
                    Db.CurrentDatabase?.ExecuteCommand("DROP DATABASE IF EXISTS `" + _mySqlDatabase + "`;");
                Db.CurrentDatabase?.Close();
            }
            finally
            {
                Db.CurrentDatabase = null;
                SystemSettings.CurrentUser = _user;
                XDCrypt.KeysPath = _keysPath;
                Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
                MySqlConnector.MySqlConnection.ClearAllPools();
                // A screen's background work (the cloud console's sync, logs) may still be writing into the
                // folder for a moment: the delete is tried again before it fails.
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        Directory.Delete(_folder, true);
                        break;
                    }
                    catch (IOException) when (attempt < 10)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                Constant.PathConfig = _paths[0];
                Constant.PathDatabase = _paths[1];
                Constant.PathLog = _paths[2];
            }
        }
    }
}
