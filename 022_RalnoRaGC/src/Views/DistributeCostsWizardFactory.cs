/*
 * Opens the cost distribution wizard manager and returns its results. The first parameter must be
 * a DistributeCostsWizardOption and the second a DistributeCostsEventArgs; any other input yields
 * null results.
 */
namespace RalnoRa.GC.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RalnoRa.Business;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Model;
    using RalnoRa.Utils;

    /// <summary>
    /// The DistributeCosts wizard factory.
    /// </summary>
    public class DistributeCostsWizardFactory : WizardFactory {
        public override void ShowManager(out List<object> results, params object[] param) {
            if (param != null && param.Count() > 1 && param[0] is DistributeCostsWizardOption && param[1] is DistributeCostsEventArgs) {
                results = new DistributeCostsWizardManager((DistributeCostsWizardOption)param[0], (DistributeCostsEventArgs)param[1]).GetResults();
            }
            else {
                results = null;
            }
        }
    }
}
