/*
 * Maps three delivery tables between SQLite and entity objects. DeliveryStatus is only read, in
 * bulk. DeliveryItem gets insert, update, delete, a single-row read by ItemKeyId and a bulk read.
 * DeliveryConfig gets insert, update and a single-row read by Id. Writes pass a parameter array
 * with the SQL to ExecuteCommand, single-row reads go through GetDataRow with a bound key, and
 * bulk reads send one concatenated SQL string to Db.CurrentDatabase.GetDataTable. Each read copies
 * only non-null columns onto a fresh entity, every method logs any exception through
 * Utils.Log.Write, and each then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region Delivery Status Data

        /// <summary>
        /// Reads every DeliveryStatus row picked out by the caller's clauses and turns each row
        /// into a DeliveryStatusBE. strWhere and strOrder are inserted verbatim after FROM, so each
        /// must carry its own keyword, for example "WHERE DeliveryStatus = 1" and "ORDER BY
        /// OrderDate". Two empty strings select the whole table with no ordering clause. The result
        /// is null when GetDataTable returns no table, and an empty list when the table has no
        /// rows.
        /// </summary>
        public List<DeliveryStatusBE> DeliveryStatusSelectAll(string strWhere, string strOrder)
        {
            List<DeliveryStatusBE> ItemList;
            DeliveryStatusBE item;
            DataRow dataRow;
            DataTable dataTable;
            // This column list decides which columns the mapping below can read. If a column
            // mapped below were dropped from this list, dataRow.IsNull would throw because the
            // column would be missing from the DataTable. HeaderGuid is the one exception, because
            // it is checked for first.
            string SQL =
            "SELECT   Id, TerminalId, DocNumber, DocSerie, DocType, DocOrderNumber, CustomerId, CustomerAddressId, IsDelivery,   DeliveryTaxId, EmployeeId, DeliveryEmployeeId, DeliveryStatus, CustomerPhone, CustomerName, CustomerAddress,   CustomerObs, PaymentTypeId, PaymentTypeValue, CustomerVat, PaymentObs, EmployeeName, DeliveryEmployeeName,   DeliveryTaxValue , SubtotalValue, DiscountValue, TotalValue, ExchangeValue, OrderDate, DeliveryDate, CloseDate,   ProductionTime, DeliveryTime, DiferenceValue, AnnulmentValue, BoardNumber, IsDeliveryTax, IsCustomerVat, IsDiscountValue " +
            "FROM DeliveryStatus " + strWhere + " " + strOrder + ";";
            try
            {
                // No parameters are bound here. The whole query, clauses included, travels as SQL
                // text to the shared current database.
                dataTable = Db.CurrentDatabase.GetDataTable(SQL);

                if (dataTable != null)
                {
                    ItemList = new List<DeliveryStatusBE>();

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];

                        if (dataRow != null)
                        {
                            // Each row gets a fresh entity. Any field whose column is NULL keeps
                            // the default that DeliveryStatusBE gives it.
                            item = new DeliveryStatusBE();

                            if (!dataRow.IsNull("Id"))
                            {
                                // Integer columns are read back as text and parsed with
                                // Convert.ToInt32. Stored text "12" becomes 12, but text that is
                                // not a whole number, such as "12.5", throws FormatException. That
                                // aborts the whole list, not just this row.
                                item.Id = Convert.ToInt32(dataRow["Id"].ToString());
                            }

                            if (!dataRow.IsNull("TerminalId"))
                            {
                                item.TerminalId = Convert.ToInt32(dataRow["TerminalId"].ToString());
                            }

                            if (!dataRow.IsNull("BoardNumber"))
                            {
                                item.BoardNumber = Convert.ToInt32(dataRow["BoardNumber"].ToString());
                            }

                            if (!dataRow.IsNull("DocNumber"))
                            {
                                item.DocNumber = Convert.ToInt32(dataRow["DocNumber"].ToString());
                            }

                            if (!dataRow.IsNull("DocSerie"))
                            {
                                item.DocSerie = Convert.ToInt32(dataRow["DocSerie"].ToString());
                            }

                            if (!dataRow.IsNull("DocType"))
                            {
                                item.DocType = Convert.ToInt32(dataRow["DocType"].ToString());
                            }

                            if (!dataRow.IsNull("DocOrderNumber"))
                            {
                                item.DocOrderNumber = Convert.ToInt32(dataRow["DocOrderNumber"].ToString());
                            }

                            if (!dataRow.IsNull("CustomerId"))
                            {
                                item.CustomerId = Convert.ToInt32(dataRow["CustomerId"].ToString());
                            }

                            if (!dataRow.IsNull("CustomerAddressId"))
                            {
                                item.CustomerAddressId = Convert.ToInt32(dataRow["CustomerAddressId"].ToString());
                            }

                            if (!dataRow.IsNull("IsDelivery"))
                            {
                                // IsDelivery is kept as an int on the entity, as are IsDeliveryTax
                                // and IsCustomerVat below. Only IsDiscountValue is turned into a
                                // bool.
                                item.IsDelivery = Convert.ToInt32(dataRow["IsDelivery"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryTaxId"))
                            {
                                item.DeliveryTaxId = Convert.ToInt32(dataRow["DeliveryTaxId"].ToString());
                            }

                            if (!dataRow.IsNull("EmployeeId"))
                            {
                                item.EmployeeId = Convert.ToInt32(dataRow["EmployeeId"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryEmployeeId"))
                            {
                                item.DeliveryEmployeeId = Convert.ToInt32(dataRow["DeliveryEmployeeId"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryStatus"))
                            {
                                item.DeliveryStatus = Convert.ToInt32(dataRow["DeliveryStatus"].ToString());
                            }

                            if (!dataRow.IsNull("IsDeliveryTax"))
                            {
                                item.IsDeliveryTax = Convert.ToInt32(dataRow["IsDeliveryTax"].ToString());
                            }

                            if (!dataRow.IsNull("IsCustomerVat"))
                            {
                                item.IsCustomerVat = Convert.ToInt32(dataRow["IsCustomerVat"].ToString());
                            }

                            if (!dataRow.IsNull("IsDiscountValue"))
                            {
                                // Any nonzero stored value counts as true here: 1 and 2 both give
                                // true, and only 0 gives false. DeliveryConfigSelect instead
                                // treats a flag as true only when it equals exactly 1.
                                item.IsDiscountValue = Convert.ToInt32(dataRow["IsDiscountValue"].ToString()) != 0;
                            }

                            if (!dataRow.IsNull("CustomerPhone"))
                            {
                                item.CustomerPhone = dataRow["CustomerPhone"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerName"))
                            {
                                item.CustomerName = dataRow["CustomerName"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerAddress"))
                            {
                                item.CustomerAddress = dataRow["CustomerAddress"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerObs"))
                            {
                                item.CustomerObs = dataRow["CustomerObs"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentTypeId"))
                            {
                                // PaymentTypeId and PaymentTypeValue stay text, even though their
                                // names suggest an id and a value. Whatever the column holds is
                                // passed through without parsing.
                                item.PaymentTypeId = dataRow["PaymentTypeId"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentTypeValue"))
                            {
                                item.PaymentTypeValue = dataRow["PaymentTypeValue"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerVat"))
                            {
                                item.CustomerVat = dataRow["CustomerVat"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentObs"))
                            {
                                item.PaymentObs = dataRow["PaymentObs"].ToString();
                            }

                            if (!dataRow.IsNull("EmployeeName"))
                            {
                                item.EmployeeName = dataRow["EmployeeName"].ToString();
                            }

                            if (!dataRow.IsNull("DeliveryEmployeeName"))
                            {
                                item.DeliveryEmployeeName = dataRow["DeliveryEmployeeName"].ToString();
                            }

                            if (!dataRow.IsNull("DeliveryTaxValue"))
                            {
                                // Money columns go through StringUtils.StringToDecimal rather than
                                // Convert, so the decimal parsing rules for these five amounts are
                                // that helper's.
                                item.DeliveryTaxValue = Utils.StringUtils.StringToDecimal(dataRow["DeliveryTaxValue"].ToString());
                            }

                            if (!dataRow.IsNull("SubtotalValue"))
                            {
                                item.SubtotalValue = Utils.StringUtils.StringToDecimal(dataRow["SubtotalValue"].ToString());
                            }

                            if (!dataRow.IsNull("DiscountValue"))
                            {
                                item.DiscountValue = Utils.StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
                            }

                            if (!dataRow.IsNull("TotalValue"))
                            {
                                item.TotalValue = Utils.StringUtils.StringToDecimal(dataRow["TotalValue"].ToString());
                                // Builds the display text from the parsed total. A TotalValue of
                                // 12.5 formats as "12.50", becomes "12,50" and ends as "R$ 12,50".
                                // ToString uses the current culture, so a culture that already
                                // writes a comma leaves Replace with nothing to change.
                                // TotalValueText is set only when TotalValue is non-null.
                                item.TotalValueText = "R$ " + item.TotalValue.ToString("0.00").Replace(".", ",");
                            }

                            if (!dataRow.IsNull("ExchangeValue"))
                            {
                                item.ExchangeValue = Utils.StringUtils.StringToDecimal(dataRow["ExchangeValue"].ToString());
                            }

                            if (!dataRow.IsNull("AnnulmentValue"))
                            {
                                item.AnnulmentValue = Utils.StringUtils.StringToDecimal(dataRow["AnnulmentValue"].ToString());
                            }

                            if (!dataRow.IsNull("DiferenceValue"))
                            {
                                item.DiferenceValue = Utils.StringUtils.StringToDecimal(dataRow["DiferenceValue"].ToString());
                            }

                            if (!dataRow.IsNull("OrderDate"))
                            {
                                item.OrderDate = Convert.ToDateTime(dataRow["OrderDate"].ToString());
                                // Only hour and minute are kept for display: an OrderDate of
                                // 19:05:42 gives "19:05", while OrderDate itself keeps the full
                                // value. Convert.ToDateTime parses the stored text with the
                                // current culture.
                                item.OrderDateText = item.OrderDate.ToString("HH:mm");
                            }

                            if (!dataRow.IsNull("DeliveryDate"))
                            {
                                item.DeliveryDate = Convert.ToDateTime(dataRow["DeliveryDate"].ToString());
                                // DeliveryDateText is filled only when DeliveryDate is non-null. A
                                // row with NULL DeliveryDate leaves both fields at their defaults.
                                item.DeliveryDateText = item.DeliveryDate.ToString("HH:mm");
                            }

                            if (!dataRow.IsNull("CloseDate"))
                            {
                                // CloseDate gets no text companion, unlike OrderDate and
                                // DeliveryDate.
                                item.CloseDate = Convert.ToDateTime(dataRow["CloseDate"].ToString());
                            }

                            if (!dataRow.IsNull("ProductionTime"))
                            {
                                // ProductionTime and DeliveryTime are parsed as whole numbers, the
                                // same way as the id columns above.
                                item.ProductionTime = Convert.ToInt32(dataRow["ProductionTime"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryTime"))
                            {
                                item.DeliveryTime = Convert.ToInt32(dataRow["DeliveryTime"].ToString());
                            }

                            // HeaderGuid is read only when the result actually has such a column.
                            // Checking Columns.Contains first stops IsNull from throwing on a
                            // missing column. new Guid throws FormatException if the stored text
                            // is not a GUID.
                            if (dataTable.Columns.Contains("HeaderGuid") && !dataRow.IsNull("HeaderGuid"))
                            {
                                item.HeaderGuid = new Guid(dataRow["HeaderGuid"].ToString());
                            }

                            ItemList.Add(item);
                        }
                    }

                    return ItemList;
                }
                else
                {
                    // A null table gives null. This is different from an empty result, which
                    // returns an empty list, so callers need to handle both.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows it, so callers still receive the exception. That
                // includes any FormatException from the conversions above.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region Delivery Item Data

        /// <summary>
        /// Inserts one DeliveryItem row from the entity's ten fields and returns the value
        /// ExecuteCommand produces, cast to int. Nothing here checks whether the ItemKeyId is
        /// already present.
        /// </summary>
        public int DeliveryItemInsert(DeliveryItemBE entity)
        {
            // The array length must equal the ten parameters filled in below. A slot left unfilled
            // would stay null in the array handed to ExecuteCommand.
            SqliteParameter[] Parameters = new SqliteParameter[10];

            string SQL =
            "Insert into DeliveryItem(" +
            "   ItemKeyId ," +
            "Description, " +
            "Quantity, " +
            "Price, " +
            "Type, " +
            "Status, " +
            "OrderNumber, " +
            "GroupNumber, " +
            "DeliveryStatusId, " +
            "ProductionOrder " +
            ")" +
            "values(" +
            "   @p_ItemKeyId ," +
            "@p_Description, " +
            "@p_Quantity, " +
            "@p_Price, " +
            "@p_Type, " +
            "@p_Status, " +
            "@p_OrderNumber, " +
            "@p_GroupNumber, " +
            "@p_DeliveryStatusId, " +
            "@p_ProductionOrder " +
            ");";
            int result;
            try
            {
                // The text fields are bound as DbType.String with a Size. Quantity and Price are
                // also bound as strings, which matches DeliveryItemSelect reading them back as
                // text.
                Parameters[0] = new SqliteParameter("@p_ItemKeyId", DbType.String);
                Parameters[0].Value = entity.ItemKeyId;
                Parameters[0].Size = 100;

                Parameters[1] = new SqliteParameter("@p_Description", DbType.String);
                Parameters[1].Value = entity.Description;
                Parameters[1].Size = 20;

                Parameters[2] = new SqliteParameter("@p_Quantity", DbType.String);
                Parameters[2].Value = entity.Quantity;
                Parameters[2].Size = 20;

                Parameters[3] = new SqliteParameter("@p_Price", DbType.String);
                Parameters[3].Value = entity.Price;
                Parameters[3].Size = 20;

                Parameters[4] = new SqliteParameter("@p_Type", DbType.String);
                Parameters[4].Value = entity.Type;
                Parameters[4].Size = 20;

                Parameters[5] = new SqliteParameter("@p_Status", DbType.String);
                Parameters[5].Value = entity.Status;
                Parameters[5].Size = 20;

                // The four numeric fields are bound as Int32 with no Size.
                Parameters[6] = new SqliteParameter("@p_OrderNumber", DbType.Int32);
                Parameters[6].Value = entity.OrderNumber;

                Parameters[7] = new SqliteParameter("@p_GroupNumber", DbType.Int32);
                Parameters[7].Value = entity.GroupNumber;

                Parameters[8] = new SqliteParameter("@p_DeliveryStatusId", DbType.Int32);
                Parameters[8].Value = entity.DeliveryStatusId;

                Parameters[9] = new SqliteParameter("@p_ProductionOrder", DbType.Int32);
                Parameters[9].Value = entity.ProductionOrder;

                // ExecuteCommand's result is unboxed straight to int, so it must be a boxed Int32.
                // Any other boxed type, such as a long, throws InvalidCastException here.
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Rewrites the columns of every row whose ItemKeyId, OrderNumber and DeliveryStatusId all
        /// equal the entity's. The same three parameters feed both SET and WHERE, so those columns
        /// act as a composite key. This method cannot move an item to another order or status row,
        /// and an entity whose three values match no row changes nothing. Only Description,
        /// Quantity, Price, Type, Status, GroupNumber and ProductionOrder actually change.
        /// </summary>
        public int DeliveryItemUpdate(DeliveryItemBE entity)
        {
            SqliteParameter[] Parameters = new SqliteParameter[10];

            // @p_ItemKeyId, @p_OrderNumber and @p_DeliveryStatusId each appear twice in this text
            // but are bound once each, by name.
            string SQL = "Update DeliveryItem set  " +
            "  ItemKeyId = @p_ItemKeyId ," +
            "Description = @p_Description, " +
            "Quantity = @p_Quantity, " +
            "Price = @p_Price, " +
            "  Type = @p_Type, " +
            "Status = @p_Status, " +
            "OrderNumber = @p_OrderNumber, " +
            "GroupNumber = @p_GroupNumber, " +
            "DeliveryStatusId = @p_DeliveryStatusId, " +
            "ProductionOrder = @p_ProductionOrder " +
            "Where " +
            "ItemKeyId = @p_ItemKeyId AND " +
            "OrderNumber = @p_OrderNumber AND " +
            "DeliveryStatusId = @p_DeliveryStatusId ;";

            int result;
            try
            {
                Parameters[0] = new SqliteParameter("@p_ItemKeyId", DbType.String);
                Parameters[0].Value = entity.ItemKeyId;
                Parameters[0].Size = 100;

                Parameters[1] = new SqliteParameter("@p_Description", DbType.String);
                Parameters[1].Value = entity.Description;
                Parameters[1].Size = 20;

                Parameters[2] = new SqliteParameter("@p_Quantity", DbType.String);
                Parameters[2].Value = entity.Quantity;
                Parameters[2].Size = 20;

                Parameters[3] = new SqliteParameter("@p_Price", DbType.String);
                Parameters[3].Value = entity.Price;
                Parameters[3].Size = 20;

                Parameters[4] = new SqliteParameter("@p_Type", DbType.String);
                Parameters[4].Value = entity.Type;
                Parameters[4].Size = 20;

                Parameters[5] = new SqliteParameter("@p_Status", DbType.String);
                Parameters[5].Value = entity.Status;
                Parameters[5].Size = 20;

                Parameters[6] = new SqliteParameter("@p_OrderNumber", DbType.Int32);
                Parameters[6].Value = entity.OrderNumber;

                Parameters[7] = new SqliteParameter("@p_GroupNumber", DbType.Int32);
                Parameters[7].Value = entity.GroupNumber;

                Parameters[8] = new SqliteParameter("@p_DeliveryStatusId", DbType.Int32);
                Parameters[8].Value = entity.DeliveryStatusId;

                Parameters[9] = new SqliteParameter("@p_ProductionOrder", DbType.Int32);
                Parameters[9].Value = entity.ProductionOrder;

                // Same unboxing as in the insert: a non-Int32 result from ExecuteCommand throws
                // here and is logged below.
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Deletes by ItemKeyId alone, so every row with that key is removed, whatever its
        /// OrderNumber or DeliveryStatusId. Only entity.ItemKeyId is read. Compare
        /// DeliveryItemUpdate, which matches three columns.
        /// </summary>
        public int DeliveryItemDelete(DeliveryItemBE entity)
        {
            SqliteParameter[] Parameters = new SqliteParameter[1];

            string SQL = "Delete from DeliveryItem " +
            "  Where   " +
            "    ItemKeyId = @p_ItemKeyId;";

            int result;
            try
            {
                // Unlike the insert and update parameters, this one has no Size set.
                Parameters[0] = new SqliteParameter("@p_ItemKeyId", DbType.String);
                Parameters[0].Value = entity.ItemKeyId;

                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Looks up a DeliveryItem by ItemKeyId through GetDataRow and returns it as a
        /// DeliveryItemBE. It returns null when GetDataRow yields no row. entityId is bound as a
        /// parameter, not spliced into the SQL.
        /// </summary>
        public DeliveryItemBE DeliveryItemSelect(string entityId)
        {
            DeliveryItemBE DeliveryItem;
            DataRow dataRow;
            SqliteParameter[] Parameters = new SqliteParameter[1];
            string SQL =
            "SELECT " +
            "  ItemKeyId ," +
            "Description, " +
            "Quantity, " +
            "Price, " +
            "Type, " +
            "Status, " +
            "OrderNumber, " +
            "GroupNumber, " +
            "DeliveryStatusId, " +
            "ProductionOrder " +
            " FROM DeliveryItem" +
            " WHERE ItemKeyId = @p_ItemKeyId;";

            try
            {
                Parameters[0] = new SqliteParameter("@p_ItemKeyId", DbType.String);
                Parameters[0].Value = entityId;

                dataRow = GetDataRow(SQL, Parameters);

                if (dataRow != null)
                {
                    DeliveryItem = new DeliveryItemBE();

                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        DeliveryItem.ItemKeyId = dataRow["ItemKeyId"].ToString();
                    }

                    if (!dataRow.IsNull("Description"))
                    {
                        DeliveryItem.Description = dataRow["Description"].ToString();
                    }

                    if (!dataRow.IsNull("Quantity"))
                    {
                        // Quantity and Price come back as their stored text with no numeric
                        // parsing, mirroring how the insert binds them as strings.
                        DeliveryItem.Quantity = dataRow["Quantity"].ToString();
                    }

                    if (!dataRow.IsNull("Price"))
                    {
                        DeliveryItem.Price = dataRow["Price"].ToString();
                    }

                    if (!dataRow.IsNull("Type"))
                    {
                        DeliveryItem.Type = dataRow["Type"].ToString();
                    }

                    if (!dataRow.IsNull("Status"))
                    {
                        DeliveryItem.Status = dataRow["Status"].ToString();
                    }

                    if (!dataRow.IsNull("OrderNumber"))
                    {
                        // The four integer fields are parsed from text. Non-integer text throws
                        // FormatException, which is logged and rethrown.
                        DeliveryItem.OrderNumber = Convert.ToInt32(dataRow["OrderNumber"].ToString());
                    }

                    if (!dataRow.IsNull("GroupNumber"))
                    {
                        DeliveryItem.GroupNumber = Convert.ToInt32(dataRow["GroupNumber"].ToString());
                    }

                    if (!dataRow.IsNull("DeliveryStatusId"))
                    {
                        DeliveryItem.DeliveryStatusId = Convert.ToInt32(dataRow["DeliveryStatusId"].ToString());
                    }

                    if (!dataRow.IsNull("ProductionOrder"))
                    {
                        DeliveryItem.ProductionOrder = Convert.ToInt32(dataRow["ProductionOrder"].ToString());
                    }

                    return DeliveryItem;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// strSelect is appended directly after the ProductionOrder column. Extra columns must
        /// therefore start with a comma, for example ", GroupNumber AS G", and an empty string adds
        /// nothing. Any extra column is selected but never copied onto the entity. strWhere follows
        /// FROM DeliveryItem verbatim and must bring its own keywords, for example "WHERE
        /// DeliveryStatusId = 7 ORDER BY OrderNumber".
        /// </summary>
        public List<DeliveryItemBE> DeliveryItemSelectAll(string strSelect, string strWhere)
        {
            List<DeliveryItemBE> DeliveryItemList;
            DeliveryItemBE DeliveryItem;
            DataRow dataRow;
            DataTable dataTable;
            string SQL =
            "SELECT " +
            "  ItemKeyId ," +
            "Description, " +
            "Quantity, " +
            "Price, " +
            "Type, " +
            "Status, " +
            "OrderNumber, " +
            "GroupNumber, " +
            "DeliveryStatusId, " +
            "ProductionOrder " +
            strSelect + "  FROM DeliveryItem " + strWhere + ";";
            try
            {
                // Uses the same text-only query path as DeliveryStatusSelectAll: no table gives
                // null, and zero rows give an empty list.
                dataTable = Db.CurrentDatabase.GetDataTable(SQL);

                if (dataTable != null)
                {
                    DeliveryItemList = new List<DeliveryItemBE>();

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];

                        if (dataRow != null)
                        {
                            // The row mapping repeats the one in DeliveryItemSelect field for
                            // field. A column added to one should be added to the other, and to
                            // the SELECT lists, so the two reads return the same shape.
                            DeliveryItem = new DeliveryItemBE();

                            if (!dataRow.IsNull("ItemKeyId"))
                            {
                                DeliveryItem.ItemKeyId = dataRow["ItemKeyId"].ToString();
                            }

                            if (!dataRow.IsNull("Description"))
                            {
                                DeliveryItem.Description = dataRow["Description"].ToString();
                            }

                            if (!dataRow.IsNull("Quantity"))
                            {
                                DeliveryItem.Quantity = dataRow["Quantity"].ToString();
                            }

                            if (!dataRow.IsNull("Price"))
                            {
                                DeliveryItem.Price = dataRow["Price"].ToString();
                            }

                            if (!dataRow.IsNull("Type"))
                            {
                                DeliveryItem.Type = dataRow["Type"].ToString();
                            }

                            if (!dataRow.IsNull("Status"))
                            {
                                DeliveryItem.Status = dataRow["Status"].ToString();
                            }

                            if (!dataRow.IsNull("OrderNumber"))
                            {
                                DeliveryItem.OrderNumber = Convert.ToInt32(dataRow["OrderNumber"].ToString());
                            }

                            if (!dataRow.IsNull("GroupNumber"))
                            {
                                DeliveryItem.GroupNumber = Convert.ToInt32(dataRow["GroupNumber"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryStatusId"))
                            {
                                DeliveryItem.DeliveryStatusId = Convert.ToInt32(dataRow["DeliveryStatusId"].ToString());
                            }

                            if (!dataRow.IsNull("ProductionOrder"))
                            {
                                DeliveryItem.ProductionOrder = Convert.ToInt32(dataRow["ProductionOrder"].ToString());
                            }

                            DeliveryItemList.Add(DeliveryItem);
                        }
                    }

                    return DeliveryItemList;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        #region Delivery Config Data

        /// <summary>
        /// Inserts one DeliveryConfig row from fifteen entity fields. Id is not in the column list,
        /// so the entity's Id is not written. Each parameter is built from a name and a value only,
        /// with no DbType or Size. The boolean flags are passed as bool values, and
        /// DeliveryConfigSelect later reads them by parsing the stored text as an integer and
        /// comparing it with 1.
        /// </summary>
        public int DeliveryConfigInsert(DeliveryConfigBE entity)
        {
            SqliteParameter[] Parameters = new SqliteParameter[15];

            string SQL =
            "Insert into DeliveryConfig(" +
            "   City ," +
            "FractionatedName, " +
            "PromotionText, " +
            "AlertTime, " +
            "PriceRules, " +
            "IsShowPrice, " +
            "IsBlockBlackList, " +
            "IsShowDeliveryMan, " +
            "BanCep1, " +
            "BanCep2, " +
            "BanCep3, " +
            "BanCep4, " +
            "IsFindByCep, " +
            "IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode " +
            ")" +
            "values(" +
            "   @p_City ," +
            "@p_FractionatedName, " +
            "@p_PromotionText, " +
            "@p_AlertTime, " +
            "@p_PriceRules, " +
            "@p_IsShowPrice, " +
            "@p_IsBlockBlackList, " +
            "@p_IsShowDeliveryMan, " +
            "@p_BanCep1, " +
            "@p_BanCep2, " +
            "@p_BanCep3, " +
            "@p_BanCep4, " +
            "@p_IsFindByCep, " +
            "@p_IsShowSubitemsMenu, " +
            "@p_IsDefaultPizzaMode " +
            ");";
            int result;
            try
            {
                Parameters[0] = new SqliteParameter("@p_City", entity.City);
                Parameters[1] = new SqliteParameter("@p_FractionatedName", entity.FractionatedName);
                Parameters[2] = new SqliteParameter("@p_PromotionText", entity.PromotionText);
                Parameters[3] = new SqliteParameter("@p_AlertTime", entity.AlertTime);
                Parameters[4] = new SqliteParameter("@p_PriceRules", entity.PriceRules);
                Parameters[5] = new SqliteParameter("@p_IsShowPrice", entity.IsShowPrice);
                Parameters[6] = new SqliteParameter("@p_IsBlockBlackList", entity.IsBlockBlackList);
                Parameters[7] = new SqliteParameter("@p_IsShowDeliveryMan", entity.IsShowDeliveryMan);
                Parameters[8] = new SqliteParameter("@p_BanCep1", entity.BanCep1);
                Parameters[9] = new SqliteParameter("@p_BanCep2", entity.BanCep2);
                Parameters[10] = new SqliteParameter("@p_BanCep3", entity.BanCep3);
                Parameters[11] = new SqliteParameter("@p_BanCep4", entity.BanCep4);
                Parameters[12] = new SqliteParameter("@p_IsFindByCep", entity.IsFindByCep);
                Parameters[13] = new SqliteParameter("@p_IsShowSubitemsMenu", entity.IsShowSubitemsMenu);
                Parameters[14] = new SqliteParameter("@p_IsDefaultPizzaMode", entity.IsDefaultPizzaMode);
                // Same int unboxing of ExecuteCommand's result as the DeliveryItem writes.
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        public int DeliveryConfigUpdate(DeliveryConfigBE entity)
        {
            SqliteParameter[] Parameters = new SqliteParameter[16];

            string SQL = "Update DeliveryConfig set" +
            "  City = @p_City, " +
            "FractionatedName = @p_FractionatedName, " +
            "PromotionText = @p_PromotionText, " +
            "AlertTime = @p_AlertTime, " +
            " PriceRules = @p_PriceRules, " +
            "IsShowPrice = @p_IsShowPrice, " +
            "IsBlockBlackList = @p_IsBlockBlackList, " +
            " IsShowDeliveryMan = @p_IsShowDeliveryMan, " +
            "BanCep1 = @p_BanCep1, " +
            "BanCep2 = @p_BanCep2, " +
            "BanCep3 = @p_BanCep3, " +
            " BanCep4 = @p_BanCep4, " +
            "IsFindByCep = @p_IsFindByCep, " +
            "IsShowSubitemsMenu = @p_IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode = @p_IsDefaultPizzaMode " +
            "Where " +
            "Id = @p_Id ;";

            int result;
            try
            {
                Parameters[0] = new SqliteParameter("@p_Id", entity.Id);
                Parameters[1] = new SqliteParameter("@p_City", entity.City);
                Parameters[2] = new SqliteParameter("@p_FractionatedName", entity.FractionatedName);
                Parameters[3] = new SqliteParameter("@p_PromotionText", entity.PromotionText);
                Parameters[4] = new SqliteParameter("@p_AlertTime", entity.AlertTime);
                Parameters[5] = new SqliteParameter("@p_PriceRules", entity.PriceRules);
                Parameters[6] = new SqliteParameter("@p_IsShowPrice", entity.IsShowPrice);
                Parameters[7] = new SqliteParameter("@p_IsBlockBlackList", entity.IsBlockBlackList);
                Parameters[8] = new SqliteParameter("@p_IsShowDeliveryMan", entity.IsShowDeliveryMan);
                Parameters[9] = new SqliteParameter("@p_BanCep1", entity.BanCep1);
                Parameters[10] = new SqliteParameter("@p_BanCep2", entity.BanCep2);
                Parameters[11] = new SqliteParameter("@p_BanCep3", entity.BanCep3);
                Parameters[12] = new SqliteParameter("@p_BanCep4", entity.BanCep4);
                Parameters[13] = new SqliteParameter("@p_IsFindByCep", entity.IsFindByCep);
                Parameters[14] = new SqliteParameter("@p_IsShowSubitemsMenu", entity.IsShowSubitemsMenu);
                Parameters[15] = new SqliteParameter("@p_IsDefaultPizzaMode", entity.IsDefaultPizzaMode);
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Reads the DeliveryConfig row with the given Id and returns it as a DeliveryConfigBE, or
        /// null when GetDataRow finds no row. Id is bound as a parameter.
        /// </summary>
        public DeliveryConfigBE DeliveryConfigSelect(int Id)
        {
            DeliveryConfigBE DeliveryConfig;
            DataRow dataRow;
            SqliteParameter[] Parameters = new SqliteParameter[1];
            string SQL =
            "SELECT " +
            "  Id, " +
            "City, " +
            "FractionatedName, " +
            "PromotionText, " +
            "AlertTime, " +
            "PriceRules, " +
            "IsShowPrice, " +
            "IsBlockBlackList, " +
            "IsShowDeliveryMan, " +
            "BanCep1, " +
            "BanCep2, " +
            "BanCep3, " +
            "BanCep4, " +
            "IsFindByCep, " +
            "IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode " +
            " FROM DeliveryConfig" +
            " WHERE Id = @p_Id;";

            try
            {
                Parameters[0] = new SqliteParameter("@p_Id", (int)Id);

                dataRow = GetDataRow(SQL, Parameters);

                if (dataRow != null)
                {
                    DeliveryConfig = new DeliveryConfigBE();

                    if (!dataRow.IsNull("Id"))
                    {
                        DeliveryConfig.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }

                    if (!dataRow.IsNull("City"))
                    {
                        DeliveryConfig.City = dataRow["City"].ToString();
                    }

                    if (!dataRow.IsNull("FractionatedName"))
                    {
                        DeliveryConfig.FractionatedName = dataRow["FractionatedName"].ToString();
                    }

                    if (!dataRow.IsNull("PromotionText"))
                    {
                        DeliveryConfig.PromotionText = dataRow["PromotionText"].ToString();
                    }

                    if (!dataRow.IsNull("AlertTime"))
                    {
                        // AlertTime and PriceRules are parsed as integers. Non-integer stored text
                        // throws FormatException.
                        DeliveryConfig.AlertTime = Convert.ToInt32(dataRow["AlertTime"].ToString());
                    }

                    if (!dataRow.IsNull("PriceRules"))
                    {
                        DeliveryConfig.PriceRules = Convert.ToInt32(dataRow["PriceRules"].ToString());
                    }

                    if (!dataRow.IsNull("IsShowPrice"))
                    {
                        // Each flag becomes true only when the stored value parses to exactly 1. A
                        // value of 1 gives true, while 0, 2 and -1 all give false. Text that is
                        // not an integer throws FormatException rather than falling back to false.
                        // The same rule is repeated for every Is flag below.
                        int IsShowPrice = Convert.ToInt32(dataRow["IsShowPrice"].ToString());

                        if (IsShowPrice == 1)
                        {
                            DeliveryConfig.IsShowPrice = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowPrice = false;
                        }
                    }

                    if (!dataRow.IsNull("IsBlockBlackList"))
                    {
                        int IsBlockBlackList = Convert.ToInt32(dataRow["IsBlockBlackList"].ToString());

                        if (IsBlockBlackList == 1)
                        {
                            DeliveryConfig.IsBlockBlackList = true;
                        }
                        else
                        {
                            DeliveryConfig.IsBlockBlackList = false;
                        }
                    }

                    if (!dataRow.IsNull("IsShowDeliveryMan"))
                    {
                        int IsShowDeliveryMan = Convert.ToInt32(dataRow["IsShowDeliveryMan"].ToString());

                        if (IsShowDeliveryMan == 1)
                        {
                            DeliveryConfig.IsShowDeliveryMan = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowDeliveryMan = false;
                        }
                    }

                    if (!dataRow.IsNull("BanCep1"))
                    {
                        // The four BanCep values are kept as raw text, with no parsing or format
                        // check.
                        DeliveryConfig.BanCep1 = dataRow["BanCep1"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep2"))
                    {
                        DeliveryConfig.BanCep2 = dataRow["BanCep2"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep3"))
                    {
                        DeliveryConfig.BanCep3 = dataRow["BanCep3"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep4"))
                    {
                        DeliveryConfig.BanCep4 = dataRow["BanCep4"].ToString();
                    }

                    if (!dataRow.IsNull("IsFindByCep"))
                    {
                        int IsFindByCep = Convert.ToInt32(dataRow["IsFindByCep"].ToString());

                        if (IsFindByCep == 1)
                        {
                            DeliveryConfig.IsFindByCep = true;
                        }
                        else
                        {
                            DeliveryConfig.IsFindByCep = false;
                        }
                    }

                    if (!dataRow.IsNull("IsShowSubitemsMenu"))
                    {
                        int IsShowSubitemsMenu = Convert.ToInt32(dataRow["IsShowSubitemsMenu"].ToString());

                        if (IsShowSubitemsMenu == 1)
                        {

                            DeliveryConfig.IsShowSubitemsMenu = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowSubitemsMenu = false;
                        }
                    }

                    if (!dataRow.IsNull("IsDefaultPizzaMode"))
                    {
                        int IsDefaultPizzaMode = Convert.ToInt32(dataRow["IsDefaultPizzaMode"].ToString());

                        if (IsDefaultPizzaMode == 1)
                        {
                            DeliveryConfig.IsDefaultPizzaMode = true;
                        }
                        else
                        {
                            DeliveryConfig.IsDefaultPizzaMode = false;
                        }
                    }

                    // Flags whose columns were NULL keep the entity's defaults. They are not
                    // forced to false.
                    return DeliveryConfig;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows, as the other methods do, so a bad stored value surfaces to
                // the caller instead of producing a partial config.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
