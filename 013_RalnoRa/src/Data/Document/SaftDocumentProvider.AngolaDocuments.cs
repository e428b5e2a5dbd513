using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        /// <summary>
        /// The lines of one document, read from the given table (issued, manual or cancelled
        /// lines).
        /// </summary>
        public List<DocumentBodyBE> GetAllHeaderDocumentBodyForSAFT(int documentTypeId, int serieId, int number, string dataTable)
        {
            return _currentDb.GetAllHeaderDocumentBody(documentTypeId, serieId, number, dataTable);
        }

        /// <summary>
        /// The issued documents of the given invoice types (written quoted, as for an SQL list:
        /// "'FT'") created between the two days, both included.
        /// </summary>
        public List<DocumentHeaderBE> GetAODocumentsBetween(DateTime startDate, DateTime endDate, string[] invoiceTypes)
        {
            DataTable table = _currentDb.GetDataTable("Select * From DocumentsHeaders Where " + InvoiceTypesFilter(startDate, endDate, invoiceTypes, "", out IDbDataParameter[] parameters) +
                                                      " Order By CreationDate, DocumentTypeId, SerieId, Number;", parameters);
            return table == null ? new List<DocumentHeaderBE>() : table.Rows.Cast<DataRow>().Select(MySqlDA.GetFromDataRow).ToList();
        }

        /// <summary>
        /// The lines of the documents GetAODocumentsBetween returns for the same arguments.
        /// </summary>
        public List<DocumentBodyBE> GetAOLinesDocumentsBetween(DateTime startDate, DateTime endDate, string[] invoiceTypes)
        {
            DataTable table = _currentDb.GetDataTable("Select b.* From DocumentsBodys b Inner Join DocumentsHeaders h On h.DocumentTypeId = b.DocumentTypeId And h.SerieId = b.SerieId And h.Number = b.Number Where " +
                                                      InvoiceTypesFilter(startDate, endDate, invoiceTypes, "h.", out IDbDataParameter[] parameters) + " Order By b.DocumentTypeId, b.SerieId, b.Number, b.Id;", parameters);
            return table == null ? new List<DocumentBodyBE>() : table.Rows.Cast<DataRow>().Select(DataRowMapper.Fill<DocumentBodyBE>).ToList();
        }

        private string InvoiceTypesFilter(DateTime startDate, DateTime endDate, string[] invoiceTypes, string alias, out IDbDataParameter[] parameters)
        {
            List<IDbDataParameter> list = new List<IDbDataParameter>
            {
                _currentDb.CreateParameter("@p_from", startDate.Date),
                _currentDb.CreateParameter("@p_to", endDate.Date.AddDays(1))
            };
            List<string> names = new List<string>();
            foreach (string type in invoiceTypes ?? new string[0])
            {
                names.Add("@p_type" + names.Count);
                list.Add(_currentDb.CreateParameter(names[names.Count - 1], type.Trim('\'')));
            }
            parameters = list.ToArray();
            return alias + "CreationDate >= @p_from And " + alias + "CreationDate < @p_to" +
                   (names.Count > 0 ? " And " + alias + "InvoiceType In (" + string.Join(", ", names) + ")" : string.Empty);
        }
    }
}
