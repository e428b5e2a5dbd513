/*
 * Builds a report that sums document amounts into 48 half-hour slots of the day, split into a
 * Total column and a TotalCashier column, and can draw the Total values as a bar chart. GetQuery
 * picks a MySQL or SQLite statement by the configured database type. Both statements return one
 * row per matching document with its hour, a 0 or 30 minute marker and its two signed amounts.
 * GetTableValuesFromDataTable folds those rows into two 48-element arrays and turns them into a
 * 48-row table with the three grid columns set up in the constructor. Chart reads the same arrays,
 * so it reflects the latest call to GetTableValuesFromDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{

	/// <summary>
	/// Report type registered under translation id 10333, the same id its Name is translated from.
	/// It plugs into SyvoVanBase by overriding the query, the row-to-table conversion, the grid
	/// columns and the chart.
	/// </summary>
	[ClassTranslation(10333)]
	public class TopRegistryOpenHoursSyvoVan : SyvoVanBase
	{
		#region private member variables
		/// <summary>
		/// Its integer value is written straight into both SQL statements as the
		/// DocType.DocumentType filter.
		/// </summary>
		private EDocumentType _documentType;
		/// <summary>
		/// Column definitions in fixed order: index 0 is the slot label, 1 the Total sum and 2 the
		/// TotalCashier sum. GetTableValuesFromDataTable addresses them by these positions.
		/// </summary>
		private List<Settings> _gridColumns = new List<Settings>();
		/// <summary>
		/// Per-slot sums of the Total column: index 2h holds minutes 0–29 of hour h and 2h+1 holds
		/// minutes 30–59. The array is replaced on every data load and read by Chart.
		/// </summary>
		private decimal[] _topRegistryCHtotal = new decimal[48];
		/// <summary>
		/// Per-slot sums of TotalCashier, indexed like the Total array; they appear in the grid but
		/// not in the chart.
		/// </summary>
		private decimal[] _topRegistryCHTotalCashier = new decimal[48];
		#endregion private member variables

		#region public constructors

		/// <summary>
		/// Field names set here must match the columns the result table is built with. Both amount
		/// columns share TotalFormat.
		/// </summary>
		public TopRegistryOpenHoursSyvoVan() : base()
		{
			_gridColumns.Add(new Settings("HourRange", typeof(string), true, false) { Caption = Language.Translate(10332) });
			_gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
			_gridColumns.Add(new Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });
		}
		#endregion public constructors

		#region public properties

		public override string Name
		{
			get { return Language.Translate(10333); }
		}

		/// <summary>
		/// Returns the same list instance on every call, so edits made to its entries affect the
		/// tables built afterwards.
		/// </summary>
		public override List<Settings> GridColumns
		{
			get
			{
				return _gridColumns;
			}
		}

		/// <summary>
		/// Reports that this report offers a chart, although Chart itself can still return null.
		/// </summary>
		public override bool HasChart
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Builds the chart only from the Total sums. Returns null when ValuesTable is null, or
		/// when building the chart throws, because the empty catch block discards the exception.
		/// </summary>
		public override Image Chart
		{
			get
			{
				if (ValuesTable != null)
				{
					try
					{
						// Each half-hour slot gets one label and one bar, labelled with the slot's
						// start taken from HourRange.
						string[] arrayLabels = new string[48];
						double[] arrayData = new double[48];
						Boolean needDivisionByMillion = false;
						for (int i = 0; i <= 47; i++)
						{
							arrayLabels[i] = SyvoVanBase.HourRange[i];
							arrayData[i] = (double)_topRegistryCHtotal[i];
							// A single slot at or above 5000 switches the whole chart to scaled
							// values; for example, slots of 4200 and 6100 are drawn as 4.2 and
							// 6.1.
							if (arrayData[i] >= 5000) { needDivisionByMillion = true; }
						}

						XCChart xcChart = new XCChart();
						var graphTitle = Language.Translate(10331) + " (30min)";
						var graphAxisXTitle = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

						if (needDivisionByMillion == true)
						{
							// In that case the translated axis title built above is replaced by a
							// fixed, untranslated text.
							graphAxisXTitle = "Total (mill " + GlobalVars.GlobalActualCurrency.Symbol + ")";
							for (int i = 0; i < arrayData.Length; i++)
							{
								arrayData[i] = (double)(arrayData[i] / 1000);
							}
						}

						Color[] graphColors = { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
						Color[] barColors = { Color.White, Color.CornflowerBlue };

						// Hands the report name, titles, labels, possibly scaled data and the two
						// colour sets to XCChart.CreateBarChart, whose image is the property's
						// result.
						return xcChart.CreateBarChart(Name, false, graphTitle, 90f, graphAxisXTitle, 90f, arrayLabels, arrayData, graphColors, barColors, 8);
					}
					catch
					{

					}
				}
				return null;
			}
		}
		#endregion public properties

		#region public method

		/// <summary>
		/// Chooses the SQL dialect from IniFile.DbType: SQLite gets the STRFTIME-based statement
		/// and any other type gets the MySQL one. Only the Sql text is set on the returned query.
		/// </summary>
		public override ReportQuery GetQuery()
		{
			if (IniFile.DbType == RalnoRa.Utils.DbTypes.SQLITE)
			{
				return new ReportQuery() { Sql = GetSqlLite() };
			}

			return new ReportQuery() { Sql = GetMySql() };
		}

		/// <summary>
		/// Turns the per-document rows from the query into 48 slot rows. Each amount is rounded to
		/// two decimals, away from zero, before it is added (2.345 becomes 2.35), so a slot's sum
		/// is the sum of rounded values.
		/// </summary>
		protected override DataTable GetTableValuesFromDataTable(DataTable data)
		{
			// New arrays on each call stop sums from an earlier load from carrying over into this
			// one.
			_topRegistryCHtotal = new decimal[48];
			_topRegistryCHTotalCashier = new decimal[48];

			for (int i = 0; i <= 47; i++)
			{
				_topRegistryCHtotal[i] = 0;
			}

			foreach (DataRow dr in data.Rows)
			{
				// HoursRange is 0–23 and MinutsRange is 0 or 30, so pos is h for the first half of
				// hour h and h+30 for the second half. The ranges 0–23 and 30–53 never overlap.
				// With SQLite, HoursRange arrives as text such as "09", which Convert.ToInt32
				// reads as 9.
				Int32 pos = (Convert.ToInt32(dr["HoursRange"]) + Convert.ToInt32(dr["MinutsRange"]));
				// Maps pos to an array index: pos h goes to 2h and pos h+30 goes to 2h+1. A
				// document at 14:45 gives pos 14 + 30 = 44, which lands in index 29. A pos outside
				// 0–23 and 30–53 matches no case, and its row is skipped.
				switch (pos)
				{
					case 0: _topRegistryCHtotal[0] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[0] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 30: _topRegistryCHtotal[1] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[1] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					// Hour 1, minutes 0–29: pos 1 goes to index 2, right after the two slots of
					// hour 0.
					case 1: _topRegistryCHtotal[2] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[2] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 31: _topRegistryCHtotal[3] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[3] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 2: _topRegistryCHtotal[4] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[4] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 32: _topRegistryCHtotal[5] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[5] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 3: _topRegistryCHtotal[6] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[6] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 33: _topRegistryCHtotal[7] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[7] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 4: _topRegistryCHtotal[8] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[8] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 34: _topRegistryCHtotal[9] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[9] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 5: _topRegistryCHtotal[10] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[10] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 35: _topRegistryCHtotal[11] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[11] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 6: _topRegistryCHtotal[12] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[12] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 36: _topRegistryCHtotal[13] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[13] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 7: _topRegistryCHtotal[14] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[14] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 37: _topRegistryCHtotal[15] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[15] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 8: _topRegistryCHtotal[16] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[16] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 38: _topRegistryCHtotal[17] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[17] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 9: _topRegistryCHtotal[18] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[18] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 39: _topRegistryCHtotal[19] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[19] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 10: _topRegistryCHtotal[20] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[20] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 40: _topRegistryCHtotal[21] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[21] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 11: _topRegistryCHtotal[22] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[22] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 41: _topRegistryCHtotal[23] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[23] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 12: _topRegistryCHtotal[24] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[24] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 42: _topRegistryCHtotal[25] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[25] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 13: _topRegistryCHtotal[26] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[26] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 43: _topRegistryCHtotal[27] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[27] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 14: _topRegistryCHtotal[28] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[28] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 44: _topRegistryCHtotal[29] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[29] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 15: _topRegistryCHtotal[30] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[30] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 45: _topRegistryCHtotal[31] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[31] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 16: _topRegistryCHtotal[32] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[32] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 46: _topRegistryCHtotal[33] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[33] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 17: _topRegistryCHtotal[34] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[34] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 47: _topRegistryCHtotal[35] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[35] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 18: _topRegistryCHtotal[36] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[36] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 48: _topRegistryCHtotal[37] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[37] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 19: _topRegistryCHtotal[38] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[38] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 49: _topRegistryCHtotal[39] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[39] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 20: _topRegistryCHtotal[40] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[40] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 50: _topRegistryCHtotal[41] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[41] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 21: _topRegistryCHtotal[42] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[42] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 51: _topRegistryCHtotal[43] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[43] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 22: _topRegistryCHtotal[44] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[44] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 52: _topRegistryCHtotal[45] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[45] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 23: _topRegistryCHtotal[46] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[46] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					// Last slot, 23:30 to 23:59: pos 23 + 30 = 53 goes to index 47, the end of
					// both arrays.
					case 53: _topRegistryCHtotal[47] += Math.Round(StringUtils.StringToDecimal(dr["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[47] += Math.Round(StringUtils.StringToDecimal(dr["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
				}
			}

			// Column names and types come from _gridColumns in the same order, which keeps the
			// grid settings and this table aligned.
			DataTable dt = new DataTable();
			dt.Columns.Add(_gridColumns[0].Field, _gridColumns[0].DataType);
			dt.Columns.Add(_gridColumns[1].Field, _gridColumns[1].DataType);
			dt.Columns.Add(_gridColumns[2].Field, _gridColumns[2].DataType);

			// Every slot gets a row, so slots with no documents show zero in both amount columns.
			for (int i = 0; i <= 47; i++)
			{
				var dr = dt.NewRow();
				// The label joins the start of this slot and the start of the next one; row 1, for
				// example, joins HourRange[1] and HourRange[2]. The last row reads HourRange[48],
				// so HourRange needs at least 49 entries.
				dr[_gridColumns[0].Field] = SyvoVanBase.HourRange[i] + " - " + SyvoVanBase.HourRange[i + 1];
				dr[_gridColumns[1].Field] = _topRegistryCHtotal[i];
				dr[_gridColumns[2].Field] = _topRegistryCHTotalCashier[i];
				dt.Rows.Add(dr);
			}

			return dt;
		}
		#endregion public method

		#region private methods
		private string GetMySql()
		{
			// Total carries TotalAmount for invoice types other than 'CAS', and TotalCashier
			// carries it for 'CAS'. CashierFlow 1 keeps the sign, 2 negates it and any other value
			// gives 0, so a document adds to at most one column. The Replace binds only to the
			// last string literal, where the placeholder sits. It becomes a CertificationNumber
			// filter with the configured series criteria pasted in as text, or is removed when
			// that setting is empty.
			return @"SELECT 	DocumentsBodys.Id, 	Number, 	SerieId, 	DocumentTypeId, 	CreationDate, 	HOUR(CreationDate) AS HoursRange, 	"+
                    "CASE WHEN CAST(MINUTE(CreationDate) AS SIGNED) < 30 THEN 0 ELSE 30 END AS MinutsRange, 	" +
                    "(CASE  		WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )   		WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END )  )    		ELSE 0.000 	END ) AS Total, 	" +
                    "(CASE  		WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )   		WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END )  )    		ELSE 0.000 	END ) AS TotalCashier " +
                    "FROM DocumentsBodys LEFT JOIN XConfigDocumentsTypes AS DocType 	   ON DocType.Id = DocumentsBodys.DocumentTypeId " +
                    "LEFT JOIN XConfigDocumentsSeries 	   " +
                    "ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId  WHERE   (  	" +
                    "(DATE(DocumentsBodys.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsBodys.CreationDate) <= DATE(@finalDate))  	" +
                    "AND   	(  		" +
                    "TIME(DocumentsBodys.CreationDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@initialSecondTime)  		" +
                    "OR  		" +
                    "TIME(DocumentsBodys.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@finalTime)  	" +
                    ")  )        AND DocType.DocumentType = " + ($"{(int)_documentType}") + " <<CERTIFICATIONNUMBER>>  ORDER BY DocumentsBodys.Id, Number, SerieId, DocumentTypeId; "
                    .Replace("<<CERTIFICATIONNUMBER>>", (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : ""));
        }


		/// <summary>
		/// SQLite counterpart of GetMySql, with the same filters, amount rules and placeholder
		/// handling. Hour and minute come from STRFTIME instead of HOUR and MINUTE.
		/// </summary>
		private string GetSqlLite()
		{
			// Adding 0.000000 to each amount makes SQLite return real values even when TotalAmount
			// is stored as an integer. HoursRange here is the two-digit text from '%H', which
			// GetTableValuesFromDataTable converts to a number.
			return @"SELECT DocumentsBodys.Id,        DocumentsBodys.Number,        DocumentsBodys.SerieId,        " +
                    "DocumentsBodys.DocumentTypeId,        DocumentsBodys.CreationDate,        STRFTIME( '%H', DocumentsBodys.CreationDate ) AS HoursRange,            " +
                    "CASE                 WHEN CAST ( STRFTIME( '%M', DocumentsBodys.CreationDate )  AS SIGNED ) < 30 THEN 0   " +
                    "ELSE 30             END AS MinutsRange,        " +
                    "( CASE                 WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )   " +
                    "WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  )   " +
                    "ELSE 0.000         END )  AS Total,       " +
                    "( CASE                 WHEN DocType.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )   " +
                    "WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )  )    " +
                    "ELSE 0.000         END )  AS TotalCashier   FROM DocumentsBodys        LEFT JOIN XConfigDocumentsTypes AS DocType               ON DocType.Id = DocumentsBodys.DocumentTypeId        " +
                    "LEFT JOIN XConfigDocumentsSeries               ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId  WHERE   (  " +
                    "(DATE(DocumentsBodys.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsBodys.CreationDate) <= DATE(@finalDate))  " +
                    "AND   " +
                    "(" +
                    "TIME(DocumentsBodys.CreationDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@initialSecondTime)  " +
                    "OR  " +
                    "TIME(DocumentsBodys.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CreationDate) <= TIME(@finalTime)  " +
                    "  )  )        AND DocType.DocumentType = " + $"{(int)_documentType}" +
                    " <<CERTIFICATIONNUMBER>>  ORDER BY DocumentsBodys.Id,            Number,            SerieId,            DocumentTypeId; "
                    .Replace("<<CERTIFICATIONNUMBER>>", (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "")); 
        }
		#endregion private methods
	}
}
