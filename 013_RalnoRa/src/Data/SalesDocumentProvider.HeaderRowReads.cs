using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// The header held by a row of a header select; with readClosed the row's Closed column
        /// is read too.
        /// </summary>
        private static DocumentHeaderBE DocumentHeaderBuild(DataRow dr, bool readClosed)
        {
            DocumentHeaderBE header = MySqlDA.GetFromDataRow(dr);
            if (readClosed && !dr.IsNull("Closed"))
            {
                header.Closed = Convert.ToBoolean(dr["Closed"]);
            }
            return header;
        }

        /// <summary>
        /// The document line held by a row of a line table select.
        /// </summary>
        private static DocumentBodyBE GetDocumentBodyFromDataRow(DataRow dr)
        {
            return DataRowMapper.Fill<DocumentBodyBE>(dr);
        }
        /// <summary>
        /// The header with this number, series and type in the given header table, or null.
        /// </summary>
        private DocumentHeaderBE DocumentHeaderSelect(int number, int serieId, int documentTypeId, string dataTable)
        {
            return _currentDb.DocumentHeaderSelect(number, serieId, documentTypeId, dataTable);
        }

        /// <summary>
        /// The inner select of a header query over the given header table; a where clause may
        /// follow it.
        /// </summary>
        private static string GetHeaderSelectQuery(string dataTable)
        {
            return "SELECT * FROM " + dataTable + " ";
        }

        /// <summary>
        /// As GetUnconvertedDocumentHeaders(where), leaving out with excludePaid the documents
        /// paid in full.
        /// </summary>
        private List<DocumentHeaderBE> GetUnconvertedDocumentHeaders(string where, bool excludePaid)
        {
            List<DocumentHeaderBE> headers = GetUnconvertedDocumentHeaders(where);
            return excludePaid && headers != null ? headers.Where(h => h.PaidAmount < h.Total).ToList() : headers;
        }
    }
}
