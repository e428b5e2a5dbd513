/*
 * Lays out A4 portrait PDF reports with sharpPDF: a header block, free text, data tables that
 * spill onto new pages, an optional totals row and a footer. Every drawing call targets
 * _myFirstPage, and each newly added page replaces it, so content always lands on the latest page.
 * AddString and AddDataTable track vertical placement as _startYPosition, a distance from the page
 * top that YCoor turns into a PDF y coordinate. GenerateDataTabelWidthPages uses fixed offsets and
 * counts its rows itself. _CurrentLine and LinesInPage are shared between methods: GenerateTable
 * changes the row budget AddDataTable works with, and AddTotalizer relies on the configuration and
 * row counts left by the last GenerateDataTabelWidthPages call.
 */
using System;
using System.Data;
using sharpPDF;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;
using sharpPDF.Tables;
using RalnoRa.Utils;
namespace XRest
{
	public class PDFGenerate
	{
		private pdfDocument _myDoc;

		/// <summary>
		/// Holds the page currently being drawn on, despite the name; AddDataTable and
		/// GenerateDataTabelWidthPages reassign it when they add pages.
		/// </summary>
		private pdfPage _myFirstPage;

		/// <summary>
		/// Converts the top-down offset into the bottom-up PDF y coordinate; on a page 842 points
		/// high, an offset of 110 gives 732.
		/// </summary>
		private int YCoor
		{
			get
			{
				return this._myFirstPage.height - this._startYPosition;
			}
		}

		/// <summary>
		/// Set only by GenerateDataTabelWidthPages, in its width,align[,format] entry layout, and
		/// read again by AddTotalizer.
		/// </summary>
		private string[] _ColumnConfiguration = null;
		/// <summary>
		/// Page total of the last GenerateDataTabelWidthPages call; AddTotalizer uses it to tell a
		/// single-page table from a multi-page one.
		/// </summary>
		private double _PageNumber = 0;
		/// <summary>
		/// Row counter shared by several methods: GenerateTable adds one per data row and
		/// AddDataTable adds two per title, so here it measures the lines used on the current page;
		/// GenerateDataTabelWidthPages resets it and uses it as the index of the next row.
		/// </summary>
		private int _CurrentLine = 0;
        DateTime sessionDate;
		/// <summary>
		/// Fixed row height in points for GenerateDataTabelWidthPages, which AddTotalizer also
		/// relies on to place the totals row.
		/// </summary>
		private int _lineWidth = 16;
		private string _actionDate;
		/// <summary>
		/// Rows placed on the current page by GenerateDataTabelWidthPages; it is cleared only when
		/// a page fills, so after the call it holds the last page's count.
		/// </summary>
		int LinesInPage = 0;
		/// <summary>
		/// Public and mutable: AddDataTable lowers it to 35 once a table overflows, and the lower
		/// limit stays in force for every later table.
		/// </summary>
		public int MAX_ROWS_PER_PAGE = 38;
        /// <summary>
        /// Distance from the page top to the next free line; it starts at 0, the header adds 110,
        /// and a new page in AddDataTable resets it to 50.
        /// </summary>
        private int _startYPosition;

		/// <summary>
		/// sessionDate must be assigned before GenerateHeader runs because the header prints it;
		/// with no action date the header shows only the dash separator after the title.
		/// </summary>
		public PDFGenerate (string title, string author, string DocumentTitle ,DateTime sessionDate)
		{
            this.sessionDate = sessionDate;
			this._myDoc = new pdfDocument(title, author, false);
			this._myFirstPage = this._myDoc.addPage(sharpPDF.Enumerators.predefinedPageSize.a4Portrait);
			this.GenerateHeader(DocumentTitle);
		}
		
		/// <summary>
		/// Stores ActionDate before GenerateHeader so the header can print it after the title.
		/// </summary>
		public PDFGenerate (string title, string author, string DocumentTitle, DateTime sessionDate, string ActionDate)
		{
            this.sessionDate = sessionDate;
			this._myDoc = new pdfDocument(title, author, false);
			this._myFirstPage = this._myDoc.addPage(sharpPDF.Enumerators.predefinedPageSize.a4Portrait);
			this._actionDate = ActionDate;
			this.GenerateHeader(DocumentTitle);
		}

		public pdfDocument generatePDFDocument()
		{
			return this._myDoc;
		}

		/// <summary>
		/// Draws the text at x 50 on the current free line, then moves the offset down by the
		/// element's height so the next element starts below it.
		/// </summary>
		public void AddString(string text, predefinedFont font, int fontSize)
		{
			sharpPDF.Elements.textElement textElement = new sharpPDF.Elements.textElement(text, fontSize, this._myDoc.getFontReference(font), 50, this.YCoor);
			this._myFirstPage.addElement(textElement);
			this._startYPosition += textElement.height;
		}

		/// <summary>
		/// Draws a bold 11 pt title and the table at x 50 below the current offset. Rows that don't
		/// fit in the lines left on the current page are split across pages, and each placed table
		/// moves the offset by its height plus 40 points of spacing.
		/// </summary>
		public void AddDataTable(DataTable datatable, string title, string[] columnConfiguration)
		{
			// A null table draws nothing, not even the title.
			if (datatable == null)
				return;
			sharpPDF.Elements.textElement textElement = new sharpPDF.Elements.textElement(title, 11, this._myDoc.getFontReference(predefinedFont.csHelveticaBold), 50, this.YCoor);
			if (datatable.Rows.Count > MAX_ROWS_PER_PAGE)
			{
				MAX_ROWS_PER_PAGE = 35;
				// Initial page estimate: for 100 rows, 100/35 + 0.5 = 3.36, which rounds to 3.
				int pageNumber = (int)Math.Round((double)datatable.Rows.Count / MAX_ROWS_PER_PAGE + 0.5D, MidpointRounding.AwayFromZero);
				int rowCount = 0;
				bool onSamePage = false;
				int endRow;

				// If the current page still has room, the first chunk fills it; otherwise every
				// chunk, the first included, starts a fresh page.
				if (_CurrentLine < MAX_ROWS_PER_PAGE)
				{
					endRow = MAX_ROWS_PER_PAGE - _CurrentLine;
					onSamePage = true;

					// When the first chunk fills the space left on the current page, the remaining
					// rows take as many further pages as they need. With 100 rows and 10 lines
					// used, endRow is 25 and the other 75 rows need 3 pages, so pageNumber is 4.
					pageNumber = 1 + (datatable.Rows.Count - endRow + MAX_ROWS_PER_PAGE - 1) / MAX_ROWS_PER_PAGE;
				}
				else
				{
					endRow = MAX_ROWS_PER_PAGE;
				}

				for (int i = 0; i < pageNumber; i++)
				{
					if (!onSamePage)
					{
						// A fresh page starts 50 points below its top with an empty line count.
						this._myFirstPage = this._myDoc.addPage(predefinedPageSize.a4Portrait);
						this._startYPosition = 50;
						this._CurrentLine = 0;
					}

					int tableHeight;
					// GenerateTable takes the rows from rowCount up to, but not including, endRow
					// and adds each one to _CurrentLine.
					pdfTable table = GenerateTable(datatable, columnConfiguration, out tableHeight, rowCount, endRow);

					if (i == 0)
					{
						// Places the title just above the table's top, which is computed from the
						// same offset, and charges 2 lines for it.
						textElement.coordY = this.YCoor + (textElement.height - 7);
						this._myFirstPage.addElement(textElement);
						this._CurrentLine += 2;
					}

					table.coordX = 50;
					table.coordY = this.YCoor;
					this._startYPosition += tableHeight + 40;
					this._myFirstPage.addTable(table);
					rowCount = endRow;

					// Advances endRow by a full page, or to the end of the table when fewer rows
					// remain; with 100 rows and endRow 25, it becomes 60, then 95, then 100.
					if (datatable.Rows.Count - endRow > MAX_ROWS_PER_PAGE)
					{
						endRow += MAX_ROWS_PER_PAGE;
					}
					else
					{
						endRow += datatable.Rows.Count - endRow;
					}

					// Only the first chunk can share a page with earlier content.
					onSamePage = false;
				}
			}
			else
			{
				if (datatable.Rows.Count <= MAX_ROWS_PER_PAGE)
				{
					int tableHeight;
					// The table stays on this page only with a line to spare beyond its rows; with
					// 38 rows allowed and 10 lines used, up to 26 rows fit.
					if (datatable.Rows.Count + 1 < MAX_ROWS_PER_PAGE - this._CurrentLine)
					{
						pdfTable table = this.GenerateTable(datatable, columnConfiguration, out tableHeight, 0, datatable.Rows.Count);
						textElement.coordY = this.YCoor + (textElement.height - 7);
						this._myFirstPage.addElement(textElement);
						this._CurrentLine += 2;
						table.coordX = 50;
						table.coordY = this.YCoor;
						this._startYPosition += tableHeight + 40;
						this._myFirstPage.addTable(table);
					}
					else
					{
						// From here on the page limit is 35, and the table is split: as many rows
						// as the current page has lines left, then the rest on a new page.
						this.MAX_ROWS_PER_PAGE = 35;
						pdfTable pageTable;
						int num1 = 0;
						int num2 = datatable.Rows.Count;
						int num3 = this.MAX_ROWS_PER_PAGE - this._CurrentLine;
						// With 35 or more lines already used, nothing goes on this page and num1
						// stays 0, so the next block draws the whole table with its title on a new
						// page.
						if (num3 > 0)
						{
							num2 = num3;
							pageTable = this.GenerateTable(datatable, columnConfiguration, out tableHeight, num1, num2);
							textElement.coordY = this.YCoor + (textElement.height - 7);
							this._myFirstPage.addElement(textElement);
							this._CurrentLine += 2;
							pageTable.coordX = 50;
							pageTable.coordY = this.YCoor;
							this._startYPosition += tableHeight + 40;
							this._myFirstPage.addTable(pageTable);
							num1 = num2;
							num2 = datatable.Rows.Count;
						}
						if (num2 > num1)
						{
							this._myFirstPage = this._myDoc.addPage(sharpPDF.Enumerators.predefinedPageSize.a4Portrait);
							this._startYPosition = 50;
							this._CurrentLine = 0;
							pageTable = this.GenerateTable(datatable, columnConfiguration, out tableHeight, num1, num2);
							// The title is drawn here only when no rows were drawn on the previous
							// page; continuation pages get no title.
							if (num1 == 0)
							{
								textElement.coordY = this.YCoor + (textElement.height - 7);
								this._myFirstPage.addElement(textElement);
								this._CurrentLine += 2;
							}
							pageTable.coordX = 50;
							pageTable.coordY = this.YCoor;
							this._startYPosition += tableHeight + 40;
							this._myFirstPage.addTable(pageTable);
						}
						else
						{
							this._myFirstPage = this._myDoc.addPage(sharpPDF.Enumerators.predefinedPageSize.a4Portrait);
							this._startYPosition = 50;
							this._CurrentLine = 0;
							pageTable = this.GenerateTable(datatable, columnConfiguration, out tableHeight, num1, num2);
							textElement.coordY = this.YCoor + (textElement.height - 7);
							this._myFirstPage.addElement(textElement);
							this._CurrentLine += 2;
							pageTable.coordX = 50;
							pageTable.coordY = this.YCoor;
							this._startYPosition += tableHeight + 40;
							this._myFirstPage.addTable(pageTable);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes two 7 pt lines at y 50 on the current page, the left one with the application
		/// name and today's date; call it after all content so it lands on the last page.
		/// </summary>
		public void GenerateFooter()
		{
			this._myFirstPage.addText("Criado por " + RalnoRa.Utils.Constant.ApplicationName + " em " + DateTime.Now.ToString("dd/MM/yyyy"), 50, 50, this._myDoc.getFontReference(predefinedFont.csHelveticaBold), 7);
			this._myFirstPage.addText("MitaRo @ 2013", 460, 50, this._myDoc.getFontReference(predefinedFont.csHelveticaOblique), 7);
		}
		/// <summary>
		/// Draws the banner at fixed distances from the top edge: client name at 40, title and
		/// action date at 70, the session date with the current time at 70, and a rule at 80
		/// running from x 20 to 580.
		/// </summary>
		public void GenerateHeader (string docTitle)
		{
			string str = this.sessionDate.ToString("dd/MM/yyyy ") + DateTime.Now.ToString("HH:mm");
			pdfAbstractFont referenceNormal = this._myDoc.getFontReference(predefinedFont.csHelveticaOblique);
			pdfAbstractFont referenceBold = this._myDoc.getFontReference(predefinedFont.csHelveticaBold);
            sharpPDF.Elements.textElement textElement1 = new sharpPDF.Elements.textElement(RalnoRa.Utils.SolroMex.ClientComercialName, 9, referenceNormal, 20, this._myFirstPage.height - 40);
			this._myFirstPage.addElement(textElement1);
			sharpPDF.Elements.textElement textElement2 = new sharpPDF.Elements.textElement(docTitle, 13, referenceBold, 20, this._myFirstPage.height - 70);
			this._myFirstPage.addElement(textElement2);
			// Starts right after the title's measured width so the two read as one line.
			sharpPDF.Elements.textElement textElement3 = new sharpPDF.Elements.textElement(" - " + this._actionDate, 9, referenceNormal, 20 + textElement2.width, this._myFirstPage.height - 70);
			this._myFirstPage.addElement(textElement3);
			sharpPDF.Elements.textElement textElement4 = new sharpPDF.Elements.textElement(str, 9, referenceBold, 510, this._myFirstPage.height - 70);
			// Replaces the x given at construction once the width is known, right-aligning the
			// text to 580.
			textElement4.coordX = 580 - textElement4.width;
			this._myFirstPage.addElement(textElement4);
			this._myFirstPage.drawLine(20, this._myFirstPage.height - 80, 580, this._myFirstPage.height - 80);
			// Reserves 110 points below the top for the banner before any body content.
			this._startYPosition += 110;
		}

		/// <summary>
		/// Builds a bordered table with a header row and the data rows from start up to end but
		/// doesn't place it; the caller sets its coordinates and adds it to a page. tableHeight
		/// returns the summed heights of the data rows only, without the header. Each
		/// ColumnConfiguration entry reads columnName,headerText[,width[,align]].
		/// </summary>
		public pdfTable GenerateTable (DataTable datatable, string[] ColumnConfiguration, out int tableHeight, int start = 0, int end = 0)
		{
			start = start == 0 ? 0 : start;
			// An end of 0 stands for the whole table.
			end = end == 0 ? datatable.Rows.Count : end;

            string[] strArray1 = null;
            string[] strArray2 = null;
            int[] ints = null;
            string[] strArray3 = null;
            if (ColumnConfiguration != null)
            {
                strArray1 = new string[ColumnConfiguration.Length];
                strArray2 = new string[ColumnConfiguration.Length];
                ints = new int[ColumnConfiguration.Length];
                strArray3 = new string[ColumnConfiguration.Length];
                for (int index = 0; index < ColumnConfiguration.Length; ++index)
                {
                    // The first two fields are required; a missing width stays 0, and a missing
                    // alignment stays null, which later means centered.
                    string[] strArray4 = ColumnConfiguration[index].Split(new char[1] { ',' });
                    strArray1[index] = strArray4[0];
                    strArray2[index] = strArray4[1];
                    if (strArray4.Length > 2)
                        ints[index] = Convert.ToInt32(strArray4[2]);
                    if (strArray4.Length > 3)
                        strArray3[index] = strArray4[3].ToUpper();
                }
            }
            pdfTable pdfTable = new pdfTable(this._myDoc);
            tableHeight = 0;
            pdfTable.borderSize = 1;
            pdfTable.borderColor = pdfColor.Black;
            // ints exists whenever a configuration is given, so configured tables always use the
            // configured widths; otherwise 500 points are split evenly, 125 each for 4 columns.
            if (ints != null)
            {
                for (int index = 0; index < ints.Length; ++index)
                    pdfTable.tableHeader.addColumn(ints[index]);
            }
            else
            {
                for (int index = 0; index < datatable.Columns.Count; ++index)
                {
                    if (strArray1 != null)
                        pdfTable.tableHeader.addColumn(500 / strArray1.Length);
                    else
                        pdfTable.tableHeader.addColumn(500 / datatable.Columns.Count);
                }
            }
            pdfTableRow row1 = pdfTable.createRow();
            row1.rowStyle = new pdfTableStyle(this._myDoc.getFontReference(predefinedFont.csHelveticaBold), 7, pdfColor.White, pdfColor.Blue);
            if (strArray2 != null)
            {
                for (int index = 0; index < strArray2.Length; ++index)
                    row1[index].addText(strArray2[index].ToString());
            }
            else
            {
                for (int index = 0; index < datatable.Columns.Count; ++index)
                    row1[index].addText(datatable.Columns[index].ColumnName.ToString());
            }
            pdfTable.addRow(row1);
            try
            {
                for (int index1 = start; index1 < end; ++index1)
                {
                    pdfTableRow row2 = pdfTable.createRow();

                    // Counts each data row against the page budget that AddDataTable keeps.
                    this._CurrentLine = this._CurrentLine + 1;
                    if (strArray1 != null)
                    {
                        for (int index2 = 0; index2 < strArray1.Length; ++index2)
                        {
                            string str = "";
                            decimal R;
                            // Decimal and double columns print with N2 when TryGetDecimal accepts
                            // the text; if it doesn't, or if conversion throws, the cell stays
                            // empty.
                            if (datatable.Columns[strArray1[index2]].DataType.Equals(typeof(decimal)) || datatable.Columns[strArray1[index2]].DataType.Equals(typeof(double)))
                            {
                                try
                                {
                                    if (datatable.Rows[index1][strArray1[index2]].ToString().TryGetDecimal(out R))
                                        str = datatable.Rows[index1][strArray1[index2]].StringToDecimal().ToString("N2");
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else
                            {
                                if (index1 >= datatable.Rows.Count)
                                {
                                    str = string.Empty;
                                }
                                else
                                {
                                    str = datatable.Rows[index1][strArray1[index2]].ToString();
                                }

                            }
                            // Without configured alignments, text that TryGetDecimal accepts is
                            // right-aligned and everything else left-aligned.
                            predefinedAlignment alignment = predefinedAlignment.csLeft;
                            if (strArray3 != null)
                            {
                                // RIGHT and LEFT map directly; any other value, including a
                                // missing fourth field, centers the cell.
                                alignment = (strArray3[index2] == "RIGHT" ? predefinedAlignment.csRight : (strArray3[index2] == "LEFT" ? predefinedAlignment.csLeft : predefinedAlignment.csCenter));
                                row2[index2].addParagraph(str, 9f, alignment);
                            }
                            else if (str.TryGetDecimal(out R))
                                row2[index2].addParagraph(str, 9f, predefinedAlignment.csRight);
                            else
                                row2[index2].addParagraph(str, 9f, predefinedAlignment.csLeft);
                        }
                    }
                    else
                    {
                        decimal R;
                        // Unconfigured tables show every column in DataTable order and apply the
                        // same number rules.
                        for (int index2 = 0; index2 < datatable.Columns.Count; ++index2)
                        {
                            string str = "";
                            if (datatable.Columns[index2].DataType.Equals(typeof(decimal)) || datatable.Columns[index2].DataType.Equals(typeof(double)))
                            {
                                try
                                {
                                    if (datatable.Rows[index1][index2].ToString().TryGetDecimal(out R))
                                        str = datatable.Rows[index1][index2].StringToDecimal().ToString("N2");
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else
                                str = datatable.Rows[index1][index2].ToString();
                            predefinedAlignment alignment = predefinedAlignment.csLeft;
                            if (strArray3 != null)
                            {
                                alignment = (strArray3[index2] == "RIGHT" ? predefinedAlignment.csRight : (strArray3[index2] == "LEFT" ? predefinedAlignment.csLeft : predefinedAlignment.csCenter));
                                row2[index2].addParagraph(str, 9f, alignment);
                            }
                            else if (str.TryGetDecimal(out R))
                                row2[index2].addParagraph(str, 9f, predefinedAlignment.csRight);
                            else
                                row2[index2].addParagraph(str, 9f, predefinedAlignment.csLeft);
                        }
                    }
                    pdfTable.addRow(row2);
                    tableHeight = tableHeight + row2.rowHeight;
                }
            }
            catch (Exception ex)
            {
				// A failure stops adding rows; the table is returned with the rows built so far,
				// and tableHeight covers only them.
				Log.Write(ex);
			}

            return pdfTable;
        }

		/// <summary>
		/// Lays out the whole DataTable from the top of the first page at x 20 with a fixed 16
		/// point row height: 40 rows on the first page and up to 44 on each later page. Here
		/// ColumnConfiguration entries read width,align[,format], a different layout from
		/// GenerateTable's, and they are kept for AddTotalizer. The method ignores _startYPosition
		/// and doesn't move it.
		/// </summary>
		public void GenerateDataTabelWidthPages(DataTable datatabel, string[] ColumnConfiguration)
		{
			int[] newCols = new int[1];
			string[] newAligns = new string[1];
			string[] newFormats = new string[1];
			if (ColumnConfiguration != null)
			{
				_ColumnConfiguration = ColumnConfiguration;
				newCols = new int[ColumnConfiguration.Length];
				newAligns = new string[ColumnConfiguration.Length];
				newFormats = new string[ColumnConfiguration.Length];
				for (int j = 0; j < ColumnConfiguration.Length; j++)
				{
					string[] strTemp = ColumnConfiguration[j].Split(new char[] { ',' });
					// Width and alignment are required; the format is optional and stays null when
					// absent.
					newCols[j] = Convert.ToInt32(strTemp[0]);
					newAligns[j] = strTemp[1].ToUpper();
					if (strTemp.Length > 2)
					{
						newFormats[j] = strTemp[2];
					}
				}
			}
			else
			{
				newCols = null;
				newAligns = null;
				newFormats = null;
			}
			// _CurrentLine becomes the index of the next row to draw and carries over from page to
			// page.
			this._CurrentLine = 0;
			// Pages are counted with 40 rows on the first page and 44 on each later page.
			this._PageNumber = datatabel.Rows.Count <= 40 ? (datatabel.Rows.Count + 39) / 40 : 1 + (datatabel.Rows.Count - 40 + 43) / 44;
			int page = 0;
			pdfTable table = new pdfTable(this._myDoc);
			// Runs one pass more than there are pages: each pass after the first places the table
			// built in the previous pass, and the final pass only does that and stops. With 100
			// rows, _PageNumber is 3; passes one to three build the pages, and the fourth places
			// page 3's table.
			for (int p = 0; p <= this._PageNumber; p++)
			{
				page++;
				if (page > 1)
				{
					if (page == 2)
					{
						// The first page's table starts under the banner, 90 from the top; later
						// pages have no banner and start at 25.
						table.coordY = this._myFirstPage.height - 90;
					}
					else
					{
						table.coordY = this._myFirstPage.height - 25;
					}
					table.coordX = 20;
					this._myFirstPage.addTable(table);
					// The printed page number is page - 1 because the counter has already moved on
					// to the next pass.
					this._myFirstPage.addText(("Pagina Nº " + (page - 1)) + " de " + this._PageNumber, 525, 40, _myDoc.getFontReference(predefinedFont.csHelveticaBold), 7);
					// A new page and table are made only while more pages remain.
					if (p != this._PageNumber)
					{
						this._myFirstPage = this._myDoc.addPage(sharpPDF.Enumerators.predefinedPageSize.a4Portrait);
						table = new pdfTable(this._myDoc);
					}
					else
					{
						break;
					}
				}
				table.borderSize = 1;
				table.borderColor = pdfColor.Black;
				// Without a configuration, 560 points are split evenly, 140 each for 4 columns.
				int widthColumn = 560 / datatabel.Columns.Count;
				for (int i = 0; i < datatabel.Columns.Count; i++)
				{
					if (newCols != null)
					{
						if (newCols.Length > i)
						{
							table.tableHeader.addColumn(newCols[i]);
						}
						else
						{
							// A configuration with fewer entries than the DataTable has columns is
							// rejected.
							throw new Exception("Erro na Largura de Colunas ao expoertar para PDF");
						}
					}
					else
					{
						table.tableHeader.addColumn(widthColumn);
					}
				}
				pdfTableRow newRow = table.createRow();
				newRow.rowStyle = new pdfTableStyle(this._myDoc.getFontReference(predefinedFont.csHelveticaBold), 8, pdfColor.Black, pdfColor.LightGray);
				for (int n = 0; n < datatabel.Columns.Count; n++)
				{
					// Header text is the column name with a fixed prefix removed.
					newRow[n].addText(datatabel.Columns[n].ToString().Replace("Qnt. em ", ""));
				}
				table.addRow(newRow);
				// Continues from the row where the previous page stopped; the breaks below end
				// each page.
				for (int k = _CurrentLine; k < datatabel.Rows.Count; k++)
				{
					newRow = table.createRow();
					newRow.rowVerticalAlign = predefinedVerticalAlignment.csCenter;
					newRow.rowHeight = _lineWidth;
					newRow.rowStyle = new pdfTableStyle(this._myDoc.getFontReference(predefinedFont.csHelvetica), 6, pdfColor.Black, pdfColor.White);
					for (int l = 0; l < datatabel.Columns.Count; l++)
					{
						string columnValue = "";
						Type type = datatabel.Columns[l].DataType;
						// A configured format applies to any text that TryGetDecimal accepts,
						// through decimal.ToString; other text and conversion failures print the
						// raw value, and the failure is logged.
						if (newFormats != null && newFormats[l] != null)
						{
							try
							{
								decimal teste;
								if (datatabel.Rows[this._CurrentLine][l].ToString().TryGetDecimal(out teste))
									columnValue = teste.ToString(newFormats[l]);
								else
									columnValue = datatabel.Rows[this._CurrentLine][l].ToString();
							}
							catch (Exception exception4)
							{
								columnValue = datatabel.Rows[this._CurrentLine][l].ToString();
								Log.Write(exception4);
							}
						}
						else if (type.Equals(typeof(decimal)) || type.Equals(typeof(double)))
						{
							// Double columns are converted to decimal, and DBNull cells print empty.
							object cell = datatabel.Rows[this._CurrentLine][l];
							columnValue = cell is DBNull ? "" : Convert.ToDecimal(cell).ToString("N2");
						}
						else
						{
							columnValue = datatabel.Rows[this._CurrentLine][l].ToString();
						}

						decimal val = 0.0M;
						predefinedAlignment align = predefinedAlignment.csRight;
						// Configured alignments work as in GenerateTable, with anything but RIGHT
						// or LEFT centered; unconfigured cells right-align when TryGetDecimal
						// accepts their text.
						if (newAligns != null)
						{
							if (newAligns.Length > l)
							{
								if (newAligns[l] == "RIGHT")
								{
									align = predefinedAlignment.csRight;
								}
								else if (newAligns[l] == "LEFT")
								{
									align = predefinedAlignment.csLeft;
								}
								else
								{
									align = predefinedAlignment.csCenter;
								}
							}
							else
							{
								throw new Exception("Erro no Alinhamento de Colunas ao expoertar para PDF");
							}
							newRow[l].addText(columnValue);
							newRow[l].columnAlign = align;
						}
						else if (columnValue.TryGetDecimal(out val))
						{
							newRow[l].addText(columnValue);
							newRow[l].columnAlign = predefinedAlignment.csRight;
						}
						else
						{
							newRow[l].addText(columnValue);
							newRow[l].columnAlign = predefinedAlignment.csLeft;
						}
					}
					Console.WriteLine(newRow.rowHeight);

					table.addRow(newRow);
					this._CurrentLine++;
					this.LinesInPage++;
					// The first page stops once 40 rows in total are drawn, and later pages after
					// 44 rows of their own; LinesInPage is cleared only at these breaks.
					if (page > 1)
					{
						if (this.LinesInPage >= 44)
						{
							this.LinesInPage = 0;
							break;
						}
					}
					else if (this._CurrentLine >= 40)
					{
						this.LinesInPage = 0;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds one bold totals row under the table from the last GenerateDataTabelWidthPages call,
		/// right-aligning each value under the last columns of that call's configuration; without
		/// that configuration it does nothing.
		/// </summary>
		public void AddTotalizer(string[] totals)
		{
			if (this._myFirstPage == null || _ColumnConfiguration == null)
				return;
			int num1 = 90;
			// Matches the table tops used there: 90 from the top for a single page, 25 on later
			// pages.
			if (_PageNumber > 1)
				num1 = 25;

			// Moves down past the header row and the LinesInPage data rows, each 16 points, plus
			// one row more; on an 842 point page holding one table of 10 rows, 842 - 90 - 176 - 16
			// = 560.
			int _coordY = this._myFirstPage.height - (num1) - ((this.LinesInPage + 1) * _lineWidth) - _lineWidth;
			pdfTable table = new pdfTable(this._myDoc, 1, pdfColor.Black);
			pdfTableRow pdfTableRow = table.createRow();
			pdfTableRow.rowStyle = new pdfTableStyle(this._myDoc.getFontReference(predefinedFont.csHelveticaBold), 8, pdfColor.Black, pdfColor.White);
			pdfTableRow.rowVerticalAlign = predefinedVerticalAlignment.csCenter;
			pdfTableRow.rowHeight = _lineWidth;
			table.addRow(pdfTableRow);
			int[] numArray = new int[this._ColumnConfiguration.Length];
			string[] strArray = new string[this._ColumnConfiguration.Length];
			string[] stringArray = new string[this._ColumnConfiguration.Length];
			for (int length = 0; length < this._ColumnConfiguration.Length; ++length)
			{
				string[] strArray1 = this._ColumnConfiguration[length].Split(new char[1] { ',' });
				numArray[length] = Convert.ToInt32(strArray1[0]);
				strArray[length] = strArray1[1].ToUpper();
				if (strArray1.Length > 2)
					stringArray[length] = strArray1[2];
				// Only the last totals.Length configured columns get a column in this table; with
				// 6 entries and 2 totals, these are entries 4 and 5.
				if ((this._ColumnConfiguration.Length - totals.Length) <= length)
					table.tableHeader.addColumn(numArray[length]);
			}
			string text = "";
			int val2 = 20;
			int index = (totals.Length - 1);
			// Walks the configuration from the last entry: each total fills its cell from the
			// right, and the widths of the leftover columns are added to val2, which starts at the
			// data table's 20 point margin. With widths 200, 100, 120, 140 and two totals, val2
			// ends at 320, so the totals sit under the last two columns.
			for (int length = this._ColumnConfiguration.Length - 1; length > -1; length--)
			{
				if (index >= 0)
				{
					text = totals[index];
					pdfTableRow[index].addText(text);
					pdfTableRow[index].columnAlign = sharpPDF.Enumerators.predefinedAlignment.csRight;
				}
				else
				{
					val2 = val2 + numArray[length];
					text = "";
				}
				index--;
			}
			table.coordX = val2;
			table.coordY = _coordY;
			// An empty totals array leaves the table without columns, so nothing is drawn.
			if (table.tableHeader.columnsCount > 0)
				this._myFirstPage.addTable(table);
		}
	}
}
