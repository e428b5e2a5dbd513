/*
 * CsvHelper map for CFOP rows by column position. Columns 2 and 3 are not read, and the flags come
 * from columns 4 to 11.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Linq;
using System.Text;

namespace RalnoRa.Entities.Brazil.FiscalTables.CsvMaps
{
    public class CfopCsvMap : ClassMap<CFOP>
    {
        public CfopCsvMap()
        {
            // The code column is passed through Utils.StringUtils.GetDigits and parsed as an int.
            // If parsing fails, the code becomes 0 instead of raising a conversion error.
            Map(m => m.Code).Index(0).Convert(args => {
                return int.TryParse(Utils.StringUtils.GetDigits(args.Row.GetField<string>(0)), out int code) ? code : 0;
            });
            Map(m => m.Description).Index(1);
            Map(m => m.IsNFe).Index(4);
            Map(m => m.IsCommunication).Index(5);
            Map(m => m.IsTransport).Index(6);
            Map(m => m.IsReturn).Index(7);
            Map(m => m.IsDevolution).Index(8);
            Map(m => m.IsCancellation).Index(9);
            Map(m => m.IsShipment).Index(10);
            Map(m => m.FuelOperation).Index(11);
        }
    }

}
