// Stand-in for sharpPDF (not served): a document of pages holding texts, lines and tables placed in points from the
// bottom left corner, as sharpPDF places them; createPDF writes it with the served iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using sharpPDF.Elements;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;
using sharpPDF.Tables;

namespace sharpPDF
{
    public class pdfColor
    {
        public pdfColor(int red, int green, int blue)
        {
            R = red;
            G = green;
            B = blue;
        }

        internal int R { get; }
        internal int G { get; }
        internal int B { get; }

        public static pdfColor Black => new pdfColor(0, 0, 0);
        public static pdfColor White => new pdfColor(255, 255, 255);
        public static pdfColor Blue => new pdfColor(0, 0, 255);
        public static pdfColor Red => new pdfColor(255, 0, 0);
        public static pdfColor Gray => new pdfColor(128, 128, 128);
        public static pdfColor LightGray => new pdfColor(211, 211, 211);
    }

    public class pdfDocument
    {
        private readonly List<pdfPage> _pages = new List<pdfPage>();

        public pdfDocument(string title, string author, bool openBookmark = false)
        {
            Title = title;
            Author = author;
        }

        public string Title { get; }

        public string Author { get; }

        public pdfPage addPage(predefinedPageSize pageSize)
        {
            var page = pageSize == predefinedPageSize.a4Landscape ? new pdfPage(842, 595) : new pdfPage(595, 842);
            _pages.Add(page);
            return page;
        }

        public pdfAbstractFont getFontReference(predefinedFont font)
        {
            return pdfAbstractFont.Of(font);
        }

        public void createPDF(string path)
        {
            using (var stream = new FileStream(path, FileMode.Create))
                createPDF(stream);
        }

        public void createPDF(Stream stream)
        {
            var size = new iTextSharp.text.Rectangle(_pages.Count > 0 ? _pages[0].width : 595, _pages.Count > 0 ? _pages[0].height : 842);
            var document = new iTextSharp.text.Document(size, 0, 0, 0, 0);
            PdfWriter writer = PdfWriter.GetInstance(document, stream);
            document.AddTitle(Title ?? string.Empty);
            document.AddAuthor(Author ?? string.Empty);
            document.Open();
            for (int i = 0; i < Math.Max(1, _pages.Count); i++)
            {
                if (i > 0)
                {
                    document.SetPageSize(new iTextSharp.text.Rectangle(_pages[i].width, _pages[i].height));
                    document.NewPage();
                }
                if (_pages.Count > 0)
                    _pages[i].Draw(writer.DirectContent);
                else
                    writer.PageEmpty = false;
            }
            document.Close();
        }
    }

    public class pdfPage
    {
        private readonly List<Action<PdfContentByte>> _drawings = new List<Action<PdfContentByte>>();

        internal pdfPage(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        public void addElement(pdfElement element)
        {
            _drawings.Add(element.Draw);
        }

        public void addText(string text, int x, int y, pdfAbstractFont font, int fontSize)
        {
            addElement(new textElement(text, fontSize, font, x, y));
        }

        public void drawLine(int x1, int y1, int x2, int y2)
        {
            _drawings.Add(content =>
            {
                content.SetLineWidth(1);
                content.MoveTo(x1, y1);
                content.LineTo(x2, y2);
                content.Stroke();
            });
        }

        public void addTable(pdfTable table)
        {
            _drawings.Add(table.Draw);
        }

        internal void Draw(PdfContentByte content)
        {
            foreach (var drawing in _drawings)
                drawing(content);
        }
    }
}

namespace sharpPDF.Enumerators
{
    public enum predefinedPageSize
    {
        a4Portrait,
        a4Landscape
    }

    public enum predefinedFont
    {
        csHelvetica,
        csHelveticaBold,
        csHelveticaOblique,
        csHelveticaBoldOblique,
        csCourier,
        csCourierBold,
        csCourierOblique,
        csTimes,
        csTimesBold
    }

    public enum predefinedAlignment
    {
        csLeft,
        csCenter,
        csRight
    }

    public enum predefinedVerticalAlignment
    {
        csTop,
        csMiddle,
        csCenter = csMiddle,
        csBottom
    }
}

namespace sharpPDF.Fonts
{
    public class pdfAbstractFont
    {
        private static readonly Dictionary<predefinedFont, pdfAbstractFont> Fonts = new Dictionary<predefinedFont, pdfAbstractFont>();

        private pdfAbstractFont(BaseFont font)
        {
            Font = font;
        }

        internal BaseFont Font { get; }

        internal static pdfAbstractFont Of(predefinedFont font)
        {
            lock (Fonts)
            {
                if (!Fonts.TryGetValue(font, out pdfAbstractFont reference))
                {
                    string name = font.ToString().Substring(2);
                    name = name.Replace("HelveticaBoldOblique", BaseFont.HELVETICA_BOLDOBLIQUE).Replace("HelveticaBold", BaseFont.HELVETICA_BOLD)
                               .Replace("HelveticaOblique", BaseFont.HELVETICA_OBLIQUE).Replace("CourierBold", BaseFont.COURIER_BOLD)
                               .Replace("CourierOblique", BaseFont.COURIER_OBLIQUE).Replace("TimesBold", BaseFont.TIMES_BOLD)
                               .Replace("Times", BaseFont.TIMES_ROMAN);
                    Fonts[font] = reference = new pdfAbstractFont(BaseFont.CreateFont(name, BaseFont.CP1252, false));
                }
                return reference;
            }
        }

        /// <summary>The width of a text in this font at the given size.</summary>
        public int getWordWidth(string text, int fontSize)
        {
            return (int)Math.Ceiling(Font.GetWidthPoint(text ?? string.Empty, fontSize));
        }
    }
}

namespace sharpPDF.Elements
{
    public abstract class pdfElement
    {
        public int coordX { get; set; }

        public int coordY { get; set; }

        internal abstract void Draw(PdfContentByte content);
    }

    /// <summary>A line of text; coordY is its baseline.</summary>
    public class textElement : pdfElement
    {
        private readonly string _text;
        private readonly int _fontSize;
        private readonly pdfAbstractFont _font;

        public textElement(string text, int fontSize, pdfAbstractFont font, int x, int y)
        {
            _text = text ?? string.Empty;
            _fontSize = fontSize;
            _font = font;
            coordX = x;
            coordY = y;
        }

        public int width => _font.getWordWidth(_text, _fontSize);

        public int height => _fontSize;

        internal override void Draw(PdfContentByte content)
        {
            content.BeginText();
            content.SetFontAndSize(_font.Font, _fontSize);
            content.ShowTextAligned(PdfContentByte.ALIGN_LEFT, _text, coordX, coordY, 0);
            content.EndText();
        }
    }
}

namespace sharpPDF.Tables
{
    public class pdfTableStyle
    {
        public pdfTableStyle(pdfAbstractFont font, int fontSize, pdfColor fontColor, pdfColor bgColor)
        {
            this.font = font;
            this.fontSize = fontSize;
            this.fontColor = fontColor;
            this.bgColor = bgColor;
        }

        public pdfAbstractFont font { get; }
        public int fontSize { get; }
        public pdfColor fontColor { get; }
        public pdfColor bgColor { get; }
    }

    public class pdfTableHeader
    {
        internal List<int> Widths { get; } = new List<int>();

        public int columnsCount => Widths.Count;

        public void addColumn(int columnWidth)
        {
            Widths.Add(columnWidth);
        }
    }

    public class pdfTableCell
    {
        internal string Text { get; private set; } = string.Empty;
        internal float FontSize { get; private set; }
        internal predefinedAlignment Alignment { get; private set; }

        public predefinedAlignment columnAlign
        {
            get { return Alignment; }
            set { Alignment = value; }
        }

        public void addText(string text)
        {
            Text = text ?? string.Empty;
        }

        public void addParagraph(string text, float fontSize, predefinedAlignment alignment)
        {
            Text = text ?? string.Empty;
            FontSize = fontSize;
            Alignment = alignment;
        }
    }

    public class pdfTableRow
    {
        private readonly pdfTableCell[] _cells;
        private readonly pdfTable _table;

        internal pdfTableRow(pdfTable table, int columns)
        {
            _table = table;
            _cells = Enumerable.Range(0, columns).Select(i => new pdfTableCell()).ToArray();
        }

        public pdfTableCell this[int index] => _cells[index];

        public pdfTableStyle rowStyle { get; set; }

        public predefinedVerticalAlignment rowVerticalAlign { get; set; }

        internal IReadOnlyList<pdfTableCell> Cells => _cells;

        internal float FontSize(pdfTableCell cell) => cell.FontSize > 0 ? cell.FontSize : rowStyle?.fontSize ?? 9;

        private int _rowHeight;

        /// <summary>The height of the row: as set, or its largest font and the cell padding.</summary>
        public int rowHeight
        {
            get { return _rowHeight > 0 ? _rowHeight : (int)Math.Ceiling(_cells.Select(FontSize).DefaultIfEmpty(9).Max() * 1.2f) + 2 * _table.cellpadding; }
            set { _rowHeight = value; }
        }
    }

    /// <summary>A table whose top left corner is (coordX, coordY), rows going down.</summary>
    public class pdfTable
    {
        private readonly List<pdfTableRow> _rows = new List<pdfTableRow>();

        public pdfTable(pdfDocument document)
        {
        }

        public pdfTable(pdfDocument document, int borderSize, pdfColor borderColor)
        {
            this.borderSize = borderSize;
            this.borderColor = borderColor;
        }

        public pdfTableHeader tableHeader { get; } = new pdfTableHeader();

        public int borderSize { get; set; }

        public pdfColor borderColor { get; set; } = pdfColor.Black;

        public int cellpadding { get; set; } = 2;

        public int coordX { get; set; }

        public int coordY { get; set; }

        public pdfTableRow createRow()
        {
            return new pdfTableRow(this, tableHeader.Widths.Count);
        }

        public void addRow(pdfTableRow row)
        {
            _rows.Add(row);
        }

        internal void Draw(PdfContentByte content)
        {
            BaseFont regular = pdfAbstractFont.Of(predefinedFont.csHelvetica).Font;
            float top = coordY;
            foreach (pdfTableRow row in _rows)
            {
                float x = coordX;
                int height = row.rowHeight;
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    int width = tableHeader.Widths[c];
                    if (row.rowStyle?.bgColor != null)
                    {
                        content.SetRgbColorFill(row.rowStyle.bgColor.R, row.rowStyle.bgColor.G, row.rowStyle.bgColor.B);
                        content.Rectangle(x, top - height, width, height);
                        content.Fill();
                    }
                    if (borderSize > 0)
                    {
                        content.SetLineWidth(borderSize);
                        content.SetRgbColorStroke(borderColor.R, borderColor.G, borderColor.B);
                        content.Rectangle(x, top - height, width, height);
                        content.Stroke();
                    }
                    pdfTableCell cell = row.Cells[c];
                    pdfColor color = row.rowStyle?.fontColor ?? pdfColor.Black;
                    float size = row.FontSize(cell);
                    int align = cell.Alignment == predefinedAlignment.csRight ? PdfContentByte.ALIGN_RIGHT : cell.Alignment == predefinedAlignment.csCenter ? PdfContentByte.ALIGN_CENTER : PdfContentByte.ALIGN_LEFT;
                    float anchor = align == PdfContentByte.ALIGN_RIGHT ? x + width - cellpadding : align == PdfContentByte.ALIGN_CENTER ? x + width / 2f : x + cellpadding;
                    content.BeginText();
                    content.SetFontAndSize(row.rowStyle?.font.Font ?? regular, size);
                    content.SetRgbColorFill(color.R, color.G, color.B);
                    float baseline = row.rowVerticalAlign == predefinedVerticalAlignment.csTop ? top - cellpadding - size
                        : row.rowVerticalAlign == predefinedVerticalAlignment.csBottom ? top - height + cellpadding + size * 0.2f : top - height / 2f - size * 0.35f;
                    content.ShowTextAligned(align, cell.Text, anchor, baseline, 0);
                    content.EndText();
                    x += width;
                }
                top -= height;
            }
        }
    }
}
