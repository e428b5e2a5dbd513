/*
 * Holds the settings of a report widget that takes parameters and round-trips them as JSON through
 * Newtonsoft. Deserialize parses the string into a temporary instance and copies selected values
 * onto this one. DynamicChartDataGuid and DynamicReportDataGuid read and write the same field, so
 * the JSON carries that value twice under two names. Parameters is marked JsonIgnore, so only
 * ParametersValues passes through the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ReportWithParamWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id
        {
            get
            {
                return "ReportWithParamWidgetConfig";
            }
        }

        public Guid Id { get => _id; set => _id = value; }
        public PermissionTypes PermissionType { get => _permissionType; set => _permissionType = value; }
        public int UserId { get => _userId; set => _userId = value; }
        public int RefreshRate { get => _refreshRate; set => _refreshRate = value; }
        public int RefreshDivider { get => _refreshDivider; set => _refreshDivider = value; }
        public int ReportType { get => _reportType; set => _reportType = value; }

        private Guid _id = Guid.Empty;
        private int _userId;
        private PermissionTypes _permissionType;
        private int _reportType;
        private int _refreshRate;
        private int _refreshDivider;
        private string _description;
        private string _dynamicReportDataGuid;
        private object _parameters;
        /// <summary>
        /// Derived from Id on every read, so it follows whatever Guid Deserialize copies.
        /// </summary>
        public string SecondaryId => _id.ToString();
        private Dictionary<string, object> _parametersValues;
        private string _gridLayout;

        public ReportWithParamWidgetConfig()
        {
            _refreshDivider = 60;
        }

        public string Description { get => _description; set => _description = value; }
        /// <summary>
        /// Shares _dynamicReportDataGuid with DynamicReportDataGuid, so setting either one changes
        /// what both return.
        /// </summary>
        public string DynamicChartDataGuid { get => _dynamicReportDataGuid; set => _dynamicReportDataGuid = value; }
        public Dictionary<string, object> ParametersValues { get => _parametersValues; set => _parametersValues = value; }
        /// <summary>
        /// JsonIgnore keeps this object out of the JSON both ways, and Deserialize does not copy
        /// it.
        /// </summary>
        [JsonIgnore]
        public object Parameters { get => _parameters; set => _parameters = value; }
        public string GridLayout { get => _gridLayout; set => _gridLayout = value; }
        public string DynamicReportDataGuid { get => _dynamicReportDataGuid; set => _dynamicReportDataGuid = value; }

        public string Serialize()
        {
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        public bool Deserialize(string objectString)
        {
            try
            {

                // The temporary instance comes from the parameterless constructor, so a
                // RefreshDivider missing from the JSON reads as 60.
                var strings = JsonConvert.DeserializeObject<ReportWithParamWidgetConfig>(objectString);

                if (strings != null)
                {
                    Id = strings.Id;
                    UserId = strings.UserId;
                    PermissionType = strings.PermissionType;
                    RefreshRate = strings.RefreshRate;
                    RefreshDivider = strings.RefreshDivider;
                    // Because the two GUID properties share one field, this assignment also sets
                    // DynamicReportDataGuid.
                    DynamicChartDataGuid = strings.DynamicChartDataGuid;
                    ParametersValues = strings.ParametersValues;
                    Description = strings.Description;
                    GridLayout = strings.GridLayout;
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // The parse is the only step that can throw, and it comes before any assignment,
                // so returning false here leaves the instance unchanged.
                return false;
            }
        }
    }
}
