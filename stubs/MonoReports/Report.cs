// Stand-in for MonoReports (not served): a report template (.mrp, JSON: page size, sections with their heights and
// controls) that the POS fills from a data source and parameters and exports to PDF. The PDF is written by the served
// iTextSharp.LGPLv2.Core (PdfExporter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoReports.Model.Controls;
using MonoReports.Model.Data;
using Newtonsoft.Json.Linq;

namespace MonoReports.Model
{
    public struct Color
    {
        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        public double A { get; set; }
    }

    /// <summary>
    /// A report: the page (Width x Height, points), its sections (report header and footer once, page header and
    /// footer on every page, the detail once for each row of DataSource) and the images its controls show.
    /// </summary>
    public class Report
    {
        public double Width { get; set; } = 595;

        public double Height { get; set; } = 842;

        public Section ReportHeaderSection { get; set; } = new Section();

        public Section PageHeaderSection { get; set; } = new Section();

        public Section DetailSection { get; set; } = new Section();

        public Section PageFooterSection { get; set; } = new Section();

        public Section ReportFooterSection { get; set; } = new Section();

        public IDataSource DataSource { get; set; }

        /// <summary>The SQL the template names for its rows (the program runs it).</summary>
        public string DataSql { get; set; }

        public string DataScript { get; set; }

        /// <summary>Images by key (the Image controls name them).</summary>
        public Dictionary<string, byte[]> ResourceRepository { get; } = new Dictionary<string, byte[]>();

        /// <summary>Reads a template file.</summary>
        public void Load(string path)
        {
            JObject template = JObject.Parse(File.ReadAllText(path));
            Width = (double?)template["Width"] ?? Width;
            Height = (double?)template["Height"] ?? Height;
            DataSql = (string)template["DataSql"];
            DataScript = (string)template["DataScript"];
            ReportHeaderSection = Section.Read(template["ReportHeaderSection"]);
            PageHeaderSection = Section.Read(template["PageHeaderSection"]);
            DetailSection = Section.Read(template["DetailSection"]);
            PageFooterSection = Section.Read(template["PageFooterSection"]);
            ReportFooterSection = Section.Read(template["ReportFooterSection"]);
        }

        public IEnumerable<Control> GetAllReportControls()
        {
            return new[] { ReportHeaderSection, PageHeaderSection, DetailSection, PageFooterSection, ReportFooterSection }.SelectMany(s => s.Controls);
        }

        /// <summary>Writes the report to a PDF file: each text block shows its text, its parameter or the field of the row.</summary>
        public void ExportToPdf(string path, IDictionary<string, object> parameters)
        {
            PdfExporter.Export(this, path, parameters ?? new Dictionary<string, object>());
        }

        /// <summary>The rows of DataSource.</summary>
        internal IList<object> Rows()
        {
            return DataSource == null ? new List<object>() : DataSource.GetRows().ToList();
        }
    }
}

namespace MonoReports.Model
{
    /// <summary>The report's loading and export as static calls.</summary>
    public static class ReportExtensions
    {
        public static void Load(Report report, string path)
        {
            report.Load(path);
        }

        public static void ExportToPdf(Report report, string path, IDictionary<string, object> parameters)
        {
            report.ExportToPdf(path, parameters);
        }
    }
}

namespace MonoReports.Model.Data
{
    /// <summary>Where a text block takes its value from.</summary>
    public enum FieldKind
    {
        None,
        Data,
        Parameter,
        Expression,
        License
    }

    public interface IDataSource
    {
        IEnumerable<object> GetRows();

        /// <summary>The value of field (a property path such as "Item.Description") of a row.</summary>
        object GetValue(object row, string field);
    }

    /// <summary>The rows of a report as objects; fields are their properties (or the keys of dictionary rows).</summary>
    public class ObjectDataSource<T> : IDataSource
    {
        private readonly IEnumerable<T> _rows;
        private readonly Dictionary<string, Func<T, object>> _fields = new Dictionary<string, Func<T, object>>();

        public ObjectDataSource(IEnumerable<T> rows)
        {
            _rows = rows;
        }

        public IEnumerable<object> GetRows()
        {
            return _rows.Cast<object>();
        }

        /// <summary>A field named by the template whose value the getter gives for each row.</summary>
        public void AddField<TField>(string name, Func<T, TField> getter)
        {
            _fields[name] = row => getter(row);
        }

        public object GetValue(object row, string field)
        {
            if (_fields.TryGetValue(field, out Func<T, object> getter))
                return getter((T)row);
            object value = row;
            foreach (string part in field.Split('.'))
            {
                if (value == null)
                    return null;
                if (value is IDictionary<string, object> dictionary)
                {
                    value = dictionary.TryGetValue(part, out object item) ? item : null;
                    continue;
                }
                var property = value.GetType().GetProperty(part);
                if (property == null)
                    return null;
                value = property.GetValue(value, null);
            }
            return value;
        }
    }
}

namespace MonoReports.Model.Controls
{
    public abstract class Control
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        internal static Control Read(JToken token)
        {
            Control control = (string)token["Type"] == "Image" ? new Image { ImageKey = (string)token["ImageKey"] } : (Control)new TextBlock
            {
                Text = (string)token["Text"],
                FieldName = (string)token["FieldName"] ?? string.Empty,
                FieldTextFormat = (string)token["FieldTextFormat"],
                FieldKind = token["FieldKind"] == null ? FieldKind.None : (FieldKind)Enum.Parse(typeof(FieldKind), (string)token["FieldKind"]),
                FontSize = (double?)token["FontSize"] ?? 9,
                FontWeightBold = (bool?)token["Bold"] ?? false,
                HorizontalAlignment = (string)token["Align"] ?? "Left"
            };
            control.Left = (double?)token["Left"] ?? 0;
            control.Top = (double?)token["Top"] ?? 0;
            control.Width = (double?)token["Width"] ?? 100;
            control.Height = (double?)token["Height"] ?? 12;
            return control;
        }
    }

    public class Section : Control
    {
        public List<Control> Controls { get; set; } = new List<Control>();

        internal static Section Read(JToken token)
        {
            var section = new Section();
            if (token != null)
            {
                section.Height = (double?)token["Height"] ?? 0;
                section.Controls = token["Controls"]?.Select(Control.Read).ToList() ?? new List<Control>();
            }
            return section;
        }
    }

    public class TextBlock : Control
    {
        public string Text { get; set; }

        /// <summary>Empty on a block that shows its own text (the POS reads the name of every block).</summary>
        public string FieldName { get; set; }

        /// <summary>A .NET format of the value ("0.00"), or a composite one ("Total: {0:0.00}").</summary>
        public string FieldTextFormat { get; set; }

        public FieldKind FieldKind { get; set; }

        public double FontSize { get; set; } = 9;

        public bool FontWeightBold { get; set; }

        /// <summary>Left, Center or Right.</summary>
        public string HorizontalAlignment { get; set; } = "Left";

        public Color FontColor { get; set; } = new Color(0, 0, 0);
    }

    /// <summary>An image of the report's ResourceRepository.</summary>
    public class Image : Control
    {
        public string ImageKey { get; set; }
    }
}
