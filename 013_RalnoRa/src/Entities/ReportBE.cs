using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A report a terminal offers: its name, location and parameters.
    /// </summary>
    public class ReportBE
    {
        public int Id { get; set; }
        public int TerminalId { get; set; }
        public string Name { get; set; }
        public string ReportURI { get; set; }
        public string Parameters { get; set; }
        public bool Visible { get; set; }

        /// <summary>The rows an SQL report printed with the template got (not stored).</summary>
        public System.Data.DataTable DataTable { get; set; }

        /// <summary>The file name of the template.</summary>
        public string ReportURIFileName => System.IO.Path.GetFileName(ReportURI ?? string.Empty);

        /// <summary>The report's type as the reports list shows it: its parameters ("SQL").</summary>
        public string ParameterType => Parameters;

        /// <summary>Visible as the reports list shows it (yes, no).</summary>
        public string VisibleString => RalnoRa.Utils.Localization.Language.Translate(Visible ? 22 : 23);

        public ReportBE Clone()
        {
            return (ReportBE)MemberwiseClone();
        }
    }
}
