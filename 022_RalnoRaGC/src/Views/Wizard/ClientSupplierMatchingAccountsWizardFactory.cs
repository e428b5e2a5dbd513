/*
 * Creates a ClientSupplierMatchingAccountsWizardManager when asked to show a manager and hands
 * back its GetResults list as results.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    public class ClientSupplierMatchingAccountsWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<Object> results, object[] param)
        {
            var manager = new ClientSupplierMatchingAccountsWizardManager();
            results = manager.GetResults();
        }
    }
}
