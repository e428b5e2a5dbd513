/*
 * Keeps each terminal's own working table up to date on every start and resets that terminal's
 * TRANSLATECONFIG entry in Config. The table's name is TmpDocumentsBodys followed by the terminal
 * number, e.g. TmpDocumentsBodys3 for terminal 3. GetExecuteCommands creates the table with its
 * base columns if it is absent. GetColumnCreationDictionary adds the columns that statement lacks
 * and records whether AddDatabaseColumn returned true for DocumentTypeId and SortKey.
 * GetPostExecuteCommands uses those two flags to backfill the new columns and re-applies the types
 * of four columns. The flags are set only by GetColumnCreationDictionary, so it must run before
 * GetPostExecuteCommands for the backfills to happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Globalization;
using System.Data.Sql;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInitRunAlwaysXDOnly : DatabaseInitializerBase
    {
        /// <summary>
        /// Holds AddDatabaseColumn's result for DocumentTypeId; when true, the post-execute step
        /// sets DocumentTypeId = 1 on every row of the table.
        /// </summary>
        bool _executeUpdateTmp = false;
        /// <summary>
        /// Holds the result for SortKey; when true, rows with a null SortKey get their own Id as
        /// SortKey.
        /// </summary>
        bool _executeSortKey = false;
        /// <summary>
        /// Uses DbScriptRunFromVersion.AllVersions, as MySqlInitRunAlways does, rather than a
        /// specific version such as the Version201739 used by MySqlInit201740.
        /// </summary>
        public MySqlInitRunAlwaysXDOnly(MySqlDA db)
          : base(db, DbScriptRunFromVersion.AllVersions)
        {
        }

        /// <summary>
        /// The table name is rebuilt from IniFile.Terminal on each call, so every column here goes
        /// on the current terminal's table.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {            
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "Bar", true, string.Empty));
            _executeUpdateTmp = AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "DocumentTypeId", true, "1"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "IdShop", true, "1"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "ReasonsCancellation", true, string.Empty));
            AddDatabaseColumn(new DbVarchar("TmpDocumentsBodys" + IniFile.Terminal, "Observation", 255, true, string.Empty));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "IsOffer", true, "0"));
            _executeSortKey = AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "SortKey", true, string.Empty));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "HoldingTaxValue" , 18, 6 , true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "TotalHoldingTaxes", 18, 6, true, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "CurrencyId", true, "1"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "CurrencyRate", 18, 6, true, "1"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "PaymentDivisionDiscount", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "ServiceTaxValue", 18, 6, true, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "ServiceTaxUserId", true, "0"));
            AddDatabaseColumn(new DbVarchar("TmpDocumentsBodys" + IniFile.Terminal, "DocumentGuid", 50, true, string.Empty));
            AddDatabaseColumn(new DbVarchar("TmpDocumentsBodys" + IniFile.Terminal, "Guid", 50, true, string.Empty));
            AddDatabaseColumn(new DbVarchar("TmpDocumentsBodys" + IniFile.Terminal, "ParentGuid", 50, true, string.Empty));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "NetPrice", 18, 6, true, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "OriginWarehouse", true, "1"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "DestinationWarehouse", true, "1"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "DiscountPercent1", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "DiscountPercent2", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "DiscountPercent3", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "TotalNetAmount", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "TotalTaxAmount", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "TotalAmount", 18, 6, true, "0"));
            // Like the "''" defaults in MySqlInitRunAlways, the date default is written with its
            // own SQL quotes, while numeric defaults are bare digits such as "0".
            AddDatabaseColumn(new DbDateTime("TmpDocumentsBodys" + IniFile.Terminal, "TaxPointDate", true, "'1900-01-01'"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "HeaderDiscountAmount", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "Commission", 18, 6, true, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "StockFlow", true, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "StockBehavior", true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "LastCostPrice", 18, 6, true, string.Empty));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "AverageCostPrice", 18, 6, true, string.Empty));

            // These five columns pass false as the third argument, where the columns around them
            // pass true.
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "TaxAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "SecondTaxAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbInt("TmpDocumentsBodys" + IniFile.Terminal, "SecondTaxId", false, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "SecondTaxValue", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "VolumeCount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "Measure1", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "Measure2", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("TmpDocumentsBodys" + IniFile.Terminal, "Measure3", 18, 6, true, "0"));
            // The one column here on another table, deliverystatus, whose name is not built from
            // the terminal number.
            AddDatabaseColumn(new DbVarchar("deliverystatus", "HeaderGuid", 255, true, string.Empty));
            return ColumnCreationDictionary;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetExecuteCommands()
        {
            string query = string.Empty;

            // CREATE TABLE IF NOT EXISTS leaves an existing table as it is. An existing table
            // therefore gets later columns only from GetColumnCreationDictionary, and this
            // statement shapes only a newly created table.
            query += @"CREATE TABLE IF NOT EXISTS TmpDocumentsBodys" + Utils.IniFile.Terminal + @" (
                     Id                   int           PRIMARY KEY AUTO_INCREMENT                                            NOT NULL, 
                     Session              int           NOT NULL, 
                     Shift                int           NOT NULL, 
                     SaleZoneAreaObjectId int           NOT NULL,
                     SerieId              int           NOT NULL,  
                     Terminal             int           NOT NULL,  
                     NumDocCX             int           NOT NULL, 
                     Number               int           NOT NULL,  
                     OrderNumber          int           NULL, 
                     SessionDate          DATETIME          NOT NULL, 
                     CreationUserId       int           NOT NULL,  
                     CreationDate         DATETIME          NOT NULL, 
                     CloseUserId          int NOT NULL,  
                     CloseDate            DATETIME          NULL, 
                     SortNumber           int, 
                     SortLevel            int, 
                     EntityKeyId          VARCHAR( 25 )     NOT NULL ,
                     ItemKeyId            VARCHAR( 25 )  ,
                     ItemGroupId          int ,
                     ItemDescription      VARCHAR( 200 )  ,
                     ItemType             int ,
                     Quantity             DECIMAL( 18, 6 ),
                     RetailPrice          DECIMAL( 18, 6 ),
                     TaxId                int ,
                     TaxValue             DECIMAL( 18, 6 ),
                     Discount             VARCHAR(20) ,
                     DiscountValue        DECIMAL( 18, 6 ),
                     TotalIncome          DECIMAL( 18, 6 ),
                     TotalTaxes           DECIMAL( 18, 6 ),
                     TotalDiscounts       DECIMAL( 18, 6 ),
                     Total                DECIMAL( 18, 6 ),
                     PaymentType          int ,
                     Deleted              BIT,
                     DeletedDate          DATETIME ); ";
            return query;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetPostExecuteCommands()
        {
            // Removes TRANSLATECONFIG rows whose SecondaryId is null or empty, then inserts one
            // keyed by this terminal's number. INSERT IGNORE skips the row instead of failing
            // where it would clash with an existing unique key, so running this on every start
            // does not error on such a clash.
            string query= "delete from config where id = 'TRANSLATECONFIG' and ifnull(SecondaryId,'') = '';" +
                          "INSERT IGNORE INTO Config (Id,SecondaryId,Data) VALUES ('TRANSLATECONFIG','<<TERMINAL>>','{\"TerminalId\":<<TERMINAL>>,\"Id\":\"TRANSLATECONFIG\",\"SecondaryId\":\"\",\"OriginalPhrase\":\"<<TABLE>>\",\"FirstPhrase\":\"\",\"SecoundPhrase\":\"\",\"FirstPhraseRequired\":false,\"SecoundPhraseRequired\":false}');";

            // The placeholders are filled by plain text replacement: <<TABLE>> in OriginalPhrase
            // gets the translated text, and both <<TERMINAL>> marks get the terminal number. E.g.
            // terminal 3 gives SecondaryId '3' and "TerminalId":3 in the JSON.
            query = query.Replace("<<TABLE>>", Utils.Localization.Language.Translate(12251));
            query = query.Replace("<<TERMINAL>>", Utils.IniFile.Terminal.ToString());

            // Runs only on a start where the DocumentTypeId flag is true, giving every row, old
            // ones included, type 1.
            if (_executeUpdateTmp)
            {
                query += "update TmpDocumentsBodys" + Utils.IniFile.Terminal.ToString() + " set DocumentTypeId = 1;";
            }

            if(_executeSortKey)
            {
                // Only rows with a null SortKey change, each getting its own Id, so their keys are
                // all distinct and keys already set are kept.
                query += "update TmpDocumentsBodys" + Utils.IniFile.Terminal.ToString() + " set SortKey = Id where SortKey is null;";
            }
            // These MODIFY statements run on every start whenever the column exists, so the
            // columns end up as VARCHAR(200) and DECIMAL(18,6) even if created with other types.
            // The existence checks keep ALTER from failing on an absent column.
            if(Database.ColumnExists("TmpDocumentsBodys" + Utils.IniFile.Terminal,"ItemDescription"))
            {
                query += "ALTER TABLE  TmpDocumentsBodys" + Utils.IniFile.Terminal + " MODIFY COLUMN ItemDescription VARCHAR(200);";
            }
            if (Database.ColumnExists("TmpDocumentsBodys" + Utils.IniFile.Terminal, "DiscountPercent1"))
            {
                query += "ALTER TABLE TmpDocumentsBodys" + Utils.IniFile.Terminal + " MODIFY COLUMN DiscountPercent1 DECIMAL(18,6);";
            }
            if (Database.ColumnExists("TmpDocumentsBodys" + Utils.IniFile.Terminal, "DiscountPercent2"))
            {
                query += "ALTER TABLE TmpDocumentsBodys" + Utils.IniFile.Terminal + " MODIFY COLUMN DiscountPercent2 DECIMAL(18,6);";
            }
            if (Database.ColumnExists("TmpDocumentsBodys" + Utils.IniFile.Terminal, "DiscountPercent3"))
            {
                query += "ALTER TABLE TmpDocumentsBodys" + Utils.IniFile.Terminal + " MODIFY COLUMN DiscountPercent3 DECIMAL(18,6);";
            }
            return query;
        }
    }
}
