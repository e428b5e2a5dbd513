/*
 * Shows a modal, borderless chooser that lets the user print a report as a PDF file, as an A4
 * print or as a coupon, and then runs the chosen job on a background thread. The constructor opens
 * the chooser only when the report has data rows or a non-empty list, and warns otherwise. Every
 * way of closing the chooser destroys it, and its Destroyed handler calls Print, which dispatches
 * on the format stored by the button handlers. PDF and A4 first rewrite the layout into a
 * temporary file with placeholders filled from BuildLayoutVars. Coupon passes those variables and
 * a one-row totals table from BuildSumDataTable directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class PrintSyvoVanUI
	{
		/// <summary>
		/// Values start at 1, so default(FormatToPrint), which is 0, means that no format was
		/// chosen.
		/// </summary>
		public enum FormatToPrint {
			PDF = 1,
			A4 = 2,
			Cuppon = 3
		}

		Gtk.Window _parent = null;
		PrintReport _report = null;

		/// <summary>
		/// Static, so every instance writes its substituted layout to this same fixed file, which
		/// is then given to the printer as ReportURI.
		/// </summary>
		private static string _reportPath =  Constant.PathReportA4("") + "TOPRINT_TMP_REPORT.xdr";
		private FormatToPrint _printFormat;

		public PrintSyvoVanUI (Gtk.Window parent, PrintReport report)
		{
			_parent = parent;
			_report = report;
			// Either kind of content is enough: a DataTable with at least one row, or a list type
			// together with a non-empty list.
			if (_report != null && ((_report.HasDataTable && _report.DataTable.Rows.Count > 0) || 
										(_report.ListType != null && _report.List != null && _report.List.Count > 0))) {
				ShowPrintChoice ();
			} else {
				MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(14388));
			}
		}

		void ShowPrintChoice ()
		{
			Gtk.Window dialog = new Gtk.Window(Gtk.WindowType.Toplevel) {TransientFor = _parent, 
				TypeHint = Gdk.WindowTypeHint.Dialog,
				Modal = true,
				WindowPosition = Gtk.WindowPosition.Center,
				Decorated=false
			};
			
			// Losing focus counts as cancelling: the window is destroyed while _printFormat still
			// holds 0, so the Destroyed handler's Print call does nothing.
			dialog.FocusOutEvent += (object a, FocusOutEventArgs b) => {
				dialog.Destroy();
			};
		
			// Every close path ends here, so printing starts only after the chooser is gone and
			// uses whichever format the clicked button stored.
			dialog.Destroyed += (object a, EventArgs b) => {
				Print();
			};
			
			Gtk.Label lblPdf = new Label("PDF");
			lblPdf.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			
			Gtk.Button btnPdf =new Button(lblPdf){ WidthRequest = ViewUtils.scale(80),  HeightRequest = ViewUtils.scaleHeight(80) };
			btnPdf.Clicked += (object a, EventArgs b) => {
				_printFormat = FormatToPrint.PDF;
				dialog.Destroy();
			};

			Gtk.Label lblA4 = new Label("A4");
			lblA4.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			
			Gtk.Button btnA4 =new Button(lblA4){ WidthRequest = ViewUtils.scale(80),  HeightRequest = ViewUtils.scaleHeight(80) };
			btnA4.Clicked += (object a, EventArgs b) => {
				_printFormat = FormatToPrint.A4;
				dialog.Destroy();
			};
			
			Gtk.Label lblCupon = new Label(Language.Translate(392));
			lblCupon.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(18)));

			Gtk.Button btnCuppon =new Button(lblCupon){ WidthRequest = ViewUtils.scale(80),  HeightRequest = ViewUtils.scaleHeight(80) };
			// When coupons are not allowed, the button is still shown but disabled and has no
			// handler.
			if (_report.CanPrintCuppon) {
				btnCuppon.Clicked += (object a, EventArgs b) => {
					_printFormat = FormatToPrint.Cuppon;
					dialog.Destroy();
				};
			} else {
				btnCuppon.Sensitive = false;
			}

			XDctrButtonWT btnClose = new XDctrButtonWT(ButtonType.Close);
			btnClose.Clicked += (XDctrButtonWT a) => {
				// Resets to 0 so that Print's switch matches no case and nothing is printed.
				_printFormat = default(FormatToPrint);
				dialog.Destroy();
			};
			
			Gtk.HBox internalBox = new HBox (false, 0);
			internalBox.PackStart(btnPdf, true, true, (uint)ViewUtils.scale(10));
			internalBox.PackStart(btnA4, true, true, (uint)ViewUtils.scale(10));
			internalBox.PackStart(btnCuppon, true, true, (uint)ViewUtils.scale(10));
			HBox hb = new HBox(false, 0);
			hb.PackEnd(btnClose, false, false, (uint)ViewUtils.scale(10));
			VBox printBox = new VBox (false, 0);
			printBox.PackStart(internalBox, true, true, (uint)ViewUtils.scaleHeight(10));
			printBox.PackStart(hb, true, true, (uint)ViewUtils.scaleHeight(10));
			dialog.Add (printBox);
			
			dialog.ShowWithBackground(0);
		}

		void Print()
		{
			switch (_printFormat)
			{
			case FormatToPrint.PDF:
				PrintPdf ();
				break;
			case FormatToPrint.A4:
				PrintA4 ();
				break;
			case FormatToPrint.Cuppon:
				PrintCuppon ();
				break;
			}
		}

		void PrintPdf()
		{
			// The source layout at ReportUri must exist, because BuildHeaderAndFooterLayout reads
			// it. The warning names the expected file as DokName in upper case plus ".xdr".
			if (!File.Exists(_report.ReportUri)) {
				String message = Language.Translate(42429, new string[] { _report.DokName.ToUpper() + ".xdr" });
				MessageDG.ShowExclamation(_parent, Constant.ApplicationName, message);
				return;
			}

			string filePath = PathDialog.SaveFile (_parent, null, _report.Name, "pdf");
			// A null or empty path means the save dialog was cancelled, so no waiting indicator or
			// thread is started.
			if (string.IsNullOrEmpty (filePath)) {
				return;
			}

			SyvoVansViewUI parent = null;
			// The waiting indicator is shown only when the parent window is a SyvoVansViewUI; for
			// any other parent, parent stays null and the later hide is skipped.
			if (_parent is SyvoVansViewUI) {
				parent = (SyvoVansViewUI)_parent;
				parent.ShowWaiting (true);
			}

			string executeError = null;
			// Runs the whole print job off the GTK thread. executeError is captured by both
			// lambdas and is set before the Invoke callback is queued.
			new Thread (new ThreadStart (() => {
				try {
					BuildHeaderAndFooterLayout ();

					// Name carries the user's chosen PDF path, and the report file is the
					// substituted temporary layout rather than ReportUri. The boolean flags differ
					// from the ones PrintA4 passes.
					SyvoVansUtil.PrintREPORT (new ReportBE () {
						Id = 0,
						Name = filePath,
						Parameters = "SQL",
						ReportURI = _reportPath,
						TerminalId = RalnoRa.Utils.IniFile.Terminal,
						Visible = true,
						DataTable = _report.DataTable
					}, false, true, false, false, true);
				} catch (Exception ex) {
					executeError = ex.Message;
				}
				// GTK widgets may only be touched on the main loop thread, so hiding the indicator
				// and showing any error are marshalled back with Application.Invoke.
				Application.Invoke ((a, b) => {
					if (parent != null) {
						parent.HideWaiting ();
					}

					if (!string.IsNullOrEmpty (executeError)) {
						MessageDG.ShowError (_parent, Language.Translate(42218), executeError);
					}
				});
			})).Start ();
		}

		void PrintA4()
		{
			if (!File.Exists(_report.ReportUri)) {
				String message = Language.Translate(42429, new string[] { _report.DokName.ToUpper() + ".xdr" });
				MessageDG.ShowExclamation(_parent, Constant.ApplicationName, message);
				return;
			}

			SyvoVansViewUI parent = null;
			if (_parent is SyvoVansViewUI) {
				parent = (SyvoVansViewUI)_parent;
				parent.ShowWaiting (true);
			}

			string executeError = null;
			new Thread (new ThreadStart (() => {
				try {
					BuildHeaderAndFooterLayout ();

					// Same pipeline as PDF, but with the fixed name "_tempdoc.pdf" and a different
					// set of boolean flags.
					SyvoVansUtil.PrintREPORT (new ReportBE () {
						Id = 0,
						Name = "_tempdoc.pdf",
						Parameters = "SQL",
						ReportURI = _reportPath,
						TerminalId = RalnoRa.Utils.IniFile.Terminal,
						Visible = true,
						DataTable = _report.DataTable
					}, true, false, false, false, true);
				} catch (Exception ex) {
					executeError = ex.Message;
				}
				Application.Invoke ((a, b) => {
					if (parent != null) {
						parent.HideWaiting ();
					}

					if (!string.IsNullOrEmpty (executeError)) {
						MessageDG.ShowExclamation (_parent, Language.Translate(42218), executeError);
					}
				});
			})).Start ();
		}

		/// <summary>
		/// No layout-file check here, because the coupon path never reads ReportUri or the
		/// temporary layout.
		/// </summary>
		void PrintCuppon()
		{
			SyvoVansViewUI parent = null;
			if (_parent is SyvoVansViewUI) {
				parent = (SyvoVansViewUI)_parent;
				parent.ShowWaiting (true);
			}

			string executeError = null;
			new Thread (new ThreadStart (() => {
				try {
					// Totals and placeholder values are computed on this worker thread and handed
					// over together with the raw rows.
					XCPrintSystem.PrintFunctionREPORTS (RalnoRa.Utils.IniFile.Terminal, _report.DokName, _report.DataTable, 
						BuildSumDataTable (), _report.Name, _report.ActionDate, BuildLayoutVars (), (string)null);
				} catch (Exception ex) {
					executeError = ex.Message;
				}
				Application.Invoke ((a, b) => {
					if (parent != null) {
						parent.HideWaiting ();
					}

					if (!string.IsNullOrEmpty (executeError)) {
						MessageDG.ShowExclamation (_parent, Language.Translate(42218), executeError);
					}
				});
			})).Start ();
		}

		void BuildHeaderAndFooterLayout()
		{
			string layout = null;
			// Reads the whole template, detecting its encoding from a byte order mark.
			using (StreamReader sr = new StreamReader(_report.ReportUri, true)) {
				layout = sr.ReadToEnd ();
				sr.Close ();
			}

			Dictionary<string, string> varList = BuildLayoutVars ();
			foreach (KeyValuePair<string, string> pair in varList) {
				// Plain, case-sensitive text replacement. For example, a TOTAL column summing 12.5
				// and 7.5 turns "<<TOTALSUM>>" into "20.00" in the current culture's format.
				// Placeholders with no matching key stay in the text.
				layout = layout.Replace("<<" + pair.Key + ">>", pair.Value);
			}

			// Overwrites the temporary layout each time rather than appending to it.
			using (StreamWriter sw = new StreamWriter(_reportPath, false)) {
				sw.Write (layout);
				sw.Close ();
			}
		}

		Dictionary<string, string> BuildLayoutVars()
		{
			Dictionary<string, string> varList = new Dictionary<string, string>();
			if (_report.HasBaseParameters) {
				varList.Add ("STARTDATE", SyvoVanBase.InitialDate.ToString("yyyy-MM-dd"));
				varList.Add ("ENDDATE", SyvoVanBase.FinalDate.ToString("yyyy-MM-dd"));
				varList.Add ("ACTIONDATE", _report.ActionDate);
				// Combines both period bounds, with minutes, into one "start / end" string.
				varList.Add ("ACTIONDATETIME", SyvoVanBase.InitialDate.ToString("yyyy-MM-dd HH:mm") + " / " + SyvoVanBase.FinalDate.ToString("yyyy-MM-dd HH:mm"));
			}
			varList.Add ("DATETIMENOW", DateTime.Now.ToString ("yyyy-MM-dd"));

			bool hasMasterDetail = _report.MasterDetail != null;
			// When master-detail is configured but its Item2 column is missing, no SUM variables
			// are produced at all. The Item1 and Item2 columns themselves never get sums.
			if (!hasMasterDetail || _report.DataTable.Columns.Contains(_report.MasterDetail.Item2)) {
				foreach (DataColumn dc in _report.DataTable.Columns) {
					if (hasMasterDetail && (dc.ColumnName == _report.MasterDetail.Item1 || dc.ColumnName == _report.MasterDetail.Item2)) {
						continue;
					}

					decimal sum = decimal.Zero;
					decimal dummy = decimal.Zero;
					// A column is summed only if its first row parses as a decimal and its type is
					// numeric. Otherwise its sum stays 0, but both keys are still added as zero.
					if (_report.DataTable != null && _report.DataTable.Rows.Count > 0 && StringUtils.TryGetDecimal(_report.DataTable.Rows [0] [dc.ColumnName].ToString (), out dummy)) {
						//Soma valores de campos numéricos, ignorando masterdetail
						if (dc.DataType == typeof(decimal) || dc.DataType == typeof(int) || dc.DataType == typeof(double) || dc.DataType == typeof(float) || dc.DataType == typeof(Int32) || dc.DataType == typeof(Int64)) {
							for (int i = 0; i < _report.DataTable.Rows.Count; i++) {
								if (_report.DataTable.Rows[i] [dc.ColumnName] != null) {
									// With master-detail, only rows whose Item2 value is 0 count.
									// For example, Item2 values 0, 1 and 0 with amounts 5, 3 and 2
									// give 7.
									if (!hasMasterDetail || (Convert.ToInt32 (_report.DataTable.Rows [i] [_report.MasterDetail.Item2]) == 0)) {
										if (_report.DataTable.Rows [i] [dc.ColumnName] != DBNull.Value && StringUtils.TryGetDecimal (_report.DataTable.Rows [i] [dc.ColumnName].ToString (), out dummy)) {
											sum += dummy;
										}
									}
								}
							}
						}
					} 
					// Each column yields two keys: the upper-case name plus "SUM" with two
					// decimals, and plus "SUM_3" with three decimals.
					varList.Add(dc.ColumnName.ToUpper() + "SUM", sum.ToString("N2"));
					varList.Add(dc.ColumnName.ToUpper() + "SUM_3", sum.ToString("N3"));
				}
			}

			// Parameter names are upper-cased and only fill keys that are still free, so dates and
			// column sums added earlier take precedence.
			if (_report.ParameterGroups != null && _report.ParameterGroups.Count > 0) {
				foreach (RalnoRa.GC.Reports.Model.ReportParameterGroup group in _report.ParameterGroups) {
					if (group.Parameters != null && group.Parameters.Count > 0) {
						foreach (RalnoRa.GC.Reports.Model.ReportParameter param in group.Parameters) {
							// Parâmetros podem ser apenas para exibição (sem nome)
							if (!string.IsNullOrEmpty (param.Name)) {
								string paramName = param.Name.ToUpper ();
								if (!varList.ContainsKey (paramName)) {
									varList.Add (paramName, param.ParamValue);
								}
							}
						}
					}
				}
			}

			// Extra variables are added last and keep their keys as given, so they never override
			// an earlier entry.
			if (_report.ExtraReportVars != null && _report.ExtraReportVars.Count > 0) {
				foreach (KeyValuePair<string, string> p in _report.ExtraReportVars) {
					if (!varList.ContainsKey(p.Key)) {
						varList.Add (p.Key, p.Value);
					}
				}
			}

			return varList;
		}

		/// <summary>
		/// Clones the report table's schema without its rows and returns it with a single row of
		/// column totals for the coupon printer.
		/// </summary>
		DataTable BuildSumDataTable()
		{
			bool continueLoop;
			decimal sum;
			decimal dummy = decimal.Zero;

			DataTable sumDt = _report.DataTable.Clone ();
			object[] sumValues = new object[_report.DataTable.Columns.Count];
			for (int i=0; i<sumDt.Columns.Count; i++) {
				// Master-detail columns get no entry in the totals row.
				if(_report.MasterDetail != null && (sumDt.Columns[i].ColumnName == _report.MasterDetail.Item1 || sumDt.Columns[i].ColumnName == _report.MasterDetail.Item2)) {
					continue;
				}

				// Only non-enum value types are totalled, so reference-type columns such as
				// strings get no value. Boolean, Guid, DateTime and TimeSpan columns get a neutral
				// placeholder instead of a sum.
				if(sumDt.Columns[i].DataType.IsValueType && !sumDt.Columns[i].DataType.IsEnum) {
					if (typeof(Boolean).Equals(sumDt.Columns[i].DataType)) {
						sumValues [i] = false;
						continue;
					} else if (typeof(Guid).Equals(sumDt.Columns[i].DataType)) {
						sumValues [i] = Guid.Empty;
						continue;
					} else if (typeof(DateTime).Equals(sumDt.Columns[i].DataType)) {
						sumValues [i] = DateTime.MinValue;
						continue;
					} else if (typeof(TimeSpan).Equals(sumDt.Columns[i].DataType)) {
						sumValues [i] = TimeSpan.Zero;
						continue;
					} 

					continueLoop = true;
					sum = decimal.Zero;
					for (int j = 0; j < _report.DataTable.Rows.Count; j++) {
						// DBNull cells are skipped and do not stop the column's total.
						if (_report.DataTable.Rows [j] [i] != DBNull.Value) {
							//Se for o relatorio ServiceTaxReport e for o USERID = -1 não faz soma (nos resumos este userid é incidente)
							if (_report.DokName.Equals ("ServiceTaxReport") && Convert.ToInt32 (_report.DataTable.Rows [j] ["USERID"]) == -1) { 
								sum += 0;
							} else if  (_report.DokName.Equals ("AnnulledMovementsByUser") && Convert.ToInt32 (_report.DataTable.Rows [j] ["USERID"]) == -1) { 
								sum += 0;
							} else if  (_report.DokName.Equals ("DescountByUser") && Convert.ToInt32 (_report.DataTable.Rows [j] ["USERID"]) == -1) { 
								sum += 0;
							} else if  (_report.DokName.Equals ("TotalCashierByPaymentType") && _report.DataTable.Rows [j] ["DATE"].ToString () != "-1") { 
								sum += 0;
							} else if  (_report.DokName.Equals ("PLUTotalByBar") && _report.DataTable.Rows [j] ["Bar"].ToString () == "-1" && Convert.ToInt32 (_report.DataTable.Rows [j] ["ItemKeyId"]) == 0) { 
								sum += 0;
							} else if  (_report.DokName.Equals ("DeliveryByDeliveryMan") && String.IsNullOrEmpty (_report.DataTable.Rows [j] ["DELIVERYID"].ToString())) { 
								sum += 0;
							} else if  (_report.DokName.Equals ("DeliveryReport") && Convert.ToInt32 (_report.DataTable.Rows [j] ["USERID"]) == -1) { 
								sum += 0;
							} else if (StringUtils.TryGetDecimal (_report.DataTable.Rows [j] [i].ToString (), out dummy)) { 
								sum += dummy;
							} else {
								continueLoop = false;
								break;
							}
						}
					}

					if(continueLoop) {
						// Decimal columns take the sum directly. Other types are converted through
						// ObjectConverter.TryParse, and if that conversion fails the cell is left
						// unset.
						if (typeof(Decimal).Equals(sumDt.Columns[i].DataType)) {
							sumValues[i] = sum;
						} else {
							IComparable result;
							if (ObjectConverter.TryParse(sum, sumDt.Columns[i].DataType, out result)) {
								sumValues[i] = result;
							}
						}
					}
				}
			}

			// The array has one slot per source column, so it lines up with the cloned schema when
			// the totals row is added.
			sumDt.Rows.Add (sumValues);

			return sumDt;
		}
	}
}
