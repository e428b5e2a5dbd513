/*
 * Lets the user choose which report fields hold latitude and longitude, and which fields feed the
 * map qualifier and tooltip. The choices are stored on the report itself. The chosen field's
 * EntityType is set to the Latitude or Longitude type, and the qualifier and tooltip names go into
 * the report's MapQualifier. The constructor seeds the two coordinate choices from fields that are
 * already tagged, then binds the view to itself.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Map;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for MapConfigView.xaml
    /// </summary>
    public partial class MapConfigView : UserControl
    {
        /// <summary>
        /// The report whose fields and MapQualifier this view edits in place.
        /// </summary>
        private DynamicReportData _report;

        private string _latitudeField;
        private string _longitudeField;

        public MapConfigView(DynamicReportData report)
        {
            this._report = report;

            DynamicReportField reportLatitudeField = null;
            DynamicReportField reportLongitudeField = null;

            if (this._report != null && this._report.Fields != null)
            {            
                // Only the first field carrying each marker type is picked up. Any later fields
                // with the same tag keep it but are not shown as selected.
                reportLatitudeField = this._report.Fields.FirstOrDefault(x => x.EntityType == typeof(RalnoRa.Utils.Latitude));
                reportLongitudeField = this._report.Fields.FirstOrDefault(x => x.EntityType == typeof(RalnoRa.Utils.Longitude));                
            }

            // Assigning through the setter re-applies the tag to the field that already holds it.
            // The setter dereferences _report, which is non-null here because a field was found in
            // it.
            if (reportLatitudeField != null)
            {
                this.LatitudeField = reportLatitudeField.Name;
            }
            if (reportLongitudeField != null)
            {
                this.LongitudeField = reportLongitudeField.Name;
            }
            
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this instance from the start.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Walks from the clicked button to its ButtonInfo, then to the owning ComboBoxEdit, and
        /// clears that. Any other parent chain makes one of the casts yield null and the call
        /// throw.
        /// </summary>
        private void ClearComboBox(object sender, RoutedEventArgs e)
        {
            (((sender as Button).DataContext as DevExpress.Xpf.Editors.ButtonInfo).Parent as DevExpress.Xpf.Editors.ComboBoxEdit).Clear();
        }

        public DynamicReportData Report
        {
            get { return _report; }
        }

        public string LatitudeField
        {
            get { return _latitudeField; }
            // Moves the Latitude tag. With a name, the old field loses the tag only if it still
            // holds Latitude, and then the named field gains it, so switching Lat1 to Lat2 leaves
            // Lat1 null and Lat2 Latitude. A null or empty value clears the old field's
            // EntityType, whatever it held. The name is cached even when no field matches, and a
            // non-null report with Fields is required.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var oldField = _report.Fields.FirstOrDefault(x => x.Name == _latitudeField);
                    if (oldField != null && oldField.EntityType == typeof(RalnoRa.Utils.Latitude))
                    {
                        oldField.EntityType = null;
                    }
                    var crtField = _report.Fields.FirstOrDefault(x => x.Name == value);
                    if (crtField != null)
                    {
                        crtField.EntityType = typeof(RalnoRa.Utils.Latitude);
                    }
                }
                else
                {
                    var crtField = _report.Fields.FirstOrDefault(x => x.Name == _latitudeField);
                    if (crtField != null)
                    {
                        crtField.EntityType = null;
                    }
                }
                
                _latitudeField = value;
            }
        }

        public string LongitudeField
        {
            get { return _longitudeField; }
            // Follows the same rules as LatitudeField, using the Longitude type and the cached
            // longitude name.
            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var oldField = _report.Fields.FirstOrDefault(x => x.Name == _longitudeField);
                    if (oldField != null && oldField.EntityType == typeof(RalnoRa.Utils.Longitude))
                    {
                        oldField.EntityType = null;
                    }
                    var crtField = _report.Fields.FirstOrDefault(x => x.Name == value);
                    if (crtField != null)
                    {
                        crtField.EntityType = typeof(RalnoRa.Utils.Longitude);
                    }
                    
                }
                else
                {
                    var crtField = _report.Fields.FirstOrDefault(x => x.Name == _longitudeField);
                    if (crtField != null)
                    {
                        crtField.EntityType = null;
                    }
                }

                _longitudeField = value;
            }
        }

        /// <summary>
        /// These pass straight through to the report's MapQualifier and keep no copy here, so
        /// MapQualifier must be non-null whenever they are read or set.
        /// </summary>
        public string QualifierField
        {
            get { return _report.MapQualifier.QualifierField; }
            set { _report.MapQualifier.QualifierField = value; }
        }

        public string TooltipField
        {
            get { return _report.MapQualifier.ToolTipDataField; }
            set { _report.MapQualifier.ToolTipDataField = value; }
        }
    }
}
