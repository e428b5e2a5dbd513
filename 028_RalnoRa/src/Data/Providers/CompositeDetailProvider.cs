/*
 * Reads and writes CompositeDetail rows through a DbUniversal connection and maps each row to a
 * CompositeDetail entity. A constructor either takes a supplied connection or, when no global
 * database exists yet, sets up the shared Db and keeps Db.CurrentDatabase. Reads share one column
 * list from GetSelect and one row mapper, GetCompositeDetail, so a single lookup and an item's
 * list come back in the same shape. Save chooses Insert or Update from the caller's isNew flag,
 * and GetNextFreeId supplies the next Id for a new row. Every method works through the held
 * connection, so it must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
	public class CompositeDetailProvider : IEntityProvider<CompositeDetail>
	{
		/* Defaults */
		private DbUniversal _currentDb;

        /// <summary>
        /// Runs the four setup calls, in this order, only when Db.CurrentDatabase is null; a later
        /// instance reuses the existing connection instead of connecting again.
        /// </summary>
        public CompositeDetailProvider()
		{
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load();
                Db.Configure();
                Db.Connect();
                GlobalVars.LoadXConfig();
            }

            _currentDb = Db.CurrentDatabase;
		}

        /// <summary>
        /// Keeps the given connection as-is and skips the global setup, so the caller owns its
        /// configuration; nothing checks it for null, so a null only surfaces at the first query.
        /// </summary>
        public CompositeDetailProvider           (DbUniversal currentDb)
		{
            _currentDb = currentDb;
		}

		/* Functions */
		public bool Delete(CompositeDetail Entity) {

			// Removes the row whose Id matches. True only means the command ran without throwing,
			// so it is also returned when no row matched; any exception is logged and reported as
			// false instead of propagating.
			try {

				string query = "DELETE FROM CompositeDetail WHERE Id = @p_id";
				DbParameter[] parameters = { _currentDb.CreateParameter("@p_id", (object)Entity.Id) };
                _currentDb.ExecuteCommand(query, parameters);
				return true;
			} catch (Exception error) {
				Log.Write(error);
				return false;
			}
			
		}

        public bool Delete(string itemKeyId)
        {
            // Removes every row that carries this ItemKeyId. Like the Id overload, it returns true
            // even when zero rows were deleted and turns an exception into false.
            try {

				string query = "DELETE FROM CompositeDetail WHERE ItemKeyId = @p_itemKeyId";
				DbParameter[] parameters = { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) };
                _currentDb.ExecuteCommand(query, parameters);
				return true;
			} catch (Exception error) {
				Log.Write(error);
				return false;
			}
        }

		public void Fill(CompositeDetail Entity) {

			throw new NotImplementedException();
		}

		/// <summary>
		/// Matches the given string against the Guid column and returns null when no row comes
		/// back. Unlike Delete, it logs and then rethrows any error.
		/// </summary>
		public CompositeDetail Get(string id) {

			DataRow dr;
			CompositeDetail entity;
			DbParameter[] parameters = new DbParameter[1];
			string query = GetSelect()
                    + " WHERE Guid = @p_id";

			try {
				parameters[0] = _currentDb.CreateParameter("@p_id", id);
				dr = _currentDb.GetDataRow(query, parameters);
				if (dr != null) {
					entity = GetCompositeDetail(dr);
					return entity;
				} else {
					return null;
				}
			} catch (Exception error) {
				Log.Write(error);
				throw error;
			}
		}

        /// <summary>
        /// Copies a column only when it is not DB null, so a null column leaves the property at
        /// whatever a new CompositeDetail holds. Numbers go through ToString and then Convert; a
        /// DetailType of 2 becomes (CompositeDetailType)2 even if the enum has no member with that
        /// value, because the cast does not check. Ordering maps to Order and ItemAttributeCode
        /// maps to AttributesKey.
        /// </summary>
        private CompositeDetail GetCompositeDetail(DataRow dr)
        {
            CompositeDetail item = new CompositeDetail();
            if (!dr.IsNull("Id"))
            {
                item.Id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (!dr.IsNull("ItemKeyId"))
            {
                item.ItemKeyId = dr["ItemKeyId"].ToString();
            }
            if (!dr.IsNull("Ordering"))
            {
                item.Order = Convert.ToInt32(dr["Ordering"].ToString());
            }
            if (!dr.IsNull("ComponentKeyId"))
            {
                item.ComponentKeyId = dr["ComponentKeyId"].ToString();
            }
            if (!dr.IsNull("DetailType"))
            {
                item.DetailType = (CompositeDetailType)(Convert.ToInt32(dr["DetailType"].ToString()));
            }
            if (!dr.IsNull("MaxRangedQuantity"))
            {
                item.MaxRangedQuantity = Convert.ToDecimal(dr["MaxRangedQuantity"].ToString());
            }
            if (!dr.IsNull("MinRangedQuantity"))
            {
                item.MinRangedQuantity = Convert.ToDecimal(dr["MinRangedQuantity"].ToString());
            }
            if (!dr.IsNull("Quantity"))
            {
                item.Quantity = Convert.ToDecimal(dr["Quantity"].ToString());
            }
            if (!dr.IsNull("QuantityType"))
            {
                item.QuantityType = (CompositeDetailQuantityType)(Convert.ToInt32(dr["QuantityType"].ToString()));
            }
            if (!dr.IsNull("ItemAttributeCode"))
            {
                item.AttributesKey = dr["ItemAttributeCode"].ToString();
            }
            return item;
        }

        /// <summary>
        /// Serves as the shared column list for Get and GetAll(string). Callers append their own
        /// WHERE, and GetCompositeDetail reads exactly these column names, so both must change
        /// together.
        /// </summary>
        private string GetSelect()
        {
            return @"SELECT 
                        Id,
                        ItemKeyId,
                        Ordering,
                        ComponentKeyId,
                        DetailType,
                        MaxRangedQuantity,
                        MinRangedQuantity,
                        Quantity,
                        QuantityType,
                        ItemAttributeCode
                    FROM CompositeDetail";
        }

        public List<CompositeDetail> GetAll()
        {
            throw new NotImplementedException();
        }

		/// <summary>
		/// The caller decides between insert and update through isNew, and nothing checks whether
		/// the Id already exists. Errors are logged and rethrown, so the true return only ever
		/// signals success.
		/// </summary>
		public bool Save(CompositeDetail Entity, bool isNew) {
			try {

				if (isNew) {

					Insert(Entity);
				} else {
					Update(Entity);
				}
				return true;
			} catch (Exception error) {

				Log.Write(error);
				throw error;
			}
		}

		/// <summary>
		/// Rewrites every column of the row whose Id matches and sets Id to its own value. The
		/// parameters pair Order with Ordering and AttributesKey with ItemAttributeCode, mirroring
		/// the read mapping.
		/// </summary>
		private void Update(CompositeDetail entity) {

			string query = @" UPDATE CompositeDetail SET 
                                Id = @p_Id,
                                ItemKeyId = @p_ItemKeyId,
                                Ordering = @p_Order,
                                ComponentKeyId = @p_ComponentKeyId,
                                DetailType = @p_DetailType,
                                MaxRangedQuantity = @p_MaxRangedQuantity,
                                MinRangedQuantity = @p_MinRangedQuantity,
                                Quantity = @p_Quantity,
                                QuantityType = @p_QuantityType,
                                ItemAttributeCode = @p_ItemAttributeCode
                            WHERE Id = @p_Id;";

            DbParameter[] parameters = { _currentDb.CreateParameter("@p_Id", (object)entity.Id), 
                                           _currentDb.CreateParameter("@p_ItemKeyId", (string)entity.ItemKeyId), 
                                           _currentDb.CreateParameter("@p_Order", (object)entity.Order), 
                                           _currentDb.CreateParameter("@p_ComponentKeyId", (string)entity.ComponentKeyId), 
                                           _currentDb.CreateParameter("@p_DetailType", (object)entity.DetailType), 
                                           _currentDb.CreateParameter("@p_MaxRangedQuantity", (object)entity.MaxRangedQuantity), 
                                           _currentDb.CreateParameter("@p_MinRangedQuantity", (object)entity.MinRangedQuantity), 
                                           _currentDb.CreateParameter("@p_Quantity", (object)entity.Quantity), 
                                           _currentDb.CreateParameter("@p_QuantityType", (object)entity.QuantityType),
                                           _currentDb.CreateParameter("@p_ItemAttributeCode", (string)entity.AttributesKey)
            };

            _currentDb.ExecuteCommand(query, parameters);
		}

		/// <summary>
		/// Stores the entity's own Id rather than one made by the database, so the caller sets Id
		/// beforehand, for example from GetNextFreeId.
		/// </summary>
		private void Insert(CompositeDetail entity) {
			DbParameter[] parameters = { _currentDb.CreateParameter("@p_Id", (object)entity.Id), 
                                           _currentDb.CreateParameter("@p_ItemKeyId", (string)entity.ItemKeyId), 
                                            _currentDb.CreateParameter("@p_Order", (object)entity.Order), 
                                            _currentDb.CreateParameter("@p_ComponentKeyId", (string)entity.ComponentKeyId), 
                                            _currentDb.CreateParameter("@p_DetailType", (object)entity.DetailType), 
                                            _currentDb.CreateParameter("@p_MaxRangedQuantity", (object)entity.MaxRangedQuantity), 
                                            _currentDb.CreateParameter("@p_MinRangedQuantity", (object)entity.MinRangedQuantity), 
                                            _currentDb.CreateParameter("@p_Quantity", (object)entity.Quantity), 
                                            _currentDb.CreateParameter("@p_QuantityType", (object)entity.QuantityType),
                                            _currentDb.CreateParameter("@p_ItemAttributeCode", (string)entity.AttributesKey)
            };

            string query = @"INSERT INTO CompositeDetail
		          (
		                Id, ItemKeyId, Ordering, ComponentKeyId, DetailType, MaxRangedQuantity, MinRangedQuantity, Quantity, QuantityType, ItemAttributeCode
                  )
		          VALUES
		          (
                        @p_Id, @p_ItemKeyId, @p_Order, @p_ComponentKeyId, @p_DetailType, @p_MaxRangedQuantity, @p_MinRangedQuantity, @p_Quantity, @p_QuantityType, @p_ItemAttributeCode
		          );";

            _currentDb.ExecuteCommand(query, parameters);
		}

        /// <summary>
        /// Lists one item's details in ascending Ordering. An empty table yields an empty list, but
        /// a null table from GetDataTable yields null, so callers must handle both; errors are
        /// logged and rethrown.
        /// </summary>
        public List<CompositeDetail> GetAll(string ItemKeyId)
        {

            DataTable dt;
            List<CompositeDetail> list = new List<CompositeDetail>();
            DbParameter[] parameters = new DbParameter[1];
            string query = GetSelect() + @" WHERE ItemKeyId = @p_ItemKeyId Order by Ordering";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_ItemKeyId", ItemKeyId);
                dt = _currentDb.GetDataTable(query, parameters);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        CompositeDetail entity = GetCompositeDetail(dr);
                        list.Add(entity);
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception error)
            {
                Log.Write(error);
                throw error;
            }

            return list;
        }

        public int GetNextFreeId()
        {
            try
            {
                // MAX over an empty table is null and ifnull turns it into 1; for example, Ids 1,
                // 2 and 5 give 6.
                DataRow jobId = _currentDb.GetDataRow(@"Select ifnull( Max(Id) + 1,1) as Counter From CompositeDetail");
                int rst;
                // The TryParse result is ignored, so an unparsable value returns 0.
                int.TryParse(jobId[0].ToString(), out rst);
                return rst;
				
            }
            catch (Exception error)
            {

                Log.Write(error);
                throw error;

            }
        }
    }
}
