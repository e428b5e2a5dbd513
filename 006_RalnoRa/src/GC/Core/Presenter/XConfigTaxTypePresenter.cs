using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the tax types, kept in GlobalVars.GlobalListTaxesTypes.</summary>
    public class XConfigTaxTypePresenter : GlobalListPresenter<XConfigTaxTypeBE>
    {
        private readonly TaxTypeProvider _provider = new TaxTypeProvider();

        protected override List<XConfigTaxTypeBE> List => GlobalVars.GlobalListTaxesTypes;

        protected override bool Same(XConfigTaxTypeBE a, XConfigTaxTypeBE b) => a.KeyId == b.KeyId;

        protected override bool SaveToDatabase(XConfigTaxTypeBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(XConfigTaxTypeBE value) => _provider.Delete(value);

        public XConfigTaxTypeBE Get(string keyId) => _provider.Get(keyId);
    }
}
