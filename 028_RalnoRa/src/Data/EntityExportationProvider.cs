/*
 * Reads and writes two tables through the shared database connection. One table maps source keys
 * to export account codes; the other marks which sales documents were exported and when. Each
 * provider takes a DbUniversal in its constructor or falls back to Db.CurrentDatabase, connecting
 * that first if it is null. Table names come from the entity class names. Account mappings are
 * split into general rows, whose AccountType is one of seven fixed names, and all others; GetAll
 * returns the others and GetGeneral the general ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class EntityExportationProvider :IEntityProvider<EntityExportation>
    {
        /// <summary>
        /// The connection every query uses, set once by a constructor.
        /// </summary>
        private DbUniversal _currentDb;


        /// <summary>
        /// Connects the shared database on first use by loading the ini file, configuring and
        /// connecting, in that order, before taking Db.CurrentDatabase.
        /// </summary>
        public EntityExportationProvider()
        {
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load();
                Db.Configure();
                Db.Connect();
            }

            _currentDb = Db.CurrentDatabase;
        }
        public EntityExportationProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        public EntityExportation Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        public List<EntityExportation> GetAll()
        {
            DataTable lResult = new DataTable();

            // Excludes the seven names of ContaPlusAccountsEnum. In SQL a NULL AccountType fails
            // both this filter and the one in GetGeneral, so such rows come from neither method.
            string cmdText =
            @"select * from " + typeof(EntityExportation).Name + @"
                                Where 
                                       AccountType != 'GeneralCustomer'
                                AND    AccountType != 'GeneralSalesAccount'
                                AND    AccountType != 'GeneralSalesReturnAccount'
                                AND    AccountType != 'ServiceSaleAccount'
                                AND    AccountType != 'FreightSaleAccount'
                                AND    AccountType != 'TenderAccount'
                                AND    AccountType != 'SaleRetention';";


            lResult = _currentDb.GetDataTable(cmdText);
            List<EntityExportation> lsResult = new List<EntityExportation>();
            var item = new EntityExportation();

            // Columns are read through ToString, so a database null becomes an empty string.
            if (lResult.Rows.Count > 0)
            {
                for (int i = 0; i < lResult.Rows.Count; i++)
                {
                    item = new EntityExportation();
                    item.XDKey = lResult.Rows[i]["XDKey"].ToString();
                    item.ExportKey = lResult.Rows[i]["ExportKey"].ToString();
                    item.Type = lResult.Rows[i]["Type"].ToString();
                    item.AccountType = lResult.Rows[i]["AccountType"].ToString();
                    lsResult.Add(item);
                }
            }

            return lsResult;

        }
        public List<EntityExportation> GetGeneral()
        {
            DataTable lResult = new DataTable();

            // Selects exactly the seven names that GetAll excludes, so the two results do not
            // overlap.
            string cmdText =
            @"select * from " + typeof(EntityExportation).Name + @"
                                Where 
                                      AccountType = 'GeneralCustomer'
                                OR    AccountType = 'GeneralSalesAccount'
                                OR    AccountType = 'GeneralSalesReturnAccount'
                                OR    AccountType = 'ServiceSaleAccount'
                                OR    AccountType = 'FreightSaleAccount'
                                OR    AccountType = 'TenderAccount'
                                OR    AccountType = 'SaleRetention';";

            lResult = _currentDb.GetDataTable(cmdText);
            List<EntityExportation> lsResult = new List<EntityExportation>();
            var item = new EntityExportation();

            if (lResult.Rows.Count > 0)
            {
                for (int i = 0; i < lResult.Rows.Count; i++)
                {
                    item = new EntityExportation();
                    item.XDKey = lResult.Rows[i]["XDKey"].ToString();
                    item.ExportKey = lResult.Rows[i]["ExportKey"].ToString();
                    item.Type = lResult.Rows[i]["Type"].ToString();
                    item.AccountType = lResult.Rows[i]["AccountType"].ToString();
                    lsResult.Add(item);
                }
            }

            return lsResult;
        }

        /// <summary>
        /// Deletes the rows equal to the entity on all four columns, passed as parameters. Returns
        /// true once the command has run and false after a logged error.
        /// </summary>
        public bool Delete(EntityExportation Entity)
        {
            var lSqlParameters = new DbParameter[4];
            var cmdText = @"Delete from " + Entity.GetType().Name + @"
                                Where 
                                      XDKey = @p_xdkey
                                AND   ExportKey = @p_exportkey
                                AND   Type = @p_type
                                AND   AccountType = @p_accountType;";
            try
            {
                lSqlParameters[0] = _currentDb.CreateParameter("@p_xdkey", Entity.XDKey);
                lSqlParameters[1] = _currentDb.CreateParameter("@p_exportkey", Entity.ExportKey);
                lSqlParameters[2] = _currentDb.CreateParameter("@p_type", Entity.Type);
                lSqlParameters[3] = _currentDb.CreateParameter("@p_accountType", Entity.AccountType);
                _currentDb.ExecuteCommand(cmdText, lSqlParameters);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        /// <summary>
        /// Removes every row with one of the seven general account types and leaves the specific
        /// mappings.
        /// </summary>
        public bool DeleteGeneral()
        {
            var cmdText =
            @"Delete from EntityExportation
                                Where 
                                      AccountType = 'GeneralCustomer'
                                OR    AccountType = 'GeneralSalesAccount'
                                OR    AccountType = 'GeneralSalesReturnAccount'
                                OR    AccountType = 'ServiceSaleAccount'
                                OR    AccountType = 'FreightSaleAccount'
                                OR    AccountType = 'TenderAccount'
                                OR    AccountType = 'SaleRetention';";
            
            try
            {
                _currentDb.ExecuteCommand(cmdText);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts one mapping row whatever isNew is; errors are logged and give false.
        /// </summary>
        public bool Save(EntityExportation Entity, bool isNew)
        {
            var lSqlParameters = new DbParameter[4];
            var cmdText = @"insert into EntityExportation (XDKey,ExportKey,Type,AccountType) values(@p_xdkey, @p_exportkey, @p_type,@p_accounttype)";

            try
            {
                lSqlParameters[0] = _currentDb.CreateParameter("@p_xdkey", Entity.XDKey);
                lSqlParameters[1] = _currentDb.CreateParameter("@p_exportkey", Entity.ExportKey);
                lSqlParameters[2] = _currentDb.CreateParameter("@p_type", Entity.Type);
                lSqlParameters[3] = _currentDb.CreateParameter("@p_accounttype", Entity.AccountType);
                _currentDb.ExecuteCommand(cmdText, lSqlParameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void Fill(EntityExportation Entity)
        {
            throw new NotSupportedException();
        }
    }
    public class DocumentExportationProvider : IEntityProvider<DocumentExportation>
    {
        private DbUniversal _currentDb;


        /// <summary>
        /// Same lazy connection setup as EntityExportationProvider.
        /// </summary>
        public DocumentExportationProvider()
        {
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load();
                Db.Configure();
                Db.Connect();
            }

            _currentDb = Db.CurrentDatabase;
        }
        public DocumentExportationProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        public DocumentExportation Get(string KeyId)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// If no row is found or the date cannot be parsed, the error is logged and null is
        /// returned, so callers can tell a miss from a hit.
        /// </summary>
        public DocumentExportation Get(int Number, int SeriesId, int DocumentTypeId)
        {
            var lResult = new DocumentExportation();
            var lSqlParameters = new DbParameter[3];

            string cmdText = "select ExportationDate from " + typeof(DocumentExportation).Name + @"
                                Where 
                                       Number = @p_number
                                AND   DocumentTypeId = @p_type
                                AND   SeriesId = @p_series;";

            try
            {
                lSqlParameters[0] = _currentDb.CreateParameter("@p_number", Number);
                lSqlParameters[1] = _currentDb.CreateParameter("@p_type", DocumentTypeId);
                lSqlParameters[2] = _currentDb.CreateParameter("@p_series", SeriesId);

                // Reads the first column of the matching row; Convert.ToDateTime parses its string
                // form with the current culture.
                var result = _currentDb.GetDataRow(cmdText, lSqlParameters);
                lResult.DocumentTypeId = DocumentTypeId;
                lResult.SeriesId = SeriesId;
                lResult.Number = Number;
                lResult.ExportationDate = Convert.ToDateTime(result[0].ToString());
                return lResult;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public List<DocumentExportation> GetAll()
        {
           DataTable lResult = new DataTable();

            // Loads every exportation row; ExportAllDocumentsBetween scans this list to skip
            // documents already exported.
            lResult = _currentDb.GetDataTable("select * from "+ typeof(DocumentExportation).Name);
           List<DocumentExportation> lsResult = new List<DocumentExportation>();
           var item = new DocumentExportation();

           if (lResult.Rows.Count > 0)
           {
               for (int i = 0; i < lResult.Rows.Count; i++)
               {
                   item = new DocumentExportation();
                   // Values go through their string form, so a null column gives an empty string
                   // and Convert throws a FormatException that leaves GetAll.
                   item.DocumentTypeId = Convert.ToInt32(lResult.Rows[i]["DocumentTypeId"].ToString());
                   item.SeriesId = Convert.ToInt32(lResult.Rows[i]["SeriesId"].ToString());
                   item.Number = Convert.ToInt32(lResult.Rows[i]["Number"].ToString());
                   item.ExportationDate = Convert.ToDateTime(lResult.Rows[i]["ExportationDate"].ToString());
                   lsResult.Add(item);
               }
           }

           return lsResult;
        }
        /// <summary>
        /// Deletes the row keyed by type, series and number.
        /// </summary>
        public bool Delete(DocumentExportation Entity)
        {
            var lSqlParameters = new DbParameter[3];
            var cmdText = @"Delete from " + Entity.GetType().Name + @"
                                Where 
                                    DocumentTypeId = @p_type
                                AND   SeriesId = @p_series
                                AND   Number = @p_number;";
            try
            {
                lSqlParameters[0] = _currentDb.CreateParameter("@p_type", Entity.DocumentTypeId);
                lSqlParameters[1] = _currentDb.CreateParameter("@p_series", Entity.SeriesId);
                lSqlParameters[2] = _currentDb.CreateParameter("@p_number", Entity.Number);
                _currentDb.ExecuteCommand(cmdText, lSqlParameters);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        /// <summary>
        /// isNew picks either an insert of all four values or an update of ExportationDate for the
        /// row with that type, series and number. Both commands use the same four parameters. The
        /// date is the entity's own, which its constructor sets to the current time.
        /// </summary>
        public bool Save(DocumentExportation Entity,bool isNew)
        {
            var lSqlParameters = new DbParameter[4];
            var cmdText = @"insert into " + Entity.GetType().Name + @" (DocumentTypeId,SeriesId,Number,ExportationDate) values(@p_type, @p_series, @p_number,@p_exportationDate)";
            var cmdTextAlter = @"UPDATE " + typeof(DocumentExportation).Name + @"
                                SET ExportationDate = @p_exportationDate
                                WHERE 
                                       DocumentTypeId = @p_type
                                  AND  SeriesId = @p_series
                                  AND  Number = @p_number";

            try
            {
                lSqlParameters[0] = _currentDb.CreateParameter("@p_type", Entity.DocumentTypeId);
                lSqlParameters[1] = _currentDb.CreateParameter("@p_series", Entity.SeriesId);
                lSqlParameters[2] = _currentDb.CreateParameter("@p_number", Entity.Number);
                lSqlParameters[3] = _currentDb.CreateParameter("@p_exportationDate", Entity.ExportationDate);
                if(isNew)
                    _currentDb.ExecuteCommand(cmdText, lSqlParameters);
                else
                    _currentDb.ExecuteCommand(cmdTextAlter, lSqlParameters);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void Fill(DocumentExportation Entity)
        {
            throw new NotSupportedException();
        }
    }
}
