/*
 * Keeps the lines of a document being built in memory as three lists (grouped, original and new)
 * and works out its figures from them on every read: subtotal, header discount, taxes, service
 * tax, shipping, fee and cashier totals, item count and a per-tax breakdown. Several totals read
 * only the grouped list and leave out lines keyed "9017" and items that the global item dictionary
 * marks as informative or undeductable eco tax. Those totals then apply
 * GlobalVars.GlobalDiscountPercentage to everything except shipment costs, payment fees and
 * cashier movements. The "Virtual" figures add the _grand* accumulators to the current list's
 * values. Nothing is cached, so every figure follows the current global discount, currency and
 * item dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Timers;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        /// <summary>
        /// Shared instance created lazily by GetInstance; instances built with the public
        /// constructor are separate and do not share its lists.
        /// </summary>
        private static DocumentControllerBO _instance;

        /// <summary>
        /// Lines the totals read; Count, SubTotal, the taxes and discounts all come from this list.
        /// </summary>
        private List<DocumentBodyBE> _groupedList;
        /// <summary>
        /// Counted by CountVirtualList and exposed or replaced wholesale through OriginalList.
        /// </summary>
        private List<DocumentBodyBE> _originalList;
        /// <summary>
        /// Lines returned by NewList and counted by CountNew; VirtualTotal also reads it for
        /// eco-tax lines not yet in the grouped list.
        /// </summary>
        private List<DocumentBodyBE> _newList;

        private Dictionary<string, PromoItemBE> B_itemToApplyDiscount;
        
        private DocumentBodyBE _lastGroupedBody;

        public event EventHandler<EventArgs> ListChanged;
        /// <summary>
        /// Checks for null first, so raising with no subscribers does nothing; OnItemAdded and
        /// OnItemRemoved follow the same pattern.
        /// </summary>
        private void OnListChanged(object sender, EventArgs args)
        {
            if (ListChanged != null)
                ListChanged(sender, args);
        }

        public delegate void EventHandlerItemAdded(DocumentBodyBO documentBodyBO, DocumentBodyBE body, ItemBE item);
        public event EventHandlerItemAdded ItemAdded;

        private void OnItemAdded(DocumentBodyBO documentBodyBO, DocumentBodyBE body, ItemBE item)
        {
            if (ItemAdded != null)
                ItemAdded(documentBodyBO, body, item);
        }

        public delegate void EventHandlerItemRemoved(DocumentBodyBO documentBodyBO, DocumentBodyBE body);
        public event EventHandlerItemRemoved ItemRemoved;

        private void OnItemRemoved(DocumentBodyBO documentBodyBO, DocumentBodyBE body)
        {
            if (ItemRemoved != null)
                ItemRemoved(documentBodyBO, body);
        }

        /// <summary>
        /// These accumulators are added on top of the grouped list's own figures by the matching
        /// Virtual* properties (for example VirtualSubTotal = _grandSubtotal + SubTotal).
        /// </summary>
        private decimal _grandTotal;

        private decimal _grandSubtotal;

        private decimal _grandTotalTaxes;

        private decimal _grandTotalDiscounts;

        private decimal _grandTotalServiceTaxes;

        private decimal _grandTipValue;

        private bool _useGrandValues = true;

        /// <summary>
        /// Zero or negative means "not set": CurrentUserId then falls back to the global employee
        /// number.
        /// </summary>
        private int _currentUserId;
        private Entity _currentCustomer;

        /// <summary>
        /// Get/Set the instance of DocumentControllerBO
        /// </summary>
        /// <returns></returns>
        public static DocumentControllerBO GetInstance()
        {
            // Creates the instance on first call and returns the same object afterwards, so every
            // caller shares the same lists and event subscribers.
            if (_instance == null)
            {
                _instance = new DocumentControllerBO();
            }
            return _instance;
        }

        /// <summary>
        /// Constructor of DocumentControllerBO.
        /// Initializes a List instance
        /// </summary>
        public DocumentControllerBO()
        {
            // All three lists start empty rather than null, so Count, CountNew and the LINQ totals
            // work on a fresh instance.
            _groupedList = new List<DocumentBodyBE>();
            _newList = new List<DocumentBodyBE>();
            _originalList = new List<DocumentBodyBE>();
        }

        /// <summary>
        /// Gets the current user ID. In the case of the waiters app, this would set. Otherwise, it gets the global one.
        /// </summary>
        public int CurrentUserId
        {
            get
            {
                // A value of 0 or below is treated as unset. For example, with _currentUserId = 0
                // and GlobalEmployeeNumber = 7, the getter returns 7.
                if (_currentUserId <= 0)
                    return GlobalVars.GlobalEmployeeNumber;
                else
                    return _currentUserId;
            }
            set { _currentUserId = value; }
        }

        /// <summary>
        /// Get the current customer. In the case of the waiters app, this would set. Otherwise, it gets the global one.
        /// </summary>
        public Entity CurrentCustomer
        {
            get
            {
                // Falls back first to GlobalVars.GlobalCustomer and then to the entity whose KeyId
                // is "0". SingleOrDefault returns null when there is no such entity and throws
                // when there is more than one.
                if (_currentCustomer == null)
                    return GlobalVars.GlobalCustomer == null
                        ? GlobalVars.GlobalListEntity.SingleOrDefault(o => o.KeyId == "0")
                        : GlobalVars.GlobalCustomer;
                else
                    return _currentCustomer;
            }
            set { _currentCustomer = value; }
        }

        /// <summary>
        /// Gets the document's count
        /// </summary>
        public int Count
        {
            get { return _groupedList.Count; }
        }

        /// <summary>
        /// Gets the original list count, optionally excluding complements.
        /// </summary>
        /// <returns></returns>
        public int CountVirtualList(bool excludeComplements = false)
        {
            // Counts _originalList, not the grouped list; with excludeComplements, ComplementMenu
            // lines are not counted.
            if (excludeComplements) return _originalList.Where(o => o.ItemType != (int)ItemTypes.ComplementMenu).Count();
            else return _originalList.Count();
        }

        /// <summary>gets the number of new items added to the client
        ///     
        /// </summary>
        public int CountNew
        {
            get { return _newList.Count; }
        }

        /// <summary>
        /// Get the list of ddocumentBody newly added.
        /// </summary>
        public List<DocumentBodyBE> NewList
        {
            // Returns the live list itself, so callers that add to or remove from it change this
            // controller's state directly.
            get { return _newList; }
        }

        /// <summary>
        /// The purpose of this is for the orders app so it can restore the user that first inserted the first line otherwise
        /// the user restored wont be the correct one and can be reset when doing two settlements to check the order and pay
        /// </summary>
        public int FirstCreationUserId
        {
            get
            {
                // Reads the first grouped line, so it requires at least one line; an empty list
                // throws ArgumentOutOfRangeException.
                return _groupedList[0].CreationUserId;
            }
        }

        /// <summary>
        /// Gets the total: subtotal - header discount + service tax
        /// </summary>
        public decimal Total
        {
            get
            {
                // For example, SubTotal 100, HeaderDiscount 9 and service tax 5 give 96.
                return (SubTotal - this.HeaderDiscount + TotalServiceTax);
            }
        }

        /// <summary>
        /// Builds one bucket per distinct (TaxId, TaxValue) pair, in order of first appearance,
        /// summing each line's discounted total. Unlike SubTotal, a line whose key is missing from
        /// the item dictionary is not skipped here.
        /// </summary>
        public List<DocumentBodyTotalByTaxWithTaxBE> GetTotalByTaxWithTax()
        {
            var list = new List<DocumentBodyTotalByTaxWithTaxBE>();

            for (var i = 0; i < _groupedList.Count; i++)
            {
                if (_groupedList[i].ItemKeyId == "9017") continue;
                // Lines keyed "9017" and items flagged as informative or undeductable eco tax do
                // not go into any tax bucket.
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(_groupedList[i].ItemKeyId) && (GlobalVars.GlobalDictionaryItems[_groupedList[i].ItemKeyId].IsInformativeEcoTax() || GlobalVars.GlobalDictionaryItems[_groupedList[i].ItemKeyId].IsUndeductableEcoTax())) continue;

                // If a bucket for this pair already exists, the line is added to it. For example,
                // two lines at tax 1 / 23 with totals 50 and 30 and a 10% discount give 45 + 27 =
                // 72.
                var index = this.GetTaxWithTaxListIndex(list, _groupedList[i].TaxId, _groupedList[i].TaxValue);
                if (index >= 0)
                {
                    decimal total = _groupedList[i].Total;
                    // Combo menus carry their children's totals as well, so the whole menu falls
                    // under the parent line's tax.
                    if (_groupedList[i].ItemType == (int)ItemTypes.ComboMenu || _groupedList[i].ItemType == (int)ItemTypes.CatalogComboMenu)
                        total += _groupedList[i].ChildrenMenu.Sum(x => x.Total);

                    // Shipment costs and payment fees are added at full value; all other lines are
                    // reduced by the global discount percentage.
                    if ((_groupedList[i].ItemType != (int)ItemTypes.ShipmentCost)
                        && _groupedList[i].ItemType != (int)ItemTypes.PaymentFee
                       )
                    {
                        list[index].Total += total - (total * (GlobalVars.GlobalDiscountPercentage / 100));
                    }
                    else
                    {
                        list[index].Total += total;
                    }

                    continue;
                }

                // New buckets are created only for positive tax ids, so a line with TaxId 0 or
                // less never matches a bucket and is left out.
                if (_groupedList[i].TaxId <= 0) continue;

                var taxWithTax = new DocumentBodyTotalByTaxWithTaxBE();
                taxWithTax.TaxId = _groupedList[i].TaxId;
                taxWithTax.TaxValue = _groupedList[i].TaxValue;
                decimal totalTemp = _groupedList[i].Total;
                if (_groupedList[i].ItemType == (int)ItemTypes.ComboMenu || _groupedList[i].ItemType == (int)ItemTypes.CatalogComboMenu)
                    totalTemp += _groupedList[i].ChildrenMenu.Sum(x => x.Total);

                if ((_groupedList[i].ItemType != (int)ItemTypes.ShipmentCost)
                        && _groupedList[i].ItemType != (int)ItemTypes.PaymentFee
                       )
                {
                    taxWithTax.Total = totalTemp - (totalTemp * (GlobalVars.GlobalDiscountPercentage / 100));
                }
                else
                {
                    taxWithTax.Total = totalTemp;
                }

                list.Add(taxWithTax);
            }

            return list;
        }

        /// <summary>
        /// Linear search on both tax id and tax value; returns -1 when no bucket matches, which
        /// tells the caller to create one.
        /// </summary>
        private int GetTaxWithTaxListIndex(List<DocumentBodyTotalByTaxWithTaxBE> list, int taxId, decimal taxValue)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].TaxId == taxId && list[i].TaxValue == taxValue) return i;
            }

            return -1;
        }

        public decimal VirtualTotal
        {
            get
            {
                // SubTotal excludes undeductable eco-tax lines, so they are added back here:
                // positive amounts are added and zero or negative amounts are subtracted by their
                // absolute value.
                decimal undeductableAmount = _groupedList.Where(x => GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax() && x.TotalAmount > 0).Sum(x => x.TotalAmount);
                // When KeepTableArrowOrders is off, eco-tax lines in the new list also count, but
                // only if no grouped line has the same Guid, so no line is counted twice.
                if (!IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders)
                {
                    undeductableAmount += _newList.Where(x => GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax() && x.TotalAmount > 0 && !_groupedList.Any(w => w.Guid == x.Guid)).Sum(x => x.TotalAmount);
                }

                decimal undeductableAmountNegative = _groupedList.Where(x => GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax() && x.TotalAmount <= 0).Sum(x => Math.Abs(x.TotalAmount));
                if (!IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders)
                {
                    undeductableAmountNegative += _newList.Where(x => GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax() && x.TotalAmount <= 0 && !_groupedList.Any(w => w.Guid == x.Guid)).Sum(x => Math.Abs(x.TotalAmount));
                }
                // For example, _grandTotal 50, Total 96, eco-tax lines of +2 (grouped) and +1 (new
                // only), and one of -0.5 give 50 + 96 + 3 - 0.5 = 148.5.
                return _grandTotal + this.Total + undeductableAmount - undeductableAmountNegative;
            }
        }

        /// <summary>
        /// Gets the documentFooterBody previously added on the datagridview documentBody (without taxes, without discounts)
        /// (without complement product)
        /// </summary>
        public decimal SubTotal
        {
            get
            {
                // Combo children are added through ChildrenMenu. A line whose item key is not in
                // GlobalDictionaryItems is left out of this sum entirely.
                return
                    _groupedList.Where(o => o.ItemKeyId != "9017" && GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax())
                        .Sum(o => o.Total + o.ChildrenMenu.Sum(m => m.Total));
            }
        }

        public decimal TotalWithoutAdvance
        {
            get
            {
                // Subtracts the sum of "9017" lines from Total. For example, Total 96 and advances
                // of 20 give 76.
                return Total - TotalNonFiscalAdvance;
            }
        }

        public decimal SubTotalWithoutEntrance
        {
            get
            {
                // Same filter as SubTotal, but lines keyed "9016" are also excluded.
                return _groupedList.Where(o => o.ItemKeyId != "9017" && o.ItemKeyId != "9016" && GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()).Sum(o => o.Total + o.ChildrenMenu.Sum(m => m.Total));
            }
        }

        public decimal VirtualSubTotal
        {
            // Adds the accumulated grand subtotal to the current list's SubTotal.
            get { return this._grandSubtotal + this.SubTotal; }
        }
        /// <summary>
        /// Gets the header (document body) discount
        /// </summary>
        public decimal HeaderDiscount
        {
            get
            {
                // The discount is applied only to the part of SubTotal that is not shipment,
                // cashier movement or payment fee, and the result is rounded to the currency's
                // decimals away from zero. For example, SubTotal 100, shipment 10, discount 10%
                // and 2 decimals give round(100 - 9) = 91, so the discount is 9.
                decimal newSubTotal = Math.Round(SubTotal - ((SubTotal - TotalShipmentCosts - TotalCashierMovement - TotalPaymentFees) * (GlobalVars.GlobalDiscountPercentage / 100)),
                        GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return SubTotal - newSubTotal;
            }
        }

        public decimal VirtualHeaderDiscount
        {
            get
            {
                // Same as HeaderDiscount, but the base includes _grandSubtotal; the shipment,
                // cashier and fee amounts taken out still come from the current list only.
                decimal newSubTotal = Math.Round(_grandSubtotal + SubTotal -
                        ((_grandSubtotal + SubTotal - TotalShipmentCosts - TotalCashierMovement - TotalPaymentFees) * (GlobalVars.GlobalDiscountPercentage / 100)),
                        GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return (_grandSubtotal + SubTotal) - newSubTotal;
            }
        }

        /// <summary>
        /// Gets the discounts of this instance.
        /// </summary>
        public decimal TotalDiscounts
        {
            get
            {
                // Sums each line's own discounts over the grouped list with no key or eco-tax
                // filter, and does not include the header discount percentage.
                return this._groupedList.Sum(o => o.TotalDiscounts);
            }
        }

        public decimal VirtualTotalDiscounts
        {
            get { return this._grandTotalDiscounts + this.TotalDiscounts; }
        }

        public decimal TotalTaxes
        {
            get
            {
                // Uses the same line filter as SubTotal and includes combo children's taxes.
                decimal taxes = _groupedList.Where(o => o.ItemKeyId != "9017" && GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()).Sum(o => o.TotalTaxes + o.ChildrenMenu.Sum(m => m.TotalTaxes));

                // Shipment and fee taxes keep their full value while the rest are reduced by the
                // discount percentage, with no rounding. For example, taxes 23, shipment taxes 2.3
                // and a 10% discount give 23 - 2.07 = 20.93.
                return taxes - ((taxes - this.TotalShipmentCostTaxes - this.TotalPaymentFeesTaxes) * (GlobalVars.GlobalDiscountPercentage / 100));
            }
        }
        public decimal TotalShipmentCostTaxes
        {
            get
            {
                // Uses the same eco-tax filter as TotalTaxes, so the amount taken back out above
                // matches what TotalTaxes included for these lines.
                return _groupedList.Where(o => o.ItemType == (int)ItemTypes.ShipmentCost && GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()).Sum(o => o.TotalTaxes + o.ChildrenMenu.Sum(m => m.TotalTaxes));
            }
        }
        public decimal TotalPaymentFeesTaxes
        {
            get
            {
                return _groupedList.Where(o => o.ItemType == (int)ItemTypes.PaymentFee && GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()).Sum(o => o.TotalTaxes + o.ChildrenMenu.Sum(m => m.TotalTaxes));
            }
        }

        public decimal VirtualTotalTaxes
        {
            // Adds the accumulated grand taxes to the current list's TotalTaxes.
            get { return this._grandTotalTaxes + this.TotalTaxes; }
        }

        /// <summary>
        /// Gets the total holding taxes of the document
        /// </summary>
        public decimal TotalHoldingTaxes
        {
            get
            {
                // Reading this property writes to the lines: each ServiceMenu line's
                // HoldingTaxValue and TotalHoldingTaxes are overwritten from CurrentCustomer.
                // Other lines contribute whatever TotalHoldingTaxes they already hold.
                return _groupedList.Select(o =>
                {
                    if (o.ItemType == (int)ItemTypes.ServiceMenu)
                    {
                        o.HoldingTaxValue = CurrentCustomer.HoldingTaxAmount;
                        // The tax is computed on the discounted income and rounded to currency
                        // decimals. For example, income 200, a 10% discount and a 15% holding rate
                        // give (200 - 20) * 0.15 = 27.
                        o.TotalHoldingTaxes = Math.Round((o.TotalIncome - (o.TotalIncome * (GlobalVars.GlobalDiscountPercentage / 100))) * (CurrentCustomer.HoldingTaxAmount / 100), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    }

                    return o;
                }).Sum(x => x.TotalHoldingTaxes);
            }
        }

        /// <summary>
        /// Recalcs the total service tax.
        /// </summary>
        /// <returns></returns>
        public decimal TotalServiceTax
        {
            get
            {
                // Delegates to the shared DocumentBodyBO instance, passing the grouped list and
                // three false flags; the value is recalculated on every read.
                return DocumentBodyBO.GetInstance().CalculateServiceTax(
                    this._groupedList, false, false, false);
            }
        }

        /// <summary>
        /// Gets the total shipmentcost value
        /// </summary>
        public decimal TotalShipmentCosts
        {
            get
            {
                decimal totalShipment = default(decimal);

                // Returns 0 when the list is null or empty; otherwise sums the stored Total of
                // ShipmentCost lines with no eco-tax filter.
                if (_groupedList != null && _groupedList.Count > 0)
                    totalShipment = _groupedList.Where(o => o.ItemType == (int)ItemTypes.ShipmentCost).Sum(o => o.Total);

                return totalShipment;
            }
        }

        /// <summary>
        /// Gets the total payment fee value
        /// </summary>
        public decimal TotalPaymentFees
        {
            get
            {
                decimal totalPaymentFee = default(decimal);

                if (_groupedList != null && _groupedList.Count > 0)
                    totalPaymentFee = _groupedList.Where(o => o.ItemType == (int)ItemTypes.PaymentFee).Sum(o => o.Total);

                return totalPaymentFee;
            }
        }

        private decimal TotalCashierMovement
        {
            get
            {
                decimal totalCashierMovement = default(decimal);
                // Income and cost movement lines are summed by their stored Total, so any signs
                // they carry are kept.
                if (_groupedList != null)
                    totalCashierMovement = _groupedList.Where(b => (b.ItemType == (int)ItemTypes.CashierMovementIncome || b.ItemType == (int)ItemTypes.CashierMovementCost)).Sum(b => b.Total);

                return totalCashierMovement;
            }
        }

        public decimal VirtualTotalServiceTax
        {
            get { return this._grandTotalServiceTaxes + this.TotalServiceTax; }
        }

        /// <summary>
        /// Gets the virtual total tip value.
        /// </summary>
        public decimal VirtualTotalTipValue
        {
            // Only the accumulated tip is held here; nothing in the grouped list adds to it.
            get { return this._grandTipValue; }
            set { this._grandTipValue = value; }
        }

        /// <summary>
        /// Gets or Sets the last documentBody added
        /// </summary>
        public DocumentBodyBE LastGroupedBody
        {
            get { return this._lastGroupedBody; }
            set { this._lastGroupedBody = value; }
        }

        /// <summary>
        /// Get total of NonFiscalAdvance
        /// </summary>
        public decimal TotalNonFiscalAdvance
        {
            get
            {
                // Lines keyed "9017" are the ones returned by NonFiscalAdvanceList and turned into
                // payment details by InvoicePaymentDetailsList.
                return _groupedList.Where(o => o.ItemKeyId == "9017").Sum(o => o.Total);
            }
        }

        public List<DocumentBodyBE> NonFiscalAdvanceList
        {
            get
            {
                return _groupedList.Where(o => o.ItemKeyId == "9017").ToList();
            }
        }

        /// <summary>
        /// Gets the item count
        /// </summary>
        public int ItemsCount
        {
            get
            {
                decimal iCount = default(decimal);

                if (_groupedList != null)
                {
                    foreach (DocumentBodyBE gItem in _groupedList)
                    {
                        // Multiple-quantity menus, shipment, holding tax, both economic tax types,
                        // discounts and comments are never counted; service lines are counted only
                        // when the IncludeServiceItemsInItemCount advanced flag is set.
                        if (gItem.ItemType != (int)ItemTypes.MultipleQuantityMenu
                            && (gItem.ItemType != (int)ItemTypes.ServiceMenu || FlagSettingsManager.HasFlag<AdvancedFlags>(AdvancedFlags.IncludeServiceItemsInItemCount))
                            && gItem.ItemType != (int)ItemTypes.ShipmentCost
                            && gItem.ItemType != (int)ItemTypes.HoldingTax
                            && gItem.ItemType != (int)ItemTypes.OpenEconomicTax
                            && gItem.ItemType != (int)ItemTypes.GeneratedEconomicTax
                            && gItem.ItemType != (int)ItemTypes.Discount
                            && gItem.ItemType != (int)ItemTypes.Comment)
                        {
                            // A single-quantity menu counts as one whatever its quantity, and
                            // other lines add their (possibly fractional) quantity.
                            if (gItem.ItemType == (int)ItemTypes.SingleQuantityMenu)
                                iCount += 1;
                            else
                                iCount += gItem.Quantity;
                        }
                    }
                }


                int itemCount = 0;
                // The sum is truncated toward zero, so quantities 1.5 and 2 give 3. If the value
                // does not fit in an Int32, TryParse fails and the count is 0.
                Int32.TryParse(Math.Truncate(iCount).ToString(), out itemCount);

                return itemCount;
            }
        }

        public List<InvoicePaymentDetailsBE> InvoicePaymentDetailsList
        {
            get
            {
                // Built on each read from the "9017" lines, using the current database to resolve
                // each payment mechanism.
                return MountInvoicePaymentDetailsList(Db.CurrentDatabase, NonFiscalAdvanceList);
            }
        }

        public List<DocumentBodyBE> OriginalList
        {
            get { return _originalList; }
            set { _originalList = value; }
        }

        public List<InvoicePaymentDetailsBE> MountInvoicePaymentDetailsList(DbUniversal dbContext, List<DocumentBodyBE> list)
        {
            var invoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
            // Returns an empty list for a null or empty input; otherwise produces one payment
            // detail per line, in input order.
            var ptProvider = new Data.PaymentTypeProvider(dbContext);

            if (list != null && list.Count > 0)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    // A payment type that is not in the global list leaves paymentType null, and
                    // IsCheckingAccount then becomes false.
                    var paymentType = GlobalVars.GlobalListPaymentType.Find(x => x.Id == list[i].PaymentType);

                    // Document, series and client number are left at 0, and IsChange is always
                    // false.
                    var invoicePaymentDetail = new InvoicePaymentDetailsBE(
                        0, // -> DocumentId
                        0, // -> ClientSerieId
                        0,// -> ClientNumber 
                        list[i].CurrencyId, // -> CurrencyId
                        list[i].CurrencyRate, // -> CurrencyRate
                        list[i].PaymentType, // -> PaymentMethod
                        list[i].Total, // -> Amount
                        ptProvider.GetPaymentMechanism(list[i].PaymentType), // -> MoneyField
                        false, // -> IsChange
                        paymentType != null ? paymentType.SendToCheckingAccount : false, // -> IsCheckingAccount
                        0);
                    invoicePaymentDetailsList.Add(invoicePaymentDetail);
                }
            }

            return invoicePaymentDetailsList;
        }

        /// <summary>
        /// This method only exists to prevent errors of undefined object reference
        /// </summary>
        /// <param name="body"></param>
        public void AddDocumentBody(DocumentBodyBE body, DocumentBodyBO documentBodyBO = null)
        {
            // The item key is matched case-insensitively. item is null when no item matches, and
            // SingleOrDefault throws if two items share the key.
            ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.Equals(body.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
            // Delegates to the overload that also takes the resolved item and a DocumentBodyBE,
            // passing null for that DocumentBodyBE.
            this.AddDocumentBody(body, item, (DocumentBodyBE)null, documentBodyBO);
        }
    }
}
