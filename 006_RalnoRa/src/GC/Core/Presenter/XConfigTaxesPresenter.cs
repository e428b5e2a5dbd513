using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the taxes (the taxes screen), kept in GlobalVars.GlobalListTaxes.</summary>
    public class XConfigTaxesPresenter : GlobalListPresenter<XConfigTaxesBE>
    {
        private readonly TaxProvider _provider = new TaxProvider();

        protected override List<XConfigTaxesBE> List => GlobalVars.GlobalListTaxes;

        protected override bool Same(XConfigTaxesBE a, XConfigTaxesBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(XConfigTaxesBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(XConfigTaxesBE value) => _provider.Delete(value);

        public XConfigTaxesBE GetTaxe(int id) => List.Find(x => x.Id == id);

        public int GetNextSugestedIdTaxe() => _provider.GetNextSugestedId();

        public int LastTaxeIndex => LastIndex;

        public XConfigTaxesBE GetTaxeFromGlobalVars(int index) => At(index);

        public int GetTaxeIndex(XConfigTaxesBE taxe) => IndexOf(taxe);
    }
}
