/*
 * Reads and writes equipment records in the equipments table through a DbUniversal context,
 * joining type, brand and model descriptions on read. Get and GetAll both turn rows into objects
 * through GetFromDataRow, which also looks up the owning entity in
 * GlobalVars.GlobalDictionaryEntities and chooses an address for the equipment. Save gives a new
 * record an Id from GetNextFreeId when its Id is 0, then calls Insert or Update, each of which
 * runs inside a transaction on the same context. When the context's DbType is Server, each read,
 * save and delete also goes through ExtendableObjectDataProvider for the same equipment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Newtonsoft.Json;
using System.Data;

namespace RalnoRa.Data
{
    public class EquipmentProvider : IEntityProvider<Equipment>
    {
        /// <summary>
        /// Every query, command and transaction in this provider goes through this context, so
        /// ExtendableObjectDataProvider instances created here get the same context too.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Reads Db.CurrentDatabase once, at construction, so a later change to the current
        /// database does not affect an existing provider.
        /// </summary>
        public EquipmentProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        /// <summary>
        /// Build an entityProvider with a given context. Should be the same as the entity
        /// </summary>
        public EquipmentProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Lookup by string key is not available for equipment: this overload always throws
        /// NotSupportedException, so callers must use the int Id overload.
        /// </summary>
        public Equipment Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The query runs on this provider's database context. Errors are logged and yield null,
        /// the same result as a missing row,
        /// so callers cannot tell the two apart.
        /// </summary>
        public Equipment Get(int id)
        {
            Equipment eq = new Equipment();

            try
            {
                // The LEFT JOINs keep equipment whose type, brand or model key has no matching
                // row, and the joined description columns come back null; GetFromDataRow skips
                // null columns, so those properties keep their defaults.
                string stmt = @" SELECT Id, eq.Description as Description, SerialNumber, IMEI, EntityKeyId,
                              TypeKeyId, eqType.Description AS TypeDescription, eqType.DefaultAccessories AS TypeDefaultAccessories, eqType.DefaultTasks AS TypeDefaultTasks,
                              eq.BrandKeyId AS BrandKeyId, eqBrand.Description AS BrandDescription,
                              ModelKeyId, eqModel.Description AS ModelDescription, AddressIndex, InvoiceNumber, AcquisitionDate, WarrantyEnd,
                              PictureId, ThumbId, Obs
                       From Equipments AS eq
                       LEFT JOIN EquipmentTypes as eqType
                            ON eqType.KeyId = eq.TypeKeyId
                       LEFT JOIN EquipmentBrands as eqBrand
                            ON eqBrand.KeyId = eq.BrandKeyId
                       LEFT JOIN EquipmentModels as eqModel
                            ON eqModel.KeyId = eq.ModelKeyId
                       Where  Id = @p_id;";

                DbParameter[] parameters = new DbParameter[] {
                    _currentDb.CreateParameter("@p_id", id)                     
                };

                DataRow dr = _currentDb.GetDataRow(stmt, parameters);

                // No matching row returns null here, before GetFromDataRow is called.
                if (dr == null) return null;

                eq = GetFromDataRow(dr);

                return eq;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Errors are logged and turned into an empty list, so a failed query and an empty table
        /// give the caller the same result.
        /// </summary>
        public List<Equipment> GetAll()
        {
            try
            {
                string stmt = @" SELECT Id, eq.Description as Description, SerialNumber, IMEI, EntityKeyId,
                              TypeKeyId, eqType.Description AS TypeDescription, eqType.DefaultAccessories AS TypeDefaultAccessories, eqType.DefaultTasks AS TypeDefaultTasks,
                              eq.BrandKeyId AS BrandKeyId, eqBrand.Description AS BrandDescription,
                              ModelKeyId, eqModel.Description AS ModelDescription, AddressIndex, InvoiceNumber, AcquisitionDate, WarrantyEnd,
                              PictureId, ThumbId, Obs
                       From Equipments AS eq
                       LEFT JOIN EquipmentTypes as eqType
                            ON eqType.KeyId = eq.TypeKeyId
                       LEFT JOIN EquipmentBrands as eqBrand
                            ON eqBrand.KeyId = eq.BrandKeyId
                       LEFT JOIN EquipmentModels as eqModel
                            ON eqModel.KeyId = eq.ModelKeyId
                        ;";

                // Without a WHERE clause this reads every equipment row, and each row runs the
                // entity and address lookup in GetFromDataRow (plus a Fill call on Server).
                DataTable dt = _currentDb.GetDataTable(stmt);

                if (dt != null)
                {
                    Equipment eq;

                    List<Equipment> eqs = new List<Equipment>();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        eq = GetFromDataRow(dt.Rows[i]);

                        // GetFromDataRow returns null for a row it fails to map (for example a
                        // PictureId that is not a valid Guid), and such rows are silently left out
                        // of the list.
                        if (eq != null)
                        {
                            eqs.Add(eq);
                        }
                    }

                    return eqs;
                }
                else
                {
                    // A null table is turned into an exception only so that the catch below logs
                    // it and returns an empty list.
                    throw new Exception("Error getting equipment from database");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<Equipment>();
            }
        }

        /// <summary>
        /// Returns true or throws; it never returns false. Only Entity.Id is used to find the row.
        /// </summary>
        public bool Delete(Equipment Entity)
        {
            DbParameter[] parameters = new DbParameter[] {
                    _currentDb.CreateParameter("@p_id", Entity.Id)
            };

            string stmt = @"DELETE from equipments WHERE Id = @p_id;";

            bool result;
            try
            {
                _currentDb.ExecuteCommand(stmt, parameters);

                // The extendable data is removed only after the main row delete has succeeded, and
                // this method opens no transaction around the two steps.
                if (_currentDb.DbType == DbTypes.Server) new ExtendableObjectDataProvider<Equipment>(_currentDb).Delete(Entity);

                result = true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Returns true on success; any failure from Insert or Update is logged again here and
        /// rethrown.
        /// </summary>
        public bool Save(Equipment Entity, bool isNew)
        {
            bool result;

            try
            {
                if (isNew)
                {
                    // A new equipment with a nonzero Id keeps it; only Id 0 gets a generated
                    // value, e.g. with Ids 1..41 in the table the new Id is 42.
                    if (Entity.Id == 0) Entity.Id = GetNextFreeId();

                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }

                result = true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Inserts one row with the entity's current Id; Type, Brand and Model are read without
        /// null checks, so they must be set (GetFromDataRow always creates them).
        /// </summary>
        void Insert(Equipment entity)
        {
            string stmt = @"Insert into equipments
                          (
                              Id, Description, TypeKeyId, BrandKeyId, ModelKeyId, SerialNumber, IMEI, EntityKeyId, AddressIndex, InvoiceNumber, 
                              AcquisitionDate, WarrantyEnd, PictureId, ThumbId, Obs
                          )
                          values
                          (
                              @p_id, @p_description, @p_typeKeyId, @p_brandKeyId, @p_modelKeyId, @p_serialNumber, @p_IMEI, @p_entityKeyId,
                              @p_addressIndex, @p_invoiceNumber, @p_acquisitionDate, @p_warrantyEnd, @p_pictureId, @p_thumbId, @p_Obs
                          );";

            // The transaction is opened before the extendable save so that a failure in either
            // that save or the insert reaches the catch and rolls back.
            _currentDb.StartTransaction();
            try
            {
                DbParameter[] parameters = new DbParameter[] {                    
                    _currentDb.CreateParameter("@p_id", entity.Id),
                    _currentDb.CreateParameter("@p_description", entity.Description),
                    _currentDb.CreateParameter("@p_typeKeyId", entity.Type.KeyId),
                    _currentDb.CreateParameter("@p_brandKeyId", entity.Brand.KeyId),
                    _currentDb.CreateParameter("@p_modelKeyId",  entity.Model.KeyId),
                    _currentDb.CreateParameter("@p_serialNumber", entity.SerialNumber),
                    _currentDb.CreateParameter("@p_IMEI", entity.Imei),
                    _currentDb.CreateParameter("@p_entityKeyId",
                                        entity.Entity == null
                                        ? ""
                                        : string.IsNullOrEmpty(entity.Entity.KeyId) ? "" : entity.Entity.KeyId),
                    _currentDb.CreateParameter("@p_addressIndex", entity.Address == null ? 0 : entity.Address.Index),
                    _currentDb.CreateParameter("@p_invoiceNumber", entity.InvoiceNumber),
                    _currentDb.CreateParameter("@p_acquisitionDate", entity.AcquisitionDate),
                    _currentDb.CreateParameter("@p_warrantyEnd", entity.WarrantyEnd),
                    _currentDb.CreateParameter("@p_pictureId", entity.PictureId),
                    _currentDb.CreateParameter("@p_thumbId", entity.ThumbId),
                    _currentDb.CreateParameter("@p_Obs", entity.Obs)
                };

                // The extendable data is saved before the equipment row itself, with isNew false.
                if (_currentDb.DbType == DbTypes.Server)
                    new ExtendableObjectDataProvider<Equipment>(_currentDb).Save(entity, false);

                _currentDb.ExecuteCommand(stmt, parameters);

                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                // The transaction is rolled back before logging, and the exception is rethrown so
                // Save sees it.
                _currentDb.RollbackTransaction();

                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes every column of the row found by entity.Id; Id is also in the SET list but with
        /// the same value, so it never changes the key.
        /// </summary>
        void Update(Equipment entity)
        {
            string stmt = @"Update equipments
                            Set 
                              Id = @p_id,
                              Description = @p_description, 
                              TypeKeyId = @p_typeKeyId, 
                              BrandKeyId = @p_brandKeyId, 
                              ModelKeyId = @p_modelKeyId, 
                              SerialNumber = @p_serialNumber, 
                              IMEI = @p_IMEI, 
                              EntityKeyId = @p_entityKeyId,
                              AddressIndex = @p_addressIndex,
                              InvoiceNumber = @p_invoiceNumber, 
                              AcquisitionDate = @p_acquisitionDate, 
                              WarrantyEnd = @p_warrantyEnd,
                              PictureId = @p_pictureId, 
                              ThumbId = @p_thumbId,
                              Obs = @p_obs  
                          Where 
                              Id = @p_id
                            ;";

            _currentDb.StartTransaction();
            try
            {
                DbParameter[] parameters = new DbParameter[] {                    
                    _currentDb.CreateParameter("@p_id", entity.Id),
                    _currentDb.CreateParameter("@p_description", entity.Description),
                    _currentDb.CreateParameter("@p_typeKeyId", entity.Type.KeyId),
                    _currentDb.CreateParameter("@p_brandKeyId", entity.Brand.KeyId),
                    _currentDb.CreateParameter("@p_modelKeyId",  entity.Model.KeyId),
                    _currentDb.CreateParameter("@p_serialNumber", entity.SerialNumber),
                    _currentDb.CreateParameter("@p_IMEI", entity.Imei),
                    _currentDb.CreateParameter("@p_entityKeyId",
                                        entity.Entity == null
                                        ? ""
                                        : string.IsNullOrEmpty(entity.Entity.KeyId) ? "" : entity.Entity.KeyId),
                    _currentDb.CreateParameter("@p_addressIndex", entity.Address == null ? 0 : entity.Address.Index),
                    _currentDb.CreateParameter("@p_invoiceNumber", entity.InvoiceNumber),
                    _currentDb.CreateParameter("@p_acquisitionDate", entity.AcquisitionDate),
                    _currentDb.CreateParameter("@p_warrantyEnd", entity.WarrantyEnd),
                    _currentDb.CreateParameter("@p_pictureId", entity.PictureId),
                    _currentDb.CreateParameter("@p_thumbId", entity.ThumbId),
                    _currentDb.CreateParameter("@p_Obs", entity.Obs)
                };

                // As in Insert, the extendable save runs first, inside the open transaction,
                // before the row update.
                if (_currentDb.DbType == DbTypes.Server)
                    new ExtendableObjectDataProvider<Equipment>(_currentDb).Save(entity, false);

                _currentDb.ExecuteCommand(stmt, parameters);

                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Filling an existing object is not available for equipment; this always throws
        /// NotSupportedException.
        /// </summary>
        public void Fill(Equipment Entity)
        {
            throw new NotSupportedException();
        }

        #region Methods

        /// <summary>
        /// Maps one joined row to a new Equipment, skipping null columns; any exception, including
        /// a null row, is logged and gives null, which Get and GetAll treat as no result.
        /// </summary>
        Equipment GetFromDataRow(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    Equipment eq = new Equipment();

                    if (!dr.IsNull("Id"))
                    {
                        eq.Id = Convert.ToInt32(dr["Id"]);
                    }

                    if (!dr.IsNull("Description"))
                    {
                        eq.Description = dr["Description"].ToString();
                    }

                    if (!dr.IsNull("SerialNumber"))
                    {
                        eq.SerialNumber = dr["SerialNumber"].ToString();
                    }

                    if (!dr.IsNull("IMEI"))
                    {
                        eq.Imei = dr["IMEI"].ToString();
                    }

                    // Type, Brand and Model are always created even when their key columns are
                    // null, so later code can read their KeyId without a null check.
                    eq.Type = new EquipmentType();
                    if (!dr.IsNull("TypeKeyId"))
                    {
                        eq.Type.KeyId = dr["TypeKeyId"].ToString();
                    }

                    if (!dr.IsNull("TypeDescription"))
                    {
                        eq.Type.Description = dr["TypeDescription"].ToString();
                    }

                    // The type's default accessories and tasks are stored as JSON text and
                    // deserialized into ObservableCollections; invalid JSON throws and makes the
                    // whole row map to null.
                    if (!dr.IsNull("TypeDefaultAccessories"))
                    {
                        eq.Type.DefaultAccessories = JsonConvert.DeserializeObject<ObservableCollection<Accessory>>(dr["TypeDefaultAccessories"].ToString());
                    }

                    if (!dr.IsNull("TypeDefaultTasks"))
                    {
                        eq.Type.DefaultTasks = JsonConvert.DeserializeObject<ObservableCollection<InterventionTask>>(dr["TypeDefaultTasks"].ToString());
                    }

                    eq.Brand = new EquipmentBrand();
                    if (!dr.IsNull("BrandKeyId"))
                    {
                        eq.Brand.KeyId = dr["BrandKeyId"].ToString();
                    }

                    if (!dr.IsNull("BrandDescription"))
                    {
                        eq.Brand.Description = dr["BrandDescription"].ToString();
                    }

                    eq.Model = new EquipmentModel();
                    if (!dr.IsNull("ModelKeyId"))
                    {
                        eq.Model.KeyId = dr["ModelKeyId"].ToString();
                    }

                    if (!dr.IsNull("Modeldescription"))
                    {
                        eq.Model.Description = dr["Modeldescription"].ToString();
                    }

                    // Address is only set when the equipment has an EntityKeyId; otherwise it
                    // stays at its default.
                    if (!dr.IsNull("EntityKeyId"))
                    {
                        eq.Entity = new Entity();
                        string keyid = dr["EntityKeyId"].ToString();
                        // A key that is not in the global dictionary leaves a blank new Entity; a
                        // found one is cloned so changes to the equipment's entity do not reach
                        // the shared dictionary object.
                        if (GlobalVars.GlobalDictionaryEntities.ContainsKey(keyid))
                        {
                            eq.Entity = GlobalVars.GlobalDictionaryEntities[keyid].Clone();
                        }
                        if (!dr.IsNull("AddressIndex"))
                        {
                            int addrIndex = Convert.ToInt32(dr["AddressIndex"]);
                            EntityAddress foundAddress = null;

                            // An index above 0 selects the entity address whose Id equals it; e.g.
                            // AddressIndex 3 with an address Id 3 gives that address with Index 3.
                            if (addrIndex > 0)
                            {
                                foundAddress = eq.Entity.AddressList.FirstOrDefault(x => x.Id == addrIndex);
                                if (foundAddress != null)
                                {
                                    eq.Address = foundAddress.ToAddress();
                                    eq.Address.Index = addrIndex;
                                }
                            }
                            // An index of 0 or less, or one with no matching address, falls back
                            // to the entity's own address fields with Index -1 marking this
                            // fallback.
                            if (foundAddress == null)
                            {
                                eq.Address = new Address();
                                eq.Address.Index = -1;
                                eq.Address.Line1 = eq.Entity.Address;
                                eq.Address.PostalCode = eq.Entity.PostalCode;
                                eq.Address.City = eq.Entity.City;
                                eq.Address.StateOrProvince = eq.Entity.State;
                                eq.Address.Country = eq.Entity.Country;
                            }
                        }
                    }

                    if (!dr.IsNull("InvoiceNumber"))
                    {
                        eq.InvoiceNumber = dr["InvoiceNumber"].ToString();
                    }

                    if (!dr.IsNull("AcquisitionDate"))
                    {
                        eq.AcquisitionDate = Convert.ToDateTime(dr["AcquisitionDate"]);
                    }

                    if (!dr.IsNull("WarrantyEnd"))
                    {
                        eq.WarrantyEnd = Convert.ToDateTime(dr["WarrantyEnd"]);
                    }

                    // An empty string is treated like null; any other text must parse as a Guid or
                    // the row maps to null.
                    if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                    {
                        eq.PictureId = new Guid(dr["PictureId"].ToString());
                    }

                    if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                    {
                        eq.ThumbId = new Guid(dr["ThumbId"].ToString());
                    }

                    if (!dr.IsNull("Obs"))
                    {
                        eq.Obs = dr["Obs"].ToString();
                    }

                    // On a Server database the extendable data is loaded into the mapped object
                    // after all fixed columns are set.
                    if (_currentDb.DbType == DbTypes.Server)
                        new ExtendableObjectDataProvider<Equipment>(_currentDb).Fill(ref eq);

                    return eq;
                }
                else
                {
                    // Thrown only so the catch below logs the null row and returns null.
                    throw new Exception("Equipment not found");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns one more than the highest Id, or 1 when the table is empty; any failure,
        /// including an unparseable result, gives 0.
        /// </summary>
        public int GetNextFreeId()
        {
            int result;
            try
            {
                string stmt = @" Select 
                            ifnull( Max(Id) + 1,1) as Counter 
                       From 
                            equipments
                       ;";

                DataRow dr = _currentDb.GetDataRow(stmt);

                // When parsing fails, TryParse sets result to 0.
                int.TryParse(dr[0].ToString(), out result);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                result = 0;
            }

            return result;
        }

        #endregion
    }
}
