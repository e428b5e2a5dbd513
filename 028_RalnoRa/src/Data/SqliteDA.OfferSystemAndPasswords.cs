/*
 * Maps three kinds of records between entity objects and SQLite tables: offer-system configuration
 * rows, per-function passwords, and delivery documents. Each kind has an insert, an update, a
 * delete and a single-row select. Writes fill an array of typed SqliteParameter objects and pass
 * it with the SQL text to ExecuteCommand. Selects fetch one DataRow through GetDataRow and copy
 * each non-NULL column into a new entity. Every method wraps its work in the same try/catch, which
 * logs the exception through Log.Write and then rethrows it to the caller. Update, delete and
 * select only find rows that an earlier insert stored under the same key.
 */
using RalnoRa.Entities;
using System;
using System.Data;
using System.Linq;
using RalnoRa.Utils;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region XConfigOfferSystemBE

        /// <summary>
        /// Writes one XConfigOfferSystem row with all 17 columns, including Id, so the caller
        /// supplies the key rather than the database. Any failure, such as a rejected key, is
        /// logged and rethrown. The int that ExecuteCommand yields is returned unchanged.
        /// </summary>
        public int XConfigOfferSystemInsert(XConfigOfferSystemBE xConfigOfferSystem)
        {
            // The array length must equal the 17 placeholders filled below, and every slot is
            // assigned before ExecuteCommand runs, so no slot is left null.
            SqliteParameter[] sqliteParams = new SqliteParameter[17];

            // Column order lines up with the placeholder order in the values list. The Value
            // column receives the entity's MaxItemValue, not a property called Value.
            string strSQL = @"Insert into XConfigOfferSystem(
                                        Id, 
                                        Description, 
                                        Type, 
                                        Number, 
                                        GroupId, 
                                        ItemKeyId, 
                                        SerieId, 
                                        MinCard, 
                                        MaxCard, 
                                        Value, 
                                        ExcludedBars, 
                                        ExcludedGroups, 
                                        ExcludedItems, 
                                        MaxQuantity, 
                                        Plafond, 
                                        Active, 
                                        ExcessPlafond 
)
values(
                                        @p_id, 
                                        @p_description, 
                                        @p_type, 
                                        @p_numebr, 
                                        @p_groupId, 
                                        @p_itemKeyId, 
                                        @p_serieId, 
                                        @p_minCard, 
                                        @p_mAxCard, 
                                        @p_value, 
                                        @p_excludedBars, 
                                        @p_excludedGroups, 
                                        @p_excludedItems, 
                                        @p_maxQuantity, 
                                        @p_plafond, 
                                        @p_active, 
                                        @p_excessPlafond 
);";

            int result;

            try
            {
                // Each parameter is created with its name and DbType and then given its value, and
                // string parameters also get a Size. The name must match the placeholder spelling
                // exactly, which is why @p_numebr and @p_mAxCard are written the same way here and
                // in the SQL.
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = xConfigOfferSystem.Id;
                sqliteParams[1] = new SqliteParameter("@p_description", System.Data.DbType.String);
                sqliteParams[1].Value = xConfigOfferSystem.Description;
                sqliteParams[1].Size = 255;
                sqliteParams[2] = new SqliteParameter("@p_type", System.Data.DbType.String);
                sqliteParams[2].Value = xConfigOfferSystem.Type;
                sqliteParams[2].Size = 255;
                sqliteParams[3] = new SqliteParameter("@p_numebr", System.Data.DbType.Int32);
                sqliteParams[3].Value = xConfigOfferSystem.Number;
                sqliteParams[4] = new SqliteParameter("@p_groupId", System.Data.DbType.String);
                sqliteParams[4].Value = xConfigOfferSystem.GroupId;
                sqliteParams[4].Size = 512;
                sqliteParams[5] = new SqliteParameter("@p_itemKeyId", System.Data.DbType.String);
                sqliteParams[5].Value = xConfigOfferSystem.ItemKeyId;
                sqliteParams[5].Size = 512;
                sqliteParams[6] = new SqliteParameter("@p_serieId", System.Data.DbType.String);
                sqliteParams[6].Value = xConfigOfferSystem.SerieId;
                sqliteParams[6].Size = 512;
                sqliteParams[7] = new SqliteParameter("@p_minCard", System.Data.DbType.Int32);
                sqliteParams[7].Value = xConfigOfferSystem.MinCard;
                sqliteParams[8] = new SqliteParameter("@p_mAxCard", System.Data.DbType.Int32);
                sqliteParams[8].Value = xConfigOfferSystem.MaxCard;
                // The Value column holds MaxItemValue, and the update and XConfigOfferSystemSelect
                // use the same pairing. Renaming either side means changing all three methods.
                sqliteParams[9] = new SqliteParameter("@p_value", System.Data.DbType.Decimal);
                sqliteParams[9].Value = xConfigOfferSystem.MaxItemValue;
                sqliteParams[9].Size = 16;
                sqliteParams[10] = new SqliteParameter("@p_excludedBars", System.Data.DbType.String);
                sqliteParams[10].Value = xConfigOfferSystem.ExcludedBars;
                sqliteParams[10].Size = 512;
                sqliteParams[11] = new SqliteParameter("@p_excludedGroups", System.Data.DbType.String);
                sqliteParams[11].Value = xConfigOfferSystem.ExcludedGroups;
                sqliteParams[11].Size = 512;
                sqliteParams[12] = new SqliteParameter("@p_excludedItems", System.Data.DbType.String);
                sqliteParams[12].Value = xConfigOfferSystem.ExcludedItems;
                sqliteParams[12].Size = 512;
                sqliteParams[13] = new SqliteParameter("@p_maxQuantity", System.Data.DbType.Int32);
                sqliteParams[13].Value = xConfigOfferSystem.MaxQuantity;
                // Plafond is a decimal like Value, and the select reads it back through
                // StringUtils.StringToDecimal as well.
                sqliteParams[14] = new SqliteParameter("@p_plafond", System.Data.DbType.Decimal);
                sqliteParams[14].Value = xConfigOfferSystem.Plafond;
                // Active and ExcessPlafond are sent as DbType.Boolean. When they are read back,
                // only the stored text "1" counts as true, so the stored form of true must print
                // as 1 for a round trip to keep the flag.
                sqliteParams[15] = new SqliteParameter("@p_active", System.Data.DbType.Boolean);
                sqliteParams[15].Value = xConfigOfferSystem.Active;
                sqliteParams[16] = new SqliteParameter("@p_excessPlafond", System.Data.DbType.Boolean);
                sqliteParams[16].Value = xConfigOfferSystem.ExcessPlafond;

                // ExecuteCommand runs the statement with the bound parameters, and its int result
                // goes straight back to the caller.
                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                // The exception is logged first and then rethrown, so every failure reaches both
                // the log and the caller.
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Overwrites every column of the row whose Id equals the entity's Id. Both the Where
        /// clause and the Set Id take xConfigOfferSystem.Id, so the key itself never changes, and
        /// moving a record to another Id needs a delete followed by an insert. If no row has that
        /// Id, nothing changes, and that alone raises no exception.
        /// </summary>
        public int XConfigOfferSystemUpdate(XConfigOfferSystemBE xConfigOfferSystem)
        {
            SqliteParameter[] sqliteParams = new SqliteParameter[17];

            // The Id in the Where clause is concatenated as the text of an int, so Id 42 gives "Id
            // = 42;". All other values, including the Set Id, go through parameters.
            string strSQL = @"Update XConfigOfferSystem
                           Set
                                    Id = @p_id,
                                    Description = @p_description,
                                    Type = @p_type,
                                    Number = @p_numebr,
                                    GroupId = @p_groupId,
                                    ItemKeyId = @p_itemKeyId,
                                    SerieId = @p_serieId,
                                    MinCard = @p_minCard,
                                    MaxCard = @p_mAxCard,
                                    Value = @p_value,
                                    ExcludedBars = @p_excludedBars,
                                    ExcludedGroups = @p_excludedGroups,
                                    ExcludedItems = @p_excludedItems,
                                    MaxQuantity = @p_maxQuantity,
                                    Plafond = @p_plafond,
                                    Active = @p_active,
                                    ExcessPlafond = @p_excessPlafond
                           Where
                                 Id = " + xConfigOfferSystem.Id + ";";

            int result;

            try
            {
                // This parameter block is the same as the insert's. Each method fixes its own
                // array size of 17, so when a column is added, both methods must change together.
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = xConfigOfferSystem.Id;
                sqliteParams[1] = new SqliteParameter("@p_description", System.Data.DbType.String);
                sqliteParams[1].Value = xConfigOfferSystem.Description;
                sqliteParams[1].Size = 255;
                sqliteParams[2] = new SqliteParameter("@p_type", System.Data.DbType.String);
                sqliteParams[2].Value = xConfigOfferSystem.Type;
                sqliteParams[2].Size = 255;
                sqliteParams[3] = new SqliteParameter("@p_numebr", System.Data.DbType.Int32);
                sqliteParams[3].Value = xConfigOfferSystem.Number;
                sqliteParams[4] = new SqliteParameter("@p_groupId", System.Data.DbType.String);
                sqliteParams[4].Value = xConfigOfferSystem.GroupId;
                sqliteParams[4].Size = 512;
                sqliteParams[5] = new SqliteParameter("@p_itemKeyId", System.Data.DbType.String);
                sqliteParams[5].Value = xConfigOfferSystem.ItemKeyId;
                sqliteParams[5].Size = 512;
                sqliteParams[6] = new SqliteParameter("@p_serieId", System.Data.DbType.String);
                sqliteParams[6].Value = xConfigOfferSystem.SerieId;
                sqliteParams[6].Size = 512;
                sqliteParams[7] = new SqliteParameter("@p_minCard", System.Data.DbType.Int32);
                sqliteParams[7].Value = xConfigOfferSystem.MinCard;
                sqliteParams[8] = new SqliteParameter("@p_mAxCard", System.Data.DbType.Int32);
                sqliteParams[8].Value = xConfigOfferSystem.MaxCard;
                sqliteParams[9] = new SqliteParameter("@p_value", System.Data.DbType.Decimal);
                sqliteParams[9].Value = xConfigOfferSystem.MaxItemValue;
                sqliteParams[9].Size = 16;
                sqliteParams[10] = new SqliteParameter("@p_excludedBars", System.Data.DbType.String);
                sqliteParams[10].Value = xConfigOfferSystem.ExcludedBars;
                sqliteParams[10].Size = 512;
                sqliteParams[11] = new SqliteParameter("@p_excludedGroups", System.Data.DbType.String);
                sqliteParams[11].Value = xConfigOfferSystem.ExcludedGroups;
                sqliteParams[11].Size = 512;
                sqliteParams[12] = new SqliteParameter("@p_excludedItems", System.Data.DbType.String);
                sqliteParams[12].Value = xConfigOfferSystem.ExcludedItems;
                sqliteParams[12].Size = 512;
                sqliteParams[13] = new SqliteParameter("@p_maxQuantity", System.Data.DbType.Int32);
                sqliteParams[13].Value = xConfigOfferSystem.MaxQuantity;
                sqliteParams[14] = new SqliteParameter("@p_plafond", System.Data.DbType.Decimal);
                sqliteParams[14].Value = xConfigOfferSystem.Plafond;
                sqliteParams[15] = new SqliteParameter("@p_active", System.Data.DbType.Boolean);
                sqliteParams[15].Value = xConfigOfferSystem.Active;
                sqliteParams[16] = new SqliteParameter("@p_excessPlafond", System.Data.DbType.Boolean);
                sqliteParams[16].Value = xConfigOfferSystem.ExcessPlafond;

                // Uses the same ExecuteCommand helper as the insert. The Where clause text is
                // already complete, so only the named placeholders need binding.
                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Deletes the row by Id and reads only the entity's Id, so an entity with just Id set is
        /// enough.
        /// </summary>
        public int XConfigOfferSystemDelete(XConfigOfferSystemBE xConfigOfferSystem)
        {
            string strSQL;

            int result;
            try
            {
                // The int Id is concatenated into the statement, so Id 7 yields "DELETE FROM
                // XConfigOfferSystem WHERE Id = 7;". ExecuteCommand is then called without a
                // parameter array.
                strSQL = "DELETE FROM XConfigOfferSystem WHERE Id = " + xConfigOfferSystem.Id + ";";

                result = this.ExecuteCommand(strSQL);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Loads one offer-system row by Id and returns null when GetDataRow yields no row. A NULL
        /// column leaves the matching property at the value a new XConfigOfferSystemBE starts with.
        /// The exceptions are Active and ExcessPlafond, which are set to false explicitly.
        /// </summary>
        public XConfigOfferSystemBE XConfigOfferSystemSelect(int Id)
        {
            XConfigOfferSystemBE item = new XConfigOfferSystemBE();

            string strSQL = @"SELECT
    Id,
    Description,
    Type,
    Number,
    GroupId,
    ItemKeyId,
    SerieId,
    MinCard,
    MaxCard,
    Value,
    ExcludedBars,
    ExcludedGroups,
    ExcludedItems,
    MaxQuantity,
    Plafond,
   Active,
    ExcessPlafond
FROM
    XConfigOfferSystem
WHERE
    Id = " + Id + ";";


            DataRow objDataRow;
            try
            {
                // GetDataRow receives the finished SQL text with no parameters, and a null result
                // is the not-found signal handled below.
                objDataRow = GetDataRow(strSQL);
                if (objDataRow != null)
                {
                    item = new XConfigOfferSystemBE();

                    #region mapping

                    // Integer columns pass through ToString and Convert.ToInt32, so the stored
                    // text must be a plain integer within int range. For example, "12" becomes 12,
                    // while "12.5" throws a FormatException that the catch logs and rethrows.
                    if (!objDataRow.IsNull("Id"))
                    {
                        item.Id = Convert.ToInt32(objDataRow["Id"].ToString());
                    }
                    if (!objDataRow.IsNull("Number"))
                    {
                        item.Number = Convert.ToInt32(objDataRow["Number"].ToString());
                    }
                    if (!objDataRow.IsNull("SerieId"))
                    {
                        // String columns are copied with ToString, so an empty string in the table
                        // stays an empty string, while NULL leaves the property as it was.
                        item.SerieId = objDataRow["SerieId"].ToString();
                    }
                    if (!objDataRow.IsNull("GroupId"))
                    {
                        item.GroupId = objDataRow["GroupId"].ToString();
                    }
                    if (!objDataRow.IsNull("MinCard"))
                    {
                        item.MinCard = Convert.ToInt32(objDataRow["MinCard"].ToString());
                    }
                    if (!objDataRow.IsNull("MaxCard"))
                    {
                        item.MaxCard = Convert.ToInt32(objDataRow["MaxCard"].ToString());
                    }
                    if (!objDataRow.IsNull("Value"))
                    {
                        // The Value column is read into MaxItemValue through
                        // StringUtils.StringToDecimal, mirroring the write side, which stores
                        // MaxItemValue under Value.
                        item.MaxItemValue = StringUtils.StringToDecimal(objDataRow["Value"].ToString());
                    }
                    if (!objDataRow.IsNull("ItemKeyId"))
                    {
                        item.ItemKeyId = objDataRow["ItemKeyId"].ToString();
                    }
                    if (!objDataRow.IsNull("Description"))
                    {
                        item.Description = objDataRow["Description"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedBars"))
                    {
                        item.ExcludedBars = objDataRow["ExcludedBars"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedGroups"))
                    {
                        item.ExcludedGroups = objDataRow["ExcludedGroups"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedItems"))
                    {
                        item.ExcludedItems = objDataRow["ExcludedItems"].ToString();
                    }
                    if (!objDataRow.IsNull("MaxQuantity"))
                    {
                        item.MaxQuantity = Convert.ToInt32(objDataRow["MaxQuantity"].ToString());
                    }
                    if (!objDataRow.IsNull("Plafond"))
                    {
                        item.Plafond = StringUtils.StringToDecimal(objDataRow["Plafond"].ToString());
                    }
                    // Type is stored as text and parsed into OfferType with Enum.TryParse, which
                    // accepts a member name or a numeric string. Text that matches neither sets
                    // OfferType.Null. A NULL column leaves Type untouched.
                    if (!objDataRow.IsNull("Type"))
                    {
                        OfferType type;
                        if (Enum.TryParse(objDataRow["Type"].ToString(), out type))
                        {
                            item.Type = type;
                        }
                        else
                        {
                            item.Type = OfferType.Null;
                        }
                    }
                    // Only the exact text "1" counts as true. Any other stored text, such as "0"
                    // or "true", gives false, and NULL also gives false.
                    if (!objDataRow.IsNull("Active"))
                    {
                        item.Active = objDataRow["Active"].ToString() == "1";
                    }
                    else
                    {
                        item.Active = false;
                    }
                    // Follows the same rule as Active: "1" means true, and anything else,
                    // including NULL, means false.
                    if (!objDataRow.IsNull("ExcessPlafond"))
                    {
                        item.ExcessPlafond = objDataRow["ExcessPlafond"].ToString() == "1";
                    }
                    else
                    {
                        item.ExcessPlafond = false;
                    }
                    #endregion mapping
                    return item;
                }
                // Reached only when no row matched the Id, so callers must check the result for
                // null.
                return null;
            }
            catch (Exception ex)
            {
                // Conversion errors from the mapping above land here along with database errors. A
                // malformed column therefore surfaces as a thrown exception rather than a partly
                // filled item.
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region FunctionPasswordsBE

        /// <summary>
        /// Adds a row pairing a function name with its password in XConfigFunctionPasswords, the
        /// table all four password methods use. The Function value is what the update, delete and
        /// select later match on.
        /// </summary>
        public int FunctionPasswordsInsert(FunctionPasswordsBE functionPassword)
        {
            string strSQL = @"Insert into XConfigFunctionPasswords(
                                        Function, 
                                        Password
)
values(
                                        @p_function, 
                                        @p_password
);";
            SqliteParameter[] sqliteParams;

            int result;

            try
            {
                // Two parameters are built for the two placeholders. The password text is stored
                // exactly as the entity holds it, with no change made in this method.
                sqliteParams = new SqliteParameter[2];
                sqliteParams[0] = new SqliteParameter("@p_function", System.Data.DbType.String);
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new SqliteParameter("@p_password", System.Data.DbType.String);
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Changes only the Password of rows whose Function equals the entity's Function, and never
        /// rewrites the Function column. When no row has that Function, nothing is updated and no
        /// row is created, so a caller that needs the row must insert it first.
        /// </summary>
        public int FunctionPasswordsUpdate(FunctionPasswordsBE functionPassword)
        {
            string strSQL = @"Update XConfigFunctionPasswords
                           Set
                                    Password = @p_password
                           Where
                                    Function = @p_function;";
            SqliteParameter[] sqliteParams;
            int result;

            try
            {
                // Both parameters are bound by name, so the Where clause picks up @p_function and
                // the Set clause picks up @p_password.
                sqliteParams = new SqliteParameter[2];
                sqliteParams[0] = new SqliteParameter("@p_function", System.Data.DbType.String);
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new SqliteParameter("@p_password", System.Data.DbType.String);
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Removes every row whose Function equals the entity's Function. Rows are matched on the
        /// Function column alone.
        /// </summary>
        public int FunctionPasswordsDelete(FunctionPasswordsBE functionPassword)
        {
            SqliteParameter[] sqliteParams = new SqliteParameter[2];

            string strSQL = @"Delete from XConfigFunctionPasswords
                           Where
                                  Function = @p_function;";

            int result;

            try
            {
                sqliteParams[0] = new SqliteParameter("@p_function", System.Data.DbType.String);
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new SqliteParameter("@p_password", System.Data.DbType.String);
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Looks up the password row for one function name and returns null when none exists. The
        /// name is bound as a parameter, so it is matched exactly as given.
        /// </summary>
        public FunctionPasswordsBE FunctionPasswordsSelect(string function)
        {
            FunctionPasswordsBE functionPassword;
            SqliteParameter[] sqliteParams = new SqliteParameter[1];

            string strSQL = @" Select
                                    Function,
                                    Password
                           From
                                    XConfigFunctionPasswords
                           Where
                                    Function = @p_function;";

            DataRow objDataRow;
            try
            {
                // Size 255 for @p_function is the same size the insert, update and delete use for
                // this parameter.
                sqliteParams[0] = new SqliteParameter("@p_function", System.Data.DbType.String);
                sqliteParams[0].Value = function;
                sqliteParams[0].Size = 255;

                // This overload of GetDataRow takes the parameter array, and a null return means
                // no row matched.
                objDataRow = GetDataRow(strSQL, sqliteParams);
                if (objDataRow != null)
                {
                    functionPassword = new FunctionPasswordsBE();

                    #region mapping

                    // A NULL column leaves the property at whatever a new FunctionPasswordsBE
                    // holds, even though the row itself exists.
                    if (!objDataRow.IsNull("Function"))
                    {
                        functionPassword.Function = objDataRow["Function"].ToString();
                    }
                    if (!objDataRow.IsNull("Password"))
                    {
                        functionPassword.Password = objDataRow["Password"].ToString();
                    }
                    #endregion mapping
                    return functionPassword;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region DeliveryBE

        public int DeliveryInsert(DeliveryBE delivery)
        {
            SqliteParameter[] sqliteParams = new SqliteParameter[13];

            string strSQL = @"Insert into Delivery(
                                        TerminalId, 
                                        CustomerId, 
                                        EmployeeId, 
                                        DeliveryEmployeeId, 
                                        DocumentNumber, 
                                        Total, 
                                        CreationDate, 
                                        CloseDate
                                      , DeliveryTaxItemId, 
                                        Status, 
                                        DocumentTypeId, 
                                        SerieId
)
values(
                                        @p_terminalId, 
                                        @p_customerId, 
                                        @p_employeeId, 
                                        @p_deliveryEmployeeId, 
                                        @p_documentNumber, 
                                        @p_total, 
                                        @p_creationDate, 
                                        @p_closeDate
                                      , @p_deliveryTaxItemId, 
                                        @p_status, 
                                        @p_documentTypeId, 
                                        @p_serieId
);";

            int result;

            try
            {
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = delivery.Id;
                sqliteParams[1] = new SqliteParameter("@p_terminalId", System.Data.DbType.Int32);
                sqliteParams[1].Value = delivery.TerminalId;
                // CustomerId is bound as text, while the other identifiers here are Int32.
                // DeliverySelect reads it back with ToString to match.
                sqliteParams[2] = new SqliteParameter("@p_customerId", System.Data.DbType.String);
                sqliteParams[2].Value = delivery.CustomerId;
                sqliteParams[3] = new SqliteParameter("@p_employeeId", System.Data.DbType.Int32);
                sqliteParams[3].Value = delivery.EmployeeId;
                sqliteParams[4] = new SqliteParameter("@p_deliveryEmployeeId", System.Data.DbType.Int32);
                sqliteParams[4].Value = delivery.DeliveryEmployeeId;
                sqliteParams[5] = new SqliteParameter("@p_documentNumber", System.Data.DbType.Int32);
                sqliteParams[5].Value = delivery.DocumentNumber;
                sqliteParams[6] = new SqliteParameter("@p_total", System.Data.DbType.Decimal);
                sqliteParams[6].Value = delivery.Total;
                // Both dates are passed as DbType.DateTime, and DeliverySelect later parses
                // whatever text the column holds with Convert.ToDateTime.
                sqliteParams[7] = new SqliteParameter("@p_creationDate", System.Data.DbType.DateTime);
                sqliteParams[7].Value = delivery.CreationDate;
                sqliteParams[8] = new SqliteParameter("@p_closeDate", System.Data.DbType.DateTime);
                sqliteParams[8].Value = delivery.CloseDate;
                sqliteParams[9] = new SqliteParameter("@p_deliveryTaxItemId", System.Data.DbType.Int32);
                sqliteParams[9].Value = delivery.DeliveryTaxItemId;
                sqliteParams[10] = new SqliteParameter("@p_status", System.Data.DbType.Int32);
                sqliteParams[10].Value = delivery.Status;
                sqliteParams[11] = new SqliteParameter("@p_documentTypeId", System.Data.DbType.Int32);
                sqliteParams[11].Value = delivery.DocumentTypeId;
                // For deliveries, SerieId is an Int32, whereas the offer-system table binds
                // SerieId as a string.
                sqliteParams[12] = new SqliteParameter("@p_serieId", System.Data.DbType.Int32);
                sqliteParams[12].Value = delivery.SerieId;

                // The result of ExecuteCommand is returned unchanged to the caller.
                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        public int DeliveryUpdate(DeliveryBE delivery)
        {
            SqliteParameter[] sqliteParams = new SqliteParameter[13];

            string strSQL = @"Update Delivery
                           Set
                                    TerminalId = @p_terminalId,
                                    CustomerId = @p_customerId,
                                    EmployeeId = @p_employeeId,
                                    DeliveryEmployeeId = @p_deliveryEmployeeId
                                  , DocumentNumber = @p_documentNumber,
                                    Total = @p_total,
                                    CreationDate = @p_creationDate,
                                    CloseDate = @p_closeDate
                                  , DeliveryTaxItemId = @p_deliveryTaxItemId,
                                    Status = @p_status,
                                    DocumentTypeId = @p_documentTypeId,
                                    SerieId = @p_serieId
                           Where
                                    Id = @p_id;";

            int result;

            try
            {
                // Slot 0 feeds the Where clause, and slots 1 to 12 feed the Set clause in the same
                // order the insert uses.
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = delivery.Id;
                sqliteParams[1] = new SqliteParameter("@p_terminalId", System.Data.DbType.Int32);
                sqliteParams[1].Value = delivery.TerminalId;
                sqliteParams[2] = new SqliteParameter("@p_customerId", System.Data.DbType.String);
                sqliteParams[2].Value = delivery.CustomerId;
                sqliteParams[3] = new SqliteParameter("@p_employeeId", System.Data.DbType.Int32);
                sqliteParams[3].Value = delivery.EmployeeId;
                sqliteParams[4] = new SqliteParameter("@p_deliveryEmployeeId", System.Data.DbType.Int32);
                sqliteParams[4].Value = delivery.DeliveryEmployeeId;
                sqliteParams[5] = new SqliteParameter("@p_documentNumber", System.Data.DbType.Int32);
                sqliteParams[5].Value = delivery.DocumentNumber;
                sqliteParams[6] = new SqliteParameter("@p_total", System.Data.DbType.Decimal);
                sqliteParams[6].Value = delivery.Total;
                sqliteParams[7] = new SqliteParameter("@p_creationDate", System.Data.DbType.DateTime);
                sqliteParams[7].Value = delivery.CreationDate;
                sqliteParams[8] = new SqliteParameter("@p_closeDate", System.Data.DbType.DateTime);
                sqliteParams[8].Value = delivery.CloseDate;
                sqliteParams[9] = new SqliteParameter("@p_deliveryTaxItemId", System.Data.DbType.Int32);
                sqliteParams[9].Value = delivery.DeliveryTaxItemId;
                sqliteParams[10] = new SqliteParameter("@p_status", System.Data.DbType.Int32);
                sqliteParams[10].Value = delivery.Status;
                sqliteParams[11] = new SqliteParameter("@p_documentTypeId", System.Data.DbType.Int32);
                sqliteParams[11].Value = delivery.DocumentTypeId;
                sqliteParams[12] = new SqliteParameter("@p_serieId", System.Data.DbType.Int32);
                sqliteParams[12].Value = delivery.SerieId;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Deletes the delivery that has the entity's Id and reads nothing else from the entity.
        /// </summary>
        public int DeliveryDelete(DeliveryBE delivery)
        {
            SqliteParameter[] sqliteParams = new SqliteParameter[1];

            string strSQL = @"Delete from Delivery
                           Where
                                  Id = @p_id;";

            int result;

            try
            {
                // The Id is bound as an Int32 parameter here, not concatenated into the text as in
                // the offer-system delete.
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = delivery.Id;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Loads one delivery by Id and returns null when no row matches. Otherwise it returns a
        /// new DeliveryBE with each non-NULL column copied in, and NULL columns leave the property
        /// at the entity's starting value.
        /// </summary>
        public DeliveryBE DeliverySelect(int deliveryId)
        {
            DeliveryBE delivery = new DeliveryBE();
            SqliteParameter[] sqliteParams = new SqliteParameter[1];

            string strSQL = @"Select
                                        Id, 
                                        TerminalId, 
                                        CustomerId, 
                                        EmployeeId, 
                                        DeliveryEmployeeId, 
                                        DocumentNumber, 
                                        Total, 
                                        CreationDate, 
                                        CloseDate
                                      , DeliveryTaxItemId, 
                                        Status, 
                                        DocumentTypeId, 
                                        SerieId
                           From
                                    Delivery
                           Where
                                    Id = @p_id;";

            DataRow objDataRow;
            try
            {
                sqliteParams[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                sqliteParams[0].Value = deliveryId;

                // A null row means the Id was not found, which the return null below handles.
                objDataRow = GetDataRow(strSQL, sqliteParams);
                if (objDataRow != null)
                {
                    delivery = new DeliveryBE();

                    #region mapping

                    if (!objDataRow.IsNull("Id"))
                    {
                        // Integer columns are converted from their text form, so stored values
                        // must be plain integers within int range. Otherwise a FormatException or
                        // OverflowException is raised, logged and rethrown.
                        delivery.Id = Convert.ToInt32(objDataRow["Id"].ToString());
                    }
                    if (!objDataRow.IsNull("TerminalId"))
                    {
                        delivery.TerminalId = Convert.ToInt32(objDataRow["TerminalId"].ToString());
                    }
                    if (!objDataRow.IsNull("CustomerId"))
                    {
                        delivery.CustomerId = objDataRow["CustomerId"].ToString();
                    }
                    if (!objDataRow.IsNull("EmployeeId"))
                    {
                        delivery.EmployeeId = Convert.ToInt32(objDataRow["EmployeeId"].ToString());
                    }
                    if (!objDataRow.IsNull("DeliveryEmployeeId"))
                    {
                        delivery.DeliveryEmployeeId = Convert.ToInt32(objDataRow["DeliveryEmployeeId"].ToString());
                    }
                    if (!objDataRow.IsNull("DocumentNumber"))
                    {
                        delivery.DocumentNumber = Convert.ToInt32(objDataRow["DocumentNumber"].ToString());
                    }
                    if (!objDataRow.IsNull("Total"))
                    {
                        // Total goes through StringUtils.StringToDecimal, the same helper the
                        // offer-system select uses for its decimal columns.
                        delivery.Total = StringUtils.StringToDecimal(objDataRow["Total"].ToString());
                    }
                    if (!objDataRow.IsNull("CreationDate"))
                    {
                        // Convert.ToDateTime parses the column text under the current culture's
                        // date rules. A value stored in one format must therefore be readable in
                        // whatever culture this code runs under.
                        delivery.CreationDate = Convert.ToDateTime(objDataRow["CreationDate"].ToString());
                    }
                    if (!objDataRow.IsNull("CloseDate"))
                    {
                        delivery.CloseDate = Convert.ToDateTime(objDataRow["CloseDate"].ToString());
                    }
                    if (!objDataRow.IsNull("DeliveryTaxItemId"))
                    {
                        delivery.DeliveryTaxItemId = Convert.ToInt32(objDataRow["DeliveryTaxItemId"].ToString());
                    }
                    if (!objDataRow.IsNull("Status"))
                    {
                        // Status is stored and read as a plain int, with no mapping to an enum,
                        // unlike Type in the offer-system select.
                        delivery.Status = Convert.ToInt32(objDataRow["Status"].ToString());
                    }
                    if (!objDataRow.IsNull("DocumentTypeId"))
                    {
                        delivery.DocumentTypeId = Convert.ToInt32(objDataRow["DocumentTypeId"].ToString());
                    }
                    if (!objDataRow.IsNull("SerieId"))
                    {
                        delivery.SerieId = Convert.ToInt32(objDataRow["SerieId"].ToString());
                    }
                    #endregion mapping
                    return delivery;
                }
                // Reached only when GetDataRow found nothing for the given Id.
                return null;
            }
            catch (Exception ex)
            {
                // Errors from both the query and the conversions above are logged here and
                // rethrown to the caller.
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
