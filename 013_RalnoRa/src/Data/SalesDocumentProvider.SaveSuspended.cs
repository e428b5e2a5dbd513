/*
 * Writes a held ("suspended") sales, purchase or stock document to the suspended-document tables,
 * deletes one again, and upserts the header extra data shared by both. SaveSuspended opens a
 * database transaction and copies the document into a DocumentHeaderBE. It then inserts the header
 * or, for an existing document, clears the old body rows and side tables and updates the header.
 * Next it writes relation and reference rows, one body row per detail with its child and component
 * rows, and the header extra data, and commits only at the end. Extendable-object data is saved as
 * well only when the default program setting is Super and the database is MySQL.
 * InsertOrUpdateHeaderExtraData chooses an upsert statement or, on SQLite, a delete followed by an
 * insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

using Dapper;
using RalnoRa.License;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Returns true after a commit and false after any caught exception, which is rolled back
        /// and logged first. isNew picks between inserting a fresh header and replacing a header
        /// already stored under the same Guid. The document and its nested objects (Entity,
        /// Address, Currency, PaymentMode, PaymentType, TaxRegion, TypeEntity, OriginReference,
        /// HeaderDiscountPercentage, ExternalDocumentPrimaryKey, Details) are read without null
        /// checks. A null among them throws inside the try and ends as a rollback and false.
        /// </summary>
        public bool SaveSuspended(ItemTransactionDocument transaction, bool isNew)
        {
            // The transaction is started outside the try, so a failure here propagates to the
            // caller instead of being turned into false.
            _currentDb.StartTransaction();
            try
            {
                DocumentHeaderBE headerBE = new DocumentHeaderBE();
                DocumentBodyBE detailBE;

                // The checking-account flow is read from the document type entity, not from the
                // document, and is stored on the header near the end of the mapping.
                int tmp = 0;
                tmp = (transaction.TypeEntity.CheckingAccountFlow);

                // Every header field is filled before the detail loop because each body row copies
                // Number, SerieId, DocumentTypeId, currency, shift, NumDocCX, zone and entity from
                // headerBE rather than from the document.
                headerBE.EntityKeyId = transaction.Entity.KeyId;

                headerBE.EntityDescription = transaction.EntityName;
                headerBE.EntityVat = transaction.Entity.Vat;
                headerBE.EntityAddress = transaction.Address.Line1;
                headerBE.EntityCity = transaction.Address.City;
                headerBE.EntityPostalCode = transaction.Address.PostalCode;
                headerBE.EntityState = transaction.Address.StateOrProvince;
                headerBE.AdvancementAmount = transaction.AdvancementAmount;

                headerBE.CreationDate = transaction.CreateDate;
                // A suspended header gets its close date equal to its creation date.
                headerBE.CloseDate = transaction.CreateDate;
                headerBE.CurrencyId = transaction.Currency.Id;
                headerBE.CurrencyRate = transaction.Currency.EuroConvertionRate;
                headerBE.Guid = transaction.Guid;
                headerBE.HasTaxIncludedPrices = transaction.HasTaxIncludedPrices;
                headerBE.TotalDiscounts = transaction.TotalDiscountAmount;
                // DiscountValue holds the combined header discount, and each body row copies it;
                // the three component percentages are kept separately.
                headerBE.DiscountValue = transaction.HeaderDiscountPercentage.TotalPercentage;
                headerBE.DiscountPercent1 = transaction.HeaderDiscountPercentage.Percentage1;
                headerBE.DiscountPercent2 = transaction.HeaderDiscountPercentage.Percentage2;
                headerBE.DiscountPercent3 = transaction.HeaderDiscountPercentage.Percentage3;
                headerBE.TotalHoldingTaxes = transaction.HoldingTaxAmount;
                headerBE.HoldingTaxValue = transaction.HoldingTaxPercentage;
                headerBE.LineDiscountAmount = transaction.LineDiscountAmount;
                headerBE.Number = transaction.Number;
                headerBE.OsDate = transaction.OsDate;
                headerBE.PaidAmount = transaction.PaidAmount;
                headerBE.SerieId = transaction.Series;
                headerBE.SignatureHashPT = transaction.SignatureHashPT;
                headerBE.SignatureStampPT = transaction.SignatureStampPT;
                headerBE.SignatureVersionPT = transaction.SignatureVersionPT;
                headerBE.TotalTaxes = transaction.TotalTaxes;
                headerBE.TotalTaxAmount = transaction.TotalTaxAmount;
                headerBE.TotalNetAmount = transaction.TotalNetAmount;
                headerBE.TotalIncome = transaction.TotalIncome;
                headerBE.Total = transaction.TotalAmount;
                headerBE.DocumentTypeId = transaction.Type;

                headerBE.PaymentModeId = transaction.PaymentMode.Id;
                headerBE.PaymentType = transaction.PaymentType.Id;
                headerBE.DueDate = transaction.DueDate;
                headerBE.LoadPlaceDate = transaction.LoadPlaceDate;
                headerBE.UnloadPlaceDate = transaction.UnloadPlaceDate;

                // When the document type has no load place, the description is stored as an empty
                // string, not null; the unload place below follows the same rule.
                headerBE.LoadPlaceDescription = transaction.TypeEntity.HasLoadPlace()
                    ? FunctionValidation.SetAddress(transaction.LoadPlace)
                    : "";

                headerBE.UnloadPlaceDescription = transaction.TypeEntity.HasUnloadPlace()
                    ? FunctionValidation.SetAddress(transaction.UnloadPlace)
                    : "";
                headerBE.Obs = transaction.Observation;
                headerBE.CarrierDescription = transaction.CarrierDescription;
                // Values from here on are either fixed (no payment division discount, copy flag
                // set, terminal 0, no persons, no subtotal reference) or taken from the terminal
                // configuration.
                headerBE.PaymentDivisionDiscount = 0;
                headerBE.NumberCopies = transaction.NumbersCopies;
                headerBE.SubTotalReference = string.Empty;

                headerBE.DocumentCopy = true;
                headerBE.Terminal = 0;
                headerBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                headerBE.NumberPersons = 0;
                headerBE.IdShop = IniFile.TerminalConfiguration.IdShop;
                headerBE.StatusReason = transaction.StatusReason;
                headerBE.EmissionReason = transaction.EmissionReason;

                headerBE.ATDocCodeId = transaction.ATDocCodeId;

                headerBE.Deleted = transaction.Deleted;
                headerBE.Shift = GlobalVars.GlobalXConfigBE.Shift;

                // The zone/area id comes from IniFile.Terminal, while the Terminal field itself
                // stays 0.
                headerBE.SaleZoneAreaObjectId = IniFile.Terminal;
                headerBE.CreationUserId = transaction.SalesManId;
                headerBE.CloseUserId = transaction.CloseUserId;
                headerBE.DueValue = transaction.DueValue;
                // Payment details start as an empty list, so the header is written without payment
                // lines.
                headerBE.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
                headerBE.DocReference = transaction.ExternalDocumentPrimaryKey.ConcatenatedString;

                headerBE.EntityAddressId = transaction.EntityAddressId;
                headerBE.EntityCountry = transaction.Address.Country;
                headerBE.ExtraDocReference = transaction.ExtraDocReference;

                headerBE.CashierFlow = transaction.CashierFlow;
                headerBE.CheckingAccountFlow = tmp;
                headerBE.DocumentKeyId = transaction.DocumentKeyId;

                headerBE.InvoiceType = transaction.InvoiceType;
                headerBE.TaxRegionId = transaction.TaxRegion.Id;
                headerBE.ClientVat = transaction.ClientVat;
                headerBE.CheckSum = transaction.CheckSum;
                headerBE.DocumentSeriesId = transaction.DocumentSeriesId;

                // The header provider shares _currentDb, so its insert or update takes part in the
                // transaction opened above.
                Data.Providers.DocumentHeaderProvider headerProvider = new
                    Data.Providers.DocumentHeaderProvider(_currentDb);

                // A new document only needs its header inserted; there are no earlier body rows,
                // references or side-table rows to clear.
                if (isNew)
                {
                    headerProvider.Insert(headerBE, "SuspendedDocumentsHeaders");

                    // Extendable-object data is saved only for the Super program setting on MySQL,
                    // and only for SalesDocument or PurchaseDocument; other document types skip
                    // this block.
                    if (SolroMex.DefaultXDProg == XDProg.Super && _currentDb.DbType == DbTypes.MYSQL)
                    {
                        if (transaction is SalesDocument)
                        {
                            ExtendableObjectDataProvider<SalesDocument>
                                exProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);

                            exProvider.Save((SalesDocument)transaction, false);
                            exProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);
                        }
                        else if (transaction is PurchaseDocument)
                        {
                            ExtendableObjectDataProvider<PurchaseDocument>
                                exProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);

                            exProvider.Save((PurchaseDocument)transaction, false);
                            exProvider.SaveExtraTableReference((PurchaseDocument)transaction, isNew);
                        }
                    }
                }
                else
                {
                    // For an existing document, extendable data is re-saved and its old suspended
                    // detail extension rows are removed by Guid. The detail loop below writes
                    // those rows again, so without this removal they would be duplicated.
                    if (SolroMex.DefaultXDProg == XDProg.Super && _currentDb.DbType == DbTypes.MYSQL)
                    {
                        if (transaction is SalesDocument)
                        {
                            ExtendableObjectDataProvider<SalesDocument>
                                exProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);

                            exProvider.Save((SalesDocument)transaction, false);
                            exProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);

                            exProvider.DeleteAllSuspendedDetails(transaction.Guid.ToString());
                        }
                        else if (transaction is PurchaseDocument)
                        {
                            ExtendableObjectDataProvider<PurchaseDocument>
                                exProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);

                            exProvider.Save((PurchaseDocument)transaction, false);
                            exProvider.SaveExtraTableReference((PurchaseDocument)transaction, isNew);

                            exProvider.DeleteAllSuspendedDetails(transaction.Guid.ToString());
                        }
                    }

                    // Removes the previous body lines and their extra info in one command.
                    // Together with the attribute, batch and serial-number deletions that follow,
                    // this clears everything the detail loop re-inserts, so saving the same
                    // document twice does not double its lines.
                    _currentDb.ExecuteCommand(
                        "Delete from SuspendedDocumentsBodys Where DocumentGuid = @p_docGuid;" +
                        "Delete from DocumentsBodysExtraInfo Where DocumentGuid = @p_docGuid;",
                        _currentDb.CreateParameter("@p_docGuid", transaction.Guid));

                    DeleteDocumentDetailsAttributes(transaction.Guid);
                    DeleteDetailBatches(transaction.Guid);
                    DeleteSerialNumbers(transaction.Guid);
                    // The header row is updated in place under the same table name used for the
                    // insert.
                    headerProvider.Update(headerBE, "SuspendedDocumentsHeaders");

                    DocumentReferenceProvider docRefProvider =
                        new DocumentReferenceProvider(_currentDb);

                    // Clears the document's stored references with relation type Unknown before
                    // the reference loop below saves the current ones.
                    docRefProvider.DeleteAllForDocument(
                        transaction.Guid, DocumentRelationType.Unknown);
                }

                // Runs for both new and existing documents, after the header has been written.
                UpdateItemSupplierInfo(transaction, false);

                // Save docrelation code
                if (transaction.OriginReference.Number > 0 &&
                    transaction.OriginReference.Series > 0 &&
                    transaction.OriginReference.Type > 0)
                {
                    // A relation row is written only when the origin reference has a positive
                    // number, series and type; for example, an origin with Number 0 produces no
                    // row.
                    DocumentsRelationsBE drBE = new DocumentsRelationsBE();
                    drBE.DocumentTypeId = transaction.Type;
                    drBE.SerieId = transaction.Series;
                    drBE.Number = transaction.Number;

                    drBE.RelatedDocumentTypeId = transaction.OriginReference.Type;
                    drBE.RelatedSerieId = transaction.OriginReference.Series;
                    drBE.RelatedNumber = transaction.OriginReference.Number;

                    DocumentsRelationsProvider drProvider = new DocumentsRelationsProvider(_currentDb);

                    drProvider.Save(drBE, true);
                }

                // References are processed only when the list exists and is not empty.
                if (transaction.DocumentReferences != null
                    && transaction.DocumentReferences.Count > 0)
                {
                    DocumentReferenceProvider relProvider = new DocumentReferenceProvider(
                        _currentDb);

                    // Mobile item references and temporary tickets are not stored as references;
                    // each one instead deletes the mobile item named by its OriginBodyGuid. Empty
                    // inventories are purged once after the loop, and only if at least one such
                    // deletion happened.
                    bool needDeleteEmpty = false;
                    MobileDocumentProvider mobileProvider = new MobileDocumentProvider(_currentDb);

                    foreach (DocumentReferenceBE docRefBE in transaction.DocumentReferences)
                    {
                        if (docRefBE.RelationType != DocumentRelationType.MobileItemReference
                            && docRefBE.RelationType != DocumentRelationType.TemporaryTicket)
                        {
                            relProvider.Save(docRefBE, true);
                        }
                        else
                        {
                            needDeleteEmpty = true;
                            mobileProvider.DeleteItem(docRefBE.OriginBodyGuid);
                        }
                    }

                    if (needDeleteEmpty)
                    {
                        mobileProvider.DeleteEmptyInventories();
                    }
                }

                // Only stock documents pass true to InsertDetailAttributes, for both details and
                // components.
                bool useSerialNumbers = transaction is StockDocument;

                for (int i = 0; i < transaction.Details.Count; i++)
                {
                    detailBE = new DocumentBodyBE();
                    SalesDocumentDetail detail =
                        transaction.Details[i];

                    // The document Guid is stamped on the detail before extendable data,
                    // attributes, batches, serial numbers and components are saved, so those rows
                    // point at this document.
                    detail.DocumentGuid = transaction.Guid;

                    // With the Super setting on MySQL, each detail's extendable data and extra
                    // table reference are saved with true, as new rows, even when re-saving an
                    // existing document.
                    if (SolroMex.DefaultXDProg == XDProg.Super && _currentDb.DbType == DbTypes.MYSQL)
                    {
                        ExtendableObjectDataProvider<SalesDocumentDetail>
                         exProvider = new ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);

                        exProvider.Save(detail, true);
                        exProvider.SaveExtraTableReference(detail, true);
                    }

                    detailBE.HoldingTaxValue = detail.HoldingTaxPercentage;
                    detailBE.TotalHoldingTaxes = detail.HoldingTaxAmount;

                    detailBE.Number = headerBE.Number;
                    detailBE.SerieId = headerBE.SerieId;
                    detailBE.DocumentTypeId = headerBE.DocumentTypeId;
                    detailBE.DestinationWarehouse = detail.DestinationWarehouse;

                    // Total line discount adds the line's own discount to its share of the header
                    // discount, e.g. 1.50 + 0.50 stores 2.00.
                    detailBE.TotalDiscounts = detail.DiscountAmount
                        + detail.HeaderDiscountAmount;

                    detailBE.HeaderDiscountAmount = detail.HeaderDiscountAmount;

                    detailBE.DiscountValue = headerBE.DiscountValue;

                    // Discount is stored as text. If the default string form is longer than 8
                    // characters, the value is first rounded to 6 decimals away from zero. For
                    // example, 12.3456789 (10 characters) becomes 12.345679, while 10 (2
                    // characters) is stored as "10".
                    detailBE.Discount = detail.DiscountPercent.TotalPercentage.ToString().Length > 8
                        ? Math.Round(detail.DiscountPercent.TotalPercentage, 6, MidpointRounding.AwayFromZero).ToString()
                        : detail.DiscountPercent.TotalPercentage.ToString();

                    detailBE.DiscountPercent1 = detail.DiscountPercent.Percentage1;
                    detailBE.DiscountPercent2 = detail.DiscountPercent.Percentage2;
                    detailBE.DiscountPercent3 = detail.DiscountPercent.Percentage3;
                    detailBE.DocumentGuid = headerBE.Guid;
                    detailBE.Guid = detail.Guid;
                    detailBE.ItemKeyId = detail.Item.KeyId;
                    detailBE.ItemDescription = detail.Item.Description;
                    detailBE.ItemType = detail.Item.ItemType;
                    // Details without an item group store group id 0.
                    detailBE.ItemGroupId = detail.ItemGroup == null ? 0 : detail.ItemGroup.Id;
                    detailBE.LineNumber = i + 1;
                    detailBE.ParentGuid = detail.ParentGuid;
                    detailBE.RetailPrice = detail.Price.TaxIncludedPrice;
                    detailBE.NetPrice = detail.Price.NetPrice;
                    detailBE.Quantity = detail.Quantity;
                    detailBE.TotalTaxAmount = detail.TotalTaxAmount;
                    detailBE.TotalTaxes = detail.TotalTaxes;
                    detailBE.TaxId = detail.TaxValue.Id;
                    detailBE.TaxType = detail.TaxValue.TaxType;
                    detailBE.TaxValue = detail.TaxValue.Tax;
                    detailBE.TaxCode = detail.TaxValue.TaxCode;
                    detailBE.TotalAmount = detail.TotalAmount;
                    detailBE.Total = detail.Total;
                    detailBE.TotalIncome = detail.TotalIncome;
                    detailBE.TotalNetAmount = detail.TotalNetAmount;
                    detailBE.PaymentType = headerBE.PaymentType;
                    detailBE.Deleted = headerBE.Deleted;
                    // A suspended line is saved with DateTime.MinValue as its deleted date and no
                    // cancellation reason.
                    detailBE.DeletedDate = DateTime.MinValue;
                    detailBE.Bar = IniFile.TerminalConfiguration.Bar;
                    detailBE.IdShop = IniFile.TerminalConfiguration.IdShop;
                    detailBE.ReasonsCancellation = 0;
                    detailBE.Observation = detail.Observations;
                    detailBE.IsOffer = detail.IsOffer;
                    detailBE.CurrencyId = headerBE.CurrencyId;
                    detailBE.CurrencyRate = headerBE.CurrencyRate;

                    detailBE.OriginWarehouse = detail.OriginWarehouse;
                    detailBE.DestinationWarehouse = detail.DestinationWarehouse;

                    detailBE.PaymentDivisionDiscount = 0.00M;
                    detailBE.CloseUserId = detail.CloseUserId;
                    detailBE.CreationUserId = detail.UserId;
                    detailBE.Session = headerBE.Session;
                    detailBE.Shift = headerBE.Shift;
                    detailBE.Terminal = 0;
                    detailBE.NumDocCX = headerBE.NumDocCX;
                    detailBE.SaleZoneAreaObjectId = headerBE.SaleZoneAreaObjectId;
                    // Every line gets the same order number, read from the global counter at save
                    // time.
                    detailBE.OrderNumber = GlobalVars.GlobalXConfigBE.OrderCounter;
                    // Session and creation dates come from the detail's own entry date, while the
                    // closed date comes from the header's creation date.
                    detailBE.SessionDate = detail.SystemEntryDate;
                    detailBE.CreationDate = detail.SystemEntryDate;
                    detailBE.ClosedDate = headerBE.CreationDate;
                    detailBE.SortNumber = 1;
                    detailBE.SortLevel = 1;
                    detailBE.EntityKeyId = headerBE.EntityKeyId;
                    detailBE.TaxPointDate = detail.TaxPointDate;
                    detailBE.Commission = detail.Commission;
                    detailBE.StockFlow = (int)detail.StockFlow;
                    detailBE.StockBehavior = (int)detail.StockBehavior;
                    detailBE.LastCostPrice = detail.LastCostPrice;
                    detailBE.AverageCostPrice = detail.AverageCostPrice;

                    detailBE.VolumeCount = detail.VolumeCount;

                    detailBE.Measure1 = detail.ItemMeasure.Measure1;
                    detailBE.Measure2 = detail.ItemMeasure.Measure2;
                    detailBE.Measure3 = detail.ItemMeasure.Measure3;

                    detailBE.ExtraCost = detail.ExtraCost;

                    // For a tax-over-profit item on a sales document with at least one tax value,
                    // the row is replaced by a clone whose tax ids, tax values, second tax and all
                    // totals are set to zero. Child and component rows added afterwards go into
                    // the clone's ChildList.
                    if (detail.Item.TaxOverProfit
                        && detail.TaxValues.Count > 0
                        && transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales)
                    {
                        detailBE = detailBE.Clone();
                        detailBE.TotalTaxAmount = 0M;
                        detailBE.TotalTaxes = 0M;
                        detailBE.TaxId = 0;
                        detailBE.TaxValue = 0M;

                        detailBE.SecondTaxAmount = 0M;
                        detailBE.SecondTaxId = 0;
                        detailBE.SecondTaxValue = 0M;

                        detailBE.TotalAmount = 0M;
                        detailBE.TotalIncome = 0M;
                        detailBE.TotalNetAmount = 0M;
                        detailBE.Total = 0M;

                    }

                    // Each child detail becomes its own body row filled from that child and the
                    // document. It takes the parent's line number and is inserted after the parent
                    // row.
                    if (detail.ChildDetails != null
                        && detail.ChildDetails.Count > 0)
                    {
                        foreach (SalesDocumentDetail childDetail in detail.ChildDetails)
                        {
                            DocumentBodyBE childDetailBE = new DocumentBodyBE();

                            childDetailBE.FillFromSalesDocumentDetail(childDetail
                                , transaction);

                            childDetailBE.LineNumber = detailBE.LineNumber;

                            detailBE.ChildList.Add(childDetailBE);
                        }
                    }

                    // Components get the detail's document Guid and a body row built from the
                    // detail plus the component. Their attributes, batches and serial numbers are
                    // saved here, before the parent body row is inserted.
                    if (detail.Components != null
                        && detail.Components.Count > 0)
                    {
                        foreach (SalesDocumentDetailComponent component in detail.Components)
                        {
                            component.DocumentGuid = detail.DocumentGuid;
                            DocumentBodyBE childDetailBE = new DocumentBodyBE();

                            childDetailBE.FillFromSalesDocumentDetail(detail, component, transaction);

                            childDetailBE.LineNumber = detailBE.LineNumber;

                            detailBE.ChildList.Add(childDetailBE);

                            InsertDetailAttributes(component, useSerialNumbers);
                            SaveBatches((DocumentDetail)component);
                            SaveSerialNumbers(component);
                        }
                    }

                    // An insert failure for a line is rolled back, logged and returned as false at
                    // once. The outer catch is not reached, and the remaining details and the
                    // extra data are not written.
                    try
                    {
                        // The parent row goes first, then the detail's attributes, batches, serial
                        // numbers and item issue. Its child rows follow, except those of type
                        // VirtualComponent, which are never inserted as body rows even though
                        // their side-table data was saved above.
                        DocumentBodyInsert(detailBE, "SuspendedDocumentsBodys");
                        InsertDetailAttributes(detail, useSerialNumbers);
                        SaveBatches((DocumentDetail)detail);
                        SaveSerialNumbers(detail);

                        SaveItemIssue(detail);

                        if (detailBE.ChildList != null
                            && detailBE.ChildList.Count > 0)
                        {
                            foreach (DocumentBodyBE childDetail in detailBE.ChildList)
                            {
                                if (childDetail.ItemType != (int)ItemTypeEnum.VirtualComponent)
                                {
                                    DocumentBodyInsert(childDetail, "SuspendedDocumentsBodys");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _currentDb.RollbackTransaction();
                        Log.Write(ex);

                        return false;
                    }
                }

                // Header extra data is written last inside the same transaction, so it is
                // committed or rolled back together with the header and lines.
                InsertOrUpdateHeaderExtraData(transaction);
                _currentDb.CommitTransaction();
            }
            catch (Exception ex2)
            {
                // Any exception outside the per-line try, including those from the header mapping,
                // undoes all writes made so far and returns false.
                _currentDb.RollbackTransaction();
                Log.Write(ex2);

                return false;
            }

            return true;

        }

        /// <summary>
        /// Removes a suspended document by Guid: extendable data (on Super/MySQL, always through
        /// the SalesDocument provider), header and body rows in one command, references of type
        /// Unknown, detail attributes, batches, serial numbers and item issues. No transaction is
        /// opened and nothing is caught here, so an exception leaves the steps already run in place
        /// and propagates.
        /// </summary>
        public void DeleteSuspendedTransaction(Guid documentGuid)
        {
            if (SolroMex.DefaultXDProg == XDProg.Super && _currentDb.DbType == DbTypes.MYSQL)
            {
                ExtendableObjectDataProvider<SalesDocument>
                    exProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);

                exProvider.DeleteAllSuspendedDetails(documentGuid.ToString());
            }

            _currentDb.ExecuteCommand("DELETE FROM SuspendedDocumentsHeaders WHERE guid = @p_guid; \r\n" +
                "DELETE FROM SuspendedDocumentsBodys WHERE DocumentGuid = @p_guid;",
                _currentDb.CreateParameter("@p_guid", documentGuid));

            new DocumentReferenceProvider(_currentDb).DeleteAllForDocument(
                documentGuid,
                DocumentRelationType.Unknown);

            DeleteDocumentDetailsAttributes(documentGuid);
            DeleteDetailBatches(documentGuid);
            _itemSerialNumberProvider.DeleteDetails(documentGuid);

            new ItemIssueProvider(_currentDb).DeleteDetails(documentGuid);
        }

        /// <summary>
        /// Forwards the document's Guid and ExtraInfo; a document with no ExtraInfo writes nothing.
        /// </summary>
        public void InsertOrUpdateHeaderExtraData(ItemTransactionDocument document)
        {
            InsertOrUpdateHeaderExtraData(document.Guid, document.ExtraInfo);
        }

        /// <summary>
        /// Keeps a single DocumentsHeadersExtraData row per document Guid with the given values, or
        /// does nothing when extraInfo is null.
        /// </summary>
        public void InsertOrUpdateHeaderExtraData(Guid documentGuid, SalesDocumentExtraInfo extraInfo)
        {
            if (extraInfo == null)
            {
                return;
            }

            // A missing invoice entity or deductible item is stored as an empty string and a
            // missing deductible tax as 0; every other value is passed through as it is. The
            // customer phone number column receives LoyaltyCustomerIdentifier.
            DbParameter[] parameters = new DbParameter[] {
                _currentDb.CreateParameter(
                    "@p_guid", documentGuid),
                _currentDb.CreateParameter(
                    "@p_invoiceEntity", extraInfo.InvoiceEntity == null ? "" : extraInfo.InvoiceEntity.KeyId),
                _currentDb.CreateParameter(
                    "@p_insuranceDedutibleItem", extraInfo.InsuranceDedutibleItem == null ? "" : extraInfo.InsuranceDedutibleItem.KeyId),
                _currentDb.CreateParameter(
                    "@p_insuranceDeductibleTax", extraInfo.InsuranceDeductibleTax == null ? 0 : extraInfo.InsuranceDeductibleTax.Id),
                _currentDb.CreateParameter(
                    "@p_insuranceDeductibleAmount", extraInfo.InsuranceDeductibleAmount),
                _currentDb.CreateParameter(
                    "@p_insuranceDeductibleNetAmount", extraInfo.InsuranceDeductibleNetAmount),
                _currentDb.CreateParameter(
                    "@p_businessAccountId", extraInfo.BusinessAccountId),
                _currentDb.CreateParameter(
                    "@p_status", extraInfo.Status),
                _currentDb.CreateParameter(
                    "@p_serviceOrderGuid", extraInfo.ServiceOrderGuid),
                _currentDb.CreateParameter(
                    "@p_customerIdentificationIssuerCountry", extraInfo.CustomerIdentificationIssuerCountry),
                _currentDb.CreateParameter(
                    "@p_customerIdentificationNumber", extraInfo.CustomerIdentificationNumber),
                _currentDb.CreateParameter(
                    "@p_customerResidenceCountry", extraInfo.CustomerResidenceCountry),
                _currentDb.CreateParameter(
                    "@p_identificationDocumentType", extraInfo.IdentificationDocumentType),
                _currentDb.CreateParameter(
                    "@p_customerBirthDate", extraInfo.CustomerBirthDate),
                _currentDb.CreateParameter(
                    "@p_downloadUrl", extraInfo.DownloadUrl),
                _currentDb.CreateParameter(
                    "@p_cloudWareId", extraInfo.CloudWareId),
                _currentDb.CreateParameter(
                    "@p_cloudWareDate", extraInfo.CloudWareDate),
                _currentDb.CreateParameter(
                    "@p_customerPhoneNumber", extraInfo.LoyaltyCustomerIdentifier),
                _currentDb.CreateParameter(
                    "@p_isPublicEntity", extraInfo.IsPublicEntity),
                _currentDb.CreateParameter(
                    "@p_wasSubmitted", extraInfo.WasSubmitted),
                _currentDb.CreateParameter(
                    "@p_commitmentCode", extraInfo.CommitmentCode),
                _currentDb.CreateParameter(
                    "@p_contractDocumentReference", extraInfo.ContractDocumentReference),
                _currentDb.CreateParameter(
                    "@p_b2bSent", extraInfo.B2BSent),
            };

            // The default statement inserts the row and, if the insert hits an existing key,
            // updates every column except Guid with the same parameters, so the call works for
            // both first saves and re-saves.
            string query = @"
                INSERT INTO DocumentsHeadersExtraData (
                    Guid, 
                    InvoiceEntity, 
                    InsuranceDedutibleItem, 
                    InsuranceDeductibleTax, 
                    InsuranceDeductibleAmount, 
                    InsuranceDeductibleNetAmount, 
                    BusinessAccountId, 
                    Status, 
                    ServiceOrderGuid,
                    CustomerIdentificationIssuerCountry,
                    CustomerIdentificationNumber,
                    CustomerResidenceCountry,
                    IdentificationDocumentType,
                    CustomerBirthDate,
                    DownloadUrl,
                    CloudWareId,
                    CloudWareDate,
                    CustomerPhoneNumber,
                    IsPublicEntity,
                    WasSubmitted,
                    CommitmentCode,
                    ContractDocumentReference,
                    B2BSent
                )
                VALUES 
                (
                    @p_guid, 
                    @p_invoiceEntity, 
                    @p_insuranceDedutibleItem, 
                    @p_insuranceDeductibleTax, 
                    @p_insuranceDeductibleAmount, 
                    @p_insuranceDeductibleNetAmount, 
                    @p_businessAccountId, 
                    @p_status, 
                    @p_serviceOrderGuid,
                    @p_customerIdentificationIssuerCountry,
                    @p_customerIdentificationNumber,
                    @p_customerResidenceCountry,
                    @p_identificationDocumentType,
                    @p_customerBirthDate,
                    @p_downloadUrl,
                    @p_cloudWareId,
                    @p_cloudWareDate,
                    @p_customerPhoneNumber,
                    @p_isPublicEntity,
                    @p_wasSubmitted,
                    @p_commitmentCode,
                    @p_contractDocumentReference,
                    @p_b2bSent
                )
                ON DUPLICATE KEY UPDATE
                    InvoiceEntity = @p_invoiceEntity,
                    InsuranceDedutibleItem = @p_insuranceDedutibleItem,
                    InsuranceDeductibleTax = @p_insuranceDeductibleTax,
                    InsuranceDeductibleAmount = @p_insuranceDeductibleAmount,
                    InsuranceDeductibleNetAmount = @p_insuranceDeductibleNetAmount,
                    BusinessAccountId = @p_businessAccountId,
                    Status = @p_status,
                    ServiceOrderGuid = @p_serviceOrderGuid,
                    CustomerIdentificationIssuerCountry = @p_customerIdentificationIssuerCountry,
                    CustomerIdentificationNumber = @p_customerIdentificationNumber,
                    CustomerResidenceCountry = @p_customerResidenceCountry,
                    IdentificationDocumentType = @p_identificationDocumentType,
                    CustomerBirthDate = @p_customerBirthDate,
                    DownloadUrl = @p_downloadUrl,
                    CloudWareId = @p_cloudWareId,
                    CloudWareDate = @p_cloudWareDate,
                    CustomerPhoneNumber = @p_customerPhoneNumber,
                    IsPublicEntity = @p_isPublicEntity,
                    WasSubmitted = @p_wasSubmitted,
                    CommitmentCode = @p_commitmentCode,
                    ContractDocumentReference = @p_contractDocumentReference,
                    B2BSent = @p_b2bSent 
                ; ";

            // On SQLite the upsert is done as a delete by GUID followed by a plain insert, which
            // gives the same one-row result.
            if (_currentDb.DbType == DbTypes.SQLITE)
            {
                query = @"DELETE FROM DocumentsHeadersExtraData WHERE GUID = @p_guid;
                    INSERT INTO DocumentsHeadersExtraData (
                    Guid, 
                    InvoiceEntity, 
                    InsuranceDedutibleItem, 
                    InsuranceDeductibleTax, 
                    InsuranceDeductibleAmount, 
                    InsuranceDeductibleNetAmount, 
                    BusinessAccountId, 
                    Status, 
                    ServiceOrderGuid,
                    CustomerIdentificationIssuerCountry,
                    CustomerIdentificationNumber,
                    CustomerResidenceCountry,
                    IdentificationDocumentType,
                    CustomerBirthDate,
                    DownloadUrl,
                    CloudWareId,
                    CloudWareDate,
                    CustomerPhoneNumber,
                    IsPublicEntity,
                    WasSubmitted,
                    CommitmentCode,
                    ContractDocumentReference,
                    B2BSent
                )
                VALUES 
                (
                    @p_guid, 
                    @p_invoiceEntity, 
                    @p_insuranceDedutibleItem, 
                    @p_insuranceDeductibleTax, 
                    @p_insuranceDeductibleAmount, 
                    @p_insuranceDeductibleNetAmount, 
                    @p_businessAccountId, 
                    @p_status, 
                    @p_serviceOrderGuid,
                    @p_customerIdentificationIssuerCountry,
                    @p_customerIdentificationNumber,
                    @p_customerResidenceCountry,
                    @p_identificationDocumentType,
                    @p_customerBirthDate,
                    @p_downloadUrl,
                    @p_cloudWareId,
                    @p_cloudWareDate,
                    @p_customerPhoneNumber,
                    @p_isPublicEntity,
                    @p_wasSubmitted,
                    @p_commitmentCode,
                    @p_contractDocumentReference,
                    @p_b2bSent
                )";
            }

            // The same named parameters serve either query, so the order of the array does not
            // matter.
            _currentDb.ExecuteCommand(query, parameters);
        }
    }
}
