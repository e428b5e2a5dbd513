/*
 * Builds a per-customer current-account statement from checkingaccountcustomers. For each
 * CustomerKeyId it sums credits and debits inside the chosen period, the same over whole calendar
 * years, and a balance up to the final date. The constructor registers two hidden year parameters.
 * GetQuery fills them from InitialDate and FinalDate before returning SQL, for SQLite or any other
 * database, that refers to them. Results reach the grid through the eight columns set up in the
 * constructor, whose fields match the SQL aliases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(14022)]
    public class BalanceSheetSyvoVan : SyvoVanBase
    {
        private EDocumentType _documentType;
        private ReportParameter<Date> _initialYear;
        private ReportParameter<Date> _finalYear;
        /// <summary>
        /// Each Field here equals an alias returned by both SQL texts, so renaming one side alone
        /// breaks the column match.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();

        public BalanceSheetSyvoVan()
        {
            _gridColumns.Add(
                new Settings("EntityKeyId", typeof(string), true, false)
                {
                    Caption = Language.Translate(6006),
                    HorizontalAlignment = HAlignment.right
                }
            );

            _gridColumns.Add(
                new Settings("EntityDescription", typeof(string), true, false)
                {
                    Caption = Language.Translate(10012)
                }
            );

            _gridColumns.Add(
                new Settings("MonthCredit", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(43114),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("MonthDebit", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(43115),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("YearCredit", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(43116),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("YearDebit", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(43118),
                    Format = TotalFormat
                }
            );

            _gridColumns.Add(
                new Settings("Balance", typeof(decimal), true, false)
                {
                    Caption = Language.Translate(106),
                    Format = TotalFormat
                }
            );
            
            _gridColumns.Add(
                new Settings("BalanceType", typeof(string), true, false)
                {
                    Caption = Language.Translate(322),
                }
            );
            
            // Both year parameters sit, invisible, in an invisible group, so code fills them
            // rather than the user.
            _initialYear = new ReportParameter<Date>
            {
                Name = "InitialYear",
                ParamHolder = "@initialYear",
                IsVisible = false
            };

            _finalYear = new ReportParameter<Date>
            {
                Name = "FinalYear",
                ParamHolder = "@finalYear",
                IsVisible = false
            };

            ParameterGroups.Add(new ReportParameterGroup
            {
                Parameters = new List<ReportParameter>
                {
                    _initialYear, _finalYear
                },
                IsVisible = false
            });
        }

        public override string Name
        {
            get { return RalnoRa.Utils.Localization.Language.Translate(14022); }
        }

        public override List<Settings> GridColumns
        {
            get { return _gridColumns; }
        }

        /// <summary>
        /// Turns off the time-of-day parameters; neither SQL text filters by time.
        /// </summary>
        public override bool ShowTimeParameters => false;

        public override ReportQuery GetQuery()
        {
            // Must run before the query text is used, since both SQL versions read @initialYear
            // and @finalYear. With InitialDate in one year and FinalDate in the next, the year
            // window runs from 1 January of the first to 31 December of the second.
            _initialYear.Value = (Date)new DateTime(InitialDate.Year, 1, 1);
            _finalYear.Value = (Date)new DateTime(FinalDate.Year, 12, 31);
            
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new ReportQuery
                {
                    Sql = GetSqlLite()
                };
            }
            
            return new ReportQuery
            {
                Sql = GetMySql()
            };
        }
        
        private string GetMySql()
        {
            return
$@"Select 
	View1.EntityKeyId as EntityKeyId,
	View1.EntityDescription as EntityDescription,
	View1.MonthCredit as MonthCredit,
	View1.MonthDebit as MonthDebit,
	View1.YearCredit as YearCredit,
	View1.YearDebit as YearDebit,
	View1.Balance as Balance,
	(CASE 
	 WHEN Balance < 0 THEN 'D'
	 WHEN Balance > 0 THEN 'C'
	 ELSE ' '
	 END) AS BalanceType
FROM (
	Select 
		CustomerKeyId AS EntityKeyId,
		CustomerName AS EntityDescription,
		SUM(ROUND((CASE 
			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE(@initialDate) AND DATE(Registerdate) <= DATE(@finalDate)
			 THEN (Total * -1)
			 ELSE 0.000000
		END),2)) as MonthCredit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE(@initialDate) AND DATE(Registerdate) <= DATE(@finalDate)
			 THEN Total
			 ELSE 0.000000
		END),2)) as MonthDebit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE(@initialYear) AND DATE(Registerdate) <= DATE(@finalYear)
			 THEN (Total * -1)
			 ELSE 0.000000
		END),2)) as YearCredit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE(@initialYear) AND DATE(Registerdate) <= DATE(@finalYear)
			 THEN Total
			 ELSE 0.000000
		END),2)) as YearDebit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) <= DATE(@finalDate) THEN (TOTAL * -1)
			 WHEN Type = 'C' AND DATE(Registerdate) <= DATE(@finalDate) THEN (Total)
			 ELSE 0.000000
		END),2)) as Balance
	from checkingaccountcustomers
	GROUP BY CustomerKeyId
	ORDER BY CAST(CustomerKeyId as signed) ) AS View1; ";
        }
        
        /// <summary>
        /// Same columns and rules as GetMySql. Adding 0.000000 keeps amounts REAL in SQLite,
        /// Balance is rounded again after summing, and keys are ordered by CAST to INTEGER.
        /// </summary>
        private string GetSqlLite()
        {
            return
                $@"Select 
	View1.EntityKeyId as EntityKeyId,
	View1.EntityDescription as EntityDescription,
	View1.MonthCredit as MonthCredit,
	View1.MonthDebit as MonthDebit,
	View1.YearCredit as YearCredit,
	View1.YearDebit as YearDebit,
	View1.Balance as Balance,
	(CASE 
	 WHEN Balance < 0 THEN 'D'
	 WHEN Balance > 0 THEN 'C'
	 ELSE ' '
	 END) AS BalanceType
FROM (	
	Select 
		CustomerKeyId AS EntityKeyId,
		CustomerName AS EntityDescription,
		SUM(ROUND((CASE 
			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE(@initialDate) AND DATE(Registerdate) <= DATE(@finalDate)
			 THEN ((Total + 0.000000) * -1)
			 ELSE 0.000000
		END),2)) as MonthCredit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE(@initialDate) AND DATE(Registerdate) <= DATE(@finalDate)
			 THEN (Total + 0.000000)
			 ELSE 0.000000
		END),2)) as MonthDebit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE(@initialYear) AND DATE(Registerdate) <= DATE(@finalYear)
			 THEN ((Total + 0.000000) * -1)
			 ELSE 0.000000
		END),2)) as YearCredit, 
		SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE(@initialYear) AND DATE(Registerdate) <= DATE(@finalYear)
			 THEN (Total + 0.000000)
			 ELSE 0.000000
		END),2)) as YearDebit, 
		ROUND(SUM(ROUND((CASE 
			 WHEN Type = 'D' AND DATE(Registerdate) <= DATE(@finalDate) THEN ((Total + 0.000000) * -1)
			 WHEN Type = 'C' AND DATE(Registerdate) <= DATE(@finalDate)  THEN (Total + 0.000000)
			 ELSE 0.000000
		END),2)),2) as Balance
	from checkingaccountcustomers
	Group By CustomerKeyId 
	ORDER BY CAST(CustomerKeyId AS INTEGER) ) AS View1; ";
        }
    }
}
