/*
 * Reads and writes rows of the LoadUnloadPlace table, mapping each row to a LoadUnloadPlaceBE with
 * a description, city, postal code, country, warehouse id, and latitude and longitude held as
 * text. All SQL goes through the DbUniversal in _currentDb. On CFSQLCE databases, Delete, Insert
 * and Update also call ExtendableObjectDataProvider for the same entity in a set order around
 * their own statement. SyncStamp is set to the current local time on every insert and update.
 * UpdateGeoCoordinates rewrites only the two coordinate columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class LoadUnloadAddressProvider : IEntityProvider<LoadUnloadPlaceBE>
    {
        /// <summary>
        /// Connection wrapper for every query and command. Its DbType selects the id-returning
        /// function after an insert and decides whether the CFSQLCE extendable-object calls run.
        /// </summary>
        private DbUniversal _currentDb;

        public LoadUnloadAddressProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        public LoadUnloadAddressProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        #region IEntityProvider Members

        /// <summary>
        /// Parses the key with TryParse and ignores whether it succeeded, so a non-numeric key
        /// queries Id 0 instead of returning early. Returns null when no row is found, and logs and
        /// rethrows on failure.
        /// </summary>
        public LoadUnloadPlaceBE Get(string KeyId)
        {
            LoadUnloadPlaceBE lelBE;
            DataRow result;
            DbParameter[] parameters = new DbParameter[1];
            string sql = @"Select
        Id, Description, SyncStamp, City, PostalCode, Country, WarehouseId, Latitude, Longitude
    From LoadUnloadPlace 
   Where
        Id = @p_id;";

            try
            {
                int loadUnloadPlaceId;
                Int32.TryParse(KeyId, out loadUnloadPlaceId);
                parameters[0] = this._currentDb.CreateParameter("@p_id", loadUnloadPlaceId);
                result = this._currentDb.GetDataRow(sql, parameters);

                if (result != null)
                {
                    lelBE = new LoadUnloadPlaceBE();

                    if (!result.IsNull("Id")) { lelBE.Id = Convert.ToInt32(result["Id"].ToString()); }
                    if (!result.IsNull("Description")) { lelBE.Description = result["Description"].ToString(); }
                    // SyncStamp is read back from its text form with Convert.ToDateTime, which
                    // parses using the current culture.
                    if (!result.IsNull("SyncStamp")) { lelBE.SyncStamp = Convert.ToDateTime(result["SyncStamp"].ToString()); }
                    if (!result.IsNull("City")) { lelBE.City = result["City"].ToString(); }
                    if (!result.IsNull("PostalCode")) { lelBE.PostalCode = result["PostalCode"].ToString(); }
                    if (!result.IsNull("Country")) { lelBE.Country = result["Country"].ToString(); }
                    if (!result.IsNull("WarehouseId")) { lelBE.WarehouseId = Convert.ToInt32(result["WarehouseId"].ToString()); }
                    // Latitude and Longitude stay as strings and are never converted to numbers.
                    if (!result.IsNull("Latitude")) { lelBE.Latitude = result["Latitude"].ToString(); }
                    if (!result.IsNull("Longitude")) { lelBE.Longitude = result["Longitude"].ToString(); }

                    return lelBE;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every row. The select leaves out SyncStamp, so the entities in this list keep
        /// that property's default value. A null table gives an empty list, and failures are logged
        /// and rethrown.
        /// </summary>
        public List<LoadUnloadPlaceBE> GetAll()
        {
            LoadUnloadPlaceBE lelBE;
            List<LoadUnloadPlaceBE> lelBEList = new List<LoadUnloadPlaceBE>();
            DataRow result;
            string sql = @"Select
        Id, Description, City, PostalCode, Country, WarehouseId, Latitude, Longitude
    From LoadUnloadPlace;";

            try
            {
                DataTable data = this._currentDb.GetDataTable(sql);
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        result = data.Rows[i];

                        lelBE = new LoadUnloadPlaceBE();

                        if (!result.IsNull("Id")) { lelBE.Id = Convert.ToInt32(result["Id"].ToString()); }
                        if (!result.IsNull("Description")) { lelBE.Description = result["Description"].ToString(); }
                        if (!result.IsNull("City")) { lelBE.City = result["City"].ToString(); }
                        if (!result.IsNull("PostalCode")) { lelBE.PostalCode = result["PostalCode"].ToString(); }
                        if (!result.IsNull("Country")) { lelBE.Country = result["Country"].ToString(); }
                        if (!result.IsNull("WarehouseId")) { lelBE.WarehouseId = Convert.ToInt32(result["WarehouseId"].ToString()); }
                        if (!result.IsNull("Latitude")) { lelBE.Latitude = result["Latitude"].ToString(); }
                        if (!result.IsNull("Longitude")) { lelBE.Longitude = result["Longitude"].ToString(); }

                        lelBEList.Add(lelBE);
                    }

                    return lelBEList;
                }

                return lelBEList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// On CFSQLCE, the extendable-object data is deleted through the same connection before the
        /// row itself. Returns true whenever nothing throws, including when no row matched.
        /// </summary>
        public bool Delete(LoadUnloadPlaceBE loadUnloadPlace)
        {
            DbParameter[] parameters = new DbParameter[1];
            string sql = @"Delete from LoadUnloadPlace 
	Where
		Id = @p_id;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", loadUnloadPlace.Id);

                if (this._currentDb.DbType == DataBaseType.CFSQLCE)
                {
                    new Data.Providers.ExtendableObjectDataProvider<LoadUnloadPlaceBE>(this._currentDb).Delete(loadUnloadPlace);
                }

                this._currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Calls Insert when isNew is true and otherwise Update; any failure is logged and
        /// rethrown.
        /// </summary>
        public bool Save(LoadUnloadPlaceBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    this.Insert(Entity);
                }
                else
                {
                    this.Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The batch appends a select of the Id generated by this insert, and the result is
        /// written back to the entity Id.
        /// </summary>
        private void Insert(LoadUnloadPlaceBE loadUnloadPlace)
        {
            DbParameter[] parameters = new DbParameter[9];
            // MYSQL selects last_insert_id(), and every other DbType selects last_insert_rowid().
            string sql = @"Insert into LoadUnloadPlace(
        Description, SyncStamp, City, PostalCode, Country, WarehouseId, Latitude, Longitude
    )values(
        @p_description, @p_syncStamp, @p_city, @p_postalCode, @p_country, @p_warehouseId, @p_latitude, @p_longitude
    );select " + (this._currentDb.DbType == DataBaseType.MYSQL ? "last_insert_id()" : "last_insert_rowid()") + ";";


            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", loadUnloadPlace.Id);
                parameters[1] = this._currentDb.CreateParameter("@p_description", loadUnloadPlace.Description);
                // SyncStamp ignores the entity's value and takes DateTime.Now at the moment of the
                // call.
                parameters[2] = this._currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                parameters[3] = this._currentDb.CreateParameter("@p_city", loadUnloadPlace.City);
                parameters[4] = this._currentDb.CreateParameter("@p_postalCode", loadUnloadPlace.PostalCode);
                parameters[5] = this._currentDb.CreateParameter("@p_country", loadUnloadPlace.Country);
                parameters[6] = this._currentDb.CreateParameter("@p_warehouseId", loadUnloadPlace.WarehouseId);
                parameters[7] = this._currentDb.CreateParameter("@p_latitude", loadUnloadPlace.Latitude);
                parameters[8] = this._currentDb.CreateParameter("@p_longitude", loadUnloadPlace.Longitude);

                // GetDataRow runs the insert and returns the row of the trailing select, whose
                // first column is the new Id. If no row comes back, the entity keeps its previous
                // Id.
                var r = this._currentDb.GetDataRow(sql, parameters);
                if (r != null)
                {
                    loadUnloadPlace.Id = Convert.ToInt32(r[0]);
                }

                // Runs after the new Id is written back, so the extendable-object save receives
                // the entity with that Id. It is called with isNew set to false.
                if (this._currentDb.DbType == DataBaseType.CFSQLCE)
                {
                    new Data.Providers.ExtendableObjectDataProvider<LoadUnloadPlaceBE>(this._currentDb).Save(loadUnloadPlace, false);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// On CFSQLCE the extendable-object save runs before the row update, so if that save
        /// throws, the row is left as it was. SyncStamp is again set to the current time.
        /// </summary>
        private void Update(LoadUnloadPlaceBE loadUnloadPlace)
        {
            DbParameter[] parameters = new DbParameter[9];
            string sql = @"Update LoadUnloadPlace
    Set
        Description = @p_description, SyncStamp = @p_syncStamp, City = @p_city, PostalCode = @p_postalCode, Country = @p_country, WarehouseId = @p_warehouseId, Latitude = @p_latitude, Longitude = @p_longitude
    Where
        Id = @p_id;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", loadUnloadPlace.Id);
                parameters[1] = this._currentDb.CreateParameter("@p_description", loadUnloadPlace.Description);
                parameters[2] = this._currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                parameters[3] = this._currentDb.CreateParameter("@p_city", loadUnloadPlace.City);
                parameters[4] = this._currentDb.CreateParameter("@p_postalCode", loadUnloadPlace.PostalCode);
                parameters[5] = this._currentDb.CreateParameter("@p_country", loadUnloadPlace.Country);
                parameters[6] = this._currentDb.CreateParameter("@p_warehouseId", loadUnloadPlace.WarehouseId);
                parameters[7] = this._currentDb.CreateParameter("@p_latitude", loadUnloadPlace.Latitude);
                parameters[8] = this._currentDb.CreateParameter("@p_longitude", loadUnloadPlace.Longitude);

                if (this._currentDb.DbType == DataBaseType.CFSQLCE)
                {
                    new Data.Providers.ExtendableObjectDataProvider<LoadUnloadPlaceBE>(this._currentDb).Save(loadUnloadPlace, false);
                }

                this._currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Not supported; always throws NotSupportedException.
        /// </summary>
        public void Fill(LoadUnloadPlaceBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Changes only Latitude and Longitude of the LoadUnloadPlace row whose Id equals the given
        /// object's Id, leaving SyncStamp and every other column as they are. Any
        /// IEntityGeoLocalize is accepted, and failures are logged and rethrown.
        /// </summary>
        public void UpdateGeoCoordinates(Entities.IEntityGeoLocalize loadUnloadPlace)
        {
            DbParameter[] parameters = new DbParameter[3];

            string sql = @"Update LoadUnloadPlace 
   Set 
        Latitude = @p_latitude, Longitude = @p_longitude 
    Where 
        Id = @p_id ;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", loadUnloadPlace.Id);
                parameters[1] = this._currentDb.CreateParameter("@p_latitude", loadUnloadPlace.Latitude);
                parameters[2] = this._currentDb.CreateParameter("@p_longitude", loadUnloadPlace.Longitude);

                int r = this._currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

    }
}
