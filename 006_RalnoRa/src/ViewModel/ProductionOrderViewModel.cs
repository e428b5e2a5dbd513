using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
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
    /// <summary>
    /// The production order screen (Stocks ribbon, Production): the composite item to produce and its
    /// quantity, the components it consumes and the wasted products (two grids of lines), the
    /// warehouses, and the documents issued for the order and the orders (NE) it was made from.
    /// Saved, deleted and browsed through ProductionOrderPresenter; a finalized order is locked
    /// (closed panel) until unlocked.
    /// </summary>
    public class ProductionOrderViewModel : EntityViewModel<ProductionOrder>
    {
        private const string WastedGridName = "CompositeItemsWastedListGrid";

        private readonly ProductionOrderPresenter _presenter = new ProductionOrderPresenter();
        private ProductionOrder _order;
        private bool _isNew;
        private bool _unlocked;
        private bool _showClosePanel;
        private string _loadedItemKeyId;

        public event EventHandler<ItemCompositeInfoEventArgs> RaiseCompositeDetailsSelection;
        public event EventHandler RaiseCompositeDetailsGridFocus;
        public event EventHandler RaiseIssuedDocsGridUpdate;
        public event EventHandler RaiseNeDocsGridUpdate;
        public event EventHandler<SelectItemAttributeEventArgs> RequestItemAttributes;

        public ProductionOrderViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            CompositeItemsListColumns = DetailColumns();
            CompositeWastedItemsListColumns = DetailColumns();
            NewEntity();
        }

        #region Properties

        public ProductionOrder ProductionOrder
        {
            get { return _order; }
        }

        /// <summary>The composite item produced by the order.</summary>
        public string ItemKeyId
        {
            get { return _order.ItemKeyId; }
            set
            {
                _order.ItemKeyId = value;
                RaisePropertyChanged(nameof(ItemKeyId));
            }
        }

        /// <summary>The components consumed (the lines that are not wasted products).</summary>
        public ObservableCollection<ProductionOrderDetail> CompositeItemsList { get; private set; }

        public ObservableCollection<ProductionOrderDetail> CompositeWastedItemsList { get; private set; }

        public ObservableCollection<Column> CompositeItemsListColumns { get; private set; }

        public ObservableCollection<Column> CompositeWastedItemsListColumns { get; private set; }

        public ProductionOrderDetail ProductionOrderDetailSelected { get; set; }

        public ProductionOrderDetail ProductionOrderWastedDetailSelected { get; set; }

        /// <summary>The documents issued for the order (the order is their origin).</summary>
        public List<ItemTransactionDocument> IssuedDocuments { get; private set; } = new List<ItemTransactionDocument>();

        /// <summary>The orders the production order was made from (their lines are its origin).</summary>
        public List<ItemTransactionDocument> NeDocuments { get; private set; } = new List<ItemTransactionDocument>();

        public ItemTransactionDocument IssuedDocumentSelected { get; set; }

        public ItemTransactionDocument NeDocumentSelected { get; set; }

        /// <summary>Shown over a finalized order until it is unlocked or dismissed.</summary>
        public bool ShowClosePanel
        {
            get { return _showClosePanel; }
            set
            {
                _showClosePanel = value;
                RaisePropertyChanged(nameof(ShowClosePanel));
            }
        }

        /// <summary>A finalized order is read-only until UnlockProductionOrder.</summary>
        public bool IsLocked
        {
            get { return _order.ProductionState == ProductionState.Finalized && !_unlocked; }
        }

        public decimal MaterialsTotalAmount
        {
            get { return CompositeItemsList.Sum(x => x.TotalQuantity * x.ItemUnitPrice); }
        }

        public decimal ProductionTotalAmount
        {
            get { return MaterialsTotalAmount + _order.OtherCosts; }
        }

        public decimal ProductionTotalAmountPerUnit
        {
            get { return _order.ProductionQuantity == 0 ? 0 : ProductionTotalAmount / _order.ProductionQuantity; }
        }

        public override string Title
        {
            get
            {
                string title = Language.Translate(StringId.GC_ProdOrder);
                return _order == null || _isNew ? title : title + " " + _order.SerieId + "/" + _order.Number;
            }
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override ProductionOrder Model
        {
            get { return _order; }
        }

        public override PresenterBase<ProductionOrder> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _order; }
        }

        public override Type ModelType
        {
            get { return typeof(ProductionOrder); }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new string[] { _order.Guid.ToString() }; }
        }

        #endregion

        #region Record

        /// <summary>A new order: the next number of the series of the last order (or 1), standing by, dated today, with one empty line per grid.</summary>
        public void NewEntity()
        {
            int serieId = _presenter.GetEntityList().Select(x => x.SerieId).LastOrDefault();
            _order = new ProductionOrder
            {
                Guid = Guid.NewGuid(),
                SerieId = serieId,
                Number = _presenter.GetNewSugestedNumber(serieId),
                CreationDate = DateTime.Now,
                ProductionDate = DateTime.Now,
                ProductionState = ProductionState.Standby,
                UserId = SystemSettings.CurrentUser == null ? 0 : SystemSettings.CurrentUser.Id
            };
            _isNew = true;
            Load();
        }

        public override void NewEntity(CommandParameter param)
        {
            NewEntity();
        }

        /// <summary>Shows the order given (an order, or its Guid or "series/number").</summary>
        public void SetProductionOrder(object entity)
        {
            ProductionOrder order = entity as ProductionOrder;
            if (order == null && entity != null)
            {
                string key = entity.ToString();
                order = _presenter.GetEntity(key);
                if (order == null)
                {
                    _presenter.GetDescription(ref key, out order);
                }
            }
            else if (order != null && order.Details.Count == 0)
            {
                order = _presenter.GetProductionOrder(order.Guid) ?? order;
            }
            if (order == null)
            {
                return;
            }
            _order = order;
            _isNew = false;
            Load();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (IsLocked)
            {
                ShowClosePanel = true;
                return;
            }
            string error = Validate();
            if (error != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, error);
                return;
            }
            // Empty lines (no item) are not kept.
            _order.Details = CompositeItemsList.Concat(CompositeWastedItemsList).Where(x => !string.IsNullOrEmpty(x.ItemKeyId)).ToList();
            _order.MaterialsTotalAmount = MaterialsTotalAmount;
            _order.ProductionTotalAmount = ProductionTotalAmount;
            _order.ProductionTotalAmountPerUnit = ProductionTotalAmountPerUnit;
            if (_presenter.Save(_order, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                Load();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Title, Language.Translate(33860));
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
            {
                return;
            }
            if (IsLocked)
            {
                ShowClosePanel = true;
                return;
            }
            // An order that already issued documents is only marked deleted, so their references stay readable.
            bool deleted = IssuedDocuments.Count > 0 ? _presenter.SetDeleted(_order) : _presenter.Delete(_order);
            if (deleted)
            {
                RaiseRefreshData();
                NewEntity();
            }
        }

        /// <summary>Null when the order can be saved, else the reason.</summary>
        public string Validate()
        {
            if (string.IsNullOrEmpty(_order.ItemKeyId) || !GlobalVars.GlobalDictionaryItems.ContainsKey(_order.ItemKeyId))
            {
                return Language.Translate(39748);
            }
            if (_order.ProductionQuantity <= 0)
            {
                return Language.Translate(33884);
            }
            if (_isNew && _presenter.Get(_order.SerieId, _order.Number) != null)
            {
                return Language.Translate(37424);
            }
            return null;
        }

        protected override void NavigateFirst()
        {
            Navigate(list => 0);
        }

        protected override void NavigateLast()
        {
            Navigate(list => list.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(list => list.FindIndex(x => x.Guid == _order.Guid) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Guid == _order.Guid) - 1);
        }

        private void Navigate(Func<List<ProductionOrder>, int> index)
        {
            List<ProductionOrder> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
            {
                SetProductionOrder(list[i]);
            }
        }

        /// <summary>Unlocks a finalized order for editing and hides the closed panel.</summary>
        public void UnlockProductionOrder()
        {
            _unlocked = true;
            ShowClosePanel = false;
            RaisePropertyChanged(nameof(IsLocked));
        }

        private void Load()
        {
            _unlocked = false;
            _loadedItemKeyId = _order.ItemKeyId;
            CompositeItemsList = new ObservableCollection<ProductionOrderDetail>(_order.Details.Where(x => !x.IsWastedProduct));
            CompositeWastedItemsList = new ObservableCollection<ProductionOrderDetail>(_order.Details.Where(x => x.IsWastedProduct));
            AddEmptyLine(CompositeItemsList, false);
            AddEmptyLine(CompositeWastedItemsList, true);
            ProductionOrderDetailSelected = CompositeItemsList.Last();
            ProductionOrderWastedDetailSelected = CompositeWastedItemsList.Last();
            LoadDocuments();
            ShowClosePanel = IsLocked;
            SetModel(_order);
            RaiseProperties();
        }

        protected override void RaiseProperties()
        {
            foreach (string name in new[] { nameof(ProductionOrder), nameof(ItemKeyId), nameof(CompositeItemsList), nameof(CompositeWastedItemsList),
                nameof(ProductionOrderDetailSelected), nameof(ProductionOrderWastedDetailSelected), nameof(IssuedDocuments), nameof(NeDocuments),
                nameof(IsLocked), "Title" })
            {
                RaisePropertyChanged(name);
            }
            RaisePropertiesTotalsPanel();
        }

        public void RaisePropertiesTotalsPanel()
        {
            RaisePropertyChanged(nameof(MaterialsTotalAmount));
            RaisePropertyChanged(nameof(ProductionTotalAmount));
            RaisePropertyChanged(nameof(ProductionTotalAmountPerUnit));
        }

        #endregion

        #region Lines

        /// <summary>Reloads the components from the item's composition when the composite item changed.</summary>
        public void CheckItemCompositeDetailsReload()
        {
            if (_order.ItemKeyId == _loadedItemKeyId || IsLocked)
            {
                return;
            }
            _loadedItemKeyId = _order.ItemKeyId;
            ItemBE item = GetItem(_order.ItemKeyId);
            if (item == null)
            {
                return;
            }
            _order.CompositeType = item.CompositeType;
            var args = new ItemCompositeInfoEventArgs { Item = item };
            RaiseCompositeDetailsSelection?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            CompositeItemsList.Clear();
            decimal quantity = _order.ProductionQuantity == 0 ? 1 : _order.ProductionQuantity;
            foreach (ItemCompositionBE composition in new ItemCompositionBO().DbSelectAll(item.KeyId))
            {
                ItemBE component = GetItem(composition.CompositionKeyId);
                CompositeItemsList.Add(new ProductionOrderDetail
                {
                    Guid = Guid.NewGuid(),
                    ProductionOrderGuid = _order.Guid,
                    ItemKeyId = composition.CompositionKeyId,
                    Item = component,
                    Quantity = composition.Quantity,
                    TotalQuantity = composition.Quantity * quantity,
                    ItemUnitPrice = component == null ? composition.CostPrice : component.AverageCostPrice
                });
            }
            AddEmptyLine(CompositeItemsList, false);
            ProductionOrderDetailSelected = CompositeItemsList.First();
            RaiseProperties();
            RaiseCompositeDetailsGridFocus?.Invoke(this, EventArgs.Empty);
        }

        public bool FindItem(out ItemBE item, string baseFilter = "", string gridName = "")
        {
            ProductionOrderDetail detail = gridName == WastedGridName ? ProductionOrderWastedDetailSelected : ProductionOrderDetailSelected;
            item = Search.FindEntity(new ItemPresenter(), detail == null ? null : detail.Item, baseFilter);
            return item != null;
        }

        /// <summary>Only the item, quantities and unit price of a line are edited, and nothing of a locked order.</summary>
        public bool CanEditField(string gridName, string fieldName)
        {
            if (IsLocked)
            {
                return false;
            }
            return fieldName == "ItemKeyId" || fieldName == "Quantity" || fieldName == "TotalQuantity" || (fieldName == "ItemUnitPrice" && gridName != WastedGridName);
        }

        public void CurrentDetailSetItem(ItemBE item)
        {
            SetItem(ProductionOrderDetailSelected, item, CompositeItemsList, false);
        }

        public void CurrentDetailSetItem(string itemKeyId)
        {
            CurrentDetailSetItem(GetItem(itemKeyId));
        }

        public void CurrenWastedtDetailSetItem(ItemBE item)
        {
            SetItem(ProductionOrderWastedDetailSelected, item, CompositeWastedItemsList, true);
        }

        public void CurrenWastedtDetailSetItem(string itemKeyId)
        {
            CurrenWastedtDetailSetItem(GetItem(itemKeyId));
        }

        /// <summary>The quantity per unit produced; the total follows the order's quantity.</summary>
        public void SetCurrentDetailQuantity(decimal quantity)
        {
            SetQuantity(ProductionOrderDetailSelected, quantity);
        }

        /// <summary>The total quantity; the quantity per unit follows the order's quantity.</summary>
        public void SetCurrentDetailTotalQuantity(decimal totalQuantity)
        {
            SetTotalQuantity(ProductionOrderDetailSelected, totalQuantity);
        }

        public void SetCurrentWastedDetailQuantity(decimal quantity)
        {
            SetQuantity(ProductionOrderWastedDetailSelected, quantity);
        }

        public void SetCurrentWastedDetailTotalQuantity(decimal totalQuantity)
        {
            SetTotalQuantity(ProductionOrderWastedDetailSelected, totalQuantity);
        }

        public void NextDetail()
        {
            ProductionOrderDetailSelected = Next(CompositeItemsList, ProductionOrderDetailSelected, false);
            RaisePropertyChanged(nameof(ProductionOrderDetailSelected));
        }

        public void NextWastedDetail()
        {
            ProductionOrderWastedDetailSelected = Next(CompositeWastedItemsList, ProductionOrderWastedDetailSelected, true);
            RaisePropertyChanged(nameof(ProductionOrderWastedDetailSelected));
        }

        public void DeleteSelectedDetail()
        {
            ProductionOrderDetailSelected = Delete(CompositeItemsList, ProductionOrderDetailSelected, false);
            RaiseProperties();
        }

        public void DeleteSelectedWastedDetail()
        {
            ProductionOrderWastedDetailSelected = Delete(CompositeWastedItemsList, ProductionOrderWastedDetailSelected, true);
            RaiseProperties();
        }

        private void SetItem(ProductionOrderDetail detail, ItemBE item, ObservableCollection<ProductionOrderDetail> list, bool wasted)
        {
            if (detail == null || item == null || IsLocked)
            {
                return;
            }
            detail.ItemKeyId = item.KeyId;
            detail.Item = item;
            detail.AttributesKey = null;
            if (!wasted)
            {
                detail.ItemUnitPrice = item.AverageCostPrice;
            }
            if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes && RequestItemAttributes != null)
            {
                var args = new SelectItemAttributeEventArgs(item.AttributeInfo.Attributes.Select(x => x.Clone()).ToList(), false, false);
                RequestItemAttributes(this, args);
                if (args.Handle)
                {
                    detail.AttributesKey = args.ItemAttributesCode;
                }
            }
            if (detail.Quantity == 0)
            {
                SetQuantity(detail, 1);
            }
            if (list.Last() == detail)
            {
                AddEmptyLine(list, wasted);
            }
            RaiseProperties();
        }

        private void SetQuantity(ProductionOrderDetail detail, decimal quantity)
        {
            if (detail == null || IsLocked)
            {
                return;
            }
            detail.Quantity = quantity;
            detail.TotalQuantity = quantity * (_order.ProductionQuantity == 0 ? 1 : _order.ProductionQuantity);
        }

        private void SetTotalQuantity(ProductionOrderDetail detail, decimal totalQuantity)
        {
            if (detail == null || IsLocked)
            {
                return;
            }
            detail.TotalQuantity = totalQuantity;
            detail.Quantity = _order.ProductionQuantity == 0 ? totalQuantity : totalQuantity / _order.ProductionQuantity;
        }

        private ProductionOrderDetail Next(ObservableCollection<ProductionOrderDetail> list, ProductionOrderDetail current, bool wasted)
        {
            int i = list.IndexOf(current);
            if (i == list.Count - 1 && !string.IsNullOrEmpty(current.ItemKeyId))
            {
                AddEmptyLine(list, wasted);
            }
            return list[Math.Min(i + 1, list.Count - 1)];
        }

        private ProductionOrderDetail Delete(ObservableCollection<ProductionOrderDetail> list, ProductionOrderDetail current, bool wasted)
        {
            if (current != null && !IsLocked)
            {
                list.Remove(current);
            }
            if (list.Count == 0 || !string.IsNullOrEmpty(list.Last().ItemKeyId))
            {
                AddEmptyLine(list, wasted);
            }
            return list.Last();
        }

        private void AddEmptyLine(ObservableCollection<ProductionOrderDetail> list, bool wasted)
        {
            list.Add(new ProductionOrderDetail { Guid = Guid.NewGuid(), ProductionOrderGuid = _order.Guid, IsWastedProduct = wasted });
        }

        private static ItemBE GetItem(string itemKeyId)
        {
            ItemBE item;
            return itemKeyId != null && GlobalVars.GlobalDictionaryItems.TryGetValue(itemKeyId, out item) ? item : null;
        }

        private static ObservableCollection<Column> DetailColumns()
        {
            var columns = new ObservableCollection<Column>();
            foreach (string name in new[] { "ItemKeyId", "DescriptionHolder", "Quantity", "TotalQuantity", "ItemUnitPrice" })
            {
                columns.Add(new Column(true) { FieldName = name, Editable = name != "DescriptionHolder", EnterKeyFocusable = name != "DescriptionHolder", VisibleIndex = columns.Count });
            }
            return columns;
        }

        #endregion

        #region Documents

        /// <summary>Reads the documents the order issued and the orders it came from, through the document references of the order.</summary>
        private void LoadDocuments()
        {
            IssuedDocuments = new List<ItemTransactionDocument>();
            NeDocuments = new List<ItemTransactionDocument>();
            if (!_isNew)
            {
                var provider = new SalesDocumentProvider();
                List<DocumentReferenceBE> references = new DocumentReferenceProvider().GetAllForDocument(_order.Guid, new List<DocumentRelationType> { DocumentRelationType.ProductionOrder }, DocumentRelationDirection.DocumentRelationAnyDiretion);
                foreach (var group in references.GroupBy(x => x.OriginDocumentGuid == _order.Guid ? x.DestinationDocumentGuid : x.OriginDocumentGuid))
                {
                    ItemTransactionDocument doc = LoadDocument(provider, provider.GetDocumentIdentifier(group.Key));
                    if (doc == null)
                    {
                        continue;
                    }
                    doc.DocumentReferences = group.ToList();
                    (group.First().OriginDocumentGuid == _order.Guid ? IssuedDocuments : NeDocuments).Add(doc);
                }
            }
            RaiseIssuedDocsGridUpdate?.Invoke(this, EventArgs.Empty);
            RaiseNeDocsGridUpdate?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The document of this identifier, read as the class of its type (purchase, stock or sale).</summary>
        internal static ItemTransactionDocument LoadDocument(SalesDocumentProvider provider, DocumentIdentifier id)
        {
            if (id == null)
            {
                return null;
            }
            switch (id.TypeEntity == null ? 0 : id.TypeEntity.DocumentType)
            {
                case 1:
                    return provider.Get<PurchaseDocument>(id.Type, id.Series, id.Number);
                case 3:
                    return provider.Get<StockDocument>(id.Type, id.Series, id.Number);
                default:
                    return provider.Get<SalesDocument>(id.Type, id.Series, id.Number);
            }
        }

        public void PrintSelectedIssueDocument()
        {
            Print(IssuedDocumentSelected ?? IssuedDocuments.FirstOrDefault());
        }

        public void PrintSelectedNeDocument()
        {
            Print(NeDocumentSelected ?? NeDocuments.FirstOrDefault());
        }

        private static void Print(ItemTransactionDocument doc)
        {
            if (doc != null)
            {
                new BunkerDocumentPrinter().Print(doc, null);
            }
        }

        #endregion

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }
    }
}
