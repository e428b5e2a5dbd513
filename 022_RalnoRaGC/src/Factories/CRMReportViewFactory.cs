/*
 * Produces report view models for the CRM area. The parameterless overload always builds one for
 * the CustomerBalanceReport type; the other two build one from a report guid string or from a
 * given report type.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Factories
{
    public class CRMReportViewFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new ReportViewModel(typeof(CustomerBalanceReport));
        }

        public override ViewModelBase GetNew(string reportGuid)
        {
            return new ReportViewModel(reportGuid);
        }

        public override ViewModelBase GetNew(Type reportType)
        {
            return new ReportViewModel(reportType);
        }
    }
}
