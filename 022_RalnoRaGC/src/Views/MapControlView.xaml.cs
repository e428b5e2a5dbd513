/*
 * Renders the view model's map layers on a DevExpress map control and keeps the pushpin layers in
 * step with their data. On first load, each layer description becomes a map layer. Image tile
 * layers get a Bing hybrid provider, and pushpin layers get a vector layer with an optional
 * choropleth colorizer, legends and a tooltip template. FillLayerData turns each record into a
 * pushpin, then centres and zooms the map to the spread of the points, and it runs again whenever
 * a pushpin layer raises DataRefreshed. Close detaches those handlers, notifies the view model and
 * raises ViewClosed.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Map;
using DevExpress.XtraPrinting;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.MapControl;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using wf = System.Windows.Forms;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for MapControlView.xaml
    /// </summary>
    public partial class MapControlView : UserControl, IView<MapControlViewModel>
    {
        /// <summary>
        /// This is also the DataContext, so the XAML bindings and the IView members all resolve
        /// against this one view model.
        /// </summary>
        private MapControlViewModel _viewModel;

        public MapControlView(MapControlViewModel ViewModel)
        {
            InitializeComponent();

            _viewModel = ViewModel;
            this.DataContext = _viewModel;
            this.Loaded += View_Loaded;

            // Distance thresholds in kilometres, largest first, mapped to base zoom levels.
            // FillLayerData uses the first threshold that the point spread exceeds.
            _distanceZoomLevels = new Dictionary<double, int>();
            _distanceZoomLevels.Add(5000, 1);
            _distanceZoomLevels.Add(2500, 2);
            _distanceZoomLevels.Add(1000, 3);
            _distanceZoomLevels.Add(500, 4);
            _distanceZoomLevels.Add(250, 5);
            _distanceZoomLevels.Add(200, 6);
            _distanceZoomLevels.Add(100, 7);
            _distanceZoomLevels.Add(50, 8);
            _distanceZoomLevels.Add(25, 9);
            _distanceZoomLevels.Add(10, 10);
            _distanceZoomLevels.Add(5, 11);
            _distanceZoomLevels.Add(2.5, 12);
            _distanceZoomLevels.Add(1, 13);
            _distanceZoomLevels.Add(0.5, 14);
            _distanceZoomLevels.Add(0.25, 15);
            _distanceZoomLevels.Add(0.2, 16);
            _distanceZoomLevels.Add(0.1, 17);
            _distanceZoomLevels.Add(0.05, 18);
            _distanceZoomLevels.Add(0.025, 19);
            _distanceZoomLevels.Add(0.01, 20);
        }

        ~MapControlView()
        {
        }

        #region Events
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching at once means the layer building below runs a single time, even if the
            // control is unloaded and loaded again.
            this.Loaded -= View_Loaded;

            // The view model is told first, and only then are its MapControlBase.Layers read to
            // build the map layers.
            _viewModel.OnViewLoaded();

            this.uiMapControl.ScalePanelOptions = new ScalePanelOptions { ShowMilesScale = false };

            foreach (Reports.MapControl.LayerBase lb in _viewModel.MapControlBase.Layers)
            {
                // Only the two layer types checked here become map layers; any other LayerType is
                // skipped.
                if (lb.LayerType == typeof(Reports.MapControl.ImageTilesLayer))
                {
                    BingMapDataProvider bingDataProvider = new BingMapDataProvider();
                    bingDataProvider.Kind = BingMapKind.Hybrid;
                    bingDataProvider.BingKey = "YOUR_BING_MAPS_KEY";
                    this.uiMapControl.Layers.Add(new DevExpress.Xpf.Map.ImageTilesLayer() { DataProvider = bingDataProvider });
                }
                else if (lb.LayerType == typeof(MapPushPinLayer))
                {
                    // The vector layer takes the source layer's Name, which
                    // PushpinLayer_DataRefreshed later uses to find it again.
                    MapPushPinLayer pushpinLayer = (MapPushPinLayer)lb;
                    VectorLayer dxMapLayer = new VectorLayer()
                    {
                        Name = pushpinLayer.Name
                        ,
                        ToolTipEnabled = pushpinLayer.ToolTipEnabled
                    };

                    if (pushpinLayer.Qualifier != null)
                    {
                        var choroplethColorizer = new ChoroplethColorizer();

                        // Range stops and colors are copied only when present. With no range
                        // stops, the colorizer is never assigned to the layer and no legends are
                        // made.
                        if(pushpinLayer.Qualifier.Ranges != null && pushpinLayer.Qualifier.Ranges.Count() > 0)
                            choroplethColorizer.RangeStops = new DoubleCollection(pushpinLayer.Qualifier.Ranges);

                        if(pushpinLayer.Qualifier.Colors != null && pushpinLayer.Qualifier.Colors.Count() > 0)
                        {
                            foreach(var crtColor in pushpinLayer.Qualifier.Colors)
                            {
                                choroplethColorizer.Colors.Add(Color.FromArgb(crtColor.A, crtColor.R, crtColor.G, crtColor.B));
                            }
                        }
                        

                        if (choroplethColorizer.RangeStops != null && choroplethColorizer.RangeStops.Count > 0)
                        {
                            ColorScaleLegend legend = new ColorScaleLegend();
                            // For colorScale, only the width and format are set; colorGrid also
                            // fills in the header and description.
                            if (pushpinLayer.Qualifier.Type == MapQualifierType.colorScale)
                            {
                                legend.Width = pushpinLayer.Qualifier.Width;
                                legend.RangeStopsFormat = pushpinLayer.Qualifier.Format;
                            } 
                            else if(pushpinLayer.Qualifier.Type == MapQualifierType.colorGrid)
                            {
                                legend.Header = pushpinLayer.Qualifier.Header;
                                legend.Description = pushpinLayer.Qualifier.Description;
                                legend.Width = pushpinLayer.Qualifier.Width;
                                legend.RangeStopsFormat = pushpinLayer.Qualifier.Format;

                            }

                            //Create color legend
                            ColorListLegend listLegend = new ColorListLegend();
                            // There is one list entry per range stop, coloured by the colour at
                            // the same position, so Colors needs at least as many entries as
                            // RangeStops.
                            for (int i = 0; i < choroplethColorizer.RangeStops.Count; i++)
                            {
                                double crtValue = choroplethColorizer.RangeStops[i];
                                if (pushpinLayer.Qualifier.UseLegendCaption)
                                {
                                    listLegend.CustomItems.Add(new ColorLegendItem() { Color = choroplethColorizer.Colors[i], Value = crtValue, Text = pushpinLayer.Qualifier.GetLegendCaption(crtValue) });
                                }
                                else
                                {
                                    listLegend.CustomItems.Add(new ColorLegendItem() { Color = choroplethColorizer.Colors[i], Value = crtValue });
                                }
                            }

                            dxMapLayer.Colorizer = choroplethColorizer;
                            // The colorizer is applied for any qualifier type, but the two legends
                            // are added only when the type isn't none.
                            if (pushpinLayer.Qualifier.Type != MapQualifierType.none)
                            {
                                this.uiMapControl.Legends.Add(legend);
                                this.uiMapControl.Legends.Add(listLegend);
                            }
                        }
                    }

                    ResourceDictionary res = new ResourceDictionary();
                    // The tooltip template is looked up in a resource dictionary loaded from the
                    // layer's source URI. When the key is empty or absent, tooltips are turned off
                    // for this layer even if ToolTipEnabled was set.
                    res.Source = new Uri(pushpinLayer.ToolTipContentTemplateSource, UriKind.RelativeOrAbsolute);

                    if (!string.IsNullOrEmpty(pushpinLayer.ToolTipContentTemplateKey) && res.Contains(pushpinLayer.ToolTipContentTemplateKey))
                    {
                        dxMapLayer.ToolTipContentTemplate = (System.Windows.DataTemplate)res[pushpinLayer.ToolTipContentTemplateKey];
                    }
                    else
                    {
                        dxMapLayer.ToolTipEnabled = false;
                    }

                    // A layer with no data yet is added empty, and the DataRefreshed handler fills
                    // it whenever that event is raised.
                    if (pushpinLayer.DataSource != null && pushpinLayer.DataSource.Count() > 0)
                    {
                        this.FillLayerData(pushpinLayer, dxMapLayer);
                    }

                    pushpinLayer.DataRefreshed += PushpinLayer_DataRefreshed;

                    this.uiMapControl.Layers.Add(dxMapLayer);
                }
            }
        }

        /// <summary>
        /// Finds the vector layer whose name matches the refreshed source, clears its data and
        /// rebuilds it while a waiting dialog is shown. The token returned by ShowWaitingDialog is
        /// cancelled once the fill completes. Nothing happens if no layer has that name.
        /// </summary>
        private void PushpinLayer_DataRefreshed(object sender, EventArgs e)
        {
            MapPushPinLayer pushpinLayer = (MapPushPinLayer)sender;
            VectorLayer dxMapLayer = (VectorLayer)this.uiMapControl.Layers.FirstOrDefault(x => x.Name == pushpinLayer.Name);

            if (dxMapLayer != null)
            {
                CancellationTokenSource wForm = WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(3), true);

                dxMapLayer.Data = null;

                this.FillLayerData(pushpinLayer, dxMapLayer);

                wForm.Cancel();
            }
        }

        /// <summary>
        /// Builds one pushpin per record, then centres and zooms the map to the spread of the
        /// points. The corners are GeoPoint(latitude, longitude), that is (GetY, GetX); the
        /// distances and MidPoint below treat GetX as latitude and GetY as longitude.
        /// </summary>
        private void FillLayerData(MapPushPinLayer pushpinLayer, VectorLayer dxVectorLayer)
        {
            if (pushpinLayer.Qualifier != null && pushpinLayer.Qualifier.Ranges != null)
            {
                int sp = pushpinLayer.Qualifier.Ranges.Count();
            }

            // A null or empty DataSource leaves both the layer's data and the map view untouched.
            if (pushpinLayer.DataSource != null && pushpinLayer.DataSource.Count() > 0)
            {
                DevExpress.Map.CoordPoint topLeft = new GeoPoint(pushpinLayer.DataSource.ElementAt(0).Latitude, pushpinLayer.DataSource.ElementAt(0).Longitude);
                DevExpress.Map.CoordPoint topRight = new GeoPoint(topLeft.GetY(), topLeft.GetX());    //Leave same values as topLeft in case the only record is the one used as topLeft.
                DevExpress.Map.CoordPoint botLeft = new GeoPoint(topLeft.GetY(), topLeft.GetX());     //Leave same values as topLeft in case the only record is the one used as topLeft.
                DevExpress.Map.CoordPoint botRight = new GeoPoint(topLeft.GetY(), topLeft.GetX());    //Leave same values as topLeft in case the only record is the one used as topLeft.

                MapItemStorage dxStorage = new MapItemStorage();

                foreach (RalnoRa.Entities.IMapPushpinLocation crtLocation in pushpinLayer.DataSource)
                {
                    MyMapPushpin crtPushpin = new MyMapPushpin()
                    {
                        Location = new GeoPoint((crtLocation as RalnoRa.Entities.IMapPushpinLocation).Latitude, (crtLocation as RalnoRa.Entities.IMapPushpinLocation).Longitude)
                        ,
                        Information = (crtLocation as RalnoRa.Entities.IMapPushpinLocation).Qualifier
                        ,
                        ToolTipData = (crtLocation as RalnoRa.Entities.IMapPushpinLocation).ToolTipData
                    };
                    // Each corner takes the extreme value on each of its axes independently.
                    topLeft = new GeoPoint(Math.Min(crtPushpin.Location.GetY(), topLeft.GetY()), Math.Max(crtPushpin.Location.GetX(), topLeft.GetX()));
                    // For points at (lat 10, lon 20) and (lat 30, lon 5), topLeft ends at
                    // GeoPoint(10, 20), topRight at (30, 20), botLeft at (10, 5) and botRight at
                    // (30, 5).
                    topRight = new GeoPoint(Math.Max(crtPushpin.Location.GetY(), topRight.GetY()), Math.Max(crtPushpin.Location.GetX(), topRight.GetX()));
                    botLeft = new GeoPoint(Math.Min(crtPushpin.Location.GetY(), botLeft.GetY()), Math.Min(crtPushpin.Location.GetX(), botLeft.GetX()));
                    botRight = new GeoPoint(Math.Max(crtPushpin.Location.GetY(), botRight.GetY()), Math.Min(crtPushpin.Location.GetX(), botRight.GetX()));

                    //https://docs.devexpress.com/WPF/29465/controls-and-libraries/maps/functionality-examples/populate-vector-layer-with-data
                    //https://docs.devexpress.com/WPF/DevExpress.Xpf.Map.MapColorizer.GetColor(System.Object,System.Boolean)
                    if (dxVectorLayer.Colorizer != null && crtLocation.Qualifier != null && pushpinLayer.Qualifier != null)
                    {
                        // The pin colour comes from the source layer's qualifier rather than the
                        // map colorizer. The colorizer only has to be set for the brush to be
                        // applied.
                        System.Drawing.Color crtColor = pushpinLayer.Qualifier.GetColor(crtLocation.Qualifier);
                        crtPushpin.Brush = new SolidColorBrush(Color.FromArgb(crtColor.A, crtColor.R, crtColor.G, crtColor.B));
                    }

                    // Account tooltip data supplies its KeyId and Name, which replace
                    // the qualifier text in Information.
                    if (crtPushpin.ToolTipData != null && crtPushpin.ToolTipData is RalnoRa.Entities.Account)
                    {
                        RalnoRa.Entities.Entity entPushpin = (RalnoRa.Entities.Entity)crtPushpin.ToolTipData;
                        crtPushpin.Information = (entPushpin as RalnoRa.Entities.Account).KeyId + " - " + (entPushpin as RalnoRa.Entities.Account).Name;
                    }


                    dxStorage.Items.Add(crtPushpin);
                }

                // The storage is assigned only after every pushpin has been added, and it replaces
                // whatever data the layer held.
                dxVectorLayer.Data = dxStorage;

                // The centre is the midpoint between the midpoint of the left edge and the
                // midpoint of the right edge.
                var leftMiddle = MidPoint(topLeft, botLeft);
                var rightMiddle = MidPoint(topRight, botRight);

                this.uiMapControl.CenterPoint = MidPoint(leftMiddle, rightMiddle);

                // Each GeoCoordinate is built from (GetX, GetY). The longest of the four edges,
                // converted from metres to kilometres, drives the zoom.
                GeoCoordinate topLeftCoordinate = new GeoCoordinate(topLeft.GetX(), topLeft.GetY());
                GeoCoordinate topRightCoordinate = new GeoCoordinate(topRight.GetX(), topRight.GetY());
                GeoCoordinate botLeftCoordinate = new GeoCoordinate(botLeft.GetX(), botLeft.GetY());
                GeoCoordinate botRightCoordinate = new GeoCoordinate(botRight.GetX(), botRight.GetY());

                double distanceTopAndRight = topLeftCoordinate.GetDistanceTo(topRightCoordinate);
                double distanceTopAndLeft = topLeftCoordinate.GetDistanceTo(botLeftCoordinate);
                double distanceBottomSides = botLeftCoordinate.GetDistanceTo(botRightCoordinate);
                double maxDistanceInKM = Math.Max(botRightCoordinate.GetDistanceTo(topRightCoordinate), Math.Max(distanceBottomSides, Math.Max(distanceTopAndLeft, distanceTopAndRight))) / 1000;  //In Kilometers

                // A spread of up to 100 km gets a fixed level of 10. Above that, the first
                // threshold the spread exceeds gives a base level, to which the ratio rounded up
                // is added. With the entries in the order added, 1200 km stops at 1000 (level 3)
                // for 3 + Ceiling(1.2) = 5, and 150 km stops at 100 (level 7) for 7 + Ceiling(1.5)
                // = 9.
                if (maxDistanceInKM > 100)
                {
                    foreach (KeyValuePair<double, int> crtzoomrange in _distanceZoomLevels)
                    {
                        if (maxDistanceInKM > crtzoomrange.Key)
                        {
                            double resultForNewZoom = maxDistanceInKM / crtzoomrange.Key;
                            this.uiMapControl.ZoomLevel = crtzoomrange.Value + Math.Ceiling(resultForNewZoom);
                            break;
                        }
                    }
                }
                else
                {
                    this.uiMapControl.ZoomLevel = 10;
                }
            }
        }

        /// <summary>
        /// Computes a spherical midpoint with atan2 formulas. Every angle term reads GetX, and GetY
        /// enters only as the base added to the longitude result. For two equal points, dLon and By
        /// are 0, so it returns Latitude = GetX and Longitude = GetY.
        /// </summary>
        private GeoPoint MidPoint(DevExpress.Map.CoordPoint posA, DevExpress.Map.CoordPoint posB)
        {
            GeoPoint posC = new GeoPoint();

            double dLon = DegreeToRadian(posB.GetX() - posA.GetX());

            //Declaration of variable Bx and By
            double Bx = Math.Cos(DegreeToRadian(posB.GetX())) * Math.Cos(dLon);
            double By = Math.Cos(DegreeToRadian(posB.GetX())) * Math.Sin(dLon);

            //Calculating the latitude midpoint
            posC.Latitude = RadianToDegree(Math.Atan2(Math.Sin(DegreeToRadian(posA.GetX())) + Math.Sin(DegreeToRadian(posB.GetX())), Math.Sqrt((Math.Cos(DegreeToRadian(posA.GetX())) + Bx) * (Math.Cos(DegreeToRadian(posA.GetX())) + Bx) + By * By)));

            //Calculating the longitude midpoint
            posC.Longitude = posA.GetY() + RadianToDegree(Math.Atan2(By, Math.Cos(DegreeToRadian(posA.GetX())) + Bx));


            return posC;
        }

        private double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        private double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        #endregion

        #region Print Compatibility
        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        #endregion

        #region IView<MapControlViewModel> Members
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Report; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public MapControlViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Marks the hosting DocumentPanel closed when the view sits in a ContentPresenter inside
        /// one. Any exception there is swallowed, so the view model is still told, the handlers are
        /// still detached and ViewClosed is still raised.
        /// </summary>
        public void Close()
        {
            try
            {
                if (this.Parent is ContentPresenter)
                {
                    DevExpress.Xpf.Docking.DocumentPanel docPanel = (this.Parent as ContentPresenter).Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (docPanel != null)
                    {
                        docPanel.Closed = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            _viewModel.OnViewClosed();

            // Detaching from every pushpin layer stops later refreshes from reaching this view,
            // and the layers no longer hold a reference to it through the event.
            foreach (Reports.MapControl.LayerBase crtLayer in _viewModel.MapControlBase.Layers)
            {
                if (crtLayer is MapPushPinLayer)
                {
                    (crtLayer as MapPushPinLayer).DataRefreshed -= PushpinLayer_DataRefreshed;
                }

            }

            // ViewClosed is raised with the view model's ViewId, and only when a handler is
            // attached.
            if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
        }

        public void Show()
        {

        }

        public void Show(object Entity)
        {

        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #endregion
        
        private void ShowConfigParam(object sender, RoutedEventArgs e)
        {
            
        }

        private Dictionary<double, int> _distanceZoomLevels;

        /// <summary>
        /// Asks the view model to reload with a null argument. The map itself changes only if a
        /// pushpin layer then raises DataRefreshed.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.RefreshData(null);
        }
    }

    /// <summary>
    /// A pushpin that also carries the record's tooltip object, which FillLayerData reads to
    /// replace the Information text for Account records.
    /// </summary>
    public class MyMapPushpin : MapPushpin {
        private object _toolTipData;

        public object ToolTipData
        {
            get { return _toolTipData; }
            set { _toolTipData = value; }
        }
    }

    
    /// <summary>
    /// A legend item that keeps its own Text in a plain field, with no change notification.
    /// </summary>
    public class MyColorLegendItems : ColorLegendItem {
        private string _text;

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
    }

}
