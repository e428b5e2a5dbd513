using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the tax countries (the countries screen), kept in GlobalVars.GlobalListCountries.</summary>
    public class CountriesPresenter : GlobalListPresenter<XConfigCountryBE>
    {
        private readonly TaxCountryProvider _provider = new TaxCountryProvider();

        protected override List<XConfigCountryBE> List => GlobalVars.GlobalListCountries;

        protected override bool Same(XConfigCountryBE a, XConfigCountryBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(XConfigCountryBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(XConfigCountryBE value) => _provider.Delete(value);

        public XConfigCountryBE GetCountry(int id) => List.Find(x => x.Id == id);

        public int LastCountryIndex => LastIndex;

        public XConfigCountryBE GetCountryFromGlobalVars(int index) => At(index);

        public int GetCountryIndex(XConfigCountryBE country) => IndexOf(country);
    }
}
