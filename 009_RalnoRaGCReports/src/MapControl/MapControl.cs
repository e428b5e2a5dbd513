using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.GC.Reports.MapControl
{
    /// <summary>How the pins of a layer are coloured and told apart.</summary>
    public enum MapQualifierType
    {
        none,
        PIN,
        colorScale,
        colorGrid,
        Vectorized,
        geocodedPoint
    }

    /// <summary>
    /// What a map's pins show and how they are coloured (a screen that opens a map of its list: customers' addresses,
    /// load places, users): the field each pin is qualified by, its tooltip, the colour ranges and their legend.
    /// </summary>
    public interface IMapQualifier
    {
        string Header { get; }

        string Description { get; }

        string Format { get; }

        string QualifierField { get; }

        string ToolTipDataField { get; }

        string ToolTipContentTemplateKey { get; }

        bool UseLegendCaption { get; }

        double Width { get; }

        IEnumerable<double> Ranges { get; }

        IEnumerable<Color> Colors { get; }

        MapQualifierType Type { get; }

        Color GetColor(object qualifier);

        string GetLegendCaption(double legendValue);
    }

    /// <summary>A pin: where (latitude, longitude) and what it stands for.</summary>
    public class MapPushpinLocation : IMapPushpinLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public object Qualifier { get; set; }

        public object ToolTipData { get; set; }

        /// <summary>Takes a latitude as the entities keep it (text, a point or a comma for decimals).</summary>
        public void SetLatitude(string latitude)
        {
            Latitude = Parse(latitude);
        }

        public void SetLongitude(string longitude)
        {
            Longitude = Parse(longitude);
        }

        private static double Parse(string value)
        {
            return double.TryParse((value ?? string.Empty).Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
        }
    }

    /// <summary>A layer of a map.</summary>
    public abstract class LayerBase
    {
        public string Name { get; set; }

        /// <summary>The kind of layer (the map view adds a layer of its own for each kind).</summary>
        public Type LayerType => GetType();
    }

    /// <summary>The map's background (its tiles).</summary>
    public class ImageTilesLayer : LayerBase
    {
    }

    /// <summary>A layer of pins; DataRefreshed tells the view its pins changed.</summary>
    public class MapPushPinLayer : LayerBase
    {
        /// <summary>The resource dictionary of the pins' tooltip templates (022 Views/MapToolTipTemplates.xaml).</summary>
        public const string ToolTipTemplates = "/RalnoRa.GC;component/Views/MapToolTipTemplates.xaml";

        public event EventHandler DataRefreshed;

        public bool ToolTipEnabled { get; set; } = true;

        public IMapQualifier Qualifier { get; set; }

        public string ToolTipContentTemplateSource { get; set; } = ToolTipTemplates;

        public string ToolTipContentTemplateKey { get; set; }

        public IEnumerable<IMapPushpinLocation> DataSource { get; private set; } = new List<IMapPushpinLocation>();

        public void SetData(IEnumerable<IMapPushpinLocation> locations)
        {
            DataSource = locations?.ToList() ?? new List<IMapPushpinLocation>();
            DataRefreshed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A map: its layers, background first; RefreshDataRequest reloads its pins.</summary>
    public abstract class MapControlBase
    {
        public List<LayerBase> Layers { get; } = new List<LayerBase>();

        public EventHandler RefreshDataRequest { get; set; }
    }

    /// <summary>The pins a screen gives (the rows of its list that have a place), qualified as the screen says.</summary>
    public class EntityLocationGeneric : MapControlBase
    {
        public EntityLocationGeneric(List<IMapPushpinLocation> locations, IMapQualifier qualifier)
        {
            var pins = new MapPushPinLayer { Name = "Locations", Qualifier = qualifier, ToolTipContentTemplateKey = qualifier?.ToolTipContentTemplateKey };
            pins.SetData(locations);
            Layers.Add(new ImageTilesLayer { Name = "Tiles" });
            Layers.Add(pins);
        }
    }

    /// <summary>The customers' map (the ribbon's maps): a pin at each customer that has a latitude and a longitude.</summary>
    public class EntityLocation : MapControlBase
    {
        private readonly MapPushPinLayer _pins = new MapPushPinLayer { Name = "Customers", ToolTipContentTemplateKey = "Entity_ToolTipTemplate" };

        public EntityLocation()
        {
            Layers.Add(new ImageTilesLayer { Name = "Tiles" });
            Layers.Add(_pins);
            RefreshDataRequest = (sender, e) => Refresh();
            Refresh();
        }

        public void Refresh()
        {
            var pins = new List<IMapPushpinLocation>();
            var table = Db.CurrentDatabase?.GetDataTable("SELECT KeyId, Name, Latitude, Longitude FROM Entities WHERE EntityType = 0 AND Latitude IS NOT NULL AND Latitude <> '' " +
                                                          "AND Longitude IS NOT NULL AND Longitude <> '' ORDER BY KeyId;");
            if (table != null)
            {
                foreach (System.Data.DataRow row in table.Rows)
                {
                    var pin = new MapPushpinLocation { Qualifier = row["KeyId"].ToString() + " - " + row["Name"], ToolTipData = row["Name"].ToString() };
                    pin.SetLatitude(row["Latitude"].ToString());
                    pin.SetLongitude(row["Longitude"].ToString());
                    pins.Add(pin);
                }
            }
            _pins.SetData(pins);
        }
    }
}

namespace RalnoRa.Utils
{
    /// <summary>The colours of the maps' pins.</summary>
    public static class MapControls
    {
        private static readonly Color[] Palette = { Color.RoyalBlue, Color.ForestGreen, Color.Orange, Color.Firebrick, Color.MediumPurple, Color.Teal, Color.Goldenrod, Color.SlateGray };

        /// <summary>The palette of a kind of map (its qualifier type), a colour for each range, starting at the kind's own colour.</summary>
        public static List<Color> getColor(int type)
        {
            int first = Math.Abs(type) % Palette.Length;
            return Palette.Skip(first).Concat(Palette.Take(first)).ToList();
        }
    }
}
