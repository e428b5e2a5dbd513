/*
 * Builds one SQLite report query per ReportType, runs it and returns the rows as a DataTable.
 * GetReportInfo turns InicialDate and FinalDate into day and time-of-day strings and splices them
 * into the SQL text chosen by the switch, together with any caller filter values. Many queries
 * combine the regular and manual document tables with UNION ALL, sign amounts by the document
 * type's CashierFlow, and keep only the Sales document type. A <<CERTIFICATIONNUMBER>> marker left
 * in the text is replaced by ApplyCertificationCriteria with a series condition from the terminal
 * configuration. ToSqlIntegerList and ToSqlNumber turn caller strings into numeric SQL literals.
 * For one report a preparatory script rebuilds two helper tables before the main query runs.
 */
using System;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Globalization;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;



namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Returns the rows of the report chosen by reptype. InicialDate and FinalDate give a day
        /// range plus a time-of-day window, and most cases filter one date column on both.
        /// filterParameters is read by index only in some cases: TotalItemsByItemGroup uses entries
        /// 0 to 6, AgeBalances uses 0 to 2, and CustomerTotalSummary, TotalByPaymentType,
        /// CustomerDetailedBalance and TotalUserCommission use entry 0. Those cases need the array
        /// to be at least that long, or an IndexOutOfRangeException is thrown before any SQL runs.
        /// reportQuery receives the final SQL text. A report type with no case throws.
        /// </summary>
        public DataTable GetReportInfo(ReportType reptype,
                                    DateTime InicialDate,
                                    DateTime FinalDate,
                                    out string reportQuery,
                                    params string[] filterParameters)
        {
            // Every DocType.DocumentType comparison below casts this value to int. It is never
            // reassigned, so those comparisons always target the Sales value. TotalByPaymentType
            // is the one query that also admits rows whose type has InvoiceType 'RE'.
            EDocumentType range = EDocumentType.Sales;
            // SQL holds the query whose rows are returned, and it is also the text handed back
            // through reportQuery.
            string SQL = "";
            // SQL2 holds an optional script that runs before SQL. Only PLUTotalByBar fills it. The
            // execution step skips it when it is empty or blank.
            string SQL2 = "";

            // The yyyy-MM-dd form is text that SQLite's DATE() parses, and it sorts in calendar
            // order. The DATE(column) >= DATE('...') tests below rely on both.
            string InicialDateDay = InicialDate.ToString("yyyy-MM-dd");
            string FinalDateDay = FinalDate.ToString("yyyy-MM-dd");

            // These time strings feed SQLite TIME(). In a .NET custom format the ':' stands for
            // the current culture's time separator, so the text matches HH:mm:ss only where that
            // separator is a colon.
            string InicialDateHour = InicialDate.ToString("HH:mm:ss");
            string FinalDateHour = FinalDate.ToString("HH:mm:ss");

            // These two values let one SQL shape serve both same-day and overnight windows. Each
            // time filter below reads: (time between start and FinalTimeTillMidNight) OR (time
            // between InicialTimeOfNewDay and end).
            string FinalTimeTillMidNight = "";
            string InicialTimeOfNewDay = "";

            // Compares hour, then minute, then second, ignoring milliseconds, to see whether the
            // start time of day is later than the end time. That is a window that crosses
            // midnight. Example: 22:00:00 to 04:00:00 takes this branch. A record at 23:30 then
            // matches the first half of the OR, one at 03:00 matches the second half, and one at
            // 12:00 matches neither.
            if ((InicialDate.Hour > FinalDate.Hour) || ((InicialDate.Hour == FinalDate.Hour) && (InicialDate.Minute > FinalDate.Minute)) || ((InicialDate.Hour == FinalDate.Hour) && (InicialDate.Minute == FinalDate.Minute) && (InicialDate.Second > FinalDate.Second)))
            {
                // Overnight window: the first half covers the start time up to the last second of
                // the day, and the second half covers midnight up to the end time.
                FinalTimeTillMidNight = "23:59:59";
                InicialTimeOfNewDay = "00:00:00";
            }
            else
            {
                // Same-day window: both halves of the OR test the same start..end interval.
                // Example: 09:00:00 to 17:00:00 keeps a record at 12:00 and drops one at 18:30.
                // Equal start and end times keep only records at exactly that second. The time
                // test applies on every day of the date range, not just on the first and last day.
                FinalTimeTillMidNight = FinalDateHour;
                InicialTimeOfNewDay = InicialDateHour;
            }

            // Month and year come from InicialDate only, whatever FinalDate is. They are used by
            // AverageConsumptionByHead, PLUTotalByMonth, PLUTotalByYear and BalanceSheet,
            // formatted as two-digit and four-digit text to match SQLite strftime output.
            string InternalConsumptionMonth = InicialDate.ToString("MM");
            string InternalConsumptionYear = InicialDate.ToString("yyyy");

            // Each case assigns SQL, and for PLUTotalByBar also SQL2, then breaks; execution is
            // shared after the switch. A text holding <<CERTIFICATIONNUMBER>> must pass through
            // ApplyCertificationCriteria, because the marker itself is not valid SQL. Headers or
            // lines whose DocumentTypeId finds no XConfigDocumentsTypes row get NULL from the LEFT
            // JOIN, so any WHERE test on DocType.DocumentType drops them.
            switch (reptype)
            {
                case ReportType.AverageCapacityTable:
                    #region AverageCapacityTable
                    // The inner part unions regular and manual headers, counting a header with 0
                    // persons as 1 and forcing Total to REAL. Per table (SaleZoneAreaObjectId) it
                    // sums persons and CashierFlow-signed totals of headers created in the window.
                    // The outer select gives Average = ROUND(Total / Capacity, 2). Example: table
                    // 5 with headers of 0 and 3 persons totalling 40.00 and 20.00 gives Capacity 1
                    // + 3 = 4, Total 60.00 and Average 15.00. Because Total is REAL, the division
                    // is not SQLite integer division.
                    SQL = "SELECT View1.SaleZoneAreaObjectId AS TableId, " +
                        "       View1.Notacao AS Capacity, " +
                        "       View1.Total AS Total, " +
                        "       (ROUND(View1.Total / View1.Notacao ,2)) as Average " +
                        "  FROM " +
                        "  ( SELECT DHM.SaleZoneAreaObjectId as SaleZoneAreaObjectId, " +
                        "       sum( DHM.NumberPersons ) as Notacao, " +
                        "       sum( CASE \n " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( DHM.Total ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.Total )  ) " +
                        "            ELSE 0.000000 " +
                        "            END ) AS Total " +
                        "  FROM (" +
                        "     SELECT SaleZoneAreaObjectId," +
                        "           (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END )as NumberPersons," +
                        "           ( ROUND( Total, 2 ) + 0.000000) as Total," +
                        "           CreationDate," +
                        "           DocumentTypeId," +
                        "           SerieId" +
                        "      FROM DocumentsHeaders As dh" +
                        "    UNION ALL" +
                        "    SELECT SaleZoneAreaObjectId," +
                        "           (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END )as NumberPersons," +
                        "           ( ROUND( Total, 2 ) + 0.000000) as Total," +
                        "           CreationDate," +
                        "           DocumentTypeId," +
                        "           SerieId" +
                        "      FROM DocHeadersManual AS DM " +
                        " ) " +
                        " AS DHM LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "          ON DocType.Id = DHM.DocumentTypeId LEFT JOIN XConfigDocumentsSeries " +
                        "          ON XConfigDocumentsSeries.Id = DHM.SerieId " +
                        " WHERE " +
                        "  (" +
                        "	(DATE(DHM.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(DHM.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                        "	AND " +
                        "	(" +
                        "		TIME(DHM.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(DHM.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                        "		OR" +
                        "		TIME(DHM.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DHM.CreationDate) <= TIME('" + FinalDateHour + "')" +
                        "	)" +
                        " )" +
                        "       AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                        " GROUP BY DHM.SaleZoneAreaObjectId " +
                        " ) AS View1; ";
                    // The condition this may add names xconfigdocumentsseries. This query joins
                    // XConfigDocumentsSeries, and SQLite matches table names without regard to
                    // case.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.AverageConsumptionByHead:
                    #region AverageConsumptionByHead
                    // Covers every month of InicialDate's year, with no day or time window.
                    // Headers are grouped by year and month, summing persons (0 counted as 1) and
                    // CashierFlow-signed totals. Average = ROUND(IFNULL(Total / Peoples, 0), 2),
                    // so a NULL quotient shows as 0. Example: a month with headers of 2, 0 and 4
                    // persons totalling 70.00 gives Peoples 7 and Average 10.00. Year and Month
                    // are strftime text, for example '03' for the month.
                    SQL = "SELECT     View2.Year AS Year," +
                    "     View2.Month AS Month," +
                    "     View2.Peoples AS Peoples," +
                    "     View2.Total AS Total," +
                    "     ROUND(IFNULL((View2.Total / View2.Peoples),0),2) AS Average" +
                    " FROM" +
                    "   ( " +
                    " SELECT strftime( '%Y', CreationDate ) AS Year," +
                    "         strftime( '%m', CreationDate ) AS Month," +
                    "         sum( NumberPersons ) AS Peoples," +
                    "         sum( CASE " +
                    "              WHEN Doctype.CashierFlow = 1 THEN( DHM.Total + 0.000000 ) " +
                    "              WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.Total + 0.000000 )  ) " +
                    "               ELSE 0.000000" +
                    "          END ) " +
                    " AS Total    FROM (     SELECT CreationDate," +
                    "             (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END )as NumberPersons," +
                    "             ( ROUND( Total, 2 ) + 0.000000) as Total," +
                    "             DocumentTypeId," +
                    "             SerieId       FROM DocumentsHeaders AS dh      UNION ALL      SELECT CreationDate," +
                    "             (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END )as NumberPersons," +
                    "             ( ROUND( Total, 2 ) + 0.000000) as Total," +
                    "             DocumentTypeId," +
                    "             SerieId       FROM DocHeadersManual AS DM  )   AS DHM" +
                    "         LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "                ON DocType.Id = DocumentTypeId " +
                    " LEFT JOIN XConfigDocumentsSeries          " +
                    "          ON XConfigDocumentsSeries.Id = DHM.SerieId " +
                    "  WHERE ( strftime( '%Y', CreationDate ) = '" + InternalConsumptionYear + "' )" +
                    "   AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY strftime( '%Y', CreationDate )," +
                    "         strftime( '%m', CreationDate ) ) AS View2; ";
                    // The marker sits just after the DocumentType test inside the inner query, so
                    // the series condition limits which headers are grouped, not the outer
                    // division.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.CustomerBalance:
                    #region CustomerBalance
                    // Per customer key, a debit ('D') counts negative and a credit ('C') positive.
                    // Each movement is rounded to cents, the sum is rounded again, and any other
                    // Type adds 0. Example: D 30.00 and C 50.00 give a Balance of 20.00. There is
                    // no date window, document-type filter or certification marker, so the whole
                    // CheckingAccountCustomers table is read. CustomerName is not grouped, so
                    // SQLite takes it from one row of each group.
                    SQL = "SELECT customerKeyId," +
                    "        CustomerName," +
                    "        ROUND(SUM( CASE" +
                    "                WHEN Type = 'D' THEN ( ROUND( ( Total * -1), 2 )) " +
                    "                WHEN Type = 'C' THEN ( ROUND( Total, 2 ) ) " +
                    "                ELSE 0.000000" +
                    "        END ),2) AS Balance" +
                    "   FROM CheckingAccountCustomers" +
                    "  GROUP BY CustomerKeyId;";
                    #endregion
                    break;
                case ReportType.PLUTotalByBar:
                    #region PLUTotalByBar

                    // Reads TotPLUBarView1 and AllBars, which SQL2 fills just before this query
                    // runs. Items are joined to their copied lines and each line's bar. WHERE
                    // Bares.Bar <> 0 drops lines on bar 0 and items without lines, since a NULL
                    // bar fails the test. Each quantity column is an independent CASE.
                    // OfferQuantity takes IsOffer = 1, SignedQuantity takes DiscountValue = 100,
                    // InternalConsumptionQuantity takes IsInternal = 1, and Quantity takes lines
                    // that are neither an offer nor 100% discount. A line can appear in several
                    // columns. Totals split into InternalConsumptionTotal and Total by IsInternal.
                    SQL = "SELECT " +
                        "    myDocs.Id," +
                        "    Number, " +
                        "    SerieId, " +
                        "    DocumentTypeId, " +
                        "    Items.KeyId AS ItemKeyId, " +
                        "    IFNULL(Bares.Bar,0) as Bar, " +
                        "    IFNULL(myDocs.ItemDescription, Items.Description) as ItemDescription, " +
                        "    ROUND(CASE WHEN IsOffer = 1 THEN myDocs.Quantity ELSE 0.000 END,3) as OfferQuantity,  " +
						"	 ROUND(CASE WHEN myDocs.DiscountValue = 100 THEN myDocs.Quantity ELSE 0.000 END ,3) as SignedQuantity,   " +
						"	 ROUND(CASE WHEN IsInternal = 1 THEN myDocs.Quantity ELSE 0.000 END, 3) as InternalConsumptionQuantity,  " +
						"	 ROUND(CASE WHEN( IFNULL( IsOffer, 0 ) = 0 AND myDocs.DiscountValue <> 100 ) THEN myDocs.Quantity ELSE 0.000 END,3) as Quantity,  " +
						"	 ROUND(CASE WHEN IsInternal = 1 THEN ( myDocs.TotalAmount) ELSE 0.00 END, 2) AS InternalConsumptionTotal,  " +
						"	 ROUND(CASE WHEN IsInternal = 0 THEN ( myDocs.TotalAmount) ELSE 0.00 END, 2) AS Total  " +
                        " FROM Items  " +
                        "  LEFT JOIN TotPLUBarView1 AS myDocs" +
						"		ON Items.KeyId = myDocs.ItemKeyId " +
						"  LEFT JOIN AllBars as Bares" +
						"		ON myDocs.Bar = Bares.Bar" +
						" WHERE Bares.Bar <> 0 ";

                    // Preparatory script, run before SQL. It drops and recreates TotPLUBarView1 so
                    // each run starts empty with this schema. It then copies in regular and manual
                    // body lines closed in the window for sales types. Each amount is signed by
                    // StockFlow: 2 keeps the value, 1 negates it, and anything else gives 0.
                    // Example: Quantity 3 on a StockFlow 1 type is stored as -3. IsInternal is the
                    // InternalConsumption flag of the seriesdiscount row whose
                    // StartSerie..EndSerie range holds the line's SaleZoneAreaObjectId, or 0 when
                    // none does. A NULL bar becomes 0. AllBars is then created if absent, emptied
                    // and refilled with the distinct bars of DocumentsBodys.
                    SQL2 = "DROP TABLE IF EXISTS TotPLUBarView1; CREATE TABLE IF NOT EXISTS TotPLUBarView1 (" +
                        "     Id integer NOT NULL," +
                        "     Number integer NOT NULL," +
                        "     SerieId integer NOT NULL," +
                        "     DocumentTypeId integer NOT NULL," +
                        "     ItemKeyId VARCHAR(255)," +
                        "     ItemDescription VARCHAR(255)," +
                        "     DiscountValue DECIMAL(13 , 6 )," +
                        "     Quantity DECIMAL(13 , 6)," +
                        "     Total DECIMAL(13 , 6 )," +
                        "     TotalAmount DECIMAL(13 , 6 )," +
                        "     Bar INT," +
                        "     Date DateTime," +
                        "     IsOffer boolean," +
                        "     IsInternal boolean" +
                        "  );" +
                        " INSERT INTO TotPLUBarView1 (Id,Number,SerieId,DocumentTypeId,ItemKeyId,ItemDescription,DiscountValue,Quantity,Total,TotalAmount,Bar,Date,IsOffer, IsInternal) " +
                     "SELECT " +
                     "   View1.Id," +
                     "    Number, " +
                     "    SerieId, " +
                     "    DocumentTypeId, " +
                     "    ItemKeyId, " +
                     "      ItemDescription, " +
                     "      ( CASE " +
                     "         WHEN Doctype.StockFlow = 2 THEN( DiscountValue ) " +
                     "         WHEN Doctype.StockFlow = 1 THEN( -1  * DiscountValue ) " +
                     "         ELSE 0.000 " +
                     "     END )  AS DiscountValue, " +
                     "     ( CASE " +
                     "         WHEN Doctype.StockFlow = 2 THEN( Quantity + 0.000000 ) " +
                     "         WHEN Doctype.StockFlow = 1 THEN( -1  * Quantity + 0.000000 ) " +
                     "         ELSE 0.0000 " +
                     "     END ) Quantity, " +
                     "      ( CASE " +
                     "         WHEN Doctype.StockFlow = 2 THEN( Total + 0.000000 ) " +
                     "         WHEN Doctype.StockFlow = 1 THEN( -1  * Total + 0.000000 ) " +
                     "         ELSE 0.000 " +
                     "     END )  AS Total, " +
                     "     ( CASE " +
                     "         WHEN Doctype.StockFlow = 2 THEN( TotalAmount + 0.000000 ) " +
                     "         WHEN Doctype.StockFlow = 1 THEN( -1  * TotalAmount + 0.000000 ) " +
                     "         ELSE 0.000 " +
                     "     END )  AS TotalAmount, " +
                     "     Bar, " +
                     "      Date(CloseDate) as Date, " +
                     "	 IsOffer," +
                     "    IsInternal " +
                     " FROM " +
                     " ( " +
                     "     SELECT " +
                     "       DocumentsBodys.Id as Id, " +
                     "       Number, " +
                     "        SerieId, " +
                     "        DocumentTypeId, " +
                     "        ItemKeyId, " +
                     "          ItemDescription, " +

                     "          DiscountValue, " +
                     "          (Quantity + 0.000000) as Quantity, " +
                     "          (Total + 0.000000) as Total, " +
                     "          (TotalAmount + 0.000000) as TotalAmount, " +
                     "        ifnull(Bar, 0) as Bar, " +
                     "          CloseDate, " +
                     "	        IsOffer," +
                     "        ifnull(sd.InternalConsumption,0) as IsInternal" +
                     "    FROM " +
                     "         DocumentsBodys " +
                     "          left join seriesdiscount sd on " +
                    "			documentsbodys.SaleZoneAreaObjectId >= sd.StartSerie and documentsbodys.salezoneareaobjectid <= sd.endserie" +
                    " UNION ALL " +
                    " SELECT " +
                    "        DocBodysManual.Id as Id, " +
                    "       Number, " +
                    "        SerieId, " +
                    "        DocumentTypeId, " +
                    "        ItemKeyId, " +
                    "          ItemDescription, " +
                    "          DiscountValue, " +
                    "          (Quantity + 0.000000) as Quantity, " +
                    "          (Total + 0.000000) as Total, " +
                    "          (TotalAmount + 0.000000) as TotalAmount, " +
                    "        ifnull(Bar, 0) as Bar, " +
                    "          CloseDate, " +
                    "	       IsOffer," +
                    "        ifnull(sd.InternalConsumption,0) as IsInternal" +
                    "    FROM " +
                    "          DocBodysManual " +
                    "          left join seriesdiscount sd on " +
                    "			DocBodysManual.SaleZoneAreaObjectId >= sd.StartSerie and DocBodysManual.salezoneareaobjectid <= sd.endserie" +
                    "        ) as View1 " +
                     " LEFT JOIN XConfigDocumentsTypes AS DocType" +
                     "         ON DocType.Id = View1.DocumentTypeId" +
                             " LEFT JOIN XConfigDocumentsSeries \n " +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                     " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +

                     "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>;" +
                     "create table if not exists AllBars (" +
                     "    Bar INT" +
                     " ); DELETE FROM AllBars;" +
                     " INSERT INTO AllBars (bar)" +
                     " SELECT DISTINCT bar FROM DocumentsBodys; ";
                    // Here SQL2, not SQL, carries the marker, so the series condition limits which
                    // lines are copied into TotPLUBarView1. SQL then reads only those copied
                    // lines.
                    SQL2 = ApplyCertificationCriteria(SQL2);
                    #endregion
                    break;
                case ReportType.PLUTotalByMonth:
                    #region PLUTotalByMonth

                    // Per day and ItemDescription, sums CashierFlow-signed quantities of regular
                    // and manual body lines. There is no time window. The month comes from
                    // InicialDate, and the year from SessionDate of the configuration that
                    // XConfigProvider returns for IniFile.ConfigID. Lines are grouped by
                    // description, not by item key, and rows follow the ORDER BY expression that
                    // DbUtil.GetSQLOrderBy returns for View1.ItemKeyId. Example: 3 sold and 1
                    // returned (CashierFlow 2) of one item on one day give Total 2.
                    SQL = "SELECT " +
                        "       strftime( '%m', View1.CloseDate ) AS Month, " +
                        "       strftime( '%d', View1.CloseDate ) AS Day, " +
                        "       strftime( '%Y-%m-%d', View1.CloseDate ) AS Date, " +
                        "       View1.ItemKeyId AS ItemKeyId, " +
                        "       View1.ItemDescription AS ItemDescription, " +
                        "       sum( CASE " +
                        "            WHEN DocType.CashierFlow = 1 THEN( View1.Quantity ) " +
                        "            WHEN DocType.CashierFlow = 2 THEN( ( -1 ) * ( View1.Quantity ) ) " +
                        "             ELSE 0.000000 " +
                        "         END ) AS Total " +
                        "  FROM (     " +
                        "     SELECT CloseDate," +
                        "           ItemKeyId," +
                        "           ItemDescription," +
                        "           (Quantity + 0.000000) as Quantity," +
                        "           DocumentTypeId," +
                        "           SerieId      FROM DocumentsBodys AS DFB    UNION ALL    SELECT CloseDate," +
                        "           ItemKeyId," +
                        "           ItemDescription," +
                        "           (Quantity) as Quantity," +
                        "           DocumentTypeId," +
                        "           SerieId      FROM DocBodysManual AS DBM " +
                        " ) " +
                        " AS View1 LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "          ON DocType.Id = View1.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                        " WHERE strftime( '%m', View1.CloseDate ) = '" + InternalConsumptionMonth + "' " +
                        " AND " +
                        "       strftime( '%Y', View1.CloseDate ) = '" + new XConfigProvider().Get(IniFile.ConfigID).SessionDate.Year.ToString() + "'" +
                        " AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                        " GROUP BY strftime( '%d', View1.CloseDate )," +
                        "          View1.ItemDescription " +
                        " ORDER BY " + DbUtil.GetSQLOrderBy("View1.ItemKeyId") + "; ";
                    // The marker follows the DocumentType test and comes before GROUP BY, so the
                    // series condition filters lines before they are summed.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.PLUTotalByYear:
                    #region PLUTotalByYear
                    // Per item key and month of InicialDate's year, sums CashierFlow-signed
                    // quantities from regular and manual body lines, with no day or time window.
                    // Day and ItemDescription are not grouped, so SQLite fills them from one line
                    // of each group. Rows are ordered by the DbUtil.GetSQLOrderBy expression for
                    // View1.ItemKeyId. Example: an item sold 5 times in one month and returned
                    // once gives one row with Total 4 for that month.
                    SQL = "SELECT strftime( '%Y', View1.CloseDate ) AS Year," +
                    "        strftime( '%m', View1.CloseDate ) AS Month," +
                    "        strftime( '%d', View1.CloseDate ) AS Day," +
                    "        View1.ItemKeyId AS ItemKeyId," +
                    "        View1.ItemDescription AS ItemDescription," +
                    "        sum( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity )" +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( View1.Quantity ) )" +
                    "              ELSE 0.000000" +
                    "        END ) AS Total" +
                    "   FROM (" +
                    "      SELECT CloseDate," +
                    "             ItemKeyId," +
                    "             ItemDescription," +
                    "           (Quantity + 0.000000) as Quantity," +
                    "             DocumentTypeId," +
                    "             SerieId       FROM DocumentsBodys AS DFB     UNION ALL     SELECT CloseDate," +
                    "             ItemKeyId," +
                    "             ItemDescription," +
                    "           (Quantity + 0.000000) as Quantity," +
                    "             DocumentTypeId," +
                    "             SerieId       FROM DocBodysManual AS DBM  ) AS View1" +
                    "         LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "                ON DocType.Id = DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    "  WHERE strftime( '%Y', View1.CloseDate ) = '" + InternalConsumptionYear + "' " +
                    "  AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY View1.ItemKeyId, strftime( '%m', View1.CloseDate ) " +
                    "  ORDER BY " + DbUtil.GetSQLOrderBy("View1.ItemKeyId") + "; ";
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.SalesBySalesman:
                    #region SalesBySalesman
                    // One row per regular or manual body line closed in the window, with no
                    // grouping. Qnt and Total are signed by CashierFlow, and Total is the line's
                    // TotalAmount. Users is left-joined on CreationUserId, so a line whose user is
                    // missing keeps a NULL UserName instead of being dropped. Lines whose
                    // CashierFlow is neither 1 nor 2 stay in the result with 0 amounts.
                    SQL = "SELECT View1.Id,"
                    + "        View1.Number,"
                    + "        View1.SerieId,"
                    + "        View1.DocumentTypeId,"
                    + "        View1.CreationUserId as UserId,"
                    + "        Users.Name AS UserName,"
                    + "        View1.ItemKeyId as ItemKeyId ,"
                    + "        View1.ItemDescription as ItemDescription ,"
                    + "        ( CASE "
                    + "             WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) "
                    + "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) "
                    + "              ELSE 0.000000 "
                    + "         END )  AS Qnt,"
                    + "        ( CASE \n "
                    + "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) "
                    + "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( View1.Total )  ) "
                    + "              ELSE 0.000000 \n"
                    + "         END )  AS Total"
                    + "   FROM ("
                    + "      SELECT Id, \n"
                    + "		   Number, \n"
                    + "		   SerieId, \n"
                    + "		   DocumentTypeId, \n"
                    + "		   CreationUserId,"
                    + "            ItemKeyId,"
                    + "            ItemDescription,"
                    + "            (Quantity + 0.000000) as Quantity,"
                    + "            TotalAmount  AS Total,"
                    + "            CreationDate,"
                    + "           CloseDate"
                    + "       FROM DocumentsBodys AS DB "
                    + "     UNION ALL "
                    + "     SELECT Id, \n"
                    + "		   Number, \n"
                    + "		   SerieId, \n"
                    + "		   DocumentTypeId, \n"
                    + "		   CreationUserId,"
                    + "            ItemKeyId,"
                    + "            ItemDescription,"
                    + "            (Quantity + 0.000000) as Quantity,"
                    + "            TotalAmount AS Total,"
                    + "            CreationDate,"
                    + "           CloseDate"
                    + "       FROM DocBodysManual AS DM  "
                    + " ) "
                    + " AS View1"
                    + "       LEFT JOIN Users"
                    + "              ON View1.CreationUserId = Users.Id"
                    + "        LEFT JOIN XConfigDocumentsTypes AS DocType"
                    + "               ON DocType.Id = View1.DocumentTypeId"
                    + "        LEFT JOIN XConfigDocumentsSeries \n"
                    + "               ON XConfigDocumentsSeries.Id = View1.SerieId "
                    + " WHERE "
                    + "  ("
                    + "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))"
                    + "	AND "
                    + "	("
                    + "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')"
                    + "		OR"
                    + "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')"
                    + "	)"
                    + " )"
                    + "       AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>;";
                    // Replaces the marker that ends the WHERE clause, so the series condition is
                    // ANDed to the window and document-type tests.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.ServiceTaxReport:
                    #region ServiceTaxReport
                    // Per ServiceTaxUserId and close day, sums service tax and line TotalAmount of
                    // body lines with a positive ServiceTaxValue and SaleZoneAreaObjectId below
                    // the fixed limit in the text. Each value is rounded to cents as ROUND(x *
                    // 100) / 100 before it is signed. Example: 3.456 gives ROUND(345.6) = 346,
                    // then 3.46, and a CashierFlow 2 line contributes -3.46. DATE and CloseDate
                    // both hold the day text. UserName is looked up by the tax user id. Rows are
                    // ordered by user.
                    SQL = "SELECT     View1.ServiceTaxUserId AS UserId," +
                    "     usr.Name As UserName, " +
                    "     strftime('%Y-%m-%d',CloseDate) AS DATE, " +
                    "     DATE(CloseDate) AS CloseDate,  " +
                    "     SUM(CASE " +
                    "           WHEN DocType.CashierFlow = 1  THEN( ( ROUND(View1.ServiceTaxValue * 100.00) / 100.000 )  + 0.000000 ) " +
                    "         WHEN DocType.CashierFlow = 2  THEN( ( -1 )  * ( ( ROUND(View1.ServiceTaxValue * 100.000 ) / 100.000 ) + 0.000000 ) ) " +
                    "         ELSE 0.000000 " +
                    "    END) AS ServiceTax, " +
                    "    SUM(CASE " +
                    "           WHEN DocType.CashierFlow = 1 THEN( ( ROUND(View1.Total * 100.000 ) / 100.000 ) + 0.000000 ) " +
                    "         WHEN DocType.CashierFlow = 2 THEN( ( -1 ) * ( ROUND(View1.Total * 100.000 ) / 100.000 ) + 0.000000 ) " +
                    "         ELSE 0.000000 " +
                    "    END) AS SalesTotal" +
                    " FROM (" +
                    "        SELECT " +
                    "            Id," +
                    "            TotalAmount AS Total, " +
                    "            ServiceTaxUserId, " +
                    "             ServiceTaxValue, " +
                    "             ItemKeyId," +
                    "            CloseDate, " +
                    "             DocumentTypeId, " +
                    "             SerieId, " +
                    "             DiscountValue," +
                    "            SaleZoneAreaObjectId" +
                    "         FROM " +
                    "             DocumentsBodys AS DocBodys" +
                    "         UNION ALL" +
                    "         SELECT " +
                    "            Id," +
                    "            TotalAmount AS Total, " +
                    "            ServiceTaxUserId, " +
                    "             ServiceTaxValue, " +
                    "             ItemKeyId, " +
                    "             CloseDate, " +
                    "             DocumentTypeId, " +
                    "             SerieId, " +
                    "             DiscountValue," +
                    "            SaleZoneAreaObjectId" +
                    "         FROM " +
                    "             DocBodysManual AS DocBodysMan" +
                    "     ) " +
                    " AS View1" +
                    "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId " +
                    "        LEFT JOIN XConfigDocumentsSeries " +
                    "              ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    "       LEFT JOIN Users AS usr" +
                    "               ON usr.Id = View1.ServiceTaxUserId" +
                    "  WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "    AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "     AND " +
                    "     View1.ServiceTaxValue > 0 AND View1.SaleZoneAreaObjectId < 1000000 " +
                    " GROUP BY" +
                    "     View1.ServiceTaxUserId, DATE(CloseDate) ORDER BY" +
                    "     View1.ServiceTaxUserId; ";
                    // The marker sits before the ServiceTaxValue and SaleZoneAreaObjectId tests,
                    // which are joined to it with AND, so inserting the condition keeps the clause
                    // well formed.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.DeliveryReport:
                    #region DeliveryReport
                    // Reads regular headers only, inner-joined to DeliveryStatus by HeaderGuid, so
                    // a header without a status row is left out; only statuses with IsDeliveryTax
                    // = 1 count. Per delivery employee and close day it sums header Total as
                    // SalesTotal, PaidAmount as Total and DeliveryTaxValue as ServiceTax. None of
                    // these sums is signed by CashierFlow. CloseDate is the full timestamp of one
                    // header of the group. Several column names (UserId, UserName, ServiceTax,
                    // SalesTotal, CloseDate) match ServiceTaxReport's output.
                    SQL = @"
                            SELECT 
                            SUM(DH.Total) as SalesTotal,
                            SUM(DH.PaidAmount) as Total,
                            SUM(DS.DeliveryTaxValue) as ServiceTax,
                            DS.DeliveryEmployeeId as UserId,
                            DS.DeliveryEmployeeName as UserName,
                            DH.CloseDate as CloseDate
                            FROM DocumentsHeaders as DH
                            INNER JOIN DeliveryStatus as DS ON DS.HeaderGuid = DH.Guid
                            LEFT JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = DH.DocumentTypeId
                            LEFT JOIN XConfigDocumentsSeries ON XConfigDocumentsSeries.Id = DH.SerieId
                            WHERE 
                            (DS.IsDeliveryTax = 1) AND
                            (DATE(DH.Closedate) >= DATE('" + InicialDateDay + @"') AND DATE(DH.Closedate) <= DATE('" + FinalDateDay + @"')) AND
                            ( TIME(DH.CloseDate) >= TIME('" + InicialDateHour + @"') and TIME(DH.CloseDate) <= TIME('" + FinalTimeTillMidNight + @"') OR
                              TIME(DH.CloseDate) >= TIME('" + InicialTimeOfNewDay + @"') and TIME(DH.CloseDate) <= TIME('" + FinalDateHour + @"') ) AND
                            (DocType.DocumentType = " + ((int)range) + @" <<CERTIFICATIONNUMBER>>) 
                            GROUP BY DS.DeliveryEmployeeId, DATE(DH.CloseDate) ";
                    // The marker sits inside the parenthesised DocumentType test, so an added
                    // condition stays grouped with it.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TopEmployeeClosing:
                    #region TopEmployeeClosing
                    // Per closing user, over regular and manual headers closed in the window. Qnt
                    // counts distinct Number values. TotalServiceTax and SubTotal (Total rounded
                    // to cents) are CashierFlow-signed sums, and Total is SubTotal plus service
                    // tax. Example: one header of 20.004 with 2.00 service tax gives SubTotal
                    // 20.00 and Total 22.00. Users is inner-joined, so headers whose CloseUserId
                    // has no user row are left out. Each branch selects DocumentTypeId twice; both
                    // branches do so, which keeps the UNION ALL aligned.
                    SQL = "SELECT View1.CloseUserID AS Id," +
                    "        DocUsers.Name AS Name, " +
                    "        count( DISTINCT View1.Number ) AS Qnt, " +
                    "        sum( CASE " +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.TotalServiceTax ) " +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalServiceTax )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END ) AS TotalServiceTax, " +
                    "        sum( CASE " +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.SubTotal )" +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.SubTotal )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS SubTotal, " +
                    "        sum( CASE " +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS Total " +
                    "  FROM (" +
                    "      SELECT CloseUserID," +
                    "            SerieId," +
                    "            DocumentTypeId," +
                    "            Number," +
                    "            TotalServiceTax + 0.0000000 as TotalServiceTax," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS SubTotal," +
                    "            ROUND( Total, 2) + 0.000000 + TotalServiceTax + 0.000000 as Total," +
                    "            CloseDate," +
                    "            DocumentTypeId" +
                    "       FROM DocumentsHeaders AS DocBodys" +
                    "     UNION ALL" +
                    "     SELECT CloseUserID," +
                    "            SerieId," +
                    "            DocumentTypeId," +
                    "            Number," +
                    "            TotalServiceTax + 0.0000000 as TotalServiceTax," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS SubTotal," +
                    "            ROUND( Total, 2) + 0.000000 + TotalServiceTax + 0.000000 as Total," +
                    "            CloseDate," +
                    "            DocumentTypeId" +
                    "       FROM DocHeadersManual" +
                    "  ) AS View1" +
                    "        INNER JOIN Users AS DocUsers" +
                    "                ON View1.CloseUserId = DocUsers.Id" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY CloseUserID;";
                    // Replaces the marker placed before GROUP BY CloseUserID, so filtering happens
                    // before the per-user sums.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TopEmployeeOpening:
                    #region TopEmployeeOpening
                    // Lists body lines by creating user, with no grouping. Here the window is
                    // applied inside each UNION ALL branch on CreationDate, before the joins, so
                    // only lines opened in the window reach View1. SubTotal is TotalAmount and
                    // Total adds ServiceTaxValue, each signed by CashierFlow. Users is
                    // left-joined, so an unknown user gives a NULL UserName. Rows are ordered by
                    // line Id and then by document keys.
                    SQL = "SELECT View1.Id," +
                    "        View1.Number," +
                    "        View1.SerieId," +
                    "        View1.DocumenttypeId," +
                    "        View1.CreationUserId AS UserId," +
                    "        DocUsers.Name AS UserName," +
                    "        ( CASE " +
                    "                WHEN DocType.CashierFlow = 1 THEN( View1.ServiceTaxValue ) " +
                    "                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.ServiceTaxValue )  ) " +
                    "                 ELSE 0.000 \n " +
                    "         END )  AS ServiceTaxValue," +
                    "        ( CASE " +
                    "                WHEN DocType.CashierFlow = 1 THEN( View1.SubTotal ) "+
                    "                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.SubTotal )  ) " +
                    "                 ELSE 0.000 \n " +
                    "         END )  AS SubTotal," +
                    "        ( CASE " +
                    "                WHEN DocType.CashierFlow = 1 THEN( View1.Total ) " +
                    "                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "                 ELSE 0.000 \n " +
                    "         END )  AS Total" +
                    "  FROM (" +
                    "      SELECT Id," +
                    "            Number," +
                    "            SerieId," +
                    "            DocumentTypeId," +
                    "            CreationUserId," +
                    "            ServiceTaxValue + 0.000000 as ServiceTaxValue," +
                    "            TotalAmount + 0.000000 AS SubTotal," +
                    "            TotalAmount + 0.000000 + ServiceTaxValue + 0.000000 as Total," +
                    "            CreationDate" +
                    "       FROM DocumentsBodys " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(DocumentsBodys.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(DocumentsBodys.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(DocumentsBodys.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(DocumentsBodys.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(DocumentsBodys.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DocumentsBodys.CreationDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "     UNION ALL" +
                    "     SELECT Id," +
                    "            Number," +
                    "            SerieId," +
                    "            DocumentTypeId," +
                    "            CreationUserId," +
                    "            ServiceTaxValue + 0.000000 as ServiceTaxValue," +
                    "            TotalAmount + 0.000000 AS SubTotal," +
                    "            TotalAmount + 0.000000 + ServiceTaxValue + 0.000000 as Total," +
                    "            CreationDate" +
                    "       FROM DocBodysManual as dm " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(dm.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(dm.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(dm.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(dm.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(dm.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(dm.CreationDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " ) " +
                    ")" +
                    "  AS View1" +
                    "        LEFT JOIN Users AS DocUsers" +
                    "               ON View1.CreationUserId = DocUsers.Id" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  ORDER BY View1.Id," +
                    "           Number," +
                    "           SerieId," +
                    "           DocumenttypeId; ";
                    // The outer WHERE holds only the DocumentType test and the marker, because the
                    // window was already applied in the branches.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TopRegistryClosingHours:
                    #region TopRegistryClosingHours
                    // Per table, close day, hour and half hour, sums header totals rounded to
                    // cents. The minute bucket is 0 below 30 and 30 otherwise: a header closed at
                    // 14:47 gets HoursRange '14' and MinutsRange 30, and one closed at 14:05 gets
                    // '14' and 0. These totals are filtered by type and window but not signed by
                    // CashierFlow. The GROUP BY repeats the bucket CASE, and both copies must
                    // change together or rows would be grouped differently from the MinutsRange
                    // shown.
                    SQL = "SELECT View1.SaleZoneAreaObjectId as SaleZoneAreaObjectId," +
                     "        date( View1.CloseDate ) AS DateRange," +
                     "        strftime( '%H', View1.CloseDate ) AS HoursRange," +
                     "        ( CASE" +
                     "                WHEN CAST ( strftime( '%M', CloseDate )  AS integer ) < 30 THEN 0" +
                     "                 ELSE 30" +
                     "        END ) AS MinutsRange," +
                     "        sum( View1.Total ) + 0.000000 AS Total" +
                     "   FROM (" +
                     "      SELECT SaleZoneAreaObjectId," +
                     "            CloseDate," +
                     "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                     "            DocumentTypeId," +
                     "            SerieId" +
                     "       FROM DocumentsHeaders" +
                     "     UNION ALL" +
                     "     SELECT SaleZoneAreaObjectId," +
                     "            CloseDate," +
                     "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                     "            DocumentTypeId," +
                     "            SerieId" +
                     "       FROM DocHeadersManual AS DM" +
                     "  ) " +
                     "  AS View1 LEFT JOIN XConfigDocumentsTypes AS DocType" +
                     "      ON DocType.Id = View1.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "   ON XConfigDocumentsSeries.Id = View1.SerieId " +
                     " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                     "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                     "  GROUP BY View1.SaleZoneAreaObjectId,           date( View1.CloseDate )," +
                     "           strftime( '%H', View1.CloseDate )," +
                     "           ( CASE\n" +
                     "          WHEN CAST ( strftime( '%M', CloseDate )  AS integer ) < 30 THEN 0 " +
                     "           ELSE 30 " +
                     "  END ); ";
                    // The marker comes before the GROUP BY, so the series condition limits which
                    // headers fall into each half-hour bucket.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TopRegistryOpenHours:
                    #region TopRegistryOpenHours
                    // One row per regular or manual body line created in the window, with no
                    // grouping. It gives the creation hour, the half-hour bucket and the
                    // CashierFlow-signed TotalAmount. CAST(... AS SIGNED) has NUMERIC affinity in
                    // SQLite, so minute text such as '07' becomes 7 before the < 30 test. Rows are
                    // ordered by line Id and document keys.
                    SQL = "SELECT View1.Id," +
                     "        View1.Number," +
                     "        View1.SerieId," +
                     "        View1.DocumentTypeId," +
                     "        View1.CreationDate," +
                     "        View1.HoursRange," +
                     "        View1.MinutsRange," +
                     "        ( CASE" +
                     "                WHEN DocType.CashierFlow = 1 THEN( Total ) " +
                     "                WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( Total )  ) " +
                     "                 ELSE 0.000 \n " +
                     "         END )  AS Total" +
                     "   FROM (" +
                     "      SELECT Id," +
                     "            Number," +
                     "            SerieId," +
                     "            DocumentTypeId," +
                     "            CreationDate," +
                     "            STRFTIME( '%H', CreationDate ) AS HoursRange," +
                     "            CASE\n " +
                     "                WHEN CAST ( STRFTIME( '%M', CreationDate )  AS SIGNED ) < 30 THEN 0 " +
                     "                 ELSE 30\n " +
                     "            END AS MinutsRange," +
                     "            TotalAmount AS Total" +
                     "       FROM DocumentsBodys AS dh" +
                    "  UNION ALL" +
                    "  SELECT Id," +
                    "            Number," +
                     "            SerieId," +
                     "            DocumentTypeId," +
                     "            CreationDate," +
                     "            STRFTIME( '%H', CreationDate ) AS HoursRange," +
                     "            CASE\n " +
                     "                WHEN CAST ( STRFTIME( '%M', CreationDate )  AS SIGNED ) < 30 THEN 0 " +
                     "                 ELSE 30\n " +
                     "            END AS MinutsRange," +
                     "            TotalAmount AS Total" +
                    "       FROM DocBodysManual AS DM " +
                     "  ) " +
                     "  AS View1" +
                     "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                     "               ON DocType.Id = View1.DocumentTypeId" +
                     "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                     " WHERE " +
                    "  (" +
                    "	(DATE(View1.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CreationDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                     "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                     "  ORDER BY View1.Id," +
                     "           Number," +
                     "           SerieId," +
                     "           DocumentTypeId; ";
                    // The marker precedes ORDER BY, so only the filtering, not the row order,
                    // changes with the configuration.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TopTable:
                    #region TopTable
                    // Per table (SaleZoneAreaObjectId), sums CashierFlow-signed header totals
                    // rounded to cents. It reads regular and manual headers created, not closed,
                    // in the window. Example: on table 8, headers of 12.50 and 7.50 plus a
                    // CashierFlow 2 header of 5.00 give Total 15.00. There is no ORDER BY, so rows
                    // come in whatever order SQLite produces.
                    SQL = "SELECT View1.SaleZoneAreaObjectId AS TableId," +
                    "        sum( CASE " +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.000000 \n " +
                    "         END )  AS Total" +
                    "  FROM (" +
                    "      SELECT SaleZoneAreaObjectId," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                    "            CreationDate," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocumentsHeaders" +
                    "     UNION ALL" +
                    "     SELECT SaleZoneAreaObjectId," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                    "            CreationDate," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocHeadersManual AS DM" +
                    " ) AS View1 LEFT JOIN XConfigDocumentsTypes AS DocType " +
                    "          ON DocType.Id = View1.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CreationDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY View1.SaleZoneAreaObjectId ;";
                    // Replaces the marker placed before GROUP BY, so per-table totals include only
                    // headers of the configured series.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TotalByGroup:
                    #region TotalByGroup
                    // One row per regular or manual body line closed in the window, with its item
                    // group. Qnt, TotalDiscounts and Total (TotalAmount) are signed by
                    // CashierFlow, and unknown CashierFlow values give 0. A group id with no
                    // ItemsGroups row gets the translated text for id 12333, written into the SQL
                    // as a single-quoted literal. There is no grouping here, so any per-group
                    // totals are summed from these lines.
                    SQL = "SELECT View1.Id, \n" +
                    "	   View1.Number, \n" +
                    "	   View1.SerieId, \n" +
                    "	   View1.DocumentTypeId, \n" +
                    "		View1.ItemGroupId AS GroupId, "+
                    "         IFNULL( IG.Description,'" + Language.Translate(12333) + "' ) AS GroupDescription," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS Qnt," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.TotalDiscounts ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalDiscounts )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS TotalDiscounts," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS Total" +
                    "  FROM ( " +
                    " SELECT Id, \n" +
                    "		    Number, \n" +
                    "		    SerieId, \n" +
                    "		    DocumentTypeId, \n" +
                    "		    ItemGroupId," +
                    "           ( Quantity + 0.000000 ) AS Quantity," +
                    "           TotalDiscounts," +
                    "           TotalAmount as Total, " +
                    "	   		    CloseDate" +
                    "      FROM DocumentsBodys As db" +
                    "      UNION ALL " +
                    "     SELECT Id, 			\n" +
                    "			Number, 			\n" +
                    "			SerieId, 			\n" +
                    "			DocumentTypeId, 			\n" +
                    "			ItemGroupId," +
                    "           ( Quantity + 0.000000 ) AS Quantity," +
                    "           TotalDiscounts," +
                    "           TotalAmount as Total, " +
                    "	   	    CloseDate" +
                    "      FROM DocBodysManual AS DBM" +
                    "   ) AS View1 " +
                    "  LEFT JOIN ItemsGroups AS IG" +
                    "		  ON View1.ItemGroupId = IG.Id" +
                    "  LEFT JOIN XConfigDocumentsTypes AS DocType " +
                    "		  ON DocType.Id = View1.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>;";
                    // The marker ends the statement, just before the semicolon, so the condition
                    // is appended as a final AND term.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TotalBySalesman:
                    #region TotalBySalesman
                    // One row per regular or manual body line closed in the window, with its
                    // creating user. Qnt, ServiceTaxValue, SubTotal (TotalAmount), TotalDiscounts
                    // and Total (TotalAmount plus service tax) are each signed by CashierFlow.
                    // Example: a line of 10.00 with 1.00 service tax on a CashierFlow 2 type gives
                    // SubTotal -10.00 and Total -11.00. Users is left-joined on CreationUserId.
                    SQL = "SELECT View1.Id AS Id, \t" +
                    "   View1.Number AS Number, \t" +
                    "   View1.Serieid AS SerieId, \t" +
                    "   View1.DocumentTypeId AS DocumentTypeId, \t" +
                    "   View1.CreationUserId AS UserId," +
                    "        Users.Name AS UserName," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS Qnt," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.ServiceTaxValue ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.ServiceTaxValue )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS ServiceTaxValue," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.SubTotal ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.SubTotal )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS SubTotal," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.TotalDiscounts ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalDiscounts )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS TotalDiscounts," +
                    "        ( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) "+
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS Total " +
                    "   FROM (" +
                    "	SELECT Id, \n" +
                    "		    Number, \n" +
                    "		    SerieId, \n" +
                    "		    DocumentTypeId,"+
                    "           CreationUserId," +
                    "           ( Quantity + 0.000000 ) AS Quantity," +
                    "           ServiceTaxValue + 0.000000 as ServiceTaxValue," +
                    "           TotalAmount + 0.000000 as SubTotal," +
                    "           TotalDiscounts + 0.000000 as TotalDiscounts," +
                    "           TotalAmount + 0.000000 + ServiceTaxValue + 0.000000 AS Total, \t   \t" +
                    "	   		    CloseDate" +
                    "      FROM DocumentsBodys As db" +
                    "      UNION ALL " +
                    "     SELECT Id, 			\n" +
                    "			Number, 			\n" +
                    "			SerieId, 			\n" +
                    "			DocumentTypeId,"+
                    "           CreationUserId," +
                    "           ( Quantity + 0.000000 ) AS Quantity," +
                    "           ServiceTaxValue + 0.000000 as ServiceTaxValue," +
                    "           TotalAmount + 0.000000 as SubTotal," +
                    "           TotalDiscounts + 0.000000 as TotalDiscounts," +
                    "           TotalAmount + 0.000000 + ServiceTaxValue + 0.000000 AS Total, \t       " +
                    "	   	    CloseDate" +
                    "      FROM DocBodysManual AS DBM " +
                    "  ) " +
                    "  AS View1" +
                    "   LEFT JOIN Users" +
                    "        ON CreationUserId = Users.Id" +
                    "  LEFT JOIN XConfigDocumentsTypes AS DocType " +
                    "		  ON DocType.Id = View1.DocumentTypeId" +
                    "   LEFT JOIN XConfigDocumentsSeries \n" +
                    "        ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>;";
                    // As in the other line-level reports, the certification condition narrows the
                    // lines returned and changes no column.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TotalByTerminal:
                    #region TotalByTerminal
                    // Per terminal, sums CashierFlow-signed header totals rounded to cents, from
                    // regular and manual headers closed in the window. The description comes from
                    // XConfigTerminals by terminal id. A terminal with no configuration row still
                    // gets a row, with a NULL Description.
                    SQL = "SELECT View1.Terminal as Terminal," +
                    "        XCTerm.Description as Description," +
                    "        sum( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total )" +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.00 \n " +
                    "         END )  AS Total" +
                    "   FROM (" +
                    "      SELECT Terminal," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                    "            Closedate," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocumentsHeaders AS DocHeader" +
                    "     UNION ALL" +
                    "     SELECT Terminal," +
                    "            ( ROUND( Total, 2) + 0.000000 ) AS Total," +
                    "            Closedate," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocHeadersManual AS DocHManual" +
                    "  )" +
                    "  AS View1" +
                    "        LEFT JOIN XConfigTerminals AS XCTerm" +
                    "               ON View1.Terminal = XCTerm.Id" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "        AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY Terminal; ";
                    // The marker precedes GROUP BY Terminal, so each terminal total covers only
                    // headers of the configured series.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TotalOffer:
                    #region TotalOffer
                    // Lists offered or fully discounted body lines closed in the window: IsOffer 1
                    // or 2, or DiscountValue = 100. Document is built as type KeyId, space,
                    // series, slash, number; for example KeyId 'AB', series 1 and number 25 give
                    // 'AB 1/25'. Quantity is CashierFlow-signed and summed. OfferMethod picks one
                    // of three translated labels by IsOffer. The GROUP BY instead splits rows by
                    // terminal, item, DiscountValue, a CASE on IsOffer and RetailPrice, document
                    // and user.
                    SQL = "SELECT       View1.Terminal AS Terminal, " +
                    "    (DocType.KeyId || ' ' || View1.SerieId || '/' || View1.Number) AS Document, " +
                    "    View1.CreationUserId, " +
                    "    View1.ItemKeyId AS ItemKeyId, " +
                    "     View1.ItemDescription AS ItemDescription, " +
                    "     SUM(CASE" +
                    "        WHEN Doctype.CashierFlow = 1 THEN (View1.Quantity) " +
                    "         WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (View1.Quantity)) " +
                    "         ELSE 0.000 " +
                    "    END) AS Quantity, " +
                    "   (CASE " +
                    "        WHEN IsOffer = 1 THEN '" + Language.Translate(10446) + "' " +
                    "        WHEN IsOffer = 2 THEN '" + Language.Translate(10474) + "' " +
                    "        ELSE '" + Language.Translate(403) + "' " +
                    "    END) as OfferMethod" +
                    " FROM " +
                    "    (SELECT " +
                    "         ItemKeyId, " +
                    "            ItemDescription, " +
                    "           (Quantity + 0.000000) as Quantity, " +
                    "            CloseDate, " +
                    "            DocumentTypeId, " +
                    "            Number, " +
                    "            SerieId," +
                    "            IsOffer," +
                    "           (DiscountValue + 0.000000) as DiscountValue," +
                    "           (RetailPrice + 0.000000) as RetailPrice," +
                    "           Terminal," +
                    "           CreationUserId" +
                    "    FROM " +
                    "        DocumentsBodys As db UNION ALL " +
                    " SELECT " +
                    "         ItemKeyId, " +
                    "            ItemDescription, " +
                    "           (Quantity + 0.000000) as Quantity, " +
                    "            CloseDate, " +
                    "            DocumentTypeId, " +
                    "            Number, " +
                    "            SerieId," +
                    "            IsOffer," +
                    "           (DiscountValue + 0.000000) as DiscountValue," +
                    "           (RetailPrice + 0.000000) as RetailPrice," +
                    "           Terminal," +
                    "           CreationUserId" +
                    "  FROM " +
                    "        DocBodysManual AS DBM) AS View1 " +
                    "        LEFT JOIN " +
                    "    XConfigDocumentsTypes AS DocType ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "       AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "       AND        (IsOffer = 1 OR IsOffer = 2 OR DiscountValue = 100) " +

                             "GROUP BY View1.Terminal , " +
                             "               View1.ItemKeyId , " +
                             "               DiscountValue, "+
                             "   (CASE " +
                                "         WHEN (IsOffer = 1 and RetailPrice = 0) THEN ('" + Language.Translate(10446) + "') " +
                                  "        WHEN (IsOffer = 1 and RetailPrice > 0) THEN ('" + Language.Translate(10474) + "') " +
                                    "      ELSE '" + Language.Translate(403) + "' " +
                                    "  END), "+
                             "          View1.DocumentTypeId,"+
                             "          View1.SerieId,"+
                             "          View1.Number,"+
                             "          View1.CreationUserId;";
                    // Replaces the marker placed before the IsOffer and DiscountValue test; that
                    // test begins with AND, so the clause stays valid whether or not a condition
                    // is inserted.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TotalPerBar:
                    #region TotalPerBar
                    // One row per regular or manual body line closed in the window on a nonzero
                    // bar. Four fixed item keys are excluded inside each branch. Total is the
                    // line's Total column signed by CashierFlow, not TotalAmount. The terminal
                    // description is joined from xconfigterminals. The text mixes verbatim @
                    // strings with normal ones; the inserted dates sit inside single quotes in
                    // both kinds.
                    SQL = @"
								SELECT 
									View1.Id,
                                    xconfigterminals.Description as Description,
									View1.Number,
									View1.SerieId,
									View1.DocumentTypeId,
									View1.Bar AS BarId,
									View1.CloseDate as  CloseDate,
									(CASE  
										WHEN Doctype.CashierFlow = 1 THEN( View1.Total )  
										WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( View1.Total ) )  
										ELSE 0.00 
								     END )  AS Total
									FROM ( 
											SELECT 
											    Id,
                                                Terminal,
											    Number,
											    SerieId,
											    DocumentTypeId,
											    Bar,
											    Total AS Total,
											    CreationDate,
						 						CloseDate
											    FROM DocumentsBodys AS DB
											    WHERE
												    ItemKeyId not in ('9002','9014','9015','9016')
											UNION ALL
											SELECT 
											    Id,
                                                Terminal,
											    Number,
											    SerieId,
											    DocumentTypeId,
											    Bar,
											    Total AS Total,
												CreationDate,
						 						CloseDate
											    FROM DocBodysManual AS DB 
											    WHERE
												    ItemKeyId not in ('9002','9014','9015','9016')
									) AS View1
									LEFT JOIN XConfigDocumentsTypes AS DocType ON 
										DocType.Id = View1.DocumentTypeId
									LEFT JOIN XConfigDocumentsSeries 
							         ON XConfigDocumentsSeries.Id = View1.SerieId 
                                    LEFT JOIN
                                        xconfigterminals ON xconfigterminals.id = View1.Terminal
									 WHERE 
										 ( 
										 	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + @"')) 
										 	AND 
										 	( 
										 	TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + @"') 
										 		OR 
										 		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + @"') 
										 	) 
										  ) And DocType.DocumentType = " + ((int)range) + " and View1.Bar <> 0 <<CERTIFICATIONNUMBER>>;";
                    // The marker follows the Bar test and comes before the semicolon, so the
                    // certification condition joins the WHERE as one more AND term.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.TotalPerDay:
                    #region TotalPerDay

                    // One row per regular or manual header closed in the window, with no grouping.
                    // Date and Day come from CloseDate. TotalHoldingTaxes, TotalServiceTax,
                    // SubTotal (header Total) and Total (Total plus service tax) are each signed
                    // by CashierFlow using -1.00. Example: a header of 30.00 with 3.00 service tax
                    // on a CashierFlow 2 type gives SubTotal -30.00 and Total -33.00. This text
                    // joins no series table and carries no marker, so ApplyCertificationCriteria
                    // is not called and no series condition applies.
                    SQL = "SELECT strftime('%Y-%m-%d', DHM.CloseDate ) AS Date," +
                    "       strftime( '%d', CloseDate ) AS Day, " +
                    "		( CASE \n" +
                    "			 WHEN Doctype.CashierFlow = 1 THEN( (DHM.TotalHoldingTaxes + 0.000000) ) \n" +
                    "			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (DHM.TotalHoldingTaxes + 0.000000) )  ) \n" +
                    "			 ELSE 0.000000 \n" +
                    "		END )  AS TotalHoldingTaxes, \n" +
                    "		( CASE \n" +
                    "			 WHEN Doctype.CashierFlow = 1 THEN( (DHM.TotalServiceTax + 0.000000) ) \n" +
                    "			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (DHM.TotalServiceTax + 0.000000) )  ) \n" +
                    "			 ELSE 0.000000 \n" +
                    "		END )  AS TotalServiceTax, \n" +
                    "		( CASE \n" +
                    "			 WHEN Doctype.CashierFlow = 1 THEN( (DHM.SubTotal + 0.000000) ) \n" +
                    "			 WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 )  *( (DHM.SubTotal + 0.000000) )  ) \n" +
                    "			 ELSE 0.000000 \n" +
                    "		END )  AS SubTotal," +
                    "        ( CASE " +
                    "             WHEN Doctype.CashierFlow = 1 THEN( ( DHM.Total + 0.000000) ) " +
                    "              WHEN Doctype.CashierFlow = 2 THEN( ( -1.00 ) * ( DHM.Total + 0.000000) ) " +
                    "             ELSE 0.000000 " +
                    "         END )  AS Total" +
                    "  FROM (" +
                    "    SELECT Id," +
                    "           Terminal," +
                    "            TotalServiceTax + 0.0000000 as TotalServiceTax," +
                    "            Total + 0.0000000 as SubTotal," +
                    "            Total + 0.000000 + TotalServiceTax + 0.000000 as Total," +
                    "            DocumentTypeId," +
                    "            Closedate," +
                    "           (TotalHoldingTaxes + 0.000000) as TotalHoldingTaxes" +
                    "      FROM DocumentsHeaders AS DH" +
                    "    UNION ALL" +
                    "    SELECT Id," +
                    "           Terminal," +
                    "            TotalServiceTax + 0.0000000 as TotalServiceTax," +
                    "            Total + 0.0000000 as SubTotal," +
                    "            Total + 0.000000 + TotalServiceTax + 0.000000 as Total," +
                    "            DocumentTypeId," +
                    "            Closedate," +
                    "           (TotalHoldingTaxes + 0.000000) as TotalHoldingTaxes" +
                    "      FROM DocHeadersManual AS DM" +

                    ") AS DHM" +
                    "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "              ON DocType.Id = DHM.DocumentTypeId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(DHM.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(DHM.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(DHM.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(DHM.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(DHM.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DHM.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " ) And DocType.DocumentType = " + ((int)range) + ";";
                    #endregion
                    break;
                case ReportType.TotalPerSone:
                    #region TotalPerSone
                    // Per creation day and board zone, sums CashierFlow-signed header totals
                    // rounded to cents, from regular and manual headers created in the window. A
                    // header falls in the zone whose InitialValue..FinalValue range holds its
                    // SaleZoneAreaObjectId. Example: with zones 1–20 and 21–40, table 35 counts
                    // toward the second. A header in no zone gets Id 0 and a fixed label, and
                    // sorts after the zones of its day because the ORDER BY maps a NULL zone id to
                    // 99.
                    SQL = "SELECT strftime( '%Y-%m-%d', View1.CreationDate ) AS Date," +
                    "        ifnull( BS.Id, 0 ) as Id," +
                    "        ifnull( BS.Description, 'Nao Configurada' ) AS Description," +
                    "        sum( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total )" +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                    "              ELSE 0.000000 \n " +
                    "         END )  AS Total" +
                    "   FROM (" +
                    "      SELECT CreationDate," +
                    "            SaleZoneAreaObjectId," +
                    "            (  ROUND(Total * 100 ) / 100 ) AS Total," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocumentsHeaders AS DB" +
                    "     UNION ALL" +
                    "     SELECT CreationDate," +
                    "            SaleZoneAreaObjectId," +
                    "            (  ROUND(Total * 100 ) / 100 ) AS Total," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocHeadersManual AS DB" +
                    "  ) AS View1" +
                    "        LEFT JOIN boardZones BS" +
                    "               ON View1.SaleZoneAreaObjectId >= BS.InitialValue " +
                    "              AND View1.SaleZoneAreaObjectId <= BS.FinalValue" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CreationDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " ) And DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "  GROUP BY strftime( '%Y-%m-%d', View1.CreationDate )," +
                    "           BS.Id" +
                    "  ORDER BY strftime( '%Y-%m-%d', View1.CreationDate ), ifnull( BS.Id, 99 ); ";
                    // Replaces the marker placed after the DocumentType test, before GROUP BY, so
                    // zone totals include only headers of the configured series.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TotalItemsByItemGroup:
                    #region TotalItemsByItemGroup
                    // Regular and manual body lines joined to their headers by type, series and
                    // number. DocumentTypeId, SerieId and Number are taken from the header, so a
                    // line without a header has NULL there and fails the DocumentType test. The
                    // window uses format items {2} and {5} (start day and time) and {3} and {6}
                    // (end day and time). The four tests are ANDed independently, so every line
                    // must fall between the two times on its own day. A start time later than the
                    // end time matches no line. Missing groups show id 9999 and a fixed label.
                    SQL = 
                        "SELECT " + 
                        "   Documents.Id, " +
                        "	DocumentTypeId, " +
                        "	SerieId, " +
                        "	Number, " +
                        "	ItemKeyId, " +
                        "	Items.Description AS ItemDescription, " +
                        "	IFNULL(IG.Id,9999) AS GroupId, " +
                        "	IFNULL(IG.Description,'Desconhecido') AS GroupDescription, " +
                        "	Quantity, " +
                        "	RetailPrice, " +
                        "	TaxValue, \n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalIncome )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalIncome ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS TotalIncome,\n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalTaxes )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalTaxes ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS TotalTaxes,\n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.Total )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Total ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS Total, " +
                         "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.DocHeadersTotal )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.DocHeadersTotal ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS DocHeadersTotal " +
	                    "FROM " +
	                    "( " +
                        "SELECT " +
                        "        DocBody.Id AS Id," +
                        "		DocHeaders.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeaders.SerieId AS SerieId, " +
                        "		DocHeaders.Number AS Number, " +
                        "		DocBody.ItemKeyId AS ItemKeyId, " +
                        "		DocBody.ItemGroupId AS GroupId, " +
                        "		DocBody.ItemDescription AS ItemDescription, " +
                        "		DocBody.Quantity AS Quantity, " +
                        "		DocBody.TaxValue AS TaxValue,\n " +
                        "        DocBody.TotalNetAmount + 0.000000 as TotalIncome,\n" +
                        "        DocBody.TotalTaxAmount + 0.000000 as TotalTaxes,\n" +
                        "        DocBody.TotalAmount + 0.000000 as Total," +
                        "		DocBody.CloseDate, " +
                        "		DocBody.RetailPrice, " +
                        "		DocHeaders.Total AS DocHeadersTotal " +
	                    "	FROM DocumentsBodys AS DocBody " +
	                    "	LEFT JOIN DocumentsHeaders AS DocHeaders " +
	                    "		   ON DocHeaders.DocumentTypeId = DocBody.DocumentTypeId " +
	                    "		  AND DocHeaders.SerieId = DocBody.SerieId " +
	                    "		  AND DocHeaders.Number = DocBody.Number " +
	                    "	WHERE " +
	                    "		DATE( DocBody.CloseDate ) >= DATE('{2}') AND TIME( DocBody.CloseDate ) >= TIME('{5}')" +
	                    "		AND " +
	                    "		DATE( DocBody.CloseDate ) <= DATE('{3}') AND TIME( DocBody.CloseDate ) <= TIME('{6}')";

                    // Filtro de Itemgroup
                    if (!string.IsNullOrEmpty(filterParameters[4]))
                    {
                        // {4} is filled by String.Format below with the ToSqlIntegerList form of
                        // filterParameters[4], so this IN list receives only comma-separated
                        // integers. The manual branch adds the same test so both halves of the
                        // union are filtered alike.
                        SQL += "   AND 	DocBody.ItemGroupId IN ({4}) ";
                    }

                    // Filtro de Terminais
                    if (!string.IsNullOrEmpty(filterParameters[0]))
                    {
                        // filterParameters[1] equal to "1" tests the terminal on the document
                        // header. Any other value, including empty or null, tests the terminal
                        // stored on each body line. {0} becomes the integer list built from
                        // filterParameters[0].
                        if (!string.IsNullOrEmpty(filterParameters[1]) && filterParameters[1] == "1")
                        {
                            SQL += "   AND 	DocHeaders.Terminal IN ({0}) ";
                        }
                        else
                        {
                            SQL += "   AND    DocBody.Terminal IN ({0}) ";
                        }
                    }

                    // The manual branch repeats the regular branch's columns in the same order,
                    // because UNION ALL pairs columns by position. The same optional filters
                    // follow it, and a filter added to one branch has to be added to the other to
                    // keep the two halves consistent.
                    SQL +=
	                    "	UNION ALL " +
	                    "	SELECT \n" +
                        "        DocBodysMan.Id AS Id,"+
                        "		DocHeadersMan.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeadersMan.SerieId AS SerieId, " +
                        "		DocHeadersMan.Number AS Number, " +
                        "		DocBodysMan.ItemKeyId AS Itemkeyid, " +
                        "		DocBodysMan.ItemGroupId AS GroupId, " +
                        "		DocBodysMan.ItemDescription AS ItemDescription, " +
                        "		DocBodysMan.Quantity AS Quantity, " +
                        "		DocBodysMan.TaxValue AS TaxValue,\n" +
                        "        DocBodysMan.TotalNetAmount + 0.000000 as TotalIncome,\n" +
                        "        DocBodysMan.TotalTaxAmount + 0.000000 as TotalTaxes,\n" +
                        "        DocBodysMan.TotalAmount + 0.000000 as Total," +
                        "		DocBodysMan.CloseDate, " +
                        "		DocBodysMan.RetailPrice, " +
                        "		DocHeadersMan.Total AS DocHeadersTotal " +
	                    "	FROM DocBodysManual AS DocBodysMan " +
	                    "	LEFT JOIN DocHeadersManual AS DocHeadersMan " +
	                    "		   ON DocHeadersMan.DocumentTypeId = DocBodysMan.DocumentTypeId " +
	                    "		  AND DocHeadersMan.SerieId = DocBodysMan.SerieId " +
		                "		  AND DocHeadersMan.Number = DocBodysMan.Number " +
	                    "	WHERE " +
	                    "		DATE( DocBodysMan.CloseDate ) >= DATE('{2}') AND TIME( DocBodysMan.CloseDate ) >= TIME('{5}')" +
	                    "		AND " +
	                    "		DATE( DocBodysMan.CloseDate ) <= DATE('{3}') AND TIME( DocBodysMan.CloseDate ) <= TIME('{6}') ";

                    // Filtro de Itemgroup
                    if (!string.IsNullOrEmpty(filterParameters[4]))
                    {
                        // Manual-branch counterpart of the item group filter, bound to the same
                        // {4} list.
                        SQL += "   AND 	DocBodysMan.ItemGroupId IN ({4}) ";
                    }

                    // Filtro de Terminais
                    if (!string.IsNullOrEmpty(filterParameters[0]))
                    {
                        // Same choice between header and line terminal as in the regular branch,
                        // here using the manual header and line aliases.
                        if (!string.IsNullOrEmpty(filterParameters[1]) && filterParameters[1] == "1")
                        {
                            SQL += "   AND 	DocHeadersMan.Terminal IN ({0}) ";
                        }
                        else
                        {
                            SQL += "   AND    DocBodysMan.Terminal IN ({0}) ";
                        }
                    }

                    // Closes the union and joins groups, items, document types and series. Item
                    // descriptions come from Items, not from the line, so an item with no Items
                    // row shows a NULL description. The marker ends the outer WHERE.
                    SQL +=
	                    "	) " +                        
	                    "	AS Documents LEFT JOIN ItemsGroups AS IG " +
	                    "	   ON IG.Id = Documents.GroupId LEFT JOIN Items " +
	                    "	   ON Items.KeyId = Documents.ItemKeyId LEFT JOIN XConfigDocumentsTypes AS DocType " +
	                    "       ON DocType.Id = Documents.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n"+
                        "           ON XConfigDocumentsSeries.Id = Documents.SerieId " +
                        " WHERE DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>" +
                        ";";                

                    // Works on a copy, so the caller's filterParameters array is not changed by
                    // the conversions and escaping below.
                    string[] formatArgs = (string[])filterParameters.Clone();
                    // A non-empty terminal list is normalised to plain integers. An entry that is
                    // not a whole number makes ToSqlIntegerList throw, and then no query is built.
                    if (!string.IsNullOrEmpty(formatArgs[0]))
                    {
                        formatArgs[0] = ToSqlIntegerList(formatArgs[0]);
                    }
                    // The item group list is normalised the same way. Example: " 3, '7' ,12"
                    // becomes "3,7,12".
                    if (!string.IsNullOrEmpty(formatArgs[4]))
                    {
                        formatArgs[4] = ToSqlIntegerList(formatArgs[4]);
                    }
                    // Entries 2, 3, 5 and 6 end up inside single-quoted SQL literals, so each
                    // quote is doubled. A null becomes an empty string, and DATE('') or TIME('')
                    // is NULL in SQLite, so then no line passes the window. The loop needs the
                    // array to have at least seven entries.
                    foreach (int i in new[] { 2, 3, 5, 6 })
                    {
                        formatArgs[i] = (formatArgs[i] ?? "").Replace("'", "''");
                    }

                    // The text contains {2}, {3}, {5} and {6} in both branches, so formatArgs must
                    // have at least seven entries. {0} and {4} appear only when their filters were
                    // added, so those slots may be null or empty when unused.
                    SQL = String.Format(SQL, formatArgs);
                    // Runs after String.Format, so braces in the configured criteria are never
                    // taken as format items.
                    SQL = ApplyCertificationCriteria(SQL);
                    
                    #endregion
                    break;                
                case ReportType.TotalPLU:
                    #region TotalPLU
                    // Same shape as TotalItemsByItemGroup, but without caller filters. The window
                    // comes from InicialDate and FinalDate with the overnight-aware time test, and
                    // Quantity is also signed by CashierFlow. Each line appears once with
                    // header-derived type, series and number. Lines whose header is missing fail
                    // the final DocumentType test. Example: a CashierFlow 2 line of Quantity 2 and
                    // Total 9.00 gives -2 and -9.00.
                    SQL =
                        "SELECT " +
                        "   Documents.Id, " +
                        "	DocumentTypeId, " +
                        "	SerieId, " +
                        "	Number, " +
                        "	ItemKeyId, " +
                        "	Items.Description AS ItemDescription, " +
                        "	IFNULL(IG.Id,9999) AS GroupId, " +
                        "	IFNULL(IG.Description,'Desconhecido') AS GroupDescription, " +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.Quantity )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Quantity ) )  \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS Quantity,"+
	                    "	RetailPrice, " +
                        "	TaxValue, \n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalIncome )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalIncome ) )  \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS TotalIncome,\n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalTaxes )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalTaxes ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS TotalTaxes,\n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.Total )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Total ) ) \n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS Total, \n" +
                        "     ( CASE \n" +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.DocHeadersTotal )\n" +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.DocHeadersTotal ) )\n" +
                        "          ELSE 0.000 \n" +
                        "      END )  AS DocHeadersTotal " +
	                    "FROM " +
	                    "( " +
                        "SELECT " +
                        "        DocBody.Id AS Id," +
                        "		DocHeaders.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeaders.SerieId AS SerieId, " +
                        "		DocHeaders.Number AS Number, " +
                        "		DocBody.ItemKeyId AS ItemKeyId, " +
                        "		DocBody.ItemGroupId AS GroupId, " +
                        "		DocBody.ItemDescription AS ItemDescription, " +
                        "		DocBody.Quantity  + 0.000 AS Quantity, " +
                        "		DocBody.TaxValue AS TaxValue,\n " +
                        "        DocBody.TotalNetAmount + 0.000000 as TotalIncome,\n" +
                        "        DocBody.TotalTaxAmount + 0.000000 as TotalTaxes,\n" +
                        "        DocBody.TotalAmount + 0.000000 as Total," +
                        "		DocBody.CloseDate, " +
                        "		DocBody.RetailPrice, " +
                        "		DocHeaders.Total AS DocHeadersTotal " +
	                    "	FROM DocumentsBodys AS DocBody " +
	                    "	LEFT JOIN DocumentsHeaders AS DocHeaders " +
	                    "		   ON DocHeaders.DocumentTypeId = DocBody.DocumentTypeId " +
	                    "		  AND DocHeaders.SerieId = DocBody.SerieId " +
	                    "		  AND DocHeaders.Number = DocBody.Number " +
                        "WHERE " +
                        "   (" +
                        "	(DATE(DocBody.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(DocBody.Closedate) <= DATE('" + FinalDateDay + "'))" +
                        "	AND " +
                        "	(" +
                        "		TIME(DocBody.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(DocBody.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                        "		OR" +
                        "		TIME(DocBody.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DocBody.CloseDate) <= TIME('" + FinalDateHour + "')" +
                        "	)" +
                        " ) " +
	                    "	UNION ALL " +
	                    "	SELECT \n" +
                        "        DocBodysMan.Id AS Id,"+
                        "		DocHeadersMan.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeadersMan.SerieId AS SerieId, " +
                        "		DocHeadersMan.Number AS Number, " +
                        "		DocBodysMan.ItemKeyId AS Itemkeyid, " +
                        "		DocBodysMan.ItemGroupId AS GroupId, " +
                        "		DocBodysMan.ItemDescription AS ItemDescription, " +
                        "		DocBodysMan.Quantity + 0.000 AS Quantity, " +
                        "		DocBodysMan.TaxValue AS TaxValue,\n" +
                        "        DocBodysMan.TotalNetAmount + 0.000000 as TotalIncome,\n" +
                        "        DocBodysMan.TotalTaxAmount + 0.000000 as TotalTaxes,\n" +
                        "        DocBodysMan.TotalAmount + 0.000000 as Total," +
                        "		DocBodysMan.CloseDate, " +
                        "		DocBodysMan.RetailPrice, " +
                        "		DocHeadersMan.Total AS DocHeadersTotal " +
	                    "	FROM DocBodysManual AS DocBodysMan " +
	                    "	LEFT JOIN DocHeadersManual AS DocHeadersMan " +
	                    "		   ON DocHeadersMan.DocumentTypeId = DocBodysMan.DocumentTypeId " +
	                    "		  AND DocHeadersMan.SerieId = DocBodysMan.SerieId " +
		                "		  AND DocHeadersMan.Number = DocBodysMan.Number " +
                        " WHERE " +
                        "   (" +
                        "	(DATE(DocBodysMan.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(DocBodysMan.Closedate) <= DATE('" + FinalDateDay + "'))" +
                        "	AND " +
                        "	(" +
                        "		TIME(DocBodysMan.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(DocBodysMan.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                        "		OR" +
                        "		TIME(DocBodysMan.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DocBodysMan.CloseDate) <= TIME('" + FinalDateHour + "')" +
                        "	)" +
                        " ) " +
	                    "	) " +
	                    "	AS Documents LEFT JOIN ItemsGroups AS IG " +
	                    "	    ON IG.Id = Documents.GroupId LEFT JOIN Items " +
	                    "	    ON Items.KeyId = Documents.ItemKeyId LEFT JOIN XConfigDocumentsTypes AS DocType " +
	                    "       ON DocType.Id = Documents.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                        "       ON XConfigDocumentsSeries.Id = Documents.SerieId " +
                        "WHERE Doctype.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>>; ";
                    // The marker follows the outer DocumentType test, after the union, so it
                    // applies to both regular and manual lines.
                    SQL = ApplyCertificationCriteria(SQL);

                    #endregion
                    break;
                case ReportType.EmployeeChecking:
                    #region EmployeeChecking
                    // Lists employee check movements with the employee name. MovementType 1 gets
                    // the translation for id 10156 and any other value the one for id 10157. The
                    // window here ANDs four separate tests: the day on or after the start day with
                    // time at or after the start time, and the day on or before the end day with
                    // time at or before the end time. Each day is therefore clipped to the same
                    // hours, and an overnight window returns nothing.
                    SQL = "SELECT strftime( '%Y-%m-%d',Date) as Date," +
                    "        strftime( '%H:%M:%S',Hours) as Hours," +
                    "        EmployeeId," +
                    "        (CASE WHEN MovementType = 1 THEN '" + Language.Translate(10156) + "' ELSE '" + Language.Translate(10157) + "' END) AS MovementType," +
                    "        EmployeeChecking.Id AS Id," +
                    "        Usr.Name AS EmployeeName" +
                    "   FROM employeechecking" +
                    "   LEFT JOIN Users As Usr" +
                    "        ON Usr.Id = EmployeeId" +
                    "  WHERE DATE( Date ) >= DATE('" + InicialDateDay + "') AND TIME( Date ) >= TIME('" + InicialDateHour + "')" +
                    "        AND" +
                    "        DATE (Date ) <= DATE('" + FinalDateDay + "') AND TIME( Date ) <= TIME('" + FinalDateHour + "') ";
                    #endregion
                    break;
                case ReportType.TotalCustomerHoldingTaxes:
                    #region TotalCustomerHoldingTaxes
                    // Per customer (EntityKeyId) and holding tax rate, sums CashierFlow-signed
                    // TotalHoldingTaxes of regular and manual headers closed in the window. Only
                    // headers with a positive HoldingTaxValue count. Example: two headers of one
                    // customer at the same rate with 1.20 and 0.80 give one row of 2.00, and a
                    // header at another rate adds a second row. EntityDescription is not grouped,
                    // so SQLite takes it from one header of each group.
                    SQL = "SELECT View1.EntityKeyId," +
                    "        View1.EntityDescription," +
                    "        View1.HoldingTaxValue," +
                    "        SUM( CASE" +
                    "             WHEN Doctype.CashierFlow = 1 THEN( View1.TotalHoldingTaxes )" +
                    "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalHoldingTaxes )  ) " +
                    "              ELSE 0.000 \n " +
                    "         END )  AS TotalHoldingTaxes" +
                    "   FROM (" +
                    "      SELECT DATE( CloseDate ) AS CloseDate," +
                    "            EntityKeyId," +
                    "            EntityDescription," +
                    "            (HoldingTaxValue + 0.000000) as HoldingTaxValue," +
                    "            (TotalHoldingTaxes + 0.000000) as TotalHoldingTaxes," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocumentsHeaders AS DB" +
                    "     UNION ALL" +
                    "     SELECT DATE( CloseDate ) AS CloseDate," +
                    "            EntityKeyId," +
                    "            EntityDescription," +
                    "            (HoldingTaxValue + 0.000000) as HoldingTaxValue," +
                    "            (TotalHoldingTaxes + 0.000000) as TotalHoldingTaxes," +
                    "            DocumentTypeId," +
                    "            SerieId" +
                    "       FROM DocHeadersManual AS DB" +
                    "  )" +
                    "  AS View1" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "               ON DocType.Id = View1.DocumentTypeId" +
                    "        LEFT JOIN XConfigDocumentsSeries \n" +
                    "               ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(View1.Closedate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )" +
                    "       AND DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "       AND View1.HoldingTaxValue > 0" +
                    "  GROUP BY View1.EntityKeyId,           View1.HoldingTaxValue; ";
                    // The marker is followed by the HoldingTaxValue test, which begins with AND,
                    // so the WHERE stays valid with or without a condition.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.AgeBalances:
                    #region AgeBalances
                    // Ageing is measured against the value from DbUtil.GetSessionDateTime.
                    // InicialDate and FinalDate play no part in this report.
                    DateTime Today = DbUtil.GetSessionDateTime();
                    // Per customer, splits checking-account movements into age buckets. Age is
                    // days = julianday(today) − julianday(ExpirationDate), cast to integer. The
                    // buckets are Period0 (below 0), Period1 (0–30), Period2 (31–60), Period3
                    // (61–90) and Period4 (over 90). Example: an expiration 45 days back falls in
                    // Period2. Bucket amounts use the matched header's duevalue, or 0 without a
                    // header, with credits negated. Unexpired sums Period1 through Period4. Total
                    // sums caTotal, the movement's own total. Numeric keys must lie in the
                    // {0}..{1} range; keys that cast to 0 other than '0' are kept regardless of
                    // range.
                    SQL = "SELECT  EntityKeyId,  EntityDescription,  Salesman,  round((Period1 + Period2 + Period3 + Period4),2) as Unexpired,  Period0,  Period1,  Period2,  Period3,  Period4,  Total  FROM  (" +
                    "SELECT  View1.EntityKeyId as EntityKeyId, View1.EntityDescription as EntityDescription, " +
                    " cust.Salesman AS Salesman" +
                    ", SUM(CASE WHEN Type = 'C' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) < 0 THEN round(((View1.Total + 0.000000)* (- 1)),2) WHEN Type = 'D' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) < 0 THEN round((View1.Total + 0.000000),2) ELSE 0.000000 END) AS Period0, SUM(CASE WHEN Type = 'C' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) >= 0 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 30 THEN round(((View1.Total + 0.000000) * (- 1)),2) WHEN Type = 'D' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) >= 0 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 30 THEN round((View1.Total + 0.000000),2) ELSE 0.000000 END) AS Period1, SUM(CASE WHEN Type = 'C' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 30 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 60 THEN round(((View1.Total + 0.000000) * (- 1)),2) WHEN Type = 'D' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 30 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 60 THEN round((View1.Total + 0.000000),2) ELSE 0.000000 END) AS Period2, SUM(CASE WHEN Type = 'C' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 60 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 90 THEN round(((View1.Total + 0.000000) * (- 1)),2) WHEN Type = 'D' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 60 AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 90 THEN round((View1.Total + 0.000000),2) ELSE 0.000000 END) AS Period3, SUM(CASE WHEN Type = 'C' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 90 THEN round(((View1.Total + 0.000000) * (- 1)),2) WHEN Type = 'D' AND ( CAST ( julianday( date('" + Today.ToString("yyyy-MM-dd") + "') ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 90 THEN round((View1.Total + 0.000000),2) ELSE 0.000000 END) AS Period4, ROUND(SUM(CASE WHEN Type = 'C' THEN round(((View1.caTotal + 0.000000) * (- 1)),2) WHEN Type = 'D' THEN round(((View1.caTotal + 0.000000)),2) ELSE 0.000000 END),2) AS Total FROM (SELECT " +
                    " CustomerKeyId as EntityKeyId, CustomerName as EntityDescription, " +
                    " case " +
                    "	when dh.id is not null then dh.duevalue " +
                    " else 0.000000 " +
                                "end as Total, " +
                    " ca.Total as caTotal, ca.DocumentTypeId, RegisterDate, ExpirationDate, Type" +
                    " FROM checkingaccountcustomers as ca LEFT JOIN" +
                    " xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid " +
                    " left join documentsheaders as dh on " +
                    " ca.docnumber = dh.number " +
                    " and ca.documenttypeid = dh.documenttypeid and ca.serieid = dh.serieid and ca.Description = xdt.Description " +
                    ") AS View1 " +
                    "     LEFT JOIN Entities as cust" +
                    "   ON cust.KeyId = View1.EntityKeyId WHERE (EntityKeyId <> '0' and cast(EntityKeyId as integer) >= {0} and cast(EntityKeyId as integer) <= {1}) " +
                    "  or (EntityKeyId <> '0' and ifnull(cast(EntityKeyId as integer),0) = 0)" +
                    " GROUP BY EntityKeyId Having round(Total,2) <> {2} ORDER BY cast(EntityKeyid AS INTEGER)) as View1;";

                    // filterParameters[0] and [1] bound the customer key range, and [2] is a total
                    // to exclude through HAVING round(Total,2) <> {2}. Passing 0 leaves out
                    // customers whose rounded total is exactly zero. Each value passes through
                    // ToSqlNumber, so '1,5' becomes 1.5, while null or non-numeric text throws
                    // before any query runs.
                    SQL = String.Format(SQL,
                                        ToSqlNumber(filterParameters[0]),
                                        ToSqlNumber(filterParameters[1]),
                                        ToSqlNumber(filterParameters[2]));

                    #endregion
                    break;
                case ReportType.BalanceSheet:
                    #region BalanceSheet
                    // Per customer, from all checking-account movements. MonthCredit and
                    // MonthDebit cover register days within the report's day range, with credits
                    // negated. YearCredit and YearDebit cover all of InicialDate's year. Balance
                    // adds movements up to FinalDate's day, debits negative and credits positive,
                    // each rounded to cents. Example: D 40.00 and C 25.00 give Balance -15.00 and
                    // BalanceType 'D'. A zero balance gets a blank BalanceType. Rows are ordered
                    // by the integer value of the customer key.
                    SQL = "Select \n" +
                        "	View1.EntityKeyId as EntityKeyId, \n" +
                        "	View1.EntityDescription as EntityDescription, \n" +
                        "	View1.MonthCredit as MonthCredit, \n" +
                        "	View1.MonthDebit as MonthDebit, \n" +
                        "	View1.YearCredit as YearCredit, \n" +
                        "	View1.YearDebit as YearDebit, \n" +
                        "	View1.Balance as Balance, \n" +
                        "	(CASE \n" +
                        "	 WHEN Balance < 0 THEN 'D' \n" +
                        "	 WHEN Balance > 0 THEN 'C' \n" +
                        "	 ELSE ' ' \n" +
                        "	 END) AS BalanceType" +
                        " FROM (\n" +
                        "	 \n" +
                        "	Select \n" +
                        "		CustomerKeyId AS EntityKeyId, \n" +
                        "		CustomerName AS EntityDescription, \n" +
                        "		SUM(ROUND((CASE \n" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE('" + InicialDateDay + "') AND DATE(Registerdate) <= DATE('" + FinalDateDay + "') \n" +
                        "			 THEN ((Total + 0.000000) * -1) \n" +
                        "			 ELSE 0.000000 \n" +
                        "		END),2)) as MonthCredit, \n" +
                        "		SUM(ROUND((CASE \n" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE('" + InicialDateDay + "') AND DATE(Registerdate) <= DATE('" + FinalDateDay + "') \n" +
                        "			 THEN (Total + 0.000000) \n" +
                        "			 ELSE 0.000000 \n" +
                        "		END),2)) as MonthDebit, \n" +
                        "		SUM(ROUND((CASE \n" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE('" + InternalConsumptionYear + "-01-01') AND DATE(Registerdate) <= DATE('" + InternalConsumptionYear + "-12-31') \n" +
                        "			 THEN ((Total + 0.000000) * -1) \n" +
                        "			 ELSE 0.000000 \n" +
                        "		END),2)) as YearCredit, \n" +
                        "		SUM(ROUND((CASE \n" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE('" + InternalConsumptionYear + "-01-01') AND DATE(Registerdate) <= DATE('" + InternalConsumptionYear + "-12-31') \n" +
                        "			 THEN (Total + 0.000000) \n" +
                        "			 ELSE 0.000000 \n" +
                        "		END),2)) as YearDebit, \n" +
                        "		ROUND(SUM(ROUND((CASE \n" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) <= DATE('" + FinalDateDay + "') THEN ((Total + 0.000000) * -1) \n" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) <= DATE('" + FinalDateDay + "')  THEN (Total + 0.000000) \n" +
                        "			 ELSE 0.000000 \n" +
                        "		END),2)),2) as Balance \n" +
                        "	from checkingaccountcustomers \n" +
                        "	Group By CustomerKeyId  ORDER BY CAST(CustomerKeyId AS INTEGER) " +
                        ") AS View1; ";
                    #endregion
                    break;
                case ReportType.CustomerTotalSummary:
                    #region CustomerTotalSummary
                    // Per entity key greater than 0, sums CashierFlow-signed totals of regular
                    // headers created between the two days, with no time test. Each total is
                    // rounded to cents as ROUND(Total * 100) / 100. Only entities whose summed
                    // total is at least the threshold are returned. The threshold is
                    // filterParameters[0] with commas read as decimal points, so '50,5' means
                    // 50.5. A null or non-numeric value throws before the query is built.
                    SQL =
                    "Select  " +
                    "	EntityKeyId, " +
                    "	EntityDescription, " +
                    "	EntityVat, " +
                    "	Total FROM ( " +
                    "	SELECT " +
                    "		EntityKeyId, " +
                    "		EntityDescription, " +
                    "		EntityVat, " +
                    "		SUM(CASE  " +
                    "			WHEN Doctype.CashierFlow = 1 THEN( (  ROUND(Total * 100 ) / 100 ) ) " +
                    "			WHEN Doctype.CashierFlow = 2 THEN( ( -1 )*( ROUND(Total * 100 ) / 100 ) )  " +
                    "			ELSE 0.000  " +
                    "		END ) AS Total " +
                    "	FROM " +
                    "		DocumentsHeaders " +
                    "	LEFT JOIN  XConfigDocumentsTypes AS DocType " +
                    "		   ON DocType.Id = DocumentTypeId " +
                    "	WHERE DATE (CreationDate) >= DATE('" + InicialDateDay + "') " +
                    "         AND " +
                    "         DATE (CreationDate) <= DATE('" + FinalDateDay + "') " +
                    "         AND " +
                    "         EntityKeyId > 0 " +
                    "	GROUP BY EntityKeyId ) AS View1 WHERE " +
                    "	View1.Total >= " + decimal.Parse(filterParameters[0].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + "; ";
                    #endregion
                    break;
                case ReportType.AnnulledMovementsByUser:
                    #region AnnulledMovementsByUser
                    // Lists deleted body lines from DocumentsBodysDeleted whose DeletedDate falls
                    // in the window. Quantity and Total are shown as absolute values, so a line
                    // stored as -2 shows 2. The user is the line's CloseUserId, and the reason
                    // text comes from ReasonsCancellation. Rows are ordered by user, then by
                    // deletion time. No document-type or series filter applies.
                    SQL = "SELECT     dbd.CloseUserId AS UserId," +
                    "     usr.Name AS UserName," +
                    "     strftime('%Y-%m-%d %H:%M:%S',dbd.DeletedDate) AS DateHour," +
                    "     dbd.ItemKeyId," +
                    "     dbd.ItemDescription," +
                    "     ABS(dbd.Quantity) AS Quantity," +
                    "     dbd.RetailPrice," +
                    "     ABS(dbd.Total) AS Total," +
                    "     CancelReason.Description AS CancellationReasonDescription" +
                    " FROM DocumentsBodysDeleted AS dbd " +
                    "     LEFT JOIN Users AS usr" +
                    "       ON dbd.CloseUserId = usr.Id" +
                    "     LEFT JOIN ReasonsCancellation AS CancelReason" +
                    "       ON CancelReason.Id = dbd.ReasonsCancellation" +
                    " WHERE " +
                    "  (" +
                    "	(DATE(dbd.DeletedDate) >= DATE('" + InicialDateDay + "') AND DATE(dbd.DeletedDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(dbd.DeletedDate) >= TIME('" + InicialDateHour + "') and TIME(dbd.DeletedDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(dbd.DeletedDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(dbd.DeletedDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " ) " +
                    " ORDER BY dbd.CloseUserId, dbd.DeletedDate;";
                    #endregion
                    break;
                case ReportType.DescountByUser:
                    #region DescountByUser
                    // Unions header discounts (credited to CloseUserId) with line discounts
                    // (credited to CreationUserId) for documents closed in the window. For a
                    // header with G = TotalTaxes + TotalIncome and p = DiscountValue −
                    // PaymentDivisionDiscount, DiscountValue is G·p/100, and OtherDiscountTotal is
                    // |Total − (G − G·p/100)|. Example: G 200, p 10 and Total 170 give 20 and 10.
                    // A line's discount is RetailPrice × Quantity × discount/100, so 5.00 × 3 at
                    // 20 gives 3.00. DocumentTotal sums header rows only. Groups whose discount
                    // sum is not positive are dropped.
                    SQL =
                        "SELECT     Docs.UserId AS UserId, " +
                        "    Usr.Name AS UserName, " +
                        "    ( docType.KeyId || ' ' || Docs.SerieId || '/' || Docs.Number ) AS DocumentId, " +
                        "    SUM(Docs.DiscountValue) AS TotalDiscount, " +
                        "    SUM(Docs.OtherDiscountTotal) AS OtherDiscountTotal, " +
                        "    SUM(CASE WHEN IsFrom LIKE 'Header' THEN Docs.Total ELSE 0 END) AS DocumentTotal " +
                        "  FROM ( SELECT " +
                        "    'Header' as IsFrom, " +
                        "    DocumentTypeId, " +
                        "    SerieId, " +
                        "    Number, " +
                        "    CloseUserId AS UserId, " +
                        "    ((DiscountValue - PaymentDivisionDiscount) + 0.000000) AS Discount, " +
                        "    (TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))) + 0.000000 as DiscountValue, " +
                        "    Abs(Total - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))))  as OtherDiscountTotal, " +
                        "    Total " +
                        "  FROM DocumentsHeaders" +
                        "  WHERE " +
                        "  (" +
                        "	(DATE(DocumentsHeaders.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(DocumentsHeaders.Closedate) <= DATE('" + FinalDateDay + "'))" +
                        "	AND " +
                        "	(" +
                        "		TIME(DocumentsHeaders.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(DocumentsHeaders.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                        "		OR" +
                        "		TIME(DocumentsHeaders.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DocumentsHeaders.CloseDate) <= TIME('" + FinalDateHour + "')" +
                        "	)" +
                        " ) UNION ALL " +
                        " SELECT " +
                        "    'Body' as IsFrom, " +
                        "    DocumentTypeId, " +
                        "    SerieId, " +
                        "    Number, " +
                        "    CreationUserId AS UserId, " +
                        "    Discount, " +
                        "    ((RetailPrice * Quantity) * ( (cast(discount as decimal(18,6)) + 0.000000) / 100.00) ) AS DiscountValue, " +

                        "        0 as OtherDiscountTotal, " +
                        "    Total " +
                        "  FROM DocumentsBodys" +
                        "  WHERE " +
                        "  (" +
                        "	(DATE(DocumentsBodys.Closedate) >= DATE('" + InicialDateDay + "') AND DATE(DocumentsBodys.Closedate) <= DATE('" + FinalDateDay + "'))" +
                        "	AND " +
                        "	(" +
                        "		TIME(DocumentsBodys.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(DocumentsBodys.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                        "		OR" +
                        "		TIME(DocumentsBodys.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DocumentsBodys.CloseDate) <= TIME('" + FinalDateHour + "')" +
                        "	)" +
                        " ) " +
                        " ) AS Docs " +
                        " LEFT JOIN XConfigDocumentsTypes AS docType" +
                        "        ON docType.Id = Docs.DocumentTypeId LEFT JOIN XConfigDocumentsSeries \n" +
                    "           ON XConfigDocumentsSeries.Id = Docs.SerieId " +
                        "  LEFT JOIN Users AS Usr" +
                        "        ON Usr.Id = Docs.UserId " +
                        " WHERE DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                        " GROUP BY Docs.UserId, Docs.DocumentTypeId, Docs.SerieId, Docs.Number " +
                        "  HAVING SUM(Docs.DiscountValue) > 0; ";
                    // The marker is placed before GROUP BY and HAVING, so documents outside the
                    // configured series never reach the per-user sums.
                    SQL = ApplyCertificationCriteria(SQL);
                    #endregion
                    break;
                case ReportType.TotalCashierByPaymentType:
                    #region TotalCashierByPaymentType
                    // Groups cash-register movements (CXMov rows with PaymentId > 0) by terminal,
                    // NDOCCX, day, user and payment id. The window ANDs separate date and time
                    // tests, like EmployeeChecking. OpenHour is the earliest time of a MovType 1
                    // row, and CloseHour the latest time of a MovType 6 row. Declared sums MovType
                    // 6 values and Sales sums every other type. Diff = ROUND(Declared − Sales, 2),
                    // so 100.00 declared against 97.50 gives 2.50. PaymentId 200 gets a fixed
                    // label; other ids show the payment type description or, failing that, the
                    // movement note.
                    SQL = "SELECT View2.Terminal AS Terminal," +
                    "       View2.NDocCX as NDocCX," +
                    "        View2.MovDate AS Date," +
                    "        View2.OpenHour AS OpenHour," +
                    "        View2.CloseHour AS CloseHour," +
                    "        View2.UserId AS UserId," +
                    "        usr.Name AS UserName," +
                    "        View2.PaymentId AS PaymentId," +
                    "        View2.CurrencyId as CurrencyId," +
                    "        View2.CurrencyRate as CurrencyRate," +
                    "        View2.CurrencyKeyId as CurrencyKeyId," +
                    "        View2.CurrencyDescription as CurrencyDescription," +
                    "       (CASE WHEN View2.PaymentId = 200 THEN 'Cartão' WHEN View2.PaymentId = 200 THEN 'Outros' ELSE View2.Description END ) AS PaymentDescription," +
                    "        View2.Declared AS Declared," +
                    "        View2.sales AS Sales," +
                    "        Round(View2.Declared - View2.Sales,2) AS Diff" +
                    "   FROM (" +
                    "     SELECT View1.NDocCX as NDocCX," +
                    "           MIN(CASE WHEN View1.MovType = 1 THEN  View1.Hours END) AS OpenHour," +
                    "           MAX(CASE WHEN View1.MovType = 6 THEN  View1.Hours END) AS CloseHour," +
                    "           View1.Terminal AS Terminal," +
                    "           DATE( View1.MovDate) AS MovDate," +
                    "           View1.UserId AS UserId," +
                    "           View1.PaymentId AS PaymentId," +
                    "           View1.CurrencyId as CurrencyId," +
                    "           View1.CurrencyRate as CurrencyRate," +
                    "           xconfigcurrency.KeyId as CurrencyKeyId," +
                    "           xconfigcurrency.Description as CurrencyDescription," +
                    "           IFNULL(pt.Description, View1.CXMovObs) AS Description," +
                    "           IFNULL( SUM( CASE WHEN View1.MovType = 6  THEN View1.Value END ), 0.00 ) AS Declared," +
                    "           IFNULL( SUM( CASE WHEN View1.MovType <> 6  THEN View1.Value END ), 0.00 ) AS Sales" +
                    "      FROM (" +
                    "         SELECT CXMovTerminal AS Terminal," +
                    "               CXMovNDOCCX as NDocCX," +
                    "               CXMovDate AS MovDate," +
                    "               CXMovTime AS Hours," +
                    "               CXMovUser AS UserId," +
                    "               CXMovObs," +
                    "               CXMovTypeId AS MovType," +
                    "               CXMovValue AS Value," +
                    "               PaymentId," +
                    "               CurrencyId," +
                    "               CurrencyRate" +
                    "          FROM CXMov" +
                    "          WHERE PaymentId > 0 " +
                    "                AND " +
                    "                DATE( CXMovDate ) >= DATE( '" + InicialDateDay + "' ) AND TIME( CXMovDate ) >= TIME('" + InicialDateHour + "')" +
                    "                AND " +
                    "                DATE( CXMovDate ) <= DATE( '" + FinalDateDay + "' ) AND TIME( CXMovDate ) <= TIME('" + FinalDateHour + "')" +
                    "    ) " +
                    "     AS View1" +
                    "     LEFT JOIN XConfigPaymentTypes AS pt" +
                    "            ON pt.Id = View1.PaymentId" +
                    "     LEFT JOIN xconfigcurrency on xconfigcurrency.Id = View1.CurrencyId" +
                    "     GROUP BY View1.Terminal,View1.NDOCCX, DATE(View1.MovDate), View1.UserId,View1.PaymentId ) AS View2" +
                    " LEFT JOIN Users as usr" +
                    "       ON usr.Id = View2.UserId; ";
                    #endregion
                    break;
                case ReportType.CurrentStock:
                    // Stock per item in the terminal's default warehouse, as of FinalDate. Orders
                    // count if their taxpointdate falls before FinalDate's day, or on that day at
                    // or before its time. StockFlow 2 subtracts and any other value adds. Zero
                    // rows make stock-controlled items of the listed types, with keys outside
                    // 9000–9099, appear even without orders. Example: stock 3, warning 10 and
                    // price 2 give Restore 7, Cost 14 and Inventory 6; stock 12 gives 0, 0 and 24.
                    // A NULL warning level fails the comparison, so Restore is |stock|.
                    SQL =
                        @"
				select
					KeyId,
					Description,
					GroupId,
					GroupDescription,
					round(currentstock,3) as CurrentStock,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)),3)
					end as Restore,
					case when currentstock > warningstock then
						0
					else
						round(abs(currentstock - ifnull(warningstock,0)) * purchasenetprice,3)
					end as Cost,
					round(currentstock * purchasenetprice,3) as Inventory
					from (
							
						select
							keyid,
							description,
							groupid,
							groupdescription,
							sum(quantity) as currentstock,
							warningstock,
							purchasenetprice
							from
							(
							select
								items.KeyId,
								items.Description,
								items.GroupId,
								ig.Description groupdescription,
								case when iso.StockFlow = 2 then
									-1 * iso.Quantity
								else
									iso.Quantity
								end as Quantity,
								items.warningstock,
								items.purchasenetprice
								from itemstockorders iso
								left join items on
									iso.ItemKeyId = items.KeyId
								left join itemsgroups ig on
									items.GroupId = ig.Id
								where
									(date(iso.taxpointdate) < date('" + FinalDateDay + @"') or (date(iso.taxpointdate) = date('" + FinalDateDay + @"') and time(iso.taxpointdate) <= time('" + FinalDateHour + @"')))
									and iso.warehouseid = " + IniFile.TerminalConfiguration.DefaultWarehouseId + @" 
						union all
							select
								items.KeyId,
								items.Description,
								items.groupid,
								ig.description,
								0 as Quantity,
								items.warningstock,
								items.purchasenetprice
								from items
								left join itemsgroups ig on
									items.groupid = ig.id
								where
									items.ItemType in (0,1,2,11) and
									items.StockControl = 1 and
									not (cast(items.KeyId as signed) >= 9000 and cast(items.keyid as signed) <= 9099)
						) tabx
						group by
							keyid,
							description,
							groupid,
							groupdescription
					)taby";
                    break;
                case ReportType.TotalByPaymentType:
                    // GlobalView unions three sources. The first is regular and manual headers
                    // created in the window, each joined to its invoice payment rows, so a split
                    // payment yields several rows; without payment rows the header's PaymentType
                    // and Total are used. The second is tips from regular headers, with payment
                    // type 0. The third is receipts not marked deleted. Totals divide by
                    // CurrencyRate while SubTotal keeps the paid amount: 50.00 at rate 2 gives
                    // Total 25.00 and SubTotal 50.00. A rate of 0 yields NULL in SQLite, which SUM
                    // skips. Results group by payment type and currency.
                    SQL =
                        " SELECT GlobalView.Creationdate AS Creationdate, " +
                        "        GlobalView.Terminal AS Terminal, " +
                        "        XConfigTerminals.Description AS TDescription, " +
                        "        GlobalView.PaymentTypeId AS Id, " +
                        "        ifnull(xconfigpaymenttypes.Description, '" + Language.Translate(14300) + "') AS Description, " +
                        "        ifnull(xconfigpaymenttypes.SendToCheckingAccount, '0') AS SendToCheckingAccount, " +
                        "        sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (GlobalView.Total + 0) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (GlobalView.Total + 0) ) ELSE 0 END) AS Total, " +
                        "        Sum(GlobalView.ReceiptTotal + 0) AS ReceiptTotal, " +
                        "        GlobalView.CurrencyId AS CurrencyId, " +
                        "        GlobalView.CurrencyRate AS CurrencyRate, " +
                        "        GlobalView.PaymentMechanism AS PaymentMechanism, " +
                        "        xconfigCurrency.Description CurrencyDescription, " +
                        "        sum(CASE WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (GlobalView.SubTotal + 0) WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (GlobalView.SubTotal + 0) ) ELSE 0 END) AS SubTotal, " +
                        "       (Select description from xconfigcurrency inner join xconfig on xconfig.DefaultCurrency = xconfigcurrency.Id) as GlobalCurrencyDescription" +
                        "   FROM (" +
                        "            SELECT DHM.CreationDate AS CreationDate, " +
                        "                   DHM.Number AS Number, " +
                        "                   DHM.SerieId AS SerieId, " +
                        "                   DHM.DocumentTypeId AS DocumentTypeId, " +
                        "                   DHM.Terminal AS Terminal, " +
                        "                   IPD.CurrencyId, " +
                        "                   IPD.CurrencyRate, " +
                        "                   IPD.PaymentMechanism, " +
                        "                   CASE WHEN IPD.PaymentTypeId IS NULL THEN DHM.PaymentType ELSE IPD.PaymentTypeId END AS PaymentTypeId, " +
                        "                   CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total / IPD.CurrencyRate, 2) END AS Total, " +
                        "                   0 AS ReceiptTotal, " +
                        "                   CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total, 2) END AS SubTotal " +
                        "              FROM (" +
                        "                       SELECT CreationDate, " +
                        "                              Number, " +
                        "                              SerieId, " +
                        "                              DocumentTypeId, " +
                        "                              Terminal, " +
                        "                              PaymentType, " +
                        "                              Total + 0 AS Total " +
                        "                         FROM documentsheaders"+
                "  WHERE " +
                "  (" +
                "	(DATE(documentsheaders.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(documentsheaders.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(documentsheaders.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(documentsheaders.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(documentsheaders.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(documentsheaders.CreationDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " )"+
                        "                       UNION ALL " +
                        "                       SELECT CreationDate, " +
                        "                              Number, " +
                        "                              SerieId, " +
                        "                              DocumentTypeId, " +
                        "                              Terminal, " +
                        "                              PaymentType, " +
                        "                              Total + 0 AS Total " +
                        "                         FROM docheadersmanual"+
                "  WHERE " +
                "  (" +
                "	(DATE(docheadersmanual.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(docheadersmanual.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(docheadersmanual.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(docheadersmanual.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(docheadersmanual.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(docheadersmanual.CreationDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " )"+
                        "                   )" +
                        "                   AS DHM " +
                        "                   LEFT JOIN " +
                        "                   invoicepaymentdetails AS IPD ON DHM.Number = IPD.InvoiceNumber AND " +
                        "                                                    DHM.SerieId = IPD.SerieId AND " +
                        "                                                    DHM.DocumentTypeId = IPD.DocumentTypeId" +
                        "            UNION ALL " +
                        "            SELECT DH.Creationdate, " +
                        "                   IPD.InvoiceNumber AS Number, " +
                        "                   IPD.SerieId AS SerieId, " +
                        "                   IPD.DocumentTypeId AS DocumentTypeId, " +
                        "                   DH.Terminal AS Terminal, " +
                        "                   IPD.CurrencyId, " +
                        "                   IPD.CurrencyRate, " +
                        "                   IPD.PaymentMechanism, " +
                        "                   0 AS PaymenttypeId, " +
                        "                   (IPD.TipValue / IPD.CurrencyRate) + 0 AS Total, " +
                        "                   0 AS ReceiptTotal, " +
                        "                   IPD.TipValue + 0 AS SubTotal " +
                        "              FROM DocumentsHeaders AS DH " +
                        "                   LEFT JOIN " +
                        "                   InvoicePaymentDetails AS IPD ON DH.Number = IPD.InvoiceNumber AND " +
                        "                                                   DH.SerieId = IPD.SerieId AND " +
                        "                                                   DH.DocumentTypeId = IPD.DocumentTypeId"+
                "  WHERE " +
                "  (" +
                "	(DATE(DH.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(DH.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(DH.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(DH.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(DH.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(DH.CreationDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " )"+
                        "               AND IPD.TipValue > 0" +
                        "            UNION ALL" +
                        "            SELECT receiptsheaders.CreationDate AS CreationDate," +
                        "                   receiptsheaders.Number AS Number," +
                        "                   receiptsheaders.SerieId AS SerieId," +
                        "                   receiptsheaders.DocumentTypeId AS DocumentTypeId," +
                        "                   receiptsheaders.Terminal AS Terminal," +
                        "                   receiptspaymentdetails.CurrencyId," +
                        "                   receiptspaymentdetails.CurrencyRate," +
                        "                   receiptspaymentdetails.PaymentMechanism," +
                        "                   receiptspaymentdetails.PaymentTypeId AS PaymentTypeId," +
                        "                   Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS Total," +
                        "                   Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS ReceiptTotal," +
                        "                   Round(receiptspaymentdetails.NetAmount + 0, 2) AS SubTotal" +
                        "              FROM receiptsheaders" +
                        "                   LEFT JOIN" +
                        "                   receiptspaymentdetails ON receiptsheaders.Guid = receiptspaymentdetails.DocumentGuid "+
                "  WHERE " +
                "  (" +
                "	(DATE(receiptsheaders.CreationDate) >= DATE('" + InicialDateDay + "') AND DATE(receiptsheaders.CreationDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(receiptsheaders.CreationDate) >= TIME('" + InicialDateHour + "') and TIME(receiptsheaders.CreationDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(receiptsheaders.CreationDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(receiptsheaders.CreationDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " )"+
                        "            AND receiptsHeaders.deleted = 0" +
                        "        )" +
                        "        AS GlobalView" +
                        "        LEFT JOIN " +
                        "          xconfigpaymenttypes ON xconfigpaymenttypes.Id = GlobalView.PaymentTypeId" +
                        "        LEFT JOIN " +
                        "          xconfigdocumentstypes ON xconfigdocumentstypes.Id = GlobalView.DocumentTypeId" +
                        "        LEFT JOIN " +
                        "          XConfigDocumentsSeries  ON XConfigDocumentsSeries.Id = GlobalView.SerieId"+
                        "        LEFT JOIN" +
                        "        XConfigTerminals ON XConfigTerminals.Id = GlobalView.Terminal" +
                        "        LEFT JOIN" +
                        "        XConfigCurrency ON XConfigCurrency.Id = GlobalView.CurrencyId" +
                        "  WHERE (xconfigdocumentstypes.DocumentType = " + ((int)range) + " OR xconfigdocumentstypes.InvoiceType = 'RE') and ifnull(xconfigpaymenttypes.SendToCheckingAccount, 0) <> 1  <<CERTIFICATIONNUMBER>> " +

                        "  GROUP BY GlobalView.PaymentTypeId," +
                        "           GlobalView.CurrencyId ";
                    // Replaces the marker before any day column is appended. The text ends in its
                    // GROUP BY list with no semicolon, which is what lets the next step extend it.
                    SQL = ApplyCertificationCriteria(SQL);

                    // filterParameters[0] equal to "1" adds the creation day to the GROUP BY,
                    // giving one row per payment type, currency and day. Any other value keeps
                    // totals for the whole window. An empty filterParameters array throws here.
                    if (filterParameters[0] == "1")
                    {
                        SQL += ", DATE(GlobalView.CreationDate) ";
                    }
                    break;
                case ReportType.CustomerDetailedBalance:
                    // The customer key goes into single-quoted literals three times below, so its
                    // quotes are doubled. A null key becomes an empty string.
                    string customerKeyId = (filterParameters[0] ?? "").Replace("'", "''");
                    // Lists the customer's checking-account movements, each joined to the document
                    // lines or receipt lines with the same type, series and number. A movement
                    // matching three lines gives three rows. An unmatched movement gets defaults:
                    // 'MOV' keys, Quantity 1, a fixed description, and its own Total as price and
                    // total. A receipt line's ItemKeyId reads like 'AB 1/25', and its Total is
                    // NetAmount less the header discount, so 80.00 at 10 gives 72.00.
                    // DistinctField (line or receipt Id) stops DISTINCT from merging identical
                    // lines. Rows are ordered by register day.
                    SQL =
                        "Select distinct *  from ( SELECT cc.CustomerKeyId AS CustomerKeyId, " +
                        "       cc.CustomerName AS CustomerName, " +
                        "       DATE( cc.RegisterDate ) AS RegisterDate, " +
                        "       IFNULL( bodys.Number, cc.InternalNumber ) AS Number, " +
                        "       IFNULL( bodys.SerieId, 0 ) AS SerieId, " +
                        "       IfNULL( bodys.DocumentTypeId, 0 ) AS DocumentTypeId, " +
                        "       IfNULL( bodys.DocumentType, 'MOV' ) AS DocumentType, " +
                        "       IFNULL( bodys.ItemKeyId, 'MOV' ) AS ItemKeyId, " +
                        "       IFNULL( bodys.Quantity, 1 ) AS Quantity, " +
                        "       IFNULL( bodys.ItemDescription, 'Movimento manual' ) AS ItemDescription, " +
                        "       IFNULL( bodys.RetailPrice, cc.Total ) AS RetailPrice, " +
                        "       IFNULL( bodys.ServiceTaxValue, 0) AS ServiceTaxValue, " +
                        "       IFNULL( bodys.Total,cc.Total) as Total, " +
                        "       IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,"+
                        "        bodys.DistinctField" +
                        "  FROM checkingaccountcustomers AS cc" +
                        "       LEFT JOIN (" +
                        "     SELECT bodys.Number AS Number," +
                        "           bodys.SerieId AS SerieId," +
                        "           bodys.DocumentTypeId AS DocumentTypeId," +
                        "           docType.KeyId AS DocumentType," +
                        "           bodys.ItemKeyId AS ItemKeyId," +
                        "           bodys.Quantity AS Quantity," +
                        "           bodys.ItemDescription AS ItemDescription," +
                        "           bodys.RetailPrice AS RetailPrice," +
                        "           bodys.ServiceTaxValue as ServiceTaxValue," +
                        "          bodys.TotalAmount + bodys.ServiceTaxValue AS Total," +
                        "           IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,"+
                        "            bodys.Id as DistinctField" +
                        "      FROM DocumentsBodys AS bodys" +
                        "           LEFT JOIN xconfigdocumentstypes AS docType" +
                        "                  ON docType.Id = bodys.DocumentTypeId" +
                        "     WHERE bodys.EntityKeyId = '" + customerKeyId + "' " +
                        "    UNION ALL " +
                        "    SELECT IFNULL( rh.Number, 0 ) AS Number," +
                        "           IFNULL( rh.SerieId, 0 ) AS SerieId," +
                        "           IfNULL( rh.DocumentTypeId, 0 ) AS DocumentTypeId," +
                        "           IfNULL( rhDocType.KeyId, '' ) AS DocumentType," +
                        "           rbDocType.KeyId || ' ' || rb.SerieId || '/' || rb.Number AS ItemKeyId," +
                        "           1 AS Quantity," +
                        "           IFNULL( rbDocType.Description, '' ) AS ItemDescription," +
                        "           IFNULL( rb.NetAmount, 0 ) AS RetailPrice," +
                        "           0 as ServiceTaxValue,"+
                        "           rb.Netamount -( rb.Netamount *( ( rh.DiscountValue / 100.00 ) + 0.000000 )  ) AS Total," +
                        "           IFNULL( rh.DiscountValue, 0 ) AS DiscountValue,"+
                        "            rh.Id as DistinctField" +

                        "      FROM receiptsheaders AS rh" +
                        "           LEFT JOIN receiptsbodys AS rb" +
                        "                  ON rh.Guid = rb.DocumentGuid" +
                        "           LEFT JOIN xconfigdocumentstypes AS rhDocType" +
                        "                  ON rhDocType.Id = rh.DocumentTypeId" +
                        "           LEFT JOIN xconfigdocumentstypes AS rbDocType" +
                        "                  ON rbDocType.Id = rb.DocumentTypeId" +
                        "     WHERE rh.EntityKeyId = '" + customerKeyId + "'" +
                        " )  AS bodys" +
                        "              ON cc.DocumentTypeId = bodys.DocumentTypeId " +
                        " AND cc.SerieId = bodys.SerieId " +

                        " AND cc.DocNumber = bodys.Number " +
                        " WHERE cc.CustomerKeyId = '" + customerKeyId + "') AS View1 " +
                        " WHERE " +
                    "  (" +
                    "	(DATE(View1.RegisterDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.RegisterDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.RegisterDate) >= TIME('" + InicialDateHour + "') and TIME(View1.RegisterDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.RegisterDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.RegisterDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " )"+
                    " ORDER BY View1.RegisterDate; ";
                    break;
                case ReportType.TotalOfferByBar:
                    // Per bar, item and creating user, over regular and manual lines of sales
                    // types closed in the window. Inside each branch, Quantity, TotalOutDiscount
                    // (Quantity × RetailPrice) and Total are signed by CashierFlow. Lines with
                    // IsOffer <> 0 feed the Offer columns, where OfferPurchaseValue adds the
                    // item's PurchasePrice once per line. Non-offers at DiscountValue 100 feed the
                    // Signed columns, and other non-offers feed the Sales columns. Example: 2
                    // offered units at 3.50 give OfferQuantity 2 and OfferSaleValue 7.00. A NULL
                    // IsOffer matches none. Groups with no offered or signed quantity are dropped.
                    SQL = "SELECT   " +
                    "	View1.Bar as Bar, " +
                    "	View1.CreationUserId AS UserId, " +
                    "	Usr.Name AS UserName," +
                    "    View1.ItemKeyId AS ItemKeyId, " +
                    "     View1.ItemDescription AS ItemDescription, " +
                    "     SUM(CASE" +
                    "        WHEN IsOffer <> 0 THEN View1.Quantity" +
                    "        ELSE 0.000 " +
                    "    END) AS OfferQuantity, " +
                    "	SUM(CASE " +
                    "		WHEN View1.IsOffer <> 0 THEN IFNULL(plu.PurchasePrice,0.000)" +
                    "        ELSE 0.000 " +
                    "    END) AS OfferPurchaseValue, " +
                    "    SUM(CASE " +
                    "		WHEN View1.IsOffer <> 0 THEN View1.TotalOutDiscount" +
                    "        ELSE 0.000 " +
                    "    END) AS OfferSaleValue, " +
                    "    SUM(CASE" +
                    "        WHEN View1.IsOffer = 0 AND View1.DiscountValue = 100 THEN View1.Quantity" +
                    "        ELSE 0.000 " +
                    "    END) AS QuantitySigned," +
                    "	SUM(CASE " +
                    "        WHEN View1.IsOffer = 0 and View1.DiscountValue = 100 THEN View1.TotalOutDiscount" +
                    "		ELSE 0.000 " +
                    "    END) AS ValueSigned, " +
                    "     SUM(CASE " +
                    "		WHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Quantity" +
                    "		ELSE 0.000" +
                    "	END) AS SalesQuantity," +
                    "	SUM(CASE" +
                    "		WHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Total" +
                    "		ELSE 0.000" +
                    "	END)  AS SalesValue " +
                    "   FROM (" +
                    "        SELECT" +
                    "			Bar," +
                    "			CreationUserId, " +
                    "            ItemKeyId, " +
                    "             ItemDescription, " +
                    "			CASE " +
                    "				WHEN Doctype.CashierFlow = 1 THEN Quantity" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
                    "				ELSE 0.000" +
                    "			END AS Quantity, " +
                    "            CloseDate, " +
                    "             DocumentTypeId, " +
                    "             SerieId, " +
                    "            IsOffer, " +
                    "             DiscountValue, " +
                    "			RetailPrice," +
                    "			CASE " +
                    "				WHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
                    "				ELSE 0.000" +
                    "			END AS TotalOutDiscount," +
                    "			CASE " +
                    "				WHEN Doctype.CashierFlow = 1 THEN Total" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
                    "				ELSE 0.000" +
                    "			END AS Total" +
                    "	   FROM DocumentsBodys As db" +
                    "	   LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "			  ON DocType.Id = db.DocumentTypeId " +
                      "        LEFT JOIN XConfigDocumentsSeries " +
                    "              ON XConfigDocumentsSeries.Id = db.SerieId" +
                    " WHERE DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    "	  UNION ALL " +
                    "		SELECT" +
                    "			Bar," +
                    "			CreationUserId, " +
                    "            ItemKeyId, " +
                    "             ItemDescription," +
                    "			CASE " +
                    "				WHEN Doctype.CashierFlow = 1 THEN Quantity" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
                    "				ELSE 0.000 " +
                    "			END AS Quantity, " +
                    "            CloseDate, " +
                    "             DocumentTypeId, " +
                    "             SerieId, " +
                    "            IsOffer, " +
                    "             DiscountValue, " +
                    "			RetailPrice," +
                    "			CASE" +
                    "				WHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
                    "				ELSE 0.000" +
                    "			END AS TotalOutDiscount," +
                    "			CASE " +
                    "				WHEN Doctype.CashierFlow = 1 THEN Total" +
                    "				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
                    "				ELSE 0.000" +
                    "			END AS Total" +
                    "	   FROM DocBodysManual AS DBM" +
                    "        LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "			  ON DocType.Id = DBM.DocumentTypeId " +
                      "        LEFT JOIN XConfigDocumentsSeries " +
                    "              ON XConfigDocumentsSeries.Id = DBM.SerieId" +
                    " WHERE DocType.DocumentType = " + ((int)range) + " <<CERTIFICATIONNUMBER>> " + ") AS View1 " +
                    "  LEFT JOIN Items As plu" +
                    "		ON plu.keyId = View1.ItemKeyId" +
                    "  LEFT JOIN Users AS Usr" +
                    "		ON Usr.Id = View1.CreationUserId " +
                    " WHERE " +
                    "  (" +
                    "	(DATE(View1.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(View1.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(View1.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(View1.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(View1.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    " ) " +
                    " GROUP BY View1.Bar," +
                    "		  View1.ItemKeyId," +
                    "		  View1.CreationUserId" +
                "         HAVING OfferQuantity > 0 OR QuantitySigned > 0 ORDER BY View1.Bar, View1.CreationUserId, " + DbUtil.GetSQLOrderBy("View1.ItemKeyId") + ";  ";
                    // The marker appears in both branches. ApplyCertificationCriteria uses
                    // string.Replace, which replaces every occurrence, so both halves get the same
                    // condition.
                    SQL = ApplyCertificationCriteria(SQL);
                    break;
                case ReportType.CheckingByEmployee:
                    // Uses only InicialDate's day. Each check-in (MovementType 1) is paired with
                    // the same employee's check-outs (MovementType 2) at or after it, and MIN
                    // keeps the earliest. Date and Hours are joined into one 'date time' text so
                    // DATETIME can compare them, and a check-out on a later day also qualifies.
                    // Grouping by EmployeeId alone gives one row per employee. CheckIn then comes
                    // from one row of the group, and CheckOut is the earliest check-out after any
                    // of that day's check-ins. Without a check-out, CheckOut is NULL. TotalTime is
                    // the constant 0.
                    SQL =
                        "SELECT " +
                        "	View1.EmployeeId AS EmployeeId, " +
                        "	Usr.Name AS EmployeeName, " +
                        "	View1.EnterDate AS CheckIn, " +
                        "	MIN((DATE(empChk.Date) || ' ' || TIME(empChk.Hours))) AS CheckOut, " +
                        "    0 as TotalTime" +
                        " FROM (" +
                        "  	      SELECT	EmployeeChecking.Id AS Id, " +
                        "	      (DATE(Date) || ' ' || TIME(Hours)) AS EnterDate, " +
                        "	      EmployeeId, " +
                        "	      MovementType " +
                        "	      FROM employeechecking " +
                        "	      WHERE DATE(date) = DATE('" + InicialDateDay + "') AND MovementType = 1 " +
                        "	 ) AS View1" +
                        " LEFT JOIN employeechecking AS empChk" +
                        " ON " +
                        "	empChk.EmployeeId = View1.EmployeeId " +
                        "	AND " +
                        "	DATETIME((DATE(empChk.Date) || ' ' || TIME(empChk.Hours))) >= DATETIME(View1.EnterDate) " +
                        "	AND " +
                        "	empChk.MovementType = 2" +
                        " LEFT JOIN Users As Usr " +
                        "	ON Usr.Id = View1.EmployeeId" +
                        " GROUP BY View1.EmployeeId; ";
                    break;
                case ReportType.CheckingByEmployeeGrouped:
                    // Builds exactly the same SQL text as CheckingByEmployee, so both report types
                    // return the same rows for the same InicialDate.
                    SQL =
                        "SELECT " +
                        "	View1.EmployeeId AS EmployeeId, " +
                        "	Usr.Name AS EmployeeName, " +
                        "	View1.EnterDate AS CheckIn, " +
                        "	MIN((DATE(empChk.Date) || ' ' || TIME(empChk.Hours))) AS CheckOut, " +
                        "    0 as TotalTime" +
                        " FROM (" +
                        "  	      SELECT	EmployeeChecking.Id AS Id, " +
                        "	      (DATE(Date) || ' ' || TIME(Hours)) AS EnterDate, " +
                        "	      EmployeeId, " +
                        "	      MovementType " +
                        "	      FROM employeechecking " +
                        "	      WHERE DATE(date) = DATE('" + InicialDateDay + "') AND MovementType = 1 " +
                        "	 ) AS View1" +
                        " LEFT JOIN employeechecking AS empChk" +
                        " ON " +
                        "	empChk.EmployeeId = View1.EmployeeId " +
                        "	AND " +
                        "	DATETIME((DATE(empChk.Date) || ' ' || TIME(empChk.Hours))) >= DATETIME(View1.EnterDate) " +
                        "	AND " +
                        "	empChk.MovementType = 2" +
                        " LEFT JOIN Users As Usr " +
                        "	ON Usr.Id = View1.EmployeeId" +
                        " GROUP BY View1.EmployeeId; ";
                    break;
                case ReportType.InternalConsumptionByEmp:
                    // Regular body lines closed in the window, joined to their headers by type,
                    // series and number. A line is kept only if its header's type is the sales
                    // document type and the header DocumentTypeId equals
                    // GlobalVars.GlobalXConfigBE.ICDocumentTypeId. Rows are grouped by the
                    // header's entity and the item, summing Quantity and each line's TotalAmount
                    // rounded to cents. Example: 2.333 and 1.333 give 2.33 + 1.33 = 3.66. Amounts
                    // are not signed by CashierFlow, and manual lines are not read.
                    SQL =
                        @"
									select
										EntityKeyId,
										EntityDescription,
										ItemKeyId,
										ItemDescription,
										sum(Quantity) as Quantity,
										sum(round(total,2)) as Total
										from
										(
											select
												xt.KeyId,
												dh.SerieId,
												dh.Number,
												dh.EntityKeyId as EntityKeyId,
												dh.EntityDescription as EntityDescription,
												db.CreationDate,
												db.ItemKeyId as ItemKeyId,
												db.ItemDescription as ItemDescription,
												db.Quantity as Quantity,
												TotalAmount as Total
												from DocumentsBodys db
												left join DocumentsHeaders dh on
													db.DocumentTypeId = dh.DocumentTypeId and
													db.SerieId = dh.SerieId and
													db.Number = dh.Number
												left join XConfigDocumentsTypes xt on
													dh.DocumentTypeId = xt.Id
												LEFT JOIN XConfigDocumentsSeries 
												        ON XConfigDocumentsSeries.Id = dh.SerieId 
											WHERE  
											    (DATE(db.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(db.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(db.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(db.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(db.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(db.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +

                    @" 	
												 AND xt.DocumentType = "
                        + ((int)range) + " <<CERTIFICATIONNUMBER>> " +
                    @"  AND dh.DocumentTypeId = "
                        + GlobalVars.GlobalXConfigBE.ICDocumentTypeId + @"
										) as Tabx
										group by
											EntityKeyId,
											EntityDescription,
											ItemKeyId,
											ItemDescription";
                    // The marker follows the xt.DocumentType test inside the subquery. The
                    // condition names xconfigdocumentsseries, which the subquery joins on the
                    // header's SerieId.
                    SQL = ApplyCertificationCriteria(SQL);
                    break;
                case ReportType.InternalConsumptionDetail:
                    // Same rows and filters as InternalConsumptionByEmp, but not grouped. Each
                    // body line is listed with its document type KeyId, series, number, entity,
                    // creation time, item, quantity and TotalAmount. Rows are ordered by entity
                    // key and then by the line's creation time. Amounts keep their stored sign,
                    // with no CashierFlow adjustment.
                    SQL =
                        @"
						select
							xt.KeyId as DocumentType,
							dh.SerieId,
							dh.Number,
							dh.EntityKeyId,
							dh.EntityDescription,
							db.CreationDate,
							db.ItemKeyId,
							db.ItemDescription,
							db.Quantity,
							db.TotalAmount as Total
							from DocumentsBodys db
							left join DocumentsHeaders dh on
								db.DocumentTypeId = dh.DocumentTypeId and
								db.SerieId = dh.SerieId and
								db.Number = dh.Number
							left join XConfigDocumentsTypes xt on
								dh.DocumentTypeId = xt.Id
							LEFT JOIN XConfigDocumentsSeries 
							    ON XConfigDocumentsSeries.Id = dh.SerieId 
							WHERE  
							    (DATE(db.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(db.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                    "	AND " +
                    "	(" +
                    "		TIME(db.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(db.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                    "		OR" +
                    "		TIME(db.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(db.CloseDate) <= TIME('" + FinalDateHour + "')" +
                    "	)" +
                    @" 	
								 AND xt.DocumentType = " + ((int)range) + @" <<CERTIFICATIONNUMBER>> 
								  AND dh.DocumentTypeId = " + GlobalVars.GlobalXConfigBE.ICDocumentTypeId + @"
							order by
								dh.EntityKeyId,
								db.CreationDate;";
                    // Replaces the marker placed between the two document-type tests. The
                    // condition is ANDed there, so the ICDocumentTypeId test that follows still
                    // applies.
                    SQL = ApplyCertificationCriteria(SQL);
                    break;
                case ReportType.TotalUserCommission:
                    // filterParameters[0] equal to "0" derives each line's commission rate from
                    // item, group or user settings. Any other value, including null, uses the
                    // Commission stored on the body line.
                    if (filterParameters[0] == "0")
                    {
                        // Each line's rate is the first positive of item Commission, item group
                        // Commission and user Commission, else 0. Lines with a rate of 0 are
                        // dropped by the outer WHERE. CommissionAmount is rate/100 × TotalAmount
                        // and CommissionNetAmount is rate/100 × TotalNetAmount, both signed by
                        // CashierFlow. Example: item 0, group 5 and user 3 give a rate of 5, so a
                        // TotalAmount of 40.00 earns 2.00. Only regular lines of sales types with
                        // Deleted = 0, closed in the window, are read. Results are grouped by
                        // creating user.
                        SQL = "SELECT docs.CreationUserId AS CreationUserId, " +
                    "       docs.CreationUserName AS CreationUserName, " +
                    "	sum(CASE " +
                    "	WHEN CashierFlow = 1 THEN ( Quantity + 0.000000 ) " +
                    "	WHEN CashierFlow = 2 THEN ( -1 * ( Quantity + 0.000000) ) " +
                    "	ELSE 0.000000 " +
                    "	END) AS Quantity, " +
                    "	sum(CASE " +
                    "	WHEN CashierFlow = 1 THEN ( TotalAmount + 0.000000 ) " +
                    "	WHEN CashierFlow = 2 THEN ( -1 * ( TotalAmount + 0.000000) ) " +
                    "	ELSE 0.000000 " +
                    "	END) AS TotalAmount, " +
                    "	sum(CASE " +
                    "	WHEN CashierFlow = 1 THEN ( ( (Commission + 0.000) / 100.00 ) * TotalAmount + 0.000000 ) " +
                    "	WHEN CashierFlow = 2 THEN ( -1 * ( ( (Commission + 0.000) / 100.00 ) * TotalAmount + 0.000000 ) ) " +
                    "	ELSE 0.000000 " +
                    "	END) AS CommissionAmount, " +
                    "   sum(CASE \n" +
                    "   WHEN CashierFlow = 1 THEN ( ( (Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) \n" +
                    "   WHEN CashierFlow = 2 THEN ( -1 * ( ( (Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) ) \n" +
                    " ELSE 0.000000 \n" +
                    " END) AS CommissionNetAmount" +
                    " FROM ( " +
                    "	SELECT " +
                    "		CreationUserId," +
                        "       usr.Name AS CreationUserName, \n" +
                        "		Quantity, " +
                        "		TotalAmount, \n" +
                        "		( CASE " +
                        "			WHEN IFNULL(it.Commission, 0) > 0 THEN it.Commission " +
                        "			WHEN IFNULL(itg.Commission,0) > 0 THEN itg.Commission " +
                        "			WHEN IFNULL(usr.Commission,0) > 0 THEN usr.Commission " +
                        "			ELSE 0 " +
                        "		END ) AS Commission, " +
                        "		TotalNetAmount, " +
                        "       xconfigdocumentstypes.CashierFlow as CashierFlow \n" +
                        "	FROM documentsbodys AS doc\n" +
                        "	LEFT JOIN Items AS it " +
                        "		   ON It.KeyId = doc.ItemKeyId " +
                        "	LEFT JOIN ItemsGroups AS itg " +
                        "		   ON itg.Id = doc.ItemGroupId " +
                        "	LEFT JOIN Users AS usr " +
                        "		   ON usr.Id = doc.CreationUserId" +
                        "     LEFT JOIN xconfigdocumentstypes \n" +
                        "         ON xconfigdocumentstypes.id = doc.documenttypeid" +
                        
                "  WHERE " +
                "  (" +
                "	(DATE(doc.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(doc.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(doc.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(doc.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(doc.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(doc.CloseDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " ) " +
                    "	AND xconfigdocumentstypes.DocumentType = " + ((int)range) + "		AND Deleted = 0 ) AS docs WHERE " +
                    "	docs.Commission <> 0 GROUP BY docs.CreationUserId;";
                    }
                    else
                    {
                        // Uses doc.Commission as the rate, dropping lines where it is 0 or Deleted
                        // is not 0 before grouping by creating user. Example: Commission 10 on a
                        // TotalAmount of 15.00 gives 1.50, or -1.50 on a CashierFlow 2 type. This
                        // branch has no certification marker either, so no series condition
                        // applies.
                        SQL =
                    "SELECT " +
                    "	doc.CreationUserId AS CreationUserId, " +
                    "   SUser.name AS CreationUserName,\n " +
                "   sum(CASE " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( Quantity + 0.000000 ) " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( Quantity + 0.000000) ) " +
                "	ELSE 0.000000 " +
                "	END) AS Quantity, " +
                "	sum(CASE " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( TotalAmount + 0.000000 ) " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( TotalAmount + 0.000000) ) " +
                "	ELSE 0.000000 " +
                "	END) AS TotalAmount, " +
                "	sum(CASE " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( ( (doc.Commission + 0.00) / 100.00 ) * TotalAmount + 0.000000 ) " +
                "	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( ( (doc.Commission + 0.00) / 100.00 ) * TotalAmount + 0.000000 ) ) " +
                "	ELSE 0.000000 " +
                "	END) AS CommissionAmount, " +
                "    sum(CASE \n" +
                "      WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( ( ( doc.Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) \n" +
                "      WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( ( (doc.Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) ) \n" +
                "    ELSE 0.000000\n " +
                "    END) AS CommissionNetAmount " +
                    "   FROM documentsbodys AS doc" +
                    "   LEFT JOIN Users AS SUser " +
                    "	   ON SUser.Id = doc.CreationUserId" +
                    "   LEFT JOIN xconfigdocumentstypes " +
                    "       ON xconfigdocumentstypes.id = doc.documenttypeid" +
                    
                " WHERE " +
                "  (" +
                "	(DATE(doc.CloseDate) >= DATE('" + InicialDateDay + "') AND DATE(doc.CloseDate) <= DATE('" + FinalDateDay + "'))" +
                "	AND " +
                "	(" +
                "		TIME(doc.CloseDate) >= TIME('" + InicialDateHour + "') and TIME(doc.CloseDate) <= TIME('" + FinalTimeTillMidNight + "')" +
                "		OR" +
                "		TIME(doc.CloseDate) >= TIME('" + InicialTimeOfNewDay + "') and TIME(doc.CloseDate) <= TIME('" + FinalDateHour + "')" +
                "	)" +
                " ) " +
                    "   AND xconfigdocumentstypes.DocumentType = " + ((int)range) + "" +
                    "	AND doc.Commission <> 0 " +
                    "	AND doc.Deleted = 0 " +
                    " GROUP BY CreationUserId;";
                    }
                    break;

                case ReportType.ItemList:
                    // Lists items with barcode (empty text when NULL) and retail price columns.
                    // Keys whose integer value lies from 9000 through 9100 are left out. Ordering
                    // is by the integer value of the key, and keys that cast to 0 or less sort
                    // last through the large constant. No date filter applies.
                    SQL =
                        @"
                        select
                            keyid as itemKeyid,
                            description as itemDescription,
                            ifnull(barcode,'') as itemBarcode,
                            retailprice1 as itemPVP1,
                            retailprice2 as itemPVP2,
                            retailprice3 as itemPVP3,
                            retailprice4 as itemPVP4,
                            retailprice1 as itemPVP5
                            from items
                            where
                                cast(keyid as INTEGER) < 9000 or
                                cast(keyid as INTEGER) > 9100
                            order by
                                case when cast(keyid as INTEGER) > 0 then cast(keyid as INTEGER) else 999999999 end";
                    break;
                default:
                    // A report type without a case ends here with an exception whose message names
                    // the type. Nothing is executed, and because the method exits by throwing,
                    // reportQuery needs no value.
                    throw new Exception("ReportInfo: Query Mising in Sqlite Data Access \nType: " + reptype.ToString());
            }
            #region EXECUTA QUERIES

            // As an out parameter, reportQuery must be assigned before a normal return. It is set
            // to the final SQL inside the try.
            reportQuery = "";

            try
            {
                // Captures SQL after every substitution: format items, certification criteria and
                // the optional day grouping. SQL2 is not included.
                reportQuery = SQL;

                // Trim makes a whitespace-only SQL2 count as empty. SQL2 starts as "" and is only
                // ever replaced by string results, so it is not null here.
                if (!string.IsNullOrEmpty(SQL2.Trim()))
                {
                    // Runs before GetDataTable because PLUTotalByBar's SQL reads the tables this
                    // script rebuilds. If the script fails, SQL does not run.
                    ExecuteCommand(SQL2);
                }

                // The DataTable returned by GetDataTable is returned to the caller unchanged.
                return GetDataTable(SQL);
            }
            catch (Exception exc)
            {
                // An exception from either statement is passed to Log.Write and then thrown again
                // to the caller. There is no retry and no empty-table fallback.
                Log.Write(exc);
                throw exc;
            }
            #endregion
        }

        /// <summary>
        /// Turns a comma-separated list of ids into a comma-separated list of integer literals for
        /// an SQL IN clause. Empty entries are skipped. Spaces and surrounding single or double
        /// quotes are removed from each entry. Text that is not a whole number throws
        /// FormatException, and a value beyond the range of long throws OverflowException.
        /// </summary>
        private static string ToSqlIntegerList(string values)
        {
            // Example: " 3, '7',,12" splits into " 3", " '7'" and "12" (the empty entry is
            // removed), parses to 3, 7 and 12, and joins as "3,7,12". Parsing and printing both
            // use the invariant culture, so no group separators or local digits appear.
            return string.Join(",", values.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => long.Parse(v.Trim().Trim('\'', '"').Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)
                    .ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Turns caller text into an invariant-culture decimal literal. Commas are first turned
        /// into points, so '1,5' gives 1.5. '1.234,5' becomes '1.234.5' and throws FormatException.
        /// A null value becomes "" and throws the same way.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            // Example: "  12,50 " is parsed with NumberStyles.Number, which allows the surrounding
            // spaces and a sign, and prints as "12.50" with a point. That text can be placed into
            // SQL unquoted.
            return decimal.Parse((value ?? "").Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces every &lt;&lt;CERTIFICATIONNUMBER&gt;&gt; marker in sql with a condition on
        /// xconfigdocumentsseries.CertificationNumber, or with nothing. The query must join
        /// XConfigDocumentsSeries for the condition to resolve.
        /// </summary>
        private static string ApplyCertificationCriteria(string sql)
        {
            // Reads the criteria from the terminal configuration at each call, so a changed
            // setting affects the next report built.
            string criteria = IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria;
            // An empty or null setting removes the marker. Otherwise " and
            // xconfigdocumentsseries.CertificationNumber = " plus the setting text is inserted
            // unquoted. Example: a setting of 5 yields "... and
            // xconfigdocumentsseries.CertificationNumber = 5". string.Replace handles every
            // occurrence, so texts with the marker in several branches are covered.
            return sql.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(criteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + criteria);
        }
    }
}
