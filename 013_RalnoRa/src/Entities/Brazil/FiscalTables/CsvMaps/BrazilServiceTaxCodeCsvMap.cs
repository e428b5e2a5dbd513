using CsvHelper.Configuration;

namespace RalnoRa.Entities.Brazil.FiscalTables.CsvMaps
{
    /// <summary>
    /// Fields by position: item of the services list (LC 116), city service code, description,
    /// ISS rate in percent.
    /// </summary>
    public class BrazilServiceTaxCodeCsvMap : ClassMap<BrazilServiceTaxCodeBE>
    {
        public BrazilServiceTaxCodeCsvMap()
        {
            Map(m => m.LawItem).Index(0);
            Map(m => m.Code).Index(1);
            Map(m => m.Description).Index(2);
            Map(m => m.Value).Index(3);
        }
    }
}
