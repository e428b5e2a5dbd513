/*
 * Keeps a table-based message queue between terminals. Each TerminalSync row pairs a target
 * terminal id with a flag string and a SyncStamp time. Save (through Insert or Update) and
 * InsertAll write messages, Get and GetMyMessages read them, and Delete, DeleteMyOldMessages and
 * DeleteExpiredObjects remove them. Every instance uses one shared static database handle. When
 * IniFile.DbType is SQLITE, each method returns at once without touching the database, giving
 * null, false, true, an empty list or nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Npgsql;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class TerminalSyncProvider
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every instance of the
        /// provider.
        /// </summary>
        private static DbUniversal _currentDb = Db.CurrentDatabase.Clone();
        /// <summary>
        /// Age in minutes past which DeleteExpiredObjects removes a row.
        /// </summary>
        private const int MINUTES_TO_OBJECT_TIMEOUT = 10;

        public TerminalSyncProvider() { }

        /// <summary>
        /// Builds the result from the terminal and flag arguments and reads only Id from the
        /// matching row. It returns null when no row has both values.
        /// </summary>
        public TerminalSyncBE Get(int terminal, string flag)
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return null;
			}
            TerminalSyncBE terminalObject;
            DataRow row = null;
		
            DbParameter[] parameters = new DbParameter[2];
            String query =
				"    Select " +
				"        Id, " +
				"        TerminalId, " +
				"        Flag " +
				"    From TerminalSync " +
				"    Where " +
				"        TerminalId = @p_terminal and " +
				"        Flag = @p_flag;";

			
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_terminal", terminal);
                parameters[1] = _currentDb.CreateParameter("@p_flag", flag);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            try
            {
                row = _currentDb.GetDataRow(query, parameters);
            }
            catch (Exception ex2)
            {
                throw ex2;
            }
            
            try
            {
                // A null row means nothing matched; that gives null rather than an entity with Id
                // 0.
                if (row != null)
                {
                    terminalObject = new TerminalSyncBE();
                    terminalObject.Flag = flag;
                    terminalObject.Terminal = terminal;
                    // When the Id column is null, the entity keeps its default Id.
                    if (!row.IsNull("Id")) terminalObject.Id = Convert.ToInt32(row["Id"].ToString());

                    return terminalObject;
                }
                else return null;
            }
            catch (Exception ex3)
            {
                Log.Write(ex3);
                throw ex3;
            }
        }

        /// <summary>
        /// Matches on Entity.Id only; Terminal and Flag are not used. It returns true even if no
        /// row had that Id. Errors from the command reach the caller.
        /// </summary>
        public Boolean Delete(TerminalSyncBE Entity)
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return false;
			}
			
            DbParameter[] parameters = new DbParameter[1];
            String query = 
				"Delete from TerminalSync " +
				"    Where " +
				"        Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id",Entity.Id);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            
            try
            {
                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex2)
            {
                throw ex2;
            }

            return true;
        }

        /// <summary>
        /// isNew chooses Insert or Update. Unlike Get and Delete, any failure here is logged and
        /// reported as false instead of being thrown.
        /// </summary>
        public Boolean Save(TerminalSyncBE Entity, Boolean isNew)
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return true;
			}
			
			bool res;
			try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);
				res = true;
            }
            catch (Exception ex1)
            {
                Log.Write(ex1);
                return false;				
            }
			return res;
        }
	    
		/// <summary>
		/// Sends one message to many terminals in a single ExecuteCommand. One INSERT statement is
		/// appended per terminal, and all of them share the same flag and timestamp. For terminals
		/// 3 and 7, the batch holds two statements with 3 and 7 written into the text. An empty
		/// list leaves the command text empty.
		/// </summary>
		public void InsertAll(List<TerminalIdentification> terminalList, string message) {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return;
			}
			
			// {0} is replaced by each terminal Id as text. @p_flag and @p_syncStamp are bound once
			// and reused by every statement in the batch.
			String query = "Insert into TerminalSync (TerminalId, Flag, SyncStamp) values ({0} , @p_flag, @p_syncStamp);";
			StringBuilder sql = new StringBuilder();
			DbParameter[] parameters = new DbParameter[2];
			parameters[0] = _currentDb.CreateParameter("@p_flag", message);
			// Local time, the same clock DeleteExpiredObjects compares against.
			parameters[1] = _currentDb.CreateParameter("@p_syncStamp",DateTime.Now);
			for (int i = 0; i < terminalList.Count; i++) {
				sql.AppendFormat(query, 
					terminalList[i].Id);
			}
			_currentDb.ExecuteCommand(sql.ToString(), parameters);
		}
		
		/// <summary>
		/// SyncStamp is set to the current local time. The database-generated Id is not read back,
		/// so Entity.Id stays as it was.
		/// </summary>
		private void Insert(TerminalSyncBE Entity)
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return;
			}
			     
            DbParameter[] parameters = new DbParameter[3];

            String query = 
				"Insert into TerminalSync" +
				"(" +
				"    TerminalId, " +
				"    Flag, " +
                "    SyncStamp" +
				")" +
				"values" +
				"(" +
				"    @p_terminal, " +
				"    @p_flag, " +
                "    @p_syncStamp" +
				");";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_terminal",Entity.Terminal);
                parameters[1] = _currentDb.CreateParameter("@p_flag",Entity.Flag);
                parameters[2] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites TerminalId and Flag for the row with Entity.Id. Resetting SyncStamp to now
        /// restarts that row's expiry window.
        /// </summary>
        private void Update(TerminalSyncBE Entity)
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return;
			}
			
            DbParameter[] parameters = new DbParameter[4];

            String query = 
				"Update TerminalSync" +
				"    Set " +
				"        TerminalId = @p_terminal, " +
				"        SyncStamp = @p_syncStamp, " +
				"        Flag = @p_flag " +
				"    Where " +
				"        Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id",Entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_terminal",Entity.Terminal);
                parameters[2] = _currentDb.CreateParameter("@p_flag",Entity.Flag);
                parameters[3] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Collects the messages addressed to this terminal (IniFile.Terminal). It removes each
        /// accepted one from the table as it goes. Rows flagged update_config or update_lockedcards
        /// are not read here. A failure in the query or in parsing is logged, and the messages
        /// gathered so far are returned.
        /// </summary>
        public List<TerminalSyncBE> GetMyMessages()
        {
            var list = new List<TerminalSyncBE>();

			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return list;
			}
			
			int terminal = RalnoRa.Utils.IniFile.Terminal;

            TerminalSyncBE terminalObject;
            DataRow row;

            DataTable table;
            
            DbParameter[] parameters = new DbParameter[1];
            String query =
	        "    Select " +
	        "        Id, " +
	        "        TerminalId, " +
	        "        Flag " +
	        "    From TerminalSync " +
	        "    Where " +
	        "        TerminalId = @p_terminal and " +
	        "        Flag != 'update_config' and " +
            "        Flag != 'update_lockedcards';";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_terminal", terminal);
                table = _currentDb.GetDataTable(query, parameters);

                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        row = table.Rows[i];

                        if (row != null)
                        {
                            terminalObject = new TerminalSyncBE();
                            terminalObject.Terminal = terminal;
                            if (!row.IsNull("Id")) terminalObject.Id = Convert.ToInt32(row["Id"].ToString());
                            if (!row.IsNull("Flag")) terminalObject.Flag = row["Flag"].ToString();
                            
                            
                            // An ADDME flag is parsed into an identifier. A message stays in the
                            // table without being returned in two cases: it carries this process's
                            // id and terminal, or it came from a BackOffice at this machine's IP.
                            // The continue skips the Delete below, so such rows remain until
                            // DeleteMyOldMessages or expiry removes them.
                            if (terminalObject.Flag.StartsWith("ADDME"))
                            {
                                AddMeMessage addMeMessage = AddMeMessage.Parse(terminalObject.Flag);
                                // Only the IP of this identifier is used, in the BackOffice check.
                                ServerIdentifier myIdentity = NetworkSyncUtils.MakeSelfIdentifier();

                                if (addMeMessage.Identifier.Pid == Process.GetCurrentProcess().Id
                                       && addMeMessage.Identifier.TerminalId == IniFile.Terminal)
                                {
                                    //it is just my assign to db message, ignoring
                                    continue;
                                }
                                //backoffice passing the config file, just ignore
                                if (addMeMessage.Identifier.DeviceType == "BackOffice"
                                       && addMeMessage.Identifier.IP.Equals(myIdentity.IP))
                                {
                                    continue;
                                }
                            }
                            else if (terminalObject.Flag.StartsWith("YOUAREACLONE"))
                            {
                                // YOUAREACLONE flags get the same two skip checks as ADDME,
                                // through KillYourselfMessage.
                                KillYourselfMessage message = KillYourselfMessage.Parse(terminalObject.Flag);
                                ServerIdentifier myIdentity = NetworkSyncUtils.MakeSelfIdentifier();

                                if (message.Identifier.Pid == Process.GetCurrentProcess().Id &&
                                    message.Identifier.TerminalId == IniFile.Terminal)
                                {
                                    //it is just my assign to db message, ignoring
                                    continue;
                                }
                                //backoffice passing the config file, just ignore
                                if (message.Identifier.DeviceType == "BackOffice"
                                    && message.Identifier.IP.Equals(myIdentity.IP))
                                {
                                    continue;
                                }
                            }

                            // The message is added before it is deleted, so it is returned even if
                            // the delete fails.
                            list.Add(terminalObject);

                            //in order to speed local processing, as soon as it is retrieved, it is deleted from database
                            try
                            {
                                // A failed delete is only logged, so the same message can come
                                // back on the next call.
                                Delete(terminalObject);
                            }
                            catch (Exception ext)
                            {
                                Log.Write(ext);
                            }
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return list;
        }

        /// <summary>
        /// Delete my own messages
        /// </summary>
        public void DeleteMyOldMessages()
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return;
			}
			
            DbParameter[] parameters = new DbParameter[1];
			
            // Clears every row addressed to this terminal, whatever its flag. That includes
            // update_config and update_lockedcards rows and those GetMyMessages skipped. Any
            // failure is silently ignored.
            String query =
				"Delete from TerminalSync " +
				"    Where " +
				"        TerminalId = @p_terminal;";
            try
            {
				parameters[0] = _currentDb.CreateParameter("@p_terminal", RalnoRa.Utils.IniFile.Terminal);
                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception)
            {
                
            }

        }


        /// <summary>
        /// Delete expired messages
        /// </summary>
        public void DeleteExpiredObjects()
        {
			if (IniFile.DbType == DbTypes.SQLITE)
			{
				return;
			}
			
            //REMOVE ALL RECORDS OLDER THAN TEN MINUTES
            var timeToCheck = DateTime.Now.AddMinutes(-MINUTES_TO_OBJECT_TIMEOUT);

            DbParameter[] parameters = new DbParameter[1];

            // Applies to every terminal's rows. For example, a run at 14:05 deletes everything
            // stamped before 13:55. Failures are ignored.
            String query =
				"Delete from TerminalSync " +
				"    Where " +
				"        SyncStamp < @p_syncStamp;";
            
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_syncStamp", timeToCheck);
                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception) { }
        }
    } // class

} // namespace
