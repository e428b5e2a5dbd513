// DevExpress WPF stand-in: the map, navigation bar and PDF viewer controls (DevExpress.Xpf.Map, DevExpress.Xpf.NavBar,
// DevExpress.Xpf.PdfViewer), plain WPF controls with the members the back office's code and XAML use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Map
{
    /// <summary>A point of a map, as x (longitude) and y (latitude).</summary>
    public abstract class CoordPoint
    {
        public abstract double GetX();
        public abstract double GetY();
    }
}

namespace DevExpress.Xpf.Map
{
    public class MapControl : Control
    {
        public ObservableCollection<LayerBase> Layers { get; } = new ObservableCollection<LayerBase>();
        public ObservableCollection<MapLegendBase> Legends { get; } = new ObservableCollection<MapLegendBase>();
        public double ZoomLevel { get; set; }
        public DevExpress.Map.CoordPoint CenterPoint { get; set; }
        public ScalePanelOptions ScalePanelOptions { get; set; }
    }

    public class GeoPoint : DevExpress.Map.CoordPoint
    {
        public GeoPoint() { }
        public GeoPoint(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public override double GetX() => Longitude;
        public override double GetY() => Latitude;
    }

    public class ScalePanelOptions
    {
        public bool ShowMilesScale { get; set; }
    }

    public abstract class LayerBase : FrameworkElement
    {
    }

    public class ImageTilesLayer : LayerBase
    {
        public MapDataProviderBase DataProvider { get; set; }
    }

    public abstract class MapDataProviderBase
    {
    }

    public enum BingMapKind { Area, Road, Hybrid }

    public class BingMapDataProvider : MapDataProviderBase
    {
        public BingMapKind Kind { get; set; }
        public string BingKey { get; set; }
    }

    public class VectorLayer : LayerBase
    {
        public bool ToolTipEnabled { get; set; }
        public DataTemplate ToolTipContentTemplate { get; set; }
        public MapColorizer Colorizer { get; set; }
        public MapItemStorage Data { get; set; }
    }

    public abstract class MapColorizer
    {
    }

    public class ChoroplethColorizer : MapColorizer
    {
        public DoubleCollection RangeStops { get; set; }
        public ColorCollection Colors { get; } = new ColorCollection();
    }

    public class ColorCollection : List<Color>
    {
    }

    public class MapItemStorage
    {
        public ObservableCollection<MapItem> Items { get; } = new ObservableCollection<MapItem>();
    }

    public abstract class MapItem : FrameworkElement
    {
    }

    public class MapPushpin : MapItem
    {
        public DevExpress.Map.CoordPoint Location { get; set; }
        public object Information { get; set; }
        public Brush Brush { get; set; }
    }

    public abstract class MapLegendBase : Control
    {
    }

    public class ColorScaleLegend : MapLegendBase
    {
        public string RangeStopsFormat { get; set; }
        public object Header { get; set; }
        public object Description { get; set; }
    }

    public class ColorListLegend : MapLegendBase
    {
        public ObservableCollection<ColorLegendItem> CustomItems { get; } = new ObservableCollection<ColorLegendItem>();
    }

    public class ColorLegendItem
    {
        public Color Color { get; set; }
        public double Value { get; set; }
        public string Text { get; set; }
    }
}

namespace DevExpress.Xpf.NavBar
{
    public class NavBarControl : Control
    {
    }
}

namespace DevExpress.Xpf.PdfViewer
{
    public class PdfViewerControl : Control
    {
        public object DocumentSource { get; set; }
        public double ZoomFactor { get; set; } = 1;

        /// <summary>Text search needs the document laid out, which is not done here: nothing is found.</summary>
        public TextSearchResult FindText(TextSearchParameter parameter) => new TextSearchResult();
        public void Select(DevExpress.Pdf.PdfDocumentArea area) { }
    }

    public class TextSearchParameter
    {
        public string Text { get; set; }
        public bool WholeWord { get; set; }
        public bool CaseSensitive { get; set; }
    }

    public class TextSearchResult
    {
        public int PageNumber { get; set; }
        public IList<DevExpress.Pdf.PdfOrientedRectangle> Rectangles { get; set; }
    }
}

namespace DevExpress.Pdf
{
    public class PdfOrientedRectangle
    {
        public PdfRectangle BoundingRectangle { get; set; }
    }

    public class PdfRectangle
    {
        public PdfRectangle(double left, double bottom, double right, double top) { Left = left; Bottom = bottom; Right = right; Top = top; }
        public double Left { get; }
        public double Bottom { get; }
        public double Right { get; }
        public double Top { get; }
    }

    public class PdfDocumentArea
    {
        public PdfDocumentArea(int pageNumber, PdfRectangle area) { PageNumber = pageNumber; Area = area; }
        public int PageNumber { get; }
        public PdfRectangle Area { get; }
    }
}
