/*
 * Rebuilds a sales document of type T from a stored header and its body rows. Header fields are
 * copied across, and the entity, payment mode and type, currency and tax region are resolved from
 * the GlobalVars caches. Per-tax totals are summed from the lines, then one SalesDocumentDetail is
 * built per line with its attributes, batches, serial numbers, item issues, stock and extension
 * fields. LoadFullData switches between a full load, with database fallbacks and per-line extras,
 * and a light one built mostly from header fields. An exception in the tax pass or the detail pass
 * is logged and makes the method return null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Header values are copied onto a new T; bodyList may be null, in which case no taxes or
        /// details are built. wasSuspended makes stock loading skip and makes extension fields come
        /// from the suspended-document tables.
        /// </summary>
        public T BuildFromOldEntities<T>(DocumentHeaderBE header, List<DocumentBodyBE> bodyList, bool LoadFullData = true, bool wasSuspended = false) where T : ItemTransactionDocument, new()
        {
            var document = new T
            {
                Guid = header.Guid
            };
            // The account starts with only the header's entity key and description; balance and
            // contacts are added from the resolved entity further down.
            Account account = new Account();
            account.KeyId = header.EntityKeyId;
            account.Name = header.EntityDescription;
            Entity entity = null;
            DocumentCurrencyBE currency;

            if (LoadFullData)
            {
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(header.EntityKeyId))
                {
                    var originalEntity = GlobalVars.GlobalDictionaryEntities[header.EntityKeyId];
                    // The cached entity is deep-copied through a JSON round trip, ignoring
                    // reference loops, so the VAT and country overwrites below change the copy and
                    // not the shared cached object.
                    entity = JsonConvert.DeserializeObject<Entity>(JsonConvert.SerializeObject(originalEntity, Formatting.None,
                        new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                    // CustomValues is rebuilt from the original dictionary, so its entries are the
                    // original value objects rather than deserialized copies.
                    entity.CustomValues.Clear();
                    foreach (var customValue in originalEntity.CustomValues)
                    {
                        entity.CustomValues.Add(customValue.Key, customValue.Value);
                    }
                }

                var entityProvider = new EntityProvider(_currentDb);
                // The database is only queried when the entity was not in the cache and the header
                // has a non-empty key.
                if (entity == null && !string.IsNullOrEmpty(header.EntityKeyId))
                    entity = entityProvider.Get(header.EntityKeyId);

                if (entity == null)
                {
                    entity = new Entity();
                }
                else if (!string.IsNullOrWhiteSpace(entity.KeyId) && entity.KeyId != "0")
                {
                    // Balance calculation is switched on only for a found entity whose key is not
                    // blank and not "0"; a freshly created empty Entity never gets it.
                    entity.AllowBalanceCalculation(true);
                }

                // The header's VAT and country replace the entity's, so the document shows the
                // values stored with it rather than the entity's current ones.
                entity.Vat = header.EntityVat;
                entity.Country = header.EntityCountry;
                // Each lookup uses FirstOrDefault, so an id missing from its global list leaves
                // the property null.
                document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == header.DocumentTypeId);
                document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == header.SerieId);
                document.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == header.PaymentModeId);
                document.PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == header.PaymentType);
                // Payment mode falls back first to the database, then to an empty PaymentModeBE.
                // Payment type only gets the database fallback here; its empty default is applied
                // after both branches.
                if (document.PaymentMode == null)
                {
                    var paymentModeProvider = new PaymentModeProvider(_currentDb);
                    document.PaymentMode = paymentModeProvider.Get(header.PaymentModeId);
                }
                if (document.PaymentMode == null)
                {
                    document.PaymentMode = new PaymentModeBE();
                }

                if (document.PaymentType == null)
                {
                    var paymentTypeProvider = new PaymentTypeProvider(_currentDb);
                    document.PaymentType = paymentTypeProvider.Get(header.PaymentType);
                }

                // After FillHeaderExtraData runs, a non-blank CustomerIdentificationIssuerCountry
                // in ExtraInfo replaces the country just taken from the header.
                FillHeaderExtraData(document);
                if (document.ExtraInfo != null && !string.IsNullOrWhiteSpace(document.ExtraInfo.CustomerIdentificationIssuerCountry))
                {
                    entity.Country = document.ExtraInfo.CustomerIdentificationIssuerCountry;
                }
            }
            else
            {
                // In light mode the entity is built only from header fields, with no cache or
                // database lookup and no balance calculation. Type, series, payment mode and
                // payment type come only from the global lists, so they can stay null.
                entity = new Entity();
                entity.KeyId = header.EntityKeyId;
                entity.Vat = header.EntityVat;
                entity.Name = header.EntityDescription;
                entity.Address = header.EntityAddress;
                entity.PostalCode = header.EntityPostalCode;
                entity.State = header.EntityState;
                entity.City = header.EntityCity;
                entity.Country = header.EntityCountry;
                document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == header.DocumentTypeId);
                document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == header.SerieId);
                document.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == header.PaymentModeId);
                document.PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == header.PaymentType);
            }
            // The currency is matched by id. An unknown id gets a new currency carrying only that
            // id; a known one is cloned, so setting the rate below does not alter the shared list
            // entry.
            currency = GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.Id == header.CurrencyId);

            if (currency == null)
            {
                currency = new DocumentCurrencyBE() { Id = header.CurrencyId };
            }
            else
            {
                currency = currency.Clone();
            }
            currency.EuroConvertionRate = header.CurrencyRate;
            // In light mode these come from a new Entity, so they carry whatever defaults that
            // type has.
            account.Balance = entity.Balance;
            account.ContactEmail = entity.ContactEmail;
            account.ContactList = entity.ContactList;

            // These defaults cover both branches: after this point PaymentMode and PaymentType are
            // never null, although the payment-details step further down can replace PaymentType
            // again.
            if (document.PaymentMode == null)
            {
                document.PaymentMode = new PaymentModeBE();
            }
            if (document.PaymentType == null)
            {
                document.PaymentType = new PaymentTypeBE();
            }
            // The document address is built from the header's address fields with an empty Guid as
            // its id.
            Address address = new Address
            {
                Id = Guid.Empty,
                Line1 = header.EntityAddress,
                PostalCode = header.EntityPostalCode,
                StateOrProvince = header.EntityState,
                City = header.EntityCity,
                Country = header.EntityCountry
            };
            //Atribuir os valores dos descontos dos campos da base para a nossa struct DiscountPercentage que permite descontos em cascata
            DiscountPercentage documentDiscPerc = new DiscountPercentage();
            // The three header percentages are applied in cascade by DiscountPercentage.
            documentDiscPerc.Percentage1 = header.DiscountPercent1;
            documentDiscPerc.Percentage2 = header.DiscountPercent2;
            documentDiscPerc.Percentage3 = header.DiscountPercent3;
            //Caso o valor do desconto não seja nulo/0 e as percentagens sejam 0, assumimos que a documentDiscPerc.TotalPercentage refere-se ao resultado de um calculo e atribuimosle o valor do campo discount value
            //Isto irá permitir que para qual quer calculo que tenhamos o valor de desconto
            if (header.DiscountValue != decimal.Zero && header.DiscountPercent1 == decimal.Zero && header.DiscountPercent2 == decimal.Zero && header.DiscountPercent3 == decimal.Zero)
            {
                // Example: DiscountValue 12.5 with all three percentages at 0 gives
                // TotalPercentage 12.5. If any percentage is non-zero, DiscountValue is ignored
                // here.
                documentDiscPerc.TotalPercentage = header.DiscountValue;
            }

            // One TaxValue per tax id holds the summed amounts of all lines using that tax.
            var taxValues = new List<TaxValue>();

            if (bodyList != null)
            {
                foreach (DocumentBodyBE body in bodyList)
                {
                    try
                    {
                        // Returnable package lines take no part in the tax totals.
                        if (body.ItemType == (int)ItemType.ReturnablePackage) continue;
                        List<DocumentBodyBE> bodyDetails = new List<DocumentBodyBE>();
                        // A line with children contributes its children's amounts instead of its
                        // own, so the amounts are not counted twice; a line without children
                        // counts itself.
                        if (body.ChildList != null && body.ChildList.Count > 0) 
                            bodyDetails.AddRange(body.ChildList);
                        else 
                            bodyDetails.Add(body);

                        foreach (var bodyDetail in bodyDetails)
                        {
                            // An existing TaxValue for the same tax id is reused, so its amounts
                            // accumulate across lines.
                            var taxValue = taxValues.FirstOrDefault(x => x.Id == bodyDetail.TaxId);
                            if (taxValue == null)
                            {
                                var tax = GlobalVars.GlobalListTaxes.FirstOrDefault((XConfigTaxesBE x) => x.Id == bodyDetail.TaxId);
                                taxValue = new TaxValue();
                                if (tax != null)
                                {
                                    taxValue.Description = tax.Description;
                                    taxValue.DocumentDescription = tax.DocumentDescription;
                                    taxValue.ExemptionKeyId = tax.ExemptionKeyId;
                                    taxValue.Id = tax.Id;
                                    // The rate stored is the one on the first line seen with this
                                    // tax id, not the configured rate.
                                    taxValue.Tax = bodyDetail.TaxValue;
                                    taxValue.TaxCode = tax.TaxCode;
                                    taxValue.TaxType = tax.TaxType;
                                    // The secondary tax is attached only when the line's
                                    // SecondTaxId matches a configured tax.
                                    var secondaryTax = GlobalVars.GlobalListTaxes.FirstOrDefault((XConfigTaxesBE x) => x.Id == bodyDetail.SecondTaxId);
                                    if (secondaryTax != null)
                                    {
                                        taxValue.SecondaryId = secondaryTax.Id;
                                        taxValue.SecondaryTax = bodyDetail.SecondTaxValue;
                                    }

                                    taxValues.Add(taxValue);
                                }
                            }
                            // Example: two lines on the same tax with net 10 and 20 and tax 2.30
                            // and 4.60 end with TaxIncidenceAmount 30 and TaxAmount 6.90.
                            taxValue.TaxAmount += bodyDetail.TotalTaxAmount;
                            taxValue.TaxIncidenceAmount += bodyDetail.TotalNetAmount;
                            taxValue.TaxTotalAmount += bodyDetail.TotalAmount;
                            taxValue.SecondaryTaxAmount += bodyDetail.SecondTaxAmount;
                        }
                    }
                    catch (Exception ex) { Log.Write(ex); return null; }
                }
            }

            // The document is marked as not new because it is being loaded from stored data.
            document.IsNew = false;
            document.Account = account;
            document.Address = address;
            document.CreateDate = header.CreationDate;
            document.LastChange = header.SyncStamp;
            document.Currency = currency;
            document.HasTaxIncludedPrices = header.HasTaxIncludedPrices;
            // The header discount is total discounts minus line discounts. For example,
            // TotalDiscounts 15 and LineDiscountAmount 5 give 10, but the result is reset to zero
            // below when the cascade reports a zero TotalPercentage.
            document.HeaderDiscountAmount = header.TotalDiscounts - header.LineDiscountAmount;
            document.HeaderDiscountPercentage = documentDiscPerc;
            if (documentDiscPerc.TotalPercentage == decimal.Zero)
            {
                document.HeaderDiscountAmount = decimal.Zero;
            }
            document.LineDiscountAmount = header.LineDiscountAmount;
            document.HoldingTaxPercentage = header.HoldingTaxValue;
            document.HoldingTaxAmount = header.TotalHoldingTaxes;
            document.Number = header.Number;
            document.OsDate = header.OsDate;
            document.PaidAmount = header.PaidAmount;
            // PaymentAmount keeps its current value unless a positive PaidAmount was stored.
            document.PaymentAmount = document.PaidAmount > decimal.Zero ? document.PaidAmount : document.PaymentAmount;
            document.Series = header.SerieId;
            document.SignatureHashPT = header.SignatureHashPT;
            document.SignatureStampPT = header.SignatureStampPT;
            document.SignatureVersionPT = header.SignatureVersionPT;
            document.TotalIncome = header.TotalIncome;
            document.TotalNetAmount = header.TotalNetAmount;
            document.TotalAmount = header.Total;
            document.TotalTaxAmount = header.TotalTaxAmount;
            document.TotalTaxes = header.TotalTaxes;
            document.TotalServiceTax = header.TotalServiceTax;
            document.Taxes = taxValues;
            document.Type = header.DocumentTypeId;
            document.Entity = entity;
            document.NumbersCopies = header.NumberCopies;
            // The stored DocReference string is wrapped as the concatenated form of the external
            // key.
            document.ExternalDocumentPrimaryKey = new ExternalDocumentPrimaryKey() { ConcatenatedString = header.DocReference };
            // Details are collected here and assigned to the document only at the very end, after
            // every step has succeeded.
            var details = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>();

            document.DueDate = header.DueDate;
            document.DueValue = header.DueValue;

            document.LoadPlaceDate = header.LoadPlaceDate;
            document.UnloadPlaceDate = header.UnloadPlaceDate;
            // Load and unload places are stored as description strings and turned back into
            // addresses by FunctionValidation.GetAddress.
            document.LoadPlace = FunctionValidation.GetAddress(header.LoadPlaceDescription);
            document.UnloadPlace = FunctionValidation.GetAddress(header.UnloadPlaceDescription);

            document.Observation = header.Obs;
            document.CarrierDescription = header.CarrierDescription;
            document.StatusReason = header.StatusReason;
            document.EmissionReason = header.EmissionReason;
            document.ATDocCodeId = header.ATDocCodeId;
            document.Deleted = header.Deleted;
            document.SalesManId = header.CreationUserId;
            // SalesManId is always set, but the employee object is only resolved in full mode and
            // when the employee list is non-empty.
            if (GlobalVars.GlobalListEmployee != null && GlobalVars.GlobalListEmployee.Count > 0 && LoadFullData)
                document.SalesMan = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == document.SalesManId);
            document.CloseUserId = header.CloseUserId;
            document.PaymentDetails = header.InvoicePaymentDetailsList;
            document.EntityAddressId = header.EntityAddressId;
            document.ExtraDocReference = header.ExtraDocReference;
            document.CashierFlow = header.CashierFlow;
            document.CheckingAccountFlow = header.CheckingAccountFlow;
            document.DocumentKeyId = header.DocumentKeyId;
            document.InvoiceType = header.InvoiceType;
            document.RoundValue = header.RoundValue;
            document.Closed = header.Closed;
            document.Points = header.Points;
            document.LoyaltyDiscountAmount = header.LoyaltyDiscountAmount;
            document.CashierAccountSessionId = header.Session;
            document.Table = header.SaleZoneAreaObjectId;
            document.CheckSum = header.CheckSum;
            document.ClientVat = header.ClientVat;
            document.DocumentSeriesId = header.DocumentSeriesId;
            // The first region whose id matches the header's TaxRegionId is used.
            if (GlobalVars.GlobalListRegions != null)
            {
                foreach (var region in GlobalVars.GlobalListRegions)
                {
                    if (header.TaxRegionId == region.Id)
                    {
                        document.TaxRegion = region;
                        break;
                    }
                }
            }
            // A positive region id with no match gets a placeholder region described "UNKNOWN"; an
            // id of 0 or less leaves TaxRegion null.
            if (document.TaxRegion == null && header.TaxRegionId > 0)
            {
                document.TaxRegion = new XConfigRegionBE { Id = header.TaxRegionId, Description = "UNKNOWN" };
            }
            // Any exception in payment, detail or extension loading is logged and the whole build
            // returns null.
            try 
            {
                if (document.PaymentDetails != null)
                {
                    // With more than one non-change payment detail, for example cash plus card,
                    // the single PaymentType is reset to an empty one.
                    if (document.PaymentDetails.Count(x => x.IsChange == false) > 1)
                    {
                        document.PaymentType = new PaymentTypeBE();
                    }
                    foreach (var id in document.PaymentDetails)
                    {
                        // Only payment details with a child Guid get extra data. The bank detail
                        // is tried first, then a voucher for "CO" when no bank detail was found,
                        // then a TPA detail for "CC" or "CD" when neither bank nor voucher data is
                        // present.
                        if (id.ChildGuid != Guid.Empty)
                        {
                            var paymentBankDetailsProvider = new PaymentBankDetailsProvider(_currentDb);
                            id.PaymentBankDetail = paymentBankDetailsProvider.Get(id.ChildGuid);
                            if (id.PaymentMechanism.Equals("CO") && id.PaymentBankDetail == null)
                            {
                                var voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                                id.VoucherPaymentDetail = voucherPaymentDetailProvider.Get(id.ChildGuid);
                                // A voucher loaded this way is marked as not new for the document.
                                id.VoucherPaymentDetail.Voucher.IsNewForDocument = false;
                            }
                            if (id.PaymentMechanism.Equals("CC") || id.PaymentMechanism.Equals("CD"))
                            {
                                if (id.PaymentBankDetail == null && id.VoucherPaymentDetail == null)
                                {
                                    var tPAPaymentDetailProvider = new TPAPaymentDetailProvider(_currentDb);
                                    id.TPAPaymentDetail = tPAPaymentDetailProvider.Get(id.ChildGuid);
                                }

                            }
                        }
                    }
                }
                if (bodyList != null)
                {
                    // The details data comes back as a set of DataTables picked by name; a name
                    // that is absent gives null for that table.
                    var dtAux = GetDocumentDetailsData(document.Guid, LoadFullData, wasSuspended);

                    DataTable DtReferences = dtAux.FirstOrDefault(x => x.TableName == "references");
                    DataTable DtAttributes = dtAux.FirstOrDefault(x => x.TableName == "attributes");
                    DataTable DtBatches = dtAux.FirstOrDefault(x => x.TableName == "batches");
                    DataTable DtSerialNumbers = dtAux.FirstOrDefault(x => x.TableName == "serialNumbers");
                    DataTable DtItemIssue = dtAux.FirstOrDefault(x => x.TableName == "ItemIssues");

                    var extraTableReferenceProvider = new DocumentExtraFieldReferenceProvider(_currentDb);
                    var allExtraTableReferences = extraTableReferenceProvider.GetAll(dtAux.FirstOrDefault(x => x.TableName == "extraTableReferences"));
                    var documentReferenceProvider = new DocumentReferenceProvider(_currentDb);
                    document.DocumentReferences = documentReferenceProvider.GetAllForDocument(DtReferences);
                    // This runs once DocumentReferences has been filled from the references table.
                    AddAdvancementUsedDetailReference(bodyList, document);

                    var ItemStockProvider = new ItemStockProvider(_currentDb);
                    // TypeEntity is required here. Its stock flow and entity type decide whether
                    // available stock is computed from the tax point date.
                    bool useTaxPointDate = ItemStockProvider.ShouldCalculateAvailableQuantityBasedOnTaxPointDate((StockFlow)document.TypeEntity.StockFlow, (EDocumentType)document.TypeEntity.EntityType);

                    // The advancement totals are zeroed before advance lines add to them in the
                    // loop below.
                    document.AdvancementNetAmount = 0;
                    document.AdvancementTaxIncludedAmount = 0;
                    // The stocks dictionary is read by unique item key, then by warehouse.
                    var stocks = ItemStockProvider.GetAllForDocument(document.Guid, useTaxPointDate);
                    // OriginalStock sums the quantity per stock key across lines; two lines of the
                    // same item and attributes with quantities 2 and 3 give 5.
                    document.OriginalStock = new Dictionary<string, decimal>();
                    // Attributes, batches, serial numbers and item issues are keyed by the Guid of
                    // a detail or component.
                    var docaa = GetAllAttributes(DtAttributes);
                    var docBatches = GetAllBatches(DtBatches);
                    var docSerialNumbers = GetAllSerialNumbers(DtSerialNumbers);
                    var docItemsIssue = GetAllItemIssues(DtItemIssue);
                    foreach (DocumentBodyBE body in bodyList)
                    {
                        // Lines without an item key produce no detail, though they did count in
                        // the tax totals above.
                        if (string.IsNullOrEmpty(body.ItemKeyId)) continue;
                        var detail = new SalesDocumentDetail();
                        detail.FillFromBody(document, body, _currentDb);
                        if (LoadFullData)
                        {
                            // A null result from the attribute reordering is replaced by an empty
                            // list.
                            if (docaa.ContainsKey(detail.Guid))
                                detail.AttributesInfo = new ItemDocAttributeInfo() { Attributes = ItemAttributeElement.ReorderAttributesByUserConfig(detail.ItemKeyId, docaa[detail.Guid]) ?? new List<ItemAttributeElement>() };
                            if (docBatches.ContainsKey(detail.Guid))
                                detail.Batches = docBatches[detail.Guid];
                            if (docSerialNumbers.ContainsKey(detail.Guid))
                                detail.ListItemSerialNumber = docSerialNumbers[detail.Guid];
                            if (docItemsIssue.ContainsKey(detail.Guid))
                                detail.ItemIssues = docItemsIssue[detail.Guid];
                            // Each component of a composite item gets its own attributes, batches
                            // and serial numbers by its Guid, and the component, its batches and
                            // its serial numbers are all tagged with the parent line's item key.
                            if (detail.Item.ItemType == (int)ItemType.Composite && detail.HasComponents)
                            {
                                foreach (SalesDocumentDetailComponent component in detail.Components)
                                {
                                    component.ComponentBelongs = body.ItemKeyId;
                                    if (docaa.ContainsKey(component.Guid))
                                        component.AttributesInfo = new ItemDocAttributeInfo() { Attributes = ItemAttributeElement.ReorderAttributesByUserConfig(component.ItemKeyId, docaa[component.Guid]) ?? new List<ItemAttributeElement>() };
                                    if (docBatches.ContainsKey(component.Guid))
                                        component.Batches = docBatches[component.Guid];
                                    if (docSerialNumbers.ContainsKey(component.Guid))
                                        component.ListItemSerialNumber = docSerialNumbers[component.Guid];

                                    if (component != null && component.Batches != null && component.Batches.Count > 0)
                                    {
                                        foreach (ItemBatch batch in component.Batches)
                                        {
                                            batch.ComponentBelongs = detail.ItemKeyId;
                                        }
                                    }
                                    if (component != null && component.ListItemSerialNumber != null && component.ListItemSerialNumber.Count > 0)
                                    {
                                        foreach (ItemSerialNumber serialNumber in component.ListItemSerialNumber)
                                        {
                                            serialNumber.ComponentBelongs = detail.ItemKeyId;
                                        }
                                    }
                                }
                            }
                        }
                        // Stock is not looked up for suspended documents, and for them
                        // OriginalStock stays empty.
                        if (!string.IsNullOrEmpty(detail.ItemKeyId) && !wasSuspended) 
                        {
                            ItemStock itemStock = new ItemStock();

                            itemStock.ItemKeyId = detail.ItemKeyId;
                            if (detail.HasAttributes()) itemStock.Attributes = detail.ItemAttributes;
                            // The key combines the item key with the line's attributes when it has
                            // any, so variants of one item are tracked separately.
                            string key = itemStock.GetUniqueKey();

                            // A known key and warehouse give the current stock. An unknown key on
                            // a stock-moving line gets an empty ItemStock. A known key with no row
                            // for the warehouse leaves CurrentStock untouched.
                            if (stocks.ContainsKey(key))
                            {
                                if (stocks[key].ContainsKey(detail.OriginWarehouse))
                                {
                                    detail.CurrentStock = stocks[key][detail.OriginWarehouse];
                                }
                            }
                            else if (detail.StockFlow != StockFlow.none)
                            {
                                detail.CurrentStock = new ItemStock();
                            }
                            if (!document.OriginalStock.ContainsKey(key))
                                document.OriginalStock.Add(key, detail.Quantity);
                            else
                                document.OriginalStock[key] += detail.Quantity;
                        }
                        // Extension fields are loaded only for the RalnoRa program on MySQL in
                        // full mode; suspended documents read them from the
                        // "SuspendedDocumentsBodys" table.
                        if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DbTypes.MYSQL && LoadFullData)
                        {
                            var provider = new Providers.ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                            if (wasSuspended)
                                provider.Fill(ref detail, "SuspendedDocumentsBodys");
                            else
                                provider.Fill(ref detail);
                            // Lines use the extra table references preloaded above, while child
                            // lines below look theirs up by the document Guid.
                            provider.FillExtraTableReference(ref detail, allExtraTableReferences, detail.Guid.ToString());
                        }
                        // Child rows become ChildDetails and each child's tax value is added to
                        // the parent's TaxValues; the parent item is flagged TaxOverProfit.
                        if (body.ChildList.Count > 0)
                        {
                            detail.Item.TaxOverProfit = true;
                            foreach (DocumentBodyBE childbody in body.ChildList)
                            {
                                SalesDocumentDetail detailChild = new SalesDocumentDetail();
                                detailChild.FillFromBody(document, childbody, _currentDb);
                                if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DbTypes.MYSQL && LoadFullData)
                                {
                                    var provider = new Providers.ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                                    provider.Fill(ref detailChild);
                                    provider.FillExtraTableReference(ref detailChild, document.Guid, detailChild.Guid.ToString());
                                }
                                detail.ChildDetails.Add(detailChild);
                                detail.TaxValues.Add(detailChild.TaxValue);
                            }
                            // The parent keeps the first child's tax identity, but with the
                            // amounts zeroed, so the amounts live only on the children.
                            detail.TaxValue = detail.ChildDetails[0].TaxValue.Clone();
                            detail.TaxValue.TaxAmount = decimal.Zero;
                            detail.TaxValue.TaxIncidenceAmount = decimal.Zero;
                            detail.TaxValue.TaxTotalAmount = decimal.Zero;
                        }
                        details.Add(detail);

                        // Shipment cost lines add to ShipmentCosts. Insurance-deductible and
                        // non-deductible eco tax lines add to ValuesAdditions when positive, and
                        // to ValueDeductions by absolute value otherwise, so a line of -4.00 adds
                        // 4.00 to deductions.
                        if (detail.Item.ItemType == (int)ItemType.ShipmentCosts)
                        {
                            document.ShipmentCosts += detail.TotalAmount;
                            document.ShipmentNetCosts += detail.TotalNetAmount;
                        }
                        else if (detail.Item.ItemType == (int)ItemType.InsuranceDeductible || detail.Item.IsUndeductableEcoTax()) //Taxa ECO não dedutível
                        {
                            if (detail.TotalAmount > decimal.Zero)
                                document.ValuesAdditions += detail.TotalAmount;
                            else
                                document.ValueDeductions += Math.Abs(detail.TotalAmount);
                        }
                        // Each line is rounded to 2 decimals, away from zero, before it is summed.
                        // Example: NetPrice 1.235 times quantity 3 gives 3.705, which becomes
                        // 3.71.
                        if (!detail.Item.IsUndeductableEcoTax() && !detail.Item.IsInformativeEcoTax()) // Taxa ECO não apresenta o valor no total
                        {
                            document.GrossTotalNetAmount += Math.Round(detail.Price.NetPrice * detail.Quantity, 2, MidpointRounding.AwayFromZero);
                            document.GrossTotalAmount += Math.Round(detail.Price.TaxIncludedPrice * detail.Quantity, 2, MidpointRounding.AwayFromZero);
                        }
                        // Advance lines add the stored body totals, not the detail's own amounts.
                        if (detail.Item.ItemType == (int)ItemType.Advance)
                        {
                            document.AdvancementNetAmount += body.TotalNetAmount;
                            document.AdvancementTaxIncludedAmount += body.Total;
                        }
                        // The last line with a non-zero holding tax percentage overrides the
                        // header value set earlier.
                        if (detail.HoldingTaxPercentage != decimal.Zero)
                        {
                            document.HoldingTaxPercentage = detail.HoldingTaxPercentage;
                        }
                    }
                }
                // Header extension fields are filled only after all details are built, using the
                // same program, database and full-mode conditions; suspended headers read from
                // "SuspendedDocumentsHeaders".
                if (SolroMex.DefaultXDProg == XDProg.RalnoRa && _currentDb.DbType == DbTypes.MYSQL && LoadFullData)
                {
                    var provider = new Providers.ExtendableObjectDataProvider<T>(_currentDb);
                    if (wasSuspended)
                        provider.Fill(ref document, "SuspendedDocumentsHeaders");
                    else
                        provider.Fill(ref document);
                    provider.FillExtraTableReference(ref document, document.Guid);
                }
            }
            catch (Exception ex) { Log.Write(ex); return null; }
            
            // Details are only attached here, on the path that did not return null.
            document.Details = details;
            
            return document;
        }
    }
}
