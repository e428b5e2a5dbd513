/*
 * Builds the per-warehouse stock view of an item, saves edits to it, and manages the item's
 * alternative, associated and factsheet grids. SetItemStockData loads stock rows from the stock
 * provider and sums them into an All Warehouses row; when stock attributes are on, it also builds
 * per-warehouse and per-attribute totals. It records an MD5 fingerprint of each loaded row's
 * editable fields in _itemStocksHash. SaveItemStock asks GetChangedItemStocks for rows whose
 * fingerprint no longer matches, saves only those, and on full success rebuilds the fingerprints
 * as the new baseline. SetItemStockData must therefore run before a save, or no change is found.
 * The IS_ properties proxy the selected stock row for binding, and each complement section lazily
 * loads its list from the presenter and shares one pattern for duplicate checks, row filling and
 * column navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

#region << PMO >> 
namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        #region <PMO_private_methods>

        #region ItemStock

        /// <summary>
        /// Rebuilds ItemStockData and the change-detection baseline from the provider. Without
        /// stock attributes, the grid shows the item's raw stock rows. With them, it shows one
        /// summed row per warehouse in GlobalVars.GlobalListWarehouses, and the attribute-level
        /// rows are kept in _itemStockWareHouseAttributesData for GetChangedItemStocks and
        /// SaveItemStock.
        /// </summary>
        private void SetItemStockData()
        {
            // Starts a fresh baseline on each load, so fingerprints from an earlier item or load
            // never match the rows built here.
            _itemStocksHash = new Dictionary<string, string>();

            // Accumulator for the All Warehouses row. It starts with the item's own average cost,
            // but every AddTwoItemStock call into it recomputes AverageCostPrice, so that starting
            // value survives only when nothing is added.
            ItemStock allWareHouseItemStock = new ItemStock()
            {
                ItemKeyId = _item == null ? string.Empty : _item.KeyId,
                WarehouseDescription = Language.Translate(32354),//TRAN:All Warehouses
                AverageCostPrice = _item == null ? 0M : _item.AverageCostPrice
            };

            ObservableCollection<ItemStock> data = new ObservableCollection<ItemStock>();

            if (!HasStockControlAttributes)
            {
                // Each returned row is fingerprinted and also summed into the All Warehouses row;
                // the grid then shows these same objects.
                List<ItemStock> datas = _itemStockProvider.GetAllForItem(_item.KeyId);

                foreach (ItemStock itemStock in datas)
                {
                    // Dictionary.Add throws on a repeated key, so each row's GetUniqueKey(true)
                    // must be unique within the result.
                    _itemStocksHash.Add(itemStock.GetUniqueKey(true), ComputeItemStockHash(itemStock));

                    AddTwoItemStock(allWareHouseItemStock, itemStock);
                }

                data = new ObservableCollection<ItemStock>(datas);
            }
            else
            {
                // With attributes, every returned row is summed three ways below: into its
                // attribute's total across warehouses, into its warehouse's total, and into the
                // All Warehouses row.
                List<ItemStock> datas = _itemStockProvider.GetAllForWareHouseAndAttributes(_item.KeyId);

                // Keyed by warehouse Id and pre-filled with one empty summary row per known
                // warehouse. Warehouses with no stock still appear with zero totals, and stock in
                // a warehouse missing from the global list is never shown in this grid.
                Dictionary<int, ItemStock> wareHouseItemStockData = new Dictionary<int, ItemStock>();
                //add all warehouse
                GlobalVars.GlobalListWarehouses.ForEach(x => wareHouseItemStockData.Add(x.Id, new ItemStock { ItemKeyId = _item.KeyId, WarehouseId = x.Id, WarehouseDescription = x.Description }));

                // Outer key is the warehouse Id, inner key the attribute code. Key 0 is reserved
                // for per-attribute totals across all warehouses, which GetChangedItemStocks
                // skips.
                Dictionary<int, Dictionary<string, ItemStock>> itemStockData =
                    new Dictionary<int, Dictionary<string, ItemStock>>()
                    {
                        { 0, new Dictionary<string,ItemStock>() }//add all warehouse
                    };

                foreach (ItemStock itemStock in datas)
                {
                    // Rows without an attribute code are ignored in this mode: they are neither
                    // summed, shown nor fingerprinted.
                    if (!string.IsNullOrEmpty(itemStock.AttributeCode))
                    {
                        if (!itemStockData.ContainsKey(itemStock.WarehouseId))
                        {
                            itemStockData.Add(itemStock.WarehouseId, new Dictionary<string, ItemStock>());
                        }

                        // The same attribute code twice in one warehouse makes this Add throw.
                        itemStockData[itemStock.WarehouseId].Add(itemStock.AttributeCode, itemStock);

                        // The first row seen for an attribute creates its all-warehouse total with
                        // zero quantities, and that row is added into it straight away; later rows
                        // for the attribute add into the existing total.
                        if (!itemStockData[0].ContainsKey(itemStock.AttributeCode))
                        {
                            itemStockData[0].Add(itemStock.AttributeCode, new ItemStock
                            {
                                ItemKeyId = itemStock.ItemKeyId,
                                AttributeCode = itemStock.AttributeCode,
                                WarehouseDescription = Language.Translate(32354)//TRAN:All Warehouses
                            });
                            AddTwoItemStock(itemStockData[0][itemStock.AttributeCode], itemStock);
                        }
                        else
                        {
                            AddTwoItemStock(itemStockData[0][itemStock.AttributeCode], itemStock);
                        }

                        // Only warehouses pre-filled from the global list get the row added to
                        // their summary.
                        if (wareHouseItemStockData.ContainsKey(itemStock.WarehouseId))
                        {
                            AddTwoItemStock(wareHouseItemStockData[itemStock.WarehouseId], itemStock);
                        }

                        AddTwoItemStock(allWareHouseItemStock, itemStock);

                        string uniqueKey = itemStock.GetUniqueKey(true);

                        // Only the real per-warehouse attribute rows are fingerprinted; the
                        // summary rows built here get no baseline entry.
                        _itemStocksHash.Add(uniqueKey, ComputeItemStockHash(itemStock));
                    }
                }

                // Flattens each inner dictionary to a list of its rows, keeping the key 0 totals
                // alongside the per-warehouse lists.
                _itemStockWareHouseAttributesData = itemStockData.ToDictionary(x => x.Key, y => y.Value.Values.ToList());

                data = new ObservableCollection<ItemStock>(wareHouseItemStockData.Values);
            }

            // The total row is added only when there are at least two rows to sum. For example, an
            // item stocked in one warehouse shows just that warehouse's row. In attribute mode the
            // count is the number of known warehouses, whatever stock exists.
            if (data.Count > 1)
            {
                data.Insert(0, allWareHouseItemStock);
            }

            // Assigned through the property, so anything bound to ItemStockData sees the new
            // collection.
            ItemStockData = data;
        }

        /// <summary>
        /// Adds stock2 into the running total stock1 and updates stock1's derived fields. It does
        /// nothing when either row is null. Quantities are summed. The newest LastEntrance wins and
        /// brings its LastCostPrice with it, and LastExit keeps the later date.
        /// </summary>
        private void AddTwoItemStock(ItemStock stock1, ItemStock stock2)
        {
            if (stock1 != null && stock2 != null)
            {
                stock1.AvailableQuantity += stock2.AvailableQuantity;
                stock1.CustomerOrderQuantity += stock2.CustomerOrderQuantity;
                stock1.CustomerConsignmentQuantity += stock2.CustomerConsignmentQuantity;
                stock1.SupplierOrderQuantity += stock2.SupplierOrderQuantity;
                stock1.SupplierConsignmentQuantity += stock2.SupplierConsignmentQuantity;

                if (stock2.LastEntrance > stock1.LastEntrance)
                {
                    stock1.LastEntrance = stock2.LastEntrance;
                    stock1.LastCostPrice = stock2.LastCostPrice;
                }

                stock1.LastExit = stock1.LastExit > stock2.LastExit ? stock1.LastExit : stock2.LastExit;

                // The weighted average cost uses only rows with positive stock, so negative or
                // zero rows change the quantity but add no value. Example: adding 10 at 2 then 5
                // at 5 gives value 45 over 15 units, average 3. Adding a further -3 at 4 leaves
                // the value at 45 over 12 units, average 3.75.
                if (stock2.AvailableQuantity > 0)
                {
                    stock1.PcmValueExisting += stock2.AvailableQuantity * stock2.AverageCostPrice;
                }

                // A total quantity of zero or less would make the division meaningless, so the
                // average is reset to 0.
                if (stock1.AvailableQuantity > 0)
                {
                    stock1.AverageCostPrice = stock1.PcmValueExisting / stock1.AvailableQuantity;
                }
                else
                {
                    stock1.AverageCostPrice = 0M;
                }
            }
        }

        #endregion

        #region SetItemStocksIndex

        /// <summary>
        /// Returns the rows whose current fingerprint differs from the one recorded at load or last
        /// save. A row with no recorded fingerprint is never reported, including summary rows and
        /// rows added after loading. Before SetItemStockData has run, the baseline is null and the
        /// result is empty.
        /// </summary>
        private List<ItemStock> GetChangedItemStocks()
        {
            List<ItemStock> changedItemStocks = new List<ItemStock>();

            if (_itemStocksHash != null)
            {
                if (HasStockControlAttributes)
                {
                    if (_itemStockWareHouseAttributesData != null)
                    {
                        foreach (KeyValuePair<int, List<ItemStock>> item in _itemStockWareHouseAttributesData)
                        {
                            // Key 0 holds the in-memory per-attribute totals, which are not
                            // stored.
                            if (item.Key != 0)
                            {
                                foreach (ItemStock itemStock in item.Value)
                                {
                                    string uniqueKey = itemStock.GetUniqueKey(true);

                                    if (_itemStocksHash.ContainsKey(uniqueKey))
                                    {
                                        string currentHash = ComputeItemStockHash(itemStock);

                                        if (!currentHash.Equals(_itemStocksHash[uniqueKey]))
                                        {
                                            changedItemStocks.Add(itemStock);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without attributes, the grid rows are compared directly. This includes the
                    // All Warehouses row when present, which is reported only if its key is in the
                    // baseline.
                    if (_itemStockData != null)
                    {
                        foreach (ItemStock itemStock in _itemStockData)
                        {
                            string uniqueKey = itemStock.GetUniqueKey(true);

                            if (_itemStocksHash.ContainsKey(uniqueKey))
                            {
                                string currentHash = ComputeItemStockHash(itemStock);

                                if (!currentHash.Equals(_itemStocksHash[uniqueKey]))
                                {
                                    changedItemStocks.Add(itemStock);
                                }
                            }
                        }
                    }
                }
            }

            return changedItemStocks;
        }

        /// <summary>
        /// Fingerprints the editable fields as 32 lowercase hex characters: the MD5 of the UTF-16
        /// bytes of GetItemStockHashString, with two digits per byte. Any exception yields an empty
        /// string, which is then compared like any other fingerprint.
        /// </summary>
        private string ComputeItemStockHash(ItemStock itemStock)
        {
            string passwordHash = string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (Byte b in new MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(GetItemStockHashString(itemStock))))
                {
                    sb.Append(b.ToString("x2"));
                }

                passwordHash = sb.ToString();
            }
            catch (Exception) { /* do nothing */}

            return passwordHash;
        }

        /// <summary>
        /// Only RestockQuantity, WarehouseLocation and MinimumQuantity feed the fingerprint. Edits
        /// to other fields alone never mark a row as changed. The numbers are formatted with the
        /// current culture, and a null location counts as empty.
        /// </summary>
        private string GetItemStockHashString(ItemStock itemStock)
        {
            return itemStock.RestockQuantity.ToString()
                + (itemStock.WarehouseLocation ?? string.Empty)
                + itemStock.MinimumQuantity.ToString();
        }

        /// <summary>
        /// Saves the changed stock rows and returns false if any save fails, after showing one
        /// error message. When _itemStockData is null it saves nothing and returns true.
        /// </summary>
        private bool SaveItemStock()
        {
            List<ItemStock> changedItemStocks = GetChangedItemStocks();

            if (_itemStockData != null)
            {
                List<string> saveErrorWareHouseId = new List<string>();

                if (changedItemStocks != null && changedItemStocks.Count > 0)
                {
                    foreach (ItemStock itemStock in changedItemStocks)
                    {
                        if (itemStock != null)
                        {
                            // Every saved row is stamped with the current item's key before
                            // saving.
                            itemStock.ItemKeyId = _item.KeyId;

                            // A null attribute code is sent as an empty string.
                            if (itemStock.AttributeCode == null)
                            {
                                itemStock.AttributeCode = string.Empty;
                            }

                            // On failure the warehouse Id is collected for the message, and saving
                            // carries on with the remaining rows.
                            if (!_itemStockProvider.Save(itemStock, itemStock.IsNew, true))
                            {
                                saveErrorWareHouseId.Add(itemStock.WarehouseId.ToString());
                            }
                            else
                            {
                                // After a successful save the row is no longer new, so a retry
                                // after a partial failure passes false for it.
                                itemStock.IsNew = false;
                            }
                        }
                    }
                }

                // After any failure the baseline is left unchanged, so every changed row,
                // including the ones that saved, is found and saved again next time.
                if (saveErrorWareHouseId.Count > 0)
                {
                    string messageData = Language.Translate(32355);//TRAN:Could Not Save Stock Data In Warehouse
                    // Appends each failed warehouse Id to the translated prefix, with a comma
                    // between Ids and a full stop after the last. For example, Ids 3 and 7 give
                    // the prefix followed by "3,7.".
                    foreach (string s in saveErrorWareHouseId)
                    {
                        if (s.Equals(saveErrorWareHouseId.Last()))
                        {
                            messageData = messageData + s + ".";
                        }
                        else
                        {
                            messageData = messageData + s + ",";
                        }
                    }

                    RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284)/*Validation(TRAN)*/, messageData);
                    return false;
                }
                else
                {
                    // All saves succeeded, so the current values become the new baseline. The
                    // indexer is used rather than Add, so a repeated key overwrites instead of
                    // throwing.
                    _itemStocksHash = new Dictionary<string, string>();

                    if (!HasStockControlAttributes)
                    {
                        foreach (ItemStock itemStock in _itemStockData)
                        {
                            // The All Warehouses total row at the top is built in memory and is not saved.
                            if (_itemStockData.Count > 1 && ReferenceEquals(itemStock, _itemStockData[0]))
                            {
                                continue;
                            }

                            itemStock.ItemKeyId = _item.KeyId;
                            _itemStocksHash[itemStock.GetUniqueKey(true)] = ComputeItemStockHash(itemStock);
                        }
                    }
                    else
                    {
                        // In attribute mode every list is re-fingerprinted, including the key 0
                        // totals. GetChangedItemStocks skips those again on the next comparison.
                        if (_itemStockWareHouseAttributesData != null && _itemStockWareHouseAttributesData.Count > 0)
                        {
                            foreach (List<ItemStock> itemStockList in _itemStockWareHouseAttributesData.Values)
                            {
                                foreach (ItemStock itemStock in itemStockList)
                                {
                                    itemStock.ItemKeyId = _item.KeyId;
                                    _itemStocksHash[itemStock.GetUniqueKey(true)] = ComputeItemStockHash(itemStock);
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        #endregion

        #region <PMO_public_implementation>

        #region ItemStock

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<ItemStock> ItemStockAttributesData
        {
            get
            {
                return _itemStockAttributesData;
            }
        }

        /// <summary>
        /// Builds a new collection on each read, holding only the warehouse Id, description and
        /// available quantity columns, in the order GetColumns returns them.
        /// </summary>
        public ObservableCollection<Column> ItemStockModelColumns
        {
            get
            {
                return new ObservableCollection<Column>(typeof(ItemStock).GetColumns().Where(x =>
                    new List<string> { "WarehouseId", "WarehouseDescription", "AvailableQuantity" }.Contains(x.FieldName)));
            }
        }

        /// <summary>
        /// Formats stock quantities with thousands separators and exactly the configured number of
        /// decimals. For example, 3 decimal places gives "#,###,###,###,##0.000".
        /// </summary>
        public string ItemStockDecimalMask
        {
            get
            {
                return string.Format("#,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces));
            }
        }

        #region SelectedItemStock
        /// <summary>
        /// Each IS_ property reads and writes the selected stock row. With no row selected, the
        /// getter returns a default and the setter drops the value but still raises
        /// PropertyChanged. Each setter raises the event for its own name only.
        /// </summary>
        public string IS_ItemKeyId
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.ItemKeyId;
                }
                return string.Empty;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.ItemKeyId = value;
                }
                RaisePropertyChanged("IS_ItemKeyId");
            }
        }

        /// <summary>
        /// Returns 0 when no stock row is selected.
        /// </summary>
        public int IS_WarehouseId
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.WarehouseId;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.WarehouseId = value;
                }
                RaisePropertyChanged("IS_WarehouseId");
            }
        }

        /// <summary>
        /// Writes go to the selected row only; the All Warehouses and per-warehouse summary rows
        /// are not recomputed here.
        /// </summary>
        public decimal IS_AvailableQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.AvailableQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.AvailableQuantity = value;
                }
                RaisePropertyChanged("IS_AvailableQuantity");
            }
        }

        public decimal IS_CustomerOrderQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.CustomerOrderQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.CustomerOrderQuantity = value;
                }
                RaisePropertyChanged("IS_CustomerOrderQuantity");
            }
        }

        public decimal IS_CustomerConsignmentQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.CustomerConsignmentQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.CustomerConsignmentQuantity = value;
                }
                RaisePropertyChanged("IS_CustomerConsignmentQuantity");
            }
        }

        public decimal IS_SupplierOrderQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.SupplierOrderQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.SupplierOrderQuantity = value;
                }
                RaisePropertyChanged("IS_SupplierOrderQuantity");
            }
        }

        public decimal IS_SupplierConsignmentQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.SupplierConsignmentQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.SupplierConsignmentQuantity = value;
                }
                RaisePropertyChanged("IS_SupplierConsignmentQuantity");
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue, from the default constructor, when nothing is selected;
        /// IS_LastExit does the same.
        /// </summary>
        public DateTime IS_LastEntrance
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.LastEntrance;
                }
                return new DateTime();
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.LastEntrance = value;
                }
                RaisePropertyChanged("IS_LastEntrance");
            }
        }

        public DateTime IS_LastExit
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.LastExit;
                }
                return new DateTime();
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.LastExit = value;
                }
                RaisePropertyChanged("IS_LastExit");
            }
        }

        public decimal IS_LastCostPrice
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.LastCostPrice;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.LastCostPrice = value;
                }
                RaisePropertyChanged("IS_LastCostPrice");
            }
        }

        public decimal IS_AverageCostPrice
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.AverageCostPrice;
                }
                return 0M;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.AverageCostPrice = value;
                }
                RaisePropertyChanged("IS_AverageCostPrice");
            }
        }

        /// <summary>
        /// MinimumQuantity, RestockQuantity and WarehouseLocation are the fields in the change
        /// fingerprint, so writes through these three properties are what SaveItemStock detects.
        /// </summary>
        public decimal IS_MinimumQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.MinimumQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.MinimumQuantity = value;
                }
                RaisePropertyChanged("IS_MinimumQuantity");
            }
        }

        public decimal IS_RestockQuantity
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.RestockQuantity;
                }
                return 0;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.RestockQuantity = value;
                }
                RaisePropertyChanged("IS_RestockQuantity");
            }
        }

        public string IS_WarehouseLocation
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    return _selectedItemStock.WarehouseLocation;
                }
                return string.Empty;
            }
            set
            {
                if (_selectedItemStock != null)
                {
                    _selectedItemStock.WarehouseLocation = value;
                }
                RaisePropertyChanged("IS_WarehouseLocation");
            }
        }

        /// <summary>
        /// Read-only. It looks the description up in the global warehouse list by the selected
        /// row's Id instead of using the row's own WarehouseDescription, so the All Warehouses row,
        /// whose Id matches no listed warehouse, or an unknown Id gives an empty string.
        /// </summary>
        public string IS_WarehouseDescription
        {
            get
            {
                if (_selectedItemStock != null)
                {
                    WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _selectedItemStock.WarehouseId);
                    if (warehouse != null)
                    {
                        return warehouse.Description;
                    }
                }
                return string.Empty;
            }
        }

        #endregion
        #endregion

        #region AlternativeProducts

        public bool ValidationSetAlternativeProducts { get; set; }

        public ObservableCollection<Column> AlternativeProductsColumns
        {
            get { return _alternativeProductsColumns; }
        }

        /// <summary>
        /// Defines the alternative-products grid as a code column and a description column.
        /// </summary>
        private ObservableCollection<Column> FillAlternativeProductsColumns()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {
                new Column("ComplementKeyId", Language.Translate(32358)/*TRAN:Complement Code*/, true),
                new Column("DescriptionHolder", Language.Translate(32359)/*TRAN:Complement Description*/, false),
            };

            return columns;
        }

        /// <summary>
        /// Loaded from the presenter on first read and cached. Assigning null makes the next read
        /// load it again.
        /// </summary>
        public ObservableCollection<ItemComplementBE> AlternativeProducts
        {
            get
            {
                if (_alternativeProducts == null)
                {
                    _alternativeProducts = _presenter.GetAllAlternativeProducts(_item.KeyId);
                }
                return _alternativeProducts;
            }
            set
            {
                _alternativeProducts = value;
            }
        }

        public ItemComplementBE SelectedAlternativeProduct
        {
            get { return _selectedAlternativeProduct; }
            set { _selectedAlternativeProduct = value; }
        }

        /// <summary>
        /// Fills the selected grid row as an alternative of the current item with the given code.
        /// It returns false and changes nothing when no row is selected.
        /// </summary>
        public bool SetSelectedAlternativeProduct(string complementKeyId)
        {
            if (_selectedAlternativeProduct != null)
            {
                _selectedAlternativeProduct.ItemKeyId = Item.KeyId;
                _selectedAlternativeProduct.ComplementKeyId = complementKeyId;
                _selectedAlternativeProduct.ComplementType = ComplementType.Alternative;

                return true;
            }

            return false;
        }

        /// <summary>
        /// With an empty name, returns the first column whose ReadOnly is true. Otherwise it
        /// returns the first such column after the named one, matched case-insensitively. It
        /// returns null when there is none, when the name is not found, or when the name is null,
        /// since no column name equals null.
        /// </summary>
        public Column GetNextEditableColumn(string FieldName)
        {
            if (FieldName == "")
            {
                foreach (Column col in _alternativeProductsColumns)
                {
                    if (col.ReadOnly)
                    {
                        return col;
                    }
                }
                return null;
            }

            bool previous = false;
            foreach (Column col in _alternativeProductsColumns)
            {
                if (col.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    previous = true;
                    continue;
                }
                else if (previous && col.ReadOnly)
                {
                    return col;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the code up in the global item dictionary and returns that item's KeyId through
        /// the out value, or an empty string when absent. idItem must not be null, since the
        /// dictionary lookup throws on a null key.
        /// </summary>
        public bool ExistItem(string idItem, out string itemKeyid)
        {
            itemKeyid = string.Empty;
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(idItem))
            {
                itemKeyid = GlobalVars.GlobalDictionaryItems[idItem].KeyId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether another row in the list already uses this code, case-insensitively, so a
        /// complement is not added twice. It reads the selected row on every pass, so a row must be
        /// selected when the list has items.
        /// </summary>
        public bool AlreadyExistItem(string idItem)
        {
            foreach (ItemComplementBE item in AlternativeProducts)
            {
                // When the selected row already has a code, a match equal to that code is the row
                // itself being re-entered and does not count. For example, with rows A and B and
                // row B selected, "B" gives false and "A" gives true. With an empty selected code,
                // "B" gives true.
                if (!string.IsNullOrEmpty(_selectedAlternativeProduct.ComplementKeyId))
                {
                    if (!string.IsNullOrEmpty(item.ComplementKeyId) &&
                        item.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase) &&
                        !_selectedAlternativeProduct.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.ComplementKeyId) &&
                        item.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region AssociatedProducts

        public bool ValidationSetAssociatedProducts { get; set; }

        public ObservableCollection<Column> AssociatedProductsColumns
        {
            get { return _associatedProductsColumns; }
        }

        /// <summary>
        /// Defines the associated-products grid as code, description (width 100) and a quantity
        /// column with a quantity cell template.
        /// </summary>
        private ObservableCollection<Column> FillAssociatedProductsColumns()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {
                new Column("ComplementKeyId", Language.Translate(32360)/*TRAN:Associated Code*/, true),
                new Column("DescriptionHolder", Language.Translate(32361)/*TRAN:Associated Description*/, false, width: 100),
                new Column("Quantity", Language.Translate(32362)/*TRAN:Quantity*/, true, new QuantityCellTemplateAttribute()),
            };

            return columns;
        }

        /// <summary>
        /// Loaded once from the presenter and cached, like AlternativeProducts.
        /// </summary>
        public ObservableCollection<ItemComplementBE> AssociatedProducts
        {
            get
            {
                if (_associatedProducts == null)
                {
                    _associatedProducts = _presenter.GetAllAssociatedProducts(_item.KeyId);
                }
                return _associatedProducts;
            }
            set
            {
                _associatedProducts = value;
            }
        }

        public ItemComplementBE SelectedAssociatedProducts
        {
            get { return _selectedAssociatedProducts; }
            set { _selectedAssociatedProducts = value; }
        }

        /// <summary>
        /// Applies the same duplicate rule as AlreadyExistItem to the associated products and their
        /// selected row.
        /// </summary>
        public bool AlreadyExistItemAssociate(string idItem)
        {
            foreach (ItemComplementBE item in AssociatedProducts)
            {
                if (!string.IsNullOrEmpty(_selectedAssociatedProducts.ComplementKeyId))
                {
                    if (!string.IsNullOrEmpty(item.ComplementKeyId) &&
                        item.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase) &&
                        !_selectedAssociatedProducts.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.ComplementKeyId) &&
                        item.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Like SetSelectedAlternativeProduct, but marks the row as an associate and resets its
        /// quantity to 1.
        /// </summary>
        public bool SetSelectedAssociatedProduct(string associatedKeyId)
        {
            if (_selectedAssociatedProducts != null)
            {
                _selectedAssociatedProducts.ItemKeyId = Item.KeyId;
                _selectedAssociatedProducts.ComplementKeyId = associatedKeyId;
                _selectedAssociatedProducts.ComplementType = ComplementType.Associates;
                _selectedAssociatedProducts.Quantity = 1;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same column search as GetNextEditableColumn to the associated-products
        /// columns.
        /// </summary>
        public Column GetNextEditableColumnAssociatedProducts(string FieldName)
        {
            if (FieldName == "")
            {
                foreach (Column col in _associatedProductsColumns)
                {
                    if (col.ReadOnly)
                    {
                        return col;
                    }
                }
                return null;
            }

            bool previous = false;
            foreach (Column col in _associatedProductsColumns)
            {
                if (col.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    previous = true;
                    continue;
                }
                else if (previous && col.ReadOnly)
                {
                    return col;
                }
            }
            return null;
        }

        #endregion

        #region Factsheet

        public bool ValidationSetFactsheet { get; set; }

        public ObservableCollection<Column> FactsheetColumns
        {
            get { return _factsheetColumns; }
        }

        /// <summary>
        /// Defines the factsheet grid as code, description, quantity and cost price. It matches on
        /// CompositionKeyId rather than ComplementKeyId.
        /// </summary>
        private ObservableCollection<Column> FillFactsheetColumns()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {
                new Column("CompositionKeyId", Language.Translate(32360)/*TRAN:Associated Code*/, true),
                new Column("DescriptionHolder", Language.Translate(32361)/*TRAN:Associated Description*/, false, width: 100),
                new Column("Quantity", Language.Translate(32362)/*TRAN:Quantity*/, true, new QuantityCellTemplateAttribute()),
                new Column("CostPrice", Language.Translate(39732)/*TRAN:Cost Price*/, false, new AmountCellTemplateAttribute(), width: 100),
            };

            return columns;
        }

        /// <summary>
        /// On first read, fills the cache with clones of the presenter's factsheet elements rather
        /// than the returned objects. Cost prices are filled only when there is at least one
        /// element.
        /// </summary>
        public ObservableCollection<ItemCompositionBE> Factsheet
        {
            get
            {
                if (_factsheet == null)
                {
                    _factsheet = new ObservableCollection<ItemCompositionBE>(_presenter.GetFactsheet(_item.KeyId).Select(x => x.Clone()));

                    if (_factsheet.Count > 0)
                    {
                        _presenter.FillCostPrice(_factsheet, 0M, null);
                    }
                }
                    
                return _factsheet;
            }
            set
            {
                _factsheet = value;
            }
        }

        public ItemCompositionBE SelectedFactsheetElement
        {
            get { return _selectedFactsheetElement; }
            set { _selectedFactsheetElement = value; }
        }

        /// <summary>
        /// Applies the same duplicate rule as AlreadyExistItem, matching on CompositionKeyId
        /// against the selected factsheet element.
        /// </summary>
        public bool AlreadyExistFactsheetElement(string idItem)
        {
            foreach (ItemCompositionBE item in Factsheet)
            {
                if (!string.IsNullOrEmpty(_selectedFactsheetElement.CompositionKeyId))
                {
                    if (!string.IsNullOrEmpty(item.CompositionKeyId) &&
                        item.CompositionKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase) &&
                        !_selectedFactsheetElement.CompositionKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(item.CompositionKeyId) &&
                        item.CompositionKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the selected element for the current item with the given component, quantity 1,
        /// and that item's purchase price as cost. It returns false when no element is selected.
        /// </summary>
        public bool SetSelectedFactsheetElement(string compositionKeyId)
        {
            if (_selectedFactsheetElement != null)
            {
                _selectedFactsheetElement.ItemKeyId = Item.KeyId;
                _selectedFactsheetElement.CompositionKeyId = compositionKeyId;
                _selectedFactsheetElement.Quantity = 1;

                // The cost falls back to 0 when the code is not in the global item list.
                _selectedFactsheetElement.CostPrice = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == compositionKeyId)?.PurchasePrice ?? 0M;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same column search as GetNextEditableColumn to the factsheet columns.
        /// </summary>
        public Column GetNextEditableColumnFactsheet(string FieldName)
        {
            if (FieldName == "")
            {
                foreach (Column col in _factsheetColumns)
                {
                    if (col.ReadOnly)
                    {
                        return col;
                    }
                }
                return null;
            }

            bool previous = false;
            foreach (Column col in _factsheetColumns)
            {
                if (col.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    previous = true;
                    continue;
                }
                else if (previous && col.ReadOnly)
                {
                    return col;
                }
            }
            return null;
        }

        /// <summary>
        /// Delegates the check to the presenter for the given key.
        /// </summary>
        public bool HaveFactsheet(string KeyId)
        {
            return _presenter.HaveFactsheet(KeyId);
        }

        /// <summary>
        /// Returns true when the item with this key has either a batch type or a serial number type
        /// set. It returns false for an empty key, a missing dictionary or an unknown item.
        /// </summary>
        public bool FactsheetHaveBatchAndSerialNumber(string KeyId)
        {
            if (!string.IsNullOrEmpty(KeyId) && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(KeyId))
            {
                ItemBE itemBE = GlobalVars.GlobalDictionaryItems[KeyId];
                if (itemBE.BatchType != null || itemBE.SerialNumberType != null)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion
    }
}
#endregion
