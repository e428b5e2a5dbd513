using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Receipts (ReceiptsHeaders, their lines in ReceiptsBodys with the tax split in
    /// ReceiptsTaxDetails, and their payments in ReceiptsPaymentDetails) as the POS's receipt screen
    /// makes them: a receipt settles (part of) documents an entity owes; saving it lowers what the
    /// documents owe (DocumentsHeaders.DueValue), writes the receipt's movement in the entity's
    /// checking account (CheckingAccountCustomers) and refreshes the entity's balance; deleting it
    /// (a cancellation: the row stays, marked Deleted) undoes both.
    /// </summary>
    public class ReceiptDocumentProvider
    {
        private const string HeaderSelect =
            @"SELECT RH.*, DT.KeyId AS DocumentTypeShortDescriptionHolder, DT.InvoiceType AS InvoiceTypeHolder
              FROM ReceiptsHeaders AS RH LEFT JOIN XConfigDocumentsTypes AS DT ON DT.Id = RH.DocumentTypeId ";

        private readonly DbUniversal _currentDb;

        public ReceiptDocumentProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public ReceiptDocumentProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Whether a receipt that is not deleted settles the given document.
        /// </summary>
        public bool ReceiptContainsDocument(int documentTypeId, int serieId, int number)
        {
            var row = _currentDb.GetDataRow(
                @"SELECT COUNT(receiptsbodys.Id) AS count FROM receiptsbodys INNER JOIN receiptsheaders ON receiptsheaders.Guid = receiptsbodys.DocumentGuid
                  WHERE receiptsheaders.Deleted = 0 AND receiptsbodys.Number = @p_number AND receiptsbodys.SerieId = @p_serieId AND receiptsbodys.DocumentTypeId = @p_documentTypeId;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_number", number),
                    _currentDb.CreateParameter("@p_serieId", serieId),
                    _currentDb.CreateParameter("@p_documentTypeId", documentTypeId)
                });
            return row != null && Convert.ToInt64(row["count"]) > 0;
        }

        /// <summary>
        /// The receipt with this guid and its lines, or null when there is none.
        /// </summary>
        public ReceiptHeaderBE ReceiptHeaderSelect(Guid guid)
        {
            return SelectOne("WHERE RH.Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString()));
        }

        /// <summary>
        /// The receipt with this row id, its lines and payments, or null when there is none.
        /// </summary>
        public ReceiptHeaderBE ReceiptHeaderSelect(int id)
        {
            return SelectOne("WHERE RH.Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
        }

        /// <summary>
        /// The receipt with this number, series and type, its lines and payments, or null when there
        /// is none.
        /// </summary>
        public ReceiptHeaderBE ReceiptHeaderSelect(int number, int serieId, int documentTypeId)
        {
            return SelectOne("WHERE RH.Number = @p_number AND RH.SerieId = @p_serieId AND RH.DocumentTypeId = @p_documentTypeId;",
                _currentDb.CreateParameter("@p_number", number),
                _currentDb.CreateParameter("@p_serieId", serieId),
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId));
        }

        /// <summary>
        /// The row id of the receipt with this type, series and number, or -1 when there is none.
        /// </summary>
        public int GetId(int documentTypeId, int serieId, int number)
        {
            var row = _currentDb.GetDataRow("SELECT Id FROM ReceiptsHeaders WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;",
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId),
                _currentDb.CreateParameter("@p_serieId", serieId),
                _currentDb.CreateParameter("@p_number", number));
            return row == null ? -1 : Convert.ToInt32(row["Id"]);
        }

        private ReceiptHeaderBE SelectOne(string where, params IDbDataParameter[] parameters)
        {
            var row = _currentDb.GetDataRow(HeaderSelect + where, parameters);
            if (row == null)
                return null;

            ReceiptHeaderBE header = HeaderFill(row);
            header.ReceiptBodyList = new ReceiptDocumentDetailProvider(_currentDb).GetAll(header, false);
            var taxes = new ReceiptTaxDetailProvider(_currentDb);
            foreach (ReceiptBodyBE body in header.ReceiptBodyList)
            {
                body.ReceiptTaxDetailList = taxes.GetAll(body) ?? new List<ReceiptTaxDetailBE>();
            }
            header.ReceiptPaymentDetailList = new ReceiptPaymentDetailProvider(_currentDb).GetAll(header, true);
            return header;
        }

        /// <summary>
        /// The receipts that match the criteria (entity, dates, type, series, numbers; all when it
        /// is empty), newest first. With fullData each comes with its lines and payments.
        /// </summary>
        public List<ReceiptHeaderBE> GetAll(DocumentSelectionCriteria criteria, bool fullData)
        {
            string where = criteria != null ? criteria.ToWhereClause() : null;
            DataTable table = _currentDb.GetDataTable(
                "SELECT * FROM (" + HeaderSelect + ") AS R " + (where ?? string.Empty) + " ORDER BY CreationDate DESC, Id DESC;");

            var receipts = new List<ReceiptHeaderBE>();
            if (table == null)
                return receipts;

            foreach (DataRow row in table.Rows)
            {
                ReceiptHeaderBE header = HeaderFill(row);
                if (fullData)
                {
                    header.ReceiptBodyList = new ReceiptDocumentDetailProvider(_currentDb).GetAll(header, false);
                    header.ReceiptPaymentDetailList = new ReceiptPaymentDetailProvider(_currentDb).GetAll(header, true);
                }
                receipts.Add(header);
            }
            return receipts;
        }

        /// <summary>
        /// The documents of the entity a receipt can settle: on the checking account (their type
        /// moves it), not deleted, still owing something. DueValue is what they owe, signed against
        /// the receipt's flow: positive when the receipt's type moves the account the other way
        /// (an invoice settled by a receipt), negative when it moves it the same way (a credit note
        /// taken off a receipt). Oldest first. A null receipt type counts as a credit (flow 2).
        /// </summary>
        public List<ReceiptBodyBE> GetAllPendingDocuments(string entityKeyId, XConfigDocumentsTypesBE receiptType)
        {
            int receiptFlow = receiptType != null ? receiptType.CheckingAccountFlow : 2;
            var pending = new List<ReceiptBodyBE>();

            DataTable table = _currentDb.GetDataTable(
                @"SELECT DH.Guid, DH.DocumentTypeId, DH.SerieId, DH.Number, DH.CreationDate, DH.DueDate, DH.CurrencyId, DH.CurrencyRate,
                         DH.Total, DH.DueValue, DH.HoldingTaxValue, DH.TotalHoldingTaxes, DH.ExtraDocReference, DH.Obs,
                         DT.Description AS DocumentTypeDescription, DT.KeyId AS DocumentTypeKeyId, DT.InvoiceType AS DocumentInvoiceType,
                         DT.CheckingAccountFlow AS DocumentFlow
                  FROM DocumentsHeaders AS DH INNER JOIN XConfigDocumentsTypes AS DT ON DT.Id = DH.DocumentTypeId
                  WHERE DH.EntityKeyId = @p_entityKeyId AND DT.CheckingAccountFlow <> 0 AND IFNULL(DH.Deleted, 0) = 0
                        AND ABS(IFNULL(DH.DueValue, 0)) > 0.0001
                  ORDER BY DH.CreationDate, DH.Id;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_entityKeyId", entityKeyId ?? string.Empty) });

            if (table == null)
                return pending;

            foreach (DataRow row in table.Rows)
            {
                int sign = row.GetValueOrFallback<int>("DocumentFlow") == receiptFlow ? -1 : 1;
                pending.Add(new ReceiptBodyBE
                {
                    InvoiceGuid = ParseGuid(row.GetValueOrFallback<string>("Guid")),
                    DocumentTypeId = row.GetValueOrFallback<int>("DocumentTypeId"),
                    SerieId = row.GetValueOrFallback<int>("SerieId"),
                    Number = row.GetValueOrFallback<int>("Number"),
                    DocumentTypeDescription = row.GetValueOrFallback<string>("DocumentTypeDescription"),
                    DocumentTypeShortDescriptionHolder = row.GetValueOrFallback<string>("DocumentTypeKeyId"),
                    InvoiceTypeHolder = row.GetValueOrFallback<string>("DocumentInvoiceType"),
                    CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    DueDate = row.GetValueOrFallback<DateTime>("DueDate"),
                    CurrencyId = row.GetValueOrFallback("CurrencyId", 1),
                    CurrencyRate = row.GetValueOrFallback("CurrencyRate", 1m),
                    Total = sign * row.GetValueOrFallback<decimal>("Total"),
                    DueValue = sign * row.GetValueOrFallback<decimal>("DueValue"),
                    HoldingTaxValue = row.GetValueOrFallback<decimal>("HoldingTaxValue"),
                    TotalHoldingTaxes = sign * row.GetValueOrFallback<decimal>("TotalHoldingTaxes"),
                    ExtraDocReference = row.GetValueOrFallback<string>("ExtraDocReference"),
                    DocumentObs = row.GetValueOrFallback<string>("Obs")
                });
            }
            return pending;
        }

        /// <summary>
        /// What the suppliers (Entities.EntityType 1) are owed: their documents on the checking
        /// account, not deleted, still owing something, as receipt lines with nothing paid; oldest
        /// first.
        /// </summary>
        public List<ReceiptDocumentDetail> GetAllSupplierPendingDocuments()
        {
            DataTable table = _currentDb.GetDataTable(
                @"SELECT DH.Guid, DH.EntityKeyId, DH.DocumentTypeId, DH.SerieId, DH.Number, DH.CreationDate, DH.DueDate, DH.Total, DH.DueValue, DH.ExtraDocReference, DH.Obs,
                         DT.Description AS DocumentTypeDescription
                  FROM DocumentsHeaders AS DH INNER JOIN XConfigDocumentsTypes AS DT ON DT.Id = DH.DocumentTypeId
                       INNER JOIN Entities AS E ON E.KeyId = DH.EntityKeyId
                  WHERE E.EntityType = @p_entityType AND DT.CheckingAccountFlow <> 0 AND IFNULL(DH.Deleted, 0) = 0 AND ABS(IFNULL(DH.DueValue, 0)) > 0.0001
                  ORDER BY DH.CreationDate, DH.Id;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_entityType", 1) });
            var pending = new List<ReceiptDocumentDetail>();
            if (table == null)
                return pending;
            foreach (DataRow row in table.Rows)
            {
                pending.Add(new ReceiptDocumentDetail
                {
                    Guid = Guid.NewGuid(), InvoiceGuid = ParseGuid(row.GetValueOrFallback<string>("Guid")), EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId"),
                    Document = new DocumentIdentifier(row.GetValueOrFallback<int>("DocumentTypeId"), row.GetValueOrFallback<int>("SerieId"), row.GetValueOrFallback<int>("Number")),
                    DocumentTypeDescription = row.GetValueOrFallback<string>("DocumentTypeDescription"), ExtraDocReference = row.GetValueOrFallback<string>("ExtraDocReference"),
                    DocumentObs = row.GetValueOrFallback<string>("Obs") ?? string.Empty, CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    DueDate = row.GetValueOrFallback<DateTime>("DueDate"), Total = row.GetValueOrFallback<decimal>("Total"), DueValue = row.GetValueOrFallback<decimal>("DueValue")
                });
            }
            return pending;
        }

        /// <summary>
        /// The documents with these guids that are not deleted and still owe something, with what
        /// they owe as stored (unsigned), oldest first; a document already paid is left out.
        /// </summary>
        public List<ReceiptBodyBE> GetPendingDocuments(Guid[] documentGuids)
        {
            if (documentGuids == null || documentGuids.Length == 0)
                return new List<ReceiptBodyBE>();
            IDbDataParameter[] parameters = documentGuids.Select((guid, i) => _currentDb.CreateParameter("@p_guid" + i, guid.ToString())).ToArray();
            return ReadPendingBodies("DH.Guid IN (" + string.Join(", ", documentGuids.Select((guid, i) => "@p_guid" + i)) + ")", parameters)
                .Select(x => x.Value).ToList();
        }

        /// <summary>
        /// The pending documents (not deleted, on the checking account, still owing something) of
        /// each of these entities, by entity key, with what they owe as stored (unsigned) and that
        /// as what is to pay; oldest first. Entities with none are left out.
        /// </summary>
        public Dictionary<string, List<ReceiptBodyBE>> GetAllPendingDocumentsForAllEntities(List<string> entityKeyIds)
        {
            var result = new Dictionary<string, List<ReceiptBodyBE>>();
            if (entityKeyIds == null || entityKeyIds.Count == 0)
                return result;
            IDbDataParameter[] parameters = entityKeyIds.Select((key, i) => _currentDb.CreateParameter("@p_entity" + i, key)).ToArray();
            foreach (KeyValuePair<string, ReceiptBodyBE> pending in ReadPendingBodies("DH.EntityKeyId IN (" + string.Join(", ", entityKeyIds.Select((key, i) => "@p_entity" + i)) + ")", parameters))
            {
                pending.Value.TotalToPay = pending.Value.DueValue;
                if (!result.ContainsKey(pending.Key))
                    result[pending.Key] = new List<ReceiptBodyBE>();
                result[pending.Key].Add(pending.Value);
            }
            return result;
        }

        /// <summary>
        /// A receipt line settling a pending document, with the document's taxes, paying what the
        /// body says is to pay (marked when that is not zero).
        /// </summary>
        public ReceiptDocumentDetail BuildDetailFromBody(ReceiptBodyBE body, List<TaxValue> taxes)
        {
            return new ReceiptDocumentDetail
            {
                Guid = Guid.NewGuid(), InvoiceGuid = body.InvoiceGuid, Document = new DocumentIdentifier(body.DocumentTypeId, body.SerieId, body.Number),
                DocumentTypeDescription = body.DocumentTypeDescription, ExtraDocReference = body.ExtraDocReference, DocumentObs = body.DocumentObs ?? string.Empty,
                CreationDate = body.CreationDate, DueDate = body.DueDate, Total = body.Total, DueValue = body.DueValue, HoldingTaxAmount = body.TotalHoldingTaxes,
                TaxValues = taxes ?? new List<TaxValue>(), PaidAmount = body.TotalToPay, MarkedForPayment = body.TotalToPay != 0
            };
        }

        /// <summary>
        /// The lines of a receipt of the customer settling these pending documents whole: each one
        /// marked and paid with what it owes.
        /// </summary>
        public List<ReceiptDocumentDetail> GetReceiptDetailsForCustomer(Entity customer, ReceiptDocument receipt, List<ReceiptBodyBE> pendingDocuments)
        {
            return (pendingDocuments ?? new List<ReceiptBodyBE>()).Select(x =>
            {
                ReceiptDocumentDetail detail = BuildDetailFromBody(x, null);
                detail.DocumentGuid = receipt?.Guid ?? Guid.Empty;
                detail.EntityKeyId = customer?.KeyId;
                detail.PaidAmount = x.DueValue;
                detail.MarkedForPayment = x.DueValue != 0;
                return detail;
            }).ToList();
        }

        /// <summary>The pending documents matching the condition, each with its entity's key.</summary>
        private List<KeyValuePair<string, ReceiptBodyBE>> ReadPendingBodies(string condition, IDbDataParameter[] parameters)
        {
            var pending = new List<KeyValuePair<string, ReceiptBodyBE>>();
            DataTable table = _currentDb.GetDataTable(
                @"SELECT DH.Guid, DH.EntityKeyId, DH.DocumentTypeId, DH.SerieId, DH.Number, DH.CreationDate, DH.DueDate, DH.CurrencyId, DH.CurrencyRate,
                         DH.Total, DH.DueValue, DH.TotalHoldingTaxes, DH.ExtraDocReference, DH.Obs, DT.Description AS DocumentTypeDescription
                  FROM DocumentsHeaders AS DH INNER JOIN XConfigDocumentsTypes AS DT ON DT.Id = DH.DocumentTypeId
                  WHERE " + condition + @" AND DT.CheckingAccountFlow <> 0 AND IFNULL(DH.Deleted, 0) = 0 AND ABS(IFNULL(DH.DueValue, 0)) > 0.0001
                  ORDER BY DH.CreationDate, DH.Id;", parameters);
            if (table == null)
                return pending;
            foreach (DataRow row in table.Rows)
            {
                pending.Add(new KeyValuePair<string, ReceiptBodyBE>(row.GetValueOrFallback<string>("EntityKeyId"), new ReceiptBodyBE
                {
                    InvoiceGuid = ParseGuid(row.GetValueOrFallback<string>("Guid")),
                    DocumentTypeId = row.GetValueOrFallback<int>("DocumentTypeId"),
                    SerieId = row.GetValueOrFallback<int>("SerieId"),
                    Number = row.GetValueOrFallback<int>("Number"),
                    DocumentTypeDescription = row.GetValueOrFallback<string>("DocumentTypeDescription"),
                    CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    DueDate = row.GetValueOrFallback<DateTime>("DueDate"),
                    CurrencyId = row.GetValueOrFallback("CurrencyId", 1),
                    CurrencyRate = row.GetValueOrFallback("CurrencyRate", 1m),
                    Total = row.GetValueOrFallback<decimal>("Total"),
                    DueValue = row.GetValueOrFallback<decimal>("DueValue"),
                    TotalHoldingTaxes = row.GetValueOrFallback<decimal>("TotalHoldingTaxes"),
                    ExtraDocReference = row.GetValueOrFallback<string>("ExtraDocReference"),
                    DocumentObs = row.GetValueOrFallback<string>("Obs")
                }));
            }
            return pending;
        }

        /// <summary>The receipts of the criteria's type and series as the receipt screen shows them, newest first.</summary>
        public List<ReceiptDocument> GetForTypeAndSeries(DocumentSelectionCriteria criteria)
        {
            return GetAll(criteria, true).Select(ToDocument).ToList();
        }

        /// <summary>The stored receipt with this row id as a document, or null.</summary>
        public ReceiptDocument Get(int id)
        {
            return ToDocument(ReceiptHeaderSelect(id));
        }

        /// <summary>The stored receipt of this type, series and number as a document, or null.</summary>
        public ReceiptDocument Get(int type, int series, int number)
        {
            return ToDocument(ReceiptHeaderSelect(number, series, type));
        }

        /// <summary>The stored receipt with this guid as a document, or null.</summary>
        public ReceiptDocument Get(Guid guid)
        {
            return ToDocument(ReceiptHeaderSelect(guid));
        }

        /// <summary>
        /// A stored receipt as ReceiptDocumentManager makes it (the reverse of its header): each line
        /// is a document paid with its TotalIncome; what is paid is the receipt's Total.
        /// </summary>
        private static ReceiptDocument ToDocument(ReceiptHeaderBE header)
        {
            if (header == null)
                return null;
            Entity entity = null;
            if (header.EntityKeyId != null && GlobalVars.GlobalDictionaryEntities != null)
                GlobalVars.GlobalDictionaryEntities.TryGetValue(header.EntityKeyId, out entity);
            return new ReceiptDocument
            {
                Guid = header.Guid, Type = header.DocumentTypeId, Series = header.SerieId, Number = header.Number, ATCUD = header.ATCUD,
                TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == header.DocumentTypeId),
                SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == header.SerieId),
                CreateDate = header.CreationDate, OsDate = header.OsDate, SalesManId = header.CreationUserId, NumbersCopies = header.NumberCopies, Deleted = header.Deleted,
                Entity = entity ?? new Entity { KeyId = header.EntityKeyId, Name = header.EntityDescription, Vat = header.EntityVat },
                Address = new Address { Line1 = header.EntityAddress, PostalCode = header.EntityPostalCode, City = header.EntityCity, StateOrProvince = header.EntityState },
                DiscountValue = header.DiscountValue, DiscountOnNetAmount = header.DiscountOnNetAmount, OtherValues = header.OtherValues, Obs = header.Obs,
                TotalAmount = (header.ReceiptBodyList ?? new List<ReceiptBodyBE>()).Sum(x => x.TotalIncome), VirtualTotalAmount = header.Total, PaidAmount = header.Total,
                Details = (header.ReceiptBodyList ?? new List<ReceiptBodyBE>()).Select(x => new ReceiptDocumentDetail
                {
                    Guid = x.Guid, InvoiceGuid = x.InvoiceGuid, Document = new DocumentIdentifier(x.DocumentTypeId, x.SerieId, x.Number),
                    DocumentTypeDescription = x.DocumentTypeDescription, ExtraDocReference = x.ExtraDocReference, DocumentObs = x.DocumentObs, CreationDate = x.CreationDate,
                    DueDate = x.DueDate, Total = x.Total, DueValue = x.DueValue, PaidAmount = x.TotalIncome, PaidHoldingTaxAmount = x.TotalHoldingTaxes, MarkedForPayment = true
                }).ToList()
            };
        }

        /// <summary>
        /// The payments of the stored receipt of this type, series and number as the payment screen
        /// takes them (the reverse of BuilFromInvoicePaymentDetails); none without the receipt.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetReceiptPaymentsDetails(int type, int series, int number)
        {
            return (ReceiptHeaderSelect(number, series, type)?.ReceiptPaymentDetailList ?? new List<ReceiptPaymentDetailBE>()).Select(x => new InvoicePaymentDetailsBE
            {
                PaymentTypeId = x.PaymentTypeId, CurrencyId = x.CurrencyId, CurrencyRate = x.CurrencyRate, Total = x.NetAmount, PaymentMechanism = x.PaymentMechanism, IsChange = x.IsChange,
                ChildGuid = x.ChildGuid, PaymentBankDetail = x.PaymentBankDetail, VoucherPaymentDetail = x.VoucherPaymentDetail, TPAPaymentDetail = x.TPAPaymentDetail, PaymentMBWayDetail = x.PaymentMBWayDetail
            }).ToList();
        }

        /// <summary>
        /// The receipt's payment lines from the payments taken in the payment screen (one line per
        /// payment, with its bank, voucher, card terminal or MB Way detail).
        /// </summary>
        public List<ReceiptPaymentDetailBE> BuilFromInvoicePaymentDetails(List<InvoicePaymentDetailsBE> payments, Guid receiptGuid)
        {
            var details = new List<ReceiptPaymentDetailBE>();
            if (payments == null)
                return details;

            foreach (InvoicePaymentDetailsBE payment in payments)
            {
                var detail = new ReceiptPaymentDetailBE
                {
                    Guid = Guid.NewGuid(),
                    DocumentGuid = receiptGuid,
                    PaymentTypeId = payment.PaymentTypeId,
                    CurrencyId = payment.CurrencyId,
                    CurrencyRate = payment.CurrencyRate,
                    NetAmount = payment.Total,
                    PaymentMechanism = payment.PaymentMechanism,
                    IsChange = payment.IsChange,
                    ChildGuid = payment.ChildGuid,
                    PaymentBankDetail = payment.PaymentBankDetail,
                    VoucherPaymentDetail = payment.VoucherPaymentDetail
                };
                detail.TPAPaymentDetail = payment.TPAPaymentDetail;
                detail.PaymentMBWayDetail = payment.PaymentMBWayDetail;
                details.Add(detail);
            }
            return details;
        }

        /// <summary>
        /// Writes the receipt: a new one is inserted with its lines, tax details and payments; an
        /// existing one (same Guid) has its header updated and its lines and payments written again.
        /// Then what its documents owe, its checking account movement and the entity's balance
        /// follow it. False when the receipt has no type or lines; database errors are thrown.
        /// </summary>
        public bool Save(ReceiptHeaderBE receipt, bool isNew)
        {
            if (receipt == null || receipt.DocumentTypeId == 0 || receipt.ReceiptBodyList == null || receipt.ReceiptBodyList.Count == 0)
                return false;

            if (receipt.Guid == Guid.Empty)
                receipt.Guid = Guid.NewGuid();

            List<ReceiptBodyBE> previousBodies = new List<ReceiptBodyBE>();
            if (isNew)
            {
                InsertHeader(receipt);
            }
            else
            {
                ReceiptHeaderBE stored = ReceiptHeaderSelect(receipt.Guid);
                if (stored == null)
                {
                    InsertHeader(receipt);
                }
                else
                {
                    previousBodies = stored.ReceiptBodyList;
                    receipt.Id = stored.Id;
                    UpdateHeader(receipt);
                    DeleteLinesAndPayments(stored);
                }
            }

            var bodies = new ReceiptDocumentDetailProvider(_currentDb);
            foreach (ReceiptBodyBE body in receipt.ReceiptBodyList)
            {
                if (body.Guid == Guid.Empty)
                    body.Guid = Guid.NewGuid();
                body.IdHeader = receipt.Id;
                body.DocumentGuid = receipt.Guid;
                if (body.ReceiptTaxDetailList == null)
                    body.ReceiptTaxDetailList = new List<ReceiptTaxDetailBE>();
                foreach (ReceiptTaxDetailBE tax in body.ReceiptTaxDetailList)
                {
                    if (tax.Guid == Guid.Empty)
                        tax.Guid = Guid.NewGuid();
                    tax.BodyGuid = body.Guid;
                }
                bodies.ReceiptBodyInsert(body);
            }

            var payments = new ReceiptPaymentDetailProvider(_currentDb);
            foreach (ReceiptPaymentDetailBE payment in receipt.ReceiptPaymentDetailList ?? new List<ReceiptPaymentDetailBE>())
            {
                if (payment.Guid == Guid.Empty)
                    payment.Guid = Guid.NewGuid();
                payment.DocumentGuid = receipt.Guid;
                payment.IdBody = receipt.Id;
                payments.Save(payment, true);
            }

            UpdateDueValues(previousBodies.Concat(receipt.ReceiptBodyList));
            WriteCheckingAccount(receipt);
            return true;
        }

        /// <summary>
        /// Cancels the receipt: it is kept, marked Deleted, so what its documents owe goes back up,
        /// its checking account movement goes and the entity's balance follows. False when it is
        /// not stored.
        /// </summary>
        public bool Delete(ReceiptHeaderBE receipt)
        {
            if (receipt == null)
                return false;

            ReceiptHeaderBE stored = receipt.Guid != Guid.Empty ? ReceiptHeaderSelect(receipt.Guid) : ReceiptHeaderSelect(receipt.Id);
            if (stored == null)
                return false;

            _currentDb.ExecuteCommand(
                "UPDATE ReceiptsHeaders SET Deleted = 1, StatusReason = @p_reason WHERE Guid = @p_guid;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_reason", string.IsNullOrEmpty(receipt.StatusReason) ? (stored.StatusReason ?? string.Empty) : receipt.StatusReason),
                    _currentDb.CreateParameter("@p_guid", stored.Guid.ToString())
                });
            receipt.Deleted = true;

            UpdateDueValues(stored.ReceiptBodyList);
            new CheckingAccountCustomerProvider(_currentDb).Delete(stored.Number, stored.SerieId, stored.DocumentTypeId);
            RefreshBalance(stored.EntityKeyId);
            return true;
        }

        /// <summary>
        /// Stores how many copies of the receipt were printed.
        /// </summary>
        public bool SetNumbersCopies(int documentTypeId, int serieId, int number, int numberCopies)
        {
            return _currentDb.ExecuteCommand("UPDATE ReceiptsHeaders SET NumberCopies = @p_numberCopies WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;",
                _currentDb.CreateParameter("@p_numberCopies", numberCopies),
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId),
                _currentDb.CreateParameter("@p_serieId", serieId),
                _currentDb.CreateParameter("@p_number", number)) > 0;
        }

        private void InsertHeader(ReceiptHeaderBE receipt)
        {
            _currentDb.ExecuteCommand(
                @"INSERT INTO ReceiptsHeaders (DocumentTypeId, SerieId, Number, OsDate, CreationDate, CreationUserId, EntityKeyId, EntityDescription,
                    EntityAddress, EntityPostalCode, EntityCity, EntityState, EntityVat, CurrencyId, CurrencyRate, DiscountPercentage, DiscountValue,
                    Total, Obs, Deleted, TotalIncome, TotalTaxes, StatusReason, NumDocCx, Terminal, NumberCopies, OtherValues, Guid, ClientVat,
                    CheckSum, Shift, EntityAddressId, DiscountOnNetAmount, ATCUD, SyncStamp)
                  VALUES (@p_documentTypeId, @p_serieId, @p_number, @p_osDate, @p_creationDate, @p_creationUserId, @p_entityKeyId, @p_entityDescription,
                    @p_entityAddress, @p_entityPostalCode, @p_entityCity, @p_entityState, @p_entityVat, @p_currencyId, @p_currencyRate, @p_discountPercentage,
                    @p_discountValue, @p_total, @p_obs, @p_deleted, @p_totalIncome, @p_totalTaxes, @p_statusReason, @p_numDocCx, @p_terminal, @p_numberCopies,
                    @p_otherValues, @p_guid, @p_clientVat, @p_checkSum, @p_shift, @p_entityAddressId, @p_discountOnNetAmount, @p_atcud, @p_syncStamp);",
                HeaderParameters(receipt));

            var row = _currentDb.GetDataRow("SELECT Id FROM ReceiptsHeaders WHERE Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", receipt.Guid.ToString()) });
            receipt.Id = row != null ? Convert.ToInt32(row["Id"]) : 0;
        }

        private void UpdateHeader(ReceiptHeaderBE receipt)
        {
            _currentDb.ExecuteCommand(
                @"UPDATE ReceiptsHeaders SET DocumentTypeId = @p_documentTypeId, SerieId = @p_serieId, Number = @p_number, OsDate = @p_osDate,
                    CreationDate = @p_creationDate, CreationUserId = @p_creationUserId, EntityKeyId = @p_entityKeyId, EntityDescription = @p_entityDescription,
                    EntityAddress = @p_entityAddress, EntityPostalCode = @p_entityPostalCode, EntityCity = @p_entityCity, EntityState = @p_entityState,
                    EntityVat = @p_entityVat, CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate, DiscountPercentage = @p_discountPercentage,
                    DiscountValue = @p_discountValue, Total = @p_total, Obs = @p_obs, Deleted = @p_deleted, TotalIncome = @p_totalIncome,
                    TotalTaxes = @p_totalTaxes, StatusReason = @p_statusReason, NumDocCx = @p_numDocCx, Terminal = @p_terminal,
                    NumberCopies = @p_numberCopies, OtherValues = @p_otherValues, ClientVat = @p_clientVat, CheckSum = @p_checkSum, Shift = @p_shift,
                    EntityAddressId = @p_entityAddressId, DiscountOnNetAmount = @p_discountOnNetAmount, ATCUD = @p_atcud, SyncStamp = @p_syncStamp
                  WHERE Guid = @p_guid;",
                HeaderParameters(receipt));
        }

        private IDbDataParameter[] HeaderParameters(ReceiptHeaderBE receipt)
        {
            DateTime creation = receipt.CreationDate == DateTime.MinValue ? DateTime.Now : receipt.CreationDate;
            DateTime osDate = receipt.OsDate == DateTime.MinValue ? creation : receipt.OsDate;
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_documentTypeId", receipt.DocumentTypeId),
                _currentDb.CreateParameter("@p_serieId", receipt.SerieId),
                _currentDb.CreateParameter("@p_number", receipt.Number),
                _currentDb.CreateParameter("@p_osDate", osDate),
                _currentDb.CreateParameter("@p_creationDate", creation),
                _currentDb.CreateParameter("@p_creationUserId", receipt.CreationUserId),
                _currentDb.CreateParameter("@p_entityKeyId", receipt.EntityKeyId ?? string.Empty),
                _currentDb.CreateParameter("@p_entityDescription", receipt.EntityDescription ?? string.Empty),
                _currentDb.CreateParameter("@p_entityAddress", receipt.EntityAddress ?? string.Empty),
                _currentDb.CreateParameter("@p_entityPostalCode", receipt.EntityPostalCode ?? string.Empty),
                _currentDb.CreateParameter("@p_entityCity", receipt.EntityCity ?? string.Empty),
                _currentDb.CreateParameter("@p_entityState", receipt.EntityState ?? string.Empty),
                _currentDb.CreateParameter("@p_entityVat", receipt.EntityVat ?? string.Empty),
                _currentDb.CreateParameter("@p_currencyId", receipt.CurrencyId),
                _currentDb.CreateParameter("@p_currencyRate", receipt.CurrencyRate),
                _currentDb.CreateParameter("@p_discountPercentage", receipt.DiscountPercentage),
                _currentDb.CreateParameter("@p_discountValue", receipt.DiscountValue),
                _currentDb.CreateParameter("@p_total", receipt.Total),
                _currentDb.CreateParameter("@p_obs", receipt.Obs ?? string.Empty),
                _currentDb.CreateParameter("@p_deleted", receipt.Deleted),
                _currentDb.CreateParameter("@p_totalIncome", receipt.TotalIncome),
                _currentDb.CreateParameter("@p_totalTaxes", receipt.TotalTaxes),
                _currentDb.CreateParameter("@p_statusReason", receipt.StatusReason ?? string.Empty),
                _currentDb.CreateParameter("@p_numDocCx", receipt.NumDocCx),
                _currentDb.CreateParameter("@p_terminal", receipt.Terminal),
                _currentDb.CreateParameter("@p_numberCopies", receipt.NumberCopies),
                _currentDb.CreateParameter("@p_otherValues", receipt.OtherValues),
                _currentDb.CreateParameter("@p_guid", receipt.Guid.ToString()),
                _currentDb.CreateParameter("@p_clientVat", receipt.ClientVat ?? string.Empty),
                _currentDb.CreateParameter("@p_checkSum", receipt.CheckSum ?? string.Empty),
                _currentDb.CreateParameter("@p_shift", receipt.Shift == 0 ? 1 : receipt.Shift),
                _currentDb.CreateParameter("@p_entityAddressId", receipt.EntityAddressId),
                _currentDb.CreateParameter("@p_discountOnNetAmount", receipt.DiscountOnNetAmount),
                _currentDb.CreateParameter("@p_atcud", receipt.ATCUD ?? string.Empty),
                _currentDb.CreateParameter("@p_syncStamp", DateTime.Now)
            };
        }

        private void DeleteLinesAndPayments(ReceiptHeaderBE stored)
        {
            var taxes = new ReceiptTaxDetailProvider(_currentDb);
            foreach (ReceiptBodyBE body in stored.ReceiptBodyList)
            {
                taxes.Delete(body);
            }
            _currentDb.ExecuteCommand("DELETE FROM ReceiptsBodys WHERE DocumentGuid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", stored.Guid.ToString()) });

            var payments = new ReceiptPaymentDetailProvider(_currentDb);
            foreach (ReceiptPaymentDetailBE payment in stored.ReceiptPaymentDetailList ?? new List<ReceiptPaymentDetailBE>())
            {
                payments.Delete(payment);
            }
        }

        /// <summary>
        /// What each document still owes: its total less withholding, less what the receipts that are
        /// not deleted paid of it (never below zero), rounded to the currency's places.
        /// </summary>
        private void UpdateDueValues(IEnumerable<ReceiptBodyBE> bodies)
        {
            int decimals = GlobalVars.GlobalCurrency != null ? GlobalVars.GlobalCurrency.DecimalPlaces : 2;
            var done = new HashSet<string>();
            foreach (ReceiptBodyBE body in bodies)
            {
                string key = body.DocumentTypeId + "/" + body.SerieId + "/" + body.Number;
                if (!done.Add(key))
                    continue;

                var parameters = new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_documentTypeId", body.DocumentTypeId),
                    _currentDb.CreateParameter("@p_serieId", body.SerieId),
                    _currentDb.CreateParameter("@p_number", body.Number)
                };
                DataRow document = _currentDb.GetDataRow(
                    @"SELECT Total, TotalHoldingTaxes, PaymentType FROM DocumentsHeaders
                      WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;", parameters);
                if (document == null)
                    continue;

                DataRow paid = _currentDb.GetDataRow(
                    @"SELECT SUM(ABS(RB.NetAmount)) AS Paid FROM ReceiptsBodys AS RB INNER JOIN ReceiptsHeaders AS RH ON RH.Guid = RB.DocumentGuid
                      WHERE RH.Deleted = 0 AND RB.DocumentTypeId = @p_documentTypeId AND RB.SerieId = @p_serieId AND RB.Number = @p_number;", parameters);

                decimal toPay = document.GetValueOrFallback<decimal>("Total") - document.GetValueOrFallback<decimal>("TotalHoldingTaxes");
                decimal paidAmount = paid != null ? paid.GetValueOrFallback<decimal>("Paid") : 0m;
                decimal due = Math.Round(Math.Max(0m, Math.Abs(toPay) - paidAmount), decimals, MidpointRounding.AwayFromZero);

                _currentDb.ExecuteCommand(
                    "UPDATE DocumentsHeaders SET DueValue = @p_due WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;",
                    new IDbDataParameter[]
                    {
                        _currentDb.CreateParameter("@p_due", due),
                        _currentDb.CreateParameter("@p_documentTypeId", body.DocumentTypeId),
                        _currentDb.CreateParameter("@p_serieId", body.SerieId),
                        _currentDb.CreateParameter("@p_number", body.Number)
                    });
            }
        }

        /// <summary>
        /// The receipt's movement in the entity's account, as the account rebuild writes it: its
        /// total with the discount, a debit or credit by its type's flow (none for a type off the
        /// account). Then the entity's balance.
        /// </summary>
        private void WriteCheckingAccount(ReceiptHeaderBE receipt)
        {
            var accounts = new CheckingAccountCustomerProvider(_currentDb);
            accounts.Delete(receipt.Number, receipt.SerieId, receipt.DocumentTypeId);

            XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == receipt.DocumentTypeId);
            int flow = type != null ? type.CheckingAccountFlow : 0;
            if (flow == 1 || flow == 2)
            {
                DateTime date = receipt.CreationDate == DateTime.MinValue ? DateTime.Now : receipt.CreationDate;
                accounts.Save(new CheckingAccountCustomersBE
                {
                    CustomerKeyId = receipt.EntityKeyId ?? string.Empty,
                    CustomerName = receipt.EntityDescription ?? string.Empty,
                    RegisterDate = date,
                    ExpirationDate = date,
                    DocNumber = receipt.Number,
                    SerieId = receipt.SerieId,
                    DocumentTypeId = receipt.DocumentTypeId,
                    Description = type.Description ?? string.Empty,
                    Total = receipt.Total + receipt.DiscountValue,
                    CurrencyId = receipt.CurrencyId,
                    CurrencyRate = receipt.CurrencyRate,
                    Type = flow == 1 ? "D" : "C"
                }, true);
            }
            RefreshBalance(receipt.EntityKeyId);
        }

        /// <summary>
        /// The entity's balance from its account movements, stored and in the loaded entities.
        /// </summary>
        private void RefreshBalance(string entityKeyId)
        {
            if (string.IsNullOrEmpty(entityKeyId))
                return;

            decimal balance = new CheckingAccountCustomerProvider(_currentDb).GetCustomerBalance(entityKeyId);
            _currentDb.ExecuteCommand("UPDATE Entities SET Balance = @p_balance WHERE KeyId = @p_keyId;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_balance", balance),
                    _currentDb.CreateParameter("@p_keyId", entityKeyId)
                });

            if (GlobalVars.GlobalDictionaryEntities != null && GlobalVars.GlobalDictionaryEntities.TryGetValue(entityKeyId, out Entity loaded) && loaded != null)
                loaded.Balance = balance;
        }

        private static Guid ParseGuid(string text)
        {
            return Guid.TryParse(text, out Guid guid) ? guid : Guid.Empty;
        }

        private static ReceiptHeaderBE HeaderFill(DataRow row)
        {
            return new ReceiptHeaderBE
            {
                Id = row.GetValueOrFallback<int>("Id"),
                Guid = ParseGuid(row.GetValueOrFallback<string>("Guid")),
                DocumentTypeId = row.GetValueOrFallback<int>("DocumentTypeId"),
                SerieId = row.GetValueOrFallback<int>("SerieId"),
                Number = row.GetValueOrFallback<int>("Number"),
                ATCUD = row.GetValueOrFallback<string>("ATCUD"),
                OsDate = row.GetValueOrFallback<DateTime>("OsDate"),
                CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                CreationUserId = row.GetValueOrFallback<int>("CreationUserId"),
                Terminal = row.GetValueOrFallback<int>("Terminal"),
                NumDocCx = row.GetValueOrFallback<int>("NumDocCx"),
                Shift = row.GetValueOrFallback<int>("Shift"),
                NumberCopies = row.GetValueOrFallback<int>("NumberCopies"),
                EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId"),
                EntityDescription = row.GetValueOrFallback<string>("EntityDescription"),
                EntityAddress = row.GetValueOrFallback<string>("EntityAddress"),
                EntityPostalCode = row.GetValueOrFallback<string>("EntityPostalCode"),
                EntityCity = row.GetValueOrFallback<string>("EntityCity"),
                EntityState = row.GetValueOrFallback<string>("EntityState"),
                EntityVat = row.GetValueOrFallback<string>("EntityVat"),
                EntityAddressId = row.GetValueOrFallback<int>("EntityAddressId"),
                ClientVat = row.GetValueOrFallback<string>("ClientVat"),
                CurrencyId = row.GetValueOrFallback("CurrencyId", 1),
                CurrencyRate = row.GetValueOrFallback("CurrencyRate", 1m),
                DiscountPercentage = row.GetValueOrFallback<decimal>("DiscountPercentage"),
                DiscountValue = row.GetValueOrFallback<decimal>("DiscountValue"),
                DiscountOnNetAmount = row.GetValueOrFallback<bool>("DiscountOnNetAmount"),
                OtherValues = row.GetValueOrFallback<decimal>("OtherValues"),
                TotalIncome = row.GetValueOrFallback<decimal>("TotalIncome"),
                TotalTaxes = row.GetValueOrFallback<decimal>("TotalTaxes"),
                Total = row.GetValueOrFallback<decimal>("Total"),
                Obs = row.GetValueOrFallback<string>("Obs"),
                Deleted = row.GetValueOrFallback<bool>("Deleted"),
                StatusReason = row.GetValueOrFallback<string>("StatusReason"),
                CheckSum = row.GetValueOrFallback<string>("CheckSum"),
                DocumentTypeShortDescriptionHolder = row.GetValueOrFallback<string>("DocumentTypeShortDescriptionHolder"),
                InvoiceTypeHolder = row.GetValueOrFallback<string>("InvoiceTypeHolder")
            };
        }
    }
}
