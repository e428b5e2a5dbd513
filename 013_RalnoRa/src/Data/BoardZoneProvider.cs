using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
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
            DataTable table = _currentDb.GetDataTable("SELECT Id, Terminal, Description, InitialValue, FinalValue, ItemPrice, Employees, UseAlternativeTax, Terminals FROM BoardZones ORDER BY Id;");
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
                    AuthorizedTerminals = row.GetValueOrFallback<string>("Terminals")
                });
            }
            return zones;
        }

        /// <summary>Whether a zone's range holds the board number.</summary>
        public bool VerifyIfExistInRange(int boardNumber)
        {
            return _currentDb.GetDataRow("SELECT Id FROM BoardZones WHERE @p_board BETWEEN InitialValue AND FinalValue LIMIT 1;",
                _currentDb.CreateParameter("@p_board", boardNumber)) != null;
        }
    }
}
