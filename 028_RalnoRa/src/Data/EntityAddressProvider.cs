/*
 * Maps rows of the EntityAddresses table to EntityAddress objects and back, sending every
 * statement through the DbUniversal held in _currentDb. Reads build a parameterized SELECT and
 * copy each non-null column onto a new object. Integer columns are parsed from their text form,
 * and all other columns are kept as strings. Save either inserts and reads back the generated key,
 * or updates the row by Id. Most methods log any exception with Log.Write and then rethrow it, so
 * callers still see the failure.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using Newtonsoft.Json;
using System.Data.Common;

namespace RalnoRa.Data
{
    public class EntityAddressProvider : IEntityProvider<EntityAddress>
    {
        /// <summary>
        /// The database wrapper every query here goes through; it is fixed at construction and
        /// never reassigned.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Binds to the value Db.CurrentDatabase returns at construction time, not to whatever it
        /// returns when a query later runs.
        /// </summary>
        public EntityAddressProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public EntityAddressProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Returns null when GetDataRow finds no row for the id. Columns that are NULL leave the
        /// matching property at its default.
        /// </summary>
        public EntityAddress Get(int id)
        {
            EntityAddress ea;
            DataRow dr;

            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_id", id)
            };

            string sql = "SELECT " +
                         " AddressType, EntityType, EntityKeyId, AddressLine1, AddressLine2, City, State, PostalCode, Country, " +
                         "Latitude, Longitude " +
                         " FROM EntityAddresses " +
                         "WHERE Id = @p_id";
            try
            {
                dr = _currentDb.GetDataRow(sql, dbParams );
                if (dr != null)
                {
                    ea = new EntityAddress();
                    // The Id column is not in the SELECT list, so the argument is copied instead.
                    ea.Id = id;
                    // The value goes through its text form, so a stored 2 becomes "2" and then 2.
                    // Non-numeric text throws a FormatException, which the catch below logs and
                    // rethrows.
                    if (!dr.IsNull("AddressType")) ea.AddressType = Convert.ToInt32(dr["AddressType"].ToString());
                    // The integer is cast to the enum with no range check, so a number that
                    // AddressEntityType does not define still becomes an enum value.
                    if (!dr.IsNull("EntityType")) ea.EntityType = (AddressEntityType)Convert.ToInt32(dr["EntityType"].ToString());
                    if (!dr.IsNull("EntityKeyId")) ea.EntityKeyId = dr["EntityKeyId"].ToString();
                    if (!dr.IsNull("AddressLine1")) ea.AddressLine1 = dr["AddressLine1"].ToString();
                    if (!dr.IsNull("AddressLine2")) ea.AddressLine2 = dr["AddressLine2"].ToString();
                    if (!dr.IsNull("City")) ea.City = dr["City"].ToString();
                    if (!dr.IsNull("State")) ea.State = dr["State"].ToString();
                    if (!dr.IsNull("PostalCode")) ea.PostalCode = dr["PostalCode"].ToString();
                    if (!dr.IsNull("Country")) ea.Country = dr["Country"].ToString();
                    // Latitude and Longitude are stored as strings on the entity, whatever the
                    // column type is.
                    if (!dr.IsNull("Latitude")) ea.Latitude = dr["Latitude"].ToString();
                    if (!dr.IsNull("Longitude")) ea.Longitude = dr["Longitude"].ToString();

                    return ea;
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
        /// Looks up an existing row with the same content and returns its Id, or -1 when GetDataRow
        /// gives no row. State, Latitude and Longitude are not compared, so two addresses that
        /// differ only in those columns count as the same. When several rows match, the Id of the
        /// row GetDataRow returns is used.
        /// </summary>
        public int Exists(EntityAddress address)
        {
            DataRow dr;

            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_AddressType",address.AddressType ),
                _currentDb.CreateParameter("@p_EntityType",address.EntityType ),
                _currentDb.CreateParameter("@p_EntityKeyId", address.EntityKeyId ),
                _currentDb.CreateParameter("@p_AddressLine1", address.AddressLine1 ),
                _currentDb.CreateParameter("@p_AddressLine2", address.AddressLine2 ),
                _currentDb.CreateParameter("@p_City", address.City ),
                _currentDb.CreateParameter("@p_PostalCode",address.PostalCode ),
                _currentDb.CreateParameter("@p_Country",address.Country )
            };

            string sql = "SELECT " +
                         " Id " +
                         " FROM EntityAddresses " +
                         "WHERE " +
                         "AddressType = @p_AddressType " +
                         "AND EntityType = @p_EntityType " +
                         "AND EntityKeyId = @p_EntityKeyId " +
                         "AND AddressLine1 = @p_AddressLine1 " +
                         "AND AddressLine2 = @p_AddressLine2 " +
                         "AND City = @p_City " +
                         "AND PostalCode = @p_PostalCode " +
                         "AND Country = @p_Country";
            try
            {
                dr = _currentDb.GetDataRow(sql, dbParams);
                if (dr != null)
                {

                    return Convert.ToInt32(dr["Id"]);
                }
                return -1;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike Get(int), this reads Id from each row, because SELECT * includes it. An empty
        /// table gives an empty list.
        /// </summary>
        public List<EntityAddress> GetAll()
        {
            try
            {
                DataTable dt;
                List<EntityAddress> colEas;
                EntityAddress ea;
                DataRow dr;
                String sql;

                sql = "SELECT * FROM EntityAddresses";
                dt = _currentDb.GetDataTable(sql);

                colEas = new List<EntityAddress>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ea = new EntityAddress();
                    dr = dt.Rows[i];
                    // Id is read without a null check, unlike the other columns, so every row is
                    // expected to have one.
                    ea.Id = Convert.ToInt32(dr["Id"].ToString());
                    if (!dr.IsNull("AddressType")) ea.AddressType = Convert.ToInt32(dr["AddressType"].ToString());
                    if (!dr.IsNull("EntityType")) ea.EntityType = (AddressEntityType)Convert.ToInt32(dr["EntityType"].ToString());
                    if (!dr.IsNull("EntityKeyId")) ea.EntityKeyId = dr["EntityKeyId"].ToString();
                    if (!dr.IsNull("AddressLine1")) ea.AddressLine1 = dr["AddressLine1"].ToString();
                    if (!dr.IsNull("AddressLine2")) ea.AddressLine2 = dr["AddressLine2"].ToString();
                    if (!dr.IsNull("City")) ea.City = dr["City"].ToString();
                    if (!dr.IsNull("State")) ea.State = dr["State"].ToString();
                    if (!dr.IsNull("PostalCode")) ea.PostalCode = dr["PostalCode"].ToString();
                    if (!dr.IsNull("Country")) ea.Country = dr["Country"].ToString();
                    if (!dr.IsNull("Latitude")) ea.Latitude = dr["Latitude"].ToString();
                    if (!dr.IsNull("Longitude")) ea.Longitude = dr["Longitude"].ToString();

                    colEas.Add(ea);
                }

                return colEas;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The enum is written into the SQL as its integer inside quotes, so a value of 3 produces
        /// "... Where EntityType = '3';". The tabs act as whitespace between the keywords.
        /// </summary>
        public List<EntityAddress> GetAllEntityAddressesByEntityType(AddressEntityType _addressEntityType)
        {
            try
            {
                DataTable dt;
                List<EntityAddress> colEas;
                EntityAddress ea;
                DataRow dr;
                String sql;

                sql = "SELECT * FROM EntityAddresses" +
                        "\tWhere\t\tEntityType = '" + ((int)_addressEntityType).ToString() + "';";
                dt = _currentDb.GetDataTable(sql);

                colEas = new List<EntityAddress>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ea = new EntityAddress();
                    dr = dt.Rows[i];
                    ea.Id = Convert.ToInt32(dr["Id"].ToString());
                    if (!dr.IsNull("AddressType")) ea.AddressType = Convert.ToInt32(dr["AddressType"].ToString());
                    if (!dr.IsNull("EntityType")) ea.EntityType = (AddressEntityType)Convert.ToInt32(dr["EntityType"].ToString());
                    if (!dr.IsNull("EntityKeyId")) ea.EntityKeyId = dr["EntityKeyId"].ToString();
                    if (!dr.IsNull("AddressLine1")) ea.AddressLine1 = dr["AddressLine1"].ToString();
                    if (!dr.IsNull("AddressLine2")) ea.AddressLine2 = dr["AddressLine2"].ToString();
                    if (!dr.IsNull("City")) ea.City = dr["City"].ToString();
                    if (!dr.IsNull("State")) ea.State = dr["State"].ToString();
                    if (!dr.IsNull("PostalCode")) ea.PostalCode = dr["PostalCode"].ToString();
                    if (!dr.IsNull("Country")) ea.Country = dr["Country"].ToString();
                    if (!dr.IsNull("Latitude")) ea.Latitude = dr["Latitude"].ToString();
                    if (!dr.IsNull("Longitude")) ea.Longitude = dr["Longitude"].ToString();

                    colEas.Add(ea);
                }

                return colEas;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only Entity.Id is used. It returns true whenever the command does not throw, including
        /// when no row had that Id.
        /// </summary>
        public bool Delete(EntityAddress Entity)
        {
            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_id", Entity.Id)
            };

            String sql = "DELETE from EntityAddresses WHERE Id = @p_id;";

            try
            {
                _currentDb.ExecuteCommand(sql, dbParams);
                return true;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Writes the map coordinates of an address (the row whose Id is entity.Id).
        /// </summary>
        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            // Only Latitude, Longitude and Id are read from the entity. There is no try/catch
            // here, so a failure reaches the caller without being logged.
            _currentDb.ExecuteCommand("UPDATE EntityAddresses SET Latitude = @p_lat, Longitude = @p_lon WHERE Id = @p_id;",
                _currentDb.CreateParameter("@p_lat", entity.Latitude),
                _currentDb.CreateParameter("@p_lon", entity.Longitude),
                _currentDb.CreateParameter("@p_id", entity.Id));
        }

        /// <summary>
        /// When isNew is true, this inserts a row and writes the generated key back into Entity.Id.
        /// Otherwise it overwrites every column of the row whose Id is Entity.Id. The update branch
        /// returns true whenever the command does not throw.
        /// </summary>
        public bool Save(EntityAddress Entity, bool isNew)
        {
            string sql;
            DbParameter[] dbParams;
            DataRow dr;

            try
            {
                if (isNew == true)
                {
                    // A null AddressLine1, City or PostalCode is sent as an empty string. The
                    // other text fields are passed as they are, so they can stay null.
                    dbParams = new DbParameter[]{
                        _currentDb.CreateParameter("@p_addressType", Entity.AddressType),
                        _currentDb.CreateParameter("@p_entityType", Entity.EntityType),
                        _currentDb.CreateParameter("@p_entityKeyId", Entity.EntityKeyId),
                        _currentDb.CreateParameter("@p_addressLine1", Entity.AddressLine1 ?? string.Empty),
                        _currentDb.CreateParameter("@p_addressLine2", Entity.AddressLine2),
                        _currentDb.CreateParameter("@p_city", Entity.City ?? string.Empty),
                        _currentDb.CreateParameter("@p_state", Entity.State),
                        _currentDb.CreateParameter("@p_postalCode", Entity.PostalCode ?? string.Empty),
                        _currentDb.CreateParameter("@p_country", Entity.Country),
                        _currentDb.CreateParameter("@p_latitude", Entity.Latitude),
                        _currentDb.CreateParameter("@p_longitude", Entity.Longitude)
                    };

                    // The second statement in the batch returns the id of the row just inserted on
                    // this connection, which is taken as its Id.
                    sql = "INSERT INTO EntityAddresses " +
                                "(AddressType, EntityType, EntityKeyId, AddressLine1, AddressLine2, City, State, PostalCode, Country, " +
                                "Latitude, Longitude) " +
                                "values(@p_addressType, @p_entityType, @p_entityKeyId, @p_addressLine1, @p_addressLine2, @p_city, @p_state, " +
                                "@p_postalCode, @p_country, @p_latitude, @p_longitude); select " + (_currentDb.DbType == (int)DataBaseType.MYSQL ? "LAST_INSERT_ID()" : "last_insert_rowid()") + ";";
                    // The row comes from the trailing select, and its first column is the new key.
                    // The function is chosen by DbType: MYSQL uses LAST_INSERT_ID(), and any other
                    // value uses last_insert_rowid().
                    dr = _currentDb.GetDataRow(sql, dbParams);

                    if (dr != null)
                    {
                        Entity.Id = Convert.ToInt32(dr[0]);
                        return true;
                    }
                    else
                    {
                        // With no row back, the entity is left with Id 0 and false is returned, so
                        // callers can tell the key was not obtained.
                        Entity.Id = 0;
                        return false;
                    }
                }

                else
                {
                    // @p_id comes first and is used only in the WHERE clause. The null-to-empty
                    // rules match the insert branch.
                    dbParams = new DbParameter[]{
                        _currentDb.CreateParameter("@p_id", Entity.Id),
                        _currentDb.CreateParameter("@p_addressType", Entity.AddressType),
                        _currentDb.CreateParameter("@p_entityType", Entity.EntityType),
                        _currentDb.CreateParameter("@p_entityKeyId", Entity.EntityKeyId),
                        _currentDb.CreateParameter("@p_addressLine1", Entity.AddressLine1 ?? string.Empty),
                        _currentDb.CreateParameter("@p_addressLine2", Entity.AddressLine2),
                        _currentDb.CreateParameter("@p_city", Entity.City ?? string.Empty),
                        _currentDb.CreateParameter("@p_state", Entity.State),
                        _currentDb.CreateParameter("@p_postalCode", Entity.PostalCode ?? string.Empty),
                        _currentDb.CreateParameter("@p_country", Entity.Country),
                        _currentDb.CreateParameter("@p_latitude", Entity.Latitude),
                        _currentDb.CreateParameter("@p_longitude", Entity.Longitude)
                    };

                    sql = "UPDATE EntityAddresses" +
                                "   SET        " +
                                "AddressType = @p_addressType, " +
                                "EntityType = @p_entityType, " +
                                "EntityKeyId = @p_entityKeyId, " +
                                "AddressLine1 = @p_addressLine1, " +
                                "AddressLine2 = @p_addressLine2, " +
                                "City = @p_city, " +
                                "State = @p_state, " +
                                "PostalCode = @p_postalCode, " +
                                "Country = @p_country, " +
                                "Latitude = @p_latitude, " +
                                "Longitude = @p_longitude" +
                                "    WHERE         " +
                                "Id = @p_id;";

                    // The number of affected rows is not checked, so an Id with no row still
                    // returns true.
                    _currentDb.ExecuteCommand(sql, dbParams);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// A null, non-numeric or out-of-range string returns null without querying. For example,
        /// "42" calls Get(42), while "4x" returns null.
        /// </summary>
        public EntityAddress Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        /// <summary>
        /// Filling an existing object is not supported, and any call throws.
        /// </summary>
        public void Fill(EntityAddress Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
