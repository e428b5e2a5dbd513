using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Holds the panel layout together with the reports and charts kept on screen, keyed by Type
    /// for static reports and by string for dynamic ones.
    /// </summary>
    public class EntityModelSettingsUpdate
    {
        #region Fields
        private int _panelsCount;
        /// <summary>
        /// All the lists and dictionaries start out empty, so a freshly created instance never
        /// returns null from its getters, although the setters will accept null.
        /// </summary>
        private List<String> _savedPanels = new List<string>();
        private String _layoutManagerString;
        private List<Type> _savedReports = new List<Type>();
        private List<Type> _savedChartReports = new List<Type>();
        private List<String> _savedDynamicReports = new List<String>();
        private List<String> _savedDynamicChartReports = new List<String>();
        /// <summary>
        /// The key is the report Type; a report that appears in SavedReports without an entry here
        /// has no stored creation mode.
        /// </summary>
        private Dictionary<Type, Utils.ReportCreationMode> _reportModes = new Dictionary<Type, RalnoRa.Utils.ReportCreationMode>();
        /// <summary>
        /// Same role as ReportModes, but keyed by the dynamic report's string identifier instead of
        /// a Type.
        /// </summary>
        private Dictionary<String, Utils.ReportCreationMode> _dynamicReportModes = new Dictionary<string, RalnoRa.Utils.ReportCreationMode>();

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the EntityModelSettingsUpdate class
        /// </summary>
        public EntityModelSettingsUpdate()
        {
            
        } 
        #endregion

        #region Properties
        /// <summary>
        /// PanelsCount is stored separately and is not derived from SavedPanels, so the two can
        /// disagree.
        /// </summary>
        public int PanelsCount
        {
            get { return _panelsCount; }
            set { _panelsCount = value; }
        }
        public List<string> SavedPanels
        {
            get { return _savedPanels; }
            set { _savedPanels = value; }
        }
        public String LayoutManagerString
        {
            get { return _layoutManagerString; }
            set { _layoutManagerString = value; }
        }
        /// <summary>
        /// Gets or sets a list with saved reports
        /// </summary>
        public List<Type> SavedReports
        {
            get { return _savedReports; }
            set { _savedReports = value; }
        }
        /// <summary>
        /// Gets or sets a list with saved chart reports
        /// </summary>
        public List<Type> SavedChartReports
        {
            get { return _savedChartReports; }
            set { _savedChartReports = value; }
        }
        /// <summary>
        /// Gets or sets a list of saved dynamic reports
        /// </summary>
        public List<String> SavedDynamicReports
        {
            get { return _savedDynamicReports; }
            set { _savedDynamicReports = value; }
        }
        /// <summary>
        /// Gets or sets a list of saved dynamic chart reports
        /// </summary>
        public List<String> SavedDynamicChartReports
        {
            get { return _savedDynamicChartReports; }
            set { _savedDynamicChartReports = value; }
        }
        /// <summary>
        /// Gets or sets a list of the reports creation modes
        /// </summary>
        public Dictionary<Type, Utils.ReportCreationMode> ReportModes
        {
            get { return _reportModes; }
            set { _reportModes = value; }
        }
        /// <summary>
        /// Dictionary with the custom reports creation modes
        /// </summary>
        public Dictionary<String, Utils.ReportCreationMode> DynamicReportModes
        {
            get { return _dynamicReportModes; }
            set { _dynamicReportModes = value; }
        } 
        #endregion
    }
}
