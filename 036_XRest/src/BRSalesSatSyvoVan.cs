/*
 * Lists each sales document line with its header data, item attributes and any linked salessat
 * record. The constructor fills a fixed column list that GridColumns exposes. GetQuery supplies
 * SQL whose column aliases must match those column names, and the date range is bound through
 * @initialDate and @finalDate. The satCanceled column is shown through a formatter rather than a
 * format string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{	

    [ClassTranslation(39838)]
	public class BRSalesSatSyvoVan : SyvoVanBase 
	{
        /// <summary>
        /// Built once per instance; each Settings name must equal an alias selected by GetQuery, so
        /// renaming only one side leaves that grid column empty.
        /// </summary>
        List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public BRSalesSatSyvoVan() : base() 
        {
            _gridColumns.Add(new XDctrGridViewColumn.Settings("document", typeof(string), true, false) { Caption = Language.Translate(10412) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("creationdate", typeof(DateTime), true, false) { Caption = Language.Translate(32030), Format = DateTimeFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("total", typeof(decimal), true, false) { Caption = Language.Translate(30834), Format = TotalFormat});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemkeyid", typeof(string), true, false) { Caption = Language.Translate(39402), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemdescription", typeof(string), true, false) { Caption = Language.Translate(39443) });
            // This caption and the satCpfcnpj caption are literal text rather than translated ids.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("cfop", typeof(int), true, false) { Caption = "CFOP" });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("retailprice", typeof(decimal), true, false) { Caption = Language.Translate(931), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("quantity", typeof(decimal), true, false) { Caption = Language.Translate(10302), Format = QuantityFormat });  
            _gridColumns.Add(new XDctrGridViewColumn.Settings("totalamount", typeof(decimal), true, false) { Caption = Language.Translate(43125), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satKey", typeof(string), true, false) { Caption = Language.Translate(43126) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satDate", typeof(DateTime), true, false) { Caption = Language.Translate(43127), Format = DateTimeFormat });
            // A formatter is used instead of Format, so the raw flag becomes a translated label
            // when the grid is drawn.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satCanceled", typeof(bool), true, false) { Caption = Language.Translate(43129), Formatter = satCanceledFormatter });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satCancellationData", typeof(string), true, false) { Caption = Language.Translate(43130) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satTotal", typeof(decimal), true, false) { Caption = Language.Translate(43131), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("satCpfcnpj", typeof(string), true, false) {Caption = "CNPJ Sat"});            
        }

        /// <summary>
        /// Returns one of two translated labels only when satCanceled holds a bool. It returns an
        /// empty string in every other case: the row or its table is missing, or the column is
        /// absent. The value may also be DBNull, as on a line whose header has no salessat row
        /// because of the left join. Any other non-bool type, or a thrown exception, gives the same
        /// empty string.
        /// </summary>
        private string satCanceledFormatter(DataRow row, XDctrGridViewColumn.Settings column)
        {
            try
            {
                // Checa se a linha é válida
                if (row != null && row.Table != null && row.Table.Columns.Contains("satCanceled"))
                {
                    // Checa se o valor da cell é bool
                    if (row["satCanceled"] is bool)
                    {
                        // Retorna SIM ou NÃO de acordo com o valor da coluna satCanceled
                        return (bool)row["satCanceled"] ? Language.Translate(22) : Language.Translate(23);
                    }
                }
            }                
            catch
            {
            }

            return "";
        }

        public override string Name
        { 
            get
            {
                return Language.Translate(39838);
            }
        }

        public override List<Settings> GridColumns { get { return _gridColumns; } }

        /// <summary>
        /// Returns one row per document body line, so header fields such as document, creationdate
        /// and total repeat on every line of the same document. The filter uses the line's
        /// CloseDate, compared by date only and inclusive at both ends.
        /// </summary>
        public override RalnoRa.GC.Reports.Model.ReportQuery GetQuery()
        {           
            string conc;

            // The document label reads "key series/number". SQLite needs the || operator while
            // other engines use concat; e.g. key FT, series A, number 12 gives "FT A/12".
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                conc = "(dh.documentkeyid || ' ' || dh.serieid || '/' || dh.number)";
            }
            else
            {
                conc = "concat(dh.documentkeyid,' ',dh.serieid,'/',dh.number)";
            }

            // Lines join their header on type, series and number. Left joins keep lines with no
            // item or no salessat row, leaving cfop and every sat column null. The constant
            // canceled column is selected but has no grid column.
            return new RalnoRa.GC.Reports.Model.ReportQuery()
            {
                Sql = @"   select
                            " + conc + $@" as document,
                            dh.creationdate,
                            0 as canceled,
                            dh.total,
                            db.totalamount,
                            db.itemkeyid,
                            db.itemdescription,
                            it.cfop,
                            db.retailprice,
                            db.quantity,
                            sat.accesskey as satKey,
                            sat.saledate as satDate,
                            sat.canceled as satCanceled,
                            sat.cancellationdata as satCancellationData,
                            sat.total as satTotal,
                            sat.cpfcnpj as satCpfcnpj
                            from documentsbodys db    
                            inner join documentsheaders dh on
                                dh.documenttypeid = db.documenttypeid and
                                dh.serieid = db.serieid and 
                                dh.number = db.number
                            left join items it on
                                db.itemkeyid = it.keyid
                            left join salessat sat on
                                sat.headerguid = dh.guid
                            where date(db.CloseDate) >= date(@initialDate) and date(db.CloseDate) <= date(@finalDate) 
                        "
            };
        }        
	}
}
