/*
 * Reads and writes rows of the X64Conections table, mapping each one to an X64ConnectionBE. Every
 * command goes through one DbUniversal, chosen at construction: either the shared
 * Db.CurrentDatabase or one passed in. Reads left-join Users to pick up the salesman's name, and
 * every row they return goes through GetFromDataRow. Insert and Update share the parameter list
 * built by GetParameters, and Save chooses between them. Each database call that fails inside a
 * try is logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class X64ConnectionProvider : IEntityProvider<X64ConnectionBE>, IEntityProvider<X64ConnectionBE, string>
    {
        /// <summary>
        /// Database used by every query; it is set once in a constructor and never replaced.
        /// </summary>
        private DbUniversal _currentDb;

        public X64ConnectionProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given database instead of Db.CurrentDatabase.
        /// </summary>
        public X64ConnectionProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        public X64ConnectionBE Get(string KeyId)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and returns 0 for null,
            // so "42" looks up 42.
            return this.Get(Convert.ToInt32(KeyId));
        }

        public X64ConnectionBE Get(int id)
        {
            IDbDataParameter[] p = new IDbDataParameter[] {
                _currentDb.CreateParameter("@p_id", id)
            };

            try
            {
                // The filter matches the IDX64 column, not Id, so Get(7) returns the row whose
                // IDX64 is 7.
                DataRow dr = _currentDb.GetDataRow("select " 
                    + "DB.Id as Id, " 
                    + "DB.IDX64 as IDX64, " 
                    + "DB.IDSalesMan as IDSalesMan, " 
                    + "DB.IsLoged, "
                    + "Users.Name as Name " 
                    + "from X64Conections as DB " 
                    + "left join Users on DB.IDSalesMan = Users.Id "
                    + "Where IDX64 = @p_id;", p);

                // When no row matches, the method returns null rather than throwing.
                return dr == null ? null : X64ConnectionProvider.GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        private static X64ConnectionBE GetFromDataRow(DataRow dr)
        {            
            X64ConnectionBE x64Connection = new X64ConnectionBE();

            // Each property is set only when its column is not DBNull, so missing values keep what
            // the new entity already holds.
            if (!dr.IsNull("Id"))
                x64Connection.Id = Convert.ToInt32(dr["Id"].ToString());
            if (!dr.IsNull("IDX64"))
                x64Connection.IDX64 = Convert.ToInt32(dr["IDX64"].ToString());
            if (!dr.IsNull("IDSalesMan"))
                x64Connection.IDSalesMan = Convert.ToInt32(dr["IDSalesMan"].ToString());
            // Name comes from the left join and is skipped whenever no user matches IDSalesMan.
            if (!dr.IsNull("Name"))
                x64Connection.Name = dr["Name"].ToString();
            if (!dr.IsNull("IsLoged"))
                x64Connection.IsLogged = DbUtil.GetBoolean(dr["IsLoged"]);

            return x64Connection;
        }

        public List<X64ConnectionBE> GetAll()
        {
            List<X64ConnectionBE> x64ConnectionList = new List<X64ConnectionBE>();

            string query = "select " 
                + "DB.Id as Id, " 
                + "DB.IDX64 as IDX64, " 
                + "DB.IDSalesMan as IDSalesMan, " 
                + "DB.IsLoged as IsLoged, " 
                + "Users.Name as Name " 
                + "from X64Conections as DB " 
                + "left join Users on DB.IDSalesMan = Users.Id ;";
            // This call runs before the try block, so a failure here is not logged by this method.
            DataTable dt = _currentDb.GetDataTable(query);

            try
            {
                // A null table gives null, while a table with zero rows gives an empty list.
                if (dt == null) return null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    X64ConnectionBE x64Connection = GetFromDataRow(dt.Rows[i]);
                    x64ConnectionList.Add(x64Connection);
                }

                return x64ConnectionList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Delete(X64ConnectionBE Entity)
        {
            // Deletes by Id only; the entity's other fields are ignored.
            string query = "Delete from X64Conections "
                    + "    Where "
                    + "        id = @p_id;"; 

            IDbDataParameter[] ps = new IDbDataParameter[] {
                _currentDb.CreateParameter("@p_id", Entity.Id)
            };

            try
            {
                // Returns true when at least one row was removed and false when no row had that
                // Id.
                return _currentDb.ExecuteCommand(query, ps) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Save(X64ConnectionBE Entity, bool isNew)
        {
            // When isNew is false, the row matching Entity.Id is updated; otherwise a new row is
            // inserted.
            if(!isNew)
                return this.Update(Entity);

            return this.Insert(Entity);
        }

        public bool Insert(X64ConnectionBE x64Connection)
        {
            IDbDataParameter[] p = this.GetParameters(x64Connection);

            // Id is not in the column list, so the table supplies it, and this method does not
            // write it back to the entity.
            string query = "Insert into X64Conections("
                    + "    IDX64, IDSalesMan, IsLoged "
                    + ")values("
                    + "    @p_iDX64, @p_iDSalesMan, @p_isLoged "
                    + ");";

            try
            {
                return _currentDb.ExecuteCommand(query, p) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(X64ConnectionBE x64Connection)
        {
            IDbDataParameter[] p = this.GetParameters(x64Connection);

            // Overwrites all three columns of the row whose Id matches, and returns false when
            // none matches.
            string query = "Update X64Conections "
                + "    Set "
                + "         IDX64 = @p_iDX64, IDSalesMan = @p_iDSalesMan, IsLoged = @p_isLoged "
                + "     Where "
                + "         Id = @p_id;";

            try
            {
                return _currentDb.ExecuteCommand(query, p) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }    

        private IDbDataParameter[] GetParameters(X64ConnectionBE x64Connection)
        {
            // These parameter names must match the placeholders in both the Insert and Update
            // queries.
            IDbDataParameter[] parameters = new IDbDataParameter[] { 
                
                _currentDb.CreateParameter("@p_id", x64Connection.Id),			
				_currentDb.CreateParameter("@p_iDX64", x64Connection.IDX64),			
				_currentDb.CreateParameter("@p_iDSalesMan", x64Connection.IDSalesMan),	
                _currentDb.CreateParameter("@p_isLoged", x64Connection.IsLogged)
                };
            return parameters;
        }

        public void Fill(X64ConnectionBE Entity)
        {
            throw new NotImplementedException();
        }
    }
}
