using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Applies tax group changes received from other terminals to the shared tax group list.
    /// </summary>
    public class TaxGroupSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalListTaxesGroups;
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            var taxGroup = entity as XConfigTaxGroupBE;
            if (taxGroup == null)
                return;

            if (GlobalVars.GlobalListTaxesGroups == null)
                GlobalVars.GlobalListTaxesGroups = new List<XConfigTaxGroupBE>();
            GlobalVars.GlobalListTaxesGroups.Add(taxGroup);
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            var taxGroup = entity as XConfigTaxGroupBE;
            int index = taxGroup == null || GlobalVars.GlobalListTaxesGroups == null ? -1 : GlobalVars.GlobalListTaxesGroups.FindIndex(x => x.TaxCodeId == taxGroup.TaxCodeId);
            if (index >= 0)
                GlobalVars.GlobalListTaxesGroups[index] = taxGroup;
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            var taxGroup = entity as XConfigTaxGroupBE;
            if (taxGroup != null && GlobalVars.GlobalListTaxesGroups != null)
                GlobalVars.GlobalListTaxesGroups.RemoveAll(x => x.TaxCodeId == taxGroup.TaxCodeId);
        }

        public void ReloadList()
        {
            GlobalVars.GlobalListTaxesGroups = new TaxGroupProvider().GetAll();
        }
    }
}
