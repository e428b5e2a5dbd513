using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Board (table) zones (table BoardZones): the ranges of board numbers of the sale areas.
    /// </summary>
    public class BoardZoneProvider
    {
        private readonly DbUniversal _currentDb;

        public BoardZoneProvider() : this(Db.CurrentDatabase)
        {
        }

        public BoardZoneProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>Every zone, by id.</summary>
        public List<BoardZoneBE> GetAll()
        {
            var zones = new List<BoardZoneBE>();
            DataTable table = _currentDb.GetDataTable("SELECT Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, Employees, UseAlternativeTax, Terminals, InitialUserOnly FROM BoardZones ORDER BY Id;");
            foreach (DataRow row in table.Rows)
            {
                zones.Add(new BoardZoneBE
                {
                    Id = row.GetValueOrFallback<int>("Id"),
                    Terminal = row.GetValueOrFallback<int>("Terminal"),
                    Description = row.GetValueOrFallback<string>("Description"),
                    InitialValue = row.GetValueOrFallback<int>("InitialValue"),
                    FinalValue = row.GetValueOrFallback<int>("FinalValue"),
                    ItemPrice = row.GetValueOrFallback<int>("ItemPrice"),
                    AuthorizedEmployees = row.GetValueOrFallback<string>("Employees"),
                    UseAlternativeTax = row.GetValueOrFallback<int>("UseAlternativeTax") != 0,
                    AuthorizedTerminals = row.GetValueOrFallback<string>("Terminals"),
                    InitialUserOnly = row.GetValueOrFallback<int>("InitialUserOnly") != 0
                });
            }
            return zones;
        }

        /// <summary>
        /// A new zone is inserted (the database gives its id), a known one updated.
        /// </summary>
        public int Save(BoardZoneBE zone, bool isNew)
        {
            int result = isNew ? _currentDb.BoardZoneInsert(zone) : _currentDb.BoardZoneUpdate(zone);
            zone.IsNew = false;
            return result;
        }

        public int Update(BoardZoneBE zone)
        {
            return Save(zone, false);
        }

        public int Delete(BoardZoneBE zone)
        {
            return _currentDb.BoardZoneDelete(zone);
        }

        /// <summary>
        /// The zones become exactly these: every stored zone is removed, then each is inserted.
        /// </summary>
        public void SaveBoardsZones(List<BoardZoneBE> zones)
        {
            _currentDb.ExecuteCommand("DELETE FROM BoardZones;");
            foreach (BoardZoneBE zone in zones)
            {
                Save(zone, true);
            }
        }

        /// <summary>
        /// Whether another employee holds a table (InitialUser set and not userId) of the zone
        /// whose range holds tableId; employeeId is that employee (the first one found, 0 when
        /// none). False when no zone holds the table.
        /// </summary>
        public bool HasTablesInUseByAnotherEmployee(int userId, int tableId, out int employeeId)
        {
            employeeId = 0;
            DataRow zone = _currentDb.GetDataRow("SELECT InitialValue, FinalValue FROM BoardZones WHERE @p_board BETWEEN InitialValue AND FinalValue ORDER BY Id LIMIT 1;",
                _currentDb.CreateParameter("@p_board", tableId));
            if (zone == null)
                return false;

            DataRow holder = _currentDb.GetDataRow("SELECT InitialUser FROM XConfigSaleZonesAreaObjects WHERE Id BETWEEN @p_first AND @p_last " +
                "AND InitialUser > 0 AND InitialUser <> @p_user ORDER BY Id LIMIT 1;",
                _currentDb.CreateParameter("@p_first", zone.GetValueOrFallback<int>("InitialValue")),
                _currentDb.CreateParameter("@p_last", zone.GetValueOrFallback<int>("FinalValue")),
                _currentDb.CreateParameter("@p_user", userId));
            if (holder == null)
                return false;

            employeeId = holder.GetValueOrFallback<int>("InitialUser");
            return true;
        }

        /// <summary>Whether a zone's range holds the board number.</summary>
        public bool VerifyIfExistInRange(int boardNumber)
        {
            return _currentDb.GetDataRow("SELECT Id FROM BoardZones WHERE @p_board BETWEEN InitialValue AND FinalValue LIMIT 1;",
                _currentDb.CreateParameter("@p_board", boardNumber)) != null;
        }
    }
}
