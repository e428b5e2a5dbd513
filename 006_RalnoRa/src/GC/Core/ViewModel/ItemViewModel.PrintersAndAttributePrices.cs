/*
 * Holds the item editor's logic for printer flags, stock rebuilding, tax lists, change
 * notifications and attribute prices. UpdatePrinters asks the user to confirm and then calls the
 * presenter. If the presenter succeeds, the result is copied onto the matching PrinterN flag of
 * the item and the chosen slot is cleared. RebuildItemStock runs the provider rebuilds on a
 * BackgroundWorker. It uses _manualRESlim to hold the batch and issue rebuilds until the
 * cost-price rebuild reports completion, then copies the cached stock values back into the item.
 * Update applies published entity changes to the _extraTables and _alternativeTaxes collections,
 * either in place or by reloading them. The attribute-price flags are read from
 * _item.AttributeInfo, and RaiseAttributesPropertiesChanged publishes them as one set so bindings
 * stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        #region Stocks

        /// <summary>
        /// Recomputed from SolroMex on every read; true for any client country code other than 351.
        /// </summary>
        public bool ShowPT { get { return SolroMex.ClientCountryCode != 351; } }


        /// <summary>
        /// SupportStock and StockEnabled both return _supportStock, so the two bindings always show
        /// the same value.
        /// </summary>
        public bool SupportStock
        {
            get { return _supportStock; }
        }

        public bool StockEnabled
        {
            get { return _supportStock; }
        }

        #endregion Stock

        #region EntityProperties
        /// <summary>
        /// The 1-based printer slot that UpdatePrinters acts on. The setter raises no change
        /// notification. UpdatePrinters sets it back to 0 after a successful update, and treats
        /// values outside 1 to 20 as "no slot chosen".
        /// </summary>
        public int PrinterNumber
        {
            get { return _printerNumber; }
            set { _printerNumber = value; }
        }

        public bool LicenceOnlyGC
        {
            get { return _licenceOnlyGC; }
        }

        public bool ItemTypeNotComplement
        {
            get { return _itemTypeNotComplement; }
        }

        /// <summary>
        /// Exposes the item's whole-minute count as a TimeSpan; 125 stored minutes reads as
        /// 2:05:00. With no item it reads zero and writes are ignored.
        /// </summary>
        public TimeSpan CompositeProductionDuration
        {
            get { return _item == null ? new TimeSpan(0, 0, 0) : new TimeSpan(0, _item.CompositeProductionDuration, 0); }
            // Convert.ToInt32 rounds TotalMinutes half to even, so 90 seconds (1.5 minutes) stores
            // 2 and 150 seconds (2.5 minutes) also stores 2. Any part of a minute is lost.
            set
            { if (_item != null) { _item.CompositeProductionDuration = Convert.ToInt32(value.TotalMinutes); } }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// toMark selects which confirmation text is shown, marking or unmarking, and each is
        /// formatted with the slot number. The item changes only when the user answers Yes and the
        /// presenter returns true.
        /// </summary>
        public void UpdatePrinters(bool toMark = true)
        {
            // The accepted range 1 to 20 matches the twenty PrinterN flags handled by the switch
            // below.
            if (_printerNumber > 0 && _printerNumber <= 20)
            {
                var result = MessageResult.No;

                if (toMark)
                    result = MessageDispatcher.Show(string.Format(Language.Translate(14179), _printerNumber), Language.Translate(64), MessageButton.YesNo, MessageImage.Warning);
                else
                    result = MessageDispatcher.Show(string.Format(Language.Translate(14180), _printerNumber), Language.Translate(64), MessageButton.YesNo, MessageImage.Warning);

                // The presenter is called only after a Yes. If it returns false, the item flags
                // and PrinterNumber stay as they were and no message is shown.
                if (result == MessageResult.Yes)
                    if (_presenter.UpdatePrinters(_printerNumber, toMark))
                    {
                        // Maps the slot number to its flag. For example, _printerNumber 7 with
                        // toMark false sets _item.Printer7 to false.
                        switch (_printerNumber)
                        {
                            case 1:
                                _item.Printer1 = toMark;
                                break;
                            case 2:
                                _item.Printer2 = toMark;
                                break;
                            case 3:
                                _item.Printer3 = toMark;
                                break;
                            case 4:
                                _item.Printer4 = toMark;
                                break;
                            case 5:
                                _item.Printer5 = toMark;
                                break;
                            case 6:
                                _item.Printer6 = toMark;
                                break;
                            case 7:
                                _item.Printer7 = toMark;
                                break;
                            case 8:
                                _item.Printer8 = toMark;
                                break;
                            case 9:
                                _item.Printer9 = toMark;
                                break;
                            case 10:
                                _item.Printer10 = toMark;
                                break;
                            case 11:
                                _item.Printer11 = toMark;
                                break;
                            case 12:
                                _item.Printer12 = toMark;
                                break;
                            case 13:
                                _item.Printer13 = toMark;
                                break;
                            case 14:
                                _item.Printer14 = toMark;
                                break;
                            case 15:
                                _item.Printer15 = toMark;
                                break;
                            case 16:
                                _item.Printer16 = toMark;
                                break;
                            case 17:
                                _item.Printer17 = toMark;
                                break;
                            case 18:
                                _item.Printer18 = toMark;
                                break;
                            case 19:
                                _item.Printer19 = toMark;
                                break;
                            case 20:
                                _item.Printer20 = toMark;
                                break;
                        }

                        // With the slot reset to 0, another call without a new selection shows the
                        // info message from the else branch. Raising PrinterNumber and Item
                        // refreshes both the selector and the flag bindings.
                        _printerNumber = 0;
                        RaisePropertyChanged("PrinterNumber");
                        RaisePropertyChanged("Item");
                    }
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(37153), Language.Translate(37739));
        }

        /// <summary>
        /// A new item (_isnew true) only gets its progress bar closed. Any other item has its
        /// stock, cost prices, batch stock and issue stock rebuilt in that order on a worker
        /// thread.
        /// </summary>
        public void RebuildItemStock()
        {
            if (_isnew == false)
            {
                var stockProvider = new ItemStockProvider();
                // Progress from the stock provider is passed on to the view as
                // ProgressBarStockRequest through StockProvider_ItemStockProgress.
                stockProvider.ItemStockProgress += StockProvider_ItemStockProgress;

                var ibsoProvider = new ItemBatchStockOrdersProvider();
                var iisoProvider = new ItemIssueStockOrdersProvider();

                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (a, b) =>
                {
                    try
                    {
                        // Reset must come before the cost-price rebuild starts, so that Wait below
                        // blocks until this run's completion handler calls Set.
                        _manualRESlim.Reset();

                        stockProvider.RebuildItemStockOrders(DateTime.MinValue, _item.KeyId, false, null, false);

                        // The completion handler is attached before RebuildLastAndAverageCostPrice
                        // is called. Its Set is the only thing in this method that releases the
                        // Wait below.
                        stockProvider.RebuildLastAndAverageCostPriceCompleted += isProvider_RebuildLastAndAverageCostPriceCompleted;

                        stockProvider.RebuildLastAndAverageCostPrice(new List<string> { _item.KeyId }, false);

                        // Blocks the worker thread, with no timeout, until
                        // isProvider_RebuildLastAndAverageCostPriceCompleted signals. As a result,
                        // the batch and issue rebuilds always start after the cost-price rebuild
                        // has finished.
                        _manualRESlim.Wait();

                        ibsoProvider.RebuildItemBatchStockOrders(DateTime.MinValue, _item.KeyId, false, null);
                        // Drops the cached batch stock data, so that reading ItemBatchStockData
                        // after the completion handler raises it picks up the rebuilt data.
                        _itemBatchStockData = null;

                        iisoProvider.RebuildItemIssueStockOrders(DateTime.MinValue, _item.KeyId, false, null);
                    }
                    catch (Exception e)
                    {
                        // The exception is caught inside DoWork and shown with its text appended.
                        // The worker therefore completes normally and RunWorkerCompleted still
                        // refreshes the values.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39590), Language.Translate(39725) + e.Message.ToString());
                    }
                };

                // Runs after DoWork ends, whether it succeeded or not. It closes the progress bar
                // and copies AverageCostPrice and CurrentStock from the global item dictionary
                // entry for this KeyId into _item.
                backgroundWorker.RunWorkerCompleted += (a, b) =>
                {
                    if (ProgressBarStockCloseRequest != null)
                        ProgressBarStockCloseRequest(this, new EventArgs());

                    var itemBE = GlobalVars.GlobalDictionaryItems[_item.KeyId];

                    _item.AverageCostPrice = itemBE.AverageCostPrice;
                    _item.CurrentStock = itemBE.CurrentStock;

                    // Recomputes stock data and notifies every stock-derived binding after the new
                    // values have been copied in.
                    RaiseStockProperties();
                    RaisePropertyChanged("ItemBatchStockData");
                };

                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                if (ProgressBarStockCloseRequest != null)
                    ProgressBarStockCloseRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Releases the Wait in RebuildItemStock's worker. The error information in the event
        /// arguments is not inspected.
        /// </summary>
        private void isProvider_RebuildLastAndAverageCostPriceCompleted(object sender, MultiBackgroundActionsErrorsEventArgs e)
        {
            _manualRESlim.Set();
        }

        /// <summary>
        /// Passes the provider's current and maximum values to the view unchanged.
        /// </summary>
        private void StockProvider_ItemStockProgress(object sender, ItemStockProvider.ProgressInfoEvent e)
        {
            if (ProgressBarStockRequest != null)
                ProgressBarStockRequest(this, new ProgressBarEventArgs(e.CurrentValue, e.MaxValue));
        }

        protected override MenuItem GetNewEntityMenu()
        {
            // Builds the new-entity menu with no extra argument and the item icon.
            return BuildNewEntityMenu(null, "item-add.png");
        }

        public void RaiseStockProperties()
        {
            // SetItemStockData must run first, so every IS_ property raised below reads the
            // refreshed data.
            SetItemStockData();

            RaisePropertyChanged("ItemStockData");
            RaisePropertyChanged("SelectedItemStock");
            RaisePropertyChanged("IS_MinimumQuantity");
            RaisePropertyChanged("IS_RestockQuantity");
            RaisePropertyChanged("IS_WarehouseLocation");
            RaisePropertyChanged("IS_CustomerOrderQuantity");
            RaisePropertyChanged("IS_CustomerConsignmentQuantity");
            RaisePropertyChanged("IS_SupplierOrderQuantity");
            RaisePropertyChanged("IS_SupplierConsignmentQuantity");
            RaisePropertyChanged("IS_WarehouseDescription");
            RaisePropertyChanged("IS_AvailableQuantity");
            RaisePropertyChanged("IS_LastCostPrice");
            RaisePropertyChanged("IS_AverageCostPrice");
            RaisePropertyChanged("IS_LastEntrance");
            RaisePropertyChanged("IS_LastExit");
        }

        #endregion

        #region Presenter methods
        /// <summary>
        /// Builds a new two-entry dictionary on each read, mapping true and false to translated
        /// labels for a yes/no selector.
        /// </summary>
        public Dictionary<bool, string> FAMINSource
        {
            get
            {
                return new Dictionary<bool, string>()
                {
                    { true, Language.Translate(38304) },
                    { false, Language.Translate(38305) }
                };
            }
        }

        public static bool CanViewCostPrice
        {
            // The permission key is built from the class name plus ".ViewCostPrice", so renaming
            // ItemViewModel changes the permission that is checked. It is evaluated on every read.
            get { return (SystemSettings.CurrentUser.CheckActionPermission(typeof(ItemViewModel).Name + ".ViewCostPrice")); }
        }

        public bool UnavailableToSales
        {
            // Each Unavailable property reads and writes the item's unavailability for one
            // document type. None of them checks _item for null.
            get { return _item.IsUnavailableTo(EDocumentType.Sales); }
            set { _item.SetUnavailabilityTo(EDocumentType.Sales, value); }
        }

        public bool UnavailableToPurchases
        {
            get { return _item.IsUnavailableTo(EDocumentType.Purchase); }
            set { _item.SetUnavailabilityTo(EDocumentType.Purchase, value); }
        }

        public bool UnavailableToStocks
        {
            get { return _item.IsUnavailableTo(EDocumentType.Stock); }
            set { _item.SetUnavailabilityTo(EDocumentType.Stock, value); }
        }

        public string Printer1
        {
            // Each PrinterN label uses the configured printer name. When that name is null or
            // empty, it falls back to a translated text formatted with the slot number; an empty
            // Printer3 shows that text with "3".
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer1) ? Language.Translate(37742, "1") : GlobalVars.GlobalXConfigBE.Printer1; }
        }

        public string Printer2
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer2) ? Language.Translate(37742, "2") : GlobalVars.GlobalXConfigBE.Printer2; }
        }

        public string Printer3
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer3) ? Language.Translate(37742, "3") : GlobalVars.GlobalXConfigBE.Printer3; }
        }

        public string Printer4
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer4) ? Language.Translate(37742, "4") : GlobalVars.GlobalXConfigBE.Printer4; }
        }

        public string Printer5
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer5) ? Language.Translate(37742, "5") : GlobalVars.GlobalXConfigBE.Printer5; }
        }

        public string Printer6
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer6) ? Language.Translate(37742, "6") : GlobalVars.GlobalXConfigBE.Printer6; }
        }

        public string Printer7
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer7) ? Language.Translate(37742, "7") : GlobalVars.GlobalXConfigBE.Printer7; }
        }

        public string Printer8
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer8) ? Language.Translate(37742, "8") : GlobalVars.GlobalXConfigBE.Printer8; }
        }

        public string Printer9
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer9) ? Language.Translate(37742, "9") : GlobalVars.GlobalXConfigBE.Printer9; }
        }

        public string Printer10
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer10) ? Language.Translate(37742, "10") : GlobalVars.GlobalXConfigBE.Printer10; }
        }

        public string Printer11
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer11) ? Language.Translate(37742, "11") : GlobalVars.GlobalXConfigBE.Printer11; }
        }

        public string Printer12
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer12) ? Language.Translate(37742, "12") : GlobalVars.GlobalXConfigBE.Printer12; }
        }

        public string Printer13
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer13) ? Language.Translate(37742, "13") : GlobalVars.GlobalXConfigBE.Printer13; }
        }

        public string Printer14
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer14) ? Language.Translate(37742, "14") : GlobalVars.GlobalXConfigBE.Printer14; }
        }

        public string Printer15
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer15) ? Language.Translate(37742, "15") : GlobalVars.GlobalXConfigBE.Printer15; }
        }

        public string Printer16
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer16) ? Language.Translate(37742, "16") : GlobalVars.GlobalXConfigBE.Printer16; }
        }

        public string Printer17
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer17) ? Language.Translate(37742, "17") : GlobalVars.GlobalXConfigBE.Printer17; }
        }

        public string Printer18
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer18) ? Language.Translate(37742, "18") : GlobalVars.GlobalXConfigBE.Printer18; }
        }

        public string Printer19
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer19) ? Language.Translate(37742, "19") : GlobalVars.GlobalXConfigBE.Printer19; }
        }

        public string Printer20
        {
            get { return String.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.Printer20) ? Language.Translate(37742, "20") : GlobalVars.GlobalXConfigBE.Printer20; }
        }

        /// <summary>
        /// Replaces _taxes with a new collection of the region's tax codes and inserts a
        /// placeholder with Id 0 at index 0. Because the collection object is replaced, callers
        /// must raise Taxes afterwards, as Update does.
        /// </summary>
        private void LoadTaxes()
        {
            TaxCodeProvider provider = new TaxCodeProvider();
            _taxes = new ObservableCollection<XConfigTaxCodeBE>(provider.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId));
            _taxes.Insert(0, new XConfigTaxCodeBE { Id = 0, Description = Language.Translate(32258) });
        }

        /// <summary>
        /// The ObservableCollection constructor copies the global list, so inserting the Id 0
        /// placeholder leaves GlobalVars.GlobalListTaxes unchanged.
        /// </summary>
        private void LoadAlternativeTaxes()
        {
            _alternativeTaxes = new ObservableCollection<XConfigTaxesBE>(GlobalVars.GlobalListTaxes);
            _alternativeTaxes.Insert(0, new XConfigTaxesBE { Id = 0, Description = Language.Translate(32258) });
        }

        #endregion

        #region Subscribing

        public override string SubscriberKey
        {
            get
            {
                return _subscriberKey;
            }
        }

        public override void Update(Type notifyingType, object entity, NotifyingAction action)
        {
            // Dispatches on the type that sent the notification. Whatever branch runs,
            // SubscriberUpdate is called afterwards for every notification.
            if (notifyingType == typeof(ExtraTablesAndFieldsSettings))
            {
                ExtraTablesAndFieldsSettings config = entity as ExtraTablesAndFieldsSettings;
                // A notification is applied only when the list is loaded, the entity is an
                // ExtraTablesAndFieldsSettings whose TypeName is in _extraTableTypes, and it is an
                // extra table allowed in documents. Anything else is ignored.
                if (_extraTables != null && config != null && _extraTableTypes.Contains(config.TypeName) && config.AssetsType == AssetsType.ExtraTable && config.AllowInDocuments)
                {
                    switch (action)
                    {
                        case NotifyingAction.Create:
                            _extraTables.Add((ExtraTablesAndFieldsSettings)entity);
                            break;
                        case NotifyingAction.Update:
                            // The entry is found by Guid in a copy of the list and replaced at the
                            // same index. An update for a table not yet in the list is appended,
                            // so it behaves like a Create.
                            var settingsList = _extraTables.ToList();
                            var origSettings = settingsList.FindIndex(x => x.Guid == config.Guid);
                            if (origSettings >= 0)
                                _extraTables[origSettings] = config;
                            else
                                _extraTables.Add((ExtraTablesAndFieldsSettings)entity);
                            break;
                        case NotifyingAction.Delete:
                            // A Delete for a Guid that is not in the list does nothing.
                            var removeIndex = _extraTables.ToList().FindIndex(x => x.Guid == config.Guid);
                            if (removeIndex >= 0)
                                _extraTables.RemoveAt(removeIndex);
                            break;
                        case NotifyingAction.Reload:
                            // A Reload rebuilds the whole list, and no property change is raised
                            // here.
                            LoadExtraTableList();
                            break;
                    }
                }
            }
            else if (notifyingType == typeof(ItemUnitBE))
            {
                // A unit change only tells bindings to read ItemUnits again.
                RaisePropertyChanged("ItemUnits");
            }
            else if (notifyingType == typeof(XConfigTaxGroupBE))
            {
                // Any tax-group notification, whatever its action, reloads the full tax list, and
                // the replaced collection is then announced.
                LoadTaxes();
                RaisePropertyChanged("Taxes");
            }
            else if (notifyingType == typeof(XConfigTaxesBE))
            {
                XConfigTaxesBE tax = entity as XConfigTaxesBE;
                if (_alternativeTaxes != null && tax != null)
                {
                    switch (action)
                    {
                        case NotifyingAction.Create:
                            // Create appends without checking for duplicates, so a repeated Create
                            // for the same Id adds a second entry.
                            _alternativeTaxes.Add(tax);
                            break;
                        case NotifyingAction.Update:
                            // Matches on Id. A matched entry is replaced in place and an unknown
                            // one is appended.
                            var item = _alternativeTaxes.FirstOrDefault(x => x.Id == tax.Id);
                            if (item != null)
                            {
                                var index = _alternativeTaxes.IndexOf(item);
                                if (index >= 0)
                                    _alternativeTaxes[index] = tax;
                            }
                            else
                                _alternativeTaxes.Add(tax);
                            break;
                        case NotifyingAction.Delete:
                            // A Delete whose Id is not present leaves the collection unchanged.
                            var removeItem = _alternativeTaxes.FirstOrDefault(x => x.Id == tax.Id);
                            if (removeItem != null)
                            {
                                var index = _alternativeTaxes.IndexOf(removeItem);
                                if (index >= 0)
                                    _alternativeTaxes.RemoveAt(index);
                            }
                            break;
                        case NotifyingAction.Reload:
                            // Only Reload replaces the collection, so only this branch raises
                            // AlternativeTaxes. The other actions change the existing
                            // ObservableCollection, which sends its own notifications.
                            LoadAlternativeTaxes();
                            RaisePropertyChanged("AlternativeTaxes");
                            break;
                    }
                }
            }
            else if(notifyingType == typeof(BatchType))
                RaisePropertyChanged("BatchTypes");

            else if (notifyingType == typeof(SerialNumberType))
                RaisePropertyChanged("SerialNumberTypes");

            SubscriberUpdate(notifyingType, entity, action);
        }

        public override IEnumerable<Type> SubscribingTypes
        {
            get { return _subscribingTypes; }
        }
        #endregion
        #region [ Attribute Price ]

        /// <summary>
        /// Rebuilt on every read. With cost-price permission the keys are 0 to 5, and without it
        /// they are 1 to 5. Key 0 has its own label, and keys 1 to 5 share one label formatted with
        /// the key number, so "3" for key 3.
        /// </summary>
        private Dictionary<int, string> _attributesPriceLines { get { return Enumerable.Range(CanViewCostPrice ? 0 : 1, CanViewCostPrice ? 6 : 5).ToDictionary(i => i, i => Language.Translate(i == 0 ? 39732 : 39733, i == 0 ? null : i.ToString())); } }

        public Dictionary<int, string> AttributesPriceLines { get { return _attributesPriceLines; } }

        public int SelectedAttributesPriceLine
        {
            get { return _selectedAttributesPriceLine; }
            // Raises the change on every assignment, even when the value is the same.
            set { _selectedAttributesPriceLine = value; RaisePropertyChanged("SelectedAttributesPriceLine"); }
        }

        public bool HasPrices
        {
            // Checks each link from _item down to AttributePriceInfo for null before reading
            // HasPrices.
            get { return _item != null && _item.AttributeInfo != null && _item.AttributeInfo.AttributePriceInfo != null && _item.AttributeInfo.AttributePriceInfo.HasPrices; }
        }

        public bool IsPriceRules
        {
            // True when the mode is explicitly PriceRules, or when the mode is Undefined but
            // prices exist. This is the same test CheckAttributePrices uses.
            get { return _item != null && _item.AttributeInfo != null && (_item.AttributeInfo.PriceMode == ItemAttributePriceMode.PriceRules || (HasPrices && _item.AttributeInfo.PriceMode == ItemAttributePriceMode.Undefined)); }
        }

        public bool HasAttributes
        {
            get { return _item != null && _item.AttributeInfo != null && _item.AttributeInfo.HasAttributes; }
        }

        public bool HasStockControlAttributes
        {
            get
            {
                // True as soon as at least one attribute has StockControl set; false when there
                // are no attributes.
                if (_item != null && _item.AttributeInfo != null && _item.AttributeInfo.Attributes != null)
                    return _item.AttributeInfo.Attributes.Count(x => x.StockControl) > 0;
                else
                    return false;
            }
        }

        /// <summary>
        /// True only for an explicit PriceMatrix mode, unlike IsPriceRules, which also accepts
        /// Undefined with prices.
        /// </summary>
        public bool IsPriceMatrix
        {
            get { return _item != null && _item.AttributeInfo != null && _item.AttributeInfo.PriceMode == ItemAttributePriceMode.PriceMatrix; }
        }

        public bool IsSingleMatrix
        {
            get
            {
                // The result is true only when exactly one attribute has AskPrice set; zero or two
                // such attributes give false.
                if (_item.AttributeInfo.HasAttributes)
                {
                    if (_item != null && _item.AttributeInfo != null && _item.AttributeInfo.Attributes != null)
                        return _item.AttributeInfo.Attributes.Count(x => x.AskPrice) == 1;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Allways call when attributes prices are changed
        /// </summary>
        private void RaiseAttributesPropertiesChanged()
        {
            // Republishes every attribute-derived property, including the barcode ones. A new
            // derived attribute property stays stale in the view unless it is added to this list.
            RaisePropertyChanged("ItemAttributes");
            RaisePropertyChanged("HasAttributes");
            RaisePropertyChanged("HasPrices");
            RaisePropertyChanged("IsPriceRules");
            RaisePropertyChanged("IsPriceMatrix");
            RaisePropertyChanged("IsSingleMatrix");
            RaisePropertyChanged("HasStockControlAttributes");
            RaisePropertyChanged("SelectedAttributesPriceLine");
            RaisePropertyChanged("AttributeTaxIncludedPrices");
            RaisePropertyChanged("AttributePricesColumns");
            RaisePropertyChanged("BindingAttributePrices");
            RaisePropertyChanged("BarcodeType");
            RaisePropertyChanged("BarcodeAttributeMaskId");
        }

        public XConfigTaxesBE ItemTax
        {
            // Plain storage; the setter raises no change notification.
            get { return _itemTax; }
            set { _itemTax = value; }
        }

        public bool AllowItemAttributes
        {
            // The license module is checked on each read, so a module change is seen the next time
            // the property is read.
            get { return SolroMex.IsModuleActive(LicenseModules.AttributesAndVariants); }
        }

        public bool AttributeTaxIncludedPrices
        {
            get { return _attributeTaxIncludedPrices; }
            // UpdatePriceMatrixTax runs before the change is raised, so bindings are notified only
            // after the matrix has been updated.
            set { _attributeTaxIncludedPrices = value; UpdatePriceMatrixTax(); RaisePropertyChanged("AttributeTaxIncludedPrices"); }
        }

        /// <summary>
        /// Allways RaiseAttributesPropertiesChanged when change ItemAttributes and allways call SetAttributePriceColumns
        /// </summary>
        public List<ItemAttribute> ItemAttributes
        {
            // Reads through _item.AttributeInfo without null checks, so an item and its
            // AttributeInfo must exist. The setter stores the list, rebuilds the price columns,
            // and only then notifies.
            get { return _item.AttributeInfo.Attributes; }
            set { _item.AttributeInfo.Attributes = value; SetAttributePriceColumns(); RaiseAttributesPropertiesChanged(); }
        }

        public List<ExpandoObject> BindingAttributePrices
        {
            get
            {
                // Returns the cached list; RaiseAttributesPropertiesChanged tells bindings when to
                // read it again.
                return _bindingAttributePrices;
            }
        }

        public List<ItemAttributePrices> ItemAttributePrices
        {
            // When there are no prices, each read returns a new empty list, so anything added to
            // it never reaches the item. The setter needs AttributePriceInfo to exist and then
            // runs CheckAttributePrices.
            get { return HasPrices ? _item.AttributeInfo.AttributePriceInfo.Prices : new List<ItemAttributePrices>(); }
            set { _item.AttributeInfo.AttributePriceInfo.Prices = value; CheckAttributePrices(); }

        }

        public ObservableCollection<Column> AttributePricesColumns
        {
            get { return _attributePricesColumns; }
        }

        public void ClearMatrixPrices()
        {
            // Empties the price list in place and sets the mode to Undefined, after which
            // HasPrices, IsPriceRules and IsPriceMatrix all read false.
            _item.AttributeInfo.AttributePriceInfo.Prices.Clear();
            _item.AttributeInfo.PriceMode = ItemAttributePriceMode.Undefined;
            RaiseAttributesPropertiesChanged();
        }

        public void CheckAttributePrices()
        {
            // The IsPriceRules condition without its null checks. A PriceRules mode, or an
            // Undefined mode with prices, runs SetPriceRulesPrices, while a PriceMatrix mode skips
            // straight to notification.
            if (_item.AttributeInfo.PriceMode == ItemAttributePriceMode.PriceRules || (HasPrices && _item.AttributeInfo.PriceMode == ItemAttributePriceMode.Undefined))
            {
                SetPriceRulesPrices();

                // If SetPriceRulesPrices leaves no prices, the mode drops back to Undefined. For
                // example, PriceRules with an empty list becomes Undefined, so IsPriceRules then
                // reads false.
                if (!HasPrices)
                    _item.AttributeInfo.PriceMode = ItemAttributePriceMode.Undefined;
            }

            RaiseAttributesPropertiesChanged();
        }

        #endregion [ Attribute Price  ]
    }
}
