/*
 * Backs the composite-item and contract-item sections of an item editor, plus supplier selection
 * and a cost-price call. For composites, one detail is edited at a time in
 * _currentCompositeDetail. Its key is checked against the cached items, groups or categories, and
 * guard properties such as CanAddCurrentCompositeDetail gate the add, delete and reorder methods
 * that change _item.CompositeDetails. Each change is followed by property-change notifications and
 * a grid-update event, and PreSaveCompositeItem must run before saving to stamp the owner key and
 * the 0-based order. Contract details follow the same pattern through _newItemContractDetail and
 * _item.ItemContractDetails, and both CanSave properties return concatenated translated errors,
 * where an empty string means nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, RalnoRa.Framework.ISubscriber, IExtendableScriptEnabled
    {
        #region Composite detail fields

        /// <summary>
        /// The setter accepts a key only if it exists in the lookup for the current detail type:
        /// the cached item dictionary for Item, the group list compared by Id as a string for
        /// ItemGroup, or the categories presenter for ItemCategory. A rejected key leaves the
        /// previous key in place and shows a warning.
        /// </summary>
        public string ComponentKeyId
        {
            get
            {
                return _currentCompositeDetail.ComponentKeyId;
            }
            set
            {
                // Stays false for any detail type other than the three checked below, so such
                // values always take the warning path.
                Boolean kcont = false;

                if (_currentCompositeDetail.DetailType == CompositeDetailType.Item)
                {
                    //Base item
                    if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(value))
                        kcont = true;
                }
                else if (_currentCompositeDetail.DetailType == CompositeDetailType.ItemGroup)
                {
                    //Group item
                    if (GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id.ToString() == value) != null)
                        kcont = true;
                }
                else if (_currentCompositeDetail.DetailType == CompositeDetailType.ItemCategory)
                {
                    //Category item
                    if (_itemCategoriesPresenter.VerifyIfExist(value))
                        kcont = true;
                }

                if (kcont)
                {
                    _currentCompositeDetail.ComponentKeyId = value;
                }
                else
                {
                    //We don't allow to add any new id
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41452), Language.Translate(45527));

                }

                // Raised even when the value was rejected, so bound views re-query the add guard
                // in every case.
                RaisePropertyChanged(() => CanAddCurrentCompositeDetail);
            }
        }

        /// <summary>
        /// Only checked for Fixed quantity types, where CanAddCurrentCompositeDetail requires a
        /// value above zero.
        /// </summary>
        public decimal Quantity
        {
            get
            {
                return _currentCompositeDetail.Quantity;
            }
            set
            {
                _currentCompositeDetail.Quantity = value;
                RaisePropertyChanged(() => CanAddCurrentCompositeDetail);
            }
        }

        /// <summary>
        /// Used with MaxRangedQuantity for Ranged details, and the add guard requires min strictly
        /// below max: min 2 and max 2 is refused, min 1 and max 3 is accepted.
        /// </summary>
        public decimal MinRangedQuantity
        {
            get
            {
                return _currentCompositeDetail.MinRangedQuantity;
            }
            set
            {
                _currentCompositeDetail.MinRangedQuantity = value;
                RaisePropertyChanged(() => CanAddCurrentCompositeDetail);
            }
        }

        public decimal MaxRangedQuantity
        {
            get
            {
                return _currentCompositeDetail.MaxRangedQuantity;
            }
            set
            {
                _currentCompositeDetail.MaxRangedQuantity = value;
                RaisePropertyChanged(() => CanAddCurrentCompositeDetail);
            }
        }

        /// <summary>
        /// This getter has side effects. For a composite item it raises notifications for the
        /// price-type properties. For any other item type it replaces a non-empty CompositeDetails
        /// with a new empty list, so reading it after the item type changes drops the details
        /// already entered.
        /// </summary>
        public bool IsComposite
        {
            get
            {
                bool result = _item.ItemType == (int)RalnoRa.Utils.ItemType.Composite;
                if (result)
                {
                    RaisePropertyChanged(() => CompositePriceType);
                    RaisePropertyChanged(() => IsCompositePriceEditionEnabled);
                    return result;
                }

                if (_item != null && _item.CompositeDetails != null && _item.CompositeDetails.Count > 0)
                {
                    _item.CompositeDetails = new List<CompositeDetail>();
                    RaisePropertyChanged(() => CompositeDetails);
                }

                return result;
            }
        }

        public bool IsSimpleComposite
        {
            get
            {
                return _item.CompositeType == CompositeType.ProductionComposite;
            }
        }

        public bool IsDetailTypeItemGroup
        {
            get
            {
                return _currentCompositeDetail.DetailType == CompositeDetailType.ItemGroup;
            }
        }

        public bool IsDetailTypeItem
        {
            get
            {
                return _currentCompositeDetail.DetailType == CompositeDetailType.Item;
            }
        }

        public bool IsDetailTypeItemCategory
        {
            get
            {
                return _currentCompositeDetail.DetailType == CompositeDetailType.ItemCategory;
            }
        }

        /// <summary>
        /// Unlimited and Fixed also AND with CompositeDetailsEditionEnabled, while Ranged does not.
        /// </summary>
        public bool IsUnlimitedQuantityType
        {
            get
            {
                return _currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Unlimited && CompositeDetailsEditionEnabled;
            }
        }

        public bool IsRangedQuantityType
        {
            get
            {
                return _currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Ranged;
            }
        }

        public bool IsFixedQuantityType
        {
            get
            {
                return _currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Fixed && CompositeDetailsEditionEnabled;
            }
        }

        #endregion

        #region IsEditionEnabled

        /// <summary>
        /// Constantly true, so every property that ANDs with it currently depends only on its other
        /// operand.
        /// </summary>
        public bool CompositeDetailsEditionEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Given the constant above, this follows CompositePriceType exactly.
        /// </summary>
        public bool IsCompositePriceEditionEnabled
        {
            get
            {
                return CompositePriceType && CompositeDetailsEditionEnabled;
            }
        }

        #endregion

        #region CanXXXXX

        /// <summary>
        /// The checks run in order: a key must be set; Fixed needs Quantity above 0; Ranged needs
        /// Min below Max; editing must be enabled; and a resolved component item must be neither a
        /// production composite nor a Set. Unlimited details pass the quantity checks
        /// unconditionally. Example: Fixed with key set and Quantity 0 returns false at the second
        /// check.
        /// </summary>
        public bool CanAddCurrentCompositeDetail
        {
            get
            {
                if (String.IsNullOrEmpty(_currentCompositeDetail.ComponentKeyId))
                {
                    return false;
                }

                if (_currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Fixed && _currentCompositeDetail.Quantity <= 0)
                {
                    return false;
                }

                if (_currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Ranged && _currentCompositeDetail.MinRangedQuantity >= _currentCompositeDetail.MaxRangedQuantity)
                {
                    return false;
                }

                if (!CompositeDetailsEditionEnabled)
                {
                    return false;
                }

                // The item may be null, for example for group or category details, so the
                // item-type checks apply only when a component item is attached.
                var detailItem = _currentCompositeDetail.Item;
                if (detailItem != null && detailItem.ItemType == (int)RalnoRa.Utils.ItemType.Composite && detailItem.CompositeType == CompositeType.ProductionComposite)
                {
                    return false;
                }

                if (detailItem != null && detailItem.ItemType == (int)RalnoRa.Utils.ItemType.Set)
                    return false;

                return true;
            }
        }

        public bool CanRemoveCurrentCompositeDetail
        {
            get
            {
                return _selectedCompositeDetail != null && CompositeDetailsEditionEnabled;
            }
        }

        /// <summary>
        /// The grid row is mapped back to its real detail through OriginalDetail. Only indexes 1
        /// and higher can move up, so the first row is excluded.
        /// </summary>
        public bool CanOrderUpCurrentCompositeDetail
        {
            get
            {
                if (_selectedCompositeDetail == null || _item == null || _item.CompositeDetails == null)
                {
                    return false;
                }
                int detailIndex = _item.CompositeDetails.IndexOf(_selectedCompositeDetail.OriginalDetail);
                return detailIndex >= 1;
            }
        }

        /// <summary>
        /// With three details, index 2 gives 2 &lt; 2, which is false, so the last row cannot move
        /// down.
        /// </summary>
        public bool CanOrderDownCurrentCompositeDetail
        {
            get
            {
                if (_selectedCompositeDetail == null || _item == null || _item.CompositeDetails == null)
                {
                    return false;
                }
                int detailIndex = _item.CompositeDetails.IndexOf(_selectedCompositeDetail.OriginalDetail);
                return detailIndex < (_item.CompositeDetails.Count - 1);
            }
        }

        #endregion

        #region Can save

        /// <summary>
        /// Returns the translated message when there are no details, and an empty string otherwise.
        /// </summary>
        public string CanSaveCompositeItem
        {
            get
            {
                string resultingError = string.Empty;

                if (_item.CompositeDetails == null || _item.CompositeDetails.Count <= 0)
                {
                    resultingError += Language.Translate(39744);
                }

                return resultingError;
            }
        }

        #endregion

        #region Other properties

        public bool ClosedComposite
        {
            get
            {
                return _item.ClosedComposite;
            }
            set
            {
                // Closed state is one of the conditions under which EstimatedCompositCost shows a
                // number, so that property is re-raised.
                _item.ClosedComposite = value;
                RaisePropertyChanged(() => EstimatedCompositCost);
            }
        }

        public bool ExcludeDetailOnDocs
        {
            get
            {
                return _item.ExcludeDetailOnDocs;
            }
            set
            {
                _item.ExcludeDetailOnDocs = value;
            }
        }

        public int CompositeNeededComponents
        {
            get
            {
                return _item.CompositeNeededComponents;
            }
            set
            {
                // The estimated cost is divided by this count when it is positive, so a change
                // re-raises the cost.
                _item.CompositeNeededComponents = value;
                RaisePropertyChanged(() => EstimatedCompositCost);
            }
        }

        /// <summary>
        /// Returns false for a missing or empty detail list; otherwise it is true only when every
        /// detail is a Fixed-quantity Item.
        /// </summary>
        private bool AllCompositeDetailsAreItemAndFixed()
        {   
            // Verificar si _item y _item.CompositeDetails son no nulos y tienen elementos
            if (_item?.CompositeDetails == null || !_item.CompositeDetails.Any()) return false;

            // Aplicar la lógica de verificación
            return _item.CompositeDetails.All(x => x.DetailType == CompositeDetailType.Item && x.QuantityType == CompositeDetailQuantityType.Fixed);
        }
        /// <summary>
        /// Enters the calculation for a closed composite with a detail list, or when all details
        /// are fixed items, then re-checks that every detail is a Fixed Item; otherwise it returns
        /// the translated text 45711. A closed composite with an empty list passes both Any checks
        /// and shows a cost of 0.
        /// </summary>
        public string EstimatedCompositCost
        {
            get
            {
                if ((_item.ClosedComposite && _item.CompositeDetails != null) || AllCompositeDetailsAreItemAndFixed())
                {

                    bool allDetailsAreItemsAndFixed = !_item.CompositeDetails.Any(x => x.DetailType != CompositeDetailType.Item) &&
                                                   !_item.CompositeDetails.Any(x => x.QuantityType != CompositeDetailQuantityType.Fixed);

                    if (!allDetailsAreItemsAndFixed)
                    {
                        return Language.Translate(45711);
                    }

                    // Formatted with the global currency mask rather than a fixed number format.
                    return CalculateCompositeEstimatedCost().ToString(GlobalVars.GlobalCurrency.MaskCurrency(true, true));
                }

                return Language.Translate(45711);
            }
        }

        /// <summary>
        /// Adds purchase net price times quantity for each detail whose key is in the cached item
        /// dictionary. Keys missing from the dictionary add nothing. The total is then divided by
        /// CompositeNeededComponents when that is positive. Example: price 10 with quantity 2 plus
        /// price 5 with quantity 1 gives 25; with 5 needed components the result is 5.
        /// </summary>
        private decimal CalculateCompositeEstimatedCost()
        {
            decimal result = 0;

            foreach (var detail in _item.CompositeDetails)
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ComponentKeyId))
                {
                    ItemBE item = GlobalVars.GlobalDictionaryItems[detail.ComponentKeyId];
                    decimal productPrice = item.PurchaseNetPrice;

                    //Si el producto tiene atributos que modifiquen su precio de compra es muy probable que esto se actualice aqui.
                    if (detail.HasAttributes())
                    {
                        // The stored attributes key is turned back into attribute elements so the
                        // attribute-specific net price replaces the item's plain purchase price.
                        List<ItemAttributeElement> attrsKey = ItemAttributeElement.FromKey(detail.AttributesKey);

                        productPrice = item.AttributeInfo.AttributePriceInfo.GetPrice(0,
                            attrsKey).NetPrice;
                    }

                    result += (productPrice * detail.Quantity);
                }
            }

            if (_item.CompositeNeededComponents > 0)
            {
                result = result / _item.CompositeNeededComponents;
            }

            return result;
        }

        public void NewEmptyCompositeDetail()
        {
            // Assigned through the CurrentCompositeDetail property rather than the field. Order -1
            // is a placeholder that PreSaveCompositeItem overwrites with the list position.
            CurrentCompositeDetail = new CompositeDetail()
            {
                DetailType = CompositeDetailType.Item,
                QuantityType = CompositeDetailQuantityType.Fixed,
                ComponentKeyId = String.Empty,
                Quantity = 0,
                MaxRangedQuantity = 0,
                MinRangedQuantity = 0,
                Order = -1,
                ItemKeyId = _item.KeyId
            };
        }

        /// <summary>
        /// Needs a selected row, as CanRemoveCurrentCompositeDetail checks, and an existing detail
        /// list. The underlying detail is removed through OriginalDetail, the editor is reset, and
        /// the grid is asked to refresh.
        /// </summary>
        public void DeleteCurrentCompositeDetail()
        {
            _item.CompositeDetails.Remove(_selectedCompositeDetail.OriginalDetail);
            NewEmptyCompositeDetail();
            RaisePropertiesComposite();
            RaisePropertiesCompositeDetail();
            if (this.CompositeDetailsGridUpdateRequest != null)
            {
                this.CompositeDetailsGridUpdateRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Creates the list on first use. For a licensed attributes module and an attributed item,
        /// it asks for an attribute selection first. It then either updates the detail in place or
        /// appends it, resets the editor, and raises refresh and focus events.
        /// </summary>
        public void AddCurrentCompositeDetail()
        {
            if (_item.CompositeDetails == null)
            {
                _item.CompositeDetails = new List<CompositeDetail>();
            }

            if (SolroMex.IsModuleActive(LicenseModules.ItemAttributes)
                && _currentCompositeDetail != null
                && _currentCompositeDetail.DetailType == CompositeDetailType.Item
                && GlobalVars.GlobalDictionaryItems.ContainsKey(_currentCompositeDetail.ComponentKeyId)
                && GlobalVars.GlobalDictionaryItems[_currentCompositeDetail.ComponentKeyId].AttributeInfo.HasAttributes)
            {
                // The selection request receives clones rather than the cached item's own
                // attribute instances.
                List<ItemAttribute> toShowAttributes = new List<ItemAttribute>();

                foreach (ItemAttribute itemAttr in GlobalVars.GlobalDictionaryItems[_currentCompositeDetail.ComponentKeyId].AttributeInfo.Attributes)
                {
                    ItemAttribute toShowAttr = itemAttr.Clone();
                    toShowAttributes.Add(toShowAttr);
                }

                SelectItemAttributeEventArgs e = new SelectItemAttributeEventArgs(toShowAttributes, true, false);
                GlobalVars.RequestItemAttributes(this, e);

                // When the selection is not handled, the method returns before anything is added,
                // and the editor keeps its current detail.
                if (!e.Handle)
                    return;

                _currentCompositeDetail.AttributesKey = ItemAttributeElement.GetKey(e.ItemAttributesResult);
            }

            // A detail object already in the list is removed and reinserted at the same index, so
            // editing an existing detail keeps its position.
            if (_item.CompositeDetails.Contains(_currentCompositeDetail))
            {
                int detailIndex = _item.CompositeDetails.IndexOf(_currentCompositeDetail);
                _item.CompositeDetails.Remove(_currentCompositeDetail);
                _item.CompositeDetails.Insert(detailIndex, _currentCompositeDetail);
            }
            else
            {
                _item.CompositeDetails.Add(_currentCompositeDetail);
            }
            
            NewEmptyCompositeDetail();
            RaisePropertiesComposite();
            RaisePropertiesCompositeDetail();
            if (this.CompositeDetailsGridUpdateRequest != null)
            {
                this.CompositeDetailsGridUpdateRequest(this, new EventArgs());
            }

            if (this.CompositeDetailFormInitFocus != null)
            {
                this.CompositeDetailFormInitFocus(this, new EventArgs());
            }
        }

        /// <summary>
        /// Relies on CanOrderDownCurrentCompositeDetail, so oldIndex + 1 is in range. The two
        /// elements are passed to Swap, and the selection is set to the dummy row at the new
        /// position. Example: row 1 of 3 is exchanged with row 2, and row 2 becomes selected.
        /// </summary>
        public void CurrentCompositeDetailOrderDown()
        {
            int oldIndex = _item.CompositeDetails.LastIndexOf(_selectedCompositeDetail.OriginalDetail);
            _item.CompositeDetails.Swap(_item.CompositeDetails[oldIndex], _item.CompositeDetails[oldIndex + 1]);
            RaisePropertyChanged(() => CompositeDetails);
            SelectedCompositeDetail = _compositeDetailsDummyList[oldIndex + 1];
            RaisePropertyChanged(() => SelectedCompositeDetail);

            if (this.CompositeDetailsGridUpdateRequest != null)
            {
                this.CompositeDetailsGridUpdateRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Mirror of the order-down method and relies on CanOrderUpCurrentCompositeDetail, so
        /// oldIndex - 1 is at least 0.
        /// </summary>
        public void CurrentCompositeDetailOrderUp()
        {
            int oldIndex = _item.CompositeDetails.LastIndexOf(_selectedCompositeDetail.OriginalDetail);
            _item.CompositeDetails.Swap(_item.CompositeDetails[oldIndex], _item.CompositeDetails[oldIndex - 1]);
            RaisePropertyChanged(() => CompositeDetails);
            SelectedCompositeDetail = _compositeDetailsDummyList[oldIndex - 1];
            RaisePropertyChanged(() => SelectedCompositeDetail);

            if (this.CompositeDetailsGridUpdateRequest != null)
            {
                this.CompositeDetailsGridUpdateRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stamps every detail with the owner item key and its list position as Order, starting at
        /// 0. Three details get 0, 1 and 2, which replaces the -1 from NewEmptyCompositeDetail and
        /// records any reordering.
        /// </summary>
        public void PreSaveCompositeItem()
        {
            var idx = 0;

            if (_item.CompositeDetails != null)
            {
                foreach (CompositeDetail detail in _item.CompositeDetails)
                {
                    detail.ItemKeyId = _item.KeyId;
                    detail.Order = idx;
                    idx++;
                }
            }
        }

        /// <summary>
        /// Builds display rows for the detail grid. The quantity text defaults to translation 39743
        /// and becomes "[min-max]" for Ranged or the quantity mask format for Fixed, so Ranged 1 to
        /// 3 shows as "[1-3]".
        /// </summary>
        private List<CompositeDetailDummy> DummyDetailsList(List<CompositeDetail> details)
        {
            var temp = new List<CompositeDetailDummy>();

            foreach (var detail in details)
            {
                var qstr = Language.Translate(39743);//Sin Cant.Asoc.

                var cKey = detail.ComponentKeyId;
                if (detail.QuantityType == CompositeDetailQuantityType.Ranged)
                    qstr = "[" + detail.MinRangedQuantity.ToString() + "-" + detail.MaxRangedQuantity.ToString() + "]";
                else if (detail.QuantityType == CompositeDetailQuantityType.Fixed)
                    qstr = detail.Quantity.ToString(GlobalVars.QuantityMaskFormat);

                if (detail.DetailType == CompositeDetailType.ItemCategory)
                {
                    // Category keys must be numeric strings, since Convert.ToInt32 throws on other
                    // text. The row shows the category description in place of its id when the
                    // category is found.
                    var itemCategoryId = Convert.ToInt32(detail.ComponentKeyId);
                    var cItem = ItemCategoriesPresenter.GetEntityList(false).FirstOrDefault(x => x.Id == itemCategoryId);

                    if (cItem != null && cItem != null)
                        cKey = cItem.Description;
                }

                temp.Add(new CompositeDetailDummy()
                {
                    DetailType = (int)detail.DetailType,
                    ComponentKeyId = cKey,
                    Quantity = qstr,
                    OriginalDetail = detail
                });
            }

            return temp;

        }

        /// <summary>
        /// Grid row wrapper whose OriginalDetail links back to the real detail, which the remove
        /// and reorder methods use to find the list entry. DescriptionHolder reads through
        /// OriginalDetail, so that must be set before the row is displayed.
        /// </summary>
        public class CompositeDetailDummy
        {
            private int _detailType;
            private string _componentKeyId;
            private string _quantity;
            private CompositeDetail _originalDetail;

            public int DetailType
            {
                get
                {
                    return _detailType;
                }
                set
                {
                    _detailType = value;
                }
            }

            public string ComponentKeyId
            {
                get
                {
                    return _componentKeyId;
                }
                set
                {
                    _componentKeyId = value;
                }
            }

            public string Quantity
            {
                get
                {
                    return _quantity;
                }
                set
                {
                    _quantity = value;
                }
            }

            public CompositeDetail OriginalDetail
            {
                get
                {
                    return _originalDetail;
                }
                set
                {
                    _originalDetail = value;
                }
            }

            public string DescriptionHolder
            {
                get
                {
                    return _originalDetail.DescriptionHolder;
                }
            }
        }

        #region Compositos Con Impuestos

        /// <summary>
        /// Kept only on the view model; it is not written to _item.
        /// </summary>
        public bool CompositePricesWithTaxes { get; set; }

        #endregion

        #endregion
        //////////////////////////////////////////////////////////////////////////////
        #region Item Contract

        /// <summary>
        /// This property detect if the current item is Item Contract
        /// </summary>
        public Boolean IsItemContract
        {
            get
            {
                return Item.ItemType == (Int32)RalnoRa.Utils.ItemType.Contract;
            }
        }

        /// <summary>
        /// These contract fields write straight to _item and raise nothing themselves;
        /// RaisePropertiesItemContract notifies them after a detail is added or removed.
        /// </summary>
        public PeriodicityUnity ExpireTimeUnit
        {
            get
            {
                return _item.ExpireTimeUnit;
            }
            set
            {
                _item.ExpireTimeUnit = value;
            }
        }

        public Int32 ExpireTime
        {
            get
            {
                return _item.ExpireTime;
            }
            set
            {
                _item.ExpireTime = value;
            }
        }

        public decimal MaxValue
        {
            get
            {
                return _item.MaxValue;
            }
            set
            {
                _item.MaxValue = value;
            }
        }

        public bool TaxInclude
        {
            get
            {
                return _item.TaxInclude;
            }
            set
            {
                _item.TaxInclude = value;
            }
        }

        #region New contract detail properties

        public ItemContractDetailType ItemContractDetailType
        {
            get { return _newItemContractDetail.DetailType; }
            // Clears the key as well, because a key chosen for one detail type belongs to a
            // different lookup than the others.
            set
            {
                _newItemContractDetail.DetailType = value;
                _newItemContractDetail.ComponentKeyId = string.Empty;
            }
        }

        /// <summary>
        /// Supplies the presenter that matches the detail type for choosing a key, or null for any
        /// other type.
        /// </summary>
        public PresenterBase ItemContractPresenter
        {
            get
            {
                if (_newItemContractDetail.DetailType == ItemContractDetailType.Item)
                {
                    return BasePresenter;
                }
                else if (_newItemContractDetail.DetailType == ItemContractDetailType.ItemCategory)
                {
                    return ItemCategoriesPresenter;
                }
                else if (_newItemContractDetail.DetailType == ItemContractDetailType.ItemGroup)
                {
                    return FamiliesPresenter;
                }

                return null;
            }
        }

        public string ItemContractDetailKeyId
        {
            get { return _newItemContractDetail.ComponentKeyId; }
            // A key already used by an existing detail of the same type is cleared. Item keys are
            // kept only if they are found in the cached item dictionary, in which case the item's
            // own KeyId is stored. Group and category keys are stored without any check.
            set
            {
                if (_item.ItemContractDetails != null && _item.ItemContractDetails.Any(x => x.ComponentKeyId == value && x.DetailType == _newItemContractDetail.DetailType))
                {
                    _newItemContractDetail.ComponentKeyId = string.Empty;
                }
                else if (_newItemContractDetail.DetailType == ItemContractDetailType.Item)
                {
                    // Checking if the item exists
                    ItemBE item = null;
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(value))
                    {
                        item = GlobalVars.GlobalDictionaryItems[value];
                    }

                    if (item != null && item != null)
                    {
                        _newItemContractDetail.ComponentKeyId = item.KeyId;
                    }
                    else
                    {
                        // The item doens't exist
                        _newItemContractDetail.ComponentKeyId = string.Empty;
                    }
                }
                else
                {
                    _newItemContractDetail.ComponentKeyId = value;
                }

                RaisePropertyChanged(() => CanAddCurrentItemContractDetail);
            }
        }

        public decimal ItemContractDetailMaxValue
        {
            // These limits raise no notifications. CanSaveItemContract reads them when both the
            // contract's ExpireTime and MaxValue are 0.
            get { return _newItemContractDetail.MaxValue; }
            set { _newItemContractDetail.MaxValue = value; }
        }

        public decimal ItemContractDetailMaxQuantity
        {
            get { return _newItemContractDetail.MaxQuantity; }
            set { _newItemContractDetail.MaxQuantity = value; }
        }

        #endregion

        /// <summary>
        /// Gets the details of the contract
        /// </summary>
        public List<ItemContractDetail> ItemContractDetails
        {
            get
            {
                // Returns null rather than an empty list when there is no item or no detail list.
                if (_item != null && _item.ItemContractDetails != null)
                {
                    return _item.ItemContractDetails;
                }

                return null;
            }
        }

        #region ItemContractDetailsTable view columns

        /// <summary>
        /// Gets the columns of the ItemContractDetailsGridView
        /// </summary>
        public ObservableCollection<Column> ItemContractDetailsTableViewColumns
        {
            get
            {
                // Columns are built on the first read and cached in _itemContractDetailsColumns.
                if (_itemContractDetailsColumns == null)
                {
                    LoadItemContractDetailsTableViewColumns();
                }

                return _itemContractDetailsColumns;
            }
        }

        /// <summary>
        /// Loads the contract details columns
        /// </summary>
        private void LoadItemContractDetailsTableViewColumns()
        {
            // The column field names DetailType, ComponentStringHolder, MaxValue and MaxQuantity
            // bind to ItemContractDetail members, and DetailType is shown through an enum cell
            // template.
            _itemContractDetailsColumns = new ObservableCollection<Column>();

            _itemContractDetailsColumns.Add(new Column("DetailType", Language.Translate(38830), true, new RalnoRa.Utils.EnumCellTemplateAttribute(typeof(ItemContractDetailType), false, false), 100, true, true));
            _itemContractDetailsColumns.Add(new Column("ComponentStringHolder", Language.Translate(36908), false, null, 0, true, true));
            _itemContractDetailsColumns.Add(new Column("MaxValue", Language.Translate(214), false, null, 0, true, true));
            _itemContractDetailsColumns.Add(new Column("MaxQuantity", Language.Translate(219), false, null, 0, true, true));
        }

        #endregion

        /// <summary>
        /// Gets or sets the selected contract detail
        /// </summary>
        public ItemContractDetail SelectedItemContractDetail
        {
            get
            {
                return _selectedItemContractDetail;
            }
            set
            {
                // Re-raises the whole detail group, which also updates
                // CanRemoveCurrentItemContractDetail.
                _selectedItemContractDetail = value;
                RaisePropertiesItemContractDetails();
            }
        }

        #region CanAdd/CanRemove

        /// <summary>
        /// Gets if allow to add a contract detail
        /// </summary>
        public bool CanAddCurrentItemContractDetail
        {
            get
            {
                // A non-empty key is the only requirement, because the key setter has already
                // cleared duplicates and unknown item keys.
                if (string.IsNullOrEmpty(_newItemContractDetail.ComponentKeyId))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets if allow to remove a contract detail
        /// </summary>
        public bool CanRemoveCurrentItemContractDetail
        {
            get
            {
                return SelectedItemContractDetail != null;
            }
        }

        #endregion

        /// <summary>
        /// Method to add current contract detail to the contract
        /// </summary>
        public void AddCurrentItemContractDetail()
        {
            // Creates the list on first use. A self-reference or a duplicate is rejected with a
            // warning and a cleared key. Attributed items need an attribute selection first. A
            // successful add is followed by a fresh editor detail, notifications, and grid-refresh
            // and focus events.
            if (_item.ItemContractDetails == null)
            {
                _item.ItemContractDetails = new List<ItemContractDetail>();
            }

            // The contract item cannot be listed as its own Item detail; in that case the key is
            // cleared and the key property re-raised so the view shows it empty.
            if (_item.KeyId == _newItemContractDetail.ComponentKeyId && _newItemContractDetail.DetailType == ItemContractDetailType.Item)
            {
                _newItemContractDetail.ComponentKeyId = string.Empty;
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42267), Language.Translate(42268));
                RaisePropertyChanged(() => ItemContractDetailKeyId);
                return;
            }

            // The setter checked for duplicates only when the key was entered, so the same key and
            // type are checked again against the current list.
            if (_item.ItemContractDetails.Any(x => x.ComponentKeyId == _newItemContractDetail.ComponentKeyId && _newItemContractDetail.DetailType == x.DetailType))
            {
                _newItemContractDetail.ComponentKeyId = string.Empty;
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42267), Language.Translate(42269));
                RaisePropertyChanged(() => ItemContractDetailKeyId);
                return;
            }

            if (SolroMex.IsModuleActive(LicenseModules.ItemAttributes)
                && _newItemContractDetail != null
                && _newItemContractDetail.DetailType == ItemContractDetailType.Item
                && GlobalVars.GlobalDictionaryItems.ContainsKey(_newItemContractDetail.ComponentKeyId)
                && GlobalVars.GlobalDictionaryItems[_newItemContractDetail.ComponentKeyId].AttributeInfo.HasAttributes)
            {
                List<ItemAttribute> toShowAttributes = new List<ItemAttribute>();

                foreach (ItemAttribute itemAttr in GlobalVars.GlobalDictionaryItems[_newItemContractDetail.ComponentKeyId].AttributeInfo.Attributes)
                {
                    ItemAttribute toShowAttr = itemAttr.Clone();
                    toShowAttributes.Add(toShowAttr);
                }

                SelectItemAttributeEventArgs e = new SelectItemAttributeEventArgs(toShowAttributes, true, false);
                GlobalVars.RequestItemAttributes(this, e);

                // Only a handled selection stores the attribute code and adds the detail. A
                // cancelled selection returns with the key still set and nothing added.
                if (e.Handle)
                {
                    _newItemContractDetail.AttributeCode = e.ItemAttributesCode;
                    _item.ItemContractDetails.Add(_newItemContractDetail);
                }
                else
                    return;
            }
            else
            {
                _item.ItemContractDetails.Add(_newItemContractDetail);
            }

            NewEmptyItemContractDetail();
            RaisePropertiesItemContract();
            RaisePropertiesItemContractDetails();
            if (this.ItemContractDetailsGridUpdateRequest != null)
            {
                this.ItemContractDetailsGridUpdateRequest(this, new EventArgs());
            }

            if (this.ItemContractDetailsFormInitFocus != null)
            {
                this.ItemContractDetailsFormInitFocus(this, new EventArgs());
            }
        }

        /// <summary>
        /// Method to create a new empty contract detail
        /// </summary>
        private void NewEmptyItemContractDetail()
        {
            // Each new editor detail gets a fresh Guid and defaults to type Item with zero limits.
            _newItemContractDetail = new ItemContractDetail()
            {
                DetailType = ItemContractDetailType.Item,
                Guid = Guid.NewGuid(),
                MaxQuantity = 0,
                MaxValue = 0
            };
        }

        /// <summary>
        /// Method to remove current selected contract detail
        /// </summary>
        public void RemoveCurrentItemContractDetail()
        {
            // Needs a selected detail and an existing list, as CanRemoveCurrentItemContractDetail
            // guards the first.
            _item.ItemContractDetails.Remove(SelectedItemContractDetail);

            NewEmptyItemContractDetail();
            RaisePropertiesItemContract();
            RaisePropertiesItemContractDetails();
            if (ItemContractDetailsGridUpdateRequest != null)
            {
                ItemContractDetailsGridUpdateRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Method to raise contract properties
        /// </summary>
        private void RaisePropertiesItemContract()
        {
            RaisePropertyChanged(() => IsItemContract);
            RaisePropertyChanged(() => ExpireTimeUnit);
            RaisePropertyChanged(() => ExpireTime);
            RaisePropertyChanged(() => MaxValue);
            RaisePropertyChanged(() => TaxInclude);
        }

        /// <summary>
        /// Method to raise contract details properties
        /// </summary>
        private void RaisePropertiesItemContractDetails()
        {
            RaisePropertyChanged(() => ItemContractDetailType);
            RaisePropertyChanged(() => ItemContractDetailKeyId);
            RaisePropertyChanged(() => ItemContractDetailMaxValue);
            RaisePropertyChanged(() => ItemContractDetailMaxQuantity);
            RaisePropertyChanged(() => ItemContractDetails);
            RaisePropertyChanged(() => SelectedItemContractDetail);
            RaisePropertyChanged(() => CanAddCurrentItemContractDetail);
            RaisePropertyChanged(() => CanRemoveCurrentItemContractDetail);
            // These two are raised by name string rather than by expression.
            RaisePropertyChanged("CanOrderUpCurrentItemContractDetail");
            RaisePropertyChanged("CanOrderDownCurrentItemContractDetail");
        }

        /// <summary>
        /// Method to set the contract details before save
        /// </summary>
        public void PreSaveItemContract()
        {
            // Only the owner key is stamped here; unlike composite details, no order is assigned.
            if (_item.ItemContractDetails != null)
            {
                foreach (ItemContractDetail detail in _item.ItemContractDetails)
                {
                    detail.ItemKeyId = _item.KeyId;
                }
            }
        }

        /// <summary>
        /// Indicates if the current contract can be saved
        /// </summary>
        public string CanSaveItemContract
        {
            // Messages are appended, so both can appear together. Example: ExpireTime 0 and
            // MaxValue 0 with one detail whose MaxValue and MaxQuantity are both 0 adds 40022. An
            // empty list under the same limits adds only 40021, since Any on an empty list is
            // false.
            get
            {
                string resultingError = string.Empty;

                if (_item.ItemContractDetails == null || _item.ItemContractDetails.Count <= 0)
                {
                    resultingError += Language.Translate(40021);
                }

                if (_item.ExpireTime == 0 && _item.MaxValue == 0 && _item.ItemContractDetails != null)
                {
                    if (_item.ItemContractDetails.Any(x => x.MaxValue == 0 && x.MaxQuantity == 0))
                    {
                        resultingError += Language.Translate(40022);
                    }
                }

                return resultingError;
            }
        }

        #endregion
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gets or sets the selected supplier key. Only valid in Perishable item
        /// </summary>
        public string SelectedSupplierKeyId
        {
            get
            {
                return _selectedSupplierKeyId;
            }
            // The raw value is always stored, but the name and the item's default supplier are set
            // only for a key found among the cached entities. Otherwise both are cleared.
            set
            {
                _selectedSupplierKeyId = value;

                #region Check value

                Entity tEntity;
                if (!String.IsNullOrEmpty(_selectedSupplierKeyId) && GlobalVars.GlobalDictionaryEntities.TryGetValue(_selectedSupplierKeyId, out tEntity))
                {
                    SelectedSupplierName = tEntity.Name;
                    _item.DefaultSupplierKeyId = _selectedSupplierKeyId.ToString();
                }
                else
                {
                    SelectedSupplierName = String.Empty;
                    _item.DefaultSupplierKeyId = String.Empty;
                }
                #endregion

                // The name setter raises nothing itself, so both notifications are raised here.
                RaisePropertyChanged(() => SelectedSupplierKeyId);
                RaisePropertyChanged(() => SelectedSupplierName);
            }
        }

        /// <summary>
        /// Gets or sets the selected supplier name. Only valid in Perishable item
        /// </summary>
        public string SelectedSupplierName
        {
            get
            {
                return _selectedSupplierName;
            }
            set
            {
                _selectedSupplierName = value;
            }
        }

        /// <summary>
        /// Forwards the quantity and composition entry, together with this view model's _factsheet,
        /// to the presenter's FillCostPrice.
        /// </summary>
        public void FillCostPrice(decimal quantity, ItemCompositionBE item)
        {
            _presenter.FillCostPrice(_factsheet, quantity, item);
        }
    }
}
