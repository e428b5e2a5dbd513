// Stand-in for GMap.NET.WindowsPresentation (not served): a map point, a marker with the offset of its
// element from its point and its stacking order, and the map control (no tiles are loaded or drawn).
using System.Windows;
using System.Windows.Controls;

namespace GMap.NET
{
    /// <summary>A point of the map in degrees.</summary>
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }

        public double Lng { get; set; }
    }
}

namespace GMap.NET.WindowsPresentation
{
    /// <summary>A marker of the map: its point, where its element is placed from the point
    /// (Offset) and its stacking order (ZIndex).</summary>
    public class GMapMarker
    {
        public GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public PointLatLng Position { get; set; }

        public Point Offset { get; set; }

        public int ZIndex { get; set; }
    }

    /// <summary>The map control.</summary>
    public class GMapControl : ContentControl
    {
    }
}
