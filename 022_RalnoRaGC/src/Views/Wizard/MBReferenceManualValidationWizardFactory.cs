/*
 * Turns the wizard parameters into a MBReferenceManualValidationWizardManager and hands back its
 * Result. The type of the first parameter picks between the single-reference constructor and the
 * list constructor.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Views.Wizard
{
    public class MBReferenceManualValidationWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param = null)
        {
            // A lone MBReference is tested before a list. Null, empty or any other parameters give
            // null results.
            if (param != null && param.Length > 0 && param[0] is MBReference)
                results = new MBReferenceManualValidationWizardManager(param[0] as MBReference).Result;
            else if (param != null && param.Length > 0 && param[0] is List<MBReference>)
                results = new MBReferenceManualValidationWizardManager(param[0] as List<MBReference>).Result;
            else
                results = null;
        }
    }
}
