/*
 * Imports purchase documents read from a Sage source into local purchase documents, one header row
 * at a time, through a single SalesDocumentManager that works on a cloned database connection. For
 * each header row it resolves the supplier entity, addresses, salesman, payment details, payment
 * type and mode, and an external-document reference. It then builds detail lines from either the
 * post-void query or the regular detail query, maps their tax rates to local tax codes, and adds
 * an optional freight line and header discounts. The document is calculated, its rounding is
 * adjusted toward the source total, and it is saved, then voided when the source status is 1.
 * Per-document problems go into errorList and the loop moves on, while the shared
 * _importedDocuments set and the ProgressChanged event record what was saved and how far the
 * import has got.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Framework;
using System.ComponentModel;
using RalnoRa.Utils;
using GardeRel.Utils;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Returns how many documents were saved. documentsTypes maps a source TransDocument code
        /// to the local document type passed to Init, and its keys also choose which source
        /// documents are queried. taxMatch maps a source taxable group id to a local tax code id.
        /// SeriesId is the local series for every created document and year filters the source
        /// query. sizeId and colorId are the local attribute ids paired with each detail row's
        /// SizeID and ColorID.
        /// </summary>
        public int ImportPurchaseDocuments(Dictionary<string, int> documentsTypes, Dictionary<int, int> taxMatch, int SeriesId, int year, int sizeId, int colorId, out List<string> errorList)
        {
            // errorList is always assigned, so callers get a list even when nothing is imported or
            // the method throws.
            errorList = new List<string>();
            // These hold the reference of the source document being read, so the outer catch can
            // name it in its message. They stay empty or zero if the failure happens before the
            // first row.
            string TransDocument = string.Empty, TransSerial = string.Empty;
            int TransDocNumber = 0;
            decimal currency = 1;
            // All document work goes through this clone of the current database. It is closed and
            // dropped both on the normal return and in the outer catch.
            DbUniversal xDdb = Db.CurrentDatabase.Clone();
            try
            {
                // The set of imported source references lives on the provider. It is created once
                // and only added to, so it keeps growing across calls.
                if (_importedDocuments == null)
                    _importedDocuments = new HashSet<string>();
                int importedDocument = 0;

                // With no document types nothing is queried, and the method closes the database
                // and returns 0.
                if (documentsTypes.Count > 0)
                {
                    // Payments maps a source payment id to a number of days, and that number is
                    // later the key into paymentModes.
                    Dictionary<int, int> Payments = GetPayments();

                    // GetPurchaseDocuments receives the mapped source codes and the year. A null
                    // or empty table skips the loop, so the method returns 0.
                    DataTable purchaseDocuments = GetPurchaseDocuments(documentsTypes.Keys, year);
                    // One manager serves every document. It is reset per document by Init further
                    // down, so each per-document setting has to be applied after that call.
                    SalesDocumentManager docManager = new SalesDocumentManager(xDdb, EDocumentType.Purchase, true);

                    if (purchaseDocuments != null && purchaseDocuments.Rows.Count > 0)
                    {

                        // Local payment modes are indexed by IncrementDays. When several modes
                        // share a day count, the first one in GlobalListPaymentMode is kept; for
                        // example, two 30-day modes leave only the first under key 30.
                        Dictionary<int, PaymentModeBE> paymentModes = new Dictionary<int, PaymentModeBE>();
                        foreach (PaymentModeBE p in GlobalVars.GlobalListPaymentMode)
                        {
                            if (!paymentModes.ContainsKey(p.IncrementDays))
                            {
                                paymentModes.Add(p.IncrementDays, p.Clone());
                            }
                        }

                        // docs is the denominator of the progress percentage reported at the end
                        // of each processed document.
                        int docs = purchaseDocuments.Rows.Count;
                        for (int i = 0; i < purchaseDocuments.Rows.Count; i++)
                        {
                            // _cancelPending is checked before every row. Breaking here still
                            // closes the database and returns the count saved so far.
                            if (_cancelPending)
                            {
                                break;
                            }

                            DataRow row = purchaseDocuments.Rows[i];

                            TransDocument = row["TransDocument"].ToString();
                            TransSerial = row["TransSerial"].ToString();
                            // Convert.ToInt32 throws on empty or non-numeric text. Any failing
                            // header field parsed here is not caught per document, so it reaches
                            // the outer catch and ends the whole import.
                            TransDocNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                            string account = row["PartyID"].ToString();
                            string id;
                            string inalID;
                            // Account "0" is used unchanged for both keys. Any other account gets
                            // SUPPLIER_PREFIX for the global entity lookup, while inalID keeps the
                            // bare account for the inactive-supplier lookup; for example, account
                            // 42 gives SUPPLIER_PREFIX + "42" and "42".
                            if (account == "0")
                            {
                                id = account;
                                inalID = account;
                            }
                            else
                            {
                                id = Utils.Utils.SUPPLIER_PREFIX + account;
                                inalID = account;
                            }
                            // Header amounts are divided by this factor, and a zero or negative
                            // factor becomes 1 so the divisions below never divide by zero. For
                            // example, TotalAmount 250 with factor 2.5 gives 100.
                            currency = StringUtils.StringToDecimal(row["CurrencyFactor"].ToString());
                            if (currency <= 0) currency = 1;

                            string vatForeign = row["PartyFederalTaxID"].ToString();
                            string name = row["PartyName"].ToString();
                            string address1 = row["PartyAddress1"].ToString();
                            string address2 = row["PartyAddress2"].ToString();
                            string country = row["PartyCountryID"].ToString();
                            // Postal code text is split on spaces. The first token becomes the
                            // postal code and the second token, if there is one, the city and
                            // state; for example, "1000-001 Lisboa" gives "1000-001" and "Lisboa",
                            // and any further words are dropped.
                            string[] postalCode = row["PartyPostalCode"].ToString().Split(' ');
                            int saleManId = Convert.ToInt32(row["SalesmanID"].ToString());
                            int paymentId = Convert.ToInt32(row["PaymentID"].ToString());
                            string carrierDescription = row["CarrierDescription"].ToString();
                            int defaultWarehouse = Convert.ToInt32(row["DefaultWarehouse"].ToString());
                            // These date fields are parsed without an empty check, unlike
                            // UnloadPlaceDateTime below, so an empty value throws and reaches the
                            // outer catch.
                            DateTime deferredPaymentDate = Convert.ToDateTime(row["DeferredPaymentDate"].ToString());
                            DateTime actualDeliveryDate = Convert.ToDateTime(row["ActualDeliveryDate"].ToString());
                            string originatingON = row["OriginatingON"].ToString();
                            DateTime docCreateDate = Convert.ToDateTime(row["CreateDate"].ToString());

                            decimal totalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                            totalAmount = decimal.Divide(totalAmount, currency);
                            decimal totalRetentionTax = StringUtils.StringToDecimal(row["RetentionTax"].ToString());
                            decimal totalRetentionAmount = StringUtils.StringToDecimal(row["TotalRetentionAmount"].ToString());
                            totalRetentionAmount = decimal.Divide(totalRetentionAmount, currency);

                            // A retention rate without a retention amount is dropped. The document
                            // then gets no holding tax unless a detail row later supplies a
                            // nonzero RetentionTax.
                            if (totalRetentionAmount == 0) totalRetentionTax = 0;

                            DateTime loadPlaceDate = Convert.ToDateTime(row["LoadPlaceDateTime"].ToString());
                            string unloadAddress1 = row["ShipToAddressDetailLine1"].ToString();
                            string unloadAddress2 = row["ShipToAddressDetailLine2"].ToString();
                            string[] unloadPostalCode = row["ShipToPostalCode"].ToString().Split(' ');
                            string unloadCountry = row["ShipToCountryID"].ToString();
                            DateTime? unloadPlaceDate = null;

                            // A DBNull value becomes an empty string through ToString, so an
                            // absent unload date leaves unloadPlaceDate null instead of throwing.
                            if (row["UnloadPlaceDateTime"] != null && row["UnloadPlaceDateTime"].ToString() != string.Empty)
                                unloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDateTime"].ToString());

                            string loadAddress1 = row["ShipFromAddressDetailLine1"].ToString();
                            string loadAddress2 = row["ShipFromAddressDetailLine2"].ToString();
                            string[] loadPostalCode = row["ShipFromPostalCode"].ToString().Split(' ');
                            string loadCountry = row["ShipFromCountryID"].ToString();

                            bool taxIncluded = Convert.ToBoolean(row["TransactionTaxIncluded"].ToString());
                            string contractNumber = row["ContractReferenceNumber"].ToString();

                            // These are the header cumulative discounts. Only values above zero
                            // are applied, after the detail and freight lines are in place.
                            decimal discount1 = 0;
                            decimal discount2 = 0;
                            decimal discount3 = 0;
                            discount1 = StringUtils.StringToDecimal(row["PaymentCumulativeDiscountPercent1"].ToString());
                            discount2 = StringUtils.StringToDecimal(row["PaymentCumulativeDiscountPercent2"].ToString());
                            discount3 = StringUtils.StringToDecimal(row["PaymentCumulativeDiscountPercent3"].ToString());

                            // Freight with tax and without tax, both converted by the header
                            // factor. Their ratio gives the freight tax rate when a freight line
                            // is added.
                            decimal shippingIncluded = StringUtils.StringToDecimal(row["TotalFreightAmountWithTax"].ToString());
                            shippingIncluded = decimal.Divide(shippingIncluded, currency);

                            decimal shippingNotIncluded = StringUtils.StringToDecimal(row["TotalFreightAmount"].ToString());
                            shippingNotIncluded = decimal.Divide(shippingNotIncluded, currency);

                            // This source rounding adjustment becomes the document RoundValue
                            // right after Init. The total reconciliation after Calculate may
                            // replace it.
                            decimal roundingAmount = StringUtils.StringToDecimal(row["TotalAdjustmentAmount"].ToString());

                            roundingAmount = decimal.Divide(roundingAmount, currency);

                            int shippingTax = Convert.ToInt32(row["FreightTaxableGroupID"].ToString());

                            // A status of 1 selects the post-void detail query, skips the total
                            // reconciliation, and voids the document right after it is saved.
                            int transactionStatus = Convert.ToInt32(row["TransStatus"].ToString());
                            // This flag is forced to true below when the document has no payment
                            // rows. That steers the payment type choice toward the
                            // checking-account type.
                            bool transactionCreditSale = Convert.ToBoolean(row["TransactionCreditSale"].ToString());
                            // Rows whose TransDocument is not a key in documentsTypes are skipped.
                            // This happens only after all the header fields above have been
                            // parsed, and progress is not updated for them.
                            if (!documentsTypes.ContainsKey(TransDocument))
                                continue;
                            int documentType = documentsTypes[TransDocument];

                            // Init must come before every CurrentDocument assignment, because the
                            // same manager is reused from document to document.
                            docManager.Init(documentType, SeriesId);
                            docManager.CurrentDocument.HasTaxIncludedPrices = taxIncluded;
                            docManager.DefaultWarehouseId = defaultWarehouse;
                            docManager.CurrentDocument.ExtraDocReference = contractNumber;
                            docManager.DefaultTaxPointDate = actualDeliveryDate;
                            docManager.CurrentDocument.RoundValue = roundingAmount;
                            docManager.CurrentDocument.CreateDate = docCreateDate;
                            bool valid = true;
                            Entity entity;
                            // The entity comes from the global dictionary first, then from the
                            // inactive suppliers. When neither has it, the document is skipped
                            // with a message; otherwise the result of Clone is attached to the
                            // document.
                            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(id))
                            {
                                entity = GlobalVars.GlobalDictionaryEntities[id].Clone();
                            }
                            else
                            {
                                entity = GetInactiveSupplier(inalID);
                                if (entity == null)
                                {
                                    errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: A entidade com o código {3} não foi encontrada", TransDocument, TransSerial, TransDocNumber, id));
                                    continue;
                                }
                                entity = entity.Clone();
                            }
                            // The entity's VAT number is replaced by the document's
                            // PartyFederalTaxID. The inactive, forbidden-documents and
                            // credit-limit settings are cleared on the attached entity, which
                            // serves as both Account and Entity.
                            entity.Vat = vatForeign;
                            entity.Inactive = false;
                            entity.ForbiddenDocuments = false;
                            entity.LimitCreditType = CreditLimitTypes.none;
                            docManager.CurrentDocument.Account = entity;
                            docManager.CurrentDocument.Entity = entity;
                            Address address = new Address();
                            address.Line1 = address1;
                            address.Line2 = address2;
                            // Country codes are converted to two-letter ISO codes before being
                            // stored on the address.
                            address.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(country);
                            if (postalCode.Length != 0)
                            {
                                address.PostalCode = postalCode[0].Trim();
                                // Only this party postal code is cut to 20 characters. The load
                                // and unload postal codes below are stored at full length.
                                if (address.PostalCode.Length > 20)
                                {
                                    address.PostalCode = address.PostalCode.Substring(0, 20);
                                }
                            }
                            else
                                address.PostalCode = "0000-000";
                            if (postalCode.Length > 1)
                            {
                                address.City = postalCode[1];
                                address.StateOrProvince = postalCode[1];
                            }
                            docManager.CurrentDocument.Address = address;
                            UserBE saleman;
                            // SalesmanID is matched against the employee list. When no employee
                            // has that id, the Clone result of the current user becomes the
                            // salesman and a message naming both is added, but the document is not
                            // skipped.
                            saleman = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == saleManId);
                            if (saleman != null)
                            {
                                docManager.CurrentDocument.SalesMan = saleman;
                                docManager.CurrentDocument.SalesManId = saleman.Id;
                            }
                            else
                            {
                                saleman = SystemSettings.CurrentUser.Clone();
                                docManager.CurrentDocument.SalesMan = saleman;
                                docManager.CurrentDocument.SalesManId = saleman.Id;
                                errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: O vendedor {3} não foi encontrado. Será definido o utilizador {4}", TransDocument, TransSerial, TransDocNumber, saleManId, saleman.Name));
                            }
                            // These are the payment rows for this source document. Each row is
                            // converted with its own CurrencyFactor rather than the header factor,
                            // with non-positive factors again replaced by 1.
                            DataTable paymentDetails = GetPaymentDetails(TransDocument, TransSerial, TransDocNumber);
                            decimal detailCurrency = 1;
                            if (paymentDetails != null && paymentDetails.Rows.Count > 0)
                            {
                                List<InvoicePaymentDetailsBE> paymentDetailsList = new List<InvoicePaymentDetailsBE>();

                                for (int p = 0; p < paymentDetails.Rows.Count; p++)
                                {
                                    DataRow paymentRow = paymentDetails.Rows[p];
                                    // TenderType is read as an integer and cast to
                                    // SagePaymentMechanism. A non-numeric value throws and reaches
                                    // the outer catch.
                                    SagePaymentMechanism tenderType = (SagePaymentMechanism)Convert.ToInt32(paymentRow["TenderType"].ToString());
                                    string sagePaymentMechanism = paymentRow["SAFTPaymentMechanism"].ToString();
                                    detailCurrency = StringUtils.StringToDecimal(paymentRow["CurrencyFactor"].ToString());
                                    if (detailCurrency <= 0) detailCurrency = 1;
                                    decimal amount = StringUtils.StringToDecimal(paymentRow["Amount"].ToString());
                                    amount = decimal.Divide(amount, detailCurrency);
                                    // GetPaymentType maps the tender type and SAF-T mechanism to a
                                    // local payment type. When it returns null, that payment row
                                    // is left out with a message and the document continues.
                                    PaymentTypeBE dt = GetPaymentType(tenderType, sagePaymentMechanism);
                                    if (dt != null)
                                    {
                                        // A change row is stored as the negated amount and flagged
                                        // IsChange; for example, 5 becomes -5. Every other row
                                        // uses Math.Abs, so both -20 and 20 become 20.
                                        if (tenderType == SagePaymentMechanism.Change)
                                        {
                                            // Number, series and type are read from
                                            // CurrentDocument at this moment, before the document
                                            // is saved. Currency id and rate come from the active
                                            // currency, not from the source factor.
                                            InvoicePaymentDetailsBE paymentDetail = new InvoicePaymentDetailsBE()
                                            {
                                                InvoiceNumber = docManager.CurrentDocument.Number,
                                                SerieId = docManager.CurrentDocument.Series,
                                                DocumentTypeId = docManager.CurrentDocument.Type,
                                                PaymentMechanism = dt.PaymentMechanism,
                                                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                                PaymentTypeId = dt.Id,
                                                IsChange = true,
                                                Total = decimal.MinusOne * amount

                                            };
                                            paymentDetailsList.Add(paymentDetail);
                                        }
                                        else
                                        {
                                            InvoicePaymentDetailsBE paymentDetail = new InvoicePaymentDetailsBE()
                                            {
                                                InvoiceNumber = docManager.CurrentDocument.Number,
                                                SerieId = docManager.CurrentDocument.Series,
                                                DocumentTypeId = docManager.CurrentDocument.Type,
                                                PaymentMechanism = dt.PaymentMechanism,
                                                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                                PaymentTypeId = dt.Id,
                                                Total = Math.Abs(amount)
                                            };
                                            paymentDetailsList.Add(paymentDetail);
                                        }

                                    }
                                    else
                                    {
                                        errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: Modalidade de Pagamento não encontrada {3} não foi encontrada",TransDocument, TransSerial, TransDocNumber, sagePaymentMechanism));
                                    }
                                }
                                // The built list replaces the document's payment details. When
                                // exactly one row survived, PaymentType is also set from the
                                // global list by that row's PaymentTypeId, if it is found there.
                                docManager.CurrentDocument.PaymentDetails = paymentDetailsList;
                                if (docManager.CurrentDocument.PaymentDetails.Count == 1)
                                {
                                    PaymentTypeBE pt = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == docManager.CurrentDocument.PaymentDetails[0].PaymentTypeId);

                                    if (pt != null)
                                        docManager.CurrentDocument.PaymentType = pt;
                                }
                            }
                            else
                            {
                                // With no payment rows the document is treated as a credit sale
                                // when the payment type is chosen below.
                                transactionCreditSale = true;
                            }

                            // The payment choice has three cases. A known payment id whose day
                            // count matches a local mode sets that mode; otherwise, or when the
                            // type lookups fail, non-credit documents fall back to the "NU" type
                            // with a zero-day mode, and credit documents get the first type with
                            // SendToCheckingAccount.
                            if (Payments.ContainsKey(paymentId))
                            {
                                int paymentDays = Payments[paymentId];
                                if (paymentModes.ContainsKey(paymentDays))
                                {

                                    // SetPaymentMode receives the local mode for the source
                                    // payment's day count, and the payment type is chosen next.
                                    docManager.SetPaymentMode(paymentModes[paymentDays]);

                                    PaymentTypeBE defaultPaymentType = null;
                                    // paymentDetails is null when the source returns no table; in
                                    // that case the checking-account branch below is taken.
                                    if (paymentDetails != null && paymentDetails.Rows.Count != 0 && !transactionCreditSale)
                                    {
                                        // The tender type and mechanism here come from the header
                                        // row, not from the payment rows read above. The
                                        // document's payment mode is then reset to zero increment
                                        // days.
                                        SagePaymentMechanism tenderType = (SagePaymentMechanism)Convert.ToInt32(row["TenderType"].ToString());
                                        string sagePaymentMechanism = row["SAFTPaymentMechanism"].ToString();


                                        defaultPaymentType = GetPaymentType(tenderType, sagePaymentMechanism);
                                        docManager.CurrentDocument.PaymentMode.IncrementDays = 0;
                                    }
                                    else
                                    {
                                        // Credit documents, and documents without payment rows,
                                        // use the first payment type that sends to the checking
                                        // account.
                                        defaultPaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount);

                                    }

                                    // If neither lookup found a type, a non-credit document takes
                                    // the "NU" type and a zero-day mode, and a credit document
                                    // repeats the checking-account lookup.
                                    if (defaultPaymentType != null)
                                    {
                                        docManager.SetPaymentType(defaultPaymentType);
                                    }
                                    else if (!transactionCreditSale)
                                    {
                                        docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));

                                        // The first local mode with zero increment days is
                                        // preferred. When none exists, a zero-day DaysAfterDate
                                        // mode described as "Pronto Pagamento" is built here,
                                        // using the source paymentId as its Id.
                                        PaymentModeBE PayModeDefault = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                        if (PayModeDefault != null)
                                        {
                                            docManager.SetPaymentMode(PayModeDefault);
                                        }
                                        else
                                        {
                                            PayModeDefault = new PaymentModeBE();
                                            PayModeDefault.Id = paymentId;
                                            PayModeDefault.Description = "Pronto Pagamento";
                                            PayModeDefault.PaymentModeType = PaymentModeType.DaysAfterDate;
                                            PayModeDefault.IncrementDays = 0;
                                            docManager.SetPaymentMode(PayModeDefault);

                                        }
                                    }
                                    else
                                    {
                                        docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));
                                    }
                                }
                                else
                                {

                                    // No local mode has the source payment's day count, so the
                                    // same fallback is used as when no type was found.
                                    if (!transactionCreditSale)
                                    {
                                        docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));

                                        PaymentModeBE PayModeDefault = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                        if (PayModeDefault != null)
                                        {
                                            docManager.SetPaymentMode(PayModeDefault);
                                        }
                                        else
                                        {
                                            PayModeDefault = new PaymentModeBE();
                                            PayModeDefault.Id = paymentId;
                                            PayModeDefault.Description = "Pronto Pagamento";
                                            PayModeDefault.PaymentModeType = PaymentModeType.DaysAfterDate;
                                            PayModeDefault.IncrementDays = 0;
                                            docManager.SetPaymentMode(PayModeDefault);

                                        }
                                    }
                                    else
                                    {
                                        docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));

                                    }
                                }
                            }
                            else
                            {
                                // The source payment id is not in Payments, so the same fallback
                                // applies, chosen only by the credit-sale flag.
                                if (!transactionCreditSale)
                                {
                                    docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU"));

                                    PaymentModeBE PayModeDefault = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                                    if (PayModeDefault != null)
                                    {
                                        docManager.SetPaymentMode(PayModeDefault);
                                    }
                                    else
                                    {
                                        PayModeDefault = new PaymentModeBE();
                                        PayModeDefault.Id = paymentId;
                                        PayModeDefault.Description = "Pronto Pagamento";
                                        PayModeDefault.PaymentModeType = PaymentModeType.DaysAfterDate;
                                        PayModeDefault.IncrementDays = 0;
                                        docManager.SetPaymentMode(PayModeDefault);

                                    }
                                }
                                else
                                {
                                    docManager.SetPaymentType(GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.SendToCheckingAccount));

                                }
                            }
                            // The due date is taken directly from DeferredPaymentDate, after the
                            // payment mode has been set.
                            docManager.CurrentDocument.DueDate = deferredPaymentDate;
                            docManager.CurrentDocument.CarrierDescription = carrierDescription;


                            // OriginatingON is read as "key series/number"; for example, "ABC
                            // S1/123" sets key "ABC", series "S1" and number 123. Text without a
                            // space or a slash sets no external reference, and a non-numeric
                            // number leaves only the number unset.
                            if (!string.IsNullOrEmpty(originatingON))
                            {
                                string[] externalDocs = originatingON.Split(' ');
                                if (externalDocs.Length > 1)
                                {
                                    string[] externalSeries = externalDocs[1].Split('/');
                                    if (externalSeries.Length > 1)
                                    {
                                        // The external source is marked as billing, with the
                                        // source creation date and the invoice type of the local
                                        // document type.
                                        docManager.SetExternalDocumentSourceBilling();
                                        docManager.SetExternalDocumentSourceCreationDate(docCreateDate);
                                        docManager.SetExternalDocumentInvoiceType(docManager.CurrentDocument.TypeEntity.InvoiceType);
                                        docManager.SetExternalDocumentKeyId(externalDocs[0]);
                                        docManager.SetExternalDocumentSeries(externalSeries[0]);
                                        int num;
                                        if (int.TryParse(externalSeries[1], out num))
                                        {
                                            docManager.SetExternalDocumentNumber(num);
                                        }
                                    }
                                }
                            }

                            // Load and unload addresses are built like the party address: first
                            // token as postal code, second token as city and state, country
                            // converted to ISO alpha-2.
                            Address addressL = new Address();
                            addressL.Line1 = loadAddress1;
                            addressL.Line2 = loadAddress2;
                            addressL.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(loadCountry);
                            if (loadPostalCode.Length != 0)
                                addressL.PostalCode = loadPostalCode[0].Trim();
                            else
                                addressL.PostalCode = "0000-000";
                            if (loadPostalCode.Length > 1)
                            {
                                addressL.City = loadPostalCode[1];
                                addressL.StateOrProvince = loadPostalCode[1];
                            }

                            docManager.CurrentDocument.LoadPlace = addressL;
                            docManager.CurrentDocument.LoadPlaceDate = loadPlaceDate;

                            Address addressU = new Address();
                            addressU.Line1 = unloadAddress1;
                            addressU.Line2 = unloadAddress2;
                            addressU.Country = RalnoRa.Utils.Localization.ConvertToISOAplha2(unloadCountry);
                            if (unloadPostalCode.Length != 0)
                                addressU.PostalCode = unloadPostalCode[0].Trim();
                            else
                                addressU.PostalCode = "0000-000";
                            if (unloadPostalCode.Length > 1)
                            {
                                addressU.City = unloadPostalCode[1];
                                addressU.StateOrProvince = unloadPostalCode[1];
                            }

                            docManager.CurrentDocument.UnloadPlace = addressU;

                            // The Ticks check leaves the unload date unset for a parsed
                            // DateTime.MinValue as well as for a missing value.
                            if (unloadPlaceDate.HasValue && unloadPlaceDate.Value.Ticks > 0)
                            {
                                docManager.CurrentDocument.UnloadPlaceDate = unloadPlaceDate.Value;
                            }

                            
                            // When ContractReferenceNumber was empty, the source reference
                            // "TransDocument TransSerial/TransDocNumber" becomes the extra
                            // reference. In both branches the same text is appended to
                            // Observation, for example " Importado de ABC 1/15".
                            if (string.IsNullOrEmpty(docManager.CurrentDocument.ExtraDocReference))
                            {
                                docManager.CurrentDocument.ExtraDocReference = string.Format("{0} {1}/{2}", TransDocument, TransSerial, TransDocNumber);
                                docManager.CurrentDocument.Observation += string.Format(" Importado de {0} {1}/{2}", TransDocument, TransSerial, TransDocNumber);
                            }
                            else
                            {
                                docManager.CurrentDocument.Observation += string.Format(" Importado de {0} {1}/{2}", TransDocument, TransSerial, TransDocNumber);
                            }

                            DataTable document = null;

                            // Status 1 reads the detail lines from GetPostVoidTransaction; every
                            // other status reads them from GetPurchaseDetails.
                            if (transactionStatus == 1)
                            {
                                document = GetPostVoidTransaction(TransDocument, TransSerial, TransDocNumber);
                            }
                            else
                            {
                                document = GetPurchaseDetails(TransDocument, TransSerial, TransDocNumber);
                            }


                            // A document with no detail rows skips this block and is still saved,
                            // possibly with only a freight line.
                            if (document != null && document.Rows.Count > 0)
                            {
                                try
                                {
                                    // Every detail row goes through this detail manager in a fixed
                                    // order: Init, SetItem, attributes, tax value, description,
                                    // quantity, price, discount. Any exception stops the remaining
                                    // rows and marks the document invalid.
                                    SalesDocumentDetailManager manager = docManager.DetailManager;
                                    decimal taxRate = 0;
                                    int referenceTypeId = 0;
                                    TaxValue customTax = new TaxValue();
                                    int color = 0;
                                    int size = 0;
                                    List<ItemAttributeElement> configurations = new List<ItemAttributeElement>();
                                    decimal currencyDetail = 1;
                                    // taxIndex picks successive entries of GlobalListTaxes as ids
                                    // for custom tax values. It restarts for each document because
                                    // it is declared here.
                                    int taxIndex = 0;
                                    for (int j = 0; j < document.Rows.Count; j++)
                                    {
                                        DataRow detailRow = document.Rows[j];
                                        size = 0;
                                        color = 0;
                                        // size, color and configurations are reset on every row,
                                        // so one row's attributes never carry into the next.
                                        configurations = new List<ItemAttributeElement>();
                                        manager.Init(true, true);
                                        string itemId = detailRow["ItemID"].ToString();
                                        // Each detail row has its own currency factor, and a
                                        // non-positive factor is again replaced by 1 before prices
                                        // are divided by it.
                                        currencyDetail = StringUtils.StringToDecimal(detailRow["CurrencyFactor"].ToString());
                                        if (currencyDetail <= 0) currencyDetail = 1;
                                        size = Convert.ToInt32(detailRow["SizeID"].ToString());
                                        color = Convert.ToInt32(detailRow["ColorID"].ToString());
                                        // When either SizeID or ColorID is nonzero, both
                                        // attributes are added, pairing the local sizeId and
                                        // colorId with the row values. For example, size 3 and
                                        // color 0 adds (sizeId, 3) and (colorId, 0).
                                        if (color != 0 || size != 0)
                                        {
                                            configurations.Add(new ItemAttributeElement(sizeId, size));
                                            configurations.Add(new ItemAttributeElement(colorId, color));
                                        }
                                        string description = detailRow["Description"].ToString();
                                        decimal quantity = StringUtils.StringToDecimal(detailRow["Quantity"].ToString());
                                        decimal unitPrice = StringUtils.StringToDecimal(detailRow["UnitPrice"].ToString());
                                        unitPrice = decimal.Divide(unitPrice, currencyDetail);
                                        decimal discount = StringUtils.StringToDecimal(detailRow["DiscountPercent"].ToString());
                                        decimal taxIncludedPrice = StringUtils.StringToDecimal(detailRow["TaxIncludedPrice"].ToString());
                                        taxIncludedPrice = decimal.Divide(taxIncludedPrice, currencyDetail);
                                        int taxableGroupId = Convert.ToInt32(detailRow["TaxableGroupID"].ToString());
                                        // A nonzero retention rate on any detail row overrides the
                                        // header rate, and the last such row wins. This happens
                                        // even when the header retention amount was zero.
                                        decimal detailRetentionTax = StringUtils.StringToDecimal(detailRow["RetentionTax"].ToString());
                                        if (detailRetentionTax != 0)
                                            totalRetentionTax = detailRetentionTax;

                                        int stockCounter = 0;
                                        // An empty or DBNull StockCounter counts as 0.
                                        if (detailRow["StockCounter"] != null && detailRow["StockCounter"].ToString() != string.Empty)
                                        {
                                            stockCounter = Convert.ToInt32(detailRow["StockCounter"].ToString());
                                        }

                                        // Items are matched by KeyId, ignoring case. An unknown id
                                        // gets a new item holding only that KeyId, and a known
                                        // item is used through its Clone result.
                                        ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId.Equals(itemId, StringComparison.InvariantCultureIgnoreCase));
                                        if (item == null)
                                        {
                                            item = new ItemBE();
                                            item.KeyId = itemId;
                                        }
                                        else
                                        {
                                            item = item.Clone();
                                        }

                                        // A StockCounter of 0 turns off stock control on the item
                                        // used for this line.
                                        if (stockCounter == 0)
                                            item.StockControl = false;

                                        referenceTypeId = 0;
                                        // A nonzero ZoneType leaves taxRate at 0, so such rows are
                                        // matched against a 0% tax below.
                                        if (detailRow["ZoneType"] != null && detailRow["ZoneType"].ToString() != string.Empty)
                                            referenceTypeId = Convert.ToInt32(detailRow["ZoneType"].ToString());
                                        taxRate = 0;
                                        if (referenceTypeId == 0)
                                        {
                                            if (detailRow["TaxRate"] != null && detailRow["TaxRate"].ToString() != string.Empty)
                                                taxRate = StringUtils.StringToDecimal(detailRow["TaxRate"].ToString());
                                        }

                                        // If the source group is mapped and the mapped code's tax
                                        // equals the row rate, that code is used. Otherwise the
                                        // first tax with the row rate and the first group holding
                                        // it give the code, or -1 when there is none. For example,
                                        // group 2 mapped to a 23% code with a 23 row rate keeps
                                        // that code, while a 6 row rate searches by rate.
                                        if (taxMatch.ContainsKey(taxableGroupId))
                                        {
                                            XConfigTaxGroupBE group = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxCodeId == taxMatch[taxableGroupId]);
                                            XConfigTaxesBE tax = group != null ? GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == group.TaxId) : null;
                                            if (tax != null && tax.Tax == taxRate)
                                            {
                                                item.Tax1 = taxMatch[taxableGroupId];
                                                item.Tax2 = item.Tax1;
                                                item.Tax3 = item.Tax1;
                                                item.Tax4 = item.Tax1;
                                                item.Tax5 = item.Tax1;
                                            }
                                            else
                                            {
                                                // The search by rate uses exact decimal equality, so
                                                // 23 and 23.00 match but 22.99 does not.
                                                tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == taxRate);
                                                if (tax != null)
                                                {
                                                    XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == tax.Id);
                                                    item.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
                                                    item.Tax2 = item.Tax1;
                                                    item.Tax3 = item.Tax1;
                                                    item.Tax4 = item.Tax1;
                                                    item.Tax5 = item.Tax1;
                                                }
                                                else
                                                {
                                                    // -1 marks an item with no local tax code. Such a
                                                    // line gets an explicit TaxValue after SetItem.
                                                    item.Tax1 = -1;
                                                    item.Tax2 = item.Tax1;
                                                    item.Tax3 = item.Tax1;
                                                    item.Tax4 = item.Tax1;
                                                    item.Tax5 = item.Tax1;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == taxRate);
                                            if (tax != null)
                                            {
                                                XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == tax.Id);
                                                item.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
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

                                        // A resolved code is kept only if the detail manager
                                        // returns a TaxValue for it. Otherwise it falls back to -1
                                        // and the custom tax path.
                                        if (item.Tax1 != -1)
                                        {
                                            TaxValue tx = docManager.DetailManager.GetTaxValue(item.Tax1);
                                            if (tx == null)
                                            {
                                                item.Tax1 = -1;
                                                item.Tax2 = item.Tax1;
                                                item.Tax3 = item.Tax1;
                                                item.Tax4 = item.Tax1;
                                                item.Tax5 = item.Tax1;
                                            }
                                        }

                                        // Only updateStock is set. A failed SetItem is thrown as
                                        // an exception so the catch below records its message and
                                        // the document is not saved.
                                        ItemDetailAdditionFlags itemFlags = 0;
                                        itemFlags |= ItemDetailAdditionFlags.updateStock;
                                        FunctionResponse fr = manager.SetItem(item, null, itemFlags);
                                        if (!fr.Success)
                                        {
                                            throw new Exception(fr.GetErrorMessage());
                                        }

                                        if (configurations != null && configurations.Count > 0)
                                        {
                                            manager.SetItemAttributes(configurations, true, true);
                                        }

                                        // Lines without a local tax code get a TaxValue set
                                        // directly. If a detail in the document already has the
                                        // same rate, only that rate is copied, with no Id;
                                        // otherwise the Id comes from GlobalListTaxes[taxIndex],
                                        // advancing taxIndex, or from entry 0 once the list is
                                        // used up, together with the row's taxRate.
                                        if (item.Tax1 == -1)
                                        {
                                            if (docManager.CurrentDocument.Details != null && docManager.CurrentDocument.Details.Count > 0)
                                            {
                                                SalesDocumentDetail changedOrGeneratedDetail = docManager.CurrentDocument.Details.FirstOrDefault(x => x.TaxValue.Tax == taxRate);

                                                if (changedOrGeneratedDetail != null)
                                                {
                                                    customTax = new TaxValue();
                                                    customTax.Tax = changedOrGeneratedDetail.TaxValue.Tax;
                                                    manager.SetTaxValue(customTax);
                                                }
                                                else
                                                {
                                                    customTax = new TaxValue();
                                                    if (GlobalVars.GlobalListTaxes.Count > taxIndex)
                                                    {
                                                        customTax.Id = GlobalVars.GlobalListTaxes[taxIndex].Id;
                                                        taxIndex++;
                                                    }
                                                    else
                                                    {
                                                        customTax.Id = GlobalVars.GlobalListTaxes[0].Id;
                                                    }
                                                    customTax.Tax = taxRate;
                                                    manager.SetTaxValue(customTax);
                                                }
                                            }
                                            else
                                            {
                                                customTax = new TaxValue();
                                                if (GlobalVars.GlobalListTaxes.Count > taxIndex)
                                                {
                                                    customTax.Id = GlobalVars.GlobalListTaxes[taxIndex].Id;
                                                    taxIndex++;
                                                }
                                                else
                                                {
                                                    customTax.Id = GlobalVars.GlobalListTaxes[0].Id;
                                                }
                                                customTax.Tax = taxRate;
                                                manager.SetTaxValue(customTax);
                                            }
                                        }

                                        // Descriptions longer than 200 characters are cut to their
                                        // first 199; a description of exactly 200 characters is
                                        // kept whole.
                                        if (description.Length > 200)
                                        {
                                            manager.SetItemDescription(description.Substring(0, 199));
                                        }
                                        else
                                        {
                                            manager.SetItemDescription(description);
                                        }

                                        manager.SetQuantity(quantity, false, true);

                                        // The price follows the header's tax-included flag: the
                                        // tax-included price for such documents, otherwise the net
                                        // unit price. Both have already been divided by the row
                                        // currency factor.
                                        if (taxIncluded)
                                        {
                                            manager.SetPrice(taxIncludedPrice);
                                        }
                                        else
                                        {
                                            manager.SetPrice(unitPrice);
                                        }

                                        // The row's DiscountPercent becomes the line's first
                                        // discount, separate from the header discounts applied
                                        // later.
                                        manager.SetDiscountPercentage1(discount);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // valid is set to false only here, and it makes the document
                                    // skip the freight line and the save.
                                    valid = false;
                                    errorList.Add(string.Format("Detalhe de Documento de Compra {0} {1}/{2}: {3}", TransDocument, TransSerial, TransDocNumber, e.Message));
                                }
                            }

                            if (!valid)
                            {
                                continue;
                            }

                            // A freight line is added only when the freight amount with tax is
                            // positive.
                            if (shippingIncluded > 0)
                            {
                                decimal shippingTaxRate = 0;
                                // The freight tax rate is the with-tax to net ratio, rounded to
                                // two decimals, minus 1, times 100, and truncated to an integer.
                                // For example, 123 / 100 = 1.23 gives 23, and 112.9 / 100 = 1.129
                                // rounds to 1.13 and gives 13. Without a positive net freight the
                                // rate stays 0.
                                if (shippingNotIncluded > 0)
                                    shippingTaxRate = (int)((Math.Round(shippingIncluded / shippingNotIncluded, 2, MidpointRounding.AwayFromZero) - 1) * 100);

                                // The freight item is found by the configured ShippingItemKeyId,
                                // ignoring case. If it does not exist, the document is skipped
                                // with a message and not saved.
                                ItemBE shippingItem = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId.Equals(_config.ShippingItemKeyId, StringComparison.InvariantCultureIgnoreCase));

                                if (shippingItem != null)
                                {
                                    shippingItem = shippingItem.Clone();
                                    // Freight tax code resolution mirrors the detail rows, using
                                    // FreightTaxableGroupID and the derived rate.
                                    if (taxMatch.ContainsKey(shippingTax))
                                    {
                                        XConfigTaxGroupBE group = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxCodeId == taxMatch[shippingTax]);
                                        XConfigTaxesBE tax = group != null ? GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == group.TaxId) : null;

                                        if (tax != null && tax.Tax == shippingTaxRate)
                                        {
                                            shippingItem.Tax1 = taxMatch[shippingTax];
                                            shippingItem.Tax2 = shippingItem.Tax1;
                                            shippingItem.Tax3 = shippingItem.Tax1;
                                            shippingItem.Tax4 = shippingItem.Tax1;
                                            shippingItem.Tax5 = shippingItem.Tax1;
                                        }
                                        else
                                        {
                                            tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == shippingTaxRate);

                                            if (tax != null)
                                            {
                                                XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == tax.Id);
                                                shippingItem.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
                                                shippingItem.Tax2 = shippingItem.Tax1;
                                                shippingItem.Tax3 = shippingItem.Tax1;
                                                shippingItem.Tax4 = shippingItem.Tax1;
                                                shippingItem.Tax5 = shippingItem.Tax1;
                                            }
                                            else
                                            {
                                                shippingItem.Tax1 = -1;
                                                shippingItem.Tax2 = shippingItem.Tax1;
                                                shippingItem.Tax3 = shippingItem.Tax1;
                                                shippingItem.Tax4 = shippingItem.Tax1;
                                                shippingItem.Tax5 = shippingItem.Tax1;
                                            }
                                        }

                                    }
                                    else if (shippingTax == 0)
                                    {
                                        XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Tax == 0);

                                        if (tax != null)
                                        {
                                            XConfigTaxGroupBE rateGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == tax.Id);
                                            shippingItem.Tax1 = rateGroup != null ? rateGroup.TaxCodeId : -1;
                                            shippingItem.Tax2 = shippingItem.Tax1;
                                            shippingItem.Tax3 = shippingItem.Tax1;
                                            shippingItem.Tax4 = shippingItem.Tax1;
                                            shippingItem.Tax5 = shippingItem.Tax1;
                                        }
                                        else
                                        {
                                            shippingItem.Tax1 = -1;
                                            shippingItem.Tax2 = shippingItem.Tax1;
                                            shippingItem.Tax3 = shippingItem.Tax1;
                                            shippingItem.Tax4 = shippingItem.Tax1;
                                            shippingItem.Tax5 = shippingItem.Tax1;
                                        }
                                    }
                                    else
                                    {
                                        shippingItem.Tax1 = -1;
                                        shippingItem.Tax2 = shippingItem.Tax1;
                                        shippingItem.Tax3 = shippingItem.Tax1;
                                        shippingItem.Tax4 = shippingItem.Tax1;
                                        shippingItem.Tax5 = shippingItem.Tax1;
                                    }


                                    // As with detail lines, a freight code is kept only when the
                                    // detail manager returns a TaxValue for it.
                                    if (shippingItem.Tax1 != -1)
                                    {
                                        TaxValue tx = docManager.DetailManager.GetTaxValue(shippingItem.Tax1);
                                        if (tx == null)
                                        {
                                            shippingItem.Tax1 = -1;
                                            shippingItem.Tax2 = shippingItem.Tax1;
                                            shippingItem.Tax3 = shippingItem.Tax1;
                                            shippingItem.Tax4 = shippingItem.Tax1;
                                            shippingItem.Tax5 = shippingItem.Tax1;
                                        }
                                    }

                                    // Freight is added as a separate detail with no attributes,
                                    // quantity 1 and the stock update flag set.
                                    docManager.DetailManager.Init(true, true);
                                    ItemDetailAdditionFlags itemFlags = 0;
                                    itemFlags |= ItemDetailAdditionFlags.updateStock;
                                    docManager.DetailManager.SetItem(shippingItem, new List<ItemAttributeElement>(), itemFlags);
                                    docManager.DetailManager.SetQuantity(1, false, true);
                                    // With tax-included prices, the gross freight is the price and
                                    // no tax is set here. Otherwise the tax is set either as a
                                    // custom value, using the first global tax's Id and the
                                    // derived rate, or by tax code, and the net freight is the
                                    // price.
                                    if (taxIncluded)
                                    {
                                        docManager.DetailManager.SetPrice(shippingIncluded);
                                    }
                                    else
                                    {
                                        if (shippingItem.Tax1 == -1)
                                        {
                                            TaxValue customShippingTax = new TaxValue();
                                            customShippingTax.Id = GlobalVars.GlobalListTaxes[0].Id;
                                            customShippingTax.Tax = shippingTaxRate;
                                            docManager.DetailManager.SetTaxValue(customShippingTax);
                                        }
                                        else
                                        {
                                            docManager.DetailManager.SetTaxCodeId(shippingItem.Tax1);
                                        }
                                        docManager.DetailManager.SetPrice(shippingNotIncluded);
                                    }
                                }
                                else
                                {
                                    errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: O artigo de portes com o código {3} não foi encontrado",TransDocument, TransSerial, TransDocNumber, _config.ShippingItemKeyId));
                                    continue;
                                }
                            }

                            // Header discounts are applied only when above zero, after all detail
                            // and freight lines are in place.
                            if (discount1 > 0)
                                docManager.SetHeaderDiscountPercentage1(discount1);
                            if (discount2 > 0)
                                docManager.SetHeaderDiscountPercentage2(discount2);
                            if (discount3 > 0)
                                docManager.SetHeaderDiscountPercentage3(discount3);

                            // The global HoldingTax setting is saved here and restored after the
                            // save attempt in both the success and the exception paths, because
                            // retention documents switch it on.
                            bool globalRetencaoFonte = GlobalVars.GlobalXConfigBE.HoldingTax;

                            try
                            {
                                // A nonzero retention rate turns holding tax on globally and on
                                // the document entity, using that rate as the amount. Otherwise
                                // holding tax is cleared on the entity only, and the global value
                                // is left as saved.
                                if (totalRetentionTax != 0)
                                {
                                    GlobalVars.GlobalXConfigBE.HoldingTax = true;
                                    docManager.CurrentDocument.Entity.HoldingTax = true;
                                    docManager.CurrentDocument.Entity.HoldingTaxAmount = totalRetentionTax;
                                }
                                else
                                {
                                    docManager.CurrentDocument.Entity.HoldingTax = false;
                                    docManager.CurrentDocument.Entity.HoldingTaxAmount = 0;
                                }
                                // Calculate runs with the retention settings above in place, and
                                // its total is then compared with the source TotalAmount.
                                docManager.Calculate();
                                // For documents that are not voided, a difference between the
                                // computed total and the source total is moved into RoundValue and
                                // the document is recalculated. For example, computed 100.02
                                // against a source of 100.00 sets RoundValue to -0.02, and
                                // computed 99.98 sets +0.02. This replaces the source rounding set
                                // after Init.
                                if (transactionStatus != 1 && docManager.CurrentDocument.TotalAmount != totalAmount)
                                {
                                    if (docManager.CurrentDocument.TotalAmount > totalAmount)
                                    {
                                        docManager.CurrentDocument.RoundValue = (docManager.CurrentDocument.TotalAmount - totalAmount) * -1;
                                    }
                                    else
                                        docManager.CurrentDocument.RoundValue = totalAmount - docManager.CurrentDocument.TotalAmount;

                                    docManager.Calculate();

                                    // A PaidAmount that still differs produces a message only when
                                    // a debugger is attached. The document is saved either way.
                                    if (docManager.CurrentDocument.PaidAmount != totalAmount)
                                    {
                                        if (System.Diagnostics.Debugger.IsAttached)
                                        {
                                            errorList.Add(string.Format("Documento de Compra {0} {1}/{2}. O valor total do documento não é igual: Valor Sage {3}; Valor XD {4}   {5}", TransDocument, TransSerial, TransDocNumber, totalAmount, docManager.CurrentDocument.TotalAmount, docManager.CurrentDocument.DocumentIdentifier));
                                        }
                                    }
                                }

                                // On a successful save, the source reference is recorded in
                                // _importedDocuments and counted. A document with status 1 is then
                                // marked as not new and voided.
                                if (docManager.Save())
                                {
                                    _importedDocuments.Add(string.Format("{0} {1}/{2}", TransDocument, TransSerial, TransDocNumber));
                                    if (transactionStatus == 1)
                                    {
                                        docManager.CurrentDocument.IsNew = false;
                                        docManager.Void();
                                    }
                                    importedDocument++;
                                }
                                else
                                {
                                    errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: {3}", TransDocument, TransSerial, TransDocNumber, "Não foi possível gravar"));
                                }
                                GlobalVars.GlobalXConfigBE.HoldingTax = globalRetencaoFonte;


                            }
                            catch (Exception ex)
                            {
                                // Exceptions from calculation, save or void restore the global
                                // setting and are recorded for this document, and the loop
                                // continues with the next row.
                                GlobalVars.GlobalXConfigBE.HoldingTax = globalRetencaoFonte;
                                errorList.Add(string.Format("Documento de Compra {0} {1}/{2}: {3}", TransDocument, TransSerial, TransDocNumber, ex.Message));
                            }


                            // Progress is reported only for documents that reach this point. The
                            // percentage uses integer division, so the first of 3 documents
                            // reports 33.
                            _detailProgress = string.Format("{0} de {1}", i + 1, docs);

                            if (ProgressChanged != null)
                                ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100) / docs, null));

                        }

                    }

                }
                // The cloned database is closed after the loop ends normally, including after a
                // cancel.
                xDdb.Close();
                xDdb = null;
                return importedDocument;
            }
            catch (Exception ex)
            {
                // Any exception not caught per document closes the cloned database and adds a
                // message naming the document being read. The exception is then logged and
                // rethrown, so the caller receives no count.
                xDdb.Close();
                xDdb = null;
                errorList.Add(string.Format("Erro ao importar {0} {1}/{2}.", TransDocument, TransSerial, TransDocNumber));
                Log.Write(ex);
                throw ex;
            }
        }

    }
}
