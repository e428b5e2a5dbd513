/*
 * Holds the settings of a chart widget that takes parameters and round-trips them as JSON through
 * Newtonsoft. Serialize writes the public properties except Parameters. Deserialize parses the
 * string into a temporary instance and copies its values onto this one, so an existing object is
 * refreshed in place. The constant IConfig.Id names the kind of config, and SecondaryId, built
 * from the Guid Id, tells instances apart.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ChartWithParamWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id
        {
            get
            {
                // This explicit interface member returns a constant and is separate from the
                // public Guid Id below. Code that holds the object as IConfig sees this string;
                // code that holds the class sees the Guid.
                return "ChartWidgetWithParamConfig";
            }
        }

        /// <summary>
        /// The constructor does not create this dictionary, so it stays null until it is set.
        /// Deserialize assigns the parsed copy's dictionary to it by reference.
        /// </summary>
        public Dictionary<string, object> ParametersValues
        {
            get
            {
                return _parametersValues;
            }
            set
            {
                _parametersValues = value;
            }
        }

        public Guid Id { get => _id; set => _id = value; }
        public PermissionTypes PermissionType { get => _permissionType; set => _permissionType = value; }
        public int UserId { get => _userId; set => _userId = value; }
        public int RefreshRate { get => _refreshRate; set => _refreshRate = value; }
        public int RefreshDivider { get => _refreshDivider; set => _refreshDivider = value; }
        public bool ShowLegend { get => _showLegend; set => _showLegend = value; }
        public bool ShowValues { get => _showValues; set => _showValues = value; }
        public int ChartPalette { get => _chartPalette; set => _chartPalette = value; }
        public int ChartType { get => _chartType; set => _chartType = value; }

        private Guid _id = Guid.Empty;
        private int _userId;
        private PermissionTypes _permissionType;
        private int _refreshRate;
        private int _refreshDivider;
        private int _chartPalette;
        private int _chartType;
        private bool _showValues;
        private bool _showLegend;
        private string _description;
        private string _dynamicChartDataGuid;
        private object _parameters;
        private Dictionary<string, object> _parametersValues;

        public ChartWithParamWidgetConfig()
        {
            // Deserialize parses through this constructor too, so a JSON string that lacks
            // RefreshDivider, ShowLegend or ShowValues yields 60, false and true. Those values are
            // then copied over this instance's own.
            _refreshDivider = 60;
            _showLegend = false;
            _showValues = true;
        }
        /// <summary>
        /// Derived from Id on every read, so it changes whenever Deserialize copies a new Guid.
        /// </summary>
        public string SecondaryId => _id.ToString();

        /// <summary>
        /// JsonIgnore keeps this object out of the JSON in both directions. Deserialize does not
        /// copy it either, so after a round trip it keeps whatever value it had before.
        /// </summary>
        [JsonIgnore]
        public object Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        public string Serialize()
        {
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        /// <summary>
        /// Returns false when the text parses to null (for example the JSON literal null) or when
        /// parsing throws, which includes null input. All assignments come after a successful
        /// parse, so a failure leaves this instance unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                var strings = JsonConvert.DeserializeObject<ChartWithParamWidgetConfig>(objectString);
                
                if (strings != null)
                {
                    Id = strings.Id;
                    UserId = strings.UserId;
                    PermissionType = strings.PermissionType;
                    RefreshRate = strings.RefreshRate;
                    RefreshDivider = strings.RefreshDivider;
                    ShowLegend = strings.ShowLegend;
                    ShowValues = strings.ShowValues;
                    ChartPalette = strings.ChartPalette;
                    ChartType = strings.ChartType;
                    DynamicChartDataGuid = strings.DynamicChartDataGuid;
                    ParametersValues = strings.ParametersValues;
                    Description = strings.Description;
                    return true;
                }
                
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public string Description { get => _description; set => _description = value; }
        public string DynamicChartDataGuid { get => _dynamicChartDataGuid; set => _dynamicChartDataGuid = value; }
    }
}
