/*
 * Defines three MySQL schema steps, each a DatabaseInitializerBase subclass bound by its
 * constructor to one DbScriptRunFromVersion value (201749, 201750, 201751). Each step answers
 * three overrides: GetColumnCreationDictionary registers columns on existing tables through
 * AddDatabaseColumn and returns the base's ColumnCreationDictionary, GetExecuteCommands returns
 * CREATE TABLE IF NOT EXISTS statements joined into one string, and GetPostExecuteCommands returns
 * an empty string in all three. The steps share keys: itemsbarcodes gains a VARCHAR(100)
 * ItemAttributeCode in 201750, and itemattributeprices in 201751 keys prices by a VARCHAR(25)
 * ItemKeyId and a VARCHAR(100) ItemAttributeCode.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Step for version 201749: adds cashier and ledger columns and creates the cashier session
    /// table.
    /// </summary>
    public class MySqlInit201749 : DatabaseInitializerBase
    {
        public MySqlInit201749(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201749)
        { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {

            // The 18 and 6 here match the DECIMAL(18, 6) used for Balance in CashierAccountSession
            // below.
            this.AddDatabaseColumn(new DbDecimal("BusinessAccounts", "WorkingCapital", 18, 6, false, "0"));
            // CashierControl holds a CashierControl value (0 to 3), not a flag.
            this.AddDatabaseColumn(new DbInt("BusinessAccounts", "CashierControl", false, "0"));

            // Both ledger columns are built with true where the BusinessAccounts columns above
            // pass false, each with default "0".
            this.AddDatabaseColumn(new DbInt("BusinessAccountLedger", "PaymentTypeId", true, "0"));
            this.AddDatabaseColumn(new DbInt("BusinessAccountLedger", "MovementType", true, "0"));

            return this.ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            string mysqlRunCommands = string.Empty;

            // IF NOT EXISTS lets this statement run against a database that already has the table
            // without failing. EndDate defaults to NULL, while StartDate, SalesmanId,
            // IsSessionOwner and Balance are NOT NULL and must be supplied on insert.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS CashierAccountSession
                        (
                            Id                  INT             PRIMARY KEY AUTO_INCREMENT NOT NULL,
                            StartDate           DateTime        NOT NULL,
                            EndDate             DateTime        DEFAULT NULL,
                            SalesmanId          INT             NOT NULL,
                            CashierAccountId    INT,
                            IsSessionOwner      BOOLEAN         NOT NULL,
                            OpenSalesmanId      INT,
                            CloseSalesmanId     INT,
                            Balance             DECIMAL(18, 6) NOT NULL
                        );";

            return mysqlRunCommands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Step for version 201750: adds the attribute code column to itemsbarcodes and creates four
    /// attribute tables.
    /// </summary>
    public class MySqlInit201750 : DatabaseInitializerBase
    {
        public MySqlInit201750(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201750)
        { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {

            // This column's width of 100 matches ItemAttributeCode in itemattributeprices, created
            // by the 201751 step.
            this.AddDatabaseColumn(new DbVarchar("itemsbarcodes", "ItemAttributeCode", 100, false, "''"));

            return this.ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            string mysqlRunCommands = string.Empty;

            // Each statement ends with a semicolon so the concatenated string keeps the four
            // CREATE TABLE statements separate.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS ItemAttribute
                        (
                            Id              INTEGER         NOT NULL PRIMARY KEY,
                            Name            VARCHAR(255)    NOT NULL
                        );";
            // The primary key is the pair (Id, ItemAttribute_Id), so the same value Id may occur
            // under different attributes, for example Id 1 under attribute 1 and again under
            // attribute 2.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS ItemAttributeValue
                        (
                            Id                  INTEGER         NOT NULL,
                            ItemAttribute_Id    INTEGER         NOT NULL,
                            Value               VARCHAR(255)    NOT NULL,
                            AttributeOrder      INTEGER         NOT NULL DEFAULT 0,
                            Tag                 VARCHAR(255),
                           PRIMARY KEY (Id, ItemAttribute_Id)
                        ); ";
            // With the three-column key an item can map to several values of one attribute, but
            // each item, attribute and value combination only once.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS ItemAttributeMapping
                        (
                            ItemKeyId           VARCHAR(25)     NOT NULL,
                            AttributeId         INTEGER         NOT NULL,
                            AttributeValueId    INTEGER         NOT NULL,
                            ValueOrder          INTEGER         NOT NULL DEFAULT 0,
                            StockControl        BOOLEAN         NOT NULL DEFAULT 0,
                            PRIMARY KEY (ItemKeyId, AttributeId, AttributeValueId)
                        ); ";
            // Same shape as ItemAttributeMapping without StockControl, with DetailGuid leading the
            // key plus a separate index on DetailGuid alone.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS DetailItemAttributeMapping
                        (
                            DetailGuid          VARCHAR(50)     NOT NULL,
                            ItemKeyId           VARCHAR(25)     NOT NULL,
                            AttributeId         INTEGER         NOT NULL,
                            AttributeValueId    INTEGER         NOT NULL,
                            ValueOrder          INTEGER         NOT NULL DEFAULT 0,
                            PRIMARY KEY (DetailGuid, ItemKeyId, AttributeId, AttributeValueId),
                            INDEX `DetailGuidX` (`DetailGuid` ASC)
                        ); ";

            return mysqlRunCommands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Step for version 201751: adds no columns and creates the per-attribute price table.
    /// </summary>
    public class MySqlInit201751 : DatabaseInitializerBase
    {
        public MySqlInit201751(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201751)
        { }

        /// <summary>
        /// No AddDatabaseColumn calls here, so the dictionary is returned without anything added by
        /// this step.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return this.ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            string mysqlRunCommands = string.Empty;

            // One row per item and attribute code pair, holding five net price tiers, five
            // tax-included tiers and a purchase price pair, all DECIMAL(18, 6) defaulting to 0.
            mysqlRunCommands += @"CREATE TABLE IF NOT EXISTS itemattributeprices
                        (
                            ItemKeyId VARCHAR(25) NOT NULL,
                            ItemAttributeCode VARCHAR(100) NOT NULL,
                            NetPrice1 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            NetPrice2 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            NetPrice3 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            NetPrice4 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            NetPrice5 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            TaxIncludedPrice1 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            TaxIncludedPrice2 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            TaxIncludedPrice3 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            TaxIncludedPrice4 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            TaxIncludedPrice5 DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            PurchaseNetPrice DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            PurchaseTaxIncludedPrice DECIMAL(18, 6) NOT NULL DEFAULT 0,
                            PRIMARY KEY(ItemKeyId, ItemAttributeCode)
                        ); ";

            return mysqlRunCommands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
