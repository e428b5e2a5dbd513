/*
 * Stores and loads email sending settings in the SQLite EmailConfiguration table, as part of the
 * SqliteDA data-access class. Writes bind the fields of an EmailConfigurationBE as named
 * parameters and pass them to ExecuteCommand. Reads use GetDataRow or GetDataTable and copy each
 * non-null column into a new EmailConfigurationBE, so null columns keep the entity's own defaults.
 * Update and the single select find a row by the triple UserId, TerminalId and FunctionId. Delete
 * and the list queries use looser filters, where a zero in UserId or TerminalId picks out one
 * group of rows. Each database call is wrapped so that a failure is logged with Log.Write and then
 * rethrown.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Mono.Data.Sqlite;

    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public partial class SqliteDA
    {
        /// <summary>
        /// Adds one row built from every field of item except Id, which the statement leaves out,
        /// so any Id the row gets comes from the database. The result of ExecuteCommand is returned
        /// unchanged. Nothing checks for an existing row with the same UserId, TerminalId and
        /// FunctionId, so inserting one triple twice stores two rows unless the table forbids it.
        /// EmailConfigurationSelect then maps only the single row that GetDataRow yields.
        /// </summary>
        public int EmailConfigurationInsert(EmailConfigurationBE item)
        {
            int iResult;
            SqliteParameter[] Parameters;
            string SqlText;
            // Twenty-one slots, one for each placeholder in the statement below; adding a column
            // means growing this array and both SQL lists together.
            Parameters = new SqliteParameter[21];

            // The column list and the values list are matched by position, so both must keep the
            // same order.
            SqlText = ""
                + "Insert into EmailConfiguration("
                + "    UserId, TerminalId, FunctionId, SmtpServer, SmtpPort, SenderEmail, SmtpUser, SmtpPassword, ReceiverEmail1, "
                + "    ReceiverEmail2, ReceiverEmail3, ReceiverEmail4, Obs1, Obs2, SyncStamp, EmailSubject, EmailBody, ClientType, UseSSL, ConfigID, SenderName "
                + ")"
                    + "values("
                + "    @p_userId, @p_terminalId, @p_functionId, @p_smtpServer, @p_smtpPort, @p_senderEmail, @p_smtpUser, @p_smtpPassword, @p_receiverEmail1,"
                + "    @p_receiverEmail2, @p_receiverEmail3, @p_receiverEmail4, @p_obs1, @p_obs2, @p_syncStamp, @p_emailSubject, @p_emailBody, @p_clientType, @p_useSSL, "
                + "    @p_configID, @p_senderName "
                + ");";

            try
            {
                Parameters[0] = new SqliteParameter("@p_userId", item.UserId) { Value = item.UserId };
                Parameters[1] = new SqliteParameter("@p_terminalId", item.TerminalId) { Value = item.TerminalId };
                // FunctionId and SmtpPort are bound as text, while the read methods parse them
                // back with Convert.ToInt32, so the stored values must stay numeric text such as
                // "25" for later reads to succeed.
                Parameters[2] = new SqliteParameter("@p_functionId", DbType.String) { Value = item.FunctionId };
                Parameters[3] = new SqliteParameter("@p_smtpServer", DbType.String) { Value = item.SmtpServer };
                Parameters[4] = new SqliteParameter("@p_smtpPort", DbType.String) { Value = item.SmtpPort };
                Parameters[5] = new SqliteParameter("@p_senderEmail", DbType.String) { Value = item.SenderEmail };
                Parameters[6] = new SqliteParameter("@p_smtpUser", DbType.String) { Value = item.SmtpUser };
                Parameters[7] = new SqliteParameter("@p_smtpPassword", DbType.String) { Value = item.SmtpPassword };
                Parameters[8] = new SqliteParameter("@p_receiverEmail1", DbType.String) { Value = item.ReceiverEmail1 };
                Parameters[9] = new SqliteParameter("@p_receiverEmail2", DbType.String) { Value = item.ReceiverEmail2 };
                Parameters[10] = new SqliteParameter("@p_receiverEmail3", DbType.String) { Value = item.ReceiverEmail3 };
                Parameters[11] = new SqliteParameter("@p_receiverEmail4", DbType.String) { Value = item.ReceiverEmail4 };
                Parameters[12] = new SqliteParameter("@p_obs1", DbType.String) { Value = item.Obs1 };
                Parameters[13] = new SqliteParameter("@p_obs2", DbType.String) { Value = item.Obs2 };
                // SyncStamp ignores item.SyncStamp and takes the local clock at the moment of the
                // call, so the row records when it was written and not any value the caller set.
                Parameters[14] = new SqliteParameter("@p_syncStamp", DbType.DateTime) { Value = DateTime.Now };
                Parameters[15] = new SqliteParameter("@p_emailSubject", DbType.String) { Value = item.EmailSubject };
                Parameters[16] = new SqliteParameter("@p_emailBody", DbType.String) { Value = item.EmailBody };
                Parameters[17] = new SqliteParameter("@p_clientType", DbType.Int32) { Value = item.ClientType };
                // Bound as a boolean; the read methods treat the stored value as true when its
                // text is "1" or "True" in any letter case.
                Parameters[18] = new SqliteParameter("@p_useSSL", DbType.Boolean) { Value = item.UseSSL };
                Parameters[19] = new SqliteParameter("@p_configId", DbType.Int32) { Value = item.ConfigID };
                Parameters[20] = new SqliteParameter("@p_senderName", DbType.String) { Value = item.SenderName };

                // The whole statement is sent in one call, and its integer result goes back to the
                // caller as is.
                iResult = this.ExecuteCommand(SqlText, Parameters);
            }
            catch (Exception ex)
            {
                // Logged here and then rethrown, so callers still receive the failure.
                Log.Write(ex);
                throw ex;
            }

            return iResult;
        }

        /// <summary>
        /// Overwrites all settings of the row that matches item's TerminalId, FunctionId and
        /// UserId. These key columns are also the filter, so TerminalId and FunctionId are written
        /// back with the values they were matched on, and UserId is never changed. This method
        /// cannot move a configuration to another user or terminal. Id is neither set nor used.
        /// When no row matches, the statement changes nothing and raises no error, so the caller
        /// has to judge success from the returned value.
        /// </summary>
        public int EmailConfigurationUpdate(EmailConfigurationBE item)
        {
            int iResult;
            SqliteParameter[] Parameters;
            string SqlText;
            Parameters = new SqliteParameter[21];

            // With an item whose UserId is 3, TerminalId 0 and FunctionId 5, only a row holding
            // exactly those three values is changed; rows of the same user for other functions
            // stay as they were.
            SqlText = ""
                + "Update EmailConfiguration"
                + "    Set "
                + "        TerminalId = @p_terminalId,"
                + "        FunctionId = @p_functionId,"
                + "        SmtpServer = @p_smtpServer,"
                + "        SmtpPort = @p_smtpPort,"
                + "        SenderEmail = @p_senderEmail,"
                + "        SmtpUser = @p_smtpUser,"
                + "        SmtpPassword = @p_smtpPassword,"
                + "        ReceiverEmail1 = @p_receiverEmail1,"
                + "        ReceiverEmail2 = @p_receiverEmail2,"
                + "        ReceiverEmail3 = @p_receiverEmail3,"
                + "        ReceiverEmail4 = @p_receiverEmail4,"
                + "        Obs1 = @p_obs1,"
                + "        Obs2 = @p_obs2,"
                + "        SyncStamp = @p_syncStamp, "
                + "        EmailSubject = @p_emailSubject, "
                + "        EmailBody = @p_emailBody, "
                + "        ClientType = @p_clientType, "
                + "        UseSSL = @p_useSSL, "
                + "        ConfigID = @p_configId, "
                + "        SenderName = @p_senderName "
                + "    Where "
                + "        TerminalId = @p_terminalId "
                + "    AND FunctionId = @p_functionId"
                + "    AND UserId = @p_userId;";

            try
            {
                // The parameter set mirrors the insert, so the same entity can be saved either
                // way; @p_userId appears only in the Where clause.
                Parameters[0] = new SqliteParameter("@p_userId", item.UserId) { Value = item.UserId };
                Parameters[1] = new SqliteParameter("@p_terminalId", item.TerminalId) { Value = item.TerminalId };
                Parameters[2] = new SqliteParameter("@p_functionId", DbType.String) { Value = item.FunctionId };
                Parameters[3] = new SqliteParameter("@p_smtpServer", DbType.String) { Value = item.SmtpServer };
                Parameters[4] = new SqliteParameter("@p_smtpPort", DbType.String) { Value = item.SmtpPort };
                Parameters[5] = new SqliteParameter("@p_senderEmail", DbType.String) { Value = item.SenderEmail };
                Parameters[6] = new SqliteParameter("@p_smtpUser", DbType.String) { Value = item.SmtpUser };
                Parameters[7] = new SqliteParameter("@p_smtpPassword", DbType.String) { Value = item.SmtpPassword };
                Parameters[8] = new SqliteParameter("@p_receiverEmail1", DbType.String) { Value = item.ReceiverEmail1 };
                Parameters[9] = new SqliteParameter("@p_receiverEmail2", DbType.String) { Value = item.ReceiverEmail2 };
                Parameters[10] = new SqliteParameter("@p_receiverEmail3", DbType.String) { Value = item.ReceiverEmail3 };
                Parameters[11] = new SqliteParameter("@p_receiverEmail4", DbType.String) { Value = item.ReceiverEmail4 };
                Parameters[12] = new SqliteParameter("@p_obs1", DbType.String) { Value = item.Obs1 };
                Parameters[13] = new SqliteParameter("@p_obs2", DbType.String) { Value = item.Obs2 };
                // As in the insert, the stamp is renewed from the local clock on every update.
                Parameters[14] = new SqliteParameter("@p_syncStamp", DbType.DateTime) { Value = DateTime.Now };
                Parameters[15] = new SqliteParameter("@p_emailSubject", DbType.String) { Value = item.EmailSubject };
                Parameters[16] = new SqliteParameter("@p_emailBody", DbType.String) { Value = item.EmailBody };
                Parameters[17] = new SqliteParameter("@p_clientType", DbType.Int32) { Value = item.ClientType };
                Parameters[18] = new SqliteParameter("@p_useSSL", DbType.Boolean) { Value = item.UseSSL };
                Parameters[19] = new SqliteParameter("@p_configId", DbType.Int32) { Value = item.ConfigID };
                Parameters[20] = new SqliteParameter("@p_senderName", DbType.String) { Value = item.SenderName };

                iResult = this.ExecuteCommand(SqlText, Parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return iResult;
        }

        /// <summary>
        /// Removes every row that shares item's TerminalId and UserId, whatever its FunctionId, so
        /// one call can clear several function entries at once. The other fields of item, including
        /// FunctionId and Id, are ignored. For example, UserId 0 with TerminalId 2 removes all rows
        /// of terminal 2 that have UserId 0.
        /// </summary>
        public int EmailConfigurationDelete(EmailConfigurationBE item)
        {
            int iResult;
            SqliteParameter[] Parameters;
            string SqlText;
            // Two slots, one for each filter in the Where clause.
            Parameters = new SqliteParameter[2];

            SqlText = ""
                + "Delete from EmailConfiguration"
                + "    Where "
                + "        TerminalId = @p_terminalId"
                + "    AND UserId = @p_userID;";

            try
            {
                // Built with the name-and-value constructor, so no DbType is set explicitly for
                // either key.
                Parameters[0] = new SqliteParameter("@p_userId", item.UserId);
                Parameters[1] = new SqliteParameter("@p_terminalId", item.TerminalId);

                iResult = this.ExecuteCommand(SqlText, Parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return iResult;
        }

        /// <summary>
        /// Looks up the one configuration for a user, terminal and function and maps it to an
        /// EmailConfigurationBE, or returns null when GetDataRow gives no row. The three key fields
        /// are copied from the arguments and not read back, because the query has already fixed
        /// them. The mapping runs inside the try, so a conversion failure is logged and rethrown
        /// just like a query error; a non-numeric SmtpPort text is one example.
        /// </summary>
        public EmailConfigurationBE EmailConfigurationSelect(int UserId, int TerminalId, int FunctionId)
        {
            SqliteParameter[] Parameters;
            string SQLText;
            Parameters = new SqliteParameter[3];

            // Columns are read by name below, so the position notes are only a guide and
            // reordering this list does not change the mapping. UserId and TerminalId are not
            // selected, and FunctionId is selected but never read.
            SQLText = ""
                + "SELECT Id," //0
                + "        FunctionId," //1
                + "       SmtpServer," //2
                + "        SmtpPort," //3
                + "        SenderEmail," //4
                + "        SmtpUser," //5
                + "        SmtpPassword," //6
                + "        ReceiverEmail1," //7
                + "        ReceiverEmail2," //8
                + "        ReceiverEmail3," //9
                + "        ReceiverEmail4," //10
                + "        Obs1," //11
                + "       Obs2," //12
                + "       SyncStamp," //13
                + "        EmailSubject," //14
                + "        EmailBody," //15
                + "        ClientType," //16
                + "        UseSSL," //17
                + "        ConfigID," //18
                + "        SenderName " //19
                + "  FROM EmailConfiguration "
                + " WHERE TerminalId = @p_terminalId "
                + " AND FunctionId = @p_functionId"
                + " AND UserId = @p_userId;";

            try
            {
                // The three keys are bound as plain ints through the name-and-value constructor.
                Parameters[0] = new SqliteParameter("@p_userId", UserId);
                Parameters[1] = new SqliteParameter("@p_terminalId", TerminalId);
                Parameters[2] = new SqliteParameter("@p_functionId", FunctionId);

                DataRow DT = GetDataRow(SQLText, Parameters);

                // A null row means nothing matched, and the caller gets null rather than an empty
                // entity, so it must check for it.
                if (DT != null)
                {
                    EmailConfigurationBE item = new EmailConfigurationBE();
                    item.UserId = UserId;
                    item.TerminalId = TerminalId;
                    item.FunctionId = FunctionId;

                    // Each column is copied only when it is not DBNull, so a null column leaves
                    // whatever default EmailConfigurationBE gives that property.
                    if (!DT.IsNull("Id"))
                    {
                        // Numeric columns go through ToString and Convert.ToInt32, which accepts
                        // stored text as well as stored integers: a SmtpPort stored as the text
                        // "587" and one stored as the integer 587 both become 587.
                        item.Id = Convert.ToInt32(DT["Id"].ToString());
                    }
                    if (!DT.IsNull("SmtpServer"))
                    {
                        item.SmtpServer = DT["SmtpServer"].ToString();
                    }
                    if (!DT.IsNull("SmtpPort"))
                    {
                        item.SmtpPort = Convert.ToInt32(DT["SmtpPort"].ToString());
                    }
                    if (!DT.IsNull("SenderEmail"))
                    {
                        item.SenderEmail = DT["SenderEmail"].ToString();
                    }
                    if (!DT.IsNull("SmtpUser"))
                    {
                        item.SmtpUser = DT["SmtpUser"].ToString();
                    }
                    if (!DT.IsNull("SmtpPassword"))
                    {
                        item.SmtpPassword = DT["SmtpPassword"].ToString();
                    }
                    if (!DT.IsNull("ReceiverEmail1"))
                    {
                        item.ReceiverEmail1 = DT["ReceiverEmail1"].ToString();
                    }
                    if (!DT.IsNull("ReceiverEmail2"))
                    {
                        item.ReceiverEmail2 = DT["ReceiverEmail2"].ToString();
                    }
                    if (!DT.IsNull("ReceiverEmail3"))
                    {
                        item.ReceiverEmail3 = DT["ReceiverEmail3"].ToString();
                    }
                    if (!DT.IsNull("ReceiverEmail4"))
                    {
                        item.ReceiverEmail4 = DT["ReceiverEmail4"].ToString();
                    }
                    if (!DT.IsNull("Obs1"))
                    {
                        item.Obs1 = DT["Obs1"].ToString();
                    }
                    if (!DT.IsNull("Obs2"))
                    {
                        item.Obs2 = DT["Obs2"].ToString();
                    }
                    if (!DT.IsNull("SyncStamp"))
                    {
                        // The value is turned into text and parsed with Convert.ToDateTime, which
                        // reads it using the current culture.
                        item.SyncStamp = Convert.ToDateTime(DT["SyncStamp"].ToString());
                    }
                    if (!DT.IsNull("EmailSubject"))
                    {
                        item.EmailSubject = DT["EmailSubject"].ToString();
                    }
                    if (!DT.IsNull("EmailBody"))
                    {
                        item.EmailBody = DT["EmailBody"].ToString();
                    }
                    if (!DT.IsNull("ClientType"))
                    {
                        // The stored integer is cast to EmailClientType without a range check, so
                        // a number that matches no member still becomes an enum value holding that
                        // number.
                        item.ClientType = (EmailClientType)Convert.ToInt32(DT["ClientType"].ToString());
                    }
                    if (!DT.IsNull("UseSSL"))
                    {
                        // True only when the text is exactly "1" or equals "True" in any letter
                        // case; "0", "False" or any other text gives false. A column holding the
                        // integer 1 reads as "1" and so gives true.
                        item.UseSSL = DT["UseSSL"].ToString() == "1" || DT["UseSSL"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);
                    }
                    if (!DT.IsNull("ConfigID"))
                    {
                        item.ConfigID = Convert.ToInt32(DT["ConfigID"].ToString());
                    }
                    if (!DT.IsNull("SenderName"))
                    {
                        item.SenderName = DT["SenderName"].ToString();
                    }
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
        /// Reads every configuration row in the table, ordered by TerminalId, and maps each one to
        /// an entity, taking UserId, TerminalId and FunctionId from the row's own columns. Only the
        /// query sits inside the try. The row mapping below runs outside it, so a conversion error
        /// during mapping propagates without being logged here. An empty table gives an empty list,
        /// never null.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAll()
        {
            List<EmailConfigurationBE> List = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            // This empty table is replaced by the query result; if GetDataTable returns null, the
            // check below leaves the list empty.
            DataTable DT = new DataTable();
            string SQLText;

            // Unlike the terminal and user lists, this select includes Obs1 and Obs2 as well as
            // UserId and TerminalId, so every column the insert writes reaches the entity.
            SQLText = ""
                + "SELECT Id," //0
                + "        UserId," //1
                + "       TerminalId," //2
                + "       FunctionId," //3
                + "       SmtpServer," //4
                + "        SmtpPort," //5
                + "        SenderEmail," //6
                + "        SmtpUser," //7
                + "        SmtpPassword," //8
                + "        ReceiverEmail1," //9
                + "        ReceiverEmail2," //10
                + "        ReceiverEmail3," //11
                + "        ReceiverEmail4," //12
                + "        Obs1," //13
                + "        Obs2," //14
                + "        SyncStamp," //15
                + "        EmailSubject," //16
                + "        EmailBody," //17
                + "        ClientType," //18
                + "        UseSSL," //19
                + "        ConfigID," //20
                + "        SenderName " //21
                + "  FROM EmailConfiguration  "
                + " Order By TerminalId ;";

            try
            {
                // Called without parameters, because this query has no filter.
                DT = GetDataTable(SQLText);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }


            // Rows are walked by index in the order the query returned them, with one new entity
            // for each row.
            if (DT != null)
            {
                for (int iRow = 0; iRow < DT.Rows.Count; iRow++)
                {
                    DataRow DR = DT.Rows[iRow];

                    // Same rule as the single select: DBNull columns are skipped and the entity
                    // default stays.
                    if (DR != null)
                    {
                        item = new EmailConfigurationBE();

                        if (!DR.IsNull("Id"))
                        {
                            item.Id = Convert.ToInt32(DR["Id"].ToString());
                        }
                        if (!DR.IsNull("UserId"))
                        {
                            item.UserId = Convert.ToInt32(DR["UserId"].ToString());
                        }
                        if (!DR.IsNull("TerminalId"))
                        {
                            item.TerminalId = Convert.ToInt32(DR["TerminalId"].ToString());
                        }
                        if (!DR.IsNull("FunctionId"))
                        {
                            // Read back as an integer even though the insert binds it as text,
                            // which works as long as the stored text is numeric.
                            item.FunctionId = Convert.ToInt32(DR["FunctionId"].ToString());
                        }
                        if (!DR.IsNull("SmtpServer"))
                        {
                            item.SmtpServer = DR["SmtpServer"].ToString();
                        }
                        if (!DR.IsNull("SmtpPort"))
                        {
                            item.SmtpPort = Convert.ToInt32(DR["SmtpPort"].ToString());
                        }
                        if (!DR.IsNull("SenderEmail"))
                        {
                            item.SenderEmail = DR["SenderEmail"].ToString();
                        }
                        if (!DR.IsNull("SmtpUser"))
                        {
                            item.SmtpUser = DR["SmtpUser"].ToString();
                        }
                        if (!DR.IsNull("SmtpPassword"))
                        {
                            item.SmtpPassword = DR["SmtpPassword"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail1"))
                        {
                            item.ReceiverEmail1 = DR["ReceiverEmail1"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail2"))
                        {
                            item.ReceiverEmail2 = DR["ReceiverEmail2"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail3"))
                        {
                            item.ReceiverEmail3 = DR["ReceiverEmail3"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail4"))
                        {
                            item.ReceiverEmail4 = DR["ReceiverEmail4"].ToString();
                        }
                        if (!DR.IsNull("Obs1"))
                        {
                            item.Obs1 = DR["Obs1"].ToString();
                        }
                        if (!DR.IsNull("Obs2"))
                        {
                            item.Obs2 = DR["Obs2"].ToString();
                        }
                        if (!DR.IsNull("SyncStamp"))
                        {
                            item.SyncStamp = Convert.ToDateTime(DR["SyncStamp"].ToString());
                        }
                        if (!DR.IsNull("EmailSubject"))
                        {
                            item.EmailSubject = DR["EmailSubject"].ToString();
                        }
                        if (!DR.IsNull("EmailBody"))
                        {
                            item.EmailBody = DR["EmailBody"].ToString();
                        }
                        if (!DR.IsNull("ClientType"))
                        {
                            item.ClientType = (EmailClientType)Convert.ToInt32(DR["ClientType"].ToString());
                        }
                        if (!DR.IsNull("UseSSL"))
                        {
                            // Same boolean rule as the single select: "1" or "True" in any letter
                            // case gives true.
                            item.UseSSL = DR["UseSSL"].ToString() == "1" || DR["UseSSL"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);
                        }
                        if (!DR.IsNull("ConfigID"))
                        {
                            item.ConfigID = Convert.ToInt32(DR["ConfigID"].ToString());
                        }
                        if (!DR.IsNull("SenderName"))
                        {
                            item.SenderName = DR["SenderName"].ToString();
                        }

                        List.Add(item);
                    }
                }
            }

            return List;
        }

        /// <summary>
        /// Lists the configurations stored for one terminal whose UserId is 0. Each entity gets
        /// UserId 0 and the given TerminalId directly, because the Where clause already fixes both.
        /// Obs1 and Obs2 are not selected, so they keep their entity defaults here even when the
        /// table holds values for them. A terminal with no such rows gives an empty list.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAllOfTerminal(int TerminalId)
        {
            List<EmailConfigurationBE> List = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            DataTable DT = new DataTable();
            SqliteParameter[] Parameters;
            string SQLText;
            Parameters = new SqliteParameter[1];

            // The user filter is the literal 0 in the SQL, so only TerminalId needs a parameter.
            SQLText = ""
                + "SELECT Id," //0
                + "        FunctionId," //1
                + "       SmtpServer," //2
                + "        SmtpPort," //3
                + "        SenderEmail," //4
                + "        SmtpUser," //5
                + "        SmtpPassword," //6
                + "        ReceiverEmail1," //7
                + "        ReceiverEmail2," //8
                + "        ReceiverEmail3," //9
                + "        ReceiverEmail4," //10
                + "        SyncStamp," //11
                + "        EmailSubject," //12
                + "        EmailBody," //13
                + "        ClientType," //14
                + "        UseSSL," //15
                + "        ConfigID," //16
                + "        SenderName " //17
                + "  FROM EmailConfiguration "
                + " WHERE TerminalId = @p_terminalId "
                + "    AND UserId = 0;";

            try
            {
                Parameters[0] = new SqliteParameter("@p_terminalId", TerminalId);

                // Only the query is guarded; conversion errors in the mapping loop below are not
                // logged by this method.
                DT = GetDataTable(SQLText, Parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }


            if (DT != null)
            {
                for (int iRow = 0; iRow < DT.Rows.Count; iRow++)
                {
                    DataRow DR = DT.Rows[iRow];

                    if (DR != null)
                    {
                        item = new EmailConfigurationBE();

                        // Key values come from the filter, not from the row.
                        item.UserId = 0;
                        item.TerminalId = TerminalId;

                        if (!DR.IsNull("Id"))
                        {
                            item.Id = Convert.ToInt32(DR["Id"].ToString());
                        }
                        if (!DR.IsNull("FunctionId"))
                        {
                            item.FunctionId = Convert.ToInt32(DR["FunctionId"].ToString());
                        }
                        if (!DR.IsNull("SmtpServer"))
                        {
                            item.SmtpServer = DR["SmtpServer"].ToString();
                        }
                        if (!DR.IsNull("SmtpPort"))
                        {
                            item.SmtpPort = Convert.ToInt32(DR["SmtpPort"].ToString());
                        }
                        if (!DR.IsNull("SenderEmail"))
                        {
                            item.SenderEmail = DR["SenderEmail"].ToString();
                        }
                        if (!DR.IsNull("SmtpUser"))
                        {
                            item.SmtpUser = DR["SmtpUser"].ToString();
                        }
                        if (!DR.IsNull("SmtpPassword"))
                        {
                            item.SmtpPassword = DR["SmtpPassword"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail1"))
                        {
                            item.ReceiverEmail1 = DR["ReceiverEmail1"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail2"))
                        {
                            item.ReceiverEmail2 = DR["ReceiverEmail2"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail3"))
                        {
                            item.ReceiverEmail3 = DR["ReceiverEmail3"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail4"))
                        {
                            item.ReceiverEmail4 = DR["ReceiverEmail4"].ToString();
                        }
                        if (!DR.IsNull("SyncStamp"))
                        {
                            item.SyncStamp = Convert.ToDateTime(DR["SyncStamp"].ToString());
                        }
                        if (!DR.IsNull("EmailSubject"))
                        {
                            item.EmailSubject = DR["EmailSubject"].ToString();
                        }
                        if (!DR.IsNull("EmailBody"))
                        {
                            item.EmailBody = DR["EmailBody"].ToString();
                        }
                        if (!DR.IsNull("ClientType"))
                        {
                            item.ClientType = (EmailClientType)Convert.ToInt32(DR["ClientType"].ToString());
                        }
                        if (!DR.IsNull("UseSSL"))
                        {
                            item.UseSSL = DR["UseSSL"].ToString() == "1" || DR["UseSSL"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);
                        }
                        if (!DR.IsNull("ConfigID"))
                        {
                            item.ConfigID = Convert.ToInt32(DR["ConfigID"].ToString());
                        }
                        if (!DR.IsNull("SenderName"))
                        {
                            item.SenderName = DR["SenderName"].ToString();
                        }

                        List.Add(item);
                    }
                }
            }

            return List;
        }

        /// <summary>
        /// Counterpart of the terminal list: returns one user's rows whose TerminalId is 0, with
        /// the literal 0 in the Where clause and the user bound as the only parameter. Each entity
        /// gets the given UserId and TerminalId 0. Obs1 and Obs2 are left out of the select and
        /// stay at their entity defaults. A user with no such rows gets an empty list.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAllOfUser(int UserId)
        {
            List<EmailConfigurationBE> List = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            DataTable DT = new DataTable();
            SqliteParameter[] Parameters;
            string SQLText;
            Parameters = new SqliteParameter[1];

            SQLText = ""
                + "SELECT Id," //0
                + "        FunctionId," //1
                + "       SmtpServer," //2
                + "        SmtpPort," //3
                + "        SenderEmail," //4
                + "        SmtpUser," //5
                + "        SmtpPassword," //6
                + "        ReceiverEmail1," //7
                + "        ReceiverEmail2," //8
                + "        ReceiverEmail3," //9
                + "        ReceiverEmail4," //10
                + "        SyncStamp," //11
                + "        EmailSubject," //12
                + "        EmailBody," //13
                + "        ClientType," //14
                + "        UseSSL," //15
                + "        ConfigID," //16
                + "        SenderName " //17
                + "  FROM EmailConfiguration "
                + " WHERE TerminalId = 0 "
                + "    AND UserId = @p_userId;";

            try
            {
                Parameters[0] = new SqliteParameter("@p_userId", UserId);

                DT = GetDataTable(SQLText, Parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }


            if (DT != null)
            {
                for (int iRow = 0; iRow < DT.Rows.Count; iRow++)
                {
                    DataRow DR = DT.Rows[iRow];

                    if (DR != null)
                    {
                        item = new EmailConfigurationBE();

                        // Filled from the filter values rather than the row, matching the Where
                        // clause.
                        item.UserId = UserId;
                        item.TerminalId = 0;

                        if (!DR.IsNull("Id"))
                        {
                            item.Id = Convert.ToInt32(DR["Id"].ToString());
                        }
                        if (!DR.IsNull("FunctionId"))
                        {
                            item.FunctionId = Convert.ToInt32(DR["FunctionId"].ToString());
                        }
                        if (!DR.IsNull("SmtpServer"))
                        {
                            item.SmtpServer = DR["SmtpServer"].ToString();
                        }
                        if (!DR.IsNull("SmtpPort"))
                        {
                            item.SmtpPort = Convert.ToInt32(DR["SmtpPort"].ToString());
                        }
                        if (!DR.IsNull("SenderEmail"))
                        {
                            item.SenderEmail = DR["SenderEmail"].ToString();
                        }
                        if (!DR.IsNull("SmtpUser"))
                        {
                            item.SmtpUser = DR["SmtpUser"].ToString();
                        }
                        if (!DR.IsNull("SmtpPassword"))
                        {
                            item.SmtpPassword = DR["SmtpPassword"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail1"))
                        {
                            item.ReceiverEmail1 = DR["ReceiverEmail1"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail2"))
                        {
                            item.ReceiverEmail2 = DR["ReceiverEmail2"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail3"))
                        {
                            item.ReceiverEmail3 = DR["ReceiverEmail3"].ToString();
                        }
                        if (!DR.IsNull("ReceiverEmail4"))
                        {
                            item.ReceiverEmail4 = DR["ReceiverEmail4"].ToString();
                        }
                        if (!DR.IsNull("SyncStamp"))
                        {
                            item.SyncStamp = Convert.ToDateTime(DR["SyncStamp"].ToString());
                        }
                        if (!DR.IsNull("EmailSubject"))
                        {
                            item.EmailSubject = DR["EmailSubject"].ToString();
                        }
                        if (!DR.IsNull("EmailBody"))
                        {
                            item.EmailBody = DR["EmailBody"].ToString();
                        }
                        if (!DR.IsNull("ClientType"))
                        {
                            item.ClientType = (EmailClientType)Convert.ToInt32(DR["ClientType"].ToString());
                        }
                        if (!DR.IsNull("UseSSL"))
                        {
                            // Boolean parsing as elsewhere: "1" or "True" in any letter case gives
                            // true, and any other text gives false.
                            item.UseSSL = DR["UseSSL"].ToString() == "1" || DR["UseSSL"].ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase);
                        }
                        if (!DR.IsNull("ConfigID"))
                        {
                            item.ConfigID = Convert.ToInt32(DR["ConfigID"].ToString());
                        }
                        if (!DR.IsNull("SenderName"))
                        {
                            item.SenderName = DR["SenderName"].ToString();
                        }

                        List.Add(item);
                    }
                }
            }

            // The list is never null; with no matching rows it is empty.
            return List;
        }
    }
}
