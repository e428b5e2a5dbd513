/*
 * Reads and writes cash-drawer data: discount series and their per-session history, drawer
 * movements in CXMov, and the closing record in CXLog. Each method builds a parameterized SQL
 * string and passes it, with named parameters, to the class helpers GetDataReader, GetDataRow,
 * GetDataTable or ExecuteCommand. A drawer session is keyed by a terminal plus a drawer document
 * number (ndoc). GetOpening, GetCXMovements, GetSalesSum and GetSalesByPaymentType all filter on
 * that pair, and GetDateOfOpening also looks back at ndoc - 1. Every catch logs the exception; the
 * series methods and GetSalesByPaymentType then return null or nothing, while the rest rethrow to
 * the caller.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;


namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region Series

        /// <summary>
        /// Loads every row of SeriesDiscount, ordered by Id, into a new list. Inactive series are
        /// included, since the query has no filter on Active. The method returns null rather than a
        /// partial list when any read fails.
        /// </summary>
        public List<SeriesDiscountBE> GetAllSeriesDiscount()
        {
            // The list is filled row by row, and it is returned only when the whole reader has
            // been consumed without error.
            List<SeriesDiscountBE> res = new List<SeriesDiscountBE>();

            // The columns here must match the names passed to GetOrdinal below; a column that is
            // missing from the SELECT makes GetOrdinal throw, and the method then returns null.
            string sql = @"
                    Select 
                        Id, Name, StartSerie, EndSerie, MinConsumption, MaxConsumption, Price, 
                        Observation, ReservedToTables, PrepaidCards, EntryPrice, InternalConsumption, EntryPriceAsConsumption, 
                        OpenTablesOnce, InitializedCardsOnly, Active, SerieType, CloseOnDayClose
                    From SeriesDiscount
                    order by Id";

            DbDataReader sqlReader = null;
            SeriesDiscountBE item = null;

            try
            {
                // The reader is closed by hand on both the success path and the error path,
                // because there is no using block or finally.
                sqlReader = this.GetDataReader(sql);

                while (sqlReader.Read())
                {
                    // A new object is created on each pass, so each list entry is independent even
                    // though the variable is declared outside the loop.
                    item = new SeriesDiscountBE();
                    // The typed getters do not accept a database NULL, so a NULL in any of these
                    // columns (Observation, for example) ends in the catch and yields null for the
                    // whole call.
                    item.Id = sqlReader.GetInt32(sqlReader.GetOrdinal("Id"));
                    item.Name = sqlReader.GetString(sqlReader.GetOrdinal("Name"));
                    item.StartSerie = sqlReader.GetInt32(sqlReader.GetOrdinal("StartSerie"));
                    item.EndSerie = sqlReader.GetInt32(sqlReader.GetOrdinal("EndSerie"));
                    item.MinConsumption = sqlReader.GetDecimal(sqlReader.GetOrdinal("MinConsumption"));
                    item.MaxConsumption = sqlReader.GetDecimal(sqlReader.GetOrdinal("MaxConsumption"));
                    // Price is read as an integer, while MinConsumption, MaxConsumption and
                    // EntryPrice are read as decimals; the column type must allow GetInt32.
                    item.Price = sqlReader.GetInt32(sqlReader.GetOrdinal("Price"));
                    item.Observation = sqlReader.GetString(sqlReader.GetOrdinal("Observation"));
                    item.ReservedToTables = sqlReader.GetBoolean(sqlReader.GetOrdinal("ReservedToTables"));
                    item.PrepaidCards = sqlReader.GetBoolean(sqlReader.GetOrdinal("PrepaidCards"));
                    item.InternalConsumption = sqlReader.GetBoolean(sqlReader.GetOrdinal("InternalConsumption"));
                    item.EntryPrice = sqlReader.GetDecimal(sqlReader.GetOrdinal("EntryPrice"));
                    item.EntryPriceAsConsumption = sqlReader.GetBoolean(sqlReader.GetOrdinal("EntryPriceAsConsumption"));
                    item.OpenTablesOnce = sqlReader.GetBoolean(sqlReader.GetOrdinal("OpenTablesOnce"));
                    item.InitializedCardsOnly = sqlReader.GetBoolean(sqlReader.GetOrdinal("InitializedCardsOnly"));
                    item.Active = sqlReader.GetBoolean(sqlReader.GetOrdinal("Active"));
                    // The stored integer is cast directly to the enum, so a value with no matching
                    // member still becomes a SeriesDiscountType without any error.
                    item.SerieType = (SeriesDiscountType)sqlReader.GetInt32(sqlReader.GetOrdinal("SerieType"));
                    item.CloseOnDayClose = sqlReader.GetBoolean(sqlReader.GetOrdinal("CloseOnDayClose"));

                    res.Add(item);
                }

                // Closing before the return releases the reader's connection resources for the
                // next helper call.
                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }

                return res;
            }
            catch (Exception exc)
            {
                // The reader may be null here if GetDataReader itself threw, and the null check
                // covers that case.
                if (sqlReader != null && !sqlReader.IsClosed)
                {
                    sqlReader.Close();
                }
                Log.Write(exc);
                // A null return is how callers learn the load failed; an empty list means the
                // table had no rows.
                return null;
            }
        }

        /// <summary>
        /// Guarda uma serie na sessão de trabalho atual
        /// </summary>
        public void SaveSeriesDiscountHistory(DateTime sessionDate, int saleZoneAreaObjectId, SeriesDiscountBE serie, Guid documentGuid)
        {
            // This insert takes eighteen parameters, one for each column in the INSERT list.
            // StartSerie, EndSerie and Observation from the series are not stored in the history
            // row.
            MySqlParameter[] pars = new MySqlParameter[18];
            // Each call adds a new history row, and nothing here checks whether this series was
            // already recorded for the same session and zone.
            string sqlStr =
            @"insert into seriesdiscounthistory
                      (
                        sessiondate, salezoneareaobjectid, serieid, name, minconsumption, maxconsumption, 
                        price, reservedtotables, prepaidcards, entryprice, internalconsumption, entrypriceasconsumption, 
                        opentablesonce, initializedcardsonly, active, documentGuid, serieType, closeOnDayClose
                      )
                      values
                      (
                        @p_sessiondate, @p_salezoneareaobjectid, @p_serieid, @p_name, @p_minconsumption, @p_maxconsumption, 
                        @p_price, @p_reservedtotables, @p_prepaidcards, @p_entryprice, @p_internalconsumption, @p_entrypriceasconsumption, 
                        @p_opentablesonce, @p_initializedcardsonly, @p_active, @p_documentGuid, @p_serieType, @p_closeOnDayClose
                      )";

            try
            {
                // A null serie throws on the first property access; that exception is logged and
                // swallowed like any database error.
                pars[0] = new MySqlParameter("@p_sessiondate", sessionDate);
                pars[1] = new MySqlParameter("@p_salezoneareaobjectid", saleZoneAreaObjectId);
                pars[2] = new MySqlParameter("@p_serieid", serie.Id);
                pars[3] = new MySqlParameter("@p_name", serie.Name);
                pars[4] = new MySqlParameter("@p_minconsumption", serie.MinConsumption);
                pars[5] = new MySqlParameter("@p_maxconsumption", serie.MaxConsumption);
                pars[6] = new MySqlParameter("@p_price", serie.Price);
                pars[7] = new MySqlParameter("@p_reservedtotables", serie.ReservedToTables);
                pars[8] = new MySqlParameter("@p_prepaidcards", serie.PrepaidCards);
                pars[9] = new MySqlParameter("@p_entryprice", serie.EntryPrice);
                pars[10] = new MySqlParameter("@p_internalconsumption", serie.InternalConsumption);
                pars[11] = new MySqlParameter("@p_entrypriceasconsumption", serie.EntryPriceAsConsumption);
                pars[12] = new MySqlParameter("@p_opentablesonce", serie.OpenTablesOnce);
                pars[13] = new MySqlParameter("@p_initializedcardsonly", serie.InitializedCardsOnly);
                pars[14] = new MySqlParameter("@p_active", serie.Active);
                // The document Guid links this history row to the document that applied the
                // series.
                pars[15] = new MySqlParameter("@p_documentGuid", documentGuid);
                pars[16] = new MySqlParameter("@p_serieType", serie.SerieType);
                pars[17] = new MySqlParameter("@p_closeOnDayClose", serie.CloseOnDayClose);
                this.ExecuteCommand(sqlStr, pars);
            }
            catch (Exception exc)
            {
                // Errors are only logged, and the method returns void, so a caller cannot tell
                // whether the history row was written.
                Log.Write(exc);
            }
        }

        #endregion
        #region Caixa
        /// <summary>
        /// Adds one drawer movement to CXMov and returns the value that ExecuteCommand reports for
        /// the insert.
        /// </summary>
        public int CashRegAddInsert(CashRegAddBE item)
        {
            // Twelve parameters fill the twelve columns in order; the SQL binds them by name, so
            // their order in the array does not matter.
            MySqlParameter[] pars = new MySqlParameter[12];
            string sql =
            @"Insert into CXMov
                (
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    CXMovTypeID, CXMovObs, CXMovValue, PaymentId, Shift, CurrencyId, CurrencyRate
                )
                values
                (
                    @p_ndoc, @p_terminal, @p_date, @p_time, @p_user, 
                    @p_typeid, @p_obs, @p_value, @p_paymentid, @p_shift, @p_currencyId, @p_currencyRate
                );";

            try
            {
                // MovNDOCCX and MovTerminal place the movement in a drawer session, and GetOpening
                // and GetCXMovements later sum CXMovValue over that same pair.
                pars[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new MySqlParameter("@p_terminal", item.MovTerminal);
                pars[2] = new MySqlParameter("@p_date", item.Date);
                pars[3] = new MySqlParameter("@p_time", item.Time);
                pars[4] = new MySqlParameter("@p_user", item.MovUser);
                pars[5] = new MySqlParameter("@p_typeid", item.MovType);
                pars[6] = new MySqlParameter("@p_obs", item.MovObs);
                pars[7] = new MySqlParameter("@p_value", item.MovValue);
                pars[8] = new MySqlParameter("@p_paymentid", item.PaymentId);
                pars[9] = new MySqlParameter("@p_shift", item.Shift);
                pars[10] = new MySqlParameter("@p_currencyId", item.CurrencyId);
                pars[11] = new MySqlParameter("@p_currencyRate", item.CurrencyRate);

                // The statement adds no row id, so CashRegAddUpdate and CashRegAddDelete can find
                // the row again only by drawer number, terminal and movement type.
                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // Unlike the series methods, the cash movement methods log the error and then
                // rethrow it, so the caller must handle the failure.
                throw exc;
            }
        }

        /// <summary>
        /// Overwrites every column of the matching CXMov rows with the values in item, and returns
        /// the count that ExecuteCommand reports.
        /// </summary>
        public int CashRegAddUpdate(CashRegAddBE item)
        {
            MySqlParameter[] pars = new MySqlParameter[12];
            // The table has no row id: the movement is the one of this drawer number, terminal and
            // movement type, so the other movements of the session and of other terminals stay.
            string sql =
            @"Update CXMov
                Set 
                    CXMovNDOCCX = @p_ndoc,
                    CXMovTerminal = @p_terminal,
                    CXMovDate = @p_date,
                    CXMovTime = @p_time,
                    CXMovUser = @p_user,
                    CXMovTypeID = @p_typeid,
                    CXMovObs = @p_obs,
                    CXMovValue = @p_value,
                    PaymentId = @p_paymentid,
                    Shift = @p_shift,
                    CurrencyId = @p_currencyId,
                    CurrencyRate = @p_currencyRate
                Where 
                    CXMovNDOCCX = @p_ndoc and CXMovTerminal = @p_terminal and CXMovTypeID = @p_typeid;";

            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new MySqlParameter("@p_terminal", item.MovTerminal);
                pars[2] = new MySqlParameter("@p_date", item.Date);
                pars[3] = new MySqlParameter("@p_time", item.Time);
                pars[4] = new MySqlParameter("@p_user", item.MovUser);
                // The number, terminal and type parameters are used both in SET and in WHERE, so
                // this method cannot change those three columns. A different value in item simply
                // targets another row, or none, in which case the count is zero.
                pars[5] = new MySqlParameter("@p_typeid", item.MovType);
                pars[6] = new MySqlParameter("@p_obs", item.MovObs);
                pars[7] = new MySqlParameter("@p_value", item.MovValue);
                pars[8] = new MySqlParameter("@p_paymentid", item.PaymentId);
                pars[9] = new MySqlParameter("@p_shift", item.Shift);
                pars[10] = new MySqlParameter("@p_currencyId", item.CurrencyId);
                pars[11] = new MySqlParameter("@p_currencyRate", item.CurrencyRate);

                // If several rows share the same number, terminal and type, all of them receive
                // the same values.
                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Removes the CXMov rows that match item's drawer number, terminal and movement type.
        /// </summary>
        public int CashRegAddDelete(CashRegAddBE item)
        {
            MySqlParameter[] pars = new MySqlParameter[3];
            // The movement is matched as the update matches it (drawer number, terminal and
            // movement type). The return value is the count reported by ExecuteCommand.
            string sql =
            @"Delete from CXMov
                Where
                    CXMovNDOCCX = @p_ndoc and CXMovTerminal = @p_terminal and CXMovTypeID = @p_typeid;";

            try
            {
                // Only these three properties of item are read; its date, value and other fields
                // have no effect on which rows are deleted.
                pars[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new MySqlParameter("@p_terminal", item.MovTerminal);
                pars[2] = new MySqlParameter("@p_typeid", item.MovType);

                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }           
        }

        /// <summary>
        /// Loads one drawer movement by drawer number alone and maps it to a CashRegAddBE, or
        /// returns null when no row matches.
        /// </summary>
        public CashRegAddBE CashRegAddSelect(int ndoc)
        {
            CashRegAddBE item;
            DataRow rowTmp;
            MySqlParameter[] pars = new MySqlParameter[1];
            // The filter has no terminal or movement type, so movements from any terminal and of
            // any type match. The row the method uses is whichever one GetDataRow returns.
            string sql =
            @"
                Select 
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    CXMovTypeID, CXMovObs, CXMovValue, PaymentId, Shift, CurrencyId, CurrencyRate
                From CXMov
                Where
                    CXMovNDOCCX = @p_ndoc;";

            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", ndoc);
                // A null row means nothing matched, and the method then returns null instead of an
                // empty object.
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    item = new CashRegAddBE();
                    // The number is copied from the argument rather than read from the row; the
                    // WHERE clause makes the two equal.
                    item.MovNDOCCX = ndoc;

                    // Each column is converted only when it is not NULL; a NULL column leaves the
                    // property at the default value of a new CashRegAddBE.
                    if (!rowTmp.IsNull("CXMovTerminal"))
                    {
                        item.MovTerminal = Convert.ToInt32(rowTmp["CXMovTerminal"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovDate"))
                    {
                        item.Date = Convert.ToDateTime(rowTmp["CXMovDate"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovTime"))
                    {
                        // The time is kept as the column's string form, just as CashRegAddInsert
                        // writes item.Time back.
                        item.Time = rowTmp["CXMovTime"].ToString();
                    }
                    if (!rowTmp.IsNull("CXMovUser"))
                    {
                        item.MovUser = Convert.ToInt32(rowTmp["CXMovUser"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovTypeID"))
                    {
                        item.MovType = Convert.ToInt32(rowTmp["CXMovTypeID"].ToString());
                    }
                    if (!rowTmp.IsNull("CXMovObs"))
                    {
                        item.MovObs = rowTmp["CXMovObs"].ToString();
                    }
                    if (!rowTmp.IsNull("CXMovValue"))
                    {
                        // The value and the currency rate are parsed from their string form by
                        // StringUtils; the other numeric columns go through Convert.ToInt32.
                        item.MovValue = StringUtils.StringToDouble(rowTmp["CXMovValue"].ToString());
                    }
                    if (!rowTmp.IsNull("PaymentId"))
                    {
                        item.PaymentId = Convert.ToInt32(rowTmp["PaymentId"].ToString());
                    }
                    if (!rowTmp.IsNull("Shift"))
                    {
                        item.Shift = Convert.ToInt32(rowTmp["Shift"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyId"))
                    {
                        item.CurrencyId = Convert.ToInt32(rowTmp["CurrencyId"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyRate"))
                    {
                        item.CurrencyRate = StringUtils.StringToDecimal(rowTmp["CurrencyRate"].ToString());
                    }

                    return item;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the signed total of the documents paid in one drawer session, excluding payment
        /// types that are sent to the checking account.
        /// </summary>
        public double GetSalesSum(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            MySqlParameter[] pars = new MySqlParameter[2];
            // The query combines three sources in one derived table: invoice headers joined to
            // their payment lines, manual headers joined the same way, and receipt headers, which
            // carry their own Total and a fixed PaymentTypeId of 0. CashierFlow 1 adds a total and
            // 2 subtracts it; any other flow counts as 0. For example, an invoice of 100 with flow
            // 1 and a credit note of 30 with flow 2 give 70. The test DocType.DocumentType = 0
            // also drops rows whose document type has no configuration row, because the LEFT JOIN
            // then yields NULL.
            string sql =
            @"SELECT sum( CASE

            WHEN Doctype.CashierFlow = 1 THEN( DHM.Total )

             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DHM.Total )  ) 

              ELSE 0.000000

        END )  AS Total 

  FROM (

      SELECT DH.Id,

            Terminal,

            IPD.Total,

            DH.DocumentTypeId,

            NumDocCx,

            IPD.PaymentTypeId

       FROM DocumentsHeaders AS DH,  InvoicePaymentDetails as IPD where DH.Number = IPD.InvoiceNumber  and DH.SerieId = IPD.SerieId  and DH.DocumentTypeId = IPD.DocumentTypeId

     UNION ALL

     SELECT DM.Id,

            Terminal,

            IPD.Total,

            DM.DocumentTypeId,

            NumDocCx,

            IPD.PaymentTypeId

       FROM DocHeadersManual AS DM,   InvoicePaymentDetails as IPD where DM.Number = IPD.InvoiceNumber  and DM.SerieId = IPD.SerieId  and DM.DocumentTypeId = IPD.DocumentTypeId

     UNION ALL

     SELECT RH.Id,

            Terminal,

            Total,

            RH.DocumentTypeId,

            NumDocCx,

            0 AS PaymentTypeId

       FROM ReceiptsHeaders AS RH

  )

  AS DHM

       LEFT JOIN XConfigDocumentsTypes AS DocType

              ON DocType.Id = DHM.DocumentTypeId

        WHERE dhm.numdoccx = @p_ndoc 

        AND

        dhm.Terminal = @p_terminal

        and DocType.DocumentType = 0

        AND

        dhm.PaymentTypeId NOT IN (select Id from XConfigPaymentTypes where SendToCheckingAccount = 1);";

            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", ndoc);
                pars[1] = new MySqlParameter("@p_terminal", terminal);
                // An aggregate without GROUP BY yields one row even when nothing matches, and SUM
                // over no rows is NULL.
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    res = 0;
                    // A NULL sum, meaning the session has no matching documents, leaves the result
                    // at 0.
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    // This branch applies only if GetDataRow returns no row at all.
                    return 0;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Finds when the drawer session terminal/ndoc was opened, and falls back to the current
        /// time when no usable date and time are found.
        /// </summary>
        public DateTime GetDateOfOpening(int terminal, int ndoc)
        {
            string dateStr, timeStr;
            DataRow rowTmp;
            MySqlParameter[] pars = new MySqlParameter[2];
            // count(CXMovDate) counts the non-NULL dates among the type 1 movements of this
            // session. When there are some, the latest one by date and then time is taken. When
            // there are none, the type 6 movement of the previous number, ndoc - 1, is used
            // instead. For ndoc = 1 that looks up number 0, and if that finds nothing both columns
            // come back NULL.
            string sql =
            @"select 
                            (case
                                when count(CXMovDate) = 0 then (select CXMovDate from cxmov where CXMovTypeID = 6 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc - 1 limit 1)
                                else (select CXMovDate from cxmov where CXMovTypeID = 1 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc order by cxmovdate desc,cxmovtime desc limit 1)
                            end) as Date,
                            (case
                                when count(CXMovTime) = 0 then (select CXMovTime from cxmov where CXMovTypeID = 6 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc - 1 limit 1)
                                else (select CXMovTime from cxmov where CXMovTypeID = 1 and CXMovTerminal = @p_terminal and CXMovNDOCCX = @p_ndoc order by cxmovdate desc,cxmovtime desc limit 1)
                            end) as Time
                            from
                                cxmov
                            where
                            CXMovTypeID = 1 and CXMovTerminal = @p_terminal
                                and CXMovNDOCCX = @p_ndoc";
            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", ndoc);
                pars[1] = new MySqlParameter("@p_terminal", terminal);
                // Column 0 holds the date and column 1 holds the time, in the order of the SELECT.
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    dateStr = null;
                    timeStr = null;

                    if (!rowTmp.IsNull(0))

                    {
                        // The date is reduced to a yyyy-MM-dd string so that it can be joined with
                        // the separate time column and parsed as one value.
                        DateTime tmp = Convert.ToDateTime(rowTmp[0].ToString());

                        dateStr = tmp.ToString("yyyy-MM-dd");

                    }

                    if (!rowTmp.IsNull(1))

                    {

                        // The time is used exactly as its string form, so the combined text parses
                        // only if that form is one that DateTime.TryParse accepts.
                        timeStr = rowTmp[1].ToString();

                    }

                    DateTime openTime;
                    // When one part is NULL the string has an empty side, for example a date
                    // followed by a lone space, and whatever TryParse makes of that is returned.
                    if (DateTime.TryParse(dateStr + " " + timeStr, out openTime))
                    {
                        return openTime;
                    }
                    else
                    {
                        // An unparseable combination gives the current time rather than an error,
                        // so callers cannot tell a fallback value from a real opening time.
                        return DateTime.Now;
                    }
                }
                else
                {
                    // The current time is also returned when GetDataRow gives no row.
                    return DateTime.Now;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Builds one row for each payment type and currency, holding the signed sales of drawer
        /// session terminal/ndoc, and also includes payment types that had no sales. Returns null
        /// on any error instead of rethrowing.
        /// </summary>
        public List<CashierPaymentRow> GetSalesByPaymentType(int terminal, int ndoc)
        {
            CashierPaymentRow res;
            DataRow rowTmp;
            DataTable dt;
            List<CashierPaymentRow> list = new List<CashierPaymentRow>();
            MySqlParameter[] pars = new MySqlParameter[2];
            // tabX merges invoice payment lines, manual document payment lines and receipt payment
            // lines (NetAmount, joined to their header by Guid), each rounded to 2 decimals.
            // Amounts are signed by CashierFlow as in GetSalesSum. The sales part keeps a row only
            // if its payment type is not sent to the checking account or its document KeyId is
            // FCC, FCR or NCC, and only if DocumentType is 0 or InvoiceType is 'RE'. RE documents
            // count as not sent whatever their payment type says. A zero row for every configured
            // payment type is then added before grouping, so each type appears even if unused. For
            // example, 25.004 with flow 1 and 5 with flow 2 on one type give 25.00 - 5.00 + 0 =
            // 20.00. Grouping by CurrencyId as well means one type used in two currencies yields
            // two rows.
            string sql =
            @"SELECT Id,
                               PaymentGroup,
                               Description,
                               sum(round(Total, 2) ) AS Total,
                               CurrencyId,
                               CurrencyRate
                          FROM (
                                   SELECT Id,
                                          PaymentGroup,
                                          Description,
                                          Total,
                                          CurrencyId,
                                          CurrencyRate
                                     FROM (
                                              SELECT date(tabx.CreationDate) AS CreationDate,
                                                     tabx.NumDocCX,
                                                     tabx.Terminal,
                                                     tabx.DocumentTypeId,
                                                     tabx.PaymentTypeId AS Id,
                                                     XConfigPaymentTypes.PaymentGroup AS PaymentGroup,
                                                     XConfigPaymentTypes.Description AS Description,
                                                     CASE WHEN (XConfigDocumentsTypes.CashierFlow = 1) THEN round(tabx.Total, 2) ELSE CASE WHEN (XConfigDocumentsTypes.CashierFlow = 2) THEN round( ( - 1 * tabx.Total), 2) ELSE 0 END END AS Total,
                                                     XConfigDocumentsTypes.InvoiceType AS InvoiceType,
                                                     CASE WHEN (XConfigDocumentsTypes.InvoiceType = 'RE') THEN 0 ELSE CAST(ifnull(XConfigPaymentTypes.SendToCheckingAccount, 0) AS SIGNED) END AS SendToCheckingAccount,
                                                     XConfigDocumentsTypes.DocumentType AS DocumentType,
                                                     tabx.CurrencyId AS CurrencyId,
                                                     tabx.CurrencyRate AS CurrencyRate,
                                                     XConfigDocumentsTypes.KeyId as DocumentKeyId
                                                FROM (
                                                         SELECT DH.CreationDate,
                                                                DH.NumDocCX,
                                                                DH.Terminal,
                                                                DH.DocumentTypeId,
                                                                IPD.PaymentTypeId,
                                                                round(IPD.Total, 2) AS Total,
                                                                IPD.CurrencyId AS CurrencyId,
                                                                IPD.CurrencyRate AS CurrencyRate
                                                           FROM DocumentsHeaders AS DH,
                                                                InvoicePaymentDetails AS IPD
                                                          WHERE DH.Number = IPD.InvoiceNumber AND 
                                                                DH.SerieId = IPD.SerieId AND 
                                                                DH.DocumentTypeId = IPD.DocumentTypeId
                                                         UNION ALL
                                                         SELECT DM.CreationDate,
                                                                DM.NumDocCX,
                                                                DM.Terminal,
                                                                IPD.DocumentTypeId,
                                                                IPD.PaymentTypeId,
                                                                round(IPD.Total, 2) AS Total,
                                                                IPD.CurrencyId AS CurrencyId,
                                                                IPD.CurrencyRate AS CurrencyRate
                                                           FROM DocHeadersManual AS DM,
                                                                InvoicePaymentDetails AS IPD
                                                          WHERE DM.Number = IPD.InvoiceNumber AND 
                                                                DM.SerieId = IPD.SerieId AND 
                                                                DM.DocumentTypeId = IPD.DocumentTypeId
                                                         UNION ALL
                                                         SELECT ReceiptsHeaders.CreationDate,
                                                                ReceiptsHeaders.NumDocCX,
                                                                ReceiptsHeaders.Terminal,
                                                                ReceiptsHeaders.DocumentTypeId,
                                                                ReceiptsPaymentDetails.PaymentTypeId AS PaymentTypeId,
                                                                round(ReceiptsPaymentDetails.NetAmount, 2) AS Total,
                                                                ReceiptsPaymentDetails.CurrencyId AS CurrencyId,
                                                                ReceiptsPaymentDetails.CurrencyRate AS CurrencyRate
                                                           FROM ReceiptsPaymentDetails
                                                                LEFT JOIN
                                                                ReceiptsHeaders ON ReceiptsHeaders.Guid = ReceiptsPaymentDetails.DocumentGuid
                                                     )
                                                     tabX
                                                     LEFT JOIN
                                                     XConfigDocumentsTypes ON tabx.DocumentTypeId = XConfigDocumentsTypes.Id
                                                     LEFT JOIN
                                                     XConfigPaymentTypes ON tabx.PaymentTypeId = XconfigPaymentTypes.Id
                                          )
                                          tabY
                                    WHERE Terminal = @p_terminal AND 
                                          NumDocCX = @p_ndoc AND 
                                          (SendToCheckingAccount = 0 or DocumentKeyId in ('FCC','FCR','NCC')) AND 
                                          (DocumentType = 0 or InvoiceType = 'RE')
                                   UNION ALL
                                   SELECT XConfigPaymentTypes.Id,
                                          XConfigPaymentTypes.PaymentGroup,
                                          XConfigPaymentTypes.Description,
                                          0 AS Total,
                                          XConfigPaymentTypes.CurrencyId,
                                          xconfigCurrency.EuroConvertionRate AS CurrencyRate
                                     FROM XConfigPaymentTypes
                                          LEFT JOIN
                                          xconfigcurrency ON XConfigPaymentTypes.CurrencyId = XconfigCurrency.id
                               )
                               tabZ
                         GROUP BY Id,
                                  CurrencyId;
                        ";

            // These parameters are set outside the try block, but the constructors take only plain
            // values.
            pars[0] = new MySqlParameter("@p_ndoc", ndoc);
            pars[1] = new MySqlParameter("@p_terminal", terminal);
            try
            {
                // Each DataTable row becomes one CashierPaymentRow, in the order the query returns
                // the groups; the SQL has no ORDER BY.
                dt = this.GetDataTable(sql, pars);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    rowTmp = dt.Rows[i];

                    res = new CashierPaymentRow();
                    
                    if (!rowTmp.IsNull("Id"))
                    {
                        res.PaymentTypeId = Convert.ToInt32(rowTmp["Id"].ToString());
                    }
                    if (!rowTmp.IsNull("PaymentGroup"))
                    {
                        res.PaymentGroup = Convert.ToInt32(rowTmp["PaymentGroup"].ToString());
                    }
                    if (!rowTmp.IsNull("Description"))
                    {
                        res.PaymentTypeDescription = rowTmp["Description"].ToString();
                    }
                    // The summed total goes into Sales as a decimal; a NULL total leaves the
                    // default value of a new CashierPaymentRow.
                    if (!rowTmp.IsNull("Total"))
                    {
                        res.Sales = StringUtils.StringToDecimal(rowTmp["Total"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyId"))
                    {
                        res.CurrencyId = Convert.ToInt32(rowTmp["CurrencyId"].ToString());
                    }
                    if (!rowTmp.IsNull("CurrencyRate"))
                    {
                        res.CurrencyRate = StringUtils.StringToDecimal(rowTmp["CurrencyRate"].ToString());
                    }
                    list.Add(res);
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // Unlike the other session queries, this one logs the error and returns null, so
                // callers must check for null before iterating.
                return null;
            }
            return list;
        }

        /// <summary>
        /// Returns the sum of all CXMov values for the session, excluding movements of type 6, or 0
        /// when there are none.
        /// </summary>
        public double GetOpening(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            MySqlParameter[] pars = new MySqlParameter[2];
            // Adding 0.000000 makes the sum a decimal, but NULL plus a number is still NULL. An
            // empty session therefore still reaches the IsNull check below.
            string sql =
            @"select SUM(CXMovValue) + 0.000000 from CXMov where CXMovNDOCCX=@p_ndoc and CXMovTerminal=@p_terminal and CXMovTypeID!=6;";

            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", ndoc);
                pars[1] = new MySqlParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    res = 0;
                    // A NULL sum means no movements matched, and the result stays 0.
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Like GetOpening, but it sums only movement types below 5, so types 5 and 6 are both left
        /// out of this total.
        /// </summary>
        public double GetCXMovements(int terminal, int ndoc)
        {
            double res;
            DataRow rowTmp;
            MySqlParameter[] pars = new MySqlParameter[2];
            // Only the type filter differs from GetOpening; both methods read the same terminal
            // and drawer number.
            string sql =
            @"select SUM(CXMovValue) + 0.000000 from CXMov where CXMovNDOCCX=@p_ndoc and CXMovTerminal=@p_terminal and CXMovTypeID<5;";

            try
            {
                pars[0] = new MySqlParameter("@p_ndoc", ndoc);
                pars[1] = new MySqlParameter("@p_terminal", terminal);
                rowTmp = this.GetDataRow(sql, pars);
                if (rowTmp != null)
                {
                    res = 0;
                    if (!rowTmp.IsNull(0))
                    {
                        res = StringUtils.StringToDouble(rowTmp[0].ToString());
                    }
                    return res;
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Writes the closing record of a drawer session into CXLog: the sales, movement and
        /// declared totals and their difference, as supplied by the caller. Nothing is computed
        /// here.
        /// </summary>
        public int CXLogInsert(CXLogBE item)
        {
            MySqlParameter[] pars = new MySqlParameter[9];
            string sql =
            @"Insert into CXLog
                (
                    CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, 
                    Sales, CXMovs, Declared, Difference
                )
                values
                (
                    @p_ndoc, @p_terminal, @p_date, @p_time, @p_user,
                    @p_sales, @p_cxmovs, @p_dec, @p_diff
                );";

            try
            {
                // The array order (declared, difference, then movements) differs from the column
                // order, which works because each value is bound by parameter name.
                pars[0] = new MySqlParameter("@p_ndoc", item.MovNDOCCX);
                pars[1] = new MySqlParameter("@p_terminal", item.MovTerminal);
                pars[2] = new MySqlParameter("@p_date", item.Date);
                pars[3] = new MySqlParameter("@p_time", item.Time);
                // CloseUser is stored in the CXMovUser column of the log row.
                pars[4] = new MySqlParameter("@p_user", item.CloseUser);
                pars[5] = new MySqlParameter("@p_sales", item.Sales);
                pars[6] = new MySqlParameter("@p_dec", item.Declared);
                pars[7] = new MySqlParameter("@p_diff", item.Difference);
                pars[8] = new MySqlParameter("@p_cxmovs", item.CXMovs);
                return this.ExecuteCommand(sql, pars);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }
        #endregion

    }
}
