/*
 * Reads and writes AccountType rows, each holding an Id and a Description, through a DbUniversal
 * that is either Db.CurrentDatabase or one passed to the constructor. On MySql, Save and Delete
 * also run the matching ExtendableObjectDataProvider call after the AccountType statement.
 * Alongside the IEntityProvider members, helper methods propose the next Id, check whether
 * BusinessAccounts rows use a type and test a description for uniqueness. The entity methods log
 * and rethrow errors, while the helpers return a fallback value instead.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public class AccountTypeProvider : IEntityProvider<AccountTypeBE>
    {
        DbUniversal _currentDb;

        public AccountTypeProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public AccountTypeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider Members

        /// <summary>
        /// Parses the key and delegates to Get(int). A failed conversion, or any error from the
        /// lookup, is logged and answered with a blank AccountTypeBE rather than null. A valid key
        /// with no row still yields null, and a null key converts to 0.
        /// </summary>
        public AccountTypeBE Get(string KeyId)
        {
            AccountTypeBE it;
            try
            {
                it = Get(Convert.ToInt32(KeyId));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                it = new AccountTypeBE();
            }
            return it;
        }

        /// <summary>
        /// Returns the type with this Id, taking Description from the row's first column. Returns
        /// null when no row matches; database errors are logged and rethrown.
        /// </summary>
        public AccountTypeBE Get(int Id)
        {
            AccountTypeBE guestTypeBE = new AccountTypeBE();

            DataRow dr;
            DbParameter[] par1 = new DbParameter[1];

            string q = "select Description from AccountType    Where           Id = @p_id;";

            try
            {
                par1[0] = _currentDb.CreateParameter("@p_id", Id);
                dr = _currentDb.GetDataRow(q, par1);

                if (dr != null)
                {
                    guestTypeBE.Id = Id;
                    guestTypeBE.Description = dr[0].ToString();

                    return guestTypeBE;                    
                }   
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return null;
        }

        /// <summary>
        /// Builds a list from every row, converting Id through its text form; an empty table gives
        /// an empty list. It has no try block, so errors reach the caller unlogged.
        /// </summary>
        public List<AccountTypeBE> GetAll()
        {
            DataTable dt = new System.Data.DataTable();            
   
            string q = "select Id,Description from AccountType;";
        
            dt = _currentDb.GetDataTable(q);

            List<AccountTypeBE> AccountsList = new List<AccountTypeBE>();

            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count;i++ )
                {
                    AccountTypeBE GuestTypeObj = new AccountTypeBE();
                    GuestTypeObj.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    GuestTypeObj.Description = dt.Rows[i]["Description"].ToString();
                    AccountsList.Add(GuestTypeObj);
                }
            }
            return AccountsList;
        }

        /// <summary>
        /// Deletes by Entity.Id alone and returns true even when no row matched.
        /// </summary>
        public bool Delete(AccountTypeBE Entity)
        {
            DbParameter[] par1 = new DbParameter[1];         
              
            string q = "Delete from AccountType    Where          Id = @p_id;";
            try
            {
                par1[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                _currentDb.ExecuteCommand(q, par1);
                // On MySql the entity's extension data is removed too, after the main row.
                if (_currentDb.DbType == DbTypes.MySql)
                {
                    ExtendableObjectDataProvider<AccountTypeBE> edp = new ExtendableObjectDataProvider<AccountTypeBE>(_currentDb);
                    edp.Delete(Entity);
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
        /// Inserts when isNew is true, and otherwise updates Description for Entity.Id. An update
        /// that matches no row still returns true.
        /// </summary>
        public bool Save(AccountTypeBE Entity, bool isNew)
        {
            DbParameter[] par;
            string q;

            try
            {
                if (isNew)
                {
                    par = new DbParameter[2];
                    q = "insert into AccountType (Id,Description) values(@p_id, @p_description)";
                    par[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    par[1] = _currentDb.CreateParameter("@p_description",Entity.Description);

                    _currentDb.ExecuteCommand(q, par);
                }
                else
                {
                   
                    par = new DbParameter[2];

                    q = "update AccountType   set        Description = @p_description     Where         Id = @p_id;";
                                      
                    
                       par[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                       par[1] = _currentDb.CreateParameter("@p_description", Entity.Description);


                    _currentDb.ExecuteCommand(q, par);
                }
                // On MySql the extension data is saved as well, always with isNew false, for new
                // and existing rows alike.
                if (_currentDb.DbType == DbTypes.MySql)
                {
                    ExtendableObjectDataProvider<AccountTypeBE> edp = new ExtendableObjectDataProvider<AccountTypeBE>(_currentDb);
                    edp.Save(Entity, false);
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
        /// Proposes one more than the highest Id, or 1 for an empty table (Ids 1, 2 and 7 give 8).
        /// Returns 0 when no row comes back or the query fails, so 0 means no Id was computed.
        /// </summary>
        public int GetNextFreeAccountTypeId()
        {
            DataRow dr;

            string q = "Select ifnull( Max(Id) + 1,1) From AccountType";

            try
            {
                dr = _currentDb.GetDataRow(q);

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

        public void Fill(AccountTypeBE Entity)
        {
            throw new NotImplementedException();
        }

        #endregion
        /// <summary>
        /// Reports whether any BusinessAccounts row has Type equal to p, with p passed as text. Any
        /// exception returns false without logging, so a failed query reads the same as an unused
        /// type.
        /// </summary>
        public bool HasDocumentsAccount(int p)
        {
            try
            {
                DbParameter[] par = new DbParameter[1];
                string query = "select Count(Id) " +
                               "from ( " +
                               "\tselect Id from " +
                               "BusinessAccounts " +
                               "where Type = @p_type " +
                               " ) " +
                               " as tab ;";
                par[0] = _currentDb.CreateParameter("@p_type", p.ToString());
                DataRow dr = _currentDb.GetDataRow(query, par);
                int countDocs = Convert.ToInt32(dr[0].ToString());
                if (countDocs != 0)
                    return true;
                return false;


            }
            catch (Exception)
            {
                
                return false;
            }

        }

        /// <summary>
        /// Returns true when no stored description matches, compared case-insensitively through
        /// ToLower, so "Retail" against "RETAIL" gives false. Every row is compared, including a
        /// row being edited. Any exception, such as one from a null description, returns false.
        /// </summary>
        public bool DescriptionValidation(string description)
        {
            try
            {
                string query = "select Description from AccountType;";
                DataTable dt = new DataTable();
                dt = _currentDb.GetDataTable(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (description.ToLower() == dt.Rows[i]["Description"].ToString().ToLower())
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
