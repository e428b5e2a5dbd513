/*
 * Turns a DocumentSelectionCriteria into a SQL WHERE clause. Each private helper appends zero or
 * more conditions to one shared list, and ToWhereClause joins them with AND. Text values are
 * escaped and embedded as quoted literals, while id lists and single type or series ids are
 * written as bare values. Each helper checks its own optional fields, so any mix of filled and
 * empty fields yields only the conditions that apply.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class DocumentSelectionCriteriaExtensions
    {
        public static string ToWhereClause(this DocumentSelectionCriteria criteria)
        {
            if (criteria == null) return null;

            var conditions = new List<string>();

            AddEntityConditions(criteria, conditions);
            AddDateConditions(criteria, conditions);
            AddInvoiceTypeConditions(criteria, conditions);
            AddDocumentTypeConditions(criteria, conditions);
            AddSeriesConditions(criteria, conditions);
            AddNumberConditions(criteria, conditions);

            // Null criteria and criteria with no usable field both give null rather than an empty
            // string. Otherwise the result starts with " WHERE ", e.g. " WHERE CloseDate >=
            // '2020-01-01 00:00:00' AND  SerieId=3 ".
            return conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : null;
        }

        /// <summary>
        /// Backslashes are doubled first, then single quotes, so O'Brien becomes O''Brien. Null
        /// stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        private static void AddEntityConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
           
            // Equal bounds collapse to one exact match and return early, so no range is added.
            if (criteria.InitialEntity != null && criteria.FinalEntity != null && criteria.InitialEntity.Equals(criteria.FinalEntity))
            {
                conditions.Add("EntityKeyId = '" + EscapeSqlLiteral(criteria.InitialEntity) + "' ");
                return;              
            } else if (criteria.InitialEntity != null)
            {
               // Both sides are left-padded with '0' to 20 characters, so numeric keys compare by
               // value: '9' and '10' become ...0009 and ...0010, putting 9 before 10.
               conditions.Add("LPAD(EntityKeyId,20,0) >= LPAD('" + EscapeSqlLiteral(criteria.InitialEntity) + "',20,0)");
               
            }

            if (criteria.FinalEntity != null) {
                conditions.Add("LPAD(EntityKeyId,20,0) <= LPAD('" + EscapeSqlLiteral(criteria.FinalEntity) + "',20,0)");
            }
        }

        private static void AddDateConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
            if (criteria.InitialDate == null && criteria.FinalDate == null) return;

            DateTime? initialDateTime = criteria.InitialDate;
            DateTime? finalDateTime = criteria.FinalDate;

            // A final date at exactly midnight is moved to 23:59:59.9999999 of that day, so a
            // date-only upper bound includes the whole day. The format below then cuts it to
            // 23:59:59.
            if (finalDateTime?.TimeOfDay == TimeSpan.Zero)
            {
                finalDateTime = finalDateTime?.AddTicks(DateTime.MaxValue.TimeOfDay.Ticks);
            }

            if (initialDateTime.HasValue && finalDateTime.HasValue)
            {
                conditions.Add($"CloseDate BETWEEN '{initialDateTime:yyyy-MM-dd HH:mm:ss}' AND '{finalDateTime:yyyy-MM-dd HH:mm:ss}'");
            }
            else if (initialDateTime.HasValue)
            {
                conditions.Add($"CloseDate >= '{initialDateTime:yyyy-MM-dd HH:mm:ss}'");
            }
            else if (finalDateTime.HasValue)
            {
                conditions.Add($"CloseDate <= '{finalDateTime:yyyy-MM-dd HH:mm:ss}'");
            }
        }

        private static void AddInvoiceTypeConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
            // Each type is escaped and quoted, e.g. FT and NC give InvoiceType IN ('FT','NC').
            if (criteria.InvoiceTypes is { Count: > 0 })
            {
                string[] invoiceTypesArray = criteria.InvoiceTypes.ConvertAll(EscapeSqlLiteral).ToArray();
                conditions.Add(" InvoiceType IN ('" + string.Join("','", invoiceTypesArray) + "') ");
            }
        }

        private static void AddDocumentTypeConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
            if (criteria.DocumentIds is { Count: > 0 })
            {
                // A non-empty DocumentIds list takes precedence, and TypeId is then ignored.
                conditions.Add(" DocumentTypeId IN (" + string.Join(",", criteria.DocumentIds) + ") ");
            }
            else if (criteria.TypeId != null)
            {
                conditions.Add($" DocumentTypeId={criteria.TypeId} ");
            }
        }

        private static void AddSeriesConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
            //Ids Series IN
            if (criteria.SeriesIds is { Count: > 0 })
            {
                // As with document types, a non-empty list wins over the single SeriesId.
                int[] seriesIdsArray = criteria.SeriesIds.ToArray();
                conditions.Add(" SerieId IN (" + string.Join(",", seriesIdsArray) + ") ");
            }
            else if (criteria.SeriesId != null)
            {
                conditions.Add($" SerieId={criteria.SeriesId} ");
            }
        }

        private static void AddNumberConditions(DocumentSelectionCriteria criteria, List<string> conditions)
        {
            // Bounds are written as quoted strings from ToString(), so the database decides how
            // Number compares to them.
            if (criteria.InitialNumber != null && criteria.FinalNumber != null)
            {
                conditions.Add($"Number BETWEEN '{EscapeSqlLiteral(criteria.InitialNumber?.ToString())}' AND '{EscapeSqlLiteral(criteria.FinalNumber?.ToString())}'");
            }
            else if (criteria.InitialNumber != null)
            {
                conditions.Add($"Number >= '{EscapeSqlLiteral(criteria.InitialNumber?.ToString())}'");
            }
            else if (criteria.FinalNumber != null)
            {
                conditions.Add($"Number <= '{EscapeSqlLiteral(criteria.FinalNumber?.ToString())}'");
            }
        }
    }
}
