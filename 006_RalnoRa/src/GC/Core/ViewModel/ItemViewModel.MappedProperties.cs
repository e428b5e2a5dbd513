/*
 * Maps the loaded item entity held in _item onto bindable view-model properties, validates it for
 * the UI through IDataErrorInfo, and handles record navigation, duplication, batch editing and
 * stock-grid selection. Most mapped properties read and write through _item, raise PropertyChanged
 * so the bound view refreshes, and fall back to a default when no item is loaded. Navigation walks
 * the presenter's item list by index with _currentIndex and wraps around at both ends. Stock
 * selection is chained: choosing a warehouse row either loads that warehouse's attribute stock
 * list or forwards the row to SelectedItemStock, which records a hash of each stock it sees so
 * later changes can be detected.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        #region Publics

        /// <summary>
        /// The setter stores the selection and writes the matching key into the item's
        /// ExtraTableType: null for the _nullExtraTable entry, the bare TypeName for free tables,
        /// and TypeName + "." + Description otherwise. For example, a type "T" with description "D"
        /// is stored as "T.D".
        /// </summary>
        public ExtraTablesAndFieldsSettings SelectedExtraTable
        {
            get 
            {
                return _selectedExtraTable;
            }
            set 
            {
                _selectedExtraTable = value;

                // _nullExtraTable is the "no table" choice, so picking it clears the item's link
                // instead of building a key from it.
                if (_selectedExtraTable == _nullExtraTable)
                    _item.ExtraTableType = null;
                else
                {
                    if (_selectedExtraTable.AssetsType == AssetsType.FreeTables)
                        _item.ExtraTableType = _selectedExtraTable.TypeName;
                    else
                        _item.ExtraTableType = _selectedExtraTable.TypeName + "." + _selectedExtraTable.Description;
                }
            }
        }

        /// <summary>
        /// Returns the extra tables of typeName that the provider lists for the current user and
        /// group, keeping only those whose Description is registered for that type in the global
        /// dictionary with AllowMultipleRegistries set. Each kept entry is a clone labelled Prefix
        /// + "." + Description. An unknown typeName gives an empty list without calling the
        /// provider.
        /// </summary>
        private List<ExtraTablesAndFieldsSettings> GetEntityExtraTables(string typeName, string Prefix)
        {
            List<ExtraTablesAndFieldsSettings> extraTables = new List<ExtraTablesAndFieldsSettings>();

            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeName))
            {
                List<ExtraTablesAndFieldsSettings> tempList = new ExtraTablesAndFieldsSettingsProvider().GetAll(typeName, AssetsType.ExtraTable, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId, true);

                for (int i = 0; i < tempList.Count; i++)
                {
                    if (GlobalVars.GlobalDictionaryExtraTablesByType[typeName].ContainsKey(tempList[i].Description) && GlobalVars.GlobalDictionaryExtraTablesByType[typeName][tempList[i].Description].AllowMultipleRegistries)
                    {
                        // The label is changed on a clone, so the settings object returned by the
                        // provider keeps its own Label.
                        ExtraTablesAndFieldsSettings newItem = tempList[i].Clone();
                        newItem.Label = Prefix + "." + newItem.Description;
                        extraTables.Add(newItem);
                    }
                }
            }

            return extraTables;
        }

        /// <summary>
        /// Builds up to three free-table entries in the order 1, 2, 3, one for each table the
        /// global configuration marks visible, each named with its configured table name. These use
        /// AssetsType.FreeTables, so SelectedExtraTable stores only their TypeName.
        /// </summary>
        private List<ExtraTablesAndFieldsSettings> GetExtraFreeTables()
        {
            List<ExtraTablesAndFieldsSettings> extraTables = new List<ExtraTablesAndFieldsSettings>();

            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable1)
                extraTables.Add(new ExtraTablesAndFieldsSettings { Guid = "XDfree01", TypeName = typeof(XDfree01).Name, AssetsType = AssetsType.FreeTables, Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable1 });
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable2)
                extraTables.Add(new ExtraTablesAndFieldsSettings { Guid = "XDfree02", TypeName = typeof(XDfree02).Name, AssetsType = AssetsType.FreeTables, Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable2 });
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable3)
                extraTables.Add(new ExtraTablesAndFieldsSettings { Guid = "XDfree03", TypeName = typeof(XDfree03).Name, AssetsType = AssetsType.FreeTables, Description = GlobalVars.GlobalXConfigBE.OtherConfigurations.NameTable3 });

            return extraTables;
        }

        /// <summary>
        /// Builds a new list of the item's category values on every read and returns an empty list
        /// when there is no item or no categories, so a binding never receives null.
        /// </summary>
        public List<ItemCategories> ItemCategories
        {
            get
            {
                if (_item != null && _item.Categories != null)
                {
                    return _item.Categories.Values.ToList();
                }
                return new List<ItemCategories>();
            }
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// The whole-record error reported through IDataErrorInfo comes from GetError.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                return GetError();
            }
        }

        /// <summary>
        /// Runs its checks in a fixed order and returns the first failing message, or an empty
        /// string when all pass. The required fields KeyId, Description, ShortDescription and a
        /// non-zero GroupItem share message 31330. The barcode duplicate check comes next, followed
        /// by the attribute-barcode rules.
        /// </summary>
        private string GetError()
        {
            if (string.IsNullOrEmpty(KeyId))
            {
                return Language.Translate(31330);
            }
            if (string.IsNullOrEmpty(Description))
            {
                return Language.Translate(31330);
            }
            if (string.IsNullOrEmpty(ShortDescription))
            {
                return Language.Translate(31330);
            }
            if (GroupItem == 0)
            {
                return Language.Translate(31330);
            }

            // The presenter reports whether another item already uses this barcode, and that
            // item's key id is appended to the message.
            if (_presenter.BarcodeAlreadyAssigned(_item, out string assignedToKeyId))
            {
                return Language.Translate(34008) + assignedToKeyId;
            }

            //Barcode By Attributes cannot be used without attributes
            if (_item.BarcodeType == (int)BarcodeTypeEnum.Attributes)
            {
                // An attribute-based barcode needs the item to have attributes, otherwise message
                // 42260 is returned.
                if (_item.AttributeInfo == null || !_item.AttributeInfo.HasAttributes)
                {
                    return Language.Translate(42260);
                }
                // FirstOrDefault yields null when no mask has the item's BarcodeAttributeMaskId,
                // so an unset or unknown mask id fails the next check.
                ItemAttributeBarcodeMask selectedBarcodeAttributeMask = GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks.FirstOrDefault(x => x.Id == _item.BarcodeAttributeMaskId);
                // The chosen mask must exist and its attributes must match the item's own
                // attributes.
                if (selectedBarcodeAttributeMask == null || !_item.AttributeInfo.AttributesAreTheSame(selectedBarcodeAttributeMask.Attributes))
                {
                    return Language.Translate(42261);
                }
            }

            // An empty string is the no-error result that IDataErrorInfo expects.
            return string.Empty;
        }

        /// <summary>
        /// Returns the error for one bound property, and an empty string for any column name not
        /// listed. It splits the attribute-barcode rules between BarcodeType (missing attributes)
        /// and BarcodeAttributeMaskId (mask mismatch), so each problem appears on only one field.
        /// It also adds a Tax rule that GetError does not check.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "KeyId":
                        if (string.IsNullOrEmpty(KeyId))
                        {
                            result = Language.Translate(31330);
                        }
                        break;
                    case "Description":
                        // Trim is reached only when Description is not null or empty, thanks to
                        // short-circuiting. A value such as "   " trims to "" and is rejected.
                        if (string.IsNullOrEmpty(Description) || string.IsNullOrEmpty(Description.Trim()))
                        {
                            result = Language.Translate(31330);
                        }
                        break;
                    case "ShortDescription":
                        if (string.IsNullOrEmpty(ShortDescription))
                        {
                            result = Language.Translate(31330);
                        }
                        break;
                    case "GroupItem":
                        if (GroupItem == 0)
                        {
                            result = Language.Translate(31330);
                        }
                        break;
                    case "Tax":
                        // With no item this gives no error. Comment items are exempt from the
                        // positive-tax rule, which matches the ItemType setter forcing Tax to 0
                        // for them.
                        if (_item != null && _item.Tax1 <= 0 && _item.ItemType != (int)RalnoRa.Utils.ItemType.comment)
                        {
                            result = Language.Translate(32347);
                        }
                        break;
                    case "Barcode":
                        // Uses the same presenter check as GetError, so the field message and the
                        // record message agree.
                        if (_presenter.BarcodeAlreadyAssigned(_item, out string barcodeAssignedTo))
                        {
                            result = Language.Translate(34008) + barcodeAssignedTo;
                        }
                        break;
                    case "BarcodeType":
                        if (_item.BarcodeType == (int)BarcodeTypeEnum.Attributes)
                        {
                            if (_item.AttributeInfo == null || !_item.AttributeInfo.HasAttributes)
                            {
                                result = Language.Translate(42260);
                            }
                        }
                        break;
                    case "BarcodeAttributeMaskId":
                        if (_item.BarcodeType == (int)BarcodeTypeEnum.Attributes)
                        {
                            // The mask is checked only once attributes exist, because a missing
                            // attribute set is already reported under BarcodeType.
                            if (_item.AttributeInfo != null && _item.AttributeInfo.HasAttributes)
                            {
                                ItemAttributeBarcodeMask selectedBarcodeAttributeMask = GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks.FirstOrDefault(x => x.Id == _item.BarcodeAttributeMaskId);
                                if (selectedBarcodeAttributeMask == null || !_item.AttributeInfo.AttributesAreTheSame(selectedBarcodeAttributeMask.Attributes))
                                {
                                    result = Language.Translate(42261);
                                }
                            }
                        }
                        break;
                }
                return result;
            }
        }

        #endregion

        #region Commands and mapped properties

        /// <summary>
        /// Gets or sets the item picture
        /// </summary>
        public System.IO.Stream ItemPicture
        {
            // Each read rebuilds ItemBitmap from the stream, which raises an ItemBitmap change.
            // Position is reset before decoding so the Bitmap reads from the start, and reset
            // again afterwards so the caller also receives the stream at its start.
            get
            {
                if (_itemPicture != null)
                {
                    _itemPicture.Position = 0;
                    ItemBitmap = new Bitmap(_itemPicture);
                    _itemPicture.Position = 0;
                }
                return _itemPicture;
            }
            set
            {
                // Assigning a picture resets _loadedPicsFromResource to false before notifying.
                _itemPicture = value;
                _loadedPicsFromResource = false;
                RaisePropertyChanged("ItemPicture");
            }
        }

        /// <summary>
        /// A LastItemIndex of 0 or more means the presenter holds at least one item; otherwise
        /// nothing changes. On success it loads index 0, marks the record as not new and refreshes
        /// Title.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastItemIndex >= 0)
            {
                Item = _presenter.GetItem(0);
                IsNew = false;
                _currentIndex = 0;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Works like NavigateFirst but loads the presenter's last index and makes it current.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.LastItemIndex >= 0)
            {
                Item = _presenter.GetItem(_presenter.LastItemIndex);
                IsNew = false;
                _currentIndex = _presenter.LastItemIndex;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Advances while _currentIndex is below LastItemIndex; otherwise it wraps to the first
        /// item. For example, with LastItemIndex 4 and _currentIndex 4, it calls NavigateFirst and
        /// lands on 0. With no items it also falls through to NavigateFirst, which then does
        /// nothing.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastItemIndex >= 0)
            {
                if (_currentIndex < _presenter.LastItemIndex)
                {
                    _currentIndex += 1;
                    Item = _presenter.GetItem(_currentIndex);
                    IsNew = false;
                    RaisePropertyChanged("Title");
                    return;
                }
            }
            NavigateFirst();
        }

        /// <summary>
        /// Steps back while _currentIndex is above 0; at index 0 it wraps to the last item via
        /// NavigateLast.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastItemIndex >= 0)
            {
                if (_currentIndex > 0)
                {
                    _currentIndex -= 1;
                    Item = _presenter.GetItem(_currentIndex);
                    IsNew = false;
                    RaisePropertyChanged("Title");
                    return;
                }
            }
            NavigateLast();
        }

        /// <summary>
        /// Set by the ItemPicture getter whenever the picture stream is read.
        /// </summary>
        public Bitmap ItemBitmap
        {
            get { return _itemBitmap; }
            set
            {
                _itemBitmap = value;
                RaisePropertyChanged("ItemBitmap");
            }
        }

        /// <summary>
        /// Reads false when no item is loaded. The setter neither stores the value nor raises a
        /// change without an item.
        /// </summary>
        public bool IsSchedulerResource
        {
            get
            {
                if (_item == null)
                    return false;

                return _item.IsSchedulerResource;
            }
            set
            {
                if (_item != null)
                {
                    _item.IsSchedulerResource = value;
                    RaisePropertyChanged("IsSchedulerResource");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as IsSchedulerResource: false without an item, and writes
        /// ignored until an item is loaded.
        /// </summary>
        public bool Discontinued
        {
            get
            {
                if (_item == null)
                    return false;

                return _item.Discontinued;
            }
            set
            {
                if (_item != null)
                {
                    _item.Discontinued = value;
                    RaisePropertyChanged("Discontinued");
                }
            }
        }

        /// <summary>The item's reports in the ribbon (ItemViewModel.Reports.cs, with the report classes).</summary>
        partial void CreateReportsMenu();

        /// <summary>
        /// Loads the batch by batch key, item key, attribute code and warehouse, and shows an error
        /// if it is not found. Otherwise it sets the batch quantity to the available quantity and
        /// wraps it in a one-line sales detail, so the shared batch-info request used for documents
        /// can edit it. If the user confirms, the batch is saved and the grid row is updated.
        /// </summary>
        public void ShowBatchEditor(ItemBatchStock itemBatchstock)
        {
            ItemBatchPresenter oIP = new ItemBatchPresenter();
            ItemBatch localBatch = oIP.Get(itemBatchstock.BatchKeyId, itemBatchstock.ItemKeyId, itemBatchstock.AttributeCode, itemBatchstock.WarehouseId);
            if (localBatch != null)
            {
                localBatch.Quantity = itemBatchstock.AvailableQuantity;
                //Do dummy stock in justify the creation of a stock movement in batch order
                var dummyDetails = new  List<DocumentDetail>() { new SalesDocumentDetail() { Item = GlobalVars.GlobalDictionaryItems[itemBatchstock.ItemKeyId], Quantity = itemBatchstock.AvailableQuantity, Batches = new List<ItemBatch>() { localBatch } } };

                // StockFlow 0 and the default document type are passed for this stand-alone edit.
                // Editing, including the secondary fields, is allowed, but suggestions are not.
                var ea = new ItemBatchInfoEventArgs() { Details = dummyDetails, StockFlow = 0, AllowEdit = true, AllowSugestion = false, AllowEditSecondaryFields = true, DocumentType = default(EDocumentType) };
                // Cancel is read right after the request returns, so the handler must have
                // finished with the dialog by then.
                MainWindowViewModel.RequestItemBatchInfo(this, ea);

                if (!ea.Cancel)
                {
                    // Saves the batch object held in the detail, which is the same localBatch the
                    // dialog edited.
                    oIP.Save(dummyDetails[0].Batches[0], false);
                    //Let's refresh the itemBatchStock collection and refresh the grid
                    var elementToRefresh = _itemBatchStockData.FirstOrDefault(x => x.BatchGuid == dummyDetails[0].Batches[0].Guid);
                    // Only the grid row with the edited batch's Guid is updated; if no row
                    // matches, the grid stays as it was.
                    if (elementToRefresh != null)
                    {
                        int elementIndex = _itemBatchStockData.IndexOf(elementToRefresh);
                        if (elementIndex > -1)
                        {
                            _itemBatchStockData[elementIndex].ExpirationDate = dummyDetails[0].Batches[0].ExpirationDate;
                            // The list is replaced with a copy holding the same rows, so the
                            // binding receives a new collection reference and redraws the changed
                            // expiration date.
                            _itemBatchStockData = new List<ItemBatchStock>(_itemBatchStockData);
                            base.RaisePropertyChanged("ItemBatchStockData");
                        }
                    }
                }
            }
            else
            {
                // Shown when no batch matches the stock row's keys.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(65), Language.Translate(42262));
            }
        }

        /// <summary>
        /// Builds an "others" menu group with one button that opens ShowItemBarcodesConfig, and
        /// inserts it at position 2 of the first ribbon menu's items. That menu must already hold
        /// at least two items when this runs.
        /// </summary>
        private void CreateItembarcodeMenu()
        {
            var alternativebarcodeMenu = new MenuGroup("ItemOthersGroup", Language.Translate(32351));
            alternativebarcodeMenu.Items.Add(CreateMenuButton("alternativeBarcode", Language.Translate(32352), "AlternativeBarcode", "16x16/barcode.png", "32x32/barcode.png", ShowItemBarcodesConfig));
            Menu.Items[0].Items.Insert(2, alternativebarcodeMenu);
            return;
        }

        /// <summary>
        /// Opens linked reports, passing "Item" as the context name along with this view model.
        /// </summary>
        private void ShowReportView(CommandParameter Param)
        {
            MainWindowViewModel.ShowReportLinkToView(Param, this, "Item");
        }

        /// <summary>
        /// True only when an item is loaded and its PictureId is not Guid.Empty. A freshly
        /// duplicated item therefore reports no picture, because DuplicateItem clears PictureId.
        /// </summary>
        public bool HavePicture
        {
            get {
                if (_item != null && ( _item.PictureId != Guid.Empty))
                {
                    return true; 
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads an empty string without an item. The setter raises a change even when no item is
        /// loaded to store the value.
        /// </summary>
        public string ItemWarningMessage
        {
            get
            {
                if (_item != null)
                {
                    return _item.WarningMessage;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (_item != null)
                {
                   _item.WarningMessage = value;
                }
                RaisePropertyChanged("ItemWarningMessage");
            }
        }

        /// <summary>
        /// A plain stored map with no change notification, so replacing it after binding does not
        /// refresh the view.
        /// </summary>
        public Dictionary<int, string> ItemTypes
        {
            get { return _itemTypes;  }
            set {  _itemTypes = value; }
        }

        /// <summary>
        /// This property reads _item without a null check, so an item must be loaded. Each read
        /// refreshes _itemTypeNotComplement from the type: complement and complement-screen types
        /// set it to true and clear FollowItem. Every read also raises Item and
        /// ItemTypeNotComplement changes.
        /// </summary>
        public int ItemType
        {
            get
            {
                if (_item.ItemType == (int)RalnoRa.Utils.ItemType.Complement || _item.ItemType == (int)RalnoRa.Utils.ItemType.ComplementScreen) //if it is ingri
                {
                    _itemTypeNotComplement = true;
                    _item.FollowItem = false;
                }
                else
                {
                    _itemTypeNotComplement = false;
                }
                base.RaisePropertyChanged("Item");
                base.RaisePropertyChanged("ItemTypeNotComplement");
                return _item.ItemType;
            }
            set
            {
                // A comment item gets Tax 0, which the Tax validation rule accepts for comments.
                // Types 18 and 19, marked composite and item contract, refresh their own property
                // groups.
                _item.ItemType = value;
                if (value == (int)RalnoRa.Utils.ItemType.comment)
                {
                        Tax = 0;
                        base.RaisePropertyChanged("Tax");
                }

                if (value == 18)//Composite
                {
                    RaisePropertiesComposite();
                    RaisePropertiesCompositeDetail();
                }
                if (value == 19)//Item contract
                {
                    RaisePropertiesItemContract();
                    RaisePropertiesItemContractDetails();
                }

                // Raised after every type change so the views re-evaluate the stock, batch,
                // serial, composite, contract and tax states that depend on the type.
                base.RaisePropertyChanged("StockEnabled");
                base.RaisePropertyChanged("BatchEnabled");
                base.RaisePropertyChanged("SerialNumbersEnabled");
                base.RaisePropertyChanged("IsComposite");
                base.RaisePropertyChanged("IsItemContract");
                base.RaisePropertyChanged("TaxesEnabled");
            }
        }

        /// <summary>
        /// A one-element key array built from the model's KeyId, holding an empty string when no
        /// model is set.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (Model != null)
                    return new[] { Model.KeyId };
                else
                    return new[] { "" };
            }
        }

        /// <summary>
        /// Runs only with a loaded item once CanCloseRecord allows leaving the current record. It
        /// builds a new unsaved item from a copy of the current one, then shows it with stock
        /// settings but no stock history.
        /// </summary>
        public void DuplicateItem(CommandParameter param)
        {
            if (_item != null)
            {
                bool canClose = base.CanCloseRecord();
                if (canClose)
                {
                    ObservableCollection<ItemStock> duplicatedItemStockData = new ObservableCollection<ItemStock>();
                    ItemBE newItem;
                    if (_itemStockData != null)
                    {
                        // Only per-warehouse settings are carried over (minimum, restock,
                        // location, description), and never quantities or costs. Rows with
                        // WarehouseId 0 are skipped.
                        foreach (ItemStock iS in _itemStockData)
                        {
                            if (iS.WarehouseId != 0)
                            {
                                ItemStock newIS = new ItemStock
                                {
                                    IsNew = true,
                                    WarehouseId = iS.WarehouseId,
                                    MinimumQuantity = iS.MinimumQuantity,
                                    RestockQuantity = iS.RestockQuantity,
                                    WarehouseLocation = iS.WarehouseLocation,
                                    WarehouseDescription = iS.WarehouseDescription
                                };
                                duplicatedItemStockData.Add(newIS);
                            }
                        }
                    }
                    // A JSON round trip gives a separate object graph, so edits to the copy do not
                    // touch the original. Anything Json.NET does not serialize is not carried
                    // over.
                    newItem = JsonConvert.DeserializeObject <ItemBE>(JsonConvert.SerializeObject(_item));
                    _isDuplicate = true;
                    newItem.KeyId = _presenter.GetNextFreeItemId();
                    // The barcode is cleared before generation so the copy cannot keep the
                    // original's barcode, which the BarcodeAlreadyAssigned check would then
                    // reject.
                    newItem.Barcode = string.Empty;
                    newItem.Guid = Guid.NewGuid();
                    BarcodeGenerator.ProcessBarcodeGeneration(newItem, true);
                    // Stock, average cost, creation date, pictures and custom value ids are reset
                    // because they describe the original record, not the new one.
                    newItem.CurrentStock = 0;
                    newItem.AverageCostPrice = 0;
                    newItem.CreationDate = DateTime.Now;
                    newItem.PictureId = Guid.Empty;
                    newItem.ThumbId = Guid.Empty;
                    newItem.ClearCustomValuesIds();
                    _loadedPicsFromResource = false;
                    SetModel(newItem);
                    SetItem(newItem);
                    _isDuplicate = true;
                    // Setting ItemStockData selects its first row, which flows through
                    // SelectedWareHouseItemStock. Batch and serial-number grids start empty.
                    ItemStockData = duplicatedItemStockData;
                    ItemBatchStockData = new List<ItemBatchStock>();
                    ItemSerialNumbersStockData = new List<ItemSerialNumberStock>();
                    IsNew = true;
                }
            }
        }

        /// <summary>
        /// Only items the presenter can already find by KeyId, meaning stored items, may open
        /// barcode configuration. Others get an error message. The request event is raised only
        /// when a handler is attached.
        /// </summary>
        public void ShowItemBarcodesConfig(CommandParameter param)
        {
            if (_item != null && _item.KeyId != null && _presenter.GetItem(_item.KeyId) != null)
            {
                if (ShowItemBarcodesConfigRequest != null)
                    ShowItemBarcodesConfigRequest(this, EventArgs.Empty);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284), Language.Translate(32353));
            }
        }

        /// <summary>
        /// Uses the same stored-item check and error message as ShowItemBarcodesConfig before
        /// raising the extra-descriptions request.
        /// </summary>
        private void ShowItemExtraDescriptionConfig(CommandParameter obj)
        {
            if (_item != null && _item.KeyId != null && _presenter.GetItem(_item.KeyId) != null)
            {
                if (ShowExtraDescriptionsRequest != null)
                    ShowExtraDescriptionsRequest(this, EventArgs.Empty);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284), Language.Translate(32353));
            }
        }

        public bool ItemStockControl //Click on the stock control checkbox
        {
            get 
            {
                return _item != null && _item.StockControl;
            }
            // Turning stock control off resets stock type to M and both the warning and
            // negative-stock flags to warehouse settings, each through its own property so each
            // raises a change. Turning it on leaves them as they are.
            set
            {
                if (_item != null)
                {
                    _item.StockControl = value;
                }
                RaisePropertyChanged("ItemStockControl");
                if (!value) //if it is false reset the values...we shouldn't move this to the get/set encapsulation as it was being triggered before the databinding creation
                {
                    MainItemStockType = ProductCategory.M;
                    ItemMinimumStockWarning = MinimumStockWarningFlag.UseWarehouseSettings;
                    ItemNegativeStockPermission = NegativeStockPermissionFlag.UseWarehouseSettings;
                }
            }
        }

        /// <summary>
        /// Converts the item's integer StockType to the enum and back. It reads M when no item is
        /// loaded, and writes are dropped without an item, though a change is still raised.
        /// </summary>
        public RalnoRa.Utils.ProductCategory MainItemStockType
        {
            get {
                if (_item != null)
                {
                    return (ProductCategory)_item.StockType;
                }
                return ProductCategory.M;
            }
            set 
            { 
                if (_item != null)
                {
                    _item.StockType = (int)value;
                }
                RaisePropertyChanged("MainItemStockType"); 
            }
        }

        /// <summary>
        /// Same mapping pattern as MainItemStockType, with UseWarehouseSettings as the no-item
        /// default.
        /// </summary>
        public RalnoRa.Utils.MinimumStockWarningFlag ItemMinimumStockWarning
        {
            get
            {
                if (_item != null)
                {
                    return (MinimumStockWarningFlag)_item.MinimumStockWarning;
                }
                return MinimumStockWarningFlag.UseWarehouseSettings;
            }
            set
            {
                if (_item != null)
                {
                    _item.MinimumStockWarning = (int)value;
                }
                RaisePropertyChanged("ItemMinimumStockWarning");
            }
        }

        /// <summary>
        /// Same mapping pattern, with UseWarehouseSettings as the no-item default.
        /// </summary>
        public RalnoRa.Utils.NegativeStockPermissionFlag ItemNegativeStockPermission
        {
            get
            {
                if (_item != null)
                {
                    return (NegativeStockPermissionFlag)_item.NegativeStockPermission;
                }
                return NegativeStockPermissionFlag.UseWarehouseSettings;
            }
            set
            {
                if (_item != null)
                {
                    _item.NegativeStockPermission = (int)value;
                }
                RaisePropertyChanged("ItemNegativeStockPermission");
            }
        }

        public Type ItemStockType
        {
            get { return typeof(ItemStock); }
        }

        /// <summary>
        /// With attribute stock control, selecting a warehouse row exposes that warehouse's
        /// attribute stock list, found in _itemStockWareHouseAttributesData by WarehouseId. On the
        /// first selection of, say, warehouse 3, an empty list is created and stored under 3, and
        /// later selections of warehouse 3 reuse that same list. Without attribute stock control,
        /// the row itself becomes SelectedItemStock.
        /// </summary>
        public ItemStock SelectedWareHouseItemStock
        {
            get
            {
                return _selectedWareHouseItemStock;
            }
            set
            {
                _selectedWareHouseItemStock = value;
                RaisePropertyChanged("SelectedWareHouseItemStock");
                if (HasStockControlAttributes)
                {
                    if (_itemStockWareHouseAttributesData == null)
                    {
                        _itemStockWareHouseAttributesData = new Dictionary<int, List<ItemStock>>();
                    }
                    if (_selectedWareHouseItemStock != null)
                    {
                        if (_itemStockWareHouseAttributesData.ContainsKey(_selectedWareHouseItemStock.WarehouseId))
                        {
                            _itemStockAttributesData = _itemStockWareHouseAttributesData[_selectedWareHouseItemStock.WarehouseId];
                        }
                        else
                        {
                            _itemStockAttributesData = new List<ItemStock>();
                            _itemStockWareHouseAttributesData.Add(_selectedWareHouseItemStock.WarehouseId, _itemStockAttributesData);
                        }
                    }
                
                RaisePropertyChanged("ItemStockAttributesData");
                }
                else
                {
                    SelectedItemStock = _selectedWareHouseItemStock;
                }
            }
        }

        /// <summary>
        /// Returns the shared _selectedItemStock. Writes are ignored unless attribute stock control
        /// is on, because otherwise SelectedItemStock follows the warehouse selection.
        /// </summary>
        public ItemStock SelectedAttributesItemStock
        {
            get
            {
                return _selectedItemStock;
            }
            set
            {
                if (HasStockControlAttributes)
                {
                    SelectedItemStock = value;
                }
            }
        }

        /// <summary>
        /// Under attribute stock control, the first time a stock with a warehouse above 0 and a
        /// non-blank ItemKeyId is selected, its hash is stored under its unique key. Later
        /// selections never overwrite that hash, so it keeps the state from first sight. Every
        /// selection then raises the IS_ properties so their bound fields re-read.
        /// </summary>
        public ItemStock SelectedItemStock
        {
            get 
            {
                return _selectedItemStock;
            }
            set 
            {
                _selectedItemStock = value;
                RaisePropertyChanged("SelectedItemStock");
                if (HasStockControlAttributes && _selectedItemStock != null && _selectedItemStock.WarehouseId > 0)
                {
                    //Let's store the stock hash of every new itemStock active to detect any changes and spot it in order to notify on close event
                    string currentKey = _selectedItemStock.GetUniqueKey(true);
                    if (!string.IsNullOrWhiteSpace(_selectedItemStock.ItemKeyId) && !_itemStocksHash.ContainsKey(currentKey))
                    {
                        _itemStocksHash.Add(currentKey, ComputeItemStockHash(_selectedItemStock));
                    }
                }

                RaisePropertyChanged("IS_ItemKeyId");
                RaisePropertyChanged("IS_WarehouseId");
                RaisePropertyChanged("IS_AvailableQuantity");
                RaisePropertyChanged("IS_CustomerOrderQuantity");
                RaisePropertyChanged("IS_CustomerConsignmentQuantity");
                RaisePropertyChanged("IS_SupplierOrderQuantity");
                RaisePropertyChanged("IS_SupplierConsignmentQuantity");
                RaisePropertyChanged("IS_LastEntrance");
                RaisePropertyChanged("IS_LastExit");
                RaisePropertyChanged("IS_LastCostPrice");
                RaisePropertyChanged("IS_MinimumQuantity");
                RaisePropertyChanged("IS_RestockQuantity");
                RaisePropertyChanged("IS_WarehouseLocation");
                RaisePropertyChanged("IS_WarehouseDescription");
                RaisePropertyChanged("IS_AverageCostPrice");
                RaisePropertyChanged("IS_LastCostPrice");
            }
        }

        public string ItemStockColumnGenerator
        {
            // A fixed column-generator style name for the stock grid.
            get { return "columnGeneratorStyleWithWidth";  }
        }

        /// <summary>
        /// Filled by SetItemStockData on the first read while the field is null. Setting a
        /// non-empty collection selects its first row, which triggers the warehouse selection
        /// chain. Setting null or an empty collection leaves the previous selection in place.
        /// </summary>
        public ObservableCollection<ItemStock> ItemStockData
        {
            get 
            {
                if (_itemStockData == null)
                {
                    SetItemStockData();
                }
                return _itemStockData;
            }
            set
            {
                _itemStockData = value;
                if (_itemStockData != null && _itemStockData.Count > 0)
                {
                    SelectedWareHouseItemStock = _itemStockData[0];
                }
                RaisePropertyChanged("ItemStockData");
            }
        }
        #endregion
    }
}
