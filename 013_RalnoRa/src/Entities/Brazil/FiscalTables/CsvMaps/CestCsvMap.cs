/*
 * CsvHelper map that reads CEST rows by zero-based column position: code, NCM code and
 * description.
 */
using CsvHelper.Configuration;
using System;
using System.Linq;

namespace RalnoRa.Entities.Brazil.FiscalTables.CsvMaps
{
    public class CestCsvMap : ClassMap<CestBE>
    {
        public CestCsvMap()
        {
            Map(m => m.Code).Index(0);
            Map(m => m.NcmCode).Index(1);
            Map(m => m.Description).Index(2);
        }
    }
}
