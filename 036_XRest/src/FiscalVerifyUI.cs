/*
 * Runs a set of data consistency checks on stored sales documents for a user-chosen date range,
 * writes what it finds to a log file, and then shows that file in a text view. The constructor
 * builds a modal dialog with two date pickers, a verify button, a scrolling report area, a status
 * label and an exit button. Clicking verify runs the checks in a fixed order: missing items,
 * missing customers, missing tax ids, header-versus-line total mismatches, headers without lines,
 * negative line values, and a chained signature-hash pass over headers. Every check writes through
 * one shared StreamWriter. That writer must be closed before the file is read back into the view.
 */
using System;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.Data;
using RalnoRa.License;
using Gtk;
using System.Data;

namespace XRest
{
	/// <summary>
	/// Undecorated modal dialog. Its fields keep the widgets that the click handler reads (the date
	/// pickers, the text view and the status label) and the text of each check's findings.
	/// </summary>
	public class FiscalVerifyUI : Gtk.Dialog
	{
		XDctrButtonWT verifyButton, exitButton;
		TextView tv;
		XDctrDateCalendarWT iniCalendar, finCalendar;
		Gtk.Window parentWindow;
		Label labelStatus;
		/// <summary>
		/// Each of these result strings is overwritten with a heading and rows only when its check
		/// returns rows. A later run that finds nothing for that check leaves the earlier text in
		/// place.
		/// </summary>
		string productsFails = string.Empty;
		string customerFails = string.Empty;
		string docTaxFails = string.Empty;//Validar os ids de impostos nas linhas entre as filtradas e os existentes
		string docBodysTotalFails = string.Empty; //Validar os totais na (tabela de Documents Bodys ) entre linhas e totais dos cabeçalhos do periodo
		string docBodysNotExists = string.Empty; //Documentos com cabeçalho mas sem linhas

		/// <summary>
		/// Stores the parent window so MyBuild can make the dialog transient for it. Building
		/// happens in the constructor, so the dialog is shown as soon as it is created.
		/// </summary>
		public FiscalVerifyUI(Gtk.Window parent,string title)
		{
			this.parentWindow = parent;
			MyBuild(parentWindow, title);
		}
		private void MyBuild(Gtk.Window parent,string title)
		{
			// Without decoration the dialog has no title bar. Setting it transient for the parent,
			// together with Modal, keeps it above the parent and blocks input to the parent while
			// it is open.
			this.Decorated = false;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WidthRequest = ViewUtils.scale(450);
			this.HeightRequest = ViewUtils.scaleHeight(600);
			Gtk.VBox box = new VBox();
			box.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			box.WidthRequest = ViewUtils.scale(450);
			box.HeightRequest = ViewUtils.scaleHeight(600);

			Gtk.Fixed fix = new Fixed();
			// The background is sized to the same scaled 450 by 600 area as the inner box, so the
			// colour covers the whole dialog.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(450), ViewUtils.scaleHeight(600));

			Gtk.Label titleLabel = new Label(title);
			SkinUtilsUI.Font.SetLabelFont(titleLabel, true, SkinUtilsUI.Font.FontSize.H2);

			iniCalendar = new XDctrDateCalendarWT();
			// The default range starts on the first day of the current month.
			iniCalendar.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

			finCalendar = new XDctrDateCalendarWT();
			// DaysInMonth makes the default end the last day of the current month. For example, a
			// 30-day month gives day 30. The SQL compares with <=, so documents on that last day
			// are included.
			finCalendar.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));


			verifyButton = new XDctrButtonWT();
			verifyButton.HeightRequest = ViewUtils.scaleHeight(45);
			verifyButton.Text = Language.Translate(12201);
			// The whole verification runs in this click handler on the GTK thread.
			verifyButton.Clicked += OnVerifyButtonClicked;

			HBox searchBox = new HBox();
			searchBox.PackStart(iniCalendar, false, false, 5);
			iniCalendar.HeightRequest = ViewUtils.scaleHeight(45);
			searchBox.PackStart(finCalendar, false, false, 5);
			finCalendar.HeightRequest = ViewUtils.scaleHeight(45);


			// PackEnd places the verify button at the right edge of the row, after the two
			// calendars packed from the left.
			searchBox.PackEnd(verifyButton, false, false, 5);
			ScrolledWindow swReport = new ScrolledWindow();
			swReport.BorderWidth = (uint)5;
			tv = new TextView();

			swReport.Add(tv);

			labelStatus = new Label();
			SkinUtilsUI.Font.SetLabelFont(labelStatus, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelStatus.LabelProp = "";

			exitButton = new XDctrButtonWT();
			exitButton.Text = Language.Translate(12228);
			exitButton.HeightRequest = ViewUtils.scaleHeight(45);
			exitButton.Clicked += OnExitButtonClicked;



			HBox buttonBox = new HBox();
			buttonBox.PackEnd(exitButton, false, false, 5);

			box.PackStart(titleLabel, false, true, 5);
			box.PackStart(searchBox, false, true, 5);
			// Only the report area expands, so the extra dialog height goes to the text view and
			// not to the labels or buttons.
			box.PackStart(swReport, true, true, 20);
			box.PackStart(labelStatus, false, false, 20);
			box.PackStart(buttonBox, false, true, 5);

			fix.Put(box, 0, 0);

			this.VBox.Add(fix);

			this.ShowAll();

		}



		/// <summary>
		/// Runs every check one after another and writes findings to the log file. Section text
		/// goes into both the fields and the file, but only the file contents reach the view. Any
		/// exception that the inner handlers do not catch is logged, and the method ends without
		/// showing a result message.
		/// </summary>
		protected void OnVerifyButtonClicked(XDctrButtonWT button)
		{
			try
			{

				// The path is a plain concatenation, so Constant.PathLog must already end with a
				// directory separator.
				string filePathName = string.Concat(Constant.PathLog, "fiscalverify.log");
				System.IO.StreamWriter writer;
				// An existing log is deleted before a new writer is opened. If the delete or the
				// open throws, the error is logged and shown to the user, and the method returns
				// before any query runs.
				if (System.IO.File.Exists(filePathName))
				{
					try
					{
						System.IO.File.Delete(filePathName);
						writer = new System.IO.StreamWriter(filePathName, false);
					}
					catch (Exception ex)
					{
						Log.Write(ex);
						MessageDG.ShowError(this, "", Language.Translate(43683, "fiscalverify.log") + Language.Translate(43691));
						return;
					}

				}
				else
				{
					writer = new System.IO.StreamWriter(filePathName, false);

				}


				//produtos q n existem

				String sql = @"SELECT DBB.ItemKeyId,
        DBB.ItemDescription,
        DBB.CloseDate
   FROM ( 
      SELECT db.itemkeyid AS ItemKeyId,
            db.itemdescription AS ItemDescription,
            db.CloseDate AS CloseDate
       FROM DocumentsBodys AS db
     UNION ALL
     SELECT dc.itemkeyid AS ItemKeyId,
            dc.itemdescription AS ItemDescription,
            dc.CloseDate AS CloseDate
       FROM DocBodysCanceled AS dc
     UNION ALL
     SELECT dm.itemkeyid AS ItemKeyId,
            dm.itemdescription AS ItemDescription,
            dm.CloseDate AS CloseDate
       FROM DocBodysManual AS dm
  ) 
 AS DBB
        LEFT JOIN items 
               ON items.keyid = DBB.ItemKeyId
  WHERE items.KeyId IS NULL 
        AND
        date( DBB.CloseDate ) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + @"' ) 
         AND
        date( DBB.CloseDate ) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + @"' )  
  GROUP BY DBB.ItemKeyId; ";
				// Joins the regular, canceled and manual line tables and keeps lines whose item
				// key has no matching row in items. The close date must fall inside the inclusive
				// day range. Grouping by item key lists each missing key once.
				DataTable dt = Db.CurrentDatabase.GetDataTable(sql);
				// A null or empty result skips the section entirely, so no heading is written for
				// it.
				if (dt != null && dt.Rows.Count != 0)
				{
					productsFails = "Estao em falta os seguintes produtos:\n";
					writer.WriteLine("Estao em falta os seguintes produtos:");
					string s = string.Empty;
					for (Int32 i = 0; i < dt.Rows.Count; i++)
					{
						DataRow r = dt.Rows[i];
						if (r.IsNull("ItemKeyId") == false)
						{
							// The key is padded right to 15 characters and the description padded
							// left to 15; a key "A1" becomes "A1" followed by 13 spaces. A line
							// break is appended only when the description is present, and
							// WriteLine then adds another line break plus a blank line.
							s += r["ItemKeyId"].ToString().PadRight(15);
						}
						if (r.IsNull("ItemDescription") == false)
						{
							s += r["ItemDescription"].ToString().PadLeft(15) + "\n";
						}
						productsFails += s;
						writer.WriteLine(s);
						writer.WriteLine("");
						s = string.Empty;
					}
				}
				//clientes que n existem
				sql = @"SELECT DAll.CustomerKeyId as CustomerKeyId,
        DAll.CustomerName as CustomerName,
        DAll.CustomerVat as CustomerVat
   FROM (
     SELECT dh.creationdate AS CreationDate,
            dh.EntityKeyId AS CustomerKeyId,
            dh.EntityDescription AS CustomerName,
            dh.EntityVat AS CustomerVat
       FROM documentsheaders AS dh
      GROUP BY dh.EntityKeyId, date( dh.creationdate )
     UNION ALL
     SELECT dm.creationdate AS CreationDate,
            dm.EntityKeyId AS CustomerKeyId,
            dm.EntityDescription AS CustomerName,
            dm.EntityVat AS CustomerVat
       FROM docHeadersManual AS dm
      GROUP BY dm.EntityKeyId, date( dm.creationdate )
     UNION ALL
     SELECT dc.creationdate AS CreationDate,
            dc.EntityKeyId AS CustomerKeyId,
            dc.EntityDescription AS CustomerName,
            dc.EntityVat AS CustomerVat
       FROM docHeadersCanceled AS dc
      GROUP BY dc.EntityKeyId, date( dc.creationdate ) ) AS DAll
        LEFT JOIN Entities 
               ON Entities.keyid = DAll.CustomerKeyId
  WHERE Entities.keyid IS NULL
        AND
        date( DAll.creationdate ) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + @"' ) 
        AND
        date( DAll.creationdate ) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + @"' )
        AND
        DAll.CustomerKeyId != '999'
  GROUP BY DAll.CustomerKeyId; ";
				// Joins the three header tables, each first grouped per entity and per day, and
				// keeps entity keys that have no row in Entities within the range. Key '999' is
				// excluded. The outer grouping lists each missing key once.
				dt = Db.CurrentDatabase.GetDataTable(sql);
				if (dt != null && dt.Rows.Count != 0)
				{
					customerFails = "Estao em falta os seguintes Clientes:\n";
					writer.WriteLine("Estao em falta os seguintes Clientes:");
					string s = string.Empty;
					for (Int32 i = 0; i < dt.Rows.Count; i++)
					{
						DataRow r = dt.Rows[i];
						if (r.IsNull("CustomerKeyId") == false)
						{
							// All three customer columns are padded left to 15 characters. As with
							// products, a trailing line break is added only when the VAT value is
							// present.
							s += r["CustomerKeyId"].ToString().PadLeft(15);
						}
						if (r.IsNull("CustomerName") == false)
						{
							s += r["CustomerName"].ToString().PadLeft(15);
						}
						if (r.IsNull("CustomerVat") == false)
						{
							s += r["CustomerVat"].ToString().PadLeft(15) + "\n";
						}
						customerFails += s;
						writer.WriteLine(s);
						writer.WriteLine("");
						s = string.Empty;
					}
				}

				//validar se as taxas de IVA usadas nas linhas dos documentos existem
				sql = "SELECT Number, " +
				"       SerieId, " +
				"       DocumenttypeId, " +
				"       TaxId, " +
				"       TaxValue " +
				"  FROM documentsbodys AS db " +
				"       LEFT JOIN xconfigtaxes AS tx " +
				"              ON tx.Id = db.TaxId " +
				" WHERE tx.Id IS NULL " +
				"        AND " +
				"        date( db.CloseDate ) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + "' )  " +
				"        AND " +
				"        date( db.CloseDate ) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + "' ) " +
				"UNION ALL " +
				"SELECT Number, " +
				"       SerieId, " +
				"       DocumenttypeId, " +
				"       TaxId, " +
				"       TaxValue " +
				"  FROM docBodysCanceled AS db " +
				"       LEFT JOIN xconfigtaxes AS tx " +
				"              ON tx.Id = db.TaxId " +
				" WHERE tx.Id IS NULL " +
				"        AND " +
				"        date( db.CloseDate ) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + "' )  " +
				"        AND " +
				"        date( db.CloseDate ) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + "' ) " +
				"UNION ALL " +
				"SELECT Number, " +
				"       SerieId, " +
				"       DocumenttypeId, " +
				"       TaxId, " +
				"       TaxValue " +
				"  FROM docbodysManual AS db " +
				"       LEFT JOIN xconfigtaxes AS tx " +
				"              ON tx.Id = db.TaxId " +
				" WHERE tx.Id IS NULL " +
				"        AND " +
				"        date( db.CloseDate ) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + "' )  " +
				"        AND " +
				"        date( db.CloseDate ) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + "' ); ";
				// Each of the three line tables is left-joined to xconfigtaxes, and lines whose
				// TaxId has no match are kept. Nothing is grouped, so every affected line gives
				// its own row even when several share a document.
				dt = Db.CurrentDatabase.GetDataTable(sql);
				if (dt != null && dt.Rows.Count != 0)
				{
					docTaxFails = "Estao em falta as seguintes Taxas nestes Documentos:\n";
					writer.WriteLine("Estao em falta as seguintes Taxas nestes Documentos:");
					writer.WriteLine("");
					// Column widths below are 10, 10, 15, 10 and 10 characters. The header row is
					// single-spaced, so the columns only roughly line up under it.
					docTaxFails += "Numero Serie TipoDocumento IDTaxa ValorTaxa\n";
					writer.WriteLine("Numero Serie TipoDocumento IDTaxa ValorTaxa");
					string s = string.Empty;
					for (Int32 i = 0; i < dt.Rows.Count; i++)
					{
						DataRow r = dt.Rows[i];
						if (r.IsNull("Number") == false)
						{
							s += r["Number"].ToString().PadLeft(10);
						}
						if (r.IsNull("SerieId") == false)
						{
							s += r["SerieId"].ToString().PadLeft(10);
						}
						if (r.IsNull("DocumenttypeId") == false)
						{
							s += r["DocumenttypeId"].ToString().PadLeft(15);
						}
						if (r.IsNull("TaxId") == false)
						{
							s += r["TaxId"].ToString().PadLeft(10);
						}
						if (r.IsNull("TaxValue") == false)
						{
							s += r["TaxValue"].ToString().PadLeft(10) + "\n";
						}
						docTaxFails += s;
						writer.WriteLine(s);
						writer.WriteLine("");
						s = string.Empty;
					}
				}



				//validar os totais do rodape dos documentos entre linhas e o rodape dos documentos
				sql = " SELECT view1.Number AS Number, " +
				"       view1.Serieid AS Serie, " +
				"       view1.DocumenttypeId AS DocumentTypeId, " +
				"       view1.Date AS CloseDate, " +
				"       view1.discountValue AS Discountvalue, " +
				"       view1.discountpercent1 AS discountpercent1, " +
				"       round( view1.TotalIncome, 2 ) AS subTotalIncome, " +
				"       round( view1.TotalTaxes, 2 ) AS subTotalTaxes, " +
				"       round( view1.Total, 2 ) AS Total, " +
				"       round( view1.Subtotal, 2 ) AS subtotal, " +
				"       abs( Total - Subtotal )  " +
				"  FROM ( " +
				"     SELECT dh.closedate AS Date, " +
				"           dh.DiscountValue, " +
				"           dh.discountpercent1, " +
				"           dh.Total AS Total, " +
				"           dh.TotalNetAmount  AS TotalIncome, " +
				"           dh.TotalTaxAmount AS TotalTaxes, " +
				"           db.number AS Number, " +
				"           db.serieid AS serieid, " +
				"           db.documenttypeid AS documenttypeid, " +
				"           sum( db.totalAmount ) AS subtotal, " +
				"           sum( dh.TotalNetAmount ) AS subtotalincome, " +
				"           sum( db.TotalTaxAmount )  AS subtotaltaxes " +
				"      FROM documentsheaders AS dh " +
				"           LEFT JOIN documentsbodys AS db " +
				"                  ON dh.number = db.number " +
				"     AND     dh.serieid = db.serieid " +
				"     AND     dh.documenttypeid = db.documenttypeid " +
				"     GROUP BY db.number, " +
				"              db.documenttypeid, " +
				"              db.serieid  " +
				"  )  " +
				"  AS view1 " +
				" WHERE ABS( Total - Subtotal ) > 0.01 " +
				"        AND " +
				"        date(view1.Date) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + "' )  " +
				"         AND " +
				"        date(view1.Date) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + "' ) " +
				" GROUP BY view1.number, " +
				"          view1.documenttypeid, " +
				"          view1.serieid; ";
				// Joins each regular header to its lines on number, series and type, and sums line
				// totalAmount per document. A document is reported when the header Total differs
				// from that sum by more than 0.01: 10.00 against 9.98 is reported, 10.00 against
				// 9.995 is not. A header with no lines gives a NULL sum, so the comparison is not
				// true and the header is left to the missing-lines check.
				dt = Db.CurrentDatabase.GetDataTable(sql);
				if (dt != null && dt.Rows.Count != 0)
				{
					docBodysTotalFails = "Existem diferenças nos seguinte documentos:\n";
					writer.WriteLine("Existem diferenças nos seguinte documentos");
					writer.WriteLine("");
					docBodysTotalFails += "Numero Serie TipoDocumento TotalLinhas TotalCabeçalho\n";
					writer.WriteLine("Num Serie TipoDoc TotalLinhas TotalCabeçalho");
					string s = string.Empty;
					for (Int32 i = 0; i < dt.Rows.Count; i++)
					{
						DataRow r = dt.Rows[i];
						if (r.IsNull("Number") == false)
						{
							s += r["Number"].ToString().PadLeft(10);
						}
						if (r.IsNull("Serie") == false)
						{
							s += r["Serie"].ToString().PadLeft(10);
						}
						if (r.IsNull("DocumenttypeId") == false)
						{
							s += r["DocumenttypeId"].ToString().PadLeft(15);
						}
						if (r.IsNull("subtotal") == false)
						{
							// The line sum is written before the header total, matching the order
							// of the column headings.
							s += r["subtotal"].ToString().PadLeft(10);
						}
						if (r.IsNull("Total") == false)
						{
							s += r["Total"].ToString().PadLeft(10) + "\n";
						}
						docBodysTotalFails += s;
						writer.WriteLine(s);
						writer.WriteLine("");
						s = string.Empty;
					}
				}
				//mostrar os documentos que tem o header e nao tem as linhas
				sql = "SELECT DH.Id AS Id, " +
				"       DH.Number AS Number, " +
				"       DH.SerieId AS Serie, " +
				"       DH.DocumentTypeId AS DocumentTypeId, " +
				"       DH.entitykeyid, " +
				"       DH.Creationdate, " +
				"       DH.Total " +
				"  FROM DocumentsHeaders DH " +
				"       LEFT JOIN DocumentsBodys AS db " +
				"              ON db.Number = dh.number  " +
				"AND db.serieid = dh.serieid  " +
				"AND db.DocumentTypeId = dh.DocumentTypeId " +
				"       LEFT JOIN xconfigdocumentstypes AS xdt " +
				"              ON xdt.id = dh.documenttypeid " +
				" WHERE db.Number IS NULL " +
				"        AND " +
				"        xdt.InvoiceType <> 'RE' " +
				"        AND " +
				"        xdt.InvoiceType <> 'REF' " +
				"UNION ALL  " +
				"SELECT DH.Id AS Id, " +
				"       DH.Number AS Number, " +
				"       DH.SerieId AS Serie, " +
				"       DH.DocumentTypeId AS DocumentTypeId, " +
				"       DH.entitykeyid, " +
				"       DH.Creationdate, " +
				"       DH.Total " +
				"  FROM DocHeadersCanceled DH " +
				"       LEFT JOIN DocBodysCanceled AS db " +
				"              ON db.Number = dh.number  " +
				"              AND db.serieid = dh.serieid  " +
				"              AND db.DocumentTypeId = dh.DocumentTypeId " +
				"       LEFT JOIN xconfigdocumentstypes AS xdt " +
				"              ON xdt.id = dh.documenttypeid " +
				" WHERE db.Number IS NULL " +
				"        AND " +
				"        xdt.InvoiceType <> 'RE' " +
				"        AND " +
				"        xdt.InvoiceType <> 'REF' " +
				"UNION ALL " +
				"SELECT DH.Id AS Id, " +
				"       DH.Number AS Number, " +
				"       DH.SerieId AS Serie, " +
				"       DH.DocumentTypeId AS DocumentTypeId, " +
				"       DH.entitykeyid, " +
				"       DH.Creationdate, " +
				"       DH.Total " +
				"  FROM DocHeadersManual DH " +
				"       LEFT JOIN DocBodysManual AS db " +
				"              ON db.Number = dh.number  " +
				"             AND db.serieid = dh.serieid  " +
				"             AND db.DocumentTypeId = dh.DocumentTypeId " +
				"       LEFT JOIN xconfigdocumentstypes AS xdt " +
				"              ON xdt.id = dh.documenttypeid " +
				" WHERE db.Number IS NULL " +
				"        AND " +
				"        xdt.InvoiceType <> 'RE' " +
				"        AND " +
				"        xdt.InvoiceType <> 'REF'; ";
				// Lists headers in the regular, canceled and manual tables that have no line with
				// the same number, series and type. Types whose InvoiceType is RE or REF are
				// excluded. A header whose type is missing from xconfigdocumentstypes has a NULL
				// InvoiceType, so the <> tests are not true and that header is not listed.
				dt = Db.CurrentDatabase.GetDataTable(sql);
				if (dt != null && dt.Rows.Count != 0)

				{
					docBodysNotExists = "Existem linhas em falta:\n";
					writer.WriteLine("Existem linhas em falta");
					writer.WriteLine("");
					docBodysNotExists += "Numero Serie TipoDocumento TotalCabeçalho\n";
					writer.WriteLine("Numero Serie TipoDocumento TotalCabeçalho");
					string s = string.Empty;
					for (Int32 i = 0; i < dt.Rows.Count; i++)
					{
						DataRow r = dt.Rows[i];
						if (r.IsNull("Number") == false)
						{
							s += r["Number"].ToString().PadLeft(10);
						}
						if (r.IsNull("Serie") == false)
						{
							s += r["Serie"].ToString().PadLeft(10);
						}
						if (r.IsNull("DocumenttypeId") == false)
						{
							s += r["DocumenttypeId"].ToString().PadLeft(15);
						}
						if (r.IsNull("Total") == false)
						{
							// Only number, series, type and header total are written. The Id,
							// entity and creation date columns from the query are not printed.
							s += r["Total"].ToString().PadLeft(15) + "\n";
						}
						docBodysNotExists += s;
						writer.WriteLine(s);
						writer.WriteLine("");
						s = string.Empty;
					}
				}

				//Detail Check - Consistencia de Dados de Valores

				//Se existir algum valor negativo
				sql = @"
						select * from (
						select
							'DocumentsBodys' as Tabela,
							ifnull(CloseDate,'1900-01-01') as CloseDate,
							DocumentTypeId,
							SerieId,
							Number,
							Quantity,
							RetailPrice,
							TotalIncome,
							TotalTaxes,
							TotalDiscounts,
							Total
							from DocumentsBodys
							union all
						select
							'DocumentsBodysSub' as Tabela,
							ifnull(CloseDate,'1900-01-01') as CloseDate,
							DocumentTypeId,
							SerieId,
							Number,
							Quantity,
							RetailPrice,
							TotalIncome,
							TotalTaxes,
							TotalDiscounts,
							Total
							from DocumentsBodysSub
							union all
						select
							'DocBodysManual' as Tabela,
							ifnull(CloseDate,'1900-01-01') as CloseDate,
							DocumentTypeId,
							SerieId,
							Number,
							Quantity,
							RetailPrice,
							TotalIncome,
							TotalTaxes,
							TotalDiscounts,
							Total
							from DocBodysManual
							union all
						select
							'DocBodysCanceled' as Tabela,
							ifnull(CloseDate,'1900-01-01') as CloseDate,
							DocumentTypeId,
							SerieId,
							Number,
							Quantity,
							RetailPrice,
							TotalIncome,
							TotalTaxes,
							TotalDiscounts,
							Total
							from DocBodysCanceled
						) tabx
							where
								(RetailPrice < 0 or
								TotalIncome < 0 or
								TotalTaxes < 0 or
								TotalDiscounts < 0 or
								Total < 0) and
								date(CloseDate) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + @"' )  and
								date(CloseDate) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + "' )";
				// The query covers four line tables, including DocumentsBodysSub, and keeps lines
				// with any negative price, income, tax, discount or total. A null close date is
				// replaced by a fixed early date so that later parsing does not fail; the range
				// filter then drops those rows.
				String errorDetailCheck = String.Empty;
				// If the table is null or a row fails to parse, the catch below appends the
				// message and keeps the rows already formatted. The rest of the method still runs.
				DataTable dtcheck = Db.CurrentDatabase.GetDataTable(sql);
				string tabela = string.Empty;
				decimal TotalIncome = 0, TotalTaxes = 0, TotalLinha = 0;
				try
				{
					for (int detailcounter = 0; detailcounter < dtcheck.Rows.Count; detailcounter++)
					{
						tabela = dtcheck.Rows[detailcounter]["Tabela"].ToString();
						// Every column is parsed, but only the table name, type/series, number,
						// total, income and taxes reach the output.
						DateTime DocCloseDate = Convert.ToDateTime(dtcheck.Rows[detailcounter]["CloseDate"].ToString());
						int documentTypeId = Convert.ToInt32(dtcheck.Rows[detailcounter]["DocumentTypeId"].ToString());
						int serieId = Convert.ToInt32(dtcheck.Rows[detailcounter]["SerieId"].ToString());
						int number = Convert.ToInt32(dtcheck.Rows[detailcounter]["Number"].ToString());
						decimal DocQuantity = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["Quantity"].ToString());
						decimal DocRetailPrice = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["RetailPrice"].ToString());
						TotalIncome = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["TotalIncome"].ToString());
						TotalTaxes = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["TotalTaxes"].ToString());
						decimal TotalDiscounts = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["TotalDiscounts"].ToString());
						TotalLinha = StringUtils.StringToDecimal(dtcheck.Rows[detailcounter]["Total"].ToString());
						errorDetailCheck += "\n" + tabela + " " + documentTypeId.ToString() + "/" + serieId.ToString() + "  " + number.ToString();
						errorDetailCheck += "\nTotal=" + TotalLinha.ToString("0.00") + " TI=" + TotalIncome.ToString("0.00") + " TX=" + TotalTaxes.ToString("0.00") + "\n";
					}
				}
				catch (Exception ex)
				{
					errorDetailCheck += "\nDetail Check Error:";
					errorDetailCheck += "\n" + ex.Message.ToString();
				}
				// Written even when empty. An empty string adds only a line break, and the final
				// check ignores line breaks.
				writer.WriteLine(errorDetailCheck);


				//Detail Check - Desvio Certificaçao Hash
				DateTime lastdate = DateTime.MinValue;
				// These values hold the previous document of the current type/series chain, which
				// the next row is compared against.
				int lastDocumentTypeId = 0, lastSerieId = 0, lastNumber = 0;
				string Querysql = "";

				DateTime CreationDate = DateTime.MinValue, OsDate = DateTime.MinValue;
				int DocumentTypeId = 0, SerieId = 0, Number = 0;
				string DocHash = "";
				string errorList = string.Empty;
				string hashString = string.Empty;
				string lastHash = string.Empty;
				string docSignature = string.Empty;
				decimal DocTotal = 0;
				decimal DocTaxExchangeValue = 1;
				DataTable dt1;

				string DocTypeDescription;
				// While true, the next row starts a new chain and is only recorded, not checked.
				bool firstValids = true;
				Querysql = @"
							select
								OsDate,
								CreationDate,
								DocumentTypeId,
								XConfigDocumentsTypes.KeyId as TypeDescription,
								SerieId,
								Number,
								SignatureHashPT,
								SignatureStampPT,
								Total,
								CurrencyRate,
                                XConfigDocumentsTypes.invoiceType
								from (
										select
											OsDate,
											CreationDate,
											DocumentTypeId,
											SerieId,
											Number,
											SignatureHashPT,
											SignatureStampPT,
											Total,
											CurrencyRate,
											0 as DocumentIsCanceled
                                            from DocumentsHeaders
											union all
										select
											OsDate,
											CreationDate,
											DocumentTypeId,
											SerieId,
											Number,
											SignatureHashPT,
											SignatureStampPT,
											Total,
											CurrencyRate,
											1 as DocumentIsCanceled
                                            from DocHeadersCanceled
											union all
										select
											OsDate,
											CreationDate,
											DocumentTypeId,
											SerieId,
											Number,
											SignatureHashPT,
											SignatureStampPT,
											Total,
											CurrencyRate,
											0 as DocumentIsCanceled
                                            from DocumentsHeadersSub
								) Tabx
								left join XConfigDocumentsTypes on
									Tabx.DocumentTypeId = XConfigDocumentsTypes.Id
								where
									date(CreationDate) >= date( '" + iniCalendar.Value.ToString("yyyy-MM-dd") + @"' )  and
									date(CreationDate) <= date( '" + finCalendar.Value.ToString("yyyy-MM-dd") + @"' )
								Order by
									DocumentTypeId,
									SerieId,
									Number;";
				// Joins the regular, canceled and sub header tables with their document type,
				// which supplies the KeyId used as a description and the invoiceType. Ordering by
				// type, series and number keeps each chain consecutive, and the checks below
				// depend on that order.
				dt1 = Db.CurrentDatabase.GetDataTable(Querysql);
				for (int x = 0; x < dt1.Rows.Count; x++)
				{
					// Pending GTK events are processed after each update so the progress label
					// repaints during the long loop.
					labelStatus.LabelProp = "A verificar documento " + (x + 1).ToString() + " de " + dt1.Rows.Count.ToString();
					while (Application.EventsPending())
					{
						Application.RunIteration();
					}

					errorList = "";
					DocTypeDescription = dt1.Rows[x]["TypeDescription"].ToString();
					DocTotal = StringUtils.StringToDecimal(dt1.Rows[x]["Total"].ToString());
					// CurrencyRate later divides the total. A zero rate makes that division throw,
					// and the catch below reports it as a certification generation error.
					DocTaxExchangeValue = StringUtils.StringToDecimal(dt1.Rows[x]["CurrencyRate"].ToString());
					CreationDate = Convert.ToDateTime(dt1.Rows[x]["CreationDate"].ToString());
					OsDate = Convert.ToDateTime(dt1.Rows[x]["OsDate"].ToString());
					DocumentTypeId = Convert.ToInt32(dt1.Rows[x]["DocumentTypeId"].ToString());
					SerieId = Convert.ToInt32(dt1.Rows[x]["SerieId"].ToString());
					string invoiceType = dt1.Rows[x]["invoiceType"].ToString();
					Number = Convert.ToInt32(dt1.Rows[x]["Number"].ToString());
					DocHash = dt1.Rows[x]["SignatureHashPT"].ToString();
					docSignature = dt1.Rows[x]["SignatureStampPT"].ToString();
					// A change of type or series starts a new chain. For rows (type 1, series 1,
					// number 5), (1, 1, 6), (1, 2, 1), the third row only becomes the new
					// reference.
					if (lastDocumentTypeId != DocumentTypeId || lastSerieId != SerieId)
						firstValids = true;

					if (firstValids)
					{
						// The first document of each chain is never checked. Its stored hash seeds
						// the hash check of the next document.
						lastdate = CreationDate;
						lastDocumentTypeId = DocumentTypeId;
						lastSerieId = SerieId;
						lastNumber = Number;
						lastHash = DocHash;

						firstValids = false;
					}
					else
					{

						//Verificar a raiz se os dados do documento bateram certo com a certificação anterior.
						if (new DateTime(CreationDate.Year, CreationDate.Month, CreationDate.Day).CompareTo(new DateTime(lastdate.Year, lastdate.Month, lastdate.Day)) < 0)//Assinaturas usam a data e nao a hora.
						{
							errorList += "Data Inválida -----------";
							errorList += "[" + DocTypeDescription + "/" + SerieId.ToString() + "] " + Number.ToString() + " :\nActual: " + CreationDate.ToString() + "\nAnterior: " + lastdate.ToString();
							errorList += "\n";
						}
						if (DocTotal < 0)
						{
							errorList += "Total Inválido -----------";
							errorList += "[" + DocTypeDescription + "/" + SerieId.ToString() + "] " + Number.ToString() + " :\nActual: " + Number.ToString() + "\nAnterior: " + lastNumber.ToString();
							errorList += "\nData : " + CreationDate.ToString();
							errorList += "\nTotal: " + DocTotal.ToString("0.00");
							errorList += "\n";
						}
						// The numbers must be exactly consecutive. With 6 before 8, 8 - 1 = 7
						// differs from 6 and the row is flagged; a repeated 6 is flagged the same
						// way.
						if (Number - 1 != lastNumber)
						{
							errorList += "Numeração Inválida -----------";
							errorList += "[" + DocTypeDescription + "/" + SerieId.ToString() + "] " + Number.ToString() + " :\nActual: " + Number.ToString() + "\nAnterior: " + lastNumber.ToString();
							errorList += "\nData : " + CreationDate.ToString();
							errorList += "\n";
						}
						try
						{
							// The program value defaults to SolroMex.XDProgram and is replaced
							// only when the series certification number matches one of the four
							// listed values.
							XDProg prog = SolroMex.XDProgram;
							XConfigDocumentsSeriesBE dserie = Function.GetDocumentSeriesById(SerieId);
							if (dserie.CertificationNumber == 2123)
							{
								prog = XDProg.MedicalFactura;
							}
							else if (dserie.CertificationNumber == 1522)
							{
								prog = XDProg.Digitalfact;
							}
							else if (dserie.CertificationNumber == 1523)
							{
								prog = XDProg.Contabilidade;
							}
							else if (dserie.CertificationNumber == 2611)
							{
								prog = XDProg.Proli;
							}

							string doctype = DocTypeDescription;
							string doctypeSerie = SerieId.ToString();
							// For client country code 244, the type argument becomes the
							// invoiceType and the series argument becomes the type KeyId joined to
							// the series id. For example, KeyId "FT" with series 3 gives "FT3".
							if (SolroMex.ClientCountryCode == 244)
							{
								doctype = invoiceType;
								doctypeSerie = DocTypeDescription + SerieId.ToString();
							}
							// The hash is recomputed from the creation date, the OS date, the
							// number, the total divided by the rate, and the previous document's
							// stored hash. For example, a total of 100 at rate 2 passes 50.
							// Because the stored previous hash is used, one bad hash flags only
							// its own document.
							hashString = XDCrypt.GetInstance().GetSignatureHash(CreationDate, OsDate, Number, DocTotal / DocTaxExchangeValue, lastHash, doctype, doctypeSerie, 0.52931M, prog);

							if (hashString != DocHash)
							{
								errorList += "Certificação Inválida -----------";
								errorList += "[" + DocTypeDescription + "/" + SerieId.ToString() + "] " + Number.ToString();
								errorList += "\nData : " + CreationDate.ToString();
								errorList += "\n";
							}
						}
						catch (Exception)
						{
							errorList += "Erro na geraçao da Certificação -----------";
							errorList += "[" + DocumentTypeId.ToString() + "/" + SerieId.ToString() + "] " + Number.ToString();
							errorList += "\nData : " + CreationDate.ToString();
							errorList += "\n";
						}
						// The reference values move to this document whether or not errors were
						// found, so each comparison is against the immediately preceding row.
						lastdate = CreationDate;
						lastDocumentTypeId = DocumentTypeId;
						lastSerieId = SerieId;
						lastNumber = Number;
						lastHash = DocHash;
						if (errorList != "")
						{
							writer.WriteLine(errorList);
						}
					}
				}

				// Closing flushes the writer, which must happen before the file is reopened for
				// reading. The file is then read back as UTF-8 into the view.
				writer.Close();
				StreamReader reader = new StreamReader(filePathName, System.Text.Encoding.UTF8);
				string FileAsString = reader.ReadToEnd();
				tv.Buffer.Text = FileAsString;
				reader.Close();
				var fileResultString = Language.Translate(20421);
				// The second message is chosen when the log holds any character other than a line
				// break. Any section heading or error text counts.
				if (tv.Buffer.Text.Replace("\r", "").Replace("\n", "").Length > 0)
				{
					fileResultString = Language.Translate(20422);
				}
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(20423) + "\n" + fileResultString);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}





		protected void OnExitButtonClicked(XDctrButtonWT button)
		{
			this.Destroy();
		}
		/// <summary>
		/// Destroys the dialog in the same way as the exit button.
		/// </summary>
		protected void OnDeleteEvent(object sender, System.EventArgs args)
		{
			this.Destroy();
		}
	}




}
