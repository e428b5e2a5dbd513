using System;
using System.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads receipts (ReceiptsHeaders and their lines in ReceiptsBodys).
    /// </summary>
    public class ReceiptDocumentProvider
    {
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
                @"SELECT COUNT(receiptsbodys.Id) AS count FROM receiptsbodys INNER JOIN receiptsheaders ON receiptsheaders.Id = receiptsbodys.IdHeader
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
            var row = _currentDb.GetDataRow(
                @"SELECT RH.*, DT.KeyId AS DocumentTypeShortDescriptionHolder, DT.InvoiceType AS InvoiceTypeHolder
                  FROM ReceiptsHeaders AS RH LEFT JOIN XConfigDocumentsTypes AS DT ON DT.Id = RH.DocumentTypeId
                  WHERE RH.Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", guid.ToString()) });
            if (row == null)
                return null;

            var header = new ReceiptHeaderBE
            {
                Id = row.GetValueOrFallback<int>("Id"),
                Guid = guid,
                DocumentTypeId = row.GetValueOrFallback<int>("DocumentTypeId"),
                SerieId = row.GetValueOrFallback<int>("SerieId"),
                Number = row.GetValueOrFallback<int>("Number"),
                ATCUD = row.GetValueOrFallback<string>("ATCUD"),
                OsDate = row.GetValueOrFallback<DateTime>("OsDate"),
                CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                CreationUserId = row.GetValueOrFallback<int>("CreationUserId"),
                Terminal = row.GetValueOrFallback<int>("Terminal"),
                EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId"),
                EntityDescription = row.GetValueOrFallback<string>("EntityDescription"),
                EntityAddress = row.GetValueOrFallback<string>("EntityAddress"),
                EntityPostalCode = row.GetValueOrFallback<string>("EntityPostalCode"),
                EntityCity = row.GetValueOrFallback<string>("EntityCity"),
                EntityState = row.GetValueOrFallback<string>("EntityState"),
                EntityVat = row.GetValueOrFallback<string>("EntityVat"),
                CurrencyId = row.GetValueOrFallback("CurrencyId", 1),
                CurrencyRate = row.GetValueOrFallback("CurrencyRate", 1m),
                DiscountPercentage = row.GetValueOrFallback<decimal>("DiscountPercentage"),
                DiscountValue = row.GetValueOrFallback<decimal>("DiscountValue"),
                Total = row.GetValueOrFallback<decimal>("Total"),
                Obs = row.GetValueOrFallback<string>("Obs"),
                Deleted = row.GetValueOrFallback<bool>("Deleted"),
                StatusReason = row.GetValueOrFallback<string>("StatusReason"),
                CheckSum = row.GetValueOrFallback<string>("CheckSum"),
                DocumentTypeShortDescriptionHolder = row.GetValueOrFallback<string>("DocumentTypeShortDescriptionHolder"),
                InvoiceTypeHolder = row.GetValueOrFallback<string>("InvoiceTypeHolder")
            };
            header.ReceiptBodyList = new ReceiptDocumentDetailProvider(_currentDb).GetAll(header, false);
            return header;
        }
    }
}
