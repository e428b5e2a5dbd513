/*
 * Maps CRM task, CRM history and customer current-account tables in a SQLite database to entity
 * objects and back, as one part of the SqliteDA class. Read methods run a fixed SELECT through
 * GetDataTable or GetDataRow and copy each column into a new entity through the column's string
 * form. Write methods bind the entity's fields to named parameters and pass the SQL to
 * ExecuteCommand, returning whatever it reports. The task and history methods log and rethrow any
 * exception. The two per-customer queries log it and return null, and they put the customer key
 * into the SQL text with its single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		 /// <summary>
		 /// Returns every current-account row ordered by Id, one entity per row. A null table from
		 /// GetDataTable gives null, and an empty table gives an empty list. Any field whose column
		 /// is null keeps the entity's default value.
		 /// </summary>
		 public List<CheckingAccountCustomersBE> CheckingAccountCustomerSelectAll()
        {
            CheckingAccountCustomersBE entidade;
            List<CheckingAccountCustomersBE> lista = new List<CheckingAccountCustomersBE>();

            // The names in this column list are the keys read from each DataRow below, so renaming
            // a column here means changing the matching read as well.
            const string sql = "Select " +
                                    "Id, " +
                                    "CustomerKeyId, " +
                                    "CustomerName, " +
                                    "RegisterDate, " +
                                    "ExpirationDate, " +
                                    "SerieId, " +
                                    "DocNumber, " +
                                    "InternalNumber, " +
                                    "Description" +
                                    ", Total, " +
                                    "Type, " +
                                    "CurrencyId, " +
                                    "DocumentTypeId, " +
                                    "CurrencyRate " +
                               "From CheckingAccountCustomers order by Id;";

            try
            {
                System.Data.DataTable dt = this.GetDataTable(sql);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow registo = dt.Rows[i];

                        // A new entity is built for each row, so no two list entries share the
                        // same object.
                        entidade = new CheckingAccountCustomersBE();
                        entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("Id")) entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("CustomerKeyId")) entidade.CustomerKeyId = registo["CustomerKeyId"].ToString();
                        if (!registo.IsNull("CustomerName")) entidade.CustomerName = registo["CustomerName"].ToString();
                        // Convert.ToDateTime parses the stored text using the current culture's
                        // rules, so a stored date must be in a format that culture accepts or the
                        // whole call fails.
                        if (!registo.IsNull("RegisterDate")) entidade.RegisterDate = Convert.ToDateTime(registo["RegisterDate"].ToString());
                        if (!registo.IsNull("ExpirationDate")) entidade.ExpirationDate = Convert.ToDateTime(registo["ExpirationDate"].ToString());
                        if (!registo.IsNull("SerieId")) entidade.SerieId = Convert.ToInt32(registo["SerieId"].ToString());
                        if (!registo.IsNull("DocNumber")) entidade.DocNumber = Convert.ToInt32(registo["DocNumber"].ToString());
                        if (!registo.IsNull("InternalNumber")) entidade.InternalNumber = Convert.ToInt32(registo["InternalNumber"].ToString());
                        if (!registo.IsNull("Description")) entidade.Description = registo["Description"].ToString();
                        // Total and CurrencyRate are read through StringUtils.StringToDecimal on
                        // their text form, not through Convert.
                        if (!registo.IsNull("Total")) entidade.Total = StringUtils.StringToDecimal(registo["Total"].ToString());
                        if (!registo.IsNull("Type")) entidade.Type = registo["Type"].ToString();
                        if (!registo.IsNull("CurrencyId")) entidade.CurrencyId = Convert.ToInt32(registo["CurrencyId"].ToString());
                        if (!registo.IsNull("DocumentTypeId")) entidade.DocumentTypeId = Convert.ToInt32(registo["DocumentTypeId"].ToString());
                        if (!registo.IsNull("CurrencyRate")) entidade.CurrencyRate = StringUtils.StringToDecimal(registo["CurrencyRate"].ToString());

                        lista.Add(entidade);
                    }

                    return lista;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before it is rethrown, so callers still see the failure.
                Log.Write(ex);
                throw ex;
            }
        }

		/// <summary>
		/// Inserts a CRM_Task row whose statement sets only Name, taken from the entity.
		/// </summary>
		public int CRM_TaskInsert(CRM_TaskBE crm_Task)
         {            
             SqliteParameter[] parametros = new SqliteParameter[2];

             const string sql = "Insert into CRM_Task(" +
             "    Name)" +
             "values(" +
             "    @p_name)";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = crm_Task.Id;
                parametros[1] = new SqliteParameter("@p_name", DbType.String);
                parametros[1].Value = crm_Task.Name; parametros[1].Size = 4000;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
         /// <summary>
         /// Rewrites the Name of the task whose Id equals crm_Task.Id. Both fields must be set on
         /// the entity before the call.
         /// </summary>
         public int CRM_TaskUpdate(CRM_TaskBE crm_Task)
         {
             SqliteParameter[] parametros = new SqliteParameter[2];

      // The @p_id in the WHERE clause is what limits the update to one row. The parameter names
      // here must match the ones bound below exactly.
      const string sql = "Update CRM_Task " +
             "    Set " +
             "        Name = @p_name" +
             " " +
             "    Where " +
             "        Id = @p_id";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = crm_Task.Id;
                parametros[1] = new SqliteParameter("@p_name", DbType.String);
                parametros[1].Value = crm_Task.Name; parametros[1].Size = 4000;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

         /// <summary>
         /// Removes the task row whose Id matches. No match deletes nothing.
         /// </summary>
         public int CRM_TaskDelete(CRM_TaskBE crm_Task)
         {
             SqliteParameter[] parametros = new SqliteParameter[1];

      const string sql = "Delete from CRM_Task " +
             "    Where " +
             "        Id = @p_id";

            try
            {
                // Only Id is read from the entity; its other fields play no part in the delete.
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = crm_Task.Id;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

		  /// <summary>
		  /// Loads one task by Id. A null row from GetDataRow is passed back as null; otherwise the
		  /// result is an entity holding Id and Name.
		  /// </summary>
		  public CRM_TaskBE CRM_TaskSelect(int crm_TaskId)
        {
            CRM_TaskBE entidade;
            DataRow dt;
            SqliteParameter[] parametros = new SqliteParameter[1];

            const string sql = "Select " +
                                    "Id, " +
                                    "Name " +
                               "From CRM_Task " +
                                    "Where " +
                                        "Id = @p_id";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = crm_TaskId;

                dt = this.GetDataRow(sql, parametros);

                if (dt != null)
                {
                    entidade = new CRM_TaskBE();
                    if (!dt.IsNull("Id")) entidade.Id = Convert.ToInt32(dt["Id"].ToString());
                    if (!dt.IsNull("Name")) entidade.Name = dt["Name"].ToString();
                    

                    return entidade;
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


		public int CRM_HistoryInsert(CRM_HistoryBE cRM_Histor)
         {            
             SqliteParameter[] parametros = new SqliteParameter[12];

// Columns and VALUES are matched by position, so end_date, time and endtime pair with @p_end_date,
// @p_time and @p_endtime. Adding a column means adding it to both lists at the same place and
// binding a new parameter below.
const string sql = "Insert into CRM_History(" +
"    CustomerKeyId, " +
"    Date, " +
"    Task_Id, " +
"    User, " +
"    Obs, " +
"    incharge_user_id, " +
"    state_id, " +
"    priority_id, " +
"    end_date,time,endtime " +
")" +
"values(" +
"    @p_customerKeyId, " +
"    @p_date, " +
"    @p_task_Id, " +
"    @p_user, " +
"    @p_obs, " +
"    @p_incharge_user_id, " +
"    @p_state_id, " +
"    @p_priority_id, " +
"    @p_end_date," +
"@p_time," +
"@p_endtime" +
")";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = cRM_Histor.Id;
                parametros[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parametros[1].Value = cRM_Histor.CustomerKeyId; parametros[1].Size = 25;
                // Date and EndDate are bound as DbType.Date, while Time and EndTime are bound as
                // DbType.DateTime.
                parametros[2] = new SqliteParameter("@p_date", DbType.Date);
                parametros[2].Value = cRM_Histor.Date;
                parametros[3] = new SqliteParameter("@p_task_Id", DbType.Int32);
                parametros[3].Value = cRM_Histor.Task_Id;
                // User is bound as an integer, the same type that CRM_HistorySelect converts it
                // back to.
                parametros[4] = new SqliteParameter("@p_user", DbType.Int32);
                parametros[4].Value = cRM_Histor.User;
                parametros[5] = new SqliteParameter("@p_obs", DbType.String);
                parametros[5].Value = cRM_Histor.Obs; parametros[5].Size = 4000;
                parametros[6] = new SqliteParameter("@p_incharge_user_id", DbType.Int32);
                parametros[6].Value = cRM_Histor.InChargeUserId;
                parametros[7] = new SqliteParameter("@p_state_id", DbType.Int32);
                parametros[7].Value = cRM_Histor.StateId;
                parametros[8] = new SqliteParameter("@p_priority_id", DbType.Int32);
                parametros[8].Value = cRM_Histor.PriorityId;
                parametros[9] = new SqliteParameter("@p_end_date", DbType.Date);
                parametros[9].Value = cRM_Histor.EndDate;
                parametros[10] = new SqliteParameter("@p_time", DbType.DateTime);
                parametros[10].Value = cRM_Histor.Time;
                parametros[11] = new SqliteParameter("@p_endtime", DbType.DateTime);
                parametros[11].Value = cRM_Histor.EndTime;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

         public int CRM_HistoryUpdate(CRM_HistoryBE cRM_Histor)
         {
             SqliteParameter[] parametros = new SqliteParameter[12];

// Each SET target must keep the same parameter name as the insert uses, because both methods bind
// the same twelve names below.
const string sql = "Update CRM_History " +
"    Set " +
"        CustomerKeyId = @p_customerKeyId, " +
"        Date = @p_date, " +
"        Task_Id = @p_task_Id, " +
"        User = @p_user, " +
"        Obs = @p_obs, " +
"        incharge_user_id = @p_incharge_user_id, " +
"        state_id= @p_state_id, " +
"        priority_id = @p_priority_id, " +
"        end_date = @p_end_date, " +
              "Time = @p_time, " +
              "EndTime = @p_endtime" +
"    Where " +
"        Id = @p_id";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = cRM_Histor.Id;
                parametros[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parametros[1].Value = cRM_Histor.CustomerKeyId; parametros[1].Size = 25;
                parametros[2] = new SqliteParameter("@p_date", DbType.Date);
                parametros[2].Value = cRM_Histor.Date;
                parametros[3] = new SqliteParameter("@p_task_Id", DbType.Int32);
                parametros[3].Value = cRM_Histor.Task_Id;
                parametros[4] = new SqliteParameter("@p_user", DbType.Int32);
                parametros[4].Value = cRM_Histor.User;
                parametros[5] = new SqliteParameter("@p_obs", DbType.String);
                parametros[5].Value = cRM_Histor.Obs; parametros[5].Size = 4000;
                parametros[6] = new SqliteParameter("@p_incharge_user_id", DbType.Int32);
                parametros[6].Value = cRM_Histor.InChargeUserId;
                parametros[7] = new SqliteParameter("@p_state_id", DbType.Int32);
                parametros[7].Value = cRM_Histor.StateId;
                parametros[8] = new SqliteParameter("@p_priority_id", DbType.Int32);
                parametros[8].Value = cRM_Histor.PriorityId;
                parametros[9] = new SqliteParameter("@p_end_date", DbType.Date);
                parametros[9].Value = cRM_Histor.EndDate;
                parametros[10] = new SqliteParameter("@p_time", DbType.DateTime);
                parametros[10].Value = cRM_Histor.Time;
                parametros[11] = new SqliteParameter("@p_endtime", DbType.DateTime);
                parametros[11].Value = cRM_Histor.EndTime;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

         /// <summary>
         /// Deletes the history row with a matching Id; no other field of the entity is read.
         /// </summary>
         public int CRM_HistoryDelete(CRM_HistoryBE cRM_Histor)
         {
             SqliteParameter[] parametros = new SqliteParameter[1];

      const string sql = "Delete from CRM_History " +
             "    Where " +
             "        Id = @p_id";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = cRM_Histor.Id;

                return ExecuteCommand(sql, parametros);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

		  /// <summary>
		  /// Loads one history entry by Id and returns null when GetDataRow gives null. Each
		  /// non-null column is converted from its string form. The four date columns go through
		  /// Convert.ToDateTime, so their stored text must parse under the current culture.
		  /// </summary>
		  public CRM_HistoryBE CRM_HistorySelect(int cRM_HistorId)
        {
            CRM_HistoryBE entidade;
            DataRow dt;
            SqliteParameter[] parametros = new SqliteParameter[1];

            // The lowercase names in this list (incharge_user_id, state_id, priority_id, end_date,
            // time, endtime) are the keys used to read the row below.
            const string sql = "Select " +
                                    "Id, " +
                                    "CustomerKeyId, " +
                                    "Date, " +
                                    "Task_Id, " +
                                    "User, " +
                                    "Obs, " +
                                    "incharge_user_id, " +
                                    "state_id, " +
                                    "priority_id, " +
                                    "end_date,time,endtime " +
                               "From CRM_History " +
                                    "Where " +
                                        "Id = @p_id";

            try
            {
                parametros[0] = new SqliteParameter("@p_id", DbType.Int32);
                parametros[0].Value = cRM_HistorId;

                dt = this.GetDataRow(sql, parametros);

                if (dt != null)
                {
                    entidade = new CRM_HistoryBE();
                    if (!dt.IsNull("Id")) entidade.Id = Convert.ToInt32(dt["Id"].ToString());
                    if (!dt.IsNull("CustomerKeyId")) entidade.CustomerKeyId = dt["CustomerKeyId"].ToString();
                    if (!dt.IsNull("Date")) entidade.Date = Convert.ToDateTime(dt["Date"].ToString());
                    if (!dt.IsNull("Task_Id")) entidade.Task_Id = Convert.ToInt32(dt["Task_Id"].ToString());
                    if (!dt.IsNull("User")) entidade.User = Convert.ToInt32(dt["User"].ToString());
                    if (!dt.IsNull("Obs")) entidade.Obs = dt["Obs"].ToString();
                    if (!dt.IsNull("incharge_user_id")) entidade.InChargeUserId = Convert.ToInt32(dt["incharge_user_id"].ToString());
                    if (!dt.IsNull("state_id")) entidade.StateId = Convert.ToInt32(dt["state_id"].ToString());
                    if (!dt.IsNull("priority_id")) entidade.PriorityId = Convert.ToInt32(dt["priority_id"].ToString());
                    if (!dt.IsNull("end_date")) entidade.EndDate = Convert.ToDateTime(dt["end_date"].ToString());
                    if (!dt.IsNull("time")) entidade.Time = Convert.ToDateTime(dt["time"].ToString());
                    if (!dt.IsNull("endtime")) entidade.EndTime = Convert.ToDateTime(dt["endtime"].ToString());

                    return entidade;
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
		/// Returns all current-account rows for one customer key, ordered by Id, with Total rounded
		/// to two places. On any exception it logs and returns null instead of throwing, so a null
		/// result covers both a failure and a null table.
		/// </summary>
		public List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId)
        {
            // The key is written into the SQL as a literal with each single quote doubled, so A'B
            // becomes 'A''B' and stays one string. A null key becomes the empty string and matches
            // only rows whose key is empty.
            string sql = "SELECT Id, " +
                                "       CustomerKeyId, " +
                                "       CustomerName, " +
                                "       RegisterDate, " +
                                "       ExpirationDate, " +
                                "       SerieId, " +
                                "       DocNumber, " +
                                "       InternalNumber, " +
                                "       Description, " +
                                "       Total + 0.000000 as Total, " +
                                "       Type, " +
                                "       CurrencyId, " +
                                "       DocumentTypeId, " +
                                "      CurrencyRate" +
                                "  FROM CheckingAccountCustomers " +
                                " WHERE CustomerKeyId = '" + (customerKeyId ?? string.Empty).Replace("'", "''") + "' " +
                                " ORDER BY Id;";

            DataTable dt;
            CheckingAccountCustomersBE entidade = new CheckingAccountCustomersBE();
            List<CheckingAccountCustomersBE> lista = new List<CheckingAccountCustomersBE>();

            try
            {
              
                // This query runs through Db.CurrentDatabase, not through this instance's
                // GetDataTable as CheckingAccountCustomerSelectAll does.
                dt = Db.CurrentDatabase.GetDataTable(sql);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow registo = dt.Rows[i];

                        entidade = new CheckingAccountCustomersBE();
                        entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("Id")) entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("CustomerKeyId")) entidade.CustomerKeyId = registo["CustomerKeyId"].ToString();
                        if (!registo.IsNull("CustomerName")) entidade.CustomerName = registo["CustomerName"].ToString();
                        if (!registo.IsNull("RegisterDate")) entidade.RegisterDate = Convert.ToDateTime(registo["RegisterDate"].ToString());
                        if (!registo.IsNull("ExpirationDate")) entidade.ExpirationDate = Convert.ToDateTime(registo["ExpirationDate"].ToString());
                        if (!registo.IsNull("SerieId")) entidade.SerieId = Convert.ToInt32(registo["SerieId"].ToString());
                        if (!registo.IsNull("DocNumber")) entidade.DocNumber = Convert.ToInt32(registo["DocNumber"].ToString());
                        if (!registo.IsNull("InternalNumber")) entidade.InternalNumber = Convert.ToInt32(registo["InternalNumber"].ToString());
                        if (!registo.IsNull("Description")) entidade.Description = registo["Description"].ToString();
                        // Adding 0.000000 in the query makes SQLite return Total as a real number
                        // even when it is stored as an integer. Here the value is rounded to two
                        // places with midpoints away from zero, so a parsed 2.125 becomes 2.13 and
                        // -2.125 becomes -2.13.
                        if (!registo.IsNull("Total")) entidade.Total = Math.Round(RalnoRa.Utils.StringUtils.StringToDecimal(registo["Total"].ToString()), 2, MidpointRounding.AwayFromZero);
                        if (!registo.IsNull("Type")) entidade.Type = registo["Type"].ToString();
                        if (!registo.IsNull("CurrencyId")) entidade.CurrencyId = Convert.ToInt32(registo["CurrencyId"].ToString());
                        if (!registo.IsNull("DocumentTypeId")) entidade.DocumentTypeId = Convert.ToInt32(registo["DocumentTypeId"].ToString());
                        if (!registo.IsNull("CurrencyRate")) entidade.CurrencyRate = StringUtils.StringToDecimal(registo["CurrencyRate"].ToString());

                        lista.Add(entidade);
                    }

                    return lista;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Unlike the task and history methods, this method swallows the error after
                // logging it.
                Log.Write(ex);
                return null;
            }
        }
		
		
		/// <summary>
		/// Returns a detailed movement list for one customer, ordered by Id. It has one summary row
		/// for each movement of Type 'C', plus one row for each document body line joined to any of
		/// the customer's movements. Any exception is logged and null is returned.
		/// </summary>
		public List<CheckingAccountCustomersBE> GetAllDetailedFromCustomer(string customerKeyId)
		{
		    // The first branch fills constant values: quantity 1, price 1, terminal 0 and user 0.
		    // It builds ItemKeyId as SerieId/DocNumber, so series 3 and number 17 give "3/17". The
		    // second branch matches body lines on document type, series and number. Its
		    // CreationDate IS NOT NULL filter drops rows whose creation date is null, which
		    // includes movements where the LEFT JOIN found no line. UNION ALL keeps every row from
		    // both branches.
		    string sql = @"SELECT
                                    CC.Id AS Id,
                                    CC.RegisterDate AS CreationDate,
                                    CC.ExpirationDate AS ExpirationDate,
                                    (CC.SerieId || '/' || CC.DocNumber) AS ItemKeyId,
                                    CC.Description AS ItemDescription,
                                    (1) AS Quantity,
                                    (1) AS RetailPrice,
                                    CC.Total + 0.000000 AS TotalAmount,
                                    (0) AS Terminal,
                                    (0) AS Userid,
                                    CC.Type AS MovementType,
                                    CC.CurrencyId AS CurrencyId,
                                    CC.DocumentTypeId AS DocumentTypeId,
                                    CC.CurrencyRate AS CurrencyRate
                                FROM CheckingAccountCustomers AS CC
                                WHERE CC.Type = 'C' AND CC.CustomerKeyId = '" + (customerKeyId ?? string.Empty).Replace("'", "''") + @"'
                                UNION ALL
                                SELECT
                                    CC.Id,
                                    DATE(db.CreationDate) AS CreationDate,
                                    CC.ExpirationDate AS ExpirationDate,
                                    db.ItemKeyId AS ItemKeyId,
                                    db.ItemDescription AS ItemDescription,
                                    db.Quantity AS Quantity,
                                    db.RetailPrice AS RetailPrice,
                                    db.TotalAmount + 0.000000 AS TotalAmount,
                                    db.Terminal AS Terminal,
                                    db.CreationUserid AS Userid,
                                    CC.Type AS MovementType,
                                    CC.CurrencyId,
                                    cc.DocumentTypeId,
                                    cc.CurrencyRate
                                FROM CheckingAccountCustomers AS CC
                                LEFT JOIN DocumentsBodys AS db 
                                       ON db.DocumentTypeId = CC.DocumentTypeId
                                      AND db.SerieId = CC.SerieId
                                      AND db.Number = CC.DocNumber
                                WHERE
                                    CC.CustomerKeyId = '" + (customerKeyId ?? string.Empty).Replace("'", "''") + @"' AND CreationDate IS NOT NULL
                                ORDER BY Id;";

            DataTable dt;
            CheckingAccountCustomersBE entidade = new CheckingAccountCustomersBE();
            List<CheckingAccountCustomersBE> lista = new List<CheckingAccountCustomersBE>();

            try
            {

                // ORDER BY Id sorts the combined result, so a movement's summary row and its body
                // lines come out next to each other. The query does not fix their order among
                // themselves.
                dt = Db.CurrentDatabase.GetDataTable(sql);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow registo = dt.Rows[i];

                        entidade = new CheckingAccountCustomersBE();

                        // The column names of a UNION come from its first SELECT, which is why the
                        // reads use CreationDate, ItemKeyId, ItemDescription, TotalAmount,
                        // Terminal, Userid and MovementType.
                        if (!registo.IsNull("Id")) entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        // CreationDate fills RegisterDate. On body-line rows SQLite's DATE() has
                        // kept only the day part, so the parsed value falls at midnight.
                        if (!registo.IsNull("CreationDate")) entidade.RegisterDate = Convert.ToDateTime(registo["CreationDate"].ToString());
                        if (!registo.IsNull("ExpirationDate")) entidade.ExpirationDate = Convert.ToDateTime(registo["ExpirationDate"].ToString());
                        if (!registo.IsNull("ItemKeyId")) entidade.ItemKeyId = registo["ItemKeyId"].ToString();
                        if (!registo.IsNull("ItemDescription")) entidade.Description = registo["ItemDescription"].ToString();
                        // Quantity and RetailPrice are both 1 on summary rows and come from the
                        // body line on detail rows.
                        if (!registo.IsNull("Quantity")) entidade.Quantity = StringUtils.StringToDecimal(registo["Quantity"].ToString());
                        if (!registo.IsNull("RetailPrice")) entidade.RetailPrice = StringUtils.StringToDecimal(registo["RetailPrice"].ToString());
                        // Like Total in GetAllFromCustomer, TotalAmount arrives as a real because
                        // of the added 0.000000, but it is not rounded here.
                        if (!registo.IsNull("TotalAmount")) entidade.Total = StringUtils.StringToDecimal(registo["TotalAmount"].ToString());
                        // TerminalId and UserId are 0 on summary rows, and on detail rows they
                        // come from the body line's Terminal and CreationUserid.
                        if (!registo.IsNull("Terminal")) entidade.TerminalId = Convert.ToInt32(registo["Terminal"].ToString());
                        if (!registo.IsNull("Userid")) entidade.UserId = Convert.ToInt32(registo["Userid"].ToString());
                        // MovementType is CC.Type in both branches, so each row carries the type
                        // of the movement it belongs to.
                        if (!registo.IsNull("MovementType")) entidade.Type = registo["MovementType"].ToString();
                        if (!registo.IsNull("CurrencyId")) entidade.CurrencyId = Convert.ToInt32(registo["CurrencyId"].ToString());
                        if (!registo.IsNull("DocumentTypeId")) entidade.DocumentTypeId = Convert.ToInt32(registo["DocumentTypeId"].ToString());
                        if (!registo.IsNull("CurrencyRate")) entidade.CurrencyRate = StringUtils.StringToDecimal(registo["CurrencyRate"].ToString());
                        

                        lista.Add(entidade);
                    }

                    return lista;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
		}	
	}
}
