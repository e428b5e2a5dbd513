/*
 * Builds the per-series card count and income list for the selected session day.
 * RetrieveSeriesOnlineIncomeList picks the live card table when MainController's SessionDate
 * equals CurrentSessionDate, and the history table otherwise. It then turns the returned rows into
 * SeriesStruct values. RetrieveSeriesOnlineIncomeDatatable opens the shared Database, runs an
 * inline query on SQLite or reads zenvevel_totalbyseries on other engines, and closes the
 * connection again.
 */
namespace VelteNex
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Controller responsible to realize all actions for the series online income.
    /// </summary>
    public class SeriesOnlineIncomeController
    {

        /// <summary>
        /// The Main controller.
        /// </summary>
        private MainController controller;

        public SeriesOnlineIncomeController(MainController controller)
        {
            this.controller = controller;
        }

        public List<SeriesStruct> RetrieveSeriesOnlineIncomeList()
        {
            List<SeriesStruct> seriesStructList = new List<SeriesStruct>();

            DataTable seriesOnlineIncomeDatatable = new DataTable();

            if (controller.SessionDate != controller.CurrentSessionDate )
            {
                seriesOnlineIncomeDatatable = this.RetrieveSeriesOnlineIncomeDatatable("xconfigsalezonesareaobjectshistory");
            }
            else
            {
                seriesOnlineIncomeDatatable = this.RetrieveSeriesOnlineIncomeDatatable("xconfigsalezonesareaobjects");
            }

            if (seriesOnlineIncomeDatatable != null)
            {
                for (int i = 0; i < seriesOnlineIncomeDatatable.Rows.Count; i++)
                {
                    // Columns are read by position: 0 is the name, 1 the card count and 2 the
                    // total. An empty total becomes 0.00, and the result is rounded to two places,
                    // so 7.126 becomes 7.13.
                    seriesStructList.Add(new SeriesStruct()
                    {
                        SerieName = seriesOnlineIncomeDatatable.Rows[i][0].ToString(),
                        TotalCount =
                            Convert.ToInt32(seriesOnlineIncomeDatatable.Rows[i][1].ToString()),
                        Total =
                            Math.Round(
                                Convert.ToDecimal(seriesOnlineIncomeDatatable.Rows[i][2].ToString().Equals("")
                                    ? "0.00"
                                    : seriesOnlineIncomeDatatable.Rows[i][2].ToString()), 2),
                    });
                }
            }

            return seriesStructList;
        }

        /// <summary>
        /// xcardDataTable is inserted into the SQL text as the table name;
        /// RetrieveSeriesOnlineIncomeList passes one of two fixed names.
        /// </summary>
        public DataTable RetrieveSeriesOnlineIncomeDatatable(string xcardDataTable)
        {
            Database db = controller.Database;
            db.OpenConnection();
            DataTable onlineSeries;

            // Only the history table holds several session days, so only it gets the date filter;
            // the live table is read without one.
            string sessionDate = (xcardDataTable.Equals("xconfigsalezonesareaobjectshistory"))
                ? " AND date(XC.SessionDate) = date('" + controller.SessionDate.ToString("yyyy-MM-dd") + "')"
                : "";

            string query = "";
            // The exact runtime type is compared, so a subclass of SQLite would take the
            // view-based branch.
            if (db.GetType().Equals(typeof(SQLite)))
            {
                //Get Series Online            
                query = "SELECT " +
                        "    SD.Name AS SerieName, " +
                        "    ifnull(Count(DISTINCT XC.Id), 0) AS SerieCards, " +
                        "    (ifnull(SUM(DH.Total), 0)) As SerieTotal " +
                        "FROM " + xcardDataTable + " AS XC " + 
                        "INNER JOIN seriesdiscount as SD " +
                        "        ON XC.Id >= SD.StartSerie " +
                        "       AND XC.Id <= SD.EndSerie " + @"
					left join (
						select 
							SaleZoneAreaObjectId,
							Total 
							from documentsheaders
							left join XconfigDocumentsTypes on
								documentsheaders.DocumentTypeId = XConfigDocumentsTypes.id		
							where
								date(CreationDate) = date('" + controller.SessionDate.ToString("yyyy-MM-dd") + @"') and
								XConfigDocumentsTypes.CashierFlow = 1
							<<UNION>>
								) DH on
					XC.Id = DH.SaleZoneAreaObjectId
					WHERE XC.Status IN (1,2,3,4) " +
                        sessionDate +
                        " GROUP BY SD.Id";

                // For the live table, the placeholder becomes a union that adds TmpDocumentsTables
                // rows to the day's CashierFlow 1 documents. For a past day, only those documents
                // are summed.
                if (xcardDataTable.Equals("xconfigsalezonesareaobjectshistory"))
                {
                    query = query.Replace("<<UNION>>", "");
                }
                else
                {
                    query = query.Replace("<<UNION>>", @"union all
			                            select
			                            SaleZoneAreaObjectId,
			                            Total
			                            from TmpDocumentsTables");
                }
            }
            else
            {
                // On other engines the table argument is not used. zenvevel_totalbyseries already
                // combines the live and history card sources, and here it is filtered by
                // SessionDate.
                query = @"select 
								Name as SerieName, CardCount as SerieCards, Total as SerieTotal 
								from zenvevel_totalbyseries
								where date(SessionDate) = date('" + controller.SessionDate.ToString("yyyy-MM-dd") + "');";
            }

            Console.WriteLine("Series Online ---------------------------------------------------------------------------");
            Console.WriteLine(query);
            Console.WriteLine();
            Console.WriteLine("Series Online ---------------------------------------------------------------------------");

            onlineSeries = db.GetDataTable(query);

            db.CloseConnection();

            return onlineSeries;
        }

        /// <summary>
        /// Series struct.
        /// </summary>
        public struct SeriesStruct
        {
            public string SerieName { get; set; }
            /// <summary>
            /// Distinct card count on SQLite, or the summed CardCount of the view on other engines.
            /// </summary>
            public int TotalCount { get; set; }
            public decimal Total { get; set; }
        }
    }
}
