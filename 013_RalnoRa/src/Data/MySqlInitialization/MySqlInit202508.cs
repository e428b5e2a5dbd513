/*
 * Moves the schema to the MySqlInit202508 level. It queues six column descriptors, builds an
 * execute string that creates a correction table, widens equipments.Obs and drops two views, and
 * finally runs a tax-description update only for one client country code.
 */
using System.Collections.Generic;

namespace RalnoRa.Data.MySqlInitialization
{
    public class MySqlInit202508 : DatabaseInitializerBase
    {
        public MySqlInit202508(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202508)
        { }
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("businessaccounts", "IsCashierBlocked", false, "0"));
            AddDatabaseColumn(new DbDecimal("itemissue", "RetailPrice", 18, 6, false, "0"));          
            AddDatabaseColumn(new DbInt("xconfigdocumentstypes", "DefaultAccountId", false, "0"));
            // SeriesDiscount and seriesdiscounthistory get the same column, so the two tables keep
            // matching shapes.
            AddDatabaseColumn(new DbBool("SeriesDiscount", "AllowCardReactivationOnDiscoP", false, "0"));
            AddDatabaseColumn(new DbBool("seriesdiscounthistory", "AllowCardReactivationOnDiscoP", false, "0"));
            AddDatabaseColumn(new DbBool("menucomposition", "IsGroupable", false, "0"));
            return ColumnCreationDictionary;
        }
        public override string GetExecuteCommands()
        {
            string cmd = string.Empty;
            // No primary key is declared, so one cashier session can hold several correction rows,
            // one per stored correction.
            if (!Database.TableExists("cashierdeclarationscorrection"))
            {
                cmd += @"
                    CREATE TABLE IF NOT EXISTS `cashierdeclarationscorrection` (
                      `CashierAccountSessionGuid` varchar(50) NOT NULL,
                      `BusinessAccountId` int(11) NOT NULL,
                      `CorrectedUserId` int(11) NOT NULL,
                      `CorrectedDate` DATETIME NOT NULL,
                      `OriginalAmount` decimal(18, 6) NOT NULL,
                      `CorrectedAmount` decimal(18, 6) NOT NULL,
                      `PaymentGroupId` int(11) NOT NULL, -- Numerário: 0, Cartões: 1, Outros: 2
                      `PaymentTypeId` int(11) NOT NULL,
                      `CurrencyId` int(11) NOT NULL,
                      `CorrectionReason` varchar(255) NOT NULL
                    );
                ";
            }
            // MODIFY replaces the whole column definition, so Obs ends up as nullable TEXT with no
            // default. Without the ColumnExists check, the statement would fail where equipments
            // has no Obs column.
            if (Database.ColumnExists("equipments", "Obs"))
            {
                cmd += "ALTER TABLE equipments MODIFY COLUMN Obs TEXT;";
            }
            // These drop the same views as MySqlInit202402, and IF EXISTS keeps a pass from
            // failing when they are already gone.
            cmd += " DROP VIEW IF EXISTS zenvevel_cardstatus;";
            cmd += " DROP VIEW IF EXISTS zenvevel_carddetails ;";
            return cmd;
        }
        public override string GetPostExecuteCommands()
        {
            // The update runs only when SolroMex.ClientCountryCode equals 244; any other code
            // gives an empty post-execute string. It sets a fixed text on every xconfigtaxes row
            // whose ExemptionKeyId is 'M04', so repeated runs leave the same result.
            if (RalnoRa.Utils.SolroMex.ClientCountryCode == 244)
            {
                return $"update xconfigtaxes set DocumentDescription = 'IVA – Regime de Exclusão' Where ExemptionKeyId = 'M04';";
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
