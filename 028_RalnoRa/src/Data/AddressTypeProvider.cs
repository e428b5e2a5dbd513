/*
 * Reads and writes AddressType rows through a DbUniversal handle, mapping each row to an
 * AddressType with an Id and a Description. Every query goes through the _currentDb set by a
 * constructor. Reads load the whole table, and lookups by id filter that list in memory. Failures
 * are written to Log and turned into null or false, except the next-id query, which rethrows.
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
    public class AddressTypeProvider : IEntityProvider<RalnoRa.Entities.AddressType>
    {
        /// <summary>
        /// Database handle used by every method; it is set once in a constructor.
        /// </summary>
        private DbUniversal _currentDb;

        public AddressTypeProvider()
        {
            // Copies the Db.CurrentDatabase reference at construction, so a later reassignment of
            // Db.CurrentDatabase does not reach this instance.
            _currentDb = Db.CurrentDatabase;
        }

        public AddressTypeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<RalnoRa.Entities.AddressType> GetAll()
        {
            try
            {
                DataTable dt = _currentDb.GetDataTable("SELECT * FROM AddressType");
                List<AddressType> list = new List<AddressType>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    AddressType item = new AddressType();

                    // Id is read through ToString and then Convert.ToInt32. NULL columns are
                    // skipped, so the new object's defaults remain.
                    if (!row.IsNull("Id")) item.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("Description")) item.Description = row["Description"].ToString();

                    list.Add(item);
                }

                return list;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // A failed query yields null rather than an empty list, so callers must tell the
                // two cases apart.
                return null;
            }
        }

        public bool Delete(RalnoRa.Entities.AddressType Entity)
        {
            DbParameter[] parms = new DbParameter[1];

            string cmdText = "DELETE from AddressType WHERE Id = @p_id;";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                _currentDb.ExecuteCommand(cmdText, parms);

                // Success here only means ExecuteCommand did not throw.
                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return false;
            }
        }

        public bool Delete(int id)
        {
            DbParameter[] parms = new DbParameter[1];

            string cmdText = "DELETE from AddressType WHERE Id = @p_id;";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", id);

                _currentDb.ExecuteCommand(cmdText, parms);

                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return false;
            }
        }

        public bool Save(RalnoRa.Entities.AddressType Entity, bool isNew)
        {
            DbParameter[] parms;
            string cmdText;

            try
            {
                // The insert writes the caller's Id as given, so a new entity needs a unique Id
                // first, for example from GetNextFreeAddressTypeId. The update finds the row by Id
                // and changes only Description.
                if (isNew)
                {
                    parms = new DbParameter[2];

                    // Create Insert SQL
                    cmdText = "INSERT INTO AddressType (Id, Description) values(@p_id, @p_description);";

                    parms[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    parms[1] = _currentDb.CreateParameter("@p_description", Entity.Description);

                    _currentDb.ExecuteCommand(cmdText, parms);
                }
                else
                {
                    parms = new DbParameter[2];

                    // Create Update SQL
                    string sqlCommand = "UPDATE AddressType   SET        Description = @p_description    WHERE         Id = @p_id;";

                    parms[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    parms[1] = _currentDb.CreateParameter("@p_description", Entity.Description);

                    _currentDb.ExecuteCommand(sqlCommand, parms);
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return false;
            }
        }

        public int GetNextFreeAddressTypeId()
        {
            try
            {
                // Max(Id)+1 falls back to 1, so an empty table gives 1 and a highest Id of 7 gives
                // 8.
                DataRow dt = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From AddressType");

                int nextid;
                // If the value cannot be parsed, nextid stays 0 and that 0 is returned.
                int.TryParse(dt[0].ToString(), out nextid);

                return nextid;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // Unlike the other methods, this one logs the error and then rethrows it.
                throw exc;
            }
        }

        public RalnoRa.Entities.AddressType Get(string id)
        {
            // Matches on the Id's string form, so "7" finds Id 7, but "07" finds nothing and Find
            // returns null.
            return GetAll().Find(a => a.Id.ToString() == id);
        }

        public void Fill(RalnoRa.Entities.AddressType Entity)
        {
            // Always throws, so entities must be loaded with Get or GetAll instead.
            throw new System.NotSupportedException();
        }
    }
}
