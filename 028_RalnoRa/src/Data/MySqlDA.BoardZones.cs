/*
 * Maps several MySQL tables (CXLog, TerminalSync, BoardZones, X64Conections, Reports, LockedCards)
 * to and from their entity objects inside the shared MySqlDA partial class. Each write method
 * builds a constant parameterized SQL text, binds values from the entity by name and returns
 * whatever ExecuteCommand returns. Each read method fetches one row through GetDataRow or many
 * through GetDataTable, then copies column values onto a new entity. A read method returns null
 * when no row or table comes back. Every try block writes its exception to Log and rethrows it, so
 * callers still see the failure. The SyncStamp columns take the local clock at call time rather
 * than any value held on the entity.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        //------------------------------------------------------------------------------------------
        // CXLog
        //------------------------------------------------------------------------------------------

        #region CXLog

        public int CXLogUpdate(CXLogBE item)
        {
            // Nine parameters, one for each placeholder in the statement below; the connector
            // binds them by name, so the array order need not follow the SET clause.
            MySqlParameter[] parameters = new MySqlParameter[9];
            // CXMovNDOCCX is both set and matched with the same value, so the key never changes
            // and only the other eight columns are rewritten; when no row has that number nothing
            // is updated and no row is inserted.
            const string cmdTextUpdate = /*sql*/@"
                Update CXLog
                    Set         CXMovNDOCCX = @p_ndoc,        CXMovTerminal = @p_terminal,        CXMovDate = @p_date,        
                                CXMovTime = @p_time,        CXMovUser = @p_user,        CXMovs = @p_cxmovs,        Sales = @p_sales,        Declared = @p_dec,        
                                Difference = @p_diff
                    Where         CXMovNDOCCX = @p_ndoc;";


            try
            {
                parameters[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);
                parameters[1] = new MySqlParameter("@p_terminal", item.MovTerminal);
                parameters[2] = new MySqlParameter("@p_date", item.Date);
                parameters[3] = new MySqlParameter("@p_time", item.Time);
                // The entity's CloseUser is stored in the CXMovUser column; CXLogSelect reads it
                // back into the same property.
                parameters[4] = new MySqlParameter("@p_user",  item.CloseUser);
                parameters[5] = new MySqlParameter("@p_sales", item.Sales);
                parameters[6] = new MySqlParameter("@p_dec",  item.Declared);
                parameters[7] = new MySqlParameter("@p_diff",  item.Difference);
                parameters[8] = new MySqlParameter("@p_cxmovs", item.CXMovs);

                // The int result is passed through unchanged from ExecuteCommand.
                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                // The failure is logged here and then raised again, so a caller gets both a log
                // entry and the exception; the same pattern closes every method below.
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Deletes by document number only; every other field on item is ignored.
        /// </summary>
        public int CXLogDelete(CXLogBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            const string cmdTextDelete = /*sql*/@"
                Delete from CXLog
                    Where        CXMovNDOCCX = @p_ndoc;";
            try
            {
                // The row is matched on item.MovNDOCCX alone, so any CXLog row with that number is
                // removed.
                parameters[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);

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
        /// Reads one CXLog row by document number and returns null when GetDataRow yields no row.
        /// </summary>
        public CXLogBE CXLogSelect(int ndoc)
        {
            const string cmdText = /*sql*/@"
                    Select         CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, CXMovs, Sales, Declared, Difference
                    From CXLog
                    Where        CXMovNDOCCX = @p_ndoc;";
            try
            {             
                MySqlParameter[] parameters = new MySqlParameter[1];
                parameters[0] = new MySqlParameter("@p_ndoc", ndoc);

                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    CXLogBE item = new CXLogBE();
                    
                    // The key comes from the argument rather than the row, which is sound because
                    // the WHERE clause only matches rows with that exact value.
                    item.MovNDOCCX = ndoc;

                    // Each column is checked for NULL first; a NULL column leaves its property at
                    // whatever value a new CXLogBE holds.
                    if (!dr.IsNull("CXMovTerminal"))
                    {
                        // The value passes through its string form, so the text must be an integer
                        // literal: "12" becomes 12, while text with a fraction part raises
                        // FormatException, which the catch logs and rethrows.
                        item.MovTerminal = Convert.ToInt32(dr["CXMovTerminal"].ToString());
                    }
                    if (!dr.IsNull("CXMovDate"))
                    {
                        // Convert.ToDateTime parses the string form using the current culture's
                        // date format.
                        item.Date = Convert.ToDateTime(dr["CXMovDate"].ToString());
                    }
                    if (!dr.IsNull("CXMovTime"))
                    {
                        // Time is kept as the column's text with no parsing.
                        item.Time = dr["CXMovTime"].ToString();
                    }
                    if (!dr.IsNull("CXMovUser"))
                    {
                        item.CloseUser = Convert.ToInt32(dr["CXMovUser"].ToString());
                    }
                    if (!dr.IsNull("Sales"))
                    {
                        // The money fields are converted from their string form by
                        // StringUtils.StringToDouble rather than read as numbers directly.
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
	    #endregion
        //------------------------------------------------------------------------------------------
        // TerminalSync
        //------------------------------------------------------------------------------------------

        #region TerminalSync

        //--------------------------------------------------------------------------
        public int TerminalSyncInsert(TerminalSyncBE item)
        {

            // Three parameters for the three placeholders; the row Id is not bound because the
            // insert does not name that column.
            MySqlParameter[] parameters = new MySqlParameter[3];

            // Id is absent from the column list, so the new row's Id is whatever the table
            // assigns.
            const string cmdTextInsert = /*sql*/@"
                Insert into TerminalSync
                    (    TerminalId, Flag, SyncStamp)
                    values
                    (    @p_terminal, @p_flag, @p_syncStamp);";


            try
            {
				parameters[0] = new MySqlParameter("@p_terminal", item.Terminal);
				parameters[1] = new MySqlParameter("@p_flag",    item.Flag);
				// The stamp is the local clock when this runs, not a value carried on item.
				parameters[2] = new MySqlParameter("@p_syncStamp", DateTime.Now);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        //--------------------------------------------------------------------------
        public int TerminalSyncUpdate(TerminalSyncBE item)
        {

            // Four parameters: the Id used in the WHERE clause plus the three columns being set.
            MySqlParameter[] parameters = new MySqlParameter[4];

            // Matched by Id, so the terminal and flag of an existing row can both be changed here;
            // the stamp is always refreshed.
            const string cmdTextUpdate = /*sql*/@"
                Update TerminalSync
                    Set         TerminalId = @p_terminal,        SyncStamp = @p_syncStamp,        Flag = @p_flag
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new MySqlParameter("@p_id", item.Id);
				parameters[1] = new MySqlParameter("@p_terminal", item.Terminal);
				parameters[2] = new MySqlParameter("@p_flag",    item.Flag);
				// Stamp taken from the local clock, the same as on insert.
				parameters[3] = new MySqlParameter("@p_syncStamp", DateTime.Now);

                int result = ExecuteCommand(cmdTextUpdate, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }
        //--------------------------------------------------------------------------
        public int TerminalSyncDelete(TerminalSyncBE item)
        {
            // Deletes by the terminal and flag pair, not by Id, so every row with that pair is
            // removed at once.
            MySqlParameter[] parameters = new MySqlParameter[2];

            const string cmdTextDelete = /*sql*/@"
                Delete from TerminalSync
                    Where        TerminalId = @p_terminal and Flag = @p_flag;";
            try
            {
				parameters[0] = new MySqlParameter("@p_terminal", item.Terminal);				
				parameters[1] = new MySqlParameter("@p_flag", item.Flag);				
                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }
        //--------------------------------------------------------------------------
        public TerminalSyncBE TerminalSyncSelect(int terminal, string flag)
        {

            // SyncStamp is not selected, so the returned entity never carries it.
            const string cmdText = /*sql*/@"
                    Select         Id, TerminalId, Flag
                    From TerminalSync
                    Where        TerminalId = @p_terminal and Flag = @p_flag;";
            try
            {

                MySqlParameter[] parameters = new MySqlParameter[2];
                parameters[0] = new MySqlParameter("@p_terminal", terminal);                
                parameters[1] = new MySqlParameter("@p_flag",    flag);

                // A null row means no matching terminal and flag pair, and the method returns
                // null.
                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    TerminalSyncBE item = new TerminalSyncBE();
                    // Flag and Terminal are copied from the arguments, which the WHERE clause
                    // guarantees equal the row's values.
                    item.Flag = flag;
                    item.Terminal = terminal;
                    if (!dr.IsNull("Id"))
                    {
                        // Only Id is read from the row; it is the value a later TerminalSyncUpdate
                        // call matches on.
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
        #endregion
        //------------------------------------------------------------------------------------------
        // BoardZones
        //------------------------------------------------------------------------------------------

        #region BoardZones

        public int BoardZoneInsert(BoardZoneBE boardZone)
        {

            // Parameter array for the insert; the connector matches each placeholder in the SQL to
            // the parameter with the same name.
            MySqlParameter[] parameters = new MySqlParameter[11];

            // Ten columns are inserted; Id is not among them, so the table supplies it.
            const string cmdTextInsert = /*sql*/@"
                Insert into BoardZones
                    (    Terminal, Description, InitialValue, FinalValue, ItemPrice, Employees, SyncStamp, UseAlternativeTax, Terminals, InitialUserOnly )
                    values
                    (    @p_terminal, @p_description, @p_initialValue, @p_finalValue, @p_itemPrice, @p_employees, @p_syncStamp, @p_useAlternativeTax, @p_terminals, @p_initialUserOnly );";


            try
            {
				parameters[0] = new MySqlParameter("@p_id", boardZone.Id);
				parameters[1] = new MySqlParameter("@p_terminal", boardZone.Terminal);
				parameters[2] = new MySqlParameter("@p_description",    boardZone.Description);
				parameters[3] = new MySqlParameter("@p_initialValue", boardZone.InitialValue);
				parameters[4] = new MySqlParameter("@p_finalValue", boardZone.FinalValue);
				parameters[5] = new MySqlParameter("@p_itemPrice", boardZone.ItemPrice);
				// AuthorizedEmployees is stored as a single string in the Employees column; the
				// select reads it back the same way, with NULL turned into an empty string.
				parameters[6] = new MySqlParameter("@p_employees", boardZone.AuthorizedEmployees);
				// SyncStamp records the local time of this insert.
				parameters[7] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                parameters[8] = new MySqlParameter("@p_useAlternativeTax", boardZone.UseAlternativeTax);
                // AuthorizedTerminals goes into the Terminals column as one string, mirrored by
                // the select.
                parameters[9] = new MySqlParameter("@p_terminals", boardZone.AuthorizedTerminals);
                parameters[10] = new MySqlParameter("@p_initialUserOnly", boardZone.InitialUserOnly);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Rewrites every column of the zone matched by Id, so the caller must pass a fully filled
        /// entity; any property left at its default is written as that default.
        /// </summary>
        public int BoardZoneUpdate(BoardZoneBE boardZone)
        {

            MySqlParameter[] parameters = new MySqlParameter[11];

            const string cmdTextUpdate = /*sql*/@"
                Update BoardZones
                    Set         Terminal = @p_terminal, Description = @p_description, InitialValue = @p_initialValue, 
                    FinalValue = @p_finalValue, ItemPrice = @p_itemPrice, Employees = @p_employees, 
                    SyncStamp = @p_syncStamp, UseAlternativeTax = @p_useAlternativeTax, Terminals = @p_terminals, InitialUserOnly = @p_initialUserOnly
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new MySqlParameter("@p_id", boardZone.Id);
				parameters[1] = new MySqlParameter("@p_terminal", boardZone.Terminal);
				parameters[2] = new MySqlParameter("@p_description",    boardZone.Description);
				parameters[3] = new MySqlParameter("@p_initialValue", boardZone.InitialValue);
				parameters[4] = new MySqlParameter("@p_finalValue", boardZone.FinalValue);
				parameters[5] = new MySqlParameter("@p_itemPrice", boardZone.ItemPrice);
				parameters[6] = new MySqlParameter("@p_employees", boardZone.AuthorizedEmployees);
				// Each update refreshes SyncStamp to the current local time.
				parameters[7] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                parameters[8] = new MySqlParameter("@p_useAlternativeTax", boardZone.UseAlternativeTax);
                parameters[9] = new MySqlParameter("@p_terminals", boardZone.AuthorizedTerminals);
                parameters[10] = new MySqlParameter("@p_initialUserOnly", boardZone.InitialUserOnly);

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
        /// Deletes the zone whose id equals boardZone.Id; no other field is consulted.
        /// </summary>
        public int BoardZoneDelete(BoardZoneBE boardZone)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];

            const string cmdTextDelete = /*sql*/@"
                Delete from BoardZones
                    Where        id = @p_id;";
            try
            {
				parameters[0] = new MySqlParameter("@p_id", boardZone.Id);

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
        /// Loads one zone by Id and returns null when GetDataRow yields no row.
        /// </summary>
        public BoardZoneBE BoardZoneSelect(int boardZoneId)
        {

            // ifnull turns NULL Employees and Terminals into '' and NULL InitialUserOnly into 0.
            // As a result, the IsNull checks on those two strings never skip, and InitialUserOnly
            // can be read without a check.
            const string cmdText = /*sql*/@"
                    Select         Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, ifnull(Employees,'') Employees,
                                   UseAlternativeTax, ifnull(Terminals,'') Terminals, ifnull(InitialUserOnly,0) InitialUserOnly
                    From BoardZones
                    Where        id = @p_id;";
            try
            {
                MySqlParameter[] parameters = new MySqlParameter[1];
                parameters[0] = new MySqlParameter("@p_id", boardZoneId);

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
                        // InitialValue, FinalValue and ItemPrice are parsed from their text as
                        // integers; for example "150" becomes 150, while text such as "2.50"
                        // raises FormatException, which is then logged and rethrown.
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
                        // UseAlternativeTax has no ifnull in the query, so a NULL leaves the
                        // property at its default instead of passing through DbUtil.GetBoolean.
                        boardZone.UseAlternativeTax = DbUtil.GetBoolean(dr["UseAlternativeTax"]);
                    }
                    if (!dr.IsNull("Terminals"))
                    {
                        boardZone.AuthorizedTerminals = dr["Terminals"].ToString();	
                    }
                    // Read without a NULL check because the query's ifnull guarantees a value; a
                    // NULL column reaches GetBoolean as 0.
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
        /// Loads every zone with the same column mapping as BoardZoneSelect, in the order the table
        /// returns them.
        /// </summary>
        public List<BoardZoneBE> BoardZoneSelectAll()
        {
            BoardZoneBE boardZone;
            DataRow dr;
            const string cmdText = /*sql*/@"
                    Select         Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, ifnull(Employees,'') Employees,
                                   UseAlternativeTax, ifnull(Terminals,'') Terminals, ifnull(InitialUserOnly,0) InitialUserOnly
                    From BoardZones;";
            // GetDataTable is called before the try block, so a failure there reaches the caller
            // without passing through the Log.Write below.
            DataTable dt = GetDataTable(cmdText);
            List<BoardZoneBE> boardZoneList = new List<BoardZoneBE>();
            try
            {
                // A null table gives a null result, while a table with no rows gives an empty
                // list, so callers must handle both.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A new entity is made for each row, so no values carry over from the
                        // previous row.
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
                        // As in BoardZoneSelect, the ifnull in the query ensures this column is
                        // never NULL, so it is read without a check.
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

        #endregion
        //------------------------------------------------------------------------------------------
        // X64Conections
        //------------------------------------------------------------------------------------------

        #region X64Conections

        public int X64ConectionInsert(X64ConectionBE x64Conection)
        {

            // Parameter array for the three insert placeholders; the Id is left to the table.
            MySqlParameter[] parameters = new MySqlParameter[4];

            // Only IDX64, IDSalesMan and IsLoged are inserted; Id is not in the column list.
            const string cmdTextInsert = /*sql*/@"
                Insert into X64Conections
                    (    IDX64, IDSalesMan, IsLoged )
                    values
                    (    @p_iDX64, @p_iDSalesMan, @p_isLoged );";


            try
            {
				parameters[0] = new MySqlParameter("@p_id", x64Conection.Id);
				parameters[1] = new MySqlParameter("@p_iDX64", x64Conection.IDX64);
				parameters[2] = new MySqlParameter("@p_iDSalesMan", x64Conection.IDSalesMan);
				parameters[3] = new MySqlParameter("@p_isLoged", x64Conection.IsLoged);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Matched on Id, so IDX64 itself can be changed by this update.
        /// </summary>
        public int X64ConectionUpdate(X64ConectionBE x64Conection)
        {

            MySqlParameter[] parameters = new MySqlParameter[4];

            const string cmdTextUpdate = /*sql*/@"
                Update X64Conections
                    Set         IDX64 = @p_iDX64, IDSalesMan = @p_iDSalesMan, IsLoged = @p_isLoged
                    Where         Id = @p_id;";

            try
            {
				parameters[0] = new MySqlParameter("@p_id", x64Conection.Id);
				parameters[1] = new MySqlParameter("@p_iDX64", x64Conection.IDX64);
				parameters[2] = new MySqlParameter("@p_iDSalesMan", x64Conection.IDSalesMan);
				parameters[3] = new MySqlParameter("@p_isLoged", x64Conection.IsLoged);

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
        /// Deletes by Id, whereas X64ConectionSelect looks rows up by IDX64.
        /// </summary>
        public int X64ConectionDelete(X64ConectionBE x64Conection)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];

            const string cmdTextDelete = /*sql*/@"
                Delete from X64Conections
                    Where        id = @p_id;";
            try
            {
				parameters[0] = new MySqlParameter("@p_id", x64Conection.Id);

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
        /// The argument is matched against IDX64, not Id. The left join keeps the connection row
        /// even when no Users row matches IDSalesMan; in that case Name comes back NULL.
        /// </summary>
        public X64ConectionBE X64ConectionSelect(int x64ConectionIDX64)
        {

            // Users.Name is aliased to Name so the mapping below can read it by that column name.
            const string cmdText = /*sql*/@"select DB.Id as Id, DB.IDX64 as IDX64, DB.IDSalesMan as IDSalesMan, DB.IsLoged, Users.Name as Name from X64Conections as DB left join Users on DB.IDSalesMan = Users.Id Where IDX64 = @p_iDX64;";
            try
            {
                MySqlParameter[] parameters = new MySqlParameter[1];
                parameters[0] = new MySqlParameter("@p_iDX64", x64ConectionIDX64);

                DataRow dr = GetDataRow(cmdText, parameters);
                if (dr != null)
                {
                    X64ConectionBE x64Conection = new X64ConectionBE();
                    if (!dr.IsNull("Id"))
                    {
                        x64Conection.Id = Convert.ToInt32(dr["Id"].ToString());	
                    }
                    if (!dr.IsNull("IDX64"))
                    {
                        x64Conection.IDX64 = Convert.ToInt32(dr["IDX64"].ToString());	
                    }
                    if (!dr.IsNull("IDSalesMan"))
                    {
                        x64Conection.IDSalesMan = Convert.ToInt32(dr["IDSalesMan"].ToString());	
                    }
                    // A NULL Name, from a missing user or an empty IDSalesMan, leaves the entity's
                    // Name unset instead of storing an empty string.
                    if (!dr.IsNull("Name"))
                    {
                        x64Conection.Name = dr["Name"].ToString();	
                    }
                    if (!dr.IsNull("IsLoged"))
                    {
                        // IsLoged is converted by DbUtil.GetBoolean, the same helper used for
                        // other flag columns in this class.
                        x64Conection.IsLoged = DbUtil.GetBoolean(dr["IsLoged"]);
                    }
                    return x64Conection;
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
        /// Returns every connection joined with its user name, using the same column mapping as
        /// X64ConectionSelect.
        /// </summary>
        public List<X64ConectionBE> X64ConectionSelectAll()
        {
            X64ConectionBE x64Conection;
            DataRow dr;
            const string cmdText = /*sql*/@"select DB.Id as Id, DB.IDX64 as IDX64, DB.IDSalesMan as IDSalesMan, DB.IsLoged as IsLoged, Users.Name as Name from X64Conections as DB left join Users on DB.IDSalesMan = Users.Id ;";
            // As in BoardZoneSelectAll, the query runs outside the try block, so errors from
            // GetDataTable are not logged here.
            DataTable dt = GetDataTable(cmdText);
            List<X64ConectionBE> x64ConectionList = new List<X64ConectionBE>();
            try
            {
                // A null table gives a null result; an empty table gives an empty list.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        x64Conection = new X64ConectionBE();
                        dr = dt.Rows[i];

                        if (!dr.IsNull("Id"))
                        {
                            x64Conection.Id = Convert.ToInt32(dr["Id"].ToString());	
                        }
                        if (!dr.IsNull("IDX64"))
                        {
                            x64Conection.IDX64 = Convert.ToInt32(dr["IDX64"].ToString());	
                        }
                        if (!dr.IsNull("IDSalesMan"))
                        {
                            x64Conection.IDSalesMan = Convert.ToInt32(dr["IDSalesMan"].ToString());	
                        }
                        if (!dr.IsNull("Name"))
                        {
                            x64Conection.Name = dr["Name"].ToString();	
                        }
                        if (!dr.IsNull("IsLoged"))
                        {
                            x64Conection.IsLoged = DbUtil.GetBoolean(dr["IsLoged"]);
                        }
                        // Each row's entity is added even when some of its columns were NULL and
                        // left at defaults.
                        x64ConectionList.Add(x64Conection); 
                    }
                    return x64ConectionList;
                }
                return null;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Loads one report by Id and returns null when GetDataRow yields no row.
        /// </summary>
        public ReportBE ReportSelect(int reportId)
        {
            // The mapping below reads columns by position, so this select order (Name, ReportURI,
            // Visible, Parameters, TerminalId) must stay matched to ItemArray indexes 0 to 4.
            const string cmdText = @"Select Name, ReportURI, Visible, Parameters, TerminalId
                                        From Reports
                                        Where Id = @p_id;";

            try
            {
                MySqlParameter[] parameters = new MySqlParameter[1];
                parameters[0] = new MySqlParameter("@p_id", reportId);

                DataRow dr = GetDataRow(cmdText, parameters);

                if(dr != null)
                {
                    ReportBE report = new ReportBE();

                    // There are no NULL checks here; a NULL string column becomes "" because
                    // DBNull.ToString returns an empty string.
                    report.Name = dr.ItemArray[0].ToString();
                    report.ReportURI = dr.ItemArray[1].ToString();
                    report.Visible = DbUtil.GetBoolean(dr.ItemArray[2]);
                    report.Parameters = dr.ItemArray[3].ToString();
                    // A NULL TerminalId turns into "" and makes int.Parse throw FormatException,
                    // which the catch logs and rethrows.
                    report.TerminalId = int.Parse(dr.ItemArray[4].ToString());

                    return report;
                }
                else return null;
            }
            catch(Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Inserts a report with five columns; the Id is left to the table.
        /// </summary>
        public int ReportInsert(ReportBE report)
        {
            MySqlParameter[] parameters = new MySqlParameter[6];

            const string cmdTextInsert = /*sql*/@"
                Insert into Reports
                    (Name, ReportURI, Visible, Parameters, TerminalId)
                    values
                    (@p_name, @p_reportURI, @p_visible, @p_parameters, @p_terminalId);";

            try
            {
				parameters[0] = new MySqlParameter("@p_id", report.Id);
				parameters[1] = new MySqlParameter("@p_name", report.Name);
				parameters[2] = new MySqlParameter("@p_reportURI", report.ReportURI);
				parameters[3] = new MySqlParameter("@p_visible", report.Visible);
				parameters[4] = new MySqlParameter("@p_parameters", report.Parameters);
				parameters[5] = new MySqlParameter("@p_terminalId", report.TerminalId);				

                // Returns the result of ExecuteCommand; nothing here reads back the new Id.
                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Overwrites all five report columns of the row matched by Id, so every property on report
        /// must already hold the value to keep.
        /// </summary>
        public int ReportUpdate(ReportBE report)
        {
            MySqlParameter[] parameters = new MySqlParameter[6];

            const string cmdTextUpdate = /*sql*/@"
                Update Reports
                    Set Name = @p_name, ReportURI = @p_reportURI, Visible = @p_visible, 
                        Parameters = @p_parameters, TerminalId = @p_terminalId
                    Where Id = @p_id;";

            try
            {

                parameters[0] = new MySqlParameter("@p_id", report.Id);
				parameters[1] = new MySqlParameter("@p_name", report.Name);
				parameters[2] = new MySqlParameter("@p_reportURI", report.ReportURI);
				parameters[3] = new MySqlParameter("@p_visible", report.Visible);
				parameters[4] = new MySqlParameter("@p_parameters", report.Parameters);
				parameters[5] = new MySqlParameter("@p_terminalId", report.TerminalId);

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
        /// Removes the Reports row whose Id equals report.Id; the other bound values play no part
        /// in which row is deleted.
        /// </summary>
        public int ReportDelete(ReportBE report)
        {
            MySqlParameter[] parameters = new MySqlParameter[6];

            const string cmdTextDelete = /*sql*/@"
                Delete from Reports
                    Where        Id = @p_id;";

            try
            {
				parameters[0] = new MySqlParameter("@p_id", report.Id);
				parameters[1] = new MySqlParameter("@p_name", report.Name);
				parameters[2] = new MySqlParameter("@p_reportURI", report.ReportURI);
				parameters[3] = new MySqlParameter("@p_visible", report.Visible);
				parameters[4] = new MySqlParameter("@p_parameters", report.Parameters);
				parameters[5] = new MySqlParameter("@p_terminalId", report.TerminalId);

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
        /// Inserts a locked card; LockedDate comes from the entity, unlike the SyncStamp columns
        /// above, which take the clock at call time.
        /// </summary>
        public int LockedCardsInsert(LockedCardsBE lockedCard)
        {
            MySqlParameter[] parameters = new MySqlParameter[4];

            const string cmdTextInsert = @"insert into LockedCards (KeyId, Description, LockedDate)
                                           values (@p_keyId, @p_description, @p_lockedDate);";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", lockedCard.Id);
                parameters[1] = new MySqlParameter("@p_keyId", lockedCard.KeyId);
                parameters[2] = new MySqlParameter("@p_description", lockedCard.Description);
                // The caller must set LockedDate, because the insert has no default of its own for
                // it.
                parameters[3] = new MySqlParameter("@p_lockedDate", lockedCard.LockedDate);

                int result = ExecuteCommand(cmdTextInsert, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }

        /// <summary>
        /// Rewrites KeyId, Description and LockedDate of the row matched by Id.
        /// </summary>
        public int LockedCardsUpdate(LockedCardsBE lockedCard)
        {
            MySqlParameter[] parameters = new MySqlParameter[4];

            const string cmdTextUpdate = @"Update LockedCards 
                                              Set KeyId = @p_keyId, Description = @p_description, LockedDate = @p_lockedDate 
                                              Where Id = @p_id;";
            try
            {
                parameters[0] = new MySqlParameter("@p_id", lockedCard.Id);
                parameters[1] = new MySqlParameter("@p_keyId", lockedCard.KeyId);
                parameters[2] = new MySqlParameter("@p_description", lockedCard.Description);
                parameters[3] = new MySqlParameter("@p_lockedDate", lockedCard.LockedDate);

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
        /// Deletes the locked card whose Id equals lockedCard.Id; the other fields are ignored.
        /// </summary>
        public int LockedCardsDelete(LockedCardsBE lockedCard)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];

            const string cmdTextDelete = @"Delete from LockedCards
                                         Where Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", lockedCard.Id);

                // The int from ExecuteCommand is returned unchanged, so the caller can tell from
                // it what the delete reported.
                int result = ExecuteCommand(cmdTextDelete, parameters);
                return result;
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw exp;
            }
        }
        #endregion
    }
}
