using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The record of the drawer openings made at the POS without a sale (the drawer function):
    /// who opened it, at which terminal, on which session day and when (DrawerControl). The close
    /// reports count them per user (DayCloseManager.GetDrawerAccesses).
    /// </summary>
    public class DrawerControlProvider
    {
        private readonly DbUniversal _currentDb;

        public DrawerControlProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DrawerControlProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Records that the user opened the drawer at the terminal on the session day (and time);
        /// the machine's clock gives OsDate.
        /// </summary>
        public bool PerformDrawerOpen(int terminalId, int userId, DateTime sessionDate)
        {
            return Insert(new DrawerControlBE { TerminalId = terminalId, UserId = userId, SessionDate = sessionDate, OsDate = DateTime.Now });
        }

        public bool Insert(DrawerControlBE drawerControl)
        {
            try
            {
                int rows = _currentDb.ExecuteCommand(
                    "INSERT INTO DrawerControl (TerminalId, UserId, SessionDate, OsDate) VALUES (@p_terminalId, @p_userId, @p_sessionDate, @p_osDate);",
                    _currentDb.CreateParameter("@p_terminalId", drawerControl.TerminalId),
                    _currentDb.CreateParameter("@p_userId", drawerControl.UserId),
                    _currentDb.CreateParameter("@p_sessionDate", drawerControl.SessionDate),
                    _currentDb.CreateParameter("@p_osDate", drawerControl.OsDate));
                return rows > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// The openings of the session day, in the order they were made.
        /// </summary>
        public List<DrawerControlBE> GetBySessionDate(DateTime sessionDate)
        {
            var list = new List<DrawerControlBE>();
            DataTable table = _currentDb.GetDataTable(
                "SELECT Id, TerminalId, UserId, SessionDate, OsDate FROM DrawerControl WHERE date(SessionDate) = date(@p_day) ORDER BY OsDate, Id;",
                _currentDb.CreateParameter("@p_day", sessionDate.ToString("yyyy-MM-dd")));
            if (table == null)
                return list;

            foreach (DataRow row in table.Rows)
            {
                list.Add(new DrawerControlBE
                {
                    Id = Convert.ToInt32(row["Id"]),
                    TerminalId = Convert.ToInt32(row["TerminalId"]),
                    UserId = Convert.ToInt32(row["UserId"]),
                    SessionDate = row["SessionDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["SessionDate"]),
                    OsDate = row["OsDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["OsDate"])
                });
            }
            return list;
        }
    }
}
