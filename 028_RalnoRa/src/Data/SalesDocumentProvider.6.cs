using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data {
    /// <summary>
    /// performs all database operation related to sales documents and suspended sales documents
    /// </summary>
    public partial class SalesDocumentProvider {
        /// <summary>
        /// OLD VERSION NonFiscalData (INTERNAL USE)
        /// </summary>
        /// <param name="transaction"></param>
        public bool SaveNonFiscalData(ItemTransactionDocument transaction) {
            _currentDb.StartTransaction();
            DbParameter[] parameters = new DbParameter[4];
            parameters[0] = _currentDb.CreateParameter("@p_extradocreference", transaction.ExtraDocReference);
            parameters[1] = _currentDb.CreateParameter("@p_paymenttypeid", transaction.PaymentType.Id);
            parameters[2] = _currentDb.CreateParameter("@p_duevalue", transaction.DueValue);
            parameters[3] = _currentDb.CreateParameter("@p_guid", transaction.Guid);
            string sqlQuery = "Update documentsHeaders set extradocreference = @p_extradocreference, PaymentType = @p_paymenttypeid, DueValue = @p_duevalue where guid = @p_guid;";

            int currentCheckingAccountFlow = transaction.TypeEntity.CheckingAccountFlow;
            // Rectifying invoice types get their flow from SetRectifyingTransactionDueValue, which
            // also adjusts the due value before the header update runs. "DCP" takes the flow
            // stored on the document, and every other type takes the flow from its document type.
            if (transaction.InvoiceType == "FRT" || transaction.InvoiceType == "RTF") {
                currentCheckingAccountFlow = SetRectifyingTransactionDueValue(transaction);
            } else if (transaction.InvoiceType.Equals("DCP")) {
                currentCheckingAccountFlow = transaction.CheckingAccountFlow;
            }

            // Stamps each payment detail, and any bank or voucher detail that has a Guid, with
            // this document's number, series and type. This must happen before the
            // delete-and-reinsert below, which writes these objects under that key.
            foreach (InvoicePaymentDetailsBE paymentDetailsBE in transaction.PaymentDetails) {
                // The only effect is on the @p_paymenttypeid parameter object. The header update
                // has not run yet, so it writes the payment type id of the last payment detail,
                // not transaction.PaymentType. With no payment details, the document's own payment
                // type is kept.
                parameters[1].Value = paymentDetailsBE.PaymentTypeId;
                paymentDetailsBE.InvoiceNumber = transaction.Number;
                paymentDetailsBE.SerieId = transaction.Series;
                paymentDetailsBE.DocumentTypeId = transaction.Type;
                if (paymentDetailsBE.PaymentBankDetail != null && paymentDetailsBE.PaymentBankDetail.Guid != Guid.Empty) {
                    paymentDetailsBE.PaymentBankDetail.Number = transaction.Number;
                    paymentDetailsBE.PaymentBankDetail.SerieId = transaction.Series;
                    paymentDetailsBE.PaymentBankDetail.DocumentTypeId = transaction.Type;
                }
                if (paymentDetailsBE.VoucherPaymentDetail != null && paymentDetailsBE.VoucherPaymentDetail.Guid != Guid.Empty) {
                    paymentDetailsBE.VoucherPaymentDetail.DocNumber = transaction.Number;
                    paymentDetailsBE.VoucherPaymentDetail.DocSerieId = transaction.Series;
                    paymentDetailsBE.VoucherPaymentDetail.DocTypeId = transaction.Type;
                }
            }

            // Everything from here until the commit runs in one database transaction. Any
            // exception rolls it all back and the method returns false instead of throwing.
            try {
                _currentDb.ExecuteCommand(sqlQuery, parameters);

                // Extended-table data is written only when the default program is RalnoRa and the
                // database is PostgreSQL. The exact runtime type is compared, so a subclass of
                // these document types matches no branch.
                if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                    if (transaction.GetType() == typeof(SalesDocument)) {
                        ExtendableObjectDataProvider<SalesDocument> extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                        extendableDocumentProvider.Save((SalesDocument)transaction, false);
                        //Apagar e inserir os detalhes na tabela estendida
                        extendableDocumentProvider.DeleteAllDetails(transaction.Guid);
                        extendableDocumentProvider.SaveExtraTableReference((SalesDocument)transaction, false);
                    } else if (transaction.GetType() == typeof(PurchaseDocument)) {
                        ExtendableObjectDataProvider<PurchaseDocument> extendableDocumentProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);
                        extendableDocumentProvider.Save((PurchaseDocument)transaction, false);
                        //Apagar e inserir os detalhes na tabela estendida
                        extendableDocumentProvider.DeleteAllDetails(transaction.Guid);
                        extendableDocumentProvider.SaveExtraTableReference((PurchaseDocument)transaction, false);
                    } else if (transaction.GetType() == typeof(StockDocument)) {
                        ExtendableObjectDataProvider<StockDocument> extendableDocumentProvider = new ExtendableObjectDataProvider<StockDocument>(_currentDb);
                        extendableDocumentProvider.Save((StockDocument)transaction, false);
                        //Apagar e inserir os detalhes na tabela estendida
                        extendableDocumentProvider.DeleteAllDetails(transaction.Guid);
                        extendableDocumentProvider.SaveExtraTableReference((StockDocument)transaction, false);
                    }
                }

                // Extra data is replaced, not updated. The old row is always deleted, and a new
                // one is written only when ExtraInfo has data, so clearing ExtraInfo removes the
                // stored row.
                DeleteHeaderExtraData(transaction.Guid);
                if (transaction.ExtraInfo.HasData()) {
                    InsertHeaderExtraData(transaction);
                }

                // OLD (SAVE PAYMENT DETAILS)
                InvoicePaymentDetailProvider paymentDetailProvider = new InvoicePaymentDetailProvider(_currentDb);
                // Payment detail headers are deleted by document type, series and number, then
                // reinserted. That is why the key was stamped on each detail above.
                paymentDetailProvider.DeleteAllForDocument(transaction.Type, transaction.Series, transaction.Number);
                paymentDetailProvider.InsertInvoicePaymentDetailsHeadersList(transaction.PaymentDetails);

                // Bank and voucher details are saved only when they exist and carry a non-empty
                // Guid. This is the same condition used when they were stamped.
                foreach (InvoicePaymentDetailsBE paymentDetailsBE in transaction.PaymentDetails) {
                    if (paymentDetailsBE.PaymentBankDetail != null && paymentDetailsBE.PaymentBankDetail.Guid != Guid.Empty) {
                        PaymentBankDetailsProvider paymentBankDetailsProvider = new PaymentBankDetailsProvider(_currentDb);
                        paymentBankDetailsProvider.Save(paymentDetailsBE.PaymentBankDetail, true);
                    }

                    if (paymentDetailsBE.VoucherPaymentDetail != null && paymentDetailsBE.VoucherPaymentDetail.Guid != Guid.Empty) {
                        VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                        voucherPaymentDetailProvider.Save(paymentDetailsBE.VoucherPaymentDetail, true);

                        // Saving Voucher
                        if (paymentDetailsBE.VoucherPaymentDetail.Voucher != null) {
                            // The voucher's spent value grows by the paid amount every time this
                            // method runs. Saving the same document twice adds the amount twice.
                            // For example, a 10.00 payment on a voucher with 5.00 spent gives
                            // 15.00, then 25.00 on a second save.
                            paymentDetailsBE.VoucherPaymentDetail.Voucher.SpentValue += paymentDetailsBE.VoucherPaymentDetail.Amount;
                            // This provider is built without _currentDb, unlike the others here.
                            // Its save may therefore run outside this transaction and not be
                            // undone by the rollback.
                            VoucherProvider provider = new VoucherProvider();
                            provider.Save(paymentDetailsBE.VoucherPaymentDetail.Voucher, false);
                        }
                    }
                }
                Guid transactionGuid = transaction.Guid;
                var businessAccountLedgerProvider = new BusinessAccountLedgerProvider(_currentDb);
                // Ledger rows for this document are removed before GenerateLedger rebuilds them.
                // This keeps a repeated save from duplicating entries.
                businessAccountLedgerProvider.DeleteByDocumentGuid(transactionGuid);
                GenerateLedger(transaction);

                //Issue the voucher
                if (transaction.HasIssuedVoucher) {
                    new VoucherProvider(_currentDb).UpdateFromDocGuid(transaction.IssuedVoucher);
                }

                ItemCostChangesProvider itemCostChangeProvider = new ItemCostChangesProvider(_currentDb);

                // Only the extended-table data of each line is saved here, under the same program
                // and database condition as the header. The lines' own rows are not rewritten.
                for (int i = 0; i < transaction.Details.Count; i++) {
                    SalesDocumentDetail body = transaction.Details[i];
                    body.DocumentGuid = transaction.Guid;

                    if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                        ExtendableObjectDataProvider<SalesDocumentDetail> extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                        extendableDocumentProvider.Save(body, true);
                        extendableDocumentProvider.SaveExtraTableReference(body, false);
                    }
                }

                // Checking-account posting is skipped for these invoice types and for document
                // type 3. All other documents are posted as credit or debit, or removed from the
                // account, according to the flow.
                if (!transaction.TypeEntity.InvoiceType.Equals("FR")
                    && !transaction.TypeEntity.InvoiceType.Equals("GT")
                    && !transaction.TypeEntity.InvoiceType.Equals("GR")
                    && !transaction.TypeEntity.InvoiceType.Equals("GA")
                    && !transaction.TypeEntity.InvoiceType.Equals("GC")
                    && !transaction.TypeEntity.InvoiceType.Equals("GD")
                    && transaction.TypeEntity.DocumentType != 3) {
                    DocumentHeaderBE header = new DocumentHeaderBE();


                    header.FromItemTransaction(transaction);
                    // The header keeps the flow as computed above. The swap below only changes
                    // which account side is used.
                    header.CheckingAccountFlow = currentCheckingAccountFlow;

                    // A negative paid amount reverses the direction: flow 2 becomes 1 and 1
                    // becomes 2. Any other value is left as it is and leads to deletion from the
                    // checking account.
                    if (transaction.PaidAmount < 0) {
                        if (currentCheckingAccountFlow == 2) {
                            currentCheckingAccountFlow = 1;
                        } else if (currentCheckingAccountFlow == 1) {
                            currentCheckingAccountFlow = 2;
                        }
                    }

                    if (currentCheckingAccountFlow == 2) {
                        // A false return from SendToCheckingAccount is turned into an exception so
                        // that the catch below rolls back the whole save.
                        if (!SendToCheckingAccount(header, CheckingAccountType.Credit, transaction.TypeEntity.Description, transaction.Entity, false)) {
                            throw new Exception("SendToCheckingAccount Error");
                        }
                    } else if (currentCheckingAccountFlow == 1) {
                        if (!SendToCheckingAccount(header, CheckingAccountType.Debit, transaction.TypeEntity.Description, transaction.Entity, false)) {
                            throw new Exception("SendToCheckingAccount Error");
                        }
                    } else {
                        DeleteFromCheckingAccount(header);
                    }
                }

                // Loyalty points are recorded only for document type 0 whose type entity has a
                // non-zero checking-account flow. The test uses the type's own flow, not the
                // recomputed one.
                if (transaction.TypeEntity.DocumentType == 0 && transaction.TypeEntity.CheckingAccountFlow != 0) {
                    EntityPointsLedgerProvider entityPointsLedgerProvider = new EntityPointsLedgerProvider(_currentDb);
                    entityPointsLedgerProvider.Save(transaction);
                }

                _currentDb.CommitTransaction();

                // Update listeners are notified only after a successful commit, so they never see
                // a save that was rolled back.
                DataOperationsManager.OnUpdate(transaction);

            } catch (Exception e) {
                _currentDb.RollbackTransaction();
                Log.Write(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// OLD VERSION SaveSuspended (INTERNAL USE)
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="isNew"></param>
        public bool SaveSuspended(ItemTransactionDocument transaction, bool isNew) {
            // One transaction covers the header, relations, references and every line. Each catch
            // rolls it back and returns false.
            _currentDb.StartTransaction();

            DocumentHeaderBE header = new DocumentHeaderBE();
            DocumentBodyBE body;
            int currentCheckingAccountFlow = transaction.TypeEntity.CheckingAccountFlow;

            // Update Header
            header.EntityKeyId = transaction.Entity.KeyId;
            header.EntityDescription = transaction.Entity.Name;
            header.EntityVat = transaction.Entity.Vat;
            // Address lines 1 and 2 are joined with a single space. When line 2 is empty, a
            // trailing space is left.
            header.EntityAddress = transaction.Address.Line1 + " " + transaction.Address.Line2;
            header.EntityCity = transaction.Address.City;
            header.EntityPostalCode = transaction.Address.PostalCode;
            header.EntityState = transaction.Address.StateOrProvince;
            header.AdvancementAmount = transaction.AdvancementAmount;
            header.CreationDate = transaction.CreateDate;
            // A parked document has no separate close date, so it takes the creation date.
            header.CloseDate = transaction.CreateDate;
            header.CurrencyId = transaction.Currency.Id;
            header.CurrencyRate = transaction.Currency.EuroConvertionRate;
            header.Guid = transaction.Guid;
            header.HasTaxIncludedPrices = transaction.HasTaxIncludedPrices;
            header.TotalDiscounts = transaction.TotalDiscountAmount;
            header.DiscountValue = transaction.HeaderDiscountPercentage.TotalPercentage;
            header.DiscountPercent1 = transaction.HeaderDiscountPercentage.Percentage1;
            header.DiscountPercent2 = transaction.HeaderDiscountPercentage.Percentage2;
            header.DiscountPercent3 = transaction.HeaderDiscountPercentage.Percentage3;
            header.TotalHoldingTaxes = transaction.HoldingTaxAmount;
            header.HoldingTaxValue = transaction.HoldingTaxPercentage;
            header.LineDiscountAmount = transaction.LineDiscountAmount;
            header.Number = transaction.Number;
            header.OsDate = transaction.OsDate;
            header.PaidAmount = transaction.PaidAmount;
            header.SerieId = transaction.Series;
            header.SignatureHashPT = transaction.SignatureHashPT;
            header.SignatureStampPT = transaction.SignatureStampPT;
            header.SignatureVersionPT = transaction.SignatureVersionPT;
            header.TotalTaxes = transaction.TotalTaxes;
            header.TotalTaxAmount = transaction.TotalTaxAmount;
            header.TotalNetAmount = transaction.TotalNetAmount;
            header.TotalIncome = transaction.TotalIncome;
            header.Total = transaction.TotalAmount;
            header.DocumentTypeId = transaction.Type;
            header.PaymentModeId = transaction.PaymentMode.Id;
            header.PaymentType = transaction.PaymentType.Id;
            header.DueDate = transaction.DueDate;
            header.LoadPlaceDate = transaction.LoadPlaceDate;
            header.UnloadPlaceDate = transaction.UnloadPlaceDate;
            header.LoadPlaceDescription = (transaction.HasLoadPlace) ? transaction.LoadPlace.SetAddress() : "";
            header.UnloadPlaceDescription = (transaction.HasUnloadPlace) ? transaction.UnloadPlace.SetAddress() : "";
            header.Obs = transaction.Observation;
            header.CarrierDescription = transaction.CarrierDescription;
            header.PaymentDivisionDiscount = 0;
            header.NumberCopies = transaction.NumbersCopies;
            header.SubTotalReference = string.Empty;
            header.DocumentCopy = true;
            header.Terminal = IniFile.Terminal;
            header.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            header.NumberPersons = 0;
            header.IdShop = IniFile.TerminalConfiguration.IdShop;
            header.StatusReason = (transaction.StatusReason);
            header.EmissionReason = (transaction.EmissionReason);
            header.ATDocCodeId = transaction.ATDocCodeId;
            header.Deleted = transaction.Deleted;
            header.Shift = GlobalVars.GlobalXConfigBE.Shift;
            // The sale zone area is filled with the terminal value, the same value as Terminal.
            header.SaleZoneAreaObjectId = IniFile.Terminal;
            header.CreationUserId = transaction.SalesManId;
            header.CloseUserId = transaction.SalesManId;
            header.DueValue = transaction.DueValue;
            header.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
            header.DocReference = transaction.ExternalDocumentPrimaryKey.ConcatenatedString;
            header.EntityAddressId = transaction.EntityAddressId;
            header.EntityCountry = transaction.Address.Country;
            header.ExtraDocReference = transaction.ExtraDocReference;
            header.CashierFlow = transaction.CashierFlow;
            header.CheckingAccountFlow = currentCheckingAccountFlow;
            header.DocumentKeyId = transaction.DocumentKeyId;
            header.InvoiceType = transaction.InvoiceType;
            header.TaxRegionId = transaction.TaxRegion.Id;
            header.ClientVat = transaction.ClientVat;
            header.CheckSum = transaction.CheckSum;

            // The extended-table calls cast to SalesDocument without a type check. Under the
            // RalnoRa and PostgreSQL condition, any other document type throws an
            // InvalidCastException, which rolls back.
            try {
                // from Save 
                if (isNew) {
                    DocumentHeaderInsert(header, "SuspendedDocumentsHeaders");
                    if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                        ExtendableObjectDataProvider<SalesDocument> extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                        extendableDocumentProvider.Save((SalesDocument)transaction, false);
                        extendableDocumentProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);
                    }
                } else {
                    ExtendableObjectDataProvider<SalesDocument> extendableDocumentProvider;
                    // from Save 
                    if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                        extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                        extendableDocumentProvider.Save((SalesDocument)transaction, false);
                        extendableDocumentProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);
                        // An existing parked document has its lines, attributes, batches and
                        // references of type Unknown wiped before the header update. The lines are
                        // then reinserted from transaction.Details.
                        extendableDocumentProvider.DeleteAllSuspendedDetails(transaction.Guid.ToString());
                    }
                    string sqlDelete = "Delete from SuspendedDocumentsBodys Where DocumentGuid = @p_docGuid";
                    DbParameter[] p = new DbParameter[1];
                    p[0] = _currentDb.CreateParameter("@p_docGuid", transaction.Guid);
                    _currentDb.ExecuteCommand(sqlDelete, p);

                    DeleteDocumentDetailsAttributes(transaction.Guid);
                    DeleteDetailBatches(transaction.Guid);
                    DocumentHeaderUpdate(header, "SuspendedDocumentsHeaders");
                    DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider(_currentDb);
                    documentReferenceProvider.DeleteAllForDocument(transaction.Guid, DocumentRelationType.Unknown);
                }

                // The origin relation is saved only when the number, series and type are all
                // positive. A zero in any one of them means there is no origin.
                if (transaction.OriginReference.Number > 0 && transaction.OriginReference.Series > 0 && transaction.OriginReference.Type > 0) {
                    DocumentsRelationsBE documentRelatestion = new DocumentsRelationsBE();
                    documentRelatestion.DocumentTypeId = transaction.Type;
                    documentRelatestion.SerieId = transaction.Series;
                    documentRelatestion.Number = transaction.Number;
                    documentRelatestion.RelatedDocumentTypeId = transaction.OriginReference.Type;
                    documentRelatestion.RelatedSerieId = transaction.OriginReference.Series;
                    documentRelatestion.RelatedNumber = transaction.OriginReference.Number;

                    DocumentsRelationsProvider documentsRelationsProvider = new DocumentsRelationsProvider(_currentDb);
                    documentsRelationsProvider.Save(documentRelatestion, true);
                }

                if (transaction.DocumentReferences != null && transaction.DocumentReferences.Count > 0) {
                    DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider(_currentDb);
                    bool deleteInventory = false;
                    MobileDocumentProvider mobileDocumentProvider = new MobileDocumentProvider(_currentDb);

                    // References of type MobileItemReference are not stored. Instead, the mobile
                    // item they point to is deleted.
                    foreach (DocumentReferenceBE reference in transaction.DocumentReferences) {
                        //MobileItemReference is used as the way to identify a transaction as coming from a mobile device path
                        if (reference.RelationType != DocumentRelationType.MobileItemReference) {
                            documentReferenceProvider.Save(reference, true);
                        } else {
                            //mobile documents in an "inventory" are deleted immediately
                            deleteInventory = true;
                            mobileDocumentProvider.DeleteItem(reference.OriginBodyGuid);
                        }
                    }

                    //if any of the mobile documents had the type inventory all the empty inventories are deleted
                    if (deleteInventory) {
                        // Runs once after the loop, and only when at least one mobile item was
                        // deleted.
                        mobileDocumentProvider.DeleteEmptyInventories();
                    }
                }

            } catch (Exception e) {
                _currentDb.RollbackTransaction();
                Log.Write(e);
                return false;
            }

            // Update Body
            for (int i = 0; i < transaction.Details.Count; i++) {
                // Lines are inserted outside the try above, inside the same open transaction.
                // LineNumber is 1-based from the list order.
                body = new DocumentBodyBE();
                SalesDocumentDetail aux = transaction.Details[i];
                aux.DocumentGuid = transaction.Guid;

                // from Save 
                if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                    ExtendableObjectDataProvider<SalesDocumentDetail> extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                    extendableDocumentProvider.Save(aux, true);
                    extendableDocumentProvider.SaveExtraTableReference(aux, true);
                }

                body.HoldingTaxValue = aux.HoldingTaxPercentage;
                body.TotalHoldingTaxes = aux.HoldingTaxAmount;
                body.Number = header.Number;
                body.SerieId = header.SerieId;
                body.DocumentTypeId = header.DocumentTypeId;
                body.DestinationWarehouse = aux.DestinationWarehouse;
                body.TotalDiscounts = aux.DiscountAmount + aux.HeaderDiscountAmount;
                body.HeaderDiscountAmount = aux.HeaderDiscountAmount;
                body.DiscountValue = header.DiscountValue;
                // A discount whose text is longer than 8 characters is rounded to 6 decimals, away
                // from zero. For example, 12.3456789 becomes 12.345679, while 12.5 is stored as
                // "12.5".
                body.Discount = (aux.DiscountPercent.TotalPercentage.ToString().Length <= 8) ? aux.DiscountPercent.TotalPercentage.ToString() : Math.Round(aux.DiscountPercent.TotalPercentage, 6, MidpointRounding.AwayFromZero).ToString();
                body.DiscountPercent1 = aux.DiscountPercent.Percentage1;
                body.DiscountPercent2 = aux.DiscountPercent.Percentage2;
                body.DiscountPercent3 = aux.DiscountPercent.Percentage3;
                body.DocumentGuid = header.Guid;
                body.Guid = aux.Guid;
                body.ItemKeyId = aux.Item.KeyId;
                body.ItemDescription = aux.Item.Description;
                body.ItemType = aux.Item.ItemType;
                body.ItemGroupId = aux.ItemGroup == null ? 0 : aux.ItemGroup.Id;
                body.LineNumber = i + 1;
                body.ParentGuid = aux.ParentGuid;
                body.RetailPrice = aux.Price.TaxIncludedPrice;
                body.NetPrice = aux.Price.NetPrice;
                body.Quantity = aux.Quantity;
                body.TotalTaxAmount = aux.TotalTaxAmount;
                body.TotalTaxes = aux.TotalTaxes;
                body.TaxId = aux.TaxValue.Id;
                body.TaxType = aux.TaxValue.TaxType;
                body.TaxValue = aux.TaxValue.Tax;
                body.TaxCode = aux.TaxValue.TaxCode;
                body.TotalAmount = aux.TotalAmount;
                body.Total = aux.Total;
                body.TotalIncome = aux.TotalIncome;
                body.TotalNetAmount = aux.TotalNetAmount;
                body.PaymentType = header.PaymentType;
                body.Deleted = header.Deleted;
                body.DeletedDate = DateTime.MinValue;
                body.Bar = IniFile.TerminalConfiguration.Bar;
                body.IdShop = IniFile.TerminalConfiguration.IdShop;
                body.ReasonsCancellation = 0;
                body.Observation = string.Empty;
                body.IsOffer = aux.IsOffer;
                body.CurrencyId = header.CurrencyId;
                body.CurrencyRate = header.CurrencyRate;
                body.OriginWarehouse = aux.OriginWarehouse;
                body.DestinationWarehouse = aux.DestinationWarehouse;
                body.PaymentDivisionDiscount = 0;
                body.CloseUserId = aux.UserId;
                body.CreationUserId = aux.UserId;
                // header.Session is never set in this method, so each line gets the default value
                // of the header object.
                body.Session = header.Session;
                body.Shift = header.Shift;
                body.Terminal = header.Terminal;
                body.NumDocCX = header.NumDocCX;
                body.SaleZoneAreaObjectId = header.SaleZoneAreaObjectId;
                body.OrderNumber = GlobalVars.GlobalXConfigBE.OrderCounter;
                body.SessionDate = aux.SystemEntryDate;
                body.CreationDate = aux.SystemEntryDate;
                body.ClosedDate = header.CreationDate;
                body.SortNumber = 1;
                body.SortLevel = 1;
                body.EntityKeyId = header.EntityKeyId;
                body.TaxPointDate = aux.TaxPointDate;
                body.Commission = aux.Commission;
                body.StockFlow = (int)aux.StockFlow;
                body.StockBehavior = (int)aux.StockBehavior;
                body.LastCostPrice = aux.LastCostPrice;
                body.AverageCostPrice = aux.AverageCostPrice;
                body.VolumeCount = aux.VolumeCount;
                body.Measure1 = aux.ItemMeasure.Measure1;
                body.Measure2 = aux.ItemMeasure.Measure2;
                body.Measure3 = aux.ItemMeasure.Measure3;

                // A failure on any line rolls back the header and all lines already inserted.
                try {
                    _currentDb.DocumentBodyInsert(body, "SuspendedDocumentsBodys");
                    InsertDetailAttributes(aux);
                } catch (Exception ex) {
                    _currentDb.RollbackTransaction();
                    Log.Write(ex);
                    return false;
                }
            }

            try {
                _currentDb.CommitTransaction();
            } catch (Exception e) {
                _currentDb.RollbackTransaction();
                Log.Write(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// OLD VERSION DeleteSuspendedTransaction (INTERNAL USE)
        /// </summary>
        /// <param name="documentGuid"></param>
        public void DeleteSuspendedTransaction(Guid documentGuid) {

            // Extended details are removed first, under the same program and database condition as
            // when they were saved.
            if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DataBaseSystemType.POSTGRE) {
                ExtendableObjectDataProvider<SalesDocument> extendableDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                extendableDocumentProvider.DeleteAllSuspendedDetails(documentGuid.ToString());
            }

            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", documentGuid);
            // The header and its lines are deleted in one command with the same parameter. The
            // attributes, batches and serial numbers that follow are deleted separately, and this
            // method opens no transaction of its own.
            string sqlQuery = "Delete from SuspendedDocumentsHeaders Where guid = @p_guid; " +
                        "Delete from SuspendedDocumentsBodys Where DocumentGuid = @p_guid;";

            _currentDb.ExecuteCommand(sqlQuery, parameters);

            DeleteDocumentDetailsAttributes(documentGuid);
            DeleteDetailBatches(documentGuid);
            _itemSerialNumberDetailProvider.Delete(documentGuid);
        }

        /// <summary>
        /// OLD VERSION DeleteHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="documentGuid"></param>
        private void DeleteHeaderExtraData(Guid documentGuid) {
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", documentGuid);
            string sqlQuery = "Delete from DocumentsHeadersExtraData where guid=@p_guid;";
            _currentDb.ExecuteCommand(sqlQuery, parameters);
        }

        /// <summary>
        /// OLD VERSION InsertHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="document"></param>
        private void InsertHeaderExtraData(ItemTransactionDocument document) {
            if (document == null) {
                return;
            }
            // Null references are stored as an empty string for the entity and item keys and as 0
            // for the tax id, so the insert never passes null for these columns.
            DbParameter[] parameters = new DbParameter[9];
            parameters[0] = _currentDb.CreateParameter("@p_Guid", document.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_InvoiceEntity", document.ExtraInfo.InvoiceEntity != null ? document.ExtraInfo.InvoiceEntity.KeyId : "");
            parameters[2] = _currentDb.CreateParameter("@p_InsuranceDedutibleItem", document.ExtraInfo.InsuranceDedutibleItem != null ? document.ExtraInfo.InsuranceDedutibleItem.KeyId : "");
            parameters[3] = _currentDb.CreateParameter("@p_InsuranceDeductibleTax", document.ExtraInfo.InsuranceDeductibleTax != null ? document.ExtraInfo.InsuranceDeductibleTax.Id : 0);
            parameters[4] = _currentDb.CreateParameter("@p_InsuranceDeductibleAmount", document.ExtraInfo.InsuranceDeductibleAmount);
            parameters[5] = _currentDb.CreateParameter("@p_InsuranceDeductibleNetAmount", document.ExtraInfo.InsuranceDeductibleNetAmount);
            parameters[6] = _currentDb.CreateParameter("@p_BusinessAccountId", document.ExtraInfo.BusinessAccountId);
            parameters[7] = _currentDb.CreateParameter("@p_Status", document.ExtraInfo.Status);
            parameters[8] = _currentDb.CreateParameter("@p_ServiceOrderGuid", document.ExtraInfo.ServiceOrderGuid);
            string sqlQuery = "insert into DocumentsHeadersExtraData(Guid, InvoiceEntity, InsuranceDedutibleItem, InsuranceDeductibleTax, InsuranceDeductibleAmount, InsuranceDeductibleNetAmount, BusinessAccountId, Status, ServiceOrderGuid) " +
                                      "Values (@p_Guid, @p_InvoiceEntity, @p_InsuranceDedutibleItem, @p_InsuranceDeductibleTax, @p_InsuranceDeductibleAmount, @p_InsuranceDeductibleNetAmount, @p_BusinessAccountId, @p_Status, @p_ServiceOrderGuid);";
            _currentDb.ExecuteCommand(sqlQuery, parameters);
        }

        /// <summary>
        /// OLD VERSION FillHeaderExtraData (INTERNAL USE)
        /// </summary>
        /// <param name="document"></param>
        private void FillHeaderExtraData(ItemTransactionDocument document) {
            if (document == null) {
                return;
            }
            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_guid", document.Guid);
            string sqlQuery = "select * from DocumentsHeadersExtraData where guid=@p_guid;";
            // When no row is found, the document's ExtraInfo is left unchanged.
            DataRow dr = _currentDb.GetDataRow(sqlQuery, parameters);
            if (dr != null) {
                // Entity and item keys are resolved only through the global dictionaries. A key
                // missing there is ignored, not loaded.
                if (!dr.IsNull("InvoiceEntity") && GlobalVars.GlobalDictionaryEntities.ContainsKey(dr["InvoiceEntity"].ToString())) {
                    document.ExtraInfo.InvoiceEntity = GlobalVars.GlobalDictionaryEntities[dr["InvoiceEntity"].ToString()];
                }
                if (!dr.IsNull("InsuranceDedutibleItem") && GlobalVars.GlobalDictionaryItems.ContainsKey(dr["InsuranceDedutibleItem"].ToString())) {
                    document.ExtraInfo.InsuranceDedutibleItem = GlobalVars.GlobalDictionaryItems[dr["InsuranceDedutibleItem"].ToString()];
                }
                if (!dr.IsNull("InsuranceDeductibleAmount")) {
                    document.ExtraInfo.InsuranceDeductibleAmount = StringUtils.StringToDecimal(dr["InsuranceDeductibleAmount"].ToString());
                }
                if (!dr.IsNull("InsuranceDeductibleNetAmount")) {
                    document.ExtraInfo.InsuranceDeductibleNetAmount = StringUtils.StringToDecimal(dr["InsuranceDeductibleNetAmount"].ToString());
                }
                if (!dr.IsNull("InsuranceDeductibleTax")) {

                    // The tax is matched by id in the global tax list. The TaxValue built from it
                    // copies tax, code and type but does not set its Id.
                    XConfigTaxesBE taxBE = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == Convert.ToInt32(dr["InsuranceDeductibleTax"].ToString()));
                    if (taxBE != null) {
                        document.ExtraInfo.InsuranceDeductibleTax = new TaxValue();
                        document.ExtraInfo.InsuranceDeductibleTax.Tax = taxBE.Tax;
                        document.ExtraInfo.InsuranceDeductibleTax.TaxCode = taxBE.TaxCode;
                        document.ExtraInfo.InsuranceDeductibleTax.TaxType = taxBE.TaxType;
                    }

                }
                if (!dr.IsNull("BusinessAccountId")) {
                    document.ExtraInfo.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
                }
                if (!dr.IsNull("Status")) {
                    document.ExtraInfo.Status = dr["Status"].ToString();
                }
                if (!dr.IsNull("ServiceOrderGuid")) {
                    // A stored value that is not a valid Guid makes the Guid constructor throw
                    // here, and this method has no catch.
                    document.ExtraInfo.ServiceOrderGuid = new Guid(dr["ServiceOrderGuid"].ToString());
                }
            }
        }
    }
}
