using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads production orders (ProductionOrder).
    /// </summary>
    public class ProductionOrderProvider
    {
        /// <summary>
        /// The document type id under which production orders are referenced ("PO").
        /// </summary>
        public const int DocumentTypeId = -3;

        private readonly DbUniversal _currentDb;

        public ProductionOrderProvider() : this(Db.CurrentDatabase)
        {
        }

        public ProductionOrderProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The identifier (type "PO", series and number) of the production order, or null when
        /// there is none with this Guid.
        /// </summary>
        public DocumentIdentifier GetDocIdentifier(Guid productionOrderGuid)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT SerieId, Number, CreationDate FROM ProductionOrder WHERE Guid = @p_guid;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", productionOrderGuid.ToString()) });
            if (dr == null)
            {
                return null;
            }
            return new DocumentIdentifier
            {
                Type = DocumentTypeId,
                Series = dr.IsNull("SerieId") ? 0 : Convert.ToInt32(dr["SerieId"]),
                Number = dr.IsNull("Number") ? 0 : Convert.ToInt32(dr["Number"]),
                CreationDate = dr.IsNull("CreationDate") ? DateTime.MinValue : Convert.ToDateTime(dr["CreationDate"])
            };
        }

        /// <summary>
        /// The Guid of the production order with this series and number, or Guid.Empty when there is none.
        /// </summary>
        public Guid GetGuid(int series, int number)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT Guid FROM ProductionOrder WHERE SerieId = @p_serie AND Number = @p_number;",
                new DbParameter[] { _currentDb.CreateParameter("@p_serie", series), _currentDb.CreateParameter("@p_number", number) });
            return dr == null ? Guid.Empty : new Guid(dr["Guid"].ToString());
        }

        /// <summary>
        /// The production orders that are not deleted, by Guid (without their lines).
        /// </summary>
        public Dictionary<Guid, ProductionOrder> GetDictionary()
        {
            var result = new Dictionary<Guid, ProductionOrder>();
            DataTable dt = _currentDb.GetDataTable("SELECT * FROM ProductionOrder WHERE IFNULL(IsDeleted, 0) = 0;");
            foreach (DataRow dr in dt.Rows)
            {
                var order = Read(dr);
                result[order.Guid] = order;
            }
            return result;
        }

        /// <summary>
        /// The production order with this Guid and its lines, or null when there is none.
        /// </summary>
        public ProductionOrder Get(Guid guid)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT * FROM ProductionOrder WHERE Guid = @p_guid;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", guid.ToString()) });
            return dr == null ? null : ReadWithDetails(dr);
        }

        /// <summary>
        /// The production order with this series and number and its lines, or null when there is none.
        /// </summary>
        public ProductionOrder Get(int serieId, int number)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT * FROM ProductionOrder WHERE SerieId = @p_serie AND Number = @p_number;",
                new DbParameter[] { _currentDb.CreateParameter("@p_serie", serieId), _currentDb.CreateParameter("@p_number", number) });
            return dr == null ? null : ReadWithDetails(dr);
        }

        /// <summary>
        /// The production orders that are not deleted (without their lines), of one series or of
        /// all of them when serieId is 0, by series and number.
        /// </summary>
        public List<ProductionOrder> GetAllForQuickSearch(int serieId)
        {
            var result = new List<ProductionOrder>();
            DataTable dt = _currentDb.GetDataTable("SELECT * FROM ProductionOrder WHERE IFNULL(IsDeleted, 0) = 0 AND (@p_serie = 0 OR SerieId = @p_serie) ORDER BY SerieId, Number;",
                new DbParameter[] { _currentDb.CreateParameter("@p_serie", serieId) });
            foreach (DataRow dr in dt.Rows)
            {
                result.Add(Read(dr));
            }
            return result;
        }

        /// <summary>
        /// The number after the highest one of the series (1 for an empty series).
        /// </summary>
        public int GetNewSugestedNumber(int serieId)
        {
            object max = _currentDb.ExecuteScalarCommand("SELECT MAX(Number) FROM ProductionOrder WHERE SerieId = @p_serie;",
                _currentDb.CreateParameter("@p_serie", serieId));
            return (max == null || max == DBNull.Value ? 0 : Convert.ToInt32(max)) + 1;
        }

        /// <summary>
        /// Writes the order (insert when isNew, else update) and replaces its lines, in one transaction.
        /// </summary>
        public bool Save(ProductionOrder order, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO ProductionOrder (Guid, SerieId, Number, CompositeType, ProductionState, CreationDate, Observations, ItemKeyId, MaterialsWarehouseId, ProductionWarehouseId, ProductionQuantity, FinalWarehouseId, AttributeKey, UserId, ProductionDate, FinalDate, IsDeleted) " +
                  "VALUES (@p_guid, @p_serie, @p_number, @p_composite, @p_state, @p_creation, @p_obs, @p_item, @p_matwh, @p_prodwh, @p_qty, @p_finalwh, @p_attr, @p_user, @p_proddate, @p_finaldate, @p_deleted);"
                : "UPDATE ProductionOrder SET SerieId = @p_serie, Number = @p_number, CompositeType = @p_composite, ProductionState = @p_state, CreationDate = @p_creation, Observations = @p_obs, ItemKeyId = @p_item, " +
                  "MaterialsWarehouseId = @p_matwh, ProductionWarehouseId = @p_prodwh, ProductionQuantity = @p_qty, FinalWarehouseId = @p_finalwh, AttributeKey = @p_attr, UserId = @p_user, ProductionDate = @p_proddate, FinalDate = @p_finaldate, IsDeleted = @p_deleted WHERE Guid = @p_guid;";
            _currentDb.StartTransaction();
            try
            {
                int rows = _currentDb.ExecuteCommand(sql,
                    _currentDb.CreateParameter("@p_guid", order.Guid.ToString()), _currentDb.CreateParameter("@p_serie", order.SerieId),
                    _currentDb.CreateParameter("@p_number", order.Number), _currentDb.CreateParameter("@p_composite", (int)order.CompositeType),
                    _currentDb.CreateParameter("@p_state", (int)order.ProductionState), _currentDb.CreateParameter("@p_creation", order.CreationDate),
                    _currentDb.CreateParameter("@p_obs", order.Observations), _currentDb.CreateParameter("@p_item", order.ItemKeyId),
                    _currentDb.CreateParameter("@p_matwh", order.MaterialsWarehouseId), _currentDb.CreateParameter("@p_prodwh", order.ProductionWarehouseId),
                    _currentDb.CreateParameter("@p_qty", order.ProductionQuantity), _currentDb.CreateParameter("@p_finalwh", order.FinalWarehouseId),
                    _currentDb.CreateParameter("@p_attr", order.AttributeKey), _currentDb.CreateParameter("@p_user", order.UserId),
                    _currentDb.CreateParameter("@p_proddate", order.ProductionDate), _currentDb.CreateParameter("@p_finaldate", order.FinalDate),
                    _currentDb.CreateParameter("@p_deleted", order.IsDeleted));
                _currentDb.ExecuteCommand("DELETE FROM ProductionOrderDetail WHERE ProductionOrderGuid = @p_guid;", _currentDb.CreateParameter("@p_guid", order.Guid.ToString()));
                foreach (ProductionOrderDetail detail in order.Details.Where(d => d.DetailState != DetailStateType.Removed))
                {
                    if (detail.Guid == Guid.Empty)
                    {
                        detail.Guid = Guid.NewGuid();
                    }
                    detail.ProductionOrderGuid = order.Guid;
                    _currentDb.ExecuteCommand("INSERT INTO ProductionOrderDetail (Guid, ProductionOrderGuid, ItemKeyId, Quantity, DetailState, StockFlow, StockBehaviour, IsWastedProduct, AttributesKey, AverageCostPrice, ItemUnitPrice, TotalQuantity) " +
                        "VALUES (@p_guid, @p_order, @p_item, @p_qty, @p_state, @p_flow, @p_behaviour, @p_wasted, @p_attr, @p_avg, @p_price, @p_total);",
                        _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()), _currentDb.CreateParameter("@p_order", order.Guid.ToString()),
                        _currentDb.CreateParameter("@p_item", detail.ItemKeyId), _currentDb.CreateParameter("@p_qty", detail.Quantity),
                        _currentDb.CreateParameter("@p_state", (int)detail.DetailState), _currentDb.CreateParameter("@p_flow", (int)detail.StockFlow),
                        _currentDb.CreateParameter("@p_behaviour", (int)detail.StockBehaviour), _currentDb.CreateParameter("@p_wasted", detail.IsWastedProduct),
                        _currentDb.CreateParameter("@p_attr", detail.AttributesKey), _currentDb.CreateParameter("@p_avg", detail.AverageCostPrice),
                        _currentDb.CreateParameter("@p_price", detail.ItemUnitPrice), _currentDb.CreateParameter("@p_total", detail.TotalQuantity));
                }
                if (isNew && order.DocumentsReferences != null)
                {
                    var references = new DocumentReferenceProvider(_currentDb);
                    foreach (DocumentReferenceBE reference in order.DocumentsReferences)
                        references.Save(reference, true);
                }
                _currentDb.CommitTransaction();
                return rows > 0;
            }
            catch
            {
                _currentDb.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Marks the order deleted; it stays in the table but leaves the lists.
        /// </summary>
        public bool SetDeleted(ProductionOrder order)
        {
            order.IsDeleted = true;
            return _currentDb.ExecuteCommand("UPDATE ProductionOrder SET IsDeleted = 1 WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", order.Guid.ToString())) > 0;
        }

        /// <summary>
        /// Removes the order and its lines.
        /// </summary>
        public bool Delete(ProductionOrder order)
        {
            _currentDb.ExecuteCommand("DELETE FROM ProductionOrderDetail WHERE ProductionOrderGuid = @p_guid;", _currentDb.CreateParameter("@p_guid", order.Guid.ToString()));
            return _currentDb.ExecuteCommand("DELETE FROM ProductionOrder WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", order.Guid.ToString())) > 0;
        }

        private ProductionOrder ReadWithDetails(DataRow row)
        {
            ProductionOrder order = Read(row);
            DataTable dt = _currentDb.GetDataTable("SELECT * FROM ProductionOrderDetail WHERE ProductionOrderGuid = @p_guid;",
                new DbParameter[] { _currentDb.CreateParameter("@p_guid", order.Guid.ToString()) });
            foreach (DataRow dr in dt.Rows)
            {
                order.Details.Add(new ProductionOrderDetail
                {
                    Guid = new Guid(dr["Guid"].ToString()),
                    ProductionOrderGuid = order.Guid,
                    ItemKeyId = dr["ItemKeyId"].ToString(),
                    Quantity = dr.IsNull("Quantity") ? 0m : Convert.ToDecimal(dr["Quantity"]),
                    DetailState = dr.IsNull("DetailState") ? DetailStateType.New : (DetailStateType)Convert.ToInt32(dr["DetailState"]),
                    StockFlow = dr.IsNull("StockFlow") ? default(StockFlow) : (StockFlow)Convert.ToInt32(dr["StockFlow"]),
                    StockBehaviour = dr.IsNull("StockBehaviour") ? default(StockBehaviour) : (StockBehaviour)Convert.ToInt32(dr["StockBehaviour"]),
                    IsWastedProduct = !dr.IsNull("IsWastedProduct") && Convert.ToBoolean(dr["IsWastedProduct"]),
                    AttributesKey = dr["AttributesKey"].ToString(),
                    ItemUnitPrice = dr.IsNull("ItemUnitPrice") ? 0m : Convert.ToDecimal(dr["ItemUnitPrice"]),
                    TotalQuantity = dr.IsNull("TotalQuantity") ? 0m : Convert.ToDecimal(dr["TotalQuantity"])
                });
            }
            return order;
        }

        private static ProductionOrder Read(DataRow dr)
        {
                return new ProductionOrder
                {
                    Guid = new Guid(dr["Guid"].ToString()),
                    SerieId = dr.IsNull("SerieId") ? 0 : Convert.ToInt32(dr["SerieId"]),
                    Number = dr.IsNull("Number") ? 0 : Convert.ToInt32(dr["Number"]),
                    CompositeType = dr.IsNull("CompositeType") ? default(CompositeType) : (CompositeType)Convert.ToInt32(dr["CompositeType"]),
                    ProductionState = dr.IsNull("ProductionState") ? default(ProductionState) : (ProductionState)Convert.ToInt32(dr["ProductionState"]),
                    CreationDate = dr.IsNull("CreationDate") ? DateTime.MinValue : Convert.ToDateTime(dr["CreationDate"]),
                    Observations = dr["Observations"].ToString(),
                    ItemKeyId = dr["ItemKeyId"].ToString(),
                    MaterialsWarehouseId = dr.IsNull("MaterialsWarehouseId") ? 0 : Convert.ToInt32(dr["MaterialsWarehouseId"]),
                    ProductionWarehouseId = dr.IsNull("ProductionWarehouseId") ? 0 : Convert.ToInt32(dr["ProductionWarehouseId"]),
                    ProductionQuantity = dr.IsNull("ProductionQuantity") ? 0m : Convert.ToDecimal(dr["ProductionQuantity"]),
                    FinalWarehouseId = dr.IsNull("FinalWarehouseId") ? 0 : Convert.ToInt32(dr["FinalWarehouseId"]),
                    AttributeKey = dr["AttributeKey"].ToString(),
                    UserId = dr.IsNull("UserId") ? 0 : Convert.ToInt32(dr["UserId"]),
                    ProductionDate = dr.IsNull("ProductionDate") ? DateTime.MinValue : Convert.ToDateTime(dr["ProductionDate"]),
                    FinalDate = dr.IsNull("FinalDate") ? DateTime.MinValue : Convert.ToDateTime(dr["FinalDate"]),
                    IsDeleted = !dr.IsNull("IsDeleted") && Convert.ToBoolean(dr["IsDeleted"])
                };
        }
    }
}
