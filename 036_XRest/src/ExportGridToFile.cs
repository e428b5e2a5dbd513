/*
 * Exports a grid's rows, or a plain DataTable's rows, to an Excel sheet or a PDF file, or sends
 * them to coupon printing. The Excel and iText PDF outputs write a caption row, then one row per
 * data row, and for grid input they also write the grid's summary rows. Grid overloads use the
 * visible formatted data with the grid's columns and settings. DataTable overloads use an optional
 * column list instead, and without one they pick alignment from each column's data type. One PDF
 * overload draws an iText table itself, the other hands the table and its columns to PDFGenerate2,
 * and the coupon path builds a separate summary table before calling XCPrintSystem.
 */
using System;
using Gtk;
using System.Data;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.CupponPrinting;

using XLSExport;
using Cell = XLSExport.Cell;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;

namespace XRest
{
    /// <summary>
    /// Holds no state; each call builds its own document and then writes it to filePath or passes
    /// it on for printing, so calls do not depend on one another.
    /// </summary>
    public class ExportGridToFile
    {

        /// <summary>
        /// Writes captions at sheet row 0 with the header font and colour from the grid settings,
        /// data at rows 1 to n, and summaries after one blank row. grid.Settings must be an
        /// XDctrGridView.settings, or the casts below throw.
        /// </summary>
        public static void ToExcel(XDctrGridView grid, string filePath)
        {
            ExcelDocument excelDoc = new ExcelDocument();
            excelDoc.UserName = "Example Soft";
            excelDoc.CodePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;

            // FromArgb with three channels gives an opaque colour; each channel is cast to int, so
            // it must already be within 0–255.
            ExcelColor col_headerFontColor = new ExcelColor(System.Drawing.Color.FromArgb((int)((XDctrGridView.settings)grid.Settings).HeaderFontColor.Red, (int)((XDctrGridView.settings)grid.Settings).HeaderFontColor.Green, (int)((XDctrGridView.settings)grid.Settings).HeaderFontColor.Blue), 0);
            ExcelColor col_rowFontColor = new ExcelColor(System.Drawing.Color.FromArgb((int)((XDctrGridView.settings)grid.Settings).RowFontColor.Red, (int)((XDctrGridView.settings)grid.Settings).RowFontColor.Green, (int)((XDctrGridView.settings)grid.Settings).RowFontColor.Blue), 0);

            System.Drawing.Font headerFont = new System.Drawing.Font(((XDctrGridView.settings)grid.Settings).HeaderFontFamily, (float)((XDctrGridView.settings)grid.Settings).HeaderFontSize, ((XDctrGridView.settings)grid.Settings).HeaderFontIsBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
            System.Drawing.Font rowsFont = new System.Drawing.Font(((XDctrGridView.settings)grid.Settings).RowFontFamily, (float)((XDctrGridView.settings)grid.Settings).RowFontSize, ((XDctrGridView.settings)grid.Settings).RowFontIsBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);

            Dictionary<int, XLSExport.Alignment> columnsAlign = new Dictionary<int, XLSExport.Alignment>();

            for (int col = 0; col < grid.Columns.Count; col++)
            {
                // Maps the cell's Xalign to an alignment number: 0 (left edge) gives 1, 1 (right
                // edge) gives 2's neighbour 3, 0.5 gives 2, and any other value, such as 0.25,
                // gives 0. The result is kept per column index for the data and summary rows.
                columnsAlign.Add(col, (XLSExport.Alignment)(grid.Columns[col].Cell.Xalign == 0 ? 1 : (grid.Columns[col].Cell.Xalign == 1 ? 3 : (grid.Columns[col].Cell.Xalign == 0.5f ? 2 : 0))));
                excelDoc.ColumnWidth(col, grid.Columns[col].Width);
                Cell cell = new Cell(0, col, excelDoc);
                cell.Value = grid.Columns[col].Caption;
                cell.Font = headerFont;
                cell.ForeColor = col_headerFontColor;
            }


            // Cells are read by position, so the formatted table's column order must match
            // grid.Columns and it needs at least as many columns.
            DataTable dataTable = grid.VisibleDataFormatted;

            for (int row = 0; row < dataTable.Rows.Count; row++)
            {
                for (int col = 0; col < grid.Columns.Count; col++)
                {
                    Cell cell = new Cell(row + 1, col, excelDoc);
                    cell.Value = dataTable.Rows[row][col];
                    cell.Alignment = columnsAlign[col];
                    cell.Font = rowsFont;
                    cell.ForeColor = col_rowFontColor;
                }
            }

            DataTable summariesDatatable = grid.Summary;

            if (summariesDatatable != null)
            {
                // The offset leaves one empty row between data and summaries. With 3 data rows,
                // data fills sheet rows 1–3, row 4 stays empty, and summaries start at row 5.
                int sumItemsLine = dataTable.Rows.Count + 2;

                for (int row = 0; row < summariesDatatable.Rows.Count; row++)
                {
                    for (int col = 0; col < grid.Columns.Count; col++)
                    {
                        Cell cell = new Cell(row + sumItemsLine, col, excelDoc);
                        cell.Value = summariesDatatable.Rows[row][col];
                        cell.Alignment = columnsAlign[col];
                        cell.Font = rowsFont;
                        cell.ForeColor = col_rowFontColor;
                    }
                }
            }

            // The whole sheet is built in memory first, so nothing touches the file until this
            // call.
            excelDoc.Save(filePath, FileMode.OpenOrCreate);
        }

        /// <summary>
        /// When columns is given, it decides the caption, width, format, alignment and display
        /// value of each sheet column, and data cells are matched to it by position. gridSettings
        /// only changes fonts and colours, and only in that branch; otherwise everything is written
        /// in black with the document's default font.
        /// </summary>
        public static void ToExcel(System.Data.DataTable dataTable, string filePath, List<XDctrGridViewColumn> columns = null, XDctrGridView.settings gridSettings = null)
        {
            ExcelDocument excelDoc = new ExcelDocument();
            excelDoc.UserName = "Example Soft";
            excelDoc.CodePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;

            ExcelColor col_headerFontColor = XLSExport.ExcelColor.Black;
            ExcelColor col_rowFontColor = XLSExport.ExcelColor.Black;

            System.Drawing.Font headerFont = excelDoc.DefaultFont;
            System.Drawing.Font rowsFont = excelDoc.DefaultFont;

            if (gridSettings != null)
            {
                col_headerFontColor = new ExcelColor(System.Drawing.Color.FromArgb((int)gridSettings.HeaderFontColor.Red, (int)gridSettings.HeaderFontColor.Green, (int)gridSettings.HeaderFontColor.Blue), 0);
                col_rowFontColor = new ExcelColor(System.Drawing.Color.FromArgb((int)gridSettings.RowFontColor.Red, (int)gridSettings.RowFontColor.Green, (int)gridSettings.RowFontColor.Blue), 0);
                headerFont = new System.Drawing.Font(gridSettings.HeaderFontFamily, (float)gridSettings.HeaderFontSize, gridSettings.HeaderFontIsBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                rowsFont = new System.Drawing.Font(gridSettings.RowFontFamily, (float)gridSettings.RowFontSize, gridSettings.RowFontIsBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
            }

            // With no column list, captions come from the DataTable itself and keep the default
            // font and colour.
            if (columns == null)
            {
                for (int col = 0; col < dataTable.Columns.Count; col++)
                {
                    Cell cell = new Cell(0, col, excelDoc);
                    cell.Value = dataTable.Columns[col].Caption;
                }

                // Types missing from this map, for example bool or Guid, get the enum's default
                // alignment.
                Dictionary<Type, XLSExport.Alignment> columnsAlign = new Dictionary<Type, XLSExport.Alignment>{
                    { typeof(string), XLSExport.Alignment.Left },
                    { typeof(DateTime), XLSExport.Alignment.Centered },
                    { typeof(int), XLSExport.Alignment.Right },
                    { typeof(decimal), XLSExport.Alignment.Right },
                    { typeof(double), XLSExport.Alignment.Right },
                    { typeof(long), XLSExport.Alignment.Right },
                    { typeof(float), XLSExport.Alignment.Right }
                };

                for (int row = 0; row < dataTable.Rows.Count; row++)
                {
                    for (int col = 0; col < dataTable.Columns.Count; col++)
                    {
                        // Binary columns are skipped, so their cells stay empty while the captions
                        // above them are still written.
                        if (!dataTable.Columns[col].DataType.Equals(typeof(byte[])))
                        {
                            Cell cell = new Cell(row + 1, col, excelDoc);
                            cell.Value = dataTable.Rows[row][col];
                            cell.Alignment = columnsAlign.ContainsKey(dataTable.Columns[col].DataType) ? columnsAlign[dataTable.Columns[col].DataType] : default(XLSExport.Alignment);
                        }
                    }
                }
            }
            else
            {
                // Only the first columns.Count table columns are exported; a list longer than the
                // table makes the row indexer throw.
                for (int col = 0; col < columns.Count; col++)
                {
                    excelDoc.ColumnWidth(col, columns[col].Width);
                    Cell cell = new Cell(0, col, excelDoc);
                    cell.Value = columns[col].Caption;
                    cell.Font = headerFont;
                    cell.ForeColor = col_headerFontColor;
                }

                for (int row = 0; row < dataTable.Rows.Count; row++)
                {
                    for (int col = 0; col < columns.Count; col++)
                    {
                        Cell cell = new Cell(row + 1, col, excelDoc);
                        // If the column has a SourceValues map that holds the raw cell value as a
                        // key, the mapped display value is written instead. For example, a raw 1
                        // mapped to "Yes" shows "Yes", and any unmapped value is written as it is.
                        cell.Value = (columns[col].SourceValues != null) && columns[col].SourceValues.ContainsKey(dataTable.Rows[row][col]) ? columns[col].SourceValues[dataTable.Rows[row][col]] : dataTable.Rows[row][col];
                        cell.Format = (!string.IsNullOrEmpty(columns[col].Format) ? columns[col].Format : string.Empty);
                        // Uses the same Xalign-to-number mapping as the grid overload, but works
                        // out the value for every cell instead of caching it per column.
                        cell.Alignment = (XLSExport.Alignment)(columns[col].Cell.Xalign == 0 ? 1 : (columns[col].Cell.Xalign == 1 ? 3 : (columns[col].Cell.Xalign == 0.5f ? 2 : 0)));
                        cell.Font = rowsFont;
                        cell.ForeColor = col_rowFontColor;
                    }
                }
            }

            excelDoc.Save(filePath, FileMode.OpenOrCreate);
        }

        /// <summary>
        /// Lays out an A4 iText document with an optional title, a full-width table whose header
        /// row repeats on each page, the visible formatted rows and then the summary rows, and only
        /// writes the file once the document is complete.
        /// </summary>
        public static void ToPDF(XDctrGridView grid, string filePath)
        {
            DataTable dataTable = grid.VisibleDataFormatted;
            DataTable summariesDatatable = grid.Summary;

            // The PDF goes to memory first, so an exception while building it leaves any existing
            // file at filePath untouched.
            MemoryStream fileContent = new MemoryStream();
            iTextSharp.text.Document doc = new iTextSharp.text.Document(PageSize.A4);
            doc.AddAuthor(Constant.ApplicationName);
            doc.AddCreator(Constant.ApplicationName);
            iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fileContent);
            writer.PageEvent = new PageEventHelper();
            doc.Open();

            string title = null;

            // Title precedence: a non-empty grid title, then a non-empty table name, otherwise no
            // title block at all.
            if (grid.Settings != null && !String.IsNullOrEmpty(grid.Settings.Title))
            {
                title = grid.Settings.Title;
            }
            else if (!String.IsNullOrEmpty(dataTable.TableName))
            {
                title = dataTable.TableName;
            }

            if (title != null)
            {
                iTextSharp.text.Paragraph titleParagraph = new iTextSharp.text.Paragraph() { SpacingBefore = 12 };
                titleParagraph.Add(new iTextSharp.text.Chunk(title, iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 12)));
                doc.Add(titleParagraph);

                
                // The negative SpacingBefore pulls the separator line up under the title text, and
                // SpacingAfter keeps a gap before the table.
                doc.Add(new iTextSharp.text.Paragraph(new iTextSharp.text.Chunk(new iTextSharp.text.pdf.draw.LineSeparator(1f, 100, iTextSharp.text.BaseColor.BLACK, iTextSharp.text.Element.ALIGN_CENTER, 0))) { SpacingAfter = 6, SpacingBefore = -12 });


            }

            // The table's column count equals grid.Columns.Count, so each row below must add
            // exactly that many cells. Widths are relative, and any width of zero or less becomes
            // 1 so no column collapses. For example, widths 100, 0 and 50 become 100:1:50.
            iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(grid.Columns.Count)
            {
                WidthPercentage = 100f,
                HeaderRows = 1,
            };

            // setwidths
            table.SetWidths(grid.Columns.Select(x => x.Width <= 0 ? 1 : x.Width).ToArray());

            // Xalign 1 is right, 0.5 is centre and any other value is left; the header, data and
            // summary cells all reuse these values.
            Dictionary<int, int> columnsAlign = new Dictionary<int, int>();

            for (int col = 0; col < grid.Columns.Count; col++)
            {
                columnsAlign.Add(col, grid.Columns[col].Cell.Xalign == 1 ? Element.ALIGN_RIGHT : (grid.Columns[col].Cell.Xalign == 0.5f ? Element.ALIGN_CENTER : Element.ALIGN_LEFT));

                iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(grid.Columns[col].Caption, iTextSharp.text.FontFactory.GetFont("Helvetica-Bold", 7, iTextSharp.text.BaseColor.WHITE)));

                cell.HorizontalAlignment = columnsAlign[col];
                cell.BackgroundColor = new iTextSharp.text.BaseColor(26, 140, 255);
                
                cell.BorderWidth = 0;
                cell.BorderWidthBottom = 1;
                cell.BorderColorBottom = iTextSharp.text.BaseColor.DARK_GRAY;
                cell.UseBorderPadding = true;

                table.AddCell(cell);
            }


            for (int row = 0; row < dataTable.Rows.Count; row++)
            {
                for (int col = 0; col < grid.Columns.Count; col++)
                {

                    // Unlike the Excel export, cells are looked up by each column's GridField
                    // name, so the formatted table's column order does not matter but every
                    // GridField must exist in it. A DBNull value prints as an empty string.
                    object rowValue = dataTable.Rows[row][grid.Columns[col].GridField];
                    string rowValueString = "";
                    if (rowValue != null)
                    {
                        rowValueString = rowValue.ToString();
                    }

                    iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(rowValueString, iTextSharp.text.FontFactory.GetFont("Helvetica", 8)));

                    cell.BorderWidth = 0;
                    cell.BorderWidthBottom = 0.5f;
                    cell.BorderColorBottom = iTextSharp.text.BaseColor.LIGHT_GRAY;

                    cell.HorizontalAlignment = columnsAlign[col];

                    table.AddCell(cell);
                }
            }

            // Summary rows are added as ordinary body rows with the same style and are also looked
            // up by GridField, so the summary table needs those columns too.
            if (summariesDatatable != null)
            {
                for (int row = 0; row < summariesDatatable.Rows.Count; row++)
                {
                    for (int col = 0; col < grid.Columns.Count; col++)
                    {
                        object rowValue = summariesDatatable.Rows[row][grid.Columns[col].GridField];
                        string rowValueString = "";
                        if (rowValue != null)
                        {
                            rowValueString = rowValue.ToString();
                        }

                        iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(rowValueString, iTextSharp.text.FontFactory.GetFont("Helvetica", 8)));

                        cell.BorderWidth = 0;
                        cell.BorderWidthBottom = 0.5f;
                        cell.BorderColorBottom = iTextSharp.text.BaseColor.LIGHT_GRAY;

                        cell.HorizontalAlignment = columnsAlign[col];

                        table.AddCell(cell);
                    }
                }
            }

            doc.Add(table);
            doc.Close();

            // FileMode.Create truncates any existing file before the buffered bytes are written.
            using (FileStream file = new FileStream(filePath, FileMode.Create))
            {
                byte[] source = fileContent.ToArray();
                file.Write(source, 0, source.Length);
            }
        }

        /// <summary>
        /// gridSettings is used only for the title here. Page layout, styling and writing the file
        /// are left to PDFGenerate2, using the columns built below.
        /// </summary>
        public static void ToPDF(DataTable dataTable, string filePath, List<XDctrGridViewColumn> columns = null, XDctrGridView.settings gridSettings = null)
        {

            string title = null;

            if (gridSettings != null && !String.IsNullOrEmpty(gridSettings.Title))
            {
                title = gridSettings.Title;
            }
            else if (!String.IsNullOrEmpty(dataTable.TableName))
            {
                title = dataTable.TableName;
            }


            List<BasicColumn> columnsAux = null;

            // Without a column list, one BasicColumn is built per table column, using its name and
            // caption; numeric types go right, DateTime is centred and everything else, strings
            // included, goes left.
            if (columns == null)
            {
                columnsAux = new List<BasicColumn>();

                Dictionary<Type, ColumnHorizontalContentAlignment> columnsAlign = new Dictionary<Type, ColumnHorizontalContentAlignment>{
                    { typeof(DateTime), ColumnHorizontalContentAlignment.Center },
                    { typeof(int), ColumnHorizontalContentAlignment.Right },
                    { typeof(decimal), ColumnHorizontalContentAlignment.Right },
                    { typeof(double), ColumnHorizontalContentAlignment.Right },
                    { typeof(long), ColumnHorizontalContentAlignment.Right },
                    { typeof(float), ColumnHorizontalContentAlignment.Right }
                };

                for (int col = 0; col < dataTable.Columns.Count; col++)
                {
                    columnsAux.Add(new BasicColumn()
                    {
                        FieldName = dataTable.Columns[col].ColumnName,
                        FieldCaption = dataTable.Columns[col].Caption,
                        HorizontalAlignment = columnsAlign.ContainsKey(dataTable.Columns[col].DataType) ? columnsAlign[dataTable.Columns[col].DataType] : ColumnHorizontalContentAlignment.Left
                    });
                }
            }
            else
            {
                // Each grid column is converted to a BasicColumn with an explicit cast, so the
                // conversion XDctrGridViewColumn defines decides which fields carry over.
                columnsAux = columns.Select(x => (BasicColumn)x).ToList();
            }

            // The vertical orientation is fixed; callers cannot choose landscape.
            PDFGenerate2 pdfGenerate = new PDFGenerate2(PDFGenerate2.PageOrientation.Vertical);

            pdfGenerate.AddDataTable(dataTable, title, columnsAux);

            pdfGenerate.Save(filePath);
        }

        /// <summary>
        /// Prints the visible rows for the given column settings, followed by a three-column
        /// summary block; passing null for columns falls back to all grid columns when choosing the
        /// printed columns and formats.
        /// </summary>
        public static void ToCuppon(XDctrGridView grid, List<XDctrGridViewColumn.Settings> columns)
        {
            // The summary block is typed as strings in all three columns, and only the value
            // column is right-aligned.
            List<BasicColumn> columnsSummaries = new List<BasicColumn>()
            {
                new BasicColumn(){ FieldName = "field" },
                new BasicColumn(){ FieldName = "summary" },
                new BasicColumn(){ FieldName = "value", HorizontalAlignment = ColumnHorizontalContentAlignment.Right },
            };
            DataTable dataTableSummaries = new DataTable();
            columnsSummaries.ForEach(x => dataTableSummaries.Columns.Add(new DataColumn(x.FieldName, typeof(string))));
            // Each outer entry is one column's group of summaries. Only its first row carries the
            // column key in "field", and later rows leave it empty so the group reads as one
            // block. For example, a column with Sum and Avg gives ("Price","Sum",v1) and then
            // ("","Avg",v2).
            foreach(KeyValuePair<string, Dictionary<string, string>> item1 in grid.GetSummariesFromColumns(columns))
            {
                bool isFirst = true;
                foreach(KeyValuePair<string, string> item2 in item1.Value)
                {
                    DataRow newRow = dataTableSummaries.NewRow();
                    if (isFirst)
                    {
                        isFirst = false;
                        newRow["field"] = item1.Key;
                    }
                    newRow["summary"] = item2.Key;
                    newRow["value"] = item2.Value;
                    dataTableSummaries.Rows.Add(newRow);
                }
            }
            List<BasicColumn> columnsAux = columns == null ? grid.Columns.Select(x => (BasicColumn)x).ToList() : columns.Select(x => (BasicColumn)x).ToList();
            // Only decimal columns receive a format entry, all with the same "2" string that the
            // summary value column gets below. ToDictionary throws if two decimal columns share
            // the same Field.
            Dictionary<string, string> columnsFormats = columns == null ? grid.Columns.Where(x => typeof(decimal).Equals(x.DataType)).ToDictionary(y => y.Field, z => "2") : columns.Where(x => typeof(decimal).Equals(x.DataType)).ToDictionary(y => y.Field, z => "2");
            // The same columns argument, which may be null, is passed to the grid when fetching
            // rows, so which rows and fields are printed is decided by
            // GetVisibleRowsDataFormattedFromColumns.
            XCPrintSystem.GridToCuppon(grid.GetVisibleRowsDataFormattedFromColumns(columns), columnsAux, columnsFormats, dataTableSummaries, columnsSummaries, new Dictionary<string, string>() { { "value", "2" } });
        }

        
    }
}
