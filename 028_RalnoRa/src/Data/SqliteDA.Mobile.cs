/*
 * Runs maintenance, seeding and read helpers against one SQLite database. The maintenance
 * statements copy per-document-type settings onto document rows, assign random GUIDs, wipe
 * transactional data and seed countries and tax codes. Writes go through ExecuteCommand, and
 * schema checks go through GetDataTable. The DataSet, DataTable and DataRow readers all run on the
 * shared _connection and end in FillDataSet, which buffers each result set before building its
 * table. GetDataReader instead opens a fresh connection per call that the returned reader owns.
 * Schema checks log errors and answer false or null, while the readers log and rethrow.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Exception = System.Exception;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        
        /// <summary>
        /// Copies the settings of each row's document type from xconfigdocumentstypes onto the
        /// stored rows of four header tables and seven body tables, so later queries can read them
        /// without joining the type table.
        /// </summary>
        public void FillDocumentStockFields()
        {
            // All four header updates run as one multi-statement command. They have no ifnull, so
            // a header whose documenttypeid matches no type gets NULL in all three columns, and
            // each column is looked up by its own subquery on the same id.
            ExecuteCommand(@"
                update documentsheaders
                    set 
                        cashierflow = (select cashierflow from xconfigdocumentstypes where id = documentsheaders.documenttypeid),
                        documentkeyid = (select keyid from xconfigdocumentstypes where id = documentsheaders.documenttypeid),
                        invoicetype = (select invoicetype from xconfigdocumentstypes where id = documentsheaders.documenttypeid);
                        
                update documentsheaderssub
                    set 
                        cashierflow = (select cashierflow from xconfigdocumentstypes where id = documentsheaderssub.documenttypeid),
                        documentkeyid = (select keyid from xconfigdocumentstypes where id = documentsheaderssub.documenttypeid),
                        invoicetype = (select invoicetype from xconfigdocumentstypes where id = documentsheaderssub.documenttypeid);
                        
                update docheadersmanual
                    set 
                        cashierflow = (select cashierflow from xconfigdocumentstypes where id = docheadersmanual.documenttypeid),
                        documentkeyid = (select keyid from xconfigdocumentstypes where id = docheadersmanual.documenttypeid),
                        invoicetype = (select invoicetype from xconfigdocumentstypes where id = docheadersmanual.documenttypeid);  
                        
                update docheaderscanceled
                    set 
                        cashierflow = (select cashierflow from xconfigdocumentstypes where id = docheaderscanceled.documenttypeid),
                        documentkeyid = (select keyid from xconfigdocumentstypes where id = docheaderscanceled.documenttypeid),
                        invoicetype = (select invoicetype from xconfigdocumentstypes where id = docheaderscanceled.documenttypeid);");


            // Body tables use ifnull, so an unknown DocumentTypeId gives StockFlow 0 rather than
            // NULL. Each table runs as its own command, so a failure on a later table leaves the
            // earlier tables already updated.
            ExecuteCommand("update documentsbodys set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = documentsbodys.DocumentTypeId),0);");
            ExecuteCommand("update docbodyscanceled set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = docbodyscanceled.DocumentTypeId),0);");
            ExecuteCommand("update docbodysmanual set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = docbodysmanual.DocumentTypeId),0);");
            ExecuteCommand("update documentsbodysdeleted set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = documentsbodysdeleted.DocumentTypeId),0);");
            ExecuteCommand("update documentsbodysopen set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = documentsbodysopen.DocumentTypeId),0);");
            ExecuteCommand("update documentsbodyssub set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = documentsbodyssub.DocumentTypeId),0);");
            ExecuteCommand("update tmpdocumentstables set StockFlow = ifnull((select xconfigdocumentstypes.StockFlow from xconfigdocumentstypes where xconfigdocumentstypes.Id = tmpdocumentstables.DocumentTypeId),0);");
        }


        /// <summary>
        /// Gives every header and body row lacking a GUID a random one and then links each body to
        /// its header's GUID. The headers must be filled first, because the second statement copies
        /// the header GUIDs into the bodies. Errors are logged and not rethrown, so callers get no
        /// signal when the tables or columns are missing.
        /// </summary>
        public void UpdateTableGuids(string headersTable, string bodysTable)
        {

            // Builds a version-4 UUID text from 16 random bytes as lowercase hex: 8-4-4-4-12
            // groups, a literal '4' opening the third group and one of 8, 9, a or b opening the
            // fourth. The always-true where X.Id = X.Id ties the subquery to the outer row, so
            // SQLite evaluates it per row instead of once, which would give every row the same
            // GUID. Only rows whose guid is NULL or all zeros are touched. The body documentguid
            // update runs on every body row. A body with no header matching on DocumentTypeId,
            // SerieId and Number gets NULL.
            string sqlCommand = @"
                    update <<HEADERS>>
                        SET
                            guid =(SELECT substr( u, 1, 8 ) || '-' || substr( u, 9, 4 ) || '-4' || substr( u, 13, 3 ) || '-' || v || substr( u, 17, 3 ) || '-' || substr( u, 21, 12 )
                                      FROM ( 
                                        SELECT lower( hex(randomblob( 16 )  )  ) AS u,
                                               substr( '89ab', abs( random(  )  ) % 4 + 1, 1 ) AS v 
                                        where <<HEADERS>>.Id = <<HEADERS>>.Id) )
                    where 
                        guid is null or
                        guid = '00000000-0000-0000-0000-000000000000';

                update <<BODYS>>
                    set
                        documentguid = (
                            select 
                                guid from <<HEADERS>> 
                                where 
                                    <<HEADERS>>.DocumentTypeId = <<BODYS>>.DocumentTypeId 
                                    and <<HEADERS>>.SerieId = <<BODYS>>.SerieId 
                                    and <<HEADERS>>.Number = <<BODYS>>.Number);

                update <<BODYS>>
                        set
                            guid =(SELECT substr( u, 1, 8 ) || '-' || substr( u, 9, 4 ) || '-4' || substr( u, 13, 3 ) || '-' || v || substr( u, 17, 3 ) || '-' || substr( u, 21, 12 )
                                            FROM ( 
                                                SELECT lower( hex(randomblob( 16 )  )  ) AS u,
                                                             substr( '89ab', abs( random(  )  ) % 4 + 1, 1 ) AS v
                                                where <<BODYS>>.Id = <<BODYS>>.Id ))
                        where 
                            guid is null or
                            guid = '00000000-0000-0000-0000-000000000000';";

            // Table names are substituted as quoted identifiers because SQLite cannot bind
            // identifiers as parameters.
            sqlCommand = sqlCommand.Replace("<<HEADERS>>", QuoteIdentifier(headersTable));
            sqlCommand = sqlCommand.Replace("<<BODYS>>", QuoteIdentifier(bodysTable));

            

            try
            {
                ExecuteCommand(sqlCommand);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            
        }

        /// <summary>
        /// VACUUM rebuilds the whole database file, which needs free disk space for a temporary
        /// copy and cannot run inside an open transaction. Any failure reaches the caller.
        /// </summary>
        public void VerifyDatabase()
        {
            try
            {
                ExecuteCommand("VACUUM");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Empties every transaction, stock, receipt, delivery, voucher and ledger table and zeroes
        /// balances, stock and supplier price history. It then resets the session counters and
        /// signature hashes on the current configuration record. Catalog rows such as entities and
        /// items stay, and only their running totals are cleared.
        /// </summary>
        public void ClearAllData()
        {
            XConfigProvider configDA = new XConfigProvider();

            try
            {
                #region Delete commands to clear all data from database

                // The deletes run as one multi-statement command. A failure partway stops the
                // remaining statements and goes to the outer catch, which logs and rethrows.
                ExecuteCommand(@"
                        delete from ReceiptsHeaders;
                        delete from ReceiptsBodys;
                        delete from ReceiptsPaymentdetails;
                        delete from ReceiptsTaxdetails;
                        delete from DocumentsBodys;
                        delete from DocumentsHeaders;
                        delete from TmpDocumentsTables;
                        delete from XconfigSaleZonesAreaObjects;
                        delete from XConfigSaleZonesAreaObjectsHistory;
                        delete from DocumentsBodysDeleted;
                        delete from DocumentsBodysSub;
                        delete from DocumentsHeadersSub;
                        delete from DocHeadersCanceled;
                        delete from DocBodysCanceled;
                        delete from DocHeadersManual;
                        delete from DocBodysManual;
                        delete from DocumentsBodysOpen;
                        delete from documentsrelations;
                        delete from CheckingAccountCustomers;
                        delete from CXMov;
                        delete from XConfigDocumentsCounters;
                        delete from TransactionHistory;
                        delete from InvoicePaymentDetails;
                        delete from delivery;
                        delete from DeliveryBlackList;
                        delete from DeliveryItem;
                        delete from DeliveryStatus;
                        delete from paymentBankDetails;
                        delete from documentsreferences;
                        delete from documentsrelations;
                        delete from itemstock;
                        delete from itemstockorders;
                        delete from itemcostchanges;
                        delete from documentextrafieldreference;
                        delete from businessaccountledger;                        
                        delete from xconfigsalepoints;
                        update Entities SET Balance = 0;
                        update items set averagecostprice=0,currentstock=0;
                        update itemsupplier set NetPrice = 0, retailprice = 0, costpricedate = '0001-01-01 00:00:00', discount1 = 0, discount2 = 0, discount3 = 0, lastDocSeries = 0, lastDocType = '', lastDocNumber = 0, lastnetamount = 0, lastquantity=0;
                        delete from Voucher;
                        delete from PointsDiscountsHeaders;
                        delete from EntityPointsLedger;
                        delete from voucherpaymentdetail;
                        delete from suspendeddocumentsheaders;
                        delete from suspendeddocumentsbodys;
                    ");
                #endregion

                // Each terminal has its own TmpDocumentsBodys table suffixed with its Id, for
                // example TmpDocumentsBodys3 for terminal 3. Errors are swallowed per terminal so
                // a missing table does not stop the others from being cleared.
                for (int i = 0; i < GlobalVars.GlobalListTerminals.Count; i++)
                {
                    try
                    {
                        ExecuteCommand("Delete from TmpDocumentsBodys" + GlobalVars.GlobalListTerminals[i].Id);
                    }
                    catch
                    {
                    }
                }

                // The configuration is reset only if a record exists for IniFile.ConfigID. With
                // none, the data is cleared but no counters change. Shift restarts at 1 while the
                // other counters restart at 0.
                XConfigBE configBE = configDA.Get(IniFile.ConfigID);
                if (configBE != null)
                {
                    configBE.Session = 0;

                    configBE.SessionDate = DateTime.Now;
                    configBE.InvoiceCounter = 0;
                    configBE.SubTotalCounter = 0;
                    configBE.OrderCounter = 0;
                    configBE.OrderCounterDelivery = 0;
                    configBE.SignatureHashPT = "";
                    configBE.SignatureHashSubPT = "";
                    configBE.Shift = 1;

                    configBE.SignatureHashManualPT = "";
                    configBE.ManualInvoiceCounter = 0;
                    configDA.Save(configBE, false);

                }

                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Seeds a fixed list of countries. Insert or ignore skips any row that conflicts with an
        /// existing key, so running this on every start neither duplicates nor overwrites edited
        /// rows.
        /// </summary>
        public void InitializeCountries()
        {
            string initializeCommand = @"
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (33,'FR','FR_FR','France');                
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (34,'ES','ES_ES','España');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (39,'IT','IT_IT','Italia');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (44,'UK','EN_UK','United Kingdom');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (55,'BR','PT_BR','Brasil');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (258,'MZ','MZ_MZ','Moçambique');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (351,'PT','PT_PT','Portugal');
                insert or ignore into XConfigCountries(Id,KeyId,ShortDescription,Description) values (244,'AO','PT_AO','Angola');
                ";

            ExecuteCommand(initializeCommand);
        }

        /// <summary>
        /// Derives a tax code and a tax group for each row of XConfigTaxes, then writes the tax
        /// type back onto the taxes. The key is the first three letters of the description,
        /// uppercased, followed by the Id, so a tax described "Normal" with Id 2 gets "NOR2". When
        /// TaxCode is NULL the code falls back to that three-letter prefix.
        /// </summary>
        public void InitializeTaxGroups(string taxTypeKeyId, int regionId)
        {
            // Because of insert or ignore, keys that already exist keep their old rows, so
            // rerunning with another tax type or region does not change groups already created.
            // The final UPDATE sets TaxType to NULL for any tax that has no group row.
            string initializeCommand = @"
                insert or ignore into XConfigTaxesCodes
                select    
                    (ShortKey || Id) as TaxCodeKeyId,
                    '<<TAXTYPE>>' as TaxTypeKeyId,
                    Description,
                    ifnull(TaxCode,ShortKey) as TaxCode
                    from
                    (
                        select
                            Id,
                            upper(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;

                insert or ignore into XConfigTaxesGroups
                select    
                    (ShortKey || Id) as TaxCodeKeyId,
                    '<<TAXTYPE>>' as TaxTypeKeyId,
                    <<REGIONID>> as RegionId,
                    Id as TaxId
                    from
                    (
                        select
                            Id,
                            upper(substr(Description,1,3)) as ShortKey,
                            Description,
                            TaxCode
                            from XConfigTaxes
                    ) as TabX;

                UPDATE XConfigTaxes
                SET TaxType = (
                    SELECT TaxTypeKeyId 
                    FROM XConfigTaxesGroups
                    WHERE XConfigTaxes.id = XConfigTaxesGroups.taxid
                );
                ";

            // The tax type goes in as a SQL string literal, so single quotes are doubled, and null
            // becomes an empty string. The region is an int and goes in unquoted.
            initializeCommand = initializeCommand.Replace("<<TAXTYPE>>", (taxTypeKeyId ?? "").Replace("'", "''"));
            initializeCommand = initializeCommand.Replace("<<REGIONID>>", regionId.ToString());

            try
            {
                ExecuteCommand(initializeCommand);
                XConfigTaxGroupMakeLinks();
            }
            catch (Exception ex)
            {
                // The full generated SQL is logged before the exception so the statement that
                // failed can be inspected.
                Log.Write(initializeCommand);
                Log.Write(ex);
                throw ex;
            }
        }

        public void InitializeTemporaryDatabase()
        {

            
        }

        public bool ColumnExists(string tableName, string columnName)
        {

            DataTable tableInfo = new DataTable();

            string cmdText = "pragma table_info(<<TABLENAME>>);";
            cmdText = cmdText.Replace("<<TABLENAME>>", QuoteIdentifier(tableName));
        
            try
            {
                tableInfo = GetDataTable(cmdText);
                if (tableInfo != null)
                {
                    // DataTable.Select takes a filter expression, so quotes in the column name are
                    // doubled. DataTable string comparisons are case-insensitive by default, so
                    // "Price" also matches a column named "price".
                    DataRow[] rows = tableInfo.Select("name ='" + (columnName ?? "").Replace("'", "''") + "'");
                    if (rows != null && rows.Length > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any sqlite_master entry has the given tbl_name. LIKE makes the match
        /// case-insensitive for ASCII and lets % and _ in the name act as wildcards. Errors are
        /// logged and reported as false.
        /// </summary>
        public bool TableExists(string tableName)
        {
            DataTable tableInfo = new DataTable();

            

            string cmdText = @"select
    1
    from sqlite_master
    where
        tbl_Name LIKE @tableName;";

            IDbDataParameter[] parameters = { new SqliteParameter("@tableName", tableName) };

            try
            {
                tableInfo = GetDataTable(cmdText, parameters);
                if (tableInfo != null)
                {
                    if (tableInfo.Rows.Count > 0)
                    {                        
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Matches the entry name and its table name exactly through bound parameters, so the
        /// answer is true only when the name exists on that table.
        /// </summary>
        public bool IndexExists(string tableName, string indexName)
        {
            DataTable tableInfo;

            string cmdText = @"
                select
                    1
                    from sqlite_master
                    where
                        name = @indexName and
                        tbl_name = @tableName;";

            IDbDataParameter[] parameters =
            {
                new SqliteParameter("@indexName", indexName),
                new SqliteParameter("@tableName", tableName)
            };
            

            try
            {
                tableInfo = GetDataTable(cmdText, parameters);
                if (tableInfo != null)
                {
                    if (tableInfo.Rows.Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public List<string> GetTableColumns(string tableName)
        {
            List<string> columns = new List<string>(); ;
            DataTable tableInfo;

            string cmdText = "pragma table_info(<<TABLENAME>>);";
            cmdText = cmdText.Replace("<<TABLENAME>>", QuoteIdentifier(tableName));
            
            try
            {
                tableInfo = GetDataTable(cmdText);
                if (tableInfo != null)
                {
                    for (int i = 0; i < tableInfo.Rows.Count; i++)
                    {
                        columns.Add(tableInfo.Rows[i]["name"].ToString());
                    }
                    return columns;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        #region "Read Section"

        /// <summary>
        /// Fills every result set of the command into the DataSet (Table, Table1, ...) as
        /// SqliteDataAdapter.Fill does, except that a column the reader gives as whole numbers is
        /// Double when a later row holds a decimal one: SQLite types a computed column (a CAST AS
        /// DECIMAL, a SUM) by each row's value, and the adapter took the first row's type for the whole
        /// column, so after a whole 0 a declared 40.8 was stored as 41.
        /// </summary>
        private static void FillDataSet(SqliteCommand cmd, DataSet ds)
        {
            // Every row is buffered before its table is created, because a column's final type is
            // known only after the last row has been seen.
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    // Statements that return no columns, such as an INSERT inside a batch, add no
                    // table, so table names count only the result sets that have columns.
                    if (reader.FieldCount == 0)
                        continue;
                    var types = new Type[reader.FieldCount];
                    for (int i = 0; i < types.Length; i++)
                        types[i] = reader.GetFieldType(i);
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[types.Length];
                        reader.GetValues(values);
                        rows.Add(values);
                        // Widening goes only from Int64 to Double. Take a column typed from its
                        // first row value 0 that later holds 40.8: types[i] starts as long,
                        // becomes double on the second row, and the column is created as Double so
                        // 40.8 survives. The opposite case, a double column meeting a whole value,
                        // needs no change.
                        for (int i = 0; i < types.Length; i++)
                            if (types[i] == typeof(long) && values[i] is double)
                                types[i] = typeof(double);
                    }
                    // Names follow the DataAdapter pattern: the first set is "Table", then
                    // "Table1", "Table2" and so on.
                    DataTable table = ds.Tables.Add(ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count);
                    for (int i = 0; i < types.Length; i++)
                    {
                        string name = reader.GetName(i);
                        // Repeated column names get a numeric suffix, so two "Id" columns become
                        // "Id" and "Id1", and a third becomes "Id2".
                        for (int n = 1; table.Columns.Contains(name); n++)
                            name = reader.GetName(i) + n;
                        table.Columns.Add(name, types[i]);
                    }
                    // BeginLoadData suspends notifications and constraint checks during the bulk
                    // load. Passing true to LoadDataRow accepts the rows, so the table starts with
                    // no pending changes.
                    table.BeginLoadData();
                    foreach (object[] values in rows)
                        table.LoadDataRow(values, true);
                    table.EndLoadData();
                }
                while (reader.NextResult());
            }
        }

        /// <summary>
        /// Adds no logic of its own beyond FillDataSet: it logs a failure and rethrows it, so the
        /// public overloads log the same exception a second time.
        /// </summary>
        private DataSet getDataSet(SqliteCommand cmd)
        {
            DataSet ds = new DataSet();

            try
            {
                FillDataSet(cmd, ds);
                return ds;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs on the shared _connection, which must already be open, and leaves it open. All
        /// result sets of the command are returned.
        /// </summary>
        public DataSet GetDataSet(string sqlCommandText)
        {
            SqliteCommand cmd = new SqliteCommand();
            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return getDataSet(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The parameters are added to this command's collection. A null array means the command
        /// runs with no parameters.
        /// </summary>
        public DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                cmd.Connection = _connection;
                return getDataSet(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns only the first result set that has columns, or null when the command produced
        /// none.
        /// </summary>
        private DataTable getDataTable(SqliteCommand cmd)
        {
            DataSet ds = new DataSet();
            try
            {
                FillDataSet(cmd, ds);
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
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
        /// Runs on the shared _connection without parameters, so any values must already be in the
        /// SQL text.
        /// </summary>
        public DataTable GetDataTable(string sqlCommandText)
        {
            SqliteCommand cmd = new SqliteCommand();
            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return getDataTable(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public DataTable GetDataTable(string sqlCommandText, IDbDataParameter[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                cmd.Connection = _connection;

                // With profiling on, only the SQL text is logged, not the parameter values.
                if (GlobalVars.RunProfiler)
                {
                    Log.Write(sqlCommandText);
                }

                DataTable tb = getDataTable(cmd);

                return tb;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delegates with a null parameter array, which the overload treats as no parameters.
        /// </summary>
        public DbDataReader GetDataReader(string sqlCommandText)
        {
            return GetDataReader(sqlCommandText, null);
        }

        /// <summary>
        /// Opens a new connection from _connectionString for each call rather than using the shared
        /// one, so the reader can stay open while other commands run. With
        /// CommandBehavior.CloseConnection, disposing the returned reader closes that connection,
        /// so the caller must dispose it.
        /// </summary>
        public DbDataReader GetDataReader(string sqlCommandText, IDbDataParameter[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand();
            SqliteConnection connection = null;

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                connection = new SqliteConnection(_connectionString);
                connection.Open();

                cmd.Connection = connection;

                DbDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                return dr;
            }
            catch (Exception ex)
            {
                // If opening or executing fails, the new connection is disposed here because no
                // reader exists yet to close it.
                if (connection != null)
                {
                    connection.Dispose();
                }
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first row of the first result set, or null when there is no result set or it
        /// is empty. The row stays attached to its DataTable, so its Table and columns remain
        /// reachable.
        /// </summary>
        private DataRow getDataRow(SqliteCommand cmd)
        {
            DataSet ds = new DataSet();

            try
            {
                FillDataSet(cmd, ds);
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr = ds.Tables[0].Rows[0];

                        return dr;
                    }
                    else
                    {
                        return null;
                    }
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
        /// Runs on the shared _connection. Extra rows beyond the first are read and buffered, then
        /// discarded.
        /// </summary>
        public DataRow GetDataRow(string sqlCommandText)
        {
            SqliteCommand cmd = new SqliteCommand();
            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return getDataRow(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as the overload above but binds the given parameters first. A null array adds none.
        /// </summary>
        public DataRow GetDataRow(string sqlCommandText, IDbDataParameter[] parameters)
        {
            SqliteCommand cmd = new SqliteCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                cmd.Connection = _connection;

                return getDataRow(cmd);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion
    }
}
