/*
 * Builds and maintains the item-price grid shown for the current sales document detail: a cost row
 * and five selling-price rows, each with current and new margins. It also writes accepted prices
 * back to the item. RaisePricesValues fills _currentDetailPriceInfo, and every assignment of
 * CurrentDetail calls it. The recalculation methods do nothing while that collection is null or
 * empty, so the grid must exist first. All margin and price calculations get their cost basis from
 * GetCurrentDetailCostPrices, so they agree on which purchase price they measure against. The rest
 * of the part handles detail selection and its extra-table registries, the tax list, customer
 * country validation and B2B status.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Web.UI;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Returns true for exactly four grid field names: the two margin columns, the new margin
        /// and the new price. Any other name, including null, gives false.
        /// </summary>
        public bool ChangeDisplayText(string fieldName)
        {
            if (fieldName == "CurrentMargin" || fieldName == "MarginRef" || fieldName == "NewMargin" || fieldName == "NewPrice")
            {
                return true;
            }

            return false;
        }

        #region Item Prices Info

        /// <summary>
        /// Casts the sales manager's current document to Document before asking its type entity. A
        /// current document of another type would make the cast throw.
        /// </summary>
        public bool CanChangeCostPrice
        {
            get
            {
                return ((Document)_presenter.SalesManager.CurrentDocument).TypeEntity.CanChangeCostPrice();
            }
        }

        /// <summary>
        /// Setting this flag rebuilds the grid at once through UpdatePricesInfo, so every row
        /// switches between tax-included and net figures without building a new collection.
        /// </summary>
        public bool HasTaxIncludedPricesInfo
        {
            get
            {
                return _hasTaxIncludedPricesInfo;
            }
            set
            {
                _hasTaxIncludedPricesInfo = value;
                UpdatePricesInfo();
            }
        }

        /// <summary>
        /// Returns zero whenever the latest-purchase panel is hidden or no detail is selected. A
        /// bound zero can therefore mean either case, not only a zero profit.
        /// </summary>
        public decimal CurrentDetailProfitValue
        {
            get
            {
                if (IsUIElemtVisible("uiLatestPurchaseItemInfoViewPainel"))
                {
                    if (this.CurrentDetail != null)
                    {
                        return this.CurrentDetail.ProfitValue;
                    }
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// Uses the same panel and null-detail gating as CurrentDetailProfitValue, and reads the
        /// rate from the detail.
        /// </summary>
        public decimal CurrentDetailProfitRate
        {
            get
            {
                if (IsUIElemtVisible("uiLatestPurchaseItemInfoViewPainel"))
                {
                    if (this.CurrentDetail != null)
                    {
                        return this.CurrentDetail.ProfitRate;
                    }
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// Produces the cost basis that every margin and new-price calculation uses. By default it
        /// is the detail's own net and tax-included prices. The item's stored purchase prices
        /// replace them in some cases.
        /// </summary>
        private void GetCurrentDetailCostPrices(out decimal netPrice, out decimal taxIncludedPrice)
        {
            netPrice = this.CurrentDetail.NetPrice();
            taxIncludedPrice = this.CurrentDetail.TaxIncludedPrice();

            // The detail's prices survive only on a SalesInvoice with the advanced flag off. Any
            // other document type, or the flag being set, switches both outputs to the item's
            // PurchaseNetPrice and PurchasePrice.
            if (FlagSettingsManager.HasFlag(AdvancedFlags.Purchases_UseCurrentItemPricesWhenUpdatingSalesPrice) || _presenter.DocumentType != EDocumentType.SalesInvoice)
            {
                netPrice = this.CurrentDetail.Item.PurchaseNetPrice;
                taxIncludedPrice = this.CurrentDetail.Item.PurchasePrice;
            }
        }

        /// <summary>
        /// Rebuilds the price grid for the current detail, but only while the latest-purchase panel
        /// is visible; otherwise the collection is left as it was. The PriceLine values 0 to 5 set
        /// here are the keys that UpdatePricesInfo and ApplyNewPrices switch on.
        /// </summary>
        public void RaisePricesValues()
        {
            if (IsUIElemtVisible("uiLatestPurchaseItemInfoViewPainel"))
            {
                // A new collection replaces the old one on each call, so the bound view only picks
                // it up through the notification raised at the end.
                _currentDetailPriceInfo = new ObservableCollection<ItemPricesInfo>();
                
                // Items with no key, a missing item or a service item get no rows. The collection
                // is still published empty, which clears any rows from a previous detail.
                if ((this.CurrentDetail.Item != null)
                    && (!String.IsNullOrEmpty(this.CurrentDetail.Item.KeyId))
                    && (this.CurrentDetail.Item.ItemType != (int) ItemType.Service))
                {
                    decimal currentDetailNetPrice, currentDetailTaxIncludedPrice;
                    GetCurrentDetailCostPrices(out currentDetailNetPrice, out currentDetailTaxIncludedPrice);

                    // Purchase Price
                    if (this.CanViewCostPrice)
                    {
                        // Cost row, PriceLine 0, added only when cost prices may be viewed.
                        // Without it the grid holds five rows. NewPrice carries the cost basis and
                        // Price the item's stored purchase price, each taken tax-included or net
                        // according to the toggle.
                        _currentDetailPriceInfo.Add(new ItemPricesInfo
                                                        {
                                                            KeyId = this.CurrentDetail.Item.KeyId,
                                                            PriceLine = 0,
                                                            FieldCaption = Language.Translate(33612),
                                                            NewPrice = _hasTaxIncludedPricesInfo ? currentDetailTaxIncludedPrice : currentDetailNetPrice,
                                                            Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.PurchasePrice : this.CurrentDetail.Item.PurchaseNetPrice
                                                        });
                    }


                    // Selling-price level 1. Price follows the toggle, but CurrentMargin always
                    // compares the stored net price with the stored purchase net price, so it does
                    // not change when the toggle flips.
                    ItemPricesInfo itemPricesInfo = new ItemPricesInfo();
                    itemPricesInfo.KeyId = this.CurrentDetail.Item.KeyId;
                    itemPricesInfo.PriceLine = 1;
                    itemPricesInfo.FieldCaption = Language.Translate(33613);
                    itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice1 : this.CurrentDetail.Item.NetPrice1;
                    itemPricesInfo.CurrentMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice1, this.CurrentDetail.Item.PurchaseNetPrice);
                    itemPricesInfo.MarginRef = this.CurrentDetail.Item.MarginRef1;
                    
                    // NewMargin is filled only when the detail's net price differs from the stored
                    // purchase net price. When they match, the row keeps whatever default
                    // NewMargin the type gives it.
                    if (this.CurrentDetail.NetPrice() != this.CurrentDetail.Item.PurchaseNetPrice)
                    {
                        itemPricesInfo.NewMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice1, currentDetailNetPrice);
                    }

                    _currentDetailPriceInfo.Add(itemPricesInfo);
                    
                    // Levels 2 to 5 repeat the level-1 pattern with their own NetPrice,
                    // RetailPrice and MarginRef fields.
                    itemPricesInfo = new ItemPricesInfo();
                    itemPricesInfo.KeyId = this.CurrentDetail.Item.KeyId;
                    itemPricesInfo.PriceLine = 2;
                    itemPricesInfo.FieldCaption = Language.Translate(33614);
                    itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice2 : this.CurrentDetail.Item.NetPrice2;
                    itemPricesInfo.CurrentMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice2, this.CurrentDetail.Item.PurchaseNetPrice);
                    itemPricesInfo.MarginRef = this.CurrentDetail.Item.MarginRef2;

                    // When the cost basis equals the stored purchase net price, this row gets no
                    // new margin, because nothing has changed to recompute against.
                    if (currentDetailNetPrice != this.CurrentDetail.Item.PurchaseNetPrice)
                    {
                        itemPricesInfo.NewMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice2, currentDetailNetPrice);
                    }

                    _currentDetailPriceInfo.Add(itemPricesInfo);
                    
                    itemPricesInfo = new ItemPricesInfo();
                    itemPricesInfo.KeyId = this.CurrentDetail.Item.KeyId;
                    itemPricesInfo.PriceLine = 3;
                    itemPricesInfo.FieldCaption = Language.Translate(33615);
                    itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice3 : this.CurrentDetail.Item.NetPrice3;
                    itemPricesInfo.CurrentMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice3, this.CurrentDetail.Item.PurchaseNetPrice);
                    itemPricesInfo.MarginRef = this.CurrentDetail.Item.MarginRef3;

                    if (currentDetailNetPrice != this.CurrentDetail.Item.PurchaseNetPrice)
                    {
                        itemPricesInfo.NewMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice3, currentDetailNetPrice);
                    }

                    _currentDetailPriceInfo.Add(itemPricesInfo);
                    
                    itemPricesInfo = new ItemPricesInfo();
                    itemPricesInfo.KeyId = this.CurrentDetail.Item.KeyId;
                    itemPricesInfo.PriceLine = 4;
                    itemPricesInfo.FieldCaption = Language.Translate(33616);
                    itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice4 : this.CurrentDetail.Item.NetPrice4;
                    itemPricesInfo.CurrentMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice4, this.CurrentDetail.Item.PurchaseNetPrice);
                    itemPricesInfo.MarginRef = this.CurrentDetail.Item.MarginRef4;

                    if (currentDetailNetPrice != this.CurrentDetail.Item.PurchaseNetPrice)
                    {
                        itemPricesInfo.NewMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice4, currentDetailNetPrice);
                    }

                    _currentDetailPriceInfo.Add(itemPricesInfo);

                    itemPricesInfo = new ItemPricesInfo();
                    itemPricesInfo.KeyId = this.CurrentDetail.Item.KeyId;
                    itemPricesInfo.PriceLine = 5;
                    itemPricesInfo.FieldCaption = Language.Translate(33617);
                    itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice5 : this.CurrentDetail.Item.NetPrice5;
                    itemPricesInfo.CurrentMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice5, this.CurrentDetail.Item.PurchaseNetPrice);
                    itemPricesInfo.MarginRef = this.CurrentDetail.Item.MarginRef5;

                    if (currentDetailNetPrice != this.CurrentDetail.Item.PurchaseNetPrice)
                    {
                        itemPricesInfo.NewMargin = Calculate.CalculateMargin(this.CurrentDetail.Item.NetPrice5, currentDetailNetPrice);
                    }

                    _currentDetailPriceInfo.Add(itemPricesInfo);
                }

                // Raised even when no rows were added, so the view always refreshes to the freshly
                // created collection.
                RaisePropertyChanged("CurrentDetailPriceInfo");
            }
        }

        /// <summary>
        /// Called when the tax toggle changes. Refreshes each row's displayed Price for the chosen
        /// mode and recomputes new prices from NewMargin against the matching cost basis. It does
        /// nothing until RaisePricesValues has produced rows.
        /// </summary>
        public void UpdatePricesInfo()
        {
            if ((_currentDetailPriceInfo != null) && (_currentDetailPriceInfo.Count > 0))
            {
                decimal newPrice, currentDetailTaxIncludedPrice;
                // newPrice receives the net cost basis here, not a selling price; the name is kept
                // for use in the switch below.
                GetCurrentDetailCostPrices(out newPrice, out currentDetailTaxIncludedPrice);
                
                foreach (ItemPricesInfo itemPricesInfo in _currentDetailPriceInfo)
                {
                    switch (itemPricesInfo.PriceLine)
                    {
                        case 0:
                            // The cost row refreshes both its new value and its stored purchase
                            // price, since both depend on the toggle.
                            itemPricesInfo.NewPrice = _hasTaxIncludedPricesInfo ? currentDetailTaxIncludedPrice : newPrice;
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.PurchasePrice : this.CurrentDetail.Item.PurchaseNetPrice;
                            break;
                        case 1:
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice1 : this.CurrentDetail.Item.NetPrice1;
                            break;
                        case 2:
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice2 : this.CurrentDetail.Item.NetPrice2;
                            break;
                        case 3:
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice3 : this.CurrentDetail.Item.NetPrice3;
                            break;
                        case 4:
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice4 : this.CurrentDetail.Item.NetPrice4;
                            break;
                        case 5:
                            itemPricesInfo.Price = _hasTaxIncludedPricesInfo ? this.CurrentDetail.Item.RetailPrice5 : this.CurrentDetail.Item.NetPrice5;
                            break;
                    }
                    
                    // Rows with no positive NewPrice are left alone, so levels the user never
                    // priced stay empty. Only rows with a positive NewPrice are recomputed from
                    // their margin in the current mode.
                    if (itemPricesInfo.NewPrice > decimal.Zero)
                    {
                        if (_hasTaxIncludedPricesInfo)
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, currentDetailTaxIncludedPrice);
                        }
                        else
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, newPrice);
                        }
                    }
                }

                RaisePropertyChanged("CurrentDetailPriceInfo");
            }
        }

        /// <summary>
        /// Sets every selling row's new margin back to its current margin and derives the new price
        /// from that margin against the cost basis. For example, a level whose current margin was
        /// measured on the old purchase price gets a new price that keeps the same margin on the
        /// new cost.
        /// </summary>
        public void CalculateByCurrentMargin()
        {
            if ((_currentDetailPriceInfo != null) && (_currentDetailPriceInfo.Count > 0))
            {
                decimal currentDetailNetPrice, currentDetailTaxIncludedPrice;
                GetCurrentDetailCostPrices(out currentDetailNetPrice, out currentDetailTaxIncludedPrice);

                foreach (ItemPricesInfo itemPricesInfo in _currentDetailPriceInfo)
                {
                    // Row 0 is the cost row, which has no margin of its own, so it is skipped.
                    if (itemPricesInfo.PriceLine != 0)
                    {
                        itemPricesInfo.NewMargin = itemPricesInfo.CurrentMargin;

                        if (_hasTaxIncludedPricesInfo)
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, currentDetailTaxIncludedPrice);
                        }
                        else
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, currentDetailNetPrice);
                        }
                    }
                }

                RaisePropertyChanged("CurrentDetailPriceInfo");
            }
        }

        /// <summary>
        /// Same as CalculateByCurrentMargin, but each selling row's new margin comes from its
        /// reference margin (MarginRef) instead.
        /// </summary>
        public void CalculateByMarginRef()
        {
            if ((_currentDetailPriceInfo != null) && (_currentDetailPriceInfo.Count > 0))
            {
                decimal currentDetailNetPrice, currentDetailTaxIncludedPrice;
                GetCurrentDetailCostPrices(out currentDetailNetPrice, out currentDetailTaxIncludedPrice);
                
                foreach (ItemPricesInfo itemPricesInfo in _currentDetailPriceInfo)
                {
                    if (itemPricesInfo.PriceLine != 0)
                    {
                        itemPricesInfo.NewMargin = itemPricesInfo.MarginRef;

                        if (_hasTaxIncludedPricesInfo)
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, currentDetailTaxIncludedPrice);
                        }
                        else
                        {
                            itemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(itemPricesInfo.NewMargin, currentDetailNetPrice);
                        }
                    }
                }

                RaisePropertyChanged("CurrentDetailPriceInfo");
            }
        }

        /// <summary>
        /// Recomputes only the selected row's new price from its new margin, against the cost basis
        /// for the current toggle. SelectedItemPricesInfo must be non-null. No change notification
        /// is raised here.
        /// </summary>
        public void UpdateNewPrice()
        {
            decimal newPrice, currentDetailTaxIncludedPrice;
            GetCurrentDetailCostPrices(out newPrice, out currentDetailTaxIncludedPrice);

            if (_hasTaxIncludedPricesInfo)
            {
                SelectedItemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(SelectedItemPricesInfo.NewMargin, currentDetailTaxIncludedPrice);
            }
            else
            {
                SelectedItemPricesInfo.NewPrice = Calculate.CalculatePriceByPercentage(SelectedItemPricesInfo.NewMargin, newPrice);
            }
        }

        /// <summary>
        /// Inverse of UpdateNewPrice: derives the selected row's new margin from its new price
        /// against the same cost basis, so editing either column keeps the other consistent.
        /// </summary>
        public void UpdateNewMargin()
        {
            decimal newPrice, currentDetailTaxIncludedPrice;
            GetCurrentDetailCostPrices(out newPrice, out currentDetailTaxIncludedPrice);

            if (_hasTaxIncludedPricesInfo)
            {
                SelectedItemPricesInfo.NewMargin = Calculate.CalculateMargin(SelectedItemPricesInfo.NewPrice, currentDetailTaxIncludedPrice);
            }
            else
            {
                SelectedItemPricesInfo.NewMargin = Calculate.CalculateMargin(SelectedItemPricesInfo.NewPrice, newPrice);
            }
        }

        /// <summary>
        /// Null until RaisePricesValues first runs with the panel visible; bindings must cope with
        /// a null collection.
        /// </summary>
        public ObservableCollection<ItemPricesInfo> CurrentDetailPriceInfo
        {
            get { return _currentDetailPriceInfo; }
        }

        /// <summary>
        /// After a yes/no confirmation, writes the grid's new prices into the item. The item is
        /// taken from the global item cache when present, or else from the detail itself if the
        /// detail is marked Modified.
        /// </summary>
        public void ApplyNewPrices()
        {
            if (this.CurrentDetail != null && !String.IsNullOrEmpty(this.CurrentDetail.ItemKeyId))
            {
                if (MessageDispatcher.Show(Language.Translate(42344), Language.Translate(42156), MessageButton.YesNo,
                        MessageImage.Question) == MessageResult.Yes)
                {
                    ItemBE itemData = null;
                    bool exists = false;
                    // A cached item is worked on through the value returned by Clone. The detail's
                    // Item is only replaced after UpdateItemsPrices reports success.
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(this.CurrentDetail.ItemKeyId))
                    {
                        itemData = GlobalVars.GlobalDictionaryItems[this.CurrentDetail.ItemKeyId].Clone();
                        exists = true;
                    }
                    else if (this.CurrentDetail.ObjectStatus.HasFlag(RalnoRa.Utils.ObjectStatus.Modified))
                    {
                        // Not cached but modified: the detail's own Item is edited in place. When
                        // neither case applies, itemData stays null and nothing is written.
                        itemData = this.CurrentDetail.Item;
                    }

                    if (itemData != null && (_currentDetailPriceInfo != null && _currentDetailPriceInfo.Count > 0))
                    {
                        foreach (ItemPricesInfo itemPricesInfo in _currentDetailPriceInfo)
                        {
                            switch (itemPricesInfo.PriceLine)
                            {
                                // The cost row writes the cost basis into the item's purchase net
                                // and tax-included prices, whatever the row's NewPrice shows.
                                case 0:
                                    decimal newPrice, currentDetailTaxIncludedPrice;
                                    GetCurrentDetailCostPrices(out newPrice, out currentDetailTaxIncludedPrice);

                                    itemData.PurchaseNetPrice = newPrice;
                                    itemData.PurchasePrice = currentDetailTaxIncludedPrice;
                                    break;
                                case 1:
                                    // A level is written only when its new price is positive. The
                                    // price entered in the current mode is stored as-is, and the
                                    // other one is derived with the detail item's TaxRate. For
                                    // example, tax-included 123 at rate 23 gives net 100.
                                    if (itemPricesInfo.NewPrice > decimal.Zero)
                                    {
                                        if (_hasTaxIncludedPricesInfo)
                                        {
                                            itemData.NetPrice1 = CalculateNetPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                            itemData.RetailPrice1 = itemPricesInfo.NewPrice;
                                        }
                                        else
                                        {
                                            itemData.NetPrice1 = itemPricesInfo.NewPrice;
                                            itemData.RetailPrice1 = CalculateTaxIncludedPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                        }

                                        // MarginRef is copied back from the row, which keeps the
                                        // value loaded from the item unless the row was changed.
                                        itemData.MarginRef1 = itemPricesInfo.MarginRef;
                                    }

                                    break;
                                case 2:
                                    if (itemPricesInfo.NewPrice > decimal.Zero)
                                    {
                                        if (_hasTaxIncludedPricesInfo)
                                        {
                                            itemData.NetPrice2 = CalculateNetPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                            itemData.RetailPrice2 = itemPricesInfo.NewPrice;
                                        }
                                        else
                                        {
                                            itemData.NetPrice2 = itemPricesInfo.NewPrice;
                                            itemData.RetailPrice2 = CalculateTaxIncludedPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                        }

                                        itemData.MarginRef2 = itemPricesInfo.MarginRef;
                                    }

                                    break;
                                case 3:
                                    if (itemPricesInfo.NewPrice > decimal.Zero)
                                    {
                                        if (_hasTaxIncludedPricesInfo)
                                        {
                                            itemData.NetPrice3 = CalculateNetPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                            itemData.RetailPrice3 = itemPricesInfo.NewPrice;
                                        }
                                        else
                                        {
                                            itemData.NetPrice3 = itemPricesInfo.NewPrice;
                                            itemData.RetailPrice3 = CalculateTaxIncludedPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                        }

                                        itemData.MarginRef3 = itemPricesInfo.MarginRef;
                                    }

                                    break;
                                case 4:
                                    if (itemPricesInfo.NewPrice > decimal.Zero)
                                    {
                                        if (_hasTaxIncludedPricesInfo)
                                        {
                                            itemData.NetPrice4 = CalculateNetPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                            itemData.RetailPrice4 = itemPricesInfo.NewPrice;
                                        }
                                        else
                                        {
                                            itemData.NetPrice4 = itemPricesInfo.NewPrice;
                                            itemData.RetailPrice4 = CalculateTaxIncludedPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                        }

                                        itemData.MarginRef4 = itemPricesInfo.MarginRef;
                                    }

                                    break;
                                case 5:
                                    if (itemPricesInfo.NewPrice > decimal.Zero)
                                    {
                                        if (_hasTaxIncludedPricesInfo)
                                        {
                                            itemData.NetPrice5 = CalculateNetPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                            itemData.RetailPrice5 = itemPricesInfo.NewPrice;
                                        }
                                        else
                                        {
                                            itemData.NetPrice5 = itemPricesInfo.NewPrice;
                                            itemData.RetailPrice5 = CalculateTaxIncludedPrice(itemPricesInfo.NewPrice, this.CurrentDetail.Item.TaxRate);
                                        }

                                        itemData.MarginRef5 = itemPricesInfo.MarginRef;
                                    }

                                    break;
                            }
                        }

                        // Only cached items are persisted through ItemPresenter. On success the
                        // detail takes the updated item, the grid is rebuilt and a confirmation
                        // message is shown. On failure the detail and grid stay untouched.
                        if (exists)
                        {
                            var itemPresenter = new ItemPresenter();
                            if (itemPresenter.UpdateItemsPrices(itemData))
                            {
                                this.CurrentDetail.Item = itemData;
                                RaisePricesValues();
                                MessageDispatcher.ViewMessage(Language.Translate(42156),
                                    Language.Translate(42345));
                            }
                        }
                        else
                        {
                            // The detail's own item was edited directly above, so only the grid
                            // needs rebuilding.
                            RaisePricesValues();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds tax and rounds to the currency's item decimal places, with midpoints rounded away
        /// from zero. Example: 100 at 23 gives 100 × 1.23 = 123. With two places, 10.005 becomes
        /// 10.01, not 10.00.
        /// </summary>
        public decimal CalculateTaxIncludedPrice(decimal value, decimal itemTax)
        {
            value = Math.Round(value * (decimal.One + (itemTax / new Decimal(100))), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            return value;
        }

        /// <summary>
        /// Removes tax by dividing by (1 + tax/100) with the same rounding. Example: 123 at 23
        /// gives 123 / 1.23 = 100. Rounding means a net-to-gross-to-net round trip may not return
        /// the exact starting value.
        /// </summary>
        public decimal CalculateNetPrice(decimal value, decimal itemTax)
        {
            value = Math.Round(value / (decimal.One + (itemTax / new Decimal(100))), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            return value;
        }
        #endregion

        /// <summary>
        /// True only when the module is active and the manager reports CanBeExecute.
        /// </summary>
        public bool ShowB2BInfoPanel
        {
            get { return ZENSALIAManager.IsActiveModule && _zensaLiaManager.CanBeExecute; }
        }

        /// <summary>
        /// Returns NotEligibleToSend without consulting the manager whenever the panel is not
        /// shown.
        /// </summary>
        public B2BDocumentStatus B2BDocumentStatus
        {
            get
            {
                if (!ShowB2BInfoPanel) return B2BDocumentStatus.NotEligibleToSend;

                return _zensaLiaManager.GetDocumentStatus(_presenter.CurrentDocument);
            }
        }

        /// <summary>
        /// Clears registry selections that point at Entity-typed extra tables. The header selection
        /// is set to null. Detail registries keep their entries but have their Id reset to 0.
        /// </summary>
        private void ResetExtraTableRegistries()
        {
            // A header table whose Guid is "-1" is left alone, as is any table bound to a type
            // other than Entity.
            if (_selectedHeaderRelatedExtraTable != null && _selectedHeaderRelatedExtraTable.Guid != "-1" && _selectedHeaderRelatedExtraTable.TypeName == typeof (Entity).Name)
            {
                this.SelectedHeaderRelatedRegistry = null;
            }
                
            if (_selectedDetailRelatedExtraTables != null && _selectedDetailRelatedExtraTables.Count > 0)
            {
                foreach (KeyValuePair<string, ExtraTablesAndFieldsSettings> kv in _selectedDetailRelatedExtraTables)     
                {
                    if (kv.Value != null && kv.Value.TypeName == typeof(Entity).Name)
                    {
                        if (_selectedDetailRelatedRegistries.ContainsKey(kv.Key))
                        {
                            var registry = _selectedDetailRelatedRegistries[kv.Key];
                            if (registry != null)
                            {
                                // The registry object stays in the dictionary with Id 0, rather
                                // than being removed, so the detail keeps its table association.
                                registry.Id = 0;
                            }
                        }
                    }
                }

                // Notified only when detail tables exist; with none, there is nothing to refresh.
                this.RaisePropertyChanged("SelectedDetailRegistryId");
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: the entity's VAT differs from the fixed value,
        /// or the document type is global; the client country code is 351; the transportation web
        /// service is enabled; the document type is a shipment document; and the entity's
        /// HoldingTaxType is 1.
        /// </summary>
        private bool ShowFinalConsumerWarningForShipmentDocument()
        {
            if (this._presenter.CurrentDocument.Entity.Vat != "999999990" || this._presenter.CurrentDocument.TypeEntity.GlobalDocument)
            {
                if (SolroMex.ClientCountryCode == 351 && GlobalVars.GlobalXConfigBE.UseTransportationWS && this._presenter.CurrentDocument.TypeEntity.IsShipmentDocument())
                {
                    // Any HoldingTaxType other than 1 gives false even when every other condition
                    // holds.
                    bool flag = _presenter.CurrentDocument.Entity.HoldingTaxType == 1;
                    return flag;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Points the detail extra fields at the new detail and restores that detail's extra-table
        /// and registry selection, keyed by the detail's Guid string. It reads this.CurrentDetail,
        /// so it must run after DetailManager.Init has made the detail current.
        /// </summary>
        private void CurrentDetailUpdated(SalesDocumentDetail detail)
        {
            DetailExtraFields.Detail = detail;
            if (detail != null)
            {
                // Detail with no stored table entry: the else branch clears the selected table.
                if (_selectedDetailRelatedExtraTables.ContainsKey(this.CurrentDetail.Guid.ToString()))
                {
                    _selectedDetailRelatedExtraTable = _selectedDetailRelatedExtraTables[this.CurrentDetail.Guid.ToString()];

                    if (_selectedDetailRelatedRegistries.ContainsKey(this.CurrentDetail.Guid.ToString()))
                    {
                        SelectedDetailRelatedRegistry = _selectedDetailRelatedRegistries[this.CurrentDetail.Guid.ToString()];
                    }
                    else
                    {
                        SelectedDetailRelatedRegistry = null;
                    }

                    // A stored entry whose table is null falls back to the first configured detail
                    // table, when any exist.
                    if (_selectedDetailRelatedExtraTable == null && _extraDetailTablesSettings != null && _extraDetailTablesSettings.Count > 0)
                    {
                        _selectedDetailRelatedExtraTable = _extraDetailTablesSettings[0];
                    }

                    // The field was assigned directly, bypassing the property setter, so the
                    // change is announced here by hand.
                    RaisePropertyChanged("SelectedDetailRelatedExtraTable");
                }
                else
                {
                    SelectedDetailRelatedExtraTable = null;
                }
                
                // Document extensions hear about selection changes only for non-null details.
                DocumentExtensionManager.SelectedDetailChanged(detail);
            }
            else
            {
                SelectedDetailRelatedExtraTable = null;
            }
        }

        /// <summary>
        /// Removes every New-state detail except the last one, then selects the last detail if it
        /// is New. Otherwise it hands over to DetailManager.Init(true, true). Example: [Saved, New,
        /// New] becomes [Saved, New], and that last New detail becomes current.
        /// </summary>
        public void SelectNewDetail()
        {
            SalesDocumentDetail detail;
            ObservableCollection<SalesDocumentDetail> details = _presenter.SalesManager.CurrentDocument.Details;
            if (details.Count > 0)
            {
                // Walks backwards from the second-to-last index, so RemoveAt never shifts an index
                // still to be visited and the last detail is never removed here.
                for (int i = details.Count - 2; i >= 0; i--)
                {
                    if (details[i].State == DetailStateType.New)
                    {
                        details.RemoveAt(i);        
                    }
                }

                // The list cannot be empty here, because the loop never removes the last element.
                detail = details[details.Count - 1];
                if (detail.State == DetailStateType.New)
                {
                    CurrentDetail = detail;
                    return;
                }
                // Reached when the last detail is not New; an empty list goes to the same call
                // through the else branch.
                _presenter.SalesManager.DetailManager.Init(true, true);
            }
            else
            {
                _presenter.SalesManager.DetailManager.Init(true, true);
            }
            
        }

        /// <summary>
        /// Getter returns null when there is no presenter. The setter re-initialises the detail
        /// manager for null, or for a detail not equal to the current one. An equal detail skips
        /// Init and CurrentDetailUpdated but still runs every notification below.
        /// </summary>
        public SalesDocumentDetail CurrentDetail
        {
            get
            {
                if (_presenter != null)
                {
                    return _presenter.SalesManager.DetailManager.CurrentDetail;
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    // Null is passed to Init without calling CurrentDetailUpdated, so extra-table
                    // selections are not touched on this path.
                    _presenter.SalesManager.DetailManager.Init(value, false, true);
                }
                else
                {
                    if (_presenter.SalesManager.DetailManager.CurrentDetail == null || !value.Equals(_presenter.SalesManager.DetailManager.CurrentDetail))
                    {
                       _presenter.SalesManager.DetailManager.Init(value, false, true);
                       CurrentDetailUpdated(value);                
                    }
                }

                // These notifications and the grid rebuild run on every assignment, even when the
                // same detail is assigned again.
                RaisePropertyChanged("ItemStockData");

                RaisePropertyChanged("LastPurchaseItemInfo");
                RaisePropertyChanged("CurrentDetailProfitValue");
                RaisePropertyChanged("CurrentDetailProfitRate");
                // Rebuilds the price grid for the newly current detail. This is what keeps
                // CurrentDetailPriceInfo in step with detail selection.
                RaisePricesValues();

                _detailExtraFields.Detail = value;
                RaisePropertyChanged("CurrentDetail");
                RaisePropertyChanged("NewItemButtonLabel");
                RaisePropertyChanged("CurrentDetail.ItemKeyId");
                RaisePropertyChanged("DetailExtraFields.EntityKeysValues");
                RaisePropertyChanged("BindingDetailGroupLabel");
            }
        }

        /// <summary>
        /// Getter maps no detail, or a null key, to an empty string. The setter writes straight to
        /// the current detail.
        /// </summary>
        public string CurrentDetailItemKeyId
        {
            get
            {
                return this.CurrentDetail != null && this.CurrentDetail.ItemKeyId != null
                           ? this.CurrentDetail.ItemKeyId
                           : string.Empty;
            }
            set
            {
                this.CurrentDetail.ItemKeyId = value;
            }
        }
        
        /// <summary>
        /// Translated prefix followed by the item key, which is empty when no detail is selected.
        /// </summary>
        public String BindingDetailGroupLabel
        {
            get
            {
                return Language.Translate(35599) + this.CurrentDetailItemKeyId;
            }
        }
        
        /// <summary>
        /// Builds a new list on each read. The first entry is a zero-rate item with Id 0, followed
        /// by taxes grouped for the document's region.
        /// </summary>
        public List<XConfigTaxesBE> AvailableTaxList
        {
            get
            {
                int regionId = 0;
                List<int> taxCode = new List<int>();
                List<XConfigTaxesBE> taxList = new List<XConfigTaxesBE>();

                // This zero entry is always first, even when the region has no tax groups.
                var tx = new XConfigTaxesBE()
                    {
                        Id = 0,
                        Tax = decimal.Zero,
                        Description = Language.Translate(32258),
                    };

                taxList.Add(tx);

                // The document's own tax region wins when it has a positive Id; otherwise the
                // global configured region is used.
                if (_presenter.SalesManager.CurrentDocument.TaxRegion != null && _presenter.SalesManager.CurrentDocument.TaxRegion.Id > 0)
                {
                    regionId = _presenter.SalesManager.CurrentDocument.TaxRegion.Id;
                }
                else
                {
                    regionId = GlobalVars.GlobalXConfigBE.RegionId;
                }

                foreach (XConfigTaxesBE gxcTaxeBE in GlobalVars.GlobalListTaxes)
                {
                    foreach (XConfigTaxGroupBE gxcTaxGroupBE in GlobalVars.GlobalListTaxesGroups)
                    {
                        // A tax is added once per distinct TaxCodeId in the region, and the first
                        // tax met for a code wins. Example: groups (tax 1, code 10), (tax 2, code
                        // 10) and (tax 2, code 11) add tax 1 for code 10 and tax 2 for code 11.
                        if (gxcTaxGroupBE.TaxId == gxcTaxeBE.Id && gxcTaxGroupBE.RegionId == regionId && !taxCode.Contains(gxcTaxGroupBE.TaxCodeId))
                        {
                            taxCode.Add(gxcTaxGroupBE.TaxCodeId);
                            taxList.Add(gxcTaxeBE.Clone());
                        }
                    }
                }

                return taxList;
            }
        }

        /// <summary>
        /// Getter returns the customer's country and its name from Countries, or falls back to the
        /// client's own country code when the customer's country is missing or not listed.
        /// </summary>
        public KeyValuePair<string, string> CustomerCountryCode
        {
            get
            {
                // A null or empty country is looked up as an empty string, so it takes the
                // fallback path instead of throwing.
                if (!Countries.TryGetValue((string.IsNullOrEmpty(this.Model.Entity.Country) ? "" : this.Model.Entity.Country), out _))
                {
                    return new KeyValuePair<string, string>(Localization.GetCountryCode(SolroMex.ClientCountryCode), Countries[Localization.GetCountryCode(SolroMex.ClientCountryCode)]);
                }

                return new KeyValuePair<string, string>(this.Model.Entity.Country, Countries[this.Model.Entity.Country]);
            }
            set
            {
                // With a VAT present, the new country is accepted only if the VAT validates for
                // it. On failure a message is shown, the VAT is cleared and the country is left
                // unchanged.
                if (!string.IsNullOrEmpty(this.CustomerVat) && !FunctionValidation.ValidateVat(this.CustomerVat, value.Key))
                {
                    MessageDispatcher.Show(Language.Translate(33811));
                    this.CustomerVat = string.Empty;
                }
                else
                {
                    _presenter.CurrentDocument.Entity.Country = value.Key;
                }
                
                // Both notifications fire whether or not the country changed, so the postal-code
                // pattern is re-read in either case.
                RaisePropertyChanged("CustomerCountryCode");
                RaisePropertyChanged("PostalCodeRegex");
            }
        }
    }
}
