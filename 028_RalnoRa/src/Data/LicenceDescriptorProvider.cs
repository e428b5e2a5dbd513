/*
 * Reads and writes licence descriptors in the licencerepository table, where each row holds a
 * licence number and the licence text in its data column. Every query runs through the DbUniversal
 * given to the constructor, or the current database when none is given, with values passed as
 * named parameters. Lookups return null when there is no row or no table, and every database error
 * is logged and then rethrown to the caller. Save is told by the caller whether to INSERT or
 * UPDATE; it does not check which applies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;



namespace RalnoRa.Data
{
    public class LicenceDescriptorProvider : IEntityProvider<LicenceDescriptor>
    {
        /// <summary>
        /// Connection for all queries, fixed when the provider is built.
        /// </summary>
        DbUniversal _currentDb;

        public LicenceDescriptorProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public LicenceDescriptorProvider(DbUniversal context)
        {
            _currentDb = context;
        }


        #region Methods

        /// <summary>
        /// Obtiene un LicenceDescriptor.
        /// </summary>
        /// <returns>LicenceDescriptor de la base de datos.</returns>

        public LicenceDescriptor Get(string KeyId)
        {
            DbParameter[] dbParams = new DbParameter[1];
            string query = @"Select 
                        licencenumber, 
                        data
                    From licencerepository
                    Where
                        licencenumber = @p_lic;";

            try
            {

                dbParams[0] = _currentDb.CreateParameter("@p_lic", KeyId);
                // A missing row gives null. A row with NULL data gives an entity whose Data stays
                // null, and LicenceNumber is copied from the argument rather than read from the
                // row.
                var dr = _currentDb.GetDataRow(query, dbParams);

                if (dr != null)
                {
                    var entity = new LicenceDescriptor();
                    entity.LicenceNumber = KeyId;

                    if (!dr.IsNull("data"))
                        entity.Data = dr["data"].ToString();
                    return entity;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }


        }

        /// <summary>
        /// Obtiene todos los LicenceDescriptor.
        /// </summary>
        /// <returns>LicenceDescriptor de la base de datos.</returns>
        public List<LicenceDescriptor> GetAll()
        {
            try
            {
                // Here a NULL data column becomes an empty string, since DBNull.ToString returns
                // "", unlike Get, which leaves Data null.
                DataTable data = _currentDb.GetDataTable(@" Select licencenumber, data From licencerepository;");

                List<LicenceDescriptor> result = new List<LicenceDescriptor>();

                if (data != null)
                {
                    LicenceDescriptor tmp;
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        tmp = new LicenceDescriptor();
                        tmp.LicenceNumber = data.Rows[i]["licencenumber"].ToString();
                        tmp.Data = data.Rows[i]["data"].ToString();

                        result.Add(tmp);
                    }

                    return result;
                }
                else
                {
                    // null, not an empty list, signals that no table came back; an empty table
                    // gives an empty list.
                    return null;
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        public List<string> GetAllNumbers()
        {
            try
            {
                DataTable data = _currentDb.GetDataTable(@" Select licencenumber From licencerepository;");

                List<string> result = new List<string>();

                if (data != null)
                {
                    string tmp;
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        tmp = "";
                        tmp = data.Rows[i]["licencenumber"].ToString();
                        // Rows with NULL or empty licence numbers are dropped, so the list can be
                        // shorter than the table.
                        if (!string.IsNullOrEmpty(tmp))
                        {
                            result.Add(tmp);
                        }

                    }

                    return result;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }



        /// <summary>
        /// Guarda en la base de datos los datos del LicenceDescriptor.
        /// </summary>
        /// <returns>True si la operación fue correcta y false si no lo fue.</returns>
        public bool Save(LicenceDescriptor Entity, bool isNew)
        {
            // isNew alone picks INSERT or UPDATE. Either path returns true whenever ExecuteCommand
            // completes without throwing; its result is not inspected.
            if (isNew)
            {
                DbParameter[] dbParams = new DbParameter[2];
                string query = @"Insert into licencerepository(
    licencenumber, 
    data)
VALUES(
    @p_lic, 
    @p_data); ";

                try
                {
                    dbParams[0] = _currentDb.CreateParameter("@p_lic", Entity.LicenceNumber);
                    dbParams[1] = _currentDb.CreateParameter("@p_data", Entity.Data);

                    _currentDb.ExecuteCommand(query, dbParams);

                    return true;
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    throw ex;
                }
            }
            else
            {
                DbParameter[] dbParams = new DbParameter[2];
                // Only data changes; the licence number is the match key and stays the same.
                string query = @"Update licencerepository
    Set         data = @p_data
     Where         licencenumber = @p_lic;";

                try
                {
                    dbParams[0] = _currentDb.CreateParameter("@p_lic", Entity.LicenceNumber);
                    dbParams[1] = _currentDb.CreateParameter("@p_data", Entity.Data);

                    _currentDb.ExecuteCommand(query, dbParams);

                    return true;
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    throw ex;
                }
            }

        }


        /// <summary>
        /// Elimina de la base de datos el LicenceDescriptor.
        /// </summary>
        /// <returns>True si la operación fue correcta y false si no lo fue.</returns>
        public bool Delete(LicenceDescriptor Entity)
        {
            DbParameter[] dbParams = new DbParameter[1];
            string query = @"Delete from licencerepository
    Where 
        licencenumber = @p_lic;";

            try
            {
                // Rows are matched by licence number only; the entity's Data is not used.
                dbParams[0] = _currentDb.CreateParameter("@p_lic", Entity.LicenceNumber);

                _currentDb.ExecuteCommand(query, dbParams);

                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        public void Fill(LicenceDescriptor Entity)
        {
            // Fill is part of the provider interface but is not offered here; calling it always
            // throws.
            throw new NotSupportedException();
        }

        #endregion
    }

}
