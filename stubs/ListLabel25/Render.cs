// Stand-in for combit List & Label 25's output (see ListLabel.cs): a print job written as a file. The page lists
// the job's variables and then each data table; the program's DrawPage handler paints on each page (its
// watermark), which is laid under the text. PDF through iTextSharp.LGPLv2.Core; HTML and RTF as plain documents.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using evrilix.ListLabel25.DataProviders;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfFont = iTextSharp.text.Font;

namespace evrilix.ListLabel25
{
    internal class RenderedReport
    {
        public string Title;
        public int Copies = 1;
        public List<KeyValuePair<string, string>> Variables = new List<KeyValuePair<string, string>>();
        public List<RenderedTable> Tables = new List<RenderedTable>();
        public int PageWidth;
        public int PageHeight;
        public ListLabel Owner;

        private const int WideTable = 6;

        public void Write(LlExportTarget target, string file)
        {
            switch (target)
            {
                case LlExportTarget.Html:
                    File.WriteAllText(file, ToHtml(), Encoding.UTF8);
                    break;
                case LlExportTarget.Rtf:
                    File.WriteAllText(file, ToRtf(), Encoding.ASCII);
                    break;
                default:
                    WritePdf(file);
                    break;
            }
        }

        private IEnumerable<KeyValuePair<string, string>> FilledVariables => Variables.Where(x => !string.IsNullOrEmpty(x.Value));

        private void WritePdf(string file)
        {
            float points = 72f / 25.4f / 1000f;
            var document = new Document(new iTextSharp.text.Rectangle(PageWidth * points, PageHeight * points), 36, 36, 36, 36);
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                writer.PageEvent = new PageEvents(Owner);
                document.AddTitle(Title ?? string.Empty);
                document.Open();
                var titleFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, BaseFont.CP1252, 12);
                var font = FontFactory.GetFont(FontFactory.HELVETICA, BaseFont.CP1252, 8);
                var bold = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, BaseFont.CP1252, 8);
                for (int copy = 0; copy < Copies; copy++)
                {
                    if (copy > 0) document.NewPage();
                    document.Add(new Paragraph(Title ?? string.Empty, titleFont) { SpacingAfter = 8 });
                    document.Add(KeyValueTable(FilledVariables, font));
                    foreach (RenderedTable table in Tables)
                    {
                        document.Add(new Paragraph(table.Name, bold) { SpacingBefore = 8, SpacingAfter = 4 });
                        if (table.Columns.Count <= WideTable)
                        {
                            var grid = new PdfPTable(Math.Max(1, table.Columns.Count)) { WidthPercentage = 100, HeaderRows = 1 };
                            table.Columns.ForEach(c => grid.AddCell(new Phrase(c, bold)));
                            table.Rows.ForEach(r => r.ForEach(v => grid.AddCell(new Phrase(v, font))));
                            if (table.Columns.Count > 0) document.Add(grid);
                        }
                        else
                        {
                            foreach (List<string> row in table.Rows)
                            {
                                var fields = table.Columns.Select((c, i) => new KeyValuePair<string, string>(c, row[i])).Where(x => !string.IsNullOrEmpty(x.Value));
                                document.Add(KeyValueTable(fields, font));
                            }
                        }
                    }
                }
                document.Close();
            }
        }

        private static PdfPTable KeyValueTable(IEnumerable<KeyValuePair<string, string>> values, PdfFont font)
        {
            var table = new PdfPTable(new float[] { 1, 2 }) { WidthPercentage = 100, SpacingAfter = 4 };
            foreach (var pair in values)
            {
                table.AddCell(new Phrase(pair.Key, font));
                table.AddCell(new Phrase(pair.Value, font));
            }
            if (table.Rows.Count == 0)
            {
                table.AddCell(new Phrase(string.Empty, font));
                table.AddCell(new Phrase(string.Empty, font));
            }
            return table;
        }

        private string ToHtml()
        {
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(Title) + "</title></head><body>");
            Func<IEnumerable<string>, string, string> row = (cells, tag) => "<tr>" + string.Concat(cells.Select(c => "<" + tag + ">" + WebUtility.HtmlEncode(c) + "</" + tag + ">")) + "</tr>";
            html.Append("<h1>").Append(WebUtility.HtmlEncode(Title)).Append("</h1><table>");
            foreach (var pair in FilledVariables) html.Append(row(new[] { pair.Key, pair.Value }, "td"));
            html.Append("</table>");
            foreach (RenderedTable table in Tables)
            {
                html.Append("<h2>").Append(WebUtility.HtmlEncode(table.Name)).Append("</h2><table>").Append(row(table.Columns, "th"));
                table.Rows.ForEach(r => html.Append(row(r, "td")));
                html.Append("</table>");
            }
            return html.Append("</body></html>").ToString();
        }

        private string ToRtf()
        {
            Func<string, string> escape = text => string.Concat((text ?? string.Empty).Select(c =>
                c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (int)c + "?" : c.ToString()));
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Helvetica;}}\fs16 ");
            rtf.Append(@"{\b ").Append(escape(Title)).Append(@"}\par ");
            foreach (var pair in FilledVariables) rtf.Append(escape(pair.Key + ": " + pair.Value)).Append(@"\par ");
            foreach (RenderedTable table in Tables)
            {
                rtf.Append(@"\par {\b ").Append(escape(table.Name)).Append(@"}\par ").Append(escape(string.Join("\t", table.Columns))).Append(@"\par ");
                table.Rows.ForEach(r => rtf.Append(escape(string.Join("\t", r))).Append(@"\par "));
            }
            return rtf.Append("}").ToString();
        }

        /// <summary>Lets the program paint on each page (1 unit = 1/1000 mm), laid under the page's text.</summary>
        private class PageEvents : PdfPageEventHelper
        {
            private readonly ListLabel _owner;

            public PageEvents(ListLabel owner)
            {
                _owner = owner;
            }

            public override void OnEndPage(PdfWriter writer, Document document)
            {
                int width = (int)Math.Ceiling(document.PageSize.Width), height = (int)Math.Ceiling(document.PageSize.Height);
                using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                {
                    bitmap.SetResolution(72, 72);
                    Graphics graphics = Graphics.FromImage(bitmap);
                    graphics.PageUnit = GraphicsUnit.Millimeter;
                    graphics.PageScale = 0.001f;
                    _owner.RaiseDrawPage(graphics);
                    try { graphics.Dispose(); } catch (ArgumentException) { }
                    if (!HasInk(bitmap))
                        return;
                    using (var png = new MemoryStream())
                    {
                        bitmap.Save(png, ImageFormat.Png);
                        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(png.ToArray());
                        image.ScaleAbsolute(document.PageSize.Width, document.PageSize.Height);
                        image.SetAbsolutePosition(0, 0);
                        writer.DirectContentUnder.AddImage(image);
                    }
                }
            }

            private static bool HasInk(Bitmap bitmap)
            {
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var bytes = new byte[data.Stride * data.Height];
                    Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                    for (int i = 3; i < bytes.Length; i += 4)
                        if (bytes[i] != 0) return true;
                    return false;
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }
    }
}
