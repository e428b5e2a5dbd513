/*
 * Opens the SAF-T update wizard by constructing its manager, then returns that manager's results;
 * param is ignored.
 */
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    public class UpdateSaftWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, params object[] param)
        {
            results = (new UpdateSaftWizardManager()).GetResults();
        }
    }
}
