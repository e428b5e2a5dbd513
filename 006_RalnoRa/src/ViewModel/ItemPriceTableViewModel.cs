/*
 * Backs the screen that edits a price table, which is either an absolute table or a relative table
 * defined by a signed percentage on another absolute table. It keeps one working copy of the table
 * in _priceTable, exposes its fields as bindable properties, and hands loading, item and group
 * insertion, removal, import and saving to ItemPriceTablePresenter. Every path that replaces the
 * working copy (new, load by id, duplicate, navigation, save) ends in SetEntity or an equivalent
 * sequence. That sequence resets _isNew and _currentId, re-reads item prices and raises change
 * notifications. Grid actions do not touch the grid here; they raise events that the view handles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class ItemPriceTableViewModel : EntityViewModel<PriceTable>
    {
        /// <summary>
        /// Working copy of the table being edited. Loads go through a JSON round trip, so edits
        /// here do not change the instance the presenter or caller returned.
        /// </summary>
        private PriceTable _priceTable;
        private readonly ItemPriceTablePresenter _priceTablePresenter;
        private readonly FamiliesPresenter _familiesPresenter;
        private readonly ItemPresenter _itemPresenter;
        /// <summary>
        /// True until the working copy has been loaded from or saved to the presenter. It selects
        /// the insert or update path in SaveEntity and the ".new" or ".edit" permission that is
        /// checked.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Id used as the cursor for record navigation and for the enable rules in CanExecute. It
        /// is set whenever the working copy changes, and NavigateNext and NavigatePrevious also
        /// move it.
        /// </summary>
        private int _currentId;

        /// <summary>
        /// Grid column definitions for table lines. Price is shown with an amount template, the
        /// three discounts with a percentage template (header text formatted with "1", "2", "3"),
        /// and the price line as a PriceLines enum picker.
        /// </summary>
        private ObservableCollection<Column> _itemGroupColumns = new ObservableCollection<Column>
        {
            new Column("ItemKeyId", Language.Translate(42158), false, null, 70, true, false),
            new Column("ItemTypeHolder", Language.Translate(42159), false, null, 50, true, false),
            new Column("DescriptionHolder", Language.Translate(42160), false, null, 200, true, false),
            new Column("Price", Language.Translate(42161), false, new AmountCellTemplateAttribute(true), 90, true, true),
            new Column("Discount1", Language.Translate(42162, "1"), false, new PercentageCellTemplateAttribute(), 75, true, true),
            new Column("Discount2", Language.Translate(42162, "2"), false, new PercentageCellTemplateAttribute(), 75, true, true),
            new Column("Discount3", Language.Translate(42162, "3"), false, new PercentageCellTemplateAttribute(), 75, true, true),
            new Column("ItemPriceLineId", Language.Translate(42163), false, new EnumCellTemplateAttribute(typeof(PriceLines), false, true), 140, true, true)
        };

        public ObservableCollection<Column> ItemGroupColumns { get { return _itemGroupColumns; } }

        /// <summary>
        /// Raised by the menu handlers after RaiseRefreshData, so the view can open its own
        /// selection dialogs.
        /// </summary>
        public event EventHandler<EventArgs> AddItemsGridRequest;
        public event EventHandler<EventArgs> AddItemGroupsGridRequest;

        public event EventHandler<EventArgs> RemoveItemsGridRequest;

        public ItemPriceTableViewModel()
        {
            // The constructor starts on a fresh table from the presenter. CreatePriceTableMenu
            // indexes into Menu, so it needs the menu built by the base class to already hold its
            // first tab and group.
            SupportsNavigation = true;
            _priceTablePresenter = new ItemPriceTablePresenter();
            _familiesPresenter = new FamiliesPresenter();
            _itemPresenter = new ItemPresenter();
            _priceTable = _priceTablePresenter.GetNew();
            _isNew = true;
            AllowMultipleInstances = SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
            CreatePriceTableMenu();
        }

        public FamiliesPresenter FamiliesPresenter
        {
            get { return _familiesPresenter; }
        }

        public ItemPresenter ItemPresenter
        {
            get { return _itemPresenter; }
        }
        
        public bool IsAbsolutePriceTable
        {
            get { return _priceTable.PriceTableType == PriceTableType.Absolute; }
        }

        public bool IsRelativePriceTable
        {
            get { return _priceTable.PriceTableType == PriceTableType.Relative; }
        }

        /// <summary>
        /// The table type may only change while the table has no lines, so existing lines are never
        /// read under a different pricing mode.
        /// </summary>
        public bool CanChangePriceTableType
        {
            get { return (_priceTable.Items == null || !(_priceTable.Items.Count > 0)); }
        }

        /// <summary>
        /// Builds a new list on each read, so raising PriceTableItemList makes the grid rebind to
        /// current contents. Returns null, not an empty list, when Items is null.
        /// </summary>
        public List<PriceTableItem> PriceTableItemList
        {
            get
            {
                var enumerable = _priceTable.Items?.Values;
                return enumerable?.ToList();
            }
        }

        /// <summary>
        /// Choices for the reference table of a relative table. An extra entry with Id 0,
        /// open-ended dates and no percentage always comes first, ahead of the presenter's list,
        /// which is queried again on every read.
        /// </summary>
        public List<PriceTable> AbsolutePriceTableList
        {
            get
            {
                var lista = new List<PriceTable>
                {
                    new PriceTable
                    {
                        Id = 0,
                        PriceTableType = PriceTableType.Absolute,
                        Description = Language.Translate(42164),
                        StartDate = DateTime.MinValue,
                        EndDate = DateTime.MaxValue,
                        AbsolutePriceLineId = 0,
                        PercentageReference = 0
                    }
                };

                lista.AddRange(_priceTablePresenter.GetAbsolutePriceTableList());

                return lista;
            }
        }
        
        #region Binded Properties

        /// <summary>
        /// Ids of 5 or less are refused with a warning and nothing is raised. For a different valid
        /// id, SetPriceTableId asks CanCloseRecord and may refuse. Raising the change afterwards in
        /// every case makes the bound control read back the id actually loaded.
        /// </summary>
        public int PriceTableId
        {
            get { return _priceTable.Id; }
            set
            {
                if (value <= 5)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42165), Language.Translate(42166));
                    return;
                }

                if (_priceTable.Id != value)
                {
                    SetPriceTableId(value);
                }

                RaisePropertyChanged("PriceTableId");
            }
        }

        public string PriceTableDescription
        {
            get { return _priceTable.Description; }
            set
            {
                _priceTable.Description = value;
                RaisePropertyChanged("PriceTableDescription");
            }
        }

        public DateTime PriceTableStartDate
        {
            get { return _priceTable.StartDate; }
            set
            {
                _priceTable.StartDate = value;
                RaisePropertyChanged("PriceTableStartDate");
            }
        }

        public DateTime PriceTableEndDate
        {
            get { return _priceTable.EndDate; }
            set
            {
                _priceTable.EndDate = value;
                RaisePropertyChanged("PriceTableEndDate");
            }
        }

        public PriceTableType PriceTableType
        {
            get { return _priceTable.PriceTableType; }
            set
            {
                _priceTable.PriceTableType = value;
                RaisePropertyChanged("PriceTableType");
                RaisePropertyChanged("IsAbsolutePriceTable");
                RaisePropertyChanged("IsRelativePriceTable");
            }
        }

        public int PriceTableAbsoluteTable
        {
            get { return _priceTable.AbsolutePriceLineId; }
            set
            {
                _priceTable.AbsolutePriceLineId = value;
                RaisePropertyChanged("PriceTableAbsoluteTable");
            }
        }

        /// <summary>
        /// The magnitude and sign of PercentageReference are shown as two controls. For example, a
        /// stored -10 reads as 10 here and -1 in PriceTableDiscountSign. The setter stores the
        /// value as given, so a positive entry also makes the sign positive, which is why the sign
        /// is raised too.
        /// </summary>
        public decimal PriceTableDiscount
        {
            get { return Math.Abs(_priceTable.PercentageReference); }
            set
            {
                _priceTable.PercentageReference = value;
                RaisePropertyChanged("PriceTableDiscount");
                RaisePropertyChanged("PriceTableDiscountSign");
            }
        }

        public int PriceTableDiscountSign
        {
            // Zero counts as positive: with a reference of 0 this reports +1 whatever sign was
            // chosen.
            get { return (_priceTable.PercentageReference >= 0 ? 1 : -1); }
            set
            {
                // Only the sign is rewritten and the magnitude is kept; for example, 10 with value
                // -1 becomes -10. Any value of 0 or below selects negative.
                if (value > 0)
                    _priceTable.PercentageReference = Math.Abs(_priceTable.PercentageReference);
                else
                    _priceTable.PercentageReference = (-Math.Abs(_priceTable.PercentageReference));
                RaisePropertyChanged("PriceTableDiscountSign");
            }
        }

        public decimal PriceTableDiscount1
        {
            get { return _priceTable.Discount1; }
            set
            {
                _priceTable.Discount1 = value;
                RaisePropertyChanged("PriceTableDiscount1");
            }
        }

        public decimal PriceTableDiscount2
        {
            get { return _priceTable.Discount2; }
            set
            {
                _priceTable.Discount2 = value;
                RaisePropertyChanged("PriceTableDiscount2");
            }
        }

        public decimal PriceTableDiscount3
        {
            get { return _priceTable.Discount3; }
            set
            {
                _priceTable.Discount3 = value;
                RaisePropertyChanged("PriceTableDiscount3");
            }
        }

        public void UpdatePrice(PriceTableItem currentItem, int newPriceLine)
        {
            if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(currentItem.ItemKeyId))
            {
                var itemBE = GlobalVars.GlobalDictionaryItems[currentItem.ItemKeyId];
                switch (newPriceLine)
                {
                    case 1:
                        if (_priceTable.IsTaxIncludedPrice)
                        {
                            currentItem.Price = itemBE.RetailPrice1;
                            break;
                        }

                        currentItem.Price = itemBE.NetPrice1;
                        break;
                    case 2:
                        if (_priceTable.IsTaxIncludedPrice)
                        {
                            currentItem.Price = itemBE.RetailPrice2;
                            break;
                        }

                        currentItem.Price = itemBE.NetPrice2;
                        break;
                    case 3:
                        if (_priceTable.IsTaxIncludedPrice)
                        {
                            currentItem.Price = itemBE.RetailPrice3;
                            break;
                        }

                        currentItem.Price = itemBE.NetPrice3;
                        break;
                    case 4:
                        if (_priceTable.IsTaxIncludedPrice)
                        {
                            currentItem.Price = itemBE.RetailPrice4;
                            break;
                        }

                        currentItem.Price = itemBE.NetPrice4;
                        break;
                    case 5:
                        if (_priceTable.IsTaxIncludedPrice)
                        {
                            currentItem.Price = itemBE.RetailPrice5;
                            break;
                        }

                        currentItem.Price = itemBE.NetPrice5;
                        break;
                    default:
                        currentItem.PriceLineId = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses between two captions depending on whether the table has any lines yet.
        /// </summary>
        public string PriceTableItemsDescription
        {
            get
            {
                return (_priceTable.Items == null || !(_priceTable.Items.Count > 0)
                            ? Language.Translate(42167)
                            : Language.Translate(42168));
            }
        }

        public bool IsTaxIncludedPrice
        {
            get { return _priceTable.IsTaxIncludedPrice; }
            set
            {
                _priceTable.IsTaxIncludedPrice = value;
                RaisePropertyChanged("IsTaxIncludedPrice");
            }
        }

        /// <summary>
        /// Options for the PriceTableDiscountSign picker; the keys are the values that its setter
        /// receives.
        /// </summary>
        public List<KeyValuePair<int, string>> PriceSignValues
        {
            get
            {
                return new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(-1, Language.Translate(42169)),
                    new KeyValuePair<int, string>(+1, Language.Translate(42170))
                };
            }
        }

        #endregion

        public override bool IsNew { get { return _isNew; } protected set { _isNew = value; } }
        public override string[] BindingEntityKeysValues
        {
            // Returns null, so this editor supplies no key values to the base binding.
            get { return null; }
        }
        public override PriceTable Model
        {
            get { return _priceTable; }
        }

        public override PresenterBase<PriceTable> Presenter
        {
            get { return _priceTablePresenter; }
        }

        public override Type ModelType
        {
            get { return typeof(PriceTable); }
        }

        public override string Title
        {
            // Produces an empty title when there is no table, otherwise a title that distinguishes
            // a new table from an existing one and includes the description.
            get { return (_priceTable != null ? GC.Core.Utils.Utils.SetTitle(_isNew, Language.Translate(42171), Language.Translate(42165) + ": " + _priceTable.Description) : string.Empty); }
        }

        public override PresenterBase BasePresenter
        {
            get { return _priceTablePresenter; }
        }
        public override object BaseModel
        {
            get { return _priceTable; }
        }

        private void AddItemsGrid(CommandParameter obj)
        {
            // Each grid handler refreshes data before raising its event, so the view reacts on
            // current state. With no subscriber, nothing more happens.
            RaiseRefreshData();
            if (AddItemsGridRequest != null)
                AddItemsGridRequest(this, new EventArgs());
        }

        private void AddItemGroupsGrid(CommandParameter obj)
        {
            RaiseRefreshData();
            if (AddItemGroupsGridRequest != null)
                AddItemGroupsGridRequest(this, new EventArgs());
        }

        private void RemoveItemsGrid(CommandParameter obj)
        {
            RaiseRefreshData();
            if (RemoveItemsGridRequest != null)
                RemoveItemsGridRequest(this, new EventArgs());
        }

        /// <summary>
        /// Deletion is only attempted for a saved table; a new one only shows a warning. On success
        /// the view closes. Presenter exceptions are caught and shown with their message instead of
        /// propagating.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            RaiseRefreshData();
            try
            {
                if (!_isNew)
                {
                    if (_priceTablePresenter.Delete(_priceTable))
                    {
                        RaiseRefreshData();
                        this.CloseView(null);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(32313));
                }
            }
            catch (Exception exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42172) + "\n" + exception.Message);
            }
        }

        /// <summary>
        /// Clearing the working copy makes SetEntity create a fresh table from the presenter. This
        /// only happens if CanCloseRecord allows leaving the current record.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            RaiseRefreshData();
            if (CanCloseRecord())
            {
                _priceTable = null;
                SetEntity();
            }
        }

        /// <summary>
        /// Deep-copies the current table through JSON, gives the copy a new SyncGuid and the id
        /// after MaxId, and marks it new so the next save inserts it. For example, with MaxId 12
        /// the copy gets id 13. The cursor, notifications and model are then reset from whichever
        /// table is current, copied or not.
        /// </summary>
        public void DuplicateTable(CommandParameter param)
        {
            RaiseRefreshData();
            if (CanCloseRecord() && _priceTable != null)
            {
                _priceTable = JsonConvert.DeserializeObject<PriceTable>(JsonConvert.SerializeObject(_priceTable));
                _priceTable.SyncGuid = Guid.NewGuid();
                _priceTable.Id = _priceTablePresenter.MaxId + 1;
                _isNew = true;
            }

            _currentId = _priceTable.Id;
            RaiseProperties();
            SetModel(_priceTable);
        }

        /// <summary>
        /// Copies the three header discounts onto every line, overwriting per-line values.
        /// RaiseProperties makes the grid rebind through the freshly built PriceTableItemList.
        /// </summary>
        public void ApplyMainDiscountsToAll()
        {
            if (_priceTable.Items != null)
            {
                foreach (KeyValuePair<string, PriceTableItem> item in _priceTable.Items)
                {
                    item.Value.Discount1 = _priceTable.Discount1;
                    item.Value.Discount2 = _priceTable.Discount2;
                    item.Value.Discount3 = _priceTable.Discount3;
                }

                RaiseProperties();
            }
        }

        /// <summary>
        /// Checks run in this order: permission ("ItemPriceTableViewModel.new" or ".edit"), cloud
        /// tables refused, presenter pre-validation, description length, and confirmation for an
        /// update. A failed check returns with a message. Any exception is shown as a warning and
        /// does not reach the caller. Data is refreshed before and after.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            RaiseRefreshData();
            try
            {
                if (_isNew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(ItemPriceTableViewModel).Name + ".new"))
                    {
                        MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(ItemPriceTableViewModel).Name + ".edit"))
                {
                    MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                    return;
                }
                if (_priceTable.IsCloudTable)
                {
                    MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(42173), Language.Translate(40734));
                    return;
                }
                if (CanSave())
                {
                    if (Validate())
                    {
                        MessageResult userResponse = MessageResult.OK;
                        string extraData = string.Empty;
                        try
                        {
                            // Failure to read ExtraData is ignored and the save continues as a
                            // normal save.
                            if (param != null && param.ExtraData != null)
                                extraData = param.ExtraData.ToString();
                        }
                        catch { }
                        // An update asks for confirmation only when the user preference requests
                        // it and the save did not come from closing the view. With "onClose" the
                        // answer is forced to Yes, so closing saves without a prompt.
                        if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")                          
                        {
                            userResponse = MessageDispatcher.Show(Language.Translate(42174), Language.Translate(42175), MessageButton.YesNo, MessageImage.Question);
                        }
                        if (extraData == "onClose")
                            userResponse = MessageResult.Yes;
                        // A new table is always saved. An existing one is saved if confirmed or if
                        // the preference does not ask.
                        if (_isNew || (userResponse == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation))
                        {
                            if(_isNew)
                            {
                                // On insert failure the method returns before SetEntity, so the
                                // table stays marked new and can be saved again.
                                if (!_priceTablePresenter.Save(_priceTable, _isNew))
                                {
                                    MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42172));
                                    return;
                                }
                                MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Information, Language.Translate(41676), Language.Translate(42176));
                                OnEntitySaved(_priceTable);
                            }
                            else
                            {
                                // Updates also run the base Validate(param); the presenter save is
                                // skipped when it fails, and the failure response goes to
                                // OnResponseUnsuccess.
                                FunctionResponse fr = this.Validate(param);
                                if (fr.Success && _priceTablePresenter.Save(_priceTable, _isNew))
                                {
                                    this.OnResponseSuccess();
                                    MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Information, Language.Translate(41676), Language.Translate(42176));
                                    OnEntitySaved(_priceTable);
                                }
                                else
                                {
                                    this.OnResponseUnsuccess(fr);
                                }
                            }
                            // With a non-null table, SetEntity marks the record as not new,
                            // reloads lines if needed and recomputes line prices from their price
                            // lines.
                            SetEntity();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42172) + "\n" + exception.Message);
            }
            RaiseRefreshData();
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter enables the command. Navigation needs MaxId above 5 and, for
            // next/last, the cursor below MaxId or, for previous/first, above 6; a new record
            // enables all four. For example, with MaxId 10 and cursor 10, next is disabled.
            if (param == null) 
                return true;

            switch (param.Action)
            {
                case "save":
                    // showMessage is false so command-state polling never opens a dialog.
                    return CanSave(false);
                case "duplicate":
                case "delete":
                    return !_isNew;
                case "next":
                    return ((_currentId < _priceTablePresenter.MaxId && _priceTablePresenter.MaxId > 5) || _isNew);
                case "previous":
                    return ((_currentId > 6 && _priceTablePresenter.MaxId > 5) || _isNew);
                case "first":
                    return ((_currentId > 6 && _priceTablePresenter.MaxId > 5) || _isNew);
                case "last":
                    return ((_currentId < _priceTablePresenter.MaxId && _priceTablePresenter.MaxId > 5) || _isNew);
                default:
                    return true;
            }
        }
        
        #region Basic Price Table Methods

        /// <summary>
        /// Unless multiple views are allowed, the current record must be allowed to close first.
        /// The given table is copied through JSON, so edits do not reach the caller's instance.
        /// </summary>
        public void SetPriceTable(PriceTable item)
        {
            if (AllowMultipleInstances || CanCloseRecord())
            {
                _priceTable = JsonConvert.DeserializeObject<PriceTable>(JsonConvert.SerializeObject(item));
                SetEntity();
            }
        }
        /// <summary>
        /// Navigation passes false to skip the close check. If the presenter returns null for the
        /// id, the JSON round trip yields null and SetEntity creates a new table instead.
        /// </summary>
        public void SetPriceTableId(int id, bool executeCanCloseRecord = true)
        {
            if (executeCanCloseRecord && !CanCloseRecord())
                return;
            _priceTable = JsonConvert.DeserializeObject<PriceTable>(JsonConvert.SerializeObject(_priceTablePresenter.GetEntity(id)));
            SetEntity();
        }
        /// <summary>
        /// Each add or remove method changes lines through the presenter and then raises the three
        /// properties derived from Items.
        /// </summary>
        public void AddItem(ItemBE item, decimal price, bool isTaxIncluded, decimal discount1, decimal discount2, decimal discount3)
        {
            _priceTablePresenter.AddItem(_priceTable, item, price, isTaxIncluded, discount1, discount2, discount3);
            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
        }

        public void AddItems(List<ItemBE> list, decimal discount1, decimal discount2, decimal discount3)
        {
            _priceTablePresenter.AddItems(_priceTable, list, discount1, discount2, discount3);
            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
        }

        public void AddGroup(ItemGroupBE group, decimal discount1, decimal discount2, decimal discount3)
        {
            _priceTablePresenter.AddGroup(_priceTable, group, discount1, discount2, discount3);
            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
        }

        public void AddGroups(List<ItemGroupBE> list, decimal discount1, decimal discount2, decimal discount3)
        {
            _priceTablePresenter.AddGroups(_priceTable, list, discount1, discount2, discount3);
            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
        }

        public void RemoveItems(List<PriceTableItem> list)
        {
            // A null selection is ignored. Declining the prompt removes nothing, though the
            // notifications are still raised.
            if (list == null)
                return;

            if (MessageDispatcher.Show(Language.Translate(42177), Language.Translate(42175), MessageButton.YesNo) == MessageResult.Yes)
            {
                _priceTablePresenter.RemoveItems(_priceTable, list);
            }

            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Adds a grid group with add-items, add-groups, delete and import buttons. It inserts that
        /// group at position 2 of the first menu tab, so that tab must already hold at least two
        /// entries. It also adds a duplicate button to the tab's first group, which must be a
        /// MenuGroup.
        /// </summary>
        private void CreatePriceTableMenu()
        {
            var gridMenuGroup = new MenuGroup("gridOptions", Language.Translate(42178));
            gridMenuGroup.Items.Add(CreateMenuButton("addItemsButton", Language.Translate(42179), "", "16x16/item-add.png", "32x32/item-add.png", AddItemsGrid));
            gridMenuGroup.Items.Add(CreateMenuButton("addItemGroupsButton", Language.Translate(42180), "", "16x16/item_group_add.png", "32x32/item_group_add.png", AddItemGroupsGrid));
            gridMenuGroup.Items.Add(CreateMenuButton("deleteItems", Language.Translate(42181), "", "16x16/delete.png", "32x32/delete.png", RemoveItemsGrid));
            gridMenuGroup.Items.Add(CreateMenuButton("swiftImport", Language.Translate(42032), new CommandParameter("swiftImport", "ExportGroup"), "16x16/export_to_xls.png", "32x32/export_to_xls.png",OpenSwiftImport));
            ((MenuGroup)Menu.Items[0].Items[0]).Items.Add(CreateMenuButton("duplicate", Language.Translate(42182), "duplicate", "16x16/clip_copy.png", "32x32/clip_copy.png", DuplicateTable));
            Menu.Items[0].Items.Insert(2, gridMenuGroup);
        }

        private void OpenSwiftImport(CommandParameter obj)
        {
            // The line list is refreshed only when the presenter reports that the import changed
            // the table.
            if (_priceTablePresenter.OpenSwiftImport(_priceTable))
                RaisePropertyChanged("PriceTableItemList");
        }

        /// <summary>
        /// With no table, a new one is created, described by a translated prefix plus its id, and
        /// marked new. Otherwise the record is marked as existing, its lines are loaded on demand,
        /// and their prices are recomputed. The cursor is synced before notifications and SetModel
        /// so that navigation rules see the right id.
        /// </summary>
        private void SetEntity()
        {
            if (_priceTable == null)
            {
                _priceTable = _priceTablePresenter.GetNew();
                _priceTable.Description = Language.Translate(42183) + " " + _priceTable.Id.ToString();
                _isNew = true;
            }
            else
            {
                _isNew = false;
                if(_priceTable.Items == null)
                {
                    _priceTablePresenter.LoadPriceTable(_priceTable);
                }
                UpdateItemPrices(_priceTable.Items);
            }

            _currentId = _priceTable.Id;

            RaiseProperties();
            SetModel(_priceTable);
        }

        /// <summary>
        /// Only lines with a price line above 0 are repriced. A price line outside 1–5 makes
        /// UpdatePrice set PriceLineId to 0.
        /// </summary>
        private void UpdateItemPrices(Dictionary<string, PriceTableItem> items)
        {
            if (items != null && items.Count > 0)
            {
                foreach (KeyValuePair<string, PriceTableItem> item in items)
                {
                    if (item.Value.ItemPriceLineId > 0)
                    {
                        UpdatePrice(item.Value, item.Value.ItemPriceLineId);
                    }
                }
            }
        }

        /// <summary>
        /// Raises every bound property, including derived ones, after the whole table has been
        /// replaced.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("PriceTableId");
            RaisePropertyChanged("PriceTableDescription");
            RaisePropertyChanged("PriceTableStartDate");
            RaisePropertyChanged("PriceTableEndDate");
            RaisePropertyChanged("PriceTableType");
            RaisePropertyChanged("IsAbsolutePriceTable");
            RaisePropertyChanged("IsRelativePriceTable");
            RaisePropertyChanged("PriceTableAbsoluteTable");
            RaisePropertyChanged("PriceTableDiscount");
            RaisePropertyChanged("PriceTableDiscountSign");
            RaisePropertyChanged("PriceTableDiscount1");
            RaisePropertyChanged("PriceTableDiscount2");
            RaisePropertyChanged("PriceTableDiscount3");
            RaisePropertyChanged("PriceTableItemList");
            RaisePropertyChanged("CanChangePriceTableType");
            RaisePropertyChanged("PriceTableItemsDescription");
            RaisePropertyChanged("GridSelectedItems");
            RaisePropertyChanged("IsTaxIncludedPrice");
            RaisePropertyChanged("Title");
        }

        /// <summary>
        /// The presenter returns a message for any problem; null or empty means the table may be
        /// saved.
        /// </summary>
        private bool CanSave(bool showMessage = true)
        {
            var message = _priceTablePresenter.PreValidate(_priceTable);
            if (string.IsNullOrEmpty(message))
                return true;

            if (showMessage)
            {
                MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(42173), message);
            }

            return false;
        }

        private bool Validate()
        {
            // Descriptions longer than 20 characters are rejected with a warning that names the
            // limit.
            if (_priceTable.Description.Length > 20 )
            {
                MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(42173), Language.Translate(47080, Language.Translate(70), "20"));
                return false;
            }
            return true;
        } 

        #endregion

        #region Navigation

        /// <summary>
        /// Navigation does nothing unless MaxId exceeds 5. The target is loaded without asking
        /// CanCloseRecord.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_priceTablePresenter.MaxId > 5)
            {
                var id = _priceTablePresenter.GetMinId();
                SetPriceTableId(id, false);
            }
        }

        protected override void NavigateLast()
        {
            if (_priceTablePresenter.MaxId > 5)
                SetPriceTableId(_priceTablePresenter.MaxId, false);
        }

        protected override void NavigateNext()
        {
            // At or past MaxId, or with MaxId below 6, it wraps to the first table. For example,
            // with MaxId 9 and cursor 9, it goes first. The cursor moves before loading, and an id
            // of 5 or less is not loaded.
            if (_priceTablePresenter.MaxId >= 6 && _currentId < _priceTablePresenter.MaxId)
            {
                _currentId = _priceTablePresenter.GetNextId(_currentId);
                if (_currentId > 5)
                {
                    SetPriceTableId(_currentId, false);
                }
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            // With the cursor at 0 or below it wraps to the last table. Otherwise it steps back
            // through GetPreviousId and loads only ids above 5.
            if (_priceTablePresenter.MaxId >= 0 && _currentId > 0)
            {
                _currentId = _priceTablePresenter.GetPreviousId(_currentId);
                if (_currentId > 5)
                {
                    SetPriceTableId(_currentId, false);
                }
            }
            else
            {
                NavigateLast();
            }
        }

        #endregion


    }


}
