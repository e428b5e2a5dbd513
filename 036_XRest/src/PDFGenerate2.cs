/*
 * Builds an A4 PDF report in memory with iTextSharp and writes it to a file. The constructor opens
 * the document and loads table styling. The Add methods append a logo and title header, text,
 * images, separators and styled tables built from DataTables. Save closes the document and copies
 * out the bytes, so every Add call must come before it. Table styles sit in a dictionary keyed by
 * table identifier, filled from a given config, an XML file or a built-in default whose "Base"
 * entry is the fallback. A page event stamps "page/total" at the foot of each page and fills in
 * the total when the document closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.Data;

namespace XRest
{
    public class PDFGenerate2
    {
        /// <summary>
        /// Read only inside the constructor body. An object initializer runs after the constructor,
        /// so setting this property there does not change which file is loaded or written.
        /// </summary>
        public string ConfigFilePath { get; set; } = Constant.PathXml + "DayClosePDFConfig.xml";

        /// <summary>
        /// Horizontal gives landscape A4 by rotating the page size; Vertical gives portrait A4.
        /// </summary>
        public enum PageOrientation
        {
            Vertical,
            Horizontal

        }

        /// <summary>
        /// Receives the PdfWriter output for the document's whole life; Save copies it to disk.
        /// </summary>
        MemoryStream _pdfStream;
        Document _document;
        /// <summary>
        /// Active configuration, whose logo path AddDocumentTitle reads and whose table list seeds
        /// _tableConfig.
        /// </summary>
        PdfConfigHelper _config;
        /// <summary>
        /// Table styles keyed by TableIdentifier; the first one registered under an identifier is
        /// kept and later ones are ignored.
        /// </summary>
        Dictionary<string, TableConfiguration> _tableConfig;
        public PDFGenerate2(PageOrientation orientation) : this(orientation, null)
        {
        }

        /// <summary>
        /// Opens the document right away, so the instance is ready for Add calls. Config precedence
        /// is: the given config, then the XML file at ConfigFilePath, then a built-in default that
        /// is also serialized to that path so later runs load it.
        /// </summary>
        public PDFGenerate2(PageOrientation orientation, PdfConfigHelper config)
        {
            // Registers the system font folder so that FontFactory.GetFont can resolve the font
            // names used throughout.
            FontFactory.RegisterDirectory(@"C:\WINDOWS\Fonts");
            _pdfStream = new MemoryStream();

            _document = new Document();

            if (orientation == PageOrientation.Horizontal)
            {
                _document.SetPageSize(PageSize.A4.Rotate()); // set the rotation of the A4 paper
            }
            else
            {
                _document.SetPageSize(PageSize.A4);
            }

            // we’ll want to be sure we associate our page event with the PdfWriter, else it will be ignored.

            var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(_document, _pdfStream);
            // Must be attached before Open, because OnOpenDocument creates the font and page-total
            // template that OnEndPage and OnCloseDocument depend on.
            writer.PageEvent = new PageEventHelper();

            // Abre o documento para depois escrever no arquivo
            _document.Open();

            // Adiciona o autor e o criador do arquivo
            _document.AddAuthor(Constant.ApplicationName);
            _document.AddCreator(Constant.ApplicationName);

            if (config != null)
            {
                _config = config;
            }
            else if (File.Exists(ConfigFilePath))
            {
                // FromXML targets the concrete subclass, since the abstract PdfConfigHelper cannot
                // be instantiated.
                _config = ConfigFilePath.FromXML<DayClosePdfEmailConfig>(false);
            }
            else
            {
                _config = new DayClosePdfEmailConfig()
                {
                    LogoFile = "",
                    TableConfigs = new List<TableConfiguration>() {
                        new TableConfiguration(){
                            // "Base" is the identifier AddDataTable falls back to when no style
                            // matches, so any config should carry it.
                            TableIdentifier = "Base",
                            IsVisible = true,
                            IsVisibleIdEmpth = false,
                            Title = null,
                            ShowTitleSeparator = true,
                            TableHeaderBackgroundColor = "255,255,255",
                            TableHeaderFontColor= "0,0,0",
                            TableHeaderFontSize= 12,
                            TableHeaderFontName= "Helvetica-Bold",
                            ColumnHeaderBackgroundColor= "26,140,255",
                            ColumnHeaderFontColor = "255,255,255",
                            ColumnHeaderFontSize= 7,
                            ColumnHeaderFontName= "Helvetica-Bold",
                            ColumnBackgroundColor= "255,255,255",
                            ColumnFontColor= "0,0,0",
                            ColumnFontSize= 8,
                            ColumnFontName = "Helvetica"
                        }
                    }
                };
                (_config).XmlSerializeToString(ConfigFilePath);
            }
            // Duplicate identifiers in the config list are dropped, and only the first of each is
            // kept.
            AddTableConfigurationList(_config.TableConfigs);

        }


        /// <summary>
        /// Places the configured logo, if its file exists, at the top-left, then a paragraph with a
        /// client name line, the bold title, an optional subtitle and the current date and time on
        /// the right, followed by a separator line.
        /// </summary>
        public void AddDocumentTitle(string documentTitle, string documentSubTitle = null)
        {
            iTextSharp.text.Image _logoImage = null;
            if (!string.IsNullOrWhiteSpace(_config?.LogoFile) && File.Exists(_config.LogoFile))
            {
                _logoImage = iTextSharp.text.Image.GetInstance(_config?.LogoFile);
                // Scales so that the longer side becomes 100 points. For example, a 400x200 image
                // takes the width branch: 100/400 = 0.25, and ScalePercent(25) gives 100x50.
                if (_logoImage.Height > _logoImage.Width)
                {
                    float percentage = 0.0f;
                    percentage = 100 / _logoImage.Height;
                    _logoImage.ScalePercent(percentage * 100);
                }
                else
                {
                    float percentage = 0.0f;
                    percentage = 100 / _logoImage.Width;
                    _logoImage.ScalePercent(percentage * 100);
                }

                _document.Add(_logoImage);
            }

            Paragraph title = new Paragraph();

            title.Add(new Chunk(SolroMex.ClientComercialName + "\n", FontFactory.GetFont("Helvetica-Oblique", 9)));

            title.Add(new Chunk(documentTitle, FontFactory.GetFont("Helvetica-Bold", 13)));
            if (!string.IsNullOrWhiteSpace(documentSubTitle))
            {
                title.Add(new Chunk("\n" + documentSubTitle, FontFactory.GetFont("Helvetica", 9)));
            }
            // A VerticalPositionMark chunk acts as a separator that pushes the following date text
            // to the right edge of the line.
            title.Add(new Chunk(new VerticalPositionMark()));
            title.Add(new Chunk(DateTime.Now.ToString("dd-MM-yyyy ") + DateTime.Now.ToString("HH:mm"), FontFactory.GetFont("Helvetica-Bold", 9)));
            if (_logoImage != null)
            {
                // Indents past the logo plus a 5-point gap, and the negative spacing lifts the
                // text by half the logo height so it sits beside the logo rather than below it.
                title.IndentationLeft = _logoImage.PlainWidth + 5;
                title.SpacingBefore = -(_logoImage.PlainHeight / 2);
            }

            _document.Add(title);

            AddLineSeparator();

        }

        /// <summary>
        /// Draws a 1-point full-width line. SpacingBefore of -12 pulls it up toward the text just
        /// added, and SpacingAfter of 6 leaves a small gap before the next element.
        /// </summary>
        public void AddLineSeparator(BaseColor lineColor = null)
        {
            if (lineColor == null)
            {
                lineColor = BaseColor.BLACK;
            }
            _document.Add(
                 new Paragraph(new Chunk(new LineSeparator(1f, 100, lineColor, Element.ALIGN_CENTER, 0)))
                 {
                     SpacingAfter = 6,
                     SpacingBefore = -12
                 }
             );


        }



        /// <summary>
        /// Creates the dictionary on first use and adds only identifiers not yet present. A config
        /// with a null TableIdentifier makes the dictionary throw ArgumentNullException.
        /// </summary>
        private void AddTableConfigurationList(List<TableConfiguration> tableConfigurations)
        {
            if (_tableConfig == null)
            {
                _tableConfig = new Dictionary<string, TableConfiguration>();
            }
            foreach (TableConfiguration config in tableConfigurations)
            {
                if (!_tableConfig.ContainsKey(config.TableIdentifier))
                {
                    _tableConfig.Add(config.TableIdentifier, config);
                }
            }
        }

        /// <summary>
        /// Because existing keys are skipped, this cannot replace a style already registered under
        /// the same identifier.
        /// </summary>
        public void AddTableConfiguration(TableConfiguration tableConfiguration)
        {
            AddTableConfigurationList(new List<TableConfiguration>() { tableConfiguration });

        }
        public void AddString(string content, ColumnHorizontalContentAlignment alignment)
        {
            AddString(content, alignment, 0, false);
        }
        /// <summary>
        /// A fontSize of zero or less falls back to 8. The alignment enum's numeric value is handed
        /// to iText as-is, and margins map to the paragraph's spacing before and after.
        /// </summary>
        public void AddString(string content, ColumnHorizontalContentAlignment alignment, int fontSize, bool bold, int topMargin = 0, int bottomMargin = 0)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.Alignment = (int)alignment;
            paragraph.SpacingBefore = topMargin;
            paragraph.SpacingAfter = bottomMargin;
            var font = FontFactory.GetFont("Helvetica", fontSize > 0 ? fontSize : 8);
            if (bold)
            {
                font.SetStyle("bold");

            }


            paragraph.Add(new Chunk(content, font));
            _document.Add(paragraph);
        }

        /// <summary>
        /// These overloads pass null for the omitted columns, summary row and style, and all funnel
        /// into the five-argument version.
        /// </summary>
        public void AddDataTable(DataTable datatable, string tableIdentifier)
        {
            AddDataTable(datatable, tableIdentifier, null, null, null);
        }

        public void AddDataTable(DataTable datatable, string tableIdentifier, List<BasicColumn> columns)
        {
            AddDataTable(datatable, tableIdentifier, columns, null, null);
        }

        public void AddDataTable(DataTable datatable, string tableIdentifier, List<BasicColumn> columns, DataRow resumeRow)
        {
            AddDataTable(datatable, tableIdentifier, columns, resumeRow, null);
        }


        public void AddDataTable(DataTable datatable, string tableIdentifier, List<BasicColumn> columns, TableConfiguration tableConfiguration)
        {
            AddDataTable(datatable, tableIdentifier, columns, null, tableConfiguration);
        }

        /// <summary>
        /// Resolves a style, applies per-column overrides from that style, optionally adds a title
        /// line, and then adds the table. When a resumeRow is given, a second bold table follows
        /// with the same column widths as a totals line.
        /// </summary>
        public void AddDataTable(DataTable datatable, string tableIdentifier, List<BasicColumn> columns, DataRow resumeRow, TableConfiguration tableConfiguration)
        {
            try
            {
                // Recupera a configuração da tabela
                TableConfiguration tableConfig = null;
                if (tableConfiguration != null)
                {
                    tableConfig = tableConfiguration;

                    // Registers the given style, but if its identifier already exists, the check
                    // below swaps in the registered style instead.
                    AddTableConfiguration(tableConfig);
                }
                else if (tableIdentifier == null || !_tableConfig.TryGetValue(tableIdentifier, out tableConfig))
                {
                    // An unknown or null identifier uses the "Base" style. If "Base" is absent,
                    // this indexer throws KeyNotFoundException.
                    tableConfig = _tableConfig["Base"];
                }

                if (_tableConfig.ContainsKey(tableConfig.TableIdentifier))
                {
                    // For each BasicColumn in the style's ColumnsConfig, the caller's column with
                    // the same FieldName is replaced in place, so the caller's list itself is
                    // changed.
                    tableConfig = _tableConfig[tableConfig.TableIdentifier];
                    if (tableConfig.ColumnsConfig != null && columns != null)
                    {
                        foreach (var columnConfig in tableConfig.ColumnsConfig)
                        {
                            var column = columns.FirstOrDefault(x => x.FieldName == columnConfig.FieldName);
                            if (column != null)
                            {
                                columns[columns.IndexOf(column)] = columnConfig;
                            }
                        }
                    }
                }



                // Verifica se a configuração da tabela indica para não exibir a tabela vazia
                if (!tableConfig.IsVisibleIdEmpth && datatable.Rows.Count <= 0)
                {
                    return;
                }

                // Verifica qual deve ser apresentado como o título da tabela
                var title = tableConfig?.TableIdentifier == tableIdentifier ? tableConfig.Title : tableIdentifier;
                var showSeparator = tableConfig?.ShowTitleSeparator ?? true;
                var BackgroundColor1 = tableConfig?.TableHeaderBackgroundColor ?? "26,140,255";
                // Colors are "R,G,B" strings split on commas, and the first three parts are parsed
                // as integers. For example, "26,140,255" becomes BaseColor(26,140,255). Fewer than
                // three parts or a non-number makes the conversion throw.
                var BackgroundColor = new BaseColor(Convert.ToInt32(BackgroundColor1.Split(',')[0]), Convert.ToInt32(BackgroundColor1.Split(',')[1]), Convert.ToInt32(BackgroundColor1.Split(',')[2]));
                int TableHeaderFontSize = tableConfig?.TableHeaderFontSize ?? 12;
                var TableHeaderFontName = tableConfig?.TableHeaderFontName ?? "Helvetica-Bold";
                var TableHeaderFontColor1 = tableConfig?.TableHeaderFontColor?.Split(',') ?? "26,140,255".Split(',');
                BaseColor TableHeaderFontColor = new BaseColor(Convert.ToInt32(TableHeaderFontColor1[0]), Convert.ToInt32(TableHeaderFontColor1[1]), Convert.ToInt32(TableHeaderFontColor1[2]));
                int ColumnHeaderFontSize = tableConfig?.ColumnHeaderFontSize ?? 7;
                string ColumnHeaderFontName = tableConfig?.ColumnHeaderFontName ?? "Helvetica-Bold";
                var ColumnHeaderBackgroundColor1 = tableConfig?.ColumnHeaderBackgroundColor?.Split(',') ?? "26,140,255".Split(',');
                BaseColor ColumnHeaderBackgroundColor = new BaseColor(Convert.ToInt32(ColumnHeaderBackgroundColor1[0]), Convert.ToInt32(ColumnHeaderBackgroundColor1[1]), Convert.ToInt32(ColumnHeaderBackgroundColor1[2]));
                var ColumnHeaderFontColor1 = tableConfig?.ColumnHeaderFontColor?.Split(',') ?? "0,0,0".Split(',');
                BaseColor ColumnHeaderFontColor = new BaseColor(Convert.ToInt32(ColumnHeaderFontColor1[0]), Convert.ToInt32(ColumnHeaderFontColor1[1]), Convert.ToInt32(ColumnHeaderFontColor1[2]));
                int ColumnFontSize = tableConfig?.ColumnFontSize ?? 8;
                var ColumnFontName = tableConfig?.ColumnFontName ?? "Helvetica";
                var ColumnFontColor1 = tableConfig?.ColumnFontColor?.Split(',') ?? "192,192,192".Split(',');
                BaseColor ColumnFontColor = new BaseColor(Convert.ToInt32(ColumnFontColor1[0]), Convert.ToInt32(ColumnFontColor1[1]), Convert.ToInt32(ColumnFontColor1[2]));
                var ColumnBackgroundColor1 = tableConfig?.ColumnBackgroundColor?.Split(',') ?? "192,192,192".Split(',');
                BaseColor ColumnBackgroundColor = new BaseColor(Convert.ToInt32(ColumnBackgroundColor1[0]), Convert.ToInt32(ColumnBackgroundColor1[1]), Convert.ToInt32(ColumnBackgroundColor1[2]));
                // A null identifier skips the title and separator but still renders the table.
                if (tableIdentifier != null)
                {
                    var titleParagraph = new Paragraph();
                    titleParagraph.SpacingBefore = 12;
                    var chunk = new Chunk(title, FontFactory.GetFont(TableHeaderFontName, TableHeaderFontSize, TableHeaderFontColor));
                    chunk.SetBackground(BackgroundColor);
                    titleParagraph.Add(chunk);
                    _document.Add(titleParagraph);
                    if (showSeparator)
                    {
                        AddLineSeparator();
                    }

                }
                PdfPTable table = null;
                List<BasicColumn> visibleColumns = null;
                if (columns != null)
                {
                    // Only columns with Visible set appear, ordered by VisibleIndex; the caption
                    // row repeats on each page because HeaderRows is 1.
                    visibleColumns = columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).ToList();
                    table = new PdfPTable(visibleColumns.Count); //Inicializa a table e configura o número de colunas
                    table.WidthPercentage = 100; //100% da página
                    table.HeaderRows = 1; //Configura como cabecalho
                    foreach (BasicColumn column in visibleColumns)
                    {
                        PdfPCell cell = new PdfPCell(new Phrase(column.FieldCaption, FontFactory.GetFont(ColumnHeaderFontName, ColumnHeaderFontSize, ColumnHeaderFontColor)));
                        cell.HorizontalAlignment = (int)column.HorizontalAlignment;
                        cell.BackgroundColor = ColumnHeaderBackgroundColor;
                        cell.BorderWidth = 0;
                        cell.BorderWidthBottom = 1;
                        cell.BorderColorBottom = BaseColor.DARK_GRAY;
                        cell.UseBorderPadding = true;
                        table.AddCell(cell);
                    }

                    // Widths are relative, and a width of zero or less counts as 1. For example,
                    // widths 2, 0 and 1 become 2, 1 and 1, giving 50%, 25% and 25% of the page.
                    table.SetWidths(visibleColumns.Select(x => x.Width > 0 ? (float)x.Width : (float)1).ToArray());
                    for (int iRowIndex = 0; iRowIndex < datatable.Rows.Count; iRowIndex++)
                    {
                        foreach (BasicColumn visibleColumn in visibleColumns)
                        {
                            // Indexing by FieldName throws if the DataTable lacks a column with
                            // that name.
                            object rowValue = datatable.Rows[iRowIndex][visibleColumn.FieldName];
                            string contentValue = "";
                            if (rowValue != null)
                            {
                                // A Format such as "N2" is inserted into a composite format
                                // string, so 3.5 becomes "3.50" using the current culture's
                                // separators. A database null arrives as DBNull, not null, and
                                // prints as an empty string.
                                contentValue = string.IsNullOrWhiteSpace(visibleColumn.Format) ? rowValue.ToString() : string.Format("{0:" + visibleColumn.Format + "}", rowValue);
                            }
                            PdfPCell cell = new PdfPCell(new Phrase(contentValue, FontFactory.GetFont(ColumnFontName, ColumnFontSize, ColumnFontColor)));
                            cell.BackgroundColor = ColumnBackgroundColor;
                            cell.BorderWidth = 0;
                            cell.BorderWidthBottom = (float)0.5;
                            cell.BorderColorBottom = BaseColor.LIGHT_GRAY;
                            cell.HorizontalAlignment = (int)visibleColumn.HorizontalAlignment;
                            table.AddCell(cell);
                        }
                    }
                }
                else
                {
                    // Without a column list, every DataTable column is shown in order, with
                    // Caption as the header and a fixed style that ignores the table
                    // configuration.
                    table = new PdfPTable(datatable.Columns.Count); //Inicializa a table e configura o número de colunas
                    table.WidthPercentage = 100; //100% da página
                    table.HeaderRows = 1; //Configura como cabecalho

                    for (int cellIndex = 0; cellIndex < datatable.Columns.Count; cellIndex++)
                    {
                        PdfPCell cell = new PdfPCell(new Phrase(datatable.Columns[cellIndex].Caption, FontFactory.GetFont("Helvetica-Bold", 7, BaseColor.WHITE)));

                        cell.HorizontalAlignment = 1;
                        cell.BackgroundColor = new BaseColor(26, 140, 255);
                        cell.BorderWidth = 0;
                        cell.BorderWidthBottom = 1;
                        cell.BorderColorBottom = BaseColor.DARK_GRAY;
                        cell.UseBorderPadding = true;
                        table.AddCell(cell);
                    }

                    for (int iRowIndex = 0; iRowIndex < datatable.Rows.Count; iRowIndex++)
                    {
                        for (int iColumnIndex = 0; iColumnIndex < datatable.Columns.Count; iColumnIndex++)
                        {
                            object rowValue = datatable.Rows[iRowIndex][iColumnIndex];
                            string contentValue = "";
                            if (rowValue != null)
                            {
                                contentValue = rowValue.ToString();
                            }
                            PdfPCell cell = new PdfPCell(new Phrase(contentValue, FontFactory.GetFont("Helvetica", 8)));

                            cell.HorizontalAlignment = 0;
                            cell.BorderWidth = 0;
                            cell.BorderWidthBottom = (float)0.5;
                            cell.BorderColorBottom = BaseColor.LIGHT_GRAY;
                            table.AddCell(cell);

                        }
                    }

                }
                _document.Add(table); //Adiciona a table ao documento

                if (resumeRow != null)
                {
                    // The summary table uses the visible column list when there is one. Otherwise
                    // it uses the column count of the summary row's own DataTable, which should
                    // match the main table for the cells to line up.
                    PdfPTable tableResume = new PdfPTable(visibleColumns != null ? visibleColumns.Count : resumeRow.Table.Columns.Count);
                    tableResume.WidthPercentage = 100;
                    if (visibleColumns != null)
                    {
                        tableResume.SetWidths(visibleColumns.Select(x => x.Width > 0 ? (float)x.Width : (float)1).ToArray());

                        foreach (BasicColumn visibleColumn in visibleColumns)
                        {
                            // The summary row is read by the same field names and formats as the
                            // body cells, so its values align under their columns.
                            object rowValue = resumeRow[visibleColumn.FieldName];
                            string contentValue = "";
                            if (rowValue != null)
                            {
                                contentValue = string.IsNullOrWhiteSpace(visibleColumn.Format) ? rowValue.ToString() : string.Format("{0:" + visibleColumn.Format + "}", rowValue);
                            }
                            PdfPCell cell = new PdfPCell(new Phrase(contentValue, FontFactory.GetFont("Helvetica-Bold", 8)));
                            cell.BorderWidth = 0;
                            cell.BorderWidthTop = (float)0.5;
                            cell.BorderColorTop = BaseColor.DARK_GRAY;
                            cell.HorizontalAlignment = (int)visibleColumn.HorizontalAlignment;
                            tableResume.AddCell(cell);
                        }
                    }
                    else
                    {
                        for (int cellIndex = 0; cellIndex < resumeRow.Table.Columns.Count; cellIndex++)
                        {
                            object cellValue = resumeRow[cellIndex];
                            PdfPCell cell = new PdfPCell(new Phrase(cellValue != null ? cellValue.ToString() : "", FontFactory.GetFont("Helvetica-Bold", 8)));
                            cell.BorderWidth = 0;
                            cell.BorderWidthTop = (float)0.5;
                            cell.BorderColorTop = BaseColor.DARK_GRAY;
                            cell.HorizontalAlignment = 0;
                            tableResume.AddCell(cell);
                        }
                    }
                    _document.Add(tableResume); //Adiciona a table ao documento
                }
            }
            catch
            {
                // Rethrows the same exception unchanged. Any title or separator already added
                // stays in the document.
                throw;
            }
        }

        /// <summary>
        /// Scales the image so its longer side is 100 points, using the same rule as the logo. The
        /// enum's numeric value is used directly as the iText image alignment.
        /// </summary>
        public void AddImage(string imagePath, int bottomMargin, int topMargin, ColumnHorizontalContentAlignment alignment)
        {
            iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imagePath);

            image.Alignment = (int)alignment;
            image.SpacingBefore = topMargin;
            image.SpacingAfter = bottomMargin;

            if (image.Height > image.Width)
            {
                float percentage = 0.0f;
                percentage = 100 / image.Height;
                image.ScalePercent(percentage * 100);
            }
            else
            {
                float percentage = 0.0f;
                percentage = 100 / image.Width;
                image.ScalePercent(percentage * 100);
            }

            _document.Add(image);
        }

        /// <summary>
        /// Closing the document fires OnCloseDocument, which writes the page total, and completes
        /// the PDF. The bytes are copied only after that, so the file holds the finished document.
        /// FileMode.Create overwrites an existing file, and no content can be added afterwards.
        /// </summary>
        public void Save(string filePath)
        {
            _document.Close();

            using (System.IO.FileStream file = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                byte[] bytes = _pdfStream.ToArray();
                file.Write(bytes, 0, bytes.Length);
            }


        }

    }


    /// <summary>
    /// Concrete type used for XML loading and saving of the configuration.
    /// </summary>
    public class DayClosePdfEmailConfig : PdfConfigHelper
    {
    }


    /// <summary>
    /// Holds the logo path and the table style list that the generator reads.
    /// </summary>
    public abstract class PdfConfigHelper
    {
        public virtual string LogoFile { get; set; } // Caminho do arquivo do logo a ser exibido no PDF
        public virtual List<TableConfiguration> TableConfigs { get; set; }
    }



    /// <summary>
    /// Styling for one table, looked up by TableIdentifier. Colors are "R,G,B" strings,
    /// IsVisibleIdEmpth lets an empty table still render, and ColumnsConfig overrides caller
    /// columns with the same FieldName.
    /// </summary>
    public class TableConfiguration
    {
        public string TableIdentifier { get; set; }
        public bool IsVisible { get; set; }
        public bool IsVisibleIdEmpth { get; set; }
        public string Title { get; set; }
        public bool ShowTitleSeparator { get; set; }
        public List<BasicColumn> ColumnsConfig { get; set; }


        public string TableHeaderBackgroundColor { get; set; }
        public string TableHeaderFontColor { get; set; }
        public int TableHeaderFontSize { get; set; }
        public string TableHeaderFontName { get; set; }


        public string ColumnHeaderBackgroundColor { get; set; }
        public string ColumnHeaderFontColor { get; set; }
        public int ColumnHeaderFontSize { get; set; }
        public string ColumnHeaderFontName { get; set; }


        public string ColumnBackgroundColor { get; set; }
        public string ColumnFontColor { get; set; }
        public int ColumnFontSize { get; set; }
        public string ColumnFontName { get; set; }
    }


    public class PageEventHelper : PdfPageEventHelper
    {
        /// <summary>
        /// Must be set before the document opens to take effect, because the template is created in
        /// OnOpenDocument only when this is true.
        /// </summary>
        public bool ShowPagenumber { get { return _showPagenumber; } set { _showPagenumber = value; } }
        private bool _showPagenumber = true;
        /// <summary>
        /// Direct content of the writer, shared by the page-end handler to draw text above the page
        /// content.
        /// </summary>
        private PdfContentByte cb;
        // we will put the final number of pages in a template
        private PdfTemplate footerTemplate;
        private BaseFont bf;
        /// <summary>
        /// Runs once when the document opens. It prepares the Helvetica font and a 50x50 template
        /// that later receives the total page count. Errors are logged rather than thrown.
        /// </summary>
        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                cb = writer.DirectContent;
                if (_showPagenumber)
                {
                    footerTemplate = cb.CreateTemplate(50, 50);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);
            // The current page number with a trailing slash, for example "2/". The total is drawn
            // later through the template.
            string text = writer.PageNumber.ToString() + "/";
            if (_showPagenumber)
            {
                // Reserves room for the page text plus a two-digit total, measured at 8 points, so
                // the footer sits that far in from the right margin.
                float heightNumberOfPages = bf.GetWidthPoint(text + "10", 8);

                float textSize = bf.GetWidthPoint(text, 8);

                cb.BeginText();
                cb.SetFontAndSize(bf, 8);

                // Draws the text 25 points above the page bottom; the template is placed right
                // after it, offset by the width of the "n/" text.
                cb.ShowTextAligned(Element.ALIGN_JUSTIFIED, text, document.PageSize.GetRight(document.RightMargin + heightNumberOfPages), document.PageSize.GetBottom(25), 0);

                cb.EndText();
                // The same template object is placed on every page, so filling it once at close
                // shows the total everywhere.
                cb.AddTemplate(footerTemplate, document.PageSize.GetRight(document.RightMargin + heightNumberOfPages) + textSize, document.PageSize.GetBottom(25));
            }
        }

        /// <summary>
        /// When this runs, the writer's page number is one past the last page, so subtracting 1
        /// gives the total. For example, with 3 pages it is 4 here, and "3" is written, so footers
        /// read "1/3", "2/3" and "3/3".
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            if (footerTemplate != null)
            {
                footerTemplate.BeginText();
                footerTemplate.SetFontAndSize(bf, 8);
                footerTemplate.SetTextMatrix(0, 0);
                footerTemplate.ShowText((writer.PageNumber - 1).ToString());
                footerTemplate.EndText();
            }
        }
    }
}
