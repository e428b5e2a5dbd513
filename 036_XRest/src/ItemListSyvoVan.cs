/*
 * Lists items with barcode, five retail prices, the tax rate for the configured region and their
 * group, as a grid report without date parameters. The constructor defines grid columns whose
 * names match the select aliases and always registers the @taxRegion parameter that the tax joins
 * need. GetQuery returns SQLite or MySQL text that differ only in the integer cast. Both exclude
 * keys 9000 to 9100 and three item types, and sort numeric keys ascending with the rest last.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(15088)]
    public class ItemListSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Display order of the grid; names are matched to the select aliases, so itemKeyid and the
        /// others must stay identical to the SQL.
        /// </summary>
        List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        /// <summary>
        /// Region id taken from the global configuration when the report is created; it selects
        /// which tax group row applies to each item's tax code.
        /// </summary>
        ReportParameter<int> _taxRegion = new ReportParameter<int>()
        {
            ParamHolder = "@taxRegion",
            Value = GlobalVars.GlobalXConfigBE.RegionId
        };

        public ItemListSyvoVan()
        {
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemKeyid", typeof(string)) { Caption = Language.Translate(4251), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemDescription", typeof(string)) { Caption = Language.Translate(4252) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemBarcode", typeof(string)) { Caption = Language.Translate(12325) });
            // The shared caption gets the tier digit appended, so the five price columns stay
            // distinct and line up with retailprice1 to retailprice5.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemPVP1", typeof(decimal)) { Caption = Language.Translate(32134) + "1", Format = CurrencyFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemPVP2", typeof(decimal)) { Caption = Language.Translate(32134) + "2", Format = CurrencyFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemPVP3", typeof(decimal)) { Caption = Language.Translate(32134) + "3", Format = CurrencyFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemPVP4", typeof(decimal)) { Caption = Language.Translate(32134) + "4", Format = CurrencyFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemPVP5", typeof(decimal)) { Caption = Language.Translate(32134) + "5", Format = CurrencyFormat });
            // Tax is shown with a tax symbol format rather than the currency format used for
            // prices.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("itemTax", typeof(decimal)) { Caption = Language.Translate(14268), Format = TaxSymbolFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("groupId", typeof(string)) { Caption = Language.Translate(72), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("groupDescription", typeof(string)) { Caption = Language.Translate(4252) });
            // Added unconditionally because both queries reference @taxRegion in a join condition.
            ExtraParams.Add(_taxRegion);
        }

        public override string Name
        {
            get
            {
                return Language.Translate(15088);
            }

        }

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        /// <summary>
        /// Returns false; neither query uses date placeholders.
        /// </summary>
        public override bool ShowDateParameters => false;

        public override ReportQuery GetQuery()
        {

            // Any DbType other than SQLite gets the MySQL text.
            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery() { Sql = GetSqlLite() };

            return new ReportQuery() { Sql = GetMySql() };
        }
        private string GetMySql() =>
                $@"   SELECT     
                            items.keyid AS itemKeyid,
                            items.description AS itemDescription,
                            IFNULL(items.barcode, '') AS itemBarcode,
                            items.retailprice1 AS itemPVP1,
                            items.retailprice2 AS itemPVP2,
                            items.retailprice3 AS itemPVP3,
                            items.retailprice4 AS itemPVP4,
                            items.retailprice5 AS itemPVP5,
                            xconfigtaxes.tax AS itemTax,
                            cast(items.GroupId as char(11)) AS groupId,
                            itemsgroups.description as groupDescription
                        FROM
                            items
                            LEFT JOIN
                            itemsgroups on itemsgroups.id = items.groupid
                                LEFT JOIN
                            xconfigtaxescodes ON items.tax1 = xconfigtaxescodes.id
                                LEFT JOIN
                            xconfigtaxesgroups ON xconfigtaxescodes.id = xconfigtaxesgroups.taxcodeid
                                AND xconfigtaxesgroups.regionid = @taxRegion
                                LEFT JOIN
                            xconfigtaxes ON xconfigtaxesgroups.taxid = xconfigtaxes.id
                        WHERE
                            (CAST(items.keyid AS SIGNED) < 9000
                                OR CAST(items.keyid AS SIGNED) > 9100)
                            AND items.ItemType <> {(int)ItemType.VendingMachine} AND items.ItemType <> {(int)ItemType.VendingMachineItem} and items.ItemType <> { (int)ItemType.ColoredProduct}
                        ORDER BY CASE
                            WHEN CAST(items.keyid AS SIGNED) > 0 THEN CAST(items.keyid AS SIGNED)
                            ELSE 999999999
                        END";

        /// <summary>
        /// Same query as GetMySql except that the casts use Integer; SQLite likewise yields 0 for a
        /// key with no leading digits, so the same rows pass and the same order results. The
        /// excluded item types are interpolated as integers, so the enum values must match those
        /// stored in items.ItemType.
        /// </summary>
        private string GetSqlLite() =>
                $@"   SELECT     
                            items.keyid AS itemKeyid,
                            items.description AS itemDescription,
                            IFNULL(items.barcode, '') AS itemBarcode,
                            items.retailprice1 AS itemPVP1,
                            items.retailprice2 AS itemPVP2,
                            items.retailprice3 AS itemPVP3,
                            items.retailprice4 AS itemPVP4,
                            items.retailprice5 AS itemPVP5,
                            xconfigtaxes.tax AS itemTax,
                            cast(items.GroupId as char(11)) AS groupId,
                            itemsgroups.description as groupDescription
                        FROM
                            items
                            LEFT JOIN
                            itemsgroups on itemsgroups.id = items.groupid
                                LEFT JOIN
                            xconfigtaxescodes ON items.tax1 = xconfigtaxescodes.id
                                LEFT JOIN
                            xconfigtaxesgroups ON xconfigtaxescodes.id = xconfigtaxesgroups.taxcodeid
                                AND xconfigtaxesgroups.regionid = @taxRegion
                                LEFT JOIN
                            xconfigtaxes ON xconfigtaxesgroups.taxid = xconfigtaxes.id
                        WHERE
                            (CAST(items.keyid AS Integer) < 9000
                                OR CAST(items.keyid AS Integer) > 9100)
                            AND items.ItemType <> {(int)ItemType.VendingMachine} AND items.ItemType <> {(int)ItemType.VendingMachineItem} and items.ItemType <> { (int)ItemType.ColoredProduct}
                        ORDER BY CASE
                            WHEN CAST(items.keyid AS Integer) > 0 THEN CAST(items.keyid AS Integer)
                            ELSE 999999999
                        END";

    }
}
