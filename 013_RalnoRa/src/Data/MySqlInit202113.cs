/*
 * Upgrade step 202113 registers no columns and returns one command string that creates two tables.
 * ItemBatchStock holds an available quantity and entry and exit dates, keyed by batch Guid and
 * warehouse. ItemBatchStockOrders records each document detail's quantity, stock behaviour and
 * flow against a batch and warehouse. The post-execute command is empty.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for 202113: creates stock per batch and warehouse, and the movements it sums.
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

            // The primary key (Guid, WarehouseId) allows one stock row per batch in each
            // warehouse. The three dates may be null, and AvailableQuantity defaults to 0.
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

            // This table has no primary key, so several rows for the same document, detail and
            // batch can exist. The two indexes serve lookups by DocumentGuid and by BatchGuid, and
            // an unset TaxPointDate reads as 1900-01-01.
            commands += @"CREATE TABLE IF NOT EXISTS ItemBatchStockOrders
                        (
                            DocumentGuid        VARCHAR(50)     NOT NULL,
                            DetailGuid          VARCHAR(50)     NOT NULL,
                            BatchGuid           VARCHAR(50)     NOT NULL,
                            WarehouseId         INT             NOT NULL,
                            Quantity            DECIMAL(18, 6)  NOT NULL    DEFAULT 0,
                            StockBehaviour      INT             NOT NULL    DEFAULT 0,
                            StockFlow           INT             NOT NULL,
                            TaxPointDate        DATETIME        NOT NULL    DEFAULT '1900-01-01',
                            INDEX idx_documentGuid (DocumentGuid),
                            INDEX idx_batchGuid (BatchGuid)
                        );";

            return commands;
        }

        public override String GetPostExecuteCommands()
        {
            return String.Empty;
        }
    }
}
