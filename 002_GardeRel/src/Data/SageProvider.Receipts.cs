/*
 * Imports receipt documents from an external source into local receipt documents, and creates
 * manual checking-account adjustments for supplier balances. ImportReceiptDocuments reads receipt
 * headers, their detail lines and their payment rows, builds each receipt through a
 * ReceiptDocumentManager and saves it only when at least one detail matched. Each saved receipt's
 * key goes into the shared _importedReceipts set. RectifySupplierCheckingAccount first adjusts
 * purchase documents listed in _importedDocuments. It then adjusts supplier ledger rows whose
 * receipts are not in _importedReceipts, so its second pass depends on what ImportReceiptDocuments
 * recorded. Both methods share _cancelPending, _detailProgress and the ProgressChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using GardeRel.Utils;

namespace GardeRel.Data
{
    public partial class SageProvider
    {
        /// <summary>
        /// Makes manual checking-account documents of types CCF and CFC in series SeriesId for
        /// supplier balances, in two passes over the source data. It returns how many documents
        /// were saved, while per-row problems go to errorList. An exception outside the per-row
        /// saves is logged and rethrown after errorList gets a line naming the last document read.
        /// </summary>
        public int RectifySupplierCheckingAccount(Dictionary<string, int> documentsTypes, int SeriesId, int year, out List<string> errorList)
        {
            errorList = new List<string>();

            // Declared outside the try so that the catch block can name the last document
            // reference, serial and number the loops reached.
            var docReference = string.Empty;
            var serial = string.Empty;
            int docNumber = 0;

            // This cloned connection is handed to the document type provider and to UpdateScripts,
            // and it is closed in both the normal and the exception paths.
            DbUniversal db = Db.CurrentDatabase.Clone();

            DocumentTypeProvider docProvider = new DocumentTypeProvider(db);
            XConfigDocumentsTypesBE debitDoc = null;
            XConfigDocumentsTypesBE creditDoc = null;

            // Both document types are dereferenced (.Id) inside the loops, so each is looked up
            // first and, when missing, the matching UpdateScripts routine runs on db and the
            // lookup is repeated.
            debitDoc = docProvider.Get("CCF");
            if (debitDoc == null)
            {
                UpdateScripts.CreateManualCheckingAccountDocTypes(db);
                debitDoc = docProvider.Get("CCF");
            }

            // CFC has its own creation routine, separate from the one used for CCF, and is checked
            // independently of it.
            creditDoc = docProvider.Get("CFC");
            if (creditDoc == null)
            {
                UpdateScripts.CreateMoreManualCheckingAccountDocTypes(db);
                creditDoc = docProvider.Get("CFC");
            }

            EntityProvider provider = new EntityProvider(_currentDb);
            // A single manager is reused for every row, and Init(true) at the start of each row
            // resets its current document.
            ManualCheckingAccountManager manager = new ManualCheckingAccountManager();

            try
            {
                var processed = 0;
                // With an empty dictionary neither pass runs and the method returns 0.
                if (documentsTypes.Count > 0)
                {
                    // The dictionary keys (source document codes) and the year filter which
                    // pending purchase documents come back.
                    var datatable = GetPendingPurchaseDocuments(documentsTypes.Keys, year);

                    if (datatable != null && datatable.Rows.Count > 0)
                    {
                        var total = datatable.Rows.Count;
                        for (int i = 0; i < total; i++)
                        {
                            // Cancelling only leaves this first loop. Documents saved so far stay
                            // saved, and the ledger pass below still runs.
                            if (_cancelPending)
                            {
                                break;
                            }
                            var row = datatable.Rows[i];

                            docReference = row["DocID"].ToString();
                            serial = row["DocSerial"].ToString();
                            // A DocNumber that is not an integer throws here, which goes to the
                            // outer catch and aborts the whole method.
                            docNumber = Convert.ToInt32(row["DocNumber"].ToString());
                            // The key has the form "code serial/number", e.g. DocID "FT",
                            // DocSerial "A", DocNumber 12 gives "FT A/12". The same format is used
                            // when _importedReceipts is filled.
                            var extraDocReference = string.Format("{0} {1}/{2}", docReference, serial, docNumber);

                            // Only documents whose key is in _importedDocuments get an adjustment.
                            // Other rows are skipped without saving and without a progress update.
                            if (_importedDocuments != null && _importedDocuments.Contains(extraDocReference))
                            {
                                var entityId = row["PartyId"].ToString();
                                var openValue = StringUtils.StringToDecimal(row["PaidBefore"].ToString());

                                manager.Init(true);
                                manager.SetSeries(SeriesId);

                                // The supplier prefix is prepended so the id matches the keys of
                                // GlobalDictionaryEntities, which the supplier lookup below uses.
                                entityId = entityId.Insert(0, Utils.Utils.SUPPLIER_PREFIX);
                                // The sign of PaidBefore picks the type: 150 gives CCF, -80 gives
                                // CFC. The amount itself is stored as an absolute value further
                                // down.
                                if (openValue >= 0)
                                    manager.SetType(debitDoc.Id);
                                else
                                    manager.SetType(creditDoc.Id);

                                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityId))
                                {
                                    // The inactive, forbidden-documents and credit-limit settings
                                    // are changed on the object returned by Clone rather than on
                                    // the dictionary entry, and that object becomes both Account
                                    // and Entity.
                                    Entity entity = GlobalVars.GlobalDictionaryEntities[entityId].Clone();
                                    entity.Inactive = false;
                                    entity.ForbiddenDocuments = false;
                                    entity.LimitCreditType = CreditLimitTypes.none;

                                    manager.CurrentDocument.Account = entity;
                                    manager.CurrentDocument.Entity = entity;
                                }
                                else
                                {
                                    // A supplier missing from the dictionary records an error and
                                    // continue skips the save and the progress update for this
                                    // row.
                                    errorList.Add(string.Format("Acerto Conta Corrente Fornecedor {0} {1}/{2}: A entidade com o código {3} não foi encontrada", docReference, serial, docNumber, entityId));
                                    continue;
                                }

                                // Paid and total amounts are absolute, while the observation keeps
                                // the signed value: PaidBefore -80 stores 80 but writes "Valor
                                // Pago -80".
                                manager.CurrentDocument.PaidAmount = Math.Abs(openValue);
                                manager.CurrentDocument.Observation = string.Format("Acerto de Conta Corrente Fornecedor anterior a {0}. Valor Pago {1}", year, openValue);
                                //como este registo de conta corrente existe por causa do SAGE
                                manager.CurrentDocument.ExtraDocReference = extraDocReference;

                                // Uses the payment type with mechanism "NU" and the payment mode
                                // with zero increment days. FirstOrDefault leaves null when none
                                // matches.
                                manager.CurrentDocument.PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU");
                                manager.CurrentDocument.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);

                                manager.SetTotalAmount(Math.Abs(openValue));

                                // A failed save is recorded against this document's key, and the
                                // loop moves on to the next row.
                                try
                                {
                                    manager.Save();
                                    processed++;
                                }
                                catch (Exception ex)
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente Fornecedor {0} : {1}", extraDocReference, ex.Message));
                                }
                                // For example, with i = 2 and total = 7 the text is "3 de 7" and
                                // the integer percentage is 300 / 7 = 42.
                                _detailProgress = string.Format("{0} de {1}", i + 1, total);
                                if (ProgressChanged != null)
                                    ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100) / total, null));
                            }
                        }
                    }


                    // Second pass, over ledger rows with installment id -3, an open pending
                    // amount, and a creation year before the given year.
                    datatable = GetDataTable(string.Format("SELECT * FROM SupplierLedgerAccount WHERE TransInstallmentID = -3 AND TotalPendingAmount > 0 AND Year(CreateDate) < {0}", year));
                    if (datatable != null && datatable.Rows.Count > 0)
                    {

                        foreach (DataRow row in datatable.Rows)
                        {
                            docReference = row["TransDocument"].ToString();
                            serial = row["TransSerial"].ToString();
                            docNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                            var extraDocReference = string.Format("{0} {1}/{2}", docReference, serial, docNumber);

                            // _importedReceipts holds the keys of receipts saved by
                            // ImportReceiptDocuments, so those ledger rows are left alone. This
                            // loop has no cancel check and reports no progress.
                            if (!_importedReceipts.Contains(extraDocReference))
                            {
                                var entityId = row["PartyId"].ToString();
                                // Here the sign of TotalAmount is read the other way round from
                                // the first pass: -40 gives CCF and 40 gives CFC, and both store
                                // 40.
                                var openValue = StringUtils.StringToDecimal(row["TotalAmount"].ToString());

                                manager.Init(true);
                                manager.SetSeries(SeriesId);

                                entityId = entityId.Insert(0, Utils.Utils.SUPPLIER_PREFIX);
                                if (openValue < 0)
                                    manager.SetType(debitDoc.Id);
                                else
                                    manager.SetType(creditDoc.Id);

                                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityId))
                                {
                                    Entity entity = GlobalVars.GlobalDictionaryEntities[entityId].Clone();
                                    entity.Inactive = false;
                                    entity.ForbiddenDocuments = false;
                                    entity.LimitCreditType = CreditLimitTypes.none;

                                    manager.CurrentDocument.Account = entity;
                                    manager.CurrentDocument.Entity = entity;
                                }
                                else
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente Fornecedor {0} {1}/{2}: A entidade com o código {3} não foi encontrada", docReference, serial, docNumber, entityId));
                                    continue;
                                }

                                manager.CurrentDocument.PaidAmount = Math.Abs(openValue);
                                manager.CurrentDocument.Observation = string.Format("Acerto de Conta Corrente Fornecedor anterior a {0}. Valor Pago {1}", year, openValue);
                                //como este registo de conta corrente existe por causa do SAGE
                                manager.CurrentDocument.ExtraDocReference = extraDocReference;

                                // Copies the "OU" payment type and marks the copy with
                                // SendToCheckingAccount. If no such type exists, PaymentType is
                                // not assigned here.
                                var receiptDoc = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "OU");
                                if (receiptDoc != null)
                                {
                                    manager.CurrentDocument.PaymentType = receiptDoc.Clone();
                                    manager.CurrentDocument.PaymentType.SendToCheckingAccount = true;
                                }
                                manager.CurrentDocument.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);

                                manager.SetTotalAmount(Math.Abs(openValue));

                                try
                                {
                                    manager.Save();
                                    processed++;
                                }
                                catch (Exception ex)
                                {
                                    errorList.Add(string.Format("Acerto Conta Corrente Fornecedor {0} : {1}", extraDocReference, ex.Message));
                                }
                            }
                        }
                    }
                    // The connection is closed here after both passes, before returning the count
                    // of saves from both loops.
                    db.Close();
                    db = null;
                }
                return processed;
            }
            catch (Exception ex)
            {
                // Closes the connection, adds a summary line naming the last document read, logs
                // the exception and rethrows it, so the caller gets both the exception and the
                // filled errorList.
                db.Close();
                db = null;
                errorList.Add(string.Format("Erro ao importar Acerto Conta Corrente Fornecedor {0} {1}/{2}. Detalhes em baixo", docReference, serial, docNumber));
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
        
        /// <summary>
        /// Imports receipt headers of the given entity type and year as local receipts in series
        /// xdSerie. Headers whose source code is not a key of documentsTypes are skipped. A receipt
        /// is saved only after its source detail lines matched details already on the current
        /// document. The return value counts saved receipts, and errors per receipt go to
        /// errorList.
        /// </summary>
        public int ImportReceiptDocuments(EntityBaseType entityType, Dictionary<string, int> documentsTypes, int xdSerie, int year, out List<string> errorList)
        {
            errorList = new List<string>();

            var docReference = string.Empty;
            var serial = string.Empty;
            int docNumber = 0;
            // Amounts from the source are divided by their row's currency factor. This one is for
            // header amounts, while details and payments use their own factors.
            decimal currencyFactor = 1;
            
            DbUniversal db = Db.CurrentDatabase.Clone();
            
            // Reset on every call, then filled with the key of each saved receipt.
            // RectifySupplierCheckingAccount reads it to skip those receipts.
            _importedReceipts = new HashSet<string>();

            try
            {
                var processed = 0;
                if (documentsTypes.Count > 0)
                {
                    var onlyValidateAdvancePayments = false;
                    var documentPrefix = string.Empty;
                    // Customer receipts use prefix "RE" and every other entity type uses "PF". The
                    // prefix is passed to the ReceiptDocumentManager constructor.
                    if (entityType == EntityBaseType.Customer)
                        documentPrefix = "RE";
                    else
                        documentPrefix = "PF";

                    var datatable = GetReceiptHeaders(entityType, year);

                    if (datatable != null && datatable.Rows.Count > 0)
                    {
                        var total = datatable.Rows.Count;
                        List<ReceiptDocumentDetail> details = new List<ReceiptDocumentDetail>();

                        var manager = new ReceiptDocumentManager(documentPrefix);
                        var salesmanId = 0;
                        for (int i = 0; i < datatable.Rows.Count; i++)
                        {
                            // Cancelling stops before the next header. Receipts already saved stay
                            // saved, and the connection is still closed below.
                            if (_cancelPending)
                            {
                                break;
                            }
                            var row = datatable.Rows[i];
                            docReference = row["TransDocument"].ToString();
                            serial = row["TransSerial"].ToString();
                            // A non-integer document number throws here and aborts the whole
                            // import through the outer catch.
                            docNumber = Convert.ToInt32(row["TransDocNumber"].ToString());
                            var entityID = row["PartyID"].ToString();
                            // Only supplier ids get the prefix, which matches how supplier keys
                            // are built in RectifySupplierCheckingAccount.
                            if (entityType == EntityBaseType.Supplier)
                            {
                                entityID = entityID.Insert(0, Utils.Utils.SUPPLIER_PREFIX);
                            }

                            currencyFactor = StringUtils.StringToDecimal(row["CurrencyFactor"].ToString());
                            // A factor of zero or less becomes 1, so the divisions below leave
                            // amounts unchanged and never divide by zero.
                            if (currencyFactor <= 0)
                                currencyFactor = 1;
                            salesmanId = 0;
                            var customerFederalTaxId = row["PartyFederalTaxID"].ToString();
                            var customerName = row["PartyName"].ToString();
                            var customerAddress = row["PartyAddress1"].ToString();
                            var customerAddressExt = row["PartyAddress2"].ToString();
                            var customerCountry = row["PartyCountryID"].ToString();
                            // The postal code field is split on spaces, and the address below
                            // takes the code from the first token and the city from the second.
                            var customerPostalCodeAndProvince = row["PartyPostalCode"].ToString().Split(' ');
                            if (!row.IsNull("SalesmanID"))
                            {
                                // If SalesmanID does not parse as an integer, salesmanId stays 0
                                // and the employee fallback below decides the salesman.
                                Int32.TryParse(row["SalesmanID"].ToString(), out salesmanId);
                            }

                            var totalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                            // For example, TotalAmount 200 with a currency factor of 2 gives 100.
                            totalAmount = decimal.Divide(totalAmount, currencyFactor);

                            var totalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                            totalNetAmount = decimal.Divide(totalNetAmount, currencyFactor);

                            var totalOtherAmount = StringUtils.StringToDecimal(row["TotalOtherDebit"].ToString());
                            totalOtherAmount = decimal.Divide(totalOtherAmount, currencyFactor);

                            var totalDiscountAmount = StringUtils.StringToDecimal(row["TotalDiscountAmount"].ToString());
                            totalDiscountAmount = decimal.Divide(totalDiscountAmount, currencyFactor);

                            var totalTaxRetentionAmount = StringUtils.StringToDecimal(row["TotalRetentionAmount"].ToString());
                            totalTaxRetentionAmount = decimal.Divide(totalTaxRetentionAmount, currencyFactor);

                            var exchangeDifference = StringUtils.StringToDecimal(row["TotalExchangeDifference"].ToString());
                            exchangeDifference = decimal.Divide(exchangeDifference, currencyFactor);

                            // Supplier amounts are made positive, except the other-debit amount,
                            // which is negated: -50 net becomes 50, and 10 other debit becomes
                            // -10.
                            if (entityType == EntityBaseType.Supplier)
                            {
                                totalAmount = Math.Abs(totalAmount);
                                totalNetAmount = Math.Abs(totalNetAmount);
                                totalOtherAmount = totalOtherAmount * -1;
                                totalDiscountAmount = Math.Abs(totalDiscountAmount);
                                totalTaxRetentionAmount = Math.Abs(totalTaxRetentionAmount);
                            }
                            
                            var observation = row["Comments"].ToString();
                            var docCreateDate = Convert.ToDateTime(row["CreateDate"].ToString());

                            // Init and SetSeries run before the type check, so an unmapped header
                            // still resets the manager. It is then skipped without a progress
                            // update.
                            manager.Init();
                            manager.SetSeries(xdSerie);
                            if (!documentsTypes.ContainsKey(docReference))
                            {
                                continue;
                            }
                            // documentsTypes maps the source document code to the local document
                            // type id passed to SetType.
                            var pdtype = documentsTypes[docReference];
                            manager.SetType(pdtype);
                            manager.CurrentDocument.CreateDate = docCreateDate;

                            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entityID))
                            {
                                // On the object returned by Clone, the VAT number and name are
                                // overwritten with the values from the receipt header, and the
                                // blocking flags are cleared.
                                Entity entity = GlobalVars.GlobalDictionaryEntities[entityID].Clone();
                                entity.Vat = customerFederalTaxId;
                                entity.Inactive = false;
                                entity.ForbiddenDocuments = false;
                                entity.LimitCreditType = CreditLimitTypes.none;
                                entity.Name = customerName;

                                manager.SetCustomer(entity, true, false);
                            }
                            else
                            {
                                // An unknown entity records an error and the header is skipped,
                                // with no progress update.
                                errorList.Add(string.Format("Recibo {0} {1}/{2}: A entidade com o código {3} não foi encontrada", docReference, serial, docNumber, entityID));
                                continue;
                            }

                            var address = new Address();
                            address.Line1 = customerAddress;
                            address.Line2 = customerAddressExt;
                            address.Country = Localization.ConvertToISOAplha2(customerCountry); ;
                            if (customerPostalCodeAndProvince.Length > 0)
                            {
                                // For "1000-001 Lisboa" the postal code is "1000-001". A first
                                // token longer than 20 characters is cut to its first 20.
                                address.PostalCode = customerPostalCodeAndProvince[0].Trim();
                                if (address.PostalCode.Length > 20)
                                {
                                    address.PostalCode = address.PostalCode.Substring(0, 20);
                                }
                            }
                            else
                            {
                                address.PostalCode = "0000-000";
                            }

                            // Only the second token is used, for both City and StateOrProvince:
                            // "1000-001 Porto Salvo" gives "Porto". With no space in the field,
                            // both stay unset.
                            if (customerPostalCodeAndProvince.Length > 1)
                            {
                                address.City = customerPostalCodeAndProvince[1];
                                address.StateOrProvince = customerPostalCodeAndProvince[1];
                            }

                            manager.SetAddress(address);

                            // Looks for the salesman by id. If there is none, it falls back to the
                            // first supervisor or admin, and then to the first employee. An empty
                            // employee list throws at index 0 and goes to the outer catch.
                            var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == salesmanId);
                            if (user == null)
                            {
                                user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Supervisor || x.IsAdmin);
                                if (user == null)
                                    user = GlobalVars.GlobalListEmployee[0];
                            }
                            manager.CurrentDocument.SalesManId = user.Id;
                            manager.CurrentDocument.Salesman = user;

                            // The source comment is kept and an "Importado de" line naming the
                            // source receipt is appended. Without a comment, that line is the
                            // whole observation.
                            if (!string.IsNullOrEmpty(observation))
                            {
                                manager.CurrentDocument.Observation = observation;
                                manager.CurrentDocument.Observation += string.Format("\nImportado de {0} {1}/{2}", docReference, serial, docNumber);
                            }
                            else
                                manager.CurrentDocument.Observation = string.Format("Importado de {0} {1}/{2}", docReference, serial, docNumber);

                            // Each detail row names a document settled by this receipt and its
                            // amounts. Rows are matched against details already on the current
                            // document.
                            var datatableDetails = GetReceiptDetails(docReference, serial, docNumber);
                            decimal currencyFactorDetail = 1;
                            if (datatableDetails != null && datatableDetails.Rows.Count > 0)
                            {

                                try
                                {
                                    for (int j = 0; j < datatableDetails.Rows.Count; j++)
                                    {
                                        var rowDetail = datatableDetails.Rows[j];
                                        var detailDocReference = rowDetail["DocID"].ToString();
                                        var detailSerial = rowDetail["DocSerial"].ToString();
                                        var detailDocNumber = Convert.ToInt32(rowDetail["DocNumber"].ToString());
                                        var detailEntityID = rowDetail["PartyID"].ToString();

                                        if (entityType == EntityBaseType.Supplier)
                                        {
                                            detailEntityID = detailEntityID.Insert(0, Utils.Utils.SUPPLIER_PREFIX);
                                        }

                                        currencyFactorDetail = StringUtils.StringToDecimal(rowDetail["DocCurrencyFactor"].ToString());
                                        if (currencyFactorDetail <= 0)
                                            currencyFactorDetail = 1;

                                        var entityContractReference = rowDetail["DocContractReference"].ToString();
                                        
                                        // An unparseable date here throws into the catch below.
                                        // That clears the save flag, so the whole receipt is left
                                        // unsaved.
                                        var docCreationDate = Convert.ToDateTime(rowDetail["ASDocCreateDate"].ToString());
                                        var docDueDate = Convert.ToDateTime(rowDetail["ASDocDeferredPaymentDate"].ToString());

                                        var totalPendingAmount = 0.0;
                                        // Amounts are parsed as double with TryParse, so a value
                                        // that does not parse counts as 0. It is then converted to
                                        // decimal and divided by the detail's own currency factor.
                                        Double.TryParse(rowDetail["ASTotalPendingAmount"].ToString(), out totalPendingAmount);
                                        var docPendingAmount = Convert.ToDecimal(totalPendingAmount);
                                        docPendingAmount = decimal.Divide(docPendingAmount, currencyFactorDetail);

                                        var subTotalOriginalAmount = 0.0;
                                        Double.TryParse(rowDetail["ASTotalOriginalAmount"].ToString(), out subTotalOriginalAmount);
                                        var docTotalOriginalAmount = (decimal)subTotalOriginalAmount;
                                        docTotalOriginalAmount = decimal.Divide(docTotalOriginalAmount, currencyFactorDetail);

                                        var subtotalPayedAmount = 0.0;
                                        Double.TryParse(rowDetail["ASTotalPayedAmount"].ToString(), out subtotalPayedAmount);
                                        var docTotalPayedAmount = (decimal)subtotalPayedAmount;
                                        docTotalPayedAmount = decimal.Divide(docTotalPayedAmount, currencyFactorDetail);

                                        var subTotalTaxRetentionPayedAmount = 0.0;
                                        Double.TryParse(rowDetail["ASRetentionPayedAmount"].ToString(), out subTotalTaxRetentionPayedAmount);
                                        var docTotalTaxRetentionPayedAmount = (decimal)subTotalTaxRetentionPayedAmount;
                                        docTotalTaxRetentionPayedAmount = decimal.Divide(docTotalTaxRetentionPayedAmount, currencyFactorDetail);

                                        // Built in the same "code serial/number" form as the
                                        // header key, and used to find the matching detail.
                                        var extraDocReference = string.Format("{0} {1}/{2}", detailDocReference, detailSerial, detailDocNumber);

                                        // A detail matches when its ExtraDocReference equals the
                                        // key, or when its DocumentObs contains "Importado de "
                                        // followed by the key. Only the first match per source row
                                        // is updated.
                                        foreach (ReceiptDocumentDetail detail in manager.CurrentDocument.Details)
                                        {
                                            if (detail.ExtraDocReference == extraDocReference
                                                || detail.DocumentObs.Contains("Importado de " + extraDocReference))
                                            {
                                                detail.CreationDate = docCreationDate;
                                                detail.DueDate = docDueDate;
                                                // ExtraDocReference is overwritten with the contract
                                                // reference, so later rows can match this detail
                                                // only through its DocumentObs text.
                                                detail.ExtraDocReference = entityContractReference;
                                                // Paid amount is the paid total minus the paid
                                                // retention. For example, paid 100 and retention 25
                                                // give 75 for a customer and -75 for a supplier.
                                                if (entityType == EntityBaseType.Supplier)
                                                    detail.PaidAmount = ((docTotalPayedAmount - docTotalTaxRetentionPayedAmount) * -1);
                                                else
                                                    detail.PaidAmount = docTotalPayedAmount - docTotalTaxRetentionPayedAmount;
                                                detail.PaidHoldingTaxAmount = docTotalTaxRetentionPayedAmount;
                                                // Continuing that example, a pending amount of 50
                                                // gives a DueValue of 125 for a customer and -25 for
                                                // a supplier.
                                                detail.DueValue = docPendingAmount + detail.PaidAmount;
                                                // One matched detail is enough to allow the save
                                                // below. Without any match, the receipt is built but
                                                // never saved.
                                                onlyValidateAdvancePayments = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure among the detail rows clears the flag, even if
                                    // earlier rows matched. The receipt is then not saved, and the
                                    // error is recorded.
                                    onlyValidateAdvancePayments = false;
                                    errorList.Add(string.Format("Recibo {0} {1}/{2}: {3}", docReference, serial, docNumber, ex.Message));
                                }
                            }

                            // Payment rows become InvoicePaymentDetailsBE entries, each amount
                            // divided by its row's currency factor.
                            var datatablePayments = GetPaymentDetails(docReference, serial, docNumber);
                            decimal currencyFactorPayments = 1;
                            if (datatablePayments != null && datatablePayments.Rows.Count > 0)
                            {
                                List<InvoicePaymentDetailsBE> paymentDetails = new List<InvoicePaymentDetailsBE>();
                                for (int j = 0; j < datatablePayments.Rows.Count; j++)
                                {
                                    var rowPayments = datatablePayments.Rows[j];
                                    // TenderType is cast from its integer value to
                                    // SagePaymentMechanism, and that value together with the SAF-T
                                    // mechanism text selects the local payment type.
                                    var tenderType = (SagePaymentMechanism)Convert.ToInt32(rowPayments["TenderType"].ToString());
                                    var xPaymentMechanism = rowPayments["SAFTPaymentMechanism"].ToString();
                                    currencyFactorPayments = StringUtils.StringToDecimal(rowPayments["CurrencyFactor"].ToString());
                                    if (currencyFactorPayments <= 0)
                                        currencyFactorPayments = 1;
                                    var amount = StringUtils.StringToDecimal(rowPayments["Amount"].ToString());
                                    amount = decimal.Divide(amount, currencyFactorPayments);

                                    var paymentType = GetPaymentType(tenderType, xPaymentMechanism);

                                    if (paymentType != null)
                                    {
                                        // A change row is stored negative and flagged IsChange, so
                                        // an amount of 5 becomes -5. Every other row is stored as
                                        // an absolute value.
                                        if (tenderType == SagePaymentMechanism.Change)
                                        {
                                            var paymentDetail = new InvoicePaymentDetailsBE();
                                            paymentDetail.InvoiceNumber = manager.CurrentDocument.Number;
                                            paymentDetail.SerieId = manager.CurrentDocument.Series;
                                            paymentDetail.DocumentTypeId = manager.CurrentDocument.Type;
                                            paymentDetail.PaymentMechanism = paymentType.PaymentMechanism;
                                            // The currency and rate are the application's current
                                            // currency, not the row's. The amount has already been
                                            // converted with the row factor.
                                            paymentDetail.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
                                            paymentDetail.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
                                            paymentDetail.PaymentTypeId = paymentType.Id;
                                            paymentDetail.IsChange = true;
                                            paymentDetail.Total = -1 * amount;
                                            paymentDetails.Add(paymentDetail);

                                        }
                                        else
                                        {
                                            var paymentDetail = new InvoicePaymentDetailsBE();
                                            paymentDetail.InvoiceNumber = manager.CurrentDocument.Number;
                                            paymentDetail.SerieId = manager.CurrentDocument.Series;
                                            paymentDetail.DocumentTypeId = manager.CurrentDocument.Type;
                                            paymentDetail.PaymentMechanism = paymentType.PaymentMechanism;
                                            paymentDetail.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
                                            paymentDetail.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
                                            paymentDetail.PaymentTypeId = paymentType.Id;
                                            paymentDetail.Total = Math.Abs(amount);
                                            paymentDetails.Add(paymentDetail);

                                        }

                                    }
                                    else
                                    {
                                        // A payment row with no local payment type is dropped with
                                        // an error, and the receipt continues without it.
                                        errorList.Add(string.Format("Recibo {0} {1}/{2}: Modalidade de Pagamento {3} não foi encontrada", docReference, serial, docNumber, xPaymentMechanism));
                                    }
                                }

                                // Calculate runs before PaymentDetails is assigned, then again
                                // after it at the shared Calculate below.
                                manager.Calculate();

                                manager.CurrentDocument.PaymentDetails = paymentDetails;
                            }
                            else
                            {
                                //enquanto não houver dados dos recibos coloco na modalidade no valor total
                                var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == "NU");
                                // With no payment rows, the "NU" payment type is applied through
                                // SetPaymentType, if one exists.
                                if (paymentType != null)
                                {
                                    manager.SetPaymentType(paymentType);
                                }
                            }
                            manager.Calculate();
                            //setar campos de totais

                            if (totalOtherAmount > 0)
                            {
                                // A positive other amount becomes other values. A negative one,
                                // such as a supplier's 10 negated to -10, is added to the discount
                                // instead, so discount 5 becomes 15.
                                manager.SetOtherValues(totalOtherAmount);
                            }
                            else if (totalOtherAmount < 0)
                            {
                                totalDiscountAmount += Math.Abs(totalOtherAmount);
                            }

                            if (totalDiscountAmount > 0)
                            {
                                // The header discount is applied only when positive, after the
                                // other-amount folding above.
                                manager.SetHeaderDiscountAmount(totalDiscountAmount);
                            }

                            try
                            {
                                // Saves only when a detail matched, and clears the flag first so
                                // the next header starts from false.
                                if (onlyValidateAdvancePayments)
                                {
                                    onlyValidateAdvancePayments = false;
                                    manager.Calculate();


                                    // Recalculated totals are compared with the source net amount,
                                    // and an error is listed only if they differ at two decimals.
                                    // For example, 100.004 against 100.001 passes. The receipt is
                                    // saved even when they differ.
                                    if (manager.CurrentDocument.VirtualTotalAmount != totalNetAmount)
                                    {
                                        if(Math.Round(manager.CurrentDocument.VirtualTotalAmount, 2) != Math.Round(totalNetAmount, 2))
                                            errorList.Add(string.Format("Recibo {0} {1}/{2}. O valor total do documento não é igual: Valor Sage {3}; Valor XD {4}   {5}", docReference, serial, docNumber, totalNetAmount, manager.CurrentDocument.TotalAmount, manager.CurrentDocument.DocumentIdentifier));
                                    }
                                    // A false return from Save records an error without counting
                                    // the receipt.
                                    if(!manager.Save())
                                    {
                                        errorList.Add(string.Format("Recibo {0} {1}/{2} não gravado", docReference, serial, docNumber));
                                    }
                                    else
                                    {
                                        // Records the same key format that
                                        // RectifySupplierCheckingAccount looks up in
                                        // _importedReceipts.
                                        _importedReceipts.Add(string.Format("{0} {1}/{2}", docReference, serial, docNumber));
                                        processed++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from Calculate or Save affects only this receipt,
                                // and the loop continues with the next header.
                                errorList.Add(string.Format("Recibo {0} {1}/{2}: {3}", docReference, serial, docNumber, ex.Message));
                            }
                            // Reached for every header that was not skipped, including unsaved
                            // ones. The percentage uses integer division, e.g. 3 of 7 gives 42.
                            _detailProgress = string.Format("{0} de {1}", i + 1, total);
                            if (ProgressChanged != null)
                                ProgressChanged(this, new ProgressChangedEventArgs(((i + 1) * 100) / total, null));
                        }
                    }
                }
                // The connection is closed whether or not any header was found or documentsTypes
                // was empty.
                db.Close();
                db = null;
                return processed;
            }
            catch (Exception ex)
            {
                // Closes the connection, adds a summary line naming the last receipt read, logs
                // the exception and rethrows it.
                db.Close();
                db = null;
                errorList.Add(string.Format("Erro ao importar {0} {1}/{2}. Detalhes em baixo", docReference, serial, docNumber));
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
    }
}
