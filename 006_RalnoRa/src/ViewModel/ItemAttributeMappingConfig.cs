/*
 * Backs an editor that moves one item attribute's values between an available list and an ordered
 * assigned list for a given item. Commands assign or unassign the selected values or all of them,
 * and reorder the assigned values. Attribute-level reorder requests are forwarded to event
 * subscribers. After each change the moved values get new Order numbers, then RaiseData notifies
 * the bound collections and CheckButtons recomputes the enable flags of the value buttons. When
 * the item has stock movements, StockControl is locked, and values that ItemAttributeProvider
 * reports as used for the item stay assigned.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;

#endregion

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Holds the mapping state for a single ItemAttribute on a single item and exposes it to a
    /// bound view through property-change notifications and commands.
    /// </summary>
    public class ItemAttributeMappingConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Both default to true. StockControl can later be overwritten through SetStockControl, or
        /// through the setter when the item has no movements.
        /// </summary>
        private bool _stockControl = true;
        private bool _askPrice = true;
        private ItemAttribute _itemAttribute;

        /// <summary>
        /// Selections are kept as collections so that a list bound to them can select several
        /// values at once. Code in this class also sets them, for example to re-select the first
        /// value after a move.
        /// </summary>
        private ObservableCollection<ItemAttributeValue> _selectedAssignedAttributeValues;
        private ObservableCollection<ItemAttributeValue> _selectedAvailableAttributeValues;

        /// <summary>
        /// Assigned holds the values mapped to the item, in their Order sequence. Available holds
        /// the rest of the attribute's values, which unassign keeps in ascending Id order.
        /// </summary>
        private ObservableCollection<ItemAttributeValue> _assignedAttributeValues;
        private ObservableCollection<ItemAttributeValue> _availableAttributeValues;

        private DelegateCommand<CommandParameter> _removeAttributeCommand;

        private DelegateCommand<CommandParameter> _increaseAttributeOrderCommand;
        private DelegateCommand<CommandParameter> _decreaseAttributeOrderCommand;

        private DelegateCommand<CommandParameter> _findAttributeCommand;

        private DelegateCommand<CommandParameter> _increaseOrderCommand;
        private DelegateCommand<CommandParameter> _decreaseOrderCommand;

        private DelegateCommand<CommandParameter> _assignAllAttributeCommand;
        private DelegateCommand<CommandParameter> _assignAttributeCommand;
        private DelegateCommand<CommandParameter> _unassignAllAttributeCommand;
        private DelegateCommand<CommandParameter> _unassignAttributeCommand;

        /// <summary>
        /// These two flags are set only from outside through their setters. CheckButtons never
        /// touches them.
        /// </summary>
        private bool _increaseAttributeOrderBtnIsEnable = true;
        private bool _decreaseAttributeOrderBtnIsEnable = true;

        private bool _assignAllAttributeValueBtnIsEnable = true;
        private bool _assignAttributeValueBtnIsEnable = true;

        private bool _unassignAllAttributeValueBtnIsEnable = true;
        private bool _unassignAttributeValueBtnIsEnable = true;

        /// <summary>
        /// These are recomputed by CheckAttributeValueOrderButtons from where the current selection
        /// sits in the assigned list.
        /// </summary>
        private bool _increaseAttributeValueOrderBtnIsEnable = true;
        private bool _decreaseAttributeValueOrderBtnIsEnable = true;

        /// <summary>
        /// Passed in by the creator. When true, StockControl is frozen and every unassign path asks
        /// ItemAttributeProvider whether a value was used for _item.KeyId.
        /// </summary>
        private bool _hasMovements;
        private ItemBE _item;

        /// <summary>
        /// While true, CheckButtons returns at once. This lets AssignAttributeValue change the
        /// selection many times and run the checks only once, at the end.
        /// </summary>
        private bool _isLoading = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These are raised by the attribute-order commands so that an owner holding several
        /// mapping configs can move this attribute among its siblings.
        /// </summary>
        public event EventHandler IncreaseAttributeOrderRequest;
        public event EventHandler DecreaseAttributeOrderRequest;

        /// <summary>
        /// At the start nothing is assigned and every attribute value is available. The first
        /// available value is pre-selected so the assign button is ready. The final RaiseData sets
        /// the initial button states.
        /// </summary>
        public ItemAttributeMappingConfig(ItemBE item, ItemAttribute itemAttribute, bool hasMovements)
        {
            this._item = item;
            this._hasMovements = hasMovements;

            this._itemAttribute = itemAttribute;

            // Init Collections
            _assignedAttributeValues = new ObservableCollection<ItemAttributeValue>();
            // ToList copies the attribute's Values into a new list, so later moves only change
            // this collection and not ItemAttribute.Values.
            _availableAttributeValues = new ObservableCollection<ItemAttributeValue>(_itemAttribute.Values.ToList());

            // Init Commands
            _assignAllAttributeCommand = new DelegateCommand<CommandParameter>("AssignAllAttribute", AssignAllAttributeValue);
            _assignAttributeCommand = new DelegateCommand<CommandParameter>("AssignAttribute", AssignAttributeValue);
            _unassignAllAttributeCommand = new DelegateCommand<CommandParameter>("UnassignAllAttribute", UnassignAllAttributeValue);
            _unassignAttributeCommand = new DelegateCommand<CommandParameter>("UnassignAttribute", UnassignAttributeValue);

            _increaseAttributeOrderCommand = new DelegateCommand<CommandParameter>("IncreaseAttributeOrder", IncreaseAttributeOrder);
            _decreaseAttributeOrderCommand = new DelegateCommand<CommandParameter>("DecreaseAttributeOrder", DecreaseAttributeOrder);

            _findAttributeCommand = new DelegateCommand<CommandParameter>("FindAttributeCommand", FindAttribute);
            _increaseOrderCommand = new DelegateCommand<CommandParameter>("IncreaseOrder", IncreaseOrder);
            _decreaseOrderCommand = new DelegateCommand<CommandParameter>("DecreaseOrder", DecreaseOrder);

            _selectedAvailableAttributeValues = new ObservableCollection<ItemAttributeValue>();
            if (_availableAttributeValues.Count > 0)
                _selectedAvailableAttributeValues.Add(_availableAttributeValues[0]);

            _selectedAssignedAttributeValues = new ObservableCollection<ItemAttributeValue>();
            // Any change to the assigned selection, whether from the view or from code in this
            // class, reruns CheckButtons. Each Add during a loop therefore causes another check
            // unless _isLoading is set.
            _selectedAssignedAttributeValues.CollectionChanged += (a, b) =>
            {
                CheckButtons();
            };

            RaiseData();
        }

        ~ItemAttributeMappingConfig()
        {
            _selectedAssignedAttributeValues.CollectionChanged -= (a, b) =>
            {
                CheckButtons();
            };
        }

        /// <summary>
        /// Lets the view disable the stock-control toggle when the item already has stock
        /// movements.
        /// </summary>
        public bool CanChangeStockControl
        {
            get { return !_hasMovements; }
        }

        /// <summary>
        /// This path skips the _hasMovements guard that the StockControl setter applies. Code can
        /// restore a stored value even when the user may not change it.
        /// </summary>
        public void SetStockControl(bool stockControl)
        {
            _stockControl = stockControl;
            this.RaisePropertyChanged("StockControl");
        }

        public bool StockControl
        {
            get { return _stockControl; }
            set
            {
                // The change is still raised when the value is rejected, so a bound control that
                // was toggled goes back to the stored value.
                if (!_hasMovements)
                    _stockControl = value;
                this.RaisePropertyChanged("StockControl");
            }
        }

        /// <summary>
        /// AskPrice raises no change notification, so a view reads it only when it binds.
        /// </summary>
        public bool AskPrice
        {
            get { return _askPrice; }
            set { _askPrice = value; }
        }

        public ItemAttribute ItemAttribute
        {
            get { return _itemAttribute; }
            set { _itemAttribute = value; }
        }

        /// <summary>
        /// Set by the owner, which knows where this attribute sits among the others. Raising the
        /// change lets the bound button update.
        /// </summary>
        public bool IncreaseAttributeOrderBtnIsEnable
        {
            get
            {
                return _increaseAttributeOrderBtnIsEnable;
            }
            set
            {
                _increaseAttributeOrderBtnIsEnable = value;
                this.RaisePropertyChanged("IncreaseAttributeOrderBtnIsEnable");
            }
        }
        public bool DecreaseAttributeOrderBtnIsEnable
        {
            get
            {
                return _decreaseAttributeOrderBtnIsEnable;
            }
            set
            {
                _decreaseAttributeOrderBtnIsEnable = value;
                this.RaisePropertyChanged("DecreaseAttributeOrderBtnIsEnable");
            }
        }

        /**********************************************************************************************************************/
        /* Getters and setters                                                                                                       */
        /**********************************************************************************************************************/

        public DelegateCommand<CommandParameter> RemoveAttributeCommand
        {
            get { return _removeAttributeCommand; }
            set { _removeAttributeCommand = value; }
        }

        /// <summary>
        /// These two commands move the selected values within the assigned list. The
        /// attribute-order commands below only raise events.
        /// </summary>
        public DelegateCommand<CommandParameter> IncreaseOrderCommand
        {
            get { return _increaseOrderCommand; }
        }

        public DelegateCommand<CommandParameter> DecreaseOrderCommand
        {
            get { return _decreaseOrderCommand; }
        }

        public DelegateCommand<CommandParameter> IncreaseAttributeOrderCommand
        {
            get { return _increaseAttributeOrderCommand; }
        }

        public DelegateCommand<CommandParameter> DecreaseAttributeOrderCommand
        {
            get { return _decreaseAttributeOrderCommand; }
        }

        public DelegateCommand<CommandParameter> FindAttributeCommand
        {
            get { return _findAttributeCommand; }
        }

        public DelegateCommand<CommandParameter> AssignAllAttributeCommand
        {
            get { return _assignAllAttributeCommand; }
        }

        public DelegateCommand<CommandParameter> AssignAttributeCommand
        {
            get { return _assignAttributeCommand; }
        }

        public DelegateCommand<CommandParameter> UnassignAllAttributeCommand
        {
            get { return _unassignAllAttributeCommand; }
        }

        public DelegateCommand<CommandParameter> UnassignAttributeCommand
        {
            get { return _unassignAttributeCommand; }
        }

        /**********************************************************************************************************************/
        /* Attributes                                                                                                         */
        /**********************************************************************************************************************/
        public ObservableCollection<ItemAttributeValue> SelectedAssignedAttributeValues
        {
            get { return _selectedAssignedAttributeValues; }
            set { _selectedAssignedAttributeValues = value; }
        }

        public ObservableCollection<ItemAttributeValue> SelectedAvailableAttributeValues
        {
            get { return _selectedAvailableAttributeValues; }
            set { _selectedAvailableAttributeValues = value; }
        }

        /// <summary>
        /// There is no setter. The view binds to this single instance, and every move changes it in
        /// place.
        /// </summary>
        public ObservableCollection<ItemAttributeValue> AssignedAttributeValues
        {
            get { return _assignedAttributeValues; }
        }

        public ObservableCollection<ItemAttributeValue> AvailableAttributeValues
        {
            get { return _availableAttributeValues; }
        }

        /**********************************************************************************************************************/
        /* Commands                                                                                                           */
        /**********************************************************************************************************************/

        public void IncreaseAttributeOrder(CommandParameter param)
        {
            // The sender is this config and the event args are null. Nothing happens when there is
            // no subscriber.
            if (IncreaseAttributeOrderRequest != null)
            {
                IncreaseAttributeOrderRequest(this, null);
            }
        }

        public void DecreaseAttributeOrder(CommandParameter param)
        {
            if (DecreaseAttributeOrderRequest != null)
            {
                DecreaseAttributeOrderRequest(this, null);
            }
        }

        /// <summary>
        /// Does nothing when no values are available or the finder returns no values. The finder
        /// gets a title made of translated text 45073 and the attribute name.
        /// </summary>
        private void FindAttribute(CommandParameter obj)
        {
            if (_availableAttributeValues != null && _availableAttributeValues.Count > 0)
            {
                var title = Language.Translate(45073) + ": " + _itemAttribute.Name;
                var selectedItems = _availableAttributeValues.FindMultiple<ItemAttributeValue>(title: title);
                if (selectedItems != null && selectedItems.Count > 0)
                {
                    this._selectedAssignedAttributeValues.Clear();
                    foreach (ItemAttributeValue attributeValue in selectedItems)
                    {
                        // Values are numbered after the current end of the assigned list. For
                        // example, with 2 values assigned and 3 values picked, the picked values
                        // get Order 3, 4 and 5.
                        attributeValue.Order = this._assignedAttributeValues.Count + 1;
                        this._assignedAttributeValues.Add(attributeValue);
                        this._availableAttributeValues.Remove(attributeValue);
                        // Adding to the selection fires CollectionChanged, so CheckButtons runs
                        // once per picked value here.
                        this._selectedAssignedAttributeValues.Add(attributeValue);
                    }

                    // The first remaining available value is re-selected. If none remain, the old
                    // available selection is left as it is.
                    if (_availableAttributeValues.Count > 0)
                    {
                        this._selectedAvailableAttributeValues.Clear();
                        this._selectedAvailableAttributeValues.Add(_availableAttributeValues[0]);
                    }

                    RaiseData();
                }
            }
        }

        /// <summary>
        /// Moves each selected assigned value one place toward the top and swaps its Order number
        /// with the value it passes. For example, with A(1), B(2), C(3) and C selected, the list
        /// becomes A, C, B with C.Order 2 and B.Order 3.
        /// </summary>
        public void IncreaseOrder(CommandParameter param)
        {
            if (this._selectedAssignedAttributeValues != null && this._selectedAssignedAttributeValues.Count > 0)
            {
                // A snapshot is needed because the loop adds to the live selection. The items
                // appended during the loop are then not visited again.
                ItemAttributeValue[] currentSelectedItems = this._selectedAssignedAttributeValues.ToList().ToArray();
                int len = currentSelectedItems.Length;

                for (int i = 0; i < len; i++)
                {
                    ItemAttributeValue item = currentSelectedItems[i];
                    int currentIndex = this._assignedAttributeValues.IndexOf(item);

                    // A value already at index 0 stays where it is. Its Order is left unchanged.
                    if (currentIndex > 0)
                    {
                        ItemAttributeValue previousItem = this._assignedAttributeValues[currentIndex - 1];
                        this._assignedAttributeValues.Swap(item, previousItem);

                        // This Add fires CollectionChanged, which reruns CheckButtons with the new
                        // positions.
                        this._selectedAssignedAttributeValues.Add(item);

                        //Change orders inside items.
                        item.Order--;
                        // The Order numbers are shifted by one in opposite directions so that the
                        // moving value takes the lower number.
                        previousItem.Order++;
                    }
                }

                this.RaisePropertyChanged("SelectedAssignedAttributeValues");
                this.CheckAttributeValueOrderButtons();
            }
        }

        /// <summary>
        /// Moves each selected assigned value one place toward the end. The loop walks the
        /// selection from its last entry to its first. With A, B, C, D and a selection of B, C in
        /// that order, C moves first, giving A, B, D, C, and then B moves, giving A, D, B, C.
        /// </summary>
        public void DecreaseOrder(CommandParameter param)
        {
            if (this._selectedAssignedAttributeValues != null && this._selectedAssignedAttributeValues.Count > 0)
            {
                // The count is read once. Values appended to the selection inside the loop sit
                // past the starting index and are never visited.
                int len = this._selectedAssignedAttributeValues.Count;
                for (int i = len - 1; i >= 0; i--)
                {
                    ItemAttributeValue item = this._selectedAssignedAttributeValues[i];
                    int currentIndex = this._assignedAttributeValues.IndexOf(item);

                    // The last assigned value has no next value to swap with, so it stays in
                    // place.
                    if (currentIndex < this._assignedAttributeValues.Count - 1)
                    {
                        ItemAttributeValue nextAttribute = this._assignedAttributeValues[currentIndex + 1];
                        this._assignedAttributeValues.Swap(item, nextAttribute);

                        this._selectedAssignedAttributeValues.Add(item);

                        //Change orders inside items.
                        item.Order++;
                        nextAttribute.Order--;
                    }
                }

                this.RaisePropertyChanged("SelectedAssignedAttributeValues");
                this.CheckAttributeValueOrderButtons();
            }
        }

        /// <summary>
        /// Every available value is appended in its current order, with Order numbers following the
        /// assigned count. For example, with 1 value assigned and 2 available, the new values get
        /// Order 2 and 3.
        /// </summary>
        public void AssignAllAttributeValue(CommandParameter param)
        {
            foreach (var item in _availableAttributeValues)
            {
                item.Order = this._assignedAttributeValues.Count + 1;
                _assignedAttributeValues.Add(item);
            }

            // The available list is cleared only after the loop. Removing values while foreach
            // runs over the collection would throw.
            this._availableAttributeValues.Clear();
            this._selectedAvailableAttributeValues.Clear();
            this._selectedAssignedAttributeValues.Clear();

            // The first assigned value is selected so that the reorder and unassign buttons have a
            // selection to work on.
            if (_assignedAttributeValues.Count > 0)
                this._selectedAssignedAttributeValues.Add(this._assignedAttributeValues[0]);

            RaiseData();
        }

        public void AssignAttributeValue(CommandParameter param)
        {
            var provider = new ItemAttributeMappingProvider();

            // Nothing happens when no available value is selected.
            if (_selectedAvailableAttributeValues != null && _selectedAvailableAttributeValues.Count > 0)
            {
                _isLoading = true;

                this._selectedAssignedAttributeValues.Clear();
                // ToList takes a snapshot, because Remove below may also change the bound
                // selection through the view.
                foreach (var item in _selectedAvailableAttributeValues.ToList())
                {
                    item.Order = this._assignedAttributeValues.Count + 1;
                    _assignedAttributeValues.Add(item);
                    this._availableAttributeValues.Remove(item);
                    this._selectedAssignedAttributeValues.Add(item);
                }

                if (_availableAttributeValues.Count > 0)
                {
                    this._selectedAvailableAttributeValues.Clear();
                    this._selectedAvailableAttributeValues.Add(_availableAttributeValues[0]);
                }

                // The guard is lifted before RaiseData so that its CheckButtons call actually
                // runs.
                _isLoading = false;

                RaiseData();
            }
        }

        /// <summary>
        /// Moves every assigned value back to available, except values that the provider reports as
        /// used for this item when the item has movements. Those stay assigned.
        /// </summary>
        public void UnassignAllAttributeValue(CommandParameter param)
        {
            if (_assignedAttributeValues != null && _assignedAttributeValues.Count > 0)
            {
                var stockMov = false;
                var changes = false;
                var provider = new ItemAttributeProvider();
                var removedList = new List<ItemAttributeValue>();
                // The loop walks a snapshot because it removes values from
                // _assignedAttributeValues.
                foreach (var assignedAttributeValue in _assignedAttributeValues.ToList())
                {
                    // Values are returnable by default. With movements, a value is returned only
                    // when the provider reports it unused for this item.
                    stockMov = true;

                    if (_hasMovements)
                    {
                        stockMov = !provider.AttributeValueWasUsed(_item.KeyId, assignedAttributeValue);
                    }

                    if (stockMov)
                    {
                        // Reinserting before the first available value with a larger Id keeps the
                        // list in Id order. For example, available Ids 2, 5, 9 and a returned Id 7
                        // give 2, 5, 7, 9. A value larger than all of them is appended.
                        var afterAttributeValueNotAssigned = _availableAttributeValues.FirstOrDefault(x => x.Id > assignedAttributeValue.Id);
                        if (afterAttributeValueNotAssigned != null)
                        {
                            var index = _availableAttributeValues.IndexOf(afterAttributeValueNotAssigned);
                            _availableAttributeValues.Insert(index, assignedAttributeValue);
                        }
                        else
                        {
                            _availableAttributeValues.Add(assignedAttributeValue);
                        }

                        removedList.Add(assignedAttributeValue);
                        _assignedAttributeValues.Remove(assignedAttributeValue);

                        changes = true;
                    }
                }

                // The selections change only if at least one value moved. The returned values
                // become the available selection.
                if (changes)
                {
                    this._selectedAvailableAttributeValues.Clear();

                    foreach (var removed in removedList)
                        this._selectedAvailableAttributeValues.Add(removed);


                    // When no value stays assigned, the assigned selection is not reset here.
                    if (_assignedAttributeValues.Count > 0)
                    {
                        this._selectedAssignedAttributeValues.Clear();
                        this._selectedAssignedAttributeValues.Add(_assignedAttributeValues[0]);
                    }
                }

                RaiseData();
            }
        }

        /// <summary>
        /// Works like UnassignAllAttributeValue, but only on the selected assigned values. Used
        /// values stay assigned when the item has movements.
        /// </summary>
        public void UnassignAttributeValue(CommandParameter param)
        {
            if (this._selectedAssignedAttributeValues != null && this._selectedAssignedAttributeValues.Count > 0)
            {
                bool stockMov = false;
                var changes = false;
                var provider = new ItemAttributeProvider();
                var removedList = new List<ItemAttributeValue>();

                // A snapshot is iterated because both the assigned list and the selection can
                // change while values are removed.
                foreach (var assignedAttributeValue in this._selectedAssignedAttributeValues.ToList())
                {
                    stockMov = true;

                    if (_hasMovements)
                    {
                        stockMov = !provider.AttributeValueWasUsed(_item.KeyId, assignedAttributeValue);
                    }

                    if (stockMov)
                    {
                        // Uses the same Id-ordered reinsertion as the unassign-all path, so both
                        // commands leave available values in the same order.
                        var afterAttributeValueNotAssigned = _availableAttributeValues.FirstOrDefault(x => x.Id > assignedAttributeValue.Id);
                        if (afterAttributeValueNotAssigned != null)
                        {
                            var index = _availableAttributeValues.IndexOf(afterAttributeValueNotAssigned);
                            _availableAttributeValues.Insert(index, assignedAttributeValue);
                        }
                        else
                        {
                            _availableAttributeValues.Add(assignedAttributeValue);
                        }

                        removedList.Add(assignedAttributeValue);
                        _assignedAttributeValues.Remove(assignedAttributeValue);

                        changes = true;
                    }
                }

                if (changes)
                {
                    this._selectedAvailableAttributeValues.Clear();

                    foreach (var removed in removedList)
                        this._selectedAvailableAttributeValues.Add(removed);


                    // The assigned selection is reset to the first remaining value, which also
                    // reruns CheckButtons through CollectionChanged.
                    if (_assignedAttributeValues.Count > 0)
                    {
                        this._selectedAssignedAttributeValues.Clear();
                        this._selectedAssignedAttributeValues.Add(_assignedAttributeValues[0]);
                    }
                }



                RaiseData();
            }
        }

        /// <summary>
        /// These read-only flags are written only by CheckButtons. Their change is announced there.
        /// </summary>
        public bool AssignAllAttributeValueBtnIsEnable
        {
            get { return _assignAllAttributeValueBtnIsEnable; }
        }
        public bool AssignAttributeValueBtnIsEnable
        {
            get { return _assignAttributeValueBtnIsEnable; }
        }

        public bool UnassignAllAttributeValueBtnIsEnable
        {
            get { return _unassignAllAttributeValueBtnIsEnable; }
        }
        public bool UnassignAttributeValueBtnIsEnable
        {
            get { return _unassignAttributeValueBtnIsEnable; }
        }

        public bool IncreaseAttributeValueOrderBtnIsEnable
        {
            get { return _increaseAttributeValueOrderBtnIsEnable; }
        }
        public bool DecreaseAttributeValueOrderBtnIsEnable
        {
            get { return _decreaseAttributeValueOrderBtnIsEnable; }
        }


        /**********************************************************************************************************************/
        /* PRIVATE FUNCTIONS                                                                                                  */
        /**********************************************************************************************************************/

        private void RaiseData()
        {
            // The collection instances never change, but raising their names makes bound lists and
            // selections refresh after a batch of moves.
            this.RaisePropertyChanged("AvailableAttributeValues");
            this.RaisePropertyChanged("AssignedAttributeValues");

            this.RaisePropertyChanged("SelectedAssignedAttributeValues");
            this.RaisePropertyChanged("SelectedAvailableAttributeValues");

            this.CheckButtons();
        }

        /// <summary>
        /// Assign-all needs available values. Assign also needs an available selection. Unassign
        /// depends on whether there are assigned values and, when the item has movements, on the
        /// provider's used-value checks.
        /// </summary>
        private void CheckButtons()
        {
            if (_isLoading)
                return;

            if (_availableAttributeValues != null && _availableAttributeValues.Count > 0)
            {
                _assignAllAttributeValueBtnIsEnable = true;
                _assignAttributeValueBtnIsEnable = _selectedAvailableAttributeValues != null && _selectedAvailableAttributeValues.Count > 0;
            }
            else
            {
                _assignAllAttributeValueBtnIsEnable = false;
                _assignAttributeValueBtnIsEnable = false;
            }

            if (_assignedAttributeValues != null && _assignedAttributeValues.Count > 0)
            {
                // With movements, each check calls the provider once per value. This can make a
                // data query for every value.
                if (_hasMovements)
                {
                    bool mov = false;
                    var provider = new ItemAttributeProvider();
                    var removeList = new List<ItemAttributeValue>();
                    if (_selectedAssignedAttributeValues != null && _selectedAssignedAttributeValues.Count > 0)
                    {
                        // Scans the selection and stops at the first value the provider reports as
                        // unused. Values found to be used are kept in removeList so that the next
                        // scan can skip them.
                        foreach (var assignedAttributeValue in this._selectedAssignedAttributeValues.ToList())
                        {
                            if (!provider.AttributeValueWasUsed(_item.KeyId, assignedAttributeValue))
                            {
                                mov = true;
                                break;
                            }
                            removeList.Add(assignedAttributeValue);
                        }
                    }

                    // If an unused value is selected, both unassign buttons are enabled, even if
                    // other selected values are used.
                    if (mov)
                    {
                        _unassignAllAttributeValueBtnIsEnable = true;
                        _unassignAttributeValueBtnIsEnable = true;
                    }
                    else if (_assignedAttributeValues != null && _assignedAttributeValues.Count > 0)
                    {
                        // Every selected value is used here, so single unassign is disabled.
                        // Unassign-all stays enabled only if some value outside the selection is
                        // unused.
                        foreach (var assignedAttributeValue in this._assignedAttributeValues.ToList())
                        {
                            if (!removeList.Contains(assignedAttributeValue) && !provider.AttributeValueWasUsed(_item.KeyId, assignedAttributeValue))
                            {
                                mov = true;
                                break;
                            }
                        }
                        _unassignAttributeValueBtnIsEnable = false;
                        _unassignAllAttributeValueBtnIsEnable = mov;
                    }
                    else
                    {
                        _unassignAllAttributeValueBtnIsEnable = false;
                        _unassignAttributeValueBtnIsEnable = false;
                    }

                }
                else
                {
                    // Without movements, any assigned value can be unassigned. The single button
                    // still needs a selection.
                    _unassignAllAttributeValueBtnIsEnable = true;
                    _unassignAttributeValueBtnIsEnable = _selectedAssignedAttributeValues != null && _selectedAssignedAttributeValues.Count > 0;
                }
            }
            else
            {
                _unassignAllAttributeValueBtnIsEnable = false;
                _unassignAttributeValueBtnIsEnable = false;
            }

            this.RaisePropertyChanged("AssignAllAttributeValueBtnIsEnable");
            this.RaisePropertyChanged("AssignAttributeValueBtnIsEnable");

            this.RaisePropertyChanged("UnassignAllAttributeValueBtnIsEnable");
            this.RaisePropertyChanged("UnassignAttributeValueBtnIsEnable");

            // The order buttons depend on the same selection, so they are refreshed after every
            // button check.
            CheckAttributeValueOrderButtons();
        }

        /// <summary>
        /// Only the first and last entries of the selection are checked, in selection order. With
        /// assigned A, B, C and a selection of only A, increase is disabled because index 0 is not
        /// greater than 0, and decrease is enabled because 0 is less than 2.
        /// </summary>
        private void CheckAttributeValueOrderButtons()
        {

            if (_assignedAttributeValues != null
                && _assignedAttributeValues.Count > 0
                && _selectedAssignedAttributeValues != null
                && _selectedAssignedAttributeValues.Count > 0)
            {
                _increaseAttributeValueOrderBtnIsEnable = _assignedAttributeValues.IndexOf(_selectedAssignedAttributeValues[0]) > 0;
                _decreaseAttributeValueOrderBtnIsEnable =
                    _assignedAttributeValues.IndexOf(_selectedAssignedAttributeValues[_selectedAssignedAttributeValues.Count - 1]) <
                    _assignedAttributeValues.Count - 1;
            }
            else
            {
                _increaseAttributeValueOrderBtnIsEnable = false;
                _decreaseAttributeValueOrderBtnIsEnable = false;
            }

            this.RaisePropertyChanged("IncreaseAttributeValueOrderBtnIsEnable");
            this.RaisePropertyChanged("DecreaseAttributeValueOrderBtnIsEnable");
        }

        /// <summary>
        /// Public so that owners can force a refresh. Nothing is sent when no handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
