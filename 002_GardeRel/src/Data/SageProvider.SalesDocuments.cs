/*
 * Imports one year of sales documents from a source database into local sales documents, one
 * header row at a time. For each row it fills a shared SalesDocumentManager with the customer,
 * salesman, payment details, payment type and mode, addresses and external reference. It then adds
 * item lines, with size and color attributes, tax codes and composite components, and an optional
 * freight line. Next it recalculates, reconciles the total with the source, saves, and voids the
 * document when the source status is 1. Problems with one document go to errorList and usually
 * skip only that document; an exception outside those handlers closes the cloned connection, is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using GardeRel.Utils;

namespace GardeRel.Data
{ 
    public partial class SageProvider
    {
        /// <summary>
        /// documentsTypes maps a source document code (TransDocument) to a local document type id;
        /// its keys are the only codes queried, and rows with other codes are skipped. taxMatch
        /// maps a source taxable group id to a local TaxCodeId. sizeId and colorId are the
        /// attribute ids paired with each line's SizeID and ColorID. Returns the number of
        /// documents saved. errorList gets one message per problem, including warnings for
        /// documents that were still saved.
        /// </summary>
        public int ImportSalesDocuments(Dictionary<string, int> documentsTypes, Dictionary<int, int> taxMatch,
                                        int SeriesId, int year, int sizeId, int colorId, out List<string> errorList)
        {
            errorList = new List<string>();
            // keydocumento, serie and docnumber are declared outside the loop so the outer catch
            // can name the document that was being read when the import failed.
            string keydocumento = string.Empty;
            string serie = string.Empty;
            int docnumber = 0;

            // The import works on a cloned database object, which both the normal exit and the
            // exception path close; every document is saved through the manager built on it.
            RalnoRa.Data.DbUniversal importDb = RalnoRa.Data.Db.CurrentDatabase.Clone();
            // Reset on every call; each saved document adds its "code series/number" key, e.g.
            // "INV A/12".
            _importedDocuments = new HashSet<string>();

            decimal factor = 1;
            try
            {
                int importedCount = 0;
                // With no document types nothing is queried, and the method closes the connection
                // and returns 0.
                if (documentsTypes.Count > 0)
                {
                    // paymentMethods maps the source PaymentID to a key that is then looked up in
                    // listPayMode, which is keyed by IncrementDays.
                    Dictionary<int, int> paymentMethods = GetPayments();
                    DataTable dtDocumentos = GetSalesDocuments(documentsTypes.Keys, year);

                    // One manager serves every document; Init is called on it for each row, and
                    // each document's fields are assigned after that call.
                    RalnoRa.Business.SalesDocumentManager sdm = new RalnoRa.Business.SalesDocumentManager(importDb, default(RalnoRa.Entities.EDocumentType), true);
                    if (dtDocumentos != null && dtDocumentos.Rows.Count > 0)
                    {
                        // Payment modes indexed by IncrementDays. When several modes share a day
                        // count, only the first in GlobalListPaymentMode is kept, so two 30-day
                        // modes leave only the first one reachable here.
                        Dictionary<int, PaymentModeBE> listPayMode = new Dictionary<int, PaymentModeBE>();
                        foreach (PaymentModeBE pm in GlobalVars.GlobalListPaymentMode)
                        {
                            if (!listPayMode.ContainsKey(pm.IncrementDays))
                            {
                                listPayMode.Add(pm.IncrementDays, pm.Clone());
                            }
                        }

                        int numRowsAll = dtDocumentos.Rows.Count;
                        for (int documentRow = 0; documentRow < numRowsAll; documentRow++)
                        {
                            // Cancellation is checked before each document; breaking out still
                            // closes the connection and returns the count saved so far.
                            if (_cancelPending) break;

                            DataRow dr = dtDocumentos.Rows[documentRow];

                            int taxIndex = 0;

                            keydocumento = dr["TransDocument"].ToString();
                            serie = dr["TransSerial"].ToString();
                            // Convert failures on these header fields are not caught per document,
                            // so one malformed row ends the whole import through the outer catch.
                            docnumber = Convert.ToInt32(dr["TransDocNumber"].ToString());

                            string partyKeyId = dr["PartyID"].ToString();

                            // Header money values are divided by this factor, and a factor of zero
                            // or below becomes 1: TotalAmount 246 with CurrencyFactor 2 gives 123,
                            // while factor 0 leaves 246.
                            factor = RalnoRa.Utils.StringUtils.StringToDecimal(dr["CurrencyFactor"].ToString());
                            if (factor <= 0) factor = 1;

                            string customerVatNumber = dr["PartyFederalTaxID"].ToString();
                            string customerName = dr["PartyName"].ToString();
                            string customerAddress1 = dr["PartyAddress1"].ToString();
                            string customerAddress2 = dr["PartyAddress2"].ToString();
                            string customerCountryId = dr["PartyCountryID"].ToString();
                            // Postal code text is split on spaces. The first token becomes the
                            // postal code and the second, if any, becomes both city and state, so
                            // "1234-567 Some Town" gives postal code "1234-567" and city "Some".
                            string[] customerPostalCode = dr["PartyPostalCode"].ToString().Split(' ');

                            int salesmanId = 0;
                            // A missing or non-numeric SalesmanID leaves salesmanId at 0, and the
                            // lookup below then falls back to the current user.
                            try
                            {
                                salesmanId = Convert.ToInt32(dr["SalesmanID"].ToString());
                            }
                            catch { }

                            int paymentMethodId = Convert.ToInt32(dr["PaymentID"].ToString());
                            string carrierDescription = dr["CarrierDescription"].ToString();
                            int warehouseId = Convert.ToInt32(dr["DefaultWarehouse"].ToString());
                            DateTime deferredPaymentDate = Convert.ToDateTime(dr["DeferredPaymentDate"].ToString());
                            DateTime actualDeliveryDate = Convert.ToDateTime(dr["ActualDeliveryDate"].ToString());
                            string causalDocumentRef = dr["OriginatingON"].ToString();
                            DateTime creation = Convert.ToDateTime(dr["CreateDate"].ToString());
                            // The header total, retention, freight and adjustment amounts all use
                            // the header factor, while payment rows and detail lines are divided
                            // by their own CurrencyFactor.
                            decimal totalInvoiceAmount = StringUtils.StringToDecimal(dr["TotalAmount"].ToString());
                            totalInvoiceAmount = Decimal.Divide(totalInvoiceAmount, factor);

                            decimal retentionTaxRate = StringUtils.StringToDecimal(dr["RetentionTax"].ToString());
                            decimal holdingTaxAmount = StringUtils.StringToDecimal(dr["TotalRetentionAmount"].ToString());
                            holdingTaxAmount = Decimal.Divide(holdingTaxAmount, factor);

                            // A zero retention amount disables the header retention rate, but a
                            // detail line with a nonzero RetentionTax can set a rate again later.
                            if (holdingTaxAmount == 0) retentionTaxRate = 0;

                            DateTime loadPlaceDateTime = Convert.ToDateTime(dr["LoadPlaceDateTime"].ToString());
                            string loadPlaceDetailLine1 = dr["ShipFromAddressDetailLine1"].ToString();
                            string loadPlaceDetailLine2 = dr["ShipFromAddressDetailLine2"].ToString();
                            string[] loadPlacePostalCode = dr["ShipFromPostalCode"].ToString().Split(' ');
                            string loadPlaceCountryId = dr["ShipFromCountryID"].ToString();
                            DateTime unloadPlaceDateTime = new DateTime();
                            // UnloadPlaceDateTime is optional; when empty the value stays
                            // default(DateTime), whose Ticks are 0, and UnloadPlaceDate is then
                            // left unset.
                            if (dr["UnloadPlaceDateTime"] != null && dr["UnloadPlaceDateTime"].ToString() != string.Empty)
                                unloadPlaceDateTime = Convert.ToDateTime(dr["UnloadPlaceDateTime"].ToString());
                            string unloadPlaceDetailLine1 = dr["ShipToAddressDetailLine1"].ToString();
                            string unloadPlaceDetailLine2 = dr["ShipToAddressDetailLine2"].ToString();
                            string[] unloadPlacePostalCode = dr["ShipToPostalCode"].ToString().Split(' ');
                            string unloadPlaceCountryId = dr["ShipToCountryID"].ToString();

                            bool invoicePricesIncludeTax = Convert.ToBoolean(dr["TransactionTaxIncluded"].ToString());
                            string contractRef = dr["ContractReferenceNumber"].ToString();

                            decimal headerDiscPercent1 = 0.0M;
                            decimal headerDiscPercent2 = 0.0M;
                            decimal headerDiscPercent3 = 0.0M;
                            // The three cumulative payment discounts are applied to the header
                            // only when positive, after all item and freight lines have been
                            // added.
                            headerDiscPercent1 = StringUtils.StringToDecimal(dr["PaymentCumulativeDiscountPercent1"].ToString());
                            headerDiscPercent2 = StringUtils.StringToDecimal(dr["PaymentCumulativeDiscountPercent2"].ToString());
                            headerDiscPercent3 = StringUtils.StringToDecimal(dr["PaymentCumulativeDiscountPercent3"].ToString());

                            decimal totalFreightValueWithTax = StringUtils.StringToDecimal(dr["TotalFreightAmountWithTax"].ToString());
                            totalFreightValueWithTax = Decimal.Divide(totalFreightValueWithTax, factor);

                            decimal totalFreightValue = StringUtils.StringToDecimal(dr["TotalFreightAmount"].ToString());
                            totalFreightValue = Decimal.Divide(totalFreightValue, factor);

                            // TotalAdjustmentAmount seeds RoundValue, and it is replaced later if
                            // the calculated total differs from the source total.
                            decimal roundingAmount = StringUtils.StringToDecimal(dr["TotalAdjustmentAmount"].ToString());
                            roundingAmount = Decimal.Divide(roundingAmount, factor);

                            int freightTaxableGroupID = Convert.ToInt32(dr["FreightTaxableGroupID"].ToString());

                            // Status 1 selects the voided path: details come from
                            // GetPostVoidTransaction, total reconciliation is skipped, and the
                            // document is voided after it is saved.
                            int status = Convert.ToInt32(dr["TransStatus"].ToString());
                            // A credit sale is handled like a document without payment; the same
                            // flag is forced to true when the document has no payment rows.
                            bool documentWithoutPayment = Convert.ToBoolean(dr["TransactionCreditSale"].ToString());

                            // Rows whose document code has no mapped type are skipped after their
                            // fields are parsed, with no error message and no progress report.
                            if (!documentsTypes.ContainsKey(keydocumento)) continue;

                            int documentTypeId = documentsTypes[keydocumento];

                            // The document type comes from the mapping, and the series comes from
                            // the SeriesId argument for every document.
                            sdm.Init(documentTypeId, SeriesId);
                            sdm.CurrentDocument.HasTaxIncludedPrices = invoicePricesIncludeTax;
                            sdm.DefaultWarehouseId = warehouseId;

                            sdm.CurrentDocument.ExtraDocReference = contractRef;
                            // ActualDeliveryDate becomes the default tax point date, and
                            // ContractReferenceNumber becomes ExtraDocReference, which decides
                            // later whether a generated reference is needed.
                            sdm.DefaultTaxPointDate = actualDeliveryDate;
                            sdm.CurrentDocument.RoundValue = roundingAmount;
                            sdm.CurrentDocument.CreateDate = creation;

                            bool docok = true;
                            Entity cust;

                            //Vai buscar os dados do cliente
                            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(partyKeyId))
                            {
                                // The customer is first looked up by PartyID in the global entity
                                // dictionary and cloned before it is changed. Otherwise
                                // GetInactiveCustomer is tried, and a miss records an error and
                                // skips the document.
                                cust = GlobalVars.GlobalDictionaryEntities[partyKeyId].Clone();
                            }
                            else
                            {
                                cust = GetInactiveCustomer(partyKeyId);

                                if (cust == null)
                                {
                                    errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: A entidade com o código {3} não foi encontrada", keydocumento, serie, docnumber, partyKeyId));
                                    continue;
                                }
                                else cust = cust.Clone();
                            }

                            // The entity takes the VAT number and name from the source row, and
                            // its inactive, forbidden-documents and credit-limit settings are
                            // switched off for this document.
                            cust.Vat = customerVatNumber;
                            cust.Inactive = false;
                            cust.ForbiddenDocuments = false;
                            cust.LimitCreditType = RalnoRa.Entities.CreditLimitTypes.none;
                            cust.Name = customerName;

                            // The same entity object serves as both Account and Entity, so the
                            // holding-tax settings made on Entity before Calculate are seen
                            // through Account too.
                            sdm.CurrentDocument.Account = cust;
                            sdm.CurrentDocument.Entity = cust;

                            Address customerAddress = new Address();
                            customerAddress.Line1 = customerAddress1;
                            customerAddress.Line2 = customerAddress2;
                            // Country ids are converted to ISO alpha-2 codes through Localization.
                            customerAddress.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(customerCountryId);

                            if (customerPostalCode.Length > 0)
                            {
                                customerAddress.PostalCode = customerPostalCode[0].Trim();
                                // Customer postal codes longer than 20 characters are cut to their
                                // first 20.
                                if (customerAddress.PostalCode.Length > 20)
                                {
                                    customerAddress.PostalCode = customerAddress.PostalCode.Substring(0, 20);
                                }
                            }
                            else
                            {
                                customerAddress.PostalCode = "0000-000";
                            }
                            
                            if (customerPostalCode.Length > 1)
                            {
                                customerAddress.City = customerPostalCode[1];
                                customerAddress.StateOrProvince = customerPostalCode[1];
                            }
                            sdm.CurrentDocument.Address = customerAddress;
                            // The salesman is taken from the employee list by id. When none is
                            // found, the current user is used and a warning is recorded, but the
                            // document is still imported.
                            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == salesmanId);

                            if (user != null)
                            {
                                sdm.CurrentDocument.SalesMan = user;
                                sdm.CurrentDocument.SalesManId = user.Id;

                            }
                            else
                            {
                                UserBE currentUser = RalnoRa.Framework.SystemSettings.CurrentUser.Clone();
                                sdm.CurrentDocument.SalesMan = currentUser;
                                sdm.CurrentDocument.SalesManId = currentUser.Id;

                                errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: O vendedor {3} não foi encontrado. Será definido o utilizador {4}", keydocumento, serie, docnumber, salesmanId, currentUser.Name));
                            }

                            // Each payment row carries its own CurrencyFactor; savedFactor is read
                            // per row, and a value of zero or below becomes 1.
                            DataTable dtPayments = GetPaymentDetails(keydocumento, serie, docnumber);
                            decimal savedFactor = 1;
                            if (dtPayments != null && dtPayments.Rows.Count > 0)
                            {
                                List<InvoicePaymentDetailsBE> paymentdetails = new List<InvoicePaymentDetailsBE>();

                                for (int r = 0; r < dtPayments.Rows.Count; r++)
                                {
                                    DataRow drPayment = dtPayments.Rows[r];

                                    // TenderType and SAFTPaymentMechanism together choose the
                                    // local payment type through GetPaymentType.
                                    SagePaymentMechanism tenderType = (SagePaymentMechanism)Convert.ToInt32(drPayment["TenderType"].ToString());
                                    string mechanism = drPayment["SAFTPaymentMechanism"].ToString();
                                    savedFactor = StringUtils.StringToDecimal(drPayment["CurrencyFactor"].ToString());

                                    if (savedFactor <= 0) savedFactor = 1;

                                    decimal amount = StringUtils.StringToDecimal(drPayment["Amount"].ToString());
                                    amount = Decimal.Divide(amount, savedFactor);

                                    PaymentTypeBE pt = GetPaymentType(tenderType, mechanism);
                                    if (pt != null)
                                    {
                                        // Change tenders become negative details marked IsChange,
                                        // and all other tenders become positive ones: a change
                                        // amount of 5 gives Total -5, and a payment of -20 gives
                                        // Total 20. Each detail takes the current global currency
                                        // and its conversion rate, not the row's factor.
                                        if (tenderType == SagePaymentMechanism.Change)
                                        {
                                            InvoicePaymentDetailsBE pd = new InvoicePaymentDetailsBE()
                                            {
                                                InvoiceNumber = sdm.CurrentDocument.Number,
                                                SerieId = sdm.CurrentDocument.Series,
                                                DocumentTypeId = sdm.CurrentDocument.Type,
                                                PaymentMechanism = pt.PaymentMechanism,
                                                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                                PaymentTypeId = pt.Id,
                                                IsChange = true,
                                                Total = -1 * amount
                                            };
                                            paymentdetails.Add(pd);
                                        }
                                        else
                                        {
                                            InvoicePaymentDetailsBE pd = new InvoicePaymentDetailsBE()
                                            {
                                                InvoiceNumber = sdm.CurrentDocument.Number,
                                                SerieId = sdm.CurrentDocument.Series,
                                                DocumentTypeId = sdm.CurrentDocument.Type,
                                                PaymentMechanism = pt.PaymentMechanism,
                                                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                                PaymentTypeId = pt.Id,
                                                Total = Math.Abs(amount)
                                            };
                                            paymentdetails.Add(pd);
                                        }
                                    }
                                    else
                                    {
                                        // Rows with no matching payment type are reported and left
                                        // out; the remaining rows still become the document's
                                        // payment details.
                                        errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: Modalidade de Pagamento não encontrada {3} não foi encontrada", keydocumento, serie, docnumber,
                                                                    mechanism));
                                    }
                                }
                                sdm.CurrentDocument.PaymentDetails = paymentdetails;

                                // With exactly one payment detail, the document's PaymentType is
                                // set to that detail's type, when that type is in the global list.
                                if (sdm.CurrentDocument.PaymentDetails.Count == 1)
                                {
                                    PaymentTypeBE payt = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == sdm.CurrentDocument.PaymentDetails[0].PaymentTypeId);
                                    if (payt != null) sdm.CurrentDocument.PaymentType = payt;
                                }
                            }
                            else
                            {
                                // No payment rows sets paymentMethodId to 0 and
                                // documentWithoutPayment to true, which steers the payment-type
                                // choice below to the first type marked SendToCheckingAccount.
                                paymentMethodId = 0;
                                documentWithoutPayment = true;
                            }

                            
                            // A source PaymentID whose day count has a known mode sets that mode.
                            // Otherwise, and whenever no type is found, paid documents fall back
                            // to the "NU" mechanism type with a zero-day mode, and documents
                            // without payment fall back to the first SendToCheckingAccount type.
                            if (paymentMethods.ContainsKey(paymentMethodId))
                            {
                                int paymentModeKey = paymentMethods[paymentMethodId];

                                if (listPayMode.ContainsKey(paymentModeKey))
                                {
                                    sdm.SetPaymentMode(listPayMode[paymentModeKey]);

                                    PaymentTypeBE paytype = null;

                                    // For paid documents the type comes from the header's
                                    // TenderType and SAFTPaymentMechanism, or is the "NU"
                                    // mechanism type when either is DBNull, and the document's
                                    // payment mode gets IncrementDays 0.
                                    if (dtPayments.Rows.Count > 0 && !documentWithoutPayment)
                                    {
                                        if (dr["TenderType"] != DBNull.Value && dr["SAFTPaymentMechanism"] != DBNull.Value)
                                        {
                                            SagePaymentMechanism t = (SagePaymentMechanism)Convert.ToInt32(dr["TenderType"].ToString());
                                            string m = dr["SAFTPaymentMechanism"].ToString();
                                            paytype = GetPaymentType(t, m);
                                        }
                                        else
                                        {
                                            paytype = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU");
                                        }
                                        sdm.CurrentDocument.PaymentMode.IncrementDays = 0;
                                    }
                                    else
                                    {
                                        // Documents without payment use the first type flagged
                                        // SendToCheckingAccount and keep the mode's day count.
                                        paytype = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount);
                                    }

                                    if (paytype != null)
                                    {
                                        sdm.SetPaymentType(paytype);
                                    }
                                    else
                                    {
                                        if (!documentWithoutPayment)
                                        {
                                            sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));
                                            // The zero-day mode is the first in
                                            // GlobalListPaymentMode with IncrementDays 0. If there
                                            // is none, an immediate-payment mode is built in
                                            // memory, using the source PaymentID as its Id.
                                            PaymentModeBE pm = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                            if (pm != null)
                                            {
                                                sdm.SetPaymentMode(pm);
                                            }
                                            else
                                            {
                                                PaymentModeBE pFake = new PaymentModeBE();
                                                pFake.Id = paymentMethodId;
                                                pFake.Description = "Pronto Pagamento";
                                                pFake.PaymentModeType = RalnoRa.Utils.PaymentModeType.ImmediatePayment;
                                                pFake.IncrementDays = 0;
                                                sdm.SetPaymentMode(pFake);
                                            }
                                        }
                                        else
                                        {
                                            sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));
                                        }

                                        // This message is recorded only while a debugger is
                                        // attached; otherwise the fallback happens without any
                                        // entry in errorList.
                                        if (Debugger.IsAttached)
                                        {
                                            errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: Não foi possível obter um Tipo de Pagamento correspondente", keydocumento,
                                                                        serie, docnumber));
                                        }
                                    }
                                }
                                else
                                {
                                    // The PaymentID maps to a day count that has no payment mode,
                                    // so this takes the same fallback as an unknown PaymentID.
                                    if (!documentWithoutPayment)
                                    {
                                        sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));
                                        PaymentModeBE pm = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                        if (pm != null)
                                        {
                                            sdm.SetPaymentMode(pm);
                                        }
                                        else
                                        {
                                            PaymentModeBE pFake = new PaymentModeBE();
                                            pFake.Id = paymentMethodId;
                                            pFake.Description = "Pronto Pagamento";
                                            pFake.PaymentModeType = RalnoRa.Utils.PaymentModeType.ImmediatePayment;
                                            pFake.IncrementDays = 0;
                                            sdm.SetPaymentMode(pFake);
                                        }
                                    }
                                    else
                                    {
                                        sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));
                                    }

                                }
                            }
                            else
                            {
                                // Unknown PaymentID, which includes the forced 0 for documents
                                // without payment rows when 0 has no mapping.
                                if (!documentWithoutPayment)
                                {
                                    sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));
                                    PaymentModeBE pm = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                    if (pm != null)
                                    {
                                        sdm.SetPaymentMode(pm);
                                    }
                                    else
                                    {
                                        PaymentModeBE pFake = new PaymentModeBE();
                                        pFake.Id = paymentMethodId;
                                        pFake.Description = "Pronto Pagamento";
                                        pFake.PaymentModeType = RalnoRa.Utils.PaymentModeType.ImmediatePayment;
                                        pFake.IncrementDays = 0;
                                        sdm.SetPaymentMode(pFake);
                                    }
                                }
                                else
                                {
                                    sdm.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));
                                }
                            }

                            // DueDate is taken from DeferredPaymentDate whatever payment mode was
                            // chosen above.
                            sdm.CurrentDocument.DueDate = deferredPaymentDate;
                            sdm.CurrentDocument.CarrierDescription = carrierDescription;

                            // OriginatingON is read as "<code> <series>/<number>", so "INV A/12"
                            // sets key "INV", series "A" and number 12. A value without a space,
                            // or without a slash in its second token, adds no external source. A
                            // non-numeric number leaves the number unset, while the rest is still
                            // recorded.
                            if (!string.IsNullOrEmpty(causalDocumentRef))
                            {
                                string[] data = causalDocumentRef.Split(' ');
                                if (data.Length > 1)
                                {
                                    string[] serieType = data[1].Split('/');
                                    if (serieType.Length > 1)
                                    {
                                        sdm.SetExternalDocumentSourceBilling();
                                        sdm.SetExternalDocumentSourceCreationDate(creation);
                                        // The external invoice type is copied from the current
                                        // document type, and the external creation date is the
                                        // source CreateDate.
                                        sdm.SetExternalDocumentInvoiceType(sdm.CurrentDocument.TypeEntity.InvoiceType);
                                        sdm.SetExternalDocumentKeyId(data[0]);
                                        sdm.SetExternalDocumentSeries(serieType[0]);
                                        int intValue;
                                        if (Int32.TryParse(serieType[1], out intValue))
                                        {
                                            sdm.SetExternalDocumentNumber(intValue);
                                        }
                                    }
                                }
                            }

                            // Document types whose InvoiceType is "NC" or "ND" also get a fixed
                            // emission reason text.
                            if (sdm.CurrentDocument.TypeEntity.InvoiceType == "NC" ||
                                sdm.CurrentDocument.TypeEntity.InvoiceType == "ND")
                            {
                                //sim, tens que ter a razão de emissão no E-Fatura
                                sdm.CurrentDocument.EmissionReason = "Importação Sage";
                            }

                            // The load and unload addresses use the same postal-code split as the
                            // customer address, but without the 20-character limit.
                            Address address = new Address();
                            address.Line1 = loadPlaceDetailLine1;
                            address.Line2 = loadPlaceDetailLine2;
                            address.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(loadPlaceCountryId);
                            if (loadPlacePostalCode.Length > 0) address.PostalCode = loadPlacePostalCode[0].Trim();
                            else address.PostalCode = "0000-000";
                            if (loadPlacePostalCode.Length > 1)
                            {
                                address.City = loadPlacePostalCode[1];
                                address.StateOrProvince = loadPlacePostalCode[1];
                            }

                            sdm.CurrentDocument.LoadPlace = address;
                            sdm.CurrentDocument.LoadPlaceDate = loadPlaceDateTime;

                            address = new Address();
                            address.Line1 = unloadPlaceDetailLine1;
                            address.Line2 = unloadPlaceDetailLine2;
                            address.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(unloadPlaceCountryId);
                            if (unloadPlacePostalCode.Length > 0) address.PostalCode = unloadPlacePostalCode[0].Trim();
                            else address.PostalCode = "0000-000";
                            if (unloadPlacePostalCode.Length > 1)
                            {
                                address.City = unloadPlacePostalCode[1];
                                address.StateOrProvince = unloadPlacePostalCode[1];
                            }

                            sdm.CurrentDocument.UnloadPlace = address;
                            if (unloadPlaceDateTime.Ticks > 0) sdm.CurrentDocument.UnloadPlaceDate = unloadPlaceDateTime;

                            // Without a contract reference, the source key becomes
                            // ExtraDocReference, e.g. "INV A/12". In both cases " Importado de INV
                            // A/12" is appended to Observation.
                            if (string.IsNullOrEmpty(sdm.CurrentDocument.ExtraDocReference))
                            {
                                sdm.CurrentDocument.ExtraDocReference = string.Format("{0} {1}/{2}", keydocumento,
                                                                                      serie, docnumber);
                                sdm.CurrentDocument.Observation += string.Format(" Importado de {0} {1}/{2}", keydocumento,
                                                         serie, docnumber);
                            }
                            else
                            {
                                sdm.CurrentDocument.Observation += string.Format(" Importado de {0} {1}/{2}", keydocumento,
                                                         serie, docnumber);
                            }


                            DataTable dtDetails = null;
                            // Voided source documents read their lines from GetPostVoidTransaction
                            // and all others from GetSaleDetails; a null or empty table leaves the
                            // document with no item lines.
                            if (status == 1) //ANULADO
                            {
                                dtDetails = GetPostVoidTransaction(keydocumento, serie, docnumber);
                            }
                            else
                            {
                                dtDetails = GetSaleDetails(keydocumento, serie, docnumber);
                            }


                            if (dtDetails != null && dtDetails.Rows.Count > 0) //linhas do documento
                            {
                                // Any exception while lines are added, including a failed SetItem,
                                // marks the document as not ok and records the message. The
                                // document is then skipped before freight or saving.
                                try
                                {
                                    int color = 0, size = 0;
                                    decimal currencyFactorDetail = 1;
                                    List<ItemAttributeElement> listAllItemAtt = new List<ItemAttributeElement>();
                                    RalnoRa.Business.SalesDocumentDetailManager sddmdt = sdm.DetailManager;

                                    for (int detailrow = 0; detailrow < dtDetails.Rows.Count; detailrow++)
                                    {
                                        DataRow drd = dtDetails.Rows[detailrow];

                                        // size, color and the attribute list are reset for each
                                        // line so values never carry over from the previous
                                        // detail.
                                        size = 0;
                                        color = 0;
                                        listAllItemAtt = new List<ItemAttributeElement>();
                                        string itemKeyId = drd["ItemID"].ToString();
                                        int itemType = Convert.ToInt32(drd["ItemType"].ToString());
                                        int itemSubType = Convert.ToInt32(drd["LineItemSubId"].ToString());

                                        // Init starts a new detail on the detail manager before
                                        // any of its setters are used for this line.
                                        sddmdt.Init(true, true);

                                        currencyFactorDetail = RalnoRa.Utils.StringUtils.StringToDecimal(drd["CurrencyFactor"].ToString());
                                        if (currencyFactorDetail <= 0) currencyFactorDetail = 1;

                                        size = Convert.ToInt32(drd["SizeID"].ToString());
                                        color = Convert.ToInt32(drd["ColorID"].ToString());

                                        // Attributes are passed only when the row has a size or a
                                        // color: SizeID 3 and ColorID 0 give the pairs (sizeId, 3)
                                        // and (colorId, 0).
                                        if (color != 0 || size != 0)
                                        {
                                            //tamanho
                                            listAllItemAtt.Add(new ItemAttributeElement(sizeId, size));
                                            listAllItemAtt.Add(new ItemAttributeElement(colorId, color));
                                        }

                                        string itemDescription = drd["Description"].ToString();
                                        decimal quantity = RalnoRa.Utils.StringUtils.StringToDecimal(drd["Quantity"].ToString());

                                        decimal unitPrice = RalnoRa.Utils.StringUtils.StringToDecimal(drd["UnitPrice"].ToString());
                                        // Line prices are divided by the line's own
                                        // CurrencyFactor, so UnitPrice 50 with factor 2 gives 25.
                                        unitPrice = Decimal.Divide(unitPrice, currencyFactorDetail);

                                        decimal discPercent = RalnoRa.Utils.StringUtils.StringToDecimal(drd["DiscountPercent"].ToString());

                                        decimal unitPriceWithTax = RalnoRa.Utils.StringUtils.StringToDecimal(drd["TaxIncludedPrice"].ToString());
                                        unitPriceWithTax = Decimal.Divide(unitPriceWithTax, currencyFactorDetail);

                                        int taxableGroupId = Convert.ToInt32(drd["TaxableGroupID"].ToString());

                                        decimal retentionTaxRateDetail = RalnoRa.Utils.StringUtils.StringToDecimal(drd["RetentionTax"].ToString());
                                        // Any line with a nonzero RetentionTax overrides the
                                        // document's retention rate, and the last such line wins.
                                        if (retentionTaxRateDetail != 0) retentionTaxRate = retentionTaxRateDetail;

                                        int updateStock = 0;
                                        // StockCounter 0 or empty turns off stock control on the
                                        // item and sets the detail's StockFlow to None before
                                        // SetItem.
                                        if (drd["StockCounter"] != null && drd["StockCounter"].ToString() != string.Empty)
                                        {
                                            updateStock = Convert.ToInt32(drd["StockCounter"].ToString());
                                        }

                                        // Items are matched by KeyId ignoring case, and a found
                                        // global entry is cloned before its tax codes or stock
                                        // flag are changed.
                                        ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => (x.KeyId.Equals(itemKeyId, StringComparison.InvariantCultureIgnoreCase)));
                                        if (item == null)
                                        {
                                            item = new ItemBE();
                                            item.KeyId = itemKeyId; //nao encontrou artigo

                                            // Unknown items get a bare ItemBE with the source key.
                                            // ItemType 1 maps to Normal, -1 to GiftCard, and 4, 6
                                            // and 7 to Composite; any other value leaves the
                                            // default type.
                                            if (itemType == 1) item.ItemType = (int)ItemType.Normal;
                                            else if (itemType == -1) item.ItemType = (int)ItemType.GiftCard;
                                            else if (itemType == 4 || itemType == 6 || itemType == 7) item.ItemType = (int)ItemType.Composite;
                                        }
                                        else
                                        {
                                            item = item.Clone();
                                        }

                                        if (updateStock == 0)
                                        {
                                            item.StockControl = false;
                                            sddmdt.CurrentDetail.StockFlow = StockFlow.None;
                                        }

                                        int zoneType = 0;
                                        // TaxRate is read only when ZoneType is 0 or empty. Any
                                        // other zone leaves the line rate at 0, which then
                                        // resolves to a zero-rate tax.
                                        if (drd["ZoneType"] != null && drd["ZoneType"].ToString() != string.Empty) zoneType = Convert.ToInt32(drd["ZoneType"].ToString());

                                        decimal taxRateDetail = 0;
                                        if (zoneType == 0)
                                        {
                                            if (drd["TaxRate"] != null && drd["TaxRate"].ToString() != string.Empty) taxRateDetail = RalnoRa.Utils.StringUtils.StringToDecimal(drd["TaxRate"].ToString());
                                        }

                                        XConfigTaxGroupBE taxGroup = null;
                                        XConfigTaxesBE taxDetail = null;

                                        // The mapped TaxCodeId is used only when its group's tax
                                        // rate equals the line rate, so a mapped group at 23 on a
                                        // line at 13 is dropped. The fallback is the first tax
                                        // with the line rate and its group's TaxCodeId, and -1
                                        // marks no code. All five tax slots always end up with the
                                        // same value.
                                        if (taxMatch.ContainsKey(taxableGroupId))
                                        {
                                            taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxCodeId == taxMatch[taxableGroupId]);

                                            if (taxGroup != null)
                                            {
                                                taxDetail = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == taxGroup.TaxId);

                                                if (taxDetail != null && taxDetail.Tax == taxRateDetail)
                                                {
                                                    item.Tax1 = taxMatch[taxableGroupId];
                                                    item.Tax2 = item.Tax1;
                                                    item.Tax3 = item.Tax1;
                                                    item.Tax4 = item.Tax1;
                                                    item.Tax5 = item.Tax1;
                                                }
                                                else
                                                {
                                                    taxGroup = null;
                                                    taxDetail = null;
                                                }
                                            }
                                        }

                                        if (taxDetail == null)
                                        {
                                            taxDetail = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == taxRateDetail);

                                            if (taxDetail != null)
                                            {
                                                taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxDetail.Id);
                                                item.Tax1 = taxGroup != null ? taxGroup.TaxCodeId : -1;
                                                item.Tax2 = item.Tax1;
                                                item.Tax3 = item.Tax1;
                                                item.Tax4 = item.Tax1;
                                                item.Tax5 = item.Tax1;
                                            }
                                            else
                                            {
                                                item.Tax1 = -1;
                                                item.Tax2 = item.Tax1;
                                                item.Tax3 = item.Tax1;
                                                item.Tax4 = item.Tax1;
                                                item.Tax5 = item.Tax1;
                                            }
                                        }

                                        // A code that the detail manager can't resolve through
                                        // GetTaxValue is also reset to -1.
                                        if (item.Tax1 != -1)
                                        {
                                            var itax = sdm.DetailManager.GetTaxValue(item.Tax1);

                                            if (itax == null)
                                            {
                                                item.Tax1 = -1;
                                                item.Tax2 = item.Tax1;
                                                item.Tax3 = item.Tax1;
                                                item.Tax4 = item.Tax1;
                                                item.Tax5 = item.Tax1;
                                            }
                                        }

                                        // SkipUnavailabilityCheck is set for both item lines and
                                        // the freight line.
                                        ItemDetailAdditionFlags flags = new ItemDetailAdditionFlags();
                                        flags |= ItemDetailAdditionFlags.SkipUnavailabilityCheck;

                                        // A failed SetItem throws, so the catch below rejects the
                                        // whole document.
                                        FunctionResponse result = sdm.DetailManager.SetItem(item, null, flags);

                                        if (!result.Success)
                                        {
                                            throw new Exception(result.GetErrorMessage());
                                        }
                                        if (listAllItemAtt != null && listAllItemAtt.Count > 0)
                                        {
                                            // If the first SetItemAttributes call leaves
                                            // AttributesInfo null, the call is repeated with the
                                            // third argument set to false.
                                            sdm.DetailManager.SetItemAttributes(listAllItemAtt, true, true);
                                        }

                                        if (listAllItemAtt != null && listAllItemAtt.Count > 0 && sdm.DetailManager.CurrentDetail.AttributesInfo == null)
                                            sdm.DetailManager.SetItemAttributes(listAllItemAtt, true, false);

                                        // An item with attributes whose source line had none gets
                                        // value 1 for both size and color, with a warning, and the
                                        // document is still saved.
                                        if (sdm.DetailManager.CurrentDetail.Item.AttributeInfo != null &&
                                            sdm.DetailManager.CurrentDetail.Item.AttributeInfo.HasAttributes)
                                        {
                                            
                                            if (listAllItemAtt != null && listAllItemAtt.Count == 0)
                                            {
                                                //tamanho
                                                listAllItemAtt.Add(new ItemAttributeElement(sizeId, 1));
                                                listAllItemAtt.Add(new ItemAttributeElement(colorId, 1));
                                                sdm.DetailManager.SetItemAttributes(listAllItemAtt, true, true);

                                                errorList.Add(string.Format("Detalhe de Documento de Venda {0} {1}/{2}: {3}", keydocumento,
                                                                            serie, docnumber, "O artigo '" + sdm.DetailManager.CurrentDetail.Item.KeyId +
                                                                            "' tem atributos e foi lançado no SAGE sem atributos! Foram adicionados atributos aleatórios ao detalhe '" +
                                                                            sdm.DetailManager.CurrentDetail.Item.KeyId + "' para poder gravar o documento..."));
                                            }
                                        }

                                        // Lines without a usable tax code get an explicit
                                        // TaxValue: a clone of the first earlier line's TaxValue
                                        // at the same rate, or a new one at the line rate. A new
                                        // one takes its Id from the next entry of GlobalListTaxes
                                        // for this document. With three taxes, the first three
                                        // such values use positions 0, 1 and 2, and later ones use
                                        // position 0.
                                        if (item.Tax1 == -1)
                                        {
                                            if (sdm.CurrentDocument.Details != null && sdm.CurrentDocument.Details.Count > 0)
                                            {
                                                RalnoRa.Entities.SalesDocumentDetail linhaImpostoMesmaTaxa =
                                                    sdm.CurrentDocument.Details.FirstOrDefault(x => x.TaxValue.Tax == taxRateDetail);

                                                if (linhaImpostoMesmaTaxa != null)
                                                {
                                                    RalnoRa.Entities.TaxValue tx = linhaImpostoMesmaTaxa.TaxValue.Clone();
                                                    sddmdt.SetTaxValue(tx);
                                                }
                                                else
                                                {
                                                    RalnoRa.Entities.TaxValue tv = new TaxValue();
                                                    if (GlobalVars.GlobalListTaxes.Count > taxIndex)
                                                    {
                                                        tv.Id = GlobalVars.GlobalListTaxes[taxIndex].Id;
                                                        taxIndex++;
                                                    }
                                                    else
                                                    {
                                                        tv.Id = GlobalVars.GlobalListTaxes[0].Id;
                                                    }

                                                    tv.Tax = taxRateDetail;
                                                    sddmdt.SetTaxValue(tv);
                                                }
                                            }
                                            else
                                            {
                                                RalnoRa.Entities.TaxValue tv = new TaxValue();
                                                if (GlobalVars.GlobalListTaxes.Count > taxIndex)
                                                {
                                                    tv.Id = GlobalVars.GlobalListTaxes[taxIndex].Id;
                                                    taxIndex++;
                                                }
                                                else
                                                {
                                                    tv.Id = GlobalVars.GlobalListTaxes[0].Id;
                                                }

                                                tv.Tax = taxRateDetail;
                                                sddmdt.SetTaxValue(tv);
                                            }


                                        }

                                        // Descriptions over 200 characters are shortened before
                                        // SetItemDescription, and shorter ones are passed
                                        // unchanged.
                                        if (itemDescription.Length > 200)
                                        {
                                            sddmdt.SetItemDescription(itemDescription.Substring(0, 199));
                                        }
                                        else
                                        {
                                            sddmdt.SetItemDescription(itemDescription);
                                        }

                                        sddmdt.SetQuantity(quantity, false, true);
                                        // The price follows the document's tax mode:
                                        // TaxIncludedPrice when HasTaxIncludedPrices is set,
                                        // UnitPrice otherwise, both already divided by the line
                                        // factor.
                                        if (invoicePricesIncludeTax)
                                        {
                                            sddmdt.SetPrice(unitPriceWithTax);
                                        }
                                        else
                                        {
                                            sddmdt.SetPrice(unitPrice);
                                        }
                                        sddmdt.SetDiscountPercentage1(discPercent);

                                        // A line with a nonzero LineItemSubId is folded into the
                                        // line before it when that line holds a Composite item: it
                                        // is added as a component there and removed from Details.
                                        // With a composite at index 4, each following component
                                        // sits at index 5 until it is removed, so Count - 2 keeps
                                        // pointing at index 4.
                                        if (itemSubType != 0 && sdm.CurrentDocument.Details != null)
                                        {
                                            //Poderão haver varias linhas que fazem parte do pacote
                                            if (sdm.CurrentDocument.Details.Count > 1)
                                            {
                                                //penultima linha  e o ItemTypes.Variant_Producm_BOM
                                                RalnoRa.Entities.SalesDocumentDetail linhaVariant =
                                                    sdm.CurrentDocument.Details.ElementAt(sdm.CurrentDocument.Details.Count - 2);
                                                if (linhaVariant != null && linhaVariant.Item != null && linhaVariant.Item.ItemType == (int)ItemType.Composite)
                                                {
                                                    if (linhaVariant.Components == null) linhaVariant.Components = new List<SalesDocumentDetailComponent>();

                                                    linhaVariant.Components.Add(sddmdt.FillSalesDocumentDetailComponent(sddmdt.CurrentDetail));
                                                    sdm.CurrentDocument.Details.Remove(sddmdt.CurrentDetail);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    docok = false;
                                    errorList.Add(string.Format("Detalhe de Documento de Venda {0} {1}/{2}: {3}", keydocumento,
                                                                            serie, docnumber, exc.Message));
                                }
                            }

                            // Documents whose lines failed stop here, before freight, discounts or
                            // saving.
                            if (!docok) continue;

                            // Freight is added only when its tax-included total is positive, and
                            // only after all item lines.
                            if (totalFreightValueWithTax > 0) //Portes tem de ser a ultima linha
                            {
                                decimal freighttax = 0;
                                // The freight tax rate is derived from the ratio of the two
                                // totals. 123 over 100 gives 1.23, so the rate is 23; 122.99 over
                                // 100 also rounds to 1.23 and gives 23. The cast truncates what is
                                // left after rounding, and a zero net freight leaves the rate at
                                // 0.
                                if (totalFreightValue > 0)
                                    freighttax = (decimal)(Int32)((Math.Round(totalFreightValueWithTax / totalFreightValue, 2, MidpointRounding.AwayFromZero) - 1) * 100);

                                // The freight item is the configured ShippingItemKeyId, matched
                                // ignoring case; when it is missing, the document is reported and
                                // skipped.
                                ItemBE shiping = GlobalVars.GlobalListItemBE.FirstOrDefault(
                                    x => x.KeyId.Equals(_config.ShippingItemKeyId, StringComparison.InvariantCultureIgnoreCase));

                                if (shiping != null)
                                {
                                    shiping = shiping.Clone();
                                    // As with the item lines, the mapped freight code is compared
                                    // against the group TaxCodeId.
                                    if (taxMatch.ContainsKey(freightTaxableGroupID))
                                    {
                                        XConfigTaxGroupBE freightGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxCodeId == taxMatch[freightTaxableGroupID]);
                                        XConfigTaxesBE taxDetail = freightGroup != null ? GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == freightGroup.TaxId) : null;

                                        if (taxDetail != null && taxDetail.Tax == freighttax)
                                        {
                                            shiping.Tax1 = taxMatch[freightTaxableGroupID];
                                            shiping.Tax2 = shiping.Tax1;
                                            shiping.Tax3 = shiping.Tax1;
                                            shiping.Tax4 = shiping.Tax1;
                                            shiping.Tax5 = shiping.Tax1;
                                        }
                                        else
                                        {
                                            taxDetail = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == freighttax);

                                            if (taxDetail != null)
                                            {
                                                XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxDetail.Id);
                                                shiping.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
                                                shiping.Tax2 = shiping.Tax1;
                                                shiping.Tax3 = shiping.Tax1;
                                                shiping.Tax4 = shiping.Tax1;
                                                shiping.Tax5 = shiping.Tax1;
                                            }
                                            else
                                            {
                                                shiping.Tax1 = -1;
                                                shiping.Tax2 = shiping.Tax1;
                                                shiping.Tax3 = shiping.Tax1;
                                                shiping.Tax4 = shiping.Tax1;
                                                shiping.Tax5 = shiping.Tax1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Unmapped freight with group id 0 uses the group of the
                                        // first zero-rate tax, and any other unmapped group id
                                        // leaves no code (-1).
                                        if (freightTaxableGroupID == 0)
                                        {
                                            XConfigTaxesBE taxDetail = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == 0);
                                            if (taxDetail != null)
                                            {
                                                XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxDetail.Id);
                                                shiping.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
                                                shiping.Tax2 = shiping.Tax1;
                                                shiping.Tax3 = shiping.Tax1;
                                                shiping.Tax4 = shiping.Tax1;
                                                shiping.Tax5 = shiping.Tax1;
                                            }
                                            else
                                            {
                                                shiping.Tax1 = -1;
                                                shiping.Tax2 = shiping.Tax1;
                                                shiping.Tax3 = shiping.Tax1;
                                                shiping.Tax4 = shiping.Tax1;
                                                shiping.Tax5 = shiping.Tax1;
                                            }
                                        }
                                        else
                                        {
                                            shiping.Tax1 = -1;
                                            shiping.Tax2 = shiping.Tax1;
                                            shiping.Tax3 = shiping.Tax1;
                                            shiping.Tax4 = shiping.Tax1;
                                            shiping.Tax5 = shiping.Tax1;
                                        }
                                    }

                                    // As with item lines, a freight code that GetTaxValue can't
                                    // resolve becomes -1.
                                    if (shiping.Tax1 != -1)
                                    {
                                        var itax = sdm.DetailManager.GetTaxValue(shiping.Tax1);

                                        if (itax == null)
                                        {
                                            shiping.Tax1 = -1;
                                            shiping.Tax2 = shiping.Tax1;
                                            shiping.Tax3 = shiping.Tax1;
                                            shiping.Tax4 = shiping.Tax1;
                                            shiping.Tax5 = shiping.Tax1;
                                        }
                                    }

                                    sdm.DetailManager.Init(true, true);

                                    ItemDetailAdditionFlags flags = new ItemDetailAdditionFlags();
                                    flags |= ItemDetailAdditionFlags.SkipUnavailabilityCheck;

                                    // The freight line always has quantity 1 and an empty
                                    // attribute list.
                                    sdm.DetailManager.SetItem(shiping, new List<ItemAttributeElement>(), flags);
                                    sdm.DetailManager.SetQuantity(1, false, true);
                                    // Tax-included documents take the gross freight total. Others
                                    // take the net total with either the resolved tax code or a
                                    // TaxValue built from the first tax id and the derived freight
                                    // rate.
                                    if (invoicePricesIncludeTax)
                                    {
                                        sdm.DetailManager.SetPrice(totalFreightValueWithTax);
                                    }
                                    else
                                    {
                                        if (shiping.Tax1 == -1)
                                        {
                                            var tv = new TaxValue();
                                            tv.Id = GlobalVars.GlobalListTaxes[0].Id;
                                            tv.Tax = freighttax;
                                            sdm.DetailManager.SetTaxValue(tv);
                                        }
                                        else
                                        {
                                            sdm.DetailManager.SetTaxCodeId(shiping.Tax1);
                                        }
                                        sdm.DetailManager.SetPrice(totalFreightValue);
                                    }
                                }
                                else
                                {
                                    errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: O artigo definido como portes com o código {3} não foi encontrado", keydocumento,
                                                                serie, docnumber, _config.ShippingItemKeyId));
                                    continue;
                                }
                            }

                            if (headerDiscPercent1 > 0) sdm.SetHeaderDiscountPercentage1(headerDiscPercent1);
                            if (headerDiscPercent2 > 0) sdm.SetHeaderDiscountPercentage2(headerDiscPercent2);
                            if (headerDiscPercent3 > 0) sdm.SetHeaderDiscountPercentage3(headerDiscPercent3);

                            // HoldingTax is a global setting that is switched on for documents
                            // with retention. Its previous value is kept here and restored both
                            // after saving and in the catch, so the setting does not carry into
                            // later documents.
                            bool origHoldingTax = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.HoldingTax;

                            try
                            {
                                if (retentionTaxRate != 0)
                                {
                                    RalnoRa.Utils.GlobalVars.GlobalXConfigBE.HoldingTax = true;
                                    sdm.CurrentDocument.Entity.HoldingTax = true;
                                    // HoldingTaxAmount receives the retention rate read from the
                                    // source, not a money amount.
                                    sdm.CurrentDocument.Entity.HoldingTaxAmount = retentionTaxRate;
                                }
                                else
                                {
                                    sdm.CurrentDocument.Entity.HoldingTax = false;
                                    sdm.CurrentDocument.Entity.HoldingTaxAmount = (decimal)0.0;
                                }

                                // Calculate runs before the total comparison so that TotalAmount
                                // includes all lines, freight, header discounts and retention.
                                sdm.Calculate();

                                if (status != 1)
                                {
                                    // For non-voided documents, a mismatch replaces RoundValue
                                    // with the difference, and the document is recalculated. A
                                    // computed 100.02 against a source 100.00 gives RoundValue
                                    // -0.02, and 99.97 against 100.00 gives 0.03.
                                    if (sdm.CurrentDocument.TotalAmount != totalInvoiceAmount)
                                    {
                                        if (sdm.CurrentDocument.TotalAmount > totalInvoiceAmount)
                                        {
                                            sdm.CurrentDocument.RoundValue = ((sdm.CurrentDocument.TotalAmount - totalInvoiceAmount) * -1);
                                        }
                                        else
                                        {
                                            sdm.CurrentDocument.RoundValue = (totalInvoiceAmount - sdm.CurrentDocument.TotalAmount);
                                        }
                                        sdm.Calculate();

                                        // After recalculation, PaidAmount is compared with the
                                        // source total, and a difference is reported only under a
                                        // debugger.
                                        if (sdm.CurrentDocument.PaidAmount != totalInvoiceAmount)
                                        {
                                            if (Debugger.IsAttached)
                                            {
                                                errorList.Add(string.Format("Documento de Venda {0} {1}/{2}. O valor total do documento não é igual: Valor Sage {3}; Valor XD {4}   {5}",
                                                                           keydocumento, serie, docnumber,
                                                                           totalInvoiceAmount, sdm.CurrentDocument.TotalAmount, sdm.CurrentDocument.DocumentIdentifier));
                                            }
                                        }
                                    }
                                }

                                // Only a successful Save records the document key, voids the
                                // document when the source status is 1, and increments the count.
                                if (sdm.Save())
                                {

                                    _importedDocuments.Add(string.Format("{0} {1}/{2}", keydocumento,
                                                             serie, docnumber));

                                    if (status == 1) // 1: Anulado
                                    {
                                        // The saved document is marked as not new before Void is
                                        // called.
                                        sdm.CurrentDocument.IsNew = false;
                                        sdm.Void();
                                    }

                                    importedCount++;
                                }
                                else
                                {
                                    errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: {3}", keydocumento,
                                                        serie, docnumber, "Não foi possível gravar"));
                                }

                                RalnoRa.Utils.GlobalVars.GlobalXConfigBE.HoldingTax = origHoldingTax;
                            }
                            catch (Exception exc)
                            {
                                // Errors from calculation, saving or voiding restore the global
                                // flag and record the message, and the loop then goes on to the
                                // progress update.
                                RalnoRa.Utils.GlobalVars.GlobalXConfigBE.HoldingTax = origHoldingTax;
                                errorList.Add(string.Format("Documento de Venda {0} {1}/{2}: {3}", keydocumento,
                                                        serie, docnumber, exc.Message));
                            }

                            // Progress uses the 1-based row position over all rows: document 3 of
                            // 8 gives "3 de 8" and (3 * 100) / 8 = 37 by integer division. Rows
                            // left by continue report no progress.
                            _detailProgress = string.Format("{0} de {1}", documentRow + 1, numRowsAll);

                            if (ProgressChanged != null)
                                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs((documentRow + 1) * 100 / numRowsAll, null));

                        }
                    }
                }

                // On normal exit the cloned connection is closed and the number of saved documents
                // is returned.
                importDb.Close();
                importDb = null;

                return importedCount;
            }
            catch (Exception _e)
            {
                // Unhandled failures close the connection, add an error naming the last document
                // read, log the exception and rethrow it. The caller's errorList still holds every
                // message gathered so far, because it is an out parameter.
                importDb.Close();
                importDb = null;

                errorList.Add(string.Format("Erro ao importar {0} {1}/{2}.", keydocumento, serie, docnumber));
                Log.Write(_e);
                throw _e;
            }
        }
    }
}
