/*
 * Supplies ChartReportViewModel instances through three GetNew overloads, which create one with no
 * argument, from a report GUID string, or from a report Type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateContextMenuFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CRMChartSetupViewFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew(){ return new ChartReportViewModel();}
        /// <summary>
        /// The GUID string goes to the constructor unchanged, with no parsing or null check here.
        /// </summary>
        public override ViewModelBase GetNew(String reportGuid){ return new ChartReportViewModel(reportGuid);}
        public override ViewModelBase GetNew(Type reportType){ return new ChartReportViewModel(reportType);}
    }
}
