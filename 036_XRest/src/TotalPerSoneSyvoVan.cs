/*
 * Builds a per-day sales report split by board zone. GetQuery picks the SQLite or the other SQL
 * text from IniFile.DbType. Both texts return, per day and zone, a Total of documents whose
 * invoice type is not 'CAS' and a TotalCashier of the 'CAS' ones, signed by cashier flow.
 * GetTableValuesFromDataTable stores the raw rows in _layoutValues and pivots them into one row
 * per date, with a total column and a register column per zone plus day sums. It rebuilds
 * _gridColumns on every call, so GridColumns, Chart and GetLayoutValuesFromDataTable reflect the
 * last data pivoted and are empty or null before the first call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(10349)]
    public class TotalPerSoneSyvoVan: SyvoVanBase
    {
        /// <summary>
        /// Raw query rows saved by GetTableValuesFromDataTable; null until that has run.
        /// </summary>
        private DataTable _layoutValues;
        private EDocumentType _documentType;
        /// <summary>
        /// Position of the zone template in _baseColumns, and also the first grid index of zone
        /// columns, after Date, Total and TotalCashier.
        /// </summary>
        private const int _baseColumnZoneIndex = 3;

        /// <summary>
        /// Templates that are cloned, never added directly: indexes 0 to 2 are the fixed columns, 3
        /// is the zone template and 4 is the template for rows without a zone description.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _baseColumns = new List<XDctrGridViewColumn.Settings>();
        /// <summary>
        /// Replaced on each pivot; it stays empty until data has been loaded.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public TotalPerSoneSyvoVan()
        {
            _baseColumns.Add(new XDctrGridViewColumn.Settings("Date", typeof(string), true, false) { Caption = Language.Translate(10355) });
            _baseColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(4223), Format = TotalFormat });
            _baseColumns.Add(new XDctrGridViewColumn.Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });
            _baseColumns.Add(new XDctrGridViewColumn.Settings("Zona", typeof(decimal), true, false) { Format = TotalFormat });
            _baseColumns.Add(new XDctrGridViewColumn.Settings("CF", typeof(decimal), true, false) { Caption = "Não Cf", Format = TotalFormat });
        }

        public static bool CanShowReport
        {
            // False only when the running program is POS and no debugger is attached.
            get { return SolroMex.XDProgram != RalnoRa.License.XDProg.POS || System.Diagnostics.Debugger.IsAttached; }
        }
        public override string Name 
        {
            get { return Language.Translate(10349); }
        }
        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get { return _gridColumns; }
        }
        public override bool HasChart
        { 
            get { return true; }
        }
        public override Image Chart
        {
            get
            {
                // Returns null before data is loaded or when building the chart throws.
                if (_layoutValues != null)
                {
                    try
                    {
                        int rowsLeng = _layoutValues.Rows.Count;
                        bool isMoney = false;                        
                        string[] keys = new string[rowsLeng];
                        double[] vals = new double[rowsLeng];
                        string key;
                        double val;
                        bool hasvalue = false;
                        int cKay = 0;
                        int rowProfCount = 0;

                        try
                        {
                            foreach (DataRow row in _layoutValues.Rows)
                            {
                                // Rows with the same description on different days are merged into
                                // one bar by the linear search below.
                                key = row["Description"].ToString();
                                //Convert and fix double floating points
                                val = StringUtils.StringToDouble(row["Total"]);

                                hasvalue = false;

                                //Verifica se já existe a key na lista
                                for (int i = 0; i < keys.Length; i++)
                                {
                                    if (keys[i] == key)
                                    {
                                        vals[i] += val;
                                        hasvalue = true;
                                    }
                                }

                                if (!hasvalue)
                                {
                                    keys[cKay] = key;
                                    vals[cKay] = val;
                                    cKay++;
                                    rowProfCount++;
                                }

                                if (vals[cKay] >= 5000)
                                    isMoney = true;
                            }
                        }
                        catch { }

                        // keys and vals are sized to the raw row count. Only the filled slots are
                        // copied, so 6 rows over 3 days in 2 zones give 2 bars.
                        string[] filterkeys = new string[rowProfCount];
                        double[] filtervals = new double[rowProfCount];

                        for (int i = 0; i < rowProfCount; i++)
                        {
                            filterkeys[i] = keys[i];
                            filtervals[i] = vals[i];
                        }

                        string keyValue = Language.Translate(10338);
                        string val_String = Language.Translate(72);

                        if (isMoney)
                        {
                            val_String = Language.Translate(72) + " (" + Language.Translate(10339) + " )";
                            for (int i = 0; i < vals.Length; i++)
                                vals[i] = vals[i] / 1000;
                        }

                        Color[] colors1 = { Color.FromArgb(100, 149, 237), Color.White, Color.FromArgb(100, 149, 237) };
                        Color[] colors2 = { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(this.Name, false, keyValue, 90, val_String, 90, filterkeys, filtervals, colors1, colors2, 8);
                    }
                    catch { }
                }
                return null;
            }
        }

        public override ReportQuery GetQuery()
        {
            // The SQLite text groups by CreationDate; the other groups by CloseDate.
            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery() { Sql = this.GetSqlLite() };

            return new ReportQuery() { Sql = this.GetMySql() };
        }

        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            // Stored before pivoting so that Chart and the layout values see the raw rows.
            _layoutValues = data;

            bool hasNoDescriptionRows = false;
            

            HashSet<string> zones = new HashSet<string>();
            Dictionary<string, Dictionary<string, decimal>> rows = new Dictionary<string, Dictionary<string, decimal>>();

            // Appended to a zone name to form that zone's register-total key. Keys containing it
            // are later summed as register totals, so a zone description must not contain it.
            string zonesDesc_SEP = "@@@@@!!-[]/";
            string zoneComplement = Language.Translate(38825);

            foreach (DataRow row in data.Rows)
            {
                // Dates are normalised to yyyy-MM-dd, giving one pivot row per day.
                DateTime fdate = Convert.ToDateTime(row["Date"].ToString());
                string date = fdate.ToString("yyyy-MM-dd");
                string zone = row["Description"].ToString();
                decimal total = StringUtils.StringToDecimal(row["Total"].ToString());
                decimal totalnc = StringUtils.StringToDecimal(row["TotalCashier"].ToString());

                // An empty description becomes an empty key, and the flag records that one was seen.
                // The register key of that empty zone is not added to zones; its column is built
                // at the end.
                if (string.IsNullOrEmpty(zone))
                {
                    zone = string.Empty;
                    hasNoDescriptionRows = true;
                }

                // If two query rows share a date and a description, for example two zone Ids with
                // the same name, only the first row's values are kept.
                if (!rows.ContainsKey(date))
                    rows.Add(date, new Dictionary<string, decimal>());

                if (!rows[date].ContainsKey(zone))
                {
                    rows[date].Add(zone, total);

                    if (!zones.Contains(zone))
                        zones.Add(zone);
                }

                // For zone "Terrace" the key is "Terrace - " followed by the separator.
                string key = zone + " - " + zonesDesc_SEP;

                if (!rows[date].ContainsKey(key))
                {
                    rows[date].Add(key, totalnc);

                    if (zone.Length > 0 && !zones.Contains(key))
                        zones.Add(key);
                }

            }

            // Rebuilt from the templates; Clone leaves _baseColumns unchanged for the next call.
            _gridColumns = new List<XDctrGridViewColumn.Settings>();
            _gridColumns.Add(_baseColumns[0].Clone());
            _gridColumns.Add(_baseColumns[1].Clone());
            _gridColumns.Add(_baseColumns[2].Clone());

            DataTable table = new DataTable();
            table.Columns.Add(_gridColumns[0].Field, _gridColumns[0].DataType);
            table.Columns.Add(_gridColumns[1].Field, _gridColumns[1].DataType);
            table.Columns.Add(_gridColumns[2].Field, _gridColumns[2].DataType);

            // The empty zone is taken out here so it gets its own columns.
            // It is placed at the end of the fill order after its own columns.
            if (hasNoDescriptionRows)
                zones.Remove(string.Empty);

            // Zone fields are numbered Zona1, Zona2 and so on in the set's enumeration order, one
            // for each zone key and each register key.
            int index = 1;
            foreach (string zbc in zones)
            {
                XDctrGridViewColumn.Settings column = _baseColumns[_baseColumnZoneIndex].Clone();
                column.Field = column.Field + index++;

                // A plain zone key keeps its text as caption. A register key drops the separator
                // and gets the translated complement, giving "Terrace - " plus that text.
                int x = zbc.LastIndexOf(zonesDesc_SEP);
                if (x == -1)
                {
                    column.Caption = zbc;
                }
                else
                {
                    column.Caption = zbc.Substring(0,x) + zoneComplement;
                }

                _gridColumns.Add(column);
                table.Columns.Add(column.Field, column.DataType);
            }

            // Built from the same enumeration as the column loop, so entry i matches grid column
            // _baseColumnZoneIndex + i.
            List<string> zoneOrder = new List<string>(zones);

            if (hasNoDescriptionRows)
            {
                // Column for rows without a zone description, followed by a second column with
                // its own field for their register totals.
                XDctrGridViewColumn.Settings column = _baseColumns[_baseColumnZoneIndex+1].Clone();
                                   
                _gridColumns.Add(column);
                table.Columns.Add(column.Field, column.DataType);

                XDctrGridViewColumn.Settings registerColumn = _baseColumns[_baseColumnZoneIndex+1].Clone();
                // Uses the counter left by the zone loop: after two zone keys it is 3, giving
                // "CF3".
                registerColumn.Field = registerColumn.Field + index;
                registerColumn.Caption = registerColumn.Caption + " - " + zoneComplement;
                _gridColumns.Add(registerColumn);
                table.Columns.Add(registerColumn.Field, registerColumn.DataType);

                // Added in the same order as the two columns above so the fill loop lines them up.
                zoneOrder.Add(string.Empty);
                zoneOrder.Add(string.Empty + " - " + zonesDesc_SEP);
            }

            foreach (KeyValuePair<string, Dictionary<string, decimal>> pair in rows)
            {
                // Each date starts filling at the first zone column.
                index = _baseColumnZoneIndex;

                decimal total = 0;
                decimal totalnc = 0;

                DataRow row = table.NewRow();
                row[_gridColumns[0].Field] = pair.Key;

                foreach (string zba in zoneOrder)
                {
                    // A zone with no data that day leaves its cell DBNull and adds nothing to the
                    // sums.
                    if (pair.Value.ContainsKey(zba))
                    {
                        row[_gridColumns[index].Field] = pair.Value[zba];

                        // Register keys feed TotalCashier and the rest feed Total. Terrace 100,
                        // its register 20 and Bar 50 give Total 150 and TotalCashier 20.
                        if(!zba.Contains(zonesDesc_SEP))
                        {
                            total += pair.Value[zba];
                        }
                        else
                            totalnc += pair.Value[zba];
                    }
                    index++;
                }

                row[_gridColumns[1].Field] = total;
                row[_gridColumns[2].Field] = totalnc;

                table.Rows.Add(row);
            }

            // With no input rows this is a table holding only the three fixed columns.
            return table;
        }

        protected override DataTable GetLayoutValuesFromDataTable(DataTable data)
        {
            return _layoutValues;
        }

        private string GetMySql()
        {
            // Headers are matched to a zone when SaleZoneAreaObjectId lies in the zone's
            // InitialValue..FinalValue range. Headers with no match get Id 0 and a fixed
            // description and are grouped together per day. Amounts are rounded to 2 places before
            // summing. The <<CERTIFICATIONNUMBER>> marker is replaced below.
            string sqlsrc = @"SELECT       DATE( CloseDate ) AS Date,       ifnull( BS.Id, 0 ) as Id,      ifnull( BS.Description, 'Não Configurada' ) as Description,       sum( CASE            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )           WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )  )           ELSE 0.000      END )  AS Total,      sum( CASE            WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )           WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )  )           ELSE 0.000      END )  AS TotalCashier  FROM  DocumentsHeaders   LEFT JOIN boardZones AS BS           ON DocumentsHeaders.SaleZoneAreaObjectId >= BS.InitialValue AND DocumentsHeaders.SaleZoneAreaObjectId <= BS.FinalValue   LEFT JOIN XConfigDocumentsTypes AS DocType          ON DocType.Id = DocumentsHeaders.DocumentTypeId   LEFT JOIN XConfigDocumentsSeries          ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId  WHERE   (  	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))  	AND   	(  		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)  		OR  		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)  	)  ) And DocType.DocumentType = " + (int)_documentType+" <<CERTIFICATIONNUMBER>>  GROUP BY DATE(CloseDate) ,BS.Id   ORDER BY DATE(CloseDate), ifnull( BS.Id, 99 ); ";

            // The marker becomes a certification-number condition when a series criterion is
            // configured, and an empty string otherwise.
            return sqlsrc.Replace("<<CERTIFICATIONNUMBER>>",
                                  !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                                    ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.
                                                                                                          TerminalAplicationSeriesCriteria
                                    : "");
        }

        private string GetSqlLite()
        {
            // SQLite version: it uses CreationDate and strftime for the day, and ROUND(x * 100) /
            // 100 to keep 2 decimal places.
            return ("SELECT strftime( '%Y-%m-%d', DocumentsHeaders.CreationDate ) AS Date,        ifnull( BS.Id, 0 ) as Id,        ifnull( BS.Description, 'Nao Configurada' ) AS Description,        sum( CASE             WHEN Doctype.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END * 100 ) / 100 )              WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END * 100 ) / 100 )  )               ELSE 0.000000          END )  AS Total,        sum( CASE             WHEN Doctype.CashierFlow = 1 THEN( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END * 100 ) / 100 )              WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND(CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END * 100 ) / 100 )  )               ELSE 0.000000          END )  AS TotalCashier   FROM DocumentsHeaders        LEFT JOIN boardZones BS               ON DocumentsHeaders.SaleZoneAreaObjectId >= BS.InitialValue  AND DocumentsHeaders.SaleZoneAreaObjectId <= BS.FinalValue        LEFT JOIN XConfigDocumentsTypes AS DocType               ON DocType.Id = DocumentsHeaders.DocumentTypeId        LEFT JOIN XConfigDocumentsSeries               ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId  WHERE   (  	(DATE(DocumentsHeaders.CreationDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CreationDate) <= DATE(@finalDate))  	AND   	(  		TIME(DocumentsHeaders.CreationDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@initialSecondTime)  		OR  		TIME(DocumentsHeaders.CreationDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CreationDate) <= TIME(@finalTime)  	)  ) And DocType.DocumentType = "+((int)_documentType).ToString()+@" <<CERTIFICATIONNUMBER>>  GROUP BY strftime( '%Y-%m-%d', DocumentsHeaders.CreationDate ),           BS.Id  ORDER BY strftime( '%Y-%m-%d', DocumentsHeaders.CreationDate ), ifnull( BS.Id, 99 ); ").Replace("<<CERTIFICATIONNUMBER>>",

                !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                    ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.
                                                                                          TerminalAplicationSeriesCriteria
                    : "");
        }
    }
}
