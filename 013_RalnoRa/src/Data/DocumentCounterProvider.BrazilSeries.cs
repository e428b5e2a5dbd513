using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Series checks of the Brazilian fiscal documents, whose numbers run per series: a series
    /// used by the counters of two document types would issue the same number twice.
    /// </summary>
    public partial class DocumentCounterProvider
    {
        /// <summary>
        /// How many sales document types have already issued numbers on this series.
        /// </summary>
        public int CountSaleDocumentsCounterUsingSerie(int serieId)
        {
            const string query = @"SELECT COUNT(DISTINCT c.DocumentId) FROM XConfigDocumentsCounters c
                INNER JOIN XConfigDocumentsTypes t ON t.Id = c.DocumentId
                WHERE c.SerieId = @p_serieId AND t.DocumentType = @p_documentType AND c.Counter > 0;";

            try
            {
                return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query,
                    _currentDb.CreateParameter("@p_serieId", serieId),
                    _currentDb.CreateParameter("@p_documentType", (int)EDocumentType.Sales)));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// True when another document type of the same fiscal document (NF-e: natures NFE, NFV, NC
        /// and ND; NFC-e: FT, FR and FS) has issued numbers on this series. Other fiscal documents
        /// have no such check.
        /// </summary>
        public bool HasSeriesConflictWithOtherBRDocument(BRDocumentType documentType, int serieId, int documentTypeId)
        {
            string[] natures = documentType switch
            {
                BRDocumentType.NFe => new[] { "NFE", "NFV", "NC", "ND" },
                BRDocumentType.NFCe => new[] { "FT", "FR", "FS" },
                _ => new string[0]
            };
            if (natures.Length == 0)
            {
                return false;
            }

            var parameters = new List<IDbDataParameter>
            {
                _currentDb.CreateParameter("@p_serieId", serieId),
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId)
            };
            parameters.AddRange(natures.Select((n, i) => (IDbDataParameter)_currentDb.CreateParameter("@p_nature" + i, n)));

            string query = @"SELECT COUNT(*) FROM XConfigDocumentsCounters c
                INNER JOIN XConfigDocumentsTypes t ON t.Id = c.DocumentId
                WHERE c.SerieId = @p_serieId AND c.DocumentId <> @p_documentTypeId AND c.Counter > 0
                AND UPPER(t.InvoiceType) IN (" + string.Join(", ", natures.Select((n, i) => "@p_nature" + i)) + ");";

            try
            {
                return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, parameters.ToArray())) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
    

        /// <summary>
        /// Sets the counter's last number by hand (the next document takes number + 1), dated with
        /// the session date and the machine's time; the checksum is written again with it.
        /// </summary>
        public void OverrideCounter(XConfigDocumentsCountersBE counter, int number, DateTime sessionDate, DateTime osDate)
        {
            counter.Counter = number;
            counter.LastIncrementDate = sessionDate;
            counter.LastOsDate = osDate;
            Save(counter, false);
        }
    }
}
