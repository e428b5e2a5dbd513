/*
 * Writes reservations into the SQLite Reservations table as part of SqliteDA, binding each field
 * of a ReservationBE to a named parameter and running the insert through ExecuteCommand.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Data;

    using RalnoRa.Entities;
    using RalnoRa.Utils;

    using Mono.Data.Sqlite;

    public partial class SqliteDA
    {
        /// <summary>
        /// Adds one reservation row and returns the result of ExecuteCommand unchanged; failures
        /// are logged and rethrown.
        /// </summary>
        public int ReservationInsert(ReservationBE item)
        {
            int iResult;
            SqliteParameter[] Parameters;
            string SqlText;
            Parameters = new SqliteParameter[7];

            // Entity names differ from column names here: TableNumber goes to TableId,
            // Observations to Obs and Customer to CustomerId, so a rename on either side has to be
            // matched in this method.
            SqlText = ""
                + "Insert into Reservations("
                + "    Date, StartHour, EndHour, TableId, NumberOfPersons, Obs, CustomerId"
                +")"
                    +"values("
                +"    @p_date, @p_startHour, @p_endHour, @p_tableId, @p_numberOfPersons, @p_obs, @p_customerId"
                +");";

            try
            {
                // Date, StartHour and EndHour are each bound as full DateTime values; nothing here
                // checks that the start comes before the end.
                Parameters[0] = new SqliteParameter("@p_date", DbType.DateTime);
                Parameters[0].Value = item.Date;
                Parameters[1] = new SqliteParameter("@p_startHour", DbType.DateTime);
                Parameters[1].Value = item.StartHour;
                Parameters[2] = new SqliteParameter("@p_endHour", DbType.DateTime);
                Parameters[2].Value = item.EndHour;
                Parameters[3] = new SqliteParameter("@p_tableId", DbType.Int32);
                Parameters[3].Value = item.TableNumber;
                Parameters[4] = new SqliteParameter("@p_numberOfPersons", DbType.Int32);
                Parameters[4].Value = item.NumberOfPersons;
                Parameters[5] = new SqliteParameter("@p_obs", DbType.String);
                Parameters[5].Value = item.Observations;
                Parameters[6] = new SqliteParameter("@p_customerId", DbType.Int32);
                Parameters[6].Value = item.Customer;

                iResult = this.ExecuteCommand(SqlText, Parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return iResult;
        }
    }
}
