using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>
    /// A report opened from a screen (the opener): with parameters, each parameter takes its value from the opener's
    /// entity (the property its Tag names) now and whenever the opener shows another entity; without, the report
    /// itself is bound to the opener's entity and runs again when the opener asks.
    /// </summary>
    public class ReportParameterFactory
    {
        private readonly ReportBase _report;
        private readonly ViewModelBase _opener;

        public ReportParameterFactory(ReportBase report, ViewModelBase opener)
        {
            _report = report;
            _opener = opener;
        }

        public void CreateParameters()
        {
            foreach (ReportParameter parameter in _report.ParameterGroups.Where(g => g?.Parameters != null).SelectMany(g => g.Parameters))
            {
                parameter.UpdateParameter(_opener, System.EventArgs.Empty);
                _opener.BaseModelUpdated += parameter.UpdateParameter;
            }
        }

        public void CreateDynamicParameters()
        {
            _report.BindingObject = _opener.BaseModel;
            _opener.RefreshReport += _report.RefreshRequest;
        }
    }
}
