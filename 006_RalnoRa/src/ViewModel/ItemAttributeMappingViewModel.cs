/*
 * Manages which item attributes are assigned to an item and in what order, for a view bound to its
 * collections. Every global attribute starts in AvailableAttributes, wrapped in a config object.
 * The constructor then moves the ones the item already has into AssignedAttributes, restoring
 * their stock control, ask-price flag and selected values. Assigned configs raise increase and
 * decrease order events, which this class handles by swapping neighbours and refreshing which move
 * buttons are enabled. While the item has movements, the public add and remove calls do nothing.
 * GetItemAttributes returns copies in assigned order, with each attribute's values sorted by
 * Order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class ItemAttributeMappingViewModel : BindableBase
    {
        private ItemBE _item;

        private ObservableCollection<Column> _attributeValueColumns;

        private ItemAttributeMappingConfig _selectedAvailableAttribute;

        private ObservableCollection<ItemAttributeMappingConfig> _assignedAttributes;

        private ObservableCollection<ItemAttributeMappingConfig> _availableAttributes;

        private bool _hasMovements;

        #region General methods

        /// <param name="item">Item to whom attributes will be assigned</param>
        /// <param name="hasMovements">Item has stock or price movements</param>
        public ItemAttributeMappingViewModel(ItemBE item, bool hasMovements)
        {
            _hasMovements = hasMovements;
            _item = item;
            // Grid columns used to display attribute values.
            _attributeValueColumns = typeof(ItemAttributeValue).GetColumns(BrowsableFlagTypes.Grid);
            _assignedAttributes = new ObservableCollection<ItemAttributeMappingConfig>();
            _availableAttributes = new ObservableCollection<ItemAttributeMappingConfig>();
            foreach (var itemAttribute in GlobalVars.GlobalDicItemAttribute.Values.ToList())
            {
                _availableAttributes.Add(new ItemAttributeMappingConfig(_item, itemAttribute, hasMovements));
            }

            // Preselects the first available attribute so AssignAttribute has a target.
            if (_availableAttributes.Count > 0)
            {
                _selectedAvailableAttribute = _availableAttributes[0];
            }

            // Must run after the available list is filled, since it finds each existing attribute
            // there.
            CheckItemAttributes();
        }

        public bool CanAddAttribute => !_hasMovements;

        /// <summary>
        /// The public path respects _hasMovements; the private overload lets CheckItemAttributes
        /// pass false, so existing attributes load even when the item has movements.
        /// </summary>
        public void AssignAttribute()
        {
            AssignAttribute(_hasMovements);
        }

        private void AssignAttribute(bool hasMovements)
        {
            if (_selectedAvailableAttribute != null && !hasMovements)
            {
                // Subscribed here and unsubscribed in RemoveAttribute, so only assigned configs
                // can reorder the list.
                _selectedAvailableAttribute.IncreaseAttributeOrderRequest += this.IncreaseAttributeOrderRequest;
                _selectedAvailableAttribute.DecreaseAttributeOrderRequest += this.DecreaseAttributeOrderRequest;
                _assignedAttributes.Add(_selectedAvailableAttribute);
                _availableAttributes.Remove(_selectedAvailableAttribute);

                // The new last entry cannot move down, and the previous last now can: with [A,B],
                // adding C disables C's decrease button and enables B's.
                this.CheckButtons(_assignedAttributes[_assignedAttributes.Count - 1]);

                if (_assignedAttributes.Count > 1)
                {
                    this.CheckButtons(_assignedAttributes[_assignedAttributes.Count - 2]);
                }

                // Selection moves to the first remaining available attribute, or to null when none
                // are left.
                if (_availableAttributes.Count > 0)
                {
                    _selectedAvailableAttribute = _availableAttributes[0];
                    RaisePropertyChanged(nameof(SelectedAvailableAttribute));
                }
                else
                {
                    _selectedAvailableAttribute = null;
                    RaisePropertyChanged(nameof(SelectedAvailableAttribute));
                }

                RaisePropertyChanged(nameof(HasAttributes));
            }
        }

        /// <summary>
        /// Returns an assigned attribute to the available list and selects it. Only the end that
        /// changed is refreshed: in [A,B,C], removing C gives order 2, which equals the new count
        /// of 2, so B loses its down button. Removing A makes B lose its up button, and removing a
        /// middle entry leaves both ends as they were.
        /// </summary>
        public void RemoveAttribute(ItemAttributeMappingConfig itemAttribute)
        {
            if (itemAttribute != null && !_hasMovements)
            {
                // The index is taken before removal because the button refresh below depends on
                // where the item was.
                int order = _assignedAttributes.IndexOf(itemAttribute);
                itemAttribute.IncreaseAttributeOrderRequest -= this.IncreaseAttributeOrderRequest;
                itemAttribute.DecreaseAttributeOrderRequest -= this.DecreaseAttributeOrderRequest;
                _availableAttributes.Add(itemAttribute);
                _assignedAttributes.Remove(itemAttribute);
                _selectedAvailableAttribute = itemAttribute;
                if (_assignedAttributes.Count > 0)
                {
                    if (order == 0)
                    {
                        this.CheckButtons(_assignedAttributes[0]);
                    }
                    else if (order == _assignedAttributes.Count)
                    {
                        this.CheckButtons(_assignedAttributes[order - 1]);
                    }
                }
                RaisePropertyChanged(nameof(SelectedAvailableAttribute));
                RaisePropertyChanged(nameof(HasAttributes));
            }
        }

        /// <summary>
        /// For each attribute on the item that has a matching available config, copies its stock
        /// control and ask-price settings and assigns it regardless of movements. It then selects
        /// the config's values whose ids the item holds, carries over their stored Order, and
        /// passes them to AssignAttributeValue(null). Item attributes missing from the global list
        /// are skipped.
        /// </summary>
        private void CheckItemAttributes()
        {
            if (_item.AttributeInfo.HasAttributes)
            {
                foreach (ItemAttribute itemAttribute in _item.AttributeInfo.Attributes)
                {
                    var itemAttributeConfig = _availableAttributes.FirstOrDefault(x => x.ItemAttribute.Id == itemAttribute.Id);
                    if (itemAttributeConfig != null)
                    {
                        itemAttributeConfig.SetStockControl(itemAttribute.StockControl);
                        itemAttributeConfig.AskPrice = itemAttribute.AskPrice;
                        // AssignAttribute acts on the selected config, so the selection is set
                        // first.
                        _selectedAvailableAttribute = itemAttributeConfig;
                        this.AssignAttribute(false);
                        ObservableCollection<ItemAttributeValue> lstWhereTo = new ObservableCollection<ItemAttributeValue>();
                        foreach (ItemAttributeValue attributeValue in itemAttribute.Values)
                        {
                            var value = itemAttributeConfig.ItemAttribute.Values.FirstOrDefault(x => x.Id == attributeValue.Id);
                            if (value != null)
                            {
                                value.Order = attributeValue.Order;
                                lstWhereTo.Add(value);
                            }
                        }
                        itemAttributeConfig.SelectedAvailableAttributeValues = lstWhereTo;
                        itemAttributeConfig.AssignAttributeValue(null);
                    }
                }
            }
        }

        /// <summary>
        /// Enables the up button everywhere except index 0 and the down button everywhere except
        /// the last index; a single assigned attribute gets both disabled.
        /// </summary>
        private void CheckButtons(ItemAttributeMappingConfig itemAttribute)
        {
            int order = this._assignedAttributes.IndexOf(itemAttribute);
            itemAttribute.IncreaseAttributeOrderBtnIsEnable = (order != 0);
            itemAttribute.DecreaseAttributeOrderBtnIsEnable = !(order == _assignedAttributes.Count - 1);
        }

        /// <summary>
        /// Swaps the sender with its predecessor and refreshes both; after the swap, oldIndex holds
        /// the other entry. With [A,B,C], moving B up gives oldIndex 1 and then [B,A,C]: B loses
        /// its up button and A regains it.
        /// </summary>
        private void IncreaseAttributeOrderRequest(object sender, EventArgs e)
        {
            if (sender != null && sender is ItemAttributeMappingConfig)
            {
                ItemAttributeMappingConfig itemAttribute = (ItemAttributeMappingConfig)sender;
                var oldIndex = _assignedAttributes.IndexOf(itemAttribute);
                // oldIndex > 0 rejects the first entry and also -1 for a sender that is not
                // assigned.
                if (oldIndex > 0 && oldIndex < _assignedAttributes.Count)
                {
                    _assignedAttributes.Swap(itemAttribute, _assignedAttributes[oldIndex - 1]);
                    this.CheckButtons(itemAttribute);
                    this.CheckButtons(_assignedAttributes[oldIndex]);
                }
            }

        }

        private void DecreaseAttributeOrderRequest(object sender, EventArgs e)
        {
            if (sender != null && sender is ItemAttributeMappingConfig)
            {
                ItemAttributeMappingConfig itemAttribute = (ItemAttributeMappingConfig)sender;
                var oldIndex = this.AssignedAttributes.IndexOf(itemAttribute);
                // Mirror of the increase case: oldIndex >= 0 rejects an unassigned sender, and <
                // Count - 1 rejects the last entry.
                if (oldIndex >= 0 && oldIndex < _assignedAttributes.Count - 1)
                {
                    _assignedAttributes.Swap(itemAttribute, _assignedAttributes[oldIndex + 1]);
                    this.CheckButtons(itemAttribute);
                    this.CheckButtons(_assignedAttributes[oldIndex]);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised after each add and remove so the view can refresh.
        /// </summary>
        public bool HasAttributes => _assignedAttributes.Count > 0;

        public ItemAttributeMappingConfig SelectedAvailableAttribute
        {
            get { return _selectedAvailableAttribute; }
            set { _selectedAvailableAttribute = value; }
        }

        public ObservableCollection<ItemAttributeMappingConfig> AssignedAttributes => _assignedAttributes;

        public ObservableCollection<ItemAttributeMappingConfig> AvailableAttributes => _availableAttributes;

        public ObservableCollection<Column> AttributeValueColumns => _attributeValueColumns;

        #endregion

        /// <summary>
        /// Builds the result from the assigned configs in list order, skipping any without an
        /// ItemAttribute. Each entry is a Clone whose stock control and ask price come from the
        /// config, and whose Values list is cleared and refilled with clones of the assigned values
        /// sorted by Order.
        /// </summary>
        public List<ItemAttribute> GetItemAttributes()
        {
            List<ItemAttribute> result = new List<ItemAttribute>();
            foreach (var ItemAttributeMappingConfig in this._assignedAttributes)
            {
                if (ItemAttributeMappingConfig.ItemAttribute != null)
                {
                    ItemAttribute itemAttribute = ItemAttributeMappingConfig.ItemAttribute.Clone();
                    itemAttribute.StockControl = ItemAttributeMappingConfig.StockControl;
                    itemAttribute.AskPrice = ItemAttributeMappingConfig.AskPrice;
                    itemAttribute.Values.Clear();

                    var orderedValues = ItemAttributeMappingConfig.AssignedAttributeValues.OrderBy(x => x.Order).ToList();
                    foreach (var value in orderedValues)
                    {
                        itemAttribute.Values.Add(value.Clone());
                    }
                    result.Add(itemAttribute);
                }
            }

            return result;
        }
    }
}
