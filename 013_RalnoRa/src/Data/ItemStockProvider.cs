/*
 * Reads item stock from the database held in _currentDb, either as the stored rows of the
 * ItemStock table (per item, warehouse and attribute code) or as totals summed from the
 * itemstockorders movements, where a StockFlow of 1 adds the quantity, 2 subtracts it and any
 * other value counts zero. The date-bound overloads pair those sums with the average and last cost
 * prices of the latest stock-moving line in documentsBodys. CalculatePCMToDocument uses those
 * overloads to stamp costs on a document's lines. Stored rows are mapped through GetFromDataRow,
 * and keyed results use GetUniqueKey(false) with case-insensitive string keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {

        /// <summary>
        /// The database every query of this provider runs against; a constructor sets it once and
        /// nothing in this class changes it afterwards.
        /// </summary>
        DbUniversal _currentDb;
        
        /// <summary>
        /// Cost Provider con Base de Datos del Registro Actual
        /// </summary>
        public ItemStockProvider()
        {
            // Takes whatever Db.CurrentDatabase holds at construction; later changes to
            // Db.CurrentDatabase do not reach this instance.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Cost Provider con Base de Datos del Contexto
        /// </summary>
        public ItemStockProvider(DbUniversal context)
        {
            // The context is stored as given; a null context only fails when the first query calls
            // into it.
            _currentDb = context;
        }

        /// <summary>
        /// Reads the stored row with no attribute variant.
        /// </summary>
        public ItemStock Get(string keyId, int warehouseId)
        {
            // string.Empty binds to the string overload and matches only rows whose AttributeCode
            // is empty.
            return Get(keyId, warehouseId, string.Empty);
        }

        /// <summary>
        /// Obtiene una query para el documento actual consultando cada una de sus líneas de detalle y posteriormente siguiendo,
        /// si ya tuviera parcialmente procesadas.
        /// Recomendable usar el documento no guardado
        /// </summary>
        private string GetAttributesStockQuery(string keyId, int warehouseId, DateTime taxPointDate, List<ItemAttributeElement> attributes, Guid documentGuid, out List<DbParameter> param)
        {
            // param is built fresh on each call and belongs to the returned SQL; the caller must
            // pass both together to the same database.
            param = new List<DbParameter>();

            param.Add(_currentDb.CreateParameter("@p_itemKeyId", keyId));
            param.Add(_currentDb.CreateParameter("@p_warehouseId", warehouseId));
            // The query excludes movements of this document guid, so the result is the stock as it
            // stands without that document, which is the base a document being stored needs.
            param.Add(_currentDb.CreateParameter("@p_docguid", documentGuid));
            // Only movements whose detail carries exactly this StockAttributeCode are summed, so
            // each attribute variant is counted apart.
            param.Add(_currentDb.CreateParameter("@p_attributeCode", ItemAttributeElement.GetKey(attributes)));

            // A date equal to DateTime.MinValue (the default DateTime) means no date bound:
            // neither this parameter nor the TaxPointDate filter is added, and movements of any
            // date count. The comparison uses .Date, so the time part is ignored.
            if(taxPointDate.Date != DateTime.MinValue.Date)
            {
                param.Add(_currentDb.CreateParameter("@p_taxPointDate", taxPointDate));
            }

            // Each of the five columns sums with sign by flow; for example, an entry of 10 (flow
            // 1), an exit of 3 (flow 2) and a line of 4 with flow 0 give 7. The inner join drops
            // movements without a row in itemattributedetails. With no matching movements, GROUP
            // BY yields no row at all rather than a row of zeros.
            var query = $@"
                    SELECT 
                        SUM(CASE
                            WHEN iso.stockflow = 1 THEN iso.quantity
                            WHEN iso.stockflow = 2 THEN - iso.quantity
                            ELSE 0
                        END) AS quantity,
                        SUM(CASE
                            WHEN iso.stockflow = 1 THEN iso.customerorderquantity
                            WHEN iso.stockflow = 2 THEN - iso.customerorderquantity
                            ELSE 0
                        END) AS customerorderquantity,
                        SUM(CASE
                            WHEN iso.stockflow = 1 THEN iso.customerconsignmentquantity
                            WHEN iso.stockflow = 2 THEN - iso.customerconsignmentquantity
                            ELSE 0
                        END) AS customerconsignmentquantity,
                        SUM(CASE
                            WHEN iso.stockflow = 1 THEN iso.supplierorderquantity
                            WHEN iso.stockflow = 2 THEN - iso.supplierorderquantity
                            ELSE 0
                        END) AS supplierorderquantity,
                        SUM(CASE
                            WHEN iso.stockflow = 1 THEN iso.supplierconsignmentquantity
                            WHEN iso.stockflow = 2 THEN - iso.supplierconsignmentquantity
                            ELSE 0
                        END) AS supplierconsignmentquantity
                    FROM
                        itemstockorders AS iso 
                            INNER JOIN 
                        itemattributedetails as iad on iso.documentGuid = iad.DocumentGuid and iso.detailGuid = iad.detailguid
                    WHERE
                        iso.itemkeyid = @p_itemKeyId AND
                        iso.warehouseid = @p_warehouseId AND
                        iad.StockAttributeCode = @p_attributeCode AND
                        iso.documentGuid != @p_docguid
                        {string.Format("{0}", taxPointDate.Date != DateTime.MinValue.Date ? " AND iso.TaxPointDate <= @p_taxPointDate" : string.Empty)}
                    GROUP BY iso.Itemkeyid;";

            return query;
        }

        /// <summary>
        /// Stored stock row for one attribute variant, keyed by the code GetKey builds from the
        /// list.
        /// </summary>
        public ItemStock Get(string keyId, int warehouseId, List<ItemAttributeElement> attributes)
        {
            return Get(keyId, warehouseId, ItemAttributeElement.GetKey(attributes));
        }

        internal ItemStock Get(string keyId, int warehouseId, string attributeCode)
        {
            // Reads the stored row as it is, with no date and no movement sums.
            DbParameter[] param = new DbParameter[3];
            // IsNew stays true only when no row is found, so a caller can tell an absent row from
            // a stored one.
            ItemStock itemStock = new ItemStock { IsNew = true };
            DataRow row;

            param[0] = _currentDb.CreateParameter("@p_itemKeyId", keyId);
            param[1] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
            // A null code is sent as empty text, because an equality test against SQL NULL never
            // matches and the row without variant would be missed.
            param[2] = _currentDb.CreateParameter("@p_attributeCode", attributeCode ?? string.Empty);

            // SELECT * lets GetFromDataRow map the columns by name, so column order does not
            // matter here.
            var query = "SELECT * FROM ItemStock WHERE ItemKeyId=@p_itemKeyId AND WarehouseId=@p_warehouseId AND AttributeCode=@p_attributeCode;";

            // When no row matches, a new, empty ItemStock marked IsNew is returned rather than
            // null.
            row = _currentDb.GetDataRow(query, param);
            // When no row matches, a new (IsNew) empty ItemStock is returned rather than null.
            if (row != null)
            {
                // readWarehouse false leaves WarehouseDescription and WarehouseLocation null.
                itemStock = GetFromDataRow(row, false);
            }
            return itemStock;
        }

        /// <summary>
        /// Stock of one attribute variant up to a date, leaving out the movements of the given
        /// document, together with its average and last cost.
        /// </summary>
        public ItemStock Get(string keyId, int warehouseId, DateTime taxPointDate, List<ItemAttributeElement> attributes, Guid documentGuid)
        {
            // Without attributes the date-only overload is used instead: it reads movements
            // strictly before the date and does not filter by documentGuid.
            if (attributes == null || attributes.Count == 0)
            {
                return Get(keyId, warehouseId, taxPointDate);
            }

            var query = GetAttributesStockQuery(keyId, warehouseId, taxPointDate, attributes, documentGuid, out var param);

            DataRow row = _currentDb.GetDataRow(query, param.ToArray());
            // Item, warehouse and attributes are set even when no row comes back, so the caller
            // gets zero quantities and costs rather than null.
            ItemStock itemStock = new ItemStock();

            itemStock.ItemKeyId = keyId;
            itemStock.WarehouseId = warehouseId;
            itemStock.Attributes = attributes;
            if (row != null)
            {
                // Columns are read by position in the order of the SELECT (quantity, customer
                // order, customer consignment, supplier order, supplier consignment); reordering
                // the query changes which field gets which sum. A null sum becomes 0.
                itemStock.AvailableQuantity = row.IsNull(0) ? default(decimal) : StringUtils.StringToDecimal(row[0].ToString());
                itemStock.CustomerOrderQuantity = row.IsNull(1) ? default(decimal) : StringUtils.StringToDecimal(row[1].ToString());
                itemStock.CustomerConsignmentQuantity = row.IsNull(2) ? default(decimal) : StringUtils.StringToDecimal(row[2].ToString());
                itemStock.SupplierOrderQuantity = row.IsNull(3) ? default(decimal) : StringUtils.StringToDecimal(row[3].ToString());
                itemStock.SupplierConsignmentQuantity = row.IsNull(4) ? default(decimal) : StringUtils.StringToDecimal(row[4].ToString());
                
                // Costs are looked up only when the movement query returned a row; with no
                // movements both costs keep their default values.
                var avgLastCost = GetAverageLastCostPrice(keyId, warehouseId, taxPointDate, attributes, documentGuid);

                itemStock.AverageCostPrice = avgLastCost.Item1;
                itemStock.LastCostPrice = avgLastCost.Item2;
            }
            return itemStock;

        }

        /// <summary>
        /// Item1 is the average cost and Item2 the last cost of the latest stock-moving document
        /// line of the item touching the warehouse as origin or destination, up to the date and
        /// with the given attribute code.
        /// </summary>
        private Tuple<decimal, decimal> GetAverageLastCostPrice(string keyId, int warehouseId, DateTime taxPointDate, List<ItemAttributeElement> attributes, Guid documentGuid)
        {

            // Both stay 0 when no line matches or the column is null.
            decimal averageCost = 0;
            decimal lastCost = 0;

            // DATE() and LIMIT are MySQL syntax. The full-value TaxPointDate test bounds the time
            // within the day, so a line later on the same day is left out. Ties on date go to the
            // highest Id.
            var query = @"SELECT 
                            db.AverageCostPrice,
                            db.LastCostPrice
                        FROM 
                            documentsBodys AS db
                                INNER JOIN
                            itemattributedetails as iad on db.documentGuid = iad.DocumentGuid and db.Guid = iad.detailguid
                        WHERE
                            db.ItemKeyId = @p_itemKeyId AND 
                            DATE(db.TaxPointDate) <= DATE(@p_taxPointDate) AND
                            (db.OriginWarehouse = @p_warehouseId OR db.DestinationWarehouse = @p_warehouseId) AND
                            db.StockFlow <> 0 AND
                            db.TaxPointDate <= @p_taxPointDate AND
                            iad.AttributeCode = @p_attributeCode
                        ORDER BY db.TaxPointDate DESC, db.Id DESC LIMIT 1;";

            var costParams = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_itemKeyId", keyId),
                _currentDb.CreateParameter("@p_warehouseId", warehouseId),
                _currentDb.CreateParameter("@_docguid", documentGuid),
                _currentDb.CreateParameter("@p_taxPointDate", taxPointDate),
                _currentDb.CreateParameter("@p_attributeCode", ItemAttributeElement.GetKey(attributes))
            };

            // At most one row comes back because of LIMIT 1.
            var row = _currentDb.GetDataRow(query, costParams);

            if (row != null)
            {
                if (!row.IsNull(0))
                    averageCost = StringUtils.StringToDecimal(row[0].ToString());

                if (!row.IsNull(1))
                    lastCost = StringUtils.StringToDecimal(row[1].ToString());
            }


            return new Tuple<decimal, decimal>(averageCost, lastCost);
        }

        /// <summary>
        /// Stock of all attribute variants together, from movements strictly before the date, with
        /// costs, in a single query.
        /// </summary>
        public ItemStock Get(string ItemKeyId, int WarehouseId, DateTime TaxPointDate)
        {
           // Se usa una solo transaccion para el precio y el stock porque los 2 hacian falta y esto reduce la necesidad de conxiones asi como el numero de querys.
            ItemStock itemStock = new ItemStock();
            var param = new DbParameter[3];
            // On MySQL the query names the idx_ItemKeyId and idx_TaxPointDate indexes right after
            // the iso alias; for other database types the text is empty and the optimizer chooses.
            var noThread = _currentDb.DbType == DbTypes.MYSQL ? " USE INDEX(idx_ItemKeyId, idx_TaxPointDate) " : string.Empty;
            param[0] = _currentDb.CreateParameter("@p_itemKeyId", ItemKeyId);
            param[1] = _currentDb.CreateParameter("@p_warehouseId", WarehouseId);
            param[2] = _currentDb.CreateParameter("@p_taxPointDate", TaxPointDate);

            // The derived table db holds at most one line, the latest stock-moving line before the
            // date. The left join gives every movement row that same line or none, so the sums are
            // not multiplied and the unaggregated cost columns carry that line's values. With no
            // movements before the date the aggregate still returns one row, but all its columns
            // are NULL and the costs read as 0.
            var query = @"SELECT 
                               SUM(CASE
                                   WHEN iso.StockFlow = 1 THEN iso.Quantity
                                   WHEN iso.stockFlow = 2 THEN - iso.Quantity
                                   ELSE 0.00
                               END),
                               db.AverageCostPrice,
                               db.LastCostPrice,
                               SUM(CASE
                                   WHEN iso.StockFlow = 1 THEN iso.customerorderquantity
                                   WHEN iso.StockFlow = 2 THEN - iso.customerorderquantity
                                   ELSE 0
                               END) AS customerorderquantity,
                               SUM(CASE
                                   WHEN iso.StockFlow = 1 THEN iso.customerconsignmentquantity
                                   WHEN iso.StockFlow = 2 THEN - iso.customerconsignmentquantity
                                   ELSE 0
                               END) AS customerconsignmentquantity,
                               SUM(CASE
                                   WHEN iso.StockFlow = 1 THEN iso.supplierorderquantity
                                   WHEN iso.StockFlow = 2 THEN - iso.supplierorderquantity
                                   ELSE 0
                               END) AS supplierorderquantity,
                               SUM(CASE
                                   WHEN iso.StockFlow = 1 THEN iso.supplierconsignmentquantity
                                   WHEN iso.StockFlow = 2 THEN - iso.supplierconsignmentquantity
                                   ELSE 0
                               END) AS supplierconsignmentquantity
                           FROM
                               itemstockorders as iso " + noThread + @"
                               Left join
                               (SELECT 
                                       AverageCostPrice, LastCostPrice, ItemKeyId, OriginWarehouse, DestinationWarehouse
                                   FROM
                                       documentsBodys
                                   WHERE
                                       ItemKeyId = @p_itemKeyId AND 
                                       TaxPointDate < @p_taxPointDate AND
                                       (OriginWarehouse = @p_warehouseId OR DestinationWarehouse = @p_warehouseId) AND
                                       StockFlow <> 0
                                   ORDER BY TaxPointDate DESC , Id DESC
                                   LIMIT 1) as db on iso.ItemKeyId = db.ItemKeyId AND (db.OriginWarehouse = iso.WarehouseId
                                           OR db.DestinationWarehouse = iso.WarehouseId)
                           WHERE
                               iso.ItemKeyId = @p_itemKeyId AND
                               iso.WarehouseId = @p_warehouseId AND
                               iso.TaxPointDate < @p_taxPointDate;";

            DataRow row = _currentDb.GetDataRow(query, param);
            // Every value starts at zero, so a null column or a missing row leaves zero in the
            // result.
            decimal quantity = 0, avgCost = 0, lastcost = 0, customerOrder = 0, customerConsignment = 0, supplierOrder = 0, supplierConsignment = 0;

            // Positions follow the SELECT: 0 quantity, 1 average cost, 2 last cost, 3 to 6 the
            // customer and supplier order and consignment sums.
            if (row != null)
            {
                if (!row.IsNull(0))
                    quantity = StringUtils.StringToDecimal(row[0].ToString());
                if (!row.IsNull(1))
                    avgCost = StringUtils.StringToDecimal(row[1].ToString());
                if (!row.IsNull(2))
                    lastcost = StringUtils.StringToDecimal(row[2].ToString());
                if (!row.IsNull(3))
                    customerOrder = StringUtils.StringToDecimal(row[3].ToString());
                if (!row.IsNull(4))
                    customerConsignment = StringUtils.StringToDecimal(row[4].ToString());
                if (!row.IsNull(5))
                    supplierOrder = StringUtils.StringToDecimal(row[5].ToString());
                if (!row.IsNull(6))
                    supplierConsignment = StringUtils.StringToDecimal(row[6].ToString());
            }

            // The identity fields are filled even when nothing was read, so the result is never
            // null.
            itemStock.ItemKeyId = ItemKeyId;
            itemStock.WarehouseId = WarehouseId;
            itemStock.AvailableQuantity = quantity;
            itemStock.AverageCostPrice = avgCost;
            itemStock.LastCostPrice = lastcost;
            itemStock.CustomerOrderQuantity = customerOrder;
            itemStock.CustomerConsignmentQuantity = customerConsignment;
            itemStock.SupplierOrderQuantity = supplierOrder;
            itemStock.SupplierConsignmentQuantity = supplierConsignment;


            return itemStock;
        }

        /// <summary>
        /// Devuelve el stock de la tabla ItemStockOrders en el rango de fechas pasadas por parámetros. Se utiliza en el cierre de stock.
        /// </summary>
        public ItemStock Get(string ItemKeyId, int WarehouseId, DateTime InitialTaxPointDate, DateTime FinalTaxPointDate)
        {
            // Only AvailableQuantity is computed; costs and the order and consignment quantities
            // stay at their defaults.
            ItemStock itemStock = new ItemStock();
            DbParameter[] param = new DbParameter[4];


            param[0] = _currentDb.CreateParameter("@p_itemKeyId", ItemKeyId);
            param[1] = _currentDb.CreateParameter("@p_warehouseId", WarehouseId);
            param[2] = _currentDb.CreateParameter("@p_initialtaxPointDate", InitialTaxPointDate);
            param[3] = _currentDb.CreateParameter("@p_finaltaxPointDate", FinalTaxPointDate);

            // Both date bounds are exclusive: a movement stamped exactly at the initial or the
            // final date does not count.
            var query = @"Select 
                            sum(case
                                when StockFlow = 1 then Quantity
                                when stockFlow = 2 then - Quantity
                                else 0.00
                            end)
                        from
                            itemstockorders
                        where
                            ItemKeyId = @p_itemKeyId
                            and WarehouseId = @p_warehouseId
                            and TaxPointDate > @p_initialtaxPointDate
                            and TaxPointDate < @p_finaltaxPointDate";

            // The scalar is the single SUM; with no matching movements SUM is NULL, which arrives
            // as DBNull.
            var resultado = _currentDb.ExecuteScalarCommand(query, param);
            // DBNull and null both map to 0; anything else goes through StringToDecimal.
            var quantity = resultado is System.DBNull ? 0 : resultado == null ? 0 : StringUtils.StringToDecimal(resultado);

            itemStock.ItemKeyId = ItemKeyId;
            itemStock.WarehouseId = WarehouseId;
            itemStock.AvailableQuantity = quantity;


            return itemStock;
        }
        /// <summary>
        /// Devuelve el stock de la tabla ItemStockOrders en el rango de fechas pasadas por parámetros. Se utiliza en el cierre de stock.
        /// </summary>
        public ItemStock Get(string ItemKeyId, int WarehouseId, DateTime InitialTaxPointDate, DateTime FinalTaxPointDate, List<ItemAttributeElement> attributes)
        {
            // Without attributes the range sum covers every variant of the item in the warehouse.
            if (attributes == null || attributes.Count == 0)
            {
                return Get(ItemKeyId, WarehouseId, InitialTaxPointDate, FinalTaxPointDate);
            }

            var attributesKey = ItemAttributeElement.GetKey(attributes);
            ItemStock itemStock = new ItemStock();
            DbParameter[] param = new DbParameter[] {
                _currentDb.CreateParameter("@p_itemKeyId", ItemKeyId),
                _currentDb.CreateParameter("@p_warehouseId", WarehouseId),
                _currentDb.CreateParameter("@p_initialtaxPointDate", InitialTaxPointDate),
                _currentDb.CreateParameter("@p_finaltaxPointDate", FinalTaxPointDate),
                _currentDb.CreateParameter("@p_attributeCode", attributesKey)
            };

            // The inner join keeps only movements that have an attribute detail row with this
            // code; both date bounds stay exclusive, as in the overload without attributes.
            var query = @"Select 
                            sum(case
                                when StockFlow = 1 then iso.Quantity
                                when stockFlow = 2 then -iso.Quantity
                                else 0.00
                            end)
                        from
                            itemstockorders as iso
                                inner join
                            itemattributedetails as iad on iso.documentguid = iad.documentGuid and iso.detailguid = iad.detailguid
                        where
                            iso.ItemKeyId = @p_itemKeyId
                            and iad.StockAttributeCode = @p_attributeCode
                            and iso.WarehouseId = @p_warehouseId
                            and iso.TaxPointDate > @p_initialtaxPointDate
                            and iso.TaxPointDate < @p_finaltaxPointDate";

            var resultado = _currentDb.ExecuteScalarCommand(query, param);
            var quantity = resultado is System.DBNull ? 0 : resultado == null ? 0 : StringUtils.StringToDecimal(resultado);

            itemStock.ItemKeyId = ItemKeyId;
            itemStock.WarehouseId = WarehouseId;
            itemStock.AvailableQuantity = quantity;


            return itemStock;
        }

        public decimal GetManualCostPrice(string itemKeyId, string attributeCode, DateTime initialDate, DateTime finalDate)
        {
            decimal avgCost = 0;
            var query = @"SELECT 
                               PurchaseNetPrice
                           FROM
                               ManualItemPriceChanges
                           WHERE
                               ItemKeyid = @p_itemKeyId AND
                               PriceLine = 0 AND
                               AttributeCode = @p_attributeCode AND
                               ChangeDate > @p_initialDate AND ChangeDate < @p_finalDate
                               ORDER BY ChangeDate DESC LIMIT 1;";

            var param = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId),
                _currentDb.CreateParameter("@p_attributeCode", string.IsNullOrEmpty(attributeCode) ? "" : attributeCode),
                _currentDb.CreateParameter("@p_initialDate", initialDate),
                _currentDb.CreateParameter("@p_finalDate", finalDate)
            };

            var row = _currentDb.GetDataRow(query, param);
            // A missing row and a null price both leave the result at 0.
            if (row != null && !row.IsNull(0))
                avgCost = StringUtils.StringToDecimal(row[0].ToString());

            return avgCost;
        }

        /// <summary>
        /// Devuelve todos los Items del Módulo Actual
        /// </summary>
        public List<ItemStock> GetAll()
        {
            // On any exception only the message is logged and the empty list is returned, so an
            // error looks the same to the caller as an empty table.
            List<ItemStock> list = new List<ItemStock>();
            try
            {
                string query = "SELECT * FROM " + _tableName;
                // Warehouse description and location are not kept for these rows.
                list = GetFromDataTable(query, false);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);

            }

            return list;
        }
        /// <summary>
        /// Reverses (revert) or applies again the stock movements stored for a document.
        /// </summary>
        public void UpdateItemStockFromDocument(Guid documentGuid, bool revert)
        {
            ApplyStockOrders(GetStockOperations(documentGuid, revert), false, false);
        }

        /// <summary>
        /// Gives each line that moves available stock the item's costs when the document is
        /// stored, from the stock before the document: outgoing and transfer lines take the average
        /// cost; ingoing lines the weighted average of the stock on hand and the units they bring,
        /// valued at their net amount (at their last cost on sales). Example: 10 units at 5 and a
        /// purchase of 5 units for 40 give (50 + 40) / 15 = 6. No stock left gives 0.
        /// </summary>
        public void CalculatePCMToDocument(ItemTransactionDocument transaction)
        {
            // A document with no TypeEntity is treated as not a sale and takes the purchase path
            // below.
            bool isSale = transaction.TypeEntity != null && transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales;
            // The foreach casts each detail to SalesDocumentDetail; a detail of another type
            // throws InvalidCastException.
            foreach (SalesDocumentDetail detail in transaction.Details)
            {
                // Lines with no item, no stock flow, or a stock behaviour other than Available are
                // left untouched.
                if (string.IsNullOrEmpty(detail.ItemKeyId) || detail.StockFlow == StockFlow.none || detail.StockBehavior != StockBehaviour.Available)
                    continue;

                // Stock is read in the origin warehouse as of the line's tax point date, excluding
                // this document, so the document does not count its own movements when costs are
                // recalculated.
                ItemStock stock = Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate, detail.ItemAttributes, transaction.Guid);
                if (detail.StockFlow == StockFlow.outgoing || detail.StockFlow == StockFlow.transfer)
                {
                    // Exits and transfers carry the current average cost as it stands; they do not
                    // change it.
                    detail.AverageCostPrice = stock.AverageCostPrice;
                }
                else if (detail.StockFlow == StockFlow.ingoing && detail.Quantity != 0)
                {
                    // Lines with zero quantity are skipped, which keeps the division below from
                    // dividing by zero.
                    decimal quantity = stock.AvailableQuantity + detail.Quantity;
                    // For a purchase the last cost is the unit net price, e.g. a net amount of 40
                    // for 5 units gives 8.
                    if (!isSale)
                        detail.LastCostPrice = detail.TotalNetAmount / detail.Quantity;

                    // On a sale an ingoing line (such as a return) is valued at the LastCostPrice
                    // the line already holds; otherwise at its total net amount.
                    decimal entering = isSale ? detail.LastCostPrice * detail.Quantity : detail.TotalNetAmount;
                    // When stock on hand plus the entry is zero or less, the average becomes 0;
                    // e.g. -8 units in stock plus 5 entering gives -3, so 0.
                    detail.AverageCostPrice = quantity > 0 ? (stock.AverageCostPrice * stock.AvailableQuantity + entering) / quantity : 0;
                }
            }
        }

        /// <summary>
        /// The stock of an item variant in each warehouse that holds a row of it, with the
        /// warehouse description.
        /// </summary>
        public List<ItemStock> GetAll(string itemKeyId, List<ItemAttributeElement> attributes)
        {
            // The LEFT JOIN keeps stock rows whose warehouse has no entry in XConfigWarehouses;
            // their description comes back null.
            string query = "SELECT s.*, w.Description AS WarehouseDescription FROM " + _tableName + " AS s" +
                " LEFT JOIN XConfigWarehouses AS w ON w.id = s." + c_WarehouseId +
                " WHERE s." + c_ItemKeyId + "=@p_itemKeyId AND s.AttributeCode=@p_attributeCode ORDER BY s." + c_WarehouseId + ";";
            DbParameter[] param = new DbParameter[2];
            param[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
            // A null key is sent as empty text, which selects the rows without attribute variant.
            param[1] = _currentDb.CreateParameter("@p_attributeCode", ItemAttributeElement.GetKey(attributes) ?? string.Empty);

            // readWarehouse true keeps the joined WarehouseDescription column on each result.
            return GetFromDataTable(query, true, param);
        }

        /// <summary>
        /// Every stock row of an item: each warehouse and each attribute variant (AttributeCode),
        /// with the warehouse description, by warehouse.
        /// </summary>
        public List<ItemStock> GetAllForWareHouseAndAttributes(string itemKeyId)
        {
            // Rows come ordered by warehouse and, within a warehouse, by attribute code.
            string query = "SELECT s.*, w.Description AS WarehouseDescription FROM " + _tableName + " AS s" +
                " LEFT JOIN XConfigWarehouses AS w ON w.id = s." + c_WarehouseId +
                " WHERE s." + c_ItemKeyId + "=@p_itemKeyId ORDER BY s." + c_WarehouseId + ", s.AttributeCode;";
            DbParameter[] param = new DbParameter[1];
            param[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);

            return GetFromDataTable(query, true, param);
        }

        /// <summary>
        /// Maps every row of the query result with GetFromDataRow; a null table gives an empty
        /// list.
        /// </summary>
        private List<ItemStock> GetFromDataTable(string query, bool readWarehouse, params DbParameter[] param)
        {
            List<ItemStock> list = new List<ItemStock>();
            DataTable dt = _currentDb.GetDataTable(query, param);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(GetFromDataRow(row, readWarehouse));
                }
            }
            return list;
        }

        /// <summary>
        /// Stored stock rows of one warehouse, keyed by GetUniqueKey(false) without regard to case.
        /// </summary>
        public Dictionary<string, ItemStock> GetAllForWarehouse(int WarehouseId)
        {
            Dictionary<string, ItemStock> resultado = new Dictionary<string, ItemStock>(StringComparer.InvariantCultureIgnoreCase);
            string query = "SELECT * FROM " + _tableName + " WHERE " + c_WarehouseId + "=@p_warehouseId;";
            DbParameter[] param = new DbParameter[1];
            ItemStock objeto = null;

            param[0] = _currentDb.CreateParameter("@p_warehouseId", WarehouseId);

            DataTable dt = _currentDb.GetDataTable(query, param);

            if (dt != null)
            {

                foreach (DataRow row in dt.Rows)
                {
                    objeto = GetFromDataRow(row, false);
                    // Dictionary.Add throws ArgumentException if two rows produce the same key.
                    resultado.Add(objeto.GetUniqueKey(false), objeto);

                }
            }

            return resultado;
        }

        /// <summary>
        /// Obtiene el Stock para un Almacén a Través de Fecha
        /// </summary>
        public Dictionary<string, ItemStock> GetAllForWarehouse(int WarehouseId, DateTime TaxPointDate)
        {
            // Unlike the overload above, quantities are summed from movements strictly before the
            // date, not read from ItemStock.
            Dictionary<string, ItemStock> resultado = new Dictionary<string, ItemStock>(StringComparer.InvariantCultureIgnoreCase);
            ItemStock objeto = null;
            DbParameter[] param = new DbParameter[2];

            param[0] = _currentDb.CreateParameter("@p_warehouseId", WarehouseId);
            param[1] = _currentDb.CreateParameter("@p_taxPointDate", TaxPointDate);

            string query;
            // With no item attributes defined, every item gets an empty attribute code and one
            // summed row.
            if (GlobalVars.GlobalDicItemAttribute.Count == 0)
            {
                query = @"Select
                            ItemKeyId,
                            '' as AttributeCode, 
                            sum(case
                                when StockFlow = 1 then Quantity
                                when StockFlow = 2 then - Quantity
                                else 0.00
                            end)
                        from
                            itemstockorders
                        where
                            WarehouseId = @p_warehouseId
                            and TaxPointDate < @p_taxPointDate
                        Group By ItemKeyId";
            }
            else
            {
                // group_concat (MySQL) builds a code such as
                // {attributeid,valueid};{attributeid,valueid} ordered by attribute id for each
                // document line, since rows are grouped per document and detail guid. Movements
                // with no mapping form a group with a NULL code, which ToString turns into empty
                // text.
                query = @"Select
	                    iso.ItemKeyId, 
                        group_concat('{', attribs.Attributeid, ',', attribs.attributevalueid,'}' order by attribs.Attributeid separator ';') as attributecode,
	                    sum(case
		                    when StockFlow = 1 then iso.Quantity
		                    when StockFlow = 2 then - iso.Quantity
		                    else 0.00
	                    end)
                    from
	                    itemstockorders as iso
                        left join detailitemattributesmapping as attribs on iso.documentguid=attribs.documentguid and iso.detailguid=attribs.detailguid
                    where
	                    iso.WarehouseId = @p_warehouseId
                        and iso.TaxPointDate < @p_taxPointDate
                    Group By iso.ItemKeyId, attribs.documentguid, attribs.detailguid";
            }

            DataTable dt = _currentDb.GetDataTable(query, param);
            string uniqueKey = null;
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    objeto = new ItemStock();
                    objeto.ItemKeyId = row[0].ToString();
                    objeto.WarehouseId = WarehouseId;
                    objeto.AttributeCode = row[1].ToString();
                    // Column 2 is the signed quantity sum of the row.
                    objeto.AvailableQuantity = StringUtils.StringToDecimal(row[2]);

                    uniqueKey = objeto.GetUniqueKey(false);
                    // Several document lines can produce the same item and attribute key. The
                    // quantities of later rows with that key are added to the first row.
                    if (!resultado.ContainsKey(uniqueKey))
                    {
                        resultado.Add(uniqueKey, objeto);
                    }
                    else
                    {
                        resultado[uniqueKey].AvailableQuantity += objeto.AvailableQuantity;
                    }

                }
            }
            return resultado;

        }

        /// <summary>
        /// Recupera el stock de aquellos artículos de un documento en sus almacenes correspondientes, rectificado o no a la fecha de valor
        /// </summary>
        public Dictionary<string, Dictionary<int, ItemStock>> GetAllForDocument(Guid documentGuid, bool OnTaxPointDate)
        {
            Dictionary<string, Dictionary<int, ItemStock>> resultado = new Dictionary<string, Dictionary<int, ItemStock>>(StringComparer.InvariantCultureIgnoreCase);
            
            // With OnTaxPointDate the quantity is recomputed from movements strictly before each
            // line's tax point date in its origin warehouse, and the other fields come from the
            // matching stored ItemStock row; only pairs with such a row are returned. Without it,
            // the stored rows of every item on the document are returned in all warehouses, once
            // per document line of the item.
            var query = OnTaxPointDate ?
                        @"SELECT 
                            ItemStock.*, iso.QuantityOnDate
                        FROM
                            (SELECT 
                                itemstockorders.ItemKeyId,
                                itemstockorders.WarehouseId,
                                attribs.Attributecode,
                                SUM(CASE
                                    WHEN itemstockorders.StockFlow = 1 THEN itemstockorders.Quantity
                                    WHEN itemstockorders.stockFlow = 2 THEN - itemstockorders.Quantity
                                    ELSE 0.00
                                END) AS QuantityOnDate
                            FROM
                                itemstockorders
                            LEFT JOIN itemattributedetails AS attribs ON itemstockorders.Documentguid = attribs.Documentguid
                                AND itemstockorders.Detailguid = attribs.Detailguid
                            INNER JOIN (SELECT DISTINCT
                                ItemKeyId, TaxPointDate, OriginWarehouse, DocumentGuid
                            FROM
                                DocumentsBodys
                            WHERE
                                DocumentGuid = @p_guid) AS DocumentsBodys ON itemstockorders.ItemKeyId = DocumentsBodys.ItemKeyId
                                AND itemstockorders.WarehouseId = DocumentsBodys.OriginWarehouse
                            WHERE
                                itemstockorders.TaxPointDate < documentsbodys.TaxPointdate AND DocumentsBodys.DocumentGuid = @p_guid
                            GROUP BY ItemKeyId, WarehouseId, Attributecode) AS iso
                                INNER JOIN
                            ItemStock ON iso.ItemKeyId = ItemStock.ItemKeyId
                                AND iso.WarehouseId = ItemStock.WarehouseId
                                AND IFNULL(iso.AttributeCode, '') = ItemStock.AttributeCode
                        GROUP BY iso.ItemKeyId, iso.WarehouseId, iso.AttributeCode;"
                        :
                        @"SELECT 
                            ItemStock.* 
                        FROM 
                            ItemStock 
                        INNER JOIN 
                            Items ON ItemStock.ItemKeyId=Items.KeyId
                        INNER JOIN 
                            DocumentsBodys ON ItemStock.ItemKeyId=DocumentsBodys.ItemKeyId
                        WHERE 
                            DocumentsBodys.DocumentGuid=@p_guid;";

            DbParameter[] param = new DbParameter[1];
            ItemStock objeto = null;

            param[0] = _currentDb.CreateParameter("@p_guid", documentGuid);

            DataTable dt = _currentDb.GetDataTable(query, param);

            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    objeto = GetFromDataRow(row, false);

                    if (OnTaxPointDate)
                    {
                        // Only the quantity is replaced by the sum up to the date; the other
                        // fields keep the stored values.
                        objeto.AvailableQuantity = StringUtils.StringToDecimal(row["QuantityOnDate"]);
                    }
                    // The outer key is built with GetUniqueKey(false) and the inner dictionary is
                    // keyed by warehouse id.
                    var stockKey = objeto.GetUniqueKey(false);

                    if (!resultado.ContainsKey(stockKey))
                    {
                        Dictionary<int, ItemStock> whStocks = new Dictionary<int, ItemStock>();
                        whStocks.Add(objeto.WarehouseId, objeto);
                        resultado.Add(stockKey, whStocks);
                    }
                    else
                    {
                        var whStocks = resultado[stockKey];
                        // The first row seen for a key and warehouse wins; later duplicates, such
                        // as the same stock row repeated for several document lines, are ignored.
                        if (!whStocks.ContainsKey(objeto.WarehouseId))
                        {
                            whStocks.Add(objeto.WarehouseId, objeto);
                        }
                        
                    }

                }
            }

            return resultado;
        }

        /// <summary>
        /// The stock held by a row of ItemStock (columns by name); the warehouse description and
        /// location are taken from the row only with readWarehouse.
        /// </summary>
        private static ItemStock GetFromDataRow(DataRow row, bool readWarehouse)
        {
            // DataRowMapper fills the ItemStock properties from the row's columns.
            ItemStock itemStock = DataRowMapper.Fill<ItemStock>(row);
            if (!readWarehouse)
            {
                // Rows read without readWarehouse have both warehouse fields cleared, even when
                // the query returned those columns.
                itemStock.WarehouseDescription = null;
                itemStock.WarehouseLocation = null;
            }
            return itemStock;
        }
    }
}
