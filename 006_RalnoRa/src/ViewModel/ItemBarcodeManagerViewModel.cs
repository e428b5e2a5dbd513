/*
 * Manages the extra barcodes of one item: the item constructor loads the item's barcodes through
 * ItemBarcodePresenter and then starts a fresh, unsaved barcode. The bound properties all read and
 * write one selected barcode, and its net and retail prices are kept in step through the item's
 * tax rate. Save runs the CanSave checks, raises GetAttributeResult so the view can supply the
 * chosen attribute values, checks mask barcodes, and persists through the presenter. It then
 * updates ItemBarcodes and calls New, and Delete follows the same check, persist and reset order.
 * PrintLabelLayout lets the view confirm print options through PrintLayoutOptsRequest, then prints
 * a clone of the item carrying the selected barcode's values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.ViewModel	
{
    /// <summary>
    /// Also serves as the IDataErrorInfo source for the barcode form, so the view and CanSave
    /// report the same empty-barcode message.
    /// </summary>
    public class ItemBarcodeManagerViewModel : BindableBase, IDataErrorInfo
    {
        #region Variables

        /// <summary>
        /// True while the selected barcode has not been stored yet. New sets it, and a successful
        /// Save or OnItemSelected clears it. It is passed to the presenter's Save and decides
        /// whether the list gets an append or an in-place replace.
        /// </summary>
        private Boolean _isNew;
        private ItemBE _item;
        private string _previousBarcode;
        /// <summary>
        /// Stays null when the item's Tax1 is 0, and then both price conversions return their input
        /// unchanged.
        /// </summary>
        private XConfigTaxesBE _itemTax;
        private ItemBarcodePresenter _presenter;
        private ItemBarcodeBE _selectedItemBarcode;
        /// <summary>
        /// Copies of the item's attributes, each with one translated entry at index 0 ahead of the
        /// real values.
        /// </summary>
        private List<ItemAttribute> _itemAttributes;
        /// <summary>
        /// Save reads this right after raising GetAttributeResult, so whatever a handler stores
        /// here decides the saved attribute code. With no handler, the value left from earlier, or
        /// null, is used.
        /// </summary>
        private List<ItemAttributeElement> _itemAttributesResult;
        private ObservableCollection<ItemBarcodeBE> _itemBarcodes;

        #endregion Variables

        #region Events

        /// <summary>
        /// Raised only after a successful save, by which point New has already replaced the
        /// selection with a fresh barcode.
        /// </summary>
        public event EventHandler ItemBarcodeSaved;

        public event EventHandler GetAttributeResult;

        /// <summary>
        /// A public delegate field rather than an event. OnPrintLayoutOptsRequest invokes it, and
        /// printing goes on only if a handler sets Handled.
        /// </summary>
        public EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Creates only the presenter and leaves _item null, so New, Save and HasAttributes
        /// dereference null until an item is supplied.
        /// </summary>
        public ItemBarcodeManagerViewModel()
        {
            _presenter = new ItemBarcodePresenter();
        }

        /// <summary>
        /// Order matters: the tax is looked up and the barcode list and attribute copies are built
        /// before New, which reads _item to build the first unsaved barcode.
        /// </summary>
        public ItemBarcodeManagerViewModel(ItemBE item) : this()
        {
            _item = item;
            // A Tax1 of 0 means no tax lookup, so net and retail prices are later treated as
            // equal.
            if (_item.Tax1 != 0)
            {
                ItemPresenter presenter = new ItemPresenter();
                _itemTax = presenter.GetTax(_item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            }

            ItemBarcodes = new ObservableCollection<ItemBarcodeBE>(_presenter.GetAll(item.KeyId));
            _itemAttributes = new List<ItemAttribute>();
            foreach (ItemAttribute att in _item.AttributeInfo.Attributes)
            {
                ItemAttribute clonedAtt = att.Clone();
                // The translated entry becomes the first value of every attribute the view offers.
                clonedAtt.Values.Insert(0, new ItemAttributeValue { Value = Language.Translate(39723) });
                _itemAttributes.Add(clonedAtt);
            }

            // Leaves the view model in "new" mode with a fresh barcode selected.
            New();
        }

        #endregion Constructors

        #region Public Properties

        public Boolean IsNew
        {
            get { return _isNew; }
        }

        public Type ModelType
        {
            get { return typeof(ItemBarcodeBE); }
        }

        /// <summary>
        /// Setting this to either true or false copies the item's first retail and net prices onto
        /// the barcode, so any prices typed earlier are replaced.
        /// </summary>
        public Boolean UseItemPrice
        {
            get 
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.UseItemPrice;
                else
                    return false;
            }
            set 
            {
                if (_selectedItemBarcode != null)
                {
                    _selectedItemBarcode.UseItemPrice = value;
                    _selectedItemBarcode.RetailPrice = _item.RetailPrice1;
                    _selectedItemBarcode.NetPrice = _item.NetPrice1;

                    RaisePropertyChanged("ItemBarcodeRetailPrice");
                    RaisePropertyChanged("ItemBarcodeNetPrice");
                }
                RaisePropertyChanged("UseItemPrice");
            }
        }

        public string MaskCurrency
        {
            get { return GlobalVars.GlobalCurrency.MaskCurrency(true, true); }
        }

        public string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        /// <summary>
        /// The decimal part has one zero per configured quantity decimal, for example 3 places
        /// gives "#,###,###,###,##0.000". With 0 places the mask ends in a bare point.
        /// </summary>
        public string ItemBarcodeDecimalMask
        {
            get { return "#,###,###,###,##0." + new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces); }
        }

        /// <summary>
        /// Every wrapper property below reads from this object, so all of them are re-announced
        /// when the selection changes.
        /// </summary>
        public ItemBarcodeBE SelectedItemBarcode
        {
            get { return _selectedItemBarcode; }
            set
            {
                _selectedItemBarcode = value;
                RaisePropertyChanged("SelectedItemBarcode");
                RaisePropertyChanged("ItemBarcodeType");
                RaisePropertyChanged("ItemBarcodeCode");
                RaisePropertyChanged("ItemBarcodeQuantity");
                RaisePropertyChanged("ItemBarcodeDescription");
                RaisePropertyChanged("ItemBarcodeRetailPrice");
                RaisePropertyChanged("ItemBarcodeNetPrice");
                RaisePropertyChanged("ItemDescription");
                RaisePropertyChanged("UseItemPrice");
                RaisePropertyChanged("ItemAttributesCode");
            }
        }

        public List<ItemBarcodeTypeBE> BarCodeTypes
        {
            get { return GlobalVars.GlobalListItemBarcodeTypeBE; }
        }

        /// <summary>
        /// Builds a new column collection on each read.
        /// </summary>
        public ObservableCollection<Column> ModelColumns
        {
            get { return ModelType.GetColumns(BrowsableFlagTypes.AllowedInList); }
        }

        public ObservableCollection<ItemBarcodeBE> ItemBarcodes
        {
            get { return _itemBarcodes; }
            set 
            { 
                _itemBarcodes = value;
                RaisePropertyChanged("ItemBarcodes");
            }
	    }

        #region Item Code & Description

        public string ItemDescription
        {
            get 
            {
                if (_item != null)
                    return _item.Description;
                else
                    return String.Empty;
            }
        }

        #endregion Item Code & Description

        #region ItemBarcode

        /// <summary>
        /// Storing a type also applies that type's defaults. Alternative and Pack reset the prices
        /// to the item's prices through UseItemPrice, and Box sets quantity 1. Any other type keeps
        /// the current values.
        /// </summary>
        public Int32 ItemBarcodeType
        {
            get 
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.BarcodeType;
                else
                    return 0;
            }
            set
            {
                if (_selectedItemBarcode != null)
                {
                    _selectedItemBarcode.BarcodeType = value;

                    switch (_selectedItemBarcode.BarcodeType)
                    {
                        case (Int32)Enums.ItemBarcodeTypes.Alternative:
                            UseItemPrice = true;
                            break;
                        case (Int32)Enums.ItemBarcodeTypes.Box:
                            ItemBarcodeQuantity = 1;
                            break;
                        case (Int32)Enums.ItemBarcodeTypes.Pack:
                            UseItemPrice = true;
                            break;
                        default:
                        break;
                    }
                }

                RaisePropertyChanged("ItemBarcodeType");
            }
        }

        /// <summary>
        /// The setter first looks the code up through the presenter. If a barcode with that code
        /// exists, it replaces the whole selection and the view model switches to edit mode, so the
        /// next Save updates that record. Otherwise the code is written into the current selection.
        /// A null or empty value leaves the stored code as it was.
        /// </summary>
        public string ItemBarcodeCode
        {
            get
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.Barcode;
                else
                    return string.Empty;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    ItemBarcodeBE existing = _presenter.Get(value);
                    if (existing != null)
                    {
                        SelectedItemBarcode = existing;
                        OnItemSelected();
                    }
                    else
                    {
                        if (_selectedItemBarcode != null)
                            _selectedItemBarcode.Barcode = value;
                    }
                }

                RaisePropertyChanged("ItemBarcodeCode");
            }

        }

        public decimal ItemBarcodeQuantity
        {
            get 
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.Quantity;
                else
                    return 0M;
            }
            set 
            {
                if (_selectedItemBarcode != null)
                {
                    _selectedItemBarcode.Quantity = value;
                }
                RaisePropertyChanged("ItemBarcodeQuantity");
            }
        }

        /// <summary>
        /// Entering a net price recomputes the retail price. For example, with a 21% tax a net of
        /// 10 becomes 10 × 1.21 = 12.10.
        /// </summary>
        public decimal ItemBarcodeNetPrice
        {
            get
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.NetPrice;
                else
                    return 0M;
            }
            set 
            {
                if (_selectedItemBarcode != null)
                {
                    _selectedItemBarcode.NetPrice = value;
                    _selectedItemBarcode.RetailPrice = CalculateTaxIncludedPrice (_selectedItemBarcode.NetPrice);

                    RaisePropertyChanged("ItemBarcodeRetailPrice");
                }

                RaisePropertyChanged("ItemBarcodeRetailPrice");
            }
        }

        /// <summary>
        /// Input is cut to its first 20 characters, so a 25-character text keeps characters 1–20.
        /// Null is stored as null.
        /// </summary>
        public string ItemBarcodeDescription
        {
            get
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.Description;
                else
                    return string.Empty;
            }
            set
            {
                if (_selectedItemBarcode != null)
                    _selectedItemBarcode.Description = value?.Length > 20 ? value.Substring(0, 20) : value;

                RaisePropertyChanged("ItemBarcodeDescription");
            }    
        }

        /// <summary>
        /// Entering a retail price recomputes the net price. For example, with a 21% tax a retail
        /// of 12.10 gives 12.10 / 1.21 = 10.00. Because both directions round to cents, a round
        /// trip can move the other price by a cent.
        /// </summary>
        public decimal ItemBarcodeRetailPrice
        {
            get
            {
                if (_selectedItemBarcode != null)
                    return _selectedItemBarcode.RetailPrice;
                else
                    return 0M;
            }
            set 
            {
                if (_selectedItemBarcode != null)
                {
                    _selectedItemBarcode.RetailPrice = value;
                    _selectedItemBarcode.NetPrice = CalculateNetPrice (_selectedItemBarcode.RetailPrice);

                    RaisePropertyChanged("ItemBarcodeNetPrice");
                }

                RaisePropertyChanged("ItemBarcodeRetailPrice");
            }
        }

        #endregion ItemBarcode

        #region Item Attribute

        public Boolean HasAttributes => _item.AttributeInfo.HasAttributes;

        /// <summary>
        /// Reads the selection directly, without the null fallback the other wrappers use.
        /// </summary>
        public string ItemAttributesCode => _selectedItemBarcode.ItemAttributeCode;

        public List<ItemAttribute> ItemAttributes => _itemAttributes;

        /// <summary>
        /// The setter raises no change notification. The value is only read by Save.
        /// </summary>
        public List<ItemAttributeElement> ItemAttributesResult
        {
            get => _itemAttributesResult;
            set
            {
                _itemAttributesResult = value;
            }
        }

        #endregion Item Attribute

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The fresh barcode starts with the item's first retail and net prices, quantity 1 and
        /// UseItemPrice on. Its type is the first entry of the global type list, or the default 0
        /// when that list is empty.
        /// </summary>
        public void New()
        {
            _isNew = true;
            ItemBarcodeBE itemBarcodeNew = new ItemBarcodeBE
            {
                ItemKeyId = _item.KeyId,
                RetailPrice = _item.RetailPrice1,
                NetPrice = _item.NetPrice1,
                Quantity = 1,
                UseItemPrice = true
            };

            // Assigning the type directly skips the ItemBarcodeType setter, so no type defaults
            // are applied here.
            if (BarCodeTypes.Count > 0)
            {
                itemBarcodeNew.BarcodeType = BarCodeTypes[0].Id;
            }

            SelectedItemBarcode = itemBarcodeNew;

            RaisePropertyChanged("UseItemPrice");
            RaisePropertyChanged("IsNew");
            RaisePropertyChanged("ItemDescription");
        }

        /// <summary>
        /// Returns true only when CanSave reports nothing, any mask check passes and the presenter
        /// stores the barcode. Every false path shows an alert first.
        /// </summary>
        public Boolean Save()
        {
            String error = CanSave(_isNew);
            if (String.IsNullOrEmpty(error))
            {
                Int32 selectedBarcodeIndex = 0;

                // Repeats the 20-character cap for descriptions that reached the entity without
                // going through ItemBarcodeDescription.
                _selectedItemBarcode.Description = _selectedItemBarcode.Description?.Length > 20 ? _selectedItemBarcode.Description.Substring(0, 20) : _selectedItemBarcode.Description;

                // Gives the view the chance to fill ItemAttributesResult before the attribute code
                // is built from it.
                GetAttributeResult?.Invoke(this, EventArgs.Empty);

                _selectedItemBarcode.ItemAttributeCode = string.Empty;
                // The attribute list is emptied on every save, and only the code string computed
                // below carries the selection.
                _selectedItemBarcode.Attributes = new List<ItemAttributeElement>();
                if (_itemAttributesResult != null)
                {
                    _selectedItemBarcode.ItemAttributeCode = ItemAttributeElement.GetKey(_itemAttributesResult);
                }
                else
                {
                    _selectedItemBarcode.ItemAttributeCode = string.Empty;
                }

                // A mask barcode needs the item to have attributes. An item whose attribute list
                // is present but empty is refused with an alert before the mask is checked.
                if (!string.IsNullOrEmpty(_selectedItemBarcode.Barcode) && _selectedItemBarcode.BarcodeType == (int)Enums.ItemBarcodeTypes.Mask)
                {
                    if (_item.AttributeInfo.Attributes != null && _item.AttributeInfo.Attributes.Count == 0)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41905), Language.Translate(42246));
                        return false;
                    }

                    var barcodeValidationResponse = GlobalVars.ItemAttributeMaskManager.IsValid(_selectedItemBarcode.Barcode, _item.AttributeInfo.Attributes);
                    if (barcodeValidationResponse.Success == false)
                    {
                        barcodeValidationResponse.ShowErrorMessage();
                        return false;
                    }

                    // A mask barcode is stored with an empty attribute code, dropping the one just
                    // computed from the view's selection.
                    _selectedItemBarcode.ItemAttributeCode = String.Empty;
                }

                if (_presenter.Save(_selectedItemBarcode, _isNew))
                {
                    _selectedItemBarcode.CheckAttributes();

                    if (_isNew)
                    {
                        _itemBarcodes.Add(_selectedItemBarcode);
                    }
                    else
                    {
                        // Every list entry whose id matches is replaced with the saved object, so
                        // the grid shows the edited values.
                        while (selectedBarcodeIndex < _itemBarcodes.Count)
                        {
                            if (_itemBarcodes[selectedBarcodeIndex].id == _selectedItemBarcode.id)
                            {
                                _itemBarcodes[selectedBarcodeIndex] = _selectedItemBarcode;
                            }
                            selectedBarcodeIndex++;
                        }
                    }

                    _isNew = false;
                    RaisePropertyChanged("IsNew");

                    // New runs before ItemBarcodeSaved, so handlers see a fresh unsaved barcode
                    // rather than the one just stored.
                    New();

                    ItemBarcodeSaved?.Invoke(this, EventArgs.Empty);
                    return true;
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(36088), Language.Translate(36089));
                    return false;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(36090), error);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when CanDelete reports nothing and the presenter deletes the barcode.
        /// Every false path shows an alert first.
        /// </summary>
        public Boolean Delete()
        {
            String error = CanDelete();
            if (String.IsNullOrEmpty(error))
            {
                if (_presenter.Delete(_selectedItemBarcode))
                {
                    // The list entry is matched by barcode code, not by id. If no entry matches,
                    // nothing is removed.
                    ItemBarcodeBE itemBarcodeExisting = _itemBarcodes.FirstOrDefault(x => x.Barcode == _selectedItemBarcode.Barcode);

                    _itemBarcodes.Remove(itemBarcodeExisting);

                    New();
                    return true;
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(36088), Language.Translate(36091));
                    return false;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(36088), error);
                return false;
            }
        }

        /// <summary>
        /// Builds one message by concatenation, and an empty result means the barcode may be saved.
        /// It starts with Error, so an empty code is always reported. The duplicate checks below
        /// stop at the first conflict and add the conflicting key to the message.
        /// </summary>
        public String CanSave(Boolean isNew)
        {
            String response = String.Empty;

            response += Error;

            if (_selectedItemBarcode == null)
            {
                response += Language.Translate(36092);
                return response;
            }

            // A code already used by an item in the global item list with the same barcode type is
            // a conflict, whatever the save mode.
            var barcodeExisting = GlobalVars.GlobalListItemBE.FirstOrDefault(x => (x.BarcodeType == _selectedItemBarcode.BarcodeType) && (!String.IsNullOrEmpty(x.Barcode)) && x.Barcode.Equals(_selectedItemBarcode.Barcode));

            if (barcodeExisting != null)
            {
                response += Language.Translate(36093) + barcodeExisting.KeyId;
                return response;
            }

            if (!String.IsNullOrEmpty(_selectedItemBarcode.Barcode))
            {
                // For Normal barcodes, a code found as a key in GlobalDictionaryItems is refused,
                // and the message names that item's key and description.
                if (_selectedItemBarcode.BarcodeType == (int)Enums.ItemBarcodeTypes.Normal && GlobalVars.GlobalDictionaryItems.TryGetValue(_selectedItemBarcode.Barcode, out ItemBE item))
                {
                    response += Language.Translate(5069) + "\n " + item.KeyId + "  -  " + item.Description;
                    return response;
                }

                var itemBarcodeExisting = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(x => (x.BarcodeType == _selectedItemBarcode.BarcodeType) & (x.Barcode.Equals(_selectedItemBarcode.Barcode)));

                // Because && binds looser than |, this reads: a matching barcode record exists,
                // and it either belongs to another item (key compared ignoring case) or this is a
                // new barcode. Editing a barcode that already belongs to this item therefore
                // passes.
                if (itemBarcodeExisting != null && !itemBarcodeExisting.ItemKeyId.Equals(_item.KeyId, StringComparison.InvariantCultureIgnoreCase) | isNew)
                {
                    response += Language.Translate(36094) + itemBarcodeExisting.ItemKeyId;
                    return response;
                }
            }
            return response;
        }

        /// <summary>
        /// New barcodes can't be deleted. For an existing one, the messages for a missing selection
        /// or empty code and for an empty list can both be added to the one response.
        /// </summary>
        public String CanDelete()
        {
            String response = String.Empty;

            if (_isNew)
            {
                response += Language.Translate(36095);
            }
            else
            {
                if (_selectedItemBarcode == null)
                {
                    response += Language.Translate(36096);
                }
                else if (String.IsNullOrEmpty(_selectedItemBarcode.Barcode))
                {
                    response += Language.Translate(36097);
                }

                if (_itemBarcodes.Count <= 0)
                {
                    response += Language.Translate(36098);
                }
            }

            return response;
        }

        /// <summary>
        /// Switches to edit mode, so the next Save updates rather than inserts. The ItemBarcodeCode
        /// setter calls it after loading an existing barcode.
        /// </summary>
        public void OnItemSelected()
        {
            _isNew = false;
            RaisePropertyChanged("IsNew");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Treats Tax as a percentage and removes it: value / (1 + Tax/100), rounded to 2 places
        /// with halves away from zero. With Tax 21, 12.10 gives 10.00.
        /// </summary>
        private decimal CalculateNetPrice(decimal value)
        {
            if (_itemTax != null)
            {
                value = value / (1 + _itemTax.Tax / 100);
                value = value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            }

            return value;
        }

        /// <summary>
        /// Adds the tax the same way: value × (1 + Tax/100), rounded to 2 places with halves away
        /// from zero. With Tax 21, 10 gives 12.10.
        /// </summary>
        private decimal CalculateTaxIncludedPrice(decimal value)
        {
            if (_itemTax != null)
            {
                value = value * (1 + (_itemTax.Tax/ 100));
                value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            }

            return value;
        }

        #endregion Private Methods

        #region Implements IDataErrorInfo

        /// <summary>
        /// Reports only an empty barcode code. CanSave puts this at the front of its own message.
        /// </summary>
        public string Error
        {
            get 
            {
                string error = String.Empty;
                
                if (_selectedItemBarcode != null && String.IsNullOrEmpty(_selectedItemBarcode.Barcode))
                    error = Language.Translate(36099);

                return error;
            }
        }

        /// <summary>
        /// Only the ItemBarcodeCode column is validated, and every other column name yields an
        /// empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = String.Empty;
                
                if (_selectedItemBarcode != null)
                {
                    if (columnName == "ItemBarcodeCode")
                    {
                        if (String.IsNullOrEmpty(_selectedItemBarcode.Barcode))
                            error = Language.Translate(36099);
                    }
                }

                return error;
            }
        }

        #endregion Implements IDataErrorInfo

        #region Print Layout

        /// <summary>
        /// Of the item listing layouts, keeps only active ones whose content is a document or label
        /// and whose layout type is ListAndLabel.
        /// </summary>
        public List<Layout> LayoutsPrintLabelCard()
        {
            LayoutProvider layoutProvider = new LayoutProvider();

            List<Layout> aux = layoutProvider.GetLayoutsForPath(typeof(ItemBE).GetListingsLayoutPath(), false, true, true, true, true);

            List<Layout> response = new List<Layout>();

            foreach (Layout layout in aux)
            {
                if (!layout.Inactive)
                {
                    if (layout.ContentType == LayoutProjectType.Document || layout.ContentType == LayoutProjectType.Label)
                    {
                        if (layout.LayoutType == LayoutTypes.ListAndLabel)
                        {
                            response.Add(layout);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Needs the user's item layoutPrint permission and a saved barcode. Printing runs only if
        /// a handler of PrintLayoutOptsRequest marks the request handled. The printed data is a
        /// single clone of the item with the barcode's code, prices, quantity, description and any
        /// attributes laid over it.
        /// </summary>
        public void PrintLabelLayout(Layout layout)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(ItemBE).Name + ".layoutPrint"))
            {
                if (_isNew)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41905), Language.Translate(42247));
                    return;
                }

                // Layouts without an entity type are bound to ItemBE so the engine can map the
                // item fields.
                if (layout.EntityType == null)
                {
                    layout.EntityType = typeof(ItemBE);
                }

                List<PrintLayoutOpt> plos = new List<PrintLayoutOpt>
                {
                    new PrintLayoutOpt(1, layout, null, true, false, false, null)
                    {
                        JobHeader = layout.Name,
                        JobData = layout.Name,
                        LayoutsList = new ObservableCollection<Layout> { layout },
                        AllowInstances = true
                    }
                };

                PrintLayoutOptsRequestEventArgs e = OnPrintLayoutOptsRequest(plos);
                if (!e.Handled) { return; }

                var item = _item.Clone();
                item.Barcode = _selectedItemBarcode.Barcode;
                item.NetPrice1 = _selectedItemBarcode.NetPrice;
                item.RetailPrice1 = _selectedItemBarcode.RetailPrice;
                item.LabelSettings = new ItemLabelSettings();
                item.LabelSettings.BarcodeQuantity = _selectedItemBarcode.Quantity;
                item.LabelSettings.BarcodeExtraDescription = _selectedItemBarcode.Description;
                if (_selectedItemBarcode.Attributes != null) { item.LabelSettings.Attributes = _selectedItemBarcode.Attributes; }
                List<ItemBE> list = new List<ItemBE> { item };


                // Uses the first option as returned by the handler, which may hold a different
                // layout or printer than the one offered.
                PrintingSetting ps = e.PrintLayoutOpts.First().ToSettings(false, true, true);

                Layout layoutOpt = e.PrintLayoutOpts.First().Layout;

                // Layout content is loaded on demand when the chosen layout arrives without it.
                if (layoutOpt.Content == null)
                {
                    LayoutProvider layoutProvider = new LayoutProvider();
                    layoutProvider.FillContent(ref layoutOpt);
                }

                try
                {
                    PrintEngine.Print(list, layoutOpt, ps);
                }
                catch (Exception ex)
                {
                    // Print failures are shown to the user as an alert with the exception message,
                    // not rethrown.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32878), Language.Translate(32879));
            }
        }

        /// <summary>
        /// Offers a single-entry option list, with the add and close buttons hidden and disabled.
        /// The label printer from the terminal configuration is preset only when it is both
        /// configured and present. The arguments are returned even when no handler is attached, and
        /// Handled then keeps its initial value.
        /// </summary>
        private PrintLayoutOptsRequestEventArgs OnPrintLayoutOptsRequest(List<PrintLayoutOpt> lplo)
        {
            PrintLayoutOptsRequestEventArgs e = new PrintLayoutOptsRequestEventArgs(typeof(ItemBE).GetListingsLayoutPath())
            {
                PrintLayoutOpts = lplo,
                Controls = new PrintLayoutControls
                {
                    ShowJobHeader = true,
                    EnableAddButton = false,
                    EnableCloseItemButton = false,
                    HideAddButton = true,
                    HideCloseItemButton = true
                }
            };

            if (IniFile.TerminalConfiguration.TerminalMisc.HaveDefaultPrinterLabels && IniFile.TerminalConfiguration.TerminalMisc.ExistDefaultPrinterLabels)
            {
                e.DefaultPrinter = IniFile.TerminalConfiguration.TerminalMisc.DefaultPrinterLabels;
            }

            if (PrintLayoutOptsRequest != null){PrintLayoutOptsRequest(this, e);}
            
            return e;
        }

        /// <summary>
        /// Prints one copy without a dialog, using the option's printer, layout and label offset.
        /// Nothing is printed when PrintToPrinter is not true, or when the option is null. Missing
        /// layout content is loaded first and written back into the option.
        /// </summary>
        private void PrintLabel(PrintLayoutOpt plo, List<ItemBE> data)
        {
            if (plo == null) { return; }

            var ps = new PrintingSetting();

            if (plo.Layout.Content == null)
            {
                var layout = plo.Layout;
                var layoutProvider = new LayoutProvider();
                layoutProvider.FillContent(ref layout);
                plo.Layout = layout;
            }

            ps.CopyNumber = 1;
            ps.PrinterName = plo.Printer;
            ps.LayoutName = plo.Layout.Name;
            ps.ShowPrintDialog = false;
            ps.LabelOffset = plo.LabelOffset;

            if (plo.PrintToPrinter == true)
            {
                // Combines the modify-label, modify-region and save-region-by-entity-key print
                // modes for this job.
                ps.PrintMode = PrintingMode.ModifyLabel | PrintingMode.ModifyRegion | PrintingMode.SaveRegionByEntityKey;

                try
                {
                    PrintEngine.Print(data, plo.Layout, ps);
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(30393), ex.Message);
                }
            }
        }

        #endregion Print Layout
    }
}
