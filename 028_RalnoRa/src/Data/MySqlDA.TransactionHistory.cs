/*
 * Runs MySQL statements for locked cards, load/unload places, transaction history, bar prices and
 * extra-printer settings, each as a method on the partial MySqlDA class. Each method builds its
 * SQL text, binds MySqlParameter values and runs it through the inherited GetDataRow, GetDataTable
 * or ExecuteCommand. Select methods then copy the returned columns onto an entity field by field,
 * skipping NULL columns. LoadUnloadPlace writes also call ExtendableObjectDataProvider, so that
 * store is saved or deleted along with the table row. Most methods log a failure and throw it
 * again; the two list selects with try blocks return null instead, and GetAllBarPrices has no
 * handler.
 */
using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Classe para execução de queries especificas para o funcionamento perfeito do Sistema RalnoRa
    /// </summary>
    public partial class MySqlDA : DBConnection
    {
        #region LockedCards

        /// <summary>
        /// Selects a record by it's Primary Key
        /// </summary>
        /// <param name="lockedCardId">Id of the record to select.</param>
        /// <returns>Object containing the selected record.</returns>
        public LockedCardsBE LockedCardsSelect(int lockedCardId)
        {
            // Id is left out of the column list because the caller already passed it; the row only
            // has to supply KeyId, Description and LockedDate.
            const string query =
                "Select " +
                "         KeyId, " +
                "         Description, " +
                "         LockedDate " +
                "    From LockedCards " +
                "    Where " +
                "        Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameters =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", lockedCardId),
                };

                // GetDataRow runs the query with the bound Id. A null result means no LockedCards
                // row has that Id, and the method then returns null rather than an empty object.
                DataRow dataRow = GetDataRow(query, parameters);

                if (dataRow != null)
                {
                    LockedCardsBE lockedCardsBE = new LockedCardsBE();
                    // Id is copied from the argument because the query does not return it.
                    lockedCardsBE.Id = lockedCardId;
                    if (!dataRow.IsNull("KeyId")) { lockedCardsBE.KeyId = dataRow["KeyId"].ToString(); }
                    if (!dataRow.IsNull("Description")) { lockedCardsBE.Description = dataRow["Description"].ToString(); }
                    // LockedDate is parsed from the column's string form. When the column is NULL,
                    // the property keeps the default that LockedCardsBE gives it.
                    if (!dataRow.IsNull("LockedDate")) { lockedCardsBE.LockedDate = Convert.ToDateTime(dataRow["LockedDate"].ToString()); }

                    return lockedCardsBE;
                }

                return null;
            }
            catch (Exception ex)
            {
                // The exception is written to the log and then thrown again, so callers still see
                // the failure and can react to it.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Selects a record by it's key
        /// </summary>
        /// <param name="lockedCardKeyId">Key of the record to select.</param>
        /// <returns>Object containing the selected record.</returns>
        public LockedCardsBE LockedCardsSelect(string lockedCardKeyId)
        {
            // This overload looks the row up by KeyId instead of the primary key. The query itself
            // does not limit the result to one row, so the method returns whatever single row
            // GetDataRow yields.
            const string query =
                "Select " +
                "         Id, " +
                "         KeyId, " +
                "         Description, " +
                "         LockedDate " +
                "    From LockedCards " +
                "    Where " +
                "        KeyId = @p_KeyId;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameters =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_KeyId", lockedCardKeyId),
                };

                // A null row means no card with this KeyId is locked, and the method returns null.
                DataRow dataRow = GetDataRow(query, parameters);

                if (dataRow != null)
                {
                    LockedCardsBE lockedCardsBE = new LockedCardsBE();
                    // Here Id comes from the row, because only the KeyId was known on entry.
                    if (!dataRow.IsNull("Id")) { lockedCardsBE.Id = Convert.ToInt32(dataRow["Id"].ToString()); }
                    // KeyId is taken from the argument rather than read back from the row.
                    lockedCardsBE.KeyId = lockedCardKeyId;
                    if (!dataRow.IsNull("Description")) { lockedCardsBE.Description = dataRow["Description"].ToString(); }
                    if (!dataRow.IsNull("LockedDate")) { lockedCardsBE.LockedDate = Convert.ToDateTime(dataRow["LockedDate"].ToString()); }

                    return lockedCardsBE;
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
        /// Inserts one LockedCards row for each distinct SaleZoneAreaObjectId in TmpDocumentsTables
        /// that has no LockedCards row yet. Each new row gets an empty Description and the server's
        /// current time as LockedDate, and the method returns what ExecuteCommand returns for the
        /// statement.
        /// </summary>
        public int LockOpenCards()
        {
            // The LEFT JOIN to LockedCards plus WHERE LockedCards.KeyId IS NULL keeps only objects
            // that are not locked yet, and GROUP BY merges repeated document rows for the same
            // object. INSERT IGNORE makes MySQL skip any row that would break a unique key instead
            // of failing the whole statement. Example: rows for objects 5, 5 and 7, with 7 already
            // locked, leave only the two rows for 5, which group into one insert with KeyId 5.
            const string query = 
                "INSERT IGNORE INTO LockedCards " +
                "( " +
                "    KeyId, " +
                "    Description, " +
                "    LockedDate " +
                ") " +
                "SELECT xt.Id, " +
                "      '', " +
                "      NOW() " +
                " FROM TmpDocumentsTables " +
                "      LEFT JOIN XConfigSaleZonesAreaObjects AS xt " +
                "             ON TmpDocumentsTables.SaleZoneAreaObjectId = xt.Id " +
                "      LEFT JOIN LockedCards " +
                "             ON xt.Id = LockedCards.KeyId " +
                "WHERE LockedCards.KeyId IS NULL " +
                "GROUP BY TmpDocumentsTables.SaleZoneAreaObjectId;";

            int result;
            try
            {
                // The statement takes no parameters, so ExecuteCommand is called with the query
                // text alone.
                result = ExecuteCommand(query);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Blacklists the customers linked to the objects in TmpDocumentsTables. It writes one
        /// CustomersBlackList row per distinct SaleZoneAreaObjectId not already listed, uses
        /// lockDescription as the Reason, and returns ExecuteCommand's result.
        /// </summary>
        public int LockOpenCardsCustomers(string lockDescription)
        {
            // An object counts as already listed when any CustomersBlackList row carries its
            // SaleZoneAreaObjectId. Objects whose CustomerKeyId is NULL, empty or the string '0'
            // are skipped. StartDate is the server's NOW() and EndDate is the fixed literal
            // written here. Example: object 5 with customer 'C1', object 6 with customer '0' and
            // object 7 already listed produce a single insert, for object 5.
            const string query =
                "INSERT IGNORE INTO CustomersBlackList " +
                "( " +
                "    CustomerKeyId, " +
                "    SaleZoneAreaObjectId, " +
                "    StartDate, " +
                "    EndDate, " +
                "    Reason" +
                ") " +
                "SELECT xt.CustomerKeyId, " +
                "      xt.Id, " +
                "      NOW(), " +
                "      '1900-01-01 00:00:00', " +
                "      @p_reason " +
                " FROM TmpDocumentsTables " +
                "      LEFT JOIN XConfigSaleZonesAreaObjects AS xt " +
                "             ON TmpDocumentsTables.SaleZoneAreaObjectId = xt.Id " +
                "      LEFT JOIN CustomersBlackList " +
                "             ON xt.Id = CustomersBlackList.SaleZoneAreaObjectId " +
                "WHERE CustomersBlackList.CustomerKeyId IS NULL " +
                "and xt.CustomerKeyId <> '0' " +
                "and xt.CustomerKeyId is not null " +
                "and xt.CustomerKeyId <> '' " +
                "GROUP BY TmpDocumentsTables.SaleZoneAreaObjectId;";

            int result;
            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameters =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_reason", lockDescription ?? ""),
                };

                result = ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        #endregion LockedCards

        #region LoadUnloadPlace

        /// <summary>
        /// Inserts a LoadUnloadPlace row and writes the generated Id back onto the passed object.
        /// It then saves that object through ExtendableObjectDataProvider, so the provider sees the
        /// new Id.
        /// </summary>
        public int LoadUnloadPlaceInsert(LoadUnloadPlaceBE loadUnloadPlace)
        {
            // Two statements run in one call. The trailing "select last_insert_id()" supplies the row
            // GetDataRow reads, and its first column becomes the new Id.
            const string query =
                "Insert into LoadUnloadPlace( " +
                "  Description, " +
                "SyncStamp," +
                "City," +
                "PostalCode," +
                "Country," +
                "WarehouseId" +
                ")values( " +
                "  @p_description, " +
                " @p_syncStamp," +
                " @p_city," +
                " @p_postalCode," +
                " @p_country," +
                "@p_warehouseId" +
                ");select last_insert_id();";

            try
            {
                // SyncStamp is always bound to the local clock at call time; the object's own
                // SyncStamp value is ignored on insert.
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", loadUnloadPlace.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_description", loadUnloadPlace.Description),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_syncStamp", DateTime.Now),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_city", loadUnloadPlace.City),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_postalCode", loadUnloadPlace.PostalCode),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_country", loadUnloadPlace.Country),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_warehouseId", loadUnloadPlace.WarehouseId),
                };

                // The row read here is the result of the trailing select, not of the insert.
                DataRow dataRow = GetDataRow(query, parameterss);
                if (dataRow != null)
                {
                    // If no row came back, the object keeps the Id it had before the call, and the
                    // provider saves it with that Id.
                    loadUnloadPlace.Id = Convert.ToInt32(dataRow[0]);
                }
                Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE> loadUnloadPlacesDataProvider = new Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE>();
                // The provider save runs only after the SQL insert has completed. An exception
                // from either step goes to the catch below and is thrown again.
                loadUnloadPlacesDataProvider.Save(loadUnloadPlace, false);
                // The method returns 1 whenever both steps finish without throwing; this is a
                // fixed value, not a row count.
                return 1;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Updates the LoadUnloadPlace row whose Id matches the object and saves the object through
        /// ExtendableObjectDataProvider. It returns ExecuteCommand's result for the SQL update.
        /// </summary>
        public int LoadUnloadPlaceUpdate(LoadUnloadPlaceBE loadUnloadPlace)
        {
            const string query =
                "Update LoadUnloadPlace " +
                "   Set " +
                "       Description = @p_description," +
                "       SyncStamp = @p_syncStamp," +
                "       City = @p_city," +
                "       PostalCode = @p_postalCode," +
                "       Country = @p_country," +
                "       WarehouseId = @p_warehouseId " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                // As in the insert, SyncStamp is bound to DateTime.Now, so every update refreshes
                // it whatever value the object holds.
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", loadUnloadPlace.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_description", loadUnloadPlace.Description),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_syncStamp", DateTime.Now),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_city", loadUnloadPlace.City),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_postalCode", loadUnloadPlace.PostalCode),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_country", loadUnloadPlace.Country),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_warehouseId", loadUnloadPlace.WarehouseId),
                };
                Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE> loadUnloadPlacesDataProvider = new Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE>();
                // The provider save runs before the SQL update. If the update then throws, the
                // provider save has already taken place.
                loadUnloadPlacesDataProvider.Save(loadUnloadPlace, false);
                // If no row has this Id, the update changes nothing, and the returned value comes
                // straight from ExecuteCommand.
                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the place by Id, first through ExtendableObjectDataProvider and then from the
        /// LoadUnloadPlace table. It returns ExecuteCommand's result for the SQL delete.
        /// </summary>
        public int LoadUnloadPlaceDelete(LoadUnloadPlaceBE loadUnloadPlace)
        {
            const string query =
                "Delete from LoadUnloadPlace " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", loadUnloadPlace.Id),
                };
                Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE> loadUnloadPlacesDataProvider = new Providers.ExtendableObjectDataProvider<RalnoRa.Entities.LoadUnloadPlaceBE>();
                // The provider Delete runs first. If the SQL delete then fails, the provider
                // delete has already been done before the exception reaches the catch.
                loadUnloadPlacesDataProvider.Delete(loadUnloadPlace);
                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads every column of one place by Id and returns null when no row matches. Any property
        /// whose column is NULL keeps its default value.
        /// </summary>
        public LoadUnloadPlaceBE LoadUnloadPlaceSelect(int loadUnloadPlaceId)
        {
            const string query =
                "Select " +
                "       Id," +
                "       Description," +
                "SyncStamp, " +
                "City," +
                " PostalCode, " +
                "Country," +
                " WarehouseId " +
                "  From LoadUnloadPlace " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", loadUnloadPlaceId),
                };

                // Only the Id is bound; all other values come back from the row.
                DataRow dataRow = GetDataRow(query, parameterss);

                if (dataRow != null)
                {
                    LoadUnloadPlaceBE loadUnloadPlace = new LoadUnloadPlaceBE();

                    if (!dataRow.IsNull("Id"))
                    {
                        loadUnloadPlace.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }
                    if (!dataRow.IsNull("Description"))
                    {
                        loadUnloadPlace.Description = dataRow["Description"].ToString();
                    }
                    if (!dataRow.IsNull("SyncStamp"))
                    {
                        // SyncStamp is parsed from its string form through Convert.ToDateTime.
                        loadUnloadPlace.SyncStamp = Convert.ToDateTime(dataRow["SyncStamp"].ToString());
                    }
                    if (!dataRow.IsNull("City"))
                    {
                        loadUnloadPlace.City = dataRow["City"].ToString();
                    }
                    if (!dataRow.IsNull("PostalCode"))
                    {
                        loadUnloadPlace.PostalCode = dataRow["PostalCode"].ToString();
                    }
                    if (!dataRow.IsNull("Country"))
                    {
                        loadUnloadPlace.Country = dataRow["Country"].ToString();
                    }
                    if (!dataRow.IsNull("WarehouseId"))
                    {
                        // WarehouseId passes through its string form to Convert.ToInt32, which
                        // throws on non-numeric text. Such an exception is logged and thrown again
                        // by the catch below.
                        loadUnloadPlace.WarehouseId = Convert.ToInt32(dataRow["WarehouseId"].ToString());
                    }

                    return loadUnloadPlace;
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
        /// Returns every place in the table. SyncStamp is not selected here, so it stays at its
        /// default on every object in the list.
        /// </summary>
        public List<LoadUnloadPlaceBE> LoadUnloadPlaceSelectAll()
        {
            const string query =
                "Select " +
                "Id, " +
                "Description, " +
                "City," +
                "PostalCode," +
                "Country," +
                "WarehouseId" +
                "   From LoadUnloadPlace;";

            // The list is created before the try. A table with no rows and a null table both yield
            // an empty list, while an exception yields null.
            List<LoadUnloadPlaceBE> loadUnloadPlaceList = new List<LoadUnloadPlaceBE>();
            LoadUnloadPlaceBE loadUnloadPlace;

            try
            {
                DataRow dataRow;
                DataTable dataTable = GetDataTable(query);
                if (dataTable != null)
                {
                    // Each row becomes a new LoadUnloadPlaceBE, with NULL columns skipped as in
                    // LoadUnloadPlaceSelect.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];
                        loadUnloadPlace = new LoadUnloadPlaceBE();

                        if (!dataRow.IsNull("Id"))
                        {
                            loadUnloadPlace.Id = Convert.ToInt32(dataRow["Id"].ToString());
                        }
                        if (!dataRow.IsNull("Description"))
                        {
                            loadUnloadPlace.Description = dataRow["Description"].ToString();
                        }
                        if (!dataRow.IsNull("City"))
                        {
                            loadUnloadPlace.City = dataRow["City"].ToString();
                        }
                        if (!dataRow.IsNull("PostalCode"))
                        {
                            loadUnloadPlace.PostalCode = dataRow["PostalCode"].ToString();
                        }
                        if (!dataRow.IsNull("Country"))
                        {
                            loadUnloadPlace.Country = dataRow["Country"].ToString();
                        }
                        if (!dataRow.IsNull("WarehouseId"))
                        {
                            loadUnloadPlace.WarehouseId = Convert.ToInt32(dataRow["WarehouseId"].ToString());
                        }

                        loadUnloadPlaceList.Add(loadUnloadPlace);
                    }
                    return loadUnloadPlaceList;
                }

                return loadUnloadPlaceList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the single-row methods, a failure here is logged and turned into a null
                // result. Callers must therefore check for null as well as for an empty list.
                return null;
            }
        }

        #endregion LoadUnloadPlace

        #region TransactionHistory

        /// <summary>
        /// Inserts one TransactionHistory row from ten of the object's fields and returns
        /// ExecuteCommand's result. Id is not in the column list, so the stored Id is never taken
        /// from the object.
        /// </summary>
        public int TransactionHistoryInsert(TransactionHistoryBE transactionHistor)
        {
            const string query =
                "Insert into TransactionHistory( " +
                "  InitialTable, " +
                "  FinalTable, " +
                "  Employee, " +
                "  ItemKeyId, " +
                "  Date, " +
                "  Function, " +
                "  Quantity, " +
                "  TransactionValue, " +
                "  EntityKeyId, " +
                "  EntityDescription " +
                ")values( " +
                "  @p_initialTable, " +
                "  @p_finalTable, " +
                "  @p_employee, " +
                "  @p_itemKeyId, " +
                "  @p_date, " +
                "  @p_function, " +
                "  @p_quantity, " +
                "  @p_transactionValue, " +
                "  @p_entityKeyId, " +
                "  @p_entityDescription " +
                ");";

            try
            {
                // Date is bound from the object as given, unlike the LoadUnloadPlace writes, which
                // stamp the current time themselves.
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", transactionHistor.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_initialTable", transactionHistor.InitialTable),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_finalTable", transactionHistor.FinalTable),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_employee", transactionHistor.Employee),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_itemKeyId", transactionHistor.ItemKeyId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_date", transactionHistor.Date),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_function", transactionHistor.Function),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_quantity", transactionHistor.Quantity),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_transactionValue", transactionHistor.TransactionValue),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_entityKeyId", transactionHistor.EntityKeyId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_entityDescription", transactionHistor.EntityDescription),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites all ten data columns of the row whose Id matches the object. An Id with no
        /// row changes nothing, and the result is whatever ExecuteCommand returns.
        /// </summary>
        public int TransactionHistoryUpdate(TransactionHistoryBE transactionHistor)
        {
            const string query =
                "Update TransactionHistory " +
                "   Set " +
                "       InitialTable = @p_initialTable," +
                "       FinalTable = @p_finalTable," +
                "       Employee = @p_employee," +
                "       ItemKeyId = @p_itemKeyId" +
                "       ,Date = @p_date," +
                "       Function = @p_function," +
                "       Quantity = @p_quantity," +
                "       TransactionValue = @p_transactionValue" +
                "       ,EntityKeyId = @p_entityKeyId," +
                "       EntityDescription = @p_entityDescription " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", transactionHistor.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_initialTable", transactionHistor.InitialTable),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_finalTable", transactionHistor.FinalTable),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_employee", transactionHistor.Employee),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_itemKeyId", transactionHistor.ItemKeyId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_date", transactionHistor.Date),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_function", transactionHistor.Function),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_quantity", transactionHistor.Quantity),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_transactionValue", transactionHistor.TransactionValue),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_entityKeyId", transactionHistor.EntityKeyId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_entityDescription", transactionHistor.EntityDescription),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the TransactionHistory row matching the object's Id; the object's other fields
        /// play no part.
        /// </summary>
        public int TransactionHistoryDelete(TransactionHistoryBE transactionHistor)
        {
            const string query =
                "Delete from TransactionHistory " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", transactionHistor.Id),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads one TransactionHistory row by Id and returns null when none matches.
        /// </summary>
        public TransactionHistoryBE TransactionHistorySelect(int transactionHistorId)
        {
            // ifnull turns a NULL Quantity or TransactionValue into 0 inside SQL, so the IsNull
            // checks below never skip these two columns.
            const string query =
                "Select " +
                "       Id," +
                "       InitialTable, " +
                "       FinalTable," +
                "       Employee," +
                "       ItemKeyId," +
                "       Date," +
                "       Function," +
                "       ifnull(Quantity,0) as Quantity ," +
                "       ifnull(TransactionValue,0) as TransactionValue," +
                "       EntityKeyId," +
                "       EntityDescription " +
                "  From TransactionHistory " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                // The object is created again inside the null check below, so the instance made
                // here is never returned.
                TransactionHistoryBE transactionHistory = new TransactionHistoryBE();
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", transactionHistorId),
                };

                // dqt receives each parsed decimal and is reused for both Quantity and
                // TransactionValue.
                decimal dqt = 0;

                DataRow dataRow = GetDataRow(query, parameterss);

                if (dataRow != null)
                {
                    transactionHistory = new TransactionHistoryBE();

                    if (!dataRow.IsNull("Id"))
                    {
                        transactionHistory.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }
                    if (!dataRow.IsNull("InitialTable"))
                    {
                        transactionHistory.InitialTable = Convert.ToInt32(dataRow["InitialTable"].ToString());
                    }
                    if (!dataRow.IsNull("FinalTable"))
                    {
                        transactionHistory.FinalTable = Convert.ToInt32(dataRow["FinalTable"].ToString());
                    }
                    if (!dataRow.IsNull("Employee"))
                    {
                        transactionHistory.Employee = Convert.ToInt32(dataRow["Employee"].ToString());
                    }
                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        transactionHistory.ItemKeyId = dataRow["ItemKeyId"].ToString();
                    }
                    if (!dataRow.IsNull("Date"))
                    {
                        transactionHistory.Date = Convert.ToDateTime(dataRow["Date"].ToString());
                    }
                    if (!dataRow.IsNull("Function"))
                    {
                        transactionHistory.Function = dataRow["Function"].ToString();
                    }
                    if (!dataRow.IsNull("Quantity"))
                    {
                        // The decimal goes through its string form and StringUtils.TryGetDecimal.
                        // When parsing fails, the property is set to 0, the same value ifnull
                        // gives for NULL.
                        if (Utils.StringUtils.TryGetDecimal(dataRow["Quantity"].ToString(), out dqt))
                        {
                            transactionHistory.Quantity = dqt;
                        }
                        else
                            transactionHistory.Quantity = 0;
                    }
                    if (!dataRow.IsNull("TransactionValue"))
                    {
                        if (Utils.StringUtils.TryGetDecimal(dataRow["TransactionValue"].ToString(), out dqt))
                        {
                            transactionHistory.TransactionValue = dqt;
                        }
                        else
                            transactionHistory.TransactionValue = 0;
                    }
                    // When NULL, EntityKeyId and EntityDescription become empty strings, while the
                    // other string fields keep their default. Callers can rely on these two being
                    // non-null in any object returned here.
                    if (!dataRow.IsNull("EntityKeyId"))
                    {
                        transactionHistory.EntityKeyId = dataRow["EntityKeyId"].ToString();
                    }
                    else
                        transactionHistory.EntityKeyId = "";
                    if (!dataRow.IsNull("EntityDescription"))
                    {
                        transactionHistory.EntityDescription = dataRow["EntityDescription"].ToString();
                    }
                    else
                        transactionHistory.EntityDescription = "";

                    return transactionHistory;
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
        /// Returns TransactionHistory rows, limited to a date range only when both bounds are
        /// given. An empty result gives an empty list, and a failure is logged and gives null.
        /// </summary>
        public List<TransactionHistoryBE> TransactionHistorySelectAll(DateTime initialDate, DateTime finalDate)
        {
            string strSubQuery = "";
            // DateTime.MinValue in either argument drops the filter completely, so every row is
            // returned. The code has no one-sided range.
            if (initialDate != DateTime.MinValue && finalDate != DateTime.MinValue)
            {
                // Both bounds are written as yyyy-MM-dd text and compared with date(Date), which
                // drops the time of day and includes both end days. Example: initialDate and
                // finalDate on the same day, at any times of day, return every row dated that day.
                strSubQuery = "WHERE date(Date) BETWEEN '" + initialDate.ToString("yyyy-MM-dd") + "' AND '" + finalDate.ToString("yyyy-MM-dd") + "'";
            }

            // The query is built at run time rather than as a constant because the WHERE clause is
            // optional; with no filter it ends right after the table name.
            string query =
                "Select " +
                "       Id," +
                "       InitialTable, " +
                "       FinalTable," +
                "       Employee," +
                "       ItemKeyId," +
                "       Date," +
                "       Function," +
                "       ifnull(Quantity,0) as Quantity ," +
                "       ifnull(TransactionValue,0) as TransactionValue," +
                "       EntityKeyId," +
                "       EntityDescription " +
                "  From TransactionHistory " + strSubQuery +
                ";";

            List<TransactionHistoryBE> transactionHistoryList = new List<TransactionHistoryBE>();
            TransactionHistoryBE transactionHistory;

            try
            {
                decimal dqt = 0;

                DataRow dataRow;
                // GetDataTable is called without parameters, since the date bounds are already
                // written into the query text.
                DataTable dataTable = GetDataTable(query);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];
                        // Each row is mapped with the same rules as TransactionHistorySelect,
                        // including 0 for unparsable decimals and empty strings for NULL entity
                        // fields.
                        transactionHistory = new TransactionHistoryBE();

                        if (!dataRow.IsNull("Id"))
                        {
                            transactionHistory.Id = Convert.ToInt32(dataRow["Id"].ToString());
                        }
                        if (!dataRow.IsNull("InitialTable"))
                        {
                            transactionHistory.InitialTable = Convert.ToInt32(dataRow["InitialTable"].ToString());
                        }
                        if (!dataRow.IsNull("FinalTable"))
                        {
                            transactionHistory.FinalTable = Convert.ToInt32(dataRow["FinalTable"].ToString());
                        }
                        if (!dataRow.IsNull("Employee"))
                        {
                            transactionHistory.Employee = Convert.ToInt32(dataRow["Employee"].ToString());
                        }
                        if (!dataRow.IsNull("ItemKeyId"))
                        {
                            transactionHistory.ItemKeyId = dataRow["ItemKeyId"].ToString();
                        }
                        if (!dataRow.IsNull("Date"))
                        {
                            transactionHistory.Date = Convert.ToDateTime(dataRow["Date"].ToString());
                        }
                        if (!dataRow.IsNull("Function"))
                        {
                            transactionHistory.Function = dataRow["Function"].ToString();
                        }
                        if (!dataRow.IsNull("Quantity"))
                        {
                            if (Utils.StringUtils.TryGetDecimal(dataRow["Quantity"].ToString(), out dqt))
                            {
                                transactionHistory.Quantity = dqt;
                            }
                            else
                                transactionHistory.Quantity = 0;
                        }
                        if (!dataRow.IsNull("TransactionValue"))
                        {
                            if (Utils.StringUtils.TryGetDecimal(dataRow["TransactionValue"].ToString(), out dqt))
                            {
                                transactionHistory.TransactionValue = dqt;
                            }
                            else
                                transactionHistory.TransactionValue = 0;
                        }
                        if (!dataRow.IsNull("EntityKeyId"))
                        {
                            transactionHistory.EntityKeyId = dataRow["EntityKeyId"].ToString();
                        }
                        else
                            transactionHistory.EntityKeyId = "";
                        if (!dataRow.IsNull("EntityDescription"))
                        {
                            transactionHistory.EntityDescription = dataRow["EntityDescription"].ToString();
                        }
                        else
                            transactionHistory.EntityDescription = "";

                        transactionHistoryList.Add(transactionHistory);
                    }
                    return transactionHistoryList;
                }

                return transactionHistoryList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // As in LoadUnloadPlaceSelectAll, a failure returns null instead of throwing.
                return null;
            }
        }

        #endregion TransactionHistory

        #region BarPricesLists

        /// <summary>
        /// Inserts a BarPrices row. The caller's Id is written explicitly along with PriceId, and
        /// the method returns ExecuteCommand's result.
        /// </summary>
        public int BarPricesInsert(BarPricesBE barPrice)
        {
            const string query =
                "Insert into BarPrices(" +
                "  Id, PriceId" +
                ")values(" +
                "  @p_id, " +
                "   @p_priceId);";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", barPrice.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_priceId", barPrice.PriceId),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Changes only PriceId, on the row whose Id matches; an unknown Id changes nothing.
        /// </summary>
        public int BarPricesUpdate(BarPricesBE barPrice)
        {
            const string query =
                "Update BarPrices " +
                "   Set " +
                "       PriceId = @p_priceId " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", barPrice.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_priceId", barPrice.PriceId),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the BarPrices row with the object's Id.
        /// </summary>
        public int BarPricesDelete(BarPricesBE barPrice)
        {
            const string query =
                "Delete from BarPrices " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", barPrice.Id),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the PriceId for one Id and returns null when there is no such row.
        /// </summary>
        public BarPricesBE BarPricesSelect(int barPriceId)
        {
            // ifnull maps a NULL PriceId to 1, and the cast to signed yields a plain integer,
            // which Convert.ToInt32 then parses from its string form.
            const string query =
                "Select " +
                "       cast(ifnull(PriceId,1)as signed) as PriceId " +
                "  From BarPrices " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", barPriceId),
                };

                DataRow dataRow = GetDataRow(query, parameterss);

                if (dataRow != null)
                {
                    BarPricesBE barPrice = new BarPricesBE();
                    // Id is copied from the argument because only PriceId is selected.
                    barPrice.Id = barPriceId;
                    if (!dataRow.IsNull("PriceId")) { barPrice.PriceId = Convert.ToInt32(dataRow["PriceId"].ToString()); }

                    return barPrice;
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
        /// Returns every BarPrices row ordered by Id. There is no try block here, so exceptions
        /// from GetDataTable or the conversions reach the caller without being logged.
        /// </summary>
        public List<BarPricesBE> GetAllBarPrices()
        {
            DataTable dataTable = GetDataTable("select Id, PriceId from BarPrices order by Id;");

            List<BarPricesBE> barPricesBEList = new List<BarPricesBE>();

            // A null table leaves the list empty, so callers get an empty list in that case.
            if (dataTable != null)
            {
                BarPricesBE barPricesBE;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    barPricesBE = new BarPricesBE();

                    // Id is converted without an IsNull check, unlike PriceId on the next line.
                    barPricesBE.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                    // A NULL PriceId is read as 1, as BarPricesSelect does.
                    barPricesBE.PriceId = dataTable.Rows[i].IsNull("PriceId") ? 1 : Convert.ToInt32(dataTable.Rows[i]["PriceId"].ToString());

                    barPricesBEList.Add(barPricesBE);
                }
            }

            return barPricesBEList;
        }

        #endregion BarPricesLists

        #region XConfigExtraPrinters

        /// <summary>
        /// Inserts one extra-printer configuration with seven columns, PrinterId among them, and
        /// returns ExecuteCommand's result. Id is not in the column list.
        /// </summary>
        public int XConfigExtraPrintersInsert(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            const string query =
                "Insert into XConfigExtraPrinters( " +
                "  ConfigId, " +
                "  TerminalId, " +
                "  Driver, " +
                "  Port, " +
                "  FunctionName, " +
                "  Report, " +
                "  PrinterId " +
                ")values( " +
                "  @p_configId, " +
                "  @p_terminalId, " +
                "  @p_driver, " +
                "  @p_port, " +
                "  @p_functionName, " +
                "  @p_report, " +
                "  @p_printerId " +
                ");";
            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", xConfigExtraPrinter.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_configId", xConfigExtraPrinter.ConfigId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_terminalId", xConfigExtraPrinter.TerminalId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_driver", xConfigExtraPrinter.Driver),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_port", xConfigExtraPrinter.Port),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_functionName", xConfigExtraPrinter.FunctionName),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_report", xConfigExtraPrinter.Report),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_printerId", xConfigExtraPrinter.PrinterId),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Updates six columns of the row whose Id matches the object. PrinterId is not in the Set
        /// list, so it keeps its stored value whatever the object holds.
        /// </summary>
        public int XConfigExtraPrintersUpdate(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            const string query =
                "Update XConfigExtraPrinters " +
                "   Set " +
                "       ConfigId = @p_configId," +
                "       TerminalId = @p_terminalId," +
                "       Driver = @p_driver," +
                "       Port = @p_port," +
                "       FunctionName = @p_functionName," +
                "       Report = @p_report " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", xConfigExtraPrinter.Id),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_configId", xConfigExtraPrinter.ConfigId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_terminalId", xConfigExtraPrinter.TerminalId),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_driver", xConfigExtraPrinter.Driver),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_port", xConfigExtraPrinter.Port),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_functionName", xConfigExtraPrinter.FunctionName),
                    new MySql.Data.MySqlClient.MySqlParameter("@p_report", xConfigExtraPrinter.Report),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the XConfigExtraPrinters row with the object's Id and returns ExecuteCommand's
        /// result.
        /// </summary>
        public int XConfigExtraPrintersDelete(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            const string query =
                "Delete from XConfigExtraPrinters " +
                "   Where " +
                "       Id = @p_id;";

            try
            {
                MySql.Data.MySqlClient.MySqlParameter[] parameterss =
                {
                    new MySql.Data.MySqlClient.MySqlParameter("@p_id", xConfigExtraPrinter.Id),
                };

                return ExecuteCommand(query, parameterss);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion XConfigExtraPrinters

    }
}
