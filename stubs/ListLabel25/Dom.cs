// Stand-in for combit List & Label 25's project object model (see ListLabel.cs). A project of this stand-in is an
// XML file:
//   <Project Copies="1" Device="printer" PaperWidth="210000" PaperHeight="297000">
//     <Object Type="Text" Name="ATCUD" Condition="True" FillingStyle="0">
//       <Paragraph Condition="True" Contents="SalesDocument.ATCUD" FontSize="8" /></Object>
//     <Object Type="Barcode" Name="QRCode" Condition="True" Formula="SalesDocument.QRCode" />
//     <Object Type="ReportContainer" Name="Table"><Table RelationId="SalesDocument2Details">
//       <Header><Line><Field Type="Text" Name="..." Condition="True" Contents="..." FontSize="8" FillingStyle="0" /></Line></Header>
//       <Data>...</Data><Footer>...</Footer></Table></Object>
//   </Project>
// Any other content is a project with one A4 region and no objects. Sizes are in 1/1000 mm.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace evrilix.ListLabel25.Dom
{
    internal class ProjectState
    {
        public LlProject Type = LlProject.List;
        public string Copies = "1";
        public string DeviceName = ListLabel.DefaultPrinterName;
        public string ForcePaperFormat = "False";
        public int PaperWidth = 210000;
        public int PaperHeight = 297000;
        public List<ObjectBase> Objects = new List<ObjectBase>();

        public int CopyCount => int.TryParse(Copies, out int copies) ? copies : 1;

        public static ProjectState Read(Stream stream, LlProject type)
        {
            var state = new ProjectState { Type = type };
            if (stream == null || !stream.CanRead)
                return state;
            try
            {
                if (stream.CanSeek) stream.Position = 0;
                XElement root = XElement.Load(new StreamReader(stream));
                if (root.Name.LocalName != "Project")
                    return state;
                state.Copies = (string)root.Attribute("Copies") ?? state.Copies;
                state.DeviceName = (string)root.Attribute("Device") ?? state.DeviceName;
                state.PaperWidth = (int?)root.Attribute("PaperWidth") ?? state.PaperWidth;
                state.PaperHeight = (int?)root.Attribute("PaperHeight") ?? state.PaperHeight;
                state.Objects = root.Elements("Object").Select(ObjectBase.Read).Where(x => x != null).ToList();
            }
            catch (System.Xml.XmlException)
            {
            }
            finally
            {
                if (stream.CanSeek) stream.Position = 0;
            }
            return state;
        }

        public XElement ToXml()
        {
            return new XElement("Project", new XAttribute("Copies", Copies), new XAttribute("Device", DeviceName),
                new XAttribute("PaperWidth", PaperWidth), new XAttribute("PaperHeight", PaperHeight), Objects.Select(x => x.ToXml()));
        }
    }

    public abstract class ProjectBase : IDisposable
    {
        private readonly ListLabel _owner;
        private Stream _stream;
        private ProjectState _state;

        protected ProjectBase(ListLabel owner)
        {
            _owner = owner;
            _state = new ProjectState();
            Regions = new List<Region> { new Region(_state) };
        }

        public List<Region> Regions { get; private set; }

        public IEnumerable<ObjectBase> Objects => _state.Objects;

        /// <summary>Reads the project the print job is running.</summary>
        public void GetFromParent()
        {
            Load(_owner.Project);
        }

        /// <summary>Hands the changes back to the print job.</summary>
        public void Close()
        {
            _owner.Project = _state;
        }

        public void Open(Stream stream)
        {
            _stream = stream;
            Load(ProjectState.Read(stream, _state.Type));
        }

        public void Save()
        {
            if (_stream == null || !_stream.CanWrite || !_stream.CanSeek)
                return;
            _stream.SetLength(0);
            _state.ToXml().Save(_stream);
            _stream.Position = 0;
        }

        public void Dispose()
        {
        }

        private void Load(ProjectState state)
        {
            _state = state;
            Regions = new List<Region> { new Region(state) };
        }
    }

    public class ProjectList : ProjectBase
    {
        public ProjectList(ListLabel owner) : base(owner) { }
    }

    public class ProjectLabel : ProjectBase
    {
        public ProjectLabel(ListLabel owner) : base(owner) { }
    }

    public class ProjectCard : ProjectBase
    {
        public ProjectCard(ListLabel owner) : base(owner) { }
    }

    public class Region
    {
        private readonly ProjectState _state;

        internal Region(ProjectState state)
        {
            _state = state;
            Device = new Device(state);
            Paper = new Paper(state);
        }

        public string Copies
        {
            get { return _state.Copies; }
            set { _state.Copies = value; }
        }

        public string ForcePaperFormat
        {
            get { return _state.ForcePaperFormat; }
            set { _state.ForcePaperFormat = value; }
        }

        public Device Device { get; }
        public Paper Paper { get; }
    }

    public class Device
    {
        private readonly ProjectState _state;

        internal Device(ProjectState state)
        {
            _state = state;
        }

        /// <summary>A formula: a printer name in quotes.</summary>
        public string Name
        {
            get { return "\"" + _state.DeviceName + "\""; }
            set { _state.DeviceName = string.IsNullOrWhiteSpace(value) ? ListLabel.DefaultPrinterName : value.Trim().Trim('"'); }
        }
    }

    public class Paper
    {
        internal Paper(ProjectState state)
        {
            Extent = new Extent(state);
        }

        public Extent Extent { get; }
    }

    public class Extent
    {
        private readonly ProjectState _state;

        internal Extent(ProjectState state)
        {
            _state = state;
        }

        public Size Get()
        {
            return new Size(_state.PaperWidth, _state.PaperHeight);
        }
    }

    public abstract class DomItem
    {
        public string Name { get; set; } = string.Empty;
        public string Condition { get; set; } = "True";

        protected static string Attr(XElement element, string name, string fallback = "")
        {
            return (string)element.Attribute(name) ?? fallback;
        }

        internal abstract XElement ToXml();
    }

    public class Filling
    {
        public string Style { get; set; } = "0";
    }

    public class FontFormat
    {
        public string Size { get; set; } = "Null()";
    }

    public class Paragraph
    {
        public string Condition { get; set; } = "True";
        public string Contents { get; set; } = string.Empty;
        public FontFormat Font { get; } = new FontFormat();
    }

    public class BarcodeSource
    {
        public string Formula { get; set; } = string.Empty;
    }

    public abstract class ObjectBase : DomItem
    {
        internal static ObjectBase Read(XElement element)
        {
            ObjectBase item;
            switch (Attr(element, "Type"))
            {
                case "Text":
                    var text = new ObjectText();
                    text.Filling.Style = Attr(element, "FillingStyle", "0");
                    text.Paragraphs.AddRange(element.Elements("Paragraph").Select(p =>
                    {
                        var paragraph = new Paragraph { Condition = Attr(p, "Condition", "True"), Contents = Attr(p, "Contents") };
                        paragraph.Font.Size = Attr(p, "FontSize", "Null()");
                        return paragraph;
                    }));
                    item = text;
                    break;
                case "Barcode":
                    var barcode = new ObjectBarcode();
                    barcode.Source.Formula = Attr(element, "Formula");
                    item = barcode;
                    break;
                case "ReportContainer":
                    var container = new ObjectReportContainer();
                    container.SubItems.AddRange(element.Elements("Table").Select(SubItemTable.Read));
                    item = container;
                    break;
                default:
                    return null;
            }
            item.Name = Attr(element, "Name");
            item.Condition = Attr(element, "Condition", "True");
            return item;
        }
    }

    public class ObjectText : ObjectBase
    {
        public Filling Filling { get; } = new Filling();
        public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();

        internal override XElement ToXml()
        {
            return new XElement("Object", new XAttribute("Type", "Text"), new XAttribute("Name", Name), new XAttribute("Condition", Condition),
                new XAttribute("FillingStyle", Filling.Style), Paragraphs.Select(p => new XElement("Paragraph",
                    new XAttribute("Condition", p.Condition), new XAttribute("Contents", p.Contents), new XAttribute("FontSize", p.Font.Size))));
        }
    }

    public class ObjectBarcode : ObjectBase
    {
        public BarcodeSource Source { get; } = new BarcodeSource();

        internal override XElement ToXml()
        {
            return new XElement("Object", new XAttribute("Type", "Barcode"), new XAttribute("Name", Name), new XAttribute("Condition", Condition),
                new XAttribute("Formula", Source.Formula));
        }
    }

    public class ObjectReportContainer : ObjectBase
    {
        public List<SubItemBase> SubItems { get; } = new List<SubItemBase>();

        internal override XElement ToXml()
        {
            return new XElement("Object", new XAttribute("Type", "ReportContainer"), new XAttribute("Name", Name), new XAttribute("Condition", Condition),
                SubItems.Select(x => x.ToXml()));
        }
    }

    public abstract class SubItemBase : DomItem
    {
    }

    public class SubItemTable : SubItemBase
    {
        public string RelationId { get; set; } = string.Empty;
        public TableLines Lines { get; } = new TableLines();

        internal static SubItemTable Read(XElement element)
        {
            var table = new SubItemTable { Name = Attr(element, "Name"), RelationId = Attr(element, "RelationId") };
            table.Lines.Header.AddRange(ReadLines(element, "Header").Select(f => new TableLineHeader(f)));
            table.Lines.Data.AddRange(ReadLines(element, "Data").Select(f => new TableLineData(f)));
            table.Lines.Footer.AddRange(ReadLines(element, "Footer").Select(f => new TableLineFooter(f)));
            return table;
        }

        private static IEnumerable<List<TableFieldBase>> ReadLines(XElement table, string section)
        {
            return table.Elements(section).Elements("Line").Select(line => line.Elements("Field").Select(TableFieldBase.Read).Where(x => x != null).ToList());
        }

        internal override XElement ToXml()
        {
            Func<string, IEnumerable<TableLineBase>, XElement> section = (name, lines) =>
                new XElement(name, lines.Select(l => new XElement("Line", l.Fields.Select(f => f.ToXml()))));
            return new XElement("Table", new XAttribute("Name", Name), new XAttribute("RelationId", RelationId),
                section("Header", Lines.Header), section("Data", Lines.Data), section("Footer", Lines.Footer));
        }
    }

    public class TableLines
    {
        public List<TableLineHeader> Header { get; } = new List<TableLineHeader>();
        public List<TableLineData> Data { get; } = new List<TableLineData>();
        public List<TableLineFooter> Footer { get; } = new List<TableLineFooter>();
    }

    public abstract class TableLineBase
    {
        protected TableLineBase(List<TableFieldBase> fields)
        {
            Fields = fields;
        }

        public List<TableFieldBase> Fields { get; }
    }

    public class TableLineHeader : TableLineBase
    {
        public TableLineHeader(List<TableFieldBase> fields) : base(fields) { }
    }

    public class TableLineData : TableLineBase
    {
        public TableLineData(List<TableFieldBase> fields) : base(fields) { }
    }

    public class TableLineFooter : TableLineBase
    {
        public TableLineFooter(List<TableFieldBase> fields) : base(fields) { }
    }

    public abstract class TableFieldBase : DomItem
    {
        public string Contents { get; set; } = string.Empty;

        internal static TableFieldBase Read(XElement element)
        {
            TableFieldBase field;
            switch (Attr(element, "Type"))
            {
                case "Text":
                    var text = new TableFieldText();
                    text.Filling.Style = Attr(element, "FillingStyle", "0");
                    text.Font.Size = Attr(element, "FontSize", "Null()");
                    field = text;
                    break;
                case "Barcode":
                    field = new TableFieldBarcode();
                    break;
                default:
                    return null;
            }
            field.Name = Attr(element, "Name");
            field.Condition = Attr(element, "Condition", "True");
            field.Contents = Attr(element, "Contents");
            return field;
        }

        internal override XElement ToXml()
        {
            var element = new XElement("Field", new XAttribute("Type", this is TableFieldText ? "Text" : "Barcode"), new XAttribute("Name", Name),
                new XAttribute("Condition", Condition), new XAttribute("Contents", Contents));
            if (this is TableFieldText text)
            {
                element.Add(new XAttribute("FillingStyle", text.Filling.Style), new XAttribute("FontSize", text.Font.Size));
            }
            return element;
        }
    }

    public class TableFieldText : TableFieldBase
    {
        public Filling Filling { get; } = new Filling();
        public FontFormat Font { get; } = new FontFormat();
    }

    public class TableFieldBarcode : TableFieldBase
    {
    }
}
