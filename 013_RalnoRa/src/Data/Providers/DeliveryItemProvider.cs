using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Classe Provider do DeliveryItem
    /// </summary>
	public class DeliveryItemProvider : IEntityProvider<DeliveryItemBE, int>
	{
		private readonly DbUniversal _currentDb;

		/// <summary>
		/// Inicializa a classe com a ligação atual
		/// </summary>
		public DeliveryItemProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

        /// <summary>
        /// Inicializa a classe com a  a ligação recebida
        /// </summary>
        public DeliveryItemProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Verifica se é para inserir ou atualizar e insere/atualiza a entidade em base de dados 
        /// </summary>
        /// <param name="entity"><see cref="DeliveryItemBE"/></param>
        /// <param name="isNew">True/False</param>
        /// <returns>True/False</returns>
        public bool Save(DeliveryItemBE entity, bool isNew)
		{
			if (isNew) return Insert(entity);
			else return Update(entity);
		}


        /// <summary>
        /// Insere a entidade em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryItemBE"/></param>
        /// <returns>True/False</returns>
        public bool Insert(DeliveryItemBE entity)
        {
            try
            {
                IDbDataParameter[] parameters =  GetParameters(entity);

                // The returned count is compared with zero, so false means the command ran but
                // changed no row; database errors are logged and rethrown, never turned into
                // false.
                return _currentDb.ExecuteCommand(
                    "Insert into DeliveryItem("                    +
					"   ItemKeyId ," +
					"Description, " +
                    "Quantity, " +
                    "Price, " +
                    "Type, " +
                    "Status, " +
                    "OrderNumber, " +
                    "GroupNumber, " +
                    "DeliveryStatusId, " +
                    "ProductionOrder, " +
                    "DetailGuid " +
                    ")" +
					"values(   " +
                    "@p_itemKeyId ," +
					 "@p_description, " +
                     "@p_quantity, " +
                     "@p_price, " +
                     "@p_type, " +
                     "@p_status, " +
                     "@p_orderNumber, " +
                     "@p_groupNumber, " +
                    "@p_deliveryStatusId, " +
                    "@p_productionOrder, " +
                    "@p_detailGuid " +
                    ");",
					parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Atualiza a entidade em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryItemBE"/></param>
        /// <returns>True/False</returns>
        public bool Update(DeliveryItemBE entity)
		{
			try
			{		
				IDbDataParameter[] parameters = GetParameters(entity);
				
				return _currentDb.ExecuteCommand(
					 "Update DeliveryItem set  " +
                                          "  ItemKeyId = @p_itemKeyId ," +
					"Description = @p_description, Quantity = @p_quantity, Price = @p_price, "+
					"   Type = @p_type, "+
					"Status = @p_status, "
					+ "OrderNumber = @p_orderNumber, "
					+ "GroupNumber = @p_groupNumber, "
					+"DeliveryStatusId = @p_deliveryStatusId, " +
                     "ProductionOrder = @p_productionOrder "+
					" Where "+ "ItemKeyId = @p_itemKeyId AND OrderNumber = @p_orderNumber AND DeliveryStatusId = @p_deliveryStatusId ;", 
				parameters) > 0;
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw;
			}
		}

        /// <summary>
        /// Obtém a lista de entidades da base de dados por where
        /// </summary>
        /// <param name="strWhere">where para a query</param>
        /// <returns>Lista de DeliveryItemBE</returns>	
        public List<DeliveryItemBE> GetAll(string strSelect, string strWhere)
		{
			// strSelect is appended after the fixed column list and strWhere after the table name,
			// both as raw SQL text, so a non-empty strSelect must begin with a comma and strWhere
			// must carry its own WHERE keyword.
			string strsql =
				"SELECT  ItemKeyId ,Description, Quantity, Price, Type, Status, OrderNumber, GroupNumber, DeliveryStatusId, ProductionOrder, DetailGuid " + strSelect +
				"  FROM DeliveryItem " + strWhere + ";";
			
			try
			{
				DataTable dt = _currentDb.GetDataTable(strsql);
				// A null table from the database layer is passed on as null rather than as an
				// empty list, so callers must check for both.
				if (dt == null) return null;
				
				List<DeliveryItemBE> lstDeliveryItemBE = new List<DeliveryItemBE>();
				for (int f = 0; f < dt.Rows.Count; f++)
				{
					DataRow dr = dt.Rows[f];
					if (dr != null) {
						DeliveryItemBE deliveryitembe = GetFromDataRow(dr);
						lstDeliveryItemBE.Add(deliveryitembe);
					}
				}

				return lstDeliveryItemBE;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
		}

        /// <summary>
        /// Atualiza o campo DeliveryStatusId e ProductionOrder com as novas guias para onde os items irão
        /// </summary>
        /// <param name="newDeliveryStatusId">novo id da guia que irá para os items selecionados</param>
        /// <param name="productionOrder"> distribution position ou seja a ordem das guias</param>
        public void UpdateAllItems(int newDeliveryStatusId, int productionOrder)
        {
            // Items waiting to be placed on a delivery note are marked with DeliveryStatusId -1;
            // this moves every such row at once, whatever order it belongs to.
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_newDeliveryStatusId", newDeliveryStatusId),
                _currentDb.CreateParameter("@p_productionOrder", productionOrder)
            };

            // The row count is ignored, so the caller is not told when no item was waiting.
            _currentDb.ExecuteCommand(
                "UPDATE DeliveryItem SET DeliveryStatusId = @p_newDeliveryStatusId, ProductionOrder = @p_productionOrder WHERE DeliveryStatusId = -1", parameters);
        }

        /// <summary>
        /// Stores a line's new place in its order (the lines after an inserted observation move down);
        /// the line is found by its document line guid.
        /// </summary>
        public bool UpdateOrderNumber(DeliveryItemBE entity)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_orderNumber", entity.OrderNumber),
                _currentDb.CreateParameter("@p_detailGuid", entity.DetailGuid)
            };
            return _currentDb.ExecuteCommand("UPDATE DeliveryItem SET OrderNumber = @p_orderNumber WHERE DetailGuid = @p_detailGuid", parameters) > 0;
        }

        /// <summary>
        /// Atualiza o campo Status 
        /// </summary>
        /// <param name="newStatus">novo status do item</param>
        /// <param name="strWhere">where para a query</param>
        public void UpdateStatus(string newStatus, string strWhere)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_newStatus", newStatus)
            };
            // strWhere is raw SQL appended after the SET clause and must include WHERE; an empty
            // string updates the Status of every row in the table.
            string strSql = "UPDATE DeliveryItem SET Status = @p_newStatus " + strWhere;
            _currentDb.ExecuteCommand(strSql, parameters);
        }
        
        /// <summary>
        /// Inicializa e fornece a entidade correspondente ao DataRow
        /// </summary>
        /// <param name="dr">DataRow</param>
        /// <returns>Entidade <see cref="DeliveryItemBE"/> </returns>
        private static DeliveryItemBE GetFromDataRow(DataRow dr)
		{
			DeliveryItemBE entity = new DeliveryItemBE();
			
			// Text columns are read through ToString, so Quantity and Price stay strings; a column
			// that is NULL leaves the entity's default value in place.
			if (!dr.IsNull("ItemKeyId") ) entity.ItemKeyId = dr["ItemKeyId"].ToString();
			if (!dr.IsNull("Description") ) entity.Description = dr["Description"].ToString();
			if (!dr.IsNull("Quantity") ) entity.Quantity = dr["Quantity"].ToString();
			if (!dr.IsNull("Price") ) entity.Price = dr["Price"].ToString();
			if (!dr.IsNull("Type") ) entity.Type = dr["Type"].ToString();
			if (!dr.IsNull("Status") ) entity.Status = dr["Status"].ToString();
			if (!dr.IsNull("OrderNumber") ) entity.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString());
			if (!dr.IsNull("GroupNumber") ) entity.GroupNumber = Convert.ToInt32(dr["GroupNumber"].ToString());
			if (!dr.IsNull("DeliveryStatusId") ) entity.DeliveryStatusId = Convert.ToInt32(dr["DeliveryStatusId"].ToString());
			if (!dr.IsNull("ProductionOrder") ) entity.ProductionOrder = Convert.ToInt32(dr["ProductionOrder"].ToString());
			// Guid parsing throws FormatException when the stored text is not a valid GUID, and
			// the exception reaches GetAll's catch, which logs and rethrows it.
			if (!dr.IsNull("DetailGuid") ) entity.DetailGuid = new Guid(dr["DetailGuid"].ToString());
			
			return entity;
		}

        /// <summary>
        /// Fornece os parametros para as operações em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryItemBE"/></param>
        /// <returns>Array de parametros</returns>
        private IDbDataParameter[] GetParameters(DeliveryItemBE entity)
		{
			// Insert and Update both use this full set; Update leaves @p_detailGuid unused.
			return new IDbDataParameter[] {
                _currentDb.CreateParameter("@p_itemKeyId", entity.ItemKeyId),
                _currentDb.CreateParameter("@p_description", entity.Description),
                _currentDb.CreateParameter("@p_quantity", entity.Quantity),
                _currentDb.CreateParameter("@p_price", entity.Price),
                _currentDb.CreateParameter("@p_type", entity.Type),
                _currentDb.CreateParameter("@p_status", entity.Status),
                _currentDb.CreateParameter("@p_orderNumber", entity.OrderNumber),
                _currentDb.CreateParameter("@p_groupNumber", entity.GroupNumber),
                _currentDb.CreateParameter("@p_deliveryStatusId", entity.DeliveryStatusId),
                _currentDb.CreateParameter("@p_productionOrder", entity.ProductionOrder),
                _currentDb.CreateParameter("@p_detailGuid", entity.DetailGuid)
            };
		}
        

		/// <summary>
		/// Delivery items are kept by line guid, not by number.
		/// </summary>
		public DeliveryItemBE Get(int id)
		{
		    throw new NotSupportedException();
		}

		public List<DeliveryItemBE> GetAll()
		{
		    return GetAll(string.Empty, string.Empty);
		}

		public bool Delete(DeliveryItemBE entity)
		{
		    return _currentDb.ExecuteCommand("DELETE FROM DeliveryItem WHERE DetailGuid = @p_detailGuid;", _currentDb.CreateParameter("@p_detailGuid", entity.DetailGuid.ToString())) > 0;
		}
	}
}
