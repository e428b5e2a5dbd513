/*
 * Reads and writes account headings in the Accountheadings table through a DbUniversal database
 * object that every method shares. Rows are turned into AccountHeadingBE objects, and NULL or
 * empty columns leave the matching property at its default. Save sends new entities to Insert and
 * existing ones to Update. When the database is SQLite, Insert, Update and Delete also pass the
 * entity to ExtendableObjectDataProvider before running their own SQL. Each method that talks to
 * the database logs any exception through Log.Write and rethrows it, so callers see every failure.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using System.Security.Cryptography;

namespace RalnoRa.Data
{
    public class AccountHeadingProvider : RalnoRa.Data.IEntityProvider<AccountHeadingBE>
    {
        /// <summary>
        /// The database every query in this class runs against, set once by a constructor and never
        /// replaced.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Takes Db.CurrentDatabase as it is when this object is built, so a later change there
        /// does not affect this instance.
        /// </summary>
        public AccountHeadingProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the caller pick the database, for example one other than Db.CurrentDatabase.
        /// </summary>
        public AccountHeadingProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider implementation

        /// <summary>
        /// Fetches one heading by numeric id, or returns null when the database gives back no row.
        /// </summary>
        public AccountHeadingBE Get(int id)
        {
            const string sql = @"Select  Id, Description, Name, PictureId, ThumbId, DefaultBalanceType    From Accountheadings " +
                                "    Where " +
                                "        Id = @p_Id;";

            try
            {

                var dbParameters = new DbParameter[1];
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", id);

                DataRow dr = _currentDb.GetDataRow(sql, dbParameters);
                // A null row means no heading has this id, and the caller gets null instead of an
                // exception.
                if (dr != null)
                {
                    var result = new AccountHeadingBE();

                    // Id comes from the argument, not the row, because the WHERE clause makes them
                    // equal.
                    result.Id = id;
                    if (!dr.IsNull("Description"))
                    {
                        result.Description = dr["Description"].ToString();
                    }
                    if (!dr.IsNull("Name"))
                    {
                        result.Name = dr["Name"].ToString();
                    }                    
                    // The column is parsed as a Guid only when it is not NULL and its text is not
                    // empty, so an empty string leaves PictureId at its default. Text that is not
                    // a valid Guid makes the Guid constructor throw, and the catch below logs and
                    // rethrows that error.
                    if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                    {
                        result.PictureId = new Guid(dr["PictureId"].ToString());                        
                    }
                    if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                    {
                        result.ThumbId = new Guid(dr["ThumbId"].ToString());
                    }
                    if (!dr.IsNull("DefaultBalanceType"))
                    {
                        // The value is turned into text and then parsed, so a stored 2 becomes the
                        // integer 2.
                        result.DefaultBalanceType = Convert.ToInt32(dr["DefaultBalanceType"].ToString());                        
                    }
                    return result;
                }
                else return null;
            }
            catch (Exception ex)
            {
                // The error is logged before it is rethrown, so the caller still has to handle it.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads every heading sorted by Id. An empty table gives an empty list, and a null
        /// DataTable gives null.
        /// </summary>
        public List<AccountHeadingBE> GetAll()
        {
            var result = new List<AccountHeadingBE>();
            string sql = @"Select Id, Description, Name, PictureId, ThumbId, DefaultBalanceType  From Accountheadings " +
                         " Order By Id ;";

            DataTable data = new DataTable();
            try
            {
                data = _currentDb.GetDataTable(sql);
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        var accountHeading = new AccountHeadingBE();
                        // Id is converted with no NULL check, unlike the other columns, which are
                        // read only when present.
                        accountHeading.Id = Convert.ToInt32(data.Rows[i]["Id"].ToString());
                        if (!data.Rows[i].IsNull("Description"))
                        {
                            accountHeading.Description = data.Rows[i]["Description"].ToString();
                        }                        
                        if (!data.Rows[i].IsNull("Name"))
                        {
                            accountHeading.Name = data.Rows[i]["Name"].ToString();
                        }
                        if (!data.Rows[i].IsNull("PictureId") && !string.IsNullOrEmpty(data.Rows[i]["PictureId"].ToString()))
                        {
                            accountHeading.PictureId = new Guid(data.Rows[i]["PictureId"].ToString());                           
                        }
                        if (!data.Rows[i].IsNull("ThumbId") && !string.IsNullOrEmpty(data.Rows[i]["ThumbId"].ToString()))
                        {
                            accountHeading.ThumbId = new Guid(data.Rows[i]["ThumbId"].ToString());
                        }
                        if (!data.Rows[i].IsNull("DefaultBalanceType"))
                        {
                            accountHeading.DefaultBalanceType = Convert.ToInt32(data.Rows[i]["DefaultBalanceType"].ToString());
                        }
                        result.Add(accountHeading);
                    }
                    return result;
                }
                else return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the heading whose Id matches the entity. It returns true on success and throws
        /// on failure, so it never returns false.
        /// </summary>
        public bool Delete(AccountHeadingBE accountHeading)
        {
            const string sqlDelete = "Delete from Accountheadings    Where        Id = @p_Id;";

            try
            {
                var dbParameters = new DbParameter[1];
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", accountHeading.Id);

                // On SQLite the extension data for this entity is deleted first, and the
                // Accountheadings row is removed after it.
                if (_currentDb.DbType == DatabaseType.SQLite)
                {
                    //Para eliminar el/los dummyfields
                    ExtendableObjectDataProvider<AccountHeadingBE> EDP = new ExtendableObjectDataProvider<AccountHeadingBE>(_currentDb);
                    EDP.Delete(accountHeading);
                }                
                // The result of the command is not checked, so deleting an id that does not exist
                // still returns true.
                _currentDb.ExecuteCommand(sqlDelete, dbParameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// isNew picks the SQL. true runs an INSERT with the caller's Id, and false runs an UPDATE
        /// on the existing row with that Id.
        /// </summary>
        public bool Save(AccountHeadingBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }
                // Any failure has already thrown by this point, so a finished Save always returns
                // true.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes a new row using the Id already on the entity. Nothing here assigns one, so the
        /// caller must set it, for example from GetNextFreeAccountHeadingId.
        /// </summary>
        private void Insert(AccountHeadingBE accountHeading)
        {
            const string sqlInsert = @"Insert into Accountheadings( " +
                                     "   Id, Description, Name, PictureId, ThumbId, DefaultBalanceType " +
                                     ")values( " +
                                     "  @p_Id, @p_Description, @p_Name, @p_pictureId, @p_thumbId, @p_defaultBalanceType " +
                                     ");";

            try
            {

                // The six parameters follow the order of the placeholders in sqlInsert, and each
                // entity value is passed as it is.
                var dbParameters = new DbParameter[6];
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", accountHeading.Id);
                dbParameters[1] = _currentDb.CreateParameter("@p_Description", accountHeading.Description);
                dbParameters[2] = _currentDb.CreateParameter("@p_Name", accountHeading.Name);
                dbParameters[3] = _currentDb.CreateParameter("@p_pictureId", accountHeading.PictureId);
                dbParameters[4] = _currentDb.CreateParameter("@p_thumbId", accountHeading.ThumbId);
                dbParameters[5] = _currentDb.CreateParameter("@p_defaultBalanceType", accountHeading.DefaultBalanceType);

                // On SQLite the extension data is saved before the main row is inserted.
                // ForceInsert is false even though this is an insert.
                if (_currentDb.DbType == DatabaseType.SQLite)
                {
                    ExtendableObjectDataProvider<AccountHeadingBE> EDP = new ExtendableObjectDataProvider<AccountHeadingBE>(_currentDb);
                    EDP.Save(accountHeading, ForceInsert: false);
                }

                _currentDb.ExecuteCommand(sqlInsert, dbParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every column of the row whose Id matches the entity.
        /// </summary>
        private void Update(AccountHeadingBE accountHeading)
        {
            // Id is set to the same value used in WHERE, so the key of the row never changes.
            const string sqlUpdate = "Update Accountheadings " +
                                     "   Set " +
                                     "   Id = @p_Id, Description = @p_Description, Name = @p_Name, PictureId = @p_pictureId, " +
                                     "   ThumbId = @p_thumbId, DefaultBalanceType = @p_defaultBalanceType  " +
                                     "  Where " +
                                     "        Id = @p_Id;";
            
            try
            {

                var dbParameters = new DbParameter[6];
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", accountHeading.Id);
                dbParameters[1] = _currentDb.CreateParameter("@p_Description", accountHeading.Description);
                dbParameters[2] = _currentDb.CreateParameter("@p_Name", accountHeading.Name);
                dbParameters[3] = _currentDb.CreateParameter("@p_pictureId", accountHeading.PictureId);
                dbParameters[4] = _currentDb.CreateParameter("@p_thumbId", accountHeading.ThumbId);
                dbParameters[5] = _currentDb.CreateParameter("@p_defaultBalanceType", accountHeading.DefaultBalanceType);
                
                if (_currentDb.DbType == DatabaseType.SQLite)
                {
                    ExtendableObjectDataProvider<AccountHeadingBE> EDP = new ExtendableObjectDataProvider<AccountHeadingBE>(_currentDb);
                    EDP.Save(accountHeading, ForceInsert: false);
                }

                // The number of rows affected is not read, so updating an id with no row fails
                // silently.
                _currentDb.ExecuteCommand(sqlUpdate, dbParameters);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
        
        /// <summary>
        /// Returns one more than the largest Id, or 1 when the table is empty. For ids 1, 2 and 5
        /// it returns 6. The value is only read here, nothing is reserved, and the caller's Insert
        /// is what uses it.
        /// </summary>
        public int GetNextFreeAccountHeadingId()
        {
            try
            {
                // MAX over an empty table gives NULL, and ifnull turns it into 1.
                var data = _currentDb.GetDataRow("Select ifnull( Max(Id) + 1,1) as Counter From Accountheadings");
                int counter;
                // The result of TryParse is ignored, so text that does not parse leaves counter at
                // 0, and 0 is returned.
                int.TryParse(data[0].ToString(), out counter);
                return counter;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Solo chequea esta tabla y no todos los documentos con cuenta corriente!
        /// </summary>
        public bool HasDocumentsAssociated(int creationAccountId)
        {
            // Counts only BusinessAccountLedger rows that reference the heading. Any error,
            // including a bad connection, is logged and rethrown.
            try
            {
                var dbParameters = new DbParameter[1];
                dbParameters[0] = _currentDb.CreateParameter("@p_Id", creationAccountId);

                // The subquery picks the matching ledger rows, and the outer query counts them, so
                // exactly one row with one value comes back.
                string sql = " select Count(Id) from "+
                             " (" +
                             " select Id from BusinessAccountLedger where AccountHeadingId = @p_Id" +
                             " ) as tab";

                DataRow data = _currentDb.GetDataRow(sql, dbParameters);
                int r = Convert.ToInt32(data[0].ToString());
                // Any count above zero means the heading is in use. A count of 3 returns true, and
                // 0 returns false.
                if (r == 0)
                {
                    return false;
                }
                else return true;
            }
            catch(Exception ex) 
            {
                Log.Write(ex);
                throw ex;
            }
        }

       /// <summary>
       /// Parses the text id and looks it up. "42" calls Get(42), while "abc", an empty string or
       /// null returns null without querying.
       /// </summary>
       public AccountHeadingBE Get(string id)
       {
           int number;
           return int.TryParse(id, out number) ? Get(number) : null;
       }

       /// <summary>
       /// Always throws NotSupportedException, so callers cannot fill an entity in place through
       /// this provider.
       /// </summary>
       public void Fill(AccountHeadingBE Entity)
       {
           throw new System.NotSupportedException();
       }
   }
}
