/*
 * Builds a per-bar, per-item sales summary report. GetQuery picks a MySQL or SQLite script based
 * on the configured database type. The script stages signed document lines in a work table, splits
 * each line's quantity into offer, signed, internal-consumption and regular buckets, and returns
 * one row per document line. GetTableValuesFromDataTable then sums those rows by bar and item key
 * into a table whose columns come, in order, from the grid settings built in the constructor. Both
 * steps rely on the grid settings' field names matching the SQL column aliases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The report class carries the same translation id that Name translates for its display title.
    /// </summary>
    [ClassTranslation(10352)]
    public class PLUTotalByBarSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Its integer value is substituted for the {0} placeholder in both SQL scripts, so only
        /// documents whose type's DocumentType equals it are kept.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Column order matters: GetTableValuesFromDataTable writes result rows by position, from
        /// index 0 for the item key through index 8 for the total, and sorts on indexes 1 and 0.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();
        
        /// <summary>
        /// Registers the nine grid columns. Each Field name must match a column alias produced by
        /// the SQL, because aggregation reads row values by those names.
        /// </summary>
        public PLUTotalByBarSyvoVan()
        {
            // Index 0; the aggregated rows use it as the inner grouping key and as the secondary
            // sort key.
            this._gridColumns.Add(new Settings("ItemKeyId", typeof (string), true, false)
            {
                Caption = "PLU",
                HorizontalAlignment = HAlignment.right
            });

            // Index 1; it is declared as string, so the final sort compares bars as text, and bar
            // "10" sorts before bar "2".
            this._gridColumns.Add(new Settings("Bar", typeof(string), true, false)
            {
                Caption = Language.Translate(35100),
                HorizontalAlignment = HAlignment.right
            });

            this._gridColumns.Add(new Settings("ItemDescription", typeof(string), true, false)
            { 
                Caption = Language.Translate(70)
            });

            // Indexes 3 to 6 are quantities shown with QuantityFormat; indexes 7 and 8 are money
            // totals shown with TotalFormat.
            this._gridColumns.Add(new Settings("OfferQuantity", typeof(Decimal), true, false)
            {
                Caption = Language.Translate(43150),
                Format = QuantityFormat
            });

            this._gridColumns.Add(new Settings("SignedQuantity", typeof(Decimal), true, false)
            {
                Caption = Language.Translate(43151),
                Format = QuantityFormat
            });

            this._gridColumns.Add(new Settings("InternalConsumptionQuantity", typeof(Decimal), true, false)
            {
                Caption = Language.Translate(43152),
                Format = QuantityFormat
            });

            this._gridColumns.Add(new Settings("Quantity", typeof(Decimal), true, false)
            { 
                Caption = Language.Translate(10302),
                Format = QuantityFormat
            });

            this._gridColumns.Add(new Settings("InternalConsumptionTotal", typeof(Decimal), true, false)
            {
                Caption = Language.Translate(43153),
                Format = TotalFormat
            });

            this._gridColumns.Add(new Settings("Total", typeof(Decimal), true, false)
            {
                Caption = Language.Translate(10752),
                Format = TotalFormat
            });
        }

        /// <summary>
        /// True on every program except PromoArena, and also on PromoArena while a debugger is
        /// attached.
        /// </summary>
        public static bool CanShowReport => SolroMex.XDProgram != XDProg.PromoArena ||
                                            System.Diagnostics.Debugger.IsAttached;
        
        public override string Name => Language.Translate(10352);

        public override List<Settings> GridColumns => this._gridColumns;

        public override ReportQuery GetQuery()
        {
            // SQLite gets its own script; every other configured database type falls through to
            // the MySQL script.
            if ((IniFile.DbType == DbTypes.SQLITE))
            {
                return new ReportQuery { Sql = this.GetSqlLite() };
            }

            return new ReportQuery { Sql = this.GetMySql() };
        }

        /// <summary>
        /// Collapses the query rows into one row per bar and item key. Each measure is summed into
        /// its own nested dictionary, with bar as the outer key and item as the inner key. The
        /// output table is built from those sums and sorted by bar, then item. Returns null when
        /// there is nothing to output.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            // Maps item key to description. It is keyed only by item, so the first description
            // seen for an item is used for that item under every bar.
            Dictionary<string, string> dictionary1 = new Dictionary<string, string>();
            // dictionary2 to dictionary7 hold, per bar and item, the offer, signed,
            // internal-consumption and regular quantities, then the internal-consumption total and
            // the total. They always receive the same keys together, which is why only dictionary7
            // is checked for membership.
            Dictionary<string, Dictionary<string, Decimal>> dictionary2 = new Dictionary<string, Dictionary<string, Decimal>>();
            Dictionary<string, Dictionary<string, Decimal>> dictionary3 = new Dictionary<string, Dictionary<string, Decimal>>();
            Dictionary<string, Dictionary<string, Decimal>> dictionary4 = new Dictionary<string, Dictionary<string, Decimal>>();
            Dictionary<string, Dictionary<string, Decimal>> dictionary5 = new Dictionary<string, Dictionary<string, Decimal>>();
            Dictionary<string, Dictionary<string, Decimal>> dictionary6 = new Dictionary<string, Dictionary<string, Decimal>>();
            Dictionary<string, Dictionary<string, Decimal>> dictionary7 = new Dictionary<string, Dictionary<string, Decimal>>();
            // Example: two rows for bar "3", item "12" with Total 1.005 and 2.004 round to 1.01
            // and 2.00 and sum to 3.01. A third row for bar "4", item "12" starts a separate
            // entry.
            foreach (DataRow row in data.Rows)
            {
                string key1 = row["Bar"].ToString();
                string key2 = row["ItemKeyId"].ToString();
                Decimal num1 = StringUtils.StringToDecimal(row["OfferQuantity"]);
                Decimal num2 = StringUtils.StringToDecimal(row["SignedQuantity"]);
                Decimal num3 = StringUtils.StringToDecimal(row["InternalConsumptionQuantity"]);
                Decimal num4 = StringUtils.StringToDecimal(row["Quantity"]);
                // Money totals are rounded to two decimals per source row before summing, with
                // midpoints rounded away from zero (2.345 becomes 2.35, not the banker's 2.34).
                // Quantities are summed unrounded.
                Decimal num5 = Math.Round(StringUtils.StringToDecimal(row["InternalConsumptionTotal"]), 2,
                    MidpointRounding.AwayFromZero);
                Decimal num6 = Math.Round(StringUtils.StringToDecimal(row["Total"]), 2,
                    MidpointRounding.AwayFromZero);

                // The first row for a bar creates its inner dictionary in all six measure maps at
                // once, keeping their key sets identical.
                if (!dictionary7.ContainsKey(key1))
                {
                    dictionary2.Add(key1, new Dictionary<string, Decimal>());
                    dictionary3.Add(key1, new Dictionary<string, Decimal>());
                    dictionary4.Add(key1, new Dictionary<string, Decimal>());
                    dictionary5.Add(key1, new Dictionary<string, Decimal>());
                    dictionary6.Add(key1, new Dictionary<string, Decimal>());
                    dictionary7.Add(key1, new Dictionary<string, Decimal>());
                }

                // A repeated bar and item pair adds to its running sums; a new pair is seeded with
                // this row's values.
                if (dictionary7[key1].ContainsKey(key2))
                {
                    dictionary2[key1][key2] += num1;
                    dictionary3[key1][key2] += num2;
                    dictionary4[key1][key2] += num3;
                    dictionary5[key1][key2] += num4;
                    dictionary6[key1][key2] += num5;
                    dictionary7[key1][key2] += num6;
                }
                else
                {
                    // The description is recorded only once per item key, so later rows for the
                    // same item under another bar don't overwrite it and Add never meets a
                    // duplicate key.
                    if (!dictionary1.ContainsKey(key2))
                        dictionary1.Add(key2, row["ItemDescription"].ToString());
                    dictionary2[key1].Add(key2, num1);
                    dictionary3[key1].Add(key2, num2);
                    dictionary4[key1].Add(key2, num3);
                    dictionary5[key1].Add(key2, num4);
                    dictionary6[key1].Add(key2, num5);
                    dictionary7[key1].Add(key2, num6);
                }
            }

            // Output columns take their name and type from the grid settings, in the same order as
            // the indexes written below.
            DataTable dataTable = new DataTable();
            for (int index = 0; index < _gridColumns.Count; ++index)
                dataTable.Columns.Add(this._gridColumns[index].Field, this._gridColumns[index].DataType);
            foreach (string key3 in dictionary7.Keys)
            {
                foreach (string key4 in dictionary7[key3].Keys)
                {
                    DataRow row = dataTable.NewRow();
                    // Writes are positional: the inner-loop key is the item and the outer key is
                    // the bar. Reordering _gridColumns would shift values into the wrong columns.
                    row[_gridColumns[0].Field] = key4;
                    row[_gridColumns[1].Field] = key3;
                    row[_gridColumns[2].Field] = dictionary1[key4];
                    row[_gridColumns[3].Field] = dictionary2[key3][key4];
                    row[_gridColumns[4].Field] = dictionary3[key3][key4];
                    row[_gridColumns[5].Field] = dictionary4[key3][key4];
                    row[_gridColumns[6].Field] = dictionary5[key3][key4];
                    row[_gridColumns[7].Field] = dictionary6[key3][key4];
                    row[_gridColumns[8].Field] = dictionary7[key3][key4];
                    dataTable.Rows.Add(row);
                }
            }

            // CopyToDataTable throws when its source has no rows, so an empty result is returned
            // as null instead of being sorted.
            if (dataTable.Rows.Count > 0)
            {
                // Bars sort as plain strings. Item keys are left-padded with zeros to 20
                // characters so numeric keys order by value; for example, "9" becomes 000…09 and
                // sorts before "10". Keys of 20 characters or more are left unchanged and compare
                // as text.
                return dataTable.AsEnumerable().OrderBy(x => x.Field<string>(this._gridColumns[1].Field)).ThenBy(
                    x => x.Field<string>(this._gridColumns[0].Field).PadLeft(20, '0')).CopyToDataTable();
            }

            return null;
        }
        
        /// <summary>
        /// Builds the MySQL script, run as one batch. It rebuilds work table TotPLUBarView1 from
        /// document lines in the date and time window, refills AllBars with distinct bar values,
        /// then selects per-line buckets joined from Items.
        /// </summary>
        private string GetMySql()
        {
            // When the terminal has a series criterion, its text is appended right after the
            // document-type test as a CertificationNumber condition and becomes {1}; otherwise {1}
            // is empty.
            string newValue = !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty;
            // StockFlow 2 keeps discount, quantity and totals as stored, StockFlow 1 negates them,
            // and any other value zeroes them. A line passes the time filter if its close time
            // lies between @initialTime and @initialSecondTime, or between @finalSecondTime and
            // @finalTime. In the final select, Bares.Bar <> 0 drops bar 0; because a failed left
            // join leaves Bares.Bar null, it also drops items with no matching lines. Here the
            // quantity buckets exclude each other: internal lines count only as internal
            // consumption, a 100 discount only as signed, and offers only as offer.
            return string.Format("DROP TABLE IF EXISTS TotPLUBarView1;\r\n\r\nCREATE TABLE IF NOT EXISTS TotPLUBarView1 (\r\n    Id integer NOT NULL,\r\n    Number integer NOT NULL,\r\n    SerieId integer NOT NULL,\r\n    DocumentTypeId integer NOT NULL,\r\n    ItemKeyId VARCHAR(255),\r\n    ItemDescription VARCHAR(255),\r\n    DiscountValue DECIMAL(18 , 6 ),\r\n    Quantity DECIMAL(18 , 6),\r\n    Total DECIMAL(18 , 6 ),\r\n    TotalAmount DECIMAL(18 , 6 ),\r\n    Bar INT,\r\n    Date DateTime,\r\n    IsOffer boolean,\r\n    IsInternal boolean\r\n); \r\n\r\nINSERT INTO TotPLUBarView1 (Id,Number,SerieId,DocumentTypeId,ItemKeyId,ItemDescription,DiscountValue,Quantity,Total, TotalAmount, Bar,Date,IsOffer, IsInternal) \r\nSELECT\r\n    DocumentsBodys.Id,\r\n    Number,\r\n    DocumentsBodys.SerieId,\r\n    DocumentTypeId,\r\n    ItemKeyId,  \r\n    ItemDescription,  \r\n    ( CASE \r\n        WHEN Doctype.StockFlow = 2 THEN( DiscountValue ) \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * DiscountValue ) \r\n        ELSE 0.000 \r\n    END )  AS DiscountValue, \r\n    ( CASE \r\n        WHEN Doctype.StockFlow = 2 THEN( Quantity ) \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * Quantity ) \r\n        ELSE 0.000 \r\n    END ) Quantity,  \r\n    ( CASE \r\n        WHEN Doctype.StockFlow = 2 THEN( Total ) \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * Total ) \r\n        ELSE 0.000 \r\n    END )  AS Total, \r\n    ( CASE \r\n        WHEN Doctype.StockFlow = 2 THEN( TotalAmount ) \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * TotalAmount ) \r\n        ELSE 0.000 \r\n    END )  AS TotalAmount, \r\n    Bar,  \r\n    Date(CloseDate) as Date,\r\n    IsOffer,\r\n   ifnull(sdh.InternalConsumption,0) as IsInternal\r\nFROM  documentsbodys\r\nleft join seriesdiscounthistory sdh on sdh.DocumentGuid = documentsbodys.DocumentGuid\r\nLEFT JOIN XConfigDocumentsTypes AS DocType \r\n       ON DocType.Id = documentsbodys.DocumentTypeId \r\nLEFT JOIN XConfigDocumentsSeries \r\n       ON XConfigDocumentsSeries.Id = documentsbodys.SerieId \r\nWHERE \r\n(\r\n    (DATE(documentsbodys.Closedate) >= DATE(@initialDate) AND DATE(documentsbodys.Closedate) <= DATE(@finalDate))\r\n    AND \r\n    (\r\n        TIME(documentsbodys.CloseDate) >= TIME(@initialTime) and TIME(documentsbodys.CloseDate) <= TIME(@initialSecondTime)\r\n        OR\r\n        TIME(documentsbodys.CloseDate) >= TIME(@finalSecondTime) and TIME(documentsbodys.CloseDate) <= TIME(@finalTime)\r\n    )\r\n)\r\nAND DocType.DocumentType = {0} {1};\r\n\r\ncreate table if not exists AllBars (\r\n    Bar INT\r\n);\r\nDELETE FROM AllBars; \r\nINSERT INTO AllBars (bar) \r\nSELECT DISTINCT bar FROM DocumentsBodys;\r\n\r\nSELECT\r\n    myDocs.Id,\r\n    Number,\r\n    SerieId,\r\n    DocumentTypeId,\r\n    Items.KeyId AS ItemKeyId,\r\n    IFNULL(Bares.Bar,0) as Bar,\r\n    IFNULL(myDocs.ItemDescription, Items.Description) as ItemDescription, \r\n    ROUND(CASE WHEN IsOffer >= 1 and myDocs.DiscountValue <> 100 and IsInternal = 0 THEN myDocs.Quantity ELSE 0.000 END ,3) as OfferQuantity,\r\n    ROUND(CASE WHEN myDocs.DiscountValue = 100 and IsInternal = 0 THEN myDocs.Quantity ELSE 0.000 END, 3) as SignedQuantity, \r\n    ROUND(CASE WHEN IsInternal = 1 THEN myDocs.Quantity ELSE 0.000 END, 3) as InternalConsumptionQuantity, \r\n    ROUND(CASE WHEN( IFNULL( IsOffer, 0 ) = 0 AND IFNULL( IsInternal, 0 ) = 0 AND myDocs.DiscountValue <> 100 ) THEN myDocs.Quantity ELSE 0.000 END, 3) as Quantity,\r\n    ROUND(CASE WHEN IsInternal = 1 THEN IFNULL( myDocs.TotalAmount, 0) ELSE 0.00 END, 2) AS InternalConsumptionTotal, \r\n    ROUND(CASE WHEN IsInternal = 0 THEN IFNULL( myDocs.TotalAmount, 0) ELSE 0.00 END, 2) AS Total\r\nFROM Items \r\nLEFT JOIN TotPLUBarView1 AS myDocs \r\nON Items.KeyId = myDocs.ItemKeyId \r\nLEFT JOIN AllBars as Bares \r\nON myDocs.Bar = Bares.Bar\r\nWHERE Bares.Bar <> 0;", (int) _documentType, newValue);
        }

        private string GetSqlLite()
        {
            // Adds the same optional series condition as the MySQL script.
            string newValue = !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty;
            // Builds the SQLite counterpart, with the same staging, signing and filtering. Null
            // bars become 0 when staged, and "+ 0.000000" makes SQLite compute the signed values
            // as reals. Unlike the MySQL select, the buckets overlap: OfferQuantity takes any line
            // with IsOffer = 1, SignedQuantity any line with a 100 discount, and Quantity any
            // non-offer line without a 100 discount, internal or not. One line can therefore count
            // in more than one quantity column.
            return string.Format("DROP TABLE IF EXISTS TotPLUBarView1; \r\n\r\nCREATE TABLE IF NOT EXISTS TotPLUBarView1 ( \r\n    Id integer NOT NULL,\r\n    Number integer NOT NULL,\r\n    SerieId integer NOT NULL,\r\n    DocumentTypeId integer NOT NULL,\r\n    ItemKeyId VARCHAR(255), \r\n    ItemDescription VARCHAR(255), \r\n    DiscountValue DECIMAL(18 , 6 ), \r\n    Quantity DECIMAL(18 , 6), \r\n    Total DECIMAL(18 , 6 ), \r\n    TotalAmount DECIMAL(18 , 6 ), \r\n    Bar INT, \r\n    Date DateTime, \r\n    IsOffer boolean, \r\n    IsInternal boolean\r\n);  \r\n\r\nINSERT INTO TotPLUBarView1 (Id,Number,SerieId,DocumentTypeId,ItemKeyId,ItemDescription,DiscountValue,Quantity,Total,TotalAmount,Bar,Date,IsOffer, IsInternal)  \r\nSELECT\r\n    documentsbodys.Id,\r\n    Number, \r\n    documentsbodys.SerieId, \r\n    DocumentTypeId, \r\n    ItemKeyId,   \r\n    ItemDescription,   \r\n    ( CASE  \r\n        WHEN Doctype.StockFlow = 2 THEN( DiscountValue )  \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * DiscountValue )  \r\n        ELSE 0.000  \r\n    END )  AS DiscountValue,  \r\n    ( CASE  \r\n        WHEN Doctype.StockFlow = 2 THEN( Quantity + 0.000000 )  \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * Quantity + 0.000000 )  \r\n        ELSE 0.0000  \r\n    END ) Quantity,   \r\n    ( CASE  \r\n        WHEN Doctype.StockFlow = 2 THEN( Total + 0.000000 )  \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * Total + 0.000000 )  \r\n        ELSE 0.000  \r\n    END )  AS Total,  \r\n    ( CASE  \r\n        WHEN Doctype.StockFlow = 2 THEN( TotalAmount + 0.000000 )  \r\n        WHEN Doctype.StockFlow = 1 THEN( -1  * TotalAmount + 0.000000 )  \r\n        ELSE 0.000  \r\n    END )  AS TotalAmount, \r\n    ifnull(Bar, 0) as Bar,   \r\n    Date(CloseDate) as Date, \r\n    IsOffer,\r\n    ifnull(sdh.InternalConsumption,0) as IsInternal \r\nFROM  documentsbodys\r\nleft join seriesdiscounthistory sdh on sdh.DocumentGuid = documentsbodys.DocumentGuid\r\nLEFT JOIN XConfigDocumentsTypes AS DocType \r\n        ON DocType.Id = documentsbodys.DocumentTypeId  \r\nLEFT JOIN XConfigDocumentsSeries\r\n            ON XConfigDocumentsSeries.Id = documentsbodys.SerieId \r\nWHERE \r\n(\r\n    (DATE(documentsbodys.Closedate) >= DATE(@initialDate) AND DATE(documentsbodys.Closedate) <= DATE(@finalDate))\r\n    AND \r\n    (\r\n        TIME(documentsbodys.CloseDate) >= TIME(@initialTime) and TIME(documentsbodys.CloseDate) <= TIME(@initialSecondTime)\r\n        OR\r\n        TIME(documentsbodys.CloseDate) >= TIME(@finalSecondTime) and TIME(documentsbodys.CloseDate) <= TIME(@finalTime)\r\n    )\r\n)\r\nAND DocType.DocumentType = {0} {1};\r\n\r\ncreate table if not exists AllBars ( \r\n    Bar INT \r\n); \r\nDELETE FROM AllBars;  \r\n\r\nINSERT INTO AllBars (bar)  \r\nSELECT DISTINCT bar FROM DocumentsBodys;\r\nSELECT\r\n    myDocs.Id,\r\n    Number,\r\n    SerieId,\r\n    DocumentTypeId,\r\n    Items.KeyId AS ItemKeyId,\r\n    IFNULL(Bares.Bar,0) as Bar,\r\n    IFNULL(myDocs.ItemDescription, Items.Description) as ItemDescription,\r\n    ROUND(CASE WHEN IsOffer = 1 THEN myDocs.Quantity ELSE 0.000 END,3) as OfferQuantity, \r\n    ROUND(CASE WHEN myDocs.DiscountValue = 100 THEN myDocs.Quantity ELSE 0.000 END ,3) as SignedQuantity,  \r\n    ROUND(CASE WHEN IsInternal = 1 THEN myDocs.Quantity ELSE 0.000 END, 3) as InternalConsumptionQuantity, \r\n    ROUND(CASE WHEN( IFNULL( IsOffer, 0 ) = 0 AND myDocs.DiscountValue <> 100 ) THEN myDocs.Quantity ELSE 0.000 END,3) as Quantity, \r\n    ROUND(CASE WHEN IsInternal = 1 THEN ( myDocs.TotalAmount) ELSE 0.00 END, 2) AS InternalConsumptionTotal, \r\n    ROUND(CASE WHEN IsInternal = 0 THEN ( myDocs.TotalAmount) ELSE 0.00 END, 2) AS Total\r\nFROM Items \r\nLEFT JOIN TotPLUBarView1 AS myDocs \r\n    ON Items.KeyId = myDocs.ItemKeyId \r\nLEFT JOIN AllBars as Bares \r\n    ON myDocs.Bar = Bares.Bar\r\nWHERE Bares.Bar <> 0;", (int) _documentType, newValue);
        }
    }
}
