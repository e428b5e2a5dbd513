/*
 * Holds one row of an item import: current and new prices, a tax type, and flags for creating the
 * item or changing its price. ItemMargin and NewRetailPrice are kept in step through
 * NewPurchasePrice, and each raises PropertyChanged so a bound view refreshes both. The other
 * properties store their value with no notification. NewPurchasePrice must be set before either of
 * the two, since changing it later recomputes nothing.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    public class ImportItem : INotifyPropertyChanged
    {
        bool _createItem = false;
        bool _priceChange = false;

        string _keyId;
        decimal _qunatity;
        DateTime _entryDate;
        string _barcode;
        string _description;
        /// <summary>
        /// Starts at 0, so a new row has a zero margin until ItemMargin or NewRetailPrice is set.
        /// </summary>
        decimal _itemMargin = 0;
        decimal _purchasePrice;
        decimal _retailPrice;
        decimal _newRetailPrice;
        int _itemGroupId = 0;
        decimal _purchaseNetPrice;
        decimal _newPurchaseNetPrice;
        int _taxTypeId;
        decimal _newPurchasePrice;
        int _newTaxTypeId;

        public event PropertyChangedEventHandler PropertyChanged;

        public string KeyId
        {
            set
            {
                _keyId = value;
            }

            get
            {
                return _keyId;
            }
        }

        public string Barcode
        {
            set
            {
                _barcode = value;
            }

            get
            {
                return _barcode;
            }
        }

        public string Description
        {
            set
            {
                _description = value;
            }

            get
            {
                return _description;
            }
        }

        public decimal Quantity
        {
            set
            {
                _qunatity = value;
            }

            get
            {
                return _qunatity;
            }
        }

        public int ItemGroupId
        {
            set
            {
                _itemGroupId = value;
            }

            get
            {
                return _itemGroupId;
            }
        }

        public decimal ItemMargin
        {
            set
            {
                _itemMargin = value;

                // Retail = purchase × (1 + margin/100), so a margin of 25 on a new purchase price
                // of 8 gives 10. It writes the field rather than NewRetailPrice, so the two
                // setters never call each other.
                _newRetailPrice = ((_itemMargin / 100) + 1) * (_newPurchasePrice);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ItemMargin"));
                    PropertyChanged(this, new PropertyChangedEventArgs("NewRetailPrice"));
                }
            }

            get
            {
                return _itemMargin;
            }
        }

        public decimal RetailPrice
        {
            set
            {
                _retailPrice = value;
            }

            get
            {
                return _retailPrice;
            }
        }

        public decimal NewRetailPrice
        {
            set
            {
                _newRetailPrice = value;

                // Listeners of this first notification still read the old margin, which is only
                // recomputed below.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NewRetailPrice"));
                }

                // Inverse of the ItemMargin formula: retail 10 over purchase 8 gives 125 - 100 =
                // 25. A zero purchase price would divide by zero, so the margin is set to 100
                // instead.
                if (_newPurchasePrice != 0)
                {
                    _itemMargin = (_newRetailPrice * 100) / _newPurchasePrice;
                    _itemMargin = _itemMargin - 100;
                } 
                else 
                {
                    _itemMargin = 100;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ItemMargin"));
                }
            }

            get
            {
                return _newRetailPrice;
            }
        }

        public DateTime EntryDate
        {
            set
            {
                _entryDate = value;
            }

            get
            {
                return _entryDate;
            }
        }

        /// <summary>
        /// PurchasePrice and PurchaseNetPrice are only stored; the margin math reads
        /// NewPurchasePrice alone.
        /// </summary>
        public decimal PurchasePrice
        {
            set
            {
                _purchasePrice = value;
            }

            get
            {
                return _purchasePrice;
            }
        }

        public decimal PurchaseNetPrice
        {
            set
            {
                _purchaseNetPrice = value;
            }

            get
            {
                return _purchaseNetPrice;
            }
        }

        public decimal NewPurchasePrice
        {
            set
            {
                _newPurchasePrice = value;
            }

            get
            {
                return _newPurchasePrice;
            }
        }

        public decimal NewPurchaseNetPrice
        {
            set
            {
                _newPurchaseNetPrice = value;
            }

            get
            {
                return _newPurchaseNetPrice;
            }
        }

        public int NewTaxTypeId
        {
            
            set
            {
                _newTaxTypeId = value;
            }

            get
            {
                return _newTaxTypeId;
            }
        }

        public int TaxTypeId
        {
            set
            {
                _taxTypeId = value;
            }

            get
            {
                return _taxTypeId;
            }
        }

        public bool CreateItem
        {
            get
            {
                return _createItem;
            }

            set
            {
                _createItem = value;
            }
        }

        public bool ChangePrice
        {
            get
            {
                return _priceChange;
            }

            set
            {
                _priceChange = value;
            }
        }
    }
}
