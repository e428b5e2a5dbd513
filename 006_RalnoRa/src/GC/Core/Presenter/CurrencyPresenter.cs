using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The currencies (XConfigCurrency) of the back office's currency screen, through
    /// CurrencyProvider; after a change the program's list (GlobalVars.LoadCurrency) is read again.
    /// </summary>
    public class CurrencyPresenter : PresenterBase<DocumentCurrencyBE>
    {
        private readonly CurrencyProvider _provider = new CurrencyProvider();

        public override List<DocumentCurrencyBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override DocumentCurrencyBE GetEntity<K>(K id)
        {
            return _provider.Get(System.Convert.ToInt32(id));
        }

        public int GetNextFreeId()
        {
            return GetEntityList().Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
        }

        public override bool Save(DocumentCurrencyBE value, bool isNew)
        {
            bool saved = _provider.Save(value, isNew);
            GlobalVars.LoadCurrency();
            return saved;
        }

        public override bool Delete(DocumentCurrencyBE value)
        {
            bool deleted = _provider.Delete(value);
            GlobalVars.LoadCurrency();
            return deleted;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((DocumentCurrencyBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DocumentCurrencyBE)value);
        }
    }
}
