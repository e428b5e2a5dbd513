/*
 * Builds sales documents from two outside sources: counts sent from a mobile device, and covenant
 * agreements. GenerateInventoryCount turns an invoice or delivery mobile document into an
 * in-memory stock-count document, line by line, through the shared _detailManager. For any other
 * mobile type it normalises the serial numbers and batches and saves the mobile document
 * unchanged. GenerateDocument drives the covenant path in a fixed order: header, entity, payment,
 * description line, item details, lines pulled in from unconverted documents, covenant references,
 * and finally Calculate. The direct-debit helpers rebuild _document.PaymentDetails as a single
 * line for the document's VirtualTotalAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Writes the header, one line per detail, and the totals of _document to standard output.
        /// It reads the in-memory document only and persists nothing.
        /// </summary>
        public void SaveToConsole()
        {
            Console.WriteLine("DOC NUMBER: " + _document.Number.ToString());
            Console.WriteLine("DOC TYPE: " + _document.Type.ToString());
            Console.WriteLine("DOC SERIES: " + _document.Series.ToString());

            Console.WriteLine("=============DETAILS==============");
            foreach (SalesDocumentDetail detail in _document.Details)
            {
                // The unit figure printed between quantity and total is the item record's
                // RetailPrice1, not a price read from the detail.
                Console.WriteLine(detail.Item.Description + "\t\t\t" + detail.Quantity.ToString() + " X " + detail.Item.RetailPrice1.ToString() + "\t\t\t" + detail.TotalAmount.ToString());
            }
            Console.WriteLine("==================================");

            Console.WriteLine("DOC TOTAl: " + _document.TotalAmount.ToString());
            Console.WriteLine("DOC TOTALNET: " + _document.TotalNetAmount.ToString());
            Console.WriteLine("DOC TOTALTAX: " + _document.TotalTaxAmount.ToString());
            Console.WriteLine("DOC STAMP: " + _document.SignatureStampPT);
        }

        /// <summary>
        /// To GenerateDocument for See VSTFSERVER 2495 - TMV - Movimento de inventário a partir de contagem rápida
        /// </summary>
        /// <param name="mobileDoc"></param>
        /// <returns></returns>
        public bool GenerateInventoryCount(MobileDocument mobileDoc)
        {
            // Only invoice and delivery mobile documents become a count document here. Every other
            // type is saved as a mobile document by the else branch.
            if (mobileDoc.Type == (int)XDPDocumentType.Invoice || mobileDoc.Type == (int)XDPDocumentType.DeliveryDocument)
            {

                // A delivery document type configured with the count stock flow must exist, or
                // nothing is built. The method returns false before Init touches the current
                // document.
                if (GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)XDPDocumentType.DeliveryDocument && x.StockFlow == (int)StockFlow.count) == null)
                {
                    return false;
                }
                // An empty item list returns false, and the document is never initialised.
                if (mobileDoc.Items.Count == 0)
                {
                    return false;
                }

                // Collects one newline-terminated entry per rejected line. At the end it goes into
                // the observation.
                string notFoundItems = string.Empty;

                // Type and series come from the default key for the count stock flow, not from
                // mobileDoc.Type.
                Entities.CommonStructures.DocumentPrimaryKey docKey = this.GetDefaultDocumentKey(StockFlow.count);

                //para nao ser necessário executar um update ao item com novos totais ao invés de ponderado
                //Validate stock é para validar o stock (o Update Stock cria detalhes da ordem negativa o que fazia com que o Validate Stock deixa-se de fazer sentido)
                ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.isBulkOperation | ItemDetailAdditionFlags.resetChildDetails;

                // Init runs before the header assignments below, so the warehouses, reference and
                // account name are written onto the document that Init prepares.
                this.Init(docKey.Type, docKey.Series);
                this.DefaultWarehouseId = mobileDoc.WarehouseId;
                this.DestinationWarehouseId = mobileDoc.DestinationWarehouseId;
                this._document.ExtraDocReference = mobileDoc.Name;
                // The account key is cleared and the mobile document's name becomes the account
                // name. If the entity key is known, SetEntity then runs with that entity.
                this._document.Account.KeyId = string.Empty;
                this._document.Account.Name = mobileDoc.Name;

                if (!string.IsNullOrEmpty(mobileDoc.EntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(mobileDoc.EntityKeyId))
                    this.SetEntity(GlobalVars.GlobalDictionaryEntities[mobileDoc.EntityKeyId], false);

                // Both header and line dates arrive as numeric values and are converted with
                // FromUnix. mobileDoc.CreateDate gives the document date, and each item's
                // LastChange gives its tax point date.
                this._document.CreateDate = this._document.CreateDate.FromUnix(mobileDoc.CreateDate);
                for (int i = 0; i < mobileDoc.Items.Count; i++)
                {
                    MobileDocumentDetail item = mobileDoc.Items[i];

                    // Each mobile line starts a new current detail. Whatever the previous
                    // iteration left uncommitted is not carried over.
                    this._detailManager.Init(false, false); 

                    // A false result means the item id could not be set. Only the bare id is added
                    // to the rejected list, with no message.
                    if (this._detailManager.SetItemID(item.ItemId, flags))
                    {
                        // If the item record declares attributes but the mobile line carries none,
                        // the line is rejected with a translated message and nothing is committed
                        // for it.
                        if (item.Attributes == null && this._detailManager.CurrentDetail.Item.AttributeInfo.HasAttributes)
                        {
                            notFoundItems += item.ItemId + " - " + Language.Translate(40776) + "\n";
                        }
                        else
                        {
                            // Attributes go in before quantity and tax point date. The serial
                            // numbers and batches below are then attached to the detail as it
                            // stands after those calls.
                            this._detailManager.SetItemAttributes(item.Attributes, false, false);
                            this._detailManager.SetQuantity((decimal)item.Quantity, true, true);
                            this._detailManager.SetTaxPointDate(this._document.CreateDate.FromUnix(item.LastChange));
                            // Only delivery documents whose two warehouses differ get a per-line
                            // destination warehouse. Invoices keep the header value set after
                            // Init.
                            if (mobileDoc.Type == (int)XDPDocumentType.DeliveryDocument && mobileDoc.DestinationWarehouseId != mobileDoc.WarehouseId)
                            {
                                this._detailManager.CurrentDetail.DestinationWarehouse = mobileDoc.DestinationWarehouseId;
                            }
                            // Serial numbers take precedence: a line with at least one serial
                            // number never has its batches applied, because of the else-if below.
                            if (item.ItemSerialNumbers != null && item.ItemSerialNumbers.Count > 0)
                            {
                                foreach (var sn in item.ItemSerialNumbers)
                                {
                                    this._detailManager.SetItemSerialNumber(sn.Identifier1);
                                }
                            }
                            else if (item.Batches != null && item.Batches.Count > 0)
                            {
                                foreach(var batch in item.Batches)
                                {
                                    // Each batch is attached with its own quantity. The response
                                    // says whether the batch record is new.
                                    var response = this._detailManager.SetItemBatch(batch.KeyId, batch.Quantity, null, null);
                                    // Expiration and production dates are copied only onto newly
                                    // created batches, and only when the batch type declares that
                                    // date. Existing batches keep their stored dates.
                                    if (response.Success && response.ResponseData.IsNew)
                                    {
                                        // #VSTFSERVER 9831
                                        if (batch.ExpirationDate != null && response.ResponseData.BatchType.HasExpirationDate)
                                            response.ResponseData.ExpirationDate = batch.ExpirationDate;
                                        if (batch.ProductionDate != null && response.ResponseData.BatchType.HasProductionDate)
                                            response.ResponseData.ProductionDate = batch.ProductionDate;
                                    }
                                }
                            }

                            // A detail that fails validation is not committed, and its id goes
                            // into the rejected list with a second translated message.
                            if (this._detailManager.ValidateDetail(false))
                                this._detailManager.Commit(false, true, true);
                            else
                                notFoundItems += item.ItemId + " - " + Language.Translate(40781) + "\n";
                        }
                    }
                    else
                    {
                        notFoundItems += item.ItemId + "\n";
                    }
                }

                // Totals are recalculated once, after all lines, rather than per line.
                this.Calculate();
                // The observation listing rejected lines is written only when at least one detail
                // survived. If every line failed, no document is returned, so there is nothing to
                // annotate.
                if (this._document.Details.Count > 0 && !String.IsNullOrEmpty(notFoundItems))
                {
                    this._document.Observation = Language.Translate(34174) + notFoundItems;
                }

                // A partial success counts as success. With three lines of which one has an
                // unknown id, two details are committed, the observation names the third, and the
                // result is true. With all three rejected, the result is false.
                return this._document.Details.Count > 0;
            }
            else
            {
                // Other mobile document types are not turned into sales documents. Their lines are
                // prepared in place and the whole mobile document is saved through the provider.
                MobileDocumentProvider docProvider = new MobileDocumentProvider(_context);
                try
                {
                    for (int i = 0; i < mobileDoc.Items.Count; i++)
                    {
                        MobileDocumentDetail item = mobileDoc.Items[i];

                        // Every serial number is marked new and takes the line's attribute code.
                        // The serial-number type is copied from the global item record only when
                        // the item id is present there.
                        if (item.ItemSerialNumbers != null && item.ItemSerialNumbers.Count > 0)
                        {
                            foreach (var sn in item.ItemSerialNumbers)
                            {
                                sn.IsNew = true;
                                sn.AttributeCode = item.AttributeCode;
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(item.ItemId))
                                    sn.SerialNumberType = GlobalVars.GlobalDictionaryItems[item.ItemId].SerialNumberType;
                            }
                        }

                        // Batches are marked new and tagged with the item id and attribute code,
                        // then merged by key into a new list that replaces item.Batches.
                        if(item.Batches != null && item.Batches.Count > 0)
                        {
                            List<ItemBatch> batches = new List<ItemBatch>();
                            foreach(var batch in item.Batches)
                            {
                                batch.ItemKeyId = item.ItemId;
                                batch.IsNew = true;
                                batch.AttributeCode = item.AttributeCode;
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(item.ItemId))
                                    batch.BatchType = GlobalVars.GlobalDictionaryItems[item.ItemId].BatchType;

                                // Set when this batch's quantity was folded into an entry already
                                // in the list. The merge stops the same batch key from appearing
                                // twice for one line.
                                bool processed = false;

                                // If the batch is already in the list, update the quantity
                                foreach(var already_added_batch in batches)
                                {
                                    // The match uses item id and batch key. Because ItemKeyId was
                                    // just set to item.ItemId, the key decides. For input A(2),
                                    // A(3), B(1), the result is A(5), B(1), and the merged entry
                                    // keeps the first A object's other fields.
                                    if (already_added_batch.ItemKeyId == batch.ItemKeyId && batch.KeyId == already_added_batch.KeyId)
                                    {
                                        processed = true;
                                        already_added_batch.Quantity += batch.Quantity;
                                    }
                                }

                                if(!processed)
                                {
                                    batches.Add(batch);
                                }
                            }
                            // The merged list replaces the original, so the save below sees one
                            // entry per batch key.
                            item.Batches = batches;
                        }
                    }

                    // Save receives the mobile document with every change made above. Any
                    // exception from the loop or the save ends in the catch.
                    docProvider.Save(mobileDoc);

                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and turned into a false result instead of reaching the
                    // caller.
                    Log.Write(ex);
                    return false;
                }
            }
            
        }

        /// <summary>
        /// Update number copies to a document
        /// </summary>
        /// <param name="document"></param>
        /// <returns>True if the new number of copies was saved</returns>
        public bool UpdateNumberCopies(ItemTransactionDocument document)
        {
            var provider = new SalesDocumentProvider(_context);
            // The pre-increment changes document.NumbersCopies in memory before the provider call.
            // The incremented count is what gets stored, and the object keeps it whatever the call
            // returns.
            return provider.SetCopiesNumber(document.Type, document.Series, document.Number, ++document.NumbersCopies);
        }

        public bool ObtainATCodeID()
        {
            var provider = new TransportationDocumentManager(_context);
            // CurrentDocument is passed through an as-cast, so the callee receives null when the
            // current document is not a SalesDocument.
            return provider.ObtainWebserviceATCodeID(CurrentDocument as SalesDocument);
        }

        public void SetEntityDirectDebit(string debitDirectAccount)
        {
            // Takes the first configured payment type that issues direct debits. If there is none,
            // that is reported only after the mandate checks below.
            PaymentTypeBE payment_type = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.IssueDirectDebit);

            CustomerDirectDebitProvider provider = new CustomerDirectDebitProvider(_context);

            List<CustomerDirectDebit> activeDirectDebit = provider.GetActive(_document.EntityId);

            // The entity must have at least one active mandate, otherwise a translated exception
            // is thrown. The checks run in order: no mandates, no match for the given id, match
            // not active, no direct-debit payment type.
            if (activeDirectDebit == null || activeDirectDebit.Count == 0)
            {
                throw new Exception(Language.Translate(40882));
            }

            // The mandate is picked by matching its EndToEndId against the string passed in.
            CustomerDirectDebit selectedDirectDebit = activeDirectDebit.FirstOrDefault(x => x.EndToEndId == debitDirectAccount);

            if (selectedDirectDebit is null)
            {
                throw new Exception(Language.Translate(40883));
            }

            // A mandate returned by GetActive is still rejected unless its own Status is Active.
            if (selectedDirectDebit.Status != XDPMandateStatus.Active)
            {
                throw new Exception(Language.Translate(40884));
            }

            // The payment type is assigned only here, after every mandate check has passed. A
            // failing check leaves the document's payment type and details untouched.
            this._document.PaymentType = payment_type ?? throw new Exception(Language.Translate(40885));
            // Existing payment lines are dropped, so the document ends with exactly one line
            // covering the whole VirtualTotalAmount.
            this._document.PaymentDetails.Clear();

            var paymentDetail = new InvoicePaymentDetailsBE(
                _document.Number,
                _document.Series,
                _document.Type,
                _document.Currency.Id,
                _document.Currency.EuroConvertionRate,
                payment_type.Id,
                _document.VirtualTotalAmount,
                payment_type.PaymentMechanism,
                false,
                payment_type.SendToCheckingAccount,
                0
            );
            // The line records the caller's account string, which equals the selected mandate's
            // EndToEndId.
            paymentDetail.DirectDebitId = debitDirectAccount;

            this._document.PaymentDetails.Add(paymentDetail);
        }

        public void SetEntityDirectDebit()
        {
            // Runs only when the document already has a payment type that issues direct debits.
            // Otherwise it returns without touching the payment details.
            if (_document.PaymentType is null || !_document.PaymentType.IssueDirectDebit)
            {
                return;
            }

            CustomerDirectDebitProvider provider = new CustomerDirectDebitProvider(_context);

            List<CustomerDirectDebit> activeDirectDebit = provider.GetActive(_document.EntityId);

            // Exactly one active mandate is needed to pick it automatically. With zero, several or
            // a null list (the null-conditional makes the comparison false), the payment details
            // stay as they were.
            if(activeDirectDebit?.Count == 1)
            {
                CustomerDirectDebit direcDebit = activeDirectDebit[0] ;

                // As in the overload above, all payment lines are replaced by a single line for
                // the full VirtualTotalAmount, here using the document's current payment type.
                _document.PaymentDetails.Clear();
                InvoicePaymentDetailsBE paymentDetails = new InvoicePaymentDetailsBE(
                    _document.Number,
                    _document.Series,
                    _document.Type,
                    _document.Currency.Id,
                    _document.Currency.EuroConvertionRate,
                    _document.PaymentType.Id,
                    _document.VirtualTotalAmount,
                    _document.PaymentType.PaymentMechanism,
                    false,
                    _document.PaymentType.SendToCheckingAccount,
                    0
                );
                paymentDetails.DirectDebitId = direcDebit.EndToEndId;
                _document.PaymentDetails.Add(paymentDetails);
            }
        }

        /// <summary>
        /// Returns false when the entity is unknown or a line discount fails. Validation errors in
        /// description lengths, unknown items or open composites are thrown instead.
        /// processed_entityId_dcoTypeId is shared across calls so that each pair of entity and
        /// source type is converted only once.
        /// </summary>
        public bool GenerateDocument(CovenantsAgreement agreement, DateTime creationDate, DateTime shipmentDate, DateTime processDate, DateTime lastProcessDate, HashSet<KeyValuePair<string, int>> processed_entityId_dcoTypeId)
        {
            // The entity lookup runs before Init, so an unknown entity leaves the current document
            // untouched.
            if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(agreement.EntityKeyId))
                return false;

            var series = agreement.DocumentSerie;

            // A series of 0 in the agreement means none was chosen, and the selector supplies one
            // for the document type.
            if (series == 0)
                series = DocumentSeriesSelector.Select(agreement.DocumentType, null, null);

            Init(agreement.DocumentType, series, false);
            DocDefaultsConfig docDefaultsConfig = CurrentTerminal.GetDocDefaultsConfig(agreement.DocumentType);
            if (docDefaultsConfig is not null && !string.IsNullOrEmpty(docDefaultsConfig.Observations))
                SetObservation(docDefaultsConfig.Observations);

            SetCreationAndShipmentDates(creationDate, shipmentDate);

            Entity entity = GlobalVars.GlobalDictionaryEntities[agreement.EntityKeyId];
            SetEntity(entity, false);

            // Payment setup follows SetEntity, so the defaults the entity may have set are what it
            // adjusts.
            SetPaymentModeAndTypeCovenantDocument(agreement);

            // Ignoring the customer discount zeroes both the stored line discount used for later
            // details and the header discount percentage. It must run before the details are
            // generated.
            if (agreement.IgnoreCustomerDiscount)
            {
                _customerLineDiscount = 0;
                UpdateHeaderDiscountPercentage(0);
            }

            // Error fix: Bug #15674 - Parametrizaçao comercial -> Nao esta a ter em conta o clientes que vao debito direto nas parametrizaçoes 
            if (agreement.IssueDirectDebit && !_document.PaymentType.IssueDirectDebit)
            {
                // Runs only when the agreement requires direct debit and the payment type chosen
                // so far does not issue it. It throws if no usable active mandate or direct-debit
                // payment type exists.
                SetEntityDirectDebit(agreement.DebitDirectAccount);
            }

            // With no salesman after the entity is set, the salesman defaults to the employee
            // whose Id equals the global employee number.
            if (_document.SalesManId == 0)
            {
                SetSalesman(GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber));
            }

            // An address id of 0 means none. A non-zero id that the entity's address list does not
            // contain is ignored silently.
            if (agreement.Address != 0)
            {
                var entityAddress = entity.AddressList.FirstOrDefault(x => x.Id == agreement.Address);
                if (entityAddress is not null)
                {
                    SetAddress(entityAddress.ToAddress());
                }
            }

            // The optional description line is committed before any item detail, so it becomes the
            // first line of the document.
            SetDescriptionCovenantDocument(agreement, creationDate, processDate, lastProcessDate);

            // A failed line discount stops generation with false. Details committed before the
            // failure remain on the current document.
            if (!GenerateDetailsCovenantDocument(agreement))
                return false;

            // Lines copied from unconverted documents are added after the agreement's own items.
            PrepareAndSetReferencesCovenantDocument(agreement, processed_entityId_dcoTypeId);

            #region Todas as referencias dos convenios
            // Runs after the conversion step, so every detail gets a covenant reference, including
            // description lines and converted lines that also carry a conversion reference.
            FillDocumentReferences(agreement);
            #endregion

            // Totals are calculated once, after every line and reference is in place.
            Calculate();

            return true;
        }

        /// <summary>
        /// To Fill references in relation between CovenantsAgreement and Document
        /// </summary>
        /// <param name="agreement"></param>
        private void FillDocumentReferences(CovenantsAgreement agreement)
        {
            // Creates the reference list when it is null, then adds to whatever is already there.
            _document.DocumentReferences ??= new List<DocumentReferenceBE>();

            // One covenant reference per detail, carrying the detail's quantity and guid and
            // pointing back to the agreement id.
            foreach (SalesDocumentDetail detail in _document.Details)
            {
                var reference_ = new DocumentReferenceBE
                {
                    RelationType = DocumentRelationType.CovenantsAgreement,
                    Quantity = detail.Quantity,
                    OriginDocumentGuid = agreement.CustomerCovenantAgreementId,
                    DestinationDocumentGuid = _document.Guid,
                    DestinationBodyGuid = detail.Guid
                };
                _document.DocumentReferences.Add(reference_);

                //se o detalhe do artigo tem componentes
                if (detail.HasComponents)
                {
                    // Components are linked to their parent detail's guid, and each gets its own
                    // covenant reference. That reference is stored both on the component and in
                    // the document's list.
                    foreach (var comp in detail.Components)
                    {
                        comp.ParentGuid = detail.Guid;
                        comp.Reference = new DocumentReferenceBE
                        {
                            OriginDocumentGuid = agreement.CustomerCovenantAgreementId,
                            DestinationBodyGuid = comp.Guid,
                            DestinationDocumentGuid = _document.Guid,
                            Quantity = comp.Quantity,
                            RelationType = DocumentRelationType.CovenantsAgreement
                        };
                        _document.DocumentReferences.Add(comp.Reference);
                    }
                }
            }
        }

        /// <summary>
        /// Prepare and set references for covenants document
        /// </summary>
        /// <param name="agreement"></param>
        /// <param name="processed_entityId_dcoTypeId"></param>
        private void PrepareAndSetReferencesCovenantDocument(CovenantsAgreement agreement, HashSet<KeyValuePair<string, int>> processed_entityId_dcoTypeId)
        {
            // fill details based on CovenantsAgreement.DocumentTypeToConvert

            // create references for details

            // update details stockflow
            if (agreement.DocumentTypeToConvert != 0)
            {

                // Conversion runs only for the first agreement in a batch that targets a given
                // pair of entity and source document type. Later agreements sharing the set skip
                // it, so the same source documents are not pulled in twice.
                var create_document = true;
                // A null or empty set never blocks creation. With a null set, each call converts.
                if (processed_entityId_dcoTypeId is not null && processed_entityId_dcoTypeId.Count > 0 && processed_entityId_dcoTypeId.Contains(new KeyValuePair<string, int>(agreement.EntityKeyId, agreement.DocumentTypeToConvert)))
                {
                    create_document = false;
                }

                if (create_document)
                {
                    // The pair is recorded before the headers are read, so it counts as processed
                    // even when no unconverted documents are found.
                    if (processed_entityId_dcoTypeId is not null)
                    {
                        processed_entityId_dcoTypeId.Add(new KeyValuePair<string, int>(agreement.EntityKeyId, agreement.DocumentTypeToConvert));
                    }

                    SalesDocumentProvider documentProvider = new SalesDocumentProvider(_context);
                    DocumentSelectionCriteria selectionCriteria = new DocumentSelectionCriteria
                    {
                        InitialEntity = agreement.EntityKeyId,
                        FinalEntity = agreement.EntityKeyId,
                        TypeId = agreement.DocumentTypeToConvert
                    };

                    // Both entity bounds are set to the agreement's entity, so only that
                    // customer's unconverted documents of the target type are returned.
                    List<DocumentHeaderBE> headers = documentProvider.GetUnconvertedHeaders(selectionCriteria);
                    if (headers is not null && headers.Count > 0)
                    {
                        foreach (DocumentHeaderBE header in headers)
                        {

                            // add new detail 
                            // generate the text: Ver Documento Origem: FC C-12345
                            var docId = new DocumentIdentifier(header);
                            // Looks up the configuration of the source document's type, used below
                            // to decide whether the tax point date is reset.
                            XConfigDocumentsTypesBE convertedRow = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == header.DocumentTypeId);
                            SalesDocument doc = documentProvider.GetUnconvertedDocument<SalesDocument>(header, selectionCriteria);
                            // Composite lines are left out, so the copy does not include them.
                            List<SalesDocumentDetail> salesitems = doc.Details.Where(x => x.Item.ItemType != (int)ItemType.Composite).ToList();

                            // inserir nova linha com referencia ao documento de origem
                            DetailManager.Init(false, true);
                            // Each source document is introduced by a text-only "=" line, whose
                            // description is a translated prefix followed by the document
                            // identifier.
                            DetailManager.SetItemID("=");
                            DetailManager.SetItemDescription(Language.Translate(33492) + docId);
                            DetailManager.CurrentDetail.DocumentGuid = CurrentDocument.Guid;
                            DetailManager.Commit(false, true, true);

                            foreach (var item in salesitems)
                            {
                                // Lines are cloned rather than moved. The conversion reference
                                // ties the source line guid to the clone's guid.
                                var tempDetail = item.Clone(true, true, true);
                                var reference = new DocumentReferenceBE
                                {
                                    RelationType = DocumentRelationType.Conversion,
                                    OriginDocumentGuid = header.Guid,
                                    OriginBodyGuid = item.Guid,
                                    OriginDocIdentifier = docId,
                                    Quantity = item.Quantity,
                                    DestinationDocumentGuid = CurrentDocument.Guid,
                                    DestinationBodyGuid = tempDetail.Guid
                                };
                                // atualizar os stockflows
                                if (tempDetail.Item.StockControl)
                                {
                                    // The stock flow is replaced only for stock-controlled items.
                                    // The stock behaviour is always taken from the current
                                    // document type.
                                    tempDetail.StockFlow = (StockFlow)CurrentDocument.TypeEntity.StockFlow;
                                }
                                tempDetail.StockBehavior = (StockBehaviour)CurrentDocument.TypeEntity.StockBehaviour;

                                tempDetail.DocumentGuid = CurrentDocument.Guid;

                                // atualizar o TaxPointDate
                                if (convertedRow is not null &&
                                    (convertedRow.StockFlow == (int)StockFlow.none ||
                                    CurrentDocument.TypeEntity.StockFlow != convertedRow.StockFlow ||
                                    CurrentDocument.TypeEntity.StockBehaviour != convertedRow.StockBehaviour))
                                {
                                    // The tax point date becomes the current time when the source
                                    // type moves no stock, or when its stock flow or behaviour
                                    // differs from the current type. Otherwise the clone keeps the
                                    // source date.
                                    tempDetail.TaxPointDate = DateTime.Now;
                                }

                                // The clone carries its own conversion reference, and the same
                                // object is also added to the document's reference list.
                                tempDetail.DetailReferences = new List<DocumentReferenceBE> { reference };

                                // Clones go straight into Details without DetailManager.Commit, so
                                // no detail validation runs on them. Calculate in GenerateDocument
                                // picks them up.
                                CurrentDocument.Details.Add(tempDetail);
                                CurrentDocument.DocumentReferences.Add(reference);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set description covenants document
        /// </summary>
        /// <param name="agreement"></param>
        /// <param name="creationDate"></param>
        /// <param name="processDate"></param>
        /// <param name="lastProcessDate"></param>
        private void SetDescriptionCovenantDocument(CovenantsAgreement agreement, DateTime creationDate, DateTime processDate, DateTime lastProcessDate)
        {
            // Nothing is added unless the agreement asks for its description to appear in the
            // document.
            if (agreement.DescriptionInDocument)
            {
                DetailManager.Init(false, true);
                DetailManager.SetItemID("=");

                // The parsed text overwrites agreement.Description, so the agreement object keeps
                // the expanded text after this call.
                agreement.Description = agreement.ParseFunctionsInDescription(creationDate, processDate, lastProcessDate);

                // Descriptions longer than 200 characters, measured after parsing, throw instead
                // of being cut short.
                if (agreement.Description.Length > 200)
                    throw new DocumentValidationException(Language.Translate(45820));

                DetailManager.SetItemDescription(agreement.Description);
                DetailManager.Commit(false, true, true);
            }
        }

        /// <summary>
        /// Set payment mode and type for covenant agreement
        /// </summary>
        /// <param name="agreement"></param>
        private void SetPaymentModeAndTypeCovenantDocument(CovenantsAgreement agreement)
        {
            // Documents whose invoice type is FR keep their own payment mode. Other types take the
            // agreement's mode when it is found in the global list.
            if (_document != null && _document.TypeEntity != null && _document.TypeEntity.InvoiceType != DocumentInvType.FR.ToString())
            {
                var paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == agreement.PaymentMode);
                if (paymentMode != null)
                    SetPaymentMode(paymentMode);
            }

            PaymentTypeBE paymentType = null;
            // A payment type with Id 0 counts as unset. One is filled in only when a payment mode
            // is present.
            if (_document != null && _document.PaymentType != null && _document.PaymentType.Id == 0 && _document.PaymentMode != null)
            {
                // A mode with 0 increment days picks the first type that is not sent to the
                // checking account and uses the NU mechanism. A mode with days picks the first
                // type sent to the checking account.
                if (_document.PaymentMode.IncrementDays == 0)
                {
                    // #VSTFSERVER 6723 - Estava a repor sempre a situação de não enviar para conta corrente no caso de nao encontarr o parametro de pagamento
                    paymentType = _paymentTypeList.FirstOrDefault(y => !y.SendToCheckingAccount && y.PaymentMechanism == PaymentMechanism.NU.ToString());
                }
                else
                {
                    // #VSTFSERVER 7231 - Cliente com forma de pagamento a prazo deve sugerir sempre "enviar para conta corrente"
                    paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);
                }

                if (paymentType != null)
                    SetPaymentType(paymentType);
            }

            // Bug #15120 - Para Clientes a prazos, defenir sempre pagamentos a apagrtir de conta corrente
            if (_document != null && _document.PaymentMode != null && _document.PaymentMode.IncrementDays > 0 && _document.PaymentType.SendToCheckingAccount == false)
            {
                // Select Payment Type from _paymentTypeList 
                // Have to be issue receipt and doesnt direct debit to add selece a payment in webportal or device moible the payment  type
                // #VSTFSERVER 7234 - Ao utilizar o Servidor Off-net no módulo de encomendas e consoante a parametrização dos clientes a forma de pagamento era associada erradamente  
                paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount && !y.IssueDirectDebit && !Utils.Extensions.IssueBankReceipt(y));
                // Credit modes (IncrementDays > 0) must post to the checking account. The
                // preferred type posts there without direct debit or bank receipt. If none exists,
                // the first checking-account type is taken. If that also fails, the payment type
                // stays as it was.
                if (paymentType == null)
                {
                    paymentType = _paymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);
                }

                if (paymentType != null)
                    SetPaymentType(paymentType);
            }
        }

        /// <summary>
        /// Generate details for covenant document
        /// </summary>
        /// <param name="agreement"></param>
        /// <returns></returns>
        private bool GenerateDetailsCovenantDocument(CovenantsAgreement agreement)
        {
            // The below-cost check is switched off on the shared DetailManager and is not restored
            // afterwards.
            DetailManager.ValidateSalesBelowCostPrice = false;

            foreach (CovenantAgreementItem item in agreement.ItemList)
            {
                string attributes_key = item.AttributesKey;
                // FindItem can change attributes_key through the ref, and SetItem uses the updated
                // key.
                ItemBE artigos = DetailManager.FindItem(item.ItemKeyId, false, false, ref attributes_key, null);

                if (artigos is not null)
                {
                    DetailManager.Init(false, false);
                    // Stock is only validated here, and child details are reset. No updateStock or
                    // bulk flags are used, unlike the count path.
                    var flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.resetChildDetails;
                    DetailManager.SetItem(artigos, ItemAttributeElement.FromKey(attributes_key), flags);

                    #region VSTFSERVER-6011 Convenio Faturação indexado ao ARTIGO

                    DetailManager.SetQuantity(item.Quantity, true, true);

                    // Runs after the quantity is set. Composite items must be closed composites,
                    // or an exception is thrown.
                    SetItemComponentsToCurrentDetail();

                    // As with the document description, an item description over 200 characters
                    // throws, with the item key in the message.
                    if (item.Description.Length > 200)
                        throw new DocumentValidationException(Language.Translate(45821, artigos.KeyId));

                    DetailManager.SetItemDescription(item.Description);

                    if (item.Discount > 0)
                    {
                        //VSTFSERVER-6012 Folha de Rosto - Convenio de Encomenda (Desconto🡪 Total)
                        FunctionResponse response = DetailManager.SetTotalDiscountPercentage(item.Discount);

                        // A rejected discount marks the agreement invalid and appends the error
                        // list to agreement.Validate before returning false. Details committed
                        // earlier are kept.
                        if (!response.Success)
                        {
                            agreement.IsValid = false;
                            agreement.Validate = agreement.Validate == null ? string.Join("\n", response.ErrorList) : agreement.Validate + string.Join("\n", response.ErrorList);

                            return false;
                        }
                    }

                    // The price is applied after the discount and just before commit, so the
                    // agreement's price type decides the final unit price.
                    SetDetailPriceFromCovenantAgreement(agreement, item);

                    // Unlike the other commits in this class, the third argument here is false.
                    DetailManager.Commit(false, true, false);

                    #endregion
                }
                else
                {
                    // An item that cannot be found throws, unless its key is "=". That key is
                    // skipped silently.
                    if (item.ItemKeyId != "=")
                        throw new DocumentValidationException(string.Format(Language.Translate(40963), item.ItemKeyId));
                }
            }

            return true;
        }

        /// <summary>
        /// Renew price in detail manager
        /// </summary>
        /// <param name="agreement"></param>
        /// <param name="item"></param>
        private void SetDetailPriceFromCovenantAgreement(CovenantsAgreement agreement, CovenantAgreementItem item)
        {
            // Tax-included documents take price lines from the RetailPrice fields, and other
            // documents from the NetPrice fields. Manual prices behave the same in both branches.
            if (_document.HasTaxIncludedPrices)
            {
                switch (agreement.PriceType)
                {
                    // Indifferent keeps whatever price SetItem produced.
                    case CovenantAgreementPrices.Indifferent:
                        break;
                    case CovenantAgreementPrices.Manual:
                        // A manual UnitPrice is read as tax-included or net according to the
                        // agreement's WithTax flag, whatever the document's own price mode.
                        if (agreement.WithTax)
                        {
                            DetailManager.SetTaxIncludedPrice(item.UnitPrice);
                        }
                        else
                        {
                            DetailManager.SetNetPrice(item.UnitPrice);
                        }
                        break;
                    // PLine1 to PLine5 map to RetailPrice1 to RetailPrice5 of the current detail's
                    // item. Any other enum value leaves the price unchanged.
                    case CovenantAgreementPrices.PLine1:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice1);
                        break;
                    case CovenantAgreementPrices.PLine2:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice2);
                        break;
                    case CovenantAgreementPrices.PLine3:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice3);
                        break;
                    case CovenantAgreementPrices.PLine4:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice4);
                        break;
                    case CovenantAgreementPrices.PLine5:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.RetailPrice5);
                        break;
                }
            }
            else
            {
                switch (agreement.PriceType)
                {
                    case CovenantAgreementPrices.Indifferent:
                        break;
                    case CovenantAgreementPrices.Manual:
                        if (agreement.WithTax)
                        {
                            DetailManager.SetTaxIncludedPrice(item.UnitPrice);
                        }
                        else
                        {
                            DetailManager.SetNetPrice(item.UnitPrice);
                        }
                        break;
                    // In this branch the same price lines map to NetPrice1 to NetPrice5.
                    case CovenantAgreementPrices.PLine1:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice1);
                        break;
                    case CovenantAgreementPrices.PLine2:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice2);
                        break;
                    case CovenantAgreementPrices.PLine3:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice3);
                        break;
                    case CovenantAgreementPrices.PLine4:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice4);
                        break;
                    case CovenantAgreementPrices.PLine5:
                        DetailManager.SetPrice(DetailManager.CurrentDetail.Item.NetPrice5);
                        break;
                }
            }
        }

        /// <summary>
        /// Adiciona os componentes da ficha de artigo atual para o detalhe atual
        /// </summary>
        private void SetItemComponentsToCurrentDetail()
        {
            // #VSTFSERVER 9145: Try to fill details with bom components 
            if (DetailManager.CurrentDetail.Item.ItemType != (int)ItemType.Composite)
                return;

            // Composite items must be closed. An open composite throws a detail validation
            // exception naming the item key.
            if (!DetailManager.CurrentDetail.Item.ClosedComposite)
                throw new DetailValidationException(Language.Translate(47091, DetailManager.CurrentDetail.ItemKeyId));

            // The current detail's composite handling is done in bulk-operation mode.
            // FillDocumentReferences later reads the resulting detail components.
            DetailManager.HandleCompositeItemForBulkOperation();
        }
    }
}
