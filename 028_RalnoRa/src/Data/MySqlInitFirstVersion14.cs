/*
 * Registers a later batch of MySQL schema changes in the same three-part shape as
 * MySqlInitFirstVersion13. The column registrations cover payments, direct debit, receipts,
 * interventions, terminals, users and user tasks. GetExecuteCommands returns concatenated CREATE
 * TABLE IF NOT EXISTS statements for scale tickets, task planning, dashboards and configuration
 * tables. GetPostExecuteCommands returns two unconditional column redefinitions. As before, the
 * methods only return SQL text or fill the base dictionary; executing the SQL happens elsewhere.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInitFirstVersion14 : DatabaseInitializerBase
    {

        /// <summary>
        /// Uses the same DbScriptRunFromVersion value as MySqlInitFirstVersion13.
        /// </summary>
        public MySqlInitFirstVersion14(MySqlDA db) : base( db, DbScriptRunFromVersion.Version201735 )
        {
        }

        /// <summary>
        /// Returns the base-owned ColumnCreationDictionary after adding to it; entries registered
        /// by other initializers on the same instance are not cleared here.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("items", "AlternativeTaxId", false, "0"));
            AddDatabaseColumn(new DbBool("boardzones", "UseAlternativeTax", false, "0"));

            AddDatabaseColumn(new DbBool("entityLayouts", "inactive", false, "0"));

            AddDatabaseColumn( new DbBool( "entityLayouts", "multipleJobPrinting", false, "0" ) );

            AddDatabaseColumn( new DbVarchar( "BoardZones", "Terminals", 255, true, "" ) );

            AddDatabaseColumn(new DbBool("xconfigpaymenttypes", "IssueDirectDebit", false, "0"));
            AddDatabaseColumn(new DbInt("BankAccounts", "LocalInstrumentCode", false, "0"));

            AddDatabaseColumn(new DbVarchar("customerdirectdebit", "ExtraReference", 35, true, ""));

            // Unlike most neighbours, this column is registered with false for the
            // nullable-looking flag, and its default is the quoted empty SQL literal '' rather
            // than the bare empty string.
            AddDatabaseColumn( new DbVarchar( "businessaccounts", "CreditorSchemeId", 35, false, "''" ) );

            AddDatabaseColumn(new DbBool("CustomerCovenantAgreements","IssueDirectDebit",false,"0"));
            // Length 35 matches the EndToEndId, MandateId and ExtraReference columns of
            // customerdirectdebit.
            AddDatabaseColumn(new DbVarchar("CustomerCovenantAgreements", "DebitDirectAccount", 35, true, ""));

            AddDatabaseColumn(new DbVarchar("bankreceipt", "DirectDebitId", 35, true, ""));

            AddDatabaseColumn(new DbVarchar("ReceiptsHeaders", "Guid", 50, true, ""));

            AddDatabaseColumn(new DbVarchar("ReceiptsBodys", "Guid", 50, true, ""));
            AddDatabaseColumn(new DbVarchar("ReceiptsBodys", "DocumentGuid", 50, true, ""));

            AddDatabaseColumn(new DbVarchar("ReceiptsPaymentDetails", "Guid", 50, true, ""));
            AddDatabaseColumn(new DbVarchar("ReceiptsPaymentDetails", "DocumentGuid", 50, true, ""));

            AddDatabaseColumn(new DbVarchar("ReceiptsTaxDetails", "Guid", 50, true, ""));
            AddDatabaseColumn(new DbVarchar("ReceiptsTaxDetails", "BodyGuid", 50, true, ""));

            // Each documentsheaders column added through the headers variant is paired with the
            // same column on suspendeddocumentsheaders; ReceiptsHeaders gets ClientVat and
            // CheckSum with the same sizes below.
            AddDatabaseColumnToHeaders(new DbVarchar("documentsheaders", "ClientVat", 30, true, ""));
            AddDatabaseColumn(new DbVarchar("suspendeddocumentsheaders", "ClientVat", 30, true, ""));

            AddDatabaseColumnToHeaders(new DbVarchar("documentsheaders", "CheckSum", 256, true, ""));
            AddDatabaseColumn(new DbVarchar("suspendeddocumentsheaders", "CheckSum", 256, true, ""));

            AddDatabaseColumn(new DbVarchar("ReceiptsHeaders", "ClientVat", 30, true, ""));
            AddDatabaseColumn(new DbVarchar("ReceiptsHeaders", "CheckSum", 256, true, ""));

            // The width of 25 matches the ItemKeyId and EntityKeyId key columns used elsewhere in
            // these scripts.
            AddDatabaseColumn(new DbVarchar("Intervention", "DiscountTimeItemId", 25, true, ""));
            AddDatabaseColumn(new DbVarchar("Intervention", "CommuteTimeItemId", 25, true, ""));

            AddDatabaseColumn(new DbInt("Intervention", "EntityContractId", false, "0"));
            AddDatabaseColumn(new DbInt("ServiceOrder", "EntityContractId", false, "0"));

            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "Inactive", false, "0"));
            AddDatabaseColumn(new DbVarchar("Items", "ExtraTableType", 255, true, ""));

            AddDatabaseColumn(new DbVarchar("Appointment", "InterventionGuid", 50, true, ""));
            AddDatabaseColumn(new DbBool("Intervention", "ToScheduler", false, "0"));

            AddDatabaseColumn(new DbBool("XConfigDocumentsSeries", "Offline", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "OfflineSerieId", true, "0"));
            AddDatabaseColumn(new DbInt("Items", "PLU", false, "0"));

            AddDatabaseColumn(new DbBool("ServiceOrderStates", "ClosePendingQuotes", true, "0"));

            AddDatabaseColumn(new DbBool("xconfigpaymenttypes", "Inactive", false, "0"));

            AddDatabaseColumn(new DbInt("Users", "Profile", false, "0"));
            AddDatabaseColumn(new DbBool("Users", "Inactive", false, "0"));

            // The default here is "1", not the "0" most other integer columns use.
            AddDatabaseColumn(new DbInt("ReceiptsHeaders", "Shift", true, "1"));

            AddDatabaseColumn(new DbVarchar("Entities", "BusinessName", 100, true, "NULL"));
            AddDatabaseColumn(new DbDate("Entities", "CreationDate", true, "NULL"));

            AddDatabaseColumn( new DbInt( "bankremittance", "SequenceType", true, "NULL" ) );
            AddDatabaseColumn( new DbInt( "bankremittance", "LocalInstrumentCode", true, "NULL" ) );

            AddDatabaseColumn(new DbInt("items", "ProductionPrinter", false, "0"));

            AddDatabaseColumn(new DbBool("customercovenantagreements", "Inactive", false, "0"));

            AddDatabaseColumn( new DbVarchar( "bankreceipthistory", "Observations", 500, true, "NULL" ) );

            AddDatabaseColumn( new DbInt( "seriesdiscount", "serietype", false, "0" ) );
            AddDatabaseColumn( new DbInt( "seriesdiscounthistory", "serietype", false, "0" ) );

			AddDatabaseColumn( new DbBool( "seriesdiscount", "closeondayclose", false, "0" ) );
            AddDatabaseColumn( new DbBool( "seriesdiscounthistory", "closeondayclose", false, "0" ) );

            AddDatabaseColumn( new DbVarchar( "customercovenantagreements", "ExtraReference", 50, true, "NULL" ) );

            // The UserTask table created in GetExecuteCommands does not list CreateUser,
            // CreateDate, ChangeUser, SyncStamp, HasFiles or EstimatedDays, so these registrations
            // are what supply them.
            AddDatabaseColumn(new DbInt("UserTask", "CreateUser", false, "0"));
            // The date default is written as a quoted SQL literal, whereas the timestamp defaults
            // below use the bare expressions current_timestamp and now().
            AddDatabaseColumn(new DbDateTime("UserTask", "CreateDate", false, "'1900-01-01'"));
            AddDatabaseColumn(new DbInt("UserTask", "ChangeUser", false, "0"));
            AddDatabaseColumn(new DbTimeStamp("UserTask", "SyncStamp", false, "current_timestamp"));

            AddDatabaseColumn(new DbBool("UserTask", "HasFiles", false, "0"));

            AddDatabaseColumn(new DbInt("UserTask", "EstimatedDays", false, "0"));

            AddDatabaseColumn( new DbTimeStamp( "Promo", "SyncStamp", true, "now()" ) );

            return ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            String result = String.Empty;

            // The id column has no AUTO_INCREMENT, so inserting code must supply it. The twenty
            // printer flags and two printer ids all default to 0, so a row inserted with only id
            // is valid.
            result += @"
                        create table if not exists xconfigsalezonesareaobjectsconfig
                        (
                            id int not null,
                            XPrinter1 boolean not null default 0 ,
                            XPrinter2 boolean not null default 0 ,
                            XPrinter3 boolean not null default 0 ,
                            XPrinter4 boolean not null default 0 ,
                            XPrinter5 boolean not null default 0 ,
                            XPrinter6 boolean not null default 0 ,
                            XPrinter7 boolean not null default 0 ,
                            XPrinter8 boolean not null default 0 ,
                            XPrinter9 boolean not null default 0 ,
                            XPrinter10 boolean not null default 0 ,
                            XPrinter11 boolean not null default 0 ,
                            XPrinter12 boolean not null default 0 ,
                            XPrinter13 boolean not null default 0 ,
                            XPrinter14 boolean not null default 0 ,
                            XPrinter15 boolean not null default 0 ,
                            XPrinter16 boolean not null default 0 ,
                            XPrinter17 boolean not null default 0 ,
                            XPrinter18 boolean not null default 0 ,
                            XPrinter19 boolean not null default 0 ,
                            XPrinter20 boolean not null default 0 ,
                            SContaPrinterId int not null default 0,
                            FContaPrinterId int not null default 0,
                            primary key (id) 
                        );";

            // EndToEndId is the only required column and the key. ExtraReference is declared here
            // and also registered in GetColumnCreationDictionary with the same length of 35.
            result += @"
                        CREATE TABLE IF NOT EXISTS customerdirectdebit
                        (
                            EndToEndId VARCHAR(35) NOT NULL,
                            Description VARCHAR(255),
                            MandateId VARCHAR(35),
                            ExtraReference VARCHAR(35),
                            DateOfSignature DateTime,
                            EntityKeyId VARCHAR(25),
                            BusinessAccountId INT(11),
                            EntityBankAccountId INT(11),
                            Status INT(11),
                            FRSTStatus bool,
                            PRIMARY KEY (EndToEndId)
                        );";

            // Guid is the key. The Identifier index on (Type, Section, Number) is not unique, so
            // duplicate ticket numbers are not rejected by the schema.
            result += @" CREATE TABLE IF NOT EXISTS ScaleTicketHeader
                                      (
                                        Guid                  VARCHAR(50)     NOT NULL,
                                        Type                  VARCHAR(2)      NOT NULL,
                                        Section               INT             NOT NULL,
                                        Number                INT             NOT NULL,
                                        Salesman              INT             NOT NULL,
                                        Processed             BOOLEAN         NOT NULL    DEFAULT 0,
                                        PRIMARY KEY (Guid),
                                        Index Identifier (Type, Section, Number)
                                      );";

            // HeaderGuid matches ScaleTicketHeader.Guid in width, but the link is by value only;
            // no FOREIGN KEY is declared.
            result += @" CREATE TABLE IF NOT EXISTS ScaleTicketDetail
                                      (
                                        Guid                  VARCHAR(50)        NOT NULL,
                                        HeaderGuid            VARCHAR(50)        NOT NULL,
                                        PLU                   INT                NOT NULL,
                                        Price                 DECIMAL(18, 6)     NOT NULL,
                                        Weight                DECIMAL(18, 6)     NOT NULL,          
                                        PRIMARY KEY (Guid)
                                      );";

            // The key is declared inline with AUTO_INCREMENT, and every other column may be NULL.
            result += @" CREATE TABLE IF NOT EXISTS InterventionHoursLog
                            (
                              Id            INTEGER        PRIMARY KEY AUTO_INCREMENT,
                              InterventionGuid      varchar(50)     DEFAULT NULL,
                              OpeningTime           datetime        DEFAULT NULL,
                              ClosureTime           datetime        DEFAULT NULL
                            );";

            // Description is declared as VARCHAR(700) here, but GetPostExecuteCommands redefines
            // it as longtext every time it runs.
            result += @" CREATE TABLE IF NOT EXISTS UserTask
                                      (
                                        Id                    INT               AUTO_INCREMENT,
                                        TaskResourceId        INT,
                                        Subject               VARCHAR(150),
                                        Description           VARCHAR(700),
                                        StartTime             DATETIME,
                                        EndTime               DATETIME,
                                        AllDay                BOOLEAN            NOT NULL DEFAULT 0,
                                        Label                 INT,
                                        Location              VARCHAR(150),
                                        PercentComplete       INT                NOT NULL DEFAULT 0,
                                        RecurrenceInfo        VARCHAR(1000),
                                        ReminderInfo          VARCHAR(1000),
                                        EventType             INT                NOT NULL DEFAULT 0,
                                        AssignTo              INT                NOT NULL DEFAULT 0,
                                        FollowUp              INT                NOT NULL DEFAULT 0,
                                        Priority              INT                NOT NULL DEFAULT 0,
                                        PRIMARY KEY (Id)
                                      );";

            result += @" CREATE TABLE IF NOT EXISTS UserTaskResources
                                      (
                                        Id                    INT                AUTO_INCREMENT,
                                        ParentId              INT,
                                        Description           VARCHAR(255),
                                        DaysPlanned           INT,
                                        PRIMARY KEY (Id)
                                      );";

            result += @" CREATE TABLE IF NOT EXISTS UserTaskDependencies
                                      (
                                        Id                    INT        AUTO_INCREMENT,
                                        Parent                INT,
                                        Dependent             INT,
                                        Type                  INT        NOT NULL DEFAULT 0,
                                        PRIMARY KEY (Id)
                                       );";

            // The composite key allows one permission row per user and task resource pair;
            // Permission defaults to 0.
            result += @"CREATE TABLE IF NOT EXISTS usertaskpermission
                                    (
                                        UserId INT NOT NULL,
                                        TaskResourceId INT NOT NULL,
                                        Permission INT NOT NULL DEFAULT 0,
                                        PRIMARY KEY (UserId, TaskResourceId)
                                    );";

            // The key is documentguid, so each document has at most one row; every column is NOT
            // NULL with no default, so inserts must supply all of them.
            result += @"
                        create table if not exists salesnfce
                        (
                            documentguid varchar(36) not null,
                            accesskey varchar(44) not null,
                            receiptnumber varchar(15) not null,
                            qrcode text not null,
                            deliverydate datetime not null,
                            cancelationdate datetime not null,
                            status int not null,
                            primary key (documentguid)
                        );
                    ";

            // Id is written without NOT NULL, but MySQL makes primary-key columns NOT NULL. The
            // pair (Id, ObjectType) lets the same Id occur once per object type.
            result += @"
                        create table if not exists ExtraConfigData
                        (
                            Id varchar(100),
                            ObjectType varchar(100),
                            Data LONGTEXT,
                            PRIMARY KEY(Id,ObjectType)
                        );";

            // PermissionType's default is the quoted '0', which MySQL converts to the integer 0
            // for an int column.
            result += @"
                        CREATE TABLE if not exists `dynamicdashboard` (
                          Guid          varchar(50) NOT NULL,
                          Name          varchar(25) DEFAULT NULL,
                          Description   varchar(256) DEFAULT NULL,
                          DashboardConfig longtext,
                          UserId        int(11) DEFAULT NULL,
                          AddToRibbon        BOOLEAN NOT NULL DEFAULT 0,
                          PermissionType int(11) DEFAULT '0',
                          PRIMARY KEY (Guid)
                        ); ";

            return result;
        }

        /// <summary>
        /// Both statements are added without any existence check, so they are part of the returned
        /// text on every call. In MySQL, MODIFY COLUMN replaces the whole column definition, so NOT
        /// NULL, defaults or comments not restated here are not kept.
        /// </summary>
        public override String GetPostExecuteCommands()
        {
            string result = String.Empty;

            result += "Alter Table config modify column Id varchar(100);";
            // This widens the VARCHAR(700) declared in the CREATE TABLE, and also applies to a
            // UserTask table that already existed.
            result += "Alter Table UserTask modify column Description longText;";

            return result;
        }
    }
}
