using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Classe Provider do DeliveryRegion
    /// </summary>
	public class DeliveryRegionProvider : IEntityProvider<DeliveryRegionBE, int>
	{
		private readonly DbUniversal _currentDb;

		/// <summary>
		/// Inicializa a classe com a ligação atual
		/// </summary>
		public DeliveryRegionProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

        /// <summary>
        /// Inicializa a classe com a  a ligação recebida
        /// </summary>
        public DeliveryRegionProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Obtém todas as entidades 
        /// </summary>
        /// <returns>Lista de entidades em <see cref="List{DeliveryRegionBE}"/></returns>
        public List<DeliveryRegionBE> GetAll()
		{
			string strsql =
				"SELECT        Id,        Description,        Value,        Type"+
				"   FROM DeliveryRegion ;";
			
			try
			{
				DataTable dt = _currentDb.GetDataTable(strsql);
				// A null table is passed on as null, not as an empty list.
				if (dt == null) return null;
				
				List<DeliveryRegionBE> lstDeliveryRegionBE = new List<DeliveryRegionBE>();
				for (int f = 0; f < dt.Rows.Count; f++)
				{
					DataRow dr = dt.Rows[f];
					if (dr != null) {
						DeliveryRegionBE deliveryregionbe = GetFromDataRow(dr);
						lstDeliveryRegionBE.Add(deliveryregionbe);
					}
				}

				return lstDeliveryRegionBE;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Inicializa e fornece a entidade correspondente ao DataRow
        /// </summary>
        /// <param name="dr">DataRow</param>
        /// <returns>Entidade <see cref="DeliveryRegionBE"/> </returns>
        private static DeliveryRegionBE GetFromDataRow(DataRow dr)
		{
			DeliveryRegionBE entity = new DeliveryRegionBE();
			
			// Numeric columns are converted through their string form, so stored text that is not
			// a whole number throws here.
			if (!dr.IsNull("Id") ) entity.Id = Convert.ToInt32(dr["Id"].ToString());
			if (!dr.IsNull("Description") ) entity.Description = dr["Description"].ToString();
			// Value is parsed by StringUtils.StringToDecimal from the column's text form rather
			// than read as a number.
			if (!dr.IsNull("Value") ) entity.Value = StringUtils.StringToDecimal(dr["Value"].ToString());
			if (!dr.IsNull("Type") ) entity.Type = Convert.ToInt32(dr["Type"].ToString());
			
			return entity;
		}

        /// <summary>
        /// Apaga a entidade da base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryRegionBE"/></param>
        /// <returns>True ou False</returns>
        public bool Delete(DeliveryRegionBE entity)
		{
			IDbDataParameter[] parameters =
			{
				_currentDb.CreateParameter("@p_id", entity.Id)
			};
			try
			{
				// False means no region had this Id; errors are logged and rethrown.
				return _currentDb.ExecuteCommand("Delete from DeliveryRegion   Where       Id = @p_id;", parameters) > 0;
			}
			catch(Exception ex)
			{
		        Log.Write(ex);
				throw;
			}
		}


        /// <summary>
        /// Verifica se é para inserir ou atualizar e insere/atualiza a entidade em base de dados 
        /// </summary>
        /// <param name="entity"><see cref="DeliveryRegionBE"/></param>
        /// <param name="isNew">True/False</param>
        /// <returns>True/False</returns>
        public bool Save(DeliveryRegionBE entity, bool isNew)
		{
			if (isNew) return Insert(entity);
			else return Update(entity);
		}

        /// <summary>
        /// Insere a entidade em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryRegionBE"/></param>
        /// <returns>True/False</returns>
        public bool Insert(DeliveryRegionBE entity)
		{
			IDbDataParameter[] parameters =  GetParameters(entity);
			
			try
			{
				// Id is left out, so the database is expected to assign it; GetLastId can read it
				// back afterwards.
				return _currentDb.ExecuteCommand(
					"Insert into DeliveryRegion("					+
					"   Description, " +
					"Value, " +
					"Type" +
					")" +
					"values(   " +
					 "@p_description, " +
					 "@p_value, " +
					 "@p_type" +
					");", 
				parameters) > 0;
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw;
			}
		}

        /// <summary>
        /// Atualiza a entidade em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryRegionBE"/></param>
        /// <returns>True/False</returns>
        public bool Update(DeliveryRegionBE entity)
		{
			IDbDataParameter[] parameters = GetParameters(entity);

			try
			{		
				// Only Id selects the row, so it must be set on the entity; the WHERE clause
				// depends on the @p_id parameter that GetParameters supplies.
				return _currentDb.ExecuteCommand(
					 "Update DeliveryRegion set    " +
					"Description = @p_description, Value = @p_value, Type = @p_type " +					" Where "+ "Id = @p_id ;", 
				parameters) > 0;
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw;
			}
		}

        /// <summary>
        /// Obtém o registo mais elevado
        /// </summary>
        public int GetLastId()
        {
            // ifnull returns 0 on an empty table, so 0 means there are no regions, not a region
            // with Id 0.
            const string strsql = "select ifnull(max(id),0) from DeliveryRegion;";
            DataRow dr = _currentDb.GetDataRow(strsql);
            // A missing row is treated like an empty table and also gives 0.
            if (dr == null) return 0;
            return Convert.ToInt32(dr[0].ToString());
        }


        /// <summary>
        /// Fornece os parametros para as operações em base de dados
        /// </summary>
        /// <param name="entity"><see cref="DeliveryRegionBE"/></param>
        /// <returns>Array de parametros</returns>
        private IDbDataParameter[] GetParameters(DeliveryRegionBE entity)
		{
			return new IDbDataParameter[] {
                _currentDb.CreateParameter("@p_id", entity.Id),
                _currentDb.CreateParameter("@p_description", entity.Description),
                _currentDb.CreateParameter("@p_value", entity.Value),
                _currentDb.CreateParameter("@p_type", entity.Type)
            };
		}

      

		/// <summary>
		/// The region with this id, or null.
		/// </summary>
		public DeliveryRegionBE Get(int id)
		{
		    return GetAll()?.Find(r => r.Id == id);
		}
	}
}
