using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Applies currency changes received from other terminals to the shared currency list.
    /// </summary>
    public class CurrencySynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalCurrencyList;
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            var currency = entity as DocumentCurrencyBE;
            if (currency == null)
                return;

            if (GlobalVars.GlobalCurrencyList == null)
                GlobalVars.GlobalCurrencyList = new List<DocumentCurrencyBE>();
            GlobalVars.GlobalCurrencyList.Add(currency);
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            var currency = entity as DocumentCurrencyBE;
            int index = currency == null || GlobalVars.GlobalCurrencyList == null ? -1 : GlobalVars.GlobalCurrencyList.FindIndex(x => x.Id == currency.Id);
            if (index >= 0)
                GlobalVars.GlobalCurrencyList[index] = currency;
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            var currency = entity as DocumentCurrencyBE;
            if (currency != null && GlobalVars.GlobalCurrencyList != null)
                GlobalVars.GlobalCurrencyList.RemoveAll(x => x.Id == currency.Id);
        }

        public void ReloadList()
        {
            GlobalVars.LoadCurrency();
        }
    }
}
