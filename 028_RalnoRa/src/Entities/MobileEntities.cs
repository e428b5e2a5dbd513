/*
 * Two plain data holders with auto-properties and no behaviour: a barcode record tied to an item,
 * with quantity, price, a numeric type and attributes, and a warehouse record with a number and a
 * name.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    #region Entities

    public class MobileItemBarcode
    {
        public string ItemId
        {
            get;
            set;
        }
        public string BarCode
        {
            get;
            set;
        }
        public double Quantity
        {
            get;
            set;
        }
        public double Price
        {
            get;
            set;
        }
        public int Type
        {
            get;
            set;
        }
        /// <summary>
        /// Not initialised, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ItemAttributeElement> Attributes
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Minimal warehouse description.
    /// </summary>
    public class MobileWarehouse
    {
        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
    }
    #endregion
}
