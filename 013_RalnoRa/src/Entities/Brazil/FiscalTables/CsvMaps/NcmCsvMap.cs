/*
 * CsvHelper map for NCM rows by column position, reading code, description, four tax rates and an
 * expiration date. Columns 1, 2 and 8 are skipped.
 */
using CsvHelper.Configuration;
using System;
using System.Linq;
using System.Text;

namespace RalnoRa.Entities.Brazil.FiscalTables.CsvMaps
{
    public class NcmCsvMap : ClassMap<NcmBE>
    { 
        public NcmCsvMap()
        {
            Map(m => m.Code).Index(0);
            Map(m => m.Description).Index(3);
            Map(m => m.NationalTax).Index(4);
            Map(m => m.ImportedTax).Index(5);
            Map(m => m.StateTax).Index(6);
            Map(m => m.MunicipalTax).Index(7);
            // Blank or unparsable dates become DateTime.MinValue. DateTime.TryParse here uses the
            // current culture, not the reader's configured culture.
            Map(m => m.ExpirationDate).Index(9).Convert(args =>
            {
                return DateTime.TryParse(args.Row.GetField<string>(9), out DateTime date) ? date : DateTime.MinValue;
            });
        }
    }
}
