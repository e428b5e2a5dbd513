/*
 * Adds columns, tables, a data backfill and a unique constraint to a MySQL schema, working through
 * a DatabaseInitializerBase subclass that supplies three overridable steps.
 * GetColumnCreationDictionary registers column definitions with the base class and keeps the
 * per-table flags returned for the CheckingAccountFlow header column. GetExecuteCommands builds
 * table-creation SQL. GetPostExecuteCommands uses those flags to build UPDATE statements, so it
 * depends on GetColumnCreationDictionary having run first on the same instance.
 */
using RalnoRa.Data;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInitFirstVersion9 : DatabaseInitializerBase
    {
        /// <summary>
        /// Holds the result of registering CheckingAccountFlow, read by index 0 to 3 as
        /// DocumentsHeaders, DocumentsHeadersSub, DocHeadersCanceled and DocHeadersManual; it stays
        /// null until GetColumnCreationDictionary runs, and any array shorter than four elements
        /// makes GetPostExecuteCommands throw.
        /// </summary>
        private bool[] _executeHeaders;

        /// <summary>
        /// Passes the MySQL data access object and a version marker to the base class; the
        /// constructor sets no state of its own.
        /// </summary>
        public MySqlInitFirstVersion9(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        /// <summary>
        /// Each call registers one column with the base class, and the method returns the base
        /// class's accumulated ColumnCreationDictionary. The last argument is a literal SQL
        /// default, so text defaults carry their own quotes ("''", "'XXX'") while numeric defaults
        /// and now() do not.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "StockBehaviour", false, "0"));
            AddDatabaseColumn(new DbBool("PromoObject", "AfterQuantity", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "MinimumStockWarning", true, "0"));
            AddDatabaseColumn(new DbInt("Items", "NegativeStockPermission", true, "0"));
            AddDatabaseColumn(new DbBool("xconfigwarehouses", "AllowWarningMinStock", false, "0"));

            AddDatabaseColumn(new DbBool("xconfigwarehouses", "AllowNegativeStock", false, "0"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultWarehouseId", true, "0"));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "ExtraDocReference", 255, true, ""));
            AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "CashierFlow", false, "0"));
            // Only this column's result is kept, because GetPostExecuteCommands backfills
            // CheckingAccountFlow and no other header column; the results of the other header
            // registrations are discarded.
            _executeHeaders = AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "CheckingAccountFlow", false, "0"));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "InvoiceType", 3, false, "''"));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "DocumentKeyId", 3, false, "'XXX'"));
            // Body columns go through a separate registration helper from the header columns, and
            // its return value is not used.
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "StockFlow", false, "0"));
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "StockBehavior", false, "0"));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "LastCostPrice", 18, 6, true, ""));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "AverageCostPrice", 18, 6, true, ""));
            AddDatabaseColumn(new DbVarchar("documentextrafieldreference", "BaseTypeName", 255, true, ""));
            AddDatabaseColumn(new DbInt("LoadUnloadPlace", "WarehouseId", false, "0"));
            AddDatabaseColumn(new DbVarchar("Items", "WarningMessage", 255, true, ""));
            AddDatabaseColumn(new DbDecimal("ItemsBarcodes", "NetPrice", 18, 6, false, "0"));
            AddDatabaseColumn(new DbBool("entitytypes", "UseConfig", false, "0"));
            AddDatabaseColumn(new DbVarchar("entitytypes", "Prefix", 5, true, ""));
            AddDatabaseColumn(new DbInt("entitytypes", "StartingNumber", true, ""));
            AddDatabaseColumn(new DbInt("entitytypes", "Padding", true, ""));
            AddDatabaseColumn(new DbBool("xconfigwarehouses", "ShowNegativeStockWarning", false, "0"));
            AddDatabaseColumn(new DbInt("itemsupplier", "UnitOfMeasure", false, "0"));
            AddDatabaseColumn(new DbDecimal("itemscomplements", "quantity", 18, 6, false, "0"));
            AddDatabaseColumn(new DbTimeStamp("itemstock", "SyncStamp", true, "now()"));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            // All statements are appended into one string, each ending in a semicolon, so the
            // caller receives a single multi-statement batch.
            string executeCommands = string.Empty;

            // IF NOT EXISTS makes each CREATE TABLE a no-op when the table is already present, so
            // running this batch again does not fail.
            executeCommands += @"
                        CREATE TABLE IF NOT EXISTS ItemStock
                        (
                            ItemKeyId VARCHAR(25),
                            WarehouseId INT,
                            AvailableQuantity DECIMAL(18,6) NOT NULL,
                            CustomerOrderQuantity DECIMAL(18,6) NOT NULL,
                            CustomerConsignmentQuantity DECIMAL(18,6) NOT NULL,
                            SupplierOrderQuantity DECIMAL(18,6) NOT NULL,
                            SupplierConsignmentQuantity DECIMAL(18,6) NOT NULL,
                            LastEntrance DATETIME NOT NULL,
                            LastExit DATETIME NOT NULL,
                            LastCostPrice DECIMAL(18,6) NOT NULL,
                            MinimumQuantity DECIMAL(18,6) NOT NULL,
                            RestockQuantity DECIMAL(18,6) NOT NULL,
                            WarehouseLocation VARCHAR(250) NOT NULL,
                            PRIMARY KEY ItemStock_PK (ItemKeyId, WarehouseId)
                        );";

            executeCommands += "CREATE TABLE IF NOT EXISTS ExtraTableReportConfig ( ExtraTableGuid VARCHAR(50) NOT NULL, DynamicReportGuid VARCHAR(50) NOT NULL, TypeName VARCHAR(50),  ConfigData LONGTEXT,  PRIMARY KEY (ExtraTableGuid, DynamicReportGuid));";
            executeCommands += "CREATE TABLE IF NOT EXISTS DynamicReportReference ( DynamicReportGuid VARCHAR(50) NOT NULL, ReferenceGuid VARCHAR(50) NOT NULL, ReportType INT NOT NULL DEFAULT 0, PRIMARY KEY (DynamicReportGuid, ReferenceGuid));";


            executeCommands += @"
                CREATE TABLE IF NOT EXISTS EntitiesTypes
                (
                    EntityKeyId VARCHAR(25),
                    EntityTypeId INT
                );";

            // This table already declares UnitOfMeasure, the same column that
            // GetColumnCreationDictionary also registers for itemsupplier.
            executeCommands += "CREATE TABLE IF NOT EXISTS itemsupplier ( ItemId VARCHAR(25) NOT NULL, SupplierId VARCHAR(25) NOT NULL, SupplierItemId VARCHAR(25) NOT NULL, NetPrice DECIMAL(18,6) DEFAULT 0, RetailPrice DECIMAL(18,6) DEFAULT 0, CostPriceDate DATETIME NOT NULL DEFAULT '1900-01-01', CurrencyKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX', CurrencyRate DECIMAL(18,6) DEFAULT 0, Discount1 DECIMAL(18,6) DEFAULT 0, Discount2 DECIMAL(18,6) DEFAULT 0, Discount3 DECIMAL(18,6) DEFAULT 0, MinOrder DECIMAL(18,6) DEFAULT 0, LastDocSeries INT NOT NULL DEFAULT 0, LastDocType VARCHAR(3) NOT NULL DEFAULT 'XXX', LastDocNumber INT NOT NULL DEFAULT 0, LastQuantity DECIMAL(18,6) DEFAULT 0, LastNetAmount DECIMAL(18,6) DEFAULT 0, UnitOfMeasure INT NOT NULL DEFAULT 0, PRIMARY KEY (ItemId, SupplierId, SupplierItemId));";

            return executeCommands;
        }

        public override string GetPostExecuteCommands()
        {
            string updateString = string.Empty;
                                    
            // The {0} placeholder takes a header table name. The UPDATE copies CheckingAccountFlow
            // from each row's document type, matched by DocumentTypeId against
            // xconfigdocumentstypes.Id. The template has no other braces, so string.Format leaves
            // the SQL unchanged.
            string updateCheckingAccountFlow =
                    @"UPDATE {0}
                        INNER JOIN xconfigdocumentstypes ON 
                            {0}.DocumentTypeId = xconfigdocumentstypes.Id
                        SET
                            {0}.CheckingAccountFlow = xconfigdocumentstypes.CheckingAccountFlow;";                           

            // Each header table gets the UPDATE only when its flag is set; for example, flags
            // {true, false, false, true} produce two UPDATEs, one for DocumentsHeaders and one for
            // DocHeadersManual, in that order.
            if (_executeHeaders[0])
            {
                updateString += string.Format(updateCheckingAccountFlow, "DocumentsHeaders");
            }
            
            if (_executeHeaders[1])
            {
                updateString += string.Format(updateCheckingAccountFlow, "DocumentsHeadersSub");
            }

            if (_executeHeaders[2])
            {
                updateString += string.Format(updateCheckingAccountFlow, "DocHeadersCanceled");
            }

            if (_executeHeaders[3])
            {
                updateString += string.Format(updateCheckingAccountFlow, "DocHeadersManual");
            }

            // The constraint is added only while no index of that name exists, so a repeated run
            // does not try to create it twice.
            if (!Database.IndexExists("ReceiptsHeaders", "UK_ReceiptsHeaders"))
            {
                updateString += "alter table ReceiptsHeaders add constraint UK_ReceiptsHeaders unique (documenttypeid, serieid, number);";
            }

            // Returns an empty string when no flag is set and the index already exists.
            return updateString;
        }
    }
}
