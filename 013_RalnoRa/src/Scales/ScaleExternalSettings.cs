using System;

namespace RalnoRa.Scales
{
    /// <summary>
    /// The request sent to the scales helper process: which driver and scale, what to run and with
    /// which ini file the helper loads its settings.
    /// </summary>
    public class ScaleExternalSettings
    {
        public string IniFileName { get; set; }

        public string DriverId { get; set; }

        public Guid ScaleGuid { get; set; }

        public string FunctionId { get; set; }

        public string ExtraData { get; set; }

        public ExecutionType ExecutionType { get; set; }
    }
}
