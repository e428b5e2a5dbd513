using System.Collections.Generic;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>Report parameters shown together under a caption.</summary>
    public class ReportParameterGroup
    {
        public ReportParameterGroup()
        {
        }

        public ReportParameterGroup(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; set; }

        public List<ReportParameter> Parameters { get; set; } = new List<ReportParameter>();
    }
}
