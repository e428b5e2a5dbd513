/*
 * Opens a B2bNewSubscriptionWizardManager and returns its GetResults output through results; param
 * is not used.
 */
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    public class B2bNewSubscriptionWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            results=new B2bNewSubscriptionWizardManager().GetResults();
        }
    }
}
