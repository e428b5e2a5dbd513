/*
 * Builds a PDF from a report definition file and then prints it, opens it, or does both.
 * PrintREPORT checks that the file exists and waits briefly for the previous worker in mainThread.
 * It then runs ThreadFunction inline, on a new thread, or on the GTK main loop. For reports whose
 * Parameters is "SQL", PrintREPORTReport loads the layout and gets rows from the report's
 * DataTable or from the dynamic-parameter query, then turns each row into a dynamically built
 * record of string properties. It pads the records to fill a page and exports them together with
 * license values, and PrintOrViewReport hands the file to the operating system. PrintOrViewPdf
 * does the same hand-off for a PDF that already exists, and SetReportTypesState sets report-type
 * flags from the stored reports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using MessagingToolkit.QRCode.Codec;
using static XRest.ReportsDynamicParametersUI;
using RalnoRa.Data;
using static RalnoRa.Data.DbContexts;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using av = System.Collections.Generic.KeyValuePair<int, decimal>;

using Mono.Data.Sqlite;
using MonoReports.Model;
using MonoReports.Model.Controls;
using MonoReports.Model.Data;

namespace XRest
{
	using Dynamics;
	using static GTKViewUtils;
	using System.ComponentModel;
	using System.Drawing.Imaging;
	using System.Drawing.Printing;
	using System.Security.Cryptography;
	using static Utils;

	public partial class SyvoVansUtil
	{
		/// <summary>
		/// The spin dialog.
		/// </summary>
		public static SpinDialog _spinDialog = new SpinDialog(Language.Translate("reportPrintLoadingMessage"));

		/// <summary>
		/// Adds the value only when the key is absent, so the first value for a key is kept; null
		/// content is stored as an empty string and any other content as its ToString text, and any
		/// exception is ignored, leaving the dictionary as it was.
		/// </summary>
		private static void AddParameter(Dictionary<string, object> documentsHeadersParameters, string parameter, object content)
		{
			try
			{
				if (!documentsHeadersParameters.ContainsKey (parameter)) 
				{
					documentsHeadersParameters.Add (parameter, content == null ? "" : content.ToString ());
				}
			}
			catch (Exception) 
			{ 
			}
		}

		/// <summary>
		/// Prints the report.
		/// </summary>
		/// <param name="report">Report.</param>
		/// <param name="printRep">Whether the report is to be printed or not.</param>
		/// <param name="openFile">Whether the file is to be opened or not.</param>
		/// <param name="createFinishFileFlag">Whether the  file is to be created or not.</param>
		public static void PrintREPORT(ReportBE report, bool printRep, bool openFile = false, bool createFinishFileFlag = false, bool isInThread = true, bool isInThisTread = false)
		{
			if (!System.IO.File.Exists(report.ReportURI)) {
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate("mg_relatFich_nexist"));
				return;
			}
			// Spins while the previous worker is alive, for at most 50000 iterations and without
			// sleeping, so the wait is bounded by loop count rather than by time.
			if (mainThread != null) { for (int i = 0; mainThread.IsAlive && i < 50000; i++) { } }

			try
			{
				// isInThisTread takes priority over the other flags. A new thread is used only
				// when isInThread is false and MonoSafePrint is off, and it is recorded in
				// mainThread so the next call waits on it. Otherwise the work is queued on the GTK
				// main loop and this method returns before the report runs.
				if (isInThisTread) {
					ThreadFunction(report,printRep,openFile,createFinishFileFlag);
				} else if (!isInThread && !IniFile.MonoSafePrint) {
					Thread WriteThread = new Thread(() => {
						ThreadFunction(report,printRep,openFile,createFinishFileFlag);
					});
					WriteThread.Start ();
					mainThread = WriteThread;
				} else {
					Gtk.Application.Invoke (delegate {
						ThreadFunction(report,printRep,openFile,createFinishFileFlag);
					});
				}
			}
			catch (SqliteException sqlex)
			{
				var message = Language.Translate ( "EXC_DB_REPO_INVALID")  + "\n" + sqlex.Message;
				Log.Write (sqlex);
				throw new SqliteException (message, sqlex);
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				// When the message mentions csc.exe, a translated hint is appended before the
				// exception is logged and rethrown.
				if(msg.Contains("csc.exe")) msg = ex.Message + " \n" + Language.Translate("exc3.7_novm");
				Log.Write(msg, ex);
				throw new Exception (msg, ex);
			}

		}

		private static void ThreadFunction(ReportBE report,bool printRep, bool openFile, bool createFinishFileFlag) {
			// Loads the culture format before any numbers or dates are turned into text below.
			Function.LoadCultureFormat ();

			// Reports with any other Parameters value produce nothing.
			if (report.Parameters == "SQL") {
				PrintREPORTReport (report, printRep, openFile, createFinishFileFlag);
			}
		}

		private static void PrintREPORTReport(ReportBE report, bool printReport, bool openFile, bool createFinishFileFlag)
		{
			Report myreport = new Report();
			myreport.Load(report.ReportURI);
			string parameters = string.Empty;
			// The report's DataSql is passed through the dynamic-parameter step, and the resulting
			// text is used as the query when the report carries no DataTable.
			if (myreport.DataSql != null)
			parameters = VerifyAndInsertDynamicParameters(myreport.DataSql, _spinDialog );

			DataTable mydt = report.DataTable;
			// A DataTable already attached to the report is used as it is; otherwise an empty or
			// whitespace query ends the method without output.
			if (mydt == null) {
				if (!string.IsNullOrWhiteSpace (parameters))
					mydt = DbContexts.PrinterOrder.GetDataTable(parameters);
				else {
					return;
				}
			}
			if(mydt.Rows.Count<1)
			{
				// An empty result shows an error on the GTK thread and nothing is exported.
				Gtk.Application.Invoke(delegate {MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow,"", "Não existem registos.");});
				return;
			}

			List<object> dynamicData = new List<object>();

			// Records are instances of a type built from the table's columns; their properties are
			// looked up by column name.
			var cb = new DynamicObjectTypeBuilder(mydt.Columns);
			Type recordDataType;
            List < System.Reflection.PropertyInfo > listColunasGlb = new List<PropertyInfo>();

			List<TextBlock> textBlocks = ((Section)myreport.DetailSection).Controls.Where(d => d.GetType() == typeof(TextBlock)).Select(d => (TextBlock)d).ToList();

			for (int i = 0; i < mydt.Rows.Count; i++)
			{
				var instance = cb.NewInstance();

				// Properties are resolved once, from the first record, and stored by column
				// position so later rows can be filled by index j.
				if (i == 0)
				{
					recordDataType = instance.GetType();

					for (int j = 0; j < mydt.Columns.Count; j++)
						listColunasGlb.Add(recordDataType.GetProperty(mydt.Columns[j].ColumnName));
				}
				#region "Populate"
				// ExtraCell holds the highest newline count among this row's text values; for
				// example, "a\nb\nc" gives 2, so two blank records follow the row and reserve
				// vertical space for the extra lines.
				int ExtraCell = 0;
				for (int j = 0; j < mydt.Columns.Count; j++)
				{
					object value = "";
					if (mydt.Rows[i][j] != null && mydt.Rows[i][j] != System.DBNull.Value)
					{
						double myValue;
						decimal addValueDecimal;
						if (mydt.Columns[j].DataType.Equals(typeof(double)) && RalnoRa.Utils.StringUtils.TryGetDouble(mydt.Rows[i][j].ToString(), out myValue))
						{
							// just being careful
							TextBlock tb = textBlocks.FirstOrDefault(x => x.FieldName == mydt.Columns[j].ColumnName);
							// A TextBlock with the same field name and a format without braces
							// supplies the number format, and then values at or below zero print
							// as empty. Otherwise the value is rounded half away from zero and
							// shown with "N2", and zero and negatives still print.
							if (tb != null && !string.IsNullOrEmpty(tb.FieldTextFormat) && !tb.FieldTextFormat.Contains( "{" ))
							{
								value = myValue <= 0 ? "" : myValue.ToString(tb.FieldTextFormat);
							}
							else
							{
								value = Math.Round(myValue, 2, MidpointRounding.AwayFromZero).ToString("N2");
							}
					} 
							else if (mydt.Columns[j].DataType.Equals(typeof(decimal)) && RalnoRa.Utils.StringUtils.TryGetDecimal(mydt.Rows[i][j].ToString(), out addValueDecimal))
						{
							// just being careful
							TextBlock tb = textBlocks.FirstOrDefault(x => x.FieldName == mydt.Columns[j].ColumnName);
							if (tb != null && !string.IsNullOrEmpty(tb.FieldTextFormat) && !tb.FieldTextFormat.Contains( "{" ))
							{
								// Decimal zero prints as empty whether or not a custom format
								// applies; for example, 2.345m with no format gives 2.35 in N2.
								value = addValueDecimal == 0 ? "" : addValueDecimal.ToString(tb.FieldTextFormat);
							}
							else if(addValueDecimal == 0)
							{
								value = "";
							}else
							{
								value = Math.Round(addValueDecimal, 2, MidpointRounding.AwayFromZero).ToString("N2");
							}
					} 
							else if (mydt.Columns[j].DataType.Equals(typeof(DateTime)))
						{
							// Dates go through their string form and are written as yyyy-MM-dd.
							value = Convert.ToDateTime(mydt.Rows[i][j].ToString()).ToString("yyyy-MM-dd");
						}
					else
						{
							var newValue = @mydt.Rows[i][j].ToString();
							value = newValue;
							var segments = newValue.Split(new[] { "\n" }, StringSplitOptions.None).Length - 1;
							if (segments > ExtraCell)
							{
								ExtraCell = segments;
							}
						}
					}
					else
					{
						value = "";
					}
					// Every property receives a string, so later formatting works on text, not
					// numbers.
					listColunasGlb[j].SetValue(instance, value, null);
				}
				#endregion
				dynamicData.Add(instance);
				if (listColunasGlb.Count == mydt.Columns.Count)
				{
					// Blank records have every property set to an empty string.
					for (int j = 0; j < ExtraCell; j++)
					{
						var instance2 = cb.NewInstance();
						for (int k = 0; k < mydt.Columns.Count; k++)
						{
							listColunasGlb[k].SetValue(instance2, string.Empty, null);
						}
						dynamicData.Add(instance2);
					}
				}
				else
				{
					for (int j = 0; j < ExtraCell; j++)
					{
						dynamicData.Add(cb.NewInstance());
					}
				}
			}

			for ( int i = 0; i < textBlocks.Count; i++)
			{
				// Runs only after all rows are converted, so the conversion above still used each
				// block's own format.
				textBlocks[i].FieldTextFormat = "{0:C}";
			}

			// Taken before page padding, so it is the last row's record, or its last trailing
			// blank record when that row had multi-line text; its values become report-level
			// fields below.
			var lastDynamicDataItem = dynamicData[dynamicData.Count - 1];

			// Counts how many detail bands fit between the headers and footers, truncated. For
			// example, a height of 800 with 200 used by headers and footers and a detail height of
			// 20 gives 30, so 12 records get 18 blank ones appended.
			var renderedRows = (int)((myreport.Height - ((Control)myreport.PageFooterSection).Height - ((Control)myreport.PageHeaderSection).Height - ((Control)myreport.ReportFooterSection).Height - ((Control)myreport.ReportHeaderSection).Height) / ((Control)myreport.DetailSection).Height);

			if(renderedRows > dynamicData.Count){
				var itemsToAddToFillPage = renderedRows - dynamicData.Count;
				if (listColunasGlb.Count == mydt.Columns.Count)
				{
					for (int i = 0; i < itemsToAddToFillPage; i++)
					{
						var instance2 = cb.NewInstance();
						for (int j = 0; j < mydt.Columns.Count; j++)
						{
							listColunasGlb[j].SetValue(instance2, string.Empty, null);
						}
						dynamicData.Add(instance2);
					}
				}
				else
				{
					for (int i = 0; i < itemsToAddToFillPage; i++)
					{
						dynamicData.Add(cb.NewInstance());
					}
				}
			}

			var odataSource = new ObjectDataSource<object>(dynamicData);
			Dictionary<string, object> dynamicValues = getLicenseDetails ();

			#region "Column"
			for (int j = 0; j < mydt.Columns.Count; j++)
			{
				try
				{
					string column = mydt.Columns[j].ColumnName.ToString();
					// Each field reads its property by name through reflection when the report
					// renders; column is declared inside the loop, so each lambda keeps its own
					// name.
					odataSource.AddField<string>(column, x => x.GetType ().GetProperty (column + "").GetValue(x, null).ToString ());
					// Add throws when a column name matches an existing key, such as a License
					// entry. The catch then skips only that value, and the field added above
					// stays.
					dynamicValues.Add(column, lastDynamicDataItem.GetType().GetProperty(column).GetValue(lastDynamicDataItem, null).ToString());
				}
				catch (Exception)
				{
				}
			}
			#endregion

			myreport.DataScript = null;
			myreport.DataSource = odataSource;
			string name = "";
			// The extension check ignores case, and the appended ".pdf" is also written back to
			// report.Name.
			if (!report.Name.ToUpper().EndsWith (".PDF")) name = report.Name = report.Name + ".pdf";
			else name = report.Name;
			// The PDF is written to the relative name, so it lands in the current directory.
			myreport.ExportToPdf(name, dynamicValues);
			PrintOrViewReport(printReport, name, openFile);
			// The finish flag is an empty file named like the PDF without its last four
			// characters.
			if (createFinishFileFlag) File.Create(Path.Combine(new string[] { name.Substring(0, name.Length - 4) })).Close();
		}



		private static void PrintOrViewReport(bool print, string file, bool open)
		{
			// X11 and Mac are both handled with lpr instead of the Windows shell.
			var usingMono = Platform.IsX11 || Platform.IsMac;

			// The Adobe Reader route is used only for printing, when the setting is on and the
			// platform is neither X11 nor Mac.
			if (IniFile.UseAcrobatA4Print && print && !usingMono)
			{
				PrintUsingAdobeReader(file);
				return;
			}
			else if (!open && !print)
			{
				return;
			}
			var myProcess = new Process();
			myProcess.StartInfo = new ProcessStartInfo();
			myProcess.StartInfo.CreateNoWindow = true;
			myProcess.StartInfo.Verb = print ? "PrintTo" : "";
			if (print && usingMono)
			{
				myProcess.StartInfo.FileName = "lpr";
				// lpr gets an absolute path built from the current directory, matching where the
				// PDF was exported; on Mac the page is also fitted.
				var fullPath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar.ToString() + file;
				if (Platform.IsMac)
					myProcess.StartInfo.Arguments = "-o fit-to-page \"" + fullPath + "\"";
				else
					myProcess.StartInfo.Arguments = "\"" + fullPath + "\"";
			}
			else
			{
				myProcess.StartInfo.FileName = file;
				if (!open)
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				else
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
			}

			// When printing, the window style set above is replaced: minimized if the file is also
			// opened, hidden otherwise.
			if (print)
			{
				if (open)
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
				else
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			}
			try{
				// Waits up to 10 seconds for the process; start failures are logged, not thrown.
				myProcess.Start();
				if (!myProcess.HasExited)
				{
					myProcess.WaitForExit(10000);
				}
				} catch (Exception ex) 
			{
				Log.Write(ex);
			}

		}

		/// <summary>
		/// Prints using adobe reader.
		/// </summary>
		/// <param name="file">File.</param>
		private static void PrintUsingAdobeReader(string file)
		{
			string adobeLocation = "";
			// Scans the uninstall entries for a DisplayName starting with "adobe reader" in any
			// case; entries without that value throw and are skipped by the empty catch.
			var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
			var keys = registryKey.GetSubKeyNames();
			for (int i = 0; i < keys.Length; i++)
			{
				var subRegistryKey = registryKey.OpenSubKey(keys[i]);
				try
				{

					if (subRegistryKey.GetValue("DisplayName").ToString().ToLower().StartsWith("adobe reader"))
					{
						adobeLocation = subRegistryKey.GetValue("InstallLocation").ToString();
						break;
					}
				}
				catch { }
			}
			Console.WriteLine(adobeLocation);
			try
			{
				Process myProcess = new Process();
				myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				myProcess.StartInfo.Verb = "print";
				// The install location is joined to the executable name with no separator added,
				// and an empty location leaves just the executable name.
				myProcess.StartInfo.FileName = adobeLocation + "AcroRd32.exe";
				myProcess.StartInfo.Arguments = string.Format(@"/o /p /h {0}", file);
				myProcess.StartInfo.CreateNoWindow = true;
				myProcess.Start();
				if (!myProcess.HasExited)
				{
					myProcess.WaitForExit(10000);
				}
				myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				myProcess.EnableRaisingEvents = true;
				myProcess.Close();
				// After the wait, every running process whose name starts with AcroRd32 is killed,
				// not only the one started here.
				foreach (System.Diagnostics.Process clsProcess in System.Diagnostics.Process.GetProcesses().Where(clsProcess => clsProcess.ProcessName.StartsWith("AcroRd32")))
				{
					clsProcess.Kill(); //this is how you kill a process
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}

		}

		/// <summary>
		/// Prints the or view PDF.
		/// </summary>
		/// <param name="print">Whether the pdf has to be printed or not.</param>
		/// <param name="file">File.</param>
		/// <param name="open">Whether the file has to be opened.</param>
		public static void PrintOrViewPdf(bool print, string file, bool open = true)
		{
			// Unlike PrintOrViewReport, the file path is given to lpr as passed in, without the
			// current directory added.
			bool usingMono = Platform.IsX11 || Platform.IsMac;

			if (IniFile.UseAcrobatA4Print && print && !usingMono)
			{
				PrintUsingAdobeReader(file);
				return;
			}
			else if (!open && !print)
			{
				return;
			}

			if (open || print)
			{
				Process myProcess = new Process();
				myProcess.StartInfo = new ProcessStartInfo();
				myProcess.StartInfo.CreateNoWindow = true;
				if (print)
				{
					myProcess.StartInfo.Verb = "PrintTo";
					if (usingMono)
					{
						myProcess.StartInfo.FileName = "lpr";
						if (RalnoRa.Utils.Platform.IsMac) {
							myProcess.StartInfo.Arguments = "-o fit-to-page \"" + file + "\"";
						}
						else {
							myProcess.StartInfo.Arguments = "\"" + file + "\"";
						}
					}
					else if (RalnoRa.Utils.Platform.IsWindows)
					{
						// get the printer name
						var ps = new PrinterSettings();
						// fill out the arguments
						myProcess.StartInfo.Arguments = "\"" + ps.PrinterName + "\"";

						// set to executable filename
						myProcess.StartInfo.FileName = file;
					}
				}
				else
				{
					myProcess.StartInfo.FileName = file;
				}

				if (open && print)
				{
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
				}
				else if (open)
				{
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
				}
				else
				{
					myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}

				try
				{
					myProcess.Start();
					if (!myProcess.HasExited)
					{
						// Waits up to 20 seconds, twice as long as PrintOrViewReport.
						myProcess.WaitForExit(20000);
					}
				}
				catch (Win32Exception)
				{
					// When the shell cannot start the file, it is handed to explorer; a second
					// failure is logged along with the file name.
					try
					{
						new Process()
						{
							StartInfo = { FileName = "explorer", Arguments = "\"" + file + "\"" }
						}.Start();
					}
					catch (Exception ex)
					{
						Log.Write("Next Error File Name: " + file);
						Log.Write(ex);
					}
				}
				catch (Exception ex)
				{
					Log.Write("Next Error File Name: " + file);
					Log.Write(ex);
				}
			}
		}

		

		/// <summary>
		/// Builds the report's "License." values from SolroMex; the fiscal name's
		/// "&lt;&lt;BR&gt;&gt;" markers become newlines, and AddressComplete has three lines:
		/// address, postal code with city, and country.
		/// </summary>
		private static Dictionary<string, object> getLicenseDetails()
		{
			Dictionary<string, object> dynamicValues = new Dictionary<string, object>();

			dynamicValues.Add("License.LicenseAdress", SolroMex.ClientAddress.ToString());
			dynamicValues.Add("License.LicenseCity", SolroMex.ClientCity);
			dynamicValues.Add("License.LicenseType", (SolroMex.XDProgram.ToString() + " " + SolroMex.XDProgramLine.ToString()));
			dynamicValues.Add("License.XDProgram", SolroMex.XDProgram.ToString());
			dynamicValues.Add("License.XDProgramLine", SolroMex.XDProgramLine.ToString());
			dynamicValues.Add("License.LicenseFiscalName", SolroMex.ClientFiscalName.Replace("<<BR>>", "\n"));
			dynamicValues.Add("License.LicenseCountry", SolroMex.ClientCountry);
			dynamicValues.Add("License.LicenseVat", SolroMex.ClientVat);
			dynamicValues.Add("License.LicenseCountryCode", SolroMex.ClientCountryCode);
			dynamicValues.Add("License.LicenseValidationDate", SolroMex.XDActiveProtectionDate.ToString("yyyy-MM-dd"));
			dynamicValues.Add("License.LicenseState", SolroMex.ClientState);
			dynamicValues.Add("License.LicenseNTerminals", SolroMex.MaxTerminalNumber);
			dynamicValues.Add("License.MaxTableNumber", SolroMex.MaxTableNumber);
			dynamicValues.Add("License.LicensePostalCode", SolroMex.ClientPostalCode);
			dynamicValues.Add("License.AddressComplete", SolroMex.ClientAddress + "\n" + SolroMex.ClientPostalCode + " " + SolroMex.ClientCity + "\n" + SolroMex.ClientCountry);

			return dynamicValues;
		}


		/// <summary>
		/// Sets the state of the report types.
		/// </summary>
		public static void SetReportTypesState()
		{
			// A null report list turns off both flags; otherwise SegViaEnable is left unchanged.
			var reports = new ReportProvider(DbContexts.PrinterOrder).GetAll(IniFile.Terminal);
			if (reports == null)
			{
				FContaEnable = false;
				SegViaEnable = false;
				return;
			}

			// The last visible report with Parameters "FCONTA" decides the flag, so FContaEnable
			// ends up true when one exists and false when none does.
			var report = reports.LastOrDefault(o => o.Parameters.Equals("FCONTA") && o.Visible == true);
			if (report == null)
			{
				FContaEnable = false;
				return;
			}
			FContaEnable = report.Visible;

		}


	}
}
