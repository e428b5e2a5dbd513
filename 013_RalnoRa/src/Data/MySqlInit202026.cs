/*
 * Upgrade step 202026 adds an additionalinfo text column to salesnfce, an IsCloudTable flag to
 * pricetables, ExternalReferences to ItemsGroups, and three ISS columns (code, decimal rate, hold
 * flag) to itemstaxesbrasil. On Brazil installs its command string also inserts one NFSe row into
 * XConfigDocumentsTypes.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202026 : DatabaseInitializerBase
    {
        public MySqlInit202026(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202026) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbText("salesnfce", "additionalinfo", true, ""));			//novo campo
            AddDatabaseColumn(new DbBool("pricetables", "IsCloudTable", false, "0"));
            AddDatabaseColumn(new DbLongText("ItemsGroups", "ExternalReferences", true, ""));	//novo campo
            AddDatabaseColumn(new DbInt("itemstaxesbrasil", "ISSCode", false, "0"));			//novo campo
            AddDatabaseColumn(new DbDecimal("itemstaxesbrasil", "ISSTax", 12, 6, false, "0"));	//novo campo
            AddDatabaseColumn(new DbBool("itemstaxesbrasil", "HoldISS", false, "0"));	        //novo campo
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string commands = "";

            // GlobalIsBrazil gates the insert. When it is false, commands stays empty and the step
            // adds only its columns.
            if (GlobalVars.GlobalIsBrazil)
            {
                // INSERT IGNORE skips a row whose key already exists instead of failing, so a
                // rerun leaves an existing NFS document type as it is. The column list and the
                // value list must keep the same count and order.
                commands = "INSERT IGNORE INTO `XConfigDocumentsTypes` (`EntityType`, `Description`, `CheckingAccountFlow`, `StockFlow`, `KeyId`, `DocumentType`, `CashierFlow`, `InvoiceType`, `PrintSystemType`, `CertificationPT`, `LimitValue`, `NifLimit`, `FullInfoLimit`, `ReplacementDocumentTypeId`, `SyncStamp`, `GlobalDocument`, `KeepPDF`, `Keep`, `Instances`, `ReportLayout`, `IsTaxIncluded`, `SendEmail`, `IsValued`, `StockBehaviour`, `DefaultEntityType`, `VoucherExpirationDays`, `VoucherDeductibleAfter`, `ExtraTableRequired`, `PrintSortByItemgroup`, `HtmlLayout`, `Inactive`, `IsAdvancement`, `MandatoryExtraReference`, `SerialNumbersRequest`, `BatchesRequest`, `MoveSetting`, `ShowCostChanges`, `DocumentOrder`)    VALUES (1, 'NFSe', 1, 2, 'NFS', 0, 1, 'FT', 1, 0, '9999999.000000', '9999999.000000', '0.000000', NULL, '2019-02-01 17:54:09', 0, 0, 0, 3, 'Default', 0, 0, 1, 0, 0, 0, 0, 0, 0, 'Default', 0, 0, 0, 0, 0, 0, 0, 3);";
            }

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
