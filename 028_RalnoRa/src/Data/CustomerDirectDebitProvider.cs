/*
 * Reads and writes CustomerDirectDebit rows through a DbUniversal connection, and counts related
 * bankreceipt rows. Every read starts from the column list in GetSelect, appends a WHERE clause
 * with a named parameter, and turns each returned DataRow into an entity through GetDirectDebit. A
 * column added to the table therefore has to be added to GetSelect, GetDirectDebit, Insert and
 * Update together. Save hands off to Insert or Update according to the caller's flag, and rows are
 * keyed by EndToEndId. Most public methods log a failure through Log.Write and then rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public class CustomerDirectDebitProvider : IEntityProvider<CustomerDirectDebit>
    {
        #region Fields
        /// <summary>
        /// The connection every query in this class runs against; only a constructor assigns it.
        /// </summary>
        private DbUniversal _currentDb; 
        #endregion

        #region Constructors
         ///<summary>
         ///Initializes a new instance of the CustomerDirectDebitProvider class
         ///</summary>
         public CustomerDirectDebitProvider()
         {
             // Takes whatever Db.CurrentDatabase holds at construction time, so a later change to
             // that setting does not affect this instance.
             _currentDb = Db.CurrentDatabase;
         }

         ///<summary>
         ///Initializes a new instance of the CustomerDirectDebitProvider class
         ///</summary>
         ///<param name="context"></param>
         public CustomerDirectDebitProvider(DbUniversal context)
         {
             // The context is stored without a check, so a null context only fails at the first
             // query, with a NullReferenceException from CreateParameter.
             _currentDb = context;
         }

         /// <summary>
         /// Counts bankreceipt rows whose Document column equals the guid in its default hyphenated
         /// 36-character form, and returns true for one or more. No try block here, so a failure
         /// reaches the caller without being logged.
         /// </summary>
         public bool DirectDebitExists(Guid documentGuid)
         {
             DbParameter[] paramArray = new DbParameter[1];
             paramArray[0] = _currentDb.CreateParameter("@p_document", documentGuid.ToString());

             string query = "SELECT COUNT(*) FROM bankreceipt WHERE Document=@p_document;";
             // COUNT(*) can come back as a 64-bit integer on some backends; Convert.ToInt32
             // accepts any numeric scalar of that kind.
             int exists = Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, paramArray));

             return (exists > 0);
         }
        #endregion

        #region Methods
        #region IEntityProvider<CustomerDirectDebit> Members
        /// <summary>
        /// Returns every stored direct debit. The query has no ORDER BY, so the database decides
        /// the order of the list.
        /// </summary>
        public List<CustomerDirectDebit> GetAll()
        {
            try
            {
                List<CustomerDirectDebit> listDirectDebits = new List<CustomerDirectDebit>();

                string query = GetSelect();
                DataTable dt = _currentDb.GetDataTable(query);

                // A null table yields an empty list rather than null, so callers can iterate the
                // result without checking it.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        CustomerDirectDebit dd = GetDirectDebit(dr);
                        listDirectDebits.Add(dd);
                    }
                }

                return listDirectDebits;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Looks up a single direct debit by its EndToEndId key and returns null when GetDataRow
        /// finds no row.
        /// </summary>
        public CustomerDirectDebit Get(String endToEndId)
        {
            try
            {
                CustomerDirectDebit dd = null;
                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_endToEndId", endToEndId);

                // GetSelect ends with the table name, so a WHERE clause with a leading space can
                // be appended directly; the three filtered GetAll variants and GetActive build
                // their queries the same way.
                string query = GetSelect() + " WHERE EndToEndId = @p_endToEndId";
                DataRow dt = _currentDb.GetDataRow(query, paramArray);

                if (dt != null)
                {
                    dd = GetDirectDebit(dt);
                }

                return dd;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The argument must not be null, because its EndToEndId is the lookup key. That key is the
        /// one field that is never overwritten.
        /// </summary>
        public void Fill(CustomerDirectDebit directDebit)
        {
            try
            {
                // The stored values are copied into the caller's object; it is left as it is when no row matches.
                CustomerDirectDebit stored = Get(directDebit.EndToEndId);
                if (stored != null)
                {
                    directDebit.Description = stored.Description;
                    directDebit.MandateId = stored.MandateId;
                    directDebit.ExtraReference = stored.ExtraReference;
                    directDebit.DateOfSignature = stored.DateOfSignature;
                    directDebit.EntityKeyId = stored.EntityKeyId;
                    directDebit.BusinessAccountId = stored.BusinessAccountId;
                    directDebit.EntityBankAccountId = stored.EntityBankAccountId;
                    directDebit.Status = stored.Status;
                    directDebit.FrstStatus = stored.FrstStatus;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever the command does not throw, including when no row had that
        /// EndToEndId. A failure is rethrown without being logged.
        /// </summary>
        public bool Delete(CustomerDirectDebit directDebit)
        {
            try
            {
                string sqlCommand = "DELETE FROM CustomerDirectDebit where EndToEndId = @p_EndToEndId";
                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_EndToEndId", directDebit.EndToEndId);
                _currentDb.ExecuteCommand(sqlCommand, paramArray);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes every direct debit attached to one bank account. As with Delete, zero matching
        /// rows still returns true, and a failure is not logged here.
        /// </summary>
        public bool DeleteAll(int entityBankAccountId)
        {
            try
            {
                string sqlCommand = "DELETE FROM CustomerDirectDebit where EntityBankAccountId = @p_EntityBankAccountId";
                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_EntityBankAccountId", entityBankAccountId);
                _currentDb.ExecuteCommand(sqlCommand, paramArray);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Insert and Update have no try blocks of their own, so their failures are logged here. An
        /// update whose EndToEndId matches no row changes nothing and still returns true.
        /// </summary>
        public bool Save(CustomerDirectDebit directDebit, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(directDebit);
                }
                else
                {
                    Update(directDebit);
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
        /// Filters on the bank account id and returns an empty list when no rows match.
        /// </summary>
        public List<CustomerDirectDebit> GetAll(int entityBankAccountId)
        {
            try
            {
                List<CustomerDirectDebit> listDirectDebits = new List<CustomerDirectDebit>();
                string query = GetSelect() + " WHERE EntityBankAccountId = @p_EntityBankAccountId";

                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_EntityBankAccountId", entityBankAccountId);
                DataTable dt = _currentDb.GetDataTable(query, paramArray);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        CustomerDirectDebit dd = GetDirectDebit(dr);
                        listDirectDebits.Add(dd);
                    }
                }

                return listDirectDebits;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Filters on the entity key string; the comparison the database applies to that column
        /// decides which keys match.
        /// </summary>
        public List<CustomerDirectDebit> GetAll(String EntityKeyId)
        {
            try
            {
                List<CustomerDirectDebit> listDirectDebits = new List<CustomerDirectDebit>();
                string query = GetSelect() + " WHERE EntityKeyId = @p_EntityKeyId";

                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_EntityKeyId", EntityKeyId);
                DataTable dt = _currentDb.GetDataTable(query, paramArray);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        CustomerDirectDebit dd = GetDirectDebit(dr);
                        listDirectDebits.Add(dd);
                    }
                }

                return listDirectDebits;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public List<CustomerDirectDebit> GetActive(String EntityKeyId)
        {
            try
            {
                List<CustomerDirectDebit> listDirectDebits = new List<CustomerDirectDebit>();
                // The literal 0 is concatenated into the SQL, giving "... AND Status=0", so the
                // result is the rows whose stored status integer is 0, whichever DirectDebitStatus
                // member that is.
                string query = GetSelect() + " WHERE EntityKeyId = @p_EntityKeyId AND Status=" + 0;

                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_EntityKeyId", EntityKeyId);
                DataTable dt = _currentDb.GetDataTable(query, paramArray);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        CustomerDirectDebit dd = GetDirectDebit(dr);
                        listDirectDebits.Add(dd);
                    }
                }

                return listDirectDebits;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The column names here must match the names GetDirectDebit reads from each DataRow.
        /// </summary>
        private String GetSelect()
        {
            return
            @"SELECT
                        EndToEndId,
                        Description,
                        MandateId,
                        ExtraReference,
                        DateOfSignature,
                        EntityKeyId,
                        BusinessAccountId,
	                    EntityBankAccountId,
                        Status,
	                    FRSTStatus
                    FROM
                        CustomerDirectDebit";
        }

        /// <summary>
        /// Writes all ten columns, including the EndToEndId the entity generated when it was
        /// constructed.
        /// </summary>
        public void Insert(CustomerDirectDebit directDebit)
        {
            DbParameter[] paramArray = new DbParameter[10];
            string queryString =
        @"INSERT INTO CustomerDirectDebit
		          (
		            EndToEndId, Description, MandateId, ExtraReference, DateOfSignature, EntityKeyId, BusinessAccountId, EntityBankAccountId, Status, FRSTStatus
		          )
		          VALUES
		          (
                    @p_EndToEndId, @p_Description, @p_MandateId, @p_ExtraReference, @p_DateOfSignature, @p_EntityKeyId, @p_BusinessAccountId, @p_EntityBankAccountId, @p_Status, @p_FRSTStatus
		          );";
            paramArray[0] = _currentDb.CreateParameter("@p_EndToEndId", directDebit.EndToEndId);
            paramArray[1] = _currentDb.CreateParameter("@p_Description", directDebit.Description);
            paramArray[2] = _currentDb.CreateParameter("@p_MandateId", directDebit.MandateId);
            paramArray[3] = _currentDb.CreateParameter("@p_ExtraReference", directDebit.ExtraReference);
            // Date drops the time of day, so a signature at 14:30 is stored as midnight of the
            // same day. A DateOfSignature that GetDirectDebit set to DateTime.MinValue for a NULL
            // column is written back as that value, not as NULL.
            paramArray[4] = _currentDb.CreateParameter("@p_DateOfSignature", directDebit.DateOfSignature.Date);
            paramArray[5] = _currentDb.CreateParameter("@p_EntityKeyId", directDebit.EntityKeyId);
            paramArray[6] = _currentDb.CreateParameter("@p_BusinessAccountId", directDebit.BusinessAccountId);
            paramArray[7] = _currentDb.CreateParameter("@p_EntityBankAccountId", directDebit.EntityBankAccountId);
            paramArray[8] = _currentDb.CreateParameter("@p_Status", directDebit.Status);
            paramArray[9] = _currentDb.CreateParameter("@p_FRSTStatus", directDebit.FrstStatus);


            _currentDb.ExecuteCommand(queryString, paramArray);
        }

        /// <summary>
        /// Overwrites all nine non-key columns of the row whose EndToEndId matches. The key itself
        /// serves only as the filter and is never changed.
        /// </summary>
        public void Update(CustomerDirectDebit directDebit)
        {
            DbParameter[] paramArray = new DbParameter[10];
            String queryString =
               @"UPDATE CustomerDirectDebit
                    SET 
                        MandateId = @p_MandateId,
                        ExtraReference = @p_ExtraReference,
                        Description = @p_Description,
                        DateOfSignature = @p_DateOfSignature,
                        EntityKeyId = @p_EntityKeyId,
                        BusinessAccountId = @p_BusinessAccountId,
                        EntityBankAccountId = @p_EntityBankAccountId,
                        Status = @p_Status,
                        FRSTStatus = @p_FRSTStatus
                    WHERE EndToEndId = @p_EndToEndId;
                    ";
            paramArray[0] = _currentDb.CreateParameter("@p_EndToEndId", directDebit.EndToEndId);
            paramArray[1] = _currentDb.CreateParameter("@p_Description", directDebit.Description);
            paramArray[2] = _currentDb.CreateParameter("@p_MandateId", directDebit.MandateId);
            paramArray[3] = _currentDb.CreateParameter("@p_ExtraReference", directDebit.ExtraReference);
            paramArray[4] = _currentDb.CreateParameter("@p_DateOfSignature", directDebit.DateOfSignature.Date);
            paramArray[5] = _currentDb.CreateParameter("@p_EntityKeyId", directDebit.EntityKeyId);
            paramArray[6] = _currentDb.CreateParameter("@p_BusinessAccountId", directDebit.BusinessAccountId);
            paramArray[7] = _currentDb.CreateParameter("@p_EntityBankAccountId", directDebit.EntityBankAccountId);
            paramArray[8] = _currentDb.CreateParameter("@p_Status", directDebit.Status);
            paramArray[9] = _currentDb.CreateParameter("@p_FRSTStatus", directDebit.FrstStatus);

            _currentDb.ExecuteCommand(queryString, paramArray);
        }

        /// <summary>
        /// Builds an entity from a DataRow. Each NULL column keeps the default of a new
        /// CustomerDirectDebit: a freshly generated EndToEndId, Status Inactive, null strings, zero
        /// ids and a false FrstStatus. DateOfSignature is the exception and is set explicitly to
        /// DateTime.MinValue.
        /// </summary>
        private CustomerDirectDebit GetDirectDebit(DataRow dr)
        {
            CustomerDirectDebit dd = new CustomerDirectDebit();

            if (!dr.IsNull("EndToEndId"))
            {
                dd.EndToEndId = dr["EndToEndId"].ToString();
            }
            if (!dr.IsNull("Description"))
            {
                dd.Description = dr["Description"].ToString();
            }
            if (!dr.IsNull("MandateId"))
            {
                dd.MandateId = dr["MandateId"].ToString();
            }
            if (!dr.IsNull("ExtraReference"))
            {
                dd.ExtraReference = dr["ExtraReference"].ToString();
            }
            if (!dr.IsNull("DateOfSignature"))
            {
                // The value is turned into text and parsed back, and both steps use the current
                // culture.
                dd.DateOfSignature = Convert.ToDateTime(dr["DateOfSignature"].ToString());
            }
            else
            {
                dd.DateOfSignature = DateTime.MinValue;
            }
            if (!dr.IsNull("EntityKeyId"))
            {
                dd.EntityKeyId = dr["EntityKeyId"].ToString();
            }
            if (!dr.IsNull("BusinessAccountId"))
            {
                // Parsing from text throws FormatException for anything other than an integer,
                // such as "12.5".
                dd.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString());
            }
            if (!dr.IsNull("EntityBankAccountId"))
            {
                dd.EntityBankAccountId = Convert.ToInt32(dr["EntityBankAccountId"].ToString());
            }
            if (!dr.IsNull("Status"))
            {
                // The enum cast does not validate, so a stored 7 becomes (DirectDebitStatus)7 even
                // if no member has that value.
                dd.Status = (DirectDebitStatus)Convert.ToInt32(dr["Status"].ToString());
            }
            if (!dr.IsNull("FRSTStatus"))
            {
                // The raw column value is passed to DbUtil.GetBoolean together with the current
                // backend's type, rather than being converted directly.
                dd.FrstStatus = DbUtil.GetBoolean(_currentDb.DbType, dr["FRSTStatus"]);
            }

            return dd;
        }

        /// <summary>
        /// Gets a value indicating whether there are BankReceipts associated with the specified direct debit
        /// </summary>
        /// <param name="directDebitId">The direct debit id (document guid)</param>
        /// <returns>True if there are BankReceipts, false otherwise</returns>
        public bool HasBankReceipts(string directDebitId)
        {
            try
            {
                DbParameter[] paramArray = new DbParameter[1];
                paramArray[0] = _currentDb.CreateParameter("@p_directDebitId", directDebitId);

                // Matches the DirectDebitId column, whereas DirectDebitExists matches the Document
                // column of the same table.
                string query = "SELECT COUNT(*) from bankreceipt where DirectDebitId = @p_directDebitId";
                int listItems = Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, paramArray));

                return (listItems > 0);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
        #endregion
        #endregion
    }
}
