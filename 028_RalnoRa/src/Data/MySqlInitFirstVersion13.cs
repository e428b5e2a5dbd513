/*
 * Builds one step of the MySQL schema setup as data and SQL text. GetColumnCreationDictionary
 * registers column definitions through the base class helpers and returns the base's
 * ColumnCreationDictionary. GetExecuteCommands returns CREATE TABLE IF NOT EXISTS statements for
 * licence and temporary tax-code tables. GetPostExecuteCommands returns a one-time migration of a
 * barcode setting from the config table into its own column. Each method returns a string rather
 * than executing it, and every table-creating statement is guarded so it can be produced again
 * against a database that already has the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Data
{
    public class MySqlInitFirstVersion13 : DatabaseInitializerBase
    {

        /// <summary>
        /// The MySqlDA is handed to the base, and the later ColumnExists check reaches it through
        /// Database; DbScriptRunFromVersion.Version201735 is passed on unchanged.
        /// </summary>
        public MySqlInitFirstVersion13(MySqlDA db) : base( db, DbScriptRunFromVersion.Version201735 )
        {
        }

        /// <summary>
        /// Every call goes through the base helpers and then returns the base-owned
        /// ColumnCreationDictionary object itself, not a copy made here.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("EquipmentModels", "BrandKeyId", 10, true, ""));

            AddDatabaseColumn(new DbVarchar("Users", "X64Password", 255, true, "NULL"));

            AddDatabaseColumn(new DbBool("entitylayouts", "internal", false, "0"));

            AddDatabaseColumn(new DbBool("Users", "FixedUser", true, "0"));

            AddDatabaseColumn(new DbVarchar("Entities", "WebPassword", 255, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("Entities", "RelatedEntityKeyId", 25, true, "NULL"));

            AddDatabaseColumn(new DbVarchar("customerscontacts", "PictureId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("customerscontacts", "ThumbId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("customerscontacts", "Latitude", 20, true, ""));
            AddDatabaseColumn(new DbVarchar("customerscontacts", "Longitude", 20, true, ""));

            AddDatabaseColumn(new DbVarchar("xconfigdocumentsseries", "Ral", 512, true, ""));

            // Default texts carry their own SQL quoting where a string literal is wanted
            // ('Default'), while numbers and NULL are written bare.
            AddDatabaseColumn(new DbVarchar("xconfigdocumentstypes", "HtmlLayout", 45, true, "'Default'"));
			
            AddDatabaseColumn(new DbVarchar("BusinessAccounts", "Password", 255, true, ""));

            AddDatabaseColumn(new DbInt("Items", "VisibleOnFamiX", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "VisibleOnAutoPLU", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "VisibleOnDelivery", false, "0"));
            AddDatabaseColumn(new DbBool("Items", "VisibleOnFamiN", false, "1"));
            AddDatabaseColumn(new DbInt("Items", "VisibleOnMobile", false, "0"));
            AddDatabaseColumn(new DbBool("ItemsGroups", "VisibleOnMobile", false, "1"));

            AddDatabaseColumn(new DbVarchar("BusinessAccounts", "UserPermissions", 510, true, "NULL"));

            AddDatabaseColumn(new DbVarchar("BusinessAccountLedger", "CreatedBy", 55, true, "NULL"));

            AddDatabaseColumn(new DbInt("BusinessAccounts", "AccountOwner", true, ""));

            AddDatabaseColumn(new DbVarchar("XConfigDocumentsPrinters", "Driver", 255, true, ""));

            AddDatabaseColumn(new DbVarchar("XConfigDocumentsPrinters", "Port", 255, true, ""));

            AddDatabaseColumn(new DbInt("XConfigDocumentsPrinters", "DriverId", true, ""));

            AddDatabaseColumn(new DbVarchar("xconfigpaymenttypes", "ImageName", 255, true, ""));

            // The two header tables are kept in step: each column added to documentsheaders
            // through the headers variant is added to suspendeddocumentsheaders with the same
            // arguments through the plain helper.
            AddDatabaseColumnToHeaders(new DbBool("documentsheaders", "FullyConverted", false, "0"));
            AddDatabaseColumnToHeaders(new DbBool("documentsheaders", "Closed", false, "0"));

            AddDatabaseColumn(new DbBool("suspendeddocumentsheaders", "FullyConverted", false, "0"));
            AddDatabaseColumn(new DbBool("suspendeddocumentsheaders", "Closed", false, "0"));

            AddDatabaseColumn( new DbDecimal( "itemcostchanges", "PreviousCostPrice", 18, 6, true, "" ) );
            AddDatabaseColumn( new DbDecimal( "itemcostchanges", "CurrentCostPrice", 18, 6, true, "" ) );

            AddDatabaseColumn( new DbInt( "itemtempprices", "NewTax", true, "" ) );

            return ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            String result = String.Empty;

            // The fragments are joined with no separator, so each one must end in ";" or it would
            // run into the next CREATE.
            result += @"CREATE TABLE if not exists `licencerepository` (
                          `licencenumber` varchar(45) NOT NULL,
                          `data` longtext NOT NULL,
                          PRIMARY KEY (`licencenumber`)
                        );";

            result += @"CREATE TABLE if not exists `licenceusage` (
                          `terminal` int(11) NOT NULL,
                          `licencenumber` varchar(45) NOT NULL,
                          PRIMARY KEY (`terminal`)
                           ) ;";

            // The composite key allows one row per item for each task guid; the same item may
            // appear under different AppTaskGuid values.
            result += @"
                        create table if not exists ItemTempTaxCodes
                        (
                            AppTaskGuid varchar(50) not null,
                            ItemKeyId varchar(25) not null,
                            IsTaxIncluded bool not null,
                            NewTaxCode int not null,
                            primary key pk_itemtemptaxcodes (apptaskguid, itemkeyid)
                        );";
            return result;
        }

        public override String GetPostExecuteCommands()
        {
            string result = String.Empty;

            // The check runs while the text is being built, so once UseItemPrice exists an empty
            // string comes back. This also matters because the DELETE removes the config rows the
            // UPDATE reads; a second run would fall back to the RetailPrice rule for every
            // barcode.
            if ( !Database.ColumnExists( "itemsbarcodes", "UseItemPrice" ) )
            {
                // Example: with no matching config row and RetailPrice 0, the result is 1; with
                // RetailPrice 5, it is 0; with a config row whose data is 'true', it is 1; any
                // other data gives 0. The LEFT JOIN keeps barcodes that have no config row.
                result += @"ALTER TABLE ItemsBarcodes Add Column UseItemPrice BOOLEAN NOT NULL DEFAULT 0;
                                        UPDATE itemsbarcodes
                                                LEFT JOIN
                                            config ON itemsbarcodes.Barcode = config.Id
                                                AND secondaryid = 'UseItemPrice' 
                                        SET 
                                            itemsbarcodes.UseItemPrice = CASE
                                                WHEN
                                                    Config.data IS NULL
                                                THEN
                                                    CASE
                                                        WHEN itemsbarcodes.RetailPrice = 0 THEN 1
                                                        ELSE 0
                                                    END
                                                WHEN config.data = 'true' THEN 1
                                                ELSE 0
                                            END;
                                        Delete from Config where secondaryid = 'UseItemPrice';";
            }

            // Empty when the column already exists, so callers may get nothing to run.
            return result;
        }

    }
}
