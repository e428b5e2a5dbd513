using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Opens the Angolan VAT migration wizard (series to stop, new series and their match) and hands back its results.
    /// </summary>
    public class UpdateAOSeriesAndTaxesWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<Object> results, params object[] param)
        {
            // The manager's constructor shows the wizard modally, so the results are read after it.
            results = new UpdateAOSeriesAndTaxesWizardManager().GetResults();
        }
    }
}
