using Mono.Data.Sqlite;
using MySql.Data.Types;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        public int BoardZoneDelete(BoardZoneBE boardZone)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];

            // Returns the affected-row count, so zero means no zone had this Id.
            const string cmdTextDelete = /*sql*/@"
                Delete from BoardZones
                    Where        id = @p_id;";
            try
            {
				parameters[0] = new SqliteParameter("@p_id", boardZone.Id);

                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int BoardZoneInsert(BoardZoneBE boardZone)
        {

            SqliteParameter[] parameters = new SqliteParameter[11];

            // Id is not in the column list, so the database supplies it. The return value is
            // whatever ExecuteCommand gives, not the new Id.
            const string cmdTextInsert = /*sql*/@"
                Insert into BoardZones
                    (    Terminal, Description, InitialValue, FinalValue, ItemPrice, Employees, SyncStamp, UseAlternativeTax, Terminals, InitialUserOnly )
                    values
                    (    @p_terminal, @p_description, @p_initialValue, @p_finalValue, @p_itemPrice, @p_employees, @p_syncStamp, @p_useAlternativeTax, @p_terminals, @p_initialUserOnly );";


            try
            {
				parameters[0] = new SqliteParameter("@p_id", boardZone.Id);
				parameters[1] = new SqliteParameter("@p_terminal", boardZone.Terminal);
				parameters[2] = new SqliteParameter("@p_description",    boardZone.Description);
				parameters[3] = new SqliteParameter("@p_initialValue", boardZone.InitialValue);
				parameters[4] = new SqliteParameter("@p_finalValue", boardZone.FinalValue);
				parameters[5] = new SqliteParameter("@p_itemPrice", boardZone.ItemPrice);
				parameters[6] = new SqliteParameter("@p_employees", boardZone.AuthorizedEmployees);
				// The stamp is the local clock of the machine running this code, not the database
				// server's time.
				parameters[7] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                parameters[8] = new SqliteParameter("@p_useAlternativeTax", boardZone.UseAlternativeTax);
                parameters[9] = new SqliteParameter("@p_terminals", boardZone.AuthorizedTerminals);
                parameters[10] = new SqliteParameter("@p_initialUserOnly", boardZone.InitialUserOnly);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public BoardZoneBE BoardZoneSelect(int boardZoneId)
        {

            // ifnull turns NULL Employees and Terminals into empty strings, so the IsNull checks
            // below for those two columns always pass. Callers get "" rather than null for zones
            // with no staff or terminal list.
            const string cmdText = /*sql*/@"
                    Select         Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, ifnull(Employees,'') Employees,
                                   UseAlternativeTax, ifnull(Terminals,'') Terminals, ifnull(InitialUserOnly,0) InitialUserOnly
                    From BoardZones
                    Where        id = @p_id;";
            try
            {
                SqliteParameter[] parameters = new SqliteParameter[1];
                parameters[0] = new SqliteParameter("@p_id", boardZoneId);

                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    BoardZoneBE boardZone = new BoardZoneBE();
                    if (!dr.IsNull("Id"))
                    {
                        boardZone.Id = Convert.ToInt32(dr["Id"].ToString());	
                    }
                    if (!dr.IsNull("Terminal"))
                    {
                        boardZone.Terminal = Convert.ToInt32(dr["Terminal"].ToString());	
                    }
                    if (!dr.IsNull("Description"))
                    {
                        boardZone.Description = dr["Description"].ToString();	
                    }
                    if (!dr.IsNull("InitialValue"))
                    {
                        boardZone.InitialValue = Convert.ToInt32(dr["InitialValue"].ToString());	
                    }
                    if (!dr.IsNull("FinalValue"))
                    {
                        boardZone.FinalValue = Convert.ToInt32(dr["FinalValue"].ToString());	
                    }
                    if (!dr.IsNull("ItemPrice"))
                    {
                        boardZone.ItemPrice = Convert.ToInt32(dr["ItemPrice"].ToString());	
                    }
                    if (!dr.IsNull("Employees"))
                    {
                        boardZone.AuthorizedEmployees = dr["Employees"].ToString();	
                    }
                    if (!dr.IsNull("UseAlternativeTax"))
                    {
                        // DbUtil.GetBoolean is used for the flag column instead of Convert, so the
                        // boolean conversion stays in one place.
                        boardZone.UseAlternativeTax = DbUtil.GetBoolean(dr["UseAlternativeTax"]);
                    }
                    if (!dr.IsNull("Terminals"))
                    {
                        boardZone.AuthorizedTerminals = dr["Terminals"].ToString();	
                    }
                    boardZone.InitialUserOnly = DbUtil.GetBoolean(dr["InitialUserOnly"]);
                    return boardZone;
                }
                else return null;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Returns an empty list when the table has no rows, and null only when GetDataTable gives
        /// null. Callers must handle both cases.
        /// </summary>
        public List<BoardZoneBE> BoardZoneSelectAll()
        {
            BoardZoneBE boardZone;
            DataRow dr;
            // The same ifnull handling as BoardZoneSelect applies here, so AuthorizedEmployees and
            // AuthorizedTerminals are never null in the returned list.
            const string cmdText = /*sql*/@"
                    Select         Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, ifnull(Employees,'') Employees,
                                   UseAlternativeTax, ifnull(Terminals,'') Terminals, ifnull(InitialUserOnly,0) InitialUserOnly
                    From BoardZones;";
            // GetDataTable runs before the try block, so an exception it raises is not logged by
            // this method's catch.
            DataTable dt = GetDataTable(cmdText);
            List<BoardZoneBE> boardZoneList = new List<BoardZoneBE>();
            try
            {
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        boardZone = new BoardZoneBE();
                        dr = dt.Rows[i];

                        if (!dr.IsNull("Id"))
                        {
                            boardZone.Id = Convert.ToInt32(dr["Id"].ToString());	
                        }
                        if (!dr.IsNull("Terminal"))
                        {
                            boardZone.Terminal = Convert.ToInt32(dr["Terminal"].ToString());	
                        }
                        if (!dr.IsNull("Description"))
                        {
                            boardZone.Description = dr["Description"].ToString();	
                        }
                        if (!dr.IsNull("InitialValue"))
                        {
                            boardZone.InitialValue = Convert.ToInt32(dr["InitialValue"].ToString());	
                        }
                        if (!dr.IsNull("FinalValue"))
                        {
                            boardZone.FinalValue = Convert.ToInt32(dr["FinalValue"].ToString());	
                        }
                        if (!dr.IsNull("ItemPrice"))
                        {
                            boardZone.ItemPrice = Convert.ToInt32(dr["ItemPrice"].ToString());	
                        }
                        if (!dr.IsNull("Employees"))
                        {
                            boardZone.AuthorizedEmployees = dr["Employees"].ToString();	
                        }
                        if (!dr.IsNull("UseAlternativeTax"))
                        {
                            boardZone.UseAlternativeTax = DbUtil.GetBoolean(dr["UseAlternativeTax"]);
                        }
                        if (!dr.IsNull("Terminals"))
                        {
                            boardZone.AuthorizedTerminals = dr["Terminals"].ToString();	
                        }
                        boardZone.InitialUserOnly = DbUtil.GetBoolean(dr["InitialUserOnly"]);
                        boardZoneList.Add(boardZone); 
                    }
                    return boardZoneList;
                }
                return null;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int BoardZoneUpdate(BoardZoneBE boardZone)
        {

            SqliteParameter[] parameters = new SqliteParameter[11];

            // Every column is overwritten from the object, so a partly filled BoardZoneBE clears
            // the fields it leaves empty. SyncStamp is always refreshed to now.
            const string cmdTextUpdate = /*sql*/@"
                Update BoardZones
                    Set         Terminal = @p_terminal, Description = @p_description, InitialValue = @p_initialValue, 
                    FinalValue = @p_finalValue, ItemPrice = @p_itemPrice, Employees = @p_employees, 
                    SyncStamp = @p_syncStamp, UseAlternativeTax = @p_useAlternativeTax, Terminals = @p_terminals, InitialUserOnly = @p_initialUserOnly
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new SqliteParameter("@p_id", boardZone.Id);
				parameters[1] = new SqliteParameter("@p_terminal", boardZone.Terminal);
				parameters[2] = new SqliteParameter("@p_description",    boardZone.Description);
				parameters[3] = new SqliteParameter("@p_initialValue", boardZone.InitialValue);
				parameters[4] = new SqliteParameter("@p_finalValue", boardZone.FinalValue);
				parameters[5] = new SqliteParameter("@p_itemPrice", boardZone.ItemPrice);
				parameters[6] = new SqliteParameter("@p_employees", boardZone.AuthorizedEmployees);
				parameters[7] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                parameters[8] = new SqliteParameter("@p_useAlternativeTax", boardZone.UseAlternativeTax);
                parameters[9] = new SqliteParameter("@p_terminals", boardZone.AuthorizedTerminals);
                parameters[10] = new SqliteParameter("@p_initialUserOnly", boardZone.InitialUserOnly);

                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int CXLogDelete(CXLogBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            const string cmdTextDelete = /*sql*/@"
                Delete from CXLog
                    Where        CXMovNDOCCX = @p_ndoc;";
            try
            {
                parameters[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);

                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Records the closing figures: sales, movements, the declared count and the difference,
        /// each stored as given on the item.
        /// </summary>
        public int CXLogInsert(CXLogBE item)
        {
            SqliteParameter[] pars = new SqliteParameter[9];
            // Parameters bind by name, so their order in the array does not need to follow the
            // column list.
            string sql =
            @"Insert into CXLog
                (
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    Sales, CXMovs, Declared, Difference
                )
                values
                (
                    @p_ndoc, @p_terminal, @p_date, @p_time, @p_user,
                    @p_sales, @p_cxmovs, @p_dec, @p_diff
                );";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new SqliteParameter("@p_terminal", item.MovTerminal);
                pars[2] = new SqliteParameter("@p_date", item.Date);
                pars[3] = new SqliteParameter("@p_time", item.Time);
                pars[4] = new SqliteParameter("@p_user", item.CloseUser);
                pars[5] = new SqliteParameter("@p_sales", item.Sales);
                pars[6] = new SqliteParameter("@p_dec", item.Declared);
                pars[7] = new SqliteParameter("@p_diff", item.Difference);
                pars[8] = new SqliteParameter("@p_cxmovs", item.CXMovs);
                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Returns null when no row matches ndoc. Any NULL column leaves the matching property at
        /// its default value.
        /// </summary>
        public CXLogBE CXLogSelect(int ndoc)
        {
            const string cmdText = /*sql*/@"
                    Select         CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, CXMovs, Sales, Declared, Difference
                    From CXLog
                    Where        CXMovNDOCCX = @p_ndoc;";
            try
            {             
                SqliteParameter[] parameters = new SqliteParameter[1];
                parameters[0] = new SqliteParameter("@p_ndoc", ndoc);

                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    CXLogBE item = new CXLogBE();
                    
                    // The document number is taken from the argument, not from the row, because
                    // the Where clause guarantees they match.
                    item.MovNDOCCX = ndoc;

                    if (!dr.IsNull("CXMovTerminal"))
                    {
                        item.MovTerminal = Convert.ToInt32(dr["CXMovTerminal"].ToString());
                    }
                    if (!dr.IsNull("CXMovDate"))
                    {
                        item.Date = Convert.ToDateTime(dr["CXMovDate"].ToString());
                    }
                    if (!dr.IsNull("CXMovTime"))
                    {
                        item.Time = dr["CXMovTime"].ToString();
                    }
                    if (!dr.IsNull("CXMovUser"))
                    {
                        item.CloseUser = Convert.ToInt32(dr["CXMovUser"].ToString());
                    }
                    if (!dr.IsNull("Sales"))
                    {
                        // The amounts go through ToString and StringUtils.StringToDouble instead
                        // of a direct cast, so parsing follows that helper's number-format rules.
                        item.Sales = StringUtils.StringToDouble(dr["Sales"].ToString());
                    }
                    if (!dr.IsNull("Declared"))
                    {
                        item.Declared = StringUtils.StringToDouble(dr["Declared"].ToString());
                    }
                    if (!dr.IsNull("Difference"))
                    {
                        item.Difference = StringUtils.StringToDouble(dr["Difference"].ToString());
                    }
                    if (!dr.IsNull("CXMovs"))
                    {
                        item.CXMovs = StringUtils.StringToDouble(dr["CXMovs"].ToString());
                    }
                    return item;
                }
                else return null;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int CXLogUpdate(CXLogBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[9];
            // The row is keyed by CXMovNDOCCX, which is also re-set to the same value. The
            // document number itself therefore can't be changed through this method.
            const string cmdTextUpdate = /*sql*/@"
                Update CXLog
                    Set         CXMovNDOCCX = @p_ndoc,        CXMovTerminal = @p_terminal,        CXMovDate = @p_date,        
                                CXMovTime = @p_time,        CXMovUser = @p_user,        CXMovs = @p_cxmovs,        Sales = @p_sales,        Declared = @p_dec,        
                                Difference = @p_diff
                    Where         CXMovNDOCCX = @p_ndoc;";


            try
            {
                parameters[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);
                parameters[1] = new SqliteParameter("@p_terminal", item.MovTerminal);
                parameters[2] = new SqliteParameter("@p_date", item.Date);
                parameters[3] = new SqliteParameter("@p_time", item.Time);
                parameters[4] = new SqliteParameter("@p_user",  item.CloseUser);
                parameters[5] = new SqliteParameter("@p_sales", item.Sales);
                parameters[6] = new SqliteParameter("@p_dec",  item.Declared);
                parameters[7] = new SqliteParameter("@p_diff",  item.Difference);
                parameters[8] = new SqliteParameter("@p_cxmovs", item.CXMovs);

                // ExecuteCommand's result is returned as is. With the NDOC key, zero here means no
                // closing log had that document number.
                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                // Every method in this file logs and then rethrows, so callers still see the
                // failure while the log keeps a record of it.
                Log.Write(exp);
                throw exp;
            }
        }

        public int CashRegAddDelete(CashRegAddBE item)
        {
            SqliteParameter[] pars = new SqliteParameter[3];
            // The movement is matched as the update matches it (drawer number, terminal and
            // movement type). The return value is the count reported by ExecuteCommand.
            string sql =
            @"Delete from CXMov
                Where
                    CXMovNDOCCX = @p_ndoc and CXMovTerminal = @p_terminal and CXMovTypeID = @p_typeid;";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new SqliteParameter("@p_terminal", item.MovTerminal);
                pars[2] = new SqliteParameter("@p_typeid", item.MovType);

                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }           
        }

        /// <summary>
        /// The value of ExecuteCommand is returned as is. Errors are logged and then rethrown to
        /// the caller.
        /// </summary>
        public int CashRegAddInsert(CashRegAddBE item)
        {
            SqliteParameter[] pars = new SqliteParameter[12];
            string sql =
            @"Insert into CXMov
                (
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    CXMovTypeID, CXMovObs, CXMovValue, PaymentId, Shift, CurrencyId, CurrencyRate
                )
                values
                (
                    @p_ndoc, @p_terminal, @p_date, @p_time, @p_user, 
                    @p_typeid, @p_obs, @p_value, @p_paymentid, @p_shift, @p_currencyId, @p_currencyRate
                );";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new SqliteParameter("@p_terminal", item.MovTerminal);
                pars[2] = new SqliteParameter("@p_date", item.Date);
                pars[3] = new SqliteParameter("@p_time", item.Time);
                pars[4] = new SqliteParameter("@p_user", item.MovUser);
                pars[5] = new SqliteParameter("@p_typeid", item.MovType);
                pars[6] = new SqliteParameter("@p_obs", item.MovObs);
                pars[7] = new SqliteParameter("@p_value", item.MovValue);
                pars[8] = new SqliteParameter("@p_paymentid", item.PaymentId);
                pars[9] = new SqliteParameter("@p_shift", item.Shift);
                pars[10] = new SqliteParameter("@p_currencyId", item.CurrencyId);
                pars[11] = new SqliteParameter("@p_currencyRate", item.CurrencyRate);

                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Returns null when no movement has that number. Each nullable column that is NULL leaves
        /// the property at its default value.
        /// </summary>
        public CashRegAddBE CashRegAddSelect(int ndoc)
        {
            CashRegAddBE item;
            DataRow rowTmp;
            SqliteParameter[] pars = new SqliteParameter[1];
            string sql =
            @"
                Select 
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    CXMovTypeID, CXMovObs, CXMovValue, PaymentId, Shift, CurrencyId, CurrencyRate
                From CXMov
                Where
                    CXMovNDOCCX = @p_ndoc;";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", ndoc);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    item = new CashRegAddBE();
                    // The number is taken from the argument, not from the row, since the row was
                    // selected by it.
                    item.MovNDOCCX = ndoc;

                    if (!rowTmp.IsNull("CXMovTerminal"))
                    {
                        item.MovTerminal = Convert.ToInt32(rowTmp["CXMovTerminal"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovDate"))
                    {
                        item.Date = Convert.ToDateTime(rowTmp["CXMovDate"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovTime"))
                    {
                        item.Time = rowTmp["CXMovTime"].ToString();
                    }
                    if (!rowTmp.IsNull("CXMovUser"))
                    {
                        item.MovUser = Convert.ToInt32(rowTmp["CXMovUser"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovTypeID"))
                    {
                        item.MovType = Convert.ToInt32(rowTmp["CXMovTypeID"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovObs"))
                    {
                        item.MovObs = rowTmp["CXMovObs"].ToString();
                    }
                    if (!rowTmp.IsNull("CXMovValue"))
                    {
                        // Values go through their string form and StringUtils, so the parsing
                        // rules of that helper decide how the decimal separator is read.
                        item.MovValue = StringUtils.StringToDouble(rowTmp["CXMovValue"].ToString());
                    }
                    if (!rowTmp.IsNull("PaymentId"))
                    {
                        item.PaymentId = Convert.ToInt32(rowTmp["PaymentId"].ToString());
                    }
                    if (!rowTmp.IsNull("Shift"))
                    {
                        item.Shift = Convert.ToInt32(rowTmp["Shift"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyId"))
                    {
                        item.CurrencyId = Convert.ToInt32(rowTmp["CurrencyId"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyRate"))
                    {
                        item.CurrencyRate = StringUtils.StringToDecimal(rowTmp["CurrencyRate"].ToString());
                    }

                    return item;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        public int CashRegAddUpdate(CashRegAddBE item)
        {
            SqliteParameter[] pars = new SqliteParameter[12];
            // The table has no row id: the movement is the one of this drawer number, terminal and
            // movement type, so the other movements of the session and of other terminals stay.
            string sql =
            @"Update CXMov
                Set 
                    CXMovNDOCCX = @p_ndoc,
                    CXMovTerminal = @p_terminal,
                    CXMovDate = @p_date,
                    CXMovTime = @p_time,
                    CXMovUser = @p_user,
                    CXMovTypeID = @p_typeid,
                    CXMovObs = @p_obs,
                    CXMovValue = @p_value,
                    PaymentId = @p_paymentid,
                    Shift = @p_shift,
                    CurrencyId = @p_currencyId,
                    CurrencyRate = @p_currencyRate
                Where 
                    CXMovNDOCCX = @p_ndoc and CXMovTerminal = @p_terminal and CXMovTypeID = @p_typeid;";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new SqliteParameter("@p_terminal", item.MovTerminal);
                pars[2] = new SqliteParameter("@p_date", item.Date);
                pars[3] = new SqliteParameter("@p_time", item.Time);
                pars[4] = new SqliteParameter("@p_user", item.MovUser);
                pars[5] = new SqliteParameter("@p_typeid", item.MovType);
                pars[6] = new SqliteParameter("@p_obs", item.MovObs);
                pars[7] = new SqliteParameter("@p_value", item.MovValue);
                pars[8] = new SqliteParameter("@p_paymentid", item.PaymentId);
                pars[9] = new SqliteParameter("@p_shift", item.Shift);
                pars[10] = new SqliteParameter("@p_currencyId", item.CurrencyId);
                pars[11] = new SqliteParameter("@p_currencyRate", item.CurrencyRate);

                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

		public int CustomerAddressDelete(CustomerAddressBE entity)
		{
			
			SqliteParameter[] parameters = new SqliteParameter[1];
			
			string sqlString = 
				
				"Delete from CustomerAddress " +
				" Where " +
				"Id = @p_Id;";
			

				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Id",entity.Id);

					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		public int CustomerAddressInsert(CustomerAddressBE entity)
		{
		
			SqliteParameter[] parameters = new SqliteParameter[9];
			
			string sqlString = 
				
				"Insert into CustomerAddress(" +
				"CustomerKeyId, " +
				"Address, " +
				"Number, " +
				"Complement, " +
				"Neighborhood, " +
				"City, " +
				"ZipCode, " +
				"Reference, " +
				"DeliveryRegionId" +
				")" +
				"values(" +
				"@p_CustomerKeyId, " +
				"@p_Address, " +
				"@p_Number, " +
				"@p_Complement, " +
				"@p_Neighborhood, " +
				"@p_City, " +
				"@p_ZipCode, " +
				"@p_Reference, " +
				"@p_DeliveryRegionId" +
				");";
			

				
			try
			{
					
				parameters[0] = new SqliteParameter("@p_CustomerKeyId",entity.CustomerKeyId);
				parameters[1] = new SqliteParameter("@p_Address",entity.Address);
				parameters[2] = new SqliteParameter("@p_Number",entity.Number);
				parameters[3] = new SqliteParameter("@p_Complement",entity.Complement);
				parameters[4] = new SqliteParameter("@p_Neighborhood",entity.Neighborhood);
				parameters[5] = new SqliteParameter("@p_City",entity.City);
				parameters[6] = new SqliteParameter("@p_ZipCode",entity.ZipCode);
				parameters[7] = new SqliteParameter("@p_Reference",entity.Reference);
				parameters[8] = new SqliteParameter("@p_DeliveryRegionId",entity.DeliveryRegionId);
				
					
					
				return ExecuteCommand(sqlString,parameters);
					
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		public int CustomerAddressUpdate(CustomerAddressBE entity)
		{
			
			
			SqliteParameter[] parameters = new SqliteParameter[10];
			
			string sqlString = 
				
				"Update CustomerAddress set " +
				"CustomerKeyId = @p_CustomerKeyId, " +
				"Address = @p_Address, " +
				"Number = @p_Number, " +
				"Complement = @p_Complement, " +
				"Neighborhood = @p_Neighborhood, " +
				"City = @p_City, " +
				"ZipCode = @p_ZipCode, " +
				"Reference = @p_Reference, " +
				"DeliveryRegionId = @p_DeliveryRegionId" +
				" Where " +
				"Id = @p_Id " +
				";";
			
			
				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Id",entity.Id);
					parameters[1] = new SqliteParameter("@p_CustomerKeyId",entity.CustomerKeyId);
					parameters[2] = new SqliteParameter("@p_Address",entity.Address);
					parameters[3] = new SqliteParameter("@p_Number",entity.Number);
					parameters[4] = new SqliteParameter("@p_Complement",entity.Complement);
					parameters[5] = new SqliteParameter("@p_Neighborhood",entity.Neighborhood);
					parameters[6] = new SqliteParameter("@p_City",entity.City);
					parameters[7] = new SqliteParameter("@p_ZipCode",entity.ZipCode);
					parameters[8] = new SqliteParameter("@p_Reference",entity.Reference);
					parameters[9] = new SqliteParameter("@p_DeliveryRegionId",entity.DeliveryRegionId);
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
			
		}

	public int DeliveryBlackListDelete(DeliveryBlackListBE entity)
	{
		
		SqliteParameter[] parameters = new SqliteParameter[1];
		
		string sqlString = 
			
			"Delete from DeliveryBlackList " +
			" Where " +
			"Id = @p_Id;";
		

			
			try
			{
				
				parameters[0] = new SqliteParameter("@p_Id",entity.Id);

				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}

	public int DeliveryBlackListInsert(DeliveryBlackListBE entity)
	{
	
		SqliteParameter[] parameters = new SqliteParameter[2];
		
		string sqlString = 
			
			"Insert into DeliveryBlackList(" +
			"Phone, " +
			"Description" +
			")" +
			"values(" +
			"@p_Phone, " +
			"@p_Description" +
			");";
		

			
			try
			{
				
				parameters[0] = new SqliteParameter("@p_Phone",entity.Phone);
				parameters[1] = new SqliteParameter("@p_Description",entity.Description);
				
				
				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}

	public List<DeliveryBlackListBE> DeliveryBlackListSelectAll(string phoneNumber)
	{
	
		string whereclause = "";
		if (!string.IsNullOrEmpty(phoneNumber))
		{
			whereclause = "  WHERE Phone = '" + (phoneNumber ?? "").Replace("\'", "\'\'") + "'";
		}
		string sqlString = 
			
			"SELECT " +
			"Id, " +
			"Phone, " +
			"Description" +
			" FROM DeliveryBlackList " +
			whereclause +
			"  ORDER BY Description" +
			";";
		

			
			try
			{
				
				DataTable dataTable =  Db.CurrentDatabase.GetDataTable(sqlString);
		
				if (dataTable != null)
				{
					List<DeliveryBlackListBE> newList = new List<DeliveryBlackListBE>();
				
					for (int i = 0; i < dataTable.Rows.Count ; i++)
					{
						DataRow dr = dataTable.Rows[i];
					
						if (dr != null)
						{
								DeliveryBlackListBE entity = new DeliveryBlackListBE();
				
							if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
							if (!dr.IsNull("Phone")) { entity.Phone = (string)dr["Phone"].ToString();}
							if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
							
							newList.Add(entity);
					
						}	

					}
					
					return newList;
				
				}
				
				return null;
				
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
	}

	public int DeliveryBlackListUpdate(DeliveryBlackListBE entity)
	{
		
		
		SqliteParameter[] parameters = new SqliteParameter[3];
		
		string sqlString = 
			
			"Update DeliveryBlackList set " +
			"Phone = @p_Phone, " +
			"Description = @p_Description" +
			" Where " +
			"Id = @p_Id " +
			";";
		
		
			
			try
			{
				
				parameters[0] = new SqliteParameter("@p_Id",entity.Id);
				parameters[1] = new SqliteParameter("@p_Phone",entity.Phone);
				parameters[2] = new SqliteParameter("@p_Description",entity.Description);
				
				
				return ExecuteCommand(sqlString,parameters);
				
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		
	}

		public int DeliveryRegionDelete(DeliveryRegionBE entity)
		{
			
			SqliteParameter[] parameters = new SqliteParameter[1];
			
			string sqlString = 
				
				"Delete from DeliveryRegion " +
				" Where " +
				"Id = @p_Id;";
			

				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Id",entity.Id);

					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		public int DeliveryRegionInsert(DeliveryRegionBE entity)
		{
		
			SqliteParameter[] parameters = new SqliteParameter[3];
			
			string sqlString = 
				
				"Insert into DeliveryRegion(" +
				"Description, " +
				"Value, " +
				"Type" +
				")" +
				"values(" +
				"@p_Description, " +
				"@p_Value, " +
				"@p_Type" +
				");";
			

				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Description",entity.Description);
					parameters[1] = new SqliteParameter("@p_Value",entity.Value);
					parameters[2] = new SqliteParameter("@p_Type",entity.Type);
					
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		public DeliveryRegionBE DeliveryRegionSelect(int Id)
		{
			
			SqliteParameter[] parameters = new SqliteParameter[1];
			DeliveryRegionBE entity;
			DataRow dr;
			
			string sqlString = 
				
				"SELECT " +
				"Id, " +
				"Description, " +
				"Value, " +
				"Type" +
				" FROM DeliveryRegion" +
				" WHERE Id = @p_Id;";
			
			
				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Id",Id);


					dr = GetDataRow(sqlString,parameters);
	
					if (dr != null)
					{
						entity = new DeliveryRegionBE();
					
						if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
						if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
						if (!dr.IsNull("Value")) { entity.Value = StringUtils.StringToDecimal(dr["Value"].ToString());}
						if (!dr.IsNull("Type")) { entity.Type = Convert.ToInt32(dr["Type"].ToString());}
					
						return entity;
					}
					
					return null;
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}			
		}

		public List<DeliveryRegionBE> DeliveryRegionSelectAll()
		{
		
			string sqlString = 
				
				"SELECT " +
				"Id, " +
				"Description, " +
				"Value, " +
				"Type" +
				" FROM DeliveryRegion" +
				";";
			

				
				try
				{
					
					DataTable dataTable =  Db.CurrentDatabase.GetDataTable(sqlString);
			
					if (dataTable != null)
					{
						List<DeliveryRegionBE> newList = new List<DeliveryRegionBE>();
					
						for (int i = 0; i < dataTable.Rows.Count ; i++)
						{
							DataRow dr = dataTable.Rows[i];
						
							if (dr != null)
							{
									DeliveryRegionBE entity = new DeliveryRegionBE();
					
								if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString());}
								if (!dr.IsNull("Description")) { entity.Description = (string)dr["Description"].ToString();}
								if (!dr.IsNull("Value")) { entity.Value = StringUtils.StringToDecimal(dr["Value"].ToString());}
								if (!dr.IsNull("Type")) { entity.Type = Convert.ToInt32(dr["Type"].ToString());}
								newList.Add(entity);
						
							}	

						}
						
						return newList;
					
					}
					
					return null;
					
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
		}

		public int DeliveryRegionUpdate(DeliveryRegionBE entity)
		{
			
			
			SqliteParameter[] parameters = new SqliteParameter[4];
			
			string sqlString = 
				
				"Update DeliveryRegion set " +
				"Description = @p_Description, " +
				"Value = @p_Value, " +
				"Type = @p_Type" +
				" Where " +
				"Id = @p_Id " +
				";";
			
			
				
				try
				{
					
					parameters[0] = new SqliteParameter("@p_Id",entity.Id);
					parameters[1] = new SqliteParameter("@p_Description",entity.Description);
					parameters[2] = new SqliteParameter("@p_Value",entity.Value);
					parameters[3] = new SqliteParameter("@p_Type",entity.Type);
					
					
					return ExecuteCommand(sqlString,parameters);
					
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					throw ex;
				}
			
		}

        /// <summary>
        /// Reads one document line by its Guid from the table named by the caller and returns it as
        /// a DocumentBodyBE, or null when no row matches. Every column is read as text and then
        /// parsed, so a value that cannot be parsed raises an exception, which is logged and
        /// re-thrown to the caller.
        /// </summary>
        public RalnoRa.Entities.DocumentBodyBE DocumentBodySelect(Guid documentBodyGuid, string table)
        {
            RalnoRa.Entities.DocumentBodyBE documentBodyBE;
            DataRow dataRow;
            // SortKey, HoldingTaxValue, TotalHoldingTaxes and Commission are wrapped in
            // ifnull(...,0), and CurrencyId in ifnull(...,1), so these five never come back as
            // DBNull. CurrencyId therefore falls back to 1, not 0. Every column named here must
            // also be read below by the same name or alias, because DataRow lookups by a missing
            // name throw.
            string sqlStatement = "Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId," +
                                  "CreationDate, CloseUserId, CloseDate" +
                                  "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity" +
                                  "    , RetailPrice, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts" +
                                  "    , HeaderDiscountAmount, Total, PaymentType" +
                                  "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId" +
                                  ", IdShop, ReasonsCancellation, Observation, IsOffer" +
                                  ", ifnull(SortKey,0) as SortKey" +
                                  "     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes" +
                                  ", ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate" +
                                  "    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId " +
                                  "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2" +
                                  ", DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate" +
                                  "     , ifnull(Commission,0) as Commission " +
                                  "     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice,TaxAmount,SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3 " +
                                  "     From <<TABLE>> WHERE Guid=@p_guid;";

            try
            {
                // The table name is spliced into the SQL text, while the Guid is passed as a bound
                // parameter. Replace swaps every <<TABLE>> token, so the statement must keep
                // exactly one placeholder, in the From clause.
                sqlStatement = sqlStatement.Replace("<<TABLE>>", table);
                dataRow = GetDataRow(sqlStatement, new IDbDataParameter[] { new SqliteParameter("@p_guid", documentBodyGuid) });
                // A null row means no line has this Guid, and the method then returns null instead
                // of throwing.
                if (dataRow != null)
                {
                    documentBodyBE = new RalnoRa.Entities.DocumentBodyBE();
                    // Id has no else branch. A null Id leaves whatever default the entity assigns.
                    if (!dataRow.IsNull("Id"))
                    {
                        // Each integer column goes through ToString and then Convert.ToInt32, so
                        // the text must be a whole number inside the Int32 range. For example,
                        // "3000000000" throws OverflowException and "1.5" throws FormatException.
                        // Both end in the catch block.
                        documentBodyBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }
                    if (!dataRow.IsNull("Session"))
                    {
                        documentBodyBE.Session = Convert.ToInt32(dataRow["Session"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Session = 0;
                    }
                    if (!dataRow.IsNull("Shift"))
                    {
                        documentBodyBE.Shift = Convert.ToInt32(dataRow["Shift"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Shift = 0;
                    }
                    if (!dataRow.IsNull("Terminal"))
                    {
                        documentBodyBE.Terminal = Convert.ToInt32(dataRow["Terminal"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Terminal = 0;
                    }
                    if (!dataRow.IsNull("NumDocCX"))
                    {
                        documentBodyBE.NumDocCX = Convert.ToInt32(dataRow["NumDocCX"].ToString());
                    }
                    else
                    {
                        documentBodyBE.NumDocCX = 0;
                    }
                    if (!dataRow.IsNull("SaleZoneAreaObjectId"))
                    {
                        documentBodyBE.SaleZoneAreaObjectId = Convert.ToInt32(dataRow["SaleZoneAreaObjectId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SaleZoneAreaObjectId = 0;
                    }
                    if (!dataRow.IsNull("SerieId"))
                    {
                        documentBodyBE.SerieId = Convert.ToInt32(dataRow["SerieId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SerieId = 0;
                    }
                    if (!dataRow.IsNull("Number"))
                    {
                        documentBodyBE.Number = Convert.ToInt32(dataRow["Number"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Number = 0;
                    }
                    if (!dataRow.IsNull("OrderNumber"))
                    {
                        documentBodyBE.OrderNumber = Convert.ToInt32(dataRow["OrderNumber"].ToString());
                    }
                    else
                    {
                        documentBodyBE.OrderNumber = 0;
                    }
                    if (!dataRow.IsNull("SessionDate"))
                    {
                        // Convert.ToDateTime(string) parses with the current thread culture. The
                        // string produced by ToString is formatted with the same culture, so the
                        // two must stay matched.
                        documentBodyBE.SessionDate = Convert.ToDateTime(dataRow["SessionDate"].ToString());
                    }
                    else
                    {
                        // A null date becomes 1 January 1900 rather than DateTime.MinValue. Code
                        // that reads SessionDate, CreationDate, CloseDate and DeletedDate can
                        // treat that date as "not set".
                        documentBodyBE.SessionDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("CreationUserId"))
                    {
                        documentBodyBE.CreationUserId = Convert.ToInt32(dataRow["CreationUserId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CreationUserId = 0;
                    }
                    if (!dataRow.IsNull("CreationDate"))
                    {
                        documentBodyBE.CreationDate = Convert.ToDateTime(dataRow["CreationDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CreationDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("CloseUserId"))
                    {
                        documentBodyBE.CloseUserId = Convert.ToInt32(dataRow["CloseUserId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CloseUserId = 0;
                    }
                    if (!dataRow.IsNull("CloseDate"))
                    {
                        // The column is CloseDate but the property is ClosedDate. The name in the
                        // row lookup must stay CloseDate to match the query.
                        documentBodyBE.ClosedDate = Convert.ToDateTime(dataRow["CloseDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ClosedDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("SortNumber"))
                    {
                        documentBodyBE.SortNumber = Convert.ToInt32(dataRow["SortNumber"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SortNumber = 0;
                    }
                    if (!dataRow.IsNull("SortLevel"))
                    {
                        documentBodyBE.SortLevel = Convert.ToInt32(dataRow["SortLevel"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SortLevel = 0;
                    }
                    if (!dataRow.IsNull("EntityKeyId"))
                    {
                        // Text columns fall back to an empty string, so consumers never receive
                        // null for EntityKeyId, ItemKeyId, ItemDescription, Discount or
                        // Observation.
                        documentBodyBE.EntityKeyId = dataRow["EntityKeyId"].ToString();
                    }
                    else
                    {
                        documentBodyBE.EntityKeyId = "";
                    }
                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        documentBodyBE.ItemKeyId = dataRow["ItemKeyId"].ToString();
                    }
                    else
                    {
                        documentBodyBE.ItemKeyId = "";
                    }
                    if (!dataRow.IsNull("ItemGroupId"))
                    {
                        documentBodyBE.ItemGroupId = Convert.ToInt32(dataRow["ItemGroupId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ItemGroupId = 0;
                    }
                    if (!dataRow.IsNull("ItemDescription"))
                    {
                        documentBodyBE.ItemDescription = dataRow["ItemDescription"].ToString();
                    }
                    else
                    {
                        documentBodyBE.ItemDescription = "";
                    }
                    if (!dataRow.IsNull("ItemType"))
                    {
                        documentBodyBE.ItemType = Convert.ToInt32(dataRow["ItemType"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ItemType = 0;
                    }
                    if (!dataRow.IsNull("Quantity"))
                    {
                        // Decimal columns are parsed from their text form by StringToDecimal, not
                        // read as decimals directly. A null value becomes 0m in this block.
                        documentBodyBE.Quantity = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Quantity"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Quantity = 0m;
                    }
                    if (!dataRow.IsNull("RetailPrice"))
                    {
                        documentBodyBE.RetailPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["RetailPrice"].ToString());
                    }
                    else
                    {
                        documentBodyBE.RetailPrice = 0m;
                    }
                    if (!dataRow.IsNull("TaxId"))
                    {
                        documentBodyBE.TaxId = Convert.ToInt32(dataRow["TaxId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxId = 0;
                    }
                    if (!dataRow.IsNull("TaxValue"))
                    {
                        documentBodyBE.TaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxValue = 0m;
                    }
                    if (!dataRow.IsNull("Discount"))
                    {
                        // Discount is kept as text, while the numeric discount amount is read
                        // separately into DiscountValue.
                        documentBodyBE.Discount = dataRow["Discount"].ToString();
                    }
                    else
                    {
                        documentBodyBE.Discount = "";
                    }
                    if (!dataRow.IsNull("DiscountValue"))
                    {
                        documentBodyBE.DiscountValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DiscountValue = 0m;
                    }
                    if (!dataRow.IsNull("TotalIncome"))
                    {
                        documentBodyBE.TotalIncome = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalIncome = 0m;
                    }
                    if (!dataRow.IsNull("TotalTaxes"))
                    {
                        documentBodyBE.TotalTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalTaxes = 0m;
                    }
                    if (!dataRow.IsNull("TotalDiscounts"))
                    {
                        documentBodyBE.TotalDiscounts = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalDiscounts"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalDiscounts = 0m;
                    }
                    if (!dataRow.IsNull("HeaderDiscountAmount"))
                    {
                        documentBodyBE.HeaderDiscountAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["HeaderDiscountAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.HeaderDiscountAmount = 0m;
                    }
                    if (!dataRow.IsNull("Total"))
                    {
                        documentBodyBE.Total = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Total"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Total = 0m;
                    }
                    if (!dataRow.IsNull("PaymentType"))
                    {
                        documentBodyBE.PaymentType = Convert.ToInt32(dataRow["PaymentType"].ToString());
                    }
                    else
                    {
                        documentBodyBE.PaymentType = 0;
                    }
                    if (!dataRow.IsNull("Deleted"))
                    {
                        // Deleted has no else branch, so a null leaves the entity default.
                        // GetBoolean receives the raw cell value, not its string form.
                        documentBodyBE.Deleted = DbUtil.GetBoolean(dataRow["Deleted"]);
                    }
                    if (!dataRow.IsNull("DeletedDate"))
                    {
                        documentBodyBE.DeletedDate = Convert.ToDateTime(dataRow["DeletedDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DeletedDate = new DateTime(1900, 01, 01);
                    }

                    if (!dataRow.IsNull("Bar"))
                    {
                        documentBodyBE.Bar = Convert.ToInt32(dataRow["Bar"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Bar = 0;
                    }
                    if (!dataRow.IsNull("DocumentTypeId"))
                    {
                        documentBodyBE.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DocumentTypeId = 0;
                    }
                    if (!dataRow.IsNull("IdShop"))
                    {
                        documentBodyBE.IdShop = Convert.ToInt32(dataRow["IdShop"].ToString());
                    }
                    else
                    {
                        documentBodyBE.IdShop = 0;
                    }
                    if (!dataRow.IsNull("ReasonsCancellation"))
                    {
                        documentBodyBE.ReasonsCancellation = Convert.ToInt32(dataRow["ReasonsCancellation"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ReasonsCancellation = 0;
                    }
                    if (!dataRow.IsNull("Observation"))
                    {
                        documentBodyBE.Observation = dataRow["Observation"].ToString();
                    }
                    else
                    {
                        documentBodyBE.Observation = "";
                    }
                    // IsOffer is matched on its text: "2" maps to Automatic and "1" maps to
                    // Manual. Any other value, such as "0", maps to None, and so does a null.
                    if (!dataRow.IsNull("IsOffer"))
                    {
                        string isOffer = dataRow["IsOffer"].ToString();
                        if (isOffer == "2")
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.Automatic;
                        }
                        else if (isOffer == "1")
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.Manual;
                        }
                        else
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.None;
                        }
                    }
                    else
                    {
                        documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.None;
                    }

                    // SortKey is ifnull'd to 0 in the query, so this test only guards against a
                    // column that later loses its ifnull.
                    if (!dataRow.IsNull("SortKey"))
                    {
                        documentBodyBE.SortKey = Convert.ToInt32(dataRow["SortKey"].ToString());
                    }
                    // HoldingTaxValue and TotalHoldingTaxes are also ifnull'd to 0 in the query,
                    // so a stored null reads as 0m.
                    if (!dataRow.IsNull("HoldingTaxValue"))
                    {
                        documentBodyBE.HoldingTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["HoldingTaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.HoldingTaxValue = documentBodyBE.HoldingTaxValue;
                    }
                    if (!dataRow.IsNull("TotalHoldingTaxes"))
                    {
                        documentBodyBE.TotalHoldingTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalHoldingTaxes"].ToString());
                    }

                    // CurrencyId is ifnull'd to 1 in the query, so a line without a currency reads
                    // as currency 1. CurrencyRate has no such default, and a null leaves the
                    // entity value.
                    if (!dataRow.IsNull("CurrencyId"))
                    {
                        documentBodyBE.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
                    }
                    if (!dataRow.IsNull("CurrencyRate"))
                    {
                        documentBodyBE.CurrencyRate = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
                    }

                    // From here on, most fields have no else branch. A null column keeps whatever
                    // value the new entity starts with. It does not get an explicit zero as the
                    // earlier fields do.
                    if (!dataRow.IsNull("PaymentDivisionDiscount"))
                    {
                        documentBodyBE.PaymentDivisionDiscount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["PaymentDivisionDiscount"].ToString());
                    }
                    if (!dataRow.IsNull("ServiceTaxValue"))
                    {
                        documentBodyBE.ServiceTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["ServiceTaxValue"].ToString());
                    }
                    if (!dataRow.IsNull("ServiceTaxUserId"))
                    {
                        documentBodyBE.ServiceTaxUserId = Convert.ToInt32(dataRow["ServiceTaxUserId"].ToString());
                    }
                    // The Guid columns are skipped when they are null or empty text. Any other
                    // text that is not a valid Guid makes the Guid constructor throw
                    // FormatException.
                    if (!dataRow.IsNull("DocumentGuid") && !string.IsNullOrEmpty(dataRow["DocumentGuid"].ToString()))
                    {
                        documentBodyBE.DocumentGuid = new Guid(dataRow["DocumentGuid"].ToString());
                    }
                    if (!dataRow.IsNull("Guid") && !string.IsNullOrEmpty(dataRow["Guid"].ToString()))
                    {
                        documentBodyBE.Guid = new Guid(dataRow["Guid"].ToString());
                    }
                    // A line with no parent keeps the entity's default ParentGuid, because the
                    // assignment is skipped.
                    if (!dataRow.IsNull("ParentGuid") && !string.IsNullOrEmpty(dataRow["ParentGuid"].ToString()))
                    {
                        documentBodyBE.ParentGuid = new Guid(dataRow["ParentGuid"].ToString());
                    }
                    if (!dataRow.IsNull("NetPrice"))
                    {
                        documentBodyBE.NetPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["NetPrice"].ToString());
                    }
                    if (!dataRow.IsNull("OriginWarehouse"))
                    {
                        documentBodyBE.OriginWarehouse = Convert.ToInt32(dataRow["OriginWarehouse"].ToString());
                    }
                    if (!dataRow.IsNull("DestinationWarehouse"))
                    {
                        documentBodyBE.DestinationWarehouse = Convert.ToInt32(dataRow["DestinationWarehouse"].ToString());
                    }
                    // The three discount percentages are read independently. A null in any one
                    // leaves that percentage at the entity default without affecting the others.
                    if (!dataRow.IsNull("DiscountPercent1"))
                    {
                        documentBodyBE.DiscountPercent1 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent1"].ToString());
                    }
                    if (!dataRow.IsNull("DiscountPercent2"))
                    {
                        documentBodyBE.DiscountPercent2 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent2"].ToString());
                    }
                    if (!dataRow.IsNull("DiscountPercent3"))
                    {
                        documentBodyBE.DiscountPercent3 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent3"].ToString());
                    }
                    if (!dataRow.IsNull("TotalNetAmount"))
                    {
                        documentBodyBE.TotalNetAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalNetAmount"].ToString());
                    }
                    if (!dataRow.IsNull("TotalTaxAmount"))
                    {
                        documentBodyBE.TotalTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxAmount"].ToString());
                    }
                    if (!dataRow.IsNull("TotalAmount"))
                    {
                        documentBodyBE.TotalAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalAmount"].ToString());
                    }
                    // TaxPointDate has no 1900-01-01 fallback, unlike the other dates. A null
                    // leaves the entity default.
                    if (!dataRow.IsNull("TaxPointDate"))
                    {
                        documentBodyBE.TaxPointDate = Convert.ToDateTime(dataRow["TaxPointDate"].ToString());
                    }

                    // Commission is ifnull'd to 0 in the query, so a stored null reads as 0m.
                    if (!dataRow.IsNull("Commission"))
                    {
                        documentBodyBE.Commission = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Commission"].ToString());
                    }
                    // StockFlow and StockBehavior are plain integers. A null leaves the entity
                    // default.
                    if (!dataRow.IsNull("StockFlow"))
                    {
                        documentBodyBE.StockFlow = Convert.ToInt32(dataRow["StockFlow"].ToString());
                    }
                    if (!dataRow.IsNull("StockBehavior"))
                    {
                        documentBodyBE.StockBehavior = Convert.ToInt32(dataRow["StockBehavior"].ToString());
                    }
                    if (!dataRow.IsNull("LastCostPrice"))
                    {
                        documentBodyBE.LastCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["LastCostPrice"].ToString());
                    }
                    if (!dataRow.IsNull("AverageCostPrice"))
                    {
                        documentBodyBE.AverageCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["AverageCostPrice"].ToString());
                    }

                    // The tax amounts, the second tax and the three measures get an explicit zero
                    // when null, as the early fields do.
                    if (!dataRow.IsNull("TaxAmount"))
                    {
                        documentBodyBE.TaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TaxAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxAmount = 0m;
                    }
                    if (!dataRow.IsNull("SecondTaxAmount"))
                    {
                        documentBodyBE.SecondTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["SecondTaxAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxAmount = 0m;
                    }
                    if (!dataRow.IsNull("SecondTaxId"))
                    {
                        documentBodyBE.SecondTaxId = Convert.ToInt32(dataRow["SecondTaxId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxId = 0;
                    }
                    if (!dataRow.IsNull("SecondTaxValue"))
                    {
                        documentBodyBE.SecondTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["SecondTaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxValue = 0m;
                    }
                    if (!dataRow.IsNull("Measure1"))
                    {
                        documentBodyBE.Measure1 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure1"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure1 = 0m;
                    }
                    if (!dataRow.IsNull("Measure2"))
                    {
                        documentBodyBE.Measure2 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure2"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure2 = 0m;
                    }
                    if (!dataRow.IsNull("Measure3"))
                    {
                        documentBodyBE.Measure3 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure3"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure3 = 0m;
                    }

                    // Only reached when a row was found. Every field has either been read or left
                    // at its default by this point.
                    return documentBodyBE;
                }
                // No row matched the Guid in the given table.
                return null;
            }
            catch (Exception ex)
            {
                // The exception is logged before it is thrown again, so a failed read is recorded
                // even when the caller handles the error.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// All four Guids must match for a row to be removed; relation type plays no part in the
        /// match.
        /// </summary>
        public int DocumentReferenceDelete(DocumentReferenceBE doc)
        {
            string SQL = @"
                    delete from DocumentsReferences
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid and
                        DestinationDocumentGuid = @p_destinationDocumentGuid and 
                        DestinationBodyGuid = @p_destinationBodyGuid";

            try
            {
                SqliteParameter[] prms = new SqliteParameter[5];
                prms[0] = new SqliteParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new SqliteParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new SqliteParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[3] = new SqliteParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                prms[4] = new SqliteParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Guids are stored as their string form and the relation type as its integer value, so
        /// reads must convert them back the same way.
        /// </summary>
        public int DocumentReferenceInsert(DocumentReferenceBE doc)
        {
            string SQL = @"insert into DocumentsReferences
                  (
                    OriginDocumentGuid, OriginBodyGuid, Quantity, DestinationDocumentGuid, DestinationBodyGuid, RelationType
                  )
                  values
                  (
                    @p_originDocumentGuid, @p_originBodyGuid, @p_quantity, @p_destinationDocumentGuid, @p_destinationBodyGuid, @p_relationType
                  )";

            try
            {
                SqliteParameter[] prms = new SqliteParameter[6];
                prms[0] = new SqliteParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new SqliteParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new SqliteParameter("@p_quantity", doc.Quantity);
                prms[3] = new SqliteParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[4] = new SqliteParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                prms[5] = new SqliteParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }           
        }

        /// <summary>
        /// Returns the references where the given document is either the origin or the destination,
        /// with the type, series and number of the headers joined in. Only references whose origin
        /// and destination both have a header are returned, because of the inner joins.
        /// </summary>
        public List<DocumentReferenceBE> DocumentReferenceSelect(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            string SQL = @"
                        Select documentsreferences.OriginDocumentGuid,
                               documentsreferences.OriginBodyGuid,
                               documentsreferences.Quantity,
                               documentsreferences.DestinationDocumentGuid,
                               documentsreferences.DestinationBodyGuid,
                               documentsreferences.RelationType,
                               Origin.DocumentTypeId AS OriginDocumentTypeId,
                               Origin.SerieId AS OriginSerieId,
                               Origin.Number AS OriginNumber,
                               Origin.DocReference AS DocReference,
                               Destination.DocumentTypeId AS DestinationDocumentTypeId,
                               Destination.SerieId AS DestinationSerieId,
                               Destination.Number AS DestinationNumber
                        From (documentsreferences INNER JOIN DocumentsHeaders AS Origin ON documentsreferences.OriginDocumentGuid = Origin.Guid)
                             INNER JOIN DocumentsHeaders AS Destination ON documentsreferences.DestinationDocumentGuid = Destination.Guid
                        Where Origin.Guid<>'00000000-0000-0000-0000-000000000000' AND (documentsreferences.OriginDocumentGuid = @p_originDocumentGuid OR documentsreferences.DestinationDocumentGuid = @p_originDocumentGuid)
                                <<RELATIONTYPE>>;";

            string condRelationType = " and documentsreferences.RelationType = @p_relationType ";

            // The placeholder is always replaced, with the condition or with nothing, so the query
            // never reaches the server with the marker left in it; Unknown means no filter on
            // relation type.
            SQL = SQL.Replace("<<RELATIONTYPE>>", (relationType != DocumentRelationType.Unknown ? condRelationType : ""));

            try
            {
                List<DocumentReferenceBE> list = new List<DocumentReferenceBE>();
                DocumentReferenceBE doc = null;

                SqliteParameter[] prms = new SqliteParameter[2];
                prms[0] = new SqliteParameter("@p_originDocumentGuid", originDocumentGuid.ToString());
                // This parameter is always bound, even when the condition is left out of the
                // query; an unused parameter is simply not referenced.
                prms[1] = new SqliteParameter("@p_relationType", (int)relationType);
                DataTable dt = GetDataTable(SQL, prms);
                decimal quantity = 0;
                // A null table gives an empty list, never null.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        doc = new DocumentReferenceBE();
                        // new Guid throws FormatException on a value that is not a Guid, so one
                        // malformed row aborts the whole read.
                        doc.OriginDocumentGuid = new Guid(dt.Rows[i]["OriginDocumentGuid"].ToString());
                        doc.OriginBodyGuid = new Guid(dt.Rows[i]["OriginBodyGuid"].ToString());
                        // A quantity that cannot be read as a decimal becomes 0 rather than
                        // failing the whole list.
                        if (!StringUtils.TryGetDecimal(dt.Rows[i]["Quantity"].ToString(), out quantity)) { quantity = 0; }
                        doc.Quantity = quantity;
                        doc.DestinationDocumentGuid = new Guid(dt.Rows[i]["DestinationDocumentGuid"].ToString());
                        doc.DestinationBodyGuid = new Guid(dt.Rows[i]["DestinationBodyGuid"].ToString());
                        // The stored integer is cast straight to the enum; a value with no
                        // matching member is kept as a number, not rejected.
                        doc.RelationType = (DocumentRelationType)Convert.ToInt32(dt.Rows[i]["RelationType"].ToString());

                        doc.OriginDocIdentifier = new DocumentIdentifier();
                        doc.OriginDocIdentifier.Type = Convert.ToInt32(dt.Rows[i]["OriginDocumentTypeId"].ToString());
                        doc.OriginDocIdentifier.Series = Convert.ToInt32(dt.Rows[i]["OriginSerieId"].ToString());
                        doc.OriginDocIdentifier.Number = Convert.ToInt32(dt.Rows[i]["OriginNumber"].ToString());
                        
                        CommonStructures.ExternalDocumentPrimaryKey externalDocumentPK = new CommonStructures.ExternalDocumentPrimaryKey();
                        // DocReference is read as text and parsed by ExternalDocumentPrimaryKey; a
                        // null column becomes an empty string here, not null.
                        externalDocumentPK.ConcatenatedString = dt.Rows[i]["DocReference"].ToString();
                        doc.ExternalDocIdentifier = externalDocumentPK.Expression;

                        doc.DestinationDocIdentifier = new DocumentIdentifier();
                        doc.DestinationDocIdentifier.Type = Convert.ToInt32(dt.Rows[i]["DestinationDocumentTypeId"].ToString());
                        doc.DestinationDocIdentifier.Series = Convert.ToInt32(dt.Rows[i]["DestinationSerieId"].ToString());
                        doc.DestinationDocIdentifier.Number = Convert.ToInt32(dt.Rows[i]["DestinationNumber"].ToString());

                        list.Add(doc);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rows are found by origin document and origin body; destination, quantity and relation
        /// type are overwritten. Every reference sharing that origin pair is changed, and the
        /// return value is the affected row count, 0 when none match.
        /// </summary>
        public int DocumentReferenceUpdate(DocumentReferenceBE doc)
        {
            string SQL = @"
                    update DocumentsReferences
                    set
                        Quantity = @p_quantity,
                        DestinationDocumentGuid = @p_destinationDocumentGuid,
                        DestinationBodyGuid = @p_destinationBodyGuid,
                        RelationType = @p_relationType
                    where  
                        OriginDocumentGuid = @p_originDocumentGuid and
                        OriginBodyGuid = @p_originBodyGuid;";

            try
            {
                SqliteParameter[] prms = new SqliteParameter[6];
                prms[0] = new SqliteParameter("@p_originDocumentGuid", doc.OriginDocumentGuid.ToString());
                prms[1] = new SqliteParameter("@p_originBodyGuid", doc.OriginBodyGuid.ToString());
                prms[2] = new SqliteParameter("@p_quantity", doc.Quantity);
                prms[3] = new SqliteParameter("@p_destinationDocumentGuid", doc.DestinationDocumentGuid.ToString());
                prms[4] = new SqliteParameter("@p_destinationBodyGuid", doc.DestinationBodyGuid.ToString());
                prms[5] = new SqliteParameter("@p_relationType", (int)doc.RelationType);
                return ExecuteCommand(SQL, prms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

		/// <summary>
		/// Moves the terminal's pending lines for one table (boardNumber) into a result set under a
		/// new order number and then clears the terminal's non-positive lines. On any failure it
		/// returns an empty table, never null, so callers can always read Rows.Count.
		/// </summary>
		public System.Data.DataTable ENVIA(
			int boardNumber, 
			int userId, 
			string entityKeyId, 
			ref RalnoRa.Entities.XConfigBE xconf,
			int terminal)
		{
			RalnoRa.Data.XConfigProvider prov = new RalnoRa.Data.XConfigProvider();
			int number = 0;
			// This works on a clone so the incremented counter is saved only when lines were
			// actually sent. xconf is still replaced by the clone on every path, so the caller
			// sees the incremented OrderCounter even when nothing was saved.
			RalnoRa.Entities.XConfigBE xconfig = xconf.Clone();
			// The counter is advanced before the query is built because the new value is written
			// into every returned row as OrderNumber. For example, a counter of 41 gives order 42.
			xconfig.OrderCounter += 1;
			number = xconfig.OrderCounter;
			
			System.Data.DataTable dt = new System.Data.DataTable();
			
			// Rows with a positive quantity are always taken. A negative quantity is taken only
			// when a matching line (same item, SortKey and table) already exists in
			// TmpDocumentsTables, so a reduction cannot be sent for something never ordered.
			// Grouping by CurrentId keeps one row per pending line even if the left joins match
			// several rows.
			string stqry = @"select 
				 TmpDocumentsBodys<<TERMINAL>>.Id as CurrentId, 
                cast(0 as signed) as newId, 
                cast(<<SESSIONNUMBER>> as signed) as Session, 
                cast(<<SHIFT>> as signed) as Shift, 
                cast(<<SALEZONEAREAOBJECTID>> as signed) as SaleZoneAreaObjectId,
                cast(1 as signed) as SerieId, 
                cast(<<TERMINAL>> as signed) as Terminal, 
                cast(1 as signed) as NumDocCX, 
                cast(1 as signed) as Number, 
                cast(<<ORDERNUMBER>> as signed) as OrderNumber, 
                date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S') as SessionDate,
                TmpDocumentsBodys<<TERMINAL>>.CreationUserId as CreationUserId, 
                TmpDocumentsBodys<<TERMINAL>>.Guid as Guid, 
                TmpDocumentsBodys<<TERMINAL>>.TaxPointDate as TaxPointDate, 
                date_format('<<CREATIONDATE>>','%Y-%m-%d %k:%i:%S') as CreationDate,
                cast(1 as signed) as SortNumber, 
                TmpDocumentsBodys<<TERMINAL>>.SortLevel as SortLevel, 
                '<<ENTITYKEYID>>' as EntityKeyId,
                TmpDocumentsBodys<<TERMINAL>>.ItemKeyId,
                TmpDocumentsBodys<<TERMINAL>>.ItemGroupId,
                TmpDocumentsBodys<<TERMINAL>>.ItemDescription,
                TmpDocumentsBodys<<TERMINAL>>.ItemType,
                TmpDocumentsBodys<<TERMINAL>>.TaxId,
                TmpDocumentsBodys<<TERMINAL>>.TaxValue,
                TmpDocumentsBodys<<TERMINAL>>.TaxAmount,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxAmount,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxId,
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxValue,
                TmpDocumentsBodys<<TERMINAL>>.Discount as Discount,
                round(TmpDocumentsBodys<<TERMINAL>>.DiscountValue + 0.000000,6) as DiscountValue,
                case when (ifnull(TmpDocumentsBodys<<TERMINAL>>.PaymentType,0) <= 0) then 1 else TmpDocumentsBodys<<TERMINAL>>.PaymentType end  as PaymentType,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.CurrencyId, 1) as CurrencyId,
                round(TmpDocumentsBodys<<TERMINAL>>.CurrencyRate,6) as CurrencyRate,
				round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as  Quantity,
                round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as newQuantity,
                TmpDocumentsBodys<<TERMINAL>>.RetailPrice,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalIncome + 0.000000,6) as newTotalIncome,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalTaxes + 0.000000,6)  as newTotalTaxes,
                round(TmpDocumentsBodys<<TERMINAL>>.TotalDiscounts + 0.000000,6) as newTotalDiscounts,
                round(TmpDocumentsBodys<<TERMINAL>>.Total + 0.000000,6) as newTotal,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Bar,0) as Bar,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.ReasonsCancellation,0) as ReasonsCancellation,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Observation,'') as Observation,
                ifnull(TmpDocumentsBodys<<TERMINAL>>.IsOffer,0) as IsOffer,
                cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) newDeleted,
				cast(0 as signed) as Deleted,
                case when cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) = 1 then
                    date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S')
                else
                    null
                end as DeletedDate, 
                TmpDocumentsBodys<<TERMINAL>>.SortKey, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxUserId,
				TmpDocumentsTables.Id as exId,
                ifnull(TmpDocumentsTables.CurrencyId, 1) as exCurrencyId,
                round(TmpDocumentsTables.CurrencyRate,6) as exCurrencyRate,
                round(TmpDocumentsTables.Quantity,6) exQuantity,
                round(TmpDocumentsTables.TotalIncome + 0.000000,6) as exTotalIncome,
                round(TmpDocumentsTables.TotalTaxes  + 0.000000,6) as exTotalTaxes,
                round(TmpDocumentsTables.TotalDiscounts + 0.000000,6) as exTotalDiscounts,
                round(TmpDocumentsTables.Total + 0.000000,6) as exTotal,
                cast(TmpDocumentsTables.Deleted as signed) exDeleted,
				TmpDocumentsTables.CreationUserId as exCreationUserId, 
				TmpDocumentsTables.Guid as exGuid,
                TmpDocumentsTables.TaxPointDate as exTaxPointDate,
                null as delId,
                null as delCurrencyId,
                null as delCurrencyRate,
                null as delQuantity,
                null as delTotalIncome,
                null as delTotalTaxes,
                null as delTotalDiscounts,
                null as delTotal,
                null as delDeleted,
                case when TmpDocumentsTables.Quantity is null or Items.GroupOnOrders = 0 and TmpDocumentsTables.SortKey <> TmpDocumentsBodys<<TERMINAL>>.SortKey then 
                     case when TmpDocumentsTables.SortKey = TmpDocumentsBodys<<TERMINAL>>.SortKey then
                           1
                      		else
                 	  		0
                      		end
                 	  else 1
                end as HasExistent,
                cast(0 as signed) as HasDeleted,
                cast(ifnull(Items.FollowItem,1) as signed) as FollowItem,
				cast(ifnull(Items.Printer1,0) as signed) as Printer1,
				cast(ifnull(Items.Printer2,0) as signed) as Printer2,
				cast(ifnull(Items.Printer3,0) as signed) as Printer3,
				cast(ifnull(Items.Printer4,0) as signed) as Printer4,
				cast(ifnull(Items.Printer5,0) as signed) as Printer5,
				cast(ifnull(Items.Printer6,0) as signed) as Printer6,
				cast(ifnull(Items.Printer7,0) as signed) as Printer7,
				cast(ifnull(Items.Printer8,0) as signed) as Printer8,
				cast(ifnull(Items.Printer9,0) as signed) as Printer9,
				cast(ifnull(Items.Printer10,0) as signed) as Printer10,
				cast(ifnull(Items.Printer11,0) as signed) as Printer11,
				cast(ifnull(Items.Printer12,0) as signed) as Printer12,
				cast(ifnull(Items.Printer13,0) as signed) as Printer13,
				cast(ifnull(Items.Printer14,0) as signed) as Printer14,
				cast(ifnull(Items.Printer15,0) as signed) as Printer15,
				cast(ifnull(Items.Printer16,0) as signed) as Printer16,
				cast(ifnull(Items.Printer17,0) as signed) as Printer17,
				cast(ifnull(Items.Printer18,0) as signed) as Printer18,
				cast(ifnull(Items.Printer19,0) as signed) as Printer19,
				cast(ifnull(Items.Printer20,0) as signed) as Printer20,
				cast(ifnull(szaoConfig.XPrinter1,0) as signed) as XTPrinter1,
				cast(ifnull(szaoConfig.XPrinter2,0) as signed) as XTPrinter2,
				cast(ifnull(szaoConfig.XPrinter3,0) as signed) as XTPrinter3,
				cast(ifnull(szaoConfig.XPrinter4,0) as signed) as XTPrinter4,
				cast(ifnull(szaoConfig.XPrinter5,0) as signed) as XTPrinter5,
				cast(ifnull(szaoConfig.XPrinter6,0) as signed) as XTPrinter6,
				cast(ifnull(szaoConfig.XPrinter7,0) as signed) as XTPrinter7,
				cast(ifnull(szaoConfig.XPrinter8,0) as signed) as XTPrinter8,
				cast(ifnull(szaoConfig.XPrinter9,0) as signed) as XTPrinter9,
				cast(ifnull(szaoConfig.XPrinter10,0) as signed) as XTPrinter10,
				cast(ifnull(szaoConfig.XPrinter11,0) as signed) as XTPrinter11,
				cast(ifnull(szaoConfig.XPrinter12,0) as signed) as XTPrinter12,
				cast(ifnull(szaoConfig.XPrinter13,0) as signed) as XTPrinter13,
				cast(ifnull(szaoConfig.XPrinter14,0) as signed) as XTPrinter14,
				cast(ifnull(szaoConfig.XPrinter15,0) as signed) as XTPrinter15,
				cast(ifnull(szaoConfig.XPrinter16,0) as signed) as XTPrinter16,
				cast(ifnull(szaoConfig.XPrinter17,0) as signed) as XTPrinter17,
				cast(ifnull(szaoConfig.XPrinter18,0) as signed) as XTPrinter18,
				cast(ifnull(szaoConfig.XPrinter19,0) as signed) as XTPrinter19,
				cast(ifnull(szaoConfig.XPrinter20,0) as signed) as XTPrinter20,
				cast(ifnull(Users.XPrinter1,0) as signed) as XUPrinter1,
				cast(ifnull(Users.XPrinter2,0) as signed) as XUPrinter2,
				cast(ifnull(Users.XPrinter3,0) as signed) as XUPrinter3,
				cast(ifnull(Users.XPrinter4,0) as signed) as XUPrinter4,
				cast(ifnull(Users.XPrinter5,0) as signed) as XUPrinter5,
				cast(ifnull(Users.XPrinter6,0) as signed) as XUPrinter6,
				cast(ifnull(Users.XPrinter7,0) as signed) as XUPrinter7,
				cast(ifnull(Users.XPrinter8,0) as signed) as XUPrinter8,
				cast(ifnull(Users.XPrinter9,0) as signed) as XUPrinter9,
				cast(ifnull(Users.XPrinter10,0) as signed) as XUPrinter10,
				cast(ifnull(Users.XPrinter11,0) as signed) as XUPrinter11,
				cast(ifnull(Users.XPrinter12,0) as signed) as XUPrinter12,
				cast(ifnull(Users.XPrinter13,0) as signed)as XUPrinter13,
				cast(ifnull(Users.XPrinter14,0) as signed) as XUPrinter14,
				cast(ifnull(Users.XPrinter15,0) as signed) as XUPrinter15,
				cast(ifnull(Users.XPrinter16,0) as signed) as XUPrinter16,
				cast(ifnull(Users.XPrinter17,0) as signed) as XUPrinter17,
				cast(ifnull(Users.XPrinter18,0) as signed) as XUPrinter18,
				cast(ifnull(Users.XPrinter19,0) as signed) as XUPrinter19,
				cast(ifnull(Users.XPrinter20,0) as signed) as XUPrinter20,
				Items.GroupId,
				ItemsGroups.DocumentsPrintingOrder,
				cast(ifnull(Items.GroupOnOrders,1) as signed) as GroupOnOrders, 
				cast(ifnull(Items.LocalPrinting,0) as signed) as LocalPrinting,
				cast(ifnull(Items.GroupOnKitchen,1) as signed) as GroupOnKitchen,
                ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescriptionHolder,
                ifnull(XConfigItemsUnits.ShortName,'') as ItemUnitHolder,
                case when (Items.Commission > 0) then Items.Commission else
                case when (ItemsGroups.Commission > 0) then ItemsGroups.Commission else
                case when (Users.Commission > 0) then Users.Commission else 0 end end end as Commission,
                ifnull(Items.ShortName1,'') as ShortName1,
                ifnull(Items.ShortName2,'') as ShortName2,
                ifnull(Items.ShortName3,'') as ShortName3,
                ifnull(Items.ShortName4,'') as ShortName4,
                ifnull(Items.ShortName5,'') as ShortName5,
                Items.ProductionPrinter as ProductionPrinter
                from TmpDocumentsBodys<<TERMINAL>>
                left join TmpDocumentsTables on 
                    TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = TmpDocumentsTables.ItemKeyId and 
                    TmpDocumentsBodys<<TERMINAL>>.SortKey = TmpDocumentsTables.SortKey and 
                    TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = TmpDocumentsTables.SaleZoneAreaObjectId 
				left join Items on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = Items.KeyId 
				left join XConfigSaleZonesAreaObjectsConfig szaoConfig on 
					 <<SALEZONEAREAOBJECTID>> = szaoConfig.Id 
				left join Users on 
					TmpDocumentsBodys<<TERMINAL>>.CreationUserId = Users.Id 
				left join ItemsGroups on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemGroupId = ItemsGroups.Id
                left join XConfigItemsUnits on
                    Items.UnitOfSale = XConfigItemsUnits.Id 
				Where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<SALEZONEAREAOBJECTID>> <<X64>> 
                     and (TmpDocumentsBodys<<TERMINAL>>.Quantity > 0 or (TmpDocumentsBodys<<TERMINAL>>.Quantity < 0 and TmpDocumentsTables.Quantity is not null))
                Group By CurrentId
                Order by  SortKey, CurrentId;";
			
			// Item type 15 lines are kept even with zero or negative quantity. All other
			// non-positive lines are dropped once the order has been read.
			string delStTerminal = @"delete from TmpDocumentsBodys<<TERMINAL>> where Quantity <= 0 and itemtype <> 15;";
			
			// The body table always belongs to this machine's terminal. When sending on behalf of
			// another terminal, the rows are narrowed by their Terminal column instead of
			// switching tables.
			if (RalnoRa.Utils.IniFile.Terminal != terminal) 
			{
				// This must run before the <<TERMINAL>> replacement below, because the inserted
				// filter itself contains <<TERMINAL>>.
				stqry = stqry.Replace("<<X64>>", " and TmpDocumentsBodys<<TERMINAL>>.Terminal = " + terminal + " ");
			}
			else
			{
				stqry = stqry.Replace("<<X64>>", "");
			}
						
			stqry = stqry.Replace("<<SESSIONNUMBER>>", xconfig.Session.ToString());
			// The session date has a set precedence: the re-edit close date first, then the
			// current document date when it is set, otherwise the session's day combined with the
			// current clock time.
			if (RalnoRa.Utils.GlobalVars.GlobalReEditDocumentNumber > 0)
			{
				stqry = stqry.Replace("<<SESSIONDATE>>", RalnoRa.Utils.GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd HH:mm:ss"));
			}
            else if (RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
            {
                stqry = stqry.Replace("<<SESSIONDATE>>", RalnoRa.Utils.GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
		    {
		        // For example, session day 2020-03-01 sent at 14:05:09 gives "2020-03-01
		        // 14:05:09".
		        stqry = stqry.Replace("<<SESSIONDATE>>",
		            xconfig.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
		    }
			stqry = stqry.Replace("<<SHIFT>>", xconfig.Shift.ToString());
			stqry = stqry.Replace("<<SALEZONEAREAOBJECTID>>", boardNumber.ToString());
			stqry = stqry.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString());
			delStTerminal = delStTerminal.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString());
			stqry = stqry.Replace("<<ORDERNUMBER>>", number.ToString());
			// Backslashes are doubled and single quotes doubled because the value sits inside a
			// quoted SQL literal, so "O'Neil" becomes "O''Neil". A null key removes the
			// placeholder, leaving an empty string literal.
			stqry = stqry.Replace("<<ENTITYKEYID>>",
			    entityKeyId == null ? null : entityKeyId.Replace("\\", "\\\\").Replace("'", "''"));
			// The creation date always uses the session day plus the current time, whatever source
			// the session date came from.
			stqry = stqry.Replace("<<CREATIONDATE>>", 
			    xconfig.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
			try
			{
				dt = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(stqry);
				
				if (dt != null)
				{
					// The cleanup runs whenever the read succeeded, even when no lines matched.
					RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand(delStTerminal);
					
					if (dt.Rows.Count > 0)
					{
						RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand(delStTerminal);
						// The counter is persisted only when at least one line was sent, so an
						// empty send does not use up an order number in storage.
						prov.Save(xconfig, false);
					}
				    xconf = xconfig.Clone();
					return dt;
				}
				else
				{
					dt = new System.Data.DataTable();
				}
			}
			catch(System.Exception exc)
			{
				// The failure is logged and swallowed. The caller gets an empty table and cannot
				// tell an error from an empty order.
				RalnoRa.Utils.Log.Write(exc);
				dt = new System.Data.DataTable();
			}
            xconf = xconfig.Clone();
			return dt;
		}

        /// <summary>
        /// Returns the Entities rows whose KeyId appears in CheckingAccountCustomers, ordered by
        /// Id. It returns null when there are no such customers, when the second table comes back
        /// null, or when anything throws. The error is logged and not rethrown, so callers must
        /// treat null as both "none" and "failed".
        /// </summary>
        public List<Entity> GetAllCustomerWithCA()
        {
            DataTable dt;

            String bookmarks = "";
            Entity entity;

            List<Entity> entities = new List<Entity>();
            try
            {
                // GROUP BY yields each CustomerKeyId once, so the IN list holds no duplicates even
                // when a customer has several checking-account rows. The ORDER BY only orders this
                // key list. The returned entities are ordered by Id in the second query.
                String strSql = "SELECT CustomerKeyId " +
                " FROM CheckingAccountCustomers" +
                " GROUP BY CustomerKeyId ORDER BY CustomerKeyId;";
                dt = Db.CurrentDatabase.GetDataTable(strSql);

                // No checking-account customers means null, not an empty list. Stopping here also
                // keeps the second query from being built with an empty IN (), which MySQL rejects
                // as a syntax error.
                if (dt.Rows.Count <= 0)
                {
                    return null;
                }

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    if (bookmarks.Length == 0)
                    {
                        // Any single quote in a key is doubled so the value stays inside its SQL
                        // literal. For example, O'Neil becomes 'O''Neil'. The whole list is
                        // spliced into the second query as text, not bound as parameters.
                        bookmarks = "'" + Convert.ToString(dt.Rows[i][0]).Replace("'", "''") + "'";
                    }
                    else
                    {
                        // Every key after the first gets a leading comma. Three keys A, B and C
                        // give 'A','B','C', which becomes the body of the IN clause.
                        bookmarks += ",'" + Convert.ToString(dt.Rows[i][0]).Replace("'", "''") + "'";
                    }
                }

                String str = "Select " +
                "		Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber" +
                "	, Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail" +
                "	, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude" +
                "	FROM Entities " +
                "	WHERE KeyId IN (" + bookmarks + ") " +
                "  ORDER by Id ;";

                dt = Db.CurrentDatabase.GetDataTable(str);
                // A null table here also yields null, matching the empty-key case above.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        entity = new Entity();
                        // Id is read without a null check. A null Id makes Convert.ToInt32 throw,
                        // which lands in the catch, so the whole list is lost rather than one row
                        // skipped.
                        entity.Id = Convert.ToInt32(row["Id"].ToString());
                        if (!row.IsNull("KeyId"))
                        {
                            entity.KeyId = row["KeyId"].ToString();
                        }
                        if (!row.IsNull("Name"))
                        {
                            entity.Name = row["Name"].ToString();
                        }
                        if (!row.IsNull("Address"))
                        {
                            entity.Address = row["Address"].ToString();
                        }
                        if (!row.IsNull("PostalCode"))
                        {
                            entity.PostalCode = row["PostalCode"].ToString();
                        }
                        if (!row.IsNull("City"))
                        {
                            entity.City = row["City"].ToString();
                        }
                        if (!row.IsNull("State"))
                        {
                            entity.State = row["State"].ToString();
                        }
                        if (!row.IsNull("Country"))
                        {
                            entity.Country = row["Country"].ToString();
                        }
                        if (!row.IsNull("Vat"))
                        {
                            entity.Vat = row["Vat"].ToString();
                        }
                        if (!row.IsNull("BankName"))
                        {
                            entity.BankName = row["BankName"].ToString();
                        }
                        if (!row.IsNull("BankIdentifierCode"))
                        {
                            entity.BankIdentifierCode = row["BankIdentifierCode"].ToString();
                        }
                        if (!row.IsNull("BankIBAN"))
                        {
                            entity.BankIBAN = row["BankIBAN"].ToString();
                        }
                        if (!row.IsNull("BankCardNumber"))
                        {
                            entity.BankCardNumber = row["BankCardNumber"].ToString();
                        }
                        if (!row.IsNull("Phone1"))
                        {
                            entity.Phone1 = row["Phone1"].ToString();
                        }
                        if (!row.IsNull("Phone2"))
                        {
                            entity.Phone2 = row["Phone2"].ToString();
                        }
                        if (!row.IsNull("MobilePhone1"))
                        {
                            entity.MobilePhone1 = row["MobilePhone1"].ToString();
                        }
                        if (!row.IsNull("MobilePhone2"))
                        {
                            entity.MobilePhone2 = row["MobilePhone2"].ToString();
                        }
                        if (!row.IsNull("Fax1"))
                        {
                            entity.Fax1 = row["Fax1"].ToString();
                        }
                        if (!row.IsNull("Fax2"))
                        {
                            entity.Fax2 = row["Fax2"].ToString();
                        }
                        if (!row.IsNull("Email1"))
                        {
                            entity.Email1 = row["Email1"].ToString();
                        }
                        if (!row.IsNull("Email2"))
                        {
                            entity.Email2 = row["Email2"].ToString();
                        }
                        if (!row.IsNull("ContactName"))
                        {
                            entity.ContactName = row["ContactName"].ToString();
                        }
                        if (!row.IsNull("ContactPhone"))
                        {
                            entity.ContactPhone = row["ContactPhone"].ToString();
                        }
                        if (!row.IsNull("ContactEmail"))
                        {
                            entity.ContactEmail = row["ContactEmail"].ToString();
                        }
                        if (!row.IsNull("Obs"))
                        {
                            entity.Obs = row["Obs"].ToString();
                        }
                        if (!row.IsNull("DefaultRetailPrice"))
                        {
                            // Values go through ToString before conversion. A non-integer text in
                            // this column throws a FormatException, which also discards the whole
                            // result.
                            entity.DefaultRetailPrice = Convert.ToInt32(row["DefaultRetailPrice"].ToString());
                        }
                        if (!row.IsNull("DefaultPaymentType"))
                        {
                            entity.DefaultPaymentType = Convert.ToInt32(row["DefaultPaymentType"].ToString());
                        }
                        if (!row.IsNull("LimitCredit"))
                        {
                            // Decimal columns are parsed from their text form by
                            // StringUtils.StringToDecimal rather than cast directly.
                            entity.LimitCredit = StringUtils.StringToDecimal(row["LimitCredit"].ToString());
                        }
                        if (!row.IsNull("LastPurchase"))
                        {
                            // The date is turned into text and parsed back with the current
                            // culture. This relies on ToString and Convert.ToDateTime using the
                            // same culture on this machine.
                            entity.LastPurchase = Convert.ToDateTime(row["LastPurchase"].ToString());
                        }
                        if (!row.IsNull("Balance"))
                        {
                            entity.Balance = StringUtils.StringToDecimal(row["Balance"].ToString());
                        }
                        if (!row.IsNull("Discount"))
                        {
                            entity.Discount = StringUtils.StringToDecimal(row["Discount"].ToString());
                        }
                        if (!row.IsNull("DateOfBirth"))
                        {
                            entity.DateOfBirth = Convert.ToDateTime(row["DateOfBirth"].ToString());
                        }
                        if (!row.IsNull("Password"))
                        {
                            entity.Password = row["Password"].ToString();
                        }
                        if (!row.IsNull("Latitude"))
                        {
                            entity.Latitude = row["Latitude"].ToString();
                        }
                        if (!row.IsNull("Longitude"))
                        {
                            entity.Longitude = row["Longitude"].ToString();
                        }

                        entities.Add(entity);
                    }

                    return entities;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the inbox and product methods, this one swallows the exception after
                // logging. The caller gets null and cannot tell a failure from an empty result.
                return null;
            }
        }

        /// <summary>
        /// Returns the full Items rows that are complements of itemBE for the given type. With
        /// showGroupComplements set, the complements of the item's group are merged in. With
        /// recursive set and no complements found, the group's complements are used instead. Any
        /// error is logged and the method returns null, not an empty list.
        /// </summary>
        public List<ItemBE> GetAllItemComplement(ItemBE itemBE, bool recursive, RalnoRa.Utils.ComplementType complementType, bool showGroupComplements)
        {
            SqliteParameter[] parms = new SqliteParameter[3];
            List<ItemBE> itemList = new List<ItemBE>();

            // Group complements carry no type. The "0 = @p_complementType" guard adds them only
            // when the requested type has the integer value 0. For any other type this branch
            // contributes no rows, even when showGroupComplements is true.
            string complemetsGroup = @"
								union all
								select
									ComplementKeyId
									from ItemsGroupsComplements
									where
										GroupId = @p_itemGroupId and
                                        0 = @p_complementType
			";

            // "union all" can repeat a key that is linked both to the item and to its group. The
            // "distinct" in the subquery, together with "in", ensures each item row comes back
            // once. Row order is whatever MySQL returns, since there is no ORDER BY.
            string sqlCmd = @"
				select 
					* 
					from Items 
					where
						KeyId in (
							select distinct ComplementKeyId from
							(
								select
									ComplementKeyId
									From ItemsComplements
									where 
										ItemKeyId = @p_itemKeyId and
										ComplementType = @p_complementType 
									<<GROUPCOMPLEMENTS>>
							) tab										
						);";

            // The placeholder must be replaced in both branches. Leaving "<<GROUPCOMPLEMENTS>>" in
            // the text would send invalid SQL.
            if (showGroupComplements)
            {
                sqlCmd = sqlCmd.Replace("<<GROUPCOMPLEMENTS>>", complemetsGroup);
            }
            else
            {
                sqlCmd = sqlCmd.Replace("<<GROUPCOMPLEMENTS>>", "");
            }

            // These parameters are built outside the try block, so a null itemBE throws from this
            // method instead of being logged and turned into null. @p_itemGroupId is bound even
            // when the group clause is left out; the statement then simply does not reference it.
            parms[0] = new SqliteParameter("@p_itemKeyId", itemBE.KeyId);
            parms[1] = new SqliteParameter("@p_itemGroupId", itemBE.GroupId);
            parms[2] = new SqliteParameter("@p_complementType", (int)complementType);

            try
            {
                DataTable result = this.GetDataTable(sqlCmd, parms);

                for (int i = 0; i < result.Rows.Count; i++)
                {
					var itemDR = result.Rows[i];
                    
					ItemBE item = new ItemBE();
                    // Id is read with no null check, unlike the other columns, so a NULL Id lands
                    // in the catch block and the whole call returns null.
                    item.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
					
					if (!itemDR.IsNull("KeyId"))
					{
						item.KeyId =  itemDR["KeyId"].ToString();
					}
					else
					{
						item.KeyId = "";
					}
					if (!itemDR.IsNull("GroupId"))
					{
						item.GroupId = Convert.ToInt32(itemDR["GroupId"].ToString());
					}
					else
					{
						item.GroupId = 0;
					}
					if (!itemDR.IsNull("Description"))
					{
						item.Description =  itemDR["Description"].ToString();
					}
					else
					{
						item.Description = "";
					}
					if (!itemDR.IsNull("ShortName1"))
					{
					 	item.ShortName1 =  itemDR["ShortName1"].ToString();
					}
					else
					{
					 	item.ShortName1 = "";
					}
					if (!itemDR.IsNull("ShortName2"))
					{
					 	item.ShortName2 =  itemDR["ShortName2"].ToString();
					}
					else
					{
					 	item.ShortName2 = "";
					}
					if (!itemDR.IsNull("ShortName3"))
					{
					 	item.ShortName3 =  itemDR["ShortName3"].ToString();
					}
					else
					{
					 	item.ShortName3 = "";
					}
					if (!itemDR.IsNull("ShortName4"))
					{
					 	item.ShortName4 =  itemDR["ShortName4"].ToString();
					}
					else
					{
					 	item.ShortName4 = "";
					}
					if (!itemDR.IsNull("ShortName5"))
					{
					 	item.ShortName5 =  itemDR["ShortName5"].ToString();
					}
					else
					{
					 	item.ShortName5 = "";
					}
					if (!itemDR.IsNull("Barcode"))
					{
				 	 	item.Barcode =  itemDR["Barcode"].ToString();
					}
					else
					{
				 	 	item.Barcode = "";
					}
					
					if (!itemDR.IsNull("RetailPrice1"))
					{
						item.RetailPrice1 = StringUtils.StringToDecimal(itemDR["RetailPrice1"].ToString());
					}
					else
					{
						item.RetailPrice1 = 0;
					}
					if (!itemDR.IsNull("RetailPrice2"))
					{
						item.RetailPrice2 = StringUtils.StringToDecimal(itemDR["RetailPrice2"].ToString());
					}
					else
					{
						item.RetailPrice2 = 0;
					}
					if (!itemDR.IsNull("RetailPrice3"))
					{
						item.RetailPrice3 = StringUtils.StringToDecimal(itemDR["RetailPrice3"].ToString());
					}
					else
					{
						item.RetailPrice3 = 0;
					}
					if (!itemDR.IsNull("RetailPrice4"))
					{
						item.RetailPrice4 = StringUtils.StringToDecimal(itemDR["RetailPrice4"].ToString());
					}
					else
					{
						item.RetailPrice4 = 0;
					}
					if (!itemDR.IsNull("RetailPrice5"))
					{
						item.RetailPrice5 = StringUtils.StringToDecimal(itemDR["RetailPrice5"].ToString());
					}
					else
					{
						item.RetailPrice5 = 0;
					}
					
					if (!itemDR.IsNull("Tax1"))
					{
						item.Tax1 = Convert.ToInt32(itemDR["Tax1"].ToString());
					}
					else
					{
						item.Tax1 = 0;
					}
					if (!itemDR.IsNull("Tax2"))
					{
						item.Tax2 = Convert.ToInt32(itemDR["Tax2"].ToString());
					}
					else
					{
						item.Tax2 = 0;
					}
					if (!itemDR.IsNull("Tax3"))
					{
						item.Tax3 = Convert.ToInt32(itemDR["Tax3"].ToString());
					}
					else
					{
						item.Tax3 = 0;
					}
					if (!itemDR.IsNull("Tax4"))
					{
						item.Tax4 = Convert.ToInt32(itemDR["Tax4"].ToString());
					}
					else
					{
						item.Tax4 = 0;
					}
					if (!itemDR.IsNull("Tax5"))
					{
						item.Tax5 = Convert.ToInt32(itemDR["Tax5"].ToString());
					}
					else
					{
						item.Tax5 = 0;
					}
					
					if (!itemDR.IsNull("ItemType"))
					{
						item.ItemType = Convert.ToInt32(itemDR["ItemType"].ToString());
					}
					else
					{
						item.ItemType = 0;
					}
					
					if (!itemDR.IsNull("UnitOfSale"))
					{
						item.UnitOfSale = Convert.ToInt32(itemDR["UnitOfSale"].ToString());
					}
					else
					{
						item.UnitOfSale = 0;
					}
					
                    // Boolean flags are only assigned when not NULL. A NULL column leaves the
                    // ItemBE default instead of an explicit false.
                    if (!itemDR.IsNull("RequiresQuantity")) {
					 	item.RequiresQuantity =  DbUtil.GetBoolean(itemDR["RequiresQuantity"]);
					}
                    if (!itemDR.IsNull("QuantityFromBalance")) {
					 	item.QuantityFromBalance =  DbUtil.GetBoolean(itemDR["QuantityFromBalance"]);
					}
					
					if (!itemDR.IsNull("CurrentStock"))
					{
						item.CurrentStock = StringUtils.StringToDecimal(itemDR["CurrentStock"].ToString());
					}
					else
					{
						item.CurrentStock = 0;
					}
					
					if (!itemDR.IsNull("WarningStock"))
					{
						item.WarningStock = StringUtils.StringToDecimal(itemDR["WarningStock"].ToString());
					}
					else
					{
						item.WarningStock = 0;
					}
					
					if (!itemDR.IsNull("ReplacementItem"))
					{
						item.ReplacementItem = itemDR["ReplacementItem"].ToString();
					}
					else
					{
						item.ReplacementItem = "";
					}
					
					if (!itemDR.IsNull("ProductionWarehouse"))
					{
						item.ProductionWarehouse = Convert.ToInt32(itemDR["ProductionWarehouse"].ToString());
					}
					else
					{
						item.ProductionWarehouse = 0;
					}
					
					if (!itemDR.IsNull("SaleComission"))
					{
						item.SaleComission = StringUtils.StringToDecimal(itemDR["SaleComission"].ToString());
					}
					else
					{
						item.SaleComission = 0;
					}
					
					if (!itemDR.IsNull("MaxDiscount"))
					{
						item.MaxDiscount = StringUtils.StringToDecimal(itemDR["MaxDiscount"].ToString());
					}
					else
					{
						item.MaxDiscount = 0;
					}
					
					if (!itemDR.IsNull("OrdersPrintingOrder"))
					{
						item.OrdersPrintingOrder = Convert.ToInt32(itemDR["OrdersPrintingOrder"].ToString());
					}
					else
					{
						item.OrdersPrintingOrder = 0;
					}
					
					if (!itemDR.IsNull("DocumentsPrintingOrder"))
					{
						item.DocumentsPrintingOrder = Convert.ToInt32(itemDR["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						item.DocumentsPrintingOrder = 0;
					}
					
                    if (!itemDR.IsNull("Printer1")) {
					 	item.Printer1 = DbUtil.GetBoolean(itemDR["Printer1"]);
					}
                    if (!itemDR.IsNull("Printer2")) {
					 	item.Printer2 = DbUtil.GetBoolean(itemDR["Printer2"]);
					}
                    if (!itemDR.IsNull("Printer3")) {
					 	item.Printer3 = DbUtil.GetBoolean(itemDR["Printer3"]);
					}
                    if (!itemDR.IsNull("Printer4")) {
					 	item.Printer4 = DbUtil.GetBoolean(itemDR["Printer4"]);
					}
                    if (!itemDR.IsNull("Printer5")) {
					 	item.Printer5 = DbUtil.GetBoolean(itemDR["Printer5"]);
					}
                    if (!itemDR.IsNull("Printer6")) {
					 	item.Printer6 = DbUtil.GetBoolean(itemDR["Printer6"]);
					}
                    if (!itemDR.IsNull("Printer7")) {
					 	item.Printer7 = DbUtil.GetBoolean(itemDR["Printer7"]);
					}
                    if (!itemDR.IsNull("Printer8")) {
					 	item.Printer8 = DbUtil.GetBoolean(itemDR["Printer8"]);
					}
                    if (!itemDR.IsNull("Printer9")) {
					 	item.Printer9 = DbUtil.GetBoolean(itemDR["Printer9"]);
					}
                    if (!itemDR.IsNull("Printer10")) {
					 	item.Printer10 = DbUtil.GetBoolean(itemDR["Printer10"]);
					}
                    if (!itemDR.IsNull("Printer11")) {
					 	item.Printer11 = DbUtil.GetBoolean(itemDR["Printer11"]);
					}
                    if (!itemDR.IsNull("Printer12")) {
					 	item.Printer12 = DbUtil.GetBoolean(itemDR["Printer12"]);
					}
                    if (!itemDR.IsNull("Printer13")) {
					 	item.Printer13 = DbUtil.GetBoolean(itemDR["Printer13"]);
					}
                    if (!itemDR.IsNull("Printer14")) {
					 	item.Printer14 = DbUtil.GetBoolean(itemDR["Printer14"]);
					}
                    if (!itemDR.IsNull("Printer15")) {
					 	item.Printer15 = DbUtil.GetBoolean(itemDR["Printer15"]);
					}
                    if (!itemDR.IsNull("Printer16")) {
					 	item.Printer16 = DbUtil.GetBoolean(itemDR["Printer16"]);
					}
                    if (!itemDR.IsNull("Printer17")) {
					 	item.Printer17 = DbUtil.GetBoolean(itemDR["Printer17"]);
					}
                    if (!itemDR.IsNull("Printer18")) {
					 	item.Printer18 = DbUtil.GetBoolean(itemDR["Printer18"]);
					}
                    if (!itemDR.IsNull("Printer19")) {
					 	item.Printer19 = DbUtil.GetBoolean(itemDR["Printer19"]);
					}
                    if (!itemDR.IsNull("Printer20")) {
					 	item.Printer20 = DbUtil.GetBoolean(itemDR["Printer20"]);
					}
					
					if (!itemDR.IsNull("Remote1"))
					{
						item.Remote1 = Convert.ToInt32(itemDR["Remote1"].ToString());
					}
					else
					{
						item.Remote1 = 0;
					}
					if (!itemDR.IsNull("Remote2"))
					{
						item.Remote2 = Convert.ToInt32(itemDR["Remote2"].ToString());
					}
					else
					{
						item.Remote2 = 0;
					}
					if (!itemDR.IsNull("Remote3"))
					{
						item.Remote3 = Convert.ToInt32(itemDR["Remote3"].ToString());
					}
					else
					{
						item.Remote3 = 0;
					}
					if (!itemDR.IsNull("Remote4"))
					{
						item.Remote4 = Convert.ToInt32(itemDR["Remote4"].ToString());
					}
					else
					{
						item.Remote4 = 0;
					}
					if (!itemDR.IsNull("Remote5"))
					{
						item.Remote5 = Convert.ToInt32(itemDR["Remote5"].ToString());
					}
					else
					{
						item.Remote5 = 0;
					}
					
                    if (!itemDR.IsNull("StockControl")) {
					 	item.StockControl = DbUtil.GetBoolean(itemDR["StockControl"]);
					}
                    if (!itemDR.IsNull("ReplacementReports")) {
					 	item.ReplacementReportsIncluded = DbUtil.GetBoolean(itemDR["ReplacementReports"]);
					}
					
					if (!itemDR.IsNull("Calories"))
					{
						item.Calories = StringUtils.StringToDecimal(itemDR["Calories"].ToString());
					}
					else
					{
						item.Calories = 0;
					}
					
					if (!itemDR.IsNull("Proteins"))
					{
						item.Proteins = StringUtils.StringToDecimal(itemDR["Proteins"].ToString());
					}
					else
					{
						item.Proteins = 0;
					}

					if (!itemDR.IsNull("Fats"))
					{
						item.Fats = StringUtils.StringToDecimal(itemDR["Fats"].ToString());
					}
					else
					{
						item.Fats = 0;
					}
					
					if (!itemDR.IsNull("CarbonHydrates"))
					{
						item.CarbonHydrates = StringUtils.StringToDecimal(itemDR["CarbonHydrates"].ToString());
					}
					else
					{
						item.CarbonHydrates = 0;
					}

                    // PreparationTime has no else branch, so a NULL keeps whatever default ItemBE
                    // gives it.
                    if (!itemDR.IsNull("PreparationTime"))
                    {
                        item.PreparationTime = StringUtils.StringToDecimal(itemDR["PreparationTime"].ToString());
                    }

					if (!itemDR.IsNull("Image"))
					{
						item.Image =  itemDR["Image"].ToString();
					}
					else
					{
						item.Image = "";
					}
					
					if (!itemDR.IsNull("Video"))
					{
						item.Video =  itemDR["Video"].ToString();
					}
					else
					{
						item.Video = "";
					}
					
					if (!itemDR.IsNull("ExtraDescription"))
					{
						item.ExtraDescription = itemDR["ExtraDescription"].ToString();
					}
					else
					{
						item.ExtraDescription = "";
					}
					
					if (!itemDR.IsNull("BarcodeType"))
					{
						item.BarcodeType = Convert.ToInt32(itemDR["BarcodeType"].ToString());
					}
					else
					{
						item.BarcodeType = 0;
					}
					
                    if (!itemDR.IsNull("ServiceTxAuto")) {
					 	item.ServiceTxAuto = DbUtil.GetBoolean(itemDR["ServiceTxAuto"]);
					}
                    if (!itemDR.IsNull("GroupOnOrders")) {
					 	item.GroupOnOrders = DbUtil.GetBoolean(itemDR["GroupOnOrders"]);
					}
					
					if (!itemDR.IsNull("PurchasePrice"))
					{
						item.PurchasePrice = StringUtils.StringToDecimal(itemDR["PurchasePrice"].ToString());
					}
					else
					{
						item.PurchasePrice = 0;
					}
					
                    if (!itemDR.IsNull("LocalPrinting")) {
					 	item.LocalPrinting = DbUtil.GetBoolean(itemDR["LocalPrinting"]);
					}
                    if (!itemDR.IsNull("GroupOnKitchen")) {
					 	item.GroupOnKitchen = DbUtil.GetBoolean(itemDR["GroupOnKitchen"]);
					}
                    if (!itemDR.IsNull("AskingPrice")) {
					 	item.AskingPrice = DbUtil.GetBoolean(itemDR["AskingPrice"]);
					}
                    if (!itemDR.IsNull("NotMinConsumption")) {
					 	item.NotMinConsumption = DbUtil.GetBoolean(itemDR["NotMinConsumption"]);
					}

                    // Each returned item is stamped with the type it was requested as, so callers
                    // can tell which complement list it came from.
                    item.ComplementTypeHolder = complementType;

                    itemList.Add(item);
                }//for

                // The group fallback runs only when the direct query found nothing. A single
                // direct complement suppresses all group complements. The fallback list replaces
                // this one entirely, and the items in it are not stamped with ComplementTypeHolder
                // by this method.
                if (itemList.Count == 0)
                {
                    if (recursive)
                    {
                        itemList = GetAllItemGroupComplement(itemBE.GroupId);
                    }
                }
            }//try
            catch (Exception ex)
            {
                Log.Write(ex);
                itemList = null;
            }

            return itemList;
        }

        /// <summary>
        /// Loads every complement link in the table. Unlike the other readers, any error is logged
        /// and swallowed and the method returns null. A null DataTable also ends up here, through
        /// the exception it raises on dt.Rows.
        /// </summary>
        public List<ItemComplementBE> GetAllItemsComplements()
        {
            List<ItemComplementBE> result = new List<ItemComplementBE>();
            try
            {
                string sql = "SELECT * FROM ItemsComplements;";

                DataTable dt = GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                    ItemComplementBE temp = new ItemComplementBE();
                    temp.ItemKeyId = dr["ItemKeyId"].ToString();
                    temp.ComplementKeyId = dr["ComplementKeyId"].ToString();
                    // The type is parsed from its string form before the cast, so any integer
                    // column type is accepted. A value with no matching enum member is still
                    // stored without error.
                    temp.ComplementType = (RalnoRa.Utils.ComplementType)Convert.ToInt32(dr["ComplementType"].ToString());
                    temp.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                    result.Add(temp);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when the table has no rows and null when anything fails, so
        /// callers must tell the two apart. GetString and the other typed getters throw on NULL
        /// columns, so a single NULL in any row makes the whole call return null.
        /// </summary>
        public List<SeriesDiscountBE> GetAllSeriesDiscount()
        {
            List<SeriesDiscountBE> res = new List<SeriesDiscountBE>();

            string sql = @"
                    Select 
                        Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, 
                        Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, 
                        OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose
                    From SeriesDiscount
                    order by Id";

            DbDataReader sqlReader = null;
            SeriesDiscountBE item = null;

            try
            {
                sqlReader = this.GetDataReader(sql);

                while (sqlReader.Read())
                {
                    item = new SeriesDiscountBE();
                    item.Id = sqlReader.GetInt32(sqlReader.GetOrdinal("Id"));
                    item.Name = sqlReader.GetString(sqlReader.GetOrdinal("Name"));
                    item.StartSerie = sqlReader.GetInt32(sqlReader.GetOrdinal("StartSerie"));
                    item.EndSerie = sqlReader.GetInt32(sqlReader.GetOrdinal("EndSerie"));
                    item.MinConsumption = sqlReader.GetDecimal(sqlReader.GetOrdinal("MinConsumption"));
                    item.MaxConsumption = sqlReader.GetDecimal(sqlReader.GetOrdinal("MaxConsumption"));
                    // Price is read as an integer even though the other amounts are decimals.
                    item.Price = sqlReader.GetInt32(sqlReader.GetOrdinal("Price"));
                    item.Observation = sqlReader.GetString(sqlReader.GetOrdinal("Observation"));
                    item.ReservedToTables = sqlReader.GetBoolean(sqlReader.GetOrdinal("ReservedToTables"));
                    item.PrepaidCards = sqlReader.GetBoolean(sqlReader.GetOrdinal("PrepaidCards"));
                    item.InternalConsumption = sqlReader.GetBoolean(sqlReader.GetOrdinal("InternalConsumption"));
                    item.EntryPrice = sqlReader.GetDecimal(sqlReader.GetOrdinal("EntryPrice"));
                    item.EntryPriceAsConsumption = sqlReader.GetBoolean(sqlReader.GetOrdinal("EntryPriceAsConsumption"));
                    item.OpenTablesOnce = sqlReader.GetBoolean(sqlReader.GetOrdinal("OpenTablesOnce"));
                    item.InitializedCardsOnly = sqlReader.GetBoolean(sqlReader.GetOrdinal("InitializedCardsOnly"));
                    item.Active = sqlReader.GetBoolean(sqlReader.GetOrdinal("Active"));
                    item.SerieType = (SeriesDiscountType)sqlReader.GetInt32(sqlReader.GetOrdinal("SerieType"));
                    item.CloseOnDayClose = sqlReader.GetBoolean(sqlReader.GetOrdinal("CloseOnDayClose"));

                    res.Add(item);
                }

                // The reader is closed on both the success and the failure path, because it is not
                // wrapped in a using block.
                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }

                return res;
            }
            catch (Exception exc)
            {
                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }
                Log.Write(exc);
                return null;
            }
        }

		public List<DocumentBodyBE> GetBodiesStockMovements(string itemKeyId)
		{
			
			string sqlString = @"
				select 
					stock.TaxPointDate as CreationDate,
					dh.DocumentKeyId as KeyId,
					dh.SerieId as SerieId,
					dh.Number as Number,
					stock.ItemKeyId as ItemKeyId,
					case when stock.StockFlow = 2 then
						-1 * stock.Quantity
					else
						stock.Quantity
					end as Quantity
				from itemstockorders as stock
				left join documentsheaders dh on
					stock.DocumentGuid = dh.Guid
				where
					itemKeyId = @p_itemKeyId and
					warehouseId = @p_warehouseid
				order by
					stock.TaxPointdate desc;";

			SqliteParameter[] parameters = new SqliteParameter[2]{
				new SqliteParameter("@p_itemKeyId",itemKeyId),
				new SqliteParameter("@p_warehouseid",TerminalConfiguration.DefaultWarehouseId),
				};
			
			List<DocumentBodyBE> newList = null;
			DocumentBodyBE obj = null;
			decimal total = 0;
			DbDataReader dr = null;
			
			try
			{
				
				using(dr = GetDataReader(sqlString,parameters))
				{
					if (dr != null)
					{
						newList = new List<DocumentBodyBE>();
					
						while(dr.Read())
						{
							obj = new DocumentBodyBE();
							obj.CreationDate = dr.GetDateTime(dr.GetOrdinal("CreationDate"));
							obj.DocumentTypeShortDescriptionHolder = dr.IsDBNull(dr.GetOrdinal("KeyId")) ? string.Empty : dr.GetString(dr.GetOrdinal("KeyId"));
							obj.SerieId = dr.IsDBNull(dr.GetOrdinal("SerieId")) ? 0 : dr.GetInt32(dr.GetOrdinal("SerieId"));
							obj.Number = dr.IsDBNull(dr.GetOrdinal("Number")) ? 0 : dr.GetInt32(dr.GetOrdinal("Number"));
							obj.Quantity = dr.GetDecimal(dr.GetOrdinal("Quantity"));
							obj.DocumentTypeShortDescriptionHolder = obj.DocumentTypeShortDescriptionHolder + " " + obj.SerieId + "/" + obj.Number;
							
							newList.Add(obj);
						}
						
						if (!dr.IsClosed)
						{
							dr.Close();
						}
					
						if (newList.Count > 0)
						{
							total = newList[newList.Count-1].Quantity;
							newList[newList.Count-1].Total = total;
						}
						
						for (int i = newList.Count-2; i >= 0 ; i--)
						{
							total += newList[i].Quantity;
							newList[i].Total = total;
						}
					}
				}
				return newList;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				if (dr != null && !dr.IsClosed)
				{
					dr.Close();
				}
				return null;
			}
		}

        /// <summary>
        /// Summing only the lower movement types gives the drawer movements without the other
        /// types, which GetOpening does include.
        /// </summary>
        public double GetCXMovements(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            SqliteParameter[] pars = new SqliteParameter[2];
            // Only movement types below 5 are counted, so types 5 and 6 stay out of this total.
            // With no rows the result is NULL and maps to 0.
            string sql =
            @"select SUM(CXMovValue) + 0.000000 from CXMov where CXMovNDOCCX=@p_ndoc and CXMovTerminal=@p_terminal and CXMovTypeID<5;";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", ndoc);
                pars[1] = new SqliteParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    res = 0;
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

		public decimal GetCurrentStock(string itemKeyId)
		{
			string sqlString = 
				@"
						select 
							ifnull(AvailableQuantity,0) 
							from ItemStock 
							where 
								ItemKeyId = @p_itemKeyId and 
								WarehouseId = @p_warehouseId;";
			
			SqliteParameter[] parameters = new SqliteParameter[2]{
				new SqliteParameter("@p_itemKeyId",itemKeyId),
				new SqliteParameter("@p_warehouseId",TerminalConfiguration.DefaultWarehouseId)
				
			};
			
			try
			{
			DataRow dr = Db.CurrentDatabase.GetDataRow(sqlString,parameters);
			return StringUtils.StringToDecimal(dr[0].ToString());
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return 0;
			}

		}

        /// <summary>
        /// The drawer opening time is resolved per terminal and drawer number and is used when
        /// closing the cashier.
        /// </summary>
        public DateTime GetDateOfOpening(int terminal, int ndoc)
        {
            string dateStr, timeStr;
            DataRow rowTmp;
            SqliteParameter[] pars = new SqliteParameter[2];
            // The aggregate runs over this drawer number's type 1 movements. When there are none,
            // the date and time come from the type 6 movement of the previous drawer number (ndoc
            // - 1) on the same terminal. Otherwise they come from the latest type 1 movement,
            // ordered by date and then time. For example, closing drawer 42 with no type 1 rows
            // falls back to the type 6 row of drawer 41.
            string sql =
            @"select 
                            (case
                                when count(CXMovDate) = 0 then (select CXMovDate from cxmov where CXMovTypeID = 6 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc - 1 limit 1)
                                else (select CXMovDate from cxmov where CXMovTypeID = 1 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc order by cxmovdate desc,cxmovtime desc limit 1)
                            end) as Date,
                            (case
                                when count(CXMovTime) = 0 then (select CXMovTime from cxmov where CXMovTypeID = 6 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc - 1 limit 1)
                                else (select CXMovTime from cxmov where CXMovTypeID = 1 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc order by cxmovdate desc,cxmovtime desc limit 1)
                            end) as Time
                            from
                                cxmov
                            where
                            CXMovTypeID = 1 and CXMovTerminal = @p_terminal
                                and CXMovNDOCCX = @p_ndoc";
            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", ndoc);
                pars[1] = new SqliteParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    dateStr = null;
                    timeStr = null;

                    if (!rowTmp.IsNull(0))

                    {
                        // The date is rewritten as yyyy-MM-dd so that joining it with the time
                        // text below parses the same way whatever text form the column value had.
                        DateTime tmp = Convert.ToDateTime(rowTmp[0].ToString());

                        dateStr = tmp.ToString("yyyy-MM-dd");

                    }

                    if (!rowTmp.IsNull(1))

                    {

                        timeStr = rowTmp[1].ToString();

                    }

                    DateTime openTime;
                    // If only the time is present, DateTime.TryParse fills in today's date. If
                    // only the date is present, the result is midnight of that date.
                    if (DateTime.TryParse(dateStr + " " + timeStr, out openTime))
                    {
                        return openTime;
                    }
                    else
                    {
                        // When neither part parses, the current moment is used instead of
                        // throwing, so callers always get a usable opening time.
                        return DateTime.Now;
                    }
                }
                else
                {
                    // The aggregate query always returns one row, so this branch is only reached
                    // if GetDataRow yields null for its own reasons.
                    return DateTime.Now;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Gives the highest numeric Id plus one, or 1 when Users is empty. For example, ids 1, 2
        /// and 7 give 8, and the gaps 3 to 6 are not reused.
        /// </summary>
        public DataRow GetNextFreeUserId()
        {
            // The cast as signed makes Max compare numerically. The value is only read, not
            // reserved, so the insert that uses it must still expect an existing Id.
            const string commandText = "Select ifnull( Max(cast(Id as signed)) + 1,1) From Users";

            DataRow row = null;

            try
            {
                row = GetDataRow(commandText);

                return row;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public double GetOpening(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            SqliteParameter[] pars = new SqliteParameter[2];
            // Sums every movement of this drawer number and terminal except type 6. Adding
            // 0.000000 keeps the result in decimal form. With no rows the sum is NULL and 0 is
            // returned.
            string sql =
            @"select SUM(CXMovValue) + 0.000000 from CXMov where CXMovNDOCCX=@p_ndoc and CXMovTerminal=@p_terminal and CXMovTypeID!=6;";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", ndoc);
                pars[1] = new SqliteParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    res = 0;
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Result rows can repeat a payment type when it was used with more than one currency,
        /// because grouping is by Id and CurrencyId.
        /// </summary>
        public List<CashierPaymentRow> GetSalesByPaymentType(int terminal, int ndoc)
        {
            CashierPaymentRow res;
            DataRow rowTmp;
            DataTable dt;
            List<CashierPaymentRow> list = new List<CashierPaymentRow>();
            SqliteParameter[] pars = new SqliteParameter[2];
            // The second UNION branch adds a zero-total row for every configured payment type.
            // That way each type appears in the result even when nothing was sold with it. Rows
            // are grouped by payment type and currency. Each amount is rounded to 2 decimals
            // before summing: two lines of 2.005 give 2.01 + 2.01 = 4.02, not round(4.01) = 4.01.
            // Payment types sent to the checking account are left out, except on FCC, FCR and NCC
            // documents. Receipts (InvoiceType 'RE') are never treated as checking-account
            // payments and pass the DocumentType filter whatever its value.
            string sql =
            @"SELECT Id,
                               PaymentGroup,
                               Description,
                               sum(round(Total, 2) ) AS Total,
                               CurrencyId,
                               CurrencyRate
                          FROM (
                                   SELECT Id,
                                          PaymentGroup,
                                          Description,
                                          Total,
                                          CurrencyId,
                                          CurrencyRate
                                     FROM (
                                              SELECT date(tabx.CreationDate) AS CreationDate,
                                                     tabx.NumDocCX,
                                                     tabx.Terminal,
                                                     tabx.DocumentTypeId,
                                                     tabx.PaymentTypeId AS Id,
                                                     XConfigPaymentTypes.PaymentGroup AS PaymentGroup,
                                                     XConfigPaymentTypes.Description AS Description,
                                                     CASE WHEN (XConfigDocumentsTypes.CashierFlow = 1) THEN round(tabx.Total, 2) ELSE CASE WHEN (XConfigDocumentsTypes.CashierFlow = 2) THEN round( ( - 1 * tabx.Total), 2) ELSE 0 END END AS Total,
                                                     XConfigDocumentsTypes.InvoiceType AS InvoiceType,
                                                     CASE WHEN (XConfigDocumentsTypes.InvoiceType = 'RE') THEN 0 ELSE CAST(ifnull(XConfigPaymentTypes.SendToCheckingAccount, 0) AS SIGNED) END AS SendToCheckingAccount,
                                                     XConfigDocumentsTypes.DocumentType AS DocumentType,
                                                     tabx.CurrencyId AS CurrencyId,
                                                     tabx.CurrencyRate AS CurrencyRate,
                                                     XConfigDocumentsTypes.KeyId as DocumentKeyId
                                                FROM (
                                                         SELECT DH.CreationDate,
                                                                DH.NumDocCX,
                                                                DH.Terminal,
                                                                DH.DocumentTypeId,
                                                                IPD.PaymentTypeId,
                                                                round(IPD.Total, 2) AS Total,
                                                                IPD.CurrencyId AS CurrencyId,
                                                                IPD.CurrencyRate AS CurrencyRate
                                                           FROM DocumentsHeaders AS DH,
                                                                InvoicePaymentDetails AS IPD
                                                          WHERE DH.Number = IPD.InvoiceNumber AND 
                                                                DH.SerieId = IPD.SerieId AND 
                                                                DH.DocumentTypeId = IPD.DocumentTypeId
                                                         UNION ALL
                                                         SELECT DM.CreationDate,
                                                                DM.NumDocCX,
                                                                DM.Terminal,
                                                                IPD.DocumentTypeId,
                                                                IPD.PaymentTypeId,
                                                                round(IPD.Total, 2) AS Total,
                                                                IPD.CurrencyId AS CurrencyId,
                                                                IPD.CurrencyRate AS CurrencyRate
                                                           FROM DocHeadersManual AS DM,
                                                                InvoicePaymentDetails AS IPD
                                                          WHERE DM.Number = IPD.InvoiceNumber AND 
                                                                DM.SerieId = IPD.SerieId AND 
                                                                DM.DocumentTypeId = IPD.DocumentTypeId
                                                         UNION ALL
                                                         SELECT ReceiptsHeaders.CreationDate,
                                                                ReceiptsHeaders.NumDocCX,
                                                                ReceiptsHeaders.Terminal,
                                                                ReceiptsHeaders.DocumentTypeId,
                                                                ReceiptsPaymentDetails.PaymentTypeId AS PaymentTypeId,
                                                                round(ReceiptsPaymentDetails.NetAmount, 2) AS Total,
                                                                ReceiptsPaymentDetails.CurrencyId AS CurrencyId,
                                                                ReceiptsPaymentDetails.CurrencyRate AS CurrencyRate
                                                           FROM ReceiptsPaymentDetails
                                                                LEFT JOIN
                                                                ReceiptsHeaders ON ReceiptsHeaders.Guid = ReceiptsPaymentDetails.DocumentGuid
                                                     )
                                                     tabX
                                                     LEFT JOIN
                                                     XConfigDocumentsTypes ON tabx.DocumentTypeId = XConfigDocumentsTypes.Id
                                                     LEFT JOIN
                                                     XConfigPaymentTypes ON tabx.PaymentTypeId = XconfigPaymentTypes.Id
                                          )
                                          tabY
                                    WHERE Terminal = @p_terminal AND 
                                          NumDocCX = @p_ndoc AND 
                                          (SendToCheckingAccount = 0 or DocumentKeyId in ('FCC','FCR','NCC')) AND 
                                          (DocumentType = 0 or InvoiceType = 'RE')
                                   UNION ALL
                                   SELECT XConfigPaymentTypes.Id,
                                          XConfigPaymentTypes.PaymentGroup,
                                          XConfigPaymentTypes.Description,
                                          0 AS Total,
                                          XConfigPaymentTypes.CurrencyId,
                                          xconfigCurrency.EuroConvertionRate AS CurrencyRate
                                     FROM XConfigPaymentTypes
                                          LEFT JOIN
                                          xconfigcurrency ON XConfigPaymentTypes.CurrencyId = XconfigCurrency.id
                               )
                               tabZ
                         GROUP BY Id,
                                  CurrencyId;
                        ";

            // Parameters are built before the try, so only the query and row mapping are covered
            // by the catch.
            pars[0] = new SqliteParameter("@p_ndoc", ndoc);
            pars[1] = new SqliteParameter("@p_terminal", terminal);
            try
            {
                dt = this.GetDataTable(sql, pars);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    rowTmp = dt.Rows[i];

                    res = new CashierPaymentRow();
                    
                    // Columns that are NULL leave the CashierPaymentRow property at its default.
                    // This can happen, for example, for a payment type without a currency row in
                    // the LEFT JOIN.
                    if (!rowTmp.IsNull("Id"))
                    {
                        res.PaymentTypeId = Convert.ToInt32(rowTmp["Id"].ToString());
                    }
                    if (!rowTmp.IsNull("PaymentGroup"))
                    {
                        res.PaymentGroup = Convert.ToInt32(rowTmp["PaymentGroup"].ToString());
                    }
                    if (!rowTmp.IsNull("Description"))
                    {
                        res.PaymentTypeDescription = rowTmp["Description"].ToString();
                    }
                    if (!rowTmp.IsNull("Total"))
                    {
                        res.Sales = StringUtils.StringToDecimal(rowTmp["Total"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyId"))
                    {
                        res.CurrencyId = Convert.ToInt32(rowTmp["CurrencyId"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyRate"))
                    {
                        res.CurrencyRate = StringUtils.StringToDecimal(rowTmp["CurrencyRate"].ToString());
                    }
                    list.Add(res);
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // Unlike the other cashier queries, a failure here is logged and returns null
                // rather than rethrowing. Callers must handle both null and a list.
                return null;
            }
            return list;
        }

        public double GetSalesSum(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            SqliteParameter[] pars = new SqliteParameter[2];
            // Lines whose document type has CashierFlow 1 add to the total, CashierFlow 2
            // subtracts, and any other value counts as zero. For example, an invoice of 10 and a
            // credit note of 3 give 7. Receipts enter with PaymentTypeId 0, so they are kept
            // unless payment type 0 is marked SendToCheckingAccount. The DocType.DocumentType = 0
            // condition discards rows with no matching document type, so the LEFT JOIN behaves
            // like an inner join here.
            string sql =
            @"SELECT sum( CASE

            WHEN Doctype.CashierFlow = 1 THEN( DHM.Total )

             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.Total )  ) 

              ELSE 0.000000

        END )  AS Total 

  FROM (

      SELECT DH.Id,

            Terminal,

            IPD.Total,

            DH.DocumentTypeId,

            NumDocCx,

            IPD.PaymentTypeId

       FROM DocumentsHeaders AS DH,  InvoicePaymentDetails as IPD where DH.Number = IPD.InvoiceNumber  and DH.SerieId = IPD.SerieId  and DH.DocumentTypeId = IPD.DocumentTypeId

     UNION ALL

     SELECT DM.Id,

            Terminal,

            IPD.Total,

            DM.DocumentTypeId,

            NumDocCx,

            IPD.PaymentTypeId

       FROM DocHeadersManual AS DM,   InvoicePaymentDetails as IPD where DM.Number = IPD.InvoiceNumber  and DM.SerieId = IPD.SerieId  and DM.DocumentTypeId = IPD.DocumentTypeId

     UNION ALL

     SELECT RH.Id,

            Terminal,

            Total,

            RH.DocumentTypeId,

            NumDocCx,

            0 AS PaymentTypeId

       FROM ReceiptsHeaders AS RH

  )

  AS DHM

       LEFT JOIN XConfigDocumentsTypes AS DocType

              ON DocType.Id = DHM.DocumentTypeId

        WHERE dhm.numdoccx = @p_ndoc 

        AND

        dhm.Terminal = @p_terminal

        and DocType.DocumentType = 0

        AND

        dhm.PaymentTypeId NOT IN (select Id from XConfigPaymentTypes where SendToCheckingAccount = 1);";

            try
            {
                pars[0] = new SqliteParameter("@p_ndoc", ndoc);
                pars[1] = new SqliteParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                // SUM over no matching rows still returns one row holding NULL, which ends up as 0
                // below.
                if (rowTmp != null)
                {
                    res = 0;
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        ///   Delete a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourDelete(HappyHourBE item) {
            SqliteParameter[] pars = new SqliteParameter[1];

            string cmd =
            " Delete from HappyHour " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        ///   Insert a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourInsert(HappyHourBE item) {
            // The placeholders are bound by name, so the order of the array does not need to match
            // the column list. WeekDays and Inactive come in the opposite order here, and binding
            // still works.
            SqliteParameter[] pars = new SqliteParameter[13];

            string cmd =
            " Insert into HappyHour( " +
            "   Id, " +
            "   StartDate, " +
            "   EndDate, " +
            "   StartHour, " +
            "   EndHour, " +
            "   StartTerminal, " +
            "   EndTerminal, " +
            "   Price, " +
            "   Name, " +
            "   UseOSDate, " +
            "   SyncStamp, " +
            "   Inactive, " +
            "   WeekDays " +
            ")" +
            "values( " +
            "   @p_id, " +
            "   @p_startDate, " +
            "   @p_endDate, " +
            "   @p_startHour, " +
            "   @p_endHour, " +
            "   @p_startTerminal, " +
            "   @p_endTerminal, " +
            "   @p_price, " +
            "   @p_name, " +
            "   @p_useOSDate, " +
            "   @p_syncStamp, " +
            "   @p_inactive, " +
            "   @p_weekDays " +
            ");";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);
                pars[1] = new SqliteParameter("@p_startDate", item.StartDate);
                pars[2] = new SqliteParameter("@p_endDate", item.EndDate);
                pars[3] = new SqliteParameter("@p_startHour", item.StartHour);
                pars[4] = new SqliteParameter("@p_endHour", item.EndHour);
                pars[5] = new SqliteParameter("@p_startTerminal", item.StartTerminal);
                pars[6] = new SqliteParameter("@p_endTerminal", item.EndTerminal);
                pars[7] = new SqliteParameter("@p_price", item.Price);
                pars[8] = new SqliteParameter("@p_name", item.Name);
                // UseOSDate is stored as 1 or 0 rather than as a .NET bool.
                pars[9] = new SqliteParameter("@p_useOSDate", item.UseOSDate ? 1 : 0);
                // SyncStamp always takes the local machine time at the moment of the write. Any
                // value already on the entity is ignored.
                pars[10] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                pars[11] = new SqliteParameter("@p_weekDays", item.WeekDays);
                pars[12] = new SqliteParameter("@p_inactive", item.Inactive);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        ///   Select a row from the HappyHour table.
        /// </summary>
        /// <returns>HappyHour data entity</returns>
        public HappyHourBE HappyHourSelect(int Id) {
            HappyHourBE ret;
            DataRow dr;
            SqliteParameter[] pars = new SqliteParameter[1];

            string cmd =
            " Select " +
            "     Id, StartDate, EndDate, StartHour, EndHour, StartTerminal, EndTerminal, Price, Name, UseOSDate, WeekDays, Inactive " +
            " From HappyHour " +
            " Where " +
            "    Id = @p_id;";

            try {
                pars[0] = new SqliteParameter("@p_id", Id);

                dr = GetDataRow(cmd, pars);
                if (dr != null) {
                    ret = new HappyHourBE();
                    ret.Id = Id;
                    if (!dr.IsNull("StartDate")) {
                        ret.StartDate = Convert.ToDateTime(dr["StartDate"].ToString());
                    }
                    if (!dr.IsNull("EndDate")) {
                        ret.EndDate = Convert.ToDateTime(dr["EndDate"].ToString());
                    }
                    if (!dr.IsNull("StartHour")) {
                        ret.StartHour = Convert.ToDateTime(dr["StartHour"].ToString());
                    }
                    if (!dr.IsNull("EndHour")) {
                        ret.EndHour = Convert.ToDateTime(dr["EndHour"].ToString());
                    }
                    if (!dr.IsNull("StartTerminal")) {
                        ret.StartTerminal = Convert.ToInt32(dr["StartTerminal"].ToString());
                    }
                    if (!dr.IsNull("EndTerminal")) {
                        ret.EndTerminal = Convert.ToInt32(dr["EndTerminal"].ToString());
                    }
                    if (!dr.IsNull("Price")) {
                        // Price is parsed as a whole number. Text with a decimal part would make
                        // Convert.ToInt32 throw, and the exception is logged and rethrown below.
                        ret.Price = Convert.ToInt32(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Name")) {
                        ret.Name = dr["Name"].ToString();
                    }
                    if (!dr.IsNull("UseOSDate")) {
                        ret.UseOSDate = DbUtil.GetBoolean(dr["UseOSDate"]);
                    }
                    // WeekDays is a bit set of the seven days, so 127 means every day. A value
                    // that cannot be parsed becomes 0, and 0, a negative number or anything above
                    // 127, such as 200, falls back to 127. A period with a bad mask therefore
                    // applies every day instead of none.
                    if (!dr.IsNull("WeekDays")) {
                        int weekDays = StringUtils.StringToIntIgnoreErrors(dr["WeekDays"].ToString(), 0);
                        if (weekDays <= 0 || weekDays > 127) {
                            weekDays = 127;
                        }
                        ret.WeekDays = (WeekDay)weekDays;
                    }
                    else {
                        // A NULL mask gives the same every-day set as the fallback above.
                        ret.WeekDays = WeekDay.Monday | WeekDay.Tuesday | WeekDay.Wednesday | WeekDay.Thursday | WeekDay.Friday | WeekDay.Saturday | WeekDay.Sunday;
                    }
                    if (!dr.IsNull("Inactive")) {
                        ret.Inactive = DbUtil.GetBoolean(dr["Inactive"]);
                    }

                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        ///   Update a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourUpdate(HappyHourBE item) {
            SqliteParameter[] pars = new SqliteParameter[13];

            // Id is set to the value it is matched on, so the key stays the same. SyncStamp is
            // refreshed on every update in the same way as on insert.
            string cmd =
            " Update HappyHour " +
            " Set  " +
            "     Id = @p_id,  " +
            "     StartDate = @p_startDate,  " +
            "     EndDate = @p_endDate,  " +
            "     StartHour = @p_startHour,  " +
            "     EndHour = @p_endHour,  " +
            "     StartTerminal = @p_startTerminal,  " +
            "     EndTerminal = @p_endTerminal,  " +
            "     Price = @p_price,  " +
            "     Name = @p_name,  " +
            "     UseOSDate = @p_useOSDate,  " +
            "     SyncStamp = @p_syncStamp,  " +
            "     WeekDays = @p_weekDays,  " +
            "     Inactive = @p_inactive" +
            " Where  " +
            "     Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);
                pars[1] = new SqliteParameter("@p_startDate", item.StartDate);
                pars[2] = new SqliteParameter("@p_endDate", item.EndDate);
                pars[3] = new SqliteParameter("@p_startHour", item.StartHour);
                pars[4] = new SqliteParameter("@p_endHour", item.EndHour);
                pars[5] = new SqliteParameter("@p_startTerminal", item.StartTerminal);
                pars[6] = new SqliteParameter("@p_endTerminal", item.EndTerminal);
                pars[7] = new SqliteParameter("@p_price", item.Price);
                pars[8] = new SqliteParameter("@p_name", item.Name);
                pars[9] = new SqliteParameter("@p_useOSDate", item.UseOSDate ? 1 : 0);
                pars[10] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                pars[11] = new SqliteParameter("@p_weekDays", item.WeekDays);
                pars[12] = new SqliteParameter("@p_inactive", item.Inactive);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Only inbox.Id is used. The other fields of the argument are ignored.
        /// </summary>
        public int InboxDelete(InboxBE inbox)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            String sqlString = "delete from Inbox\r\n" +
                  "                  Where Id = @p_Id;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_Id", inbox.Id);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Inserts one inbox row from every field of the message except Id. Returns whatever
        /// ExecuteCommand returns.
        /// </summary>
        public int InboxInsert(InboxBE inbox)
        {
            // The array length must equal the number of placeholders filled below. Adding a column
            // means growing the array and adding one assignment. Otherwise a slot stays null or
            // the index runs past the end.
            SqliteParameter[] parameters = new SqliteParameter[8];
            String sqlString = "insert into Inbox\r\n" +
                  "                  (\r\n" +
                  "                     Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message\r\n" +
                  "                  )\r\n" +
                  "                  values\r\n" +
                  "                  (\r\n" +
                  "                    @p_sender, @p_userId, @p_receiver, @p_creationDate, @p_priority, @p_messageSatus, @p_messageType, @p_message\r\n" +
                  "                  )";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_sender", inbox.Sender);
                parameters[1] = new SqliteParameter("@p_userId", inbox.UserId);
                parameters[2] = new SqliteParameter("@p_receiver", inbox.Receiver);
                parameters[3] = new SqliteParameter("@p_creationDate", inbox.CreationDate);
                parameters[4] = new SqliteParameter("@p_priority", inbox.Priority);
                // The parameter name must match the SQL placeholder @p_messageSatus character for
                // character, spelling included. Renaming one without the other leaves the
                // placeholder unbound.
                parameters[5] = new SqliteParameter("@p_messageSatus", inbox.MessageStatus);
                parameters[6] = new SqliteParameter("@p_messageType", inbox.MessageType);
                parameters[7] = new SqliteParameter("@p_message", inbox.Message);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                // The exception is logged here and then passed on. Callers should not log it again
                // if they want one entry per failure.
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Returns null when GetDataRow finds no row. Conversion errors are logged and rethrown.
        /// </summary>
        public InboxBE InboxSelect(int inboxId)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            String sqlString = "select\r\n" +
                    "                    Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message\r\n" +
                  "                  from Inbox\r\n" +
                  "                  Where Id = @p_Id";

            try
            {
                parameters[0] = new SqliteParameter("@p_Id", inboxId);

                DataRow dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    InboxBE inbox = new InboxBE();

                    // Id is taken from the argument, not the row, because the row is looked up by
                    // that same Id.
                    inbox.Id = inboxId;
                    if (!dr.IsNull("Sender"))
                    {
                        inbox.Sender = Convert.ToInt32(dr["Sender"].ToString());
                    }
                    if (!dr.IsNull("UserId"))
                    {
                        inbox.UserId = Convert.ToInt32(dr["UserId"].ToString());
                    }
                    if (!dr.IsNull("Receiver"))
                    {
                        inbox.Receiver = dr["Receiver"].ToString();
                    }
                    if (!dr.IsNull("CreationDate"))
                    {
                        inbox.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                    }
                    if (!dr.IsNull("Priority"))
                    {
                        // This is a direct unboxing cast to the enum. It works only if the boxed
                        // column value has exactly the enum's underlying type, otherwise it throws
                        // InvalidCastException. Changing the column's SQL type can break it even
                        // when the numbers still fit.
                        inbox.Priority = (InboxBE.InboxMessagePriority)dr["Priority"];
                    }
                    if (!dr.IsNull("MessageStatus"))
                    {
                        inbox.MessageStatus = (InboxBE.InboxMessageStatus)dr["MessageStatus"];
                    }
                    if (!dr.IsNull("MessageType"))
                    {
                        inbox.MessageType = (InboxBE.InboxMessageType)dr["MessageType"];
                    }
                    if (!dr.IsNull("Message"))
                    {
                        inbox.Message = dr["Message"].ToString();
                    }

                    return inbox;
                }
                return null;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }

        /// <summary>
        /// Returns every message for one receiver and one message type, in priority order. Errors
        /// are logged and rethrown.
        /// </summary>
        public List<InboxBE> InboxSelectMessages(String receiver, InboxBE.InboxMessageType messageType)
        {
            List<InboxBE> inbox = new List<InboxBE>();
            SqliteParameter[] parameters = new SqliteParameter[2];
            // Messages come lowest Priority value first, and within equal priority the oldest
            // CreationDate first.
            String sqlString = "select Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message from Inbox where Receiver = @p_receiver and MessageType = @p_messageType " +
                                " order by Priority, CreationDate";

            // The parameters are built before the try block, so anything thrown here is not logged
            // by this method.
            parameters[0] = new SqliteParameter("@p_receiver", receiver);
            parameters[1] = new SqliteParameter("@p_messageType", messageType);

            try
            {
                DataTable dt = this.GetDataTable(sqlString, parameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];

                        InboxBE item = new InboxBE();

                        item.Id = Convert.ToInt32(dr["Id"].ToString());
                        if (!dr.IsNull("Sender"))
                        {
                            item.Sender = Convert.ToInt32(dr["Sender"].ToString());
                        }
                        if (!dr.IsNull("UserId"))
                        {
                            item.UserId = Convert.ToInt32(dr["UserId"].ToString());
                        }
                        if (!dr.IsNull("Receiver"))
                        {
                            item.Receiver = dr["Receiver"].ToString();
                        }
                        if (!dr.IsNull("CreationDate"))
                        {
                            item.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                        }
                        if (!dr.IsNull("Priority"))
                        {
                            // Same unboxing rule as in InboxSelect: the column's boxed type must
                            // match the enum's underlying type.
                            item.Priority = (InboxBE.InboxMessagePriority)dr["Priority"];
                        }
                        if (!dr.IsNull("MessageStatus"))
                        {
                            item.MessageStatus = (InboxBE.InboxMessageStatus)dr["MessageStatus"];
                        }
                        if (!dr.IsNull("MessageType"))
                        {
                            item.MessageType = (InboxBE.InboxMessageType)dr["MessageType"];
                        }
                        if (!dr.IsNull("Message"))
                        {
                            item.Message = dr["Message"].ToString();
                        }

                        inbox.Add(item);
                    }
                }

                // Always returns a list, possibly empty, never null. This differs from
                // GetAllCustomerWithCA, which returns null when nothing matches.
                return inbox;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }

        /// <summary>
        /// Overwrites every column of the row matching inbox.Id. If no row has that Id, nothing is
        /// changed and no error is raised by this code.
        /// </summary>
        public int InboxUpdate(InboxBE inbox)
        {
            SqliteParameter[] parameters = new SqliteParameter[9];
            String sqlString = "update Inbox\r\n" +
                  "                  set\r\n" +
                  "                    Sender = @p_sender, UserId = @p_userId, Receiver = @p_receiver, CreationDate = @p_creationDate, Priority = @p_priority, MessageStatus = @p_messageSatus, MessageType = @p_messageType, Message = @p_message\r\n" +
                  "                  Where Id = @p_Id;";

            int result;

            try
            {
                // The Id comes first in the array but appears last in the SQL. Binding is by name,
                // so array order does not matter.
                parameters[0] = new SqliteParameter("@p_Id", inbox.Id);
                parameters[1] = new SqliteParameter("@p_sender", inbox.Sender);
                parameters[2] = new SqliteParameter("@p_userId", inbox.UserId);
                parameters[3] = new SqliteParameter("@p_receiver", inbox.Receiver);
                parameters[4] = new SqliteParameter("@p_creationDate", inbox.CreationDate);
                parameters[5] = new SqliteParameter("@p_priority", inbox.Priority);
                parameters[6] = new SqliteParameter("@p_messageSatus", inbox.MessageStatus);
                parameters[7] = new SqliteParameter("@p_messageType", inbox.MessageType);
                parameters[8] = new SqliteParameter("@p_message", inbox.Message);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

	  /// <summary>
	  /// Elimina código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a eliminar</param>
	  public int ItemBarcodeDelete(ItemBarcodeBE itemBarcode)
	  {
		  SqliteParameter[] pars = new SqliteParameter[1];
		  string SQL = "Delete from ItemsBarcodes" +
						  "  Where" +
						  "     id = @p_id;";
		  int retVal;
		  try
		  {
			  pars[0] = new SqliteParameter("@p_id", itemBarcode.id);
			  retVal = ExecuteCommand(SQL, pars);
		  }
		  catch (Exception ex)
		  {
			  Log.Write(ex);
			  throw ex;
		  }
		  return retVal;
	  }

	  /// <summary>
	  /// Inserta código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a insertar</param>
	  public int ItemBarcodeInsert(ItemBarcodeBE itemBarcode)
	  {
		  SqliteParameter[] pars = new SqliteParameter[8];
		  string SQL = "Insert into ItemsBarcodes(" +
				  "ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp" +
				  ")values(" +
				  "@p_itemKeyId, @p_barcode, @p_barcodeType, @p_description, @p_quantity, @p_retailPrice, @p_syncStamp" +
				  " );";
		  int retVal;
		  try
		  {
			  pars[0] = new SqliteParameter("@p_id", itemBarcode.id);
			  pars[1] = new SqliteParameter("@p_barcode", itemBarcode.Barcode);
			  pars[2] = new SqliteParameter("@p_barcodeType", itemBarcode.BarcodeType);
			  pars[3] = new SqliteParameter("@p_description", itemBarcode.Description);
			  pars[4] = new SqliteParameter("@p_quantity", itemBarcode.Quantity);
			  pars[5] = new SqliteParameter("@p_retailPrice", itemBarcode.RetailPrice);
			  pars[6] = new SqliteParameter("@p_itemKeyId", itemBarcode.ItemKeyId);
			  pars[7] = new SqliteParameter("@p_syncStamp", System.DateTime.Now);

			  retVal = ExecuteCommand(SQL, pars);
		  }
		  catch (Exception ex)
		  {
			  Log.Write(ex);
			  throw ex;
		  }
		  return retVal;
	  }

	  /// <summary>
	  /// Busca código de barras de producto
	  /// </summary>
	  /// <param name="itemBarcodeId">id del código de barras a buscar</param>
	  public ItemBarcodeBE ItemBarcodeSelect(int itemBarcodeId)
	  {
		  DataRow dr;
		  SqliteParameter[] pars = new SqliteParameter[1];
		  ItemBarcodeBE itemBarcode;
		  string SQL = "Select " +
						  "     id, ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp " +
						  "From ItemsBarcodes" +
						  "  Where" +
						  "     id = @p_id;";

		  try
		  {
			  pars[0] = new SqliteParameter("@p_id", itemBarcodeId);
			  dr = GetDataRow(SQL, pars);

			  if (dr != null)
			  {
				  itemBarcode = new ItemBarcodeBE();
				  if (!dr.IsNull("id")) itemBarcode.id = Convert.ToInt32(dr["id"].ToString());
				  if (!dr.IsNull("ItemKeyId")) itemBarcode.ItemKeyId = dr["ItemKeyId"].ToString().ToUpper();
				  if (!dr.IsNull("Barcode")) itemBarcode.Barcode = dr["Barcode"].ToString();
				  if (!dr.IsNull("BarcodeType")) itemBarcode.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				  if (!dr.IsNull("Description")) itemBarcode.Description = dr["Description"].ToString();
				  if (!dr.IsNull("Quantity")) itemBarcode.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				  if (!dr.IsNull("RetailPrice")) itemBarcode.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());
				  if (!dr.IsNull("SyncStamp")) itemBarcode.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString()); else itemBarcode.SyncStamp = DateTime.Now;

				  return itemBarcode;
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
	  /// Busca código de barras de producto por código de barras y por id de producto
	  /// </summary>
	  /// <param name="itemKeyId">id del producto</param>
	  /// <param name="barcode">código de barras a buscar</param>
	  public ItemBarcodeBE ItemBarcodeSelect(string itemKeyId, string barcode)
	  {
		  DataRow dr;
		  SqliteParameter[] pars = new SqliteParameter[2];
		  ItemBarcodeBE itemBarcode;
		  string SQL = "Select " +
						  "     Id,ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp " +
						  " From ItemsBarcodes" +
						  "  Where" +
						  "     Barcode = @p_barcode and ItemKeyId = @p_itemKeyId ;";

		  try
		  {
			  pars[0] = new SqliteParameter("@p_barcode", barcode);
			  pars[1] = new SqliteParameter("@p_itemKeyId", itemKeyId);

			  dr = GetDataRow(SQL, pars);

			  if (dr != null)
			  {
				  itemBarcode = new ItemBarcodeBE();
				  if (!dr.IsNull("id")) itemBarcode.id = Convert.ToInt32(dr["id"].ToString());
				  if (!dr.IsNull("ItemKeyId")) itemBarcode.ItemKeyId = dr["ItemKeyId"].ToString().ToUpper();
				  if (!dr.IsNull("Barcode")) itemBarcode.Barcode = dr["Barcode"].ToString();
				  if (!dr.IsNull("BarcodeType")) itemBarcode.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				  if (!dr.IsNull("Description")) itemBarcode.Description = dr["Description"].ToString();
				  if (!dr.IsNull("Quantity")) itemBarcode.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				  if (!dr.IsNull("RetailPrice")) itemBarcode.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());
				  if (!dr.IsNull("SyncStamp")) itemBarcode.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

				  return itemBarcode;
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
	  /// Recupera todos los códigos de barras de un producto
	  /// </summary>
	  public List<ItemBarcodeBE> ItemBarcodeSelectAll(string itemKeyId)
	  {
		  DataTable dt;
		  ItemBarcodeBE itemBarcode;
		  SqliteParameter[] pars = new SqliteParameter[1];
		  List<ItemBarcodeBE> itemsBarcodesList = new List<ItemBarcodeBE>();
		  string SQL = "Select " +
						  "     Id, ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice" +
						  " From ItemsBarcodes" +
						  "  Where" +
						  "     itemKeyId = @p_itemKeyId;";

		  try
		  {
			  pars[0] = new SqliteParameter("@p_itemKeyId", itemKeyId);
			  dt = GetDataTable(SQL, pars);

			  if (dt != null)
			  {
				  for (int i = 0; i < dt.Rows.Count; i++)
				  {
					  itemBarcode = new ItemBarcodeBE();
					  itemBarcode.id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					  itemBarcode.ItemKeyId = dt.Rows[i]["ItemKeyId"].ToString();
					  itemBarcode.Barcode = dt.Rows[i]["Barcode"].ToString();
					  itemBarcode.BarcodeType = Convert.ToInt32(dt.Rows[i]["BarcodeType"].ToString());
					  itemBarcode.Description = dt.Rows[i]["Description"].ToString();
					  itemBarcode.Quantity = StringUtils.StringToDecimal(dt.Rows[i]["Quantity"].ToString());
					  itemBarcode.RetailPrice = StringUtils.StringToDecimal(dt.Rows[i]["RetailPrice"].ToString());

					  itemsBarcodesList.Add(itemBarcode);
				  }
				  return itemsBarcodesList;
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
	  /// Actualiza código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a actualizar</param>
	  public int ItemBarcodeUpdate(ItemBarcodeBE itemBarcode)
	  {
		  SqliteParameter[] pars = new SqliteParameter[8];
		  string SQL = "Update ItemsBarcodes " +
						  " Set " +
						  "     ItemKeyId = @p_itemKeyId, Barcode = @p_barcode, BarcodeType = @p_barcodeType, Description = @p_description, Quantity = @p_quantity" +
						  "     , RetailPrice = @p_retailPrice, SyncStamp = @p_syncStamp" +
						  "  Where " +
						  "     id = @p_id;";
		  int retVal;
		  try
		  {
			  pars[0] = new SqliteParameter("@p_id", itemBarcode.id);
			  pars[1] = new SqliteParameter("@p_barcode", itemBarcode.Barcode);
			  pars[2] = new SqliteParameter("@p_barcodeType", itemBarcode.BarcodeType);
			  pars[3] = new SqliteParameter("@p_description", itemBarcode.Description);
			  pars[4] = new SqliteParameter("@p_quantity", itemBarcode.Quantity);
			  pars[5] = new SqliteParameter("@p_retailPrice", itemBarcode.RetailPrice);
			  pars[6] = new SqliteParameter("@p_itemKeyId", itemBarcode.ItemKeyId.Trim().ToUpper());
			  pars[7] = new SqliteParameter("@p_syncStamp", System.DateTime.Now);

			  retVal = ExecuteCommand(SQL, pars);
		  }
		  catch (Exception ex)
		  {
			  Log.Write(ex);
			  throw ex;
		  }
		  return retVal;
	  }

		/// <summary>
		/// Removes one complement link. The type to match comes from the complementType argument,
		/// not from itemComplement.ComplementType. A caller can pass a link object whose own type
		/// differs, and the argument decides which row goes.
		/// </summary>
		public int ItemComplementDelete(ItemComplementBE itemComplement, RalnoRa.Utils.ComplementType complementType)
		{
			SqliteParameter[] parms = new SqliteParameter[3];

			string sqlCmd = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementKeyId = @p_complementKeyId and ComplementType = @p_complementType;";

			int result;
			try
			{
				parms[0] = new SqliteParameter("@p_keyId", itemComplement.ItemKeyId);
				parms[1] = new SqliteParameter("@p_complementKeyId", itemComplement.ComplementKeyId);
				parms[2] = new SqliteParameter("@p_complementType", (int)complementType);

				result = this.ExecuteCommand(sqlCmd, parms);
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}

			return result;
		}

		/// <summary>
		/// Removes every complement of the given type for one item. Links of other types on the
		/// same item stay.
		/// </summary>
		public int ItemComplementDeleteAllItemKeyId(string itemKeyId, RalnoRa.Utils.ComplementType complementType)
		{
			SqliteParameter[] parms = new SqliteParameter[2];

			string sqlCmd = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementType = @p_complementType;";

			int result;
			try
			{
				parms[0] = new SqliteParameter("@p_keyId", itemKeyId);
				parms[1] = new SqliteParameter("@p_complementType", (int)complementType);

				result = this.ExecuteCommand(sqlCmd, parms);
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}

			return result;
		}

        /// <summary>
        /// Inserts one complement link. ComplementType is stored as its integer value, so the
        /// enum's numbering must stay stable for rows already in the table. Returns the
        /// affected-row count from ExecuteCommand.
        /// </summary>
        public int ItemComplementInsert(ItemComplementBE itemComplement)
        {
            SqliteParameter[] parms = new SqliteParameter[4];
            string sqlCmd = @"insert into itemscomplements
					          (
					ItemKeyId, ComplementKeyId, ComplementType, Quantity
					          )
					          values
					          (
					@p_ItemKeyId, @p_ComplementKeyId, @p_complementType, @p_quantity
					          )";

            int result;
            try
            {
                parms[0] = new SqliteParameter("@p_ItemKeyId", itemComplement.ItemKeyId);
                parms[1] = new SqliteParameter("@p_ComplementKeyId", itemComplement.ComplementKeyId);
                parms[2] = new SqliteParameter("@p_complementType", (int)itemComplement.ComplementType);
                parms[3] = new SqliteParameter("@p_quantity", itemComplement.Quantity);

                result = this.ExecuteCommand(sqlCmd, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

		/// <summary>
		/// Returns every complement link of an item, of all types. The result is an empty list when
		/// nothing matches or the table is null, never null.
		/// </summary>
		public List<ItemComplementBE> ItemComplementSelect(string keyId)
		{
            SqliteParameter[] parms = new SqliteParameter[1];
			DataTable result;
			List<ItemComplementBE> itemComplList = new List<ItemComplementBE>();
 
			// ifnull turns a NULL ComplementKeyId into an empty string, so the IsNull check below
			// never fires for that column. Callers see "" rather than null for a missing key.
			string sqlCmd = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, ComplementType, Quantity
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId          ";

			try
			{
                parms[0] = new SqliteParameter("@p_itemKeyId", keyId);
				result = this.GetDataTable(sqlCmd, parms);
                
				if(result != null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
					    ItemComplementBE itemComplement = new ItemComplementBE();
						
						DataRow dr = result.Rows[i];
						
                        // ItemKeyId is copied from the argument, not read from the row, because
                        // the query does not select it.
                        itemComplement.ItemKeyId = keyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							itemComplement.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
						if (!dr.IsNull("ComplementType"))
						{
							// This is a direct unboxing cast, so it only succeeds when the
							// provider boxes ComplementType as an int. A column of another integer
							// type, such as tinyint or bigint, raises InvalidCastException here.
							// The other readers convert through Convert.ToInt32 instead.
							itemComplement.ComplementType = (RalnoRa.Utils.ComplementType)dr["ComplementType"];
						}
                        if (!dr.IsNull("Quantity"))
						{
                            itemComplement.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
						}
						
						itemComplList.Add(itemComplement);
						
					}//for
				}
 
				return itemComplList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

		/// <summary>
		/// Returns the complement links of one item restricted to one type. The type is set from
		/// the argument because the query does not select it. The result is an empty list, not
		/// null, when nothing matches.
		/// </summary>
		public List<ItemComplementBE> ItemComplementSelectAll(string keyId, RalnoRa.Utils.ComplementType complementType)
		{
			SqliteParameter[] parms = new SqliteParameter[2];
			DataTable result;
			List<ItemComplementBE> itemComplList = new List<ItemComplementBE>();
 
			string sqlCmd = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, Quantity
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId and ComplementType = @p_complementType ";

			try
			{
				parms[0] = new SqliteParameter("@p_itemKeyId", keyId);
				// The enum is passed as the parameter value as is. Elsewhere in this file it is
				// cast to int first.
				parms[1] = new SqliteParameter("@p_complementType", complementType);

				result = this.GetDataTable(sqlCmd, parms);
				
				if(result != null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
						ItemComplementBE itemComplement = new ItemComplementBE();
						DataRow dr = result.Rows[i];
						
                        itemComplement.ItemKeyId = keyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							itemComplement.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
	                    itemComplement.ComplementType = complementType;
                        if (!dr.IsNull("Quantity")) {
                            itemComplement.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                        }
						
						itemComplList.Add(itemComplement);
						
					}//for
				}
 
				return itemComplList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

		/// <summary>
		/// Copia la composición de un menú a otro.
		/// </summary>
		/// <param name="fromKeyId">menu a copiar</param>
		/// <param name="toKeyId">menú donde se copia</param>
		/// <returns>si la copia se realiza o no</returns>
		public bool MenuCompositionCopy(string fromKeyId, string toKeyId)
		{
			SqliteParameter[] pars = new SqliteParameter[2];
			string SQL = @"
					insert into MenuComposition(
						MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice)
					select 
						@p_toKeyId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice
						from MenuComposition 
					where MenuId = @p_fromKeyId;";

			pars[0] = new SqliteParameter("@p_fromKeyid", fromKeyId);
			pars[1] = new SqliteParameter("@p_toKeyId", toKeyId);

			try
			{
				ExecuteCommand(SQL, pars);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
		}

		/// <summary>
		/// elimina una composición de un menú en la base de datos
		/// </summary>
		/// <param name="menuComposition">composición a eliminar</param>
		public int MenuCompositionDelete(MenuCompositionBE menuComposition)
		{
			SqliteParameter[] pars = new SqliteParameter[2];
			string SQL = "Delete from MenuComposition" +
						"  Where" +
						"     MenuId = @p_menuId AND" +
						"     ItemId = @p_itemId;";
			int retVal;
			try
			{
				pars[0] = new SqliteParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new SqliteParameter("@p_itemId", menuComposition.ItemId);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}

		/// <summary>
		/// inserta una composición a la base de datos
		/// </summary>
		/// <param name="menuComposition">composicion a insertar</param>
		public int MenuCompositionInsert(MenuCompositionBE menuComposition)
		{
			SqliteParameter[] pars = new SqliteParameter[13];
			string SQL = "Insert into MenuComposition(" +
					" MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription, ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice " +
					")values(" +
					" @p_menuId, @p_itemId, @p_lineHeader, @p_lineLevel, @p_linePosition, @p_itemPrice, @p_itemDescription, @p_itemRequired, @p_itemImage, @p_menuImage, @p_itemOrder, @p_lineItems, @p_famiNZeroPrice" +
					" );";
			int retVal;
			try
			{
				pars[0] = new SqliteParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new SqliteParameter("@p_itemId", menuComposition.ItemId);
				pars[2] = new SqliteParameter("@p_lineHeader", menuComposition.LineHeader);
				pars[3] = new SqliteParameter("@p_lineLevel", menuComposition.LineLevel);
				pars[4] = new SqliteParameter("@p_linePosition", menuComposition.LinePosition);
				pars[5] = new SqliteParameter("@p_itemPrice", menuComposition.ItemPrice);
				pars[6] = new SqliteParameter("@p_itemDescription", menuComposition.ItemDescription);
				pars[7] = new SqliteParameter("@p_itemRequired", (menuComposition.ItemRequired ? 1 : 0));
				pars[8] = new SqliteParameter("@p_itemImage", menuComposition.ItemImage);
				pars[9] = new SqliteParameter("@p_menuImage", menuComposition.MenuImage);
				pars[10] = new SqliteParameter("@p_itemOrder", menuComposition.ItemOrder);
				pars[11] = new SqliteParameter("@p_lineItems", menuComposition.LineItems);
				pars[12] = new SqliteParameter("@p_famiNZeroPrice", menuComposition.IsFamiNZeroPrice);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}

		/// <summary>
		/// busca una composición de menú
		/// </summary>
		/// <param name="menuComposition">composición a buscar</param>
		public MenuCompositionBE MenuCompositionSelect(MenuCompositionBE menuComposition)
		{
			DataRow dr;
			SqliteParameter[] pars = new SqliteParameter[2];

			string SQL = "Select " +
						"     MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription, " +
						"     ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, cast(ifnull(FamiNZeroPrice,0) as signed) as FamiNZeroPrice " + 
						" From MenuComposition" +
						"  Where" +
						"     MenuId = @p_menuId AND" +
						"     ItemId = @p_itemId;";

			try
			{
				pars[0] = new SqliteParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new SqliteParameter("@p_itemId", menuComposition.ItemId);
				dr = GetDataRow(SQL, pars);

				if (dr != null)
				{
					menuComposition = new MenuCompositionBE();
					if (!dr.IsNull("MenuId")) menuComposition.MenuId = dr["MenuId"].ToString();
					if (!dr.IsNull("ItemId")) menuComposition.ItemId = dr["ItemId"].ToString();
					if (!dr.IsNull("LineHeader")) menuComposition.LineHeader = dr["LineHeader"].ToString();
					if (!dr.IsNull("LineLevel")) menuComposition.LineLevel = Convert.ToInt32(dr["LineLevel"].ToString());
					if (!dr.IsNull("LinePosition")) menuComposition.LinePosition = Convert.ToInt32(dr["LinePosition"].ToString());
					if (!dr.IsNull("ItemPrice")) menuComposition.ItemPrice = StringUtils.StringToDecimal(dr["ItemPrice"].ToString());
					if (!dr.IsNull("ItemDescription")) menuComposition.ItemDescription = dr["ItemDescription"].ToString();
					if (!dr.IsNull("ItemRequired"))
					{
						int iReq = Convert.ToInt32(dr["ItemRequired"].ToString());
						if (iReq != 0) menuComposition.ItemRequired = true;
					}
					if (!dr.IsNull("ItemImage")) menuComposition.ItemImage = dr["ItemImage"].ToString();
					if (!dr.IsNull("MenuImage")) menuComposition.MenuImage = dr["MenuImage"].ToString();
					if (!dr.IsNull("ItemOrder")) menuComposition.ItemOrder = Convert.ToInt32(dr["ItemOrder"].ToString());
					if (!dr.IsNull("LineItems")) menuComposition.LineItems = Convert.ToInt32(dr["LineItems"].ToString());
					menuComposition.IsFamiNZeroPrice = DbUtil.GetBoolean(dr["FamiNZeroPrice"]);
					return menuComposition;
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
		/// actualiza una composición en la base de datos
		/// </summary>
		/// <param name="menuComposition">menú a actualizar</param>
		public int MenuCompositionUpdate(MenuCompositionBE menuComposition)
		{
			SqliteParameter[] pars = new SqliteParameter[13];
			string SQL = "Update MenuComposition " +
						" Set " +
						"     LineHeader = @p_lineHeader, LineLevel = @p_lineLevel, LinePosition = @p_linePosition, " +
						"     ItemPrice = @p_itemPrice, ItemDescription = @p_itemDescription" +
						"     , ItemRequired = @p_itemRequired, ItemImage = @p_itemImage, MenuImage = @p_menuImage, " +
						"     ItemOrder = @p_itemOrder, LineItems = @p_lineItems" +
						"     , FamiNZeroPrice = @p_famiNZeroPrice" +
						"  Where " +
						"     MenuId = @p_menuId AND " +
						"     ItemId = @p_itemId;";
			int retVal;
			try
			{
				pars[0] = new SqliteParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new SqliteParameter("@p_itemId", menuComposition.ItemId);
				pars[2] = new SqliteParameter("@p_lineHeader", menuComposition.LineHeader);
				pars[3] = new SqliteParameter("@p_lineLevel", menuComposition.LineLevel);
				pars[4] = new SqliteParameter("@p_linePosition", menuComposition.LinePosition);
				pars[5] = new SqliteParameter("@p_itemPrice", menuComposition.ItemPrice);
				pars[6] = new SqliteParameter("@p_itemDescription", menuComposition.ItemDescription);
				pars[7] = new SqliteParameter("@p_itemRequired", (menuComposition.ItemRequired ? 1 : 0));
				pars[8] = new SqliteParameter("@p_itemImage", menuComposition.ItemImage);
				pars[9] = new SqliteParameter("@p_menuImage", menuComposition.MenuImage);
				pars[10] = new SqliteParameter("@p_itemOrder", menuComposition.ItemOrder);
				pars[11] = new SqliteParameter("@p_lineItems", menuComposition.LineItems);
				pars[12] = new SqliteParameter("@p_famiNZeroPrice", menuComposition.IsFamiNZeroPrice);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}

        /// <summary>
        /// Deletes only the PizzaConfig row by Id. This method does not touch PizzaConfigItem rows
        /// that reference it through PizzaConfigId.
        /// </summary>
        public int PizzaConfigDelete(PizzaConfigBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            String sqlString = "Delete from PizzaConfig"+
                "  Where"+
                "        Id = @p_id;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_Id", item.Id);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Inserts one PizzaConfig row. Id is left out of the column list, so the database supplies
        /// it. The array holds exactly 14 parameters, one per placeholder.
        /// </summary>
        public int PizzaConfigInsert(PizzaConfigBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[14];
            String sqlString = "Insert into PizzaConfig("+
                "    ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations "+
                ")"+
                "values"+
                "("+
                "    @p_itemKeyId, @p_numberItems, @p_minimumPrice, @p_maximumItems, @p_sellingRules, @p_payBorder, @p_numberFreeItems, @p_free, @p_isTablet, @p_tabletTerminals, @p_closeAfterFlavor, @p_NumberFreeIngredients, @p_GroupIdForObservations, @p_PvpForObservations "+
                "  );";

            int result, payBorder, free, isTablet, closeAfterFlavor;

            try
            {
                // The boolean flags are stored as 1 or 0 integers. When read back,
                // PizzaConfigSelect turns them into bools through DbUtil.GetBoolean.
                payBorder = item.PayBorder ? 1 : 0;
                free = item.Free ? 1 : 0;
                isTablet = item.IsTablet ? 1 : 0;
                closeAfterFlavor = item.CloseAfterFlavor ? 1 : 0;

                parameters[0] = new SqliteParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[1] = new SqliteParameter("@p_numberItems", item.NumberItems);
                parameters[2] = new SqliteParameter("@p_minimumPrice", item.MinimumPrice);
                parameters[3] = new SqliteParameter("@p_maximumItems", item.MaximumItems);
                parameters[4] = new SqliteParameter("@p_sellingRules", item.SellingRules);
                parameters[5] = new SqliteParameter("@p_payBorder", payBorder);
                parameters[6] = new SqliteParameter("@p_numberFreeItems", item.NumberFreeItems);
                parameters[7] = new SqliteParameter("@p_free", free);
                parameters[8] = new SqliteParameter("@p_isTablet", isTablet);
                parameters[9] = new SqliteParameter("@p_tabletTerminals", item.TabletTerminals);
                parameters[10] = new SqliteParameter("@p_closeAfterFlavor", closeAfterFlavor);
                parameters[11] = new SqliteParameter("@p_NumberFreeIngredients", item.NumberFreeIngredients);
                parameters[12] = new SqliteParameter("@p_GroupIdForObservations", item.GroupIdForObservations);
                parameters[13] = new SqliteParameter("@p_PvpForObservations", item.PvpForObservations);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Only item.Id is used. The other fields of the argument are ignored.
        /// </summary>
        public int PizzaConfigItemDelete(PizzaConfigItemBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];

            String sqlString = "Delete from PizzaConfigItem"+
                "    Where"+
                "        Id = @p_id;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", item.Id);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Inserts one item belonging to the PizzaConfig given by PizzaConfigId. Id is left to the
        /// database.
        /// </summary>
        public int PizzaConfigItemInsert(PizzaConfigItemBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[6];

            String sqlString = "Insert into PizzaConfigItem("+
                "    PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type "+
                ")"+
                "values"+
                "("+
                "    @p_pizzaConfigId, @p_itemKeyId, @p_itemDescription, @p_description, @p_price, @p_type "+
                ");";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_pizzaConfigId", item.PizzaConfigId);
                parameters[1] = new SqliteParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[2] = new SqliteParameter("@p_itemDescription", item.ItemDescription);
                parameters[3] = new SqliteParameter("@p_description", item.Description);
                parameters[4] = new SqliteParameter("@p_price", item.Price);
                parameters[5] = new SqliteParameter("@p_type", item.Type);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Returns null when no item has this Id. Otherwise only the non-null columns are copied
        /// and the rest keep the PizzaConfigItemBE defaults.
        /// </summary>
        public PizzaConfigItemBE PizzaConfigItemSelect(int entityID)
        {
            PizzaConfigItemBE item;
            DataRow dr;
            SqliteParameter[] parameters = new SqliteParameter[1];

            String sqlString = "Select "+
                "    PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type "+
                "    From PizzaConfigItem"+
                "    Where"+
                "        Id = @p_id;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", entityID);

                dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    item = new PizzaConfigItemBE();
                    // Id is not in the SELECT list, so it is copied from the argument used in the
                    // WHERE clause.
                    item.Id = entityID;
                    if (!dr.IsNull("PizzaConfigId"))
                    {
                        item.PizzaConfigId = Convert.ToInt32(dr["PizzaConfigId"].ToString());
                    }
                    if (!dr.IsNull("ItemKeyId"))
                    {
                        item.ItemKeyId = dr["ItemKeyId"].ToString();
                    }
                    if (!dr.IsNull("ItemDescription"))
                    {
                        item.ItemDescription = dr["ItemDescription"].ToString();
                    }
                    if (!dr.IsNull("Description"))
                    {
                        item.Description = dr["Description"].ToString();
                    }
                    if (!dr.IsNull("Price"))
                    {
                        // Price is parsed from its text form, just as MinimumPrice is.
                        item.Price = StringUtils.StringToDecimal(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Type"))
                    {
                        item.Type = Convert.ToInt32(dr["Type"].ToString());
                    }

                    return item;
                }
                return null;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }

		/// <summary>
		/// Loads the items of one pizza configuration. If GetDataTable returns null, this overload
		/// returns null, while the parameterless overload returns an empty list. Callers of this
		/// one must handle both null and an empty list.
		/// </summary>
		public List<PizzaConfigItemBE> PizzaConfigItemSelectAll(int pizzaConfigId)
		{
			PizzaConfigItemBE pizzaConfigItem;
			DataTable result;
			SqliteParameter[] parms = new SqliteParameter[1];
			List<PizzaConfigItemBE> pizzaConfigItemList = new List<PizzaConfigItemBE>();

			string sqlCmd = @"Select
			         	id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type
			         	From PizzaConfigItem
			         	Where
			         	PizzaConfigId = @p_pizzaConfigId;";

			try
			{
				parms[0] = new SqliteParameter("@p_pizzaConfigId", pizzaConfigId);

				result = this.GetDataTable(sqlCmd, parms);

				if(result!=null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
						pizzaConfigItem = new PizzaConfigItemBE();
						// The query selects "id" but the row is read as "Id". This works because a
						// DataRow column lookup by name falls back to a case-insensitive match.
						// Keep the two spellings matching if columns are ever added that differ
						// only by case.
						pizzaConfigItem.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
						pizzaConfigItem.PizzaConfigId = Convert.ToInt32(result.Rows[i]["PizzaConfigId"].ToString());
						pizzaConfigItem.ItemKeyId = result.Rows[i]["ItemKeyId"].ToString();
						pizzaConfigItem.ItemDescription = result.Rows[i]["ItemDescription"].ToString();
						pizzaConfigItem.Description = result.Rows[i]["Description"].ToString();
						// Price goes through its string form and StringUtils.StringToDecimal
						// instead of a direct cast, so the parse rules of that helper apply to the
						// value.
						pizzaConfigItem.Price = StringUtils.StringToDecimal(result.Rows[i]["Price"].ToString());
						pizzaConfigItem.Type = Convert.ToInt32(result.Rows[i]["Type"].ToString());

						pizzaConfigItemList.Add(pizzaConfigItem);
					}

					return pizzaConfigItemList;
				}

				return null;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

		/// <summary>
		/// Loads every pizza configuration item with no filter. It never returns null: a null table
		/// gives an empty list.
		/// </summary>
		public List<PizzaConfigItemBE> PizzaConfigItemSelectAll()
		{
			PizzaConfigItemBE pizzaConfigItem;
			DataTable result;
			// This parameter array is never filled or passed. The query has no parameters.
			SqliteParameter[] parms = new SqliteParameter[1];
			List<PizzaConfigItemBE> pizzaConfigItemList = new List<PizzaConfigItemBE>();

			string sqlCmd = @"Select
			         	id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type
			         	From PizzaConfigItem;";

			try
			{
				result = this.GetDataTable(sqlCmd);

				if(result!=null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
						pizzaConfigItem = new PizzaConfigItemBE();
						pizzaConfigItem.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
						pizzaConfigItem.PizzaConfigId = Convert.ToInt32(result.Rows[i]["PizzaConfigId"].ToString());
						pizzaConfigItem.ItemKeyId = result.Rows[i]["ItemKeyId"].ToString();
						pizzaConfigItem.ItemDescription = result.Rows[i]["ItemDescription"].ToString();
						pizzaConfigItem.Description = result.Rows[i]["Description"].ToString();
						pizzaConfigItem.Price = StringUtils.StringToDecimal(result.Rows[i]["Price"].ToString());
						pizzaConfigItem.Type = Convert.ToInt32(result.Rows[i]["Type"].ToString());

						pizzaConfigItemList.Add(pizzaConfigItem);
					}
				}

				return pizzaConfigItemList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

        /// <summary>
        /// Rewrites every column of the item with item.Id, including its PizzaConfigId, so an item
        /// can be moved to another configuration.
        /// </summary>
        public int PizzaConfigItemUpdate(PizzaConfigItemBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[7];

            String sqlString = "Update PizzaConfigItem"+
                "    Set "+
                "        pizzaConfigId = @p_pizzaConfigId,"+
                "        ItemKeyId = @p_itemKeyId,"+
                "        ItemDescription = @p_itemDescription,"+
                "        Description = @p_description,"+
                "        Price = @p_price,"+
                "        Type = @p_type"+
                "    Where "+
                "         Id = @p_id;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", item.Id);
                parameters[1] = new SqliteParameter("@p_pizzaConfigId", item.PizzaConfigId);
                parameters[2] = new SqliteParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[3] = new SqliteParameter("@p_itemDescription", item.ItemDescription);
                parameters[4] = new SqliteParameter("@p_description", item.Description);
                parameters[5] = new SqliteParameter("@p_price", item.Price);
                parameters[6] = new SqliteParameter("@p_type", item.Type);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Looks the configuration up by item key, not by Id, and returns null when no row matches.
        /// It maps only the row GetDataRow hands back.
        /// </summary>
        public PizzaConfigBE PizzaConfigSelect(String itemkeyId)
        {
            PizzaConfigBE pizzaConfig;
            DataRow dr;

            SqliteParameter[] parameters = new SqliteParameter[1];
            String sqlString = "Select "+
                "    Id, ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations "+
                "From PizzaConfig"+
                "  Where"+
                "        ItemKeyId = @p_keyId;";

            try
            {
                parameters[0] = new SqliteParameter("@p_keyId", itemkeyId);

                dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    pizzaConfig = new PizzaConfigBE();
                    // Unlike the other selects, Id is read from the row here, because the lookup
                    // key is ItemKeyId.
                    if (!dr.IsNull("Id"))
                    {
                        pizzaConfig.Id = Convert.ToInt32(dr["Id"].ToString());
                    }
                    if (!dr.IsNull("ItemKeyId"))
                    {
                        pizzaConfig.ItemKeyId = dr["ItemKeyId"].ToString();
                    }
                    if (!dr.IsNull("NumberItems"))
                    {
                        pizzaConfig.NumberItems = Convert.ToInt32(dr["NumberItems"].ToString());
                    }
                    if (!dr.IsNull("MinimumPrice"))
                    {
                        pizzaConfig.MinimumPrice = StringUtils.StringToDecimal(dr["MinimumPrice"].ToString());
                    }
                    if (!dr.IsNull("MaximumItems"))
                    {
                        pizzaConfig.MaximumItems = Convert.ToInt32(dr["MaximumItems"].ToString());
                    }
                    if (!dr.IsNull("SellingRules"))
                    {
                        pizzaConfig.SellingRules = Convert.ToInt32(dr["SellingRules"].ToString());
                    }
                    if (!dr.IsNull("PayBorder"))
                    {
                        // The flags are read through DbUtil.GetBoolean rather than a cast, because
                        // they are written as 1 or 0.
                        pizzaConfig.PayBorder = DbUtil.GetBoolean(dr["PayBorder"]);
                    }
                    if (!dr.IsNull("NumberFreeItems"))
                    {
                        pizzaConfig.NumberFreeItems = Convert.ToInt32(dr["NumberFreeItems"].ToString());
                    }
                    if (!dr.IsNull("Free"))
                    {
                        pizzaConfig.Free = DbUtil.GetBoolean(dr["Free"]);
                    }
                    if (!dr.IsNull("IsTablet"))
                    {
                        pizzaConfig.IsTablet = DbUtil.GetBoolean(dr["IsTablet"]);
                    }
                    if (!dr.IsNull("TabletTerminals"))
                    {
                        pizzaConfig.TabletTerminals = dr["TabletTerminals"].ToString();
                    }
                    if (!dr.IsNull("CloseAfterFlavor"))
                    {
                        pizzaConfig.CloseAfterFlavor = DbUtil.GetBoolean(dr["CloseAfterFlavor"]);
                    }
                    if (!dr.IsNull("NumberFreeIngredients"))
                    {
                        pizzaConfig.NumberFreeIngredients = Convert.ToInt32(dr["NumberFreeIngredients"].ToString());
                    }
                    if (!dr.IsNull("GroupIdForObservations"))
                    {
                        pizzaConfig.GroupIdForObservations = Convert.ToInt32(dr["GroupIdForObservations"].ToString());
                    }
                    if (!dr.IsNull("PvpForObservations"))
                    {
                        // PvpForObservations is read as Int32 here, while MinimumPrice is read as
                        // a decimal.
                        pizzaConfig.PvpForObservations = Convert.ToInt32(dr["PvpForObservations"].ToString());
                    }
                    return pizzaConfig;
                }
                return null;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }

        /// <summary>
        /// Rewrites all fourteen settings of the PizzaConfig row chosen by item.Id, including
        /// ItemKeyId, so a row can be moved to another item key.
        /// </summary>
        public int PizzaConfigUpdate(PizzaConfigBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[15];
            String sqlString = "Update PizzaConfig"+
                "    Set "+
                "        ItemKeyId = @p_itemKeyId,"+
                "        NumberItems = @p_numberItems,"+
                "        MinimumPrice = @p_minimumPrice,"+
                "        MaximumItems = @p_maximumItems,"+
                "        SellingRules = @p_sellingRules,"+
                "        PayBorder = @p_payBorder,"+
                "        NumberFreeItems = @p_numberFreeItems,"+
                "        Free = @p_free,"+
                "        IsTablet = @p_isTablet,"+
                "        TabletTerminals = @p_tabletTerminals,"+
                "        CloseAfterFlavor = @p_closeAfterFlavor,"+
                "        NumberFreeIngredients = @p_NumberFreeIngredients, "+
                "        GroupIdForObservations = @p_GroupIdForObservations, "+
                "        PvpForObservations = @p_PvpForObservations "+
                "  Where "+
                "         Id = @p_id;";

            int result, payBorder, free, isTablet, closeAfterFlavor;

            try
            {
                // Same 1/0 mapping as in PizzaConfigInsert, so rows written by either method read
                // back the same way.
                payBorder = item.PayBorder ? 1 : 0;
                free = item.Free ? 1 : 0;
                isTablet = item.IsTablet ? 1 : 0;
                closeAfterFlavor = item.CloseAfterFlavor ? 1 : 0;

                parameters[0] = new SqliteParameter("@p_id", item.Id);
                parameters[1] = new SqliteParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[2] = new SqliteParameter("@p_numberItems", item.NumberItems);
                parameters[3] = new SqliteParameter("@p_minimumPrice", item.MinimumPrice);
                parameters[4] = new SqliteParameter("@p_maximumItems", item.MaximumItems);
                parameters[5] = new SqliteParameter("@p_sellingRules", item.SellingRules);
                parameters[6] = new SqliteParameter("@p_payBorder", payBorder);
                parameters[7] = new SqliteParameter("@p_numberFreeItems", item.NumberFreeItems);
                parameters[8] = new SqliteParameter("@p_free", free);
                parameters[9] = new SqliteParameter("@p_isTablet", isTablet);
                parameters[10] = new SqliteParameter("@p_tabletTerminals", item.TabletTerminals);
                parameters[11] = new SqliteParameter("@p_closeAfterFlavor", closeAfterFlavor);
                parameters[12] = new SqliteParameter("@p_NumberFreeIngredients", item.NumberFreeIngredients);
                parameters[13] = new SqliteParameter("@p_GroupIdForObservations", item.GroupIdForObservations);
                parameters[14] = new SqliteParameter("@p_PvpForObservations", item.PvpForObservations);

                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        ///   Delete a row in the Reservations table.
        /// </summary>
        /// <param name="item">Reservations data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int ReservationDelete(ReservationBE item) {
            SqliteParameter[] pars = new SqliteParameter[1];

            // Only Id is used. The other fields of the entity are ignored.
            string cmd =
            " Delete from Reservations " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        ///   Select a row from the Reservations table.
        /// </summary>
        /// <returns>Reservations data entity</returns>
        public ReservationBE ReservationSelect(int Id) {
            ReservationBE ret;
            DataRow dr;
            SqliteParameter[] pars = new SqliteParameter[1];

            string cmd =
            " Select " +
            "     Id, Date, StartHour, EndHour, TableId, NumberOfPersons, Obs, CustomerId " +
            " From Reservations " +
            " Where " +
            "    Id = @p_id;";

            try {
                pars[0] = new SqliteParameter("@p_id", Id);

                dr = GetDataRow(cmd, pars);
                if (dr != null) {
                    ret = new ReservationBE();
                    ret.Id = Id;
                    if (!dr.IsNull("Date")) {
                        // Date, StartHour and EndHour all go through their text form. Each one is
                        // parsed back with the current culture.
                        ret.Date =Convert.ToDateTime( dr["Date"].ToString());
                    }
                    if (!dr.IsNull("StartHour")) {
                        ret.StartHour = Convert.ToDateTime(dr["StartHour"].ToString());
                    }
                    if (!dr.IsNull("EndHour")) {
                        ret.EndHour = Convert.ToDateTime(dr["EndHour"].ToString());
                    }
                    if (!dr.IsNull("TableId")) {
                        ret.TableNumber = Convert.ToInt32(dr["TableId"].ToString());
                    }
                    if (!dr.IsNull("NumberOfPersons")) {
                        ret.NumberOfPersons = Convert.ToInt32(dr["NumberOfPersons"].ToString());
                    }
                    if (!dr.IsNull("Obs")) {
                        ret.Observations = dr["Obs"].ToString();
                    }
                    if (!dr.IsNull("CustomerId")) {
                        ret.Customer = Convert.ToInt32(dr["CustomerId"].ToString());
                    }
                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        ///   Update a row in the Reservations table.
        /// </summary>
        /// <param name="item">Reservations data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int ReservationUpdate(ReservationBE item) {
            SqliteParameter[] pars = new SqliteParameter[8];

            // Id is set to the same value it is matched on, so the key never changes. A row that
            // does not exist is simply not updated.
            string cmd =
            " Update Reservations " +
            " Set  " +
            "     Id = @p_id,  " +
            "     Date = @p_date,  " +
            "     StartHour = @p_startHour,  " +
            "     EndHour = @p_endHour,  " +
            "     TableId = @p_tableId,  " +
            "     NumberOfPersons = @p_numberOfPersons, " +
            "     Obs = @p_obs, " +
            "     CustomerId = @p_customerId " +
            " Where  " +
            "     Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);
                pars[1] = new SqliteParameter("@p_date", item.Date);
                pars[2] = new SqliteParameter("@p_startHour", item.StartHour);
                pars[3] = new SqliteParameter("@p_endHour", item.EndHour);
                pars[4] = new SqliteParameter("@p_tableId", item.TableNumber);
                pars[5] = new SqliteParameter("@p_numberOfPersons", item.NumberOfPersons);
                pars[6] = new SqliteParameter("@p_obs", item.Observations);
                pars[7] = new SqliteParameter("@p_customerId", item.Customer);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Removes a sale point from both XConfig and XConfigSalePoints. The Id must match a
        /// SalePointN column that exists.
        /// </summary>
        public int SalePointDelete(SalePointBE salePoint)
        {
            SqliteParameter[] parameters = new SqliteParameter[2];

            // Clears the matching SalePointN column and deletes the sale point row for the same
            // config. The column name is built from the Id, in the same way as in
            // SalePointInsertOrUpdate.
            string sqlCommand = @"update XConfig 
    set SalePoint" + salePoint.Id + @" = NULL 
    where 
        Id = @p_configId; Delete from XConfigSalePoints
    Where
        Id = @p_id and 
    ConfigId = @p_configId ;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", salePoint.Id);
                parameters[1] = new SqliteParameter("@p_configId", salePoint.ConfigId);

                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the description into the matching SalePointN column of XConfig and replaces the
        /// XConfigSalePoints row for the same Id and config. All three statements go out in one
        /// command call, and the returned value comes from ExecuteCommand.
        /// </summary>
        public int SalePointInsertOrUpdate(SalePointBE salePoint)
        {
            SqliteParameter[] parameters = new SqliteParameter[5];

            // The column name is built from the sale point Id, so Id 3 targets SalePoint3. The
            // shown select reads only SalePoint1 to SalePoint5, so only Ids 1 to 5 match a loaded
            // column. The sale point row is deleted and then inserted again, so calling this on an
            // existing Id replaces that row instead of failing on a duplicate key.
            string sqlCommand = @"Update XConfig set SalePoint" + salePoint.Id + @" = @p_description where Id = @p_configId; Delete from XConfigSalePoints Where Id = @p_id and ConfigId = @p_ConfigId; Insert into XConfigSalePoints(
    Id, ConfigId, DefaultRetailPrice, DefaultPaymentType)
values(
    @p_id, @p_configId, @p_defaultRetailPrice, @p_defaultPaymentType);";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", salePoint.Id);
                parameters[1] = new SqliteParameter("@p_configId", salePoint.ConfigId);
                parameters[2] = new SqliteParameter("@p_description", salePoint.Description);
                parameters[3] = new SqliteParameter("@p_defaultRetailPrice", salePoint.DefaultRetailPrice);
                parameters[4] = new SqliteParameter("@p_defaultPaymentType", salePoint.DefaultPaymentType);

                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

		public SalePointBE SalePointSelect(int salePointId, int configId)
		{
			SalePointBE o;
			DataRow dr;
			SqliteParameter[] myParms = new SqliteParameter[2];

			// The Description column name is built from the id, so salePointId 3 reads
			// XConfig.SalePoint3. The id is an int, so only digits are ever joined into the SQL
			// text. A sale point whose column does not exist in XConfig makes the query fail, and
			// the error is logged and rethrown below.
			string sqlComm = 
				"select " +
				" XConfig.SalePoint" + salePointId.ToString() + " as Description, " +
				" cast(ifnull(XConfigSalePoints.DefaultRetailPrice,1) as signed) as DefaultRetailPrice, " +
				" cast(ifnull(XConfigSalePoints.DefaultPaymentType,1) as signed) as DefaultPaymentType " +
				" from XConfig " +
				" left join XConfigSalePoints on " +
				" 	XConfig.Id = XConfigSalePoints.ConfigId and " +
				" 	@p_id = XConfigSalePoints.Id " +
				" where XConfig.Id = @p_configId; ";

			try
			{
				myParms[0] = new SqliteParameter("@p_id", salePointId);
				myParms[1] = new SqliteParameter("@p_configId", configId);
				// Both parameters are passed and both are used by the query text above.
				dr = GetDataRow(sqlComm, myParms);
				// No row means no settings could be read, and the caller gets null rather than an
				// object with defaults.
				if (dr != null)
				{
					o = new SalePointBE();
					o.Id = salePointId;
					o.ConfigId = configId;
					if (!dr.IsNull("Description")) o.Description = dr["Description"].ToString();
					else o.Description = Language.Translate(706) + " " + o.Id.ToString();
					// These IsNull checks only matter if ifnull is taken out of the query. While
					// it is there, the values are never NULL.
					if (!dr.IsNull("DefaultRetailPrice")) o.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());
					if (!dr.IsNull("DefaultPaymentType")) o.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());
					return o;
				}
				return null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Only the area row is deleted here. Objects whose SaleZoneAreaId points at this area are
		/// left as they are by this method.
		/// </summary>
		public int SaleZoneAreaDelete (SaleZoneAreaBE saleZoneArea)
		{
			SqliteParameter[] p = new SqliteParameter[1];
			string sql = "Delete from XConfigSaleZonesAreas " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneArea.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneAreaInsert (SaleZoneAreaBE saleZoneArea)
		{
			SqliteParameter[] p = new SqliteParameter[3];
			// Id and the owning SaleZoneId both come from the caller. This method does not check
			// that the zone exists.
			string sql = "Insert into XConfigSaleZonesAreas(" +
				"    Id," +
				"SaleZoneId, Description)" +

				"values(" +
				"    @p_Id, @p_saleZoneId, @p_description);";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneArea.Id);
				p[1] = new SqliteParameter("@p_saleZoneId", saleZoneArea.SaleZoneId);
				p[2] = new SqliteParameter("@p_description", saleZoneArea.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		/// <summary>
		/// Deletes the object row by Id alone, whatever its Status, Total or open dates.
		/// </summary>
		public int SaleZoneAreaObjectDelete (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			SqliteParameter[] p = new SqliteParameter[1];
			string sql = "Delete from XConfigSaleZonesAreaObjects " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneAreaObject.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneAreaObjectInsert (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			// The array size must equal the number of parameters assigned below (52, indexes 0 to
			// 51). A new column needs a larger size here, otherwise assigning its slot throws
			// IndexOutOfRangeException. Slot order does not follow the column order in the SQL,
			// because parameters bind by name.
			SqliteParameter[] p = new SqliteParameter[(52)];
			// The caller supplies Id; nothing is generated here. A duplicate Id makes the
			// statement fail, and the exception is logged and rethrown to the caller.
			string sql = "Insert into XConfigSaleZonesAreaObjects(" +
				"    Id, SaleZoneAreaId, DefaultSerieId, DefaultDocumentTypeId, Description, Status, Total, SubTotalReference," +
				"    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, " +
				"    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, " +
				"    SContaPrinterId, FContaPrinterId, ServiceTxCanceled, Terminal, Discount, InvoiceObs, NumberPersons, CustomerKeyId, LoginDate, " +
				"    LogoutDate, SyncStamp, FreeTable, CardSerieId, SaleZoneAreaObjectId1, SaleZoneAreaObjectId2, Inactive, BlockTransferTo, BlockTransferFrom, InitialUserOnly, InitialUser, PublicRelationsId, " +
							"	 SchedulerResource, ServiceTxSuspended, PrintOrderOnCloseAccount " +			
				")" +
				
				"values(" +
				"    @p_id, @p_saleZoneAreaId, @p_defaultSerieId,@p_defaultDocumentTypeId, @p_description, @p_status, @p_total, @p_subTotalReference," +
				"    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, " +
				"    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, " +
				"    @p_sContaPrinterId, @p_fContaPrinterId, @p_serviceTxCanceled, @p_terminal, @p_discount, @p_invoiceObs, @p_numberPersons, @p_customerKeyId, @p_loginDate, " +
				"    @p_logoutDate, @p_syncStamp, @p_freeTable, @p_cardSerieId, @p_saleZoneAreaObjectId1, @p_saleZoneAreaObjectId2, @p_inactive, " +
				"    @p_blockTransferTo, @p_blockTransferFrom, @p_initialUserOnly, @p_initialUser, @p_publicRelationsId, @p_schedulerResource, @p_serviceTxSuspended, @p_printOrderOnCloseAccount "+			

				");";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneAreaObject.Id);
				p[1] = new SqliteParameter("@p_saleZoneAreaId", saleZoneAreaObject.SaleZoneAreaId);
				p[2] = new SqliteParameter("@p_description", saleZoneAreaObject.Description);
				p[3] = new SqliteParameter("@p_status", saleZoneAreaObject.Status);
				p[4] = new SqliteParameter("@p_total", saleZoneAreaObject.Total);
				p[5] = new SqliteParameter("@p_subTotalReference", saleZoneAreaObject.SubTotalReference);
				p[6] = new SqliteParameter("@p_xPrinter1", saleZoneAreaObject.XPrinter1);
				p[7] = new SqliteParameter("@p_xPrinter2", saleZoneAreaObject.XPrinter2);
				p[8] = new SqliteParameter("@p_xPrinter3", saleZoneAreaObject.XPrinter3);
				p[9] = new SqliteParameter("@p_xPrinter4", saleZoneAreaObject.XPrinter4);
				p[10] = new SqliteParameter("@p_xPrinter5", saleZoneAreaObject.XPrinter5);
				p[11] = new SqliteParameter("@p_xPrinter6", saleZoneAreaObject.XPrinter6);
				p[12] = new SqliteParameter("@p_xPrinter7", saleZoneAreaObject.XPrinter7);
				p[13] = new SqliteParameter("@p_xPrinter8", saleZoneAreaObject.XPrinter8);
				p[14] = new SqliteParameter("@p_xPrinter9", saleZoneAreaObject.XPrinter9);
				p[15] = new SqliteParameter("@p_xPrinter10", saleZoneAreaObject.XPrinter10);
				p[16] = new SqliteParameter("@p_xPrinter11", saleZoneAreaObject.XPrinter11);
				p[17] = new SqliteParameter("@p_xPrinter12", saleZoneAreaObject.XPrinter12);
				p[18] = new SqliteParameter("@p_xPrinter13", saleZoneAreaObject.XPrinter13);
				p[19] = new SqliteParameter("@p_xPrinter14", saleZoneAreaObject.XPrinter14);
				p[20] = new SqliteParameter("@p_xPrinter15", saleZoneAreaObject.XPrinter15);
				p[21] = new SqliteParameter("@p_xPrinter16", saleZoneAreaObject.XPrinter16);
				p[22] = new SqliteParameter("@p_xPrinter17", saleZoneAreaObject.XPrinter17);
				p[23] = new SqliteParameter("@p_xPrinter18", saleZoneAreaObject.XPrinter18);
				p[24] = new SqliteParameter("@p_xPrinter19", saleZoneAreaObject.XPrinter19);
				p[25] = new SqliteParameter("@p_xPrinter20", saleZoneAreaObject.XPrinter20);
				p[26] = new SqliteParameter("@p_sContaPrinterId", saleZoneAreaObject.SContaPrinterId);
				p[27] = new SqliteParameter("@p_fContaPrinterId", saleZoneAreaObject.FContaPrinterId);
				p[28] = new SqliteParameter("@p_defaultSerieId", saleZoneAreaObject.DefaultSerieId);
				p[29] = new SqliteParameter("@p_defaultDocumentTypeId", saleZoneAreaObject.DefaultDocumentTypeId);
				p[30] = new SqliteParameter("@p_serviceTxCanceled", saleZoneAreaObject.ServiceTxCanceled);
                p[31] = new SqliteParameter("@p_terminal", saleZoneAreaObject.Terminal);
                p[32] = new SqliteParameter("@p_discount", saleZoneAreaObject.Discount);
                p[33] = new SqliteParameter("@p_invoiceObs", saleZoneAreaObject.InvoiceObs);
                p[34] = new SqliteParameter("@p_numberPersons", saleZoneAreaObject.NumberPersons);
                // When the terminal does not keep customers on tables, the customer key is written
                // as "0" instead of the entity's value. On update this clears any customer already
                // stored on the row, not only on new rows.
                if (IniFile.TerminalConfiguration.SaveCustomerOnTables)
                {
                    // The stored customer is the entity's CustomerKeyId exactly as given, with no
                    // check here that the customer exists.
                    p[35] = new SqliteParameter("@p_customerKeyId", saleZoneAreaObject.CustomerKeyId);
                }
                else
                {
                    p[35] = new SqliteParameter("@p_customerKeyId", "0");
                }
                p[36] = new SqliteParameter("@p_loginDate", saleZoneAreaObject.LoginDate);
                p[37] = new SqliteParameter("@p_logoutDate", saleZoneAreaObject.LogoutDate);
                // SyncStamp is always this machine's current local time. Any SyncStamp set on the
                // entity is ignored, so rows written from terminals with different clocks are
                // stamped by each terminal's own clock.
                p[38] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                p[39] = new SqliteParameter("@p_freeTable", saleZoneAreaObject.FreeTable);
                p[40] = new SqliteParameter("@p_cardSerieId", saleZoneAreaObject.CardSerieId);
                p[41] = new SqliteParameter("@p_saleZoneAreaObjectId1", saleZoneAreaObject.SaleZoneAreaObjectId1);
                p[42] = new SqliteParameter("@p_saleZoneAreaObjectId2", saleZoneAreaObject.SaleZoneAreaObjectId2);
                p[43] = new SqliteParameter("@p_inactive", saleZoneAreaObject.Inactive);
                p[44] = new SqliteParameter("@p_blockTransferTo", saleZoneAreaObject.BlockTransferTo);
                p[45] = new SqliteParameter("@p_blockTransferFrom", saleZoneAreaObject.BlockTransferFrom);
                p[46] = new SqliteParameter("@p_initialUserOnly", saleZoneAreaObject.InitialUserOnly);
                p[47] = new SqliteParameter("@p_initialUser", saleZoneAreaObject.InitialUser);
                p[48] = new SqliteParameter("@p_publicRelationsId", saleZoneAreaObject.PublicRelationsId);
                p[49] = new SqliteParameter("@p_schedulerResource", saleZoneAreaObject.SchedulerResource);
				p[50] = new SqliteParameter("@p_serviceTxSuspended", saleZoneAreaObject.ServiceTxSuspended);
				p[51] = new SqliteParameter("@p_printOrderOnCloseAccount", saleZoneAreaObject.PrintOrderOnCloseAccount);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneAreaObjectUpdate (SaleZoneAreaObjectBE saleZoneAreaObject)
		{
			// Same rule as in the insert: the size must stay equal to the 52 parameters assigned
			// below. Slot order is independent of the SET list, since binding is by name.
			SqliteParameter[] p = new SqliteParameter[(52)];
			string sql = "Update XConfigSaleZonesAreaObjects " +
			             "  Set " +
			             "        SaleZoneAreaId = @p_saleZoneAreaId, DefaultSerieId = @p_defaultSerieId, DefaultDocumentTypeId = @p_defaultDocumentTypeId, Description = @p_description, Status = @p_status, Total = @p_total, SubTotalReference = @p_subTotalReference, " +
			             "        XPrinter1 = @p_xPrinter1, XPrinter2 = @p_xPrinter2, XPrinter3 = @p_xPrinter3, XPrinter4 = @p_xPrinter4, XPrinter5 = @p_xPrinter5, " +
			             "        XPrinter6 = @p_xPrinter6, XPrinter7 = @p_xPrinter7, XPrinter8 = @p_xPrinter8, XPrinter9 = @p_xPrinter9, XPrinter10 = @p_xPrinter10, " +
			             "        XPrinter11 = @p_xPrinter11, XPrinter12 = @p_xPrinter12, XPrinter13 = @p_xPrinter13, XPrinter14 = @p_xPrinter14, XPrinter15 = @p_xPrinter15, " +
			             "        XPrinter16 = @p_xPrinter16, XPrinter17 = @p_xPrinter17, XPrinter18 = @p_xPrinter18, XPrinter19 = @p_xPrinter19, XPrinter20 = @p_xPrinter20, " +
			             "        SContaPrinterId = @p_sContaPrinterId, FContaPrinterId = @p_fContaPrinterId, ServiceTxCanceled = @p_serviceTxCanceled, Terminal = @p_terminal, Discount = @p_discount, InvoiceObs = @p_invoiceObs, " + 
			             "        NumberPersons = @p_numberPersons, " +
			             "        CustomerKeyId = @p_customerKeyId, " +
			             "        LoginDate = @p_loginDate, " +
			             "        LogoutDate = @p_logoutDate, " +
			             "        SyncStamp = @p_syncStamp, " +
			             "        FreeTable = @p_freeTable, " +
			             "        CardSerieId = @p_cardSerieId, " +
			             "        SaleZoneAreaObjectId1 = @p_saleZoneAreaObjectId1, " +
			             "        SaleZoneAreaObjectId2 = @p_saleZoneAreaObjectId2, " +
			             "        Inactive = @p_inactive, " +
			             "        BlockTransferTo = @p_blockTransferTo, BlockTransferFrom = @p_blockTransferFrom,InitialUserOnly = @p_initialUserOnly , InitialUser = @p_initialUser, " +
			             "        PublicRelationsId = @p_publicRelationsId, SchedulerResource = @p_schedulerResource, ServiceTxSuspended = @p_serviceTxSuspended, PrintOrderOnCloseAccount = @p_printOrderOnCloseAccount "+
			             "    Where " +
			             "        Id = @p_id;";
			
			try 
			{
				// Id is used only in the WHERE clause and is never changed by this update.
				p[0] = new SqliteParameter("@p_id", saleZoneAreaObject.Id);
				p[1] = new SqliteParameter("@p_saleZoneAreaId", saleZoneAreaObject.SaleZoneAreaId);
				p[2] = new SqliteParameter("@p_description", saleZoneAreaObject.Description);
				p[3] = new SqliteParameter("@p_status", saleZoneAreaObject.Status);
				p[4] = new SqliteParameter("@p_total", saleZoneAreaObject.Total);
				p[5] = new SqliteParameter("@p_subTotalReference", saleZoneAreaObject.SubTotalReference);
				p[6] = new SqliteParameter("@p_xPrinter1", saleZoneAreaObject.XPrinter1);
				p[7] = new SqliteParameter("@p_xPrinter2", saleZoneAreaObject.XPrinter2);
				p[8] = new SqliteParameter("@p_xPrinter3", saleZoneAreaObject.XPrinter3);
				p[9] = new SqliteParameter("@p_xPrinter4", saleZoneAreaObject.XPrinter4);
				p[10] = new SqliteParameter("@p_xPrinter5", saleZoneAreaObject.XPrinter5);
				p[11] = new SqliteParameter("@p_xPrinter6", saleZoneAreaObject.XPrinter6);
				p[12] = new SqliteParameter("@p_xPrinter7", saleZoneAreaObject.XPrinter7);
				p[13] = new SqliteParameter("@p_xPrinter8", saleZoneAreaObject.XPrinter8);
				p[14] = new SqliteParameter("@p_xPrinter9", saleZoneAreaObject.XPrinter9);
				p[15] = new SqliteParameter("@p_xPrinter10", saleZoneAreaObject.XPrinter10);
				p[16] = new SqliteParameter("@p_xPrinter11", saleZoneAreaObject.XPrinter11);
				p[17] = new SqliteParameter("@p_xPrinter12", saleZoneAreaObject.XPrinter12);
				p[18] = new SqliteParameter("@p_xPrinter13", saleZoneAreaObject.XPrinter13);
				p[19] = new SqliteParameter("@p_xPrinter14", saleZoneAreaObject.XPrinter14);
				p[20] = new SqliteParameter("@p_xPrinter15", saleZoneAreaObject.XPrinter15);
				p[21] = new SqliteParameter("@p_xPrinter16", saleZoneAreaObject.XPrinter16);
				p[22] = new SqliteParameter("@p_xPrinter17", saleZoneAreaObject.XPrinter17);
				p[23] = new SqliteParameter("@p_xPrinter18", saleZoneAreaObject.XPrinter18);
				p[24] = new SqliteParameter("@p_xPrinter19", saleZoneAreaObject.XPrinter19);
				p[25] = new SqliteParameter("@p_xPrinter20", saleZoneAreaObject.XPrinter20);
				p[26] = new SqliteParameter("@p_sContaPrinterId", saleZoneAreaObject.SContaPrinterId);
				p[27] = new SqliteParameter("@p_fContaPrinterId", saleZoneAreaObject.FContaPrinterId);
				p[28] = new SqliteParameter("@p_defaultSerieId", saleZoneAreaObject.DefaultSerieId);
				p[29] = new SqliteParameter("@p_defaultDocumentTypeId", saleZoneAreaObject.DefaultDocumentTypeId);
				p[30] = new SqliteParameter("@p_serviceTxCanceled", saleZoneAreaObject.ServiceTxCanceled);
                p[31] = new SqliteParameter("@p_terminal", saleZoneAreaObject.Terminal);
                p[32] = new SqliteParameter("@p_discount", saleZoneAreaObject.Discount);
                p[33] = new SqliteParameter("@p_invoiceObs", saleZoneAreaObject.InvoiceObs);
                p[34] = new SqliteParameter("@p_numberPersons", saleZoneAreaObject.NumberPersons);
                // Same setting and "0" value as in the insert, so insert and update store
                // customers the same way.
                if (IniFile.TerminalConfiguration.SaveCustomerOnTables)
                {
                    p[35] = new SqliteParameter("@p_customerKeyId", saleZoneAreaObject.CustomerKeyId);
                }
                else
                {
                    p[35] = new SqliteParameter("@p_customerKeyId", "0");
                }
                p[36] = new SqliteParameter("@p_loginDate", saleZoneAreaObject.LoginDate);
                p[37] = new SqliteParameter("@p_logoutDate", saleZoneAreaObject.LogoutDate);
                // The stamp is refreshed on every update, so any row saved through here counts as
                // changed now, even when no other field differs.
                p[38] = new SqliteParameter("@p_syncStamp", DateTime.Now);
                p[39] = new SqliteParameter("@p_freeTable", saleZoneAreaObject.FreeTable);
                p[40] = new SqliteParameter("@p_cardSerieId", saleZoneAreaObject.CardSerieId);
                p[41] = new SqliteParameter("@p_saleZoneAreaObjectId1", saleZoneAreaObject.SaleZoneAreaObjectId1);
                p[42] = new SqliteParameter("@p_saleZoneAreaObjectId2", saleZoneAreaObject.SaleZoneAreaObjectId2);
                p[43] = new SqliteParameter("@p_inactive", saleZoneAreaObject.Inactive);
                p[44] = new SqliteParameter("@p_blockTransferTo", saleZoneAreaObject.BlockTransferTo);
                p[45] = new SqliteParameter("@p_blockTransferFrom", saleZoneAreaObject.BlockTransferFrom);
                p[46] = new SqliteParameter("@p_initialUserOnly", saleZoneAreaObject.InitialUserOnly);
                p[47] = new SqliteParameter("@p_initialUser", saleZoneAreaObject.InitialUser);
                p[48] = new SqliteParameter("@p_publicRelationsId", saleZoneAreaObject.PublicRelationsId);
                p[49] = new SqliteParameter("@p_schedulerResource", saleZoneAreaObject.SchedulerResource);
				p[50] = new SqliteParameter("@p_serviceTxSuspended", saleZoneAreaObject.ServiceTxSuspended);
				p[51] = new SqliteParameter("@p_printOrderOnCloseAccount", saleZoneAreaObject.PrintOrderOnCloseAccount);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		/// <summary>
		/// Returns null when no area has this Id. NULL columns keep the entity's defaults, so a
		/// NULL SaleZoneId reads as the int default of 0.
		/// </summary>
		public SaleZoneAreaBE SaleZoneAreaSelect (int saleZoneAreaId)
		{
			SaleZoneAreaBE result;
			SqliteParameter[] p = new SqliteParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        SaleZoneId, Description " +
			             "  From XConfigSaleZonesAreas " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneAreaId);
				
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new SaleZoneAreaBE();
					result.Id = saleZoneAreaId;
					if (!row.IsNull("SaleZoneId")) result.SaleZoneId = Convert.ToInt32(row["SaleZoneId"].ToString());
					if (!row.IsNull("Description")) result.Description = row["Description"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneAreaUpdate (SaleZoneAreaBE saleZoneArea)
		{
			SqliteParameter[] p = new SqliteParameter[3];
			// SaleZoneId is written too, so this update can move an area to another zone.
			// Description is always overwritten, including with null.
			string sql = "Update XConfigSaleZonesAreas " +
			
			             "  Set " +
			             "        SaleZoneId = @p_saleZoneId, Description = @p_description " +
			
			             "  Where " +
			             "        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneArea.Id);
				p[1] = new SqliteParameter("@p_saleZoneId", saleZoneArea.SaleZoneId);
				p[2] = new SqliteParameter("@p_description", saleZoneArea.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		/// <summary>
		/// Only the zone row is deleted here. Areas that reference this zone are not touched by
		/// this method.
		/// </summary>
		public int SaleZoneDelete (SaleZoneBE saleZone)
		{
			SqliteParameter[] p = new SqliteParameter[1];
			string sql = "Delete from XConfigSaleZones " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZone.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneInsert (SaleZoneBE saleZone)
		{
			SqliteParameter[] p = new SqliteParameter[2];
			// Id comes from the caller rather than from the database. Inserting an existing Id
			// fails, and that failure is logged and rethrown.
			string sql = "Insert into XConfigSaleZones(" +
				"    Id," +
				"Description)" +
			
				"values(" +
				"    @p_id, @p_description);";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZone.Id);
				p[1] = new SqliteParameter("@p_description", saleZone.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		/// <summary>
		/// Returns null when no zone has this Id. A NULL Description leaves the entity's default in
		/// place.
		/// </summary>
		public SaleZoneBE SaleZoneSelect (int saleZoneId)
		{
			SaleZoneBE result;
			SqliteParameter[] p = new SqliteParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        Description " +
			             "  From XConfigSaleZones " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZoneId);
				
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new SaleZoneBE();
					result.Id = saleZoneId;
					if (!row.IsNull("Description")) result.Description = row["Description"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

		public int SaleZoneUpdate (SaleZoneBE saleZone)
		{
			SqliteParameter[] p = new SqliteParameter[2];
			// An Id with no matching row changes nothing and raises no error from the statement
			// itself.
			string sql = "Update XConfigSaleZones " +
			
			             "  Set " +
			             "        Description = @p_description " +
			
			             "  Where " +
			             "        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", saleZone.Id);
				p[1] = new SqliteParameter("@p_description", saleZone.Description);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

        /// <summary>
        /// Guarda uma serie na sessão de trabalho atual
        /// </summary>
        public void SaveSeriesDiscountHistory(DateTime sessionDate, int saleZoneAreaObjectId, SeriesDiscountBE serie, Guid documentGuid)
        {
            // Stores a copy of the series settings with the session date and sale zone. A history
            // row therefore keeps the values in force at that moment even if the series is edited
            // later.
            SqliteParameter[] pars = new SqliteParameter[18];
            string sqlStr =
            @"insert into seriesdiscounthistory
                      (
                        sessiondate, salezoneareaobjectid, serieid, name, minconsumption, maxconsumption, 
                        price, reservedtotables, prepaidcards, entryprice, internalconsumption, entrypriceasconsumption, 
                        opentablesonce, initializedcardsonly, active, documentGuid, serieType, closeOnDayClose
                      )
                      values
                      (
                        @p_sessiondate, @p_salezoneareaobjectid, @p_serieid, @p_name, @p_minconsumption, @p_maxconsumption, 
                        @p_price, @p_reservedtotables, @p_prepaidcards, @p_entryprice, @p_internalconsumption, @p_entrypriceasconsumption, 
                        @p_opentablesonce, @p_initializedcardsonly, @p_active, @p_documentGuid, @p_serieType, @p_closeOnDayClose
                      )";

            try
            {
                pars[0] = new SqliteParameter("@p_sessiondate", sessionDate);
                pars[1] = new SqliteParameter("@p_salezoneareaobjectid", saleZoneAreaObjectId);
                pars[2] = new SqliteParameter("@p_serieid", serie.Id);
                pars[3] = new SqliteParameter("@p_name", serie.Name);
                pars[4] = new SqliteParameter("@p_minconsumption", serie.MinConsumption);
                pars[5] = new SqliteParameter("@p_maxconsumption", serie.MaxConsumption);
                pars[6] = new SqliteParameter("@p_price", serie.Price);
                pars[7] = new SqliteParameter("@p_reservedtotables", serie.ReservedToTables);
                pars[8] = new SqliteParameter("@p_prepaidcards", serie.PrepaidCards);
                pars[9] = new SqliteParameter("@p_entryprice", serie.EntryPrice);
                pars[10] = new SqliteParameter("@p_internalconsumption", serie.InternalConsumption);
                pars[11] = new SqliteParameter("@p_entrypriceasconsumption", serie.EntryPriceAsConsumption);
                pars[12] = new SqliteParameter("@p_opentablesonce", serie.OpenTablesOnce);
                pars[13] = new SqliteParameter("@p_initializedcardsonly", serie.InitializedCardsOnly);
                pars[14] = new SqliteParameter("@p_active", serie.Active);
                pars[15] = new SqliteParameter("@p_documentGuid", documentGuid);
                // SerieType is passed as the enum value itself, and the provider decides how it is
                // stored.
                pars[16] = new SqliteParameter("@p_serieType", serie.SerieType);
                pars[17] = new SqliteParameter("@p_closeOnDayClose", serie.CloseOnDayClose);
                this.ExecuteCommand(sqlStr, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Returns the distinct action keys granted to a user group. The HashSet drops duplicate
        /// keys. When the group has no rows, or GetDataTable returns null, the result is an empty
        /// set, never null.
        /// </summary>
        public HashSet<string> SelectUserActions(int UserGroupId)
        {
            HashSet<string> actions = new HashSet<string>();

            SqliteParameter[] parameters = new SqliteParameter[1];

            DataTable dataTable;

            string commandText = "Select ActionKey From usersactionsconfig Where GroupId = @p_groupId;";

            parameters[0] = new SqliteParameter("@p_groupId", UserGroupId);

            dataTable = GetDataTable(commandText, parameters);

            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // ToString on a DBNull ActionKey gives an empty string, which then becomes one
                    // member of the set.
                    actions.Add(row["ActionKey"].ToString());
                }
            }

            return actions;
        }

        /// <summary>
        ///   Delete a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountDelete(SeriesDiscountBE item) {
            // Only Id is used. The other fields of the entity are ignored.
            SqliteParameter[] pars = new SqliteParameter[1];

            string cmd =
            " Delete from SeriesDiscount " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        ///   Insert a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountInsert(SeriesDiscountBE item) {
            // The placeholder is spelled @p_startSeri, and the parameter name below must keep
            // exactly that spelling. Matching it to the column name in only one place would leave
            // the placeholder unbound.
            SqliteParameter[] pars = new SqliteParameter[18];

            string cmd =
            " Insert into SeriesDiscount( " +
            "   Id, " +
            "   Name, " +
            "   StartSerie, " +
            "   EndSerie, " +
            "   MinConsumption, " +
            "   MaxConsumption, " +
            "   Price, " +
            "   Observation, " +
            "   ReservedToTables, " +
            "   PrepaidCards, " +
            "   EntryPrice, " +
            "   InternalConsumption, " +
            "   EntryPriceAsConsumption, " +
            "   OpenTablesOnce, " +
            "   InitializedCardsOnly, " +
            "   Active, " +
            "   SerieType, " +
            "   CloseOnDayClose " +
            ")" +
            "values( " +
            "   @p_id, " +
            "   @p_name, " +
            "   @p_startSeri, " +
            "   @p_endSerie, " +
            "   @p_minConsumption, " +
            "   @p_maxConsumption, " +
            "   @p_price, " +
            "   @p_observation, " +
            "   @p_reservedToTables, " +
            "   @p_prepaidCards, " +
            "   @p_entryPrice, " +
            "   @p_internalConsumption, " +
            "   @p_entryPriceAsConsumption, " +
            "   @p_openTablesOnce, " +
            "   @p_initializedCardsOnly, " +
            "   @p_active, " +
            "   @p_serieType, " +
            "   @p_closeOnDayClose" +
            ");";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);
                pars[1] = new SqliteParameter("@p_name", item.Name);
                pars[2] = new SqliteParameter("@p_startSeri", item.StartSerie);
                pars[3] = new SqliteParameter("@p_endSerie", item.EndSerie);
                pars[4] = new SqliteParameter("@p_minConsumption", item.MinConsumption);
                pars[5] = new SqliteParameter("@p_maxConsumption", item.MaxConsumption);
                pars[6] = new SqliteParameter("@p_price", item.Price);
                pars[7] = new SqliteParameter("@p_observation", item.Observation);
                pars[8] = new SqliteParameter("@p_reservedToTables", item.ReservedToTables);
                pars[9] = new SqliteParameter("@p_prepaidCards", item.PrepaidCards);
                pars[10] = new SqliteParameter("@p_entryPrice", item.EntryPrice);
                pars[11] = new SqliteParameter("@p_internalConsumption", item.InternalConsumption);
                pars[12] = new SqliteParameter("@p_entryPriceAsConsumption", item.EntryPriceAsConsumption);
                pars[13] = new SqliteParameter("@p_openTablesOnce", item.OpenTablesOnce);
                pars[14] = new SqliteParameter("@p_initializedCardsOnly", item.InitializedCardsOnly);
                pars[15] = new SqliteParameter("@p_active", item.Active);
                // SerieType is stored as its integer value, and the select casts that integer back
                // to the enum.
                pars[16] = new SqliteParameter("@p_serieType", (int)item.SerieType);
                pars[17] = new SqliteParameter("@p_closeOnDayClose", item.CloseOnDayClose);


                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        /// <summary>
        ///   Select a row from the SeriesDiscount table.
        /// </summary>
        /// <returns>SeriesDiscount data entity</returns>
        public SeriesDiscountBE SeriesDiscountSelect(int Id) {
            SeriesDiscountBE ret;
            DataRow dr;
            SqliteParameter[] pars = new SqliteParameter[1];

            string cmd =
            " Select " +
            "     Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose " +
            " From SeriesDiscount " +
            " Where " +
            "    Id = @p_id;";

            try {
                pars[0] = new SqliteParameter("@p_id", Id);

                dr = GetDataRow(cmd, pars);
                if (dr != null) {
                    ret = new SeriesDiscountBE();
                    ret.Id = Id;
                    if (!dr.IsNull("Name")) {
                        ret.Name = dr["Name"].ToString();
                    }
                    if (!dr.IsNull("StartSerie")) {
                        ret.StartSerie = Convert.ToInt32(dr["StartSerie"].ToString());
                    }
                    if (!dr.IsNull("EndSerie")) {
                        ret.EndSerie = Convert.ToInt32(dr["EndSerie"].ToString());
                    }
                    if (!dr.IsNull("MinConsumption")) {
                        // Consumption limits and the entry price are read as decimals through
                        // StringUtils. Price, however, is read as a whole number.
                        ret.MinConsumption = StringUtils.StringToDecimal(dr["MinConsumption"].ToString());
                    }
                    if (!dr.IsNull("MaxConsumption")) {
                        ret.MaxConsumption = StringUtils.StringToDecimal(dr["MaxConsumption"].ToString());
                    }
                    if (!dr.IsNull("Price")) {
                        ret.Price = Convert.ToInt32(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Observation")) {
                        ret.Observation = dr["Observation"].ToString();
                    }
                    if (!dr.IsNull("EntryPrice")) {
                        ret.EntryPrice = StringUtils.StringToDecimal(dr["EntryPrice"].ToString());
                    }

                    // These two flags are reset to false first, so they end up false whenever the
                    // column is NULL or its text does not parse.
                    ret.ReservedToTables = false;
                    ret.PrepaidCards = false;
                    // bool.TryParse accepts only the text "True" or "False", in any case. Any
                    // other text, such as a digit, leaves the flag false.
                    bool bret = false;
                    if (!dr.IsNull("ReservedToTables") && bool.TryParse(dr["ReservedToTables"].ToString(), out bret)) {
                        ret.ReservedToTables = bret;
                    }
                    // bret is reset before each parse. TryParse sets it to false on failure
                    // anyway, so the reset only makes the starting state explicit.
                    bret = false;
                    if (!dr.IsNull("PrepaidCards") && bool.TryParse(dr["PrepaidCards"].ToString(), out bret)) {
                        ret.PrepaidCards = bret;
                    }

                    bret = false;
                    if (!dr.IsNull("InternalConsumption") && bool.TryParse(dr["InternalConsumption"].ToString(), out bret)) {
                        ret.InternalConsumption = bret;
                    }
                    bret = false;
                    if (!dr.IsNull("EntryPriceAsConsumption") && bool.TryParse(dr["EntryPriceAsConsumption"].ToString(), out bret)) {
                        ret.EntryPriceAsConsumption = bret;
                    }

                    bret = false;
                    if (!dr.IsNull("OpenTablesOnce") && bool.TryParse(dr["OpenTablesOnce"].ToString(), out bret)) {
                        ret.OpenTablesOnce = bret;
                    }

                    bret = false;
                    if (!dr.IsNull("InitializedCardsOnly") && bool.TryParse(dr["InitializedCardsOnly"].ToString(), out bret)) {
                        ret.InitializedCardsOnly = bret;
                    }

                    bret = false;
                    if (!dr.IsNull("Active") && bool.TryParse(dr["Active"].ToString(), out bret)) {
                        ret.Active = bret;
                    }

                    // Unlike the other columns, SerieType is converted without a NULL check, so
                    // this line relies on the column always holding a number.
                    ret.SerieType = (SeriesDiscountType)Convert.ToInt32(dr["SerieType"].ToString());

                    bret = false;
                    if (!dr.IsNull("CloseOnDayClose") && bool.TryParse(dr["CloseOnDayClose"].ToString(), out bret)) {
                        ret.CloseOnDayClose = bret;
                    }

                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        ///   Update a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountUpdate(SeriesDiscountBE item) {
            SqliteParameter[] pars = new SqliteParameter[18];

            // Id appears only in the WHERE clause, so an update never changes the key. The array
            // still holds 18 entries because @p_id is bound too.
            string cmd =
            " Update SeriesDiscount " +
            " Set  " +
            "     Name = @p_name,  " +
            "     StartSerie = @p_startSeri,  " +
            "     EndSerie = @p_endSerie,  " +
            "     MinConsumption = @p_minConsumption,  " +
            "     MaxConsumption = @p_maxConsumption,  " +
            "     Price = @p_price,  " +
            "     Observation = @p_observation,  " +
            "     ReservedToTables = @p_reservedToTables,  " +
            "     PrepaidCards = @p_prepaidCards,  " +
            "     EntryPrice = @p_entryPrice,  " +
            "     InternalConsumption = @p_internalConsumption,  " +
            "     EntryPriceAsConsumption = @p_entryPriceAsConsumption,  " +
            "     OpenTablesOnce = @p_openTablesOnce,  " +
            "     InitializedCardsOnly = @p_initializedCardsOnly,  " +
            "     Active = @p_active,  " +
            "     SerieType = @p_serieType,  " +
            "     CloseOnDayClose = @p_closeOnDayClose" +
            " Where  " +
            "     Id = @p_id;";

            int ret;
            try {
                pars[0] = new SqliteParameter("@p_id", item.Id);
                pars[1] = new SqliteParameter("@p_name", item.Name);
                pars[2] = new SqliteParameter("@p_startSeri", item.StartSerie);
                pars[3] = new SqliteParameter("@p_endSerie", item.EndSerie);
                pars[4] = new SqliteParameter("@p_minConsumption", item.MinConsumption);
                pars[5] = new SqliteParameter("@p_maxConsumption", item.MaxConsumption);
                pars[6] = new SqliteParameter("@p_price", item.Price);
                pars[7] = new SqliteParameter("@p_observation", item.Observation);
                pars[8] = new SqliteParameter("@p_reservedToTables", item.ReservedToTables);
                pars[9] = new SqliteParameter("@p_prepaidCards", item.PrepaidCards);
                pars[10] = new SqliteParameter("@p_entryPrice", item.EntryPrice);
                pars[11] = new SqliteParameter("@p_internalConsumption", item.InternalConsumption);
                pars[12] = new SqliteParameter("@p_entryPriceAsConsumption", item.EntryPriceAsConsumption);
                pars[13] = new SqliteParameter("@p_openTablesOnce", item.OpenTablesOnce);
                pars[14] = new SqliteParameter("@p_initializedCardsOnly", item.InitializedCardsOnly);
                pars[15] = new SqliteParameter("@p_active", item.Active);
                pars[16] = new SqliteParameter("@p_serieType", (int)item.SerieType);
                pars[17] = new SqliteParameter("@p_closeOnDayClose", item.CloseOnDayClose);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }

        public int TerminalSyncDelete(TerminalSyncBE item)
        {
            SqliteParameter[] parameters = new SqliteParameter[2];

            // Removes every row with this terminal and flag, which can be more than one if
            // duplicates were inserted.
            const string cmdTextDelete = /*sql*/@"
                Delete from TerminalSync
                    Where        TerminalId = @p_terminal and Flag = @p_flag;";
            try
            {
				parameters[0] = new SqliteParameter("@p_terminal", item.Terminal);				
				parameters[1] = new SqliteParameter("@p_flag", item.Flag);				
                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int TerminalSyncInsert(TerminalSyncBE item)
        {

            SqliteParameter[] parameters = new SqliteParameter[3];

            // Each call adds a new row; nothing here stops a second row with the same TerminalId
            // and Flag.
            const string cmdTextInsert = /*sql*/@"
                Insert into TerminalSync
                    (    TerminalId, Flag, SyncStamp)
                    values
                    (    @p_terminal, @p_flag, @p_syncStamp);";


            try
            {
				parameters[0] = new SqliteParameter("@p_terminal", item.Terminal);
				parameters[1] = new SqliteParameter("@p_flag",    item.Flag);
				// SyncStamp is always set to the current local time, never taken from the item.
				parameters[2] = new SqliteParameter("@p_syncStamp", DateTime.Now);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public TerminalSyncBE TerminalSyncSelect(int terminal, string flag)
        {

            // SyncStamp is not read, so the returned item carries no timestamp.
            const string cmdText = /*sql*/@"
                    Select         Id, TerminalId, Flag
                    From TerminalSync
                    Where        TerminalId = @p_terminal and Flag = @p_flag;";
            try
            {

                SqliteParameter[] parameters = new SqliteParameter[2];
                parameters[0] = new SqliteParameter("@p_terminal", terminal);                
                parameters[1] = new SqliteParameter("@p_flag",    flag);

                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    TerminalSyncBE item = new TerminalSyncBE();
                    // Terminal and Flag are echoed from the arguments. Only Id is taken from the
                    // row.
                    item.Flag = flag;
                    item.Terminal = terminal;
                    if (!dr.IsNull("Id"))
                    {
                        item.Id = Convert.ToInt32(dr["Id"].ToString());	
                    }
                    return item;
                }
                else return null;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int TerminalSyncUpdate(TerminalSyncBE item)
        {

            SqliteParameter[] parameters = new SqliteParameter[4];

            // Keyed by Id, while delete and select key on TerminalId plus Flag. A caller that has
            // only those two values must select first to get the Id.
            const string cmdTextUpdate = /*sql*/@"
                Update TerminalSync
                    Set         TerminalId = @p_terminal,        SyncStamp = @p_syncStamp,        Flag = @p_flag
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new SqliteParameter("@p_id", item.Id);
				parameters[1] = new SqliteParameter("@p_terminal", item.Terminal);
				parameters[2] = new SqliteParameter("@p_flag",    item.Flag);
				parameters[3] = new SqliteParameter("@p_syncStamp", DateTime.Now);

                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

		/// <summary>
		/// Deletes by Id only; the other fields of the entity are not used. The value returned is
		/// whatever ExecuteCommand reports for the statement.
		/// </summary>
		public int UserActionConfigDelete (UserActionConfigBE userActionConfig)
		{
			SqliteParameter[] p = new SqliteParameter[1];
			string sql = "Delete from UsersActionsConfig " +
			
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", userActionConfig.Id);
				
				return this.ExecuteCommand (sql, p);
			}
			catch (Exception ex) 
			{
				// Each failure is written to the log here before it goes back to the caller, so
				// callers should not log the same exception again.
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				// The finally block runs on both success and failure. Clearing the local reference
				// has no effect on the value already returned.
				p = null;
			}
		}

        /// <summary>
        /// Grants one action to a user group with an Id supplied by the caller. SelectUserActions
        /// reads these rows back by GroupId and returns ActionKey only.
        /// </summary>
        public int UserActionConfigInsert(UserActionConfigBE userActionConfig)
        {
            const string commandText = @"Insert into UsersActionsConfig(

                                        Id, GroupId, ActionId, ActionKey
                                        )
                                        values(

                                        @p_id, @p_groupId, @p_actionId, @p_actionKey
                                        );";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new SqliteParameter("@p_id", userActionConfig.Id),
                                         new SqliteParameter("@p_groupId", userActionConfig.GroupId),
                                         new SqliteParameter("@p_actionId", userActionConfig.ActionId),
                                         new SqliteParameter("@p_actionKey", userActionConfig.ActionKey)
                                     };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

		/// <summary>
		/// Returns null when no row has this Id. Id is taken from the argument, not from the row. A
		/// NULL column leaves that property at the entity's default value.
		/// </summary>
		public UserActionConfigBE UserActionConfigSelect (int userActionConfigId)
		{
			UserActionConfigBE result;
			SqliteParameter[] p = new SqliteParameter[1];
			DataRow row;

			string sql = "Select " +
			             "        GroupId, ActionId, ActionKey " +
			             "  From UsersActionsConfig " +
			             "  Where        Id = @p_id;";
			
			try 
			{
				p[0] = new SqliteParameter("@p_id", userActionConfigId);
				
				row = this.GetDataRow(sql, p);
				
				if (row != null) 
				{
					result = new UserActionConfigBE();
					result.Id = userActionConfigId;
					// The value goes through ToString before the int conversion, so any column
					// type whose text form is an integer is accepted. Non-numeric text throws
					// FormatException, which is logged and rethrown below.
					if (!row.IsNull("GroupId")) result.GroupId = Convert.ToInt32(row["GroupId"].ToString());
					if (!row.IsNull("ActionId")) result.ActionId = Convert.ToInt32(row["ActionId"].ToString());
					if (!row.IsNull("ActionKey")) result.ActionKey = row["ActionKey"].ToString();
					
					return result;
				} else return null;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				throw ex;
			}
			finally 
			{
				p = null;
			}
		}

        /// <summary>
        /// Rewrites the group, action and key of the row with this Id. A missing Id changes
        /// nothing.
        /// </summary>
        public int UserActionConfigUpdate(UserActionConfigBE userActionConfig)
        {
            const string commandText = @"Update UsersActionsConfig
                                    Set 
                                        GroupId = @p_groupId, ActionId = @p_actionId, ActionKey = @p_actionKey 
                                    Where 
                                        Id = @p_id;";

            int result;

            try
            {
                var parameters = new[]
                                     {

                                         new SqliteParameter("@p_id", userActionConfig.Id),
                                         new SqliteParameter("@p_groupId", userActionConfig.GroupId),
                                         new SqliteParameter("@p_actionId", userActionConfig.ActionId),
                                         new SqliteParameter("@p_actionKey", userActionConfig.ActionKey)
                                     };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// True when at least one Users row has this Id.
        /// </summary>
        public bool UserAlreadyExists(int userId)
        {
            const string commandText = "Select Count(Id) as Counter from Users where Id = @p_userId;";

            try
            {
                var parameters = new[] { new SqliteParameter("@p_userId", userId) };

                var row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    int count;

                    // If Counter does not parse, count stays 0 and the method answers false.
                    int.TryParse(row["Counter"].ToString(), out count);

                    bool exists = (count > 0 ? true : false);

                    return exists;
                }
                else return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // This rethrow keeps the original stack trace, unlike the "throw ex" used
                // elsewhere in this class.
                throw;
            }
        }

        /// <summary>Deletes a existing line in UsersGroups table.</summary>
        public Int32 UserGroupDelete(UserGroupBE userGroup)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];

            string sqlCommand = @"Delete from UsersGroups
    Where
        Id = @p_id;";

            try
            {
                var extraPro = new RalnoRa.Data.Providers.ExtendableObjectDataProvider<UserGroupBE>();
                // Extra data is removed before the group row. If the delete then fails, the group
                // remains without its extra data.
                extraPro.Delete(userGroup);

                parameters[0] = new SqliteParameter("@p_id", userGroup.Id);

                return ExecuteCommand(sqlCommand, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        ///<summary>Selects a existing line in UsersGroups table.</summary>
        public UserGroupBE UserGroupSelect(int userGroupId)
        {
            // Returns null when no group has this Id.
            UserGroupBE userGroup;
            DataRow dr;

            SqliteParameter[] parameters = new SqliteParameter[1];

            string sqlCommand = @"Select 
        Description
    From UsersGroups
    Where
        Id = @p_id;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", userGroupId);

                dr = GetDataRow(sqlCommand, parameters);

                // Only Description is read from the row. The Id is copied from the argument.
                if (dr != null)
                {
                    userGroup = new UserGroupBE();
                    userGroup.Id = userGroupId;

                    if (!dr.IsNull("Description"))
                    {
                        userGroup.Description = dr["Description"].ToString();
                    }

                    return userGroup;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

		/// <summary>
		/// Writes the scheduler resource (when enabled), the extendable data and then the Users
		/// row, in that order. The return value is whatever ExecuteCommand reports for the insert.
		/// </summary>
		public int UserInsert(UserBE user)
		{
			// The array size must equal the number of placeholders in the statement (70). A new
			// column needs both a placeholder and a slot here.
			SqliteParameter[] myParms = new SqliteParameter[70];

			// Id is inserted explicitly, so the caller must supply a unique user Id before
			// calling.
			string sqlComm = "Insert into Users(" +
				"    Id, GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, City, State, Country, Vat, BI, LastSale, Limits, Commission," +
				"BirthDate, Phone, MobilePhone, Email, Obs, RegisterChange, RegisterCancel, Transfers, Supervisor, OpenDrawer, Discount, CloseAccount, PartialPayments, ImagePath, LastLogin, Logins, ChangePassword, " +
				"    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, " +
				"    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, " +
				"    SContaPrinterId, FContaPrinterId, Navigate, Manager, MaxDiscount, SalesKeyId, DeliveryMan, SyncStamp, InternalConsumption, ICCustomerKeyId, StartupPasswordRequest, IsAdmin, PictureId, ThumbId, SchedulerResource, IsPublicRelations, SchedulerOwnEvents " +
				" )" +
				"values(" +
				"    @p_id, @p_groupId, @p_name, @p_password, @p_defaultSerieId, @p_defaultDocumentTypeId, @p_address, @p_postalcode, @p_city, @p_state, @p_country, @p_vat, @p_bi, @p_lastSale, @p_limits, @p_commission," +
				"@p_birthDate, @p_phone, @p_mobilePhone, @p_email, @p_obs, @p_registerChange, @p_registerCancel, @p_transfers, @p_supervisor, @p_openDrawer, @p_discount, @p_closeAccount, @p_partialPayments, @p_imagePath, @p_lastLogin, @p_logins, @p_changePassword, " +
				"    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, " +
				"    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, " +
				"    @p_sContaPrinterId, @p_fContaPrinterId, @p_navigate, @p_manager, @p_maxDiscount, @p_salesKeyId, @p_deliveryMan, @p_syncStamp, @p_internalConsumption, @p_icCustomerKeyId, @p_startupPasswordRequest, @p_isAdmin, @p_pictureId, @p_thumbid, @p_schedulerResource, @p_isPublicRelations, @p_schedulerOwnEvents " +
				" );";

			try
			{
				int i;
				// Parameters are not filled in column order, for example Address sits at slot 4
				// but is the seventh column. Binding relies on the parameter names, so a rename on
				// either side must be made in both places.
				myParms[0] = new SqliteParameter("@p_Id", user.Id);
				myParms[1] = new SqliteParameter("@p_GroupId", user.GroupId);
				myParms[2] = new SqliteParameter("@p_Name", user.Name);
				myParms[3] = new SqliteParameter("@p_Password", user.Password);
				myParms[4] = new SqliteParameter("@p_Address", user.Address);
				myParms[5] = new SqliteParameter("@p_PostalCode", user.PostalCode);
				myParms[6] = new SqliteParameter("@p_Vat", user.Vat);
				myParms[7] = new SqliteParameter("@p_BI", user.BI);
				myParms[8] = new SqliteParameter("@p_LastSale", user.LastSale);
				myParms[9] = new SqliteParameter("@p_Limits", user.Limits);
				myParms[10] = new SqliteParameter("@p_Commission", user.Commission);
				myParms[11] = new SqliteParameter("@p_BirthDate", user.BirthDate);
				myParms[12] = new SqliteParameter("@p_Phone", user.Phone);
				myParms[13] = new SqliteParameter("@p_MobilePhone", user.MobilePhone);
				myParms[14] = new SqliteParameter("@p_Email", user.Email);
				myParms[15] = new SqliteParameter("@p_Obs", user.Obs);
				myParms[16] = new SqliteParameter("@p_DefaultSerieId", user.DefaultSerieId);
				myParms[17] = new SqliteParameter("@p_RegisterChange", user.RegisterChange);
				myParms[18] = new SqliteParameter("@p_RegisterCancel", user.RegisterCancel);
				myParms[19] = new SqliteParameter("@p_Country", user.Country);
				myParms[20] = new SqliteParameter("@p_City", user.City);
				myParms[21] = new SqliteParameter("@p_State", user.State);
				myParms[22] = new SqliteParameter("@p_Transfers", user.Transfers);
				myParms[23] = new SqliteParameter("@p_Supervisor", user.Supervisor);
				myParms[24] = new SqliteParameter("@p_OpenDrawer", user.OpenDrawer);
				myParms[25] = new SqliteParameter("@p_Discount", user.Discount);
				myParms[26] = new SqliteParameter("@p_CloseAccount", user.CloseAccount);
				myParms[27] = new SqliteParameter("@p_PartialPayments", user.PartialPayments);
				myParms[28] = new SqliteParameter("@p_ImagePath", user.ImagePath);
				myParms[29] = new SqliteParameter("@p_LastLogin", user.LastLogin);
				myParms[30] = new SqliteParameter("@p_Logins", user.Logins);
				myParms[31] = new SqliteParameter("@p_ChangePassword", user.ChangePassword);
				myParms[32] = new SqliteParameter("@p_XPrinter1", user.XPrinter1);
				myParms[33] = new SqliteParameter("@p_XPrinter2", user.XPrinter2);
				myParms[34] = new SqliteParameter("@p_XPrinter3", user.XPrinter3);
				myParms[35] = new SqliteParameter("@p_XPrinter4", user.XPrinter4);
				myParms[36] = new SqliteParameter("@p_XPrinter5", user.XPrinter5);
				myParms[37] = new SqliteParameter("@p_XPrinter6", user.XPrinter6);
				myParms[38] = new SqliteParameter("@p_XPrinter7", user.XPrinter7);
				myParms[39] = new SqliteParameter("@p_XPrinter8", user.XPrinter8);
				myParms[40] = new SqliteParameter("@p_XPrinter9", user.XPrinter9);
				myParms[41] = new SqliteParameter("@p_XPrinter10", user.XPrinter10);
				myParms[42] = new SqliteParameter("@p_XPrinter11", user.XPrinter11);
				myParms[43] = new SqliteParameter("@p_XPrinter12", user.XPrinter12);
				myParms[44] = new SqliteParameter("@p_XPrinter13", user.XPrinter13);
				myParms[45] = new SqliteParameter("@p_XPrinter14", user.XPrinter14);
				myParms[46] = new SqliteParameter("@p_XPrinter15", user.XPrinter15);
				myParms[47] = new SqliteParameter("@p_XPrinter16", user.XPrinter16);
				myParms[48] = new SqliteParameter("@p_XPrinter17", user.XPrinter17);
				myParms[49] = new SqliteParameter("@p_XPrinter18", user.XPrinter18);
				myParms[50] = new SqliteParameter("@p_XPrinter19", user.XPrinter19);
				myParms[51] = new SqliteParameter("@p_XPrinter20", user.XPrinter20);
				myParms[52] = new SqliteParameter("@p_SContaPrinterId", user.SContaPrinterId);
				myParms[53] = new SqliteParameter("@p_FContaPrinterId", user.FContaPrinterId);
				myParms[54] = new SqliteParameter("@p_DefaultDocumentTypeId", user.DefaultDocumentTypeId);
				myParms[55] = new SqliteParameter("@p_Navigate", user.Navigate);
				myParms[56] = new SqliteParameter("@p_Manager", user.Manager);
				myParms[57] = new SqliteParameter("@p_MaxDiscount", user.MaxDiscount);
				myParms[58] = new SqliteParameter("@p_salesKeyId", user.SalesKeyId);
				myParms[59] = new SqliteParameter("@p_deliveryMan", user.DeliveryMan);
				// SyncStamp always takes the local clock at save time. Any SyncStamp on the object
				// is not written.
				myParms[60] = new SqliteParameter("@p_syncStamp", DateTime.Now);
				myParms[61] = new SqliteParameter("@p_internalConsumption", user.InternalConsumption);
				myParms[62] = new SqliteParameter("@p_icCustomerKeyId", user.ICCustomerKeyId);
				myParms[63] = new SqliteParameter("@p_startupPasswordRequest", user.StartupPasswordRequest);
				myParms[64] = new SqliteParameter("@p_isAdmin", user.IsAdmin);
				// The Guids go as text, as UserUpdate sends them and UserSelect reads them (a Guid parameter is stored as a blob).
				myParms[65] = new SqliteParameter("@p_pictureId", user.PictureId.ToString());
				myParms[66] = new SqliteParameter("@p_thumbId", user.ThumbId.ToString());
				myParms[67] = new SqliteParameter("@p_schedulerResource", user.SchedulerResource.ToString());
				myParms[68] = new SqliteParameter("@p_isPublicRelations", user.IsPublicRelations);
				myParms[69] = new SqliteParameter("@p_schedulerOwnEvents", user.SchedulerOwnEvents);
				
				// The scheduler resource is only created for users flagged as scheduler resources.
				// Its key comes from user.SchedulerResource, which is also stored in the Users
				// row.
				if(user.IsSchedulerResource)
				{
					// This runs before the Users insert, so if the insert throws, the scheduler
					// resource written here has already been written.
					new SchedulerResourceProvider().InsertSchedulerResource(user.SchedulerResource, user.Name, user.ThumbId, typeof(UserBE));
				}

				// The extendable data is saved before the Users row exists. Any dependency on the
				// row must not be added to that save without changing this order.
				new ExtendableObjectDataProvider<UserBE>().Save(user,false);

				// ExecuteCommand runs last, so a failure here is the only one that comes after the
				// other two writes.
				i = ExecuteCommand(sqlComm, myParms);
				return i;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

        /// <summary>
        /// Loads one user by id and returns null when no row matches. Text columns that are NULL
        /// become empty strings, numbers become 0, and dates become 1900-01-01. Any conversion
        /// error is logged and rethrown.
        /// </summary>
        public UserBE UserSelect(int userId)
        {
            // The flag and printer columns are wrapped in ifnull(...,0) and cast as signed, so a
            // NULL comes back as 0 and each flag arrives as an integer. StartupPasswordRequest,
            // SchedulerOwnEvents, IsPublicRelations and the Guid columns are not wrapped, so they
            // can still be NULL.
            const string commandText = @"Select

                                            GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, City, State, Country, Vat, BI, LastSale, Limits, Commission, BirthDate, Phone, MobilePhone, Email, Obs,
                                            
                                            cast(ifnull(RegisterChange,0) as signed) as RegisterChange, cast(ifnull(RegisterCancel,0) as signed) as RegisterCancel, cast(ifnull(Transfers,0)as signed) as Transfers, cast(ifnull(Supervisor,0)as signed) as Supervisor, cast(ifnull(OpenDrawer,0)as signed) as OpenDrawer, cast(ifnull(Discount,0)as signed) as Discount, cast(ifnull(CloseAccount,0)as signed) as CloseAccount, cast(ifnull(PartialPayments,0)as signed) as PartialPayments, 
                                            
                                            ImagePath, LastLogin, Logins, ChangePassword, 
                                            
                                            cast(ifnull(XPrinter1,0)as signed) as XPrinter1, cast(ifnull(XPrinter2,0)as signed) as XPrinter2, cast(ifnull(XPrinter3,0)as signed) as XPrinter3, cast(ifnull(XPrinter4,0)as signed) as XPrinter4, cast(ifnull(XPrinter5,0)as signed) as XPrinter5, cast(ifnull(XPrinter6,0)as signed) as XPrinter6, cast(ifnull(XPrinter7,0)as signed) as XPrinter7, cast(ifnull(XPrinter8,0)as signed) as XPrinter8, cast(ifnull(XPrinter9,0)as signed) as XPrinter9, cast(ifnull(XPrinter10,0) as signed) as XPrinter10, 
                                            
                                            cast(ifnull(XPrinter11,0)as signed) as XPrinter11, cast(ifnull(XPrinter12,0)as signed) as XPrinter12, cast(ifnull(XPrinter13,0)as signed) as XPrinter13, cast(ifnull(XPrinter14,0)as signed) as XPrinter14, cast(ifnull(XPrinter15,0)as signed) as XPrinter15, cast(ifnull(XPrinter16,0)as signed) as XPrinter16, cast(ifnull(XPrinter17,0)as signed) as XPrinter17, cast(ifnull(XPrinter18,0)as signed) as XPrinter18, cast(ifnull(XPrinter19,0)as signed) as XPrinter19, cast(ifnull(XPrinter20,0)as signed) as XPrinter20, 
                                            
                                            cast(ifnull(SContaPrinterId,0)as signed) as SContaPrinterId, cast(ifnull(FContaPrinterId,0)as signed) as FContaPrinterId, cast(ifnull(Navigate,0)as signed) as Navigate, cast(ifnull(Manager, 0)as signed) as Manager, cast(ifnull(MaxDiscount,0)as signed) as MaxDiscount, ifnull(SalesKeyId,'') as SalesKeyId, cast(ifnull(DeliveryMan, 0)as signed) as DeliveryMan, SyncStamp, 
                                            
                                            cast(ifnull(InternalConsumption,0) as signed) as InternalConsumption, ifnull(ICCustomerKeyId,'') as ICCustomerKeyId, StartupPasswordRequest, cast(ifnull(IsAdmin,0)as signed) as IsAdmin, PictureId, ThumbId, SchedulerResource, cast(IsPublicRelations as signed) as IsPublicRelations, SchedulerOwnEvents 

                                            From Users 
                                            
                                           Where
                                                Id = @p_id;";

            DataRow row = null;
            UserBE userBE = null;

            try
            {
                var parameters = new[]
                                     {
                                         new SqliteParameter("@p_id", userId)
                                     };

                row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    userBE = new UserBE();
                    // Id comes from the argument rather than the row, since the query does not
                    // select it.
                    userBE.Id = userId;

                    // Convert.ToInt32 on the string form throws on non-numeric text. The catch
                    // logs and rethrows it, so one bad column fails the whole load.
                    if (!row.IsNull("GroupId")) userBE.GroupId = Convert.ToInt32(row["GroupId"].ToString());
                    else userBE.GroupId = 0;

                    if (!row.IsNull("Name")) userBE.Name = row["Name"].ToString();
                    else userBE.Name = string.Empty;

                    if (!row.IsNull("Password")) userBE.Password = row["Password"].ToString();
                    else userBE.Password = string.Empty;

                    if (!row.IsNull("Address")) userBE.Address = row["Address"].ToString();
                    else userBE.Address = string.Empty;

                    if (!row.IsNull("PostalCode")) userBE.PostalCode = row["PostalCode"].ToString();
                    else userBE.PostalCode = string.Empty;

                    if (!row.IsNull("Vat")) userBE.Vat = row["Vat"].ToString();
                    else userBE.Vat = string.Empty;

                    if (!row.IsNull("BI")) userBE.BI = Convert.ToInt32(row["BI"].ToString());
                    else userBE.BI = 0;

                    // 1900-01-01 stands in for a missing date. Callers comparing dates must treat
                    // it as "never" and not as a real day.
                    if (!row.IsNull("LastSale")) userBE.LastSale = Convert.ToDateTime(row["LastSale"].ToString());
                    else userBE.LastSale = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Limits")) userBE.Limits = StringUtils.StringToDecimal(row["Limits"].ToString());
                    else userBE.Limits = decimal.Zero;

                    if (!row.IsNull("Commission")) userBE.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                    else userBE.Commission = decimal.Zero;

                    if (!row.IsNull("BirthDate")) userBE.BirthDate = Convert.ToDateTime(row["BirthDate"].ToString());
                    else userBE.BirthDate = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Phone")) userBE.Phone = row["Phone"].ToString();
                    else userBE.Phone = string.Empty;

                    if (!row.IsNull("MobilePhone")) userBE.MobilePhone = row["MobilePhone"].ToString();
                    else userBE.MobilePhone = string.Empty;

                    if (!row.IsNull("Email")) userBE.Email = row["Email"].ToString();
                    else userBE.Email = string.Empty;

                    if (!row.IsNull("Obs")) userBE.Obs = row["Obs"].ToString();
                    else userBE.Obs = string.Empty;

                    if (!row.IsNull("DefaultSerieId")) userBE.DefaultSerieId = Convert.ToInt32(row["DefaultSerieId"].ToString());
                    else userBE.DefaultSerieId = 0;

                    // These flags have no else branch. When the column is NULL the property keeps
                    // whatever UserBE starts with. For the ifnull-wrapped columns that cannot
                    // happen, because the query already returns 0.
                    if (!row.IsNull("RegisterChange")) userBE.RegisterChange = DbUtil.GetBoolean(row["RegisterChange"]);
                    if (!row.IsNull("RegisterCancel")) userBE.RegisterCancel = DbUtil.GetBoolean(row["RegisterCancel"]);
                    if (!row.IsNull("Country")) userBE.Country = row["Country"].ToString();
                    else userBE.Country = string.Empty;

                    if (!row.IsNull("City")) userBE.City = row["City"].ToString();
                    else userBE.City = string.Empty;

                    if (!row.IsNull("State")) userBE.State = row["State"].ToString();
                    else userBE.State = string.Empty;

                    if (!row.IsNull("Transfers")) userBE.Transfers = DbUtil.GetBoolean(row["Transfers"]);
                    if (!row.IsNull("Supervisor")) userBE.Supervisor = DbUtil.GetBoolean(row["Supervisor"]);
                    if (!row.IsNull("OpenDrawer")) userBE.OpenDrawer = DbUtil.GetBoolean(row["OpenDrawer"]);
                    if (!row.IsNull("Discount")) userBE.Discount = DbUtil.GetBoolean(row["Discount"]);
                    if (!row.IsNull("CloseAccount")) userBE.CloseAccount = DbUtil.GetBoolean(row["CloseAccount"]);
                    if (!row.IsNull("PartialPayments")) userBE.PartialPayments = DbUtil.GetBoolean(row["PartialPayments"]);

                    if (!row.IsNull("ImagePath")) userBE.ImagePath = row["ImagePath"].ToString();
                    else userBE.ImagePath = string.Empty;

                    if (!row.IsNull("LastLogin")) userBE.LastLogin = Convert.ToDateTime(row["LastLogin"].ToString());
                    else userBE.LastLogin = new DateTime(1900, 01, 01);

                    if (!row.IsNull("Logins")) userBE.Logins = Convert.ToInt32(row["Logins"].ToString());
                    else userBE.Logins = 0;

                    if (!row.IsNull("ChangePassword")) userBE.ChangePassword = Convert.ToInt32(row["ChangePassword"].ToString());
                    else userBE.ChangePassword = 0;

                    if (!row.IsNull("XPrinter1")) userBE.XPrinter1 = DbUtil.GetBoolean(row["XPrinter1"]);
                    if (!row.IsNull("XPrinter2")) userBE.XPrinter2 = DbUtil.GetBoolean(row["XPrinter2"]);
                    if (!row.IsNull("XPrinter3")) userBE.XPrinter3 = DbUtil.GetBoolean(row["XPrinter3"]);
                    if (!row.IsNull("XPrinter4")) userBE.XPrinter4 = DbUtil.GetBoolean(row["XPrinter4"]);
                    if (!row.IsNull("XPrinter5")) userBE.XPrinter5 = DbUtil.GetBoolean(row["XPrinter5"]);
                    if (!row.IsNull("XPrinter6")) userBE.XPrinter6 = DbUtil.GetBoolean(row["XPrinter6"]);
                    if (!row.IsNull("XPrinter7")) userBE.XPrinter7 = DbUtil.GetBoolean(row["XPrinter7"]);
                    if (!row.IsNull("XPrinter8")) userBE.XPrinter8 = DbUtil.GetBoolean(row["XPrinter8"]);
                    if (!row.IsNull("XPrinter9")) userBE.XPrinter9 = DbUtil.GetBoolean(row["XPrinter9"]);
                    if (!row.IsNull("XPrinter10")) userBE.XPrinter10 = DbUtil.GetBoolean(row["XPrinter10"]);
                    if (!row.IsNull("XPrinter11")) userBE.XPrinter11 = DbUtil.GetBoolean(row["XPrinter11"]);
                    if (!row.IsNull("XPrinter12")) userBE.XPrinter12 = DbUtil.GetBoolean(row["XPrinter12"]);
                    if (!row.IsNull("XPrinter13")) userBE.XPrinter13 = DbUtil.GetBoolean(row["XPrinter13"]);
                    if (!row.IsNull("XPrinter14")) userBE.XPrinter14 = DbUtil.GetBoolean(row["XPrinter14"]);
                    if (!row.IsNull("XPrinter15")) userBE.XPrinter15 = DbUtil.GetBoolean(row["XPrinter15"]);
                    if (!row.IsNull("XPrinter16")) userBE.XPrinter16 = DbUtil.GetBoolean(row["XPrinter16"]);
                    if (!row.IsNull("XPrinter17")) userBE.XPrinter17 = DbUtil.GetBoolean(row["XPrinter17"]);
                    if (!row.IsNull("XPrinter18")) userBE.XPrinter18 = DbUtil.GetBoolean(row["XPrinter18"]);
                    if (!row.IsNull("XPrinter19")) userBE.XPrinter19 = DbUtil.GetBoolean(row["XPrinter19"]);
                    if (!row.IsNull("XPrinter20")) userBE.XPrinter20 = DbUtil.GetBoolean(row["XPrinter20"]);

                    if (!row.IsNull("SContaPrinterId")) userBE.SContaPrinterId = Convert.ToInt32(row["SContaPrinterId"].ToString());
                    else userBE.SContaPrinterId = 0;

                    if (!row.IsNull("FContaPrinterId")) userBE.FContaPrinterId = Convert.ToInt32(row["FContaPrinterId"].ToString());
                    else userBE.FContaPrinterId = 0;

                    if (!row.IsNull("DefaultDocumentTypeId")) userBE.DefaultDocumentTypeId = Convert.ToInt32(row["DefaultDocumentTypeId"].ToString());
                    else userBE.DefaultDocumentTypeId = 0;

                    if (!row.IsNull("Navigate")) userBE.Navigate = DbUtil.GetBoolean(row["Navigate"]);
                    if (!row.IsNull("Manager")) userBE.Manager = DbUtil.GetBoolean(row["Manager"]);

                    if (!row.IsNull("SalesKeyId")) userBE.SalesKeyId = row["SalesKeyId"].ToString();
                    else userBE.SalesKeyId = string.Empty;

                    if (!row.IsNull("DeliveryMan")) userBE.DeliveryMan = DbUtil.GetBoolean(row["DeliveryMan"]);
                    // MaxDiscount is cast as signed in the query, so any fractional part is gone
                    // before StringToDecimal sees it.
                    if (!row.IsNull("MaxDiscount")) userBE.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
                    else userBE.MaxDiscount = decimal.Zero;

                    // A missing SyncStamp defaults to the current local time, unlike the other
                    // dates, which fall back to 1900-01-01.
                    if (!row.IsNull("SyncStamp")) userBE.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
                    else userBE.SyncStamp = DateTime.Now;

                    if (!row.IsNull("InternalConsumption")) userBE.InternalConsumption = DbUtil.GetBoolean(row["InternalConsumption"]);
                    if (!row.IsNull("ICCustomerKeyId")) userBE.ICCustomerKeyId = row["ICCustomerKeyId"].ToString();
                    else userBE.ICCustomerKeyId = string.Empty;

                    // StartupPasswordRequest is selected raw, not through ifnull, so a NULL really
                    // does skip this assignment.
                    if (!row.IsNull("StartupPasswordRequest")) userBE.StartupPasswordRequest = DbUtil.GetBoolean(row["StartupPasswordRequest"]);
                    if (!row.IsNull("IsAdmin")) userBE.IsAdmin = DbUtil.GetBoolean(row["IsAdmin"]);
                    if (!row.IsNull("IsPublicRelations")) userBE.IsPublicRelations = DbUtil.GetBoolean(row["IsPublicRelations"]);
                    if (!row.IsNull("SchedulerOwnEvents")) userBE.SchedulerOwnEvents = DbUtil.GetBoolean(row["SchedulerOwnEvents"]);

                    // Group actions are loaded only for non-admins. For an admin, Actions stays as
                    // UserBE sets it, so permission checks must look at IsAdmin first. This needs
                    // GroupId already read above.
                    if (!userBE.IsAdmin)
                        userBE.Actions = SelectUserActions(userBE.GroupId);

                    // A Guid is built only from non-empty text. Text that is not in Guid form
                    // makes new Guid throw, and the whole load then fails through the catch.
                    if (!row.IsNull("PictureId") && !string.IsNullOrEmpty(row["PictureId"].ToString()))
                        userBE.PictureId = new Guid(row["PictureId"].ToString());

                    if (!row.IsNull("ThumbId") && !string.IsNullOrEmpty(row["ThumbId"].ToString()))
                        userBE.ThumbId = new Guid(row["ThumbId"].ToString());

                    if (!row.IsNull("SchedulerResource") && !string.IsNullOrEmpty(row["SchedulerResource"].ToString()))
                        userBE.SchedulerResource = new Guid(row["SchedulerResource"].ToString());
                }

                return userBE;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every user ordered by Id as a raw table. Column names match UserSelect's
        /// aliases, so readers of either share names. Commission is cast as signed here, so it
        /// comes back as a whole number, while UserSelect reads it uncast.
        /// </summary>
        public DataTable UserSelectAll()
        {
            DataTable dt = new DataTable();

            const string commandText = @"Select

                                            Id, GroupId, Name, Password, DefaultSerieId, DefaultDocumentTypeId, Address, PostalCode, Country, City, State, Vat, BI, LastSale, Limits, cast(ifnull(Commission,0)as signed) as Commission, BirthDate, Phone, MobilePhone, Email, Obs, cast(ifnull(RegisterChange,0)as signed) as RegisterChange, cast(ifnull(RegisterCancel,0)as signed) as RegisterCancel, cast(ifnull(Transfers,0)as signed) as Transfers, cast(ifnull(Supervisor,0)as signed) as Supervisor, cast(ifnull(OpenDrawer,0)as signed) as OpenDrawer, cast(ifnull(Discount,0)as signed) as Discount, cast(ifnull(CloseAccount,0) as signed) as CloseAccount, cast(ifnull(PartialPayments,0) as signed) as PartialPayments, 

                                            ImagePath, LastLogin, Logins, ChangePassword, 

                                            cast(ifnull(XPrinter1,0) as signed) as XPrinter1, cast(ifnull(XPrinter2,0)as signed) as XPrinter2, cast(ifnull(XPrinter3,0)as signed)as XPrinter3, cast(ifnull(XPrinter4,0)as signed) as XPrinter4, cast(ifnull(XPrinter5,0)as signed) as XPrinter5, cast(ifnull(XPrinter6,0)as signed) as XPrinter6, cast(ifnull(XPrinter7,0)as signed) as XPrinter7, cast(ifnull(XPrinter8,0)as signed) as XPrinter8, cast(ifnull(XPrinter9,0)as signed) as XPrinter9, cast(ifnull(XPrinter10,0)as signed) as XPrinter10, 

                                            cast(ifnull(XPrinter11,0) as signed) as XPrinter11, cast(ifnull(XPrinter12,0)as signed) as XPrinter12, cast(ifnull(XPrinter13,0)as signed) as XPrinter13, cast(ifnull(XPrinter14,0)as signed) as XPrinter14, cast(ifnull(XPrinter15,0)as signed) as XPrinter15, cast(ifnull(XPrinter16,0)as signed) as XPrinter16, cast(ifnull(XPrinter17,0)as signed) as XPrinter17, cast(ifnull(XPrinter18,0)as signed) as XPrinter18, cast(ifnull(XPrinter19,0)as signed) as XPrinter19, cast(ifnull(XPrinter20,0)as signed) as XPrinter20, 

                                            cast(ifnull(SContaPrinterId,0) as signed) as SContaPrinterId, cast(ifnull(FContaPrinterId,0)as signed) as FContaPrinterId, cast(ifnull(Navigate, 0)as signed) as Navigate, cast(ifnull(Manager, 0)as signed) as Manager, cast(ifnull(MaxDiscount, 0) as signed) as MaxDiscount, SalesKeyId,cast(ifnull(Deliveryman, 0)as signed) as DeliveryMan, 

                                            cast(ifnull(InternalConsumption,0) as signed) as InternalConsumption, ifnull(ICCustomerKeyId,'') as ICCustomerKeyId, StartupPasswordRequest, cast(ifnull(IsAdmin,0)as signed) as IsAdmin, PictureId, ThumbId, SchedulerResource, 

                                            cast(IsPublicRelations as signed) as IsPublicRelations, SchedulerOwnEvents From Users Order By Id ;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public int X64ConectionDelete(X64ConectionBE x64Conection)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];

            const string cmdTextDelete = /*sql*/@"
                Delete from X64Conections
                    Where        id = @p_id;";
            try
            {
				parameters[0] = new SqliteParameter("@p_id", x64Conection.Id);

                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int X64ConectionInsert(X64ConectionBE x64Conection)
        {

            SqliteParameter[] parameters = new SqliteParameter[4];

            // Id is not inserted, so the database assigns it. IsLoged is stored from the object as
            // given.
            const string cmdTextInsert = /*sql*/@"
                Insert into X64Conections
                    (    IDX64, IDSalesMan, IsLoged )
                    values
                    (    @p_iDX64, @p_iDSalesMan, @p_isLoged );";


            try
            {
				parameters[0] = new SqliteParameter("@p_id", x64Conection.Id);
				parameters[1] = new SqliteParameter("@p_iDX64", x64Conection.IDX64);
				parameters[2] = new SqliteParameter("@p_iDSalesMan", x64Conection.IDSalesMan);
				parameters[3] = new SqliteParameter("@p_isLoged", x64Conection.IsLoged);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        public int X64ConectionUpdate(X64ConectionBE x64Conection)
        {

            SqliteParameter[] parameters = new SqliteParameter[4];

            // All three columns are overwritten. To change only the login state, pass a fully
            // loaded object.
            const string cmdTextUpdate = /*sql*/@"
                Update X64Conections
                    Set         IDX64 = @p_iDX64, IDSalesMan = @p_iDSalesMan, IsLoged = @p_isLoged
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new SqliteParameter("@p_id", x64Conection.Id);
				parameters[1] = new SqliteParameter("@p_iDX64", x64Conection.IDX64);
				parameters[2] = new SqliteParameter("@p_iDSalesMan", x64Conection.IDSalesMan);
				parameters[3] = new SqliteParameter("@p_isLoged", x64Conection.IsLoged);

                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Removes the single row with this Id; returns 0 when it does not exist.
        /// </summary>
        public int XConfigDocumentsPrintersDelete(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            const string cmdText = "Delete from XConfigDocumentsPrinters " +
                   "    Where " +
                   "        Id = @p_id;";

            int rowAffected;
            SqliteParameter[] cmdParms = new SqliteParameter[1];
            try
            {
                cmdParms[0] = new SqliteParameter("@p_id", xConfigDocumentsPrinter.Id);
                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }

        /// <summary>
        /// Returns one row per distinct print target for a function, parameter and terminal, with
        /// the number of copies to print in NumberCopies. Errors are logged and an empty table is
        /// returned.
        /// </summary>
        public DataTable XConfigDocumentsPrintersGetDocumentsPrinters(string functionName, string functionParameter, int terminalId)
        {
            DataTable dt = new DataTable();

            // Copies are counted by grouping. Each duplicate row in XConfigDocumentsPrinters with
            // the same function, printer, report, resolved driver/port/driver id and parameter
            // adds one copy. For example, three identical rows give one result row with
            // NumberCopies = 3.
            string cmdText = @"
                                        select
                                            FunctionName,
                                            PrinterId,
                                            TerminalId,
                                            Report,
                                            Driver,
                                            Port,
                                            DriverId,
                                            FunctionParameter,
                                            Count(Id) as NumberCopies
                                            FROM
                                            (
                                                select
                                                    XConfigDocumentsPrinters.Id,
                                                    XConfigDocumentsPrinters.FunctionName,
                                                    XConfigDocumentsPrinters.PrinterId,
                                                    XConfigDocumentsPrinters.TerminalId,
                                                    XConfigDocumentsPrinters.Report,
                                                    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then XConfigPrinters.Driver else XConfigDocumentsPrinters.Driver end as Driver,
                                                    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then ifnull(XConfigPrinters.Port,'') else ifnull(XConfigDocumentsPrinters.Port,'') end as Port,
                                                    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then ifnull(XConfigPrinters.DriverId,0) else ifnull(XConfigDocumentsPrinters.DriverId,0) end as DriverId,
                                                    ifnull(XConfigDocumentsPrinters.FunctionParameter,'') as FunctionParameter
                                                    from XConfigDocumentsPrinters
                                                    inner join XConfigPrinters on
                                                        XConfigDocumentsPrinters.PrinterId = XConfigPrinters.Id
                                                    where
                                                        XConfigDocumentsPrinters.FunctionName like @p_functionName AND
                                                        XConfigDocumentsPrinters.PrinterId = " + PrinterUtils.GetPrinterCode(terminalId, functionName) + @" and
                                                        ifnull(XConfigDocumentsPrinters.Functionparameter,'') = @p_functionParameter
                                                ) tabX
                                            Group By
                                                FunctionName,
                                                PrinterId,
                                                TerminalId,
                                                Report,
                                                Driver,
                                                Port,
                                                DriverId,
                                                FunctionParameter; ";
            SqliteParameter[] cmdParms = new SqliteParameter[2];
            try
            {
                // A null function name or parameter is sent as an empty string, because the query
                // needs a non-null value to compare against.
                cmdParms[0] = new SqliteParameter("@p_functionName", functionName ?? string.Empty);
                cmdParms[1] = new SqliteParameter("@p_functionParameter", functionParameter ?? string.Empty);
                dt = GetDataTable(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return dt;
        }

        /// <summary>
        /// Returns the printers configured for a function on this terminal. The LIKE lets the
        /// caller pass % or _ wildcards in functionName. functionName must not be null, because it
        /// is upper-cased before the query is built.
        /// </summary>
        public DataTable XConfigDocumentsPrintersGetFunctionConfig(string functionName)
        {
            DataTable dt = new DataTable();

            string cmdText = "select " +
                "    XConfigDocumentsPrinters.Id, " +
                "    XConfigDocumentsPrinters.FunctionName, " +
                "    XConfigDocumentsPrinters.PrinterId, " +
                "    XConfigDocumentsPrinters.TerminalId, " +
                "    XConfigDocumentsPrinters.Report, " +
                "    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then XConfigPrinters.Driver else XConfigDocumentsPrinters.Driver end as Driver, " +
                "    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then XConfigPrinters.Port else ifnull(XConfigDocumentsPrinters.Port,'') end as Port, " +
                "    case when ifnull(XConfigDocumentsPrinters.Driver,'') = '' then ifnull(XConfigPrinters.DriverId,0) else ifnull(XConfigDocumentsPrinters.DriverId,0) end as DriverId, " +
                "    ifnull(XConfigDocumentsPrinters.FunctionParameter,'') as FunctionParameter " +
                "    from XConfigDocumentsPrinters " +
                "    inner join XConfigPrinters on " +
                "        XConfigDocumentsPrinters.PrinterId = XConfigPrinters.Id " +
                "    where " +
                "        XConfigDocumentsPrinters.FunctionName like @p_functionName and ";

            // Every function other than ENVIA is narrowed to the terminal's printer and sorted by
            // printer Id descending. ENVIA gets every active printer for the function, sorted
            // ascending. The comparison trims and upper-cases, so " envia" takes the ENVIA branch
            // too.
            if (functionName.ToUpper().Trim().Equals("ENVIA") == false)
            {
                // Only rows for this terminal's printer code, or rows whose PrinterId is 10000 or
                // more, are kept. The code is built into the SQL text rather than bound as a
                // parameter, so GetPrinterCode must return a number for the statement to parse.
                cmdText += "       (XConfigDocumentsPrinters.PrinterId = " + PrinterUtils.GetPrinterCode(IniFile.Terminal, functionName) + " or XConfigDocumentsPrinters.PrinterId >= 10000 )" + "and ";
                // UsePrinter = 1 is applied in both branches, so printers switched off in
                // XConfigPrinters never come back from this query.
                cmdText += "        XConfigPrinters.UsePrinter = 1 order by XConfigPrinters.Id DESC; ";
            }
            else
            {
                cmdText += "        XConfigPrinters.UsePrinter = 1 order by XConfigPrinters.Id ASC; ";
            }

            SqliteParameter[] cmdParms = new SqliteParameter[1];
            try
            {
                cmdParms[0] = new SqliteParameter("@p_functionName", functionName);
                // Errors are logged and swallowed here, unlike the write methods. On failure the
                // caller gets the empty table created at the start, so callers cannot tell "no
                // configuration" from "query failed".
                dt = GetDataTable(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return dt;
        }

        /// <summary>
        /// Reads one row by Id, or null when none matches. Columns that are NULL leave the entity's
        /// defaults, except SyncStamp, which falls back to the current time.
        /// </summary>
        public XConfigDocumentsPrintersBE XConfigDocumentsPrintersSelect(int xConfigDocumentsPrinterId)
        {
            const string cmdText = "Select " +
                   "        FunctionName, " +
                   "        PrinterId, " +
                   "        TerminalId, " +
                   "        Report, " +
                   "        SyncStamp, " +
                   "        ifnull(FunctionParameter,'') as FunctionParameter, " +
                   "        Driver, " +
                   "        Port, " +
                   "        DriverId " +
                   "    From XConfigDocumentsPrinters " +
                   "    Where " +
                   "        Id = @p_id;";

            XConfigDocumentsPrintersBE item;
            DataRow row;
            SqliteParameter[] cmdParms = new SqliteParameter[1];
            try
            {
                cmdParms[0] = new SqliteParameter("@p_id", xConfigDocumentsPrinterId);
                row = GetDataRow(cmdText, cmdParms);
                if (row != null)
                {
                    item = new XConfigDocumentsPrintersBE();
                    item.Id = xConfigDocumentsPrinterId;
                    if (!row.IsNull("FunctionName")) { item.FunctionName = row["FunctionName"].ToString(); }
                    if (!row.IsNull("PrinterId")) { item.PrinterId = Convert.ToInt32(row["PrinterId"].ToString()); }
                    if (!row.IsNull("TerminalId")) { item.TerminalId = Convert.ToInt32(row["TerminalId"].ToString()); }
                    if (!row.IsNull("Report")) { item.Report = row["Report"].ToString(); }
                    // Values are converted through their string form, so the date text must parse
                    // under the current culture.
                    if (!row.IsNull("SyncStamp")) { item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); }
                    else { item.SyncStamp = DateTime.Now; }
                    if (!row.IsNull("FunctionParameter")) { item.FunctionParameter = row["FunctionParameter"].ToString(); }
                    if (!row.IsNull("Driver")) { item.PrinterDriver = row["Driver"].ToString(); }
                    if (!row.IsNull("Port")) { item.PrinterPort = row["Port"].ToString(); }
                    if (!row.IsNull("DriverId")) { item.PrinterDriverId = Convert.ToInt32(row["DriverId"].ToString()); }

                    return item;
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
        /// Overwrites every column of the row with this Id and returns the number of rows changed;
        /// 0 means no row had that Id.
        /// </summary>
        public int XConfigDocumentsPrintersUpdate(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            const string cmdText = "Update XConfigDocumentsPrinters " +
                   "   Set " +
                   "        FunctionName = @p_functionName, " +
                   "        PrinterId = @p_printerId, " +
                   "        TerminalId = @p_terminalId, " +
                   "        Report = @p_report, " +
                   "        SyncStamp = @p_syncStamp, " +
                   "        FunctionParameter = @p_functionParameter, " +
                   "        Driver = @p_driver, " +
                   "        Port = @p_port, " +
                   "        DriverId = @p_driverId " +
                   "    Where " +
                   "        Id = @p_id;";

            int rowAffected;
            SqliteParameter[] cmdParms = new SqliteParameter[10];
            try
            {
                cmdParms[0] = new SqliteParameter("@p_id", xConfigDocumentsPrinter.Id);
                cmdParms[1] = new SqliteParameter("@p_functionName", xConfigDocumentsPrinter.FunctionName);
                cmdParms[2] = new SqliteParameter("@p_printerId", xConfigDocumentsPrinter.PrinterId);
                cmdParms[3] = new SqliteParameter("@p_terminalId", xConfigDocumentsPrinter.TerminalId);
                cmdParms[4] = new SqliteParameter("@p_report", xConfigDocumentsPrinter.Report);
                // The sync stamp is always the current local time, whatever the entity holds, so
                // every update marks the row as changed.
                cmdParms[5] = new SqliteParameter("@p_syncStamp", DateTime.Now); ;
                cmdParms[6] = new SqliteParameter("@p_functionParameter", xConfigDocumentsPrinter.FunctionParameter);

                // An empty driver clears driver, port and driver id together, so the row falls
                // back to the printer's own settings when read through the function queries.
                if (string.IsNullOrEmpty(xConfigDocumentsPrinter.PrinterDriver))
                {
                    cmdParms[7] = new SqliteParameter("@p_driver", DBNull.Value);
                    cmdParms[8] = new SqliteParameter("@p_port", DBNull.Value);
                    cmdParms[9] = new SqliteParameter("@p_driverId", DBNull.Value);
                }
                else
                {
                    cmdParms[7] = new SqliteParameter("@p_driver", xConfigDocumentsPrinter.PrinterDriver);
                    // With a driver set, a missing port is stored as an empty string rather than
                    // NULL. The read queries treat both the same through ifnull.
                    if (string.IsNullOrEmpty(xConfigDocumentsPrinter.PrinterPort))
                    {
                        cmdParms[8] = new SqliteParameter("@p_port", String.Empty);
                    }
                    else
                    {
                        cmdParms[8] = new SqliteParameter("@p_port", xConfigDocumentsPrinter.PrinterPort);
                    }
                    cmdParms[9] = new SqliteParameter("@p_driverId", xConfigDocumentsPrinter.PrinterDriverId);
                }

                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The exception is rethrown after logging, so callers still see the failure.
                throw ex;
            }
            return rowAffected;
        }

        /// <summary>
        /// Deletes one tax rate by Id.
        /// </summary>
        public int XConfigTaxesDelete(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Delete from XConfigTaxes
                                    Where
                                        Id = @p_id;";

            int result;

            try
            {
                // Extension data is removed before the row. An exception there leaves the
                // XConfigTaxes row in place.
                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Delete(xconfigTaxes);

                var parameters = new[] { new SqliteParameter("@p_id", xconfigTaxes.Id) };

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Inserts a tax rate with an Id chosen by the caller and returns ExecuteCommand's result.
        /// SyncStamp is always set to the local time now, whatever the entity holds.
        /// </summary>
        public int XConfigTaxesInsert(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Insert into XConfigTaxes(

                                        Id, Description, Tax, DocumentDescription, TaxCode, SyncStamp, TaxType, ExemptionKeyId 
                                        )
                                        values(

                                        @p_id, @p_description, @p_tax, @p_documentDescription, @p_taxCode, @p_syncStamp, @p_taxType, @p_exemptionKeyId 
                                        );";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new SqliteParameter("@p_id", xconfigTaxes.Id),
                                         new SqliteParameter("@p_description", xconfigTaxes.Description),
                                         new SqliteParameter("@p_tax", xconfigTaxes.Tax),
                                         new SqliteParameter("@p_documentDescription", xconfigTaxes.DocumentDescription),
                                         new SqliteParameter("@p_taxCode", xconfigTaxes.TaxCode),
                                         new SqliteParameter("@p_syncStamp", DateTime.Now),
                                         new SqliteParameter("@p_taxtype", xconfigTaxes.TaxType),
                                         new SqliteParameter("@p_exemptionKeyId", xconfigTaxes.ExemptionKeyId)
                                     };

                // The extendable-object data is saved before the row insert. If Save throws, the
                // insert never runs. If the insert fails afterwards, the saved extension data is
                // not undone here.
                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Save(xconfigTaxes, false);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns null when no tax has this Id. NULL columns leave the entity's own defaults
        /// untouched.
        /// </summary>
        public XConfigTaxesBE XConfigTaxesSelect(int xconfigTaxesId)
        {
            const string commandText = @"Select

                                        Description, Tax, DocumentDescription, TaxCode, TaxType, ExemptionKeyId

                                        From XConfigTaxes
                                    
                                       Where
                                            Id = @p_id;";

            DataRow row = null;
            XConfigTaxesBE xconfigTaxesBE = null;

            try
            {
                var parameters = new[] { new SqliteParameter("@p_id", xconfigTaxesId) };

                row = GetDataRow(commandText, parameters);

                if (row != null)
                {
                    xconfigTaxesBE = new XConfigTaxesBE();
                    // Id is copied from the argument, since the query does not select it.
                    xconfigTaxesBE.Id = xconfigTaxesId;

                    if (!row.IsNull("Description")) xconfigTaxesBE.Description = row["Description"].ToString();
                    // Tax goes through StringToDecimal rather than a direct cast, so its text form
                    // decides the parse.
                    if (!row.IsNull("Tax")) xconfigTaxesBE.Tax = StringUtils.StringToDecimal(row["Tax"].ToString());
                    if (!row.IsNull("DocumentDescription")) xconfigTaxesBE.DocumentDescription = row["DocumentDescription"].ToString();
                    if (!row.IsNull("TaxCode")) xconfigTaxesBE.TaxCode = row["TaxCode"].ToString();
                    if (!row.IsNull("TaxType")) xconfigTaxesBE.TaxType = row["TaxType"].ToString();
                    if (!row.IsNull("ExemptionKeyId")) xconfigTaxesBE.ExemptionKeyId = row["ExemptionKeyId"].ToString();
                }

                return xconfigTaxesBE;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// All tax rates by Id. ExemptionKeyId is turned from NULL into an empty string so the
        /// table never carries DBNull there.
        /// </summary>
        public DataTable XConfigTaxesSelectAll()
        {
            DataTable dt = new DataTable();

            const string commandText = @"Select 

                                         Id, Description, Tax, DocumentDescription, TaxCode, TaxType, ifnull(ExemptionKeyId,'') as ExemptionKeyId From XConfigTaxes Order By Id ;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists only the taxes that belong to no tax group.
        /// </summary>
        public DataTable XConfigTaxesSelectAvailable()
        {
            DataTable dt = new DataTable();

            // The left join with "TaxId is null" keeps a tax only when XConfigTaxesGroups has no
            // row for it. With taxes 1, 2 and 3, where 2 is in a group, the result is 1 and 3. A
            // tax in several groups is still excluded exactly once.
            const string commandText = @"
                select
                    XConfigTaxes.Id as Id,
                    XConfigTaxes.Description as Description,
                    XConfigTaxes.Tax as Tax,
                    XConfigTaxes.DocumentDescription as DocumentDescription,
                    TaxCode as TaxCode,
                    TaxType as TaxType,
                    ifnull(ExemptionKeyId,'') as ExemptionKeyId
                    from XConfigTaxes
                    left join XConfigTaxesGroups on
                        XConfigTaxes.Id = XConfigTaxesGroups.TaxId
                    where
                        XConfigTaxesGroups.TaxId is null
                    order by
                        XConfigTaxes.Id;";

            try
            {
                dt = GetDataTable(commandText);

                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every editable column of the tax with this Id and stamps SyncStamp with the
        /// local time now. When no row has the Id, nothing is changed, and the returned count shows
        /// it.
        /// </summary>
        public int XConfigTaxesUpdate(XConfigTaxesBE xconfigTaxes)
        {
            const string commandText = @"Update XConfigTaxes
                                    Set 
                                        Description = @p_description, Tax = @p_tax, DocumentDescription = @p_documentDescription, TaxCode = @p_taxCode, SyncStamp = @p_syncStamp, TaxType = @p_taxType, ExemptionKeyId = @p_exemptionKeyId 
                                    Where 
                                        Id = @p_id;";

            int result;

            try
            {
                var parameters = new[]
                                     {
                                         new SqliteParameter("@p_id", xconfigTaxes.Id),
                                         new SqliteParameter("@p_description", xconfigTaxes.Description),
                                         new SqliteParameter("@p_tax", xconfigTaxes.Tax),
                                         new SqliteParameter("@p_documentDescription", xconfigTaxes.DocumentDescription),
                                         new SqliteParameter("@p_taxCode", xconfigTaxes.TaxCode),
                                         new SqliteParameter("@p_syncStamp", DateTime.Now),
                                         new SqliteParameter("@p_taxtype", xconfigTaxes.TaxType),
                                         new SqliteParameter("@p_exemptionKeyId", xconfigTaxes.ExemptionKeyId)
                                     };

                // As in insert, the extension data is saved first, and a failed update does not
                // undo it.
                var provider = new ExtendableObjectDataProvider<XConfigTaxesBE>();
                provider.Save(xconfigTaxes, false);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }
    }
}
