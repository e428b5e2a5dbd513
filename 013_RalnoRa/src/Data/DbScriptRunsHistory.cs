/*
 * Three schema initializers for a MySQL database, each bound through its base constructor to one
 * DbScriptRunFromVersion value and the shared MySqlDA. Each one supplies three things: the
 * inherited column dictionary, a main command string and a post-execute command string. An empty
 * string stands for no SQL at that step. The 202006 initializer registers a column in its
 * constructor, and its main step changes stored configuration instead of returning SQL. The 202007
 * initializer returns one batch that creates several tables and alters one existing table.
 */
namespace RalnoRa.Data
{
    /// <summary>
    /// Adds no columns and returns no commands, so it only marks its version in the sequence of
    /// initializers.
    /// </summary>
    public class MySqlInit202005 : DatabaseInitializerBase
    {
        public MySqlInit202005(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version202005)
        {
        }

        /// <summary>
        /// Returned as inherited, because the constructor adds nothing to it.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Empty means no SQL statements for this version.
        /// </summary>
        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }

    public class MySqlInit202006 : DatabaseInitializerBase
    {
        public MySqlInit202006(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version202006)
        {
            // Registered in the constructor, so it is in place before any of the Get methods can
            // run on this instance.
            AddDatabaseColumn(new DbVarchar("deliverystatus", "ExternalOrderId", 50, true));
        }

        /// <summary>
        /// Returns the inherited dictionary, which is where the constructor's AddDatabaseColumn
        /// call is expected to take effect.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Changes configuration as a side effect and always returns an empty string, so no SQL
        /// runs for this step. A second call sets the same value again and leaves the same end
        /// state.
        /// </summary>
        public override string GetExecuteCommands()
        {
            var conf = new ConfigProvider();
            // The stored NFCe configuration is touched only when the NFCe business object reports
            // itself active.
            if (RalnoRa.Business.Brazil.NFCeBO.IsActive)
            {
                var fconf = new RalnoRa.Entities.Brazil.BrazilFiscalConfigBE();
                conf.Get(fconf);
                // Only a UFCode of exactly 35 leads to the change. Any other code leaves the NFCe
                // configuration as it was.
                if (fconf.UFCode == 35)
                {
                    var nconf = new RalnoRa.Entities.Brazil.NFCeConfigBE();
                    conf.Get(nconf);
                    // Only OfflineEnabled is changed. Every other field is saved back with the
                    // value that Get put on the object.
                    nconf.OfflineEnabled = false;
                    conf.Save(nconf);
                }
            }

            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }

    public class MySqlInit202007 : DatabaseInitializerBase
    {
        public MySqlInit202007(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version202007)
        {
        }

        public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Returns one string that joins several statements with semicolons, so whatever executes
        /// it must accept a multi-statement batch. The CREATE statements use IF NOT EXISTS, so
        /// tables that already exist are left unchanged, including their columns.
        /// </summary>
        public override string GetExecuteCommands()
        {
            // CloudAccSync keys on a DATE plus EntityType, so it holds one row per day per entity
            // type. CloudSync keys on a DATETIME, so one day can hold several rows for the same
            // type. The four accumulated-total tables share the same ten DECIMAL(18,6) amount
            // columns and differ only in the second key column. DECIMAL(18,6) allows 12 integer
            // digits and 6 fraction digits, so the largest value is 999999999999.999999. The final
            // ALTER sets ItemUnitPrice and Quantity to that same DECIMAL(18,6) type.
            return @"CREATE TABLE IF NOT EXISTS CloudAccSync (
                            SyncDate            DATE            NOT NULL,
                            NeedSync            TINYINT         NOT NULL    DEFAULT 0,
                            NeedUpdate          TINYINT         NOT NULL    DEFAULT 0,
                            ExclusiveTerminal   INT             NOT NULL    DEFAULT 0,
                            ExpiryDate          DATETIME        NULL,
                            EntityType          VARCHAR(50)     NOT NULL    DEFAULT '',
                        PRIMARY KEY (SyncDate, EntityType));
                        " +
                        @"CREATE TABLE IF NOT EXISTS CloudSync (
                            SyncDate            DATETIME        NOT NULL,
                            EntityType          VARCHAR(50)     NOT NULL    DEFAULT '',
                            ExclusiveTerminal   INT             NOT NULL    DEFAULT 0,
                            ExpiryDate          DATETIME        NULL,
                         PRIMARY KEY (SyncDate, EntityType));
                        " +
                        @"CREATE TABLE IF NOT EXISTS itemgroupaccumulatedtotal (
                              SyncDate          DATE            NOT NULL,
                              TotalNet          DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Total             DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Qnt               DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscountsNet DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscounts    DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              CostNet           DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Cost              DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              ProfitNet         DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Profit            DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              GroupId           INT             NOT NULL    DEFAULT 0,
                          PRIMARY KEY (SyncDate, GroupId)); " +
                        @"CREATE TABLE IF NOT EXISTS salesmanaccumulatedtotal (
                              SyncDate              DATE            NOT NULL,
                              TotalNet          DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Total             DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Qnt               DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscountsNet DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscounts    DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              CostNet           DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Cost              DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              ProfitNet         DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Profit            DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              SalesmanId        INT             NOT NULL    DEFAULT 0,
                          PRIMARY KEY (SyncDate, SalesmanId)); " +
                        @"CREATE TABLE IF NOT EXISTS itemaccumulatedtotal (
                              SyncDate              DATE            NOT NULL,
                              TotalNet          DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Total             DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Qnt               DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscountsNet DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscounts    DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              CostNet           DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Cost              DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              ProfitNet         DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Profit            DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              ItemKeyId         VARCHAR(50)     NOT NULL    DEFAULT '',
                          PRIMARY KEY (SyncDate, ItemKeyId)); " +
                        @"CREATE TABLE IF NOT EXISTS terminalaccumulatedtotal (
                              SyncDate              DATE            NOT NULL,
                              TotalNet          DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Total             DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Qnt               DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscountsNet DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TotalDiscounts    DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              CostNet           DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Cost              DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              ProfitNet         DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              Profit            DECIMAL(18,6)   NOT NULL    DEFAULT 0,
                              TerminalId        INT             NOT NULL    DEFAULT 0,
                          PRIMARY KEY (SyncDate, TerminalId)); " +
                          @"alter table productionorderdetail 
	                        modify column ItemUnitPrice decimal(18,6),
                            modify column Quantity decimal(18,6);"; 
        }

        /// <summary>
        /// Empty means there are no follow-up statements after the main batch.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
