/*
 * Maps rows of four MySQL tables to entity objects and back: a user's email settings,
 * reservations, happy-hour periods and series discounts. Each write method builds a fixed SQL
 * string with named @p_ placeholders, fills a MySqlParameter array and passes both to
 * ExecuteCommand, returning its result unchanged. Each read method calls GetDataTable or
 * GetDataRow and copies every non-null column onto a new entity, so null columns keep the entity's
 * default values. Every database call is wrapped so an exception is written through Log.Write and
 * then rethrown. None of these methods reads or writes a field, so they can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region EmailConfiguration

        /// <summary>
        /// Returns the user's EmailConfiguration rows whose TerminalId is 0, one entity per row, in
        /// the order GetDataTable yields them. If nothing matches, or GetDataTable returns null,
        /// the result is an empty list, never null.
        /// </summary>
        public List<EmailConfigurationBE> EmailConfigurationSelectAllOfUser(int UserId) {
            List<EmailConfigurationBE> ret = new List<EmailConfigurationBE>();
            EmailConfigurationBE item;
            DataTable dt = new DataTable();

            // Parameters are bound by name, so the string "@p_userId" must match the placeholder
            // in the WHERE clause exactly.
            MySqlParameter[] pars = new MySqlParameter[1];
            pars[0] = new MySqlParameter("@p_userId", UserId);

            string cmd =
            " SELECT " +
            " Id, " +
            " FunctionId, " +
            " SmtpServer, " +
            " SmtpPort, " +
            " SenderEmail, " +
            " SmtpUser, " +
            " SmtpPassword, " +
            " ReceiverEmail1, " +
            " ReceiverEmail2, " +
            " ReceiverEmail3, " +
            " ReceiverEmail4, " +
            " SyncStamp, " +
            " EmailSubject, " +
            " EmailBody, " +
            " ClientType, " +
            " UseSSL, " +
            " ConfigID " +
            " FROM EmailConfiguration " +
            " WHERE TerminalId = 0 " +
            " AND UserId = @p_userId; ";

            try {
                // Only the query itself is inside the try. A failure is logged and rethrown, so
                // the caller gets the exception and never a partly filled list.
                dt = GetDataTable(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }

            // A null table skips the loop, and the still-empty list is returned.
            if (dt != null) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    DataRow dr = dt.Rows[i];
                    if (dr != null) {
                        item = new EmailConfigurationBE();
                        // UserId and TerminalId are not in the SELECT list. They are set from the
                        // argument and from the constant 0 in the WHERE clause, which every
                        // returned row must match.
                        item.UserId = UserId;
                        item.TerminalId = 0;

                        if (!dr.IsNull("Id")) {
                         // Numeric columns are turned into text and then parsed with
                         // Convert.ToInt32. These conversions run outside the try block, so a
                         // value that does not parse raises FormatException straight out of the
                         // method without passing through Log.Write.
                         item.Id = Convert.ToInt32(dr["Id"].ToString());   
                        }
                            if (!dr.IsNull("FunctionId")) {
                         item.FunctionId = Convert.ToInt32(dr["FunctionId"].ToString());   
                        }
                            if (!dr.IsNull("SmtpServer")) {
                         item.SmtpServer = dr["SmtpServer"].ToString();   
                        }
                            if (!dr.IsNull("SmtpPort")) {
                         item.SmtpPort = Convert.ToInt32(dr["SmtpPort"].ToString());   
                        }
                            if (!dr.IsNull("SenderEmail")) {
                         item.SenderEmail = dr["SenderEmail"].ToString();   
                        }
                            if (!dr.IsNull("SmtpUser")) {
                         item.SmtpUser = dr["SmtpUser"].ToString();   
                        }
                            if (!dr.IsNull("SmtpPassword")) {
                         item.SmtpPassword = dr["SmtpPassword"].ToString();   
                        }
                            if (!dr.IsNull("ReceiverEmail1")) {
                         item.ReceiverEmail1 = dr["ReceiverEmail1"].ToString();   
                        }
                            if (!dr.IsNull("ReceiverEmail2")) {
                         item.ReceiverEmail2 = dr["ReceiverEmail2"].ToString();   
                        }
                            if (!dr.IsNull("ReceiverEmail3")) {
                         item.ReceiverEmail3 = dr["ReceiverEmail3"].ToString();   
                        }
                            if (!dr.IsNull("ReceiverEmail4")) {
                         item.ReceiverEmail4 = dr["ReceiverEmail4"].ToString();   
                        }
                            if (!dr.IsNull("SyncStamp")) {
                         // Convert.ToDateTime parses the text that ToString produced. Both steps
                         // use the current culture, so the round trip keeps the value as long as
                         // the culture does not change between them.
                         item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());   
                        }
                            if (!dr.IsNull("EmailSubject")) {
                         item.EmailSubject = dr["EmailSubject"].ToString();   
                        }
                            if (!dr.IsNull("EmailBody")) {
                         item.EmailBody = dr["EmailBody"].ToString();   
                        }
                            if (!dr.IsNull("ClientType")) {
                         // ClientType is stored as an integer and cast to EmailClientType. A
                         // number with no named member still casts without error and is kept as
                         // that raw value.
                         item.ClientType = (EmailClientType) Convert.ToInt32(dr["ClientType"].ToString());   
                        }
                            if (!dr.IsNull("UseSSL")) {
                            // UseSSL is read from the raw column value through DbUtil.GetBoolean,
                            // not from its text.
                            item.UseSSL = RalnoRa.Data.DbUtil.GetBoolean(dr["UseSSL"]);   
                        }
                            if (!dr.IsNull("ConfigID")) {
                         item.ConfigID = Convert.ToInt32(dr["ConfigID"].ToString());   
                        }

                        // Only non-null rows produce an entity, so the list can have fewer items
                        // than the table has rows.
                        ret.Add(item);
                    }
                }
            }



            return ret;

        }

        #endregion
        #region Reservation

        /// <summary>
        ///   Insert a row in the Reservations table.
        /// </summary>
        /// <param name="item">Reservations data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int ReservationInsert(ReservationBE item) {
            // Seven parameters, one for each placeholder in the VALUES list; none is given for Id.
            MySqlParameter[] pars = new MySqlParameter[7];

            // Id is not in the column list, so the new row's Id comes from the table definition
            // and not from item.Id.
            string cmd =
            " Insert into Reservations( " +
            "   Date, " +
            "   StartHour, " +
            "   EndHour, " +
            "   TableId, " +
            "   NumberOfPersons, " +
            "   Obs, " +
            "   CustomerId" +
            ")" +
            "values( " +
            "   @p_date, " +
            "   @p_startHour, " +
            "   @p_endHour, " +
            "   @p_tableId, " +
            "   @p_numberOfPersons, " +
            "   @p_obs, " +
            "   @p_customerId" +
            ");";

            int ret;
            try {
                pars[0] = new MySqlParameter("@p_date", item.Date);
                pars[1] = new MySqlParameter("@p_startHour", item.StartHour);
                pars[2] = new MySqlParameter("@p_endHour", item.EndHour);
                // Entity and column names differ here: TableNumber goes to TableId, Observations
                // to Obs and Customer to CustomerId. ReservationSelect reverses this mapping.
                pars[3] = new MySqlParameter("@p_tableId", item.TableNumber);
                pars[4] = new MySqlParameter("@p_numberOfPersons", item.NumberOfPersons);
                pars[5] = new MySqlParameter("@p_obs", item.Observations);
                pars[6] = new MySqlParameter("@p_customerId", item.Customer);


                // The value from ExecuteCommand is returned as is. Errors are logged and rethrown,
                // so no value is returned on failure.
                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Update a row in the Reservations table.
        /// </summary>
        /// <param name="item">Reservations data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int ReservationUpdate(ReservationBE item) {
            MySqlParameter[] pars = new MySqlParameter[8];

            // Id is set to the same value the WHERE clause matches, so the key never changes.
            // Every other column is overwritten from item, so a property left at its default, such
            // as a NumberOfPersons of 0, replaces the stored value.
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
                // The @p_id parameter serves both the SET and the WHERE clause, so a single
                // parameter is enough.
                pars[0] = new MySqlParameter("@p_id", item.Id);
                pars[1] = new MySqlParameter("@p_date", item.Date);
                pars[2] = new MySqlParameter("@p_startHour", item.StartHour);
                pars[3] = new MySqlParameter("@p_endHour", item.EndHour);
                pars[4] = new MySqlParameter("@p_tableId", item.TableNumber);
                pars[5] = new MySqlParameter("@p_numberOfPersons", item.NumberOfPersons);
                pars[6] = new MySqlParameter("@p_obs", item.Observations);
                pars[7] = new MySqlParameter("@p_customerId", item.Customer);

                // The result of ExecuteCommand is passed back to the caller. If no row has
                // item.Id, the command simply matches no row.
                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Delete a row in the Reservations table.
        /// </summary>
        /// <param name="item">Reservations data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int ReservationDelete(ReservationBE item) {
            // Only item.Id is used; the other properties of the entity play no part in the delete.
            MySqlParameter[] pars = new MySqlParameter[1];

            string cmd =
            " Delete from Reservations " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                // The row is chosen only by Id, so an entity with the Id of another reservation
                // deletes that other row.
                pars[0] = new MySqlParameter("@p_id", item.Id);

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
            // Returns the reservation with the given Id, or null when GetDataRow finds no row. Id
            // is copied from the argument, not read from the row.
            ReservationBE ret;
            DataRow dr;
            MySqlParameter[] pars = new MySqlParameter[1];

            string cmd =
            " Select " +
            "     Id, Date, StartHour, EndHour, TableId, NumberOfPersons, Obs, CustomerId " +
            " From Reservations " +
            " Where " +
            "    Id = @p_id;";

            // Unlike the email method, the column conversions below are inside the try, so a parse
            // failure here is logged before it is rethrown.
            try {
                pars[0] = new MySqlParameter("@p_id", Id);

                // A null DataRow from GetDataRow means no match, and the method returns null.
                dr = GetDataRow(cmd, pars);
                if (dr != null) {
                    ret = new ReservationBE();
                    ret.Id = Id;
                    if (!dr.IsNull("Date")) {
                        // Date goes through the same culture-dependent ToString and
                        // Convert.ToDateTime round trip as the other date columns.
                        ret.Date =Convert.ToDateTime( dr["Date"].ToString());
                    }
                    if (!dr.IsNull("StartHour")) {
                        // StartHour and EndHour are read as DateTime. If the column text holds
                        // only a time, such as "14:30:00", Convert.ToDateTime fills in the current
                        // date.
                        ret.StartHour = Convert.ToDateTime(dr["StartHour"].ToString());
                    }
                    if (!dr.IsNull("EndHour")) {
                        ret.EndHour = Convert.ToDateTime(dr["EndHour"].ToString());
                    }
                    if (!dr.IsNull("TableId")) {
                        // TableId fills TableNumber, matching the insert and update mapping.
                        ret.TableNumber = Convert.ToInt32(dr["TableId"].ToString());
                    }
                    if (!dr.IsNull("NumberOfPersons")) {
                        ret.NumberOfPersons = Convert.ToInt32(dr["NumberOfPersons"].ToString());
                    }
                    if (!dr.IsNull("Obs")) {
                        ret.Observations = dr["Obs"].ToString();
                    }
                    if (!dr.IsNull("CustomerId")) {
                        // CustomerId is parsed as an integer into Customer.
                        ret.Customer = Convert.ToInt32(dr["CustomerId"].ToString());
                    }
                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                // Any failure, either from the query or from a conversion, is logged and then
                // rethrown.
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
        #region HappyHour

        /// <summary>
        ///   Insert a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourInsert(HappyHourBE item) {
            // Thirteen parameters, one per placeholder. Unlike Reservations, Id is supplied by the
            // caller here.
            MySqlParameter[] pars = new MySqlParameter[13];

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
                // Because Id comes from item.Id, the caller chooses the key of the new row.
                pars[0] = new MySqlParameter("@p_id", item.Id);
                pars[1] = new MySqlParameter("@p_startDate", item.StartDate);
                pars[2] = new MySqlParameter("@p_endDate", item.EndDate);
                pars[3] = new MySqlParameter("@p_startHour", item.StartHour);
                pars[4] = new MySqlParameter("@p_endHour", item.EndHour);
                pars[5] = new MySqlParameter("@p_startTerminal", item.StartTerminal);
                pars[6] = new MySqlParameter("@p_endTerminal", item.EndTerminal);
                pars[7] = new MySqlParameter("@p_price", item.Price);
                pars[8] = new MySqlParameter("@p_name", item.Name);
                // The bool UseOSDate is stored as 1 or 0. HappyHourSelect reads it back through
                // DbUtil.GetBoolean.
                pars[9] = new MySqlParameter("@p_useOSDate", item.UseOSDate ? 1 : 0);
                // SyncStamp is not taken from item. It is the local clock of this process at the
                // moment the parameters are built, so every insert stamps the row with the time of
                // the call.
                pars[10] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                // The array order differs from the SQL column order (WeekDays before Inactive).
                // This is harmless because parameters are matched by name, not by position.
                pars[11] = new MySqlParameter("@p_weekDays", item.WeekDays);
                pars[12] = new MySqlParameter("@p_inactive", item.Inactive);

                // The result of ExecuteCommand is returned unchanged. Errors are logged and
                // rethrown.
                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Update a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourUpdate(HappyHourBE item) {
            MySqlParameter[] pars = new MySqlParameter[13];

            // All thirteen columns, including SyncStamp, are rewritten. Every update therefore
            // refreshes the stamp, and every property left at its default overwrites the stored
            // value.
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
                // Id is bound once and used both to set the column and to find the row, so the key
                // stays the same.
                pars[0] = new MySqlParameter("@p_id", item.Id);
                pars[1] = new MySqlParameter("@p_startDate", item.StartDate);
                pars[2] = new MySqlParameter("@p_endDate", item.EndDate);
                pars[3] = new MySqlParameter("@p_startHour", item.StartHour);
                pars[4] = new MySqlParameter("@p_endHour", item.EndHour);
                pars[5] = new MySqlParameter("@p_startTerminal", item.StartTerminal);
                pars[6] = new MySqlParameter("@p_endTerminal", item.EndTerminal);
                pars[7] = new MySqlParameter("@p_price", item.Price);
                pars[8] = new MySqlParameter("@p_name", item.Name);
                pars[9] = new MySqlParameter("@p_useOSDate", item.UseOSDate ? 1 : 0);
                // As in the insert, SyncStamp is set to DateTime.Now at call time and ignores any
                // value held by item.
                pars[10] = new MySqlParameter("@p_syncStamp", DateTime.Now);
                pars[11] = new MySqlParameter("@p_weekDays", item.WeekDays);
                pars[12] = new MySqlParameter("@p_inactive", item.Inactive);

                // The value from ExecuteCommand is passed back unchanged.
                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Delete a row in the HappyHour table.
        /// </summary>
        /// <param name="item">HappyHour data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int HappyHourDelete(HappyHourBE item) {
            // Deletion uses item.Id alone; every other property is ignored.
            MySqlParameter[] pars = new MySqlParameter[1];

            string cmd =
            " Delete from HappyHour " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                pars[0] = new MySqlParameter("@p_id", item.Id);

                // The row is chosen only by Id.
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
            // Returns the happy hour with the given Id, or null when GetDataRow finds no row. Id
            // is taken from the argument.
            HappyHourBE ret;
            DataRow dr;
            MySqlParameter[] pars = new MySqlParameter[1];

            // SyncStamp is not selected, so the returned entity keeps its default SyncStamp
            // whatever the table holds.
            string cmd =
            " Select " +
            "     Id, StartDate, EndDate, StartHour, EndHour, StartTerminal, EndTerminal, Price, Name, UseOSDate, WeekDays, Inactive " +
            " From HappyHour " +
            " Where " +
            "    Id = @p_id;";

            try {
                pars[0] = new MySqlParameter("@p_id", Id);

                dr = GetDataRow(cmd, pars);
                if (dr != null) {
                    ret = new HappyHourBE();
                    ret.Id = Id;
                    if (!dr.IsNull("StartDate")) {
                        // The date and hour columns use the culture-dependent ToString and
                        // Convert.ToDateTime round trip. A time-only text gets the current date.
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
                        // StartTerminal and EndTerminal are parsed as integers from their text.
                        ret.StartTerminal = Convert.ToInt32(dr["StartTerminal"].ToString());
                    }
                    if (!dr.IsNull("EndTerminal")) {
                        ret.EndTerminal = Convert.ToInt32(dr["EndTerminal"].ToString());
                    }
                    if (!dr.IsNull("Price")) {
                        ret.Price = Convert.ToInt32(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Name")) {
                        ret.Name = dr["Name"].ToString();
                    }
                    if (!dr.IsNull("UseOSDate")) {
                        // UseOSDate is written as 1 or 0 and read back through DbUtil.GetBoolean
                        // on the raw value.
                        ret.UseOSDate = DbUtil.GetBoolean(dr["UseOSDate"]);
                    }
                    if (!dr.IsNull("WeekDays")) {
                        // WeekDays is parsed with StringToIntIgnoreErrors, passing 0 as its second
                        // argument. A result of 0 is then handled like any out-of-range value.
                        int weekDays = StringUtils.StringToIntIgnoreErrors(dr["WeekDays"].ToString(), 0);
                        // Any value outside 1 to 127 becomes 127, the value with the seven lowest
                        // bits set (1+2+4+8+16+32+64). For example, text "5" keeps 5, while "0" or
                        // "200" becomes 127.
                        if (weekDays <= 0 || weekDays > 127) {
                            weekDays = 127;
                        }
                        // The integer is cast straight to the WeekDay enum, so each set bit in the
                        // range 1 to 127 is kept as it is.
                        ret.WeekDays = (WeekDay)weekDays;
                    }
                    else {
                        // A null WeekDays column gives all seven named days combined with OR.
                        ret.WeekDays = WeekDay.Monday | WeekDay.Tuesday | WeekDay.Wednesday | WeekDay.Thursday | WeekDay.Friday | WeekDay.Saturday | WeekDay.Sunday;
                    }
                    if (!dr.IsNull("Inactive")) {
                        // Inactive is read through DbUtil.GetBoolean, like UseOSDate. A null
                        // column leaves the entity default.
                        ret.Inactive = DbUtil.GetBoolean(dr["Inactive"]);
                    }

                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                // Query and conversion failures alike are logged and rethrown.
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
        #region SeriesDiscount

        /// <summary>
        ///   Insert a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountInsert(SeriesDiscountBE item) {
            // Eighteen parameters, one per placeholder. The start placeholder is spelled
            // @p_startSeri, and the parameter name must keep that exact spelling or the binding
            // fails.
            MySqlParameter[] pars = new MySqlParameter[18];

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
                pars[0] = new MySqlParameter("@p_id", item.Id);
                pars[1] = new MySqlParameter("@p_name", item.Name);
                // This name matches the @p_startSeri placeholder in the SQL and not the StartSerie
                // column name.
                pars[2] = new MySqlParameter("@p_startSeri", item.StartSerie);
                pars[3] = new MySqlParameter("@p_endSerie", item.EndSerie);
                pars[4] = new MySqlParameter("@p_minConsumption", item.MinConsumption);
                pars[5] = new MySqlParameter("@p_maxConsumption", item.MaxConsumption);
                pars[6] = new MySqlParameter("@p_price", item.Price);
                pars[7] = new MySqlParameter("@p_observation", item.Observation);
                pars[8] = new MySqlParameter("@p_reservedToTables", item.ReservedToTables);
                pars[9] = new MySqlParameter("@p_prepaidCards", item.PrepaidCards);
                pars[10] = new MySqlParameter("@p_entryPrice", item.EntryPrice);
                pars[11] = new MySqlParameter("@p_internalConsumption", item.InternalConsumption);
                pars[12] = new MySqlParameter("@p_entryPriceAsConsumption", item.EntryPriceAsConsumption);
                pars[13] = new MySqlParameter("@p_openTablesOnce", item.OpenTablesOnce);
                pars[14] = new MySqlParameter("@p_initializedCardsOnly", item.InitializedCardsOnly);
                pars[15] = new MySqlParameter("@p_active", item.Active);
                // The SerieType enum is stored as its integer value. SeriesDiscountSelect casts it
                // back to SeriesDiscountType.
                pars[16] = new MySqlParameter("@p_serieType", (int)item.SerieType);
                pars[17] = new MySqlParameter("@p_closeOnDayClose", item.CloseOnDayClose);


                // The result of ExecuteCommand is returned unchanged. Errors are logged and
                // rethrown.
                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Update a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountUpdate(SeriesDiscountBE item) {
            MySqlParameter[] pars = new MySqlParameter[18];

            // Unlike HappyHourUpdate, Id is not in the SET list; it is used only to find the row.
            // All seventeen other columns are overwritten from item.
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
                // @p_id appears only in the WHERE clause, yet it must still be supplied for the
                // row to be found.
                pars[0] = new MySqlParameter("@p_id", item.Id);
                pars[1] = new MySqlParameter("@p_name", item.Name);
                pars[2] = new MySqlParameter("@p_startSeri", item.StartSerie);
                pars[3] = new MySqlParameter("@p_endSerie", item.EndSerie);
                pars[4] = new MySqlParameter("@p_minConsumption", item.MinConsumption);
                pars[5] = new MySqlParameter("@p_maxConsumption", item.MaxConsumption);
                pars[6] = new MySqlParameter("@p_price", item.Price);
                pars[7] = new MySqlParameter("@p_observation", item.Observation);
                pars[8] = new MySqlParameter("@p_reservedToTables", item.ReservedToTables);
                pars[9] = new MySqlParameter("@p_prepaidCards", item.PrepaidCards);
                pars[10] = new MySqlParameter("@p_entryPrice", item.EntryPrice);
                pars[11] = new MySqlParameter("@p_internalConsumption", item.InternalConsumption);
                pars[12] = new MySqlParameter("@p_entryPriceAsConsumption", item.EntryPriceAsConsumption);
                pars[13] = new MySqlParameter("@p_openTablesOnce", item.OpenTablesOnce);
                pars[14] = new MySqlParameter("@p_initializedCardsOnly", item.InitializedCardsOnly);
                pars[15] = new MySqlParameter("@p_active", item.Active);
                // The enum is again passed as an int, so the stored value matches what the insert
                // writes.
                pars[16] = new MySqlParameter("@p_serieType", (int)item.SerieType);
                pars[17] = new MySqlParameter("@p_closeOnDayClose", item.CloseOnDayClose);

                ret = ExecuteCommand(cmd, pars);
            }
            catch (Exception ex) {
                Log.Write(ex);
                throw ex;
            }
            return ret;
        }
        /// <summary>
        ///   Delete a row in the SeriesDiscount table.
        /// </summary>
        /// <param name="item">SeriesDiscount data entity</param>
        /// <returns>Value returned by the command execution.</returns>
        public int SeriesDiscountDelete(SeriesDiscountBE item) {
            MySqlParameter[] pars = new MySqlParameter[1];

            string cmd =
            " Delete from SeriesDiscount " +
            " Where " +
            "    Id = @p_id;";

            int ret;
            try {
                pars[0] = new MySqlParameter("@p_id", item.Id);

                // The value from ExecuteCommand is passed back unchanged.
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
            // Returns the series discount with the given Id, or null when GetDataRow finds no row.
            // Id comes from the argument.
            SeriesDiscountBE ret;
            DataRow dr;
            MySqlParameter[] pars = new MySqlParameter[1];

            string cmd =
            " Select " +
            "     Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose " +
            " From SeriesDiscount " +
            " Where " +
            "    Id = @p_id;";

            try {
                pars[0] = new MySqlParameter("@p_id", Id);

                // A null DataRow means no match, and null is returned.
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
                        // MinConsumption, MaxConsumption and EntryPrice are parsed as decimals
                        // through StringUtils.StringToDecimal on the column text.
                        ret.MinConsumption = StringUtils.StringToDecimal(dr["MinConsumption"].ToString());
                    }
                    if (!dr.IsNull("MaxConsumption")) {
                        ret.MaxConsumption = StringUtils.StringToDecimal(dr["MaxConsumption"].ToString());
                    }
                    if (!dr.IsNull("Price")) {
                        // Price is parsed with Convert.ToInt32 on the column text.
                        ret.Price = Convert.ToInt32(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Observation")) {
                        ret.Observation = dr["Observation"].ToString();
                    }
                    if (!dr.IsNull("EntryPrice")) {
                        ret.EntryPrice = StringUtils.StringToDecimal(dr["EntryPrice"].ToString());
                    }

                    // These two flags are set to false before parsing. The other flags below rely
                    // on whatever default the entity gives them.
                    ret.ReservedToTables = false;
                    ret.PrepaidCards = false;
                    // bret is reused for every flag and set back to false before each TryParse.
                    // TryParse also sets it to false whenever parsing fails.
                    bool bret = false;
                    // bool.TryParse accepts only the text "True" or "False" (any letter case, with
                    // surrounding spaces allowed). Column text such as "1" or "0" fails to parse
                    // and leaves the flag unchanged.
                    if (!dr.IsNull("ReservedToTables") && bool.TryParse(dr["ReservedToTables"].ToString(), out bret)) {
                        ret.ReservedToTables = bret;
                    }
                    bret = false;
                    if (!dr.IsNull("PrepaidCards") && bool.TryParse(dr["PrepaidCards"].ToString(), out bret)) {
                        ret.PrepaidCards = bret;
                    }

                    bret = false;
                    // Each remaining flag follows the same pattern: the flag is set only when the
                    // column is not null and its text parses as a bool.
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

                    // SerieType is converted with no IsNull check. A DBNull value turns into an
                    // empty string, Convert.ToInt32 raises FormatException, and the catch logs it
                    // and rethrows it.
                    ret.SerieType = (SeriesDiscountType)Convert.ToInt32(dr["SerieType"].ToString());

                    bret = false;
                    // CloseOnDayClose uses the same null check and TryParse pattern as the other
                    // flags.
                    if (!dr.IsNull("CloseOnDayClose") && bool.TryParse(dr["CloseOnDayClose"].ToString(), out bret)) {
                        ret.CloseOnDayClose = bret;
                    }

                    // The filled entity is returned. Any column that was null or could not be
                    // parsed keeps its default.
                    return ret;
                }
                else {
                    return null;
                }
            }
            catch (Exception ex) {
                Log.Write(ex);
                // The exception, whether from GetDataRow or from a conversion, is logged and then
                // rethrown to the caller.
                throw ex;
            }
        }

        #endregion
    }
}
