using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Table reservations (table Reservations).
    /// </summary>
    public class ReservationProvider
    {
        private readonly DbUniversal _currentDb;

        public ReservationProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public ReservationProvider() : this(Db.CurrentDatabase)
        {
        }

        /// <summary>The reservations of a day.</summary>
        public List<ReservationBE> GetAll(DateTime date)
        {
            return Read(_currentDb.GetDataTable(
                    "SELECT Id, Date, StartHour, EndHour, TableId, NumberOfPersons, Obs, CustomerId FROM Reservations WHERE Date >= @p_day AND Date < @p_nextDay ORDER BY StartHour;",
                    _currentDb.CreateParameter("@p_day", date.Date), _currentDb.CreateParameter("@p_nextDay", date.Date.AddDays(1))));
        }

        /// <summary>Every reservation, by day and start.</summary>
        public List<ReservationBE> GetAll()
        {
            return Read(_currentDb.GetDataTable(
                "SELECT Id, Date, StartHour, EndHour, TableId, NumberOfPersons, Obs, CustomerId FROM Reservations ORDER BY Date, StartHour;"));
        }

        public bool Delete(ReservationBE reservation)
        {
            return reservation != null && _currentDb.ReservationDelete(reservation) >= 0;
        }

        private static List<ReservationBE> Read(DataTable table)
        {
            if (table == null)
            {
                return new List<ReservationBE>();
            }

            return table.Rows.Cast<DataRow>().Select(r => new ReservationBE
                {
                    Id = r.GetValueOrFallback<int>("Id"),
                    Date = r.GetValueOrFallback<DateTime>("Date"),
                    StartHour = r.GetValueOrFallback<DateTime>("StartHour"),
                    EndHour = r.GetValueOrFallback<DateTime>("EndHour"),
                    TableNumber = r.GetValueOrFallback<int>("TableId"),
                    NumberOfPersons = r.GetValueOrFallback<int>("NumberOfPersons"),
                    Observations = r.GetValueOrFallback<string>("Obs"),
                    Customer = r.GetValueOrFallback<int>("CustomerId")
                }).ToList();
        }

        public bool Save(ReservationBE reservation, bool isNew)
        {
            return (isNew ? _currentDb.ReservationInsert(reservation) : _currentDb.ReservationUpdate(reservation)) >= 0;
        }
    }
}
