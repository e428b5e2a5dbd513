/*
 * Loads the series discount definitions flagged active into SeriesDiscountBE objects. It opens the
 * shared connection, reads each row and converts every column through its string form, then closes
 * the connection.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Data;
using RalnoRa.Data.Providers;

namespace DiscoCardVerification
{
    public class SeriesDiscountController
    {
        private Database database;

        public SeriesDiscountController(Database database)
        {
            this.database = database;
        }

        public List<SeriesDiscountBE> RetrieveSeriesDiscount(PreferencesBE preferences)
        {
            List<SeriesDiscountBE> listSeriesDiscountBE = new List<SeriesDiscountBE>();
            // This placeholder table is replaced by the query result, which is null if the query
            // failed.
            DataTable dataTable= new DataTable();
			try
			{
                database.OpenConnection();
                // Only active series are loaded; any failure is passed on to the caller.
                dataTable = database.GetDataTable("SELECT * FROM SeriesDiscount where Active=1");
                // A failed query and an empty result both produce an empty list.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        SeriesDiscountBE seriesDiscountBE = new SeriesDiscountBE();
                        // Each value goes through ToString before parsing, so a NULL column
                        // becomes "" and Convert.ToInt32 throws FormatException.
                        seriesDiscountBE.StartSerie = Convert.ToInt32(dataTable.Rows[i]["StartSerie"].ToString());
                        seriesDiscountBE.EndSerie = Convert.ToInt32(dataTable.Rows[i]["EndSerie"].ToString());
                        seriesDiscountBE.MinConsumption = decimal.Parse(dataTable.Rows[i]["MinConsumption"].ToString());
                        // Convert.ToBoolean on a string accepts only "True" or "False" in any
                        // letter case. A column rendered as "1" throws FormatException.
                        seriesDiscountBE.PrepaidCards = Convert.ToBoolean(dataTable.Rows[i]["PrepaidCards"].ToString());
                        // There is no range check, so an unknown number becomes an unnamed
                        // SeriesDiscountType value.
                        seriesDiscountBE.SerieType = (SeriesDiscountType)Convert.ToInt32(dataTable.Rows[i]["SerieType"].ToString());
                        seriesDiscountBE.EntryPrice = Convert.ToDecimal(dataTable.Rows[i]["EntryPrice"].ToString());

                        // Both branches store the parsed flag itself.
                        if (!Convert.ToBoolean(dataTable.Rows[i]["InitializedCardsOnly"].ToString()))
                            seriesDiscountBE.InitializedCardsOnly = false;
                        else
                            seriesDiscountBE.InitializedCardsOnly = true;

                        if (!Convert.ToBoolean(dataTable.Rows[i]["OpenTablesOnce"].ToString()))
                            seriesDiscountBE.OpenTablesOnce = false;
                        else
                            seriesDiscountBE.OpenTablesOnce = true;
                        listSeriesDiscountBE.Add(seriesDiscountBE);
                    }
                }
                database.CloseConnection();
			}
			catch (Exception exception)
			{
                // Rethrows with the original stack trace. The close above is then skipped, so the
                // connection is still open for the next OpenConnection.
                throw;
			}
            return listSeriesDiscountBE;
        }
    }
}
