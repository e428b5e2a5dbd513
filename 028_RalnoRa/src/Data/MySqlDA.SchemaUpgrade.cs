/*
 * Builds the pieces of the MySQL schema upgrade. Two methods each return one string of
 * semicolon-terminated DDL statements. That string covers only the foreign keys, unique keys and
 * indexes that the existence checks report as absent (or, for two keys, present and due to be
 * dropped). A third method returns the ordered list of database initializer objects. Each
 * statement is appended right after its own ConstraintExists, IndexExists or TableExists check, so
 * the result reflects the schema at call time and gets shorter as items are created. Every
 * initializer in the list receives this same data access instance.
 */
using System;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using XDBase;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region methods
        /// <summary>
        /// Concatenates ALTER TABLE statements into one string, each ending with a semicolon, so
        /// the caller receives a single multi-statement batch. It returns an empty string when
        /// every add-check finds its constraint and neither drop-check finds its key. The
        /// statements follow a fixed order, so within the batch a drop on a table always comes
        /// before any add listed after it.
        /// </summary>
        public string GetForeignKeysCreationString()
        {
            // Starts empty, so a schema where only FK_ReceiptsHeaders_User is missing yields
            // exactly that one ALTER statement and nothing else.
            string returnValue = string.Empty;
            // Each block tests the named constraint on the named table before appending. Once a
            // previous batch has succeeded, running this again produces none of these add
            // statements.
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_DocumentType"))
            {
                // With on delete cascade, deleting a document type row also deletes the receipt
                // headers that point to it. The user and currency keys below have no such clause,
                // so MySQL refuses to delete a referenced user or currency while receipts still
                // use it.
                returnValue = returnValue + "alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_DocumentType foreign key (DocumentTypeId) references XConfigDocumentsTypes(Id) on delete cascade;";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_Serie"))
            {
                returnValue = returnValue + "alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_Serie foreign key (SerieId) references XConfigDocumentsSeries(Id) on delete cascade;";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_User"))
            {
                returnValue = returnValue + "alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_User foreign key (CreationUserId) references Users(Id);";
            }
            if (!ConstraintExists("ReceiptsHeaders", "FK_ReceiptsHeaders_Currency"))
            {
                returnValue = returnValue + "alter table ReceiptsHeaders add constraint FK_ReceiptsHeaders_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }

            // This check is inverted: the key is dropped only while it exists. An older schema
            // loses it, and once it is gone nothing is emitted for it. Adding an add-check for the
            // same name elsewhere would undo this drop on the next run.
            if (ConstraintExists("ReceiptsBodys", "FK_ReceiptsBodys_ReceiptHeader"))
            {
                returnValue = returnValue + "alter table ReceiptsBodys drop foreign key FK_ReceiptsBodys_ReceiptHeader;";
            }
            if (!ConstraintExists("ReceiptsBodys", "FK_ReceiptsBodys_Currency"))
            {
                returnValue = returnValue + "alter table ReceiptsBodys add constraint FK_ReceiptsBodys_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }

            if (!ConstraintExists("ReceiptsPaymentDetails", "FK_ReceiptsPaymentDetails_PaymentType"))
            {
                returnValue = returnValue + "alter table ReceiptsPaymentDetails add constraint FK_ReceiptsPaymentDetails_PaymentType foreign key (PaymentTypeId) references XConfigPaymentTypes(Id);";
            }

            if (!ConstraintExists("ItemsComplements", "FK_ItemsComplements_Items"))
            {
                returnValue = returnValue + "alter table ItemsComplements add constraint FK_ItemsComplements_Items foreign key (ItemKeyId) references Items(KeyId) on delete cascade;";
            }

            if (!ConstraintExists("ItemsGroupsComplements", "FK_ItemsGroupsComplements_ItemsGroups"))
            {
                returnValue = returnValue + "alter table ItemsGroupsComplements add constraint FK_ItemsGroupsComplements_ItemsGroups foreign key (GroupId) references ItemsGroups(Id) on delete cascade;";
            }

            // Same drop-if-present pattern, here removing the key from ReceiptsTaxDetails; after
            // it is gone this block contributes nothing.
            if (ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_ReceiptBody"))
            {
                returnValue = returnValue + "alter table ReceiptsTaxDetails drop foreign key FK_ReceiptsTaxDetails_ReceiptBody;";
            }
            // Links TaxId to XConfigTaxes. The constraint name in the check must match the name in
            // the statement exactly, otherwise the check never sees it and the statement is
            // emitted again on every call.
            if (!ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_PaymentType"))
            {
                returnValue = returnValue + "alter table ReceiptsTaxDetails add constraint FK_ReceiptsTaxDetails_PaymentType foreign key (TaxId) references XConfigTaxes(Id);";
            }
            if (!ConstraintExists("ReceiptsTaxDetails", "FK_ReceiptsTaxDetails_Currency"))
            {
                returnValue = returnValue + "alter table ReceiptsTaxDetails add constraint FK_ReceiptsTaxDetails_Currency foreign key (CurrencyId) references XConfigCurrency(Id);";
            }
            if (!ConstraintExists("XConfigRegions", "FK_CountriesRegions"))
            {
                returnValue = returnValue + "alter table XConfigRegions add constraint FK_CountriesRegions foreign key (CountryId) references XConfigCountries(Id);";
            }
            if (!ConstraintExists("DynamicReportTypes", "FK_DynamicReportTypes_DynamicReport"))
            {
                // Guid here references DynamicReport(Guid), so that column must carry an index on
                // DynamicReport for MySQL to accept the key. Deleting a report then cascades to
                // its type rows.
                returnValue = returnValue + "alter table DynamicReportTypes add constraint FK_DynamicReportTypes_DynamicReport foreign key (Guid) references DynamicReport(Guid) on delete cascade;";
            }
            if (!ConstraintExists("EntitiesTypes", "FK_EntityKeyId_Entities"))
            {
                // Both delete and update cascade: changing an Entities.KeyId rewrites the matching
                // EntitiesTypes rows instead of being refused, and deleting the entity removes
                // them.
                returnValue = returnValue + "alter table EntitiesTypes add constraint FK_EntityKeyId_Entities foreign key (EntityKeyId) references Entities(KeyId) on delete cascade on update cascade;";
            }
            if (!ConstraintExists("EntitiesTypes", "FK_EntityTypeId_EntityTypes"))
            {
                returnValue = returnValue + "alter table EntitiesTypes add constraint FK_EntityTypeId_EntityTypes foreign key (EntityTypeId) references EntityTypes(Id) on delete cascade on update cascade;";
            }

            return returnValue;
        }

        /// <summary>
        /// Builds the index batch the same way the foreign-key one is built. Each CREATE INDEX or
        /// ALTER TABLE ... ADD INDEX is appended only when IndexExists reports that name absent on
        /// that table, and the result is empty when nothing is missing. Names such as idx_xcardid
        /// and idx_creationdate recur on several tables; MySQL scopes index names per table, which
        /// is why every check passes the table as well as the name.
        /// </summary>
        public string GetIndexesCreationString()
        {
            string returnValue = string.Empty;
            // idx_xcardid covers Id on this table but SaleZoneAreaObjectId on the document tables
            // below, so the name alone does not tell which column is indexed.
            if (!IndexExists("XConfigSaleZonesAreaObjects", "idx_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_xcardid ON XConfigSaleZonesAreaObjects(Id);";
            }

            if (!IndexExists("XConfigSaleZonesAreaObjectsHistory", "idx_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_xcardid ON XConfigSaleZonesAreaObjectsHistory(Id);";
            }

            if (!IndexExists("DocumentsBodys", "idx_creationdate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_creationdate ON DocumentsBodys(CreationDate);";
            }

            if (!IndexExists("DocumentsBodys", "idx_closedate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_closedate ON DocumentsBodys(CloseDate);";
            }

            if (!IndexExists("DocumentsBodys", "idx_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_xcardid ON DocumentsBodys(SaleZoneAreaObjectId);";
            }

            if (!IndexExists("DocumentsBodys", "idx_number"))
            {
                returnValue = returnValue + "CREATE INDEX idx_number ON DocumentsBodys(Number);";
            }

            if (!IndexExists("DocumentsBodys", "idx_serieid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_serieid ON DocumentsBodys(serieid);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_creationdate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_bodyssub_creationdate ON DocumentsBodysSub(CreationDate);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_closedate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_bodyssub_closedate ON DocumentsBodysSub(CloseDate);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_bodyssub_xcardid ON DocumentsBodysSub(SaleZoneAreaObjectId);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_number"))
            {
                returnValue = returnValue + "CREATE INDEX idx_bodyssub_number ON DocumentsBodysSub(Number);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_serieid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_bodyssub_serieid ON DocumentsBodysSub(serieid);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_creationdate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_creationdate ON DocumentsHeaders(CreationDate);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_closedate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_closedate ON DocumentsHeaders(CloseDate);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_xcardid ON DocumentsHeaders(SaleZoneAreaObjectId);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_number"))
            {
                returnValue = returnValue + "CREATE INDEX idx_number ON DocumentsHeaders(Number);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_serieid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_serieid ON DocumentsHeaders(serieid);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_documenttypeid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documenttypeid ON DocumentsHeaders(DocumentTypeId);";
            }

            if (!IndexExists("TmpDocumentsTables", "idx_serieid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_serieid ON TmpDocumentsTables(serieid);";
            }

            if (!IndexExists("TmpDocumentsTables", "idx_xcardid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_xcardid ON TmpDocumentsTables(SaleZoneAreaObjectId);";
            }

            if (!IndexExists("Items", "idx_keyid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_keyid ON Items(keyid);";
            }

            // Customers is checked as a table first, so on a schema without it both customer index
            // statements are skipped instead of being emitted against a missing table. No other
            // table in this method gets that guard.
            if (TableExists("Customers"))
            {
                if (!IndexExists("Customers", "idx_customerid"))
                {
                    returnValue = returnValue + "CREATE INDEX idx_customerid ON Customers(keyid);";
                }

                if (!IndexExists("Customers", "idx_customervat"))
                {
                    returnValue = returnValue + "CREATE INDEX idx_customervat ON Customers(vat);";
                }
            }

            // A unique constraint checked with ConstraintExists rather than IndexExists. Once it
            // is in place, inserting a second row with an existing KeyId is rejected. If the table
            // already holds duplicate KeyId values, the ALTER itself fails.
            if (!ConstraintExists("Items", "UK_Items"))
            {
                returnValue = returnValue + "alter table Items add constraint UK_Items Unique (KeyId);";
            }

            if (!IndexExists("InvoicePaymentDetails", "idx_invoicepaymentindex"))
            {
                // The column order DocumentTypeId, SerieId, InvoiceNumber lets lookups on
                // DocumentTypeId, or on DocumentTypeId plus SerieId, use this index. A lookup on
                // InvoiceNumber alone cannot use it.
                returnValue = returnValue + "CREATE INDEX idx_invoicepaymentindex ON InvoicePaymentDetails(DocumentTypeId, SerieId, InvoiceNumber);";
            }

            if (!IndexExists("Inbox", "idx_inbox"))
            {
                returnValue = returnValue + "CREATE INDEX idx_inbox ON Inbox ( Receiver, MessageType );";
            }

            if (!IndexExists("PaymentBankDetails", "idx_Guid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_Guid ON PaymentBankDetails (Guid);";
            }

            if (!IndexExists("BusinessAccountLedger", "idx_BusinessAccountId"))
            {
                returnValue = returnValue + "CREATE INDEX idx_BusinessAccountId ON BusinessAccountLedger(BusinessAccountId);";
            }

            if (!IndexExists("BusinessAccountLedger", "idx_CreationDate"))
            {
                returnValue = returnValue + "CREATE INDEX idx_CreationDate ON BusinessAccountLedger(CreationDate);";
            }

            // Covers BusinessAccountId then CreationDate, so a query for one account filtered or
            // ordered by date can be served by a single index. It overlaps the single-column
            // idx_BusinessAccountId added above.
            if (!IndexExists("BusinessAccountLedger", "idx_BusinessAccountLedger"))
            {
                returnValue = returnValue + "CREATE INDEX idx_BusinessAccountLedger ON BusinessAccountLedger(BusinessAccountId, CreationDate);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_documentsheadersguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsheadersguidindex ON DocumentsHeaders(guid);";
            }

            if (!IndexExists("DocumentsBodys", "idx_documentsbodysguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysguidindex ON DocumentsBodys(guid);";
            }

            if (!IndexExists("DocumentsBodys", "idx_documentsbodysdocumentguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocumentsBodys(documentguid);";
            }

            if (!IndexExists("DocumentsHeadersSub", "idx_documentsheadersguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsheadersguidindex ON DocumentsHeadersSub(guid);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_documentsbodysguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysguidindex ON DocumentsBodysSub(guid);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_documentsbodysdocumentguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocumentsBodysSub(documentguid);";
            }
          

            if (!IndexExists("DocHeadersManual", "idx_documentsheadersguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsheadersguidindex ON DocHeadersManual(guid);";
            }

            if (!IndexExists("DocBodysManual", "idx_documentsbodysguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysguidindex ON DocBodysManual(guid);";
            }

            if (!IndexExists("DocBodysManual", "idx_documentsbodysdocumentguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocBodysManual(documentguid);";
            }

            if (!IndexExists("DocHeadersCanceled", "idx_documentsheadersguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsheadersguidindex ON DocHeadersCanceled(guid);";
            }

            if (!IndexExists("DocBodysCanceled", "idx_documentsbodysguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysguidindex ON DocBodysCanceled(guid);";
            }

            if (!IndexExists("DocBodysCanceled", "idx_documentsbodysdocumentguidindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocBodysCanceled(documentguid);";
            }

            if (!IndexExists("ReceiptsBodys", "idx_receiptsbodysindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_receiptsbodysindex ON ReceiptsBodys(DocumentTypeId, SerieId, Number);";
            }

            if (!IndexExists("CustomersContacts", "idx_customerscontactsindex"))
            {
                returnValue = returnValue + "CREATE INDEX idx_customerscontactsindex ON CustomersContacts(CustomerKeyId);";
            }

            if (!IndexExists("CovenantAgreementItems", "idx_CovenantAgreementItems"))
            {
                returnValue = returnValue + "CREATE INDEX idx_CovenantAgreementItems ON CovenantAgreementItems(Id, Reference);";
            }

            if (!IndexExists("CustomerCovenantAgreements", "idx_CustomerCovenantAgreements"))
            {
                returnValue = returnValue + "CREATE INDEX idx_CustomerCovenantAgreements ON CustomerCovenantAgreements(CovenantId, EntityKeyId);";
            }

            if (!IndexExists("DocumentsBodys", "idx_itemkeyId"))
            {
                // With InnoDB tables MySQL accepts using hash but builds a BTREE index instead,
                // since that engine has no hash index type.
                returnValue = returnValue + "CREATE INDEX idx_itemkeyid ON DocumentsBodys (ItemKeyId) using hash;";
            }

            if (!IndexExists("BusinessAccountLedger", "idx_DocumentGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_DocumentGuid ON BusinessAccountLedger(DocumentGuid);";
            }

            if (!IndexExists("ServiceOrder", "idx_serieNumber"))
            {
                // ALTER TABLE ... ADD INDEX creates the same kind of index as CREATE INDEX. The
                // key order is Serie then Number.
                returnValue = returnValue + "ALTER TABLE ServiceOrder ADD INDEX idx_serieNumber (Serie ASC, Number ASC);";
            }

            if (!IndexExists("documentsheadersextradata", "idx_ServiceOrderGuid"))
            {
                returnValue = returnValue + "Create index idx_ServiceOrderGuid on documentsheadersextradata(ServiceOrderGuid);";
            }

            if (!IndexExists("ReceiptsHeaders", "idx_ReceiptsHeadersGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_ReceiptsHeadersGuid ON ReceiptsHeaders(Guid);";
            }

            if (!IndexExists("ReceiptsBodys", "idx_ReceiptsBodysGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_ReceiptsBodysGuid ON ReceiptsBodys(Guid);";
            }

            if (!IndexExists("ReceiptsBodys", "idx_ReceiptsBodysDocumentGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_ReceiptsBodysDocumentGuid ON ReceiptsBodys(DocumentGuid);";
            }

            if (!IndexExists("ReceiptsPaymentDetails", "idx_ReceiptsPaymentDetailsDocumentGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_ReceiptsPaymentDetailsDocumentGuid ON ReceiptsPaymentDetails(DocumentGuid);";
            }

            if (!IndexExists("ReceiptsTaxDetails", "idx_ReceiptsTaxDetailsBodyGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_ReceiptsTaxDetailsBodyGuid ON ReceiptsTaxDetails(BodyGuid);";
            }

            if (!IndexExists("DocumentsReferences", "idx_DocumentsReferencesOriginBodyGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_DocumentsReferencesOriginBodyGuid ON DocumentsReferences(OriginBodyGuid);";
            }

            if (!IndexExists("DocumentsReferences", "idx_DocumentsReferencesDestinationBodyGuid"))
            {
                returnValue = returnValue + "CREATE INDEX idx_DocumentsReferencesDestinationBodyGuid ON DocumentsReferences(DestinationBodyGuid);";
            }

            if (!IndexExists("UserTask", "idx_taskResourceId"))
            {
                returnValue = returnValue + "ALTER TABLE UserTask ADD INDEX idx_taskResourceId (TaskResourceId);";
            }

            if (!IndexExists("UserTaskResources", "idx_parentId"))
            {
                returnValue = returnValue + "ALTER TABLE UserTaskResources ADD INDEX idx_parentId (ParentId);";
            }

            if (!IndexExists("UserTaskDependencies", "idx_parent"))
            {
                returnValue = returnValue + "ALTER TABLE UserTaskDependencies ADD INDEX idx_parent (Parent);";
            }

            if (!IndexExists("UserTaskDependencies", "idx_dependent"))
            {
                returnValue = returnValue + "ALTER TABLE UserTaskDependencies ADD INDEX idx_dependent (Dependent);";
            }

            if (!IndexExists("salessat", "idx_salessat_guid"))
            {
                returnValue = returnValue + "create index idx_salessat_guid on salessat(headerguid) using HASH;";
            }

            if (!IndexExists("Entities", "Entities_EntityGuid_UNIQUE"))
            {
                // A unique index, so this statement fails if Entities already holds repeated
                // EntityGuid values. After it is created, any insert that repeats a guid is
                // rejected.
                returnValue = returnValue + "ALTER TABLE Entities ADD UNIQUE INDEX `Entities_EntityGuid_UNIQUE` (`EntityGuid` ASC);";
            }

            return returnValue;
        }

        /// <summary>
        /// Builds a new list on each call, holding one instance of every initializer in the exact
        /// order of the Add calls; a caller iterating it sees them in that sequence. Each
        /// initializer is constructed with this data access object, so it works through this same
        /// instance. A new initializer has to be inserted at the position in this sequence where it
        /// belongs.
        /// </summary>
        public List<DatabaseInitializerBase> GetInitList()
        {
            List<DatabaseInitializerBase> returnValue = new List<DatabaseInitializerBase>();

            returnValue.Add(new MySqlInitFirstVersion1(this));
            returnValue.Add(new MySqlInitFirstVersion2(this));
            // This is the only initializer that also receives the _demoData field as a second
            // argument.
            returnValue.Add(new MySqlInitFirstVersion3(this, this._demoData));
            returnValue.Add(new MySqlInitFirstVersion4(this));
            returnValue.Add(new MySqlInitFirstVersion5(this));
            returnValue.Add(new MySqlInitFirstVersion6(this));
            returnValue.Add(new MySqlInitFirstVersion7(this));
            returnValue.Add(new MySqlInitFirstVersion8(this));

            returnValue.Add(new MySqlInitFirstVersion9(this));
            returnValue.Add(new MySqlInitFirstVersion10(this));
            returnValue.Add(new MySqlInitFirstVersion11(this));
            returnValue.Add(new MySqlInitFirstVersion12(this));
            returnValue.Add(new MySqlInitFirstVersion13(this));
            returnValue.Add(new MySqlInitFirstVersion14(this));

            returnValue.Add(new MySqlInit201740(this));

            returnValue.Add(new MySqlInit201743(this));
            returnValue.Add(new MySqlInit201744(this));
            returnValue.Add(new MySqlInit201745(this));

            returnValue.Add(new MySqlInit201747(this));
            returnValue.Add(new MySqlInit201748(this));
            returnValue.Add(new MySqlInit201749(this));
            returnValue.Add(new MySqlInit201750(this));
            returnValue.Add(new MySqlInit201751(this));
            returnValue.Add(new MySqlInit201752(this));

            returnValue.Add(new MySqlInit201757(this));
            returnValue.Add(new MySqlInit201758(this));
            returnValue.Add(new MySqlInit201759(this));
            returnValue.Add(new MySqlInit201760(this));
            returnValue.Add(new MySqlInit201761(this));
            returnValue.Add(new MySqlInit201763(this));
            returnValue.Add(new MySqlInit201763B(this));
            returnValue.Add(new MySqlInit201765(this));
            returnValue.Add(new MySqlInit201766(this));
            returnValue.Add(new MySqlInit201768(this));

            returnValue.Add(new MySqlInit201804(this));
            returnValue.Add(new MySqlInit201806(this));
            returnValue.Add(new MySqlInit201807(this));
            returnValue.Add(new MySqlInit201808(this));
            returnValue.Add(new MySqlInit201809(this));
            returnValue.Add(new MySqlInit201810(this));
            returnValue.Add(new MySqlInit201811(this));
            returnValue.Add(new MySqlInit201812(this));
            returnValue.Add(new MySqlInit201813(this));
            returnValue.Add(new MySqlInit201815(this));
            returnValue.Add(new MySqlInit201816(this));
            

            return returnValue;
        }



        #endregion methods
    }
}
