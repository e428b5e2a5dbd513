/*
 * Shows each customer's current-account balance from CheckingAccountCustomers: 'C' entries count
 * as credits and 'D' entries are subtracted. It also offers a bar chart built from ValuesTable.
 * GetQuery picks SQLite or MySQL text from IniFile.DbType. Date parameters are hidden because the
 * balance covers every entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	[ClassTranslation (13551)]
	public class CustomerBalanceSyvoVan : SyvoVanBase
	{
		List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings> ();

		public CustomerBalanceSyvoVan () : base ()
		{
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("CustomerKeyId", typeof(string), true, false) { Caption = "Id", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("CustomerName", typeof(string), true, false) { Caption = Language.Translate (31236) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("RegisterDate", typeof(DateTime), true, false) { Caption = Language.Translate (34310), Format = "dd/MM/yyyy" });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("Balance", typeof(decimal), true, false) { Caption = Language.Translate (106), Format = TotalFormat });
		}

		public override string Name {
			get {
				return Language.Translate (13551);
			}
		}

		public override List<XDctrGridViewColumn.Settings> GridColumns {
			get {
				return _gridColumns;
			}
		}

		public override bool ShowDateParameters {
			get {
				return false;
			}
		}

		public override bool HasChart {
			get {
				return true;
			}
		}

		/// <summary>
		/// Builds one bar per row, labelled by CustomerName. If any balance is 5000 or more in
		/// absolute value, every value is divided by 1000 and the axis label gets a translated
		/// suffix. Example: balances 7200 and 350 are drawn as 7.2 and 0.35. Any exception while
		/// building the chart is caught, and null is returned.
		/// </summary>
		public override Image Chart {
			get {
				if (ValuesTable != null) {
					try {
						int row_size = ValuesTable.Rows.Count;

						string[] entries = new string [row_size];
						double[] values = new double [row_size];
						bool is_down_than_thousand = false;

						for (int i = 0; i < ValuesTable.Rows.Count; i++) {
							entries [i] = Convert.ToString (ValuesTable.Rows [i] ["CustomerName"]);
							values [i] = StringUtils.StringToDouble (ValuesTable.Rows [i] ["Balance"]);

							if (values [i] >= 5000 || values [i] <= (-5000)) {
								is_down_than_thousand = true;
							}
						}

						string name = "Clientes";
						string description = "Saldo";

						if (is_down_than_thousand) {
							description = "Saldo (" + Language.Translate (10339) + ")";

							for (int i = 0; i < values.Length; i++) {
								values [i] = values [i] / 1000;
							}
						}

						Color[] fore_colors = new Color[3] {
							System.Drawing.Color.CornflowerBlue,
							System.Drawing.Color.White,
							System.Drawing.Color.CornflowerBlue
						};

						Color[] background_color = new Color[2] {
							System.Drawing.Color.White,
							System.Drawing.Color.CornflowerBlue
						};

						return new XCChart ().CreateBarChart (Name, false, name, 0.0f, description, 90.0f, entries, values, fore_colors, background_color, 8);
					} catch {
					}
				}

				return null;
			}
		}

		public override ReportQuery GetQuery ()
		{
			if (IniFile.DbType == DbTypes.SQLITE) {
				return new ReportQuery () {
					Sql = GetSqlLite ()
				};
			}

			return new ReportQuery () {
				Sql = GetMySql ()
			};
		}

		/// <summary>
		/// Balance sums 'C' totals minus 'D' totals. Rows of any other type give NULL in the CASE,
		/// which SUM skips. Example: C 100 and D 30 give 70.
		/// </summary>
		string GetMySql ()
		{
			return @"SELECT       CustomerKeyId,        CustomerName,       RegisterDate,       SUM(CASE          WHEN Type = 'D' THEN ( Total * -1 )           WHEN Type = 'C' THEN ( Total )       END) as Balance  FROM CheckingAccountCustomers GROUP BY CustomerKeyId ORDER BY " + DbUtil.GetSQLOrderBy ("CustomerKeyId") + "; ";
		}

		/// <summary>
		/// Each entry is rounded to 2 decimals before summing and the sum is rounded again. Other
		/// types add 0, and no ORDER BY is applied.
		/// </summary>
		string GetSqlLite ()
		{
			return @"SELECT customerKeyId,        CustomerName,        ROUND(SUM( CASE                 WHEN Type = 'D' THEN ( ROUND( ( Total * -1), 2 ) )                  WHEN Type = 'C' THEN ( ROUND( Total, 2 ) )                  ELSE 0.000000        END ),2) AS Balance   FROM CheckingAccountCustomers  GROUP BY CustomerKeyId;";
		}
	}
}
