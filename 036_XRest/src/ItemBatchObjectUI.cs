/*
 * Lets the user pick or enter the batch for one document line (DocumentBodyBE) and writes the
 * choice into that line's ItemBatch (_batch). It shows a code entry and a search button, plus
 * expiration and production date pickers when the batch type asks for them. Typing a code (on the
 * listed keys or on leaving the field) or choosing from the search list both end in BatchSelected.
 * BatchSelected checks expiry and stock rules, then either copies an existing batch or starts a
 * new one, raises BatchChanged with the line and refreshes the widgets. CanAddNewBatch decides
 * whether a new batch may be created and whether the dates are editable, from the item's stock
 * control, the movement type and the document's stock flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;


namespace XRest
{
    public class ItemBatchObjectUI : BinContainer
    {
        private EntryXD _entryBathcCode;
        private XDctrDateCalendarWT _entryProductionDate;
        private XDctrDateCalendarWT _entryExpirationDate;

        private Window _parentWindow;
        private ItemBatch _batch;
        private DocumentBodyBE _body;
        private ItemBE _item;
        private XConfigDocumentsTypesBE _documentType;

        public delegate void EventHandlerBatchChange(DocumentBodyBE body);

        /// <summary>
        /// Raised with the line body each time BatchSelected accepts a batch, existing or new.
        /// </summary>
        public event EventHandlerBatchChange BatchChanged;

        public void OnBatchchanged()
        {
            if (BatchChanged != null)
                BatchChanged(_body);
        }

        public DocumentBodyBE Body
        {
            get { return _body; }
        }

        /// <summary>
        /// The item comes from the global dictionary by the line's item key; an unknown key falls
        /// back to an empty ItemBE. The widget name carries the line's Guid so each line's control
        /// has its own name.
        /// </summary>
        public ItemBatchObjectUI(Window parent, DocumentBodyBE body, XConfigDocumentsTypesBE documentType)
        {
            _batch = body.ItemBatch;
            _body = body;
            _documentType = documentType;
            _parentWindow = parent;

            if (!GlobalVars.GlobalDictionaryItems.TryGetValue(_body.ItemKeyId, out _item))
                _item = new ItemBE();

            var cc = new CommonUIUtils(parent);

            this.Name = "ItemBatchObjectUI" + body.Guid.ToString();
            HBox layoutMain = new HBox(false, 3);

            this.Add(layoutMain);

            VBox layoutLeft = new VBox(false, 3);
            XDctrButtonWT btBatchSearch = new XDctrButtonWT(ButtonType.Search);
            btBatchSearch.Clicked += BtBatchSearch_Clicked;
            layoutLeft.PackStart(btBatchSearch, true, false, 0);
            layoutMain.PackEnd(layoutLeft, false, true, 0);

            VBox layoutRight = new VBox(false, 3);
            layoutMain.PackStart(layoutRight, true, true, 0);

            HBox lineCode = new HBox(false, 3);
            layoutLeft.PackStart(lineCode, true, true, 0);
            lineCode.PackStart(cc.GetNewLabel(Language.Translate(39631), 100), false, false, 0);
            _entryBathcCode = cc.GetNewEntryText("");
            _entryBathcCode.Name = body.Guid.ToString();
            _entryBathcCode.KeyReleaseEvent += _entryBathcCode_KeyReleaseEvent;
            _entryBathcCode.FocusOutEvent += _entryBathcCode_FocusOutEvent;
            lineCode.PackStart(_entryBathcCode, true, true, 0);
            // Date rows are added only for the dates the line's batch type uses. A date picker
            // that is not created stays null and is touched only behind the same flags.
            if (_batch.BatchType.HasExpirationDate || _batch.BatchType.HasProductionDate)
            {
                if (_batch.BatchType.HasExpirationDate)
                {
                    //Validade
                    HBox lineExpiration = new HBox(false, 3);
                    layoutRight.PackStart(lineExpiration, true, false, 0);
                    lineExpiration.PackStart(cc.GetNewLabel(Language.Translate(39633), 100), false, false, 0);
                    _entryExpirationDate = cc.GetNewDateCalendar(DateTime.Now.Date);
                    // Dates are editable only when a new batch may be created. Otherwise they just
                    // display the chosen batch's stored dates.
                    _entryExpirationDate.Sensitive = CanAddNewBatch();
                    _entryExpirationDate.DateChanged += new XDctrDateCalendarWT.DateChangedHandler(entryExpirationDate_DateChanged);
                    lineExpiration.PackStart(_entryExpirationDate, true, true, 0);
                }
                if (_batch.BatchType.HasProductionDate)
                {
                    // Fabricação
                    HBox lineProduction = new HBox(false, 3);
                    layoutRight.PackStart(lineProduction, true, false, 0);
                    lineProduction.PackStart(cc.GetNewLabel(Language.Translate(39634), 100), false, false, 0);
                    _entryProductionDate = cc.GetNewDateCalendar(DateTime.Now.Date);
                    _entryProductionDate.Sensitive = CanAddNewBatch();
                    _entryProductionDate.DateChanged += new XDctrDateCalendarWT.DateChangedHandler(entryProductionDate_DateChanged);
                    lineProduction.PackStart(_entryProductionDate, true, true, 0);
                }
            }

            RaiseProperties();
        }

        /// <summary>
        /// The lookup runs only when the text differs from the current batch code, so leaving an
        /// unchanged field does nothing.
        /// </summary>
        private void _entryBathcCode_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (_entryBathcCode.Text != (_batch.KeyId ?? string.Empty))
                Keyboard_EnterEvent();
        }

        private void _entryBathcCode_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Same rule as on focus loss, triggered by releasing either of these two key codes.
            if (((int)args.Event.Key == 65293) || ((int)args.Event.Key == 65421))
                if (_entryBathcCode.Text != (_batch.KeyId ?? string.Empty))
                    Keyboard_EnterEvent();
        }

        /// <summary>
        /// The provider gets true when the item is stock-controlled and the program is online.
        /// Offline, all batches for the item and attribute are loaded and matched by exact code.
        /// Online, the provider is asked for that code in the line's origin warehouse. A null
        /// result reaches BatchSelected, which treats the text as a new code.
        /// </summary>
        public void Keyboard_EnterEvent()
        {
            var betchProvider = new ItemBatchProvider(_item.StockControl && !GlobalVars.IsOffline);
            ItemBatch itemBatch;
            if (GlobalVars.IsOffline)
            {
                string attributeCode = string.Empty;
                // A null or empty attribute code is passed as an empty string to the offline
                // query.
                if (!string.IsNullOrEmpty(_batch.AttributeCode)) attributeCode = _batch.AttributeCode;

                var eatchList = betchProvider.GetAll(_batch.ItemKeyId, attributeCode);

                if (eatchList != null && eatchList.Count > 0)
                    itemBatch = eatchList.FirstOrDefault(x => x.KeyId == _entryBathcCode.Text);
                else
                    itemBatch = null;
            }
            else
                itemBatch = betchProvider.Get(_entryBathcCode.Text, _batch.ItemKeyId, _batch.AttributeCode, _body.OriginWarehouse);

            BatchSelected(itemBatch);
        }

        /// <summary>
        /// Fills the search list. Offline it holds every batch of the item and attribute. Online, a
        /// stock-controlled item whose batch type moves Both lists only batches with positive
        /// quantity; otherwise every batch in the origin warehouse is listed. If the search returns
        /// no item, nothing changes.
        /// </summary>
        private void BtBatchSearch_Clicked(XDctrButtonWT button)
        {
            var betchProvider = new ItemBatchProvider(_item.StockControl && !GlobalVars.IsOffline);
            List<ItemBatch> list = new List<ItemBatch>();
            if (GlobalVars.IsOffline)
            {
                string attributeCode = string.Empty;
                if (!string.IsNullOrEmpty(_batch.AttributeCode)) attributeCode = _batch.AttributeCode;
                list = betchProvider.GetAll(_batch.ItemKeyId, attributeCode);
            }
            else if (_item.StockControl && _batch.BatchType.MovementType == ItemMovementType.Both)
                list = betchProvider.GetList(_batch.ItemKeyId, _batch.AttributeCode, _body.OriginWarehouse).FindAll(x => x.Quantity > 0 || GlobalVars.IsOffline);
            else
                list = betchProvider.GetList(_batch.ItemKeyId, _batch.AttributeCode, _body.OriginWarehouse);

            var msBatch = new QuickListSearchUI<ItemBatch>(_parentWindow, list, QuickSearchTypes.ItemBatch);
            var itemBatch = msBatch.GetSelectedItem();

            if (itemBatch != null)
                BatchSelected(itemBatch);
        }

        /// <summary>
        /// There are three outcomes. A found batch is checked, then copied into _batch. An unknown
        /// non-empty code becomes a new batch with a fresh Guid when CanAddNewBatch allows it.
        /// Otherwise the entry is cleared and a warning shown. Empty text with no batch just
        /// refreshes the widgets.
        /// </summary>
        public void BatchSelected(ItemBatch selectedItemBatch)
        {
            if (selectedItemBatch != null)
            {
                bool allowContinue = true;

                // Example: with MinimumExpirationDays 30, a batch expiring sooner than 30 days
                // from now fails. Users without ReadWriteAll are blocked; others are asked whether
                // to continue.
                if (selectedItemBatch.BatchType.HasExpirationDate && selectedItemBatch.BatchType.MinimumExpirationDays > 0)
                {
                    var vlMinDate = DateTime.Now.AddDays(selectedItemBatch.BatchType.MinimumExpirationDays);
                    if (vlMinDate > selectedItemBatch.ExpirationDate)
                    {
                        if (!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ReadWriteAll))
                        {
                            MessageDG.ShowExclamation(_parentWindow, "", Language.Translate(39640, selectedItemBatch.BatchType.MinimumExpirationDays.ToString()));
                            allowContinue = false;
                        }
                        else if (MessageDG.ShowQuestionYesNo(_parentWindow, "", Language.Translate(39640, selectedItemBatch.BatchType.MinimumExpirationDays.ToString()) + "." + Language.Translate(38234)) == MessageDG.MessageResponse.Yes)
                        {
                            allowContinue = true;
                        }
                        else
                        {
                            allowContinue = false;
                        }
                    }
                }

                // A batch whose warehouse is not in the global list is treated as coming from a
                // warehouse that forbids negative stock.
                var warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == selectedItemBatch.WarehouseId);

                if (warehouse == null)
                    warehouse = new WarehouseBE()
                    {
                        AllowNegativeStock = false
                    };

                // NegativeStockPermission 1 allows negative stock, and 0 defers to the warehouse
                // setting. Any other value disallows it, for example 2 gives false whatever the
                // warehouse says.
                var allowNegative = _item.NegativeStockPermission == 1 || (_item.NegativeStockPermission == 0 && warehouse.AllowNegativeStock);

                // This check runs after the expiry question, so a quantity shortfall still blocks
                // the batch even when the user confirmed the expiry.
                if (IsBatchQuantityInsufficient(selectedItemBatch,allowNegative))
                {
                    MessageDG.ShowExclamation(_parentWindow, "", Language.Translate(39689, _body.Quantity.ToString()));
                    allowContinue = false;
                }

                if (allowContinue)
                {
                    // Dates are copied only for the flags on the line's own batch type, and _batch
                    // keeps its BatchType.
                    _batch.Guid = selectedItemBatch.Guid;
                    _batch.IsNew = false;
                    _batch.KeyId = selectedItemBatch.KeyId;
                    if (_batch.BatchType.HasProductionDate)
                        _batch.ProductionDate = selectedItemBatch.ProductionDate;
                    if (_batch.BatchType.HasExpirationDate)
                        _batch.ExpirationDate = selectedItemBatch.ExpirationDate;

                    OnBatchchanged();
                }
            }
            else if (!string.IsNullOrEmpty(_entryBathcCode.Text) && CanAddNewBatch())
            {
                // A new batch takes its dates from the pickers, which were editable because
                // CanAddNewBatch allowed creation.
                _batch.Guid = Guid.NewGuid();
                _batch.IsNew = true;
                _batch.KeyId = _entryBathcCode.Text;
                if (_batch.BatchType.HasExpirationDate)
                    _batch.ExpirationDate = _entryExpirationDate.Value;
                if (_batch.BatchType.HasProductionDate)
                    _batch.ProductionDate = _entryProductionDate.Value;

                OnBatchchanged();
            }
            else if (!string.IsNullOrEmpty(_entryBathcCode.Text))
            {
                _entryBathcCode.Text = string.Empty;
                MessageDG.ShowExclamation(_parentWindow, "", Language.Translate(39690));
            }

            RaiseProperties();
        }
        
        /// <summary>
        /// True only when all hold: the item is stock-controlled, the document's stock flow is
        /// Input, the movement type is Both, the program is online, negative stock is not allowed,
        /// and the line quantity exceeds the batch quantity. For example, a line of 5 against a
        /// batch holding 3 is insufficient.
        /// </summary>
        private bool IsBatchQuantityInsufficient(ItemBatch selectedItemBatch, bool allowNegative)
        {
            return _item.StockControl && (_documentType.StockFlow == (int)StockFlow.Input) &&
                                         selectedItemBatch.BatchType.MovementType == ItemMovementType.Both
                                      && _body.Quantity > selectedItemBatch.Quantity && !GlobalVars.IsOffline && !allowNegative;
        }

        /// <summary>
        /// Picker changes write straight into _batch, even before any code is accepted.
        /// </summary>
        private void entryExpirationDate_DateChanged(DateTime date)
        {
            if (_batch != null && _batch.BatchType.HasExpirationDate)
                _batch.ExpirationDate = date;
        }

        private void entryProductionDate_DateChanged(DateTime date)
        {
            if (_batch != null && _batch.BatchType.HasProductionDate)
                _batch.ProductionDate = date;
        }

        /// <summary>
        /// Returns false for a stock-controlled item whose batch type moves Both on a document
        /// whose stock flow is not Output. Such a line must use an existing batch; every other case
        /// may create one.
        /// </summary>
        public bool CanAddNewBatch()
        {
            if (_item.StockControl == false)
                return true;

            if (_item != null && _item.StockControl &&
                 _body.ItemBatch.BatchType.MovementType == ItemMovementType.Both &&
                 _documentType.StockFlow != (int)StockFlow.Output
                )
                return false;

            return true;
        }

        /// <summary>
        /// Shows the line's batch in the widgets. A missing date is displayed as the current time.
        /// </summary>
        private void RaiseProperties()
        {
            if (_batch != null)
            {
                _entryBathcCode.Text = _batch.KeyId ?? string.Empty;
                if (_batch.BatchType.HasExpirationDate)
                    _entryExpirationDate.Value = _batch.ExpirationDate ?? DateTime.Now;
                if (_batch.BatchType.HasProductionDate)
                    _entryProductionDate.Value = _batch.ProductionDate ?? DateTime.Now;
            }
        }
    }
}
