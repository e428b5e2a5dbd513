/*
 * Reports cashier account ledger movements within a date range and two time windows: individual
 * movements plus per-session totals of sales movements. GetBaseQuery builds both parts. For SQLite
 * they are joined with UNION ALL into one statement; for other engines they stay as two
 * statements, which Refresh receives as two tables and merges by SessionId. Refresh overrides the
 * base loading so it can handle that second table and clear the cached layout before assigning
 * ValuesTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{	
	[ClassTranslation(20086)]	
	public class CashierMovementsSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Names must match aliases produced by both query parts, since both end up in the same
		/// table.
		/// </summary>
		List<Settings> _gridColumns = new List<Settings>();

		public CashierMovementsSyvoVan () : base ()
		{			
			_gridColumns.Add (new Settings ("Terminal", typeof(string), true, false) { Caption = Language.Translate (4029), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right});
			_gridColumns.Add (new Settings ("TerminalDescription", typeof(string), true, false) { Caption = Language.Translate (4028)});
			_gridColumns.Add (new Settings ("CashierAccountDescription", typeof(string), true, false) { Caption = Language.Translate (46408)});
			_gridColumns.Add (new Settings ("SessionId", typeof(int), true, false) { Caption = Language.Translate (10310)});			
			// MovDate comes from DATE() in the SQL, and only the date part is shown.
			_gridColumns.Add (new Settings ("MovDate", typeof(DateTime), true, false) { Caption = Language.Translate (10151), Format = "yyyy-MM-dd"});
			_gridColumns.Add (new Settings ("MovTime", typeof(string), true, false) { Caption = Language.Translate (10152)});			
			// UserId, Shift and Terminal arrive as text because the SQL casts them to char(11).
			_gridColumns.Add (new Settings ("UserId", typeof(string), true, false) { Caption = Language.Translate (6006), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
			_gridColumns.Add (new Settings ("UserName", typeof(string), true, false) { Caption = Language.Translate (4301) });			
			_gridColumns.Add (new Settings ("Shift", typeof(string), true, false) { Caption = Language.Translate (4007) });
			_gridColumns.Add (new Settings ("CurrencyDescription", typeof(string), true, false) { Caption = Language.Translate (14013)});
			_gridColumns.Add (new Settings ("PaymentDescription", typeof(string), true, false) { Caption = Language.Translate (10306)});
			_gridColumns.Add (new Settings ("MovTypeDescription", typeof(string), true, false) { Caption = Language.Translate (20056)});
			// Signed value: ledger amounts with BalanceType 1 arrive negated.
			_gridColumns.Add (new Settings ("MovValue", typeof(double), true, false) { Caption = Language.Translate (10169), Format = TotalFormat});
			_gridColumns.Add (new Settings ("MovObs", typeof(string), true, false) { Caption = Language.Translate (827) });
		}

		public override string Name
		{
			get 
			{ 
				return Language.Translate (20086);
			}
		}

		public override List<Settings> GridColumns
		{
			get { return _gridColumns; }
		}

		/// <summary>
		/// SQLite gets the union form as one statement. Other engines get two statements, which
		/// Refresh expects back as two result tables.
		/// </summary>
		public override ReportQuery GetQuery()
		{		
			if (IniFile.DbType == DbTypes.SQLITE)
				return new ReportQuery()
				{
					Sql = this.GetSqlLite()
				};
			
			return new ReportQuery()
			{
				Sql = this.GetMySql()
			};	
		}

		/// <summary>
		/// RefreshParameters runs first so the parameter groups carry current values before the
		/// query executes.
		/// </summary>
		public override void Refresh()
		{
			base.RefreshParameters();

			try
			{				
				DataSet ds = null;

				// ExtraParams are passed only when there are any, choosing the matching overload.
				if (ExtraParams.Count > 0)
				{
					ds = ReportDataProvider.GetInstance().ExecuteMultipleQuery(
						GetQuery(),
						ParameterGroups,
						ExtraParams);
				}
				else
				{
					ds = ReportDataProvider.GetInstance().ExecuteMultipleQuery(
						GetQuery(),
						ParameterGroups);
				}
				
				// Garante que o layout seja recalculado quando for o caso.
                _layoutValuesTable = null;

				// On SQLite table 0 holds the whole union; elsewhere it holds only the individual
				// movements. A null dataset leaves salesTable null.
				DataTable salesTable = ds?.Tables[0];
				
				// 	Se for outro SGBD, junta os dois resultados.
				if (IniFile.DbType != DbTypes.SQLITE)
				{
					// The per-session sales totals from the second statement are expected as table
					// 1.
					DataTable suppliesTable = ds?.Tables[1];

					// SafeMerge combines both tables, given SessionId ascending as the ordering.
					// If table 0 is null the result stays null and table 1 is not used.
					salesTable = salesTable != null ? RalnoRa.Utils.SystemDataExtensions.SafeMerge(salesTable, suppliesTable, ("SessionId", "ASC")) : null;
				}

				// Assigned after _layoutValuesTable was cleared, so the layout is rebuilt from
				// this table.
				this.ValuesTable = salesTable;
			}
            // Garante a continuidade da exceção, mas limpando as tabelas primeiro para garantir que não ocorra inconsistência entre RecordCount e Layout
            catch
            {
				this.ValuesTable = null;
                _layoutValuesTable = null;
                throw;
            }
		}

		/// <summary>
		/// Doubles single quotes so translated labels and enum display names stay valid inside SQL
		/// string literals; null becomes an empty literal.
		/// </summary>
		private static string SqlText(string text)
		{
			return (text ?? string.Empty).Replace("'", "''");
		}

		private string GetBaseQuery(bool sqlAsUnion)
        {
			// Selects single ledger rows of accounts with Type 1. It excludes MovementType 5,
			// which the second part sums, and MovementType 6 with PaymentTypeId 0, which the
			// second part reads only for shift, terminal, user and date. BalanceType 1 negates the
			// amount, e.g. 25.00 becomes -25.00. A row gets the same account's session whose
			// StartDate..EndDate contains its CreationDate, or an open session started before it,
			// and SessionId is 0 when none matches. Type 6, or type 1 with BalanceType 1, gets its
			// own label ahead of the per-type labels.
			string query = 
				$@"
                SELECT 
	                	                
	                bal.Comments AS MovObs,
                    (CASE
		                WHEN pt.PaymentGroup = 0 THEN '{SqlText(Language.Translate(10163))}'
		                WHEN pt.PaymentGroup = 1 THEN '{SqlText(Language.Translate(20041))}'
		                ELSE '{SqlText(Language.Translate(30137))}'
	                END) AS PaymentDescription,
                    bal.CurrencyId,
                    (CASE
		                WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)} * -1
		                ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}
	                END) AS MovValue,
                    IFNULL(cas.Id, 0) AS SessionId,
                    bal.BusinessAccountId AS BusinessAccountId,
                    (CASE
                        WHEN (bal.MovementType = 6 OR (bal.MovementType = 1 AND bal.BalanceType = 1)) THEN '{SqlText(Language.Translate(20320))}'
    	                WHEN bal.MovementType = 1 THEN '{SqlText((CashierMovementType.CashierMovementValueIn).GetEnumDisplayName())}'
    	                WHEN bal.MovementType = 2 THEN '{SqlText((CashierMovementType.CashierMovementValueOut).GetEnumDisplayName())}'
    	                WHEN bal.MovementType = 3 THEN '{SqlText((CashierMovementType.CashierMovementSupply).GetEnumDisplayName())}'
    	                WHEN bal.MovementType = 4 THEN '{SqlText((CashierMovementType.CashierMovementWithdraw).GetEnumDisplayName())}'
                    END) AS MovTypeDescription,
                    xconfigcurrency.Description AS CurrencyDescription,
                    cast(bal.CreationUserId as char(11)) AS UserId,
                    cast(bal.Shift as char(11)) AS Shift,
                    cast(bal.Terminal as char(11)) AS Terminal,
                    xconfigterminals.Description AS TerminalDescription,
                    users.Name AS UserName,
                    DATE(bal.ApplicationSessionDate) AS MovDate,
	                TIME(bal.CreationDate) AS MovTime,
                    {DbUtil.GetConcatExpression("'('", "ba.Id", "') '", "ba.Name" )} AS CashierAccountDescription
                FROM businessaccountledger AS bal
                LEFT JOIN xconfigcurrency ON xconfigcurrency.Id = bal.CurrencyId
                LEFT JOIN XConfigPaymentTypes AS pt ON pt.Id = bal.PaymentTypeId
                LEFT JOIN users ON users.id = bal.CreationUserId
                LEFT JOIN xconfigterminals ON xconfigterminals.id = bal.Terminal
                LEFT JOIN cashieraccountsession AS cas ON cas.CashierAccountId = bal.BusinessAccountId
	                AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                        OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))
                LEFT JOIN businessaccounts ba ON ba.Id = bal.BusinessAccountId
                WHERE
                    ba.Type = 1
	                AND DATE(bal.ApplicationSessionDate) >= DATE(@initialDate)
	                AND ( TIME(bal.CreationDate) >= TIME(@initialTime) AND TIME(bal.CreationDate) <= TIME(@initialSecondTime) OR TIME(bal.CreationDate) >= TIME(@finalSecondTime) AND TIME(bal.CreationDate) <= TIME(@finalTime) )
	                AND DATE(bal.ApplicationSessionDate) <= DATE(@finalDate)
                    AND bal.MovementType != 5
					AND (bal.MovementType != 6 OR bal.PaymentTypeId != 0)
                {(sqlAsUnion ? " UNION ALL " : "ORDER BY cas.Id;" )}
            ";
            // Subconsulta :
            // Faz a consulta de declarações automáticas no intervalo de data determinado pela sessão.
            // Se possuir alguma, altera os identificadores utilizados na movimentação obtida pela consulta principal.
            // Pegar valores da declaração prévia
            string preSalesDeclarationQuery =
                $@"
                SELECT
                    {{0}}
                FROM businessaccountledger b
                WHERE (
                    b.CreationDate BETWEEN (
                        SELECT c.StartDate 
                        FROM cashieraccountsession c 
                        WHERE c.Id = sales.SessionId
                    ) AND (
                        SELECT c.EndDate 
                        FROM cashieraccountsession c 
                        WHERE c.Id = sales.SessionId
                    )
                ) AND b.MovementType = 6 AND b.PaymentTypeId = 0
                    AND b.BusinessAccountId = sales.BusinessAccountId
                ORDER BY b.CreationDate
                LIMIT 1
            ";

            // Sums MovementType 5 rows per session, account, currency and payment description. The
            // description first takes a matching session declaration, matched by payment type, or
            // by group and currency when the declaration's payment type is 0. Failing that, it
            // uses the payment type's description if the session has any per-type declaration in
            // that group, otherwise the group label. MovObs here carries the group label, null for
            // groups other than 0, 1 and 2. The inner join to sessions drops sales outside every
            // session.
            string salesMovement =
                $@"
                SELECT 
                    sales.*,
                    '{SqlText((CashierMovementType.CashierMovementPosSales).GetEnumDisplayName())}' AS MovTypeDescription,
                    XConfigCurrency.Description AS CurrencyDescription,
                    cast(IFNULL(users.Id, 0) as char(11)) AS UserId,
                    cast(IFNULL(({string.Format(preSalesDeclarationQuery, "b.Shift")}), 0) as char(11)) AS Shift,
                    cast(IFNULL(xconfigterminals.Id, 0) AS char(11)) as Terminal,
   	                xconfigterminals.Description AS TerminalDescription,
   	                users.Name AS UserName,
                    ({string.Format(preSalesDeclarationQuery, "DATE(b.ApplicationSessionDate)")}) AS MovDate,
                    ({string.Format(preSalesDeclarationQuery, "TIME(b.CreationDate)")}) AS MovTime,
                    {DbUtil.GetConcatExpression("'('", "ba.Id", "') '", "ba.Name" )} AS CashierAccountDescription
                FROM (
                    SELECT        
                        CASE 
		                    WHEN x.PaymentGroup = 0 THEN '{SqlText(Language.Translate(10163))}'
		                    WHEN x.PaymentGroup = 1 THEN '{SqlText(Language.Translate(20041))}'
		                    WHEN x.PaymentGroup = 2 THEN '{SqlText(Language.Translate(30137))}'
                        END AS MovObs,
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
		                            WHEN x.PaymentGroup = 0 THEN '{SqlText(Language.Translate(10163))}'
		                            WHEN x.PaymentGroup = 1 THEN '{SqlText(Language.Translate(20041))}'
		                            WHEN x.PaymentGroup = 2 THEN '{SqlText(Language.Translate(30137))}'
                                END
                            )	
                        END AS PaymentDescription,
                        bal.CurrencyId AS CurrencyId,	    
                        SUM(
                           CASE 
                               WHEN bal.BalanceType = 1 
                               THEN {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)} * -1 
                               ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}
                           END 
                        ) AS MovValue,
                        IFNULL(cas.Id, 0) AS SessionId,
                        bal.BusinessAccountId AS BusinessAccountId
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
                    WHERE 
                        ba.Type = 1
	                    AND DATE(bal.ApplicationSessionDate) >= DATE(@initialDate)
	                    AND ( TIME(bal.CreationDate) >= TIME(@initialTime) AND TIME(bal.CreationDate) <= TIME(@initialSecondTime) OR TIME(bal.CreationDate) >= TIME(@finalSecondTime) AND TIME(bal.CreationDate) <= TIME(@finalTime) )
	                    AND DATE(bal.ApplicationSessionDate) <= DATE(@finalDate)
                        AND bal.MovementType = 5
                    GROUP BY
                        MovObs,
                        PaymentDescription,
                        bal.CurrencyId,
                        SessionId,
                        bal.BusinessAccountId
                ) sales
                INNER JOIN cashieraccountsession c ON c.Id = sales.SessionId
                LEFT JOIN XConfigCurrency ON XConfigCurrency.Id = sales.CurrencyId
                LEFT JOIN xconfigterminals ON xconfigterminals.Id = (
                    {string.Format(preSalesDeclarationQuery, "b.Terminal")}
                )
                LEFT JOIN users ON users.Id = (
                    {string.Format(preSalesDeclarationQuery, "b.CreationUserId")}
                )
                LEFT JOIN businessaccounts ba ON ba.Id = sales.BusinessAccountId
                {(sqlAsUnion ? "" : "ORDER BY c.Id" )};
            ";
			
			// With sqlAsUnion the first part ends in UNION ALL and the second has no ORDER BY,
			// making one statement. Otherwise each part ends with its own ORDER BY (cas.Id, then
			// c.Id) and two result sets come back. UNION ALL pairs columns by position, and
			// sales.* followed by the looked-up fields matches the first part's order, so both
			// selects must change together.
			return query + "\n" + salesMovement;
        }

		private string GetMySql()
		{
			return this.GetBaseQuery(false);
		}

		private string GetSqlLite()
		{
			return this.GetBaseQuery(true);
		}
	}
}
