using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SyncServer.MobileEntities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes rows of the mobileexternalpaymentdetails table: the card data of payments
    /// taken on a smart POS, one row per payment, keyed by Guid. Failures are logged and rethrown.
    /// </summary>
    public class MobileExternalPaymentDetailProvider
    {
        private readonly DbUniversal _currentDb;

        public MobileExternalPaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Inserts the details (isNew) or updates the rows with their Guids.
        /// </summary>
        public void Save(List<MobileExternalPaymentDetail> details, bool isNew)
        {
            const string insert = @"
    INSERT INTO mobileexternalpaymentdetails (
        Guid, DocumentGuid, TransactionId, Total, PaymentTypeId, CompletedAt, AuthorizationCode, CardBrandName,
        MerchantDocumentNumber, AcquirerPaymentMethod, AcquirerDocumentNumber, AcquirerName, TerminalId, Instalment
    )
    VALUES (
        @p_guid, @p_documentGuid, @p_transactionId, @p_total, @p_paymentTypeId, @p_completedAt, @p_authorizationCode, @p_cardBrandName,
        @p_merchantDocumentNumber, @p_acquirerPaymentMethod, @p_acquirerDocumentNumber, @p_acquirerName, @p_terminalId, @p_instalment
    );";
            const string update = @"
    UPDATE mobileexternalpaymentdetails
    SET DocumentGuid = @p_documentGuid,
    TransactionId = @p_transactionId,
    Total = @p_total,
    PaymentTypeId = @p_paymentTypeId,
    CompletedAt = @p_completedAt,
    AuthorizationCode = @p_authorizationCode,
    CardBrandName = @p_cardBrandName,
    MerchantDocumentNumber = @p_merchantDocumentNumber,
    AcquirerPaymentMethod = @p_acquirerPaymentMethod,
    AcquirerDocumentNumber = @p_acquirerDocumentNumber,
    AcquirerName = @p_acquirerName,
    TerminalId = @p_terminalId,
    Instalment = @p_instalment
    WHERE Guid = @p_guid;";

            try
            {
                foreach (MobileExternalPaymentDetail detail in details)
                {
                    _currentDb.ExecuteCommand(isNew ? insert : update,
                        _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()),
                        _currentDb.CreateParameter("@p_documentGuid", detail.DocumentGuid.ToString()),
                        _currentDb.CreateParameter("@p_transactionId", detail.TransactionId),
                        _currentDb.CreateParameter("@p_total", detail.Total),
                        _currentDb.CreateParameter("@p_paymentTypeId", detail.MobilePaymentType?.Id ?? 0),
                        _currentDb.CreateParameter("@p_completedAt", detail.CompletedAt.UtcDateTime),
                        _currentDb.CreateParameter("@p_authorizationCode", detail.AuthorizationCode),
                        _currentDb.CreateParameter("@p_cardBrandName", detail.CardBrandName),
                        _currentDb.CreateParameter("@p_merchantDocumentNumber", detail.MerchantDocumentNumber),
                        _currentDb.CreateParameter("@p_acquirerPaymentMethod", detail.AcquirerPaymentMethod),
                        _currentDb.CreateParameter("@p_acquirerDocumentNumber", detail.AcquirerDocumentNumber),
                        _currentDb.CreateParameter("@p_acquirerName", detail.AcquirerName),
                        _currentDb.CreateParameter("@p_terminalId", detail.TerminalId),
                        _currentDb.CreateParameter("@p_instalment", detail.Instalment));
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// The detail with this Guid, or null when there is none.
        /// </summary>
        public MobileExternalPaymentDetail Get(Guid guid)
        {
            const string query = @"
    SELECT *
    FROM mobileexternalpaymentdetails
    WHERE Guid = @p_guid;";

            try
            {
                DataRow row = _currentDb.GetDataRow(query, _currentDb.CreateParameter("@p_guid", guid.ToString()));
                if (row == null)
                {
                    return null;
                }

                return new MobileExternalPaymentDetail
                {
                    Guid = row.GetGuidOrFallback("Guid"),
                    DocumentGuid = row.GetGuidOrFallback("DocumentGuid"),
                    TransactionId = row.GetValueOrFallback<string>("TransactionId"),
                    Total = row.GetValueOrFallback<double>("Total"),
                    MobilePaymentType = new MobilePaymentType { Id = row.GetValueOrFallback<int>("PaymentTypeId") },
                    CompletedAt = new DateTimeOffset(DateTime.SpecifyKind(row.GetValueOrFallback<DateTime>("CompletedAt"), DateTimeKind.Utc)),
                    AuthorizationCode = row.GetValueOrFallback<string>("AuthorizationCode"),
                    CardBrandName = row.GetValueOrFallback<string>("CardBrandName"),
                    MerchantDocumentNumber = row.GetValueOrFallback<string>("MerchantDocumentNumber"),
                    AcquirerPaymentMethod = row.GetValueOrFallback<string>("AcquirerPaymentMethod"),
                    AcquirerDocumentNumber = row.GetValueOrFallback<string>("AcquirerDocumentNumber"),
                    AcquirerName = row.GetValueOrFallback<string>("AcquirerName"),
                    TerminalId = row.GetValueOrFallback<string>("TerminalId"),
                    Instalment = row.GetValueOrFallback<int>("Instalment")
                };
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }
    }
}
