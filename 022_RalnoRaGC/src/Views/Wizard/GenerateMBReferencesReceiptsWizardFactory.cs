/*
 * Starts the MB references receipts wizard when the first parameter is a list of MBReferenceData
 * and returns the wizard's results; any other input yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Reports;

namespace RalnoRa.GC.Views.Wizard
{
    public class GenerateMBReferencesReceiptsWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            // Every path must assign the out parameter, so null, empty or wrongly typed input sets
            // results to null.
            if (param != null && param.Count() > 0 && param[0] is List<MBReferenceData>)
                results = new GenerateMBReferencesReceiptsWizardManager((List<MBReferenceData>)param[0]).GetResults();
            else
                results = null;
        }
    }
}
