using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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
                var order = new ProductionOrder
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
                    FinalDate = dr.IsNull("FinalDate") ? DateTime.MinValue : Convert.ToDateTime(dr["FinalDate"])
                };
                result[order.Guid] = order;
            }
            return result;
        }
    }
}
