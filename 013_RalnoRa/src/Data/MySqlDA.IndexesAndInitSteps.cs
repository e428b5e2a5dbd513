/*
 * Builds the schema upkeep data for MySqlDA: one batch of index and constraint statements covering
 * only what the live database still lacks, and the ordered list of initialization step objects.
 * GetIndexesCreationString checks each wanted index or constraint in turn through IndexExists,
 * TableExists and ConstraintExists. It appends a semicolon-terminated statement only when that
 * check finds nothing, so its result depends on the schema at the moment of the call. GetInitList
 * creates new initializer objects and passes each one this same MySqlDA. Neither method runs SQL
 * itself: the string and the list are handed back for other code to use.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Mail;
using System.Timers;
using RalnoRa.Data.MySqlInitialization;

namespace RalnoRa.Data
{
    public partial class MySqlDA : ISqlDA
    {
        #region ISqlDA Members

        /// <summary>
        /// Returns the statements in the same order as the checks below, joined with nothing but
        /// their own semicolons. Example: if only DocumentsBodys lacks idx_closedate and Inbox
        /// lacks idx_inbox, the result is "CREATE INDEX idx_closedate ON
        /// DocumentsBodys(CloseDate);CREATE INDEX idx_inbox ON Inbox ( Receiver, MessageType );".
        /// If every check finds its index or constraint, the result is an empty string. If the
        /// schema does not change between two calls, both calls return the same text.
        /// </summary>
        public string GetIndexesCreationString()
        {
            // Starting from string.Empty instead of null means the method never returns null, even
            // when nothing is missing.
            string tmpStr = string.Empty;

            //xcardid
            if (!IndexExists("XConfigSaleZonesAreaObjects", "idx_xcardid"))
            {
                // Several names, such as idx_xcardid, appear on more than one table. MySQL scopes
                // index names to their table, so each pair of table and name is checked and
                // created separately. On these two tables idx_xcardid covers Id, while on the
                // document tables the same name covers SaleZoneAreaObjectId.
                tmpStr += "CREATE INDEX idx_xcardid ON XConfigSaleZonesAreaObjects(Id);";
            }
            
            if (!IndexExists("XConfigSaleZonesAreaObjectsHistory", "idx_xcardid"))
            {
                tmpStr += "CREATE INDEX idx_xcardid ON XConfigSaleZonesAreaObjectsHistory(Id);";
            }

            //Documents BODYS
            if (!IndexExists("DocumentsBodys", "idx_creationdate"))
                {
                // Each DocumentsBodys index covers a single column: creation date, close date,
                // sale zone object, number or series. A filter on any one of these columns can
                // therefore use an index of its own.
                tmpStr += "CREATE INDEX idx_creationdate ON DocumentsBodys(CreationDate);"; 
            }
            if (!IndexExists("DocumentsBodys", "idx_closedate"))
                {
                tmpStr += "CREATE INDEX idx_closedate ON DocumentsBodys(CloseDate);";
            }
            if (!IndexExists("DocumentsBodys", "idx_xcardid"))
                {
                tmpStr += "CREATE INDEX idx_xcardid ON DocumentsBodys(SaleZoneAreaObjectId);"; 
            }
            if (!IndexExists("DocumentsBodys", "idx_number"))
                {
                tmpStr += "CREATE INDEX idx_number ON DocumentsBodys(Number);";
            }
            if (!IndexExists("DocumentsBodys", "idx_serieid"))
                {
                tmpStr += "CREATE INDEX idx_serieid ON DocumentsBodys(serieid);"; 
            }

            //Documents BODYS SUB
            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_creationdate"))
                {
                // DocumentsBodysSub gets the same five single-column indexes as DocumentsBodys.
                // Its names carry the idx_bodyssub_ prefix instead of reusing the plain names.
                tmpStr += "CREATE INDEX idx_bodyssub_creationdate ON DocumentsBodysSub(CreationDate);"; 
            }
            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_closedate"))
                {
                tmpStr += "CREATE INDEX idx_bodyssub_closedate ON DocumentsBodysSub(CloseDate);"; 
            }
            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_xcardid"))
                {
                tmpStr += "CREATE INDEX idx_bodyssub_xcardid ON DocumentsBodysSub(SaleZoneAreaObjectId);"; 
            }
            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_number"))
                {
                tmpStr += "CREATE INDEX idx_bodyssub_number ON DocumentsBodysSub(Number);"; 
            }
            if (!IndexExists("DocumentsBodysSub", "idx_bodyssub_serieid"))
                {
                tmpStr += "CREATE INDEX idx_bodyssub_serieid ON DocumentsBodysSub(serieid);"; 
            }

            //Documents HEADERS
            if (!IndexExists("DocumentsHeaders", "idx_creationdate"))
                {
                // DocumentsHeaders reuses the DocumentsBodys index names for the same five columns
                // and adds DocumentTypeId. This works because each name belongs to a different
                // table.
                tmpStr += "CREATE INDEX idx_creationdate ON DocumentsHeaders(CreationDate);"; 
            }
            if (!IndexExists("DocumentsHeaders", "idx_closedate"))
                {
                tmpStr += "CREATE INDEX idx_closedate ON DocumentsHeaders(CloseDate);"; 
            }
            if (!IndexExists("DocumentsHeaders", "idx_xcardid"))
                {
                tmpStr += "CREATE INDEX idx_xcardid ON DocumentsHeaders(SaleZoneAreaObjectId);"; 
            }
            if (!IndexExists("DocumentsHeaders", "idx_number"))
                {
                tmpStr += "CREATE INDEX idx_number ON DocumentsHeaders(Number);"; 
            }
            if (!IndexExists("DocumentsHeaders", "idx_serieid"))
                {
                tmpStr += "CREATE INDEX idx_serieid ON DocumentsHeaders(serieid);"; 
            }
            if (!IndexExists("DocumentsHeaders", "idx_documenttypeid"))
                {
                tmpStr += "CREATE INDEX idx_documenttypeid ON DocumentsHeaders(DocumentTypeId);"; 
            }

            //TMP DOCUMENTS
            if (!IndexExists("TmpDocumentsTables", "idx_serieid"))
                {
                // TmpDocumentsTables gets only the series and sale zone object indexes, not the
                // date or number ones.
                tmpStr += "CREATE INDEX idx_serieid ON TmpDocumentsTables(serieid);"; 
            }
            if (!IndexExists("TmpDocumentsTables", "idx_xcardid"))
                {
                tmpStr += "CREATE INDEX idx_xcardid ON TmpDocumentsTables(SaleZoneAreaObjectId);"; 
            }

            //ITEMS
            if (!IndexExists("Items", "idx_keyid"))
                {
                // Items(keyid) gets this plain index and also, further down, the UK_Items unique
                // constraint on the same column. Each one has its own existence check.
                tmpStr += "CREATE INDEX idx_keyid ON Items(keyid);"; 
            }

            //CLIENTS
            if (TableExists("Customers") && !IndexExists("Customers", "idx_customerid"))
            {
                // This line runs only after TableExists has confirmed Customers and the index is
                // absent. Because && short-circuits, IndexExists is never asked about a Customers
                // table that isn't there. Customers is the only table in this method with that
                // guard.
                tmpStr += "CREATE INDEX idx_customerid ON Customers(keyid);";
            }
            if (TableExists("Customers") && !IndexExists("Customers", "idx_customervat"))
            {
                tmpStr += "CREATE INDEX idx_customervat ON Customers(vat);";
            }

            //Indice unico na key do item para poder usar na alteração via syncing
            if (!ConstraintExists("Items", "UK_Items"))
            {
                // MySQL rejects adding a unique constraint when Items already holds duplicate
                // KeyId values, so a batch containing this statement needs the column to be unique
                // first. This check goes through ConstraintExists, not IndexExists.
                tmpStr += "alter table Items add constraint UK_Items Unique (KeyId);";
            }

            //InvoicePaymentDetails
            if (!IndexExists("InvoicePaymentDetails", "idx_invoicepaymentindex"))
            {
                // Composite index. By the leftmost-prefix rule, MySQL can use it for
                // DocumentTypeId alone, for DocumentTypeId with SerieId, or for all three columns.
                // It cannot use it for SerieId or InvoiceNumber without DocumentTypeId.
                tmpStr += "CREATE INDEX idx_invoicepaymentindex ON InvoicePaymentDetails(DocumentTypeId, SerieId, InvoiceNumber);";
            }
            if (!IndexExists("Inbox", "idx_inbox"))
            {
                // The Inbox index leads with Receiver. It serves lookups by Receiver alone or by
                // Receiver together with MessageType, but not by MessageType alone.
                tmpStr += "CREATE INDEX idx_inbox ON Inbox ( Receiver, MessageType );";
            }

            if (!IndexExists("PaymentBankDetails", "idx_Guid"))
            {
                // Indexes the Guid column of PaymentBankDetails, so looking up a row by its Guid
                // does not need a full table scan.
                tmpStr += "CREATE INDEX idx_Guid ON PaymentBankDetails (Guid);";
            }
            
            if (!IndexExists("BusinessAccountLedger", "idx_BusinessAccountId"))
            {
                tmpStr += "CREATE INDEX idx_BusinessAccountId ON BusinessAccountLedger(BusinessAccountId);";
            }

            if (!IndexExists("BusinessAccountLedger", "idx_CreationDate"))
            {
                tmpStr += "CREATE INDEX idx_CreationDate ON BusinessAccountLedger(CreationDate);";
            }

            if (!IndexExists("BusinessAccountLedger", "idx_BusinessAccountLedger"))
            {
                // This index orders rows by BusinessAccountId and then CreationDate. A query for
                // one account over a date range can seek on the account and read that account's
                // dates in order. The two single-column indexes above are checked and created
                // independently of this one.
                tmpStr += "CREATE INDEX idx_BusinessAccountLedger ON BusinessAccountLedger(BusinessAccountId, CreationDate);";
            }

            if (!IndexExists("DocumentsHeaders", "idx_documentsheadersguidindex"))
            {
                // From here on, guid indexes are added across each family of document tables:
                // regular, Sub, Manual and Canceled. Each header table gets an index on guid only.
                // Each body table gets indexes on both guid and documentguid.
                tmpStr += "CREATE INDEX idx_documentsheadersguidindex ON DocumentsHeaders(guid);";
            }

            if (!IndexExists("DocumentsBodys", "idx_documentsbodysguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysguidindex ON DocumentsBodys(guid);";
            }

            if (!IndexExists("DocumentsBodys", "idx_documentsbodysdocumentguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocumentsBodys(documentguid);";
            }



            if (!IndexExists("DocumentsHeadersSub", "idx_documentsheadersguidindex"))
            {
                // DocumentsHeadersSub, DocHeadersManual and DocHeadersCanceled all reuse the name
                // idx_documentsheadersguidindex. The body tables likewise share
                // idx_documentsbodysguidindex and idx_documentsbodysdocumentguidindex, which works
                // because each name is checked per table.
                tmpStr += "CREATE INDEX idx_documentsheadersguidindex ON DocumentsHeadersSub(guid);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_documentsbodysguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysguidindex ON DocumentsBodysSub(guid);";
            }

            if (!IndexExists("DocumentsBodysSub", "idx_documentsbodysdocumentguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocumentsBodysSub(documentguid);";
            }


            if (!IndexExists("DocHeadersManual", "idx_documentsheadersguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsheadersguidindex ON DocHeadersManual(guid);";
            }


            if (!IndexExists("DocBodysManual", "idx_documentsbodysguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysguidindex ON DocBodysManual(guid);";
            }

            if (!IndexExists("DocBodysManual", "idx_documentsbodysdocumentguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocBodysManual(documentguid);";
            }

            if (!IndexExists("DocHeadersCanceled", "idx_documentsheadersguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsheadersguidindex ON DocHeadersCanceled(guid);";
            }


            if (!IndexExists("DocBodysCanceled", "idx_documentsbodysguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysguidindex ON DocBodysCanceled(guid);";
            }

            if (!IndexExists("DocBodysCanceled", "idx_documentsbodysdocumentguidindex"))
            {
                tmpStr += "CREATE INDEX idx_documentsbodysdocumentguidindex ON DocBodysCanceled(documentguid);";
            }


            if (!IndexExists("ReceiptsBodys", "idx_receiptsbodysindex"))
            {
                // ReceiptsBodys gets this three-column index with the same leading pair as the
                // InvoicePaymentDetails one, ending in Number. Single guid-column indexes on the
                // same table are added later.
                tmpStr += "CREATE INDEX idx_receiptsbodysindex ON ReceiptsBodys(DocumentTypeId, SerieId, Number);";
            }

            if (!IndexExists("CustomersContacts", "idx_customerscontactsindex"))
            {
                // CustomersContacts is indexed on CustomerKeyId, so fetching all contacts for one
                // customer key can use the index.
                tmpStr += "CREATE INDEX idx_customerscontactsindex ON CustomersContacts(CustomerKeyId);";
            }


            if (!IndexExists("CovenantAgreementItems", "idx_CovenantAgreementItems"))
            {
                // Leads with Id, so only lookups that include Id benefit. The second column,
                // Reference, narrows the match within one Id.
                tmpStr += "CREATE INDEX idx_CovenantAgreementItems ON CovenantAgreementItems(Id, Reference);";
            }

            if (!IndexExists("CustomerCovenantAgreements", "idx_CustomerCovenantAgreements"))
            {
                // CustomerCovenantAgreements leads with CovenantId. Filtering by EntityKeyId alone
                // cannot use this index.
                tmpStr += "CREATE INDEX idx_CustomerCovenantAgreements ON CustomerCovenantAgreements(CovenantId, EntityKeyId);";
            }

            if (!IndexExists("DocumentsBodys", "idx_itemkeyId"))
            {
                // USING HASH only requests an index type. The storage engine decides what it
                // actually builds; InnoDB, for example, builds a B-tree instead.
                tmpStr += "CREATE INDEX idx_itemkeyid ON DocumentsBodys (ItemKeyId) using hash;";
            }
            
            if (!IndexExists("BusinessAccountLedger","idx_DocumentGuid"))
            {
                // BusinessAccountLedger also gets an index on DocumentGuid, separate from its
                // account and date indexes.
                tmpStr += "CREATE INDEX idx_DocumentGuid ON BusinessAccountLedger(DocumentGuid);";
            }
            
            if (!IndexExists("ServiceOrder","idx_serieNumber"))
            {
                // ALTER TABLE ... ADD INDEX is MySQL's equivalent form of CREATE INDEX. ASC on
                // both columns orders the entries by Serie and then Number.
                tmpStr += "ALTER TABLE ServiceOrder ADD INDEX idx_serieNumber (Serie ASC, Number ASC);";
            }

            if (!IndexExists("documentsheadersextradata", "idx_ServiceOrderGuid"))
            {
                tmpStr += "Create index idx_ServiceOrderGuid on documentsheadersextradata(ServiceOrderGuid);";
            }

            if (!IndexExists("ReceiptsHeaders", "idx_ReceiptsHeadersGuid"))
            {
                // The receipts tables get single-column indexes: ReceiptsHeaders on Guid,
                // ReceiptsBodys on Guid and DocumentGuid, ReceiptsPaymentDetails on DocumentGuid,
                // and ReceiptsTaxDetails on BodyGuid.
                tmpStr += "CREATE INDEX idx_ReceiptsHeadersGuid ON ReceiptsHeaders(Guid);";
            }

            if (!IndexExists("ReceiptsBodys", "idx_ReceiptsBodysGuid"))
            {
                tmpStr += "CREATE INDEX idx_ReceiptsBodysGuid ON ReceiptsBodys(Guid);";
            }

            if (!IndexExists("ReceiptsBodys", "idx_ReceiptsBodysDocumentGuid"))
            {
                tmpStr += "CREATE INDEX idx_ReceiptsBodysDocumentGuid ON ReceiptsBodys(DocumentGuid);";
            }

            if (!IndexExists("ReceiptsPaymentDetails", "idx_ReceiptsPaymentDetailsDocumentGuid"))
            {
                tmpStr += "CREATE INDEX idx_ReceiptsPaymentDetailsDocumentGuid ON ReceiptsPaymentDetails(DocumentGuid);";
            }

            if (!IndexExists("ReceiptsTaxDetails", "idx_ReceiptsTaxDetailsBodyGuid"))
            {
                tmpStr += "CREATE INDEX idx_ReceiptsTaxDetailsBodyGuid ON ReceiptsTaxDetails(BodyGuid);";
            }

            if (!IndexExists("DocumentsReferences", "idx_DocumentsReferencesOriginBodyGuid"))
            {
                // OriginBodyGuid and DestinationBodyGuid are indexed separately, so a lookup from
                // either side of a reference can use its own index.
                tmpStr += "CREATE INDEX idx_DocumentsReferencesOriginBodyGuid ON DocumentsReferences(OriginBodyGuid);";
            }

            if (!IndexExists("DocumentsReferences", "idx_DocumentsReferencesDestinationBodyGuid"))
            {
                tmpStr += "CREATE INDEX idx_DocumentsReferencesDestinationBodyGuid ON DocumentsReferences(DestinationBodyGuid);";
            }


            if (!IndexExists("UserTask", "idx_taskResourceId"))
            {
                // The task tables use the ALTER TABLE form: UserTask on TaskResourceId, and
                // UserTaskResources on ParentId.
                tmpStr += "ALTER TABLE UserTask ADD INDEX idx_taskResourceId (TaskResourceId);";
            }


            if (!IndexExists("UserTaskResources", "idx_parentId"))
            {
                tmpStr += "ALTER TABLE UserTaskResources ADD INDEX idx_parentId (ParentId);";
            }

            if (!IndexExists("UserTaskDependencies", "idx_parent"))
            {
                // Parent and Dependent get separate indexes, so a search on either column alone
                // can use one.
                tmpStr += "ALTER TABLE UserTaskDependencies ADD INDEX idx_parent (Parent);";
            }

            if (!IndexExists("UserTaskDependencies", "idx_dependent"))
            {
                tmpStr += "ALTER TABLE UserTaskDependencies ADD INDEX idx_dependent (Dependent);";
            }


            if (!IndexExists("salessat", "idx_salessat_guid"))
            {
                // Like the DocumentsBodys ItemKeyId index, this one requests HASH, and the storage
                // engine decides the type it actually builds.
                tmpStr += "create index idx_salessat_guid on salessat(headerguid) using HASH;";
            }
            
            if (!IndexExists("Entities", "Entities_EntityGuid_UNIQUE"))
            {
                // EntityGuid values must already be distinct, or this ALTER fails. Once it
                // succeeds, MySQL rejects any insert or update that would duplicate an EntityGuid,
                // although multiple NULLs are still allowed.
                tmpStr += "ALTER TABLE Entities ADD UNIQUE INDEX `Entities_EntityGuid_UNIQUE` (`EntityGuid` ASC);";
            }

            // Nothing in this method has changed the schema; the statements take effect only if
            // something later runs the returned string.
            return tmpStr;
        }


        /// <summary>
        /// Creates a new list on every call, so each caller gets its own initializer instances. The
        /// list order is exactly the order written in the initializer below.
        /// </summary>
        public List<DatabaseInitializerBase> GetInitList()
        {
            // Every step is constructed with this MySqlDA. MySqlInitFirstVersion3 is the only one
            // that also receives _demoData. To add a step, add its instance to this initializer at
            // the place where it should appear in the list.
            return new List<DatabaseInitializerBase>
            {
                 new MySqlInitFirstVersion1(this),
                 new MySqlInitFirstVersion2(this),
                 new MySqlInitFirstVersion3(this, _demoData),
                 new MySqlInitFirstVersion4(this),
                 new MySqlInitFirstVersion5(this),
                 new MySqlInitFirstVersion6(this),
                 new MySqlInitFirstVersion7(this),
                 new MySqlInitFirstVersion8(this),
                 new MySqlInitFirstVersion9(this),
                 new MySqlInitFirstVersion10(this),
                 new MySqlInitFirstVersion11(this),
                 new MySqlInitFirstVersion12(this),
                 new MySqlInitFirstVersion13(this),
                 new MySqlInitFirstVersion14(this),
                 new MySqlInit201740(this),
                 new MySqlInit201743(this),
                 new MySqlInit201744(this),
                 new MySqlInit201745(this),
                 new MySqlInit201747(this),
                 new MySqlInit201748(this),
                 new MySqlInit201749(this),
                 new MySqlInit201750(this),
                 new MySqlInit201751(this),
                 new MySqlInit201752(this),
                 new MySqlInit201757(this),
                 new MySqlInit201758(this),
                 new MySqlInit201759(this),
                 new MySqlInit201760(this),
                 new MySqlInit201761(this),
                 new MySqlInit201763(this),
                 new MySqlInit201763B(this),
                 new MySqlInit201765(this),
                 new MySqlInit201766(this),
                 new MySqlInit201768(this),
                 new MySqlInit201804(this),
                 new MySqlInit201806(this),
                 new MySqlInit201807(this),
                 new MySqlInit201808(this),
                 new MySqlInit201809(this),
                 new MySqlInit201810(this),
                 new MySqlInit201811(this),
                 new MySqlInit201812(this),
                 new MySqlInit201813(this),
                 new MySqlInit201815(this),
                 new MySqlInit201816(this),
                 new MySqlInit201817(this),
                 new MySqlInit201817B(this),
                 new MySqlInit201818(this),
                 new MySqlInit201819(this),
                 new MySqlInit201820(this),
                 new MySqlInit201821(this),
                 new MySqlInit201822(this),
                 new MySqlInit201823(this),
                 new MySqlInit201824(this),
                 new MySqlInit201825(this),
                 new MySqlInit201826(this),
                 new MySqlInit201827(this),
                 new MySqlInit201828(this),
                 new MySqlInit201829(this),
                 new MySqlInit201830(this),
                 new MySqlInit201831(this),
                 new MySqlInit201832(this),
                 new MySqlInit201833(this),
                 new MySqlInit201834(this),
                 new MySqlInit201835(this),
                 new MySqlInit201836(this),
                 new MySqlInit201837(this),
                 new MySqlInit201838(this),
                 new MySqlInit201840(this),
                 new MySqlInit201841(this),
                 new MySqlInit201842(this),
                 new MySqlInit201843(this),
                 new MySqlInit201844(this),
                 new MySqlInit201845(this),
                 new MySqlInit201846(this),
                 new MySqlInit201847(this),
                 new MySqlInit201848(this),
                 new MySqlInit201849(this),
                 new MySqlInit201851(this),
                 new MySqlInit201852(this),
                 new MySqlInit201853(this),
                 new MySqlInit201902(this),
                 new MySqlInit201903(this),
                 new MySqlInit201904(this),
                 new MySqlInit201906(this),
                 new MySqlInit201908(this),
                 new MySqlInit201909(this),
                 new MySqlInit201915(this),
                 new MySqlInit201916(this),
                 new MySqlInit201917(this),
                 new MySqlInit201919(this),
                 new MySqlInit201920(this),
                 new MySqlInit202002(this),
                 new MySqlInit202003(this),
                 new MySqlInit202005(this),
                 new MySqlInit202006(this),
                 new MySqlInit202007(this),
                 new MySqlInit202010(this),
                 new MySqlInit202012(this),
                 new MySqlInit202013(this),
                 new MySqlInit202014(this),
                 new MySqlInit202015(this),
                 new MySqlInit202016(this),
                 new MySqlInit202017(this),
                 new MySqlInit202018(this),
                 new MySqlInit202019(this),
                 new MySqlInit202020(this),
                 new MySqlInit202022(this),
                 new MySqlInit202024(this),
                 new MySqlInit202026(this),
                 new MySqlInit202027(this),
                 new MySqlInit202101(this),
                 new MySqlInit202102(this),
                 new MySqlInit202104(this),
                 new MySqlInit202105(this),
                 new MySqlInit202106(this),
                 new MySqlInit202107(this),
                 new MySqlInit202108(this),
                 new MySqlInit202110(this),
                 new MySqlInit202112(this),
                 new MySqlInit202113(this),
                 new MySqlInit202114(this),
                 new MySqlInit202117(this),
                 new MySqlInit202118(this),
                 new MySqlInit202120(this),
                 new MySqlInit202122(this),
                 new MySqlInit202123(this),
                 new MySqlInit202125(this),
                 new MySqlInit202202(this),
                 new MySqlInit202204(this),
                 new MySqlInit202205(this),
                 new MySqlInit202207(this),
                 new MySqlInit202301(this),
                 new MySqlInit202304(this),
                 new MySqlInit202305(this),
                 new MySqlInit202308(this),
                 new MySqlInit202309(this),
                 new MySqlInit202310(this),
                 new MySqlInit202311(this),
                 new MySqlInit202312(this),
                 new MySqlInit202314(this),
                 new Data.MySqlInitialization.MySqlInit202401(this),
                 new Data.MySqlInitialization.MySqlInit202402(this),
                 new Data.MySqlInitialization.MySqlInit202404(this),
                 new Data.MySqlInitialization.MySqlInit202501(this),
                 new Data.MySqlInitialization.MySqlInit202508(this),
                 new Data.MySqlInitialization.MySqlInit202509(this),

            };
        }



        #endregion

    }
}
