/*
 * Reads and writes terminal-to-licence links in the licenceusage table, where each row pairs a
 * licence number with a terminal number. The terminal is the key for Get, for Save's UPDATE and
 * for Delete, while GetAllForLicence and the two-argument Get also filter by licence. All
 * statements run on the DbUniversal captured at construction, with named parameters. Errors are
 * logged and rethrown, and a missing row or table comes back as null. LicenceManager builds a
 * fresh instance for each operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;



namespace RalnoRa.Data
{
    public class LicenceUsageProvider : IEntityProvider<LicenceUsage>
    {
        /// <summary>
        /// Connection for all statements, fixed when the provider is built.
        /// </summary>
        DbUniversal _currentDb;

        public LicenceUsageProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public LicenceUsageProvider(DbUniversal context)
        {
            _currentDb = context;
        }


        #region Methods

        /// <summary>
        /// Elimina de la base de datos el LicenceUsage.
        /// </summary>
        /// <returns>True si la operación fue correcta y false si no lo fue.</returns>
        public bool Delete(LicenceUsage Entity)
        {
            DbParameter[] dbParams = new DbParameter[1];
            string query = @"Delete from licenceusage
    Where 
        terminal = @p_terminal;";

            try
            {
                // Only Terminal is bound, so the rows for that terminal are removed whatever the
                // entity's LicenceNumber; the result is true whenever ExecuteCommand does not
                // throw.
                dbParams[0] = _currentDb.CreateParameter("@p_terminal", Entity.Terminal);

                _currentDb.ExecuteCommand(query, dbParams);

                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        public void Fill(LicenceUsage Entity)
        {
            // Unsupported interface member; always throws.
            throw new NotSupportedException();
        }


        public LicenceUsage Get(string KeyId)
        {
            // Lookups by terminal go through Get(int); this string overload from the interface
            // always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Obtiene un LicenceUsage.
        /// </summary>
        /// <returns>LicenceUsage de la base de datos.</returns>
        public LicenceUsage Get(int terminalNumber)
        {
            DbParameter[] dbParams = new DbParameter[1];
            string query = @"Select 
        licencenumber, 
        terminal
    From licenceusage
    Where
        terminal = @p_terminal;";

            try
            {
                dbParams[0] = _currentDb.CreateParameter("@p_terminal", terminalNumber);
                // Returns null when the terminal has no row; otherwise the licence number comes
                // from the row and the terminal from the argument.
                var dr = _currentDb.GetDataRow(query, dbParams);

                if (dr != null)
                {
                    var entity = new LicenceUsage();
                    entity.LicenceNumber = dr["licencenumber"].ToString();
                    entity.Terminal = terminalNumber;

                    return entity;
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
        /// Obtiene un LicenceUsage.
        /// </summary>
        /// <returns>LicenceUsage de la base de datos.</returns>
        public LicenceUsage Get(string licenceNumber, int terminalNumber)
        {
            DbParameter[] dbParams = new DbParameter[2];
            string query = @"Select 
        licencenumber, 
        terminal
    From licenceusage
    Where
        licencenumber = @p_lic
    And
        terminal = @p_terminal;";

            try
            {
                dbParams[0] = _currentDb.CreateParameter("@p_lic", licenceNumber);
                dbParams[1] = _currentDb.CreateParameter("@p_terminal", terminalNumber);
                // Works as an existence check for the exact pair: the returned entity is filled
                // from the arguments, not the row, so only whether it is null carries information.
                var dr = _currentDb.GetDataRow(query, dbParams);

                if (dr != null)
                {
                    var entity = new LicenceUsage();
                    entity.LicenceNumber = licenceNumber;
                    entity.Terminal = terminalNumber;

                    return entity;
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

        public List<LicenceUsage> GetAll()
        {
            try
            {
                DataTable data = _currentDb.GetDataTable(@" Select licencenumber, terminal From licenceusage;");

                List<LicenceUsage> result = new List<LicenceUsage>();

                if (data != null)
                {
                    LicenceUsage tmp;
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        tmp = new LicenceUsage();
                        tmp.LicenceNumber = data.Rows[i]["licencenumber"].ToString();
                        // Terminal is converted through its string form, so a NULL terminal gives
                        // "" and Convert.ToInt32 throws FormatException, which is logged and
                        // rethrown.
                        tmp.Terminal = Convert.ToInt32(data.Rows[i]["terminal"].ToString());
                        
                        result.Add(tmp);
                    }

                    return result;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }

        }


        /// <summary>
        /// Obtiene los LicenceUsage de una licencia.
        /// </summary>
        /// <returns>LicenceUsage de la base de datos.</returns>
        public List<LicenceUsage> GetAllForLicence(string licenceNumber)
        {
            try
            {
                DbParameter[] dbParams = new DbParameter[1];
                dbParams[0] = _currentDb.CreateParameter("@p_lic", licenceNumber);

                // Rows come sorted by terminal number, so a licence holding terminals 5, 2 and 9
                // yields them in the order 2, 5, 9.
                string query = @" Select licencenumber, terminal From licenceusage where licencenumber = @p_lic order by terminal;";

                var data = _currentDb.GetDataTable(query, dbParams);

                List<LicenceUsage> result = new List<LicenceUsage>();

                if (data != null)
                {
                    LicenceUsage tmp;
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        tmp = new LicenceUsage();
                        tmp.LicenceNumber = data.Rows[i]["licencenumber"].ToString();
                        tmp.Terminal = Convert.ToInt32(data.Rows[i]["terminal"].ToString());

                        result.Add(tmp);
                    }

                    return result;
                }
                else
                {
                    // null here means no table came back; a licence with no terminals gives an
                    // empty list.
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
        /// Guarda en la base de datos los datos del LicenceUsage.
        /// </summary>
        /// <returns>True si la operación fue correcta y false si no lo fue.</returns>
        public bool Save(LicenceUsage Entity, bool isNew)
        {

            // isNew chooses INSERT or UPDATE, so the caller must know whether the terminal already
            // has a row, as AssignTerminal finds out with Get(int).
            if (isNew)
            {
                DbParameter[] dbParams = new DbParameter[2];
                string query = @"Insert into licenceusage(
    licencenumber, 
    terminal)
VALUES(
    @p_lic, 
    @p_terminal); ";

                try
                {
                    dbParams[0] = _currentDb.CreateParameter("@p_lic", Entity.LicenceNumber);
                    dbParams[1] = _currentDb.CreateParameter("@p_terminal", Entity.Terminal);


                    _currentDb.ExecuteCommand(query, dbParams);

                    return true;
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    throw ex;
                }
            }
            else
            {
                DbParameter[] dbParams = new DbParameter[2];
                // The update moves the terminal's row to another licence; it cannot change the
                // terminal, because the terminal is the match key.
                string query = @"Update licenceusage
    Set         licencenumber = @p_lic
     Where         terminal = @p_terminal;";

                try
                {
                    dbParams[0] = _currentDb.CreateParameter("@p_lic", Entity.LicenceNumber);
                    dbParams[1] = _currentDb.CreateParameter("@p_terminal", Entity.Terminal);

                    _currentDb.ExecuteCommand(query, dbParams);

                    return true;
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    throw ex;
                }
            }

        }

        #endregion
    }
}
