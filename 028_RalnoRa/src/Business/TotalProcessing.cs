/*
 * Makes a document's items add up to a given header total by moving the difference onto one item.
 * TotalPLUEntity is a plain record of a line's identifiers, descriptions, quantity and amounts.
 * TotalProcessing holds a list of these plus HeaderTotal, which callers set before they call
 * GetCorrectItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Business
{
    public class TotalPLUEntity
    {
        public TotalPLUEntity() { 
        }

        public int DocumentTypeId { get; set; } 
        public int SerieId { get; set; }
        public int Number { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public string GroupId { get; set; }
        public string GroupDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal TaxValue { get; set; }
        public decimal TotalIncome { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal Total { get; set; }
    }

    public class TotalProcessing
    {
        private decimal _headerTotal = new decimal(0);
        private decimal _diffTotal = new decimal(0);
        private List<TotalPLUEntity> _items = new List<TotalPLUEntity>();

        public TotalProcessing()
        {
            _headerTotal = new decimal(0);
            _items = new List<TotalPLUEntity>();
        }

        public decimal HeaderTotal
        {
            get { return this._headerTotal; }
            set { this._headerTotal = value; }
        }

        public List<TotalPLUEntity> Items
        {
            get { return this._items; }
            set { this._items = value; }
        }

        public bool GetCorrectItem(out int index, out TotalPLUEntity lierItem)
        {
            // When the result is false, lierItem is a new empty entity and index stays -1; when it
            // is true, index is the item's list position.
            lierItem = new TotalPLUEntity();
            index = -1;

            // Only the sum is rounded, not each item; e.g. a header of 10.00 against items of
            // 3.33, 3.33 and 3.33 gives a difference of 0.01.
            _diffTotal = _headerTotal - Math.Round(_items.Sum(p => p.Total), 2, MidpointRounding.AwayFromZero);
            if (Math.Abs(_diffTotal) == 0) {
                return false;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                // The first item with a positive Total gets the difference added to both Total and
                // TotalIncome in place, so a second call finds no difference and returns false.
                if (_items[i].Total > 0)
                {
                    _items[i].Total += _diffTotal;
                    _items[i].TotalIncome += _diffTotal;
                    lierItem = _items[i];
                    index = i;
                    break;
                }
            }

            return index >= 0;
        }
    }
}
