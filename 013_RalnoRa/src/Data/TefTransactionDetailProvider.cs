/*
 * Stores and reads TEF transaction detail rows in the teftransactiondetails table through one
 * DbUniversal handle. Every public method builds named parameters with CreateParameter and runs a
 * fixed SQL text. Reads turn each DataRow into a TefTransactionDetail through
 * GetTransactionDetailByDataRow, the one place where column names map to properties. Rows can be
 * found by their own Guid, by DocumentGuid or by TefCounter, and status updates change every row
 * of a document or of a TefCounter value at once. Each method logs any exception and rethrows it
 * with a bare throw, which keeps the original stack trace for the caller.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.Tef;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class TefTransactionDetailProvider
    {
        /// <summary>
        /// Database handle used by every query of this instance; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Uses the given handle for every query, so the provider can run against a connection
        /// chosen by the caller.
        /// </summary>
        public TefTransactionDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Reads Db.CurrentDatabase once, at construction, and keeps that handle; a later change to
        /// that property does not affect an existing instance.
        /// </summary>
        public TefTransactionDetailProvider() : this(Db.CurrentDatabase) { }

        /// <summary>
        /// Writes one detail row: isNew true inserts a full row, and false updates the row whose
        /// Guid matches. It returns true when the database reports at least one affected row, so an
        /// update for a Guid that is not stored returns false instead of throwing.
        /// </summary>
        public bool Save(TefTransactionDetail transactionDetail, bool isNew)
        {
            try
            {
                // Both statements use the same sixteen parameters, and TefOperation is stored as
                // its int value. The UPDATE never refers to @p_documentGuid, so Save never changes
                // a stored row's DocumentGuid or Guid after the insert.
                var p = new[]
                {
                    _currentDb.CreateParameter("@p_guid", transactionDetail.Guid),
                    _currentDb.CreateParameter("@p_documentGuid", transactionDetail.DocumentGuid),
                    _currentDb.CreateParameter("@p_createdAt", transactionDetail.CreatedAt),
                    _currentDb.CreateParameter("@p_amount", transactionDetail.Amount),
                    _currentDb.CreateParameter("@p_invoiceIdentification", transactionDetail.InvoiceIdentification),
                    _currentDb.CreateParameter("@p_nsu", transactionDetail.Nsu),
                    _currentDb.CreateParameter("@p_hostNsu", transactionDetail.HostNsu),
                    _currentDb.CreateParameter("@p_status", transactionDetail.Status),
                    _currentDb.CreateParameter("@p_tefOperation", (int)transactionDetail.TefOperation),
                    _currentDb.CreateParameter("@p_acquirerCnpj", transactionDetail.AcquirerCnpj),
                    _currentDb.CreateParameter("@p_cardBrand", transactionDetail.CardBrand),
                    _currentDb.CreateParameter("@p_authorizationCode", transactionDetail.AuthorizationCode),
                    _currentDb.CreateParameter("@p_paymentTypeId", transactionDetail.PaymentTypeId),
                    _currentDb.CreateParameter("@p_totalServiceTax", transactionDetail.TotalServiceTax),
                    _currentDb.CreateParameter("@p_userId", transactionDetail.UserId),
                    _currentDb.CreateParameter("@p_tefCounter", transactionDetail.TefCounter)
                };

                // GetQuery is a local function declared below this return; C# allows calling it
                // before its declaration in the same block, and it reads isNew from the enclosing
                // method.
                return _currentDb.ExecuteCommand(GetQuery(), p) > 0;

                string GetQuery()
                {
                    if (isNew)
                    {
                        return @"
    INSERT INTO teftransactiondetails (
        Guid, DocumentGuid, CreatedAt, Amount, InvoiceIdentification, Nsu, HostNsu, Status, TefOperation, 
        AcquirerCnpj, CardBrand, AuthorizationCode, PaymentTypeId, TotalServiceTax, UserId, TefCounter
    )
    VALUES ( 
        @p_guid, @p_documentGuid, @p_createdAt, @p_amount, @p_invoiceIdentification, @p_nsu, @p_hostNsu, @p_status, @p_tefOperation,
        @p_acquirerCnpj, @p_cardBrand, @p_authorizationCode, @p_paymentTypeId, @p_totalServiceTax, @p_userId, @p_tefCounter
    );";
                    }
                    else
                    {
                        // Keyed on Guid, this rewrites every other column except DocumentGuid.
                        // Pass the full current object, because any property left at its default
                        // overwrites the stored value.
                        return @"
    UPDATE teftransactiondetails
    SET CreatedAt = @p_createdAt,
    Amount = @p_amount,
    InvoiceIdentification = @p_invoiceIdentification,
    Nsu = @p_nsu,
    HostNsu = @p_hostNsu,
    Status = @p_status,
    TefOperation = @p_tefOperation,
    AcquirerCnpj = @p_acquirerCnpj,
    CardBrand = @p_cardBrand,
    AuthorizationCode = @p_authorizationCode,
    PaymentTypeId = @p_paymentTypeId,
    TotalServiceTax = @p_totalServiceTax,
    UserId = @p_userId,
    TefCounter = @p_tefCounter
    WHERE Guid = @p_guid;";
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Returns the detail with the latest CreatedAt in the whole table, whatever document it
        /// belongs to. When several rows share that instant, LIMIT 1 picks one of them in no
        /// defined order. An empty table matches nothing, because MAX gives NULL and CreatedAt =
        /// NULL is never true.
        /// </summary>
        public TefTransactionDetail GetLastTransaction()
        {
            const string query = @"
    SELECT * 
    FROM teftransactiondetails 
    WHERE CreatedAt = (SELECT MAX(CreatedAt) FROM teftransactiondetails)
    LIMIT 1;";

            try
            {
                return GetTransactionDetailByDataRow(_currentDb.GetDataRow(query));
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Lists every detail of one document, in whatever order the database returns them, with
        /// the Guid bound as its string form. An empty list means no row matched.
        /// </summary>
        public List<TefTransactionDetail> GetAll(Guid documentGuid)
        {
            try
            {
                const string query = @"
    SELECT * 
    FROM teftransactiondetails 
    WHERE DocumentGuid = @p_documentGuid;";

                var p = _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString());
                var rows = _currentDb.GetDataTable(query, p);

                var result = new List<TefTransactionDetail>();
                foreach (DataRow dataRow in rows?.Rows)
                {
                    result.Add(GetTransactionDetailByDataRow(dataRow));
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
        
        /// <summary>
        /// The fiscalReceipt argument is compared with the TefCounter column, so this lists every
        /// detail that carries that counter value.
        /// </summary>
        public List<TefTransactionDetail> GetAll(int fiscalReceipt)
        {
            try
            {
                const string query = @"
    SELECT * 
    FROM teftransactiondetails 
    WHERE TefCounter = @p_fiscalReceipt;";

                var p = _currentDb.CreateParameter("@p_fiscalReceipt", fiscalReceipt);
                var rows = _currentDb.GetDataTable(query, p);

                var result = new List<TefTransactionDetail>();
                foreach (DataRow dataRow in rows?.Rows)
                {
                    result.Add(GetTransactionDetailByDataRow(dataRow));
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Looks up one detail by its own Guid, bound as a string; a missing row reaches
        /// GetTransactionDetailByDataRow as whatever GetDataRow returns for no match.
        /// </summary>
        public TefTransactionDetail Get(Guid guid)
        {
            const string query = @"
    SELECT * 
    FROM teftransactiondetails 
    WHERE Guid = @p_guid;";

            try
            {
                var p = _currentDb.CreateParameter("@p_guid", guid.ToString());
                return GetTransactionDetailByDataRow(_currentDb.GetDataRow(query, p));
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
        
        /// <summary>
        /// Sets the same status, stored as the enum's int value, on every detail row of the
        /// document. It returns true when the database reports at least one affected row and false
        /// when the document has no rows.
        /// </summary>
        public bool UpdateStatus(Guid documentGuid, TefTransactionStatus status)
        {
            const string query = @"
    UPDATE teftransactiondetails
    SET Status = @p_status
    WHERE DocumentGuid = @p_documentGuid;";

            try
            {
                var p = new []
                {
                    _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString()),
                    _currentDb.CreateParameter("@p_status", (int)status)
                };

                return _currentDb.ExecuteCommand(query, p) > 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
        
        /// <summary>
        /// Works like the document overload, but selects rows by TefCounter, so all details that
        /// share one counter value change together.
        /// </summary>
        public bool UpdateStatus(int fiscalReceipt, TefTransactionStatus status)
        {
            const string query = @"
    UPDATE teftransactiondetails
    SET Status = @p_status
    WHERE TefCounter = @p_fiscalReceipt;";

            try
            {
                var p = new []
                {
                    _currentDb.CreateParameter("@p_fiscalReceipt", fiscalReceipt),
                    _currentDb.CreateParameter("@p_status", (int)status)
                };

                return _currentDb.ExecuteCommand(query, p) > 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Returns one detail of the document. When there are several, LIMIT 1 without ORDER BY
        /// leaves unspecified which one comes back, so use GetAll when more than one can exist.
        /// </summary>
        public TefTransactionDetail GetByDocumentGuid(Guid documentGuid)
        {
            const string query = @"
    SELECT * 
    FROM teftransactiondetails 
    WHERE DocumentGuid = @p_documentGuid
    LIMIT 1;";

            try
            {
                var param = _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString());
                return GetTransactionDetailByDataRow(_currentDb.GetDataRow(query, param));
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Returns one tuple per PaymentTypeId. The cashier condition holds when at least one
        /// session with no EndDate started at or before the ledger line. With two open sessions,
        /// the earlier StartDate is therefore the cut-off, and with no open session the list is
        /// empty.
        /// </summary>
        public List<(int paymentType, decimal amount)> GetTefTotalsByPaymentType()
        {
            // Sums the ledger amounts, not the TEF amounts, for documents that have any TEF row.
            // Each ledger line is counted once, however many TEF rows or open sessions match it.
            const string query = @"
    SELECT SUM(b.Amount) as Total, b.PaymentTypeId as PaymentTypeId 
    FROM businessaccountledger b
    WHERE EXISTS (SELECT 1 FROM teftransactiondetails td WHERE td.DocumentGuid = b.DocumentGuid)
    AND EXISTS (SELECT 1 FROM cashieraccountsession c WHERE c.EndDate IS NULL 
        AND b.CreationDate >= c.StartDate)
    GROUP BY b.PaymentTypeId;";

            var result = new List<(int paymentType, decimal amount)>();

            try
            {
                var tefTransactions = _currentDb.GetDataTable(query);
                foreach (DataRow dataRow in tefTransactions?.Rows)
                {
                    // These names must match the column aliases Total and PaymentTypeId given in
                    // the query above.
                    var paymentType = dataRow.GetValueOrFallback<int>("PaymentTypeId");
                    var amount = dataRow.GetValueOrFallback<decimal>("Total");
                    result.Add((paymentType, amount));
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Maps one row to an entity for every read in this class, and gives null for a null row so
        /// callers can pass GetDataRow's result straight through. Status and TefOperation are read
        /// as ints and cast to their enums without a range check, so an unknown stored number
        /// becomes an undefined enum value.
        /// </summary>
        private TefTransactionDetail GetTransactionDetailByDataRow(DataRow dataRow)
        {
            if (dataRow == null)
            {
                return null;
            }
            
            return new TefTransactionDetail
            {
                Guid = dataRow.GetGuidOrFallback("Guid"),
                DocumentGuid = dataRow.GetGuidOrFallback("DocumentGuid"),
                CreatedAt = dataRow.GetValueOrFallback<DateTime>("CreatedAt"),
                Amount = dataRow.GetValueOrFallback<decimal>("Amount"),
                InvoiceIdentification = dataRow.GetValueOrFallback<string>("InvoiceIdentification"),
                Nsu = dataRow.GetValueOrFallback<string>("Nsu"),
                HostNsu = dataRow.GetValueOrFallback<string>("HostNsu"),
                Status = (TefTransactionStatus)dataRow.GetValueOrFallback<int>("Status"),
                TefOperation = (TefOperation)dataRow.GetValueOrFallback<int>("TefOperation"),
                AcquirerCnpj = dataRow.GetValueOrFallback<string>("AcquirerCnpj"),
                CardBrand = dataRow.GetValueOrFallback<string>("CardBrand"),
                AuthorizationCode = dataRow.GetValueOrFallback<string>("AuthorizationCode"),
                PaymentTypeId = dataRow.GetValueOrFallback<int>("PaymentTypeId"),
                TotalServiceTax = dataRow.GetValueOrFallback<decimal>("TotalServiceTax"),
                UserId = dataRow.GetValueOrFallback<int>("UserId"),
                TefCounter = dataRow.GetValueOrFallback<int>("TefCounter")
            };
        }
    }
}
