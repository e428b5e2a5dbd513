using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Reads the optional parameters: index 0 is an int for minPeople, defaulting to 1, and index 1
    /// is the minimum document type, defaulting to NotDefined. Values of the wrong type keep their
    /// defaults.
    /// </summary>
    public class ItemsImportWizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            int minPeople = 1;
            EDocumentType minDocumentType = EDocumentType.NotDefined;

            if (param != null)
            {
                if (param.Length > 0)
                {
                    if (param[0] is int)
                    {
                        minPeople = (int)param[0];
                    }
                }
                if (param.Length > 1)
                {
                    if (param[1] is EDocumentType)
                        minDocumentType = (EDocumentType)param[1];
                }
            }

            results = new ItemsImportWizardManager(minPeople, minDocumentType).GetResults();
        }
    }
}
