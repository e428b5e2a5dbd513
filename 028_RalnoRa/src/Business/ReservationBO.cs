/*
 * Reads and writes table reservations held in the Reservations table. Single-record operations go
 * straight to the static Db helpers, while GetAllReservations queries the table itself and maps
 * each row into a ReservationBE. GetInstance lazily creates one shared instance, but the public
 * constructor still allows others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ReservationBO
    {
        private static ReservationBO _instance;

        public ReservationBO()
        { }


        /// <summary>
        /// Builds the shared instance on first use; later calls get the same object.
        /// </summary>
        public static ReservationBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ReservationBO();
            }
            return _instance;
        }


        /// <summary>
        /// Returns whatever Db.ReservationInsert returns; update, delete and select likewise only
        /// forward to Db.
        /// </summary>
        public int DbInsert(ReservationBE reservation)
        {
            return Db.ReservationInsert(reservation);
        }

        public int DbUpdate(ReservationBE reservation)
        {
            return Db.ReservationUpdate(reservation);
        }

        public int DbDelete(ReservationBE reservation)
        {
            return Db.ReservationDelete(reservation);
        }

        public ReservationBE DbSelect(int reservation)
        {
            return Db.ReservationSelect(reservation);
        }


        /// <summary>
        /// Lists every reservation ordered by Id. It gives an empty list when no table comes back.
        /// When any step throws, such as a null Id or a date text that cannot be parsed, it logs
        /// the error and returns null.
        /// </summary>
        public List<ReservationBE> GetAllReservations()
        {

            try
            {
                DataTable dtRead = Db.CurrentDatabase.GetDataTable("select * from Reservations order by id;");
                List<ReservationBE> reservations = new List<ReservationBE>();
                if (dtRead != null)
                {
                    for (int i = 0; i < dtRead.Rows.Count; i++)
                    {
                        DataRow row = dtRead.Rows[i];
                        ReservationBE aux = new ReservationBE();
                        aux.Id = Convert.ToInt32(row["Id"]);
                        if (!row.IsNull("Date"))
                        {
                            // Date and both hours go through their string form and
                            // Convert.ToDateTime, which parses the text using the current culture.
                            aux.Date = Convert.ToDateTime(row["Date"].ToString());
                        }
                        if (!row.IsNull("StartHour"))
                        {
                            aux.StartHour = Convert.ToDateTime(row["StartHour"].ToString());
                        }
                        if (!row.IsNull("EndHour"))
                        {
                            aux.EndHour = Convert.ToDateTime(row["EndHour"].ToString());
                        }
                        // Column names differ from the entity properties: TableId fills
                        // TableNumber, Obs fills Observations and CustomerId fills Customer.
                        if (!row.IsNull("TableId"))
                        {
                            aux.TableNumber = Convert.ToInt32(row["TableId"]);
                        }
                        if (!row.IsNull("NumberOfPersons"))
                        {
                            aux.NumberOfPersons = Convert.ToInt32(row["NumberOfPersons"]);
                        }
                        if (!row.IsNull("Obs"))
                        {
                            aux.Observations = Convert.ToString(row["Obs"].ToString());
                        }
                        if (!row.IsNull("CustomerId"))
                        {
                            aux.Customer = Convert.ToInt32(row["CustomerId"].ToString());
                        }
                        reservations.Add(aux);
                    }
                    return reservations;
                }
                return reservations;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }
    }
}
