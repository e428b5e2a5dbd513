using System;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The ribbon's commands that open the report, chart, map and SAF-T screens; they wait in build/pending with the view models they open.
    /// </summary>
    public partial class MainWindowViewModel
    {
        /// <summary>Opens the report of the parameter's type on the scheduler's report screen.</summary>
        private void ShowSchedulerReportView(CommandParameter param)
        {
            ShowNewView(new SchedulerReportViewModel(param.Parameter1));
        }

        private void ShowChartTableView(CommandParameter param)
        {
            ShowNewView(new ChartTableReportViewModel(param.Parameter1));
        }

        private void ShowChartView(CommandParameter param)
        {
            ShowNewView(new ChartReportViewModel(param.Parameter1));
        }

        private void ShowPivotView(CommandParameter param)
        {
            ShowNewView(new PivotReportViewModel(param.Parameter1));
        }

        /// <summary>Opens the SAF-T export (action: simplified, global, stock and the Angolan/Mozambican ones).</summary>
        private void ShowSaftView(CommandParameter param)
        {
            ShowView(new CommandParameter(typeof(SaftViewModel)) { CommandId = param.CommandId, ExtraData = param.Action });
        }

        private void OfflineConfiguration(CommandParameter param)
        {
            ShowSingleView(new CommandParameter(typeof(OfflineConfigurationViewModel)) { CommandId = param.CommandId });
        }

        /// <summary>With the user's preference, the covenants' debits due open once the window is shown.</summary>
        public void CheckCovenantAgreementsAtStartUp()
        {
            if (_checkCovenantAgreementsAtStartUp)
                ShowView(new CommandParameter(typeof(CovenantsAgreementDebitViewModel)) { CommandId = "CovenantsAgreementDebit" });
        }
    }
}
