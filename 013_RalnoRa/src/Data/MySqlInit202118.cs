using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 202118: creates tefhistory, the card terminal (TEF) transactions of a
    /// document, in the layout update script 411 later rebuilds (NSUCTF becomes NSUTEF, the coupon
    /// texts go).
    /// </summary>
    public class MySqlInit202118 : DatabaseInitializerBase
    {
        public MySqlInit202118(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202118) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return @"CREATE TABLE IF NOT EXISTS tefhistory (
                    DocumentGuid    VARCHAR(50) NOT NULL,
                    NSUCTF          VARCHAR(25) NOT NULL,
                    `Data`          LONGTEXT NOT NULL,
                    Cupom           TEXT,
                    Cupom2Via       TEXT,
                    TransactionDate DATETIME NOT NULL,
                    PRIMARY KEY (DocumentGuid, NSUCTF)
                );";
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
