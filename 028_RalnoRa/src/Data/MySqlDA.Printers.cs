/*
 * Reads and writes two configuration tables through parameterised MySQL commands:
 * XConfigDocumentsPrinters, which maps a function name to a printer, report and optional driver
 * override, and EmailConfiguration, which stores SMTP and recipient settings keyed by user,
 * terminal and function. Every method builds its SQL text, fills a MySqlParameter array, and hands
 * both to the shared ExecuteCommand, GetDataRow or GetDataTable helpers of the partial class.
 * Write and single-row read methods log failures with Log.Write and rethrow them. The two printer
 * lookup queries that return DataTables instead log and swallow errors. Row mapping copies each
 * non-null column into the entity and leaves the entity's own default for null columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

        /// <summary>
        /// Rewrites every column of one printer mapping, chosen by Id, and returns the int result
        /// of ExecuteCommand for that statement. Nothing is inserted when no row has the given Id.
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

            // Assigned only inside the try block. The catch always rethrows, so the return below
            // is reached only after ExecuteCommand completes.
            int rowAffected;
            // Ten slots, one per named placeholder in the statement. MySqlParameter binds by name,
            // so the array order does not have to follow the SQL order, but every slot must be
            // filled before execution.
            MySqlParameter[] cmdParms = new MySqlParameter[10];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_id", xConfigDocumentsPrinter.Id);
                cmdParms[1] = new MySqlParameter("@p_functionName", xConfigDocumentsPrinter.FunctionName);
                cmdParms[2] = new MySqlParameter("@p_printerId", xConfigDocumentsPrinter.PrinterId);
                cmdParms[3] = new MySqlParameter("@p_terminalId", xConfigDocumentsPrinter.TerminalId);
                cmdParms[4] = new MySqlParameter("@p_report", xConfigDocumentsPrinter.Report);
                // The stored SyncStamp is always the local time of this call, and any SyncStamp
                // already set on the entity is ignored.
                cmdParms[5] = new MySqlParameter("@p_syncStamp", DateTime.Now); ;
                cmdParms[6] = new MySqlParameter("@p_functionParameter", xConfigDocumentsPrinter.FunctionParameter);

                // The driver override is all-or-nothing. With no PrinterDriver, Driver, Port and
                // DriverId are all stored as NULL. The lookup queries below then treat the row as
                // having no override and use the linked XConfigPrinters values.
                if (string.IsNullOrEmpty(xConfigDocumentsPrinter.PrinterDriver))
                {
                    // DBNull.Value writes SQL NULL. A null CLR value would not give the same
                    // result through this parameter path.
                    cmdParms[7] = new MySqlParameter("@p_driver", DBNull.Value);
                    cmdParms[8] = new MySqlParameter("@p_port", DBNull.Value);
                    cmdParms[9] = new MySqlParameter("@p_driverId", DBNull.Value);
                }
                else
                {
                    cmdParms[7] = new MySqlParameter("@p_driver", xConfigDocumentsPrinter.PrinterDriver);
                    // When a driver is given but the port is empty, the port is stored as an empty
                    // string, not NULL. For example, PrinterDriver "D" with PrinterPort null
                    // stores Driver = 'D' and Port = ''.
                    if (string.IsNullOrEmpty(xConfigDocumentsPrinter.PrinterPort))
                    {
                        cmdParms[8] = new MySqlParameter("@p_port", String.Empty);
                    }
                    else
                    {
                        cmdParms[8] = new MySqlParameter("@p_port", xConfigDocumentsPrinter.PrinterPort);
                    }
                    // DriverId is only taken from the entity when a driver is present. Otherwise
                    // the NULL set above wins.
                    cmdParms[9] = new MySqlParameter("@p_driverId", xConfigDocumentsPrinter.PrinterDriverId);
                }

                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }//XConfigDocumentsPrintersUpdate

        /// <summary>
        /// Removes the single mapping whose Id matches. Only the entity's Id is read, so the other
        /// properties may hold anything. An Id that does not exist deletes nothing.
        /// </summary>
        public int XConfigDocumentsPrintersDelete(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            const string cmdText = "Delete from XConfigDocumentsPrinters " +
                   "    Where " +
                   "        Id = @p_id;";

            int rowAffected;
            MySqlParameter[] cmdParms = new MySqlParameter[1];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_id", xConfigDocumentsPrinter.Id);
                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }//XConfigDocumentsPrintersDelete

        /// <summary>
        /// Loads one printer mapping by Id. It returns null when GetDataRow yields no row, and
        /// otherwise returns a new entity whose Id is the argument itself, because Id is not in the
        /// select list.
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
            MySqlParameter[] cmdParms = new MySqlParameter[1];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_id", xConfigDocumentsPrinterId);
                row = GetDataRow(cmdText, cmdParms);
                if (row != null)
                {
                    item = new XConfigDocumentsPrintersBE();
                    item.Id = xConfigDocumentsPrinterId;
                    // Each column is copied only when it is not DBNull. A null PrinterId,
                    // TerminalId or DriverId leaves the entity's default value instead of throwing
                    // in Convert.ToInt32.
                    if (!row.IsNull("FunctionName")) { item.FunctionName = row["FunctionName"].ToString(); }
                    // The value goes through ToString and is then parsed back. A non-numeric text
                    // value would throw FormatException, which the catch logs and rethrows.
                    if (!row.IsNull("PrinterId")) { item.PrinterId = Convert.ToInt32(row["PrinterId"].ToString()); }
                    if (!row.IsNull("TerminalId")) { item.TerminalId = Convert.ToInt32(row["TerminalId"].ToString()); }
                    if (!row.IsNull("Report")) { item.Report = row["Report"].ToString(); }
                    // Convert.ToDateTime parses the string form using the current culture. A NULL
                    // SyncStamp is replaced by the current time, so the returned entity never
                    // carries an unset timestamp from this path.
                    if (!row.IsNull("SyncStamp")) { item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); }
                    else { item.SyncStamp = DateTime.Now; }
                    if (!row.IsNull("FunctionParameter")) { item.FunctionParameter = row["FunctionParameter"].ToString(); }
                    // The database column names Driver, Port and DriverId map onto the entity's
                    // PrinterDriver, PrinterPort and PrinterDriverId properties.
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
        }//XConfigDocumentsPrintersSelect

        /// <summary>
        /// Returns every active printer mapping for a function, with the effective driver, port and
        /// driverId already resolved in SQL. On any failure inside the try it logs the error and
        /// returns an empty DataTable instead of throwing.
        /// </summary>
        public DataTable XConfigDocumentsPrintersGetFunctionConfig(string functionName)
        {
            // Kept as the return value when GetDataTable throws, so callers get an empty table
            // with no columns rather than null.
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

            // functionName is dereferenced here, outside the try, so a null name throws to the
            // caller unlogged. The test is case- and space-insensitive: " envia " counts as ENVIA.
            if (functionName.ToUpper().Trim().Equals("ENVIA") == false)
            {
                // For a normal function, only mappings on the printer code computed for this
                // terminal and function, or with PrinterId of 10000 and above, are kept. The code
                // is concatenated into the SQL text, not bound as a parameter.
                cmdText += "       (XConfigDocumentsPrinters.PrinterId = " + PrinterUtils.GetPrinterCode(IniFile.Terminal, functionName) + " or XConfigDocumentsPrinters.PrinterId >= 10000 )" + "and ";
                // Both branches keep only printers with UsePrinter = 1. Non-ENVIA results list the
                // highest XConfigPrinters.Id first.
                cmdText += "        XConfigPrinters.UsePrinter = 1 order by XConfigPrinters.Id DESC; ";
            }
            else
            {
                // For ENVIA there is no printer filter, so every active printer mapped to the name
                // is returned, in ascending printer Id order.
                cmdText += "        XConfigPrinters.UsePrinter = 1 order by XConfigPrinters.Id ASC; ";
            }

            MySqlParameter[] cmdParms = new MySqlParameter[1];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_functionName", functionName);
                dt = GetDataTable(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return dt;
        }//XConfigDocumentsPrintersGetFunctionConfig

        /// <summary>
        /// Returns the distinct print jobs for one function, function parameter and terminal.
        /// Identical mapping rows are collapsed, and NumberCopies holds how many rows matched.
        /// Errors are logged and an empty DataTable is returned.
        /// </summary>
        public DataTable XConfigDocumentsPrintersGetDocumentsPrinters(string functionName, string functionParameter, int terminalId)
        {
            DataTable dt = new DataTable();

            // The inner query resolves the effective driver, port and driverId exactly as
            // XConfigDocumentsPrintersGetFunctionConfig does, except that a fallback printer port
            // is also wrapped in ifnull. The outer query groups on every output column except Id.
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
            MySqlParameter[] cmdParms = new MySqlParameter[2];
            try
            {
                // Nulls are replaced with empty strings before binding. An empty function name
                // only matches rows whose FunctionName is empty, since the LIKE pattern then has
                // no wildcard.
                cmdParms[0] = new MySqlParameter("@p_functionName", functionName ?? string.Empty);
                cmdParms[1] = new MySqlParameter("@p_functionParameter", functionParameter ?? string.Empty);
                dt = GetDataTable(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return dt;
        }//XConfigDocumentsPrintersGetDocumentsPrinters

        /// <summary>
        /// Inserts one email configuration row from the entity and returns the int result of
        /// ExecuteCommand. Id is not in the column list, so it is left for the database to supply.
        /// Failures are logged and rethrown.
        /// </summary>
        public int EmailConfigurationInsert(EmailConfigurationBE item)
        {
            const string cmdText = "Insert into EmailConfiguration(" +
                   "    UserId, TerminalId, FunctionId, SmtpServer, SmtpPort, SenderEmail, SmtpUser, SmtpPassword, ReceiverEmail1, ReceiverEmail2, ReceiverEmail3, ReceiverEmail4, Obs1, Obs2, SyncStamp, EmailSubject, EmailBody, ClientType, UseSSL, ConfigID " +
                   ")values(" +
                   "    @p_userId, @p_terminalId, @p_functionId, @p_smtpServer, @p_smtpPort, @p_senderEmail, @p_smtpUser, @p_smtpPassword, @p_receiverEmail1," +
                   "@p_receiverEmail2, @p_receiverEmail3, @p_receiverEmail4, @p_obs1, @p_obs2, @p_syncStamp, @p_emailSubject, @p_emailBody, @p_clientType, @p_useSSL, @p_configID " +
                   ");";

            int rowAffected;
            // Twenty slots, one for each of the twenty placeholders in the VALUES list. Leaving
            // any slot unset would pass a null element to ExecuteCommand.
            MySqlParameter[] cmdParms = new MySqlParameter[20];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_userId", item.UserId);
                cmdParms[1] = new MySqlParameter("@p_terminalId", item.TerminalId);
                cmdParms[2] = new MySqlParameter("@p_functionId", item.FunctionId);
                cmdParms[3] = new MySqlParameter("@p_smtpServer", item.SmtpServer);
                cmdParms[4] = new MySqlParameter("@p_smtpPort", item.SmtpPort);
                cmdParms[5] = new MySqlParameter("@p_senderEmail", item.SenderEmail);
                cmdParms[6] = new MySqlParameter("@p_smtpUser", item.SmtpUser);
                // The SMTP password is bound as given and stored in the SmtpPassword column
                // exactly as the entity holds it.
                cmdParms[7] = new MySqlParameter("@p_smtpPassword", item.SmtpPassword);
                cmdParms[8] = new MySqlParameter("@p_receiverEmail1", item.ReceiverEmail1);
                cmdParms[9] = new MySqlParameter("@p_receiverEmail2", item.ReceiverEmail2);
                cmdParms[10] = new MySqlParameter("@p_receiverEmail3", item.ReceiverEmail3);
                cmdParms[11] = new MySqlParameter("@p_receiverEmail4", item.ReceiverEmail4);
                cmdParms[12] = new MySqlParameter("@p_obs1", item.Obs1);
                cmdParms[13] = new MySqlParameter("@p_obs2", item.Obs2);
                // As in the printer update, SyncStamp is the time of this call, not a value
                // carried by the entity.
                cmdParms[14] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                cmdParms[15] = new MySqlParameter("@p_emailSubject", item.EmailSubject);
                cmdParms[16] = new MySqlParameter("@p_emailBody", item.EmailBody);
                // ClientType is bound from the entity's property. The select methods read it back
                // by casting an int to EmailClientType.
                cmdParms[17] = new MySqlParameter("@p_clientType", item.ClientType);
                cmdParms[18] = new MySqlParameter("@p_useSSL", item.UseSSL);
                cmdParms[19] = new MySqlParameter("@p_configID", item.ConfigID);
                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }//EmailConfigurationInsert

        /// <summary>
        /// Overwrites the settings of the rows that match the entity's TerminalId, FunctionId and
        /// UserId, and returns the int result of ExecuteCommand. When no row matches, nothing is
        /// inserted, so creating a row needs EmailConfigurationInsert.
        /// </summary>
        public int EmailConfigurationUpdate(EmailConfigurationBE item)
        {
            const string cmdText = "Update EmailConfiguration " +
                   "   Set " +
                   "        TerminalId = @p_terminalId, " +
                   "        FunctionId = @p_functionId, " +
                   "        SmtpServer = @p_smtpServer, " +
                   "        SmtpPort = @p_smtpPort, " +
                   "        SenderEmail = @p_senderEmail, " +
                   "        SmtpUser = @p_smtpUser, " +
                   "        SmtpPassword = @p_smtpPassword, " +
                   "        ReceiverEmail1 = @p_receiverEmail1, " +
                   "        ReceiverEmail2 = @p_receiverEmail2, " +
                   "        ReceiverEmail3 = @p_receiverEmail3, " +
                   "        ReceiverEmail4 = @p_receiverEmail4, " +
                   "        Obs1 = @p_obs1, " +
                   "        Obs2 = @p_obs2, " +
                   "        SyncStamp = @p_syncStamp, " +
                   "        EmailSubject = @p_emailSubject, " +
                   "        EmailBody = @p_emailBody, " +
                   "        ClientType = @p_clientType, " +
                   "        UseSSL = @p_useSSL, " +
                   "        ConfigID = @p_configID " +
                   "    Where " +
                   "        TerminalId = @p_terminalId " +
                   "    AND FunctionId = @p_functionId" +
                   "    AND UserId = @p_userId;";

            int rowAffected;
            // Bound as in the insert. @p_userId is used only by the WHERE clause.
            MySqlParameter[] cmdParms = new MySqlParameter[20];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_userId", item.UserId);
                cmdParms[1] = new MySqlParameter("@p_terminalId", item.TerminalId);
                cmdParms[2] = new MySqlParameter("@p_functionId", item.FunctionId);
                cmdParms[3] = new MySqlParameter("@p_smtpServer", item.SmtpServer);
                cmdParms[4] = new MySqlParameter("@p_smtpPort", item.SmtpPort);
                cmdParms[5] = new MySqlParameter("@p_senderEmail", item.SenderEmail);
                cmdParms[6] = new MySqlParameter("@p_smtpUser", item.SmtpUser);
                cmdParms[7] = new MySqlParameter("@p_smtpPassword", item.SmtpPassword);
                cmdParms[8] = new MySqlParameter("@p_receiverEmail1", item.ReceiverEmail1);
                cmdParms[9] = new MySqlParameter("@p_receiverEmail2", item.ReceiverEmail2);
                cmdParms[10] = new MySqlParameter("@p_receiverEmail3", item.ReceiverEmail3);
                cmdParms[11] = new MySqlParameter("@p_receiverEmail4", item.ReceiverEmail4);
                cmdParms[12] = new MySqlParameter("@p_obs1", item.Obs1);
                cmdParms[13] = new MySqlParameter("@p_obs2", item.Obs2);
                cmdParms[14] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                cmdParms[15] = new MySqlParameter("@p_emailSubject", item.EmailSubject);
                cmdParms[16] = new MySqlParameter("@p_emailBody", item.EmailBody);
                cmdParms[17] = new MySqlParameter("@p_clientType", item.ClientType);
                cmdParms[18] = new MySqlParameter("@p_useSSL", item.UseSSL);
                cmdParms[19] = new MySqlParameter("@p_configID", item.ConfigID);
                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }//EmailConfigurationUpdate

        /// <summary>
        /// Deletes by UserId and TerminalId only, so every function's configuration for that user
        /// on that terminal is removed at once. FunctionId and Id on the entity are ignored.
        /// </summary>
        public int EmailConfigurationDelete(EmailConfigurationBE item)
        {
            const string cmdText = "Delete from EmailConfiguration " +
                   "    Where " +
                   "        TerminalId = @p_terminalId" +
                   "    AND UserId = @p_userID;";

            int rowAffected;
            MySqlParameter[] cmdParms = new MySqlParameter[2];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_userId", item.UserId);
                cmdParms[1] = new MySqlParameter("@p_terminalId", item.TerminalId);
                rowAffected = this.ExecuteCommand(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return rowAffected;
        }//EmailConfigurationDelete

        /// <summary>
        /// Loads the configuration for one user, terminal and function. It returns null when
        /// GetDataRow yields no row. The three key values are copied from the arguments, not from
        /// the row, because UserId and TerminalId are not selected.
        /// </summary>
        public EmailConfigurationBE EmailConfigurationSelect(int UserId, int TerminalId, int FunctionId)
        {
            const string cmdText = "SELECT Id, " +
                   "        FunctionId,       " +
                   "        SmtpServer, " +
                   "        SmtpPort, " +
                   "        SenderEmail, " +
                   "        SmtpUser, " +
                   "        SmtpPassword, " +
                   "        ReceiverEmail1, " +
                   "        ReceiverEmail2, " +
                   "        ReceiverEmail3, " +
                   "        ReceiverEmail4, " +
                   "        Obs1, " +
                   "       Obs2, " +
                   "       SyncStamp, " +
                   "        EmailSubject, " +
                   "        EmailBody, " +
                   "        ClientType, " +
                   "        UseSSL, " +
                   "        ConfigID " +
                   "   FROM EmailConfiguration " +
                   "  WHERE TerminalId = @p_terminalId" +
                   "  AND FunctionId = @p_functionId " +
                   "  AND UserId = @p_userId;";

            EmailConfigurationBE item;
            DataRow row;
            MySqlParameter[] cmdParms = new MySqlParameter[3];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_userId", UserId);
                cmdParms[1] = new MySqlParameter("@p_terminalId", TerminalId);
                cmdParms[2] = new MySqlParameter("@p_functionId", FunctionId);
                row = GetDataRow(cmdText, cmdParms);
                if (row != null)
                {
                    item = new EmailConfigurationBE();
                    item.UserId = UserId;
                    item.TerminalId = TerminalId;
                    item.FunctionId = FunctionId;
                    // Columns are mapped only when not DBNull. Numeric values are parsed from
                    // their string form, so a non-numeric value throws and the catch logs and
                    // rethrows it.
                    if (!row.IsNull("Id")) { item.Id = Convert.ToInt32(row["Id"].ToString()); }
                    if (!row.IsNull("SmtpServer")) { item.SmtpServer = row["SmtpServer"].ToString(); }
                    if (!row.IsNull("SmtpPort")) { item.SmtpPort = Convert.ToInt32(row["SmtpPort"].ToString()); }
                    if (!row.IsNull("SenderEmail")) { item.SenderEmail = row["SenderEmail"].ToString(); }
                    if (!row.IsNull("SmtpUser")) { item.SmtpUser = row["SmtpUser"].ToString(); }
                    if (!row.IsNull("SmtpPassword")) { item.SmtpPassword = row["SmtpPassword"].ToString(); }
                    if (!row.IsNull("ReceiverEmail1")) { item.ReceiverEmail1 = row["ReceiverEmail1"].ToString(); }
                    if (!row.IsNull("ReceiverEmail2")) { item.ReceiverEmail2 = row["ReceiverEmail2"].ToString(); }
                    if (!row.IsNull("ReceiverEmail3")) { item.ReceiverEmail3 = row["ReceiverEmail3"].ToString(); }
                    if (!row.IsNull("ReceiverEmail4")) { item.ReceiverEmail4 = row["ReceiverEmail4"].ToString(); }
                    if (!row.IsNull("Obs1")) { item.Obs1 = row["Obs1"].ToString(); }
                    if (!row.IsNull("Obs2")) { item.Obs2 = row["Obs2"].ToString(); }
                    // Unlike the printer select, a NULL SyncStamp is left at the entity's default
                    // and is not replaced with the current time.
                    if (!row.IsNull("SyncStamp")) { item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); }
                    if (!row.IsNull("EmailSubject")) { item.EmailSubject = row["EmailSubject"].ToString(); }
                    if (!row.IsNull("EmailBody")) { item.EmailBody = row["EmailBody"].ToString(); }
                    // The stored int is cast straight to EmailClientType. A number with no named
                    // member still yields that numeric enum value and does not fail.
                    if (!row.IsNull("ClientType")) { item.ClientType = (EmailClientType)Convert.ToInt32(row["ClientType"].ToString()); }
                    // UseSSL is handed to DbUtil.GetBoolean as the raw column value instead of
                    // being parsed from text like the other columns.
                    if (!row.IsNull("UseSSL")) { item.UseSSL = DbUtil.GetBoolean(row["UseSSL"]); }
                    if (!row.IsNull("ConfigID")) { item.ConfigID = Convert.ToInt32(row["ConfigID"].ToString()); }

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
        }//EmailConfigurationSelect

        /// <summary>
        /// Returns every EmailConfiguration row, for all users and terminals, ordered by
        /// TerminalId. A query failure is logged and rethrown, and an empty table yields an empty
        /// list rather than null.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAll()
        {
            List<EmailConfigurationBE> Lista = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            // The initial empty table is replaced by GetDataTable's result. The null check below
            // covers the case where that helper returns null.
            DataTable dtable = new DataTable();

            const string cmdText = "SELECT Id, " +
                   "        UserId," +
                   "        TerminalId," +
                   "        FunctionId, " +
                   "        SmtpServer, " +
                   "        SmtpPort, " +
                   "        SenderEmail, " +
                   "        SmtpUser, " +
                   "        SmtpPassword, " +
                   "        ReceiverEmail1, " +
                   "        ReceiverEmail2, " +
                   "        ReceiverEmail3, " +
                   "        ReceiverEmail4, " +
                   "        Obs1, " +
                   "        Obs2, " +
                   "        SyncStamp, " +
                   "        EmailSubject, " +
                   "        EmailBody, " +
                   "        ClientType, " +
                   "        UseSSL, " +
                   "        ConfigID " +
                   "   FROM EmailConfiguration  " +
                   "  Order By TerminalId ;";

            try
            {
                dtable = GetDataTable(cmdText);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dtable != null)
            {
                for (int i = 0; i < dtable.Rows.Count; i++)
                {
                    DataRow row = dtable.Rows[i];
                    // Each row is mapped into a fresh entity, so list entries never share an
                    // instance. Unlike the single-row select, UserId, TerminalId and FunctionId
                    // are read from the row here.
                    if (row != null)
                    {
                        item = new EmailConfigurationBE();
                        if (!row.IsNull("Id")) { item.Id = Convert.ToInt32(row["Id"].ToString()); }
                        if (!row.IsNull("UserId")) { item.UserId = Convert.ToInt32(row["UserId"].ToString()); }
                        if (!row.IsNull("TerminalId")) { item.TerminalId = Convert.ToInt32(row["TerminalId"].ToString()); }
                        if (!row.IsNull("FunctionId")) { item.FunctionId = Convert.ToInt32(row["FunctionId"].ToString()); }
                        if (!row.IsNull("SmtpServer")) { item.SmtpServer = row["SmtpServer"].ToString(); }
                        if (!row.IsNull("SmtpPort")) { item.SmtpPort = Convert.ToInt32(row["SmtpPort"].ToString()); }
                        if (!row.IsNull("SenderEmail")) { item.SenderEmail = row["SenderEmail"].ToString(); }
                        if (!row.IsNull("SmtpUser")) { item.SmtpUser = row["SmtpUser"].ToString(); }
                        if (!row.IsNull("SmtpPassword")) { item.SmtpPassword = row["SmtpPassword"].ToString(); }
                        if (!row.IsNull("ReceiverEmail1")) { item.ReceiverEmail1 = row["ReceiverEmail1"].ToString(); }
                        if (!row.IsNull("ReceiverEmail2")) { item.ReceiverEmail2 = row["ReceiverEmail2"].ToString(); }
                        if (!row.IsNull("ReceiverEmail3")) { item.ReceiverEmail3 = row["ReceiverEmail3"].ToString(); }
                        if (!row.IsNull("ReceiverEmail4")) { item.ReceiverEmail4 = row["ReceiverEmail4"].ToString(); }
                        if (!row.IsNull("Obs1")) { item.Obs1 = row["Obs1"].ToString(); }
                        if (!row.IsNull("Obs2")) { item.Obs2 = row["Obs2"].ToString(); }
                        if (!row.IsNull("SyncStamp")) { item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); }
                        if (!row.IsNull("EmailSubject")) { item.EmailSubject = row["EmailSubject"].ToString(); }
                        if (!row.IsNull("EmailBody")) { item.EmailBody = row["EmailBody"].ToString(); }
                        // Same enum cast as in EmailConfigurationSelect: any stored int is
                        // accepted.
                        if (!row.IsNull("ClientType")) { item.ClientType = (EmailClientType)Convert.ToInt32(row["ClientType"].ToString()); }
                        if (!row.IsNull("UseSSL")) { item.UseSSL = DbUtil.GetBoolean(row["UseSSL"]); }
                        if (!row.IsNull("ConfigID")) { item.ConfigID = Convert.ToInt32(row["ConfigID"].ToString()); }

                        // List order follows the SQL ORDER BY, so entries are grouped by
                        // TerminalId. The order within one terminal is whatever the database
                        // returns.
                        Lista.Add(item);
                    }
                }
            }
            return Lista;
        }//EmailConfigurationSelectAll

        /// <summary>
        /// Returns the configurations of one terminal that belong to UserId 0, one per matching
        /// row. Failures are logged and rethrown, and no rows gives an empty list.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAllOfTerminal(int TerminalId)
        {
            List<EmailConfigurationBE> Lista = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            DataTable dtable = new DataTable();

            const string cmdText = "SELECT Id, " +
                   "        FunctionId, " +
                   "        SmtpServer, " +
                   "        SmtpPort, " +
                   "        SenderEmail, " +
                   "        SmtpUser, " +
                   "        SmtpPassword, " +
                   "        ReceiverEmail1, " +
                   "        ReceiverEmail2, " +
                   "        ReceiverEmail3, " +
                   "        ReceiverEmail4, " +
                   "        SyncStamp, " +
                   "        EmailSubject, " +
                   "        EmailBody, " +
                   "        ClientType, " +
                   "        UseSSL, " +
                   "        ConfigID " +
                   "   FROM EmailConfiguration  " +
                   "  WHERE TerminalId = @p_terminalId" +
                   "    AND UserId = 0;";

            MySqlParameter[] cmdParms = new MySqlParameter[1];
            try
            {
                cmdParms[0] = new MySqlParameter("@p_terminalId", TerminalId);
                dtable = GetDataTable(cmdText, cmdParms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            if (dtable != null)
            {
                for (int i = 0; i < dtable.Rows.Count; i++)
                {
                    DataRow row = dtable.Rows[i];
                    if (row != null)
                    {
                        item = new EmailConfigurationBE();
                        // UserId and TerminalId are not selected, so they are set from the query's
                        // fixed value 0 and from the argument instead.
                        item.UserId = 0;
                        item.TerminalId = TerminalId;
                        if (!row.IsNull("Id")) { item.Id = Convert.ToInt32(row["Id"].ToString()); }
                        if (!row.IsNull("FunctionId")) { item.FunctionId = Convert.ToInt32(row["FunctionId"].ToString()); }
                        if (!row.IsNull("SmtpServer")) { item.SmtpServer = row["SmtpServer"].ToString(); }
                        if (!row.IsNull("SmtpPort")) { item.SmtpPort = Convert.ToInt32(row["SmtpPort"].ToString()); }
                        if (!row.IsNull("SenderEmail")) { item.SenderEmail = row["SenderEmail"].ToString(); }
                        if (!row.IsNull("SmtpUser")) { item.SmtpUser = row["SmtpUser"].ToString(); }
                        if (!row.IsNull("SmtpPassword")) { item.SmtpPassword = row["SmtpPassword"].ToString(); }
                        if (!row.IsNull("ReceiverEmail1")) { item.ReceiverEmail1 = row["ReceiverEmail1"].ToString(); }
                        if (!row.IsNull("ReceiverEmail2")) { item.ReceiverEmail2 = row["ReceiverEmail2"].ToString(); }
                        if (!row.IsNull("ReceiverEmail3")) { item.ReceiverEmail3 = row["ReceiverEmail3"].ToString(); }
                        if (!row.IsNull("ReceiverEmail4")) { item.ReceiverEmail4 = row["ReceiverEmail4"].ToString(); }
                        if (!row.IsNull("SyncStamp")) { item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString()); }
                        if (!row.IsNull("EmailSubject")) { item.EmailSubject = row["EmailSubject"].ToString(); }
                        if (!row.IsNull("EmailBody")) { item.EmailBody = row["EmailBody"].ToString(); }
                        if (!row.IsNull("ClientType")) { item.ClientType = (EmailClientType)Convert.ToInt32(row["ClientType"].ToString()); }
                        if (!row.IsNull("UseSSL")) { item.UseSSL = DbUtil.GetBoolean(row["UseSSL"]); }
                        if (!row.IsNull("ConfigID")) { item.ConfigID = Convert.ToInt32(row["ConfigID"].ToString()); }

                        // Rows with a NULL column still produce an entity, with that property left
                        // at its default. No row is skipped except a null DataRow.
                        Lista.Add(item);
                    }
                }
            }
            return Lista;
        }//EmailConfigurationSelectAllOfTerminal

    }
}
