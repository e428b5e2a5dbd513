/*
 * Builds SQL filter text from a DocumentSelectionCriteria and reads document or receipt headers
 * with it. GetHeaderConditions turns the criteria into a WHERE clause over unqualified header
 * columns, and GetAllHeaders(criteria) passes that clause to the string overload of GetAllHeaders.
 * The other two GetAllHeaders overloads build their own clause from dates and ids. GetAllHeaderIds
 * and GetDocumentIdentifiers instead call GetDocumentSelectionQuery, which builds a full SELECT
 * over Header-qualified columns and reads the rows from Db.CurrentDatabase. The two condition
 * builders cover different criteria: only the first filters by document type enum, entity range
 * and invoice types, and only the second filters by sales zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using Mono.Data.Sqlite;
using System.Net.Mail;
using System.Dynamic;
using Newtonsoft.Json;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

        /// <summary>
        /// Collects one condition per criterion that is set and joins them with AND. Column names
        /// are unqualified, so the clause only fits a query with a single table exposing these
        /// columns.
        /// </summary>
        internal string GetHeaderConditions(DocumentSelectionCriteria criteria)
        {
            List<string> conditions = new List<string>();

            if (criteria.TypeId != null)
                conditions.Add(string.Format("DocumentTypeId={0}", criteria.TypeId));

            // The enum is written as its integer value, so the column must hold the numeric form
            // of the enum.
            if (criteria.DocumentType != null)
                conditions.Add(string.Format("DocumentType = {0}", (int)criteria.DocumentType.Value));

            if (criteria.SeriesId != null)
                conditions.Add(string.Format("SerieId={0}", criteria.SeriesId));

            // Each range becomes BETWEEN when both ends are set and a one-sided comparison when
            // only one is. For example, InitialNumber 5 with no FinalNumber gives "Number >= 5".
            // With neither end set, no condition is added.
            if (criteria.InitialNumber != null && criteria.FinalNumber != null)
                conditions.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
            else if (criteria.InitialNumber != null)
                conditions.Add(string.Format("Number >= {0}", criteria.InitialNumber));
            else if (criteria.FinalNumber != null)
                conditions.Add(string.Format("Number <= {0}", criteria.FinalNumber));

            // Entity keys are compared as quoted text, and every single quote is doubled so the
            // value stays inside the literal. A key A'B becomes 'A''B'. Because this compares
            // strings, the range follows text order, not numeric order.
            if (criteria.InitialEntity != null && criteria.FinalEntity != null)
                conditions.Add(string.Format("EntityKeyId BETWEEN '{0}' AND '{1}'", criteria.InitialEntity.ToString().Replace("'", "''"), criteria.FinalEntity.ToString().Replace("'", "''")));
            else if (criteria.InitialEntity != null)
                conditions.Add(string.Format("EntityKeyId >= '{0}'", criteria.InitialEntity.ToString().Replace("'", "''")));
            else if (criteria.FinalEntity != null)
                conditions.Add(string.Format("EntityKeyId <= '{0}'", criteria.FinalEntity.ToString().Replace("'", "''")));

            if (criteria.InitialSalesman != null && criteria.FinalSalesman != null)
                conditions.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
            else if (criteria.InitialSalesman != null)
                conditions.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));
            else if (criteria.FinalSalesman != null)
                conditions.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));

            // Both ends are written as yyyy-MM-dd, and date() reduces CreationDate to its day. A
            // header created at any time on the final day still matches, so both ends are
            // inclusive.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                DateTime initialDate = criteria.InitialDate.Value;
                DateTime finalDate = criteria.FinalDate.Value;

                conditions.Add(string.Format("date(CreationDate) BETWEEN '{0}' AND '{1}'", initialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.InitialDate != null)
            {
                DateTime initialDate = criteria.InitialDate.Value;
                conditions.Add(string.Format("date(CreationDate) >= '{0}'", initialDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.FinalDate != null)
            {
                DateTime finalDate = criteria.FinalDate.Value;
                conditions.Add(string.Format("date(CreationDate) <= '{0}'", finalDate.ToString("yyyy-MM-dd")));
            }

            if (criteria.InvoiceTypes != null && criteria.InvoiceTypes.Count > 0)
            {
                // Null entries become empty strings and quotes are doubled. For example, {"A",
                // null, "B'C"} yields InvoiceTypeHolder IN ('A','','B''C'). An empty or null list
                // adds no condition at all, rather than an IN () that matches nothing.
                string[] appointedInvoiceTypes = criteria.InvoiceTypes.Select(t => (t ?? "").Replace("'", "''")).ToArray();
                conditions.Add(String.Format(" InvoiceTypeHolder IN ('{0}') ", string.Join("','", appointedInvoiceTypes)));
            }

            if (conditions != null && conditions.Count > 0)
            {
                // The clause starts with a space and with WHERE, so callers can append it directly
                // after a FROM part.
                return " WHERE " + string.Join(" AND ", conditions.ToArray());
            }

            // With no criteria set, the result is null rather than an empty string.
            return null;
        }

        /// <summary>
        /// Returns header ids in ascending id order, taken from the first column of the selection
        /// query. If the data table is null, the result is an empty list.
        /// </summary>
        public List<int> GetAllHeaderIds(DocumentSelectionCriteria criteria)
        {
            List<int> list = new List<int>();
            string query = GetDocumentSelectionQuery(criteria, "Header.Id");
            DataTable dt = Db.CurrentDatabase.GetDataTable(query);

            if (dt != null)
            {
                // Presizing to the row count lets the loop add every id without the list having to
                // grow.
                list.Capacity = dt.Rows.Count;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    list.Add(Convert.ToInt32(dt.Rows[i][0]));
                }
            }

            return list;
        }

        /// <summary>
        /// Reads type, series and number for each selected header.
        /// </summary>
        public List<DocumentIdentifier> GetDocumentIdentifiers(DocumentSelectionCriteria criteria)
        {
            List<DocumentIdentifier> list = new List<DocumentIdentifier>();
            // The column order here must match the positional arguments of the DocumentIdentifier
            // constructor below: type, series, number.
            string query = GetDocumentSelectionQuery(criteria, "header.documentTypeId, header.serieId, header.number");
            DataTable dt = Db.CurrentDatabase.GetDataTable(query);

            if (dt != null)
            {
                list.Capacity = dt.Rows.Count;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    list.Add(new DocumentIdentifier(Convert.ToInt32(dt.Rows[i][0]), 
                                                    Convert.ToInt32(dt.Rows[i][1]), 
                                                    Convert.ToInt32(dt.Rows[i][2])));
                }
            }

            return list;
        }

        /// <summary>
        /// Returns a complete SELECT in which headerfields becomes the column list and the criteria
        /// become the WHERE clause. Unlike GetHeaderConditions, every header column is prefixed
        /// with the Header alias, because the joined tables may share column names. When no
        /// criterion is set, the WHERE part is an empty string, so the query selects every header.
        /// </summary>
        private string GetDocumentSelectionQuery(DocumentSelectionCriteria criteria, string headerfields)
        {
            #region building where conditions
            List<string> conditions = new List<string>();

            if (criteria.TypeId != null)
                conditions.Add(string.Format("Header.DocumentTypeId={0}", criteria.TypeId));

            if (criteria.SeriesId != null)
                conditions.Add(string.Format("Header.SerieId={0}", criteria.SeriesId));

            if (criteria.InitialNumber != null && criteria.FinalNumber != null)
                conditions.Add(string.Format("Header.Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
            else if (criteria.InitialNumber != null)
                conditions.Add(string.Format("Header.Number >= {0}", criteria.InitialNumber));
            else if (criteria.FinalNumber != null)
                conditions.Add(string.Format("Header.Number <= {0}", criteria.FinalNumber));

            if (criteria.InitialSalesman != null && criteria.FinalSalesman != null)
                conditions.Add(string.Format("Header.CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
            else if (criteria.InitialSalesman != null)
                conditions.Add(string.Format("Header.CreationUserId >= {0}", criteria.InitialSalesman));
            else if (criteria.FinalSalesman != null)
                conditions.Add(string.Format("Header.CreationUserId <= {0}", criteria.FinalSalesman));

            // Sales zone conditions point at the entities join, which both queries have.
            if (criteria.InitialSalesZone != null && criteria.FinalSalesZone != null)
                conditions.Add(string.Format("entities.SalesZoneId BETWEEN {0} AND {1}", criteria.InitialSalesZone, criteria.FinalSalesZone));
            else if (criteria.InitialSalesZone != null)
                conditions.Add(string.Format("entities.SalesZoneId >= {0}", criteria.InitialSalesZone));
            else if (criteria.FinalSalesZone != null)
                conditions.Add(string.Format("entities.SalesZoneId <= {0}", criteria.FinalSalesZone));
            
            // Date bounds work as in GetHeaderConditions: the value is reduced to its day, and
            // both ends are inclusive.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                DateTime initialDate = criteria.InitialDate.Value;
                DateTime finalDate = criteria.FinalDate.Value;
                conditions.Add(string.Format("date(Header.CreationDate) BETWEEN '{0}' AND '{1}'", initialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.InitialDate != null)
            {
                DateTime initialDate = criteria.InitialDate.Value;
                conditions.Add(string.Format("date(Header.CreationDate) >= '{0}'", initialDate.ToString("yyyy-MM-dd")));
            }
            else if (criteria.FinalDate != null)
            {
                DateTime finalDate = criteria.FinalDate.Value;
                conditions.Add(string.Format("date(Header.CreationDate) <= '{0}'", finalDate.ToString("yyyy-MM-dd")));
            }


            // Here an empty string stands in for "no conditions", so the format placeholder simply
            // vanishes from the query.
            string where = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions.ToArray()) : "";
            #endregion

            string queryFormat;

            // Receipts come from ReceiptsHeaders, documents from DocumentsHeaders; both are joined
            // to entities for the sales zone.
            if (criteria.IsReceipt)
            {
                // The left joins keep headers that have no matching type, series or entity row.
                // For those headers, though, an entities.SalesZoneId condition compares against
                // null and excludes them.
                queryFormat = @"SELECT
                            {0} 
                        FROM 
                            ReceiptsHeaders as Header 
                        left join 
                            XConfigDocumentsTypes on  Header.DocumentTypeId = XConfigDocumentsTypes.Id 
                        left join 
                            XConfigDocumentsSeries on Header.SerieId = XConfigDocumentsSeries.Id
                        left join 
                            entities on Header.entitykeyid = Entities.keyid 
                        {1}
                        ORDER BY Header.Id;";
            }
            else
            {

                // This text matches the receipt query except for the source table and the trailing
                // semicolon.
                queryFormat = @"SELECT 
                            {0} 
                        FROM 
                            DocumentsHeaders as Header
                        left join 
                            XConfigDocumentsTypes on Header.DocumentTypeId = XConfigDocumentsTypes.Id 
                        left join 
                            XConfigDocumentsSeries on Header.SerieId = XConfigDocumentsSeries.Id 
                         left join 
                            entities on Header.entitykeyid = Entities.keyid 
                        {1}                        
                        ORDER BY Header.Id ";
            }

            // Placeholder {0} receives the caller's field list and {1} receives the WHERE text.
            // Rows always come back ordered by Header.Id.
            string query = string.Format(queryFormat, headerfields, where);

            return query;
        }

        /// <summary>
        /// The date range is always applied, with both ends inclusive. The other filters are
        /// optional.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, int documentTypeId, int serieId, string entityKeyId)
        {
            // Each added condition begins with "and" and ends with a space, so the pieces join
            // into valid text in any combination.
            string where = " where ";
            where += string.Format("date(CreationDate) >= '{0}' and date(CreationDate) <= '{1}' ", initialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd"));
            
            // A type id of zero or less adds no filter. The same rule holds for serieId below.
            if (documentTypeId > 0)
            {
                where += string.Format("and documenttypeid = {0} ", documentTypeId);
            }
            
            if (serieId > 0) 
            {
                where += string.Format("and serieid = {0} ", serieId);
            }

            // A null or empty entity key adds no filter. Otherwise quotes are doubled and the key
            // is compared as text.
            if (!string.IsNullOrEmpty(entityKeyId))
            {
                where += string.Format("and entityKeyId = '{0}' ", entityKeyId.Replace("'", "''"));
            }

            return GetAllHeaders(where);
        }


        /// <summary>
        /// With filterDate false, the dates are ignored and an empty clause is passed on. With it
        /// true, both dates are inclusive day bounds.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
        {
            string where = "";
            if (filterDate)
            {
                where = "WHERE date(CreationDate) BETWEEN '" + initialDate.ToString("yyyy-MM-dd") + "' AND '" + finalDate.ToString("yyyy-MM-dd") + "'";
            }

            return GetAllHeaders(where);
        }


        /// <summary>
        /// GetHeaderConditions returns null when no criterion is set, so in that case null reaches
        /// the string overload.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DocumentSelectionCriteria criteria)
        {
            return GetAllHeaders(GetHeaderConditions(criteria));           
        }
    }
}
