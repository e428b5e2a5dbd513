/*
 * Data-access routines on MySqlDA that read customers linked to checking accounts and read and
 * write rows of the Inbox, PizzaConfig and PizzaConfigItem tables. Every write method builds a
 * fixed SQL statement with named placeholders, binds the business object's fields as
 * MySqlParameter values, runs it through ExecuteCommand and returns that call's int unchanged.
 * Every read method maps the returned DataRow columns onto a fresh BE object, skipping NULL
 * columns so those properties keep their defaults. Failures are written with Log.Write; every
 * method except GetAllCustomerWithCA then rethrows, while GetAllCustomerWithCA returns null
 * instead. PizzaConfig booleans are written as 1 or 0 and read back through DbUtil.GetBoolean, so
 * the insert, update and select methods must keep using the same column set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA : ISqlDA
    {

        /// <summary>
        /// Works in two queries: first it collects the customer keys found in
        /// CheckingAccountCustomers, then it loads the Entities rows whose KeyId is in that set. It
        /// returns null when there are no keys, when the second query yields no table, or when
        /// anything throws. Otherwise it returns a list ordered by Id, which is empty when no
        /// Entities row matches any key.
        /// </summary>
        public List<Entity> GetAllCustomerWithCA()
        {
            // The same DataTable variable holds the key list first and is then replaced by the
            // customer rows.
            DataTable dt;

            String bookmarks = "";
            Entity entity;

            List<Entity> entities = new List<Entity>();
            List<MySqlParameter> keyParameters = new List<MySqlParameter>();
            try
            {
                // GROUP BY with no aggregate returns each key once, so a customer with several
                // account rows still yields one placeholder. Keys C1, C1 and C2 give two rows, C1
                // and C2.
                String strSql = "SELECT CustomerKeyId " +
                " FROM CheckingAccountCustomers" +
                " GROUP BY CustomerKeyId ORDER BY CustomerKeyId;";
                // This query goes through Db.CurrentDatabase with no parameters, unlike the rest
                // of this class, which uses its own GetDataTable and GetDataRow helpers.
                dt = Db.CurrentDatabase.GetDataTable(strSql);

                // Stopping here keeps the IN list below from being empty, since MySQL rejects "IN
                // ()" as a syntax error.
                if (dt.Rows.Count <= 0)
                {
                    return null;
                }

                // Each key gets its own placeholder and is bound as a parameter, so its text never
                // becomes part of the SQL. Three keys give @p_key0,@p_key1,@p_key2, which becomes
                // the body of the IN clause.
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    // The loop index makes each parameter name unique, and the key's text travels
                    // only as the parameter's value.
                    keyParameters.Add(new MySqlParameter("@p_key" + i, Convert.ToString(dt.Rows[i][0])));
                }
                // The parameter names, not the values, are joined into the comma-separated list
                // placed inside IN (...).
                bookmarks = string.Join(",", keyParameters.Select(p => p.ParameterName));

                // Every column named here is read by name in the loop below. Dropping one from
                // this list makes row["..."] throw, and that exception ends in the catch, which
                // returns null.
                String str = "Select " +
                "		Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber" +
                "	, Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail" +
                "	, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude" +
                "	FROM Entities " +
                "	WHERE KeyId IN (" + bookmarks + ") " +
                "  ORDER by Id ;";

                // The same parameter array whose names were joined into the IN list is passed
                // here, so every placeholder has a bound value.
                dt = Db.CurrentDatabase.GetDataTable(str, keyParameters.ToArray());
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];

                        entity = new Entity();
                        // Id is the one column read without a NULL check. A NULL Id turns into an
                        // empty string, Convert.ToInt32 throws FormatException, and the whole call
                        // returns null.
                        entity.Id = Convert.ToInt32(row["Id"].ToString());
                        // Each optional column is tested with IsNull first, because converting
                        // DBNull would fail or store an empty string. When a column is NULL, the
                        // Entity property keeps its default value.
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
                        // Integer columns go through their text form. A stored 3 becomes "3" and
                        // then 3, while text that is not a whole number throws and makes the
                        // method return null.
                        if (!row.IsNull("DefaultRetailPrice"))
                        {
                            entity.DefaultRetailPrice = Convert.ToInt32(row["DefaultRetailPrice"].ToString());
                        }
                        if (!row.IsNull("DefaultPaymentType"))
                        {
                            entity.DefaultPaymentType = Convert.ToInt32(row["DefaultPaymentType"].ToString());
                        }
                        if (!row.IsNull("LimitCredit"))
                        {
                            // Money-like columns are parsed from their text by
                            // StringUtils.StringToDecimal rather than cast directly from the boxed
                            // value.
                            entity.LimitCredit = StringUtils.StringToDecimal(row["LimitCredit"].ToString());
                        }
                        if (!row.IsNull("LastPurchase"))
                        {
                            // Date columns are turned into text and parsed back with
                            // Convert.ToDateTime. Both steps use the current culture, so the round
                            // trip relies on the same culture formatting and parsing.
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

                        // One Entity is added per returned row, in the Id order the query imposes.
                        entities.Add(entity);
                    }

                    return entities;
                }
                // This is reached only when GetDataTable hands back null for the second query.
                // Callers get the same null as for "no keys".
                return null;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here, unlike every other method in this
                // class, so a database failure looks to the caller exactly like having no
                // customers.
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts one Inbox row from the eight message fields. No Id is bound, so the row's Id is
        /// left to the table, and this method does not report it back; the returned int is whatever
        /// ExecuteCommand yields.
        /// </summary>
        public int InboxInsert(InboxBE inbox)
        {
            MySqlParameter[] parameters = new MySqlParameter[8];
            // Each placeholder name must match a parameter name bound below exactly as spelled,
            // including @p_messageSatus, or the statement runs with an unbound placeholder.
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
                parameters[0] = new MySqlParameter("@p_sender", inbox.Sender);
                parameters[1] = new MySqlParameter("@p_userId", inbox.UserId);
                parameters[2] = new MySqlParameter("@p_receiver", inbox.Receiver);
                // CreationDate is bound as a DateTime value, so no string formatting of the date
                // happens in this code.
                parameters[3] = new MySqlParameter("@p_creationDate", inbox.CreationDate);
                // Priority, MessageStatus and MessageType are bound as their enum values.
                // InboxSelect reads them back by casting the stored column value to the same enum
                // types.
                parameters[4] = new MySqlParameter("@p_priority", inbox.Priority);
                parameters[5] = new MySqlParameter("@p_messageSatus", inbox.MessageStatus);
                parameters[6] = new MySqlParameter("@p_messageType", inbox.MessageType);
                parameters[7] = new MySqlParameter("@p_message", inbox.Message);

                // The SQL text and the filled parameter array are handed on together. Every one of
                // the eight slots must be set before this call, because the array was sized for
                // exactly eight.
                result = this.ExecuteCommand(sqlString, parameters);
            }
            catch (Exception err)
            {
                // After logging, the exception is rethrown, so the caller still sees the failure
                // and result is never returned unset.
                Log.Write(err);
                throw err;
            }

            return result;
        }

        /// <summary>
        /// Rewrites every message column of the row whose Id equals inbox.Id. Properties left at
        /// their defaults on the object are written as those defaults, and an Id that matches no
        /// row changes nothing.
        /// </summary>
        public int InboxUpdate(InboxBE inbox)
        {
            MySqlParameter[] parameters = new MySqlParameter[9];
            String sqlString = "update Inbox\r\n" +
                  "                  set\r\n" +
                  "                    Sender = @p_sender, UserId = @p_userId, Receiver = @p_receiver, CreationDate = @p_creationDate, Priority = @p_priority, MessageStatus = @p_messageSatus, MessageType = @p_messageType, Message = @p_message\r\n" +
                  "                  Where Id = @p_Id;";

            int result;

            try
            {
                // Named placeholders are matched by name, so @p_Id sitting first in the array
                // while it appears last in the SQL does not matter.
                parameters[0] = new MySqlParameter("@p_Id", inbox.Id);
                parameters[1] = new MySqlParameter("@p_sender", inbox.Sender);
                parameters[2] = new MySqlParameter("@p_userId", inbox.UserId);
                parameters[3] = new MySqlParameter("@p_receiver", inbox.Receiver);
                parameters[4] = new MySqlParameter("@p_creationDate", inbox.CreationDate);
                parameters[5] = new MySqlParameter("@p_priority", inbox.Priority);
                parameters[6] = new MySqlParameter("@p_messageSatus", inbox.MessageStatus);
                parameters[7] = new MySqlParameter("@p_messageType", inbox.MessageType);
                parameters[8] = new MySqlParameter("@p_message", inbox.Message);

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
        /// Deletes by inbox.Id alone; no other field of the object is read.
        /// </summary>
        public int InboxDelete(InboxBE inbox)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            String sqlString = "delete from Inbox\r\n" +
                  "                  Where Id = @p_Id;";

            int result;

            try
            {
                parameters[0] = new MySqlParameter("@p_Id", inbox.Id);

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
        /// Loads one message by its Id and returns null when GetDataRow finds no row. Database
        /// errors are logged and rethrown rather than turned into null.
        /// </summary>
        public InboxBE InboxSelect(int inboxId)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            String sqlString = "select\r\n" +
                    "                    Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message\r\n" +
                  "                  from Inbox\r\n" +
                  "                  Where Id = @p_Id";

            try
            {
                parameters[0] = new MySqlParameter("@p_Id", inboxId);

                DataRow dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    InboxBE inbox = new InboxBE();

                    // The select list does include Id, but the object takes the argument instead,
                    // which equals the row's Id because of the WHERE clause.
                    inbox.Id = inboxId;
                    if (!dr.IsNull("Sender"))
                    {
                        // Sender and UserId go through their text form and Convert.ToInt32, which
                        // accepts any integer column type whose text is a whole number.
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
                        // A direct cast from the boxed column value to an enum unboxes it, which
                        // succeeds only when the boxed value's type is exactly the enum's
                        // underlying type. Any other numeric type throws InvalidCastException,
                        // which is logged and rethrown.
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
        /// Returns all messages for one receiver and one message type. The result is never null: it
        /// is an empty list when nothing matches or GetDataTable returns null, and errors are
        /// logged and rethrown.
        /// </summary>
        public List<InboxBE> InboxSelectMessages(String receiver, InboxBE.InboxMessageType messageType)
        {
            List<InboxBE> inbox = new List<InboxBE>();
            MySqlParameter[] parameters = new MySqlParameter[2];
            // Sorting is ascending on Priority and then on CreationDate. Messages at (0, 10:00),
            // (1, 08:00) and (0, 09:00) come back as (0, 09:00), (0, 10:00) and (1, 08:00).
            String sqlString = "select Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message from Inbox where Receiver = @p_receiver and MessageType = @p_messageType " +
                                " order by Priority, CreationDate";

            // The parameters are built before the try block, so only the query and the row mapping
            // fall under the log-and-rethrow handling.
            parameters[0] = new MySqlParameter("@p_receiver", receiver);
            parameters[1] = new MySqlParameter("@p_messageType", messageType);

            try
            {
                DataTable dt = this.GetDataTable(sqlString, parameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];

                        InboxBE item = new InboxBE();

                        // Id is read without a NULL check, as in GetAllCustomerWithCA. A NULL here
                        // throws FormatException, which is logged and rethrown.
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
                            // The same unboxing rule as in InboxSelect applies to these three enum
                            // casts.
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

                // The list was created before the query, so this returns it even when no rows were
                // added.
                return inbox;
            }
            catch (Exception err)
            {
                Log.Write(err);
                throw err;
            }
        }

        /// <summary>
        /// Inserts one PizzaConfig row holding fourteen settings. Id is not bound, and the returned
        /// int is the result of ExecuteCommand.
        /// </summary>
        public int PizzaConfigInsert(PizzaConfigBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[14];
            String sqlString = "Insert into PizzaConfig("+
                "    ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations "+
                ")"+
                "values"+
                "("+
                "    @p_itemKeyId, @p_numberItems, @p_minimumPrice, @p_maximumItems, @p_sellingRules, @p_payBorder, @p_numberFreeItems, @p_free, @p_isTablet, @p_tabletTerminals, @p_closeAfterFlavor, @p_NumberFreeIngredients, @p_GroupIdForObservations, @p_PvpForObservations "+
                "  );";

            // The four boolean settings are staged as ints, because the columns hold 1 or 0 and
            // PizzaConfigSelect turns them back into bools with DbUtil.GetBoolean.
            int result, payBorder, free, isTablet, closeAfterFlavor;

            try
            {
                // true becomes 1 and false becomes 0. PayBorder true and Free false are written as
                // 1 and 0.
                payBorder = item.PayBorder ? 1 : 0;
                free = item.Free ? 1 : 0;
                isTablet = item.IsTablet ? 1 : 0;
                closeAfterFlavor = item.CloseAfterFlavor ? 1 : 0;

                parameters[0] = new MySqlParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[1] = new MySqlParameter("@p_numberItems", item.NumberItems);
                parameters[2] = new MySqlParameter("@p_minimumPrice", item.MinimumPrice);
                parameters[3] = new MySqlParameter("@p_maximumItems", item.MaximumItems);
                parameters[4] = new MySqlParameter("@p_sellingRules", item.SellingRules);
                parameters[5] = new MySqlParameter("@p_payBorder", payBorder);
                parameters[6] = new MySqlParameter("@p_numberFreeItems", item.NumberFreeItems);
                parameters[7] = new MySqlParameter("@p_free", free);
                parameters[8] = new MySqlParameter("@p_isTablet", isTablet);
                // TabletTerminals is written as given, as text, with no parsing or checks here;
                // the select reads it back as a plain string.
                parameters[9] = new MySqlParameter("@p_tabletTerminals", item.TabletTerminals);
                parameters[10] = new MySqlParameter("@p_closeAfterFlavor", closeAfterFlavor);
                parameters[11] = new MySqlParameter("@p_NumberFreeIngredients", item.NumberFreeIngredients);
                parameters[12] = new MySqlParameter("@p_GroupIdForObservations", item.GroupIdForObservations);
                parameters[13] = new MySqlParameter("@p_PvpForObservations", item.PvpForObservations);

                // All fourteen slots are filled before this call; an unfilled slot would leave a
                // null entry in the array passed on.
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
        /// Overwrites every setting of the PizzaConfig row whose Id equals item.Id, including
        /// ItemKeyId, so the item key can be moved to another row by this call. An Id with no row
        /// changes nothing.
        /// </summary>
        public int PizzaConfigUpdate(PizzaConfigBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[15];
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
                // Same 1/0 mapping as the insert, so a row keeps the same representation whichever
                // method last wrote it.
                payBorder = item.PayBorder ? 1 : 0;
                free = item.Free ? 1 : 0;
                isTablet = item.IsTablet ? 1 : 0;
                closeAfterFlavor = item.CloseAfterFlavor ? 1 : 0;

                // @p_id is bound first here while it appears last in the SQL; the binding is by
                // name.
                parameters[0] = new MySqlParameter("@p_id", item.Id);
                parameters[1] = new MySqlParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[2] = new MySqlParameter("@p_numberItems", item.NumberItems);
                parameters[3] = new MySqlParameter("@p_minimumPrice", item.MinimumPrice);
                parameters[4] = new MySqlParameter("@p_maximumItems", item.MaximumItems);
                parameters[5] = new MySqlParameter("@p_sellingRules", item.SellingRules);
                parameters[6] = new MySqlParameter("@p_payBorder", payBorder);
                parameters[7] = new MySqlParameter("@p_numberFreeItems", item.NumberFreeItems);
                parameters[8] = new MySqlParameter("@p_free", free);
                parameters[9] = new MySqlParameter("@p_isTablet", isTablet);
                parameters[10] = new MySqlParameter("@p_tabletTerminals", item.TabletTerminals);
                parameters[11] = new MySqlParameter("@p_closeAfterFlavor", closeAfterFlavor);
                parameters[12] = new MySqlParameter("@p_NumberFreeIngredients", item.NumberFreeIngredients);
                parameters[13] = new MySqlParameter("@p_GroupIdForObservations", item.GroupIdForObservations);
                parameters[14] = new MySqlParameter("@p_PvpForObservations", item.PvpForObservations);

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
        /// Deletes the PizzaConfig row by item.Id. Nothing in this method touches PizzaConfigItem
        /// rows that carry this Id in their PizzaConfigId column.
        /// </summary>
        public int PizzaConfigDelete(PizzaConfigBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            String sqlString = "Delete from PizzaConfig"+
                "  Where"+
                "        Id = @p_id;";

            int result;

            try
            {
                parameters[0] = new MySqlParameter("@p_Id", item.Id);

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
        /// Looks a configuration up by ItemKeyId, not by Id, and returns null when no row matches.
        /// Errors are logged and rethrown.
        /// </summary>
        public PizzaConfigBE PizzaConfigSelect(String itemkeyId)
        {
            PizzaConfigBE pizzaConfig;
            DataRow dr;

            MySqlParameter[] parameters = new MySqlParameter[1];
            String sqlString = "Select "+
                "    Id, ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations "+
                "From PizzaConfig"+
                "  Where"+
                "        ItemKeyId = @p_keyId;";

            try
            {
                parameters[0] = new MySqlParameter("@p_keyId", itemkeyId);

                // GetDataRow hands back one row or null, and the null case becomes the method's
                // null result below.
                dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    pizzaConfig = new PizzaConfigBE();
                    // Unlike the other reads, Id is NULL-checked here, so a NULL Id leaves the
                    // object's default instead of throwing.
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
                        // MinimumPrice goes through StringUtils.StringToDecimal, like the decimal
                        // columns in GetAllCustomerWithCA.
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
                        // DbUtil.GetBoolean receives the raw column value, which pairs with the 1
                        // or 0 written by the insert and update methods.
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
                        // TabletTerminals stays a string exactly as stored; nothing here splits or
                        // validates it.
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
                        // PvpForObservations is read as an integer through Convert.ToInt32, so
                        // stored text that is not a whole number throws and is rethrown.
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
        /// Inserts one PizzaConfigItem row. PizzaConfigId is written as given, and this method does
        /// not check that a PizzaConfig row with that Id exists.
        /// </summary>
        public int PizzaConfigItemInsert(PizzaConfigItemBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[6];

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
                parameters[0] = new MySqlParameter("@p_pizzaConfigId", item.PizzaConfigId);
                parameters[1] = new MySqlParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[2] = new MySqlParameter("@p_itemDescription", item.ItemDescription);
                parameters[3] = new MySqlParameter("@p_description", item.Description);
                // Price is bound from the object's property, while PizzaConfigItemSelect parses it
                // back from text with StringUtils.StringToDecimal.
                parameters[4] = new MySqlParameter("@p_price", item.Price);
                parameters[5] = new MySqlParameter("@p_type", item.Type);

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
        /// Rewrites all six columns of the item row whose Id equals item.Id, including
        /// PizzaConfigId, so the item can be moved to another configuration by this call.
        /// </summary>
        public int PizzaConfigItemUpdate(PizzaConfigItemBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[7];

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
                // Binding order differs from the SQL order; the names decide which value fills
                // which placeholder.
                parameters[0] = new MySqlParameter("@p_id", item.Id);
                parameters[1] = new MySqlParameter("@p_pizzaConfigId", item.PizzaConfigId);
                parameters[2] = new MySqlParameter("@p_itemKeyId", item.ItemKeyId);
                parameters[3] = new MySqlParameter("@p_itemDescription", item.ItemDescription);
                parameters[4] = new MySqlParameter("@p_description", item.Description);
                parameters[5] = new MySqlParameter("@p_price", item.Price);
                parameters[6] = new MySqlParameter("@p_type", item.Type);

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
        /// Deletes one item row by item.Id, leaving its PizzaConfig row untouched.
        /// </summary>
        public int PizzaConfigItemDelete(PizzaConfigItemBE item)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];

            String sqlString = "Delete from PizzaConfigItem"+
                "    Where"+
                "        Id = @p_id;";

            int result;

            try
            {
                parameters[0] = new MySqlParameter("@p_id", item.Id);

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
        /// Loads one item by Id and returns null when no row matches. Id is not in the select list,
        /// so the object takes the argument, which the WHERE clause makes equal to the row's Id.
        /// </summary>
        public PizzaConfigItemBE PizzaConfigItemSelect(int entityID)
        {
            PizzaConfigItemBE item;
            DataRow dr;
            MySqlParameter[] parameters = new MySqlParameter[1];

            String sqlString = "Select "+
                "    PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type "+
                "    From PizzaConfigItem"+
                "    Where"+
                "        Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", entityID);

                dr = this.GetDataRow(sqlString, parameters);
                if (dr != null)
                {
                    item = new PizzaConfigItemBE();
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
                    // The item stays in the result with its default Price when the column is NULL.
                    if (!dr.IsNull("Price"))
                    {
                        item.Price = StringUtils.StringToDecimal(dr["Price"].ToString());
                    }
                    if (!dr.IsNull("Type"))
                    {
                        // Type is converted through its text to an int. A NULL Type leaves the
                        // default, and non-integer text throws and is rethrown.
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
    }
}
