/*
 * Holds a report widget's settings and round-trips them as JSON through Newtonsoft. Serialize
 * writes the public properties. Deserialize parses the string into a temporary instance and copies
 * its fields onto this one, so an existing object can be refreshed in place. The constant
 * IConfig.Id names the kind of config, and SecondaryId, built from the Guid Id, tells instances
 * apart.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ReportWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id
        {
            get
            {
                // Explicit interface member with a constant value. It is unrelated to the public
                // Guid Id, which code sees only through the class type.
                return "ReportWidgetConfig";
            }
        }

        public Guid Id { get => _id; set => _id = value; }
        public PermissionTypes PermissionType { get => _permissionType; set => _permissionType = value; }
        public int UserId { get => _userId; set => _userId = value; }
        public int RefreshRate { get => _refreshRate; set => _refreshRate = value; }
        public int RefreshDivider { get => _refreshDivider; set => _refreshDivider = value; }
        public int ReportType { get => _reportType; set => _reportType = value; }
        public string GridLayout { get => _gridLayout; set => _gridLayout = value; }

        private Guid _id = Guid.Empty;
        private int _userId;
        private PermissionTypes _permissionType;
        private int _reportType;
        private int _refreshRate;
        private int _refreshDivider;
        private string _description;
        private string _dynamicReportDataGuid;
        private string _gridLayout;

        public ReportWidgetConfig()
        {
            // Only RefreshDivider gets a non-zero default. The other numbers start at zero, Id at
            // Guid.Empty and the strings at null.
            _refreshDivider = 60;
        }

        public string SecondaryId => _id.ToString();

        public string Serialize()
        {
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        /// <summary>
        /// Returns false on null or unparseable input without changing this instance.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                // The parsed copy is built by the parameterless constructor. Fields that are
                // absent from the JSON therefore come back as defaults (RefreshDivider 60) and
                // overwrite this instance's values.
                var strings = JsonConvert.DeserializeObject<ReportWidgetConfig>(objectString);

                if (strings != null)
                {
                    // Each copied property has a plain backing field, so the order of the
                    // assignments does not matter.
                    Id = strings.Id;
                    UserId = strings.UserId;
                    PermissionType = strings.PermissionType;
                    ReportType = strings.ReportType;
                    RefreshRate = strings.RefreshRate;
                    RefreshDivider = strings.RefreshDivider;
                    DynamicReportDataGuid = strings.DynamicReportDataGuid;
                    GridLayout = strings.GridLayout;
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
        public string DynamicReportDataGuid { get => _dynamicReportDataGuid; set => _dynamicReportDataGuid = value; }
    }
}
