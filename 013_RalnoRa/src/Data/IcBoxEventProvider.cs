/*
 * Reads and writes IcBox event rows in the IcBoxEventLog table for the terminal named by
 * IniFile.Terminal, through a DbUniversal connection fixed when the provider is built. Saving
 * always inserts a new row stamped with the local clock and the terminal. Reading returns that
 * terminal's rows ordered by the stamp, each mapped to an IcBoxEvent by GetFromDataRow. Deleting,
 * filling and getting by key are not supported and throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Utils;
using RalnoRa.PosDevices;

namespace RalnoRa.Data
{
    public class IcBoxEventProvider : IEntityProvider<IcBoxEvent>, IEntityProvider<IcBoxEvent, string>
    {
        /// <summary>
        /// Database used by every query. The parameterless constructor reads Db.CurrentDatabase
        /// once, so a later change to it does not affect an existing provider.
        /// </summary>
        DbUniversal _currentDb;

        public IcBoxEventProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public IcBoxEventProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Delete, Fill and Get all throw NotSupportedException, so callers can only append and
        /// list events.
        /// </summary>
        public bool Delete(IcBoxEvent Entity)
        {
            throw new NotSupportedException();
        }

        public void Fill(IcBoxEvent Entity)
        {
            throw new NotSupportedException();
        }

        public IcBoxEvent Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        public List<IcBoxEvent> GetAll()
        {
            IcBoxEvent icBoxEventRow;
            var result = new List<IcBoxEvent>();
            DataTable dt;
            // Rows of other terminals are excluded. OsDate is the local time Insert wrote, so
            // events come back in the order the clock saw them saved.
            var query = @"SELECT * from IcBoxEventLog where Terminal = @p_terminal ORDER BY OsDate";
            try
            {
                dt = _currentDb.GetDataTable(query, new IDbDataParameter[] { _currentDb.CreateParameter("@p_terminal", IniFile.Terminal) });

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    icBoxEventRow = GetFromDataRow(dr);
                    result.Add(icBoxEventRow);
                }
                return result;
            }
            catch (Exception ex)
            {
                // The error is logged before being passed on, so callers still see the failure.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Columns that are null or missing leave the entity's default. Present values are read as
        /// text and parsed, so an AnswerTime of 00:01:30 becomes a TimeSpan of 90 seconds.
        /// </summary>
        private IcBoxEvent GetFromDataRow(DataRow dr)
        {
            IcBoxEvent entity = new IcBoxEvent();
            if (!dr.IsNullOrNotExists("AnswerTime"))
                entity.AnswerTime = TimeSpan.Parse(dr["AnswerTime"].ToString());

            if (!dr.IsNullOrNotExists("ConnectionInfo"))
                entity.ConnectionInfo = (IcBoxConnectionInfo)Convert.ToInt32(dr["ConnectionInfo"].ToString());

            if (!dr.IsNullOrNotExists("ConnectionType"))
                entity.ConnectionType = (IcBoxConnectionType)Convert.ToInt32(dr["ConnectionType"].ToString());

            // Convert.ToDateTime on the text parses it with the current culture's date rules.
            if (!dr.IsNullOrNotExists("Date"))
                entity.Date = Convert.ToDateTime(dr["Date"].ToString());

            if (!dr.IsNullOrNotExists("Duration"))
                entity.Duration = TimeSpan.Parse(dr["Duration"].ToString());

            if (!dr.IsNullOrNotExists("LineID"))
                entity.LineID = dr["LineID"].ToString();

            if (!dr.IsNullOrNotExists("Number"))
                entity.Number = dr["Number"].ToString();

            return entity;
        }
        /// <summary>
        /// isNew is ignored and every call inserts a new row. The method returns true or rethrows
        /// after logging.
        /// </summary>
        public bool Save(IcBoxEvent Entity, bool isNew)
        {
            try
            {
                Insert(Entity);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return true;
        }
        private void Insert(IcBoxEvent entity)
        {
            DbParameter[] p = new DbParameter[9];
            const string command = @"INSERT INTO IcBoxEventLog
                                (AnswerTime, ConnectionInfo, ConnectionType, Date, Duration, LineID, Number, OsDate, Terminal ) 
                           VALUES
                                (@p_answerTime, @p_connectionInfo, @p_connectionType, @p_date, @p_duration, @p_lineID, @p_number, @p_osDate, @p_terminal)";

            try
            {
                p[0] = _currentDb.CreateParameter("@p_answerTime", entity.AnswerTime);
                p[1] = _currentDb.CreateParameter("@p_connectionInfo", entity.ConnectionInfo);
                p[2] = _currentDb.CreateParameter("@p_connectionType", entity.ConnectionType);
                p[3] = _currentDb.CreateParameter("@p_date", entity.Date);
                p[4] = _currentDb.CreateParameter("@p_duration", entity.Duration);
                p[5] = _currentDb.CreateParameter("@p_lineID", entity.LineID);
                p[6] = _currentDb.CreateParameter("@p_number", entity.Number);
                // OsDate and Terminal come from this machine, not from the entity, and GetAll
                // filters and sorts on them.
                p[7] = _currentDb.CreateParameter("@p_osDate", DateTime.Now);
                p[8] = _currentDb.CreateParameter("@p_terminal", IniFile.Terminal);

                _currentDb.ExecuteCommand(command, p);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
