/*
 * Builds the covenant-assignment wizard manager from a CovenantsAgreement passed as the first
 * parameter and returns its results. A null or empty parameter array, or a first element of
 * another type, yields null results.
 */
#region

using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;

#endregion

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Factory zum Erstellen des AssignCovenantToCustomersWizard.
    /// </summary>
    public class AssignCovenantToCustomersWizardFactory : WizardFactory
    {
        /// <summary>
        /// Zeigt den AssignCovenantToCustomersWizard.
        /// </summary>
        public override void ShowManager(out List<object> results, object[] param)
        {
            if (param != null && param.Count() > 0 && param[0] is CovenantsAgreement)
            {
                AssignCovenantToCustomersWizardManager wizard = new AssignCovenantToCustomersWizardManager((CovenantsAgreement)param[0]);
                // The results are whatever GetResults returns on the newly built manager.
                results = wizard.GetResults();
            }
            else
            {
                results = null;
            }
        }
    }
}
