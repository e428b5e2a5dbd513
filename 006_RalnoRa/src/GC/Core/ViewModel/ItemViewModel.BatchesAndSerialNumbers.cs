/*
 * Provides the item editor's bindable state for attribute price rules, batch and serial-number
 * types, the batch and serial-number stock grids, and composite items. Price-rule rows are
 * ExpandoObject dictionaries whose keys match the column names built by SetAttributePriceColumns.
 * When a batch or serial-number type is changed on a saved item, the setter first consults the
 * cached copy of the item in GlobalVars and the presenter, and may refuse the change. Changing the
 * composite type resets dependent fields on _item and then raises the whole group of composite
 * notifications, which include BatchEnabled and SerialNumbersEnabled. Most setters write straight
 * into _item, so they expect it to be non-null.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;

using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Presenter;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;

using System.Dynamic;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        #region Item Price Matrix
        /// <summary>
        /// Rebuilds _bindingAttributePrices from scratch, with one dynamic row for each price rule.
        /// Each row gets the six price keys, the rule's ItemAttributesKey, and one key for each
        /// attribute name.
        /// </summary>
        public void SetPriceRulesPrices()
        {
            _bindingAttributePrices = new List<ExpandoObject>();

            foreach (ItemAttributePrices priceRule in _item.AttributeInfo.AttributePriceInfo.Prices)
            {
                IDictionary<string, object> price = new ExpandoObject();
                // Splits the rule's composite key into attribute/value elements, which drive the
                // attribute columns below.
                List<ItemAttributeElement> priceRuleElements = ItemAttributeElement.FromKey(priceRule.AttributesKey);

                // Picks the tax-included or net figure for each of the six prices, so the grid
                // shows whichever mode _attributeTaxIncludedPrices is in.
                if (_attributeTaxIncludedPrices)
                {
                    price.Add("Price1", priceRule.Price1.TaxIncludedPrice);
                    price.Add("Price2", priceRule.Price2.TaxIncludedPrice);
                    price.Add("Price3", priceRule.Price3.TaxIncludedPrice);
                    price.Add("Price4", priceRule.Price4.TaxIncludedPrice);
                    price.Add("Price5", priceRule.Price5.TaxIncludedPrice);
                    price.Add("PurchasePrice", priceRule.PurchasePrice.TaxIncludedPrice);
                }
                else
                {
                    price.Add("Price1", priceRule.Price1.NetPrice);
                    price.Add("Price2", priceRule.Price2.NetPrice);
                    price.Add("Price3", priceRule.Price3.NetPrice);
                    price.Add("Price4", priceRule.Price4.NetPrice);
                    price.Add("Price5", priceRule.Price5.NetPrice);
                    price.Add("PurchasePrice", priceRule.PurchasePrice.NetPrice);
                }
                price.Add("ItemAttributesKey", priceRule.AttributesKey);

                // Gives each attribute a key on the row. An attribute that matches an element of
                // the rule gets that value's Value, looked up by value id. An attribute that
                // matches no element stays null. For example, with attributes Color and Size and a
                // rule keyed only on Color=Red, the row gets Color=Red and Size=null. If the rule
                // has no elements at all, no attribute keys are added.
                foreach (ItemAttribute attribute in _item.AttributeInfo.Attributes)
                {
                    foreach (ItemAttributeElement element in priceRuleElements)
                    {
                        if (element.AttributeName.Equals(attribute.Name))
                        {
                            ItemAttributeValue value = attribute.Values.FirstOrDefault(x => x.Id == element.ItemAttributeValueId);
                            // The key may already hold null from an earlier, non-matching element
                            // of this same inner loop, so it is overwritten rather than added. Add
                            // on the ExpandoObject dictionary throws on a duplicate key. If no
                            // value has the element's id, the key is left as it is.
                            if (value != null)
                                if (!price.ContainsKey(attribute.Name))
                                    price.Add(attribute.Name, value.Value);
                                else
                                    price[attribute.Name] = value.Value;
                        }
                        else
                        {
                            if (!price.ContainsKey(attribute.Name))
                                price.Add(attribute.Name, null);
                        }
                    }
                }
                // Notifies the view only after all rows are built, so it never binds to a
                // half-filled list.
                _bindingAttributePrices.Add((ExpandoObject)price);
            }
            RaiseAttributesPropertiesChanged();
        }

        /// <summary>
        /// Re-reads the prices after the tax-included flag changes. Only PriceRules mode rebuilds
        /// the rows; in any other mode nothing happens.
        /// </summary>
        public void UpdatePriceMatrixTax()
        {
            if (_item.AttributeInfo.PriceMode == ItemAttributePriceMode.PriceRules)
            {
                SetPriceRulesPrices();
            }
        }

        /// <summary>
        /// Switches the item to PriceMatrix mode and refreshes the attribute bindings. It does not
        /// rebuild _bindingAttributePrices.
        /// </summary>
        public void SetInitialPriceMatrix()
        {
            _item.AttributeInfo.PriceMode = ItemAttributePriceMode.PriceMatrix;
            RaiseAttributesPropertiesChanged();
        }

        /// <summary>
        /// Replaces the price grid's column set. Its column keys must match the keys that
        /// SetPriceRulesPrices puts on each row.
        /// </summary>
        public void SetAttributePriceColumns()
        {
            _attributePricesColumns = new ObservableCollection<Column>();
            if (_item.AttributeInfo.HasAttributes)
            {
                foreach (ItemAttribute attribute in _item.AttributeInfo.Attributes)
                {
                    // Only attributes flagged AskPrice get a column, even though every row carries
                    // a key for every attribute.
                    if (attribute.AskPrice)
                        _attributePricesColumns.Add(new Column(attribute.Name, attribute.Name, false) { CellTemplateAttribute = new CustomCellTemplateAttribute(null) });
                }
            }

            _attributePricesColumns.Add(new Column("Price1", Language.Translate(31857), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });
            _attributePricesColumns.Add(new Column("Price2", Language.Translate(31858), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });
            _attributePricesColumns.Add(new Column("Price3", Language.Translate(31859), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });
            _attributePricesColumns.Add(new Column("Price4", Language.Translate(31860), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });
            _attributePricesColumns.Add(new Column("Price5", Language.Translate(31861), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });
            // The purchase-price column depends on CanViewCostPrice. The row values are filled
            // either way; only the column is left out.
            if (CanViewCostPrice)
                _attributePricesColumns.Add(new Column("PurchasePrice", Language.Translate(39724), false) { CellTemplateAttribute = new AmountCellTemplateAttribute() });


            // Raised by name because the backing collection was replaced rather than changed in
            // place.
            RaisePropertyChanged("AttributePricesColumns");
        }

        #endregion

        #region Batches

        /// <summary>
        /// Builds a new list on every read. It holds an Id 0 entry with a translated description,
        /// followed by all globally loaded batch types. Id 0 stands for "no batch type", matching
        /// BatchTypeId's getter and setter.
        /// </summary>
        public List<BatchType> BatchTypes
        {
            get
            {
                var optionNoBatch = new BatchType() { Id = 0, Description = Language.Translate(39718) };
                List<BatchType> lstBatchType = new List<BatchType>() { optionNoBatch };
                lstBatchType.AddRange(GlobalVars.GlobalBatchTypes.Values.ToList());
                return lstBatchType;
            }
        }

        /// <summary>
        /// Maps _item.BatchType to an id for binding. A null type reads as 0, the "no batch" entry
        /// in BatchTypes.
        /// </summary>
        public int BatchTypeId
        {
            get
            {
                if (_item.BatchType == null)
                {
                    return 0;
                }
                else
                {
                    return _item.BatchType.Id;
                }

            }
            // On a saved item, the change can be refused. It is refused when the type stored in
            // the GlobalVars copy of the item already has batches in use, or when the item has
            // factsheet attachments. The refusal is checked against that stored copy, not against
            // _item, so an unsaved edit does not hide batches that already exist.
            set
            {
                // if not new item, the database is checked to know if there are generated batches or PhysicalAttachments
                if (!_isnew)
                {
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(_item.KeyId))
                    {
                        var previousBatchType = GlobalVars.GlobalDictionaryItems[_item.KeyId].BatchType;

                        // A previous type that is null or Id 0 means no batches can exist yet, so
                        // the presenter is only asked when a real type was stored.
                        if (previousBatchType != null && previousBatchType.Id != 0 && _presenter.ItemBatchInUse(_item.KeyId, previousBatchType.Id))
                        {
                            // Raising the notification without changing _item makes the bound
                            // control read the old id back, which undoes the user's selection in
                            // the UI.
                            RaisePropertyChanged("BatchTypeId");
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(39719));
                            return;
                        }
                    }

                    // This check runs for every saved item, even one that is not in GlobalVars or
                    // has no previous batch type. It blocks any change while attachments exist.
                    bool factsheetAttachments = _presenter.IsFactsheetAttachment(_item.KeyId);
                    if(factsheetAttachments)
                    { 
                        RaisePropertyChanged("BatchTypeId");
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(45530));
                        return;
                    }
                }

                // A positive id that is not in GlobalBatchTypes leaves _item.BatchType as it was.
                // Zero or a negative id clears it.
                if (value > 0)
                {
                    if (GlobalVars.GlobalBatchTypes.ContainsKey(value))
                        _item.BatchType = GlobalVars.GlobalBatchTypes[value];
                }
                else
                {
                    _item.BatchType = null;
                }
            }
        }

        /// <summary>
        /// Opens the batch type editor, either a new view or an existing one, preselected with the
        /// item's current type if it has one. After the first save, the editor triggers a refresh
        /// of BatchTypes. If no view factory is registered, it returns without doing anything.
        /// </summary>
        public void ShowBatchTypeView()
        {
            try
            {
                var viewFactory = Framework.Services.ViewFactoryService.GetService(typeof(BatchTypeViewModel));
                if (viewFactory == null) return;

                var viewModel = new BatchTypeViewModel();

                EventHandler<EntitySavedEventArgs<BatchType>> handler = null;
                // The handler removes itself on its first run, so only one save triggers the
                // refresh and the editor's view model does not keep holding this view model
                // afterwards.
                handler = (sender, args) =>
                {
                    viewModel.OnEntitySavedEvent -= handler;
                    // BatchTypes is rebuilt on every read, so this notification is enough for the
                    // combo box to show a newly saved type.
                    RaisePropertyChanged("BatchTypes");
                };
                viewModel.OnEntitySavedEvent += handler;
                // A new view is created when both the view model and the user's preferences allow
                // several instances, or when no view with this ViewId is open yet. Otherwise the
                // open view is brought up with the current batch type.
                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                {

                    var view = viewFactory.CreateOrAppendView(viewModel);
                    if (_item.BatchType != null)
                    {
                        view.Show(_item.BatchType);
                    }
                    else
                    {
                        view.Show();
                    }

                }
                else
                {
                    viewFactory.ViewManager.ShowView(viewModel.ViewId, _item.BatchType);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37243), Language.Translate(39720));
            }
        }
        #endregion
        #region Serial numbers

        /// <summary>
        /// Same pattern as BatchTypes: a new list on each read, headed by an Id 0 "none" entry,
        /// followed by all globally loaded serial number types.
        /// </summary>
        public List<SerialNumberType> SerialNumberTypes
        {
            get
            {
                var optionNoSerialNumber = new SerialNumberType() { Id = 0, Description = Language.Translate(39718) };
                List<SerialNumberType> lstBatchType = new List<SerialNumberType>() { optionNoSerialNumber };
                lstBatchType.AddRange(GlobalVars.GlobalSerialNumberTypes.Values.ToList());
                return lstBatchType;
            }
        }

        /// <summary>
        /// A null SerialNumberType reads as 0, which matches the "none" entry of SerialNumberTypes.
        /// </summary>
        public int SerialNumberTypeId
        {
            get
            {
                if (_item.SerialNumberType == null)
                {
                    return 0;
                }
                else
                {
                    return _item.SerialNumberType.Id;
                }

            }
            // Mirrors BatchTypeId. On a saved item it refuses the change when the stored serial
            // number type is in use or when factsheet attachments exist, and it re-raises the
            // notification so the UI shows the old value again.
            set
            {
                // if not new item, the database is checked to know if there are generated serial numbers or PhysicalAttachments
                if (!_isnew)
                {
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(_item.KeyId))
                    {
                        var previousSerialNumerType = GlobalVars.GlobalDictionaryItems[_item.KeyId].SerialNumberType;

                        if (previousSerialNumerType != null && previousSerialNumerType.Id != 0 && _presenter.ItemSerialNumberInUse(_item.KeyId, previousSerialNumerType.Id))
                        {
                            RaisePropertyChanged("SerialNumberTypeId");
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(39721));
                            return;
                        }
                    }

                    bool factsheetAttachments = _presenter.IsFactsheetAttachment(_item.KeyId);
                    if (factsheetAttachments)
                    {
                        RaisePropertyChanged("SerialNumberTypeId");
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(45529));
                        return;
                    }
                }

                // An unknown positive id leaves the current type unchanged, and zero or a negative
                // id clears it.
                if (value > 0)
                {
                    if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(value))
                        _item.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[value];
                }
                else
                {
                    _item.SerialNumberType = null;
                }
            }
        }

        /// <summary>
        /// Mirrors ShowBatchTypeView for serial number types. A self-removing handler refreshes
        /// SerialNumberTypes after the editor's first save.
        /// </summary>
        public void ShowSerialNumberTypeView()
        {
            try
            {
                var viewFactory = Framework.Services.ViewFactoryService.GetService(typeof(SerialNumberTypeViewModel));
                if (viewFactory == null) return;

                var viewModel = new SerialNumberTypeViewModel();

                EventHandler<EntitySavedEventArgs<SerialNumberType>> handler = null;
                handler = (sender, args) =>
                {
                    viewModel.OnEntitySavedEvent -= handler;
                    RaisePropertyChanged("SerialNumberTypes");
                };
                viewModel.OnEntitySavedEvent += handler;
                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                {

                    var view = viewFactory.CreateOrAppendView(viewModel);
                    if (_item.SerialNumberType != null)
                    {
                        view.Show(_item.SerialNumberType);
                    }
                    else
                    {
                        view.Show();
                    }

                }
                else
                {
                    viewFactory.ViewManager.ShowView(viewModel.ViewId, _item.SerialNumberType);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(37243), Language.Translate(39722));
            }
        }
        #endregion

        #region Batches and Serial Numbers

        /// <summary>
        /// Reflects only whether the batch module is licensed. BatchEnabled adds the composite rule
        /// on top of this.
        /// </summary>
        public bool AllowBatch
        {
            get { return SolroMex.IsModuleActive(LicenseModules.ItemBatch); }
        }

        /// <summary>
        /// True when the batch module is licensed, unless the item is composite with
        /// CompositeType.Composite. For example, a licensed module with IsComposite true and type
        /// Composite gives false; any other combination with the licence gives true.
        /// </summary>
        public bool BatchEnabled
        {
            get { return SolroMex.IsModuleActive(LicenseModules.ItemBatch) && (!IsComposite || _item.CompositeType != CompositeType.Composite); }
        }

        public bool AllowSerialNumbers
        {
            get { return SolroMex.IsModuleActive(LicenseModules.ItemSerialNumber); }
        }

        /// <summary>
        /// Same rule as BatchEnabled, applied to the serial number licence module.
        /// </summary>
        public bool SerialNumbersEnabled
        {
            get { return SolroMex.IsModuleActive(LicenseModules.ItemSerialNumber) && (!IsComposite || _item.CompositeType != CompositeType.Composite); }
        }
        #endregion

        #region Lotes y Números de serie al Item
        /// <summary>
        /// Loaded on the first read from _itemBatchStockProvider and cached after that. It stays
        /// null when there is no provider. Assigning null makes the next read query the provider
        /// again.
        /// </summary>
        public List<ItemBatchStock> ItemBatchStockData
        {
            get
            {
                if (_itemBatchStockData == null && _itemBatchStockProvider != null)
                    _itemBatchStockData = _itemBatchStockProvider.GetAll(_item.KeyId);

                return _itemBatchStockData;
            }
            set
            {
                _itemBatchStockData = value;
                RaisePropertyChanged("ItemBatchStockData");
            }
        }

        /// <summary>
        /// Built once and cached. The first argument of each column is the key it binds to, so it
        /// must match a member of ItemBatchStock.
        /// </summary>
        public ObservableCollection<Column> ItemBatchesStockColumns
        {
            get
            {
                if (_itemBatchesStockColumns == null)
                {
                    _itemBatchesStockColumns = new ObservableCollection<Column>();
                    _itemBatchesStockColumns.Add(new Column("BatchKeyId", Language.Translate(39597), true, null, 200d, true, false));
                    _itemBatchesStockColumns.Add(new Column("AttributesHolder", Language.Translate(39598), true, null, 200d, true, false));
                    _itemBatchesStockColumns.Add(new Column("WarehouseDescription", Language.Translate(39602), true, null, 200d, true, false));
                    _itemBatchesStockColumns.Add(new Column("AvailableQuantity", Language.Translate(39603), true, new QuantityCellTemplateAttribute(), 100d, true, false));
                    _itemBatchesStockColumns.Add(new Column("ExpirationDate", Language.Translate(39734), true, new DateCellTemplateAttribute(false, false), 120d, true, false));
                    _itemBatchesStockColumns.Add(new Column("ProductionDate", Language.Translate(39735), true, new DateCellTemplateAttribute(false, false), 120d, true, false));
                    _itemBatchesStockColumns.Add(new Column("FirstEntryDate", Language.Translate(40649), true, new DateCellTemplateAttribute(false, false), 120d, true, false));
                    _itemBatchesStockColumns.Add(new Column("LastEntryDate", Language.Translate(39604), true, new DateCellTemplateAttribute(false, false), 120d, true, false));
                    _itemBatchesStockColumns.Add(new Column("LastExitDate", Language.Translate(39605), true, new DateCellTemplateAttribute(false, false), 120d, true, false));

                }
                return _itemBatchesStockColumns;
            }
        }

        /// <summary>
        /// Loaded on the first read through _itemSerialNumberPresenter for the current item, then
        /// cached until it is replaced through the setter.
        /// </summary>
        public List<ItemSerialNumberStock> ItemSerialNumbersStockData
        {
            get
            {
                if (_itemSerialNumbersStockData == null && _item != null)
                    _itemSerialNumbersStockData = _itemSerialNumberPresenter.GetAllItemSerialNumberStock(_item.KeyId);

                return _itemSerialNumbersStockData;
            }
            set
            {
                _itemSerialNumbersStockData = value;
                RaisePropertyChanged("ItemSerialNumbersStockData");
            }
        }

        /// <summary>
        /// Derived from the ItemSerialNumberStock type on every read, unlike the batch columns,
        /// which are cached.
        /// </summary>
        public ObservableCollection<Column> ItemSerialNumbersStockColumns
        {
            get
            {
                return typeof(ItemSerialNumberStock).GetColumns();
            }
        }

        #endregion

        #region ISyvoVanViewVisualizer

        #endregion

        #region ItemSerialNumber

        /// <summary>
        /// Opens the serial number info dialog for one stock row and saves the result unless the
        /// dialog was cancelled. The record is fetched fresh through a new presenter using the
        /// row's identifiers.
        /// </summary>
        public void ShowSerialNumberEditor(ItemSerialNumberStock itemSerialNumberStock)
        {
            Console.WriteLine();
            ItemSerialNumberPresenter pr = new ItemSerialNumberPresenter();
            ItemSerialNumber serialNumberItem = pr.Get(itemSerialNumberStock.Identifier1, 1, itemSerialNumberStock.ItemKeyId, itemSerialNumberStock.AttributeCode, itemSerialNumberStock.BatchGuid, itemSerialNumberStock.WarehouseId);

            // Wraps the serial number in a single-line sales detail, because the info request
            // works on document details. The GlobalVars indexer throws if the item key is not
            // loaded.
            var items = new List<DocumentDetail>() { new SalesDocumentDetail {
                    Item = GlobalVars.GlobalDictionaryItems[serialNumberItem.ItemKeyId],
                    ListItemSerialNumber = new List<ItemSerialNumber>() { serialNumberItem }
                } };

            // Sets up outgoing stock flow, edits allowed, no serial-number search and editable
            // extra fields.
            var evtArgs = new ItemSerialNumberInfoEventArgs { Details = items, StockFlow = StockFlow.outgoing, AllowEdit = true, ShowSearchSerialNumber = false, CanEditExtraFields = true };

            // The handlers may edit the serial number inside items and may set Cancel, which this
            // method reads once the call returns.
            MainWindowViewModel.RequestItemSerialNumberInfo(this, evtArgs);

            if (!evtArgs.Cancel)
            {
                // Saves the same instance that was handed to the dialog, so any edits made there
                // are persisted, and then reloads the stock grid for the item.
                pr.Save(items[0].ListItemSerialNumber[0], false);
                ItemSerialNumbersStockData = pr.GetAllItemSerialNumberStock(_item.KeyId);
                RaisePropertyChanged("ItemSerialNumbersStockData");
            }

        }


        #endregion

        #region Composite

        /// <summary>
        /// The column set is created on the first read and then reused.
        /// </summary>
        public ObservableCollection<Column> CompositeDetailsTableViewColumns
        {
            get
            {
                if (_compositeDetailsColumns == null)
                {
                    LoadCompositeDetailsTableViewColumns();
                }
                return _compositeDetailsColumns;
            }
        }

        /// <summary>
        /// Defines the four columns of the component grid: detail type shown as an enum, component
        /// key, description and centred quantity.
        /// </summary>
        private void LoadCompositeDetailsTableViewColumns()
        {
            _compositeDetailsColumns = new ObservableCollection<Column>();

            _compositeDetailsColumns.Add(new Column("DetailType", Language.Translate(38830), true, new EnumCellTemplateAttribute(typeof(CompositeDetailType), false, true), 100d) { });
            _compositeDetailsColumns.Add(new Column("ComponentKeyId", Language.Translate(36908), false, null, 0d) { Width = 200 });
            _compositeDetailsColumns.Add(new Column("DescriptionHolder", Language.Translate(39556), false, null, 0d));
            _compositeDetailsColumns.Add(new Column("Quantity", Language.Translate(39603), true, null, 0d) { HorizontalContentAlignment = ColumnHorizontalContentAlignment.Center });

        }

        /// <summary>
        /// Notifies every property that depends on the composite settings. This includes
        /// StockEnabled, BatchEnabled and SerialNumbersEnabled, because their availability follows
        /// CompositeType.
        /// </summary>
        public void RaisePropertiesComposite()
        {
            RaisePropertyChanged("CompositeType");
            RaisePropertyChanged("CompositePriceType");
            RaisePropertyChanged("CompositeDetails");
            RaisePropertyChanged("CompositeDetailsPriceType");

            RaisePropertyChanged("IsComposite");
            RaisePropertyChanged("IsSimpleComposite");

            RaisePropertyChanged("CompositePricesHide");
            RaisePropertyChanged("CompositeDetailsEditionEnabled");
            RaisePropertyChanged("IsCompositePriceEditionEnabled");

            RaisePropertyChanged("StockEnabled");
            RaisePropertyChanged("BatchEnabled");
            RaisePropertyChanged("SerialNumbersEnabled");

            RaisePropertyChanged("ClosedComposite");
            RaisePropertyChanged("ExcludeDetailOnDocs");
            RaisePropertyChanged("CompositeNeededComponents");
            RaisePropertyChanged("CompositeProductionDuration");

            RaisePropertyChanged("EstimatedCompositCost");
        }

        /// <summary>
        /// Refreshes every binding of the component editor: the current and selected detail, its
        /// type and quantity fields, the type flags and the add/remove/reorder commands.
        /// </summary>
        public void RaisePropertiesCompositeDetail()
        {
            RaisePropertyChanged("CurrentCompositeDetail");
            RaisePropertyChanged("SelectedCompositeDetail");

            RaisePropertyChanged("DetailType");
            RaisePropertyChanged("CompositeDetailQuantityType");
            RaisePropertyChanged("ComponentKeyId");
            RaisePropertyChanged("Quantity");
            RaisePropertyChanged("MinRangedQuantity");
            RaisePropertyChanged("MaxRangedQuantity");

            RaisePropertyChanged("IsDetailTypeItemGroup");
            RaisePropertyChanged("IsDetailTypeItem");
            RaisePropertyChanged("IsDetailTypeItemCategory");

            RaisePropertyChanged("IsUnlimitedQuantityType");
            RaisePropertyChanged("IsRangedQuantityType");
            RaisePropertyChanged("IsFixedQuantityType");

            RaisePropertyChanged("CompositeDetailsEditionEnabled");


            RaisePropertyChanged("CanAddCurrentCompositeDetail");
            RaisePropertyChanged("CanRemoveCurrentCompositeDetail");
            RaisePropertyChanged("CanOrderUpCurrentCompositeDetail");
            RaisePropertyChanged("CanOrderDownCurrentCompositeDetail");
        }

        /// <summary>
        /// With no item loaded, this reads as Composite, which makes CompositePricesHide false.
        /// </summary>
        public CompositeType CompositeType
        {
            get
            {
                if (_item != null)
                {
                    return _item.CompositeType;
                }
                else
                {
                    return CompositeType.Composite;
                }
            }
            // Keeps dependent fields consistent. A full Composite drops batch and serial number
            // types, matching BatchEnabled and SerialNumbersEnabled being false. Any other type
            // resets the pricing to fixed detail price with no details price type, and clears
            // ClosedComposite and ExcludeDetailOnDocs.
            set
            {
                _item.CompositeType = value;
                if (value == CompositeType.Composite)
                {
                    _item.BatchType = null;
                    _item.SerialNumberType = null;
                }
                else
                {
                    _item.CompositePriceType = RalnoRa.Utils.CompositePriceType.FixedDetailPrice;
                    _item.CompositeDetailsPriceType = CompositeDetailsPriceType.None;

                    _item.ClosedComposite = false;
                    _item.ExcludeDetailOnDocs = false;
                }

                // The two id notifications make the bound type selectors show the cleared values.
                RaisePropertyChanged("SerialNumberTypeId");
                RaisePropertyChanged("BatchTypeId");
                RaisePropertyChanged("IsSimpleComposite");

                RaisePropertyChanged("CompositePricesHide");

                RaisePropertyChanged("ClosedComposite");
                RaisePropertiesComposite();
            }
        }

        /// <summary>
        /// True for every composite type except Composite.
        /// </summary>
        public bool CompositePricesHide
        {
            get { return (CompositeType != CompositeType.Composite); }
        }

        /// <summary>
        /// Presents the price type as a checkbox. True means FixedDetailPrice and false means
        /// FixedFullPrice, so no other enum value can be set from here. With no item loaded it
        /// reads as false.
        /// </summary>
        public bool CompositePriceType
        {
            get {
                bool cpt = false;
                if (_item != null)
                {
                    cpt = (_item.CompositePriceType == RalnoRa.Utils.CompositePriceType.FixedDetailPrice);
                }

                return cpt;
            }
            set
            {
                if (value)
                {
                    _item.CompositePriceType = RalnoRa.Utils.CompositePriceType.FixedDetailPrice;
                }
                else
                {
                    _item.CompositePriceType = RalnoRa.Utils.CompositePriceType.FixedFullPrice;
                }

                // The details price type and price editing state depend on this choice, so both
                // are refreshed.
                RaisePropertyChanged("CompositeDetailsPriceType");
                RaisePropertyChanged("CompositePriceType");
                RaisePropertyChanged("IsCompositePriceEditionEnabled");
            }
        }

        /// <summary>
        /// Rebuilds the dummy list from _item.CompositeDetails on every read and keeps the latest
        /// copy in _compositeDetailsDummyList. With no item or no details, it returns a new empty
        /// list.
        /// </summary>
        public List<CompositeDetailDummy> CompositeDetails
        {
            get
            {
                if (_item != null && _item.CompositeDetails != null && _item.CompositeDetails.Count > 0)
                {
                    return _compositeDetailsDummyList = DummyDetailsList(_item.CompositeDetails);
                }

                return _compositeDetailsDummyList = new List<CompositeDetailDummy>();
            }
        }

        public CompositeDetailDummy SelectedCompositeDetail
        {
            get
            {
                return _selectedCompositeDetail;
            }
            // Selecting a row changes which remove and reorder commands are available. CanAdd does
            // not depend on the selection, so it is not raised.
            set
            {
                _selectedCompositeDetail = value;

                RaisePropertyChanged("CanRemoveCurrentCompositeDetail");
                RaisePropertyChanged("CanOrderUpCurrentCompositeDetail");
                RaisePropertyChanged("CanOrderDownCurrentCompositeDetail");
            }
        }

        public CompositeDetail CurrentCompositeDetail
        {
            get
            {
                return _currentCompositeDetail;
            }
            // Raises no notification. Callers refresh the editor with
            // RaisePropertiesCompositeDetail.
            set
            {
                _currentCompositeDetail = value;

            }
        }

        /// <summary>
        /// Reads None when no item is loaded. The setter writes to _item without a null check.
        /// </summary>
        public CompositeDetailsPriceType CompositeDetailsPriceType
        {
            get
            {
                if (_item != null)
                {
                    return _item.CompositeDetailsPriceType;
                }
                else
                {
                    return CompositeDetailsPriceType.None;
                }
            }
            set
            {
                _item.CompositeDetailsPriceType = value;
            }
        }

        /// <summary>
        /// Both accessors assume that _currentCompositeDetail is set.
        /// </summary>
        public CompositeDetailType DetailType
        {
            get
            {
                return _currentCompositeDetail.DetailType;
            }
            set
            {
                _currentCompositeDetail.DetailType = value;

                // The component key is cleared because a key chosen under the previous detail type
                // does not belong to the new one. The whole detail editor is then refreshed.
                _currentCompositeDetail.ComponentKeyId = string.Empty;

                RaisePropertiesCompositeDetail();
            }
        }

        public CompositeDetailQuantityType CompositeDetailQuantityType
        {
            get
            {
                return _currentCompositeDetail.QuantityType;
            }
            // Switching between fixed, ranged and unlimited quantities changes which quantity
            // fields apply and whether the detail can be added, so all of those are notified.
            set
            {
                _currentCompositeDetail.QuantityType = value;

                RaisePropertyChanged("CompositeDetailQuantityType");
                RaisePropertyChanged("Quantity");
                RaisePropertyChanged("MinRangedQuantity");
                RaisePropertyChanged("MaxRangedQuantity");
                RaisePropertyChanged("IsUnlimitedQuantityType");
                RaisePropertyChanged("IsFixedQuantityType");
                RaisePropertyChanged("IsRangedQuantityType");

                RaisePropertyChanged("CanAddCurrentCompositeDetail");
            }
        }
        #endregion

        #region ItemCategories
        public ItemCategoriesPresenter ItemCategoriesPresenter
        {
            get
            {
                return _itemCategoriesPresenter;
            }
        }
        #endregion
    }
}
