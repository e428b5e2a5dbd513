/*
 * Reads and writes the sale-zone tables kept in XConfigSaleZonesAreaObjects, together with their
 * pending rows in TmpDocumentsTables. It works through a DbUniversal context that is either chosen
 * at construction or taken from Db.CurrentDatabase. Entity insert, update, delete and select use
 * typed context calls wrapped by Db.WriteStatus and Db.ReadOrNull. List readers, resets,
 * exclusivity marks and customer updates build SQL text and send it with GetDataTable, GetDataRow
 * or ExecuteCommand. SetBoardDescription and UpdateTableCustomer write the database first and then
 * patch the shared list GlobalVars.GlobalListBoardsBD, which IsBoardInactive reads without
 * touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Business layer for the sale-zone objects (tables) stored in XConfigSaleZonesAreaObjects.
    /// Most methods send SQL straight to the database context (the current database unless one is
    /// given). Several also keep the in-memory list
    /// GlobalVars.GlobalListBoardsBD in step with the database.
    /// </summary>
    public class SaleZoneAreaObjectBO
    {
        /// <summary>
        /// Cached instance returned by GetInstance, shared by every caller and replaced when the
        /// current database has changed since it was made.
        /// </summary>
        private static SaleZoneAreaObjectBO _instance;
        /// <summary>
        /// Entity held for callers through the SaleZoneAreaObject property; none of the database
        /// methods in this class read it.
        /// </summary>
        SaleZoneAreaObjectBE _saleZoneAreaObject;
        /// <summary>
        /// Captured when the object is built, so a later switch of Db.CurrentDatabase does not
        /// reach an existing instance; the DbUniversal constructor overwrites it because field
        /// initializers run before the constructor body.
        /// </summary>
        private readonly DbUniversal _currentDb = Db.CurrentDatabase;

        #region << Construtors >> 

        //Construtor vazio
        public SaleZoneAreaObjectBO() { }

        /// <summary>
        /// Binds the SQL methods of this instance to dbContext. SetBoardDescription still looks up
        /// and inserts through GetInstance(), which uses the current database.
        /// </summary>
        public SaleZoneAreaObjectBO(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }

        //Construtor passando o objecto entidade
        public SaleZoneAreaObjectBO(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Only stores the entity; the context stays the current database taken by the field
            // initializer.
            _saleZoneAreaObject = saleZoneAreaObject;
        }

        #endregion

        #region << public SaleZoneAreaObjectBO GetInstance() >>
        /// <summary>
        /// Inicia uma instancia de SaleZoneAreaObjectBO. Este objecto dá acesso ao objecto entidade de SaleZoneAreaObjectBO
        /// </summary>
        /// <returns></returns>
        public static SaleZoneAreaObjectBO GetInstance()
        {
            // Rebuilds the cache when Db.CurrentDatabase differs from the context the cached
            // instance captured, so the returned instance works on the database that is current at
            // the time of the call.
            if (_instance == null || _instance._currentDb != Db.CurrentDatabase)
            {
                //Cria um novo objecto SaleZoneAreaObjectBO
                _instance = new SaleZoneAreaObjectBO();
            }
            return _instance;
        }
        #endregion

        #region << public SaleZoneAreaObjectBE SaleZoneAreaObject {get; set;} >>
        /// <summary>
        /// Objecto SaleZoneAreaObjectBE que esta instancia de SaleZoneAreaObjectBO manipula.
        /// </summary>
        public SaleZoneAreaObjectBE SaleZoneAreaObject
        {
            get { return _saleZoneAreaObject; }
            set { _saleZoneAreaObject = value; }
        }
        #endregion
        #region DB Methods

        #region << public int DbInsert(SaleZoneAreaObjectBE saleZoneAreaObject) >>
        /// <summary>
        /// Insere objecto da base de dados. Retorna 1 se bem sucedido
        /// </summary>
        /// <param name="saleZoneAreaObject"></param>
        /// <returns></returns>
        public int DbInsert(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Wraps the typed insert on this instance's context in Db.WriteStatus, which produces
            // the returned status.
            return Db.WriteStatus(() => _currentDb.SaleZoneAreaObjectInsert(saleZoneAreaObject));
        }
        #endregion

        #region << public int DbUpdate(SaleZoneAreaObjectBE saleZoneAreaObject) >>
        /// <summary>
        /// Actualiza objecto da base de dados. Retorna 1 se bem sucedido
        /// </summary>
        /// <param name="saleZoneAreaObject"></param>
        /// <returns></returns>
        public int DbUpdate(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Same pattern as DbInsert, applied to the typed update on this instance's context.
            return Db.WriteStatus(() => _currentDb.SaleZoneAreaObjectUpdate(saleZoneAreaObject));
        }
        #endregion

        #region << public int DbDelete(SaleZoneAreaObjectBE saleZoneAreaObject) >>
        /// <summary>
        /// Apaga objecto da base de dados. Retorna 1 se bem sucedido
        /// </summary>
        /// <param name="saleZoneAreaObject"></param>
        /// <returns></returns>
        public int DbDelete(SaleZoneAreaObjectBE saleZoneAreaObject)
        {
            // Same pattern as DbInsert, applied to the typed delete on this instance's context.
            return Db.WriteStatus(() => _currentDb.SaleZoneAreaObjectDelete(saleZoneAreaObject));
        }
        #endregion

        #region << public SaleZoneAreaObjectBE DbSelect(int saleZoneAreaObjectId) >>
        /// <summary>
        /// Selecciona objecto da base de dados. Retorna o objecto se existir, caso contrário retorna null.
        /// </summary>
        /// <param name="saleZoneAreaObjectId"></param>
        /// <returns></returns>
        public SaleZoneAreaObjectBE DbSelect(int saleZoneAreaObjectId)
        {
            // Exists and SetBoardDescription rely on a missing id coming back as null from this
            // wrapped select.
            return Db.ReadOrNull(() => _currentDb.SaleZoneAreaObjectSelect(saleZoneAreaObjectId));
        }
        #endregion

        /// <summary>
        /// Whether the table (sale zone area object) has its row, i.e. DbSelect finds it.
        /// </summary>
        public bool Exists(int saleZoneAreaObjectId)
        {
            // Loads the whole entity only to test it for null, so each call costs a full row read.
            return DbSelect(saleZoneAreaObjectId) != null;
        }

        #region << public List<SaleZoneAreaObjectBE> GetAllSaleZoneAreaObject() >>
        
        /// <summary>
        /// Builds the list in two passes: one query for the ids in ascending order, then one typed
        /// select per id, so N tables cost N+1 round trips. GetAllSaleZoneAreaObjectFaster reads
        /// the same rows in a single query. If GetDataTable gives null, reading Rows throws; that
        /// error and any other is logged, and the method returns null rather than a partial list.
        /// </summary>
        public List<SaleZoneAreaObjectBE> GetAllSaleZoneAreaObject()
        {
            try
            {
                String sql = "select id from XConfigSaleZonesAreaObjects order by id;";
                DataTable dataGetAll = _currentDb.GetDataTable(sql);
                List<SaleZoneAreaObjectBE> saleZoneAreaObjectList = new List<SaleZoneAreaObjectBE>();
                SaleZoneAreaObjectBE saleZoneAreaObject;

                //Converte Datatable na lista
                for (int i = 0; i < dataGetAll.Rows.Count; i++)
                {
                    saleZoneAreaObject = new SaleZoneAreaObjectBE();
                    // Each id is read back through the same select that DbSelect uses. The id
                    // column is fetched as text and converted, so a value that is not a number
                    // throws and the whole call returns null.
                    saleZoneAreaObject = Db.ReadOrNull(() => _currentDb.SaleZoneAreaObjectSelect(Convert.ToInt32(dataGetAll.Rows[i]["Id"].ToString())));
                    saleZoneAreaObjectList.Add(saleZoneAreaObject);
                }
                return saleZoneAreaObjectList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }

        /// <summary>
        /// Reads every table in one query and maps the columns by hand. Nullable numeric columns
        /// are wrapped in ifnull in the SQL so that int.Parse and decimal.Parse see 0 rather than
        /// an empty string. Unparsable dates fall back to DateTime.MinValue. A null DataTable gives
        /// an empty list, while any parse error is logged and gives null.
        /// </summary>
        public List<SaleZoneAreaObjectBE> GetAllSaleZoneAreaObjectFaster()
        {
            try
            {
                SaleZoneAreaObjectBE saleZoneAreaObject;
                List<SaleZoneAreaObjectBE> saleZoneAreaObjectList = new List<SaleZoneAreaObjectBE>();
                // Reused as the out target of both date parses; its value only matters when
                // TryParse succeeds.
                DateTime data = DateTime.MinValue;
                string sql = "";

                // The two branches hold the same column list in two dialects. The SQLite text adds
                // a real literal to Total so that SQLite returns it as a floating value. The other
                // branch casts ServiceTxCanceled and Inactive to signed integers so those flags
                // arrive as numbers for DbUtil.GetBoolean.
                if (IniFile.DbType == DbTypes.SQLITE)
                {
                    sql = "select Id, ifnull(DefaultSerieId,0) as DefaultSerieId,"
                        + " ifnull(defaultDocumentTypeId,0) as DefaultDocumentTypeId,"
                        + "Description, Status, ifnull(Total,0) + 0.000000 as Total, ifnull(Discount,0) as Discount, ifnull(NumberPersons,0) as NumberPersons, ifnull(FreeTable,0) as FreeTable, LoginDate, LogoutDate, ifnull(CardSerieId,0) as CardSerieId, "
                        + "ifnull(SaleZoneAreaObjectId1,0) as SaleZoneAreaObjectId1, ifnull(SaleZoneAreaObjectId2,0) as SaleZoneAreaObjectId2, ifnull(ServiceTxCanceled,0) as ServiceTxCanceled, ifnull(Inactive,0) as Inactive " +
                        " , blocktransferto, blocktransferfrom, initialuseronly, initialuser, ServiceTxSuspended "
                        + " from XConfigSaleZonesAreaObjects order by id;";
                }
                else
                {
                    sql = "select Id, ifnull(DefaultSerieId,0) as DefaultSerieId,"
                        + " ifnull(defaultDocumentTypeId,0) as DefaultDocumentTypeId,"
                        + "Description, Status, ifnull(Total,0) as Total, ifnull(Discount,0) as Discount, ifnull(NumberPersons,0) as NumberPersons, ifnull(FreeTable,0) as FreeTable, LoginDate, LogoutDate, ifnull(CardSerieId,0) as CardSerieId, "
                        + "ifnull(SaleZoneAreaObjectId1,0) as SaleZoneAreaObjectId1, ifnull(SaleZoneAreaObjectId2,0) as SaleZoneAreaObjectId2, cast(ifnull(ServiceTxCanceled,0) as signed) as ServiceTxCanceled, cast(ifnull(Inactive,0) as signed) as Inactive" +
                        " , blocktransferto, blocktransferfrom, initialuseronly, initialuser, ServiceTxSuspended "
                        + " from XConfigSaleZonesAreaObjects order by id;";
                }


                //Converte Datatable na lista
                DataTable dataGetAll = _currentDb.GetDataTable(sql);
                // A null DataTable skips the loop and yields an empty list, unlike the overload
                // taking an employee number, which returns null in that case.
                if (dataGetAll != null)
                {
                    for (int i = 0; i < dataGetAll.Rows.Count; i++)
                    {
                        saleZoneAreaObject = new SaleZoneAreaObjectBE();
                        saleZoneAreaObject.Id = int.Parse(dataGetAll.Rows[i]["Id"].ToString());
                        // The area id is not read from the row; every table built here is given
                        // area 1.
                        saleZoneAreaObject.SaleZoneAreaId = 1;
                        saleZoneAreaObject.DefaultSerieId = int.Parse(dataGetAll.Rows[i]["DefaultSerieId"].ToString());
                        saleZoneAreaObject.DefaultDocumentTypeId = int.Parse(dataGetAll.Rows[i]["DefaultDocumentTypeId"].ToString());
                        saleZoneAreaObject.Description = dataGetAll.Rows[i]["Description"].ToString();
                        saleZoneAreaObject.Status = int.Parse(dataGetAll.Rows[i]["Status"].ToString());
                        saleZoneAreaObject.Total = decimal.Parse(dataGetAll.Rows[i]["Total"].ToString());
                        saleZoneAreaObject.Discount = decimal.Parse(dataGetAll.Rows[i]["Discount"].ToString());
                        saleZoneAreaObject.NumberPersons = Convert.ToInt32(dataGetAll.Rows[i]["NumberPersons"].ToString());
                        saleZoneAreaObject.FreeTable = DbUtil.GetBoolean(dataGetAll.Rows[i]["FreeTable"]);
                        saleZoneAreaObject.ServiceTxCanceled = DbUtil.GetBoolean(dataGetAll.Rows[i]["ServiceTxCanceled"]);
                        // The date columns have no ifnull, so a NULL turns into an empty string
                        // and TryParse fails. The field then becomes DateTime.MinValue, the same
                        // date that GetAllSaleZoneAreaObjectDataTable writes as '0001-01-01'.
                        if (DateTime.TryParse((dataGetAll.Rows[i]["LoginDate"].ToString()), out data))
                        {
                            saleZoneAreaObject.LoginDate = data;
                        }
                        else
                        {
                            saleZoneAreaObject.LoginDate = DateTime.MinValue;
                        }
                        if (DateTime.TryParse((dataGetAll.Rows[i]["LogoutDate"].ToString()), out data))
                        {
                            saleZoneAreaObject.LogoutDate = data;
                        }
                        else
                        {
                            saleZoneAreaObject.LogoutDate = DateTime.MinValue;
                        }
                        saleZoneAreaObject.CardSerieId = Convert.ToInt32(dataGetAll.Rows[i]["CardSerieId"].ToString());
                        saleZoneAreaObject.SaleZoneAreaObjectId1 = Convert.ToInt32(dataGetAll.Rows[i]["SaleZoneAreaObjectId1"].ToString());
                        saleZoneAreaObject.SaleZoneAreaObjectId2 = Convert.ToInt32(dataGetAll.Rows[i]["SaleZoneAreaObjectId2"].ToString());
                        saleZoneAreaObject.Inactive = DbUtil.GetBoolean(dataGetAll.Rows[i]["Inactive"]);
                        // These flags come straight from the row without ifnull, so
                        // DbUtil.GetBoolean receives whatever the column holds, including DBNull.
                        saleZoneAreaObject.BlockTransferTo = DbUtil.GetBoolean(dataGetAll.Rows[i]["BlockTransferTo"]);
                        saleZoneAreaObject.BlockTransferFrom = DbUtil.GetBoolean(dataGetAll.Rows[i]["BlockTransferFrom"]);
                        saleZoneAreaObject.InitialUserOnly = DbUtil.GetBoolean(dataGetAll.Rows[i]["InitialUserOnly"]);
                        // InitialUser has no ifnull in the query, so it must hold a number. A NULL
                        // becomes an empty string here, Convert.ToInt32 throws FormatException,
                        // and the catch returns null for the whole list.
                        saleZoneAreaObject.InitialUser = Convert.ToInt32(dataGetAll.Rows[i]["InitialUser"].ToString());
                        saleZoneAreaObject.ServiceTxSuspended = DbUtil.GetBoolean(dataGetAll.Rows[i]["ServiceTxSuspended"]);
                        saleZoneAreaObjectList.Add(saleZoneAreaObject);


                    }
                }

                return saleZoneAreaObjectList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }

        /// <summary>
        /// Devolve a lista de mesas que estão em uso. 
        /// As mesas são retiradas da tabela de documentos pendentes em função do funcionário.
        /// </summary>
        /// <param name="employeeNumber"></param>
        /// <returns></returns>
        public List<SaleZoneAreaObjectBE> GetAllSaleZoneAreaObject(int employeeNumber)
        {
            try
            {
                SaleZoneAreaObjectBE saleZoneAreaObject;
                List<SaleZoneAreaObjectBE> saleZoneAreaObjectList = new List<SaleZoneAreaObjectBE>();
                // DISTINCT collapses several pending rows of one table into a single id, sorted
                // ascending. Example: three rows on table 7 created by employee 2 give one entry,
                // 7.
                String sql = "SELECT DISTINCT SaleZoneAreaObjectId\r\n"
                                           + "\t\t\t\t\t\t\t   FROM TmpDocumentsTables\r\n"
                                           + "\t\t\t\t\t\t\t   WHERE CreationUserId = " + employeeNumber + " order by SaleZoneAreaObjectId;";
               
                //Converte Datatable na lista
                DataTable dataGetAll = _currentDb.GetDataTable(sql);
                if (dataGetAll != null)
                {
                    for (int i = 0; i < dataGetAll.Rows.Count; i++)
                    {
                        // Only Id carries data. The other fields are placeholders, with
                        // Description set to the marker text EMPTY, so callers that need names or
                        // totals have to load the tables some other way.
                        saleZoneAreaObject = new SaleZoneAreaObjectBE();
                        saleZoneAreaObject.Id = int.Parse(dataGetAll.Rows[i]["SaleZoneAreaObjectId"].ToString());
                        saleZoneAreaObject.SaleZoneAreaId = 0;
                        saleZoneAreaObject.DefaultSerieId = 0;
                        saleZoneAreaObject.Description = "EMPTY";
                        saleZoneAreaObject.Status = 0;
                        saleZoneAreaObject.Total = 0;
                        saleZoneAreaObjectList.Add(saleZoneAreaObject);
                    }
                }
                else
                {
                    return null;
                }
                // An empty result is reported as null, not as an empty list, just like a null
                // DataTable or an exception, so callers only need to test for null.
                if (saleZoneAreaObjectList.Count > 0)
                    return saleZoneAreaObjectList;
                else
                    return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
        #endregion

        #region << GetAllSaleZoneAreaObjectDataTable >>

        /// <summary>
        /// Returns the raw DataTable with nulls already replaced in SQL: description becomes '',
        /// total becomes '0', both dates become '0001-01-01' (the DateTime.MinValue date) and
        /// initialuser becomes 0. Errors are logged and give null.
        /// </summary>
        public DataTable GetAllSaleZoneAreaObjectDataTable()
        {
            string sql;
            try
            {
                sql = "select id,status, ifnull(description,'') as description, ifnull(total,'0') as total, ifnull(logindate,'0001-01-01') as logindate, ifnull(logoutdate,'0001-01-01') as logoutdate, ifnull(initialuser,0) as initialuser from XConfigSaleZonesAreaObjects order by id;";
                DataTable dataGetAll = _currentDb.GetDataTable(sql);

                return dataGetAll;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }


        /// <summary>
        /// The tables as the handhelds show their state: id, status, description, inactive and free
        /// table (as True or False) and initial user.
        /// </summary>
        public DataTable GetAllSaleZoneAreaObjectDataTable_ForMobileBoardStatus()
        {
            try
            {
                // The case expressions turn the flags into the text True or False. A NULL flag
                // fails the = 1 test and shows as False.
                return _currentDb.GetDataTable("select id, status, ifnull(description,'') as description, case when inactive = 1 then 'True' else 'False' end as inactive, case when freetable = 1 then 'True' else 'False' end as freetable, ifnull(initialuser,0) as initialuser from XConfigSaleZonesAreaObjects order by id;");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        #endregion
        #region << DeleteAll >>
        /// <summary>
        /// Apaga todas as mesas.
        /// </summary>
        /// <returns></returns>
        public int DeleteAll()
        {
            try
            {
                // With unlimited tables the context call SaleZoneAreaObjectDeleteOrClear does the
                // work. Otherwise the fixed set of rows stays and only their session columns are
                // reset. Compared with ClearAllTables, this reset also zeroes Discount and
                // CustomerKeyId but leaves ServiceTxSuspended as it is. Description and
                // ExclusiveTerminal are not touched. The int returned is whatever ExecuteCommand
                // reports, or 0 after a logged exception.
                if( IniFile.TerminalConfiguration.UnlimitedNumberTables){
                   return Db.WriteStatus(() => _currentDb.SaleZoneAreaObjectDeleteOrClear());
                }
                else
                    return _currentDb.ExecuteCommand("update XConfigSaleZonesAreaObjects " +
                                                                       "    set " +
                                                                       "         Status = 0, " +
                                                                       "        Total = 0, " +
                                                                       "        SubTotalReference = ''," +
                                                                       "       NumberPersons = 0, " +
                                                                       "        Discount = 0, " +
                                                                       "		 InvoiceObs = '', " +     
                                                                       "        FreeTable = 0, " +
                                                                       "        CustomerKeyId = '0', " +
                                                                       "        CardSerieId = 0, " +
                                                                       "        InitialUser = 0; ");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;
            }

        }
        #endregion

        #region << CountTablesInUse >>
        /// <summary>
        /// Verifica quantas mesas em que estão em uso.
        /// </summary>
        /// <returns></returns>
        public int CountTablesInUse()
        {
            // Counts rows of TmpDocumentsTables, not distinct table ids, so a table with three
            // pending rows adds three. A missing result row gives 0, and query errors are not
            // caught here.
            String sql = "select ifnull(count(*),0) as Count from TmpDocumentsTables;";
            DataRow row = _currentDb.GetDataRow(sql);
            if (row != null)
                return Convert.ToInt32(row[0].ToString());
            else
                return 0;
        }
        #endregion

        #region << ClearAllTables >>
        public void ClearAllTables()
        {
            // Same columns as the limited-tables reset in DeleteAll, except that Discount and
            // CustomerKeyId are left alone and ServiceTxSuspended is cleared as well. Nothing is
            // returned, and exceptions reach the caller.
            _currentDb.ExecuteCommand("update XConfigSaleZonesAreaObjects " +
                                                               "    set " +
                                                               "         Status = 0, " +
                                                               "        Total = 0, " +
                                                               "       SubTotalReference = ''," +
                                                               "       NumberPersons = 0, " +
                                                               "		 InvoiceObs = '', " +     
                                                               "        FreeTable = 0, " +
                                                               "        CardSerieId = 0, " +
                                                               "        ServiceTxSuspended = 0, " +
                                                               "        InitialUser = 0; ");
        }
        #endregion

        #region << UpdateOpenBoardTotal >>
        public void UpdateOpenBoardTotal(int boardNumber)
        {
            // Sets the table's total to the sum of its pending rows. Example: rows of 4.50 and
            // 3.00 for table 9 give Total 7.50 on Id 9. With no rows the subquery yields NULL, so
            // Total becomes NULL, which the readers above turn into 0 with ifnull.
            String sql = String.Format("update xconfigsalezonesareaobjects \r\n" +
                                       "                                               set total = (select sum(total) from tmpdocumentstables where salezoneareaobjectid = {0})\r\n" +
                                       "                                               where id = {1}", boardNumber, boardNumber);


            _currentDb.ExecuteCommand(sql);
        }
        #endregion

        #region << SaveCurrentTableState >>
        public void SaveCurrentTableState()
        {
            // Appends one history row per table with its current state. The join condition only
            // tests xcard.Id, so it holds for every table row with a non-null Id and pairs that
            // row with each xconfig row to supply SessionDate. If xconfig is empty, the LEFT JOIN
            // still keeps the tables, with a null SessionDate.
            String sql = "INSERT INTO xconfigsalezonesareaobjectshistory(Id,SaleZoneAreaId,Description,Status,Total,SessionDate,CustomerKeyId,LoginDate,LogoutDate,CardSerieId)"
                          + " SELECT xcard.Id, xcard.SaleZoneAreaId,xcard.Description,xcard.Status,xcard.Total, Xconfig.SessionDate, xcard.CustomerKeyId, xcard.LoginDate, xcard.LogoutDate, xcard.CardSerieId"
                          + " FROM xconfigsalezonesareaobjects as xcard " +
                          " LEFT JOIN xconfig ON xcard.Id IS NOT NULL";
            _currentDb.ExecuteCommand(sql);
        }
        #endregion

        #region << VerifiyBoardExclusivity >>
        /// <summary>
        /// Indicação da mesa que teve uma transferencia occorrida em outro terminal.
        /// </summary>
        /// <returns></returns>
        public int VerifiyBoardExclusivity(int boardNumber)
        {
            // In unlimited mode no exclusivity is stored, so every table reports 0, meaning no
            // terminal holds it.
            if( IniFile.TerminalConfiguration.UnlimitedNumberTables)
                return 0;

            // Reads the terminal number stored as the table's exclusive owner. NULL, a missing row
            // and a value that is not a number all end up as 0.
            String sql = "select ifnull(ExclusiveTerminal,0) from XConfigSaleZonesAreaObjects where Id = " + boardNumber.ToString() + ";";
            DataRow row = _currentDb.GetDataRow(sql);
            if (row == null)
                return 0;

            int exclusiveTerminal = 0;
            try
            {
                exclusiveTerminal = Convert.ToInt32(row[0].ToString());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                exclusiveTerminal = 0;
            }
            return exclusiveTerminal;
        }
        #endregion
        #region << MarkBoardExclusivity >>
        public void MarkBoardExclusivity(int boardNumber, int terminal)
        {
            // The first statement releases whatever table this terminal held before, and only then
            // is the new one claimed, so through this method a terminal holds at most one table. A
            // boardNumber of 0 or less only releases. Both statements go to ExecuteCommand as one
            // text. Example: terminal 2 moving from table 5 to table 8 leaves table 5 at 0 and
            // table 8 at 2.
            String sql = "update XConfigSaleZonesAreaObjects set ExclusiveTerminal = 0 where ExclusiveTerminal =" + terminal.ToString() + ";";
            if (boardNumber > 0)
            {
                sql += "update XConfigSaleZonesAreaObjects set ExclusiveTerminal = " + terminal.ToString() + " where Id =" + boardNumber.ToString() + ";";

            }
            _currentDb.ExecuteCommand(sql);
        }
        #endregion


        #region << MarkBoardUserExclusivity >>
        public void MarkBoardUserExclusivity(int boardNumber, int userId)
        {
            // Records userId as the table's initial user, the value that LockFreeTable(false) and
            // the reset methods set back to 0. On a missing id the update changes nothing.
            _currentDb.ExecuteCommand("update XConfigSaleZonesAreaObjects set InitialUser = " + userId.ToString() + " where Id =" + boardNumber.ToString() + ";");
        }
        #endregion

        #region << ReplaceUserExclusivity >>
        public void ReplaceUserExclusivity(int originUserId, int destinationUserId)
        {
            // Moves every table owned by originUserId to destinationUserId in one statement. An
            // originUserId of 0 also assigns every table whose InitialUser is 0.
            _currentDb.ExecuteCommand("update XConfigSaleZonesAreaObjects set InitialUser = " + destinationUserId.ToString() + " where InitialUser = " + originUserId.ToString());
        }
        #endregion
        #region << MarkFreeTable >>
        /// <summary>
        /// Marca o estado freetable como on/off da tabela indicada.
        /// </summary>
        public void LockFreeTable(int boardNumber, bool lockTable)
        {
            // The <<VAL>> placeholder is filled with either the flag alone or the flag plus one
            // more assignment. Locking sets FreeTable = 1, while unlocking sets FreeTable = 0 and
            // also clears InitialUser.
            String sql = "update XConfigSaleZonesAreaObjects set FreeTable = <<VAL>> where Id = " + boardNumber + ";";
            if (lockTable == true)
            {
                sql = sql.Replace("<<VAL>>", "1");

            }
            else
            {
                sql = sql.Replace("<<VAL>>", "0, InitialUser = 0");
            }
            _currentDb.ExecuteCommand(sql);

        }
        #endregion

        #region << GetNumberOfPersons >>
        /// <summary>
        /// Devolve o número de pessoas indicado no tabela especificada.
        /// </summary>
        /// <param name="boardNumber"></param>
        /// <returns></returns>
        public int GetNumberOfPersons(int boardNumber)
        {
            String sql = "SELECT ifnull(NumberPersons,0) as NumberPersons\r\n"
                            + "\t\t\t\t\t\t\t  FROM xconfigsalezonesareaobjects\r\n"
                            + "\t\t\t\t\t\t\t WHERE id = <<BOARDNUMBER>>;";
            sql = sql.Replace("<<BOARDNUMBER>>", boardNumber.ToString());
            try
            {
                DataRow data = _currentDb.GetDataRow(sql);
                int count;
                // Returns 0 when the row is missing, the column is null or the value is not an
                // integer. Any exception also gives 0 and, unlike most methods here, is not
                // logged.
                if (data != null && !data.IsNull("NumberPersons") && Int32.TryParse(data["NumberPersons"].ToString(), out count))
                {
                    return count;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion

        #region << SetBoardDescription >>

        /// <summary>
        /// Altera nome da mesa.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public bool SetBoardDescription(int tableId, string description)
        {
            SaleZoneAreaObjectBE saleZoneAreaObject;
            try
            {
                // The lookup and the insert go through GetInstance(), which uses the current
                // database, while the update goes through this instance's context. For an instance
                // built on the current database, both are the same database.
                saleZoneAreaObject = GetInstance().DbSelect(tableId);
                if (saleZoneAreaObject == null)
                {
                    // A missing table is created on the spot in area 1 with status 0, so renaming
                    // can also add tables.
                    saleZoneAreaObject = new SaleZoneAreaObjectBE();
                    saleZoneAreaObject.Id = tableId;
                    saleZoneAreaObject.Description = description;
                    saleZoneAreaObject.SaleZoneAreaId = 1;
                    saleZoneAreaObject.Status = 0;
                    GetInstance().DbInsert(saleZoneAreaObject);
                }
                else
                {
                    saleZoneAreaObject.Description = description;
                    this.DbUpdate(saleZoneAreaObject);
                }

                // After the database write, the shared list is brought into step: a new entry is
                // added if no entry has this id, otherwise the one matching entry gets the new
                // description. SingleOrDefault throws if two entries share the id, and the catch
                // then returns false even though the database already holds the new name.
                if (!RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Any((x) => { return x.Id == tableId; })) {
                    RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Add(saleZoneAreaObject);
                }
                else{
                    RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Where((x) => { return x.Id == tableId; }).SingleOrDefault().Description = description;
                }   
                
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }
        #endregion

        #region << CancelCurrentBoardOrders >>
        public void CancelCurrentBoardOrders(int boardId, int reasonCancellationId, int userId)
        {
            // Empties this terminal's whole tmpDocumentsBodys table, not just the rows for this
            // board. It then copies each pending row of the board from TmpDocumentsTables with
            // Quantity negated, CloseUserId set to userId and ReasonsCancellation set to the
            // reason id. Example: a row with Quantity 2 on table 4 is copied with Quantity
            // -2.000000.
            String sql = @"
                delete from tmpDocumentsBodys<<TERMINAL>>;

                insert into tmpdocumentsbodys<<TERMINAL>> (
                    Session, Shift, SaleZoneAreaObjectId, SerieId, Terminal, NumDocCX, Number, OrderNumber, 
                    SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate, SortNumber, SortLevel, 
                    EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, 
                    TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, 
                    PaymentType, Deleted, DeletedDate, Bar, DocumentTypeId, IdShop, ReasonsCancellation, 
                    Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, 
                    PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId, DocumentGuid, Guid, ParentGuid, 
                    NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, 
                    DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, 
                    HeaderDiscountAmount, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, 
                    TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, VolumeCount, Measure1, Measure2, Measure3 
                )
                SELECT 
                    Session, Shift, SaleZoneAreaObjectId, SerieId, Terminal, NumDocCX, 
                    Number, OrderNumber, SessionDate, CreationUserId, CreationDate, 
                    <<USERID>> as CloseUserId, CloseDate, SortNumber, SortLevel, EntityKeyId, ItemKeyId, 
                    ItemGroupId, ItemDescription, ItemType, (-1.000000 * Quantity) as Quantity, RetailPrice, TaxId, 
                    TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, 
                    Total, PaymentType, Deleted, DeletedDate, Bar, DocumentTypeId, IdShop, 
                    <<REASONID>> as ReasonsCancellation, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, 
                    CurrencyId, CurrencyRate, PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId, DocumentGuid, 
                    Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, 
                    DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount, 
                    Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, 
                    SecondTaxId, SecondTaxValue, VolumeCount, Measure1, Measure2, Measure3 
                FROM TmpDocumentsTables 
                where SaleZoneAreaObjectId = <<TABLEID>>; ";
            // The terminal number is appended to the table name, so terminal 3 works on
            // tmpDocumentsBodys3 and leaves other terminals' tables alone.
            sql = sql.Replace("<<TERMINAL>>", RalnoRa.Utils.IniFile.Terminal.ToString()); // anular pedidos sem gravar documentos
            sql = sql.Replace("<<USERID>>", userId.ToString());

            sql = sql.Replace("<<REASONID>>", reasonCancellationId.ToString());
            sql = sql.Replace("<<TABLEID>>", boardId.ToString());

            try
            {
                _currentDb.ExecuteCommand(sql);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The error is logged and rethrown, so unlike most writers here the caller sees
                // the failure.
                throw;
            }
        }
        #endregion

        #region << TouchTable >>
        public void TouchTable(int table)
        {
            String sql = "";

            // Both dialects skip the insert when the row clashes with an existing key and leave
            // that row untouched. The id doubles as the description, so table 12 is created as Id
            // 12, area 1, description '12', status 0, total 0.
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                sql = "insert or ignore into XConfigSaleZonesAreaObjects (Id,SaleZoneAreaId,Description, Status,Total) values (<<ID>>, 1,'<<ID>>',0,0);";
            }
            else
            {
                sql = "insert ignore into XConfigSaleZonesAreaObjects (Id,SaleZoneAreaId,Description, Status,Total) values (<<ID>>, 1,'<<ID>>',0,0);";

            }

            sql = sql.Replace("<<ID>>", table.ToString());

            try
            {
                _currentDb.ExecuteCommand(sql);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers such as UpdateTableCustomer go on to their
                // update whether or not the insert worked.
                Log.Write(ex);
            }
        }
        #endregion
        #region << UpdateTableCustomer >>
        /// <summary>
        /// Actualiza o cliente na tabela respectiva.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="customerKeyId"></param>
        public void UpdateTableCustomer(int table, string customerKeyId, string customerName)
        {
            // Customer data is kept on tables only in limited-tables mode with
            // SaveCustomerOnTables on; otherwise the call does nothing.
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.UnlimitedNumberTables)
            {
                return;
            }

            if (!RalnoRa.Utils.IniFile.TerminalConfiguration.SaveCustomerOnTables)
            { return; }

            // Makes sure the row exists first, because the updates below change nothing on a
            // missing id.
            TouchTable(table);
            string sql = "";
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer)
            {
                // Customer key "0" is treated as no customer, so the description goes back to the
                // table number; a formatted name that comes out empty does the same. Example:
                // table 6 with key "0" gets the description "6".
                if (customerKeyId == "0")
                    customerName = table.ToString();
                else
                {
                    customerName = StringUtils.GetFormattedCustomerName(customerName);
                    if (String.IsNullOrEmpty(customerName))
                        customerName = table.ToString();
                }


                // Parameters carry the key, the name and the id, so quotes in a customer name do
                // not alter the SQL text.
                DbParameter[] parameters = new DbParameter[3];
                sql = @"
					update xconfigsalezonesareaobjects
					set
						customerKeyId = @p_customerKeyId,
						Description = @p_customerName
					where
						id = @p_tableId;";

                parameters[0] = _currentDb.CreateParameter("@p_customerKeyId", customerKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_customerName", customerName);
                parameters[2] = _currentDb.CreateParameter("@p_tableId", table);
                try
                {
                    _currentDb.ExecuteCommand(sql, parameters);

                    // The list is patched only after the update ran without an exception. A new
                    // entry carries just Id, CustomerKeyId and Description, while an existing
                    // entry has only its Description changed and keeps its old CustomerKeyId.
                    SaleZoneAreaObjectBE board = RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Where((o) => { return o.Id == table; }).FirstOrDefault();
                    if (board == null)
                    {
                        board = new SaleZoneAreaObjectBE();
                        board.Id = table;
                        board.CustomerKeyId = customerKeyId;
                        board.Description = customerName;
                        RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Add(board);
                    }
                    else
                    {
                        RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Where((o) => { return o.Id == table; }).FirstOrDefault().Description = customerName;
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            else
            {
                // Without table naming only the customer key changes, and the in-memory list is
                // not touched.
                DbParameter[] parameters = new DbParameter[2];
                sql = @"
					update xconfigsalezonesareaobjects
					set
						customerKeyId = @p_customerKeyId
					where
						id = @p_tableId;";

                parameters[0] = _currentDb.CreateParameter("@p_customerKeyId", customerKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_tableId", table);
                try
                {
                    _currentDb.ExecuteCommand(sql, parameters);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }
        #endregion
        #region << IsBoardInactive >>
        /// <summary>
        /// Reads the in-memory list only, so the answer is as current as the last load of
        /// GlobalListBoardsBD. A null list or an unknown id counts as active, and the first entry
        /// with the id decides.
        /// </summary>
        public bool IsBoardInactive(int boardNumber)
        {
            if (RalnoRa.Utils.GlobalVars.GlobalListBoardsBD == null)
                return false;
            for (int i = 0; i < RalnoRa.Utils.GlobalVars.GlobalListBoardsBD.Count; i++)
            {
                if (RalnoRa.Utils.GlobalVars.GlobalListBoardsBD[i].Id == boardNumber)
                {
                    return RalnoRa.Utils.GlobalVars.GlobalListBoardsBD[i].Inactive;
                }
            }
            return false;

        }
        #endregion
        #endregion
    }

}
