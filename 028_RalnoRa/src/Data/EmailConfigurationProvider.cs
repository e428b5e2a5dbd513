/*
 * Reads and writes rows of the EmailConfiguration table as EmailConfigurationBE objects, and fills
 * in message templates for the mails those rows describe. A row is keyed by TerminalId, FunctionId
 * and UserId. Rows with UserId 0 belong to a terminal, rows with TerminalId 0 belong to a user,
 * and the row where both are 0 is the shared one that Get by EmailConfigurationId tries first.
 * Every query and command runs on the DbUniversal chosen at construction, except in GetVarValue,
 * which uses Db.CurrentDatabase. The DbSelectAll methods read one terminal's or user's rows and
 * insert blank rows for missing function slots. DecorateMessage first replaces the public
 * MessageParameters pairs and then bracketed variables whose values come from GetVarValue.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace RalnoRa.Data
{
    /// <summary>
    /// Instances hold a database handle and a shared template dictionary, so a provider is not
    /// stateless: MessageParameters set by one caller affect every later DecorateMessage call on
    /// the same instance.
    /// </summary>
    public class EmailConfigurationProvider : IEntityProvider<EmailConfigurationBE>
    {
        /// <summary>
        /// Handle that every query and command in this class runs against, apart from GetVarValue;
        /// it is set once by a constructor and never reassigned.
        /// </summary>
        private DbUniversal _currentDb;
        /// <summary>
        /// Literal search-and-replace pairs that both DecorateMessage overloads apply in the
        /// dictionary's enumeration order; each key is matched as plain text, not as a pattern. For
        /// example, the pair "{n}" to "5" turns "Total {n}" into "Total 5". Because this is a
        /// public field it can be set to null, which both overloads treat as having no pairs.
        /// </summary>
        public Dictionary<string, string> MessageParameters = new Dictionary<string, string>();

        /// <summary>
        /// Binds the provider to whatever Db.CurrentDatabase returns at construction time; a later
        /// change of the current database does not reach an existing instance.
        /// </summary>
        public EmailConfigurationProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the provider work on a database other than Db.CurrentDatabase; a null context is
        /// stored as is and only fails with a NullReferenceException at the first query.
        /// </summary>
        public EmailConfigurationProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        /// <summary>
        /// Looks up the configuration for one function, trying the shared row (terminal 0, user 0)
        /// first. If that row is missing or its ClientType is Internal, the row for the terminal
        /// named in IniFile is read instead, and that result replaces the first one even when it is
        /// null. Example: a shared row of type Internal and no terminal row gives null, while a
        /// shared row of any other type is returned without reading the terminal row.
        /// </summary>
        public EmailConfigurationBE Get(EmailConfigurationId FunctionId)
        {
            // The enum value is cast to the integer stored in the FunctionId column.
            EmailConfigurationBE item = Get(0, (int)FunctionId, 0);
            if (item == null || item.ClientType == EmailClientType.Internal)
                item = Get(IniFile.Terminal, (int)FunctionId, 0);
            return item;
        }

        /// <summary>
        /// Reads the configuration row that matches all three keys and maps it to an entity, or
        /// returns null when GetDataRow yields no row. UserId defaults to 0, so a call with two
        /// arguments addresses a terminal-level row. Database and conversion errors are logged and
        /// rethrown, so callers get an entity, null or an exception.
        /// </summary>
        public EmailConfigurationBE Get(int TerminalId, int FunctionId, int UserId = 0)
        {
            DbParameter[] param = new DbParameter[3];

            // The column list leaves out TerminalId and UserId because the WHERE clause already
            // fixes them; FunctionId is selected but never read back.
            string stSql = @"SELECT Id,
        FunctionId,
        SmtpServer,
        SmtpPort,
        SenderEmail,
        SmtpUser,
        SmtpPassword,
        ReceiverEmail1,
        ReceiverEmail2,
        ReceiverEmail3,
        ReceiverEmail4,
        Obs1,
        Obs2,
        SyncStamp,
        EmailSubject,
        EmailBody,
        ClientType,
        UseSSL,
        ConfigID,
        SenderName
  FROM EmailConfiguration
  WHERE TerminalId = @p_terminalId
  AND FunctionId = @p_functionId
  AND UserId = @p_userId;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_userId", UserId);
                param[1] = _currentDb.CreateParameter("@p_terminalId", TerminalId);
                param[2] = _currentDb.CreateParameter("@p_functionId", FunctionId);

                DataRow dr = _currentDb.GetDataRow(stSql, param);
                if (dr != null)
                {
                    EmailConfigurationBE item = new EmailConfigurationBE();

                    // The key fields are copied from the arguments rather than from the row, since
                    // the WHERE clause guarantees they are equal.
                    item.UserId = UserId;
                    item.TerminalId = TerminalId;
                    item.FunctionId = FunctionId;

                    // A column is copied only when it is not DBNull, so a NULL leaves the property
                    // at whatever EmailConfigurationBE gives it initially. Numbers are converted
                    // through their string form, so any provider type whose text parses as an
                    // integer is accepted.
                    if (!dr.IsNull("Id"))
                        item.Id = Convert.ToInt32(dr["Id"].ToString());
                    if (!dr.IsNull("SmtpServer"))
                        item.SmtpServer = dr["SmtpServer"].ToString();
                    if (!dr.IsNull("SmtpPort"))
                        item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());
                    if (!dr.IsNull("SenderEmail"))
                        item.SenderEmail = dr["SenderEmail"].ToString();
                    if (!dr.IsNull("SmtpUser"))
                        item.SmtpUser = dr["SmtpUser"].ToString();
                    if (!dr.IsNull("SmtpPassword"))
                        item.SmtpPassword = dr["SmtpPassword"].ToString();

                    if (!dr.IsNull("ReceiverEmail1"))
                        item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();
                    if (!dr.IsNull("ReceiverEmail2"))
                        item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();
                    if (!dr.IsNull("ReceiverEmail3"))
                        item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();
                    if (!dr.IsNull("ReceiverEmail4"))
                        item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();

                    if (!dr.IsNull("Obs1"))
                        item.Obs1 = dr["Obs1"].ToString();
                    if (!dr.IsNull("Obs2"))
                        item.Obs2 = dr["Obs2"].ToString();

                    // SyncStamp is parsed from the value's string form, so that text must be
                    // readable as a date by Convert.ToDateTime under the current culture.
                    if (!dr.IsNull("SyncStamp"))
                        item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

                    if (!dr.IsNull("EmailSubject"))
                        item.EmailSubject = dr["EmailSubject"].ToString();
                    if (!dr.IsNull("EmailBody"))
                        item.EmailBody = dr["EmailBody"].ToString();

                    // The stored integer is cast straight to EmailClientType; a number with no
                    // matching member still produces an enum value rather than an error.
                    if (!dr.IsNull("ClientType"))
                        item.ClientType = (EmailClientType)Convert.ToInt32(dr["ClientType"].ToString());

                    // Turning the column into a bool is left to DbUtil.GetBoolean, which receives
                    // the provider type along with the raw value.
                    if (!dr.IsNull("UseSSL"))
                        item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(_currentDb.DbType, dr["UseSSL"]);

                    if (!dr.IsNull("ConfigID"))
                        item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());

                    if (!dr.IsNull("SenderName"))
                        item.SenderName = dr["SenderName"].ToString();

                    return item;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The failure is written to the log and then rethrown, so callers still see the
                // exception.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every row of the table ordered by TerminalId, mapped the same way as Get except
        /// that the key columns are read from the row. An empty table or a null result from
        /// GetDataTable gives an empty list, not null.
        /// </summary>
        public List<EmailConfigurationBE> GetAll()
        {
            List<EmailConfigurationBE> items = new List<EmailConfigurationBE>();

            EmailConfigurationBE item;
            DataTable dt = new DataTable();
            string stSql = @"SELECT Id,
        UserId,
       TerminalId,
       FunctionId,
       SmtpServer,
        SmtpPort,
        SenderEmail,
        SmtpUser,
        SmtpPassword,
        ReceiverEmail1,
        ReceiverEmail2,
        ReceiverEmail3,
        ReceiverEmail4,
        Obs1,
        Obs2,
        SyncStamp,
        EmailSubject,
        EmailBody,
        ClientType,
        UseSSL,
        ConfigID,
        SenderName
   FROM EmailConfiguration
   Order By TerminalId ;";

            // Only the query sits inside the try, so a conversion error while mapping the rows
            // below propagates without being logged here.
            try
            {
                dt = _currentDb.GetDataTable(stSql);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr != null)
                    {
                        item = new EmailConfigurationBE();

                        if (!dr.IsNull("Id"))
                            item.Id = Convert.ToInt32(dr["Id"].ToString());
                        if (!dr.IsNull("UserId"))
                            item.UserId = Convert.ToInt32(dr["UserId"].ToString());
                        if (!dr.IsNull("TerminalId"))
                            item.TerminalId = Convert.ToInt32(dr["TerminalId"].ToString());
                        if (!dr.IsNull("FunctionId"))
                            item.FunctionId = Convert.ToInt32(dr["FunctionId"].ToString());
                        if (!dr.IsNull("SmtpServer"))
                            item.SmtpServer = dr["SmtpServer"].ToString();
                        if (!dr.IsNull("SmtpPort"))
                            item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());
                        if (!dr.IsNull("SenderEmail"))
                            item.SenderEmail = dr["SenderEmail"].ToString();
                        if (!dr.IsNull("SmtpUser"))
                            item.SmtpUser = dr["SmtpUser"].ToString();
                        if (!dr.IsNull("SmtpPassword"))
                            item.SmtpPassword = dr["SmtpPassword"].ToString();

                        if (!dr.IsNull("ReceiverEmail1"))
                            item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();
                        if (!dr.IsNull("ReceiverEmail2"))
                            item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();
                        if (!dr.IsNull("ReceiverEmail3"))
                            item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();
                        if (!dr.IsNull("ReceiverEmail4"))
                            item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();

                        if (!dr.IsNull("Obs1"))
                            item.Obs1 = dr["Obs1"].ToString();
                        if (!dr.IsNull("Obs2"))
                            item.Obs2 = dr["Obs2"].ToString();
                        
                        if (!dr.IsNull("SyncStamp"))
                            item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

                        if (!dr.IsNull("EmailSubject"))
                            item.EmailSubject = dr["EmailSubject"].ToString();
                        if (!dr.IsNull("EmailBody"))
                            item.EmailBody = dr["EmailBody"].ToString();

                        if (!dr.IsNull("ClientType"))
                            item.ClientType = (EmailClientType)Convert.ToInt32(dr["ClientType"].ToString());

                        if (!dr.IsNull("UseSSL"))
                            item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(_currentDb.DbType, dr["UseSSL"]);

                        if (!dr.IsNull("ConfigID"))
                            item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());

                        if (!dr.IsNull("SenderName"))
                            item.SenderName = dr["SenderName"].ToString();

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Deletes every row for the entity's terminal and user pair; FunctionId is not part of the
        /// filter, so all function slots of that pair are removed at once. Returns true whenever
        /// the command does not throw, however many rows it removed.
        /// </summary>
        public bool Delete(EmailConfigurationBE Entity)
        {
            DbParameter[] param = new DbParameter[2];

            string stSql = @"Delete from EmailConfiguration
   Where 
    TerminalId = @p_terminalId
    AND UserId = @p_userID;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_userID", Entity.UserId);
                param[1] = _currentDb.CreateParameter("@p_terminalId", Entity.TerminalId);

                _currentDb.ExecuteCommand(stSql, param);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes all rows of one user across every terminal and function. An id of 0 returns
        /// false without touching the table, because UserId 0 marks the terminal-level rows and the
        /// same statement would otherwise remove all of them.
        /// </summary>
        public bool DeleteFromUser(int id)
        {
            if (id == 0)
                return false;
            DbParameter[] param = new DbParameter[1];
            string stSql = @"Delete from EmailConfiguration
   Where 
    UserId = @p_userID;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_userID", id);

                _currentDb.ExecuteCommand(stSql, param);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes all rows of one terminal across every user and function. An id of 0 returns
        /// false without touching the table, because TerminalId 0 marks the user-level and shared
        /// rows and the same statement would otherwise remove all of them.
        /// </summary>
        public bool DeleteFromTerminal(int id)
        {
            if (id == 0)
                return false;
            DbParameter[] param = new DbParameter[1];
            string stSql = @"Delete from EmailConfiguration
   Where 
    TerminalId = @p_terminalId;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_terminalId", id);

                _currentDb.ExecuteCommand(stSql, param);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends one entity to Insert or Update according to the caller's isNew flag; nothing
        /// checks whether a row with the same keys already exists. A failure is logged inside
        /// Insert or Update and again here, then rethrown.
        /// </summary>
        public bool Save(EmailConfigurationBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same isNew choice to every item, in list order. The first failure stops the
        /// loop, and the items handled before it stay written, since nothing here wraps the loop in
        /// a transaction. A null list throws as soon as it is enumerated.
        /// </summary>
        public bool Save(List<EmailConfigurationBE> emailConfigs, bool isNew)
        {
            try
            {
                foreach (EmailConfigurationBE item in emailConfigs)
                {
                    if (isNew)
                        Insert(item);
                    else
                        Update(item);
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
        /// Inserts one row with every column except Id, which the database fills in. The generated
        /// Id is not read back, so the entity passed in keeps its previous Id value.
        /// </summary>
        private void Insert(EmailConfigurationBE item)
        {
            DbParameter[] param = new DbParameter[21];
            string stSql = @"Insert into EmailConfiguration(
    UserId,
    TerminalId,
    FunctionId,
    SmtpServer,
    SmtpPort,
    SenderEmail,
    SmtpUser,
    SmtpPassword,
    ReceiverEmail1,
    ReceiverEmail2,
    ReceiverEmail3,
    ReceiverEmail4,
    Obs1,
    Obs2,
    SyncStamp,
    EmailSubject,
    EmailBody,
    ClientType,
    UseSSL,
    ConfigID,
    SenderName
)values(
    @p_userId,
    @p_terminalId,
    @p_functionId,
    @p_smtpServer,
    @p_smtpPort,
    @p_senderEmail,
    @p_smtpUser,
    @p_smtpPassword,
    @p_receiverEmail1,
    @p_receiverEmail2,
    @p_receiverEmail3,
    @p_receiverEmail4,
    @p_obs1,
    @p_obs2,
    @p_syncStamp,
    @p_emailSubject,
    @p_emailBody,
    @p_clientType,
    @p_useSSL,
    @p_configID,
    @p_senderName
);";
            try
            {
                param[0] = _currentDb.CreateParameter("@p_userId", item.UserId);
                param[1] = _currentDb.CreateParameter("@p_terminalId", item.TerminalId);
                param[2] = _currentDb.CreateParameter("@p_functionId", item.FunctionId);

                param[3] = _currentDb.CreateParameter("@p_smtpServer", item.SmtpServer);
                param[4] = _currentDb.CreateParameter("@p_smtpPort", item.SmtpPort);
                param[5] = _currentDb.CreateParameter("@p_senderEmail", item.SenderEmail);
                param[6] = _currentDb.CreateParameter("@p_smtpUser", item.SmtpUser);
                param[7] = _currentDb.CreateParameter("@p_smtpPassword", item.SmtpPassword);

                param[8] = _currentDb.CreateParameter("@p_receiverEmail1", item.ReceiverEmail1);
                param[9] = _currentDb.CreateParameter("@p_receiverEmail2", item.ReceiverEmail2);
                param[10] = _currentDb.CreateParameter("@p_receiverEmail3", item.ReceiverEmail3);
                param[11] = _currentDb.CreateParameter("@p_receiverEmail4", item.ReceiverEmail4); 
                
                param[12] = _currentDb.CreateParameter("@p_obs1", item.Obs1);
                param[13] = _currentDb.CreateParameter("@p_obs2", item.Obs2);

                // SyncStamp is always the local time of the insert; item.SyncStamp is ignored.
                param[14] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

                param[15] = _currentDb.CreateParameter("@p_emailSubject", item.EmailSubject);
                param[16] = _currentDb.CreateParameter("@p_emailBody", item.EmailBody);

                param[17] = _currentDb.CreateParameter("@p_clientType", item.ClientType);
                param[18] = _currentDb.CreateParameter("@p_useSSL", item.UseSSL);
                param[19] = _currentDb.CreateParameter("@p_configID", item.ConfigID);
                param[20] = _currentDb.CreateParameter("@p_senderName", item.SenderName);

                _currentDb.ExecuteCommand(stSql, param);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites every column of the row identified by TerminalId, FunctionId and UserId. The
        /// key columns appear in both SET and WHERE with the same parameters, so they get their
        /// existing values again and this method cannot move a row to other keys.
        /// </summary>
        private void Update(EmailConfigurationBE item)
        {
            DbParameter[] param = new DbParameter[21];
            string stSql = @"Update EmailConfiguration
    Set 
        TerminalId = @p_terminalId,
        FunctionId = @p_functionId,
        SmtpServer = @p_smtpServer,
        SmtpPort = @p_smtpPort,
        SenderEmail = @p_senderEmail,
        SmtpUser = @p_smtpUser,
        SmtpPassword = @p_smtpPassword,
        ReceiverEmail1 = @p_receiverEmail1,
        ReceiverEmail2 = @p_receiverEmail2,
        ReceiverEmail3 = @p_receiverEmail3,
        ReceiverEmail4 = @p_receiverEmail4,
        Obs1 = @p_obs1,
        Obs2 = @p_obs2,
        SyncStamp = @p_syncStamp,
        EmailSubject = @p_emailSubject, 
        EmailBody = @p_emailBody, 
        ClientType = @p_clientType, 
        UseSSL = @p_useSSL, 
        ConfigID = @p_configID, 
        SenderName = @p_senderName
    Where 
        TerminalId = @p_terminalId
    AND FunctionId = @p_functionId
   AND UserId = @p_userId;";
            try
            {
                param[0] = _currentDb.CreateParameter("@p_userId", item.UserId);
                param[1] = _currentDb.CreateParameter("@p_terminalId", item.TerminalId);
                param[2] = _currentDb.CreateParameter("@p_functionId", item.FunctionId);

                param[3] = _currentDb.CreateParameter("@p_smtpServer", item.SmtpServer);
                param[4] = _currentDb.CreateParameter("@p_smtpPort", item.SmtpPort);
                param[5] = _currentDb.CreateParameter("@p_senderEmail", item.SenderEmail);
                param[6] = _currentDb.CreateParameter("@p_smtpUser", item.SmtpUser);
                param[7] = _currentDb.CreateParameter("@p_smtpPassword", item.SmtpPassword);

                param[8] = _currentDb.CreateParameter("@p_receiverEmail1", item.ReceiverEmail1);
                param[9] = _currentDb.CreateParameter("@p_receiverEmail2", item.ReceiverEmail2);
                param[10] = _currentDb.CreateParameter("@p_receiverEmail3", item.ReceiverEmail3);
                param[11] = _currentDb.CreateParameter("@p_receiverEmail4", item.ReceiverEmail4);

                param[12] = _currentDb.CreateParameter("@p_obs1", item.Obs1);
                param[13] = _currentDb.CreateParameter("@p_obs2", item.Obs2);

                // As in Insert, SyncStamp becomes the current local time on every update, whatever
                // the entity holds.
                param[14] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);

                param[15] = _currentDb.CreateParameter("@p_emailSubject", item.EmailSubject);
                param[16] = _currentDb.CreateParameter("@p_emailBody", item.EmailBody);

                param[17] = _currentDb.CreateParameter("@p_clientType", item.ClientType);
                param[18] = _currentDb.CreateParameter("@p_useSSL", item.UseSSL);
                param[19] = _currentDb.CreateParameter("@p_configID", item.ConfigID);
                param[20] = _currentDb.CreateParameter("@p_senderName", item.SenderName);

                _currentDb.ExecuteCommand(stSql, param);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Updates each entity in list order and returns how many succeeded. Any failure is
        /// rethrown, so a returned count always equals the list's Count. Update already logs the
        /// error, so this loop does not log it again.
        /// </summary>
        public int DbUpdateList(List<EmailConfigurationBE> emailConfigs)
        {
            int count = 0;
            foreach (EmailConfigurationBE emailConfigBE in emailConfigs)
            {
                try
                {
                    Update(emailConfigBE);
                    count++;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the five terminal-level configurations (functions 0 to 4, UserId 0) and creates
        /// any that are missing. The terminal is the one in IniFile, or the shared terminal 0 when
        /// isTerminal is false. Apart from how the terminal is chosen, it does the same as the int
        /// overload below.
        /// </summary>
        public List<EmailConfigurationBE> DbSelectAllOfTerminal(bool isTerminal)
        {
            List<EmailConfigurationBE> emailConfigs = new List<EmailConfigurationBE>();
            // One flag per function slot, 0 to 4. A slot stays true when no stored row claims it,
            // and then gets a blank row inserted.
            bool[] functions = { true, true, true, true, true };

            int terminalId = 0;
            if (isTerminal)
                terminalId = Utils.IniFile.Terminal;
            else
                terminalId = 0;

            emailConfigs = EmailConfigurationSelectAllOfTerminal(terminalId);

            if (emailConfigs == null)
                emailConfigs = new List<EmailConfigurationBE>();

            // Every stored FunctionId must lie between 0 and 4, or this indexing throws
            // IndexOutOfRangeException before any insert. Duplicate rows only clear the same flag
            // twice, and all of them stay in the returned list.
            foreach (EmailConfigurationBE configBE in emailConfigs)
                functions[configBE.FunctionId] = false;

            for (int i = 0; i < functions.Length; i++)
            {
                if (functions[i])
                {
                    // ConfigID is built by appending the slot number to the digits of the IniFile
                    // terminal: terminal 12 and slot 3 give the text "123" and the value 123. It
                    // uses IniFile.Terminal even when terminalId is 0. A combined number beyond
                    // the int range makes Convert.ToInt32 throw OverflowException.
                    EmailConfigurationBE item = new EmailConfigurationBE()
                    {
                        UserId = 0,
                        TerminalId = terminalId,
                        FunctionId = i,
                        ConfigID = Convert.ToInt32(Utils.IniFile.Terminal.ToString() + i.ToString())
                    };

                    try
                    {
                        // The row is inserted before it is added to the list. A failed insert is
                        // rethrown, which leaves the earlier inserts in place and returns nothing.
                        Insert(item);
                        emailConfigs.Add(item);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return emailConfigs;
        }

        /// <summary>
        /// Works like the bool overload but for an explicit terminal id. New rows still take their
        /// ConfigID from the IniFile terminal, not from terminalId: terminalId 7 with IniFile
        /// terminal 12 gives ConfigIDs 120 to 124.
        /// </summary>
        public List<EmailConfigurationBE> DbSelectAllOfTerminal(int terminalId)
        {
            List<EmailConfigurationBE> emailConfigs = new List<EmailConfigurationBE>();
            bool[] functions = { true, true, true, true, true };

            emailConfigs = EmailConfigurationSelectAllOfTerminal(terminalId);

            if (emailConfigs == null)
                emailConfigs = new List<EmailConfigurationBE>();

            // Rows already stored clear their slot flag, so only the empty slots reach the insert
            // loop below.
            foreach (EmailConfigurationBE configBE in emailConfigs)
                functions[configBE.FunctionId] = false;

            for (int i = 0; i < functions.Length; i++)
            {
                if (functions[i])
                {
                    EmailConfigurationBE item = new EmailConfigurationBE()
                    {
                        UserId = 0,
                        TerminalId = terminalId,
                        FunctionId = i,
                        ConfigID = Convert.ToInt32(IniFile.Terminal.ToString() + i.ToString())
                    };

                    try
                    {
                        Insert(item);
                        emailConfigs.Add(item);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return emailConfigs;
        }

        /// <summary>
        /// Reads all terminal-level rows (UserId 0) of one terminal, with no ordering and no filter
        /// on function. Obs1 and Obs2 are not selected, so the entities returned here and by the
        /// DbSelectAllOfTerminal methods do not carry them.
        /// </summary>
        private List<EmailConfigurationBE> EmailConfigurationSelectAllOfTerminal(int TerminalId)
        {
            List<EmailConfigurationBE> items = new List<EmailConfigurationBE>();

            EmailConfigurationBE item;
            DataTable dt = new DataTable();
            DbParameter[] param = new DbParameter[1];

            string stSql = @"SELECT Id,
        FunctionId,
        SmtpServer,
        SmtpPort,
        SenderEmail,
        SmtpUser,
        SmtpPassword,
        ReceiverEmail1,
        ReceiverEmail2,
        ReceiverEmail3,
        ReceiverEmail4,
        SyncStamp,
        EmailSubject,
        EmailBody,
        ClientType,
        UseSSL,
        ConfigID,
        SenderName
   FROM EmailConfiguration
   WHERE TerminalId = @p_terminalId
    AND UserId = 0;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_terminalId", TerminalId);

                dt = _currentDb.GetDataTable(stSql, param);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr != null)
                    {
                        item = new EmailConfigurationBE();

                        // The key fields come from the filter values rather than from the row,
                        // since the WHERE clause fixes them.
                        item.UserId = 0;
                        item.TerminalId = TerminalId;

                        if (!dr.IsNull("Id"))
                            item.Id = Convert.ToInt32(dr["Id"].ToString());
                        if (!dr.IsNull("FunctionId"))
                            item.FunctionId = Convert.ToInt32(dr["FunctionId"].ToString());
                        if (!dr.IsNull("SmtpServer"))
                            item.SmtpServer = dr["SmtpServer"].ToString();
                        if (!dr.IsNull("SmtpPort"))
                            item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());
                        if (!dr.IsNull("SenderEmail"))
                            item.SenderEmail = dr["SenderEmail"].ToString();
                        if (!dr.IsNull("SmtpUser"))
                            item.SmtpUser = dr["SmtpUser"].ToString();
                        if (!dr.IsNull("SmtpPassword"))
                            item.SmtpPassword = dr["SmtpPassword"].ToString();
                        if (!dr.IsNull("ReceiverEmail1"))
                            item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();
                        if (!dr.IsNull("ReceiverEmail2"))
                            item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();
                        if (!dr.IsNull("ReceiverEmail3"))
                            item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();
                        if (!dr.IsNull("ReceiverEmail4"))
                            item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();
                        if (!dr.IsNull("SyncStamp"))
                            item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

                        if (!dr.IsNull("EmailSubject"))
                            item.EmailSubject = dr["EmailSubject"].ToString();
                        if (!dr.IsNull("EmailBody"))
                            item.EmailBody = dr["EmailBody"].ToString();

                        if (!dr.IsNull("ClientType"))
                            item.ClientType = (EmailClientType)Convert.ToInt32(dr["ClientType"].ToString());

                        if (!dr.IsNull("UseSSL"))
                            item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(_currentDb.DbType, dr["UseSSL"]);

                        if (!dr.IsNull("ConfigID"))
                            item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());

                        if (!dr.IsNull("SenderName"))
                            item.SenderName = dr["SenderName"].ToString();

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Returns one user's user-level configurations (TerminalId 0) for function slots 0, 2, 3
        /// and 4, in that order; slot 1 is never returned or created for users. Missing slots get a
        /// blank row inserted. Unlike the terminal version, a failed insert is only logged, so that
        /// slot is left out of the result and the method still returns.
        /// </summary>
        public List<EmailConfigurationBE> DbSelectAllOfUser(int userId)
        {
            List<EmailConfigurationBE> emailConfigs = new List<EmailConfigurationBE>();
            // true marks a slot that this method returns; index 1 is false, so rows with
            // FunctionId 1 are read but dropped.
            bool[] functions = { true, false, true, true, true };
            EmailConfigurationBE[] configs = new EmailConfigurationBE[5];

            emailConfigs = EmailConfigurationSelectAllOfUser(userId);

            if (emailConfigs == null)
                emailConfigs = new List<EmailConfigurationBE>();

            EmailConfigurationBE emailConfigBE;
            for (int i = 0; i < emailConfigs.Count; i++)
            {
                emailConfigBE = emailConfigs[i];
                // Rows whose FunctionId is outside 0 to 4, or falls on a disabled slot, are
                // skipped instead of throwing. When several rows share a slot, the last one read
                // wins: rows with FunctionId 2, 7 and 2 leave configs[2] holding the second 2-row
                // and nothing else.
                if (emailConfigBE.FunctionId >= 0 && emailConfigBE.FunctionId < functions.Length)
                    if (functions[emailConfigBE.FunctionId])
                        configs[emailConfigBE.FunctionId] = emailConfigBE;
            }

            // The list is rebuilt from configs below, so the result holds one entry per enabled
            // slot in slot order, whatever order the rows came in.
            emailConfigs.Clear();

            for (int i = 0; i < functions.Length; i++)
            {
                if (functions[i])
                {
                    if (configs[i] == null)
                    {
                        // New user rows get no ConfigID, unlike those of the terminal versions, so
                        // that column is inserted with the entity's default value.
                        emailConfigBE = new EmailConfigurationBE()
                        {
                            UserId = userId,
                            TerminalId = 0,
                            FunctionId = i
                        };

                        try
                        {
                            Insert(emailConfigBE);
                            emailConfigs.Add(emailConfigBE);
                        }
                        catch (Exception ex)
                        {
                            RalnoRa.Utils.Log.Write(ex);
                        }
                    }
                    else
                        emailConfigs.Add(configs[i]);
                }
            }

            return emailConfigs;
        }

        /// <summary>
        /// Reads all user-level rows (TerminalId 0) of one user; as with the terminal reader, Obs1
        /// and Obs2 are not selected. Passing 0 returns the shared rows.
        /// </summary>
        private List<EmailConfigurationBE> EmailConfigurationSelectAllOfUser(int UserId)
        {
            List<EmailConfigurationBE> items = new List<EmailConfigurationBE>();

            EmailConfigurationBE item;
            DataTable dt = new DataTable();
            DbParameter[] param = new DbParameter[1];

            string stSql = @"SELECT Id,
        FunctionId,
        SmtpServer,
        SmtpPort,
        SenderEmail,
        SmtpUser,
        SmtpPassword,
        ReceiverEmail1,
        ReceiverEmail2,
        ReceiverEmail3,
        ReceiverEmail4,
        SyncStamp,
        EmailSubject,
        EmailBody,
        ClientType,
        UseSSL,
        ConfigID,
        SenderName
   FROM EmailConfiguration
   WHERE TerminalId = 0
    AND UserId = @p_userId;";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_userId", UserId);

                dt = _currentDb.GetDataTable(stSql, param);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr != null)
                    {
                        item = new EmailConfigurationBE();

                        item.UserId = UserId;
                        item.TerminalId = 0;

                        if (!dr.IsNull("Id"))
                            item.Id = Convert.ToInt32(dr["Id"].ToString());
                        if (!dr.IsNull("FunctionId"))
                            item.FunctionId = Convert.ToInt32(dr["FunctionId"].ToString());
                        if (!dr.IsNull("SmtpServer"))
                            item.SmtpServer = dr["SmtpServer"].ToString();
                        if (!dr.IsNull("SmtpPort"))
                            item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());
                        if (!dr.IsNull("SenderEmail"))
                            item.SenderEmail = dr["SenderEmail"].ToString();
                        if (!dr.IsNull("SmtpUser"))
                            item.SmtpUser = dr["SmtpUser"].ToString();
                        if (!dr.IsNull("SmtpPassword"))
                            item.SmtpPassword = dr["SmtpPassword"].ToString();
                        if (!dr.IsNull("ReceiverEmail1"))
                            item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();
                        if (!dr.IsNull("ReceiverEmail2"))
                            item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();
                        if (!dr.IsNull("ReceiverEmail3"))
                            item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();
                        if (!dr.IsNull("ReceiverEmail4"))
                            item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();
                        
                        if (!dr.IsNull("SyncStamp"))
                            item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

                        if (!dr.IsNull("EmailSubject"))
                            item.EmailSubject = dr["EmailSubject"].ToString();
                        if (!dr.IsNull("EmailBody"))
                            item.EmailBody = dr["EmailBody"].ToString();

                        if (!dr.IsNull("ClientType"))
                            item.ClientType = (EmailClientType)Convert.ToInt32(dr["ClientType"].ToString());

                        if (!dr.IsNull("UseSSL"))
                            item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(_currentDb.DbType, dr["UseSSL"]);

                        if (!dr.IsNull("ConfigID"))
                            item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());

                        if (!dr.IsNull("SenderName"))
                            item.SenderName = dr["SenderName"].ToString();

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Reads every user-level row (TerminalId 0 and UserId not 0) in one query and groups the
        /// rows by UserId. A user without rows is absent from the dictionary, and unlike
        /// DbSelectAllOfUser, no blank rows are created here.
        /// </summary>
        public Dictionary<int, List<EmailConfigurationBE>> GetAllEmailConfigurationForUsers()
        {
            Dictionary<int, List<EmailConfigurationBE>> emailConfigsPerUser = new Dictionary<int, List<EmailConfigurationBE>>();

            EmailConfigurationBE item;
            DataTable dt = new DataTable();
            DbParameter[] param = new DbParameter[1];

            string stSql = @"SELECT Id,
       UserId,
        FunctionId,
        SmtpServer,
        SmtpPort,
        SenderEmail,
        SmtpUser,
        SmtpPassword,
        ReceiverEmail1,
        ReceiverEmail2,
        ReceiverEmail3,
        ReceiverEmail4,
        SyncStamp,
        EmailSubject,
        EmailBody,
        ClientType,
        UseSSL,
        ConfigID,
        SenderName
   FROM EmailConfiguration
   WHERE TerminalId = 0
    AND UserId <> 0;";

            try
            {
                dt = _currentDb.GetDataTable(stSql);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr != null)
                    {
                        item = new EmailConfigurationBE();

                        item.TerminalId = 0;

                        if (!dr.IsNull("UserId"))
                            item.UserId = Convert.ToInt32(dr["UserId"].ToString());
                        if (!dr.IsNull("Id"))
                            item.Id = Convert.ToInt32(dr["Id"].ToString());
                        if (!dr.IsNull("FunctionId"))
                            item.FunctionId = Convert.ToInt32(dr["FunctionId"].ToString());
                        if (!dr.IsNull("SmtpServer"))
                            item.SmtpServer = dr["SmtpServer"].ToString();
                        if (!dr.IsNull("SmtpPort"))
                            item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());
                        if (!dr.IsNull("SenderEmail"))
                            item.SenderEmail = dr["SenderEmail"].ToString();
                        if (!dr.IsNull("SmtpUser"))
                            item.SmtpUser = dr["SmtpUser"].ToString();
                        if (!dr.IsNull("SmtpPassword"))
                            item.SmtpPassword = dr["SmtpPassword"].ToString();
                        if (!dr.IsNull("ReceiverEmail1"))
                            item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();
                        if (!dr.IsNull("ReceiverEmail2"))
                            item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();
                        if (!dr.IsNull("ReceiverEmail3"))
                            item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();
                        if (!dr.IsNull("ReceiverEmail4"))
                            item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();
                        if (!dr.IsNull("SyncStamp"))
                            item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
                        
                        if (!dr.IsNull("EmailSubject"))
                            item.EmailSubject = dr["EmailSubject"].ToString();
                        if (!dr.IsNull("EmailBody"))
                            item.EmailBody = dr["EmailBody"].ToString();

                        if (!dr.IsNull("ClientType"))
                            item.ClientType = (EmailClientType)Convert.ToInt32(dr["ClientType"].ToString());

                        if (!dr.IsNull("UseSSL"))
                            item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(_currentDb.DbType, dr["UseSSL"]);

                        if (!dr.IsNull("ConfigID"))
                            item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());

                        if (!dr.IsNull("SenderName"))
                            item.SenderName = dr["SenderName"].ToString();

                        // A list is created the first time a user id appears, so each key maps to
                        // all of that user's rows in the order they were read.
                        if (!emailConfigsPerUser.ContainsKey(item.UserId))
                            emailConfigsPerUser.Add(item.UserId, new List<EmailConfigurationBE>());

                        emailConfigsPerUser[item.UserId].Add(item);
                    }
                }
            }

            return emailConfigsPerUser;
        }

        /// <summary>
        /// Applies the MessageParameters pairs to the text one after another. A null message
        /// returns an empty string, and a null MessageParameters returns the message unchanged.
        /// Each pair works on the output of the one before, so a value that contains a later key is
        /// itself replaced.
        /// </summary>
        public string DecorateMessage(string message)
        {
            string DecoratedMessage = "";

            if (message == null)
                return DecoratedMessage;

            if (MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> pair in MessageParameters)
                {
                    // string.Replace with two strings compares ordinally and case-sensitively, so
                    // a key must match the text exactly, including case.
                    message = message.Replace(pair.Key, pair.Value);
                }

                DecoratedMessage = message;
            }
            else
            {
                DecoratedMessage = message;
            }

            return DecoratedMessage;
        }

        /// <summary>
        /// Applies MessageParameters as the one-argument overload does, then fills bracketed
        /// variables from emailVars; a null emailVars skips that second step. This overload has no
        /// null check, so message must not be null when MessageParameters is set.
        /// </summary>
        public string DecorateMessage(string message, Dictionary<string, UserVarsBE> emailVars)
        {
            string DecoratedMessage = "";

            if (MessageParameters != null)
            {
                foreach (KeyValuePair<string, string> pair in MessageParameters)
                {
                    message = message.Replace(pair.Key, pair.Value);
                }

                DecoratedMessage = message;
            }
            else
            {
                DecoratedMessage = message;
            }

            // aplica template se existir
            if (emailVars != null)
            {
                // Matches a "[" followed by the shortest run of non-space characters up to a "]",
                // so "[TOTAL]" matches while "[TWO WORDS]" does not.
                Regex r = new Regex(@"(\[)\S*?(\])");
                // Tokens are found in message, while the replacements go into DecoratedMessage, so
                // text brought in by a variable's value is never scanned for more tokens.
                Match m = r.Match(message);
                while (m.Success)
                {
                    // The name is looked up exactly as written, but the replaced text is its
                    // upper-case form. So a token is filled when its name is written in upper case
                    // and emailVars has that exact key, for example [TOTAL] with key TOTAL. Each
                    // match calls GetVarValue again, so a SqlQuery variable that appears twice
                    // runs its query twice.
                    string varname = m.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                    if (emailVars.ContainsKey(varname))
                        DecoratedMessage = DecoratedMessage.Replace("[" + varname.ToUpper() + "]", GetVarValue(emailVars[varname]));
                    m = m.NextMatch();
                }
            }

            return DecoratedMessage;
        }

        /// <summary>
        /// Resolves one variable by its type. SqlQuery runs Value as SQL text on
        /// Db.CurrentDatabase, not on this provider's database. License returns Value as stored,
        /// and NullOrEmpty and any other type give an empty string. userVars must not be null.
        /// </summary>
        public string GetVarValue(UserVarsBE userVars)
        {
            if (userVars.Type == UserVarType.SqlQuery)
            {
                DataRow row = Db.CurrentDatabase.GetDataRow(userVars.Value);
                // Only column 0 of the row is used, so a query returning several columns
                // contributes just its first. No row, or a NULL in that column, gives an empty
                // string.
                if (row != null && !row.IsNull(0))
                    return row[0].ToString();
                return "";
            }
            else if (userVars.Type == UserVarType.NullOrEmpty)
            {
                return "";
            }
            else if (userVars.Type == UserVarType.License)
            {
                return userVars.Value;
            }

            return "";
        }
    }
}
