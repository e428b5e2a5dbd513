using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the tax codes (the tax codes screen), kept in GlobalVars.GlobalListTaxesCodes.</summary>
    public class XConfigTaxesCodePresenter : GlobalListPresenter<XConfigTaxCodeBE>
    {
        private readonly TaxCodeProvider _provider = new TaxCodeProvider();

        protected override List<XConfigTaxCodeBE> List => GlobalVars.GlobalListTaxesCodes;

        protected override bool Same(XConfigTaxCodeBE a, XConfigTaxCodeBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(XConfigTaxCodeBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(XConfigTaxCodeBE value) => _provider.Delete(value);

        public XConfigTaxCodeBE GetTaxeCode(int id) => List.Find(x => x.Id == id);

        public int GetNextSugestedIdTaxeCode() => _provider.GetNextSugestedIdTaxeCode();

        public int LastTaxeCodeIndex => LastIndex;

        public XConfigTaxCodeBE GetTaxeCodeFromGlobalVars(int index) => At(index);

        public int GetTaxeCodeIndex(XConfigTaxCodeBE taxCode) => IndexOf(taxCode);
    }
}
