/*
 * Builds a modal GTK dialog that reprints the first and last fiscal documents created on a chosen
 * day, either as one range for the whole day or per document type and series. MyBuild creates the
 * widgets. The constructor and each calendar change then call LoadFirstLastDocumentAndSeries,
 * which queries the database and fills the grid, and after it LoadFirstLastDocument, which
 * combines the grid rows into the cached headerFirstLast and updates the labels and the print
 * button. On print, the chosen ranges go to Print, which reloads each boundary document and sends
 * it to a custom report or to the FCONTA print path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class FiscalPrintUI : Dialog
	{
		/// <summary>
		/// One row per document type and series for the selected day, filled by
		/// LoadFirstLastDocumentAndSeries; it is also the only input FirstLastDocument reads.
		/// </summary>
		private XDctrListView<HeadersFirstLast> InvoiceGridList;
		/// <summary>
		/// When active, printing uses the checked grid rows instead of the combined day range, and
		/// it switches which of the two frames can be edited.
		/// </summary>
		private CheckButton cbOtherOptions;
		private Label lbFirstDocumentInDay;
		private Label lbLasttDocumentInDay;

		private XDctrDateCalendarWT calendar;

		/// <summary>
		/// Combined range for the whole day, rebuilt by LoadFirstLastDocument; null when no range
		/// could be built, which keeps btPrint disabled.
		/// </summary>
		private HeadersFirstLast headerFirstLast;
		private XDctrButtonWT btPrint;

		public FiscalPrintUI (Window parent)
		{
			Decorated = false;
			WindowPosition = WindowPosition.CenterOnParent;
			Modal = true;
			TransientFor = parent;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			// MyBuild must run first because both loaders read the calendar, grid and print button
			// it creates; the grid must be filled before LoadFirstLastDocument combines its rows.
			MyBuild();
			LoadFirstLastDocumentAndSeries();
			LoadFirstLastDocument();
		}

		private void MyBuild()
		{
			SetSizeRequest(ViewUtils.scale(600), ViewUtils.scaleHeight(500));
			Fixed x = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(x, ViewUtils.scale(600), ViewUtils.scaleHeight(500));

			VBox vb = new VBox();
			vb.SetSizeRequest(ViewUtils.scale(600), ViewUtils.scaleHeight(500));
			vb.BorderWidth = (uint)ViewUtils.scale(10);
			x.Put(vb, 0, 0);
			this.VBox.Add(x);

			Label lbTitle = new Label(Language.Translate(42896));
			SkinUtilsUI.Font.SetLabelFont(lbTitle, true, SkinUtilsUI.Font.FontSize.H1);
			this.calendar = new XDctrDateCalendarWT ();
			this.calendar.Value = Function.GetSessionDateTime ();
			this.calendar.HeightRequest = ViewUtils.scaleHeight(35);
			this.calendar.ValueChanged += new XDctrDateCalendarWT.ValueChangedHandler (this.Calendar_ValueChanged);
			this.lbFirstDocumentInDay = new Label ();
			this.lbFirstDocumentInDay.WidthRequest = ViewUtils.scale(250);
			this.lbLasttDocumentInDay = new Label();
			this.lbLasttDocumentInDay.WidthRequest = ViewUtils.scale(250);

			SkinUtilsUI.Font.SetLabelsFont(new Label[] { this.lbFirstDocumentInDay, this.lbLasttDocumentInDay }, true, SkinUtilsUI.Font.FontSize.H1);

			HBox hbFirstLast = new HBox();

			VBox vbFirstLast1 = new VBox();
			Frame frameFisrtLast = new Frame(Language.Translate(43655));
			SkinUtilsUI.Font.SetLabelFont(frameFisrtLast.Children[0] as Label, SkinUtilsUI.Font.FontSize.Paragraph1);
			frameFisrtLast.Add(vbFirstLast1);

			hbFirstLast.PackStart(this.lbFirstDocumentInDay, true, true, 5);
			hbFirstLast.PackStart(new VSeparator(), true, true, 0);
			hbFirstLast.PackStart(this.lbLasttDocumentInDay, true, true, 5);
			vbFirstLast1.PackStart(hbFirstLast, true, true, 5);

			Frame frameOtherOptions = new Frame(Language.Translate(1063));
			// Starts disabled to match the checkbox, which starts unchecked; the Toggled handler
			// below keeps exactly one of the two frames editable.
			frameOtherOptions.Sensitive = false;
			VBox vbOtherOptions = new VBox();
			SkinUtilsUI.Font.SetLabelFont(frameOtherOptions.Children[0] as Label, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.cbOtherOptions = new CheckButton(Language.Translate(30582));
			SkinUtilsUI.Font.SetLabelFont(this.cbOtherOptions.Children[0] as Label, SkinUtilsUI.Font.FontSize.Paragraph1);
			this.cbOtherOptions.Toggled += (a, b) =>
			{
				if (this.cbOtherOptions.Active)
				{
					frameFisrtLast.Sensitive = false;
					frameOtherOptions.Sensitive = true;
				}
				else
				{
					frameFisrtLast.Sensitive = true;
					frameOtherOptions.Sensitive = false;
				}
			};

            this.InvoiceGridList = new XDctrListView<HeadersFirstLast>(new List<HeadersFirstLast>(), new string[] { " ,Signed,left", "Primeiro,FirstDocumentIdentifier,left", "Data OS Inicial,FirstCreationDate,left", "Último,LastDocumentIdentifier,left", "Data OS Final,LastCreationDate,left" });
			// Only the Signed column can be edited, so the user ticks which series rows
			// PrintFromList will print; every row loads with Signed already true.
			this.InvoiceGridList.EditableColumns = new bool[] { true, false, false, false, false };
			this.InvoiceGridList.Resizable = true;
			vbOtherOptions.PackStart(this.InvoiceGridList, true, true, 5);

			Dictionary<int, string> aux = new Dictionary<int, string>();
			// Indexes 2 and 4 are the FirstCreationDate and LastCreationDate columns in the column
			// list above, so both dates show with seconds.
			aux.Add(2, "{0:yyyy-MM-dd HH:mm:ss}");
			aux.Add(4, "{0:yyyy-MM-dd HH:mm:ss}");
			this.InvoiceGridList.SetColumnsFormat(aux);

			frameOtherOptions.Add(vbOtherOptions);

			XDctrButtonWT btClose = new XDctrButtonWT(ButtonType.Cancel);
			btClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.HandlerBtCloseClicked);
			this.btPrint = new XDctrButtonWT(ButtonType.Print);
			this.btPrint.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.HandlerBtPrintClicked);

			HBox hb = new HBox();

			hb.PackEnd(this.btPrint, false, true, 5);
			hb.PackEnd(btClose, false, true, 5);

			vb.PackStart(lbTitle, false, true, 5);
			vb.PackStart(this.calendar, false, true, 5);
			vb.PackStart(frameFisrtLast, false, true, 5);
			vb.PackStart(this.cbOtherOptions, false, true, 5);
			vb.PackStart(frameOtherOptions, true, true, 5);
			vb.PackStart(hb, false, true, 5);

			this.ShowAll();
		}

		private void Calendar_ValueChanged (XDctrDateCalendarWT sender, DateTime date)
		{
			// Same order as in the constructor: refill the grid for the new date, then rebuild the
			// combined range from it.
			this.LoadFirstLastDocumentAndSeries();
			this.LoadFirstLastDocument();
		}

		private void HandlerBtCloseClicked(object sender)
		{
			this.Destroy ();
		}

		private void HandlerBtPrintClicked(object sender)
		{
			// Nothing prints unless the user answers Yes; the checkbox state at that moment picks
			// between per-row and whole-day printing.
			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(34072)) == MessageDG.MessageResponse.Yes)
			{
				if (this.cbOtherOptions.Active)
				{
					this.PrintFromList();
				}
				else
				{
					this.DirectPrint();
				}
			}
		}

		private void DirectPrint()
		{
			// Uses the range cached by the last LoadFirstLastDocument call; Print does nothing
			// when it is null.
			Print(headerFirstLast);
		}

		private void PrintFromList()
		{
			// Each checked row is printed as its own first and last document pair, in grid order;
			// unchecked rows are skipped.
			foreach (HeadersFirstLast h in this.InvoiceGridList.ObjectList)
			{
				if (h.Signed)
				{
					Print(h);
				}
			}
		}

		private void Print(HeadersFirstLast selectedHeader)
		{
            try
            {
                // A null range is ignored silently; an exception anywhere outside the inner try
                // blocks, such as in the lookups below, stops this range and is only logged by the
                // outer catch.
                if (selectedHeader != null)
                {
                    DocumentHeaderProvider docHeaderProvider = new DocumentHeaderProvider();
                    // The header is looked up in the active, canceled and manual header tables in
                    // that order, and the first non-null result is used; lastHeader is found the
                    // same way.
                    DocumentHeaderBE firstHeader = docHeaderProvider.Get(selectedHeader.FirstNumber, selectedHeader.FirstSerieId, selectedHeader.FirstDocumentTypeId, "DocumentsHeaders")
                        ?? docHeaderProvider.Get(selectedHeader.FirstNumber, selectedHeader.FirstSerieId, selectedHeader.FirstDocumentTypeId, "DocHeadersCanceled")
                        ?? docHeaderProvider.Get(selectedHeader.FirstNumber, selectedHeader.FirstSerieId, selectedHeader.FirstDocumentTypeId, "DocHeadersManual");

                    DocumentHeaderBE lastHeader = docHeaderProvider.Get(selectedHeader.LastNumber, selectedHeader.LastSerieId, selectedHeader.LastDocumentTypeId, "DocumentsHeaders")
                        ?? docHeaderProvider.Get(selectedHeader.LastNumber, selectedHeader.LastSerieId, selectedHeader.LastDocumentTypeId, "DocHeadersCanceled")
                        ?? docHeaderProvider.Get(selectedHeader.LastNumber, selectedHeader.LastSerieId, selectedHeader.LastDocumentTypeId, "DocHeadersManual");

                    XConfigDocumentsTypesBE firstDocumentTypeObject = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(d => d.Id == selectedHeader.FirstDocumentTypeId);
                    XConfigDocumentsTypesBE lastDocumentTypeObject = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(d => d.Id == selectedHeader.LastDocumentTypeId);
                    DocumentSeriesProvider documentSeriesProvider = new DocumentSeriesProvider();

                    XConfigDocumentsSeriesBE firstDocSerieBE = documentSeriesProvider.Get(selectedHeader.FirstSerieId);
                    XConfigDocumentsSeriesBE lastDocSerieBE = documentSeriesProvider.Get(selectedHeader.LastSerieId);
                    SalesDocumentProvider salesProv = new SalesDocumentProvider();
                    // Document types with PrintSystemType 1 are printed through a custom report,
                    // and the standard FCONTA print path below is skipped for each document whose
                    // type uses it.
                    if (firstDocumentTypeObject.PrintSystemType == 1)
                    {
                        try
                        {
                            // Takes the last visible report, among the terminal's reports, whose
                            // name is "FCONTA," followed by the document type's KeyId; a failure
                            // here is logged and does not stop the last document from printing.
                            RalnoRa.Entities.ReportBE report = new RalnoRa.Data.Providers.ReportProvider().GetAll(RalnoRa.Utils.IniFile.Terminal)
                                .LastOrDefault(r => r.Name.Equals("FCONTA," + firstDocumentTypeObject.KeyId) && r.Visible);

                            SyvoVansUtil.Print(report, firstHeader
                                , salesProv.GetAllDocumentBodyOf(firstHeader.DocumentTypeId, firstHeader.SerieId, firstHeader.Number, firstHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys")
                                , firstDocumentTypeObject, firstDocSerieBE, true, null, false, null, false, false);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                    if (lastDocumentTypeObject.PrintSystemType == 1)
                    {
                        try
                        {
                            RalnoRa.Entities.ReportBE lastReport = new RalnoRa.Data.Providers.ReportProvider().GetAll(RalnoRa.Utils.IniFile.Terminal)
                                .LastOrDefault(r => r.Name.Equals("FCONTA," + lastDocumentTypeObject.KeyId) && r.Visible);

                            SyvoVansUtil.Print(lastReport, lastHeader
                                , salesProv.GetAllDocumentBodyOf(lastHeader.DocumentTypeId, lastHeader.SerieId, lastHeader.Number, lastHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys")
                                , lastDocumentTypeObject, lastDocSerieBE, true, null, false, null, false, false);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                    // First and last documents are printed separately, each in its own try, so an
                    // error on the first still lets the last one print; these errors are shown to
                    // the user instead of only being logged.
                    if (firstDocumentTypeObject.PrintSystemType != 1)
                    try
                    {
                        // Canceled documents are printed from the canceled body and header tables,
                        // with the label from translation 5040 and the following flag set to true;
                        // active ones use the regular tables, an empty label and false.
                        if (firstHeader.Deleted)
                        {
                            XCPrintSystem.PrintFunctionFCONTA(RalnoRa.Utils.IniFile.Terminal, firstHeader,
                            salesProv.GetAllDocumentBodyOf(firstHeader.DocumentTypeId, firstHeader.SerieId, firstHeader.Number, firstHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys"),
                            0, 0,
                            "DocBodysCanceled",
                            Language.Translate(5040),
                            true,
                            "DocHeadersCanceled",
                            firstDocSerieBE,
                            firstDocumentTypeObject,
                            SaleZoneAreaObjectBO.GetInstance().DbSelect(firstHeader.SaleZoneAreaObjectId),
                            MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber),
                            GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == firstHeader.EntityKeyId),
                            null, null, true, null);
                        }
                        else
                        {
                            XCPrintSystem.PrintFunctionFCONTA(RalnoRa.Utils.IniFile.Terminal, firstHeader,
                            salesProv.GetAllDocumentBodyOf(firstHeader.DocumentTypeId, firstHeader.SerieId, firstHeader.Number, firstHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys"),
                            0, 0,
                            "DocumentsBodys",
                            string.Empty,
                            false,
                            "DocumentsHeaders",
                            firstDocSerieBE,
                            firstDocumentTypeObject,
                            SaleZoneAreaObjectBO.GetInstance().DbSelect(firstHeader.SaleZoneAreaObjectId),
                            MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber),
                            GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == firstHeader.EntityKeyId),
                            null, null, true, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageDG.ShowError(this, "", ex.Message.ToString());
                    }

                    if (lastDocumentTypeObject.PrintSystemType != 1)
                    try
                    {
                        // Same choice as for the first document: the Deleted flag picks the
                        // canceled or regular tables and the extra label.
                        if (lastHeader.Deleted)
                        {
                            XCPrintSystem.PrintFunctionFCONTA(RalnoRa.Utils.IniFile.Terminal, lastHeader,
                                salesProv.GetAllDocumentBodyOf(lastHeader.DocumentTypeId, lastHeader.SerieId, lastHeader.Number, lastHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys"),
                                0, 0,
                                "DocBodysCanceled",
                                Language.Translate(5040),
                                true,
                                "DocHeadersCanceled",
                                lastDocSerieBE,
                                lastDocumentTypeObject,
                                SaleZoneAreaObjectBO.GetInstance().DbSelect(lastHeader.SaleZoneAreaObjectId),
                                MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber),
                                GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == lastHeader.EntityKeyId),
                                null, null, true, null);
                        }
                        else
                        {
                            XCPrintSystem.PrintFunctionFCONTA(RalnoRa.Utils.IniFile.Terminal, lastHeader,
                                salesProv.GetAllDocumentBodyOf(lastHeader.DocumentTypeId, lastHeader.SerieId, lastHeader.Number, lastHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys"),
                                0, 0,
                                "DocumentsBodys",
                                string.Empty,
                                false,
                                "DocumentsHeaders",
                                lastDocSerieBE,
                                lastDocumentTypeObject,
                                SaleZoneAreaObjectBO.GetInstance().DbSelect(lastHeader.SaleZoneAreaObjectId),
                                MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber),
                                GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == lastHeader.EntityKeyId),
                                null, null, true, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageDG.ShowError(this, "", ex.Message.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

		private void LoadFirstLastDocument()
		{
			string first = string.Empty;
			string last = string.Empty;

			// The calendar value is passed in, but the range is built only from the rows the grid
			// already holds.
			this.FirstLastDocument(this.calendar.Value, out this.headerFirstLast);

			if (this.headerFirstLast != null)
			{
				// Each label shows the identifier built by the SQL followed by the date without
				// its time, for example "K 3/12 2024-05-10".
				first = this.headerFirstLast.FirstDocumentIdentifier + " " + this.headerFirstLast.FirstCreationDate.ToString("yyyy-MM-dd");
				last = this.headerFirstLast.LastDocumentIdentifier + " " + this.headerFirstLast.LastCreationDate.ToString("yyyy-MM-dd");

				this.btPrint.Sensitive = true;
			}
			else
			{
				// With no range, both labels become empty and printing is disabled, which also
				// blocks per-row printing until a later load succeeds.
				this.btPrint.Sensitive = false;
			}

			this.lbFirstDocumentInDay.LabelProp = first;
			this.lbLasttDocumentInDay.LabelProp = last;
		}

		private void FirstLastDocument(DateTime sessionDate, out HeadersFirstLast headerFirstLast)
		{
			// Starts as null so that callers see null if the grid is missing or building the range
			// fails.
			headerFirstLast = null;

			try
			{
				if (this.InvoiceGridList.ObjectList != null)
				{

					// The first document is the row with the earliest FirstCreationDate, with
					// FirstNumber breaking ties; the last is the row with the latest
					// LastCreationDate, with LastNumber breaking ties. For example, if row A runs
					// from 08:30 to 12:00 and row B from 09:00 to 18:00, the result takes its
					// first fields from A and its last fields from B.
					HeadersFirstLast firstHeader = this.InvoiceGridList.ObjectList.OrderBy(h => h.FirstCreationDate).ThenBy(h => h.FirstNumber).ToList().FirstOrDefault();
					HeadersFirstLast lastHeader = this.InvoiceGridList.ObjectList.OrderBy(h => h.LastCreationDate).ThenBy(h => h.LastNumber).ToList().LastOrDefault();

					HeadersFirstLast firstLastHeader = new HeadersFirstLast();
					firstLastHeader.Signed = true;
					// With an empty grid firstHeader is null, so this line throws; the catch logs
					// the exception and headerFirstLast stays null.
					firstLastHeader.FirstDocumentIdentifier = firstHeader.FirstDocumentIdentifier;
					firstLastHeader.LastDocumentIdentifier = lastHeader.LastDocumentIdentifier;
					firstLastHeader.FirstCreationDate = firstHeader.FirstCreationDate;
					firstLastHeader.LastCreationDate = lastHeader.LastCreationDate;
					firstLastHeader.FirstDocumentTypeId = firstHeader.FirstDocumentTypeId;
					firstLastHeader.FirstSerieId = firstHeader.FirstSerieId;
					firstLastHeader.LastDocumentTypeId = lastHeader.LastDocumentTypeId;
					firstLastHeader.LastSerieId = lastHeader.LastSerieId;
					firstLastHeader.FirstNumber = firstHeader.FirstNumber;
					firstLastHeader.LastNumber = lastHeader.LastNumber;

					headerFirstLast = firstLastHeader;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		private void LoadFirstLastDocumentAndSeries()
		{
			// The rows from the query are handed to the grid, which is where FirstLastDocument and
			// PrintFromList later read them.
			this.InvoiceGridList.ModifyList(FirstLastDocumentAndSeries(this.calendar.Value));
		}

		private List<HeadersFirstLast> FirstLastDocumentAndSeries(DateTime sessionDate)
		{
			try
			{
				List<HeadersFirstLast> list = new List<HeadersFirstLast>();

				// Groups the day's headers of types FT, NC, ND, FS and FR by document type and
				// series, keeping the minimum and maximum Number and OsDate of each group. The
				// minimums and maximums are worked out per column, so MinCreationDate need not
				// belong to the MinNumber document. The WHERE on the series table drops groups
				// whose series has no matching row or a different CertificationNumber.
				string sql = $@"select <<DOCUMENTIDENTIFIER>>, DocumentTypeId, Serieid, MinNumber, MaxNumber, MinCreationDate, MaxCreationDate 
								from (
									SELECT DocumentKeyId,
										   DocumentTypeId,
									       SerieId,
									       min(Number) AS MinNumber,
									       max(number) AS MaxNumber,
									       min(OsDate) AS MinCreationDate,
									       max(OsDate) AS MaxCreationDate
									  FROM documentsheaders
									 WHERE date(CreationDate) = date('{sessionDate.ToString("yyyy-MM-dd")}') AND 
									       invoicetype IN ('FT', 'NC', 'ND', 'FS', 'FR') 
									 GROUP BY Documenttypeid, SerieId
									)as taby
										left join xconfigdocumentsseries on xconfigdocumentsseries.Id = taby.SerieId
									where xconfigdocumentsseries.CertificationNumber = '{Constant.SoftwareCertificateNumber}';";

				// IDENTIFICADOR DO DOCUMENTO
				if (IniFile.DbType == DbTypes.MYSQL)
				{
					// Builds the identifiers as key, space, series, slash, number; for example key
					// K, series 3 and MinNumber 12 give "K 3/12". MySQL needs concat, while the
					// other branch uses the || operator.
					sql = sql.Replace("<<DOCUMENTIDENTIFIER>>", @" concat(DocumentKeyId, ' ', SerieId, '/', MinNumber) as FirstDocumentIdentifier, concat(DocumentKeyId, ' ', SerieId, '/', MaxNumber) as LastDocumentIdentifier ");
				}
				else
				{
					sql = sql.Replace("<<DOCUMENTIDENTIFIER>>", @" (DocumentKeyId || ' ' || SerieId || '/' || MinNumber) as FirstDocumentIdentifier, (DocumentKeyId || ' ' || SerieId || '/' || MaxNumber) as LastDocumentIdentifier ");
				}

				System.Data.DataTable table = Db.CurrentDatabase.GetDataTable(sql);

				for (int i = 0; i < table.Rows.Count; i++)
				{
					int documentTypeId = 0;
					int serieId = 0;
					int minNumber = 0;
					int maxNumber = 0;

					// A row is skipped unless the type, series and number columns all parse as
					// integers; the values stored below are converted again from the same columns.
					if (int.TryParse(table.Rows[i]["DocumentTypeId"].ToString(), out documentTypeId)
						&& int.TryParse(table.Rows[i]["SerieId"].ToString(), out serieId)
						&& int.TryParse(table.Rows[i]["MinNumber"].ToString(), out minNumber)
						&& int.TryParse(table.Rows[i]["MinNumber"].ToString(), out maxNumber))
					{
						HeadersFirstLast item = new HeadersFirstLast ();
						item.Signed = true;
						item.FirstDocumentIdentifier = table.Rows[i]["FirstDocumentIdentifier"].ToString();
						item.LastDocumentIdentifier = table.Rows[i]["LastDocumentIdentifier"].ToString();
						item.FirstCreationDate = Convert.ToDateTime(table.Rows[i]["MinCreationDate"].ToString());
						item.LastCreationDate = Convert.ToDateTime(table.Rows[i]["MaxCreationDate"].ToString());
						item.FirstDocumentTypeId = Convert.ToInt32(table.Rows[i]["DocumentTypeId"].ToString());
						item.FirstSerieId = Convert.ToInt32(table.Rows[i]["SerieId"].ToString());
						item.LastDocumentTypeId = Convert.ToInt32(table.Rows[i]["DocumentTypeId"].ToString());
						item.LastSerieId = Convert.ToInt32(table.Rows[i]["SerieId"].ToString());
						item.FirstNumber = Convert.ToInt32(table.Rows[i]["MinNumber"].ToString());
						item.LastNumber = Convert.ToInt32(table.Rows[i]["MaxNumber"].ToString());
						list.Add (item);
					}
				}

				return list;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Any failure in the query or the conversions returns an empty list, so the grid
				// is emptied for that date instead of keeping the previous day's rows.
				return new List<HeadersFirstLast>();
			}
		}
	}

	/// <summary>
	/// Holds one range of documents: the type, series, number, creation date and display identifier
	/// of its first and last documents, plus Signed, which is the grid checkbox that PrintFromList
	/// reads to decide whether the row prints.
	/// </summary>
	public class HeadersFirstLast
	{
		public HeadersFirstLast () { }

		public bool Signed { get; set; }

		public string FirstDocumentIdentifier { get; set; }

		public string LastDocumentIdentifier { get; set; }

		public DateTime FirstCreationDate { get; set; }

		public DateTime LastCreationDate { get; set; }

		public int FirstDocumentTypeId { get; set; }

		public int FirstSerieId { get; set; }

		public int LastDocumentTypeId { get; set; }

		public int LastSerieId { get; set; }

		public int FirstNumber { get; set; }

		public int LastNumber { get; set; }
	}
}
