/*
 * Reads and writes rows of the AccountCategories table, which forms a tree. Each row points to its
 * parent through IdParent, and 0 or NULL marks a top-level category. Every query runs on the one
 * DbUniversal held in _currentDb, which is chosen at construction. Get, GetAll and GetArrayList
 * map rows the same way: a NULL IdParent becomes 0, NULL text becomes an empty string, and picture
 * and thumbnail ids are parsed as Guids only when present and non-empty. Save sends the entity to
 * Insert or Update according to the caller's isNew flag, and the tree helpers answer questions
 * about dropping, deleting and listing categories in the hierarchy.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class AccountCategoryProvider : IEntityProvider<AccountCategoriesBE>
    {
        /// <summary>
        /// Connection used by every query of this instance; a constructor sets it once and nothing
        /// replaces it afterwards.
        /// </summary>
        DbUniversal _currentDb;
        /// <summary>
        /// Keeps the Db.CurrentDatabase reference as it is at construction; a later reassignment of
        /// Db.CurrentDatabase does not affect this instance.
        /// </summary>
        public AccountCategoryProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given connection instead of the shared current database.
        /// </summary>
        public AccountCategoryProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Loads one category by id, or returns null when no row matches. The query does not select
        /// Id, so the result's Id is copied from the argument. Failures are logged and rethrown,
        /// including a FormatException from PictureId or ThumbId text that is not a Guid.
        /// </summary>
        public AccountCategoriesBE Get(int accountCategorieId)
        {
            const string sql = @"Select
        IdParent, Name, Description, PictureId, ThumbId
      From AccountCategories
    Where
        Id = @p_id;";

            try
            {
                var parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_id", accountCategorieId);

                var dr = _currentDb.GetDataRow(sql, parameters);
                if (dr != null)
                {
                    var accountCategory = new AccountCategoriesBE
                    {
                        Id = accountCategorieId,
                        IdParent = !dr.IsNull("IdParent")
                            ? Convert.ToInt32(dr["IdParent"].ToString())
                            : 0,
                        Name = !dr.IsNull("Name") ? dr["Name"].ToString() : "",
                        Description = !dr.IsNull("Description") ? dr["Description"].ToString() : ""
                    };
                    // A value that is not NULL but is empty leaves PictureId unset instead of
                    // reaching the Guid constructor, which would fail on it.
                    if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                        accountCategory.PictureId = new Guid(dr["PictureId"].ToString());
                    if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                        accountCategory.ThumbId = new Guid(dr["ThumbId"].ToString());
                    return accountCategory;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns every category ordered by id. A null table from GetDataTable gives an empty
        /// list, while any exception is logged and gives null, so callers see two different results
        /// for "nothing".
        /// </summary>
        public List<AccountCategoriesBE> GetAll()
        {
            try
            {
                // The select * result is read by column name below, so the table must keep the Id,
                // IdParent, Name, Description, PictureId and ThumbId columns.
                var dt = _currentDb.GetDataTable("select * from AccountCategories order by id;");

                var aclist = new List<AccountCategoriesBE>();
                if (dt != null)
                {
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        var accountcategory = new AccountCategoriesBE();
                        // A NULL Id leaves the entity's Id at its default.
                        if (!dr.IsNull("Id")) accountcategory.Id = Convert.ToInt32(dr["Id"].ToString());

                        accountcategory.IdParent = !dr.IsNull("IdParent")
                            ? Convert.ToInt32(dr["IdParent"].ToString())
                            : 0;
                        accountcategory.Name = !dr.IsNull("Name") ? dr["Name"].ToString() : "";
                        accountcategory.Description = !dr.IsNull("Description")
                            ? dr["Description"].ToString()
                            : "";
                        if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                            accountcategory.PictureId = new Guid(dr["PictureId"].ToString());
                        if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                            accountcategory.ThumbId = new Guid(dr["ThumbId"].ToString());

                        aclist.Add(accountcategory);
                    }
                }
                return aclist;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Deletes by the entity's Id only and ignores its other fields. The ExecuteCommand result
        /// is not inspected, so true means only that no exception occurred. Rows whose IdParent
        /// points at this one are not touched here; CanDelete is the check for them.
        /// </summary>
        public bool Delete(AccountCategoriesBE accountCategory)
        {
            const string sql = @"Delete
      from AccountCategories
    Where
        Id = @p_id;";

            try
            {
                var parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_id", accountCategory.Id);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        
        #region Save (Insert/Update) (1 Method)

        /// <summary>
        /// Calls Insert when isNew is true and Update otherwise. Errors are logged here and
        /// rethrown with their original stack.
        /// </summary>
        public bool Save(AccountCategoriesBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Inserts the Id carried by the entity, so the caller must assign it first;
        /// GetNextSugestedId offers a candidate. Exceptions are rethrown without logging here, and
        /// Save logs them.
        /// </summary>
        void Insert(AccountCategoriesBE accountCategory)
        {
            const string sql = @"Insert into AccountCategories(
            Id,
            Description,
            Name,
            IdParent,
            PictureId,
            ThumbId
        )values(
            @p_id,
            @p_description,
            @p_name,
            @p_idParent,
            @p_pictureId,
            @p_thumbid);";

            try
            {
                var parameters = new DbParameter[6];
                parameters[0] = _currentDb.CreateParameter("@p_id", accountCategory.Id);
                parameters[1] = _currentDb.CreateParameter("@p_idParent", accountCategory.IdParent);
                parameters[2] = _currentDb.CreateParameter("@p_name", accountCategory.Name);
                parameters[3] = _currentDb.CreateParameter("@p_description", accountCategory.Description);
                parameters[4] = _currentDb.CreateParameter("@p_pictureId", accountCategory.PictureId);
                parameters[5] = _currentDb.CreateParameter("@p_thumbId", accountCategory.ThumbId);

                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Overwrites all five non-key columns of the row whose Id matches, so the entity should
        /// carry every value to keep, not only the changed ones.
        /// </summary>
        void Update(AccountCategoriesBE accountCategory)
        {
            const string sql = @"Update AccountCategories
      Set 
        IdParent = @p_idParent,
        Name = @p_name,
        Description = @p_description,
        PictureId = @p_pictureId,
        ThumbId = @p_thumbId
      Where 
        Id = @p_id;";

            try
            {
                var parameters = new DbParameter[6];
                parameters[0] = _currentDb.CreateParameter("@p_id", accountCategory.Id);
                parameters[1] = _currentDb.CreateParameter("@p_idParent", accountCategory.IdParent);
                parameters[2] = _currentDb.CreateParameter("@p_name", accountCategory.Name);
                parameters[3] = _currentDb.CreateParameter("@p_description", accountCategory.Description);
                parameters[4] = _currentDb.CreateParameter("@p_pictureId", accountCategory.PictureId);
                parameters[5] = _currentDb.CreateParameter("@p_thumbId", accountCategory.ThumbId);

                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        #endregion

        /// <summary>
        /// Maps rows the same way as GetAll, but selects the columns explicitly and returns an
        /// untyped ArrayList. On error it logs and returns the entities mapped so far, possibly
        /// none, instead of null.
        /// </summary>
        public System.Collections.ArrayList GetArrayList()
        {
            var valueList = new System.Collections.ArrayList();

            const string sql = @"Select 		Id, IdParent, Name, Description, PictureId, ThumbId	From AccountCategories Order by Id ;";

            try
            {
                var dt = _currentDb.GetDataTable(sql);
                if (dt != null)
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        var accountcategory = new AccountCategoriesBE();
                        if (!dr.IsNull("Id")) accountcategory.Id = Convert.ToInt32(dr["Id"].ToString());

                        accountcategory.IdParent = !dr.IsNull("IdParent")
                            ? Convert.ToInt32(dr["IdParent"].ToString())
                            : 0;
                        accountcategory.Name = !dr.IsNull("Name") ? dr["Name"].ToString() : "";
                        accountcategory.Description = !dr.IsNull("Description")
                            ? dr["Description"].ToString()
                            : "";
                        if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                            accountcategory.PictureId = new Guid(dr["PictureId"].ToString());
                        if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                            accountcategory.ThumbId = new Guid(dr["ThumbId"].ToString());

                        valueList.Add(accountcategory);
                    }

                return valueList;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return valueList;
            }
        }

        /// <summary>
        /// Returns Id, IdParent and Description for one level of the tree. A parentGroup of 0 or
        /// more selects rows whose IdParent equals it; -1 or below selects top-level rows. Example:
        /// parentGroup 0 misses rows with a NULL IdParent, while -1 catches both 0 and NULL. The
        /// ifnull in the select reports NULL parents as 0.
        /// </summary>
        public DataTable GetTreeList(int parentGroup)
        {
            var strSql = "select " +
                         "    Id,ifnull(IdParent,0) as IdParent , Description " +
                         "    from AccountCategories ";

            if (parentGroup > -1)
                strSql += "Where IdParent = " + parentGroup + " order by Id;";
            else
                strSql += "Where (IdParent = 0 or IdParent is null) Order by Id";

            try
            {
                var dt = _currentDb.GetDataTable(strSql);
                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Suggests max(Id) + 1, and ifnull makes an empty table give 1. With ids 1, 2 and 7 it
        /// returns 8. A missing row or any error yields 0.
        /// </summary>
        public int GetNextSugestedId()
        {
            const string strSql = "Select ifnull(max(Id),0) + 1 from AccountCategories;";

            try
            {
                var dr = _currentDb.GetDataRow(strSql);
                if (dr != null)
                    return Convert.ToInt32(dr[0].ToString());
                
                return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;
            }
        }

        //check if you can drop the item in the source to the item in the destiny (cannot drop if the destiny item is a child of source item.
        public bool CheckIfAccountCategorieIsPossible(int originalGroup, int destinationGroup)
        {
            // Walks up the ancestors of destinationGroup, one query per level. A step fails if the
            // parent is the row itself or is originalGroup; otherwise the method recurses on that
            // parent. The walk ends with true when a lookup finds no row. Example with 1 at the
            // top, 2 under 1, 3 under 2 and no row with Id 0: moving 1 onto 3 reads parent 2,
            // recurses, reads parent 1, which equals originalGroup, and returns false. Moving 3
            // onto 1 reads parent 0, finds no row 0 and returns true.
            var dt = _currentDb.GetDataTable($"select id,ifnull(idparent,0) as idparent from AccountCategories where id = {destinationGroup};");
            var idParent = 0;
            if (dt != null)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    idParent = Convert.ToInt32(dt.Rows[i]["idparent"].ToString());
                    if (idParent == destinationGroup || originalGroup == idParent)
                        return false;
                    if (!CheckIfAccountCategorieIsPossible(originalGroup, idParent))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when no category names groupId as its parent; ledger entries are checked
        /// separately by HasDocumentsAssociated.
        /// </summary>
        public bool CanDelete(int groupId)
        {
            //check if has items associeted
            var query = "select 1 from AccountCategories where Idparent = " + groupId + ";";
            var dt = _currentDb.GetDataTable(query);
            if (dt.Rows.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Lists categories whose IdParent is 0 or NULL. With order true they are sorted by
        /// Description; otherwise the rows come in whatever order the database returns. Errors are
        /// logged and rethrown.
        /// </summary>
        public DataTable GetAllTopLevelAccountCategorie(bool order)
        {
            DataTable dt = null;
            try
            {
                string sql;
                if (order)
                    sql = "SELECT " +
                      " AccountCategories.Id, AccountCategories.Description, AccountCategories.Name , AccountCategories.PictureId, AccountCategories.ThumbId" +
                      " FROM AccountCategories " +
                      " WHERE ifnull(AccountCategories.IdParent, 0)=0 " +
                      "  ORDER BY AccountCategories.Description;";
                else
                    sql = "SELECT " +
                      "  AccountCategories.Id, AccountCategories.Description, AccountCategories.Name, AccountCategories.PictureId, AccountCategories.ThumbId" +
                          " FROM AccountCategories " +
                          " WHERE ifnull(AccountCategories.IdParent, 0)=0 " +
                          "  ;";

                dt = _currentDb.GetDataTable(sql);

                return dt;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns only direct children whose IdParent equals parentId. Rows with a NULL IdParent
        /// never match, so passing 0 does not list top-level rows whose parent is NULL.
        /// </summary>
        public DataTable GetSubCategoriesForId(int parentId, bool order)
        {
            try
            {
                var dt = _currentDb.GetDataTable(
                    $"select AccountCategories.Id, AccountCategories.Description, AccountCategories.Name, AccountCategories.PictureId, AccountCategories.ThumbId " +
                    $" FROM AccountCategories" +
                    $" WHERE AccountCategories.IdParent = {parentId} ;");

                return dt;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// se já existem documentos no razão
        /// então não será possível apagar ou editar a conta PAI
        /// </summary>
        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                // Counts the BusinessAccountLedger rows that reference this category; any count
                // other than zero gives true.
                string sql = "select Count(Id) from ( " +
                    "	select Id from BusinessAccountLedger where AccountCategoryId = '" + creationAccountId + "' " +
                    "	) as tab";

                var dr = _currentDb.GetDataRow(sql);
                var registerCount = Convert.ToInt32(dr[0].ToString());

                if (registerCount != 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Accepts the id as text: "12" loads category 12, while text that is not an integer
        /// returns null without querying.
        /// </summary>
        public AccountCategoriesBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public void Fill(AccountCategoriesBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
