// Stand-in for MonoReports (not served): lays a report out on pages and writes it with the served
// iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MonoReports.Model;
using MonoReports.Model.Controls;
using MonoReports.Model.Data;
using Section = MonoReports.Model.Controls.Section;

namespace MonoReports
{
    internal static class PdfExporter
    {
        /// <summary>
        /// The report header opens the first page, the page header tops and the page footer ends every page, the
        /// detail section is repeated for each row (a new page when it no longer fits), the report footer follows the
        /// last row.
        /// </summary>
        public static void Export(Report report, string path, IDictionary<string, object> parameters)
        {
            var document = new Document(new iTextSharp.text.Rectangle((float)report.Width, (float)report.Height), 0, 0, 0, 0);
            using (var stream = new FileStream(path, FileMode.Create))
            {
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                var page = new Page(report, writer.DirectContent, parameters);
                IList<object> rows = report.Rows();
                object first = rows.Count > 0 ? rows[0] : null;
                page.Draw(report.PageHeaderSection, first);
                page.Draw(report.ReportHeaderSection, first);
                foreach (object row in rows)
                {
                    if (!page.Fits(report.DetailSection))
                    {
                        page.Draw(report.PageFooterSection, row, report.Height - report.PageFooterSection.Height);
                        document.NewPage();
                        page.Y = 0;
                        page.Draw(report.PageHeaderSection, row);
                    }
                    page.Draw(report.DetailSection, row);
                }
                object last = rows.Count > 0 ? rows[rows.Count - 1] : null;
                if (!page.Fits(report.ReportFooterSection))
                {
                    page.Draw(report.PageFooterSection, last, report.Height - report.PageFooterSection.Height);
                    document.NewPage();
                    page.Y = 0;
                    page.Draw(report.PageHeaderSection, last);
                }
                page.Draw(report.ReportFooterSection, last);
                page.Draw(report.PageFooterSection, last, report.Height - report.PageFooterSection.Height);
                document.Close();
            }
        }

        private sealed class Page
        {
            private static readonly BaseFont Regular = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
            private static readonly BaseFont Bold = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, false);
            private readonly Report _report;
            private readonly PdfContentByte _content;
            private readonly IDictionary<string, object> _parameters;

            public Page(Report report, PdfContentByte content, IDictionary<string, object> parameters)
            {
                _report = report;
                _content = content;
                _parameters = parameters;
            }

            /// <summary>The distance from the top of the page to where the next section goes.</summary>
            public double Y { get; set; }

            public bool Fits(Section section)
            {
                return Y + section.Height <= _report.Height - _report.PageFooterSection.Height;
            }

            public void Draw(Section section, object row)
            {
                Draw(section, row, Y);
                Y += section.Height;
            }

            public void Draw(Section section, object row, double top)
            {
                foreach (Control control in section.Controls)
                {
                    float x = (float)control.Left;
                    float bottom = (float)(_report.Height - top - control.Top - control.Height);
                    if (control is TextBlock text)
                    {
                        string value = ValueOf(text, row);
                        if (string.IsNullOrEmpty(value))
                            continue;
                        int align = text.HorizontalAlignment == "Right" ? Element.ALIGN_RIGHT : text.HorizontalAlignment == "Center" ? Element.ALIGN_CENTER : Element.ALIGN_LEFT;
                        float anchor = align == Element.ALIGN_RIGHT ? x + (float)text.Width : align == Element.ALIGN_CENTER ? x + (float)text.Width / 2 : x;
                        float baseline = (float)(_report.Height - top - text.Top - text.FontSize);
                        _content.BeginText();
                        _content.SetFontAndSize(text.FontWeightBold ? Bold : Regular, (float)text.FontSize);
                        _content.SetRgbColorFill((int)(text.FontColor.R * 255), (int)(text.FontColor.G * 255), (int)(text.FontColor.B * 255));
                        foreach (string line in value.Replace("\r", "").Split('\n'))
                        {
                            _content.ShowTextAligned(align, line, anchor, baseline, 0);
                            baseline -= (float)text.FontSize * 1.2f;
                        }
                        _content.EndText();
                    }
                    else if (control is Model.Controls.Image image && image.ImageKey != null && _report.ResourceRepository.TryGetValue(image.ImageKey, out byte[] bytes))
                    {
                        iTextSharp.text.Image picture = iTextSharp.text.Image.GetInstance(bytes);
                        picture.ScaleToFit((float)image.Width, (float)image.Height);
                        picture.SetAbsolutePosition(x, bottom);
                        _content.AddImage(picture);
                    }
                }
            }

            /// <summary>Parameters and licence fields come from the parameters, data fields from the row.</summary>
            private string ValueOf(TextBlock text, object row)
            {
                if (string.IsNullOrEmpty(text.FieldName) || text.FieldKind == FieldKind.None || text.FieldKind == FieldKind.Expression)
                    return text.Text;
                object value = null;
                if (text.FieldKind == FieldKind.Data && row != null && _report.DataSource != null)
                    value = _report.DataSource.GetValue(row, text.FieldName);
                if (value == null)
                    _parameters.TryGetValue(text.FieldName, out value);
                if (value == null)
                    return text.FieldKind == FieldKind.Data && row == null ? null : text.Text;
                string format = text.FieldTextFormat;
                if (string.IsNullOrEmpty(format))
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
                return format.Contains("{") ? string.Format(CultureInfo.CurrentCulture, format, value)
                    : value is IFormattable formattable ? formattable.ToString(format, CultureInfo.CurrentCulture) : value.ToString();
            }
        }
    }
}
