/*
 * Lists cashier declaration corrections for one business account, with no date range. The
 * constructor builds the grid columns and then registers the account parameter, whose value binds
 * to @businessAccount in the SQL. Session id, account name, user, payment type and currency each
 * come from a correlated subquery, so a missing reference yields null instead of dropping the row.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{	
	[ClassTranslation(46953)]
	public class CashierDeclarationCorrectionSyvoVan : SyvoVanBase
	{		
		/// <summary>
		/// Names must match the aliases selected by GetBaseQuery.
		/// </summary>
		List<Settings> _gridColumns = new List<Settings>();

		public CashierDeclarationCorrectionSyvoVan () :
			base ()
		{
			_gridColumns.Add (new Settings ("SessionId", typeof(int), true, false ) { Caption = Language.Translate (46935)});
			_gridColumns.Add (new Settings ("AccountName", typeof(string), true, false ) { Caption = Language.Translate (46408)});
			_gridColumns.Add (new Settings ("CorrectedDate", typeof(DateTime), true, false ) { Caption = Language.Translate (46955)});			
			_gridColumns.Add (new Settings ("CorrectedUser", typeof(string), true, false ) { Caption = Language.Translate (46957)});			
			_gridColumns.Add (new Settings ("OriginalAmount", typeof(decimal), true, false ) { Caption = Language.Translate (46958), Format = CurrencyFormat});
			_gridColumns.Add (new Settings ("CorrectedAmount", typeof(decimal), true, false ) { Caption = Language.Translate (46959), Format = CurrencyFormat});
			_gridColumns.Add (new Settings ("PaymentGroup", typeof(string), true, false ) { Caption = Language.Translate (46960) });
            _gridColumns.Add (new Settings ("PaymentType", typeof(string), true, false ) { Caption = Language.Translate (30571) });
            _gridColumns.Add (new Settings ("Currency", typeof(string), true, false ) { Caption = Language.Translate (30584) });
            _gridColumns.Add (new Settings ("CorrectionReason", typeof(string), true, false ) { Caption = Language.Translate (46947) });

			// Runs after the columns exist. The account choices are read from GlobalVars at this
			// moment, so accounts added later only appear in a new instance.
			this.SetupParams ();
		}

		void SetupParams()
		{
			ParameterGroups.Add(new ReportParameterGroup()
			{				
				Parameters = new List<ReportParameter>()
				{
					new ReportParameterList<int>()
					{
						// Value 1 is preselected, and the widget offers the id/name pairs built by
						// LoadBusinessAccountValuesParams.
						Name = "BusinessAccount",
						Description = Language.Translate(43784),
						Caption = Language.Translate(43784),
						Value = 1,
						ParamHolder = "@businessAccount",
						Dynamic = false,
						ShowOnWidget = true,
						ValueList = this.LoadBusinessAccountValuesParams(),										
					},
                }
            });
        }        

		/// <summary>
		/// Copies each account into an id/name pair in list order; an empty global list gives an
		/// empty choice list.
		/// </summary>
		List<KeyValuePair<int, string>> LoadBusinessAccountValuesParams()
		{										
			List<KeyValuePair<int, string>> l = new List<KeyValuePair<int, string>>();
						
			foreach(BusinessAccount b in GlobalVars.GlobalListBusinessAccount)			
			{
				l.Add (new KeyValuePair<int, string> (b.Id, b.Name));
			}

			return l;
		}

		public override string Name
		{
            get
            {
                return Language.Translate(46953);
			}
		}

        public override List<Settings> GridColumns
        {
	        get { return _gridColumns; }
        }

        /// <summary>
        /// Returning false hides the date range, which fits a query that filters only by account.
        /// </summary>
        public override bool ShowDateParameters
        {
            get { return false; }
        }

        /// <summary>
        /// Both branches end in the same GetBaseQuery text, so the result does not depend on the
        /// engine.
        /// </summary>
        public override ReportQuery GetQuery()
		{
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return new ReportQuery()
				{
					Sql = this.GetSqlLite()
				};
			}

			return new ReportQuery()
			{
				Sql = this.GetMySql()
			};
		}

		private string GetMySql()
        {
	        return this.GetBaseQuery();
        }

		private string GetSqlLite()
		{
	        return this.GetBaseQuery();
		}

		/// <summary>
		/// Doubles single quotes so a translated label stays valid inside a SQL string literal;
		/// e.g. it's becomes it''s, and null becomes an empty literal.
		/// </summary>
		private static string SqlText(string text)
		{
			return (text ?? string.Empty).Replace("'", "''");
		}

		/// <summary>
		/// PaymentGroupId 0 and 1 get their own labels, and any other value takes the third.
		/// PaymentTypeId 0 shows '-----' instead of a looked-up description. No ORDER BY is given,
		/// so row order is up to the engine.
		/// </summary>
		private string GetBaseQuery()
		{
	        return 
	        $@"
				SELECT
					(
						SELECT
							cas.Id
						FROM cashieraccountsession AS cas
						WHERE
							cas.Guid = cdc.CashierAccountSessionGuid
					) AS SessionId,
					(
						SELECT
							ba.Name
						FROM businessaccounts AS ba
						WHERE
							ba.Id = cdc.BusinessAccountId
					) AS AccountName,
					cdc.CorrectedDate,
					(
						SELECT
							Name
						FROM users AS u
						WHERE 
							u.Id = CorrectedUserId
					) AS CorrectedUser,
					cdc.OriginalAmount,
					cdc.CorrectedAmount,
					(
						CASE 
							WHEN cdc.PaymentGroupId = 0 THEN '{SqlText(Language.Translate(14190))}'
							WHEN cdc.PaymentGroupId = 1 THEN '{SqlText(Language.Translate(14191))}'
							ELSE '{SqlText(Language.Translate(14192))}'
						END
					) AS PaymentGroup,
					(
						CASE 
							WHEN cdc.PaymentTypeId <> 0
							THEN
							(
								SELECT
									x.Description
								FROM xconfigpaymenttypes AS x
								WHERE
									x.Id = cdc.PaymentTypeId
							)
							ELSE '-----'
						END
					) AS PaymentType,
					(
						SELECT
							Description
						FROM xconfigcurrency AS x
						WHERE
							x.Id = cdc.CurrencyId
					) AS Currency,
					cdc.CorrectionReason
				FROM cashierdeclarationscorrection AS cdc
				WHERE
					cdc.BusinessAccountId = @businessAccount;";
		}
	}
}
