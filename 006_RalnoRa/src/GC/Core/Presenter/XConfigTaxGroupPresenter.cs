using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the tax groups (the tax groups screen), kept in GlobalVars.GlobalListTaxesGroups.</summary>
    public class XConfigTaxGroupPresenter : GlobalListPresenter<XConfigTaxGroupBE>
    {
        private readonly TaxGroupProvider _provider = new TaxGroupProvider();

        protected override List<XConfigTaxGroupBE> List => GlobalVars.GlobalListTaxesGroups;

        protected override bool Same(XConfigTaxGroupBE a, XConfigTaxGroupBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(XConfigTaxGroupBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(XConfigTaxGroupBE value) => _provider.Delete(value);

        /// <summary>The stored group, read from the database (null when there is none).</summary>
        public XConfigTaxGroupBE GetTaxGroup(int id) => _provider.Get(id);

        public List<XConfigTaxesBE> GetAvailableTaxes() => new TaxProvider().GetAvailableTaxes();
    }
}
