using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// What a close covers: the session days from and to (a monthly close takes the whole months
    /// of those days) and, by the kind of close, the one shift, terminal, bar, employee or card of
    /// its filter. A document belongs to the close when its lines were sold on those session days
    /// (their SessionDate) and match the filter; a filter of 0 or less narrows nothing. The day
    /// close and the periodical ones take every shift, terminal and employee.
    /// </summary>
    internal sealed class DayCloseScope
    {
        public const string SignOfType = "(CASE t.CashierFlow WHEN 1 THEN 1 WHEN 2 THEN -1 ELSE 0 END)";

        private DayCloseScope(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            From = from.Date;
            To = to.Date;
            Type = type;
            Filter = filter;
        }

        public DateTime From { get; }
        public DateTime To { get; }
        public TipoFecho Type { get; }
        public int Filter { get; }

        public static DayCloseScope Create(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            if (to < from)
            {
                DateTime swap = from;
                from = to;
                to = swap;
            }

            if (type == TipoFecho.Mensal)
            {
                from = new DateTime(from.Year, from.Month, 1);
                to = new DateTime(to.Year, to.Month, 1).AddMonths(1).AddDays(-1);
            }

            return new DayCloseScope(from, to, type, filter);
        }

        /// <summary>
        /// The column of a sold line that the close's filter applies to, null when the close takes
        /// them all.
        /// </summary>
        private string LineFilterColumn()
        {
            if (Filter <= 0)
                return null;

            switch (Type)
            {
                case TipoFecho.FTURNO:
                case TipoFecho.CTURNO:
                    return "Shift";
                case TipoFecho.CDIA:
                case TipoFecho.CDIATERMINAL:
                    return "Terminal";
                case TipoFecho.CDIABAR:
                    return "Bar";
                case TipoFecho.CDIAEMPR:
                    return "CloseUserId";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The condition on the lines of a document table (DocumentsBodys and the tables of the
        /// same shape) under the given alias.
        /// </summary>
        public string LineCondition(string alias)
        {
            string condition = $"date({alias}.SessionDate) >= date(@p_from) AND date({alias}.SessionDate) <= date(@p_to)";
            string column = LineFilterColumn();
            return column == null ? condition : condition + $" AND {alias}.{column} = @p_filter";
        }

        /// <summary>
        /// The lines still open on the tables (TmpDocumentsTables): the close's filter, whatever
        /// their day.
        /// </summary>
        public string OpenLineCondition(string alias)
        {
            string column = LineFilterColumn();
            if (column == "CloseUserId")
                column = "CreationUserId";
            return column == null ? "1 = 1" : $"{alias}.{column} = @p_filter";
        }

        /// <summary>
        /// The condition on business account movements (BusinessAccountLedger): the session day of
        /// the movement and, by the close, its shift, terminal or user.
        /// </summary>
        public string LedgerCondition(string alias)
        {
            string condition = $"date({alias}.ApplicationSessionDate) >= date(@p_from) AND date({alias}.ApplicationSessionDate) <= date(@p_to)";
            switch (LineFilterColumn())
            {
                case "Shift":
                    return condition + $" AND {alias}.Shift = @p_filter";
                case "Terminal":
                    return condition + $" AND {alias}.Terminal = @p_filter";
                case "CloseUserId":
                    return condition + $" AND {alias}.CreationUserId = @p_filter";
                default:
                    return condition;
            }
        }

        /// <summary>
        /// The condition that the sales document of header alias h belongs to the close: a sales
        /// document (DocumentType 0) with at least one of its lines in it.
        /// </summary>
        public string SessionDocumentCondition(string headerAlias, string linesTable = "DocumentsBodys")
        {
            return $"EXISTS (SELECT 1 FROM {linesTable} sb WHERE sb.DocumentTypeId = {headerAlias}.DocumentTypeId AND sb.SerieId = {headerAlias}.SerieId AND sb.Number = {headerAlias}.Number AND {LineCondition("sb")})";
        }

        public IDbDataParameter[] Parameters(DbUniversal db)
        {
            return new IDbDataParameter[]
            {
                db.CreateParameter("@p_from", From.ToString("yyyy-MM-dd")),
                db.CreateParameter("@p_to", To.ToString("yyyy-MM-dd")),
                db.CreateParameter("@p_filter", Filter)
            };
        }

        public static decimal ToDecimal(object value)
        {
            return value == null || value == DBNull.Value ? 0m : Convert.ToDecimal(value);
        }

        public static int ToInt(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public static string ToText(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        public static DateTime? ToDate(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is DateTime date)
                return date;
            return DateTime.TryParse(value.ToString(), out DateTime parsed) ? parsed : (DateTime?)null;
        }
    }
}
