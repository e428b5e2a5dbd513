using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for 202113: creates stock per batch and warehouse.
    /// </summary>
    public class MySqlInit202113 : DatabaseInitializerBase
    {
        public MySqlInit202113(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202113) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            String commands = String.Empty;

            commands += @"CREATE TABLE IF NOT EXISTS ItemBatchStock
                        (
                            Guid                Varchar(50)     NOT NULL,
                            WarehouseId         INT             NOT NULL,
                            AvailableQuantity   DECIMAL(18, 6)  NOT NULL    DEFAULT 0,
                            FirstEntryDate      DATETIME,
                            LastEntryDate       DATETIME,
                            LastExitDate        DATETIME,
                            PRIMARY KEY (Guid, WarehouseId)
                        );";

            return commands;
        }

        public override String GetPostExecuteCommands()
        {
            return String.Empty;
        }
    }
}
