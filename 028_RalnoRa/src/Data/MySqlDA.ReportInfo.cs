/*
 * Builds one MySQL report query per ReportType and returns its rows as a DataTable. GetReportInfo
 * first turns the initial and final DateTime into date text, time text, month and year text, and a
 * pair of bounds that let a time window cross midnight. A switch then assembles the chosen
 * report's SQL by string concatenation and placeholder replacement, adding the terminal's
 * certification-number criterion where a report joins document series. One report also builds a
 * preparatory script that rebuilds two work tables, and that script runs before the main query
 * reads them. SqlNumber and SqlNumberList turn caller filter strings into invariant numeric text
 * before splicing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using MySql.Data.MySqlClient;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
        /// <summary>
        /// Runs the report chosen by reptype over the window from InicialDate to FinalDate and
        /// returns its rows; reportQuery receives the SQL that is run. Which filterParameters
        /// entries are read, and how, depends on the report: some index them directly, so callers
        /// must pass at least that many elements, while others ignore the array. The document
        /// reports filter on the sales document type held in docType and sign amounts through
        /// CashierFlow or StockFlow; many also union the live tables with their manual
        /// counterparts. A report type without a case throws before any SQL runs.
        /// </summary>
        public DataTable GetReportInfo(Utils.ReportType reptype,DateTime InicialDate,DateTime FinalDate,out string reportQuery,params string[] filterParameters)
		{
			#region Declarations 

			// Assigned only from GetDataTable inside the try block, so it is never read before a
			// query has run.
			DataTable dt;

            // docType is never reassigned, so every (int)docType spliced below filters on the
            // sales document type; a report for another document kind would need a different value
            // here.
            EDocumentType docType = EDocumentType.Sales;
            // Receives the SQL of the chosen report. After the switch it is the text passed to
            // GetDataTable and also the value handed back through reportQuery.
            String query = "";
            // Stays empty unless a report needs a preparatory script; the try block runs it before
            // query only when it holds non-blank text.
            String extraQuery = "";
            // Dates become yyyy-MM-dd text so they can sit inside DATE('...') in the SQL. The time
            // of day is split off into separate strings below, so most reports test the date range
            // and the time range as two independent conditions.
            String iDate = InicialDate.ToString("yyyy-MM-dd");
            String fDate = FinalDate.ToString("yyyy-MM-dd");
            // Times of day in 24-hour HH:mm:ss form. Most reports compare TIME(column) against
            // these apart from the date, so the window acts as a daily time slot repeated on each
            // day in the date range rather than one continuous span.
            String iTime = InicialDate.ToString("HH:mm:ss");
            String fTime = FinalDate.ToString("HH:mm:ss");
            // t1Time closes the first time slot and t2Time opens the second; the test below sets
            // them so that a window crossing midnight is split into two slots joined by OR.
            String t1Time = "";
            String t2Time = "";
            // Month and year come from InicialDate only; the per-month, per-year and balance-sheet
            // reports take their calendar period from the initial date whatever FinalDate holds.
            // Month keeps its leading zero, for example 03.
            String month = InicialDate.ToString("MM");
            String year = InicialDate.ToString("yyyy");
            
            
            // Compares only the time-of-day parts, hour first, then minute, then second, to see
            // whether the start time is later than the end time. Example: 22:00:00 to 04:00:00
            // gives t1Time 23:59:59 and t2Time 00:00:00, so the filter reads 22:00:00–23:59:59 OR
            // 00:00:00–04:00:00. Equal times take the else branch.
            if ((InicialDate.Hour > FinalDate.Hour) || (InicialDate.Hour == FinalDate.Hour && InicialDate.Minute > FinalDate.Minute) || (InicialDate.Hour == FinalDate.Hour && InicialDate.Minute == FinalDate.Minute && InicialDate.Second > FinalDate.Second))
            {
                // Wrap case: the first slot runs from iTime to the end of the day and the second
                // from midnight to fTime.
                t1Time = "23:59:59";
                t2Time = "00:00:00";
            }
            else
            {
                // No wrap: both halves of the OR test the same iTime..fTime range, so a window of
                // 08:00:00 to 18:00:00 keeps only rows whose time of day lies between those two
                // values.
                t1Time = fTime;
                t2Time = iTime;
            }

            #endregion

            #region Query Definition 
            
            // Each case only sets query, and in one case extraQuery, then breaks; no SQL runs
            // inside the switch. Values are spliced directly into the text, so the shapes prepared
            // above are what keep these statements valid.
            switch (reptype)
			{
                // Per sale-zone object, reported as TableId: summed persons as Capacity, the
                // signed total, and the total divided by Capacity rounded to two places. Live and
                // manual headers are combined with UNION ALL before the document-type and series
                // joins.
                case Utils.ReportType.AverageCapacityTable:
                    // A stored person count of 0 is read as 1, so each document adds at least one
                    // person. Example: two documents on one table with persons 0 and 3 and totals
                    // 20.00 and 40.00 give Capacity 4, Total 60.00 and Average 15.00. Persons are
                    // summed unsigned, while Total is negated for CashierFlow 2 and zeroed for any
                    // other flow.
                    query = 
                        @"SELECT " +
                        @" SaleZoneAreaObjectId AS TableId, " +
                        @" Notacao AS Capacity, " +
                        @" Total, " +
                        @" ROUND((Total / Notacao),2) as Average " +

                        @" FROM " +
                        @" ( " +
                        @"  SELECT " +
                        @"     SaleZoneAreaObjectId, " +
                        @"     SUM(NumberPersons) AS Notacao, " +
                        @"     sum(CASE " +
                        @"         WHEN Doctype.CashierFlow = 1 THEN (View1.Total) " +
                        @"         WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (View1.Total)) " +
                        @"         ELSE 0.00 " +
                        @"     END) AS Total " +
                        @"  FROM (" +
                        @"     SELECT SaleZoneAreaObjectId," +
                        @"            (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) as NumberPersons," +
                        @"            ROUND( Total, 2 ) AS Total," +
                        @"            CloseDate," +
                        @"            DocumentTypeId," +
                        @"            SerieId" +
                        @"     FROM DocumentsHeaders " +
                        @"      UNION ALL" +
                        @"      SELECT SaleZoneAreaObjectId," +
                        @"            (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) as NumberPersons," +
                        @"            ROUND( Total, 2 ) AS Total," +
                        @"            CloseDate," +
                        @"            DocumentTypeId," +
                        @"            SerieId" +
                        @"     FROM DocHeadersManual" +
                        @"     )As View1" +
                        @"  LEFT JOIN XConfigDocumentsTypes as DocType" +
                        @"         ON DocType.Id = View1.DocumentTypeId" +
                        @"  LEFT JOIN XConfigDocumentsSeries" +
                        @"         ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        @"  WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        @"        AND DocType.DocumentType = " + ((int)docType) +
                        @" <<CERTIFICATIONNUMBER>> " + //End where
                        @"  GROUP BY SaleZoneAreaObjectId " +
                        @" ) AS View2; ";

                    // When the terminal configuration holds a non-empty series criterion, the
                    // placeholder becomes an extra AND on
                    // XConfigDocumentsSeries.CertificationNumber with the configured text inserted
                    // unquoted; otherwise it is removed and nothing else changes. The placeholder
                    // therefore has to sit where an AND clause is valid, after the other WHERE
                    // conditions and before GROUP BY. The cases below that carry the placeholder
                    // repeat this same replacement.
                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                // Per calendar year and month of CloseDate: the signed person count, the signed
                // total and their ratio, over live and manual headers in the window.
                case Utils.ReportType.AverageConsumptionByHead:
                    // Peoples is negated for CashierFlow 2 like Total, so a return lowers both. A
                    // zero person count is first read as 1, as in the capacity report. When
                    // Peoples sums to zero, MySQL's division yields NULL, which IFNULL turns into
                    // 0. Example: a month with 10 persons and a total of 250.00 gives Average
                    // 25.00.
                    query = 
                        @"SELECT  " +
                        @"	Year, " +
                        @"	Month, " +
                        @"	Peoples, " +
                        @"	Total, " +
                        @"	ROUND(IFNULL((Total / Peoples),0),2) AS Average" +
                        @" FROM ( " +
                        @"	SELECT  " +
                        @"		YEAR(CloseDate) AS Year, " +
                        @"		MONTH(CloseDate) AS Month, " +
                        @"        CloseDate as CloseDate, " +
                        @"		SUM( CASE " +
                        @"            WHEN Doctype.CashierFlow = 1 THEN( NumberPersons ) " +
                        @"            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( NumberPersons )  ) " +
                        @"            ELSE 0 " +
                        @"        END) AS Peoples, " +
                        @"		sum( CASE " +
                        @"            WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        @"            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                        @"            ELSE 0.00 " +
                        @"        END) AS Total " +
                        @"	FROM ( " +
                        @"		SELECT CloseDate, " + 
                        @"			   (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) as NumberPersons, " +
                        @"			   ROUND( Total, 2 ) AS Total, " +
                        @"			   DocumentTypeId, " +
                        @"			   SerieId " +
                        @"		  FROM DocumentsHeaders " +
                        @"		 UNION ALL " +
                        @"		SELECT CloseDate, " +
                        @"			   (CASE WHEN NumberPersons = 0 THEN 1 ELSE NumberPersons END ) as NumberPersons, " +
                        @"			   ROUND( Total, 2 ) AS Total, " +
                        @"			   DocumentTypeId, " +
                        @"			   SerieId " +
                        @"		  FROM DocHeadersManual" +
                        @"	) " +
                        @"	AS View1 " +
                        @"	LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        @"		   ON DocType.Id = View1.DocumentTypeId" +
                        @"	LEFT JOIN XConfigDocumentsSeries " +
                        @"		   ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        @"  WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        @"        AND DocType.DocumentType = " + ((int)docType) +" "+
                        @" <<CERTIFICATIONNUMBER>> " + //End where
                        @"	 GROUP BY Year, " +
                        @"			  Month " +
                        @") AS View2; ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Balance per customer over all checking-account movements, with no date window:
                // type 'D' amounts are subtracted and type 'C' amounts added. Any other type
                // yields NULL inside the CASE, which SUM skips.
                case Utils.ReportType.CustomerBalance:
                    // Example: a customer with a C movement of 100.00 and a D movement of 30.00
                    // gets Balance 70.00. The ORDER BY expression is produced by
                    // DbUtil.GetSQLOrderBy for CustomerKeyId. No series table is joined here, so
                    // no certification criterion is added.
                    query = 
                        "SELECT " +
                        "   CustomerKeyId, " +
                        "   CustomerName, " +
                        "   RegisterDate, " +
                        "   SUM(CASE " +
                        "      WHEN Type = 'D' THEN ( Total * -1 ) " +
                        "       WHEN Type = 'C' THEN ( Total ) " +
                        "   END) as Balance " +
                        "FROM CheckingAccountCustomers GROUP BY CustomerKeyId ORDER BY " + DbUtil.GetSQLOrderBy("CustomerKeyId") + "; ";
                    break;

                // The only case that fills extraQuery. Its main query reads the tables
                // TotPLUBarView1 and AllBars, which extraQuery drops or empties and then refills,
                // so extraQuery has to run first; the try block below keeps that order.
                case Utils.ReportType.PLUTotalByBar:
                    // Each item row is split into separate quantity columns: internal lines count
                    // as InternalConsumptionQuantity; of the rest, DiscountValue 100 gives
                    // SignedQuantity, IsOffer of 1 or more gives OfferQuantity, and the remainder
                    // gives Quantity. Totals go to InternalConsumptionTotal or Total by IsInternal
                    // alone. Items with no match in AllBars get NULL for Bares.Bar, which fails
                    // the Bar <> 0 test, so only items moved on a nonzero bar remain.
                    query = 
                        "SELECT " +
                        "    myDocs.Id, " +
                        "   Number, " +
                        "    SerieId, " +
                        "    DocumentTypeId, " +
                        "    Items.KeyId AS ItemKeyId, " +
                        "    IFNULL(Bares.Bar,0) as Bar, " +
                        "    IFNULL(myDocs.ItemDescription, Items.Description) as ItemDescription,  " +
                        "    ROUND(CASE WHEN IsOffer >= 1 and myDocs.DiscountValue <> 100 and IsInternal = 0 THEN myDocs.Quantity ELSE 0.000 END ,3) as OfferQuantity,\t " +
                        "    ROUND(CASE WHEN myDocs.DiscountValue = 100 and IsInternal = 0 THEN myDocs.Quantity ELSE 0.000 END, 3) as SignedQuantity, " +
                        "    ROUND(CASE WHEN IsInternal = 1 THEN myDocs.Quantity ELSE 0.000 END, 3) as InternalConsumptionQuantity, " +
                        "    ROUND(CASE WHEN( IFNULL( IsOffer, 0 ) = 0 AND IFNULL( IsInternal, 0 ) = 0 AND myDocs.DiscountValue <> 100 ) THEN myDocs.Quantity ELSE 0.000 END, 3) as Quantity," +
                        "    ROUND(CASE WHEN IsInternal = 1 THEN IFNULL( myDocs.TotalAmount, 0) ELSE 0.00 END, 2) AS InternalConsumptionTotal, " +
                        "     ROUND(CASE WHEN IsInternal = 0 THEN IFNULL( myDocs.TotalAmount, 0) ELSE 0.00 END, 2) AS Total " +
                        " FROM Items  " +
                        "  LEFT JOIN TotPLUBarView1 AS myDocs " +
                        "      ON Items.KeyId = myDocs.ItemKeyId  " +
                        "  LEFT JOIN AllBars as Bares " +
                        "      ON myDocs.Bar = Bares.Bar " +
                        " WHERE Bares.Bar <> 0 ";

                    // Order inside the script matters: TotPLUBarView1 is dropped and recreated
                    // empty, then filled from the live and manual lines in the window, signed by
                    // StockFlow, where 2 adds, 1 subtracts and any other value gives zero. AllBars
                    // is created if missing, emptied and refilled with the distinct bars of
                    // DocumentsBodys only. IsInternal is the InternalConsumption flag of a
                    // seriesdiscount range containing the line's SaleZoneAreaObjectId, else 0 from
                    // IFNULL. Both are ordinary tables that persist between calls.
                    extraQuery = 
                        "DROP TABLE IF EXISTS TotPLUBarView1;" +
                        "CREATE TABLE IF NOT EXISTS TotPLUBarView1 ( " +
                        "    Id integer NOT NULL, " +
                        "    Number integer NOT NULL, " +
                        "    SerieId integer NOT NULL, " +
                        "    DocumentTypeId integer NOT NULL, " +
                        "    ItemKeyId VARCHAR(255), " +
                        "    ItemDescription VARCHAR(255), " +
                        "    DiscountValue DECIMAL(13 , 6 ), " +
                        "    Quantity DECIMAL(13 , 6), " +
                        "    Total DECIMAL(13 , 6 ), " +
                        "    TotalAmount DECIMAL(13 , 6 ), " +
                        "    Bar INT," +
                        "    Date DateTime," +
                        "    IsOffer boolean," +
                        "    IsInternal boolean); "+ 
                        "INSERT INTO TotPLUBarView1 (Id,Number,SerieId,DocumentTypeId,ItemKeyId,ItemDescription,DiscountValue,Quantity,Total, TotalAmount, Bar,Date,IsOffer, IsInternal) " +
                        " SELECT " +
                        "    View1.Id," +
                        "   Number, " +
                        "    SerieId, " +
                        "    DocumentTypeId, " +
                        "    ItemKeyId,  " +
                        "     ItemDescription,  " +
                        "      ( CASE " +
                        "         WHEN Doctype.StockFlow = 2 THEN( DiscountValue ) " +
                        "         WHEN Doctype.StockFlow = 1 THEN( -1  * DiscountValue ) " +
                        "         ELSE 0.000 " +
                        "     END ) "+
                        "     AS DiscountValue, " +

                        "     ( CASE " +
                        "         WHEN Doctype.StockFlow = 2 THEN( Quantity ) " +
                        "         WHEN Doctype.StockFlow = 1 THEN( -1  * Quantity ) " +
                        "         ELSE 0.000 " +
                        "     END ) Quantity, " +

                        " 	  ( CASE " +
                        "         WHEN Doctype.StockFlow = 2 THEN( Total ) " +
                        "         WHEN Doctype.StockFlow = 1 THEN( -1  * Total ) " +
                        "         ELSE 0.000 " +
                        "     END ) "+
                        "     AS Total, " +

                        "     ( CASE " +
                        "         WHEN Doctype.StockFlow = 2 THEN( TotalAmount ) " +
                        "         WHEN Doctype.StockFlow = 1 THEN( -1  * TotalAmount ) " +
                        "         ELSE 0.000 " +
                        "     END ) "+
                        "     AS TotalAmount, " +

                        "     Bar,  " +
                        "     Date(CloseDate) as Date, " +
                        "	IsOffer, " +
                        "   IsInternal " +
                        "FROM (" +
                        "     SELECT " +
                        "       DocumentsBodys.Id as Id," +
                        "       Number, " +
                        "        SerieId, " +
                        "        DocumentTypeId, " +
                        "        ItemKeyId, " +
                        "          ItemDescription, " +
                        "          DiscountValue, " +
                        "          Quantity, " +
                        "          Total, " +
                        "          TotalAmount, " +
                        "        ifnull(Bar, 0) as Bar, " +
                        "          CloseDate, " +
                        "		 IsOffer, " +
                        "        ifnull(sd.InternalConsumption,0) as IsInternal " +
                        "     FROM " +
                        "         DocumentsBodys " +
                        "         left join seriesdiscount sd on " +
                        "			documentsbodys.SaleZoneAreaObjectId >= sd.StartSerie and documentsbodys.salezoneareaobjectid <= sd.endserie" +
                        " " +
                        "UNION ALL " +
                        "" +
                        " SELECT " +
                        "         DocBodysManual.Id as Id," +
                        "       Number, " +
                        "        SerieId, " +
                        "        DocumentTypeId, " +
                        "        ItemKeyId, " +
                        "          ItemDescription, " +
                        "          DiscountValue, " +
                        "          Quantity, " +
                        "          Total, " +
                        "          TotalAmount, " +
                        "        ifnull(Bar, 0) as Bar, " +
                        "          CloseDate, " +
                        "		 IsOffer, " +
                        "        ifnull(sd.InternalConsumption,0) as IsInternal " +
                        "     FROM " +
                        "          DocBodysManual " +
                        "          left join seriesdiscount sd on " +
                        "			DocBodysManual.SaleZoneAreaObjectId >= sd.StartSerie and DocBodysManual.salezoneareaobjectid <= sd.endserie" +
                        " ) as View1 " +
                        " LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "         ON DocType.Id = View1.DocumentTypeId " +
                        " LEFT JOIN XConfigDocumentsSeries " +
                        "         ON XConfigDocumentsSeries.Id = View1.SerieId  " +
                        " WHERE  " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) +" "+
                        " <<CERTIFICATIONNUMBER>>;" + //End where
                        
                        "create table if not exists AllBars (" +
                        "    Bar INT " +
                        "); " +
                        "DELETE FROM AllBars;" +
                        " INSERT INTO AllBars (bar) " +
                        " SELECT DISTINCT bar FROM DocumentsBodys; "
                        ;

                    // Here the placeholder lives in extraQuery, not query, because the series
                    // criterion applies while TotPLUBarView1 is being filled; the main query
                    // carries no placeholder and reads the already filtered table.
                    extraQuery = extraQuery.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Per item and per day within the calendar month of InicialDate; FinalDate and the
                // time of day play no part in this report.
                case Utils.ReportType.PLUTotalByMonth:
                    // month and year are spliced as bare numbers, for example MONTH(CloseDate) =
                    // 03, which MySQL compares as a number. Items drives the LEFT JOIN, but the
                    // WHERE on DocType.DocumentType drops items with no lines that month, since
                    // their joined DocType is NULL. Quantities are signed by StockFlow, 2 adding
                    // and 1 subtracting, and grouping is by day of month and item key.
                    query = 
                        "SELECT " +
                        "	ifnull(MONTH(CloseDate),0) as Month," +
                        "	ifnull(DAY(CloseDate),0) as Day, " +
                        "   date_format(CloseDate,'%Y-%m-%d') AS Date,  " +
                        "  Items.KeyId as ItemKeyId," +
                        "	Items.Description AS ItemDescription," +
                        "	sum(CASE " +
                        "        WHEN Doctype.StockFlow = 2 THEN( Documents.Quantity ) " +
                        "        WHEN Doctype.StockFlow = 1 THEN( ( -1 ) * ( Documents.Quantity ) ) " +
                        "        ELSE 0.00 " +
                        "    END )  AS Total," +
                        "	ifnull(YEAR(CloseDate),0) as Year" +
                        " FROM " +
                        "    Items " +
                        "LEFT JOIN (" +
                        "	SELECT" +
                        "		ItemKeyId," +
                        "		Quantity," +
                        "		CloseDate," +
                        "		DocumentTypeId, " +
                        "       SerieId" +
                        "	FROM" +
                        "		DocumentsBodys" +
                        "	WHERE" +
                        "		MONTH(CloseDate) = "+month+" AND YEAR(CloseDate) = "+year+"" +
                        "	UNION ALL" +
                        "	SELECT" +
                        "		ItemKeyId," +
                        "		Quantity," +
                        "		CloseDate," +
                        "		DocumentTypeId, " +
                        "       SerieId" +
                        "	FROM" +
                        "		DocBodysManual" +
                        "	WHERE" +
                        "		MONTH(CloseDate) = "+month+" AND YEAR(CloseDate) = "+year+"" +
                        ") as Documents" +
                        "	   ON Documents.ItemKeyId = Items.KeyId " +
                        "LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "       ON DocType.Id = Documents.DocumentTypeId " +
                        "LEFT JOIN XConfigDocumentsSeries " +
                        "        ON XConfigDocumentsSeries.Id = Documents.SerieId  " +
                        "  WHERE DocType.DocumentType = " + ((int)docType)+" "+
                        "  <<CERTIFICATIONNUMBER>> " + //End where
                        "  GROUP BY DAY(CloseDate),Items.KeyId " + 
                        " ORDER BY " + DbUtil.GetSQLOrderBy("Items.KeyId") + "; "
                        ;

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);
                    break;
                
                // Per item and month within the calendar year of InicialDate; the year is spliced
                // as a quoted string and grouping is by item key and MONTH(CloseDate).
                case Utils.ReportType.PLUTotalByYear:
                    // Same shape as the monthly report: Items drives a LEFT JOIN to that year's
                    // live and manual lines, the DocumentType test removes items without such
                    // lines, and StockFlow 2 adds while 1 subtracts. The ORDER BY expression comes
                    // from DbUtil.GetSQLOrderBy for the item key.
                    query =
                    "Select " +
                    "   ifnull(YEAR(CloseDate),0) as Year," +
                    "   ifnull(MONTH(CloseDate),0) as Month," +
                    "   ifnull(DAY(CloseDate),0) as Day," +
                    "   Items.KeyId as ItemKeyId," +
                    "   Items.Description as ItemDescription," +
                    "   SUM( CASE  " +
                    "        WHEN Doctype.StockFlow = 2 THEN( Documents.Quantity ) " +
                    "       WHEN Doctype.StockFlow = 1 THEN( ( -1 )  *( Documents.Quantity )  ) " +
                    "       ELSE 0.00 " +
                    "   END )  AS Total " +
                    "from Items " +
                    "LEFT JOIN " +
                    "	( " +
                    "   SELECT " +
                    "        CloseDate, " +
                    "        ItemKeyId, " +
                    "         ItemDescription, " +
                    "        Quantity, " +
                    "        DocumenttypeId, " +
                    "       SerieId " +
                    "  FROM " +
                    "        DocumentsBodys AS DFB " +
                    "	WHERE YEAR(DFB.CloseDate) = '" + year + "' " +
                    "	UNION ALL " +
                    "	SELECT " +
                    "        CloseDate, " +
                    "       ItemKeyId, " +
                    "        ItemDescription, " +
                    "       Quantity, " +
                    "       DocumenttypeId, " +
                    "       SerieId " +
                    "  FROM " +
                    "        DocBodysManual AS DF " +
                    "	WHERE YEAR(DF.CloseDate) = '"+year+"' " +
                    "	) " +
                    "as Documents" +
                    "      ON Documents.ItemKeyId = Items.KeyId " +
                    " LEFT JOIN XConfigDocumentsTypes AS DocType" +
                    "        ON DocType.Id = Documents.DocumentTypeId" +
                    " LEFT JOIN XConfigDocumentsSeries " +
                    "        ON XConfigDocumentsSeries.Id = Documents.SerieId  " +
                    "  WHERE DocType.DocumentType = " + ((int)docType) + " " +
                    "  <<CERTIFICATIONNUMBER>> " + //End where
                    " GROUP BY Items.KeyId, MONTH(CloseDate) " +
                    " ORDER BY " + DbUtil.GetSQLOrderBy("Items.KeyId") + "; "
                    ;

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // One row per line in the window, not grouped, with the creating user's id and
                // name; quantity and TotalAmount are signed by CashierFlow and zeroed for other
                // flows.
                case Utils.ReportType.SalesBySalesman:
                    // Adding 0.000000 to Quantity gives that column six decimal places in both
                    // branches of the UNION ALL. Lines whose CreationUserId has no Users row keep
                    // a NULL UserName because the join is a LEFT JOIN. The statement ends right
                    // after the placeholder with its own semicolon.
                    query = 
                        ""+
                        "SELECT View1.Id,"+
                        "       View1.Number,"+
                        "       View1.SerieId,"+
                        "       View1.DocumentTypeId,"+
                        "       View1.CreationUserId as UserId,"+
                        "       Users.Name AS UserName,"+
                        "       View1.ItemKeyId as ItemKeyId ,"+
                        "       View1.ItemDescription as ItemDescription ,"+
                        "       ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) " +
                        "              ELSE 0.000000 " +
                        "        END )  AS Qnt,"+
                        "       ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  * ( View1.Total )  ) " +
                        "              ELSE 0.000000 " +
                        "        END )  AS Total  " +
                        "  FROM (" +
                        "     SELECT Id, " +
                        "		   Number, " +
                        "		   SerieId, " +
                        "		   DocumentTypeId, " +
                        "		   CreationUserId,"+
                        "           ItemKeyId,"+
                        "           ItemDescription,"+
                        "           (Quantity + 0.000000) as Quantity,"+
                        "           TotalAmount  AS Total,"+
                        "           CreationDate," +
                        "          CloseDate      FROM DocumentsBodys AS DB " +
                        "    UNION ALL " +
                        "    SELECT Id, " +
                        "		   Number, " +
                        "		   SerieId, " +
                        "		   DocumentTypeId, " +
                        "		   CreationUserId,"+
                        "           ItemKeyId,"+
                        "           ItemDescription,"+
                        "           (Quantity + 0.000000) as Quantity,"+
                        "           TotalAmount AS Total,"+
                        "           CreationDate," +
                        "          CloseDate      FROM DocBodysManual AS DM " +
                        " )  AS View1"+
                        "       LEFT JOIN Users" +
                        "              ON View1.CreationUserId = Users.Id" +
                        "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "              ON DocType.Id = View1.DocumentTypeId" +
                        "       LEFT JOIN XConfigDocumentsSeries" +
                        "              ON XConfigDocumentsSeries.Id = View1.SerieId"+
                        " WHERE" +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        " AND DocType.DocumentType = " + ((int)docType)+" "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        ";"
                        ;


                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);
                    break;
                
                // Per service-tax user and close day: signed service tax and signed line totals,
                // only for lines whose ServiceTaxValue is above 0 and whose SaleZoneAreaObjectId
                // is below 1000000.
                case Utils.ReportType.ServiceTaxReport:
                    // DATE and CloseDate both carry the close day, once as yyyy-mm-dd text and
                    // once as a DATE value. The placeholder is followed by a further AND clause;
                    // this reads correctly because the replacement starts with its own ' and', and
                    // the empty replacement leaves only spaces. Rows are ordered by the
                    // service-tax user id.
                    query =
                    "SELECT " +
                    "    View1.ServiceTaxUserId AS UserId," +
                    "    usr.Name As UserName, "+
                    "date_format(CloseDate,'%Y-%m-%d') AS DATE, "+
                    "     DATE(CloseDate) AS CloseDate, "+ 
                    "    SUM(CASE " +
                    "           WHEN DocType.CashierFlow = 1  THEN( View1.ServiceTaxValue ) " +
                    "         WHEN DocType.CashierFlow = 2  THEN( -1 * View1.ServiceTaxValue ) " +
                    "         ELSE 0.00000 " +
                    "    END) AS ServiceTax," +
                    "    SUM(CASE" +
                    "           WHEN DocType.CashierFlow = 1 THEN( View1.Total ) " +
                    "         WHEN DocType.CashierFlow = 2 THEN( -1 * View1.Total ) " +
                    "        ELSE 0.00000 " +
                    "    END) AS SalesTotal " +
                    "FROM (" +
                    "        SELECT " +
                    "            Id, " +
                    "            TotalAmount as Total, " +
                    "            ServiceTaxUserId,  " +
                    "            ServiceTaxValue,  " +
                    "            ItemKeyId, " +
                    "            CloseDate,  " +
                    "            DocumentTypeId,  " +
                    "            SerieId," +
                    "            DiscountValue, " +
                    "           SaleZoneAreaObjectId " +
                    "         FROM " +
                    "             DocumentsBodys AS DocBodys " +
                    "         UNION ALL " +
                    "         SELECT " +
                    "            Id, " +
                    "            TotalAmount as Total, " +
                    "            ServiceTaxUserId,  " +
                    "            ServiceTaxValue,  " +
                    "            ItemKeyId, " +
                    "            CloseDate,  " +
                    "            DocumentTypeId,  " +
                    "            SerieId," +
                    "            DiscountValue, " +
                    "           SaleZoneAreaObjectId " +
                    "         FROM " +
                    "             DocBodysManual AS DocBodysMan" +
                    " ) " +
                    " AS View1 " +
                    "       LEFT JOIN XConfigDocumentsTypes AS DocType " +
                    "               ON DocType.Id = View1.DocumentTypeId " +
                    "        LEFT JOIN XConfigDocumentsSeries " +
                    "              ON XConfigDocumentsSeries.Id = View1.SerieId " +
                    "        LEFT JOIN Users AS usr " +
                    "               ON usr.Id = View1.ServiceTaxUserId " +
                    "  WHERE " +
                    "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                    "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                    "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                    "    AND DocType.DocumentType = " + ((int)docType) +" "+
                    "<<CERTIFICATIONNUMBER>>" + //End where
                    "    AND " +
                    "     View1.ServiceTaxValue > 0 AND View1.SaleZoneAreaObjectId < 1000000 " +
                    " GROUP BY " +
                    "    View1.ServiceTaxUserId, DATE(CloseDate) ORDER BY " +
                    "    View1.ServiceTaxUserId; "
                    ;

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Per delivery employee and close day, from DocumentsHeaders only. The INNER JOIN
                // keeps only headers that have a DeliveryStatus row by HeaderGuid, and
                // IsDeliveryTax = 1 narrows them further; sums here are not signed by CashierFlow.
                case Utils.ReportType.DeliveryReport:
                    // The first part is a verbatim string that stops at the date test and
                    // continues as ordinary strings; the placeholder sits inside the closing
                    // parenthesis together with the DocumentType test. SalesTotal sums the header
                    // Total, Total sums PaidAmount and ServiceTax sums DeliveryTaxValue.
                    query =
                            @"
                            SELECT 
                            SUM(DH.Total) as SalesTotal,
                            SUM(DH.PaidAmount) as Total,
                            SUM(DS.DeliveryTaxValue) as ServiceTax,
                            DS.DeliveryEmployeeId as UserId,
                            DS.DeliveryEmployeeName as UserName,
                            DH.CloseDate as CloseDate,
                            date_format(DH.CloseDate,'%Y-%m-%d') AS DATE
                            FROM DocumentsHeaders as DH
                            INNER JOIN DeliveryStatus as DS ON DS.HeaderGuid = DH.Guid
                            LEFT JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = DH.DocumentTypeId
                            LEFT JOIN XConfigDocumentsSeries ON XConfigDocumentsSeries.Id = DH.SerieId
                            WHERE 
                            (DS.IsDeliveryTax = 1) AND
                            (DATE(DH.Closedate) >= DATE('" + iDate + "') AND DATE(DH.Closedate) <= DATE('" + fDate + "')) AND " +
                            " ( TIME(DH.CloseDate) >= TIME('" + iTime + "') and TIME(DH.CloseDate) <= TIME('" + t1Time + "') OR " +
                              " TIME(DH.CloseDate) >= TIME('" + t2Time + "') and TIME(DH.CloseDate) <= TIME('" + fTime + "') ) AND " + //End where
                              "(DocType.DocumentType = " + ((int)docType) + " <<CERTIFICATIONNUMBER>>) " +
                            "GROUP BY DS.DeliveryEmployeeId, DATE(DH.CloseDate) ";
                            

                         
                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Per closing user: the count of distinct document numbers and the signed service
                // tax, subtotal and total. The INNER JOIN to Users drops documents whose
                // CloseUserId has no user row.
                case Utils.ReportType.TopEmployeeClosing:
                    // SubTotal is the header Total rounded to two places and Total adds
                    // TotalServiceTax to it. Example: Total 12.346 with service tax 1.20 gives
                    // SubTotal 12.35 and Total 13.55, both negated for CashierFlow 2. Qnt counts
                    // distinct Number values, so equal numbers in different series or types count
                    // once.
                    query = 
                        "SELECT View1.CloseUserID AS Id, " +
                        "       DocUsers.Name AS Name, " +
                        "       count(DISTINCT View1.Number) as Qnt," +
                        "    SUM( CASE " +
                        "          WHEN DocType.CashierFlow = 1 THEN( View1.TotalServiceTax ) " +
                        "           WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalServiceTax )  ) " +
                        "            ELSE 0.000 " +
                        "    END ) AS TotalServiceTax," +
                        "    SUM( CASE " +
                        "          WHEN DocType.CashierFlow = 1 THEN( View1.SubTotal ) " +
                        "           WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.SubTotal )  ) " +
                        "            ELSE 0.000 " +
                        "    END ) AS SubTotal," +
                        "    SUM( CASE " +
                        "          WHEN DocType.CashierFlow = 1 THEN( View1.Total ) " +
                        "           WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                        "            ELSE 0.000 " +
                        "    END ) AS Total " +
                        " FROM ( " +
                        "  SELECT CloseUserId, " +
                        "         Number, " +
                        "         TotalServiceTax, " +
                        "         ROUND(Total, 2) AS SubTotal, " +
                        "         ROUND(Total,2) + TotalServiceTax as Total, " +
                        "         DocumentTypeId, " +
                        "         SerieId, " +
                        "         CloseDate " +
                        "    FROM DocumentsHeaders  " +
                        "   UNION ALL " +
                        "  SELECT CloseUserId, " +
                        "         Number, " +
                        "         TotalServiceTax, " +
                        "         ROUND(Total, 2) AS SubTotal, " +
                        "         ROUND(Total,2) + TotalServiceTax as Total, " +
                        "         DocumentTypeId, " +
                        "         SerieId, " +
                        "         CloseDate " +
                        "    FROM DocHeadersManual )" +
                        "AS View1" +
                        " INNER JOIN Users AS DocUsers" +
                        "         ON View1.CloseUserId = DocUsers.Id " +
                        "  LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "         ON DocType.Id = View1.DocumentTypeId " +
                        "  LEFT JOIN XConfigDocumentsSeries " +
                        "         ON XConfigDocumentsSeries.Id = View1.SerieId  " +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType)+" "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        " GROUP BY View1.CloseUserID; "
                        ;

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // One row per line created in the window, with the creating user. The window is
                // tested on CreationDate inside each union branch instead of on the combined rows.
                case Utils.ReportType.TopEmployeeOpening:
                    // Total is TotalAmount plus ServiceTaxValue, and all three amounts are signed
                    // by CashierFlow. Example: a CashierFlow 2 line with TotalAmount 10.00 and
                    // service tax 1.00 shows ServiceTaxValue -1.00, SubTotal -10.00 and Total
                    // -11.00. Rows are ordered by line Id, then number, series and type.
                    query = 
                        "SELECT View1.Id AS Id, " +
                        "		Number, " +
                        "		SerieId, " +
                        "		Documenttypeid, " +
                        "		CreationUserId AS UserId," +
                        "       DocUsers.Name AS UserName, " +
                        "		(CASE " +
                        "		    WHEN DocType.CashierFlow = 1 THEN( ServiceTaxValue )  " +
                        "		 	WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( ServiceTaxValue )  )   " +
                        "		  	ELSE 0.000 " +
                        "		END ) AS ServiceTaxValue," +
                        "		(CASE " +
                        "		    WHEN DocType.CashierFlow = 1 THEN( SubTotal )  " +
                        "		 	WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( SubTotal )  )   " +
                        "		  	ELSE 0.000 " +
                        "		END ) AS SubTotal, " +
                        "		(CASE " +
                        "		    WHEN DocType.CashierFlow = 1 THEN( Total )  " +
                        "		 	WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( Total )  )   " +
                        "		  	ELSE 0.000 " +
                        "		END ) AS Total " +

                        " FROM (  " +
                        "  SELECT Id, " +
                        "         Number, " +
                        "		  SerieId, " +
                        "		  DocumentTypeId, " +
                        "		  CreationUserId, " +
                        "         ServiceTaxValue, " +
                        "         TotalAmount AS SubTotal, " +
                        "         TotalAmount + ServiceTaxValue as Total, " +
                        "         CreationDate " +
                        "    FROM DocumentsBodys " +
                        " WHERE " +
                        "  ( (DATE(DocumentsBodys.CreationDate) >= DATE('" + iDate + "') AND DATE(DocumentsBodys.CreationDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(DocumentsBodys.CreationDate) >= TIME('" + iTime + "') and TIME(DocumentsBodys.CreationDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(DocumentsBodys.CreationDate) >= TIME('" + t2Time + "') and TIME(DocumentsBodys.CreationDate) <= TIME('" + fTime + "') ) ) " +
                        "   UNION ALL " +
                        "  SELECT Id, " +
                        "         Number, " +
                        "		  SerieId, " +
                        "		  DocumentTypeId, " +
                        "		  CreationUserId, " +
                        "         ServiceTaxValue, " +
                        "         TotalAmount AS SubTotal, " +
                        "         TotalAmount + ServiceTaxValue as Total, " +
                        "         CreationDate " +
                        "    FROM DocBodysManual " +
                        " WHERE " +
                        "  ( (DATE(DocBodysManual.CreationDate) >= DATE('" + iDate + "') AND DATE(DocBodysManual.CreationDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(DocBodysManual.CreationDate) >= TIME('" + iTime + "') and TIME(DocBodysManual.CreationDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(DocBodysManual.CreationDate) >= TIME('" + t2Time + "') and TIME(DocBodysManual.CreationDate) <= TIME('" + fTime + "') ) ) " +
                        " ) AS View1" +
                        " LEFT JOIN Users AS DocUsers " +
                        "		ON View1.CreationUserId = DocUsers.Id" +
                        " LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "		ON DocType.Id = View1.DocumentTypeId" +
                        " LEFT JOIN XConfigDocumentsSeries " +
                        "		ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE DocType.DocumentType = " + ((int)docType) + " " +
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        " ORDER BY View1.Id," +
                        "		Number," +
                        "		SerieId," +
                        "		DocumenttypeId; ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

					break;
                
                // Signed document totals summed into half-hour slots of the close time for each
                // day, from live and manual headers.
                case Utils.ReportType.TopRegistryClosingHours:
                    // MINUTE is cast to SIGNED before the < 30 test; a close at 14:47 lands in
                    // HoursRange 14, MinutsRange 30, and one at 14:05 in 14, 0. Each total is
                    // rounded to two places before signing. GROUP BY uses the select aliases,
                    // which MySQL accepts, and there is no ORDER BY.
                    query =
                        @"SELECT " +
                        "       DATE(View1.CloseDate) as DateRange, " +
                        "       HOUR(View1.CloseDate) as HoursRange, " +
                        "       CASE " +
                        "           WHEN CAST(MINUTE(View1.CloseDate) as SIGNED) < 30 THEN 0 " +
                        "           ELSE 30 " +
                        "       end as MinutsRange, " +
                        "      sum( CASE " +
                        "           WHEN Doctype.CashierFlow = 1 THEN( ROUND( View1.Total, 2 ) )  " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( View1.Total, 2 ) )  )  " +
                        "             ELSE 0.000" +
                        "     END )  AS Total" +
                        "  FROM (" +
                        "     SELECT Total, " +
                        "           CloseDate, " +
                        "            DocumentTypeId, " +
                        "            SerieId " +
                        "       FROM DocumentsHeaders As dh " +
                        "       UNION ALL " +
                        "      SELECT Total, " +
                        "           CloseDate, " +
                        "            DocumentTypeId, " +
                        "            SerieId " +
                        "       FROM DocHeadersManual AS DM " +
                        "   ) AS View1" +
                        "  LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "      ON DocType.Id = View1.DocumentTypeId" +
                        " LEFT JOIN XConfigDocumentsSeries" +
                        "      ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "   AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>> " + //End where
                        
                        " GROUP by DateRange ," +
                        "         HoursRange ," +
                        "         MinutsRange ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;

                // Same half-hour slotting as the closing-hours report, but per line by
                // CreationDate and without grouping.
                case Utils.ReportType.TopRegistryOpenHours:
                    // HoursRange and MinutsRange are computed inside each union branch, and the
                    // window is tested on View1.CreationDate. Totals are the lines' TotalAmount
                    // signed by CashierFlow. Rows come back ordered by line Id, then number,
                    // series and document type.
                    query = 
                        "SELECT " +
                        "	View1.Id," +
                        "	Number," +
                        "	SerieId," +
                        "	DocumentTypeId," +
                        "	CreationDate," +
                        "	HoursRange," +
                        "	MinutsRange," +
                        "	(CASE  " +
                        "		WHEN DocType.CashierFlow = 1 THEN( Total )   " +
                        "		WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( Total )  )    " +
                        "		ELSE 0.000 " +
                        "	END ) AS Total" +
                        " FROM (" +
                        "	SELECT " +
                        "		Id," +
                        "		Number," +
                        "		SerieId," +
                        "		DocumentTypeId," +
                        "		CreationDate," +
                        "		HOUR(CreationDate) AS HoursRange," +
                        "		CASE WHEN CAST(MINUTE(CreationDate) AS SIGNED) < 30 THEN 0 ELSE 30 END AS MinutsRange," +
                        "		TotalAmount AS Total" +
                        "    FROM DocumentsBodys AS dh " +
                        "	UNION ALL" +
                        "	SELECT " +
                        "		Id," +
                        "		Number," +
                        "		SerieId," +
                        "		DocumentTypeId," +
                        "		CreationDate," +
                        "		HOUR(CreationDate) AS HoursRange," +
                        "		CASE WHEN CAST(MINUTE(CreationDate) AS SIGNED) < 30 THEN 0 ELSE 30 END AS MinutsRange," +
                        "		TotalAmount AS Total" +
                        "    FROM DocBodysManual AS DM" +
                        ") AS View1 " +
                        "LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "	   ON DocType.Id = View1.DocumentTypeId " +
                        "LEFT JOIN XConfigDocumentsSeries" +
                        "	   ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE " +
                        "  ( (DATE(View1.CreationDate) >= DATE('" + iDate + "') AND DATE(View1.CreationDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CreationDate) >= TIME('" + iTime + "') and TIME(View1.CreationDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CreationDate) >= TIME('" + t2Time + "') and TIME(View1.CreationDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType)+" "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        " ORDER BY View1.Id," +
                        "         Number," +
                        "         SerieId," +
                        "         DocumentTypeId; ";


                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;

                // Signed document totals per SaleZoneAreaObjectId, reported as TableId, over live
                // and manual headers in the window.
                case Utils.ReportType.TopTable:
                    // Totals are rounded to two places in the derived table and again inside the
                    // CASE, where the second ROUND leaves the already rounded values as they are.
                    // There is no ORDER BY, so MySQL decides row order.
                    query = 
                        "SELECT SaleZoneAreaObjectId AS TableId," +
                        "        sum( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( ROUND( View1.Total, 2 ) )  " +
                        "              WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( View1.Total, 2 ) )  )  " +
                        "               ELSE 0.000" +
                        "       END )  AS Total" +
                      "  FROM (" +
                      "  	 SELECT SaleZoneAreaObjectId, " +
                      "          ROUND( Total, 2) AS Total," +
                      "  	   	    CloseDate, " +
                      "  	   	    DocumentTypeId, " +
                      "           SerieId " +
                      "       FROM DocumentsHeaders As dh " +
                      "       UNION ALL " +
                      "      SELECT SaleZoneAreaObjectId, " +
                      "          ROUND( Total, 2) AS Total," +
                      "  	        CloseDate, " +
                      "  	        DocumentTypeId, " +
                      "           SerieId " +
                      "       FROM DocHeadersManual AS DM " +
                      "  ) AS View1" +
                      "  LEFT JOIN XConfigDocumentsTypes AS DocType" +
                      "          ON DocType.Id = View1.DocumentTypeId" +
                      "  LEFT JOIN XConfigDocumentsSeries" +
                      "          ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE "+
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "   AND DocType.DocumentType = " + ((int)docType) +" "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        
                        " GROUP by SaleZoneAreaObjectId; ";


                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // One row per line with its item group; lines whose group has no ItemsGroups row
                // show translation 12333 as the group description.
                case Utils.ReportType.TotalByGroup:
                    // The translated text is spliced between single quotes in the SQL. The long
                    // literal holds the rest of the live branch, the whole manual branch and the
                    // ItemsGroups join on one line. Quantity, TotalDiscounts and TotalAmount are
                    // signed by CashierFlow, and the rows are not grouped in SQL.
                    query =
                        "SELECT View1.Id, " +
                        " 		View1.Number, " +
                        "		View1.SerieId, " +
                        "		View1.DocumentTypeId, " +
                        "		View1.ItemGroupId AS GroupId, " +
                        "        IFNULL( IG.Description,'"+RalnoRa.Utils.Localization.Language.Translate(12333)+"' ) AS GroupDescription," +
                        "       ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) " +
                        "           WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) " +
                        "           ELSE 0.000 " +
                        "       END )  AS Qnt," +
                        "       ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( View1.TotalDiscounts ) " +
                        "           WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalDiscounts )  ) " +
                        "           ELSE 0.000 " +
                        "       END )  AS TotalDiscounts," +
                        "       ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        "           WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                        "           ELSE 0.000 " +
                        "       END )  AS Total  " +
                        "  FROM (" +
                        "	SELECT Id, " +
                        "		   Number, " +
                        "		   SerieId, " +
                        "		   DocumentTypeId, " +
                        "		   ItemGroupId, " +
                        "           Quantity, " +
                        "           TotalDiscounts," +
                        "           TotalAmount as Total,	   " +
                        "  	   CloseDate      FROM DocumentsBodys As db      UNION ALL     SELECT Id, 		   Number, 		   SerieId, 		   DocumentTypeId, 		   ItemGroupId,             Quantity,             TotalDiscounts,             TotalAmount as Total,  	   	   CloseDate      FROM DocBodysManual AS DBM) AS View1  	LEFT JOIN ItemsGroups AS IG 		  ON View1.ItemGroupId = IG.Id " +
                        " LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "  		  ON DocType.Id = View1.DocumentTypeId  " +
                        " LEFT JOIN XConfigDocumentsSeries  " +
                        "  		  ON XConfigDocumentsSeries.Id = View1.SerieId " +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>> " + //End where
                        ";";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);
                    
                    break;
                
                // One row per line with the creating user; Total is TotalAmount plus
                // ServiceTaxValue, and the quantity and all four amount columns are signed by
                // CashierFlow.
                case Utils.ReportType.TotalBySalesman:
                    // The manual branch, the Users join and both configuration joins sit in one
                    // long literal. Example: a sale line with TotalAmount 20.00 and service tax
                    // 2.00 gives SubTotal 20.00, ServiceTaxValue 2.00 and Total 22.00; under
                    // CashierFlow 2 all three turn negative.
                    query = 
                        "SELECT View1.Id AS Id, " +
                        "	   View1.Number AS Number, " +
                        "	   View1.Serieid AS SerieId, " +
                        "	   View1.DocumentTypeId AS DocumentTypeId, " +
                        "	   View1.CreationUserId AS UserId," +
                        "        Users.Name AS UserName," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.Quantity ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Quantity )  ) " +
                        "            ELSE 0.000 " +
                        "       END )  AS Qnt," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.ServiceTaxValue ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.ServiceTaxValue )  ) " +
                        "             ELSE 0.000 " +
                        "       END )  AS ServiceTaxValue," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.SubTotal ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.SubTotal )  ) " +
                        "            ELSE 0.000 " +
                        "       END )  AS SubTotal," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.TotalDiscounts ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalDiscounts )  ) " +
                        "            ELSE 0.000 " +
                        "       END )  AS TotalDiscounts," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                        "            ELSE 0.000 " +
                        "       END )  AS Total  " +
                        "  FROM (" +
                        "	SELECT Id, " +
                        "		   Number, " +
                        "		   SerieId, " +
                        "		    DocumentTypeId," +
                        "           CreationUserId," +
                        "           Quantity," +
                        "           ServiceTaxValue," +
                        "           TotalAmount as SubTotal," +
                        "           TotalDiscounts," +
                        "           TotalAmount + ServiceTaxValue AS Total,	   " +
                        "  	   CloseDate      FROM DocumentsBodys As db      UNION ALL     SELECT Id, 		   Number, 		   SerieId, 		   DocumentTypeId,           CreationUserId,           Quantity,           ServiceTaxValue,           TotalAmount as SubTotal,           TotalDiscounts,           TotalAmount + ServiceTaxValue AS Total, 	       CloseDate      FROM DocBodysManual AS DBM  )  AS View1   LEFT JOIN Users        ON CreationUserId = Users.Id   LEFT JOIN XConfigDocumentsTypes AS DocType          ON DocType.Id = View1.DocumentTypeId  LEFT JOIN XConfigDocumentsSeries       ON XConfigDocumentsSeries.Id = View1.SerieId " +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        ";";


                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

					break;
                
                // Signed totals per terminal, with the terminal's description from
                // XConfigTerminals.
                case Utils.ReportType.TotalByTerminal:
                    // Headers whose terminal has no XConfigTerminals row still appear, with a NULL
                    // Description. Each document total is rounded to two places in the derived
                    // table before being signed and summed.
                    query = 
                        "SELECT Terminal," +
                        "        XConfigTerminals.Description," +
                        "        sum( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        "            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.Total )  ) " +
                        "            ELSE 0.000 " +
                        "       END )  AS Total  " +
                        "  FROM (" +
                        "  	SELECT ROUND( Total, 2 ) AS Total,            Terminal, 	   	    CloseDate,  	   	    DocumentTypeId,             SerieId       FROM DocumentsHeaders As dh       UNION ALL      SELECT ROUND( Total, 2 ) AS Total,            Terminal, 	        CloseDate,  	        DocumentTypeId,             SerieId       FROM DocHeadersManual AS DM   ) AS View1 " +
                        "   LEFT JOIN XConfigTerminals      " +
                        "          ON View1.Terminal = XConfigTerminals.Id      " +
                        "   LEFT JOIN XConfigDocumentsTypes AS DocType        " +
                        "        ON DocType.Id = View1.DocumentTypeId " +
                        "   LEFT JOIN XConfigDocumentsSeries        " +
                        "        ON XConfigDocumentsSeries.Id = View1.SerieId " +
                        " WHERE "+
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        " GROUP BY Terminal; ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Offered or fully discounted lines per terminal, document, user and item;
                // OfferMethod labels IsOffer 1 with translation 10446, IsOffer 2 with 10474 and
                // any other row with 403.
                case Utils.ReportType.TotalOffer:
                    // Document is built from the document-type key, the series and the number, so
                    // key A, series 1 and number 25 read 'A 1/25'. Rows pass when IsOffer is 1 or
                    // 2 or DiscountValue is 100; the last case takes the ELSE label. Grouping also
                    // includes DiscountValue and OfferMethod, so an item appears once per distinct
                    // discount and label within a document.
                    query = 
                        "SELECT " +
                        "      View1.Terminal AS Terminal, " +
                        "    CONCAT(DocType.KeyId, ' ', View1.SerieId, '/', View1.Number) AS Document, " +
                        "    View1.CreationUserId, " +
                        "    View1.ItemKeyId AS ItemKeyId, " +
                        "    View1.ItemDescription AS ItemDescription, " +
                        "    SUM(CASE " +
                        "        WHEN Doctype.CashierFlow = 1 THEN (View1.Quantity)  " +
                        "        WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (View1.Quantity))  " +
                        "        ELSE 0.000 " +
                        "    END) AS Quantity, " +
                        "    (CASE  " +
                        "        WHEN IsOffer = 1 THEN '"+RalnoRa.Utils.Localization.Language.Translate(10446)+"' " +
                        "        WHEN IsOffer = 2 THEN '"+RalnoRa.Utils.Localization.Language.Translate(10474)+"' " +
                        "        ELSE '"+RalnoRa.Utils.Localization.Language.Translate(403)+"'  " +
                        "    END) as OfferMethod " +
                        "FROM (  "+
                        "        SELECT " +
                        "            ItemKeyId, " +
                        "            ItemDescription, " +
                        "            Quantity, " +
                        "            CloseDate, " +
                        "            DocumentTypeId, " +
                        "            Number, " +
                        "            SerieId, " +
                        "            IsOffer, " +
                        "            DiscountValue, " +
                        "            RetailPrice, " +
                        "            Terminal, " +
                        "            CreationUserId" +
                        "        FROM DocumentsBodys As db" +
                        "		UNION ALL" +
                        "		SELECT " +
                        "            ItemKeyId, " +
                        "            ItemDescription, " +
                        "            Quantity, " +
                        "            CloseDate, " +
                        "            DocumentTypeId, " +
                        "            Number, " +
                        "            SerieId, " +
                        "            IsOffer, " +
                        "            DiscountValue, " +
                        "            RetailPrice, " +
                        "            Terminal, " +
                        "            CreationUserId " +
                        "    FROM DocBodysManual AS DBM" +
                        ") AS View1" +
                        " LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "		ON DocType.Id = View1.DocumentTypeId" +
                        " LEFT JOIN XConfigDocumentsSeries" +
                        "		ON XConfigDocumentsSeries.Id = View1.SerieId " +
                        "  WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        "        AND" +
                        "        (IsOffer = 1 OR IsOffer = 2 OR DiscountValue = 100)" +
                        "  GROUP BY View1.Terminal," +
                        "           View1.ItemKeyId," +
                        "           DiscountValue," +
                        "          OfferMethod," +
                        "           View1.DocumentTypeId," +
                        "           View1.SerieId," +
                        "           View1.Number," +
                        "           View1.CreationUserId;";
                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

					break;
				
                // One row per line with a nonzero bar, together with the terminal description;
                // lines with item keys 9002, 9014, 9015 or 9016 are left out in both union
                // branches.
                case Utils.ReportType.TotalPerBar:
                    // The verbatim string takes the window values by closing and reopening
                    // @-strings around each one. Total here is the line's Total column rather than
                    // TotalAmount, signed by CashierFlow.
                    query = 
                        @"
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
							LEFT JOIN XConfigDocumentsSeries ON 
								XConfigDocumentsSeries.Id = View1.SerieId
                            LEFT JOIN
                                xconfigterminals ON xconfigterminals.id = View1.Terminal
							 WHERE 
								 ( 
								 	(DATE(View1.Closedate) >= DATE('" + iDate + @"') AND DATE(View1.Closedate) <= DATE('" + fDate + @"')) 
								 	AND  
								 	( 
								 		TIME(View1.CloseDate) >= TIME('" + iTime + @"') and TIME(View1.CloseDate) <= TIME('" + t1Time + @"') 
								 		OR 
								 		TIME(View1.CloseDate) >= TIME('" + t2Time + @"') and TIME(View1.CloseDate) <= TIME('" + fTime + @"') 
								 	) 
								  ) And DocType.DocumentType = " + ((int)docType) + @" and View1.Bar <> 0 <<CERTIFICATIONNUMBER>>";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    // The statement ends with the placeholder, so the semicolon is added only
                    // after the replacement; with no criterion it follows the Bar test directly.
                    query = query + ";";
                    
                    break;
                
                // One row per document in the window with its close date, day of month and signed
                // holding taxes, service tax, subtotal and total; the rows are not grouped by day
                // in SQL.
                case Utils.ReportType.TotalPerDay:
                    // SubTotal is the header total rounded to two places and Total adds
                    // TotalServiceTax. Example: a CashierFlow 2 header with total 50.004 and
                    // service tax 5.00 gives SubTotal -50.00 and Total -55.00. TotalHoldingTaxes
                    // is signed the same way.
                    query =
                        "SELECT date_format(DHM.CloseDate,'%Y-%m-%d') AS Date,"+
                        "       day(CloseDate ) AS Day,"+
                        "		( CASE" +
                        "			 WHEN Doctype.CashierFlow = 1 THEN( DHM.TotalHoldingTaxes )" +
                        "			 WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.TotalHoldingTaxes )  )" +
                        "			 ELSE 0.000" +
                        "		END )  AS TotalHoldingTaxes,"+
                        "        ( CASE " +
                        "            WHEN Doctype.CashierFlow = 1 THEN( DHM.TotalServiceTax ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.TotalServiceTax )  ) " +
                        "              ELSE 0.000000 " +
                        "        END )  AS TotalServiceTax," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( DHM.SubTotal ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.SubTotal )  ) " +
                        "              ELSE 0.000000 " +
                        "        END )  AS SubTotal," +
                        "        ( CASE " +
                        "             WHEN Doctype.CashierFlow = 1 THEN( DHM.Total ) " +
                        "             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.Total )  ) " +
                        "              ELSE 0.000000 " +
                        "        END )  AS Total  " +
                        "  FROM (" +
                        "      SELECT Id," +
                        "            Terminal," +
                        "            TotalServiceTax," +
                        "            ROUND(Total,2) AS SubTotal," +
                        "            ROUND(Total,2) + TotalServiceTax as Total," +
                        "            DocumentTypeId," +
                        "            SerieId," +
                        "            Closedate," +
                        "            TotalHoldingTaxes" +
                        "       FROM DocumentsHeaders AS DH" +
                        "     UNION ALL" +
                        "     SELECT Id," +
                        "            Terminal," +
                        "            TotalServiceTax," +
                        "            ROUND(Total,2) AS SubTotal," +
                        "            ROUND(Total,2) + TotalServiceTax as Total," +
                        "            DocumentTypeId," +
                        "            SerieId," +
                        "            Closedate," +
                        "            TotalHoldingTaxes" +
                        "       FROM DocHeadersManual AS DM " +
                        "        )  " +
                        " AS DHM" +
                        "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "              ON DocType.Id = DHM.DocumentTypeId" +
                        "       LEFT JOIN XConfigDocumentsSeries" +
                        "              ON XConfigDocumentsSeries.Id = DHM.SerieId" +
                        " WHERE " +
                        "  ( (DATE(DHM.Closedate) >= DATE('" + iDate + "') AND DATE(DHM.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(DHM.CloseDate) >= TIME('" + iTime + "') and TIME(DHM.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(DHM.CloseDate) >= TIME('" + t2Time + "') and TIME(DHM.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        ";";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Signed, rounded totals per close day and board zone, where a document belongs to
                // each zone whose InitialValue..FinalValue range contains its
                // SaleZoneAreaObjectId.
                case Utils.ReportType.TotalPerSone:
                    // Example: object 15 with a zone of Id 2 covering 10..20 lands in zone 2.
                    // Documents outside every range show Id 0 and a fixed description; they group
                    // under a NULL zone and sort last within the day because the ORDER BY maps a
                    // NULL zone to 99, so a real zone Id above 99 sorts after them.
                    query = 
                        "SELECT " +
                        "      DATE( CloseDate ) AS Date," +
                        "      ifnull( BS.Id, 0 ) as Id," +
                        "      ifnull( BS.Description, 'Não Configurada' ) as Description, " +
                        "      sum( CASE " +
                        "           WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) " +
                        "           WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( View1.Total )  ) " +
                        "           ELSE 0.000 " +
                        "     END )  AS Total " +
                        " FROM " +
                        "      ( " +
                        "	 SELECT SaleZoneAreaObjectId," +
                        "          ROUND( Total, 2 ) AS Total," +
                        "  	   	    CloseDate, " +
                        "  	   	    DocumentTypeId, " +
                        "           SerieId " +
                        "       FROM DocumentsHeaders As dh " +
                        "       UNION ALL " +
                        "      SELECT SaleZoneAreaObjectId," +
                        "          ROUND( Total, 2 ) AS Total," +
                        "  	        CloseDate, " +
                        "  	        DocumentTypeId, " +
                        "           SerieId " +
                        "       FROM DocHeadersManual AS DM " +
                        "   ) AS View1 " +
                        "  LEFT JOIN boardZones AS BS " +
                        "          ON View1.SaleZoneAreaObjectId >= BS.InitialValue AND View1.SaleZoneAreaObjectId <= BS.FinalValue" +
                        "  LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "         ON DocType.Id = View1.DocumentTypeId" +
                        "  LEFT JOIN XConfigDocumentsSeries" +
                        "         ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "        AND DocType.DocumentType = " + ((int)docType) +" "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        " GROUP BY DATE(CloseDate) ,BS.Id  " +
                        "  ORDER BY DATE(CloseDate), ifnull( BS.Id, 99 ); ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // This report takes its window and filters from filterParameters through composite
                // format placeholders instead of InicialDate and FinalDate, so the array needs at
                // least seven elements: {0} a terminal id list, {1} a flag, {2} and {3} start and
                // end dates, {4} an item group id list, {5} and {6} start and end times.
                case Utils.ReportType.TotalItemsByItemGroup:
                    // Lines are joined to their headers by type, series and number, and the header
                    // supplies the document keys and its total. Date and time are tested
                    // separately: a line qualifies when its close date lies within {2}..{3} and
                    // its close time of day within {5}..{6}, with no midnight wrap.
                    query = "SELECT " +
                        "   Documents.Id, " +
                        "	DocumentTypeId, " +
                        "	SerieId, " +
                        "	Number, " +
                        "	ItemKeyId, " +
                        "   Items.Description AS ItemDescription, " +
                        "	IFNULL(IG.Id,9999) AS GroupId, " +
                        "	IFNULL(IG.Description,'Desconhecido') AS GroupDescription, " +
                        "	Quantity, " +
                        "	RetailPrice, " +
                        "	TaxValue, " +
                        "     ( CASE " +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalIncome ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalIncome )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS TotalIncome,"+
                        "    ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalTaxes ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalTaxes )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS TotalTaxes,"+
                        "    ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.Total ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Total )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS Total, " +
                        "     ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.DocHeadersTotal ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.DocHeadersTotal )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS DocHeadersTotal" +
                        " FROM " +
                        "	( " +
                        "	SELECT " +
                        "       DocBody.Id, " +
                        "		DocHeaders.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeaders.SerieId AS SerieId, " +
                        "		DocHeaders.Number AS Number, " +
                        "		DocBody.ItemKeyId AS ItemKeyId, " +
                        "		DocBody.ItemGroupId AS GroupId, " +
                        "		DocBody.ItemDescription AS ItemDescription, " +
                        "		DocBody.Quantity AS Quantity, " +
                        "		DocBody.TaxValue AS TaxValue," +
                        "       DocBody.TotalNetAmount as TotalIncome," +
                        "       DocBody.TotalTaxAmount as TotalTaxes," +
                        "       DocBody.TotalAmount as Total, " +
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
                    // An empty or null group list adds no clause; otherwise {4} becomes numeric
                    // text when the format runs. Reading index 4 here needs an array of at least
                    // five elements.
                    if(!String.IsNullOrEmpty(filterParameters[4]))
                    {
                        query+=@"   AND 	DocBody.ItemGroupId IN ({4}) ";
                    }

                    // A terminal list is applied only when given. Flag {1} equal to "1" tests the
                    // header's terminal; any other value, null included, tests the line's own
                    // terminal.
                    if (!String.IsNullOrEmpty(filterParameters[0])) {
                        if (!String.IsNullOrEmpty(filterParameters[1]) && filterParameters[1] == "1") {
                            query+= @"   AND 	DocHeaders.Terminal IN ({0}) ";
                            }
                        else {
                            query+=@"   AND    DocBody.Terminal IN ({0}) ";
                            }
                        }

                    // The manual branch repeats the same join, window and filters against
                    // DocBodysManual and DocHeadersManual.
                    query += "	UNION ALL " +
                        "	SELECT " +
                        "       DocBodysMan.Id, " +
                        "		DocHeadersMan.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeadersMan.SerieId AS SerieId, " +
                        "		DocHeadersMan.Number AS Number, " +
                        "		DocBodysMan.ItemKeyId AS Itemkeyid, " +
                        "		DocBodysMan.ItemGroupId AS GroupId, " +
                        "		DocBodysMan.ItemDescription AS ItemDescription, " +
                        "		DocBodysMan.Quantity AS Quantity, " +
                        "		DocBodysMan.TaxValue AS TaxValue," +
                        "       DocBodysMan.TotalNetAmount as TotalIncome," +
                        "       DocBodysMan.TotalTaxAmount as TotalTaxes," +
                        "       DocBodysMan.TotalAmount as Total, " +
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
                    
                    // Same group filter as the live branch, now on the manual lines.
                    if(!String.IsNullOrEmpty(filterParameters[4]))
                    {
                        query+=@"   AND 	DocBodysMan.ItemGroupId IN ({4}) ";
                    }

                    // Same terminal choice as the live branch, driven by the same flag.
                    if (!String.IsNullOrEmpty(filterParameters[0])) {
                        if (!String.IsNullOrEmpty(filterParameters[1]) && filterParameters[1] == "1") {
                            query += @"   AND 	DocHeadersMan.Terminal IN ({0}) ";
                            }
                        else {
                            query+=@"   AND    DocBodysMan.Terminal IN ({0}) ";
                            }
                        }

                    query += "	) " +
                        "	AS Documents LEFT JOIN ItemsGroups AS IG " +
                        "	   ON IG.Id = Documents.GroupId LEFT JOIN Items " +
                        "	   ON Items.KeyId = Documents.ItemKeyId LEFT JOIN XConfigDocumentsTypes AS DocType " +
                        "       ON DocType.Id = Documents.DocumentTypeId LEFT JOIN XConfigDocumentsSeries " +
                        "       ON XConfigDocumentsSeries.Id = Documents.SerieId ";

                    // The same flag also picks the cash flow: "1" keeps only CashierFlow 2
                    // documents and any other value only CashierFlow 1, so the signing CASE
                    // columns come out all negated or all positive.
                    if (filterParameters[1] == "1") {
                        query+="Where DocType.CashierFlow = 2 ";
                        }
                    else {
                        query+="Where DocType.CashierFlow = 1";
                        }
                    // The document-type test is appended after the flow test, with a leading space
                    // so it joins the previous clause.
                    query+=" AND DocType.DocumentType = "+((int)docType) + " ";
                    // This query carries no placeholder, so the certification criterion is
                    // appended directly, in the same form used elsewhere.
                    query+=string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria;
                    
                    // Fills every placeholder at once: positions 0 and 4 go through SqlNumberList,
                    // which throws on any non-numeric entry, and the others through
                    // MySqlHelper.EscapeString, with null kept as null, which String.Format
                    // renders as empty text. Any literal brace added to this SQL would have to be
                    // doubled for this call to succeed.
                    query = String.Format(query, filterParameters.Select((p, i) => (i == 0 || i == 4) ? SqlNumberList(p) : (p == null ? null : MySqlHelper.EscapeString(p))).ToArray());

                    break;
				
                // One row per line with item and group details; a line whose group has no
                // ItemsGroups row shows GroupId 9999 and a fixed description.
                case Utils.ReportType.TotalPLU:
                    // The live branch tests the window on the header's CloseDate while the manual
                    // branch tests the line's own CloseDate; a live line without a matching header
                    // has a NULL header date and is dropped. Quantity and the four amount columns
                    // are signed by CashierFlow, while RetailPrice and TaxValue pass through
                    // unsigned.
                    query = 
                        " SELECT " +
                        "    Documents.Id, " +
                        "	DocumentTypeId, " +
                        "	SerieId, " +
                        "	Number, " +
                        "	ItemKeyId, " +
                        "   Items.Description AS ItemDescription, " +
                        "	IFNULL(IG.Id,9999) AS GroupId, " +
                        "	IFNULL(IG.Description,'Desconhecido') AS GroupDescription, " +
                        "    ( CASE " +
                        "         WHEN Doctype.CashierFlow = 1 THEN( Documents.Quantity ) " +
                        "        WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Quantity )  ) " +
                        "        ELSE 0.000 " +
                        "    END )  AS Quantity," +
                        "	RetailPrice, " +
                        "	TaxValue, " +
                        "     ( CASE " +
                        "           WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalIncome ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalIncome )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS TotalIncome,"+
                        "    ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.TotalTaxes ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.TotalTaxes )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS TotalTaxes,"+
                        "    ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.Total ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.Total )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS Total, " +
                        "     ( CASE " +
                        "          WHEN Doctype.CashierFlow = 1 THEN( Documents.DocHeadersTotal ) " +
                        "          WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( Documents.DocHeadersTotal )  ) " +
                        "          ELSE 0.000 " +
                        "     END )  AS DocHeadersTotal" +
                        " FROM " +
                        "	( " +
                        "	SELECT " +
                        "       DocBody.Id, " +
                        "		DocHeaders.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeaders.SerieId AS SerieId, " +
                        "		DocHeaders.Number AS Number, " +
                        "		DocBody.ItemKeyId AS ItemKeyId, " +
                        "		DocBody.ItemGroupId AS GroupId, " +
                        "		DocBody.ItemDescription AS ItemDescription, " +
                        "		DocBody.Quantity AS Quantity, " +
                        "		DocBody.TaxValue AS TaxValue," +
                        "       DocBody.TotalNetAmount as TotalIncome," +
                        "       DocBody.TotalTaxAmount as TotalTaxes," +
                        "       DocBody.TotalAmount as Total, " +
                        "		DocBody.CloseDate, " +
                        "		DocBody.RetailPrice, " +
                        "		DocHeaders.Total AS DocHeadersTotal " +
                        "	FROM DocumentsBodys AS DocBody " +
                        "	LEFT JOIN DocumentsHeaders AS DocHeaders " +
                        "		   ON DocHeaders.DocumentTypeId = DocBody.DocumentTypeId " +
                        "		  AND DocHeaders.SerieId = DocBody.SerieId " +
                        "		  AND DocHeaders.Number = DocBody.Number  WHERE "+
                        "  ( (DATE(DocHeaders.Closedate) >= DATE('" + iDate + "') AND DATE(DocHeaders.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(DocHeaders.CloseDate) >= TIME('" + iTime + "') and TIME(DocHeaders.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(DocHeaders.CloseDate) >= TIME('" + t2Time + "') and TIME(DocHeaders.CloseDate) <= TIME('" + fTime + "') ) ) " +
                         "	UNION ALL " +
                        "	SELECT " +
                        "       DocBodysMan.Id, " +
                        "		DocHeadersMan.DocumentTypeId AS DocumentTypeId, " +
                        "		DocHeadersMan.SerieId AS SerieId, " +
                        "		DocHeadersMan.Number AS Number, " +
                        "		DocBodysMan.ItemKeyId AS Itemkeyid, " +
                        "		DocBodysMan.ItemGroupId AS GroupId, " +
                        "		DocBodysMan.ItemDescription AS ItemDescription, " +
                        "		DocBodysMan.Quantity AS Quantity, " +
                        "		DocBodysMan.TaxValue AS TaxValue," +
                        "       DocBodysMan.TotalNetAmount as TotalIncome," +
                        "       DocBodysMan.TotalTaxAmount as TotalTaxes," +
                        "       DocBodysMan.TotalAmount as Total, " +
                        "		DocBodysMan.CloseDate, " +
                        "		DocBodysMan.RetailPrice, " +
                        "		DocHeadersMan.Total AS DocHeadersTotal " +
                        "	FROM DocBodysManual AS DocBodysMan " +
                        "	LEFT JOIN DocHeadersManual AS DocHeadersMan " +
                        "		   ON DocHeadersMan.DocumentTypeId = DocBodysMan.DocumentTypeId " +
                        "		  AND DocHeadersMan.SerieId = DocBodysMan.SerieId " +
                        "		  AND DocHeadersMan.Number = DocBodysMan.Number  WHERE "+
                        "  ( (DATE(DocBodysMan.Closedate) >= DATE('" + iDate + "') AND DATE(DocBodysMan.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(DocBodysMan.CloseDate) >= TIME('" + iTime + "') and TIME(DocBodysMan.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(DocBodysMan.CloseDate) >= TIME('" + t2Time + "') and TIME(DocBodysMan.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        " 	) " +
                        "	AS Documents LEFT JOIN ItemsGroups AS IG " +
                        "	    ON IG.Id = Documents.GroupId LEFT JOIN Items " +
                        "	    ON Items.KeyId = Documents.ItemKeyId LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "        ON DocType.Id = Documents.DocumentTypeId LEFT JOIN XConfigDocumentsSeries" +
                        "        ON XConfigDocumentsSeries.Id = Documents.SerieId " +
                        " WHERE Doctype.DocumentType = " + ((int)docType) + " "+
                        " <<CERTIFICATIONNUMBER>>" + //End where
                        ";";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;

                // Raw check movements with the employee's name; MovementType 1 is labelled with
                // translation 10156 and any other value with 10157.
                case Utils.ReportType.EmployeeChecking:
                    // Date and time of day are tested separately against iDate..fDate and
                    // iTime..fTime, without the t1Time and t2Time pair. Example: 08:00:00 to
                    // 18:00:00 over three days keeps movements between those hours on each of the
                    // days. The Hours column is returned through TIME().
                    query =
                        "SELECT DATE(Date) as Date," +
                         "       TIME(Hours) as Hours," +
                         "       EmployeeId," +
                        "(CASE WHEN MovementType = 1 THEN '"+RalnoRa.Utils.Localization.Language.Translate(10156)+"' ELSE '"+RalnoRa.Utils.Localization.Language.Translate(10157)+"' END) AS MovementType," +
                         "       EmployeeChecking.Id AS Id, " +
                         "       Usr.Name AS EmployeeName " +
                         "  FROM employeechecking  " +
                         "  LEFT JOIN Users As Usr " +
                         "       ON Usr.Id = EmployeeId" +
                        " WHERE DATE( Date ) >= DATE('" + iDate + "') AND TIME( Date ) >= TIME('" + iTime + "')" +
                        "       AND " +
                        "       DATE( Date ) <= DATE('" + fDate + "') AND TIME( Date ) <= TIME('" + fTime + "');";

                    break; 
                
                case Utils.ReportType.TotalCustomerHoldingTaxes:
                    // Holding taxes per customer and rate over the window. Only rows with a
                    // positive HoldingTaxValue count. The inner SELECT keeps the full
                    // CloseDate, so both the DATE and the TIME tests apply to it.
                    query = 
                        "Select " +
                        "    EntityKeyId,   " +
                        "    EntityDescription," +
                        "	HoldingTaxValue," +
                        "	SUM( CASE " +
                        "		 WHEN Doctype.CashierFlow = 1 THEN( View1.TotalHoldingTaxes )" +
                        "		 WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( View1.TotalHoldingTaxes )  )" +
                        "		 ELSE 0.000" +
                        "	END )  AS TotalHoldingTaxes from (" +
                        "	Select  " +
                        "		CloseDate AS CloseDate," +
                        "		EntityKeyId," +
                        "		EntityDescription," +
                        "		HoldingTaxValue," +
                        "		TotalHoldingTaxes," +
                        "		DocumentTypeId, " +
                        "       SerieId" +
                        "	FROM" +
                        "		DocumentsHeaders as DB" +
                        "	UNION ALL" +
                        "	Select " +
                        "		CloseDate AS CloseDate," +
                        "		EntityKeyId," +
                        "		EntityDescription," +
                        "		HoldingTaxValue," +
                        "		TotalHoldingTaxes," +
                        "		DocumentTypeId, " +
                        "       SerieId" +
                        "	FROM" +
                        "		DocHeadersManual as DB" +
                        "	) as View1" +
                        " LEFT JOIN XConfigDocumentsTypes AS DocType  " +
                        "		ON DocType.Id = View1.DocumentTypeId" +
                        " LEFT JOIN XConfigDocumentsSeries  " +
                        "		ON XConfigDocumentsSeries.Id = View1.SerieId" +
                        " WHERE " +
                        "  ( (DATE(View1.Closedate) >= DATE('" + iDate + "') AND DATE(View1.Closedate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "    AND DocType.DocumentType = " + ((int)docType) + " " +
                        " <<CERTIFICATIONNUMBER>> "+ //Addcondition -> Certification Number
                        "    AND" +
                        "    HoldingTaxValue > 0" +
                        " GROUP BY EntityKeyId, HoldingTaxValue; ";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Ages each customer's open amounts against a reference date from
                // DbUtil.GetSessionDateTime instead of the report window, which this report does
                // not read.
                case Utils.ReportType.AgeBalances:
                    // Only the date part of now reaches the SQL, formatted yyyy-MM-dd.
                    DateTime now = DbUtil.GetSessionDateTime();
                    // DATEDIFF(reference, ExpirationDate) picks the bucket: below 0 is Period0, 0
                    // to 30 Period1, 31 to 60 Period2, 61 to 90 Period3, above 90 Period4. Credits
                    // 'C' are negated and debits 'D' kept positive. Example: a debit due value of
                    // 80.00 that expired 45 days before the reference adds 80.00 to Period2.
                    // Periods use the matched header's duevalue, 0 without a match; Unexpired is
                    // Period1 through Period4 summed; Total sums caTotal.
                    query =  "SELECT " +
                    		"    EntityKeyId, " +
                    		"    EntityDescription, " +
                            "    Salesman, "+
                    		"    round((Period1 + Period2 + Period3 + Period4),2) as Unexpired,"+
                    		"    Period0, " +
                    		"    Period1, " +
                    		"    Period2, " +
                    		"    Period3, " +
                    		"    Period4, " +
                    		"    Total" +
                    		" FROM" +
                    		"(SELECT " +
                    		"	EntityKeyId, " +
                    		"	EntityDescription, " +
                            "    cust.Salesman AS Salesman, "+
                    		"	SUM(CASE " +
                    		"		WHEN " +
                    		"			Type = 'C' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) < 0 " +
                    		"		THEN " +
                    		"			round((View1.Total * (- 1)), 2) " +
                    		"		WHEN " +
                    		"			Type = 'D' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) < 0 " +
                    		"		THEN " +
                    		"			round(View1.Total, 2) " +
                    		"		ELSE 0.000000 " +
                    		"	END) AS Period0, " +
                    		"	SUM(CASE " +
                    		"		WHEN " +
                    		"			Type = 'C' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) >= 0 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 30 " +
                    		"		THEN " +
                    		"			round((View1.Total * (- 1)), 2) " +
                    		"		WHEN " +
                    		"			Type = 'D' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) >= 0 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 30 " +
                    		"		THEN " +
                    		"			round(View1.Total, 2) " +
                    		"		ELSE 0.000000 " +
                    		"	END) AS Period1, " +
                    		"	SUM(CASE " +
                    		"		WHEN " +
                    		"			Type = 'C' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 30 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 60 " +
                    		"		THEN " +
                    		"			round((View1.Total * (- 1)), 2) " +
                    		"		WHEN " +
                    		"			Type = 'D' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 30 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 60 " +
                    		"		THEN " +
                    		"			round(View1.Total, 2) " +
                    		"		ELSE 0.000000 " +
                    		"	END) AS Period2, " +
                    		"	SUM(CASE " +
                    		"		WHEN " +
                    		"			Type = 'C' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 60 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 90 " +
                    		"		THEN " +
                    		"			round((View1.Total * (- 1)), 2) " +
                    		"		WHEN " +
                    		"			Type = 'D' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 60 " +
                    		"			AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) <= 90 " +
                    		"		THEN " +
                    		"			round(View1.Total, 2) " +
                    		"		ELSE 0.000000 " +
                    		"	END) AS Period3, " +
                    		"	SUM(CASE " +
                    		"		WHEN " +
                    		"			Type = 'C' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 90 " +
                    		"		THEN " +
                    		"			round((View1.Total * (- 1)), 2) " +
                    		"		WHEN " +
                    		"			Type = 'D' " +
                    		"				AND DATEDIFF(DATE('" + now.ToString("yyyy-MM-dd") + "'), ExpirationDate) > 90 " +
                    		"		THEN " +
                    		"			round(View1.Total, 2) " +
                    		"		ELSE 0.00 " +
                    		"	END) AS Period4, " +
                    		"	SUM(CASE " +
                    		"		WHEN Type = 'C' THEN round((View1.caTotal * (- 1)), 2) " +
                    		"		WHEN Type = 'D' THEN round((View1.caTotal), 2) " +
                    		"		ELSE 0.00 " +
                    		"	END) AS Total" +
                    		" FROM " +
                    		"	( " +
                    		"	SELECT " +
                    		"		CustomerKeyId as EntityKeyId, " +
                    		"		CustomerName as EntityDescription, " +
                            "	case " +
                            "	when dh.id is not null then dh.duevalue " +
                            "	else 0.000000 "+
                            "		end as Total, " +
                    		"		ca.Total as caTotal, " +
                    		"		ca.DocumentTypeId, " +
                    		"		RegisterDate, " +
                    		"		ExpirationDate, " +
                    		"		Type " +
                    		"	FROM " +
                    		"		checkingaccountcustomers as ca "+
                            "    LEFT JOIN xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid"+
                            "	LEFT JOIN documentsheaders as dh " +
                    		"		   ON ca.docnumber = dh.number " +
                    		"		  AND ca.documenttypeid = dh.documenttypeid " +
                            "		  AND ca.serieid = dh.serieid "+
                            "         AND ca.Description = xdt.Description ) AS View1 LEFT JOIN Entities as cust " +
                    		"	    ON cust.KeyId = View1.EntityKeyId " +
                    		"	WHERE  EntityKeyId <> 0 and EntityKeyId >= {0} and EntityKeyId <= {1}  " +
                    		"	GROUP BY EntityKeyId Having round(Total,2) <> {2} " +
                    		"	ORDER BY cast(EntityKeyid as signed)) as View1; ";

                    // Placeholders {0} and {1} bound EntityKeyId and {2} is a balance value
                    // excluded by the HAVING clause; all three must parse as numbers or SqlNumber
                    // throws, and fewer than three parameters make String.Format throw. Later
                    // elements are passed unchanged but no placeholder reads them.
                    query = String.Format(query, filterParameters.Select((p, i) => i < 3 ? SqlNumber(p) : p).ToArray());
                    break;

                // Per customer: credits and debits within the report dates, within the calendar
                // year of InicialDate, and a balance up to the final date. filterParameters is not
                // read and no series criterion applies.
                case Utils.ReportType.BalanceSheet:
                    // Monthly and yearly credits are negated while debits stay positive, but
                    // Balance counts debits negative and credits positive. BalanceType is 'D' for
                    // a negative Balance, 'C' for a positive one and a blank for zero. Example: up
                    // to fDate a customer has credits of 100.00 and debits of 30.00, so Balance is
                    // 70.00 and BalanceType 'C'.
                    query = 
                        "Select " +
                        "	View1.EntityKeyId as EntityKeyId," +
                        "	View1.EntityDescription as EntityDescription," +
                        "	View1.MonthCredit as MonthCredit," +
                        "	View1.MonthDebit as MonthDebit," +
                        "	View1.YearCredit as YearCredit," +
                        "	View1.YearDebit as YearDebit," +
                        "	View1.Balance as Balance," +
                        "	(CASE" +
                        "	 WHEN Balance < 0 THEN 'D'" +
                        "	 WHEN Balance > 0 THEN 'C'" +
                        "	 ELSE ' '" +
                        "	 END" +
                        "	) AS BalanceType" +
                        " FROM (" +
                        "	Select " +
                        "		CustomerKeyId AS EntityKeyId," +
                        "		CustomerName AS EntityDescription, " +
                        "		SUM(ROUND((CASE" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE('" + iDate + "') AND DATE(Registerdate) <= DATE('" + fDate + "')" +
                        "			 THEN (Total * -1)" +
                        "			 ELSE 0.000000" +
                        "		END),2)) as MonthCredit," +
                        "		SUM(ROUND((CASE" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE('" + iDate + "') AND DATE(Registerdate) <= DATE('" + fDate + "')" +
                        "			 THEN Total" +
                        "			 ELSE 0.000000" +
                        "		END),2)) as MonthDebit," +
                        "		SUM(ROUND((CASE" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) >= DATE('" + year + "-01-01') AND DATE(Registerdate) <= DATE('" + year + "-12-31')" +
                        "			 THEN (Total * -1)" +
                        "			 ELSE 0.000000" +
                        "		END),2)) as YearCredit," +
                        "		SUM(ROUND((CASE" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) >= DATE('" + year + "-01-01') AND DATE(Registerdate) <= DATE('" + year + "-12-31')" +
                        "			 THEN Total" +
                        "			 ELSE 0.000000" +
                        "		END),2)) as YearDebit," +
                        "		SUM(ROUND((CASE" +
                        "			 WHEN Type = 'D' AND DATE(Registerdate) <= DATE('" + fDate + "') THEN (TOTAL * -1)" +
                        "			 WHEN Type = 'C' AND DATE(Registerdate) <= DATE('" + fDate + "') THEN (Total)" +
                        "			 ELSE 0.000000" +
                        "		END),2)) as Balance" +
                        "	from checkingaccountcustomers" +
                        "	GROUP BY CustomerKeyId" +
                        "	ORDER BY CAST(CustomerKeyId as signed)" +
                        "	) AS View1; ";
                    break;

                // Signed sales per customer by creation date only, keeping customers whose total
                // reaches the minimum given in filterParameters[0]; the largest totals come first.
                case Utils.ReportType.CustomerTotalSummary:

                    // The minimum has commas turned into points before SqlNumber, so '12,5' is
                    // sent as 12.5; the first parameter therefore has to be present. DocumentType
                    // is compared with the text '0', EntityKeyId 0 is excluded and only live
                    // headers are read.
                    query = 
                        "	SELECT " +
                        "		EntityKeyId, " +
                        "		EntityDescription, " +
                        "		EntityVat, " +
                        "		SUM(CASE " +
                        " 			WHEN Doctype.CashierFlow = 1 THEN( ROUND( Total, 2 ) ) " +
                        "			WHEN Doctype.CashierFlow = 2 THEN( ( -1 )*( ROUND( Total, 2 ) ) ) " +
                        " 			ELSE 0.000 " +
                        " 		END ) AS Total " +
                        "	FROM " +
                        "		DocumentsHeaders " +
                        "	LEFT JOIN  XConfigDocumentsTypes AS DocType " +
                        "		   ON DocType.Id = DocumentTypeId " +
                        "	WHERE DATE (CreationDate) >= DATE('" + iDate + "')" +
                        "         AND" +
                        "         DATE (CreationDate) <= DATE('" + fDate + "')" +
                        "		  AND" +
                        "         EntityKeyId <> 0" +
                        "         AND" +
                        "         DocumentType = '0'"+
                        "    GROUP BY EntityKeyId"+
                        "   HAVING Total >= "+SqlNumber(filterParameters[0].Replace(",","."))+""+
                        "   ORDER BY Total DESC;";

                    break;

                // Deleted lines in the window by DeletedDate, with the closing user and the
                // cancellation reason; Quantity and Total are shown as absolute values, whatever
                // their stored sign.
                case Utils.ReportType.AnnulledMovementsByUser:
                    // Rows come back grouped visually by user, since the ORDER BY puts CloseUserId
                    // first and the deletion time second. A missing reason or user leaves its
                    // column NULL through the LEFT JOINs.
                    query =
                        "SELECT " +
                        "    dbd.CloseUserId AS UserId, " +
                        "    usr.Name AS UserName, " +
                        "    date_format(dbd.DeletedDate,'%Y-%m-%d %H:%i:%s') AS DateHour, " +
                        "    dbd.ItemKeyId, " +
                        "    dbd.ItemDescription, " +
                        "    ABS(dbd.Quantity) AS Quantity, " +
                        "    dbd.RetailPrice, " +
                        "    ABS(dbd.Total) AS Total, " +
                        "    CancelReason.Description AS CancellationReasonDescription " +
                        "FROM DocumentsBodysDeleted AS dbd" +
                        "     LEFT JOIN Users AS usr" +
                        "       ON dbd.CloseUserId = usr.Id" +
                        "     LEFT JOIN ReasonsCancellation AS CancelReason" +
                        "       ON CancelReason.Id = dbd.ReasonsCancellation " +
                        " WHERE " +
                        "  ( (DATE(dbd.DeletedDate) >= DATE('" + iDate + "') AND DATE(dbd.DeletedDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(dbd.DeletedDate) >= TIME('" + iTime + "') and TIME(dbd.DeletedDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(dbd.DeletedDate) >= TIME('" + t2Time + "') and TIME(dbd.DeletedDate) <= TIME('" + fTime + "') ) ) " +
                        " ORDER BY dbd.CloseUserId, dbd.DeletedDate;";

					break;

                // Per user and document, discount values taken from headers and from lines; only
                // groups whose summed DiscountValue is positive remain.
                case Utils.ReportType.DescountByUser:
                    // For a header, with G = TotalTaxes + TotalIncome and d = DiscountValue -
                    // PaymentDivisionDiscount, DiscountValue works out to G*d/100 and
                    // OtherDiscountTotal to |Total - (G - G*d/100)|; G 200.00, d 10 and Total
                    // 170.00 give 20.00 and 10.00. A line adds RetailPrice*Quantity*Discount/100,
                    // e.g. 5.00*4*10/100 = 2.00. DocumentTotal sums header totals only. Headers
                    // key on CloseUserId and lines on CreationUserId, so one document can split
                    // across users.
                    query = @"SELECT
                                Docs.UserId AS UserId,
                                Usr.Name AS UserName,
                                CONCAT( docType.KeyId, ' ', Docs.SerieId, '/', Docs.Number ) AS DocumentId,
                                SUM(Docs.DiscountValue) AS TotalDiscount,
                                SUM(Docs.OtherDiscountTotal) AS OtherDiscountTotal,
                                SUM(CASE WHEN IsFrom LIKE 'Header' THEN Docs.Total ELSE 0 END) AS DocumentTotal
                              FROM
                                ( SELECT
                                    'Header' as IsFrom,
                                    DocumentTypeId,
                                    SerieId,
                                    Number,
                                    CloseUserId AS UserId,
                                    (DiscountValue - PaymentDivisionDiscount) AS Discount,
					                (TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))) as DiscountValue,
                                    Abs(Total - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00)))) as OtherDiscountTotal,
                                    Total
                                  FROM DocumentsHeaders WHERE 
                                  ( (DATE(DocumentsHeaders.Closedate) >= DATE('" + iDate + @"') AND DATE(DocumentsHeaders.Closedate) <= DATE('" + fDate + @"')) AND
                                    ( TIME(DocumentsHeaders.CloseDate) >= TIME('" + iTime + @"') and TIME(DocumentsHeaders.CloseDate) <= TIME('" + t1Time + @"') OR
                                      TIME(DocumentsHeaders.CloseDate) >= TIME('" + t2Time + @"') and TIME(DocumentsHeaders.CloseDate) <= TIME('" + fTime + @"') ) )
                                  UNION ALL
                                  SELECT
                                    'Body' as IsFrom,
                                    DocumentTypeId,
                                    SerieId,
                                    Number,
                                    CreationUserId AS UserId,
                                    Discount,
                                    ((RetailPrice * Quantity) * (cast(discount as decimal(18,6)) / 100.00)) AS DiscountValue,
                                    0 as OtherDiscountTotal,
                                    Total
                                  FROM DocumentsBodys WHERE 
                                  ( (DATE(DocumentsBodys.Closedate) >= DATE('" + iDate + @"') AND DATE(DocumentsBodys.Closedate) <= DATE('" + fDate + @"')) AND
                                    ( TIME(DocumentsBodys.CloseDate) >= TIME('" + iTime + @"') and TIME(DocumentsBodys.CloseDate) <= TIME('" + t1Time + @"') OR
                                      TIME(DocumentsBodys.CloseDate) >= TIME('" + t2Time + @"') and TIME(DocumentsBodys.CloseDate) <= TIME('" + fTime + @"') ) )
                                  ) AS Docs
                                 LEFT JOIN XConfigDocumentsTypes AS docType
                                        ON docType.Id = Docs.DocumentTypeId
                                 LEFT JOIN XConfigDocumentsSeries
                                        ON XConfigDocumentsSeries.Id = Docs.SerieId
                                 LEFT JOIN Users AS Usr
                                        ON Usr.Id = Docs.UserId
                            WHERE DocType.DocumentType = " + ((int)docType) + @" <<CERTIFICATIONNUMBER>>
                            GROUP BY Docs.UserId, Docs.DocumentTypeId, Docs.SerieId, Docs.Number  
                            HAVING SUM(Docs.DiscountValue) > 0;";


                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;

                // Register totals from CXMov per terminal, register document, day, user, payment
                // type and currency, comparing declared amounts with sales.
                case Utils.ReportType.TotalCashierByPaymentType:
                    // Movement type 1 gives the opening hour (earliest) and type 6 the closing
                    // hour (latest) and the Declared sum; every other type feeds Sales, and Diff
                    // is Declared minus Sales rounded to two places. Example: declared 500.00
                    // against sales 480.00 gives Diff 20.00. Only movements with PaymentId above 0
                    // count, date and time are tested separately, and the description falls back
                    // to CXMovObs when the payment type is unknown.
                    query = 
                        "SELECT " +
                        "       View2.Terminal AS Terminal," +
                        "       View2.NDocCX AS NDocCX,"+
                        "      DATE_FORMAT(View2.MovDate,'%Y-%m-%d') AS Date," +
                        "       View2.OpenHour AS OpenHour," +
                        "       View2.CloseHour AS CloseHour," +
                        "       View2.UserId AS UserId," +
                        "       usr.Name AS UserName," +
                        "       View2.PaymentId AS PaymentId," +
                        "       View2.CurrencyId as CurrencyId," +
                        "       View2.CurrencyRate as CurrencyRate," +
                        "       View2.CurrencyKeyId as CurrencyKeyId," +
                        "       View2.CurrencyDescription as CurrencyDescription," +
                        "       (CASE WHEN View2.PaymentId = 200 THEN 'Cartão' WHEN View2.PaymentId = 200 THEN 'Outros' ELSE View2.Description END ) AS PaymentDescription," +
                        "       View2.Declared AS Declared," +
                        "       View2.sales AS Sales," +
                        "       Round( View2.Declared -View2.Sales ,2) AS Diff" +
                        "  FROM (" +
                        "     SELECT View1.NDocCX AS NDocCX," +
                        "           MIN(CASE WHEN View1.MovType = 1 THEN  View1.Hours END) AS OpenHour," +
                        "           MAX(CASE WHEN View1.MovType = 6 THEN  View1.Hours END) AS CloseHour," +
                        "           View1.Terminal AS Terminal," +
                        "          DATE( View1.MovDate) AS MovDate," +
                        "           View1.UserId AS UserId," +
                        "           View1.PaymentId AS PaymentId," +
                        "           View1.CurrencyId as CurrencyId," +
                        "           View1.CurrencyRate as CurrencyRate," +
                        "           xconfigcurrency.KeyId as CurrencyKeyId," +
                        "           xconfigcurrency.Description as CurrencyDescription," +
                        "           IFNULL(pt.Description, View1.CXMovObs) AS Description," +
                        "           IFNULL( SUM( CASE WHEN View1.MovType = 6  THEN View1.Value END ), 0.00 ) AS Declared," +
                        "          IFNULL( SUM( CASE WHEN View1.MovType <> 6  THEN View1.Value END ), 0.00 ) AS Sales" +
                        "     FROM (" +
                        "         SELECT CXMovTerminal AS Terminal," +
                        "               CXMovNDocCX AS NDocCX," +
                        "               CXMovDate AS MovDate," +
                        "               CXMovTime AS Hours," +
                        "               CXMovUser AS UserId," +
                        "                CXMovObs," +
                        "              CXMovTypeId AS MovType," +
                        "               CXMovValue AS Value," +
                        "              PaymentId," +
                        "              CurrencyId," +
                        "              CurrencyRate" +
                        "          FROM CXMov" +
                        "          WHERE PaymentId > 0 " +
                        "                AND" +
                        "               DATE( CXMovDate ) >= DATE( '" + iDate + "' ) AND TIME( CXMovDate ) >= TIME('" + iTime + "')" +
                        "               AND " +
                        "               DATE( CXMovDate ) <= DATE( '" + fDate + "' ) AND TIME( CXMovDate ) <= TIME('" + fTime + "')" +
                        "   ) " +
                        "     AS View1 " +
                        "    LEFt JOIN XConfigPaymentTypes AS pt" +
                        "           ON pt.Id = View1.PaymentId" +
                        "    LEFT JOIN xconfigcurrency on xconfigcurrency.Id = View1.CurrencyId" +
                        "    GROUP BY View1.Terminal, View1.NDocCX, DATE(View1.MovDate), View1.UserId,View1.PaymentId, View1.CurrencyId) AS View2 " +
                        "LEFT JOIN Users as usr" +
                        "       ON usr.Id = View2.UserId; ";

                    break;

                // Stock per item in the configured default warehouse up to the final date and
                // time, with a restock quantity, its cost and the stock value.
                case Utils.ReportType.CurrentStock:
                    // Stock orders add their quantity except StockFlow 2, which subtracts. The
                    // second branch adds a zero row for stock-controlled items of types 0, 1, 2
                    // and 11 outside keys 9000..9099, so they appear without orders. Restore and
                    // Cost are 0 when stock exceeds warningstock; otherwise Restore is |stock -
                    // warningstock|. Example: stock 3, warning 10, price 2.00 give Restore 7, Cost
                    // 14.00, Inventory 6.00. A NULL warningstock makes the test NULL, so Restore
                    // becomes |stock|.
                    query = @"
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
									date(iso.taxpointdate) <= date('" + fDate + @"') and time(iso.taxpointdate) <= time('" + fTime + @"')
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

                // Totals per payment type and currency from invoice payments, tips and receipts
                // created in the window, limited to sales documents or types whose InvoiceType is
                // 'RE' and to payment types not sent to a checking account.
                case Utils.ReportType.TotalByPaymentType:
                    // An invoice without payment details counts once with its header PaymentType
                    // and rounded total; with details, each counts with its own type, Total
                    // divided by CurrencyRate and SubTotal kept in the paid currency. Example: a
                    // detail of 100.00 at rate 4 gives Total 25.00 and SubTotal 100.00. Tips
                    // become rows of payment type 0, and receipts add their net amount to both
                    // Total and ReceiptTotal. GlobalCurrencyDescription is XConfig's default
                    // currency description.
                    query = @" SELECT GlobalView.Creationdate AS Creationdate,
				        GlobalView.Terminal AS Terminal,
				        XConfigTerminals.Description AS TDescription,
				        GlobalView.PaymentTypeId AS Id,
                        ifnull(xconfigpaymenttypes.Description, '<<TIP>>') AS Description,
                        ifnull(xconfigpaymenttypes.SendToCheckingAccount, '0') AS SendToCheckingAccount,
				        sum(CASE
                                 WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (GlobalView.Total + 0)
                                 WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (GlobalView.Total + 0) )
                                 ELSE 0
                             END) AS Total,
                        Sum(GlobalView.ReceiptTotal + 0) AS ReceiptTotal,
                        GlobalView.CurrencyId AS CurrencyId,
                        GlobalView.CurrencyRate AS CurrencyRate,
                        GlobalView.PaymentMechanism AS PaymentMechanism,
                        xconfigCurrency.Description CurrencyDescription,
				        sum(CASE
                                 WHEN xconfigDocumentsTypes.CashierFlow = 1 THEN (GlobalView.SubTotal + 0)
                                 WHEN xconfigDocumentsTypes.CashierFlow = 2 THEN ( ( - 1) * (GlobalView.SubTotal + 0) )
                                 ELSE 0
                             END) AS SubTotal,
                        (Select description from xconfigcurrency inner join xconfig on xconfig.DefaultCurrency = xconfigcurrency.Id) as GlobalCurrencyDescription
                FROM (
						SELECT DHM.CreationDate AS CreationDate,
						              DHM.Number AS Number,
						              DHM.SerieId AS SerieId,
						              DHM.DocumentTypeId AS DocumentTypeId,
						              DHM.Terminal AS Terminal,
						              IPD.CurrencyId,
						              IPD.CurrencyRate,
						              IPD.PaymentMechanism,
						              CASE WHEN IPD.PaymentTypeId IS NULL THEN DHM.PaymentType ELSE IPD.PaymentTypeId END AS PaymentTypeId,
						              CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total / IPD.CurrencyRate, 2) END AS Total,
						              0 AS ReceiptTotal,
						              CASE WHEN IPD.Total IS NULL THEN Round(DHM.Total, 2) ELSE Round(IPD.Total, 2) END AS SubTotal
						         FROM (
						                       SELECT CreationDate,
						                              Number,
						                              SerieId,
						                              DocumentTypeId,
						                              Terminal,
						                              PaymentType,
						                              Total + 0 AS Total
						                         FROM documentsheaders  WHERE "+
						"  ( (DATE(documentsheaders.CreationDate) >= DATE('" + iDate + "') AND DATE(documentsheaders.CreationDate) <= DATE('" + fDate + "')) AND " +
						"    ( TIME(documentsheaders.CreationDate) >= TIME('" + iTime + "') and TIME(documentsheaders.CreationDate) <= TIME('" + t1Time + "') OR " +
						"      TIME(documentsheaders.CreationDate) >= TIME('" + t2Time + "') and TIME(documentsheaders.CreationDate) <= TIME('" + fTime + "') ) ) " +
						"                        UNION ALL" +
						"                       SELECT CreationDate," +
						"	                          Number," +
						"	                          SerieId," +
						"	                          DocumentTypeId," +
						"	                          Terminal," +
						"	                          PaymentType," +
						"	                          Total + 0 AS Total" +
						"		                    FROM docheadersmanual  WHERE "+
						"  ( (DATE(docheadersmanual.CreationDate) >= DATE('" + iDate + "') AND DATE(docheadersmanual.CreationDate) <= DATE('" + fDate + "')) AND " +
						"    ( TIME(docheadersmanual.CreationDate) >= TIME('" + iTime + "') and TIME(docheadersmanual.CreationDate) <= TIME('" + t1Time + "') OR " +
						"      TIME(docheadersmanual.CreationDate) >= TIME('" + t2Time + "') and TIME(docheadersmanual.CreationDate) <= TIME('" + fTime + "') ) ) " +
						"                    )" +
						"                    AS DHM" +
						"      LEFT JOIN invoicepaymentdetails  AS IPD ON DHM.Number = IPD.InvoiceNumber AND" +
						"						 DHM.SerieId = IPD.SerieId AND" +
						"						 DHM.DocumentTypeId = IPD.DocumentTypeId" +
						" UNION ALL" +
						" SELECT DH.Creationdate," +
						"	  IPD.InvoiceNumber AS Number," +
						"		              IPD.SerieId AS SerieId," +
						"	              IPD.DocumentTypeId AS DocumentTypeId," +
						"	              DH.Terminal AS Terminal," +
						"	              IPD.CurrencyId," +
						"	              IPD.CurrencyRate," +
						"	              IPD.PaymentMechanism," +
						"	              0 AS PaymenttypeId," +
						"	              (IPD.TipValue / IPD.CurrencyRate) + 0 AS Total," +
						"	              0 AS ReceiptTotal," +
						"	              IPD.TipValue + 0 AS SubTotal" +
						"      FROM DocumentsHeaders AS DH      LEFT JOIN invoicepaymentdetails AS IPD ON DH.Number = IPD.InvoiceNumber AND" +
						"							 DH.SerieId = IPD.SerieId AND" +
						"							 DH.DocumentTypeId = IPD.DocumentTypeId WHERE "+
						"  ( (DATE(DH.CreationDate) >= DATE('" + iDate + "') AND DATE(DH.CreationDate) <= DATE('" + fDate + "')) AND " +
						"    ( TIME(DH.CreationDate) >= TIME('" + iTime + "') and TIME(DH.CreationDate) <= TIME('" + t1Time + "') OR " +
						"      TIME(DH.CreationDate) >= TIME('" + t2Time + "') and TIME(DH.CreationDate) <= TIME('" + fTime + "') ) ) " +
						""+
						"                  AND IPD.TipValue > 0" +
						"            UNION ALL " +
						"           SELECT receiptsheaders.CreationDate AS CreationDate," +
						"	               receiptsheaders.Number AS Number," +
						"	               receiptsheaders.SerieId AS SerieId," +
						"	               receiptsheaders.DocumentTypeId AS DocumentTypeId," +
						"	               receiptsheaders.Terminal AS Terminal," +
						"	               receiptspaymentdetails.CurrencyId," +
						"	               receiptspaymentdetails.CurrencyRate," +
						"	               receiptspaymentdetails.PaymentMechanism," +
						"	               receiptspaymentdetails.PaymentTypeId AS PaymentTypeId," +
						"		           Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS Total," +
						"	               Round( (receiptspaymentdetails.NetAmount / receiptspaymentdetails.CurrencyRate) + 0, 2) AS ReceiptTotal," +
						"	               Round(receiptspaymentdetails.NetAmount + 0, 2) AS SubTotal" +
						"          FROM receiptsheaders               LEFT JOIN receiptspaymentdetails ON receiptsheaders.Guid = receiptspaymentdetails.DocumentGuid WHERE "+
						"  ( (DATE(receiptsheaders.CreationDate) >= DATE('" + iDate + "') AND DATE(receiptsheaders.CreationDate) <= DATE('" + fDate + "')) AND " +
						"    ( TIME(receiptsheaders.CreationDate) >= TIME('" + iTime + "') and TIME(receiptsheaders.CreationDate) <= TIME('" + t1Time + "') OR " +
						"      TIME(receiptsheaders.CreationDate) >= TIME('" + t2Time + "') and TIME(receiptsheaders.CreationDate) <= TIME('" + fTime + "') ) ) " +
						"             AND receiptsHeaders.deleted = 0" +
						"     )" +
						"     AS GlobalView" +
                        "    LEFT JOIN" +
                        "    xconfigpaymenttypes ON xconfigpaymenttypes.Id = GlobalView.PaymentTypeId" +
                        "    LEFT JOIN" +
                        "    xconfigdocumentstypes ON xconfigdocumentstypes.Id = GlobalView.DocumentTypeId" +
                        "    LEFT JOIN" +
                        "    xconfigdocumentsSeries ON xconfigdocumentsSeries.Id = GlobalView.SerieId" +
                        "    LEFT JOIN" +
                        "    XConfigTerminals ON XConfigTerminals.Id = GlobalView.Terminal" +
                        "    LEFT JOIN" +
                        "    XConfigCurrency ON XConfigCurrency.Id = GlobalView.CurrencyId " +
                        " WHERE (xconfigdocumentstypes.DocumentType = " + ((int)docType) + " OR xconfigdocumentstypes.InvoiceType = 'RE') and xconfigpaymenttypes.SendToCheckingAccount <> 1  <<CERTIFICATIONNUMBER>> " + //End where
                        "  GROUP BY GlobalView.PaymentTypeId," +
                        "           GlobalView.CurrencyId ";


                    // A payment type with no configuration row shows translation 14300 as its
                    // description; this has to be replaced before the query runs because the
                    // placeholder sits inside a quoted literal.
                    query = query.Replace("<<TIP>>", RalnoRa.Utils.Localization.Language.Translate(14300));
                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);
                    
                    // The statement ends inside GROUP BY with no semicolon, so "1" in the first
                    // filter adds the creation day as a further grouping key; any other value
                    // keeps one row per payment type and currency for the whole window. The array
                    // must hold at least one element here.
                    if (filterParameters[0] == "1")
                    {
                        query += ", DATE(GlobalView.CreationDate) ";
                    }

                    break;

                // Checking-account movements of one customer in the window, each matched to the
                // document lines or receipt lines it records.
                case Utils.ReportType.CustomerDetailedBalance:
                    // The customer key is escaped for use inside the single quotes below, and a
                    // null key is treated as empty text.
                    string customerKeyId = MySqlHelper.EscapeString(filterParameters[0] ?? "");
                    // Movements without a matching document or receipt keep defaults: 'MOV' codes,
                    // quantity 1, a fixed description and the movement's own total. A receipt
                    // line's Total is NetAmount less the header discount percentage, so 50.00 with
                    // 10 gives 45.00. SELECT DISTINCT * collapses identical rows, while
                    // DistinctField, the line or receipt Id, keeps separate lines with equal
                    // values apart. The window is applied to RegisterDate, which the inner select
                    // already reduced to a date.
                    query = "Select distinct *  from ( SELECT cc.CustomerKeyId AS CustomerKeyId,       " +
                        " cc.CustomerName AS CustomerName,       " +
                        " DATE( cc.RegisterDate ) AS RegisterDate,       " +
                        " IFNULL( bodys.Number, cc.InternalNumber ) AS Number,       " +
                        " IFNULL( bodys.SerieId, 0 ) AS SerieId,       " +
                        " IfNULL( bodys.DocumentTypeId, 0 ) AS DocumentTypeId,       " +
                        " IfNULL( bodys.DocumentType, 'MOV' ) AS DocumentType,       " +
                        " IFNULL( bodys.ItemKeyId, 'MOV' ) AS ItemKeyId,       " +
                        " IFNULL( bodys.Quantity, 1 ) AS Quantity,       " +
                        " IFNULL( bodys.ItemDescription, 'Movimento manual' ) AS ItemDescription,       " +
                        " IFNULL( bodys.RetailPrice, cc.Total ) AS RetailPrice,       " +
                        " IFNULL( bodys.ServiceTaxValue, 0) AS ServiceTaxValue," +
                        " IFNULL( bodys.Total,cc.Total) as Total," +
                        " IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue," +
                        " bodys.DistinctField  FROM checkingaccountcustomers AS cc       LEFT JOIN ( " +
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
                        "           IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue," +
                        "           bodys.Id as DistinctField      FROM DocumentsBodys AS bodys " +
                        "                  LEFT JOIN xconfigdocumentstypes AS docType " +
                        "                  ON docType.Id = bodys.DocumentTypeId     WHERE bodys.EntityKeyId = '" + customerKeyId + "'   " +
                        "    UNION ALL   " +
                        "    SELECT IFNULL( rh.Number, 0 ) AS Number, " +
                        "           IFNULL( rh.SerieId, 0 ) AS SerieId," +
                        "           IfNULL( rh.DocumentTypeId, 0 ) AS DocumentTypeId," +
                        "           IfNULL( rhDocType.KeyId, '' ) AS DocumentType," +
                        "           concat(rbDocType.KeyId,' ',rb.SerieId,'/',rb.Number) AS ItemKeyId," +
                        "           1 AS Quantity," +
                        "           IFNULL( rbDocType.Description, '' ) AS ItemDescription," +
                        "           IFNULL( rb.NetAmount, 0 ) AS RetailPrice," +
                        "           0 as ServiceTaxValue," +
                        "           rb.Netamount -( rb.Netamount *( ( rh.DiscountValue / 100.00 ) + 0.000000 )  ) AS Total," +
                        "           IFNULL( rh.DiscountValue, 0 ) AS DiscountValue," +
                        "           rh.Id as DistinctField      FROM receiptsheaders AS rh " +
                        "           LEFT JOIN receiptsbodys AS rb " +
                        "           ON rh.Guid = rb.DocumentGuid" +
                        "           LEFT JOIN xconfigdocumentstypes AS rhDocType " +
                        "           ON rhDocType.Id = rh.DocumentTypeId " +
                        "           LEFT JOIN xconfigdocumentstypes AS rbDocType" +
                        "           ON rbDocType.Id = rb.DocumentTypeId     WHERE rh.EntityKeyId = '" + customerKeyId + "'  " +
                        " )  AS bodys    ON cc.DocumentTypeId = bodys.DocumentTypeId " +
                        "       AND      cc.SerieId = bodys.SerieId" +
                        "       AND      cc.DocNumber = bodys.Number " +
                        " WHERE cc.CustomerKeyId = '" + customerKeyId + "') as View1 " +
                        " WHERE "+
                        "  ( (DATE(View1.RegisterDate) >= DATE('" + iDate + "') AND DATE(View1.RegisterDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.RegisterDate) >= TIME('" + iTime + "') and TIME(View1.RegisterDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.RegisterDate) >= TIME('" + t2Time + "') and TIME(View1.RegisterDate) <= TIME('" + fTime + "') ) ) " +
                        " ORDER BY View1.RegisterDate;"; 

                    break;

                // Per bar, user and item: offered, fully discounted and ordinary quantities and
                // values, keeping only items with some offered or fully discounted quantity.
                case Utils.ReportType.TotalOfferByBar:

                    // Signing by CashierFlow and the sales and series filters run inside each
                    // union branch, and the window is then applied to the combined rows. IsOffer
                    // other than 0 counts as offered, IsOffer 0 with DiscountValue 100 as signed,
                    // the rest as sales. OfferPurchaseValue adds the item's PurchasePrice once per
                    // offered row, and TotalOutDiscount is Quantity times RetailPrice. Example: 3
                    // offered units at 2.50 give OfferQuantity 3 and OfferSaleValue 7.50.
                    query = 
                        "SELECT  " +
                        "	View1.Bar as Bar," +
                        "	View1.CreationUserId AS UserId," +
                        "	Usr.Name AS UserName," +
                        "    View1.ItemKeyId AS ItemKeyId, " +
                        "     View1.ItemDescription AS ItemDescription, " +
                        "     SUM(CASE " +
                        "         WHEN IsOffer <> 0 THEN View1.Quantity" +
                        "        ELSE 0.000" +
                        "    END) AS OfferQuantity,"+
                        "	SUM(CASE " +
                        "		WHEN View1.IsOffer <> 0 THEN IFNULL(plu.PurchasePrice,0.000)" +
                        "        ELSE 0.000" +
                        "    END) AS OfferPurchaseValue," + 
                        "    SUM(CASE " +
                        "		WHEN View1.IsOffer <> 0 THEN View1.TotalOutDiscount" +
                        "        ELSE 0.000" +
                        "    END) AS OfferSaleValue," + 
                        "    SUM(CASE" +
                        "        WHEN View1.IsOffer = 0 AND View1.DiscountValue = 100 THEN View1.Quantity" +
                        "        ELSE 0.000" +
                        "    END) AS QuantitySigned,"+
                        "	SUM(CASE " +
                        "         WHEN View1.IsOffer = 0 and View1.DiscountValue = 100 THEN View1.TotalOutDiscount" +
                        "		ELSE 0.000" +
                        "    END) AS ValueSigned," + 
                        "     SUM(CASE" +
                        "		WHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Quantity" +
                        "		ELSE 0.000" +
                        "	END) AS SalesQuantity," +
                        "	SUM(CASE" +
                        "		WHEN View1.IsOffer = 0 AND View1.DiscountValue <> 100 THEN View1.Total" +
                        "		ELSE 0.000" +
                        "	END)  AS SalesValue   " +
                        "  FROM (" +
                        "        SELECT " +
                        "			Bar, " +
                        "			CreationUserId," +
                        "            ItemKeyId, " +
                        "             ItemDescription, " +
                        " 			CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN Quantity" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
                        " 				ELSE 0.000" +
                        " 			END AS Quantity," +
                        "            CloseDate, " +
                        "             DocumentTypeId, " +
                        "             SerieId," +
                        "            IsOffer, " +
                        "             DiscountValue, " +
                        " 			RetailPrice, " +
                        " 			CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
                        " 				ELSE 0.000" +
                        " 			END AS TotalOutDiscount," +
                        " 			CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN Total" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
                        " 				ELSE 0.000" +
                        " 			END AS Total" +
                        "	   FROM DocumentsBodys As db" +
                        "	   LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "			  ON DocType.Id = db.DocumentTypeId" +
                        "	   LEFT JOIN XConfigDocumentsSeries" +
                        "			  ON XConfigDocumentsSeries.Id = db.SerieId WHERE DocType.DocumentType = " + ((int)docType) + " <<CERTIFICATIONNUMBER>> " + //End where
                        "	  UNION ALL" +
                        "		SELECT " +
                        "			Bar, " +
                        "			CreationUserId," +
                        "            ItemKeyId, " +
                        "             ItemDescription, " +
                        "             CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN Quantity" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Quantity)" +
                        " 				ELSE 0.000" +
                        " 			END AS Quantity," +
                        "             CloseDate, " +
                        "             DocumentTypeId, " +
                        "             SerieId," +
                        "            IsOffer, " +
                        "             DiscountValue, " +
                        " 			RetailPrice," +
                        "             CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN (Quantity * RetailPrice)" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (Quantity * RetailPrice))" +
                        " 				ELSE 0.000" +
                        " 			END AS TotalOutDiscount," +
                        " 			CASE " +
                        " 				WHEN Doctype.CashierFlow = 1 THEN Total" +
                        " 				WHEN Doctype.CashierFlow = 2 THEN ((- 1) * Total)" +
                        " 				ELSE 0.000" +
                        " 			END AS Total" +
                        "	   FROM DocBodysManual AS DBM" +
                        "       LEFT JOIN XConfigDocumentsTypes AS DocType" +
                        "			  ON DocType.Id = DBM.DocumentTypeId" +
                        "      LEFT JOIN XConfigDocumentsSeries" +
                        "			  ON XConfigDocumentsSeries.Id = DBM.SerieId WHERE DocType.DocumentType = " + ((int)docType) + " <<CERTIFICATIONNUMBER>> " + //End where
                        "  ) AS View1 " +
                        "  LEFT JOIN Items As plu" +
                        "		ON plu.keyId = View1.ItemKeyId " +
                        "  LEFT JOIN Users AS Usr" +
                        "		ON Usr.Id = View1.CreationUserId " +
                        "  WHERE " +
                        "  ( (DATE(View1.CloseDate) >= DATE('" + iDate + "') AND DATE(View1.CloseDate) <= DATE('" + fDate + "')) AND " +
                        "    ( TIME(View1.CloseDate) >= TIME('" + iTime + "') and TIME(View1.CloseDate) <= TIME('" + t1Time + "') OR " +
                        "      TIME(View1.CloseDate) >= TIME('" + t2Time + "') and TIME(View1.CloseDate) <= TIME('" + fTime + "') ) ) " +
                        "  GROUP BY View1.Bar," +
                        "		  View1.ItemKeyId," +
                        "		  View1.CreationUserId " +
                        "         HAVING OfferQuantity > 0 OR QuantitySigned > 0 ORDER BY View1.Bar, View1.CreationUserId, " +DbUtil.GetSQLOrderBy("View1.ItemKeyId")+ ";  ";

                    // The placeholder appears once in each union branch; String.Replace
                    // substitutes both occurrences, so the criterion applies to live and manual
                    // lines alike.
                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;

                // Quantity and rounded total per entity and item for documents of the configured
                // internal-consumption type, GlobalXConfigBE.ICDocumentTypeId, closed in the
                // window.
                case Utils.ReportType.InternalConsumptionByEmp:
                    // Lines are joined to their headers, and because the WHERE tests header and
                    // type columns, lines without a header drop out. Amounts are not signed by
                    // CashierFlow, only DocumentsBodys is read, and each line's total is rounded
                    // to two places before summing.
                    query = @"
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
												db.TotalAmount as Total
												from DocumentsBodys db
												left join DocumentsHeaders dh on
													db.DocumentTypeId = dh.DocumentTypeId and
													db.SerieId = dh.SerieId and
													db.Number = dh.Number
												left join XConfigDocumentsTypes xt on
													dh.DocumentTypeId = xt.Id
												left join XConfigDocumentsSeries on
													dh.SerieId = XConfigDocumentsSeries.Id
												WHERE " +
                                                "  ( (DATE(db.CloseDate) >= DATE('" + iDate + "') AND DATE(db.CloseDate) <= DATE('" + fDate + "')) AND " +
                                                "    ( TIME(db.CloseDate) >= TIME('" + iTime + "') and TIME(db.CloseDate) <= TIME('" + t1Time + "') OR " +
                                                "      TIME(db.CloseDate) >= TIME('" + t2Time + "') and TIME(db.CloseDate) <= TIME('" + fTime + "') ) ) " +
                                    "	 AND xt.DocumentType = " + ((int)docType) + " <<CERTIFICATIONNUMBER>> " + //End where
                                    "	 AND dh.DocumentTypeId = " + RalnoRa.Utils.GlobalVars.GlobalXConfigBE.ICDocumentTypeId + " " +
                                    @" 
										) as Tabx
										group by
											EntityKeyId,
											EntityDescription,
											ItemKeyId,
											ItemDescription";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // The same selection as the per-employee report without grouping: one row per
                // line, ordered by entity and then by creation time.
                case Utils.ReportType.InternalConsumptionDetail:
                    query = @"
						select
							xt.KeyId as DocumentType,
							dh.SerieId,
							dh.Number,
							dh.EntityKeyId,
							dh.EntityDescription,
							db.CreationDate AS CreationDate,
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
							left join XConfigDocumentsSeries on
								dh.SerieId = XConfigDocumentsSeries.Id
							WHERE " +
                                "  ( (DATE(db.CloseDate) >= DATE('" + iDate + "') AND DATE(db.CloseDate) <= DATE('" + fDate + "')) AND " +
                                "    ( TIME(db.CloseDate) >= TIME('" + iTime + "') and TIME(db.CloseDate) <= TIME('" + t1Time + "') OR " +
                                "      TIME(db.CloseDate) >= TIME('" + t2Time + "') and TIME(db.CloseDate) <= TIME('" + fTime + "') ) ) " +
                                "	 AND xt.DocumentType = " + ((int)docType) + " <<CERTIFICATIONNUMBER>> " + //End where
                                "	 AND dh.DocumentTypeId = " + RalnoRa.Utils.GlobalVars.GlobalXConfigBE.ICDocumentTypeId + " " +
                                @"
							order by
								dh.EntityKeyId,
								db.CreationDate;";

                    query = query.Replace("<<CERTIFICATIONNUMBER>>", string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria);

                    break;
                
                // Cards per public-relations user: closed documents with a PublicRelationsId and,
                // from XConfigSaleZonesAreaObjects, objects whose Status is not 2 and which have a
                // PublicRelationsId, dated by the SessionDate of XConfig row 1.
                case Utils.ReportType.DetailsByRP:
                    query = @"

						select
						*
						from(
						select
							h.CreationDate as CreationDate,
							u.Id as RpID,
							u.Name as RpName,
							h.SaleZoneAreaObjectId as cardnumber,
							concat(t.KeyId,' ',h.SerieId,'/',h.Number) as DocumentId,
							h.Total as DocumentTotal
							from DocumentsHeaders h
							left join XConfigDocumentsTypes t on
								h.DocumentTypeId = t.Id
							left join Users u on
								h.PublicRelationsId = u.Id
							where
								(date(h.CreationDate) >= date('<<DATE1>>') and date(h.CreationDate) <= date('<<DATE2>>')) and
								h.PublicRelationsId > 0 <<COND1>>
						union all
						select
							x.SessionDate as CreationDate,
							u.Id as RpID,
							u.Name as RpName,
							s.Id as cardnumber,
							'' as DocumentId,
							s.Total as DocumentTotal
							from XConfigSaleZonesAreaObjects s
							left join Users u on
								s.PublicRelationsId = u.Id
							left join XConfig x on
								x.Id = 1
							where
								(date(x.SessionDate) >= date('<<DATE1>>') and date(x.SessionDate) <= date('<<DATE2>>')) and
								s.PublicRelationsId > 0	and
								s.Status <> 2 <<COND2>>
						) tabx
						order by CreationDate, RpId
					";

                    // Each date placeholder occurs once per union branch and Replace fills every
                    // occurrence. Only dates are compared here, not times.
                    query = query.Replace("<<DATE1>>", iDate);
                    query = query.Replace("<<DATE2>>", fDate);
                    // With any parameters, the first is a comma list of user ids turned into
                    // numeric text by SqlNumberList and used in both branches; with null or an
                    // empty array both conditions are removed. Example: "3, 7" yields in (3,7).
                    if (filterParameters != null && filterParameters.Length > 0)
                    {
                        query = query.Replace("<<COND1>>", "and h.PublicRelationsId in (" + SqlNumberList(filterParameters[0]) + ") ");
                        query = query.Replace("<<COND2>>", "and s.PublicRelationsId in (" + SqlNumberList(filterParameters[0]) + ") ");
                    }
                    else
                    {
                        query = query.Replace("<<COND1>>", "");
                        query = query.Replace("<<COND2>>", "");
                    }
                    break;

                // Counts and sums the same two sources as DetailsByRP per public-relations user.
                case Utils.ReportType.TotalByRP:
                    // TotalCards is COUNT(*) over the union, so a closed document and an object
                    // each count as one card, and TotalValue sums their totals.
                    query = @"
							select
								RpId,
								RpName,
								Count(*) as TotalCards,
								sum(DocumentTotal) as TotalValue
							from(
							select
								h.CreationDate,
								u.Id as RpID,
								u.Name as RpName,
								h.SaleZoneAreaObjectId as cardnumber,
								concat(t.KeyId,' ',h.SerieId,'/',h.Number) as DocumentId,
								h.Total as DocumentTotal
								from DocumentsHeaders h
								left join XConfigDocumentsTypes t on
									h.DocumentTypeId = t.Id
								left join Users u on
									h.PublicRelationsId = u.Id
								where
									(date(h.CreationDate) >= date('<<DATE1>>') and date(h.CreationDate) <= date('<<DATE2>>')) and
									h.PublicRelationsId > 0 <<COND1>>
							union all
							select
								x.SessionDate,
								u.Id as RpID,
								u.Name as RpName,
								s.Id as cardnumber,
								'' as DocumentId,
								s.Total as DocumentTotal
								from XConfigSaleZonesAreaObjects s
								left join Users u on
									s.PublicRelationsId = u.Id
								left join XConfig x on
									x.Id = 1
								where
									(date(x.SessionDate) >= date('<<DATE1>>') and date(x.SessionDate) <= date('<<DATE2>>')) and
									s.PublicRelationsId > 0	and
									s.Status <> 2 <<COND2>>
							) tabx
							group by RpId, RpName
							order by CreationDate, RpId
	
						";

                    // Placeholders are filled exactly as in DetailsByRP.
                    query = query.Replace("<<DATE1>>", iDate);
                    query = query.Replace("<<DATE2>>", fDate);
                    if (filterParameters != null && filterParameters.Length > 0)
                    {
                        query = query.Replace("<<COND1>>", "and h.PublicRelationsId in (" + SqlNumberList(filterParameters[0]) + ") ");
                        query = query.Replace("<<COND2>>", "and s.PublicRelationsId in (" + SqlNumberList(filterParameters[0]) + ") ");
                    }
                    else
                    {
                        query = query.Replace("<<COND1>>", "");
                        query = query.Replace("<<COND2>>", "");
                    }
                    break;

                // Pairs each check-in, MovementType 1, with the earliest check-out, movementtype
                // 2, of the same employee strictly after it, and reports the time between them.
                case Utils.ReportType.CheckingByEmployee:
                    // Date and Hours are joined into one datetime through CONCAT and STR_TO_DATE
                    // before comparing. Example: a check-in at 09:00 with check-outs at 12:30 and
                    // 18:00 pairs with 12:30 and gives 03:30:00. With no later check-out, CheckOut
                    // repeats CheckIn and TotalTime is 00:00:00. Two check-ins before one
                    // check-out both pair with it. Only the check-in date is tested against the
                    // report dates.
                    query = @"
						select
							taby.EmployeeId as EmployeeId,
							users.Name as EmployeeName,
							cast(taby.CheckIn as char) as CheckIn,
							cast(ifnull(cast(taby.CheckOut as DateTime),cast(taby.CheckIn as DateTime)) as char) as CheckOut,
							ifnull(timediff(cast(taby.CheckOut as DateTime), cast(taby.CheckIn as DateTime)),time('00:00:00')) as TotalTime
							from (
								select
									EmployeeId,
									STR_TO_DATE((CONCAT(DATE(e.Date), ' ', TIME(e.Hours))),'%Y-%m-%d %H:%i:%S') CheckIn,
									(
										select min(CheckOut) from
										(
											select
												EmployeeId,
												STR_TO_DATE((CONCAT(DATE(ed.Date), ' ', TIME(ed.Hours))),'%Y-%m-%d %H:%i:%S')  CheckOut
												from EmployeeChecking ed
												where
													ed.movementtype = 2
											) tabx
											where
												tabx.CheckOut > Checkin and 
												tabx.EmployeeId = e.EmployeeId
										) as CheckOut
									from EmployeeChecking e
									where
										e.MovementType = 1
							) taby
							left join users on
								taby.EmployeeId = users.Id
							where
								date(taby.Checkin) >= date('<<DATE1>>') and
								date(taby.Checkin) <= date('<<DATE2>>') 
							order by checkin;";


                    // Only dates are filled in; the time of day of the window is not used by this
                    // report.
                    query = query.Replace("<<DATE1>>", iDate);
                    query = query.Replace("<<DATE2>>", fDate);
                    break;

                // Sums the same paired durations per employee by converting each to seconds and
                // back; for example 03:30:00 and 04:15:00 add up to 07:45:00.
                case Utils.ReportType.CheckingByEmployeeGrouped:
                    query = @"
					select
						EmployeeId,
						EmployeeName,
						SEC_TO_TIME(sum(TIME_TO_SEC(TotalTime))) as TotalTime
						from (
							select
								taby.EmployeeId as EmployeeId,
								users.Name as EmployeeName,
								cast(taby.CheckIn as DateTime) as CheckIn,
								ifnull(cast(taby.CheckOut as DateTime),cast(taby.CheckIn as DateTime)) as CheckOut,
								ifnull(timediff(cast(taby.CheckOut as DateTime), cast(taby.CheckIn as DateTime)),time('00:00:00')) as TotalTime
								from (
									select
										EmployeeId,
										STR_TO_DATE((CONCAT(DATE(e.Date), ' ', TIME(e.Hours))),'%Y-%m-%d %H:%i:%S') CheckIn,
										(
											select min(CheckOut) from
											(
												select
													EmployeeId,
													STR_TO_DATE((CONCAT(DATE(ed.Date), ' ', TIME(ed.Hours))),'%Y-%m-%d %H:%i:%S')  CheckOut
													from EmployeeChecking ed
													where
														ed.movementtype = 2
												) tabx
												where
													tabx.CheckOut > Checkin and 
													tabx.EmployeeId = e.EmployeeId
											) as CheckOut
										from EmployeeChecking e
										where
											e.MovementType = 1
								) taby
								left join users on
									taby.EmployeeId = users.Id
								where
									date(taby.Checkin) >= date('<<DATE1>>') and
									date(taby.Checkin) <= date('<<DATE2>>') 
						) tabz
						group by EmployeeId, EmployeeName;";


                    query = query.Replace("<<DATE1>>", iDate);
                    query = query.Replace("<<DATE2>>", fDate);
                    break;

				// Commission per creating user over live lines closed in the window;
				// filterParameters[0] picks how the rate is found, and a null first parameter
				// takes the second form.
				case Utils.ReportType.TotalUserCommission:
					
					// Form "0": the rate is the first positive of item, item group and user
					// commission, else 0; with item 0, group 5 and user 3 the rate is 5, so a line
					// of 40.00 earns 2.00. Lines with PaymentDivisionDiscount above 0 use Total
					// and TotalIncome rounded to two places instead of TotalAmount and
					// TotalNetAmount. Only non-deleted lines whose item key is not '9000' and
					// whose rate is nonzero remain.
					if(filterParameters[0] == "0")
					{
					query = 	@"SELECT 
								CreationUserId,
                                CreationUserName,
								sum(CASE 
									WHEN CashierFlow = 1 THEN ( Quantity ) 
									WHEN CashierFlow = 2 THEN ( Quantity ) 
									ELSE 0.000000 
									END) AS Quantity,  
								sum(CASE 
									WHEN CashierFlow = 1 THEN ( TotalAmount ) 
									WHEN CashierFlow = 2 THEN ( TotalAmount ) 
									ELSE 0.000000 
									END) AS TotalAmount,  
								sum(CASE 
									WHEN CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalAmount ) 
									WHEN CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalAmount ) ) 
									ELSE 0.000000 
									END) AS CommissionAmount,  
                                sum(CASE
                                  WHEN CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalNetAmount ) 
                                  WHEN CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalNetAmount ) )
                                ELSE 0.000000
                                END) AS CommissionNetAmount 
							FROM ( 
								SELECT 
									CreationUserId,
                                    usr.Name AS CreationUserName,
									Quantity, 
									case when (PaymentDivisionDiscount > 0) then Total else TotalAmount end as TotalAmount, 
									( CASE 
										WHEN IFNULL(it.Commission, 0) >  + 0.000000 THEN it.Commission 
										WHEN IFNULL(itg.Commission,0) >  + 0.000000 THEN itg.Commission 
										WHEN IFNULL(usr.Commission,0) >  + 0.000000 THEN usr.Commission 
										ELSE 0 
									  END ) AS Commission, 
									case when (PaymentDivisionDiscount > 0) then round(TotalIncome,2) else TotalNetAmount end as TotalNetAmount,
                                    xconfigdocumentstypes.CashierFlow as CashierFlow 
								FROM documentsbodys AS doc
								LEFT JOIN Items AS it 
									   ON It.KeyId = doc.ItemKeyId 
								LEFT JOIN ItemsGroups AS itg 
									   ON itg.Id = doc.ItemGroupId 
								LEFT JOIN Users AS usr 
									   ON usr.Id = doc.CreationUserId 
                                LEFT JOIN xconfigdocumentstypes
                                       ON xconfigdocumentstypes.id = doc.documenttypeid WHERE " +
                                "  ( (DATE(doc.CloseDate) >= DATE('" + iDate + "') AND DATE(doc.CloseDate) <= DATE('" + fDate + "')) AND " +
                                "    ( TIME(doc.CloseDate) >= TIME('" + iTime + "') and TIME(doc.CloseDate) <= TIME('" + t1Time + "') OR " +
                                "      TIME(doc.CloseDate) >= TIME('" + t2Time + "') and TIME(doc.CloseDate) <= TIME('" + fTime + "') ) ) " +
                                @"	AND xconfigdocumentstypes.DocumentType = " + ((int)docType) +@"
								AND Deleted = 0 and it.KeyId <> '9000') AS docs WHERE 
								docs.Commission <> 0 GROUP BY CreationUserId;";
					}
					else
					{
					// Other values take the rate stored on the line, doc.Commission, make the same
					// Total or TotalAmount and TotalNetAmount choice inside each CASE, and keep
					// only non-deleted lines with a nonzero rate. In both forms Quantity and
					// TotalAmount are summed unsigned for either flow, while the commission
					// columns subtract CashierFlow 2.
					query = 	@"
                            SELECT doc.CreationUserId AS CreationUserId,
                                   usr.Name           AS CreationUserName,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( Quantity )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( Quantity )
                                         ELSE 0.000000
                                       end)           AS Quantity,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN ( Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN ( TotalAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( TotalAmount )
                                         ELSE 0.000000
                                       end)           AS TotalAmount,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN (( doc.Commission / 100 ) * Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN (( doc.Commission / 100 ) * TotalAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( -1 * ( ( doc.Commission /100 ) * Total ) )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( -1 * ( ( doc.Commission /100 ) * TotalAmount ) )
                                         ELSE 0.000000
                                       end)           AS CommissionAmount,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN (( doc.Commission / 100 ) * Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN (( doc.Commission / 100 ) * TotalNetAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( -1 * (( doc.Commission / 100 ) * Total ) )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( -1 * (( doc.Commission / 100 ) * TotalNetAmount ) )
                                         ELSE 0.000000
                                       end)           AS CommissionNetAmount
                                    FROM   documentsbodys AS doc 
									LEFT JOIN Users AS usr 
									   ON usr.Id = doc.CreationUserId 
                                LEFT JOIN xconfigdocumentstypes
                                       ON xconfigdocumentstypes.id = doc.documenttypeid WHERE " +
                                "  ( (DATE(doc.CloseDate) >= DATE('" + iDate + "') AND DATE(doc.CloseDate) <= DATE('" + fDate + "')) AND " +
                                "    ( TIME(doc.CloseDate) >= TIME('" + iTime + "') and TIME(doc.CloseDate) <= TIME('" + t1Time + "') OR " +
                                "      TIME(doc.CloseDate) >= TIME('" + t2Time + "') and TIME(doc.CloseDate) <= TIME('" + fTime + "') ) ) " +
                                @"	AND xconfigdocumentstypes.DocumentType = " + ((int)docType) +@"
                                AND doc.Commission <> 0 
                                AND doc.Deleted = 0 GROUP BY doc.CreationUserId;";
                    }
					break;
                
                // Live and canceled documents with their lines, each item's cfop and the matching
                // salessat record, for lines closed within the report dates.
                case Utils.ReportType.BRSalesSat:
                    // Lines come from documentsbodys and docbodyscanceled; headers from
                    // documentsheaders with canceled 0 and docheaderscanceled with canceled 1 are
                    // matched by type, series and number through an INNER JOIN, so lines without a
                    // header are dropped. The sat columns are NULL where no salessat row shares
                    // the header guid. No document-type or series criterion applies.
                    query = @"
                        select
                            dh.document,
                            dh.creationdate,
                            dh.canceled,
                            dh.total,
                            db.itemkeyid,
                            db.itemdescription,
                            it.cfop,
                            db.retailprice,
                            db.quantity,
                            sat.accesskey as satKey,
                            sat.saledate as satDate,
                            sat.canceled as satCanceled,
                            sat.cancellationdata as satCancellationData,
                            sat.total as satTotal,
                            sat.cpfcnpj as satCpfcnpj
                            from
                            (
                            select
                                documenttypeid,
                                serieid,
                                number,
                                itemkeyid,
                                itemdescription,
                                retailprice,
                                quantity
                                from documentsbodys
                                where date(CloseDate) >= date('<<DATE1>>') and date(CloseDate) <= date('<<DATE2>>') 
                            union all   
                            select
                                documenttypeid,
                                serieid,
                                number,
                                itemkeyid,
                                itemdescription,
                                retailprice,
                                quantity
                                from docbodyscanceled
                                where date(CloseDate) >= date('<<DATE1>>') and date(CloseDate) <= date('<<DATE2>>')
                            ) db    
                            inner join
                            (
                                select
                                    documenttypeid,
                                    serieid,
                                    number,
                                    concat(documentkeyid,' ',serieid,'/',number) as document,
                                    creationdate,
                                    0 as canceled,
                                    total,
                                    guid
                                    from documentsheaders
                                union all
                                select
                                    documenttypeid,
                                    serieid,
                                    number,
                                    concat(documentkeyid,' ',serieid,'/',number) as document,
                                    creationdate,
                                    1 as canceled,
                                    total,
                                    guid
                                    from docheaderscanceled 
                            ) dh on
                                dh.documenttypeid = db.documenttypeid and
                                dh.serieid = db.serieid and 
                                dh.number = db.number
                            left join items it on
                                db.itemkeyid = it.keyid
                            left join salessat sat on
                                sat.headerguid = dh.guid
                ";
                    // Only dates are filled in; each placeholder occurs in both line branches and
                    // Replace fills them all.
                    query = query.Replace("<<DATE1>>", iDate);
                    query = query.Replace("<<DATE2>>", fDate);
                    break;

                // Price list of items outside the numeric key range 9000..9100, read without any
                // date.
                case Utils.ReportType.ItemList:
                    // Keys that cast to a positive number sort numerically; zero, negative keys
                    // and keys without leading digits, which MySQL casts to 0, sort last under
                    // 999999999. The same cast in the WHERE treats a key without leading digits as
                    // 0, so such items are listed.
                    query = @"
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
                                cast(keyid as signed) < 9000 or
                                cast(keyid as signed) > 9100
                            order by
                                case when cast(keyid as signed) > 0 then cast(keyid as signed) else 999999999 end";
                    break;

			// A report type without a case throws here, so reaching the try block means some case
			// has set query.
			default:
				throw new System.Exception("ReportInfo: Query Mising in MySQL \nType: "+reptype.ToString());
			}
            
			#endregion
            
            try
            {
                // reportQuery is assigned before execution and holds only the main query, not
                // extraQuery.
                reportQuery = query;

                // Only the PLUTotalByBar case fills extraQuery; running it first creates and fills
                // the work tables that the main query joins.
                if (!String.IsNullOrEmpty(extraQuery.Trim()))
                {
                    ExecuteCommand(extraQuery);
                }

                // GetDataTable runs the main query and its table is returned unchanged.
                dt = GetDataTable(query);
                
                return dt;
            }
            catch(Exception ex)
            {
                // Failures from either statement are logged through Log.Write and then rethrown to
                // the caller.
                Log.Write(ex);
                throw ex;
            }

            
        }

        /// <summary>
        /// Turns a comma-separated list into numeric SQL text by passing each element through
        /// SqlNumber and rejoining with commas. Null or empty input comes back unchanged. Example:
        /// "3, 7" becomes "3,7", while "3,,7" or a trailing comma throws because the empty element
        /// does not parse.
        /// </summary>
        private static string SqlNumberList(string values)
        {
            if (String.IsNullOrEmpty(values))
                return values;
            return String.Join(",", values.Split(',').Select(v => SqlNumber(v)));
        }

        /// <summary>
        /// Validates one filter value as a decimal and returns its invariant text, so only digits,
        /// a leading minus and a point reach the SQL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            // Allows a leading sign, a decimal point and surrounding white space but no thousands
            // separator or exponent, so with the invariant culture "1,5" and "1e3" are rejected.
            NumberStyles styles = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
            // Null or unparsable input throws ArgumentException naming the value, before the query
            // can run.
            if (value == null || !Decimal.TryParse(value, styles, CultureInfo.InvariantCulture, out number))
                throw new ArgumentException("Invalid numeric report filter: " + value);
            // Decimal keeps the parsed scale and drops leading zeros and white space, so " -12.50
            // " becomes "-12.50" and "007" becomes "7".
            return number.ToString(CultureInfo.InvariantCulture);
        }
    }
}
