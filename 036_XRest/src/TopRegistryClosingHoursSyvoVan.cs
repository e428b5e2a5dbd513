/*
 * Builds a report of sales totals per half-hour of the day, split into a general total and a
 * cashier-type total, with a bar chart of the general total. GetQuery picks a MySQL or SQLite
 * statement that sums document totals per date, hour and half-hour within a date range and two
 * time windows. GetTableValuesFromDataTable folds those rows into two 48-slot arrays and turns
 * them into a 48-row grid table. The Chart getter reads the arrays that the last table build left
 * behind, so it only shows data after that method has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Finance by hours report.
	/// </summary>
	[ClassTranslation(10329)]
	public class TopRegistryClosingHoursSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Its integer value is written straight into the WHERE clause of both queries as the
		/// DocumentType filter.
		/// </summary>
		private EDocumentType _documentType;
		/// <summary>
		/// Column definitions for the grid; GetTableValuesFromDataTable reads them by position, so
		/// their order fixes which field gets the range text, the total and the cashier total.
		/// </summary>
		private readonly List<Settings> _gridColumns = new List<Settings>();
		/// <summary>
		/// General total for each half-hour slot: slot 2h holds hh:00 to hh:29 and slot 2h+1 holds
		/// hh:30 to hh:59, so 48 slots cover the day. The table build fills it and the chart reads
		/// it.
		/// </summary>
		private decimal[] _topRegistryCHtotal = new decimal[48];
		/// <summary>
		/// Same slot layout as the general total, but summing only the cashier-type column; it goes
		/// into the grid and not into the chart.
		/// </summary>
		private decimal[] _topRegistryCHTotalCashier = new decimal[48];

		/// <summary>
		/// Finance by hours report.
		/// </summary>
		public TopRegistryClosingHoursSyvoVan()
		{
			// Index 0 holds the range label, 1 the general total and 2 the cashier total; the
			// table build uses these positions.
			_gridColumns.Add(new Settings("HourRange", typeof(string)) { Caption = Language.Translate(10332) });
			_gridColumns.Add(new Settings("Total", typeof(decimal)) { Caption = Language.Translate(10202), Format = TotalFormat });
			_gridColumns.Add(new Settings("TotalCashier", typeof(decimal)) { Caption = Language.Translate(38825), Format = TotalFormat });
		}

		/// <summary>
		///Gets the name. 
		/// </summary>
		/// <value>The reports name.</value>
		public override string Name => Language.Translate(10329);

		/// <summary>
		/// Gets the grid columns.
		/// </summary>
		/// <value>The grid columns.</value>
		public override List<Settings> GridColumns => _gridColumns;

		/// <summary>
		/// Has chart?
		/// </summary>
		/// <value><c>true</c> if has chart; otherwise, <c>false</c>.</value>
		public override bool HasChart => true;

		/// <summary>
		/// Gets the chart.
		/// </summary>
		/// <value>The chart.</value>
		public override Image Chart
		{
			// Plots only the general total per slot. It yields null when there is no values table
			// or when building the chart throws.
			get
			{
				// Only checks that a values table exists; the numbers come from the slot arrays
				// filled while that table was built.
				if (ValuesTable != null)
				{
					try
					{
						// One label per slot, taken from the start of each half-hour range, so the
						// chart has 48 bars.
						string[] hours = new string[48];
						double[] total = new double[48];
						bool biggerTotal = false;

						// Copies the decimal slot totals into doubles for the chart and notes
						// whether any slot is large enough to need rescaling.
						for (int t = 0; t <= 47; t++)
						{
							hours[t] = HourRange[t];
							total[t] = (double) _topRegistryCHtotal[t];
							// A single slot at or above 5000 is enough to switch the whole axis to
							// the scaled form.
							if (total[t] >= 5000)
							{
								biggerTotal = true;
							}
						}

						// The x-axis caption gets a fixed "(30min)" suffix that names the slot
						// width.
						string xTitle = Language.Translate(10331) + " (30min)";
						string yTitle = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

						// When scaling applies, the y caption is replaced by fixed English text
						// and every bar is divided by 1000, so all bars keep the same scale; for
						// example 7500 becomes 7.5 and 300 becomes 0.3.
						if (biggerTotal)
						{
							yTitle = "Total (mill " + GlobalVars.GlobalActualCurrency.Symbol + ")";
							for (int t = 0; t < total.Length; t++)
							{
								total[t] = (total[t] / 1000);
							}
						}

						// Colour sets for the bars and their padding, handed unchanged to the
						// chart builder.
						Color[] barColors = { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
						Color[] padderColors = { Color.White, Color.CornflowerBlue };

						// The report name becomes the chart title, with the slot labels and the
						// possibly scaled totals as the data.
						return new XCChart().CreateBarChart(Name, false,
							xTitle, 90, yTitle, 90, hours, total, barColors, padderColors, 8);
					}
					catch
					{
						//ignore
					}
				}

				// Reached both when there is no values table and when the try block threw, so
				// callers cannot tell the two cases apart.
				return null;
			}
		}

		/// <summary>
		/// Gets the query.
		/// </summary>
		/// <returns>The query.</returns>
		public override ReportQuery GetQuery()
		{
			// Any database type other than SQLite gets the MySQL text. Both statements use the
			// same named date and time parameters, so whoever binds them works the same way for
			// either one.
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return new ReportQuery
				{
					Sql = GetSqlLite(),
				};
			}

			return new ReportQuery
			{
				Sql = GetMySql(),
			};
		}

		/// <summary>
		/// Gets the table values from data table.
		/// </summary>
		/// <returns>The table values from data table.</returns>
		/// <param name="data">Data.</param>
		protected override DataTable GetTableValuesFromDataTable(DataTable data)
		{
			// Fresh arrays on every call, so totals from an earlier run do not add onto this one
			// and the chart reflects only the latest data.
			_topRegistryCHtotal = new decimal[48];
			_topRegistryCHTotalCashier = new decimal[48];

			for (int i = 0; i <= 47; i++)
			{
				_topRegistryCHtotal[i] = 0;
			}

			// Several rows can land in the same slot: both queries also group by calendar date,
			// and the SQLite one also groups by sale zone. That is why each case adds onto its
			// slot with += and does not overwrite it.
			foreach (DataRow row in data.Rows)
			{
				// The query gives the hour (0 to 23) and a half marker of 0 or 30, so their sum is
				// unique: 0 to 23 for first halves and 30 to 53 for second halves. Hour h with
				// marker 0 maps to slot 2h, and with marker 30 to slot 2h+1; for example 14 + 30 =
				// 44 goes to slot 29. Any other sum matches no case and the row is skipped.
				switch (Convert.ToInt32(row["HoursRange"]) + Convert.ToInt32(row["MinutsRange"]))
				{
					case 0:
						// Each row's value is rounded to two decimals, with halves rounded away
						// from zero, before it is added. The slot total is therefore a sum of
						// rounded amounts.
						_topRegistryCHtotal[0] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[0] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					// Hour 0 with marker 30 gives 30, the 00:30 to 00:59 slot.
					case 30:
						_topRegistryCHtotal[1] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[1] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					// From here on the cases come in pairs per hour: the plain hour for the first
					// half and the hour plus 30 for the second.
					case 1:
						_topRegistryCHtotal[2] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[2] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 31:
						_topRegistryCHtotal[3] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[3] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 2:
						_topRegistryCHtotal[4] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[4] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 32:
						_topRegistryCHtotal[5] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[5] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 3:
						_topRegistryCHtotal[6] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[6] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 33:
						_topRegistryCHtotal[7] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[7] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 4:
						_topRegistryCHtotal[8] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[8] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 34:
						_topRegistryCHtotal[9] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[9] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 5:
						_topRegistryCHtotal[10] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[10] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 35:
						_topRegistryCHtotal[11] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[11] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 6:
						_topRegistryCHtotal[12] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[12] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 36:
						_topRegistryCHtotal[13] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[13] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 7:
						_topRegistryCHtotal[14] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[14] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 37:
						_topRegistryCHtotal[15] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[15] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 8:
						_topRegistryCHtotal[16] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[16] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 38:
						_topRegistryCHtotal[17] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[17] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 9:
						_topRegistryCHtotal[18] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[18] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 39:
						_topRegistryCHtotal[19] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[19] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 10:
						_topRegistryCHtotal[20] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[20] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 40:
						_topRegistryCHtotal[21] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[21] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 11:
						_topRegistryCHtotal[22] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[22] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 41:
						_topRegistryCHtotal[23] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[23] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 12:
						_topRegistryCHtotal[24] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[24] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 42:
						_topRegistryCHtotal[25] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[25] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 13:
						_topRegistryCHtotal[26] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[26] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 43:
						_topRegistryCHtotal[27] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[27] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 14:
						_topRegistryCHtotal[28] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[28] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 44:
						_topRegistryCHtotal[29] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[29] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 15:
						_topRegistryCHtotal[30] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[30] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 45:
						_topRegistryCHtotal[31] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[31] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 16:
						_topRegistryCHtotal[32] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[32] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 46:
						_topRegistryCHtotal[33] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[33] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 17:
						_topRegistryCHtotal[34] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[34] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 47:
						_topRegistryCHtotal[35] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[35] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					// Hour 18: 18 goes to slot 36 and 48 goes to slot 37. The sum 48 here is a
					// case value, not a slot count.
					case 18:
						_topRegistryCHtotal[36] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[36] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 48:
						_topRegistryCHtotal[37] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[37] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 19:
						_topRegistryCHtotal[38] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[38] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 49:
						_topRegistryCHtotal[39] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[39] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 20:
						_topRegistryCHtotal[40] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[40] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 50:
						_topRegistryCHtotal[41] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[41] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 21:
						_topRegistryCHtotal[42] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[42] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 51:
						_topRegistryCHtotal[43] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[43] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					case 22:
						_topRegistryCHtotal[44] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[44] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 52:
						_topRegistryCHtotal[45] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[45] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;

					// The last hour of the day: 23 maps to slot 46 and 53 to slot 47, the final
					// slot.
					case 23:
						_topRegistryCHtotal[46] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[46] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
					case 53:
						_topRegistryCHtotal[47] += Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
						_topRegistryCHTotalCashier[47] += Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
						break;
				}
			}

			// The output columns are built from the grid settings, so field names and types match
			// what the grid expects.
			DataTable table = new DataTable();
			table.Columns.Add(_gridColumns[0].Field, _gridColumns[0].DataType);
			table.Columns.Add(_gridColumns[1].Field, _gridColumns[1].DataType);
			table.Columns.Add(_gridColumns[2].Field, _gridColumns[2].DataType);

			// Always emits all 48 slots, including empty ones with zero totals, so the grid has a
			// fixed length whatever the query returned.
			for (int i = 0; i <= 47; i++)
			{
				DataRow row = table.NewRow();
				// The label joins the start of this slot with the start of the next. This needs
				// HourRange to have an entry at index 48 for the last row.
				row[_gridColumns[0].Field] = HourRange[i] + " - " + HourRange[i + 1];
				row[_gridColumns[1].Field] = _topRegistryCHtotal[i];
				row[_gridColumns[2].Field] = _topRegistryCHTotalCashier[i];
				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// The MySQL statement: it sums signed totals per close date, hour and half-hour for one
		/// document type, inside the date range and either of two time windows.
		/// </summary>
		private string GetMySql()
		{
			// CashierFlow 1 adds a document's rounded total, 2 subtracts it and any other value
			// adds 0. Total takes only invoice types other than 'CAS', and TotalCashier takes only
			// 'CAS', so each document counts toward exactly one of the two sums. The date bounds
			// are inclusive, and a close time passes if it falls inside either of the two
			// inclusive time windows. The placeholder is swapped for a CertificationNumber
			// condition when the terminal's series criteria setting is not empty, and removed
			// otherwise; the setting's text is inserted as is.
			return ("SELECT " +
					"       DATE(DocumentsHeaders.CloseDate) as DateRange," +

					"       HOUR(DocumentsHeaders.CloseDate) as HoursRange," +
					"       CASE" +
					"           WHEN CAST(MINUTE(DocumentsHeaders.CloseDate) as SIGNED) < 30 THEN 0" +
					"           ELSE 30" +
					"       end as MinutsRange," +

					"       sum( CASE " +
					"           WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
					"            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
					" *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )" +
					"  ) " +
					"            ELSE 0.000 " +
					"    END )  AS Total, " +
					"    sum( CASE " +
					"           WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) ) " +
					"            WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
					" *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )" +
					"  ) " +
					"            ELSE 0.000 " +
					"    END )  AS TotalCashier " +
					" FROM DocumentsHeaders " +
					" LEFT JOIN XConfigDocumentsTypes AS DocType " +
					"    ON DocType.Id = DocumentsHeaders.DocumentTypeId" +
					" LEFT JOIN XConfigDocumentsSeries" +
					"    ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId" +
					" WHERE " +

					" (" +
					"	(DATE(DocumentsHeaders.CloseDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CloseDate) <= DATE(@finalDate))" +
					"	AND " +
					"	(" +
					"		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)" +
					"		OR" +
					"		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)" +
					"	)" +
					" )" +

					"       AND DocType.DocumentType = " + (int) _documentType + " <<CERTIFICATIONNUMBER>> " +
					"   GROUP by DateRange , HoursRange , MinutsRange ").Replace("<<CERTIFICATIONNUMBER>>",
				!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
					? " and xconfigdocumentsseries.CertificationNumber = " + IniFile
						   .TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
					: "");
		}

		/// <summary>
		/// The SQLite statement: the same sums and filters as the MySQL one, written with strftime,
		/// plus an extra grouping by sale zone.
		/// </summary>
		private string GetSqlLite()
		{
			// strftime '%H' returns a zero-padded text hour such as "09"; the table build converts
			// it with Convert.ToInt32, which gives 9. Grouping by SaleZoneAreaObjectId can split
			// one slot into several rows, which the table build adds back together. The GROUP BY
			// repeats the full hour and half-hour expressions. The certification placeholder is
			// handled the same way as in the MySQL text.
			return ("SELECT " +
					"DocumentsHeaders.SaleZoneAreaObjectId as SaleZoneAreaObjectId," +

					"       date( DocumentsHeaders.CloseDate ) AS DateRange, " +

					"       strftime( '%H', DocumentsHeaders.CloseDate ) AS HoursRange, " +
					"       ( " +
					"       CASE " +
					"                WHEN CAST ( strftime( '%M', CloseDate )  AS integer ) < 30 THEN 0 " +
					"                 ELSE 30 " +
					"        END " +
					" ) AS MinutsRange,  " +

					"       sum( CASE " +
					"            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
					"             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
					" *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )" +
					"  ) " +
					"             ELSE 0.00 " +
					" END )  AS Total, " +
					"       sum( CASE " +
					"            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 ) " +
					"             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
					" *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )" +
					"  ) " +
					"             ELSE 0.00 " +
					" END )  AS TotalCashier  " +
					" FROM DocumentsHeaders" +
					" LEFT JOIN XConfigDocumentsTypes AS DocType " +
					"     ON DocType.Id = DocumentsHeaders.DocumentTypeId" +
					" LEFT JOIN XConfigDocumentsSeries" +
					"    ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId" +
					" WHERE" +
					" (" +
					"	(DATE(DocumentsHeaders.CloseDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CloseDate) <= DATE(@finalDate))" +
					"	AND " +
					"	(" +
					"		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)" +
					"		OR" +
					"		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)" +
					"	)" +
					" )" +
					"       AND DocType.DocumentType = " + (int) _documentType + " <<CERTIFICATIONNUMBER>> " +
					"GROUP BY DocumentsHeaders.SaleZoneAreaObjectId," +
					"           date( DocumentsHeaders.CloseDate )," +
					"           strftime( '%H', DocumentsHeaders.CloseDate )," +
					"           ( " +
					"         CASE " +
					"          WHEN CAST ( strftime( '%M', CloseDate )  AS integer ) < 30 THEN 0 " +
					"           ELSE 30" +
					" END ); ").Replace("<<CERTIFICATIONNUMBER>>",
				!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
					? " and xconfigdocumentsseries.CertificationNumber = " + IniFile
						   .TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
					: "");
		}
	}
}
