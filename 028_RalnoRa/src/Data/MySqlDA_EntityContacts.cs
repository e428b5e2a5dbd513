/*
 * Maps rows of the CustomersContacts, CRM_Task, CRM_History and CheckingAccountCustomers tables to
 * entity objects and back, as part of the MySqlDA class. Each write puts a fixed SQL text and
 * named MySqlParameter values into ExecuteCommand and returns its result. Each single-row read
 * goes through GetDataRow and copies every non-null column into a new entity, or returns null when
 * no row comes back. The two checking-account readers embed the escaped customer key in the SQL
 * and load a DataTable from Db.CurrentDatabase. Single-row methods log an exception and rethrow
 * it, while the list readers log it and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Linq;
using MySql.Data.MySqlClient;

using Newtonsoft.Json;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class MySqlDA
  {
   	/// <summary>
   	/// Overwrites every stored column of the CustomersContacts row whose Id equals entityContact.Id
   	/// with the entity's values. A null or empty property is written as it is, so a caller that
   	/// fills only some fields will blank out the others. The result is whatever ExecuteCommand
   	/// returns.
   	/// </summary>
   	public Int32 EntityContactsUpdate(EntityContactsBE entityContact)
    {
      MySqlParameter[] sqlParams;
      String sqlCmd;
  
      Int32 returnValue;
      try
      {
				// The array size must equal the number of parameters filled below, 24 here. A
				// longer array would leave null slots, and a shorter one throws
				// IndexOutOfRangeException while it is being filled.
				sqlParams = new MySqlParameter[24];
				sqlCmd = @"Update CustomersContacts
                     Set
                         CustomerKeyId = @p_customerKeyId
                        , Name = @p_name
                        , Sex = @p_sex
                        , BirthDate = @p_birthDate
                        , Address = @p_address
                        , Phone1 = @p_phone1
                        , Phone2 = @p_phone2
                        , MobilePhone1 = @p_mobilePhone1
                        , MobilePhone2 = @p_mobilePhone2
                        , MobilePhone3 = @p_mobilePhone3
                        , Email1 = @p_email1
                        , Email2 = @p_email2
                        , Email3 = @p_email3
                        , Obs = @p_obs
                        , Title = @p_title
                        , PostalCode = @p_postalCode
                        , State = @p_state
                        , Position = @p_position
                        , FaceBook = @p_faceBook
                        , LinkedIn = @p_linkedIn
                        , Skype = @p_skype
                        , SyncStamp = @p_syncStamp
                        , PicturePath = @p_picturePath
                     Where
                         Id = @p_id;";
                
				// MySqlClient binds parameters by name, so their order in the array does not have
				// to follow the SET order. For example, @p_syncStamp sits at index 19 but is the
				// second-to-last assignment in the SQL.
				sqlParams[0] = new MySqlParameter("@p_id", entityContact.Id);
				// The entity's EntityKeyId property is stored in the CustomerKeyId column.
				// CustomersContactsSelect maps it back the same way.
				sqlParams[1] = new MySqlParameter("@p_customerKeyId", entityContact.EntityKeyId);
				sqlParams[2] = new MySqlParameter("@p_name", entityContact.Name);
				sqlParams[3] = new MySqlParameter("@p_sex", entityContact.Sex);
				sqlParams[4] = new MySqlParameter("@p_birthDate", entityContact.BirthDate);
				sqlParams[5] = new MySqlParameter("@p_address", entityContact.Address);
				sqlParams[6] = new MySqlParameter("@p_phone1", entityContact.Phone1);
				sqlParams[7] = new MySqlParameter("@p_phone2", entityContact.Phone2);
				sqlParams[8] = new MySqlParameter("@p_mobilePhone1", entityContact.MobilePhone1);
				sqlParams[9] = new MySqlParameter("@p_mobilePhone2", entityContact.MobilePhone2);
				sqlParams[10] = new MySqlParameter("@p_mobilePhone3", entityContact.MobilePhone3);
				sqlParams[11] = new MySqlParameter("@p_email1", entityContact.Email1);
				sqlParams[12] = new MySqlParameter("@p_email2", entityContact.Email2);
				sqlParams[13] = new MySqlParameter("@p_email3", entityContact.Email3);
				sqlParams[14] = new MySqlParameter("@p_obs", entityContact.Obs);
				sqlParams[15] = new MySqlParameter("@p_title", entityContact.Title);
				sqlParams[16] = new MySqlParameter("@p_postalCode", entityContact.PostalCode);
				sqlParams[17] = new MySqlParameter("@p_state", entityContact.State);
				sqlParams[18] = new MySqlParameter("@p_position", entityContact.Position);
				// SyncStamp is not read from the entity. It is always set to the local clock of
				// the process at the time of the update, so any value the caller set is ignored.
				sqlParams[19] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				sqlParams[20] = new MySqlParameter("@p_faceBook", entityContact.FaceBook);
				sqlParams[21] = new MySqlParameter("@p_linkedIn", entityContact.LinkedIn);
				sqlParams[22] = new MySqlParameter("@p_skype", entityContact.Skype);
                sqlParams[23] = new MySqlParameter("@p_picturePath", entityContact.PicturePath);

	      // Nothing is written if no row has this Id. The method still returns normally, with
	      // ExecuteCommand's result.
	      returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
      }
      catch (Exception ex)
      {
        // The exception is logged here and then rethrown, so callers see the failure as well as
        // the log entry.
        RalnoRa.Utils.Log.Write(ex);
        throw ex;
      }

      return returnValue;
    }
	    /// <summary>
	    /// Deletes the CustomersContacts row matching entityContact.Id. No other property of the
	    /// entity is read.
	    /// </summary>
	    public Int32 EntityContactsDelete(EntityContactsBE entityContact)
    {
      MySqlParameter[] sqlParams;
      String sqlCmd;
  
      Int32 returnValue;
      try
      {
				sqlParams = new MySqlParameter[1];
				sqlCmd = @"Delete from CustomersContacts
                    Where
                        Id = @p_id;";
                
				sqlParams[0] = new MySqlParameter("@p_id", entityContact.Id);

	      returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
      }
      catch (Exception ex)
      {
        RalnoRa.Utils.Log.Write(ex);
        throw ex;
      }

      return returnValue;
    }
	    /// <summary>
	    /// Loads one CustomersContacts row by Id into a new EntityContactsBE, or returns null when
	    /// GetDataRow returns none. Any failure is logged and rethrown.
	    /// </summary>
	    public EntityContactsBE CustomersContactsSelect(Int32 entityContactId)
    {
      EntityContactsBE entityContactsBE;
      MySqlParameter[] sqlParams;
      String sqlCmd;
  
      DataRow dataRow;

      try
      {
				sqlParams = new MySqlParameter[1];
				sqlCmd = @"Select 
        Id, CustomerKeyId, Name, Sex, BirthDate, Address, Phone1, Phone2, MobilePhone1, MobilePhone2, MobilePhone3
    , Email1, Email2, Email3, Obs, Title, PostalCode, State, Position, FaceBook, LinkedIn, Skype, PicturePath
    From CustomersContacts
    Where
        Id = @p_id;";            
				sqlParams[0] = new MySqlParameter("@p_id", entityContactId);

        // GetDataRow returns a single DataRow. Because the WHERE clause filters on Id, at most the
        // one matching contact is expected.
        dataRow = this.GetDataRow(sqlCmd, sqlParams);
		    
        if (dataRow != null)
        {
        
				entityContactsBE = new EntityContactsBE();
			
        // Every column is checked for DBNull before it is read. A NULL column leaves the property
        // at whatever default EntityContactsBE gives it, instead of failing in the conversion.
        if (!dataRow.IsNull("Id"))
        {          
          // The value is turned into text and then parsed back as an Int32, so a stored Id above
          // Int32.MaxValue would throw OverflowException.
          entityContactsBE.Id= Convert.ToInt32(dataRow["Id"].ToString());
        }
        if (!dataRow.IsNull("CustomerKeyId"))
        {          
          entityContactsBE.EntityKeyId= dataRow["CustomerKeyId"].ToString();
        }
        if (!dataRow.IsNull("Name"))
        {          
          entityContactsBE.Name= dataRow["Name"].ToString();
        }
        if (!dataRow.IsNull("Sex"))
        {          
          // Sex goes through DbUtil.GetBoolean rather than a Convert call, which makes it the only
          // boolean field mapped in this method.
          entityContactsBE.Sex= DbUtil.GetBoolean(dataRow["Sex"]);
        }
        if (!dataRow.IsNull("BirthDate"))
        {          
          // The date goes through its string form before Convert.ToDateTime parses it again, so
          // formatting and parsing both use the current culture.
          entityContactsBE.BirthDate= Convert.ToDateTime(dataRow["BirthDate"].ToString());
        }
        if (!dataRow.IsNull("Address"))
        {          
          entityContactsBE.Address= dataRow["Address"].ToString();
        }
        if (!dataRow.IsNull("Phone1"))
        {          
          entityContactsBE.Phone1= dataRow["Phone1"].ToString();
        }
        if (!dataRow.IsNull("Phone2"))
        {          
          entityContactsBE.Phone2= dataRow["Phone2"].ToString();
        }
        if (!dataRow.IsNull("MobilePhone1"))
        {          
          entityContactsBE.MobilePhone1= dataRow["MobilePhone1"].ToString();
        }
        if (!dataRow.IsNull("MobilePhone2"))
        {          
          entityContactsBE.MobilePhone2= dataRow["MobilePhone2"].ToString();
        }
        if (!dataRow.IsNull("MobilePhone3"))
        {          
          entityContactsBE.MobilePhone3= dataRow["MobilePhone3"].ToString();
        }
        if (!dataRow.IsNull("Email1"))
        {          
          entityContactsBE.Email1= dataRow["Email1"].ToString();
        }
        if (!dataRow.IsNull("Email2"))
        {          
          entityContactsBE.Email2= dataRow["Email2"].ToString();
        }
        if (!dataRow.IsNull("Email3"))
        {          
          entityContactsBE.Email3= dataRow["Email3"].ToString();
        }
        if (!dataRow.IsNull("Obs"))
        {          
          entityContactsBE.Obs= dataRow["Obs"].ToString();
        }
        if (!dataRow.IsNull("Title"))
        {          
          entityContactsBE.Title= dataRow["Title"].ToString();
        }
        if (!dataRow.IsNull("PostalCode"))
        {          
          entityContactsBE.PostalCode= dataRow["PostalCode"].ToString();
        }
        if (!dataRow.IsNull("State"))
        {          
          entityContactsBE.State= dataRow["State"].ToString();
        }
        if (!dataRow.IsNull("Position"))
        {          
          entityContactsBE.Position= dataRow["Position"].ToString();
        }
        if (!dataRow.IsNull("FaceBook"))
        {          
          entityContactsBE.FaceBook= dataRow["FaceBook"].ToString();
        }
        if (!dataRow.IsNull("LinkedIn"))
        {          
          entityContactsBE.LinkedIn = dataRow["LinkedIn"].ToString();
        }
        if (!dataRow.IsNull("Skype"))
        {          
          entityContactsBE.Skype = dataRow["Skype"].ToString();
        }
        if (!dataRow.IsNull("PicturePath"))
        {
            entityContactsBE.PicturePath = dataRow["PicturePath"].ToString();
        }
				// A found row always produces an entity, even when every optional column is NULL.
				return entityContactsBE;
		    
	        }
        // A null result means that no row matched the Id.
        return null;
	
      }
      catch (Exception ex)
      {
        RalnoRa.Utils.Log.Write(ex);
        throw ex;
      }
    }
	    /// <summary>
	    /// Returns the largest Id in CustomersContacts. For example, rows with Ids 4, 9 and 12 give
	    /// 12. An empty table makes MAX return NULL, and this method turns that into 0.
	    /// </summary>
	    public int EntityContactsSelectId()
    {
      String sqlCmd;
  
      DataRow dataRow;

      try
      {
        sqlCmd = @"Select 
        Max(Id) as Id
    From CustomersContacts;";

        dataRow = this.GetDataRow(sqlCmd);
		    
        if (dataRow != null)
        {
  				// The default of 0 covers the NULL that MAX(Id) yields over an empty table.
  				int entityContactId = 0;
          if (!dataRow.IsNull("Id"))
          {          
            entityContactId= Convert.ToInt32(dataRow["Id"].ToString());
          }
          return entityContactId;
	      }
        // This 0 is reached only if GetDataRow returns no row at all. Because an aggregate query
        // always produces one row, the empty-table case is normally handled by the branch above.
        return 0;
	
      }
      catch (Exception ex)
      {
        RalnoRa.Utils.Log.Write(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Adds a CRM_Task row containing only Name. Id is not among the inserted columns.
    /// </summary>
    public Int32 CRM_TaskInsert(CRM_TaskBE crm_Task)
    {
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[2];
            // The SQL refers only to @p_name. The @p_id value placed in the array is never
            // referenced by this statement.
            sqlCmd = @"Insert into CRM_Task(
                        Name)
                    values(
                        @p_name);";

            sqlParams[0] = new MySqlParameter("@p_id", crm_Task.Id);
            sqlParams[1] = new MySqlParameter("@p_name", crm_Task.Name);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Renames the CRM_Task row whose Id matches. Name is the only column that changes.
    /// </summary>
    public Int32 CRM_TaskUpdate(CRM_TaskBE crm_Task)
    {
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[2];
            sqlCmd = @"Update CRM_Task
                     Set
                         Name = @p_name
                     Where
                         Id = @p_id;";

            sqlParams[0] = new MySqlParameter("@p_id", crm_Task.Id);
            sqlParams[1] = new MySqlParameter("@p_name", crm_Task.Name);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Removes the task whose Id matches. Only Id is read from the entity.
    /// </summary>
    public Int32 CRM_TaskDelete(CRM_TaskBE crm_Task)
    {
        // The same one-parameter delete pattern used for contacts, applied to the CRM_Task table.
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[1];
            sqlCmd = @"Delete from CRM_Task
                    Where
                        Id = @p_id;";

            sqlParams[0] = new MySqlParameter("@p_id", crm_Task.Id);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Loads one CRM_Task by Id. It returns null when no row matches, and it logs and rethrows any
    /// exception.
    /// </summary>
    public CRM_TaskBE CRM_TaskSelect(Int32 crm_TaskId)
    {
        CRM_TaskBE crm_TaskBE;
        MySqlParameter[] sqlParams;
        String sqlCmd;

        DataRow dataRow;

        try
        {
            sqlParams = new MySqlParameter[1];
            sqlCmd = @"Select 
        Id, Name
    From CRM_Task
    Where
        Id = @p_id;";
            sqlParams[0] = new MySqlParameter("@p_id", crm_TaskId);

            // The row is looked up by the crm_TaskId argument, not by an entity, so the caller
            // needs only the key.
            dataRow = this.GetDataRow(sqlCmd, sqlParams);

            if (dataRow != null)
            {

                crm_TaskBE = new CRM_TaskBE();

                if (!dataRow.IsNull("Id"))
                {
                    crm_TaskBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
                }
                if (!dataRow.IsNull("Name"))
                {
                    crm_TaskBE.Name = dataRow["Name"].ToString();
                }
                return crm_TaskBE;

            }
            // Null means that no task has this Id.
            return null;

        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }
    }
    /// <summary>
    /// Inserts a CRM_History row from the entity's eleven non-Id fields. Id is not in the insert
    /// column list.
    /// </summary>
    public Int32 CRM_HistoryInsert(CRM_HistoryBE cRM_Histor)
    {
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[12];
            // The column list and the VALUES list must stay in the same position order. A column
            // added to one but not the other makes the statement fail.
            sqlCmd = @"Insert into CRM_History(
                        CustomerKeyId, Date, Task_Id, User, Obs, incharge_user_id, state_id, priority_id, end_date,time,endtime )
                    values(
                        @p_customerKeyId, @p_date, @p_task_Id, @p_user, @p_obs, @p_incharge_user_id, @p_state_id, @p_priority_id, @p_end_date,@p_time,@p_endtime);";

            // @p_id is bound but never appears in this INSERT text. The remaining eleven names
            // match the VALUES placeholders.
            sqlParams[0] = new MySqlParameter("@p_id", cRM_Histor.Id);
            sqlParams[1] = new MySqlParameter("@p_customerKeyId", cRM_Histor.CustomerKeyId);
            sqlParams[2] = new MySqlParameter("@p_date", cRM_Histor.Date);
            sqlParams[3] = new MySqlParameter("@p_task_Id", cRM_Histor.Task_Id);
            sqlParams[4] = new MySqlParameter("@p_user", cRM_Histor.User);
            sqlParams[5] = new MySqlParameter("@p_obs", cRM_Histor.Obs);
            sqlParams[6] = new MySqlParameter("@p_incharge_user_id", cRM_Histor.InChargeUserId);
            sqlParams[7] = new MySqlParameter("@p_state_id", cRM_Histor.StateId);
            sqlParams[8] = new MySqlParameter("@p_priority_id", cRM_Histor.PriorityId);
            sqlParams[9] = new MySqlParameter("@p_end_date", cRM_Histor.EndDate);
            sqlParams[10] = new MySqlParameter("@p_time", cRM_Histor.Time);
            // Time and EndTime are stored in their own time and endtime columns, apart from Date
            // and EndDate.
            sqlParams[11] = new MySqlParameter("@p_endtime", cRM_Histor.EndTime);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Rewrites all eleven non-key columns of the CRM_History row matching Id. As with the contact
    /// update, fields the caller left empty overwrite the stored values.
    /// </summary>
    public Int32 CRM_HistoryUpdate(CRM_HistoryBE cRM_Histor)
    {
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[12];
            // Here the columns are listed as Time and EndTime, while the insert and select use
            // time and endtime. MySQL matches column names without regard to case, so both refer
            // to the same columns.
            sqlCmd = @"Update CRM_History
                     Set
                         CustomerKeyId = @p_customerKeyId, Date = @p_date, Task_Id = @p_task_Id, User = @p_user, Obs = @p_obs, incharge_user_id = @p_incharge_user_id, state_id= @p_state_id, priority_id = @p_priority_id, end_date = @p_end_date, Time = @p_time, EndTime = @p_endtime
                     Where
                         Id = @p_id;";

            sqlParams[0] = new MySqlParameter("@p_id", cRM_Histor.Id);
            sqlParams[1] = new MySqlParameter("@p_customerKeyId", cRM_Histor.CustomerKeyId);
            sqlParams[2] = new MySqlParameter("@p_date", cRM_Histor.Date);
            sqlParams[3] = new MySqlParameter("@p_task_Id", cRM_Histor.Task_Id);
            sqlParams[4] = new MySqlParameter("@p_user", cRM_Histor.User);
            sqlParams[5] = new MySqlParameter("@p_obs", cRM_Histor.Obs);
            sqlParams[6] = new MySqlParameter("@p_incharge_user_id", cRM_Histor.InChargeUserId);
            sqlParams[7] = new MySqlParameter("@p_state_id", cRM_Histor.StateId);
            sqlParams[8] = new MySqlParameter("@p_priority_id", cRM_Histor.PriorityId);
            sqlParams[9] = new MySqlParameter("@p_end_date", cRM_Histor.EndDate);
            sqlParams[10] = new MySqlParameter("@p_time", cRM_Histor.Time);
            sqlParams[11] = new MySqlParameter("@p_endtime", cRM_Histor.EndTime);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Deletes the CRM_History row with the entity's Id. Only Id is read from the entity.
    /// </summary>
    public Int32 CRM_HistoryDelete(CRM_HistoryBE cRM_Histor)
    {
        MySqlParameter[] sqlParams;
        String sqlCmd;

        Int32 returnValue;
        try
        {
            sqlParams = new MySqlParameter[1];
            sqlCmd = @"Delete from CRM_History
                    Where
                        Id = @p_id;";

            sqlParams[0] = new MySqlParameter("@p_id", cRM_Histor.Id);

            returnValue = this.ExecuteCommand(sqlCmd, sqlParams);
        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }

        return returnValue;
    }
    /// <summary>
    /// Loads one CRM_History row by Id into a new CRM_HistoryBE. It returns null when no row
    /// matches, and it logs and rethrows any exception.
    /// </summary>
    public CRM_HistoryBE CRM_HistorySelect(Int32 cRM_HistorId)
    {
        CRM_HistoryBE cRM_HistorBE;
        MySqlParameter[] sqlParams;
        String sqlCmd;

        DataRow dataRow;

        try
        {
            sqlParams = new MySqlParameter[1];
            sqlCmd = @"Select
        Id, CustomerKeyId, Date, Task_Id, User, Obs, incharge_user_id, state_id, priority_id, end_date,time,endtime
    From CRM_History
    Where
        Id = @p_id;";
            sqlParams[0] = new MySqlParameter("@p_id", cRM_HistorId);

            // At most the single row that matches the Id filter is used.
            dataRow = this.GetDataRow(sqlCmd, sqlParams);

            if (dataRow != null)
            {

                cRM_HistorBE = new CRM_HistoryBE();

                if (!dataRow.IsNull("Id"))
                {
                    cRM_HistorBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
                }
                if (!dataRow.IsNull("CustomerKeyId"))
                {
                    cRM_HistorBE.CustomerKeyId = dataRow["CustomerKeyId"].ToString();
                }
                if (!dataRow.IsNull("Date"))
                {
                    cRM_HistorBE.Date = Convert.ToDateTime(dataRow["Date"].ToString());
                }
                if (!dataRow.IsNull("Task_Id"))
                {
                    cRM_HistorBE.Task_Id = Convert.ToInt32(dataRow["Task_Id"].ToString());
                }
                if (!dataRow.IsNull("User"))
                {
                    // The User column is parsed as an Int32, so the stored value must be numeric
                    // text. Otherwise Convert.ToInt32 throws FormatException, which the catch
                    // block logs and rethrows.
                    cRM_HistorBE.User = Convert.ToInt32(dataRow["User"].ToString());
                }
                if (!dataRow.IsNull("Obs"))
                {
                    cRM_HistorBE.Obs = dataRow["Obs"].ToString();
                }
                if (!dataRow.IsNull("incharge_user_id"))
                {
                    cRM_HistorBE.InChargeUserId = Convert.ToInt32(dataRow["incharge_user_id"].ToString());
                }
                if (!dataRow.IsNull("state_id"))
                {
                    cRM_HistorBE.StateId = Convert.ToInt32(dataRow["state_id"].ToString());
                }
                if (!dataRow.IsNull("priority_id"))
                {
                    cRM_HistorBE.PriorityId = Convert.ToInt32(dataRow["priority_id"].ToString());
                }
                if (!dataRow.IsNull("end_date"))
                {
                    cRM_HistorBE.EndDate = Convert.ToDateTime(dataRow["end_date"].ToString());
                }
                // The time column is read into a DateTime with Convert.ToDateTime on its text
                // form. The text therefore has to be something that DateTime parsing accepts.
                if (!dataRow.IsNull("time"))
                {
                    cRM_HistorBE.Time = Convert.ToDateTime(dataRow["time"].ToString());
                }
                if (!dataRow.IsNull("endtime"))
                {
                    cRM_HistorBE.EndTime = Convert.ToDateTime(dataRow["endtime"].ToString());
                }
                // NULL columns keep the entity's defaults, so a nullable column such as end_date
                // that is NULL leaves EndDate unchanged.
                return cRM_HistorBE;

            }
            return null;

        }
        catch (Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);
            throw ex;
        }
    }

    /// <summary>
    /// Lists all CheckingAccountCustomers rows for one customer key, ordered by RegisterDate. It
    /// returns an empty list when there are no rows and null when the table is null or any
    /// exception occurs.
    /// </summary>
    public List<CheckingAccountCustomersBE> GetAllFromCustomer(
      String customerKeyId)
    {
      // The customer key is put into the SQL text inside quotes after MySqlHelper.EscapeString. A
      // null key is turned into an empty string first, so the query then matches rows whose
      // CustomerKeyId is empty.
      string sql = "SELECT Id," +
          "       CustomerKeyId," +
          "       CustomerName," +
          "       RegisterDate," +
          "       ExpirationDate," +
          "       SerieId," +
          "       DocNumber," +
          "       InternalNumber," +
          "       Description," +
          "       Total," +
          "       Type," +
          "       CurrencyId," +
          "       DocumentTypeId," +
					"       CurrencyRate " +
          " FROM CheckingAccountCustomers " +
          " WHERE CustomerKeyId = '" + MySqlHelper.EscapeString(customerKeyId ?? "") + "' " +
          " ORDER BY RegisterDate;";

      // These declarations are filled inside the try block. The first CheckingAccountCustomersBE
      // created here is replaced on every loop pass before it is used.
      DataTable dataTable = null;
      CheckingAccountCustomersBE checkingAccountCustomersBE = new CheckingAccountCustomersBE();
      List<CheckingAccountCustomersBE> listCheckingAccountCustomersBE = new List<CheckingAccountCustomersBE>();

      try
      {

        // This reads through Db.CurrentDatabase, not through this class's GetDataRow or
        // ExecuteCommand.
        dataTable = Db.CurrentDatabase.GetDataTable(sql);

        if (dataTable != null)
        {
          // Each DataRow becomes a new entity, so the list has exactly one item per row and keeps
          // the RegisterDate order from the query.
          for (int i = 0; i < dataTable.Rows.Count; i++)
          {
            DataRow dataRow = dataTable.Rows[i];

            // A fresh object is needed on each pass. Reusing one instance would fill the list with
            // references to the same last row.
            checkingAccountCustomersBE = new CheckingAccountCustomersBE();
            checkingAccountCustomersBE.Id = Convert.ToInt32(dataRow["Id"].ToString());

            if (!dataRow.IsNull("Id"))
            {
              checkingAccountCustomersBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
            }

            if (!dataRow.IsNull("CustomerKeyId"))
            {
              checkingAccountCustomersBE.CustomerKeyId = dataRow["CustomerKeyId"].ToString();
            }

            if (!dataRow.IsNull("CustomerName"))
            {
              checkingAccountCustomersBE.CustomerName = dataRow["CustomerName"].ToString();
            }

            if (!dataRow.IsNull("RegisterDate"))
            {
              checkingAccountCustomersBE.RegisterDate = Convert.ToDateTime(dataRow["RegisterDate"].ToString());
            }

            if (!dataRow.IsNull("ExpirationDate"))
            {
              checkingAccountCustomersBE.ExpirationDate = Convert.ToDateTime(dataRow["ExpirationDate"].ToString());
            }

            if (!dataRow.IsNull("SerieId"))
            {
              checkingAccountCustomersBE.SerieId = Convert.ToInt32(dataRow["SerieId"].ToString());
            }

            if (!dataRow.IsNull("DocNumber"))
            {
              checkingAccountCustomersBE.DocNumber = Convert.ToInt32(dataRow["DocNumber"].ToString());
            }

            if (!dataRow.IsNull("InternalNumber"))
            {
              checkingAccountCustomersBE.InternalNumber = Convert.ToInt32(dataRow["InternalNumber"].ToString());
            }

            if (!dataRow.IsNull("Description"))
            {
              checkingAccountCustomersBE.Description = dataRow["Description"].ToString();
            }

            // Total is parsed with StringUtils.StringToDecimal and then rounded to 2 places away
            // from zero. For example, 12.345 becomes 12.35 and -12.345 becomes -12.35, where
            // banker's rounding would give 12.34.
            if (!dataRow.IsNull("Total")) {
              checkingAccountCustomersBE.Total =
								Math.Round(
									StringUtils.StringToDecimal(dataRow["Total"].ToString()), 2,
									MidpointRounding.AwayFromZero);
            }

            if (!dataRow.IsNull("Type"))
            {
              checkingAccountCustomersBE.Type = dataRow["Type"].ToString();
            }

            if (!dataRow.IsNull("CurrencyId"))
            {
              checkingAccountCustomersBE.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
            }

            if (!dataRow.IsNull("DocumentTypeId"))
            {
              checkingAccountCustomersBE.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
            }

						if (!dataRow.IsNull("CurrencyRate")) {
							// CurrencyRate is parsed the same way as Total but is not rounded.
							checkingAccountCustomersBE.CurrencyRate =	StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
						}

            listCheckingAccountCustomersBE.Add(checkingAccountCustomersBE);
          }

          // An empty list, not null, is returned when the customer has no movements.
          return listCheckingAccountCustomersBE;

        }

        // Null here means that GetDataTable returned no table.
        return null;
      }
      catch (Exception ex)
      {
        // Unlike the single-row methods, this one swallows the exception after logging it. Callers
        // therefore get null and cannot tell a failure apart from a missing table.
        RalnoRa.Utils.Log.Write(ex);
        return null;
      }
    }

    /// <summary>
    /// Builds a detailed statement for one customer by combining two sources. Type 'C' movements
    /// appear as a single line each, and the other movements are expanded into the DocumentsBodys
    /// lines of their document. Errors and a null table give null.
    /// </summary>
    public List<CheckingAccountCustomersBE> GetAllDetailedFromCustomer(
      String customerKeyId)
    {
			// The key is escaped once and placed into both halves of the UNION below. Null becomes
			// an empty string.
			string escapedCustomerKeyId = MySqlHelper.EscapeString(customerKeyId ?? "");
			// The first SELECT gives each 'C' entry fixed values: Quantity and RetailPrice 1,
			// Terminal and Userid 0, and ItemKeyId as SerieId/DocNumber, so serie 3 number 15
			// gives "3/15". The second SELECT takes each body line's total as TotalAmount +
			// ServiceTaxValue - HoldingTaxValue, so 100 + 10 - 5 gives 105. ORDER BY Id sorts the
			// combined result.
			string sql = @"Select
					CC.Id AS Id,
				    CC.RegisterDate AS CreationDate,
					CC.ExpirationDate AS ExpirationDate,
				    CONCAT(CC.SerieId, '/', CC.DocNumber) AS ItemKeyId,
				    CC.Description AS ItemDescription,
				    (1) AS Quantity,
				    (1) AS RetailPrice,
				    cc.Total AS TotalAmount,
				    (0) AS Terminal,
				    (0) AS Userid,
				    CC.Type AS MovementType,
					CC.CurrencyId,
                    CC.DocumentTypeId,
					CC.CurrencyRate
				FROM CheckingAccountCustomers AS CC
				WHERE CC.Type = 'C' AND CC.CustomerKeyId = '" + escapedCustomerKeyId + @"'
				UNION ALL
				SELECT 
					CC.Id AS Id,
					DATE(db.CreationDate) AS CreationDate,
					CC.ExpirationDate AS ExpirationDate,
					db.ItemKeyId AS ItemKeyId,
					db.ItemDescription AS ItemDescription,
					db.Quantity AS Quantity,
					db.RetailPrice AS RetailPrice,
					db.TotalAmount + db.ServiceTaxValue - db.HoldingTaxValue as TotalAmount,
					db.Terminal AS Terminal,
					db.CreationUserid AS Userid,
					CC.Type AS MovementType,
					CC.CurrencyId,
                    CC.DocumentTypeId,
					CC.CurrencyRate
				FROM CheckingAccountCustomers AS CC
				LEFT JOIN DocumentsBodys AS db 
					   ON db.DocumentTypeId = CC.DocumentTypeId
					  AND db.SerieId = CC.SerieId
					  AND db.Number = CC.DocNumber
				WHERE
					CustomerKeyId = '" + escapedCustomerKeyId + @"' AND CreationDate IS NOT NULL
				ORDER BY Id;";


      DataTable dataTable = null;
      CheckingAccountCustomersBE checkingAccountCustomersBE = new CheckingAccountCustomersBE();
      List<CheckingAccountCustomersBE> listCheckingAccountCustomersBE = new List<CheckingAccountCustomersBE>();

      try
      {

        // The two SELECTs share one column list, so the loop below can read every row with the
        // same names.
        dataTable = Db.CurrentDatabase.GetDataTable(sql);

        if (dataTable != null)
        {
          for (int i = 0; i < dataTable.Rows.Count; i++)
          {
            DataRow dataRow = dataTable.Rows[i];
            checkingAccountCustomersBE = new CheckingAccountCustomersBE();

            if (!dataRow.IsNull("Id"))
            {
              checkingAccountCustomersBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
            }

            // CreationDate is stored in RegisterDate, so both list readers fill the same property
            // even though the source columns differ.
            if (!dataRow.IsNull("CreationDate"))
            {
              checkingAccountCustomersBE.RegisterDate = Convert.ToDateTime(dataRow["CreationDate"].ToString());
            }

            if (!dataRow.IsNull("ExpirationDate"))
            {
              checkingAccountCustomersBE.ExpirationDate = Convert.ToDateTime(dataRow["ExpirationDate"].ToString());
            }

            // ItemKeyId is either the serie/number text from the first SELECT or the body line's
            // ItemKeyId from the second.
            if (!dataRow.IsNull("ItemKeyId"))
            {
              checkingAccountCustomersBE.ItemKeyId = dataRow["ItemKeyId"].ToString();
            }

            if (!dataRow.IsNull("ItemDescription"))
            {
              checkingAccountCustomersBE.Description = dataRow["ItemDescription"].ToString();
            }

            // Quantity and RetailPrice are parsed with StringUtils.StringToDecimal. For 'C' rows
            // they are always the constant 1.
            if (!dataRow.IsNull("Quantity"))
            {
              checkingAccountCustomersBE.Quantity = StringUtils.StringToDecimal(dataRow["Quantity"].ToString());
            }

            if (!dataRow.IsNull("RetailPrice"))
            {
              checkingAccountCustomersBE.RetailPrice = StringUtils.StringToDecimal(dataRow["RetailPrice"].ToString());
            }

            // Unlike GetAllFromCustomer, this Total is not rounded, so the tax-adjusted line
            // totals keep the scale the database returns.
            if (!dataRow.IsNull("TotalAmount"))
            {
              checkingAccountCustomersBE.Total = StringUtils.StringToDecimal(dataRow["TotalAmount"].ToString());
            }

            if (!dataRow.IsNull("Terminal"))
            {
              checkingAccountCustomersBE.TerminalId = Convert.ToInt32(dataRow["Terminal"].ToString());
            }

            if (!dataRow.IsNull("Userid"))
            {
              checkingAccountCustomersBE.UserId = Convert.ToInt32(dataRow["Userid"].ToString());
            }

            if (!dataRow.IsNull("MovementType"))
            {
              checkingAccountCustomersBE.Type = dataRow["MovementType"].ToString();
            }

            if (!dataRow.IsNull("CurrencyId"))
            {
              checkingAccountCustomersBE.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
            }

            if (!dataRow.IsNull("DocumentTypeId"))
            {
              checkingAccountCustomersBE.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
            }

						if (!dataRow.IsNull("CurrencyRate")) {
							checkingAccountCustomersBE.CurrencyRate =	StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
						}

            // One entity is added per result row, so a document with several body lines gives
            // several entries that share the same Id.
            listCheckingAccountCustomersBE.Add(checkingAccountCustomersBE);
          }

          return listCheckingAccountCustomersBE;

        }

        // As in GetAllFromCustomer, null here means that GetDataTable returned no table.
        return null;
      }
      catch (Exception ex)
      {
        // The exception is logged and swallowed, and null is returned in place of a partial list.
        RalnoRa.Utils.Log.Write(ex);
        return null;
      }
    }
  }
}
