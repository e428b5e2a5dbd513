/*
 * Lists every item barcode from in-memory global lists instead of a database query. Refresh copies
 * each ItemBarcodeBE into a row, looks up the item description in GlobalVars.GlobalListItemBE,
 * copies the barcode's attributes and raises ReportRefreshed. GetQuery returns null, and
 * GetValuesFromDataTable ignores its table and returns the rows built by the last Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// Inherits from ItemAttributesHolder; Refresh assigns each row's Attributes directly from its
    /// barcode.
    /// </summary>
    [ClassTranslation(46995)]
    public class BarCodeListingData : ItemAttributesHolder
    {
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringToIntSort)]
        [EntityLinkCellTemplate(typeof(ItemBE))]
        [DisplayNameLocalized(35197)]
        [ColumnWidth(100)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(31591)]
        [ColumnWidth(250)]
        public string ItemDescription { get; set; }

        [DisplayNameLocalized(32131)]
        [ColumnWidth(100)]
        public string BarCode { get; set; }

        [DisplayNameLocalized(31575)]
        [ColumnWidth(80)]
        public string BarcodeType { get; set; }

        [DisplayNameLocalized(32132)]
        [ColumnWidth(150)]
        public string Description { get; set; }

        [DisplayNameLocalized(31595)]
        [ColumnWidth(80)]
        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [DisplayNameLocalized(33316)]
        [ColumnWidth(100)]
        [AmountCellTemplate]
        public decimal RetailPrice { get; set; }


        [DisplayNameLocalized(33317)]
        [ColumnWidth(100)]
        [AmountCellTemplate]
        public decimal NetPrice { get; set; }

    }

    [ClassTranslation(46995)]
    [ReportDataType(typeof(BarCodeListingData))]
    public class BarCodeListing : ReportBase
    {
        /// <summary>
        /// Left null until the first Refresh or SetValues, so Values returns null before then.
        /// </summary>
        List<BarCodeListingData> _values;
        ObservableCollection<Column> _columns;

        public BarCodeListing()
        {
            _columns = typeof(BarCodeListingData).GetColumns();
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }
        public override string Name
        {
            get { return Language.Translate(44134); }
        }

        public override IList Values
        {
            get { return _values; }
        }

        public override Type ValuesType
        {
            get { return typeof(BarCodeListingData); }
        }

        public override void Refresh()
        {

            // Rebuilt from scratch on every refresh, with one row per entry in the global barcode
            // list.
            _values = new List<BarCodeListingData>();

            foreach (ItemBarcodeBE barcode in GlobalVars.GlobalListItemBarcodeBE)
            {
                BarCodeListingData data = new BarCodeListingData
                {
                    ItemKeyId = barcode.ItemKeyId,
                    BarCode = barcode.Barcode,
                    BarcodeType = barcode.BarcodeTypeDescription,
                    Description = barcode.Description,
                    Quantity = barcode.Quantity,
                    RetailPrice = barcode.RetailPrice,
                    NetPrice = barcode.NetPrice
                };

                if (data.ItemKeyId != string.Empty)
                {
                    // A linear search that takes the first item with the same KeyId. When no item
                    // matches, the null-conditional leaves ItemDescription null.
                    var item = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == data.ItemKeyId);
                    data.ItemDescription = item?.Description;
                }

                data.Attributes = barcode.Attributes;

                _values.Add(data);
            }

            if (ReportRefreshed != null)
            {
                ReportRefreshed(this, EventArgs.Empty);
            }
        }

        public override ReportQuery GetQuery()
        {
            // No SQL is involved; the rows come only from Refresh.
            return null;
        }

        public override IList GetValuesFromDataTable(System.Data.DataTable data)
        {
            // The table argument is ignored, and the current _values list is returned, possibly
            // null.
            return _values;
        }

        public override ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public override void SetValues(IList values)
        {
            // The cast requires a List<BarCodeListingData>; any other IList type throws.
            _values = (List<BarCodeListingData>)values;
        }

        public override string ReportGuid
        {
            get { return "414F4272-05B4-47EC-819C-2405DDAA292E"; }
        }
    }
}
