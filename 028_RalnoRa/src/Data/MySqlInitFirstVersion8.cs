/*
 * Adds columns and creates two tables, then moves the rows of a customers table into Entities. The
 * first two methods return work for the base initializer, as in MySqlInitFirstVersion7.
 * GetPostExecuteCommands instead runs its SQL directly through Database and returns an empty
 * string. The move runs only while a Customers table exists and ends by renaming it to
 * backup_customers. Later runs therefore skip the move and the Customers column additions here and
 * in MySqlInitFirstVersion7.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInitFirstVersion8: DatabaseInitializerBase
    {
        public MySqlInitFirstVersion8(MySqlDA db): base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary ()
        {
            // SalesZoneId and AccountancyCode are named in the INSERT ... SELECT in
            // GetPostExecuteCommands. That copy fails unless these columns were added to Customers
            // first.
            if (this.Database.TableExists("Customers")) {
                AddDatabaseColumn(new DbInt("Customers", "SalesZoneId", true, "0"));
                AddDatabaseColumn(new DbVarchar("Customers","AccountancyCode", 20, true, ""));
            }

            AddDatabaseColumn(new DbInt("Resources", "ManagerVersion", false, "1"));

            AddDatabaseColumn(new DbBool("XConfig", "PrintFreePass", true, "0"));

            AddDatabaseColumn(new DbInt("XConfigDocumentsSeries", "CertificationNumber", false, "0"));

            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "EntityCountry", 2, true, ""));

            AddDatabaseColumn(new DbInt("DeliveryItem", "ProductionOrder", true, "0"));

            AddDatabaseColumn(new DbInt("CustomersContacts", "EntityType", true, "0"));

            AddDatabaseColumn(new DbBool("EmailConfiguration", "UseSSL", true, "1"));

            AddDatabaseColumn(new DbInt("Items", "StockType", true, "0"));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands ()
        {
            string query = String.Empty;

            query += @"CREATE TABLE IF NOT EXISTS SalesZone (
                                                        Id              INTEGER         NOT NULL PRIMARY KEY,
                                                        Name            VARCHAR(50)     NOT NULL,
                                                        Description     VARCHAR(255)    NOT NULL,
                                                        CONSTRAINT UK_SalesZone UNIQUE (Id) 
                                                    );";
            // The key (DocGuid, DetailGuid) allows one extra-field reference per document line.
            // VARCHAR(36) fits the usual 36-character GUID text.
            query += @"
                        CREATE TABLE IF NOT EXISTS documentextrafieldreference
                        (
                            DocGuid VARCHAR(36),
                            DetailGuid VARCHAR(36),
                            ExtraTableName VARCHAR(255),
                            ExtraFieldRegistryId INT,
                            PRIMARY KEY (DocGuid, DetailGuid)
                        );";
            return query;
        }

        public override string GetPostExecuteCommands ()
        {
            if (this.Database.TableExists("Customers")) {
                // All three statements go to the server in one ExecuteCommand. The INSERT reads
                // from customers, so it must come before the rename. Entities is not created in
                // this class and must already have every listed column.
                try {
                    this.Database.ExecuteCommand(@"
                            insert into Entities (
                                Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, 
                                BankIdentifierCode, BankIBAN, BankCardNumber, Phone1, Phone2, MobilePhone1, 
                                MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail, 
                                Obs, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, 
                                DefaultRetailPrice, DefaultPaymentType, PicturePath, Latitude, Longitude, 
                                Gender, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, 
                                HoldingTaxType, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, 
                                SyncStamp, SalesMan, CustomerCardNumber, CustomerCardExpirationDate, 
                                CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, 
                                CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, 
                                Phone3, Phone4, Inactive, Grouping, PictureId, ThumbId, SchedulerResource, 
                                BioGuid, DeliveryOccurrence, SalesZoneId, AccountancyCode)
                            SELECT Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, 
                            BankIdentifierCode, BankIBAN, BankCardNumber, Phone1, Phone2, MobilePhone1, 
                            MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail, 
                            Obs, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, 
                            DefaultRetailPrice, DefaultPaymentType, PicturePath, Latitude, Longitude, 
                            Gender, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, 
                            HoldingTaxType, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, 
                            SyncStamp, SalesMan, CustomerCardNumber, CustomerCardExpirationDate, 
                            CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, 
                            CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, 
                            Phone3, Phone4, Inactive, Grouping, PictureId, ThumbId, SchedulerResource, 
                            BioGuid, DeliveryOccurrence, SalesZoneId, AccountancyCode
                            FROM customers;
                            
                            alter table customersblacklist drop foreign key customersblacklist_ibfk_1;

                            rename table customers to backup_customers;");
                } catch (MySql.Data.MySqlClient.MySqlException ex) {
                    // Recovery for a batch that failed after the copy: when Entities holds every
                    // Customers row and no backup_customers exists yet, only the rename is repeated; in every
                    // other case the original exception is thrown again.
                    if (this.Database.TableExists("Entities")) {
                        // DBNull and null both count as 0, so an unreadable count takes the
                        // rethrow path below.
                        object result = this.Database.ExecuteScalarCommand("Select count(*) from Entities");
                        int recordCount = 0;
                        if (result is DBNull) {
                            recordCount = 0;
                        } else if (result == null) {
                            recordCount = 0;
                        } else {
                            recordCount = Convert.ToInt32(result);
                        }
                        // KeyId is compared with <=>, which treats two NULLs as equal. For
                        // example, with 3 customers rows all matched in Entities, the join counts
                        // 0 and only the rename runs. With 1 row unmatched it counts 1 and the
                        // exception is thrown again.
                        if (recordCount > 0 && !this.Database.TableExists("backup_customers")
                            && Convert.ToInt32(this.Database.ExecuteScalarCommand("Select count(*) from customers c left join Entities e on e.Id = c.Id and e.KeyId <=> c.KeyId where e.Id is null")) == 0) {
                            this.Database.ExecuteCommand("rename table customers to backup_customers;");
                        } else {
                            throw ex;
                        }
                    } else {
                        throw ex;
                    }
                }
            }
            // The work has already been done through ExecuteCommand above, so nothing is returned
            // for the caller to execute.
            return string.Empty;
        }
    }
}
