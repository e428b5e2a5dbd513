/*
 * Upgrades a MySQL schema in three steps driven by the base initializer: a list of columns to add
 * to existing tables, a script of CREATE TABLE IF NOT EXISTS statements with one seed insert, and
 * follow-up data statements. GetColumnCreationDictionary registers each column through
 * AddDatabaseColumn and stores the results for three of those columns in private flags.
 * GetPostExecuteCommands reads those flags to decide which update and delete statements to emit.
 * It therefore produces them only when called on the same instance after
 * GetColumnCreationDictionary. GetExecuteCommands uses no instance state and returns one
 * semicolon-separated string of statements.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInitFirstVersion2 : DatabaseInitializerBase
    {
        /// <summary>
        /// Holds what AddDatabaseColumn returned for XConfigTerminals.KeyboardOnly. It stays false
        /// until GetColumnCreationDictionary runs. When true, GetPostExecuteCommands sets
        /// KeyboardOnly to 0 on every terminal row.
        /// </summary>
        bool _executeKeyboardOnly = false;
        /// <summary>
        /// Same pattern for XConfig.BusinessDataGlobal: when true, the post commands write the
        /// default business header template into every XConfig row.
        /// </summary>
        bool _executeBusinessDataGlobal = false;
        /// <summary>
        /// Same pattern for XConfigDocumentsTypes.KeyId: when true, the post commands delete every
        /// row of XConfigDocumentsTypes, not only rows whose KeyId still holds the default.
        /// </summary>
        bool _executeDocumentKeyId = false;

        /// <summary>
        /// Passes the database access object and the Version201735 marker to the base; whatever
        /// that marker controls is handled in DatabaseInitializerBase.
        /// </summary>
        public MySqlInitFirstVersion2 (MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735)
        {

        }

        #region GetColumnCreationDictionary

        /// <summary>
        /// Registers each column through AddDatabaseColumn in source order and returns the
        /// inherited ColumnCreationDictionary. Only the results for KeyboardOnly,
        /// BusinessDataGlobal and KeyId are kept; the rest are discarded. Calling this again
        /// repeats every AddDatabaseColumn call and overwrites the three flags with the new
        /// results.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // These emailconfiguration columns repeat columns in the EmailConfiguration CREATE
            // TABLE below. CREATE TABLE IF NOT EXISTS leaves an existing table untouched, so a
            // column added to a create script reaches older databases only through an entry in
            // this list.
            AddDatabaseColumn(new DbInt("emailconfiguration", "TerminalId", true, ""));
            AddDatabaseColumn(new DbInt("emailconfiguration", "FunctionId", true, ""));
            AddDatabaseColumn(new DbTimeStamp("emailconfiguration", "SyncStamp", true, ""));
            AddDatabaseColumn(new DbText("emailconfiguration", "EmailSubject", true, ""));     // Email subject
            AddDatabaseColumn(new DbText("emailconfiguration", "EmailBody", true, ""));        // Email Body
            AddDatabaseColumn(new DbInt("emailconfiguration", "ClientType", true, ""));

            // Default values are passed as SQL text. Numbers are bare, such as "1" here and
            // "10000" for DisplayTimout. Strings carry their own quotes, such as "'UND'" for
            // ShortName.
            AddDatabaseColumn(new DbInt("XConfig", "Shift", true, "1"));
            AddDatabaseColumn(new DbInt("XConfigPrinters", "NumberCopies", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedMondays", true, "")); // Segunda
            AddDatabaseColumn(new DbBool("XConfig", "ClosedTuesdays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedWednesdays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedThursdays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedFridays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedSaturdays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "ClosedSundays", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "CloseDayCashier", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "CloseDaySendEmail", true, ""));
            AddDatabaseColumn(new DbVarchar("XConfig", "SignatureHashManualPT", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfig", "ManualInvoiceCounter", 255, false, "0"));
            // This BarcodeType goes on the Items table; ItemsBarcodes in the create script
            // declares its own separate BarcodeType column.
            AddDatabaseColumn(new DbInt("Items", "BarcodeType", true, ""));
            AddDatabaseColumn(new DbDateTime("XConfig", "LastSessionClose", true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigTerminals", "BoardType", 255, true, ""));
            // BoardZones.Employees appears only in this list, not in the BoardZones create
            // statement.
            AddDatabaseColumn(new DbVarchar("BoardZones", "Employees", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("Users", "ImagePath", 512, true, ""));
            AddDatabaseColumn(new DbDateTime("Users", "LastLogin", true, ""));
            AddDatabaseColumn(new DbInt("Users", "Logins", true, ""));
            // The result of this call, not the column itself, drives the KeyboardOnly reset in
            // GetPostExecuteCommands. The column is one character wide, so the numeric 0 written
            // later is stored as the text '0'.
            _executeKeyboardOnly = AddDatabaseColumn(new DbVarchar("XConfigTerminals", "KeyboardOnly", 1, true, ""));
            AddDatabaseColumn(new DbInt("Users", "ChangePassword", true, ""));
            // IsLoged appears only here; the X64Conections create statement declares just Id,
            // IDX64 and IDSalesMan.
            AddDatabaseColumn(new DbInt("X64Conections", "IsLoged", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "AutoCloseSession", false, ""));
            AddDatabaseColumn(new DbDateTime("XConfig", "AutoCloseTime", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "FamiXAlphaSort", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "CustomerFields", true, "1"));
            AddDatabaseColumn(new DbVarchar("XConfigTerminals", "InitialDisplayMessage", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigTerminals", "FinalDisplayMessage", 255, true, ""));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "DisplayTimout", true, "10000"));
            // The result is kept in _executeBusinessDataGlobal. The column is 1000 characters
            // wide, so the template written by GetPostExecuteCommands, translated label included,
            // must fit within that width.
            _executeBusinessDataGlobal = AddDatabaseColumn(new DbVarchar("XConfig", "BusinessDataGlobal", 1000, true, ""));
            // Twenty boolean columns, XPrinter1 to XPrinter20, plus two printer id columns; Users
            // receives the identical set of 22 columns below.
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter1", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter2", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter3", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter4", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter5", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter6", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter7", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter8", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter9", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter10", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter11", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter12", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter13", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter14", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter15", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter16", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter17", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter18", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter19", true, ""));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "XPrinter20", true, ""));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "SContaPrinterId", true, ""));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "FContaPrinterId", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter1", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter2", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter3", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter4", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter5", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter6", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter7", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter8", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter9", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter10", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter11", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter12", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter13", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter14", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter15", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter16", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter17", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter18", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter19", true, ""));
            AddDatabaseColumn(new DbBool("Users", "XPrinter20", true, ""));
            AddDatabaseColumn(new DbInt("Users", "SContaPrinterId", true, ""));
            AddDatabaseColumn(new DbInt("Users", "FContaPrinterId", true, ""));
            // The default 'UND' carries its SQL quotes and is exactly 3 characters, the declared
            // width of ShortName.
            AddDatabaseColumn(new DbVarchar("XConfigItemsUnits", "ShortName", 3, false, "'UND'"));
            // KeyId uses the same three-character pattern. Its result is kept so the post commands
            // can empty XConfigDocumentsTypes.
            _executeDocumentKeyId = AddDatabaseColumn(new DbVarchar("XConfigDocumentsTypes", "KeyId", 3, false, "'XXX'"));

            // Returns the inherited dictionary after all the calls above; what it holds depends on
            // what AddDatabaseColumn records there.
            return ColumnCreationDictionary;
        }

        #endregion

        #region GetExecuteCommands

        /// <summary>
        /// Builds one string of DDL, ending each statement with a semicolon, so the caller receives
        /// a single multi-statement script. Every CREATE TABLE uses IF NOT EXISTS, so on a database
        /// that already has a table the statement leaves its columns as they are. New columns for
        /// existing tables belong in GetColumnCreationDictionary.
        /// </summary>
        public override string GetExecuteCommands()
        {
            // Starts empty and grows by one statement per += below; nothing is trimmed or
            // validated before it is returned.
            string createTablesCmd = string.Empty;

            // Column fragments are joined by + with no separator added, so each must carry its own
            // trailing comma except the last. For example, "Deleted BIT , " + "DeletedDate
            // DATETIME , " yields valid SQL, while dropping the comma would merge two definitions.
            // DocBodysCanceled and DocBodysManual declare these same columns in the same order.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocumentsBodysSub " +
              "(" +
              "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL," +
              "Session              int           NOT NULL," +
              "Shift                int           NOT NULL, " +
              "Terminal             int           NOT NULL, " +
              "NumDocCX             int           NOT NULL," +
              "SaleZoneAreaObjectId int           NOT NULL," +
              "SerieId              int           NOT NULL, " +
              "Number               int           NOT NULL, " +
              "OrderNumber          int           NULL," +
              "SessionDate          DATETIME          NOT NULL," +
              "CreationUserId       int           NOT NULL, " +
              "CreationDate         DATETIME          NOT NULL," +
              "CloseUserId          int NOT NULL, " +
              "CloseDate            DATETIME          NULL," +
              "SortNumber           int," +
              "SortLevel            int," +
              "EntityKeyId          VARCHAR( 25 )     NOT NULL ," +
              "ItemKeyId            VARCHAR( 25 ) " +
                                                      ", " +
              "ItemGroupId          int NOT NULL," +
              "ItemDescription      VARCHAR( 200 ) " +
                                                      ", " +
              "ItemType             int ," +
              "Quantity             DECIMAL( 18, 6 )," +
              "RetailPrice          DECIMAL( 18, 6 )," +
              "TaxId                int NOT NULL," +
              "TaxValue             DECIMAL( 18, 6 )," +
              "Discount             VARCHAR(20) ," +
              "DiscountValue        DECIMAL( 18, 6 )," +
              "TotalIncome          DECIMAL( 18, 6 )," +
              "TotalTaxes           DECIMAL( 18, 6 )," +
              "TotalDiscounts       DECIMAL( 18, 6 )," +
              "Total                DECIMAL( 18, 6 )," +
              "PaymentType          int NOT NULL," +
              "Deleted              BIT , " +
              "DeletedDate          DATETIME , " +
              "Bar                  int NULL " +
               "); ";

            // DocHeadersCanceled and DocHeadersManual share this column list. The unique
            // constraint rejects a second row with the same SerieId, Number and DocumentTypeId;
            // for example, serie 1, number 42, type 3 can be stored once. DiscountValue is
            // DECIMAL(6,3), so it holds at most 999.999, narrower than the DECIMAL(18,6) totals.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocumentsHeadersSub " +
             "(" +
              "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL," +
             "Terminal             int           NOT NULL, " +
             "NumDocCx             int           NOT NULL," +
             "Session              int           NOT NULL," +
             "Shift                int           NOT NULL," +
             "SaleZoneAreaObjectId int           NOT NULL," +
             "SerieId              int           NOT NULL," +
             "Number               int           NOT NULL, " +
             "SignatureHashPT      VARCHAR( 255)     NULL, " +
             "SignatureVersionPT   int           NULL, " +
             "SignatureStampPT     VARCHAR ( 4 )     NULL, " +
             "TotalCustomers       int           NULL," +
             "OsDate               DATETIME          NOT NULL," +
             "CreationDate         DATETIME          NOT NULL," +
             "CreationUserId       int           NOT NULL," +
             "CloseUserId          int NOT NULL," +
             "CloseDate            DATETIME," +
             "EntityKeyId          VARCHAR( 25 )     NOT NULL " +
                                                             " , " +
             "EntityDescription    VARCHAR( 100 )" +
                                                   ", " +
             "EntityAddress        VARCHAR( 200 )" +
                                                   ", " +
             "EntityPostalCode     VARCHAR( 20 )" +
                                                  ", " +
             "EntityCity           VARCHAR( 50 )" +
                                                  ", " +
             "EntityState          VARCHAR( 50 )" +
                                                  ", " +
             "EntityVat            VARCHAR( 30 )" +
                                                  ", " +
             "CurrencyId           int           NOT NULL," +
             "CurrencyRate         DECIMAL( 18, 6 )  NOT NULL, " +
             "Discount             VARCHAR(20) NULL ," +
             "DiscountValue        DECIMAL( 6, 3 )," +
             "RoundValue           DECIMAL( 18, 6 )," +
             "TotalIncome          DECIMAL( 18, 6 )," +
             "TotalTaxes           DECIMAL( 18, 6 )," +
             "TotalDiscounts       DECIMAL( 18, 6 )," +
             "Total                DECIMAL( 18, 6 )," +
             "PaymentType          int           NOT NULL," +
             "DocumentCopy         BIT," +
             "Deleted              BIT , " +
             "SubTotalReference    VARCHAR(4000) NULL, " +
             "DocReference         VARChar(255) NULL,"+
             "DocumentTypeId       INT NOT NULL,"+
             "CONSTRAINT UK_DocumentsHeaders UNIQUE (SerieId, Number, DocumentTypeId ) " +
             " " +
              "); ";



            // Id is a fixed 36-character key with no AUTO_INCREMENT, so every insert must supply
            // it. TerminalId, FunctionId, SyncStamp, EmailSubject, EmailBody and ClientType also
            // appear in GetColumnCreationDictionary, for databases where the table already
            // existed.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS EmailConfiguration ( " +
                      "Id                Char(36) PRIMARY KEY NOT NULL, " +
                      "ConfigID          int, " +
                      "TerminalId        int, " +
                      "FunctionId        int, " +
                      "SmtpServer        VarChar(100), " +
                       "SmtpPort          int, " +
                       "SenderEmail       VarChar(100), " +
                       "SmtpUser          VarChar(100), " +
                       "SmtpPassword      VarChar(100), " +
                       "ReceiverEmail1    VarChar(100), " +
                       "ReceiverEmail2    VarChar(100), " +
                       "ReceiverEmail3    VarChar(100), " +
                       "ReceiverEmail4    VarChar(100), " +
                       "Obs1              VarChar(1000), " +
                       "Obs2              VarChar(1000), " +
                       "SyncStamp         timestamp, " +
                            "EmailSubject      text, " + // Email subject
                            "EmailBody         text, " + // Email Body
                            "ClientType         int "+
                      "); ";

            // Reuses the constraint name UK_DocumentsHeaders from DocumentsHeadersSub. MySQL
            // scopes index names to their own table, so both tables can carry it.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocHeadersCanceled " +
                "(" +
                 "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                     "NOT NULL," +
                "Terminal             int           NOT NULL, " +
                "NumDocCx             int           NOT NULL," +
                "Session              int           NOT NULL," +
                "Shift                int           NOT NULL," +
                "SaleZoneAreaObjectId int           NOT NULL," +
                "SerieId              int           NOT NULL," +
                "Number               int           NOT NULL, " +
                "SignatureHashPT      VARCHAR( 255)     NULL, " +
                "SignatureVersionPT   int           NULL, " +
                "SignatureStampPT     VARCHAR ( 4 )     NULL, " +
                "TotalCustomers       int           NULL," +
                "OsDate               DATETIME          NOT NULL," +
                "CreationDate         DATETIME          NOT NULL," +
                "CreationUserId       int           NOT NULL," +
                "CloseUserId          int NOT NULL," +
                "CloseDate            DATETIME," +
                "EntityKeyId          VARCHAR( 25 )     NOT NULL " +
                                                                " , " +
                "EntityDescription    VARCHAR( 100 )" +
                                                      ", " +
                "EntityAddress        VARCHAR( 200 )" +
                                                      ", " +
                "EntityPostalCode     VARCHAR( 20 )" +
                                                     ", " +
                "EntityCity           VARCHAR( 50 )" +
                                                     ", " +
                "EntityState          VARCHAR( 50 )" +
                                                     ", " +
                "EntityVat            VARCHAR( 30 )" +
                                                     ", " +
                "CurrencyId           int           NOT NULL," +
                "CurrencyRate         DECIMAL( 18, 6 )  NOT NULL, " +
                "Discount             VARCHAR(20) NULL ," +
                "DiscountValue        DECIMAL( 6, 3 )," +
                "RoundValue           DECIMAL( 18, 6 )," +
                "TotalIncome          DECIMAL( 18, 6 )," +
                "TotalTaxes           DECIMAL( 18, 6 )," +
                "TotalDiscounts       DECIMAL( 18, 6 )," +
                "Total                DECIMAL( 18, 6 )," +
                "PaymentType          int           NOT NULL," +
                "DocumentCopy         BIT," +
                "Deleted              BIT , " +
                "SubTotalReference    VARCHAR(4000) NULL, " +
                "DocReference         VARChar(255) NULL," +
                "DocumentTypeId       INT NOT NULL," +
                "CONSTRAINT UK_DocumentsHeaders UNIQUE (SerieId, Number, DocumentTypeId ) " +
                "" +
                 "); ";

            // Same columns as DocumentsBodysSub. NOT NULL columns such as CloseUserId,
            // ItemGroupId, TaxId and PaymentType have no DEFAULT clause, while CloseDate,
            // OrderNumber and Bar accept NULL.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocBodysCanceled " +
              "(" +
              "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL," +
              "Session              int           NOT NULL," +
              "Shift                int           NOT NULL, " +
              "Terminal             int           NOT NULL, " +
              "NumDocCX             int           NOT NULL," +
              "SaleZoneAreaObjectId int           NOT NULL," +
              "SerieId              int           NOT NULL, " +
              "Number               int           NOT NULL, " +
              "OrderNumber          int           NULL," +
              "SessionDate          DATETIME          NOT NULL," +
              "CreationUserId       int           NOT NULL, " +
              "CreationDate         DATETIME          NOT NULL," +
              "CloseUserId          int           NOT NULL, " +
              "CloseDate            DATETIME          NULL," +
              "SortNumber           int," +
              "SortLevel            int," +
              "EntityKeyId          VARCHAR( 25 )     NOT NULL ," +
              "ItemKeyId            VARCHAR( 25 ) " +
                                                      ", " +
              "ItemGroupId          int NOT NULL," +
              "ItemDescription      VARCHAR( 200 ) " +
                                                      ", " +
              "ItemType             int ," +
              "Quantity             DECIMAL( 18, 6 )," +
              "RetailPrice          DECIMAL( 18, 6 )," +
              "TaxId                int NOT NULL," +
              "TaxValue             DECIMAL( 18, 6 )," +
              "Discount             VARCHAR(20) ," +
              "DiscountValue        DECIMAL( 18, 6 )," +
              "TotalIncome          DECIMAL( 18, 6 )," +
              "TotalTaxes           DECIMAL( 18, 6 )," +
              "TotalDiscounts       DECIMAL( 18, 6 )," +
              "Total                DECIMAL( 18, 6 )," +
              "PaymentType          int NOT NULL," +
              "Deleted              BIT , " +
              "DeletedDate          DATETIME , " +
              "Bar                  int NULL " +
               "); ";

            // A third copy of the body column list, for manual documents; its only difference from
            // the other two is whitespace in the SQL text.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocBodysManual " +
              "(" +
              "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL," +
              "Session              int           NOT NULL," +
              "Shift                int           NOT NULL, " +
              "Terminal             int           NOT NULL, " +
              "NumDocCX             int           NOT NULL," +
              "SaleZoneAreaObjectId int           NOT NULL," +
              "SerieId              int           NOT NULL, " +
              "Number               int           NOT NULL, " +
              "OrderNumber          int           NULL," +
              "SessionDate          DATETIME          NOT NULL," +
              "CreationUserId       int           NOT NULL, " +
              "CreationDate         DATETIME          NOT NULL," +
              "CloseUserId          int NOT NULL, " +
              "CloseDate            DATETIME          NULL," +
              "SortNumber           int," +
              "SortLevel            int," +
              "EntityKeyId          VARCHAR( 25 )     NOT NULL ," +
              "ItemKeyId            VARCHAR( 25 ) " +
                                                      ", " +
              "ItemGroupId          int NOT NULL ," +
              "ItemDescription      VARCHAR( 200 ) " +
                                                      ", " +
              "ItemType             int ," +
              "Quantity             DECIMAL( 18, 6 )," +
              "RetailPrice          DECIMAL( 18, 6 )," +
              "TaxId                int NOT NULL," +
              "TaxValue             DECIMAL( 18, 6 )," +
              "Discount             VARCHAR(20) ," +
              "DiscountValue        DECIMAL( 18, 6 )," +
              "TotalIncome          DECIMAL( 18, 6 )," +
              "TotalTaxes           DECIMAL( 18, 6 )," +
              "TotalDiscounts       DECIMAL( 18, 6 )," +
              "Total                DECIMAL( 18, 6 )," +
              "PaymentType          int NOT NULL," +
              "Deleted              BIT , " +
              "DeletedDate          DATETIME ," +
              "Bar                  int NULL " +
               "); ";

            // Manual header copy. Its unique constraint has its own name,
            // UK_DocumentsHeadersManual, and the same SerieId, Number, DocumentTypeId rule.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS DocHeadersManual " +
              "(" +
              "Id                   int           PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL," +
              "Terminal             int           NOT NULL, " +
              "NumDocCx             int           NOT NULL," +
              "Session              int           NOT NULL," +
              "Shift                int           NOT NULL," +
              "SaleZoneAreaObjectId int           NOT NULL," +
              "SerieId              int           NOT NULL," +
              "Number               int           NOT NULL, " +
              "SignatureHashPT      VARCHAR( 255)     NULL, " +
              "SignatureVersionPT   int           NULL, " +
              "SignatureStampPT     VARCHAR ( 4 )     NULL, " +
              "TotalCustomers       int           NULL," +
              "OsDate               DATETIME          NOT NULL," +
              "CreationDate         DATETIME          NOT NULL," +
              "CreationUserId       int           NOT NULL," +
              "CloseUserId          int           NOT NULL," +
              "CloseDate            DATETIME," +
              "EntityKeyId          VARCHAR( 25 )     NOT NULL " +
                                                             " , " +
              "EntityDescription    VARCHAR( 100 )" +
                                                   ", " +
              "EntityAddress        VARCHAR( 200 )" +
                                                   ", " +
              "EntityPostalCode     VARCHAR( 20 )" +
                                                  ", " +
              "EntityCity           VARCHAR( 50 )" +
                                                  ", " +
              "EntityState          VARCHAR( 50 )" +
                                                  ", " +
              "EntityVat            VARCHAR( 30 )" +
                                                  ", " +
              "CurrencyId           int           NOT NULL," +
              "CurrencyRate         DECIMAL( 18, 6 )  NOT NULL, " +
              "Discount             VARCHAR(20) NULL ," +
              "DiscountValue        DECIMAL( 6, 3 )," +
              "RoundValue           DECIMAL( 18, 6 )," +
              "TotalIncome          DECIMAL( 18, 6 )," +
              "TotalTaxes           DECIMAL( 18, 6 )," +
              "TotalDiscounts       DECIMAL( 18, 6 )," +
              "Total                DECIMAL( 18, 6 )," +
              "PaymentType          int           NOT NULL," +
              "DocumentCopy         BIT," +
              "Deleted              BIT , " +
              "SubTotalReference    VARCHAR(4000) NULL, " +
              "DocReference         VARChar(255) NULL," +
              "DocumentTypeId       INT NOT NULL," +
              "CONSTRAINT UK_DocumentsHeadersManual UNIQUE (SerieId, Number, DocumentTypeId ) " +
              "" +
               "); ";



            // The unique pair (ItemKeyId, Barcode) lets one barcode belong to several items but
            // stops the same barcode from being listed twice for one item. Quantity and
            // RetailPrice use DECIMAL(12,6), which leaves six digits before the point, so values
            // reach at most 999999.999999.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS ItemsBarcodes " +
                "( id int PRIMARY KEY  AUTO_INCREMENT, " +
                "ItemKeyId varchar(25) not null, " +
                "Barcode varchar(20) NOT NULL, " +
                "BarcodeType int, " +
                "Description VARCHAR(20), "+
                "Quantity decimal (12,6), " +
                "RetailPrice decimal (12,6), "+
                 "CONSTRAINT UK_ItemsBarcodes UNIQUE (ItemKeyId, Barcode) " +
             "); ";


            // Every column besides Id accepts NULL, and Employees is added to this table only
            // through GetColumnCreationDictionary.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS BoardZones " +
             "( Id int PRIMARY KEY AUTO_INCREMENT, " +
                "Terminal        int , " +
                "Description     VARCHAR(200), " +
                "InitialValue       int , " +
                "FinalValue      int , " +
                "ItemPrice       int  " +
            "); ";


            // Both id columns are NOT NULL with no default; IsLoged is not part of this statement.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS X64Conections " +
              "( Id int PRIMARY KEY AUTO_INCREMENT , " +
                 "IDX64 int NOT NULL , " +
                 "IDSalesMan int NOT NULL " +
               ");";


            // Id has no AUTO_INCREMENT, so rows must be inserted with an explicit Id.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS XConfigTables " +
             "( Id int PRIMARY KEY, " +
                "Description     VARCHAR(200) " +
            "); ";

            // Each of the five flag columns is NOT NULL DEFAULT 1, so an insert that names only Id
            // gets 1 in all five.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS XConfigPrinterBr " +
              "(  " +
              "Id                    int PRIMARY KEY NOT NULL, " +
              "InformCpfBeforeInvoice   int NOT NULL DEFAULT 1, " +
              "IncludeTaxWaiter         int NOT NULL DEFAULT 1, " +
              "TaxWaiterType             int NOT NULL DEFAULT 1, " +
              "PaperCutAutomatically    int NOT NULL DEFAULT 1, " +
              "ReductionZonClosingDay   int NOT NULL DEFAULT 1 " +
               "); ";

            // INSERT IGNORE turns a duplicate-key error on Id 1 into a no-op, so running the
            // script again keeps an existing row's settings. The seed stores 0 in
            // ReductionZonClosingDay, overriding that column's default of 1; the other four values
            // match their defaults.
            createTablesCmd += "INSERT IGNORE INTO XConfigPrinterBr (Id, InformCpfBeforeInvoice, IncludeTaxWaiter, TaxWaiterType, PaperCutAutomatically, ReductionZonClosingDay) VALUES (1, 1, 1, 1, 1, 0);";


            // Type is one character wide. CustomerKeyId, CustomerName and DocNumber are NOT NULL,
            // while SerieId, the two dates, Total and CurrencyId accept NULL.
            createTablesCmd += "CREATE TABLE IF NOT EXISTS CheckingAccountCustomers " +
              "(" +
              "Id                 int          PRIMARY KEY AUTO_INCREMENT " +
                                                                  "NOT NULL ," +
              "CustomerKeyId      VARCHAR (25)     NOT NULL ," +
              "CustomerName       VARCHAR( 100 )    NOT NULL ," +
              "RegisterDate       DATE," +
              "ExpirationDate     DATE," +
              "SerieId            int, " +
              "DocNumber          int  NOT NULL ," +
              "InternalNumber     INT," +
              "Description        VARCHAR( 255 )   ," +
              "Total               DECIMAL (18, 6)  ," +
              "Type               VARCHAR( 1 )," +
              "CurrencyId         INT "+
               "); ";

            // Returns the whole script; nothing in it depends on the flags, so it can be called
            // before or after GetColumnCreationDictionary.
            return createTablesCmd;
        }

        #endregion

        #region GetPostExecuteCommands

        /// <summary>
        /// Emits data fixes only for the three columns whose AddDatabaseColumn results were true
        /// during GetColumnCreationDictionary. If none were true, or that method has not run on
        /// this instance, the result is an empty string. Statements are appended in a fixed order:
        /// the KeyboardOnly reset, then the business header, then the document types delete.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            string dataCommands = string.Empty;
            if (_executeKeyboardOnly)
            {
                // There is no WHERE clause, so every terminal row gets 0, including rows that
                // already had a value.
                dataCommands += "update XConfigTerminals set KeyboardOnly = 0;";
            }

            if (_executeBusinessDataGlobal)
            {
                // The translated label is placed inside a single-quoted SQL literal below, so it
                // is escaped before use.
                string vatLabel = RalnoRa.Utils.Localization.Language.Translate(2513);
                // A null label skips escaping; string.Format then renders the null argument as
                // empty text, so the last template line becomes ": [$LIC_VAT]".
                if (vatLabel != null)
                {
                    // Doubles each backslash to match MySQL's escape handling, and doubles each
                    // single quote so the label cannot end the literal early. A label containing
                    // one quote ends up with two, and one backslash ends up with two.
                    vatLabel = vatLabel.Replace("\\", "\\\\").Replace("'", "''");
                }

                // {0} is the only format placeholder. The <<...>> and [$...] tokens contain no
                // braces and pass through string.Format unchanged, so any literal brace added to
                // this template must be written as {{ or }}. The \n escapes put real newline
                // characters into the stored text. There is no WHERE clause, so every XConfig row
                // receives the same template.
                dataCommands += string.Format("update XConfig set BusinessDataGlobal = '<<FONTSIZE=14>>\n" +
                    "<<ALIGN=MIDDLE>>\n" +
                    "[$LIC_COMPANYNAME]\n" +
                    "\n" +
                    "<<IF=[$PRINTERTYPE]|EQ|G>>\n" +
                    "<<FONTSIZE=8>>\n" +
                    "<<FONTNAME=Courier New>>\n" +
                    "<<FONTBOLD=TRUE>>\n" +
                    "<<ELSE>>\n" +
                    "<<ESCAPE=ESC ! D>>\n" +
                    "<<ENDIF>>\n" +
                    "[$LIC_FISCALNAME]\n" +
                    "[$LIC_ADDRESS]\n" +
                    "[$LIC_POSTALCODE] [$LIC_CITY]\n" +
                    "{0}: [$LIC_VAT]';", vatLabel);
            }

            if (_executeDocumentKeyId)
            {
                // Deletes all rows of XConfigDocumentsTypes, not only those still holding the
                // 'XXX' default. The format string has no placeholders, so string.Format returns
                // it as written.
                dataCommands += string.Format("delete from XConfigDocumentsTypes;");
            }

            // Returns the concatenated statements, each ending in a semicolon, or an empty string
            // when no flag was set.
            return dataCommands;
        }

        #endregion
    }
}
