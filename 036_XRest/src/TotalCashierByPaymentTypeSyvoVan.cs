/*
 * Produces a cashier-session conference report. For each session, payment description and
 * currency, it compares the sales booked in the business account ledger with the amounts declared
 * for the session and shows the difference. GetQuery returns the statement from GetBaseQuery for
 * both database types. GetBaseQuery assembles the statement with string.Format, filling
 * placeholders with DbUtil expressions, escaped translated labels, enum values and an optional
 * opening-cash filter. A union adds declarations that have no matching ledger movement, so
 * declared amounts still appear with zero sales. Terminal, date and hour come from a scalar
 * subquery on the session's first ledger entry of movement type 6 with payment type 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Entities;

namespace XRest
{
    [ClassTranslation(223)]
    public class TotalCashierByPaymentTypeSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Column names match aliases in the outer SELECT of GetBaseQuery. The query also returns
        /// Hours, CurrencyId and BusinessAccountId, which no column here shows.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();
        public TotalCashierByPaymentTypeSyvoVan()
        {
            _gridColumns.Add(new Settings("Terminal", typeof(string), true, false) { Caption = Language.Translate(4029), HorizontalAlignment = HAlignment.right });
            _gridColumns.Add(new Settings("TerminalDescription", typeof(string), true, false) { Caption = Language.Translate(4028) });
            _gridColumns.Add(new Settings("CashierAccountDescription", typeof(string), true, false) { Caption = Language.Translate(46408) });
            _gridColumns.Add(new Settings("SessionId", typeof(string), true, false) { Caption = Language.Translate(10310), HorizontalAlignment = HAlignment.right });
            // Date arrives as the DATE(...) text from the ledger subquery and is declared as
            // string, but it is still displayed through DateFormat.
            _gridColumns.Add(new Settings("Date", typeof(string), true, false) { Caption = Language.Translate(10151), Format = DateFormat });
            _gridColumns.Add(new Settings("PaymentDescription", typeof(string), true, false) { Caption = Language.Translate(10306) });
            _gridColumns.Add(new Settings("CurrencyDescription", typeof(string), true, false) { Caption = Language.Translate(14013) });
            _gridColumns.Add(new Settings("Sales", typeof(decimal), true, false) { Caption = Language.Translate(10169), Format = TotalFormat });
            _gridColumns.Add(new Settings("Declared", typeof(decimal), true, false) { Caption = Language.Translate(5051), Format = TotalFormat });
            _gridColumns.Add(new Settings("Diff", typeof(decimal), true, false) { Caption = Language.Translate(5052), Format = TotalFormat });
        }

        public override string Name
        {
            get
            {
                return Language.Translate(223);
            }
        }

        public override List<Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        /// <summary>
        /// Either branch ends up with the same text from GetBaseQuery.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            if (IniFile.DbType == DbTypes.SQLITE) // sqlite
                return new ReportQuery { Sql = GetSqlLite() };

            return new ReportQuery { Sql = GetMySql() };
        }

        /// <summary>
        /// The statement is built in three layers. baseLedgerQuery is formatted three times with a
        /// different column, and those results plus the other arguments fill placeholders 0–17 of
        /// the outer template. Because the outer text goes through string.Format, any literal brace
        /// added to it must be doubled. Translated labels have single quotes doubled so they stay
        /// valid SQL literals; for example, a label Card's is emitted as 'Card''s'. GetBaseQuery
        /// does not branch on the database type, so dialect differences can only come from the
        /// DbUtil expressions.
        /// </summary>
        private string GetBaseQuery()
        {
            // When set, placeholder 14 adds a filter that drops ledger movements of the Opening
            // type from the sales sums. The union branch for declarations without movements is not
            // affected.
            bool hideOpeningCash = IniFile.TerminalConfiguration.TerminalMisc.HideCashierOpeningValue;
            // Template for a scalar subquery: it fetches one column of the first movement-type-6
            // entry with payment type 0 of the session's account inside the session's time span.
            // It fills in the row's Date, Hours and Terminal.
            string baseLedgerQuery = @"
                SELECT
                    {0}
                FROM businessaccountledger b
                WHERE (
                    b.CreationDate BETWEEN (
                        SELECT c.StartDate 
                        FROM cashieraccountsession c 
                        WHERE c.Id = cxConference.SessionId
                    ) AND (
                        SELECT c.EndDate 
                        FROM cashieraccountsession c 
                        WHERE c.Id = cxConference.SessionId
                    )
                ) AND b.MovementType = 6 AND b.PaymentTypeId = 0
                    AND b.BusinessAccountId = cxConference.BusinessAccountId
                ORDER BY b.CreationDate
                LIMIT 1
            ";

            // Ledger rows join a session of the same cashier account when CreationDate lies
            // between StartDate and EndDate, or after StartDate if EndDate is null. A declaration
            // matches either its exact non-zero payment type, or the payment group and currency
            // when its payment type is 0. Sales negates amounts with BalanceType 1. Diff is
            // Declared minus Sales, rounded to 3 decimals; for example, declared 100 and sales
            // 98.5 give 1.5. Conference movements with payment type 0 are left out of the sums. In
            // the union branch, Sales is 0 and both Declared and Diff equal the declared amount.
            // The outer rows are ordered by SessionId.
            return string.Format(@"
                SELECT 
                    cxConference.*,
                    xconfigterminals.Description AS TerminalDescription,
                    xconfigterminals.Id AS Terminal,
                    ({0}) AS Date,
                    ({1}) AS Hours,
                    XConfigCurrency.Description AS CurrencyDescription,
                    {2} AS CashierAccountDescription
                FROM (
                    SELECT
                        CASE 
                            WHEN cd.Description IS NOT NULL THEN cd.Description
                            WHEN EXISTS (
                                SELECT 1 FROM cashieraccountsessiondeclarations csd
                                WHERE csd.CashierAccountSessionGuid = cas.Guid 
                                    AND csd.PaymentTypeId != 0 
                                    AND csd.PaymentGroupId = x.PaymentGroup
                            ) THEN x.Description
                            ELSE (
                                CASE 
		                            WHEN x.PaymentGroup = 0 THEN '{3}'
		                            WHEN x.PaymentGroup = 1 THEN '{4}'
		                            WHEN x.PaymentGroup = 2 THEN '{5}'
		                        END
                            )	
                        END AS PaymentDescription,
                        bal.CurrencyId AS CurrencyId,
                        bal.BusinessAccountId AS BusinessAccountId,
                        cas.Id AS SessionId,
                        SUM(
                            CASE 
                                WHEN bal.BalanceType = 1 THEN {6}
                                ELSE {7} 
                            END		
                        ) AS Sales,
                        {8} AS Declared,
                        ROUND(
                            {9} - SUM(
                                CASE 
                                    WHEN bal.BalanceType = 1 THEN {10}
                                    ELSE {11} 
		                        END
                        ), 3) AS Diff
                    FROM BusinessAccountLedger AS bal 
                    INNER JOIN cashieraccountsession AS cas ON bal.BusinessAccountId = cas.CashierAccountId 
                        AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                            OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))	
                    LEFT JOIN xconfigpaymenttypes x ON x.Id = bal.PaymentTypeId    
                    LEFT JOIN cashieraccountsessiondeclarations cd ON cd.CashierAccountSessionGuid = cas.Guid
                        AND ((cd.PaymentTypeId != 0 AND cd.PaymentTypeId = bal.PaymentTypeId)
                            OR (cd.PaymentTypeId = 0 AND cd.PaymentGroupId = x.PaymentGroup AND cd.CurrencyId = bal.CurrencyId)
                        )
                    LEFT JOIN businessaccounts AS ba ON ba.Id = bal.BusinessAccountId
                    LEFT JOIN xconfigterminals ON xconfigterminals.Id = bal.Terminal
                    WHERE
    	                ba.Type = {12}
                        AND DATE(bal.ApplicationSessionDate) >= DATE(@initialDate)  AND ( TIME(bal.CreationDate) >= TIME(@initialTime) AND TIME(bal.CreationDate) <= TIME(@initialSecondTime) OR TIME(bal.CreationDate) >= TIME(@finalSecondTime) AND TIME(bal.CreationDate) <= TIME(@finalTime) )
                        AND DATE(bal.ApplicationSessionDate) <= DATE(@finalDate)
                        AND (bal.MovementType != {13} OR bal.PaymentTypeId != 0)
                        {14}
                    GROUP BY
                        PaymentDescription,
                        bal.CurrencyId, 
                        bal.BusinessAccountId,
                        cas.Id
                    UNION
                        SELECT
			                c.Description AS PaymentDescription,
			                c.CurrencyId AS CurrencyId,
			                c2.CashierAccountId AS BusinessAccountId,
			                c2.Id AS SessionId,
			                0.000000 AS Sales,
			                {15} AS Declared,
			                {16} AS Diff
                        FROM (
	                        SELECT
                                DISTINCT(c.Id) AS SessionId
	                        FROM businessaccountledger bal 
	                        INNER JOIN cashieraccountsession c ON bal.BusinessAccountId = c.CashierAccountId
                                AND ((c.EndDate IS NOT NULL AND bal.CreationDate BETWEEN c.StartDate AND c.EndDate)
    		                        OR (c.EndDate IS NULL AND bal.CreationDate >= c.StartDate))
	                        WHERE
                                DATE(bal.ApplicationSessionDate) >= DATE(@initialDate) AND ( TIME(bal.CreationDate) >= TIME(@initialTime) AND TIME(bal.CreationDate) <= TIME(@initialSecondTime) OR TIME(bal.CreationDate) >= TIME(@finalSecondTime) AND TIME(bal.CreationDate) <= TIME(@finalTime) )
                                AND DATE(bal.ApplicationSessionDate) <= DATE(@finalDate)
                        ) sessions 
                        INNER JOIN cashieraccountsession c2 ON c2.Id = sessions.SessionId
                        INNER JOIN cashieraccountsessiondeclarations c ON c2.Guid = c.CashierAccountSessionGuid
                        WHERE NOT EXISTS (
                            SELECT 1 FROM businessaccountledger b
                            LEFT JOIN xconfigpaymenttypes x2 ON x2.Id = b.PaymentTypeId
                            WHERE (x2.Id = c.PaymentTypeId OR (c.PaymentTypeId = 0 AND x2.PaymentGroup = c.PaymentGroupId AND b.CurrencyId = c.CurrencyId))
                                AND b.BusinessAccountId = c2.CashierAccountId
    	                        AND ((c2.EndDate IS NOT NULL AND b.CreationDate BETWEEN c2.StartDate AND c2.EndDate)
    		                        OR (c2.EndDate IS NULL AND b.CreationDate >= c2.StartDate))
                        )	  
                ) cxConference
                LEFT JOIN XConfigCurrency ON XConfigCurrency.Id = cxConference.CurrencyId
                LEFT JOIN xconfigterminals ON xconfigterminals.Id = (
                    {17}
                )
                LEFT JOIN businessaccounts ON businessaccounts.Id = cxConference.BusinessAccountId
                ORDER BY cxConference.SessionId;
            ",
            string.Format(baseLedgerQuery, "DATE(b.ApplicationSessionDate)"),
            string.Format(baseLedgerQuery, "TIME(b.CreationDate)"),
            DbUtil.GetConcatExpression("'('", "businessaccounts.Id", "') '", "businessaccounts.Name"),
            Language.Translate(10163).Replace("'", "''"), Language.Translate(20041).Replace("'", "''"), Language.Translate(30137).Replace("'", "''"),
            DbUtil.CastToDecimal("bal.Amount * -1"), DbUtil.CastToDecimal("bal.Amount"), 
            DbUtil.CastToDecimal("cd.Amount"), DbUtil.CastToDecimal("cd.Amount"), 
            DbUtil.CastToDecimal("bal.Amount * -1"), DbUtil.CastToDecimal("bal.Amount"),
            (int) BusinessAccountType.Cashier, (int) CashierMovementType.Conference,
            hideOpeningCash ? $"AND bal.MovementType != {((int) CashierMovementType.Opening)}" : "",
            DbUtil.CastToDecimal("c.Amount"), DbUtil.CastToDecimal("c.Amount"),
            string.Format(baseLedgerQuery, "b.Terminal")
        );
        }

        /// <summary>
        /// Same text as the SQLite path; both go through GetBaseQuery.
        /// </summary>
        private string GetMySql()
        {
            return GetBaseQuery();
        }

        private string GetSqlLite()
        {
            return GetBaseQuery();
        }
    }
}
