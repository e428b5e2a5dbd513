/*
 * Reads and writes rows of the CashierAccountSession table, and builds session reports from the
 * business account ledger. Every query goes through _currentDb, which is fixed when the object is
 * constructed. GetFromDataRow maps rows to entities and GetParams maps entities to parameters, so
 * both must follow the table's column list. A session counts as open while its EndDate is NULL. A
 * ledger movement belongs to a session when its CreationDate falls between StartDate and EndDate,
 * or after StartDate when EndDate is NULL. Save dispatches to Insert or Update; the detailed and
 * grouped movement reports append the receipt totals from
 * GetSalesByCountedPaymentMethodsAndPaymentGroup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Entities.Enums;

namespace RalnoRa.Data
{
    /// <summary>
    /// Holds no state except the database handle, so one instance can be reused for any number of
    /// the calls below.
    /// </summary>
    public class CashierAccountSessionProvider
    {
        /// <summary>
        /// Database handle used by every query; it is assigned once in a constructor and never
        /// replaced afterwards.
        /// </summary>
        DbUniversal _currentDb;

        public CashierAccountSessionProvider()
        {
            // Captures whatever Db.CurrentDatabase returns at this moment; a later change of the
            // current database does not reach an instance that already exists.
            _currentDb = Db.CurrentDatabase;
        }

        public CashierAccountSessionProvider(DbUniversal context)
        {
            // The given handle is used as is for all queries; no null check is made, so a null
            // context only fails at the first query.
            _currentDb = context;
        }

        /// <summary>
        /// Get CashierAccountSession by Id.
        /// </summary>
        public CashierAccountSession Get(int id)
        {
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE Id = @p_id;";

            // Like most methods here, failures are written to the log and rethrown with a bare
            // throw, which keeps the original exception and stack trace for the caller.
            try
            {
                DbParameter[] param = new DbParameter[1];
                // The id is passed as a named parameter rather than spliced into the SQL text.
                param[0] = _currentDb.CreateParameter("@p_id", id);

                DataRow dr = _currentDb.GetDataRow(strSql, param);

                // GetDataRow yields null when nothing matches, and that becomes a null result
                // rather than an exception.
                if (dr != null)
                {
                    return GetFromDataRow(dr);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get CashierAccountSession by guid.
        /// </summary>
        public CashierAccountSession Get(Guid guid)
        {
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE Guid = @p_guid;";

            try
            {
                DbParameter[] param = new DbParameter[1];
                param[0] = _currentDb.CreateParameter("@p_guid", guid);

                DataRow dr = _currentDb.GetDataRow(strSql, param);

                if (dr != null)
                {
                    return GetFromDataRow(dr);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true if cashier is open.
        /// </summary>
        public bool IsOpenCashier(int cashier, out CashierAccountSession session)
        {
            // A row counts as open while EndDate is NULL; the out parameter receives the mapped
            // session when one is found.
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE 
                    EndDate IS NULL AND
                    CashierAccountId = @p_cashierAccountId; ";

            try
            {
                DbParameter[] param = new DbParameter[1];
                param[0] = _currentDb.CreateParameter("@p_cashierAccountId", cashier);

                DataRow dr = _currentDb.GetDataRow(strSql, param);

                if (dr != null)
                {
                    // The out parameter is assigned on both branches, as C# requires before
                    // returning.
                    session = GetFromDataRow(dr);
                    return true;
                }
                else
                {
                    session = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Same query as the overload above, but it only reports whether a row exists and skips the
        /// mapping.
        /// </summary>
        public bool IsOpenCashier(int cashierId)
        {
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE 
                    EndDate IS NULL AND
                    CashierAccountId = @p_cashierAccountId; ";

            try
            {
                DbParameter[] param = new DbParameter[1];
                param[0] = _currentDb.CreateParameter("@p_cashierAccountId", cashierId);

                return _currentDb.GetDataRow(strSql, param) != null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get open session (with EndDate null).
        /// </summary>
        public CashierAccountSession GetOpenCashierSession(int cashier)
        {
            // Gives the same row as IsOpenCashier with its out parameter, but returns the entity
            // directly, or null when the account has no open session.
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE 
                    EndDate IS NULL AND
                    CashierAccountId = @p_cashierAccountId; ";

            try
            {
                DbParameter[] param = new DbParameter[1];
                param[0] = _currentDb.CreateParameter("@p_cashierAccountId", cashier);

                DataRow dr = _currentDb.GetDataRow(strSql, param);

                if (dr != null)
                {
                    return GetFromDataRow(dr);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<CashierAccountSession> GetAllByDate(DateTime initialDate, DateTime finalDate, bool isEndDate = false)
        {
            // Only one of two fixed column names is interpolated into the SQL text; the dates
            // themselves still go in as parameters.
            var fieldDate = isEndDate ? "EndDate" : "StartDate";
            // DATE() strips the time on both sides, so the range covers whole days and includes
            // both ends: a session that starts late in the evening on finalDate's day still
            // matches. With isEndDate, a NULL EndDate makes the comparison NULL, so open sessions
            // are left out.
            string strSql = $@"
                SELECT
                    *
                FROM CashierAccountSession
                WHERE
                    DATE({fieldDate}) BETWEEN DATE(@p_initialDate) AND DATE(@p_finalDate);
                ";

            var param = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_initialDate", initialDate),
                _currentDb.CreateParameter("@p_finalDate", finalDate)
            };

            // BuildList does the row mapping and the log-and-rethrow handling for all the list
            // queries.
            return BuildList(strSql, param);
        }

        public List<CashierAccountSession> GetAllBySalesmanId(int salesmanId, bool isCloseSalesman = false)
        {
            // isCloseSalesman picks the salesman who closed the session instead of the one who
            // opened it; the SalesmanId column is not queried here.
            string salesmanColumn = isCloseSalesman ? "CloseSalesmanId" : "OpenSalesmanId";
            string strSql = $@"
                SELECT
                    *
                FROM CashierAccountSession
                WHERE
                    {salesmanColumn} = @p_salesmanId
                ";

            var param = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_salesmanId", salesmanId)
            };

            return BuildList(strSql, param);
        }

        public List<CashierAccountSession> GetAllByCashierAccountId(int cashierAccountId)
        {
            // Returns every session of the account, open and closed, in whatever order the
            // database yields them, since there is no ORDER BY.
            string strSql = $@"
                SELECT
                    *
                FROM CashierAccountSession
                WHERE
                    CashierAccountId = @p_cashierAccountId
                ";

            var param = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountId", cashierAccountId)
            };

            return BuildList(strSql, param);
        }

        public List<CashierAccountSession> GetAllBySessionId(int sessionId)
        {
            // Matches on Id, so it finds the same row as Get(int), but wrapped in a list that is
            // empty when no row matches.
            string strSql = $@"
                SELECT
                    *
                FROM CashierAccountSession
                WHERE
                    Id = @p_sessionId
                ";

            var param = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_sessionId", sessionId)
            };

            return BuildList(strSql, param);
        }

        public List<CashierAccountSession> GetAllOpenSession()
        {
            string strSql = $@"
                SELECT
                    *
                FROM CashierAccountSession
                WHERE
                    EndDate IS NULL
                ";

            // This query has no placeholders, so BuildList receives null for the parameter array.
            return BuildList(strSql, null);
        }

        /// <summary>
        /// Runs sql with param, maps each row through GetFromDataRow in table order and returns a
        /// new list; when no rows match, the list is empty rather than null.
        /// </summary>
        private List<CashierAccountSession> BuildList(string sql, DbParameter[] param)
        {
            try
            {
                DataTable dt = _currentDb.GetDataTable(sql, param);

                var cashierSessionList = new List<CashierAccountSession>();

                foreach (DataRow dr in dt?.Rows)
                {
                    CashierAccountSession cashier = GetFromDataRow(dr);

                    cashierSessionList.Add(cashier);
                }

                return cashierSessionList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        /// <summary>
        /// A session matches only if it started at or after initialDate and ended at or before
        /// finalDate; a NULL EndDate fails the second test, so sessions that are still open never
        /// appear.
        /// </summary>
        public List<CashierAccountSession> GetAll(DateTime initialDate, DateTime finalDate, int salesmanId = 0)
        {
            // All three parameters are always created; when the salesman filter is not appended,
            // @p_salesmandId is simply not referenced by the SQL.
            DbParameter[] param = new DbParameter[3];
            string strSql = @"SELECT * 
                  FROM CashierAccountSession
                  WHERE
                    (StartDate >= @p_initialDate) AND
                    (EndDate <= @p_finalDate) ";


            // A salesmanId of 0 or less means no salesman filter. Positive values are compared
            // with SalesmanId, not with OpenSalesmanId or CloseSalesmanId.
            if (salesmanId > 0)
                strSql += " AND SalesmanId = @p_salesmandId ";

            try
            {
                param[0] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                param[1] = _currentDb.CreateParameter("@p_finalDate", finalDate);
                param[2] = _currentDb.CreateParameter("@p_salesmandId", salesmanId);

                return BuildList(strSql, param);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// GetAll cashier account sessions from salesman
        /// </summary>
        public List<CashierAccountSession> GetAllFromSalesman(int salesmanId)
        {
            // MinValue and MaxValue make the date bounds open-ended, leaving only the salesman and
            // closed-session conditions; with salesmanId 0 or less this returns every closed
            // session.
            return GetAll(DateTime.MinValue, DateTime.MaxValue, salesmanId);
        }

        /// <summary>
        /// GetSessionByMovement
        /// </summary>
        public CashierAccountSession GetSessionByMovement(int businessAccountId, DateTime creationDate)
        {
            // Finds the session of the given account whose StartDate to EndDate range, both ends
            // included, contains creationDate. BETWEEN against a NULL EndDate is never true, so a
            // movement made during a still-open session finds nothing and the method returns null.
            string strSql = @"
                SELECT * 
                FROM CashierAccountSession 
                WHERE CashierAccountId = @p_businessAccountId
                AND @p_creationDate BETWEEN StartDate AND EndDate";

            try
            {
                DbParameter[] param = new DbParameter[2];
                param[0] = _currentDb.CreateParameter("@p_businessAccountId", businessAccountId);
                param[1] = _currentDb.CreateParameter("@p_creationDate", creationDate);

                DataRow dr = _currentDb.GetDataRow(strSql, param);

                if (dr != null)
                {
                    return GetFromDataRow(dr);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Save CashierAccountSession.
        /// </summary>
        public bool Save(CashierAccountSession cashierAccountSession, bool isNew)
        {
            // Returns true whenever it returns at all; failures from Insert or Update are logged
            // and rethrown, so false is never reported. isNew chooses between Insert, which also
            // writes the new Id back onto the entity, and Update, which finds the row by the
            // entity's existing Id.
            try
            {
                if (isNew)
                {
                    Insert(cashierAccountSession);
                }
                else
                {
                    Update(cashierAccountSession);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Insert CashierAccountSession.
        /// </summary>
        private void Insert(CashierAccountSession cashierAccountSession)
        {
            // The insert and SELECT MAX(Id) are sent as one command text. The row read back holds
            // the largest Id in the table after the insert, and that value is taken as the new
            // session's Id.
            string strSql =
                @"Insert INTO CashierAccountSession
                    (
                        StartDate, EndDate, SalesmanId, CashierAccountId, IsSessionOwner, OpenSalesmanId, CloseSalesmanId, Balance, Guid
                    )
                  VALUES
                    (
                        @p_startDate, @p_endDate, @p_salesmanId, @p_cashierAccountId, @p_isSessionOwner, @p_openSalesmanId, @p_closeSalesmanId, @p_balance, @p_guid
                    );
                  Select MAX(Id) as MaxId FROM CashierAccountSession; ";

            try
            {
                // GetParams also supplies @p_id; this statement does not reference it, because the
                // Id comes from the row read back.
                DataRow dr = _currentDb.GetDataRow(strSql, GetParams(cashierAccountSession));

                // If no row comes back, or MaxId is NULL, the entity keeps whatever Id it already
                // had.
                if (dr != null && !dr.IsNull("MaxId"))
                {
                    cashierAccountSession.Id = Convert.ToInt32((dr["MaxId"]).ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Update CashierAccountSession.
        /// </summary>
        private void Update(CashierAccountSession cashierAccountSession)
        {
            // Every column except Id is overwritten from the entity and the row is found by @p_id.
            // A caller changing one field must start from a fully loaded session, for example one
            // returned by Get; otherwise the other columns receive whatever the entity holds.
            string strSql =
                @"UPDATE CashierAccountSession
                    SET
                        StartDate = @p_startDate,
                        EndDate = @p_endDate,
                        SalesmanId = @p_salesmanId,
                        CashierAccountId = @p_cashierAccountId,
                        IsSessionOwner = @p_isSessionOwner, 
                        OpenSalesmanId = @p_openSalesmanId, 
                        CloseSalesmanId = @p_closeSalesmanId,
                        Balance = @p_balance,
                        Guid = @p_guid
                    WHERE
                        Id = @p_id; ";

            try
            {
                _currentDb.ExecuteCommand(strSql, GetParams(cashierAccountSession));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Delete CashierAccountSession by Id.
        /// </summary>
        /// <param name="id">Id</param>
        public bool Delete(int id)
        {
            // Returns true once the command has run, whether or not a row had that Id; errors are
            // logged and rethrown.
            string strSql =
                @"DELETE from CashierAccountSession WHERE Id = @p_id;";

            try
            {
                DbParameter[] param = new DbParameter[1];
                param[0] = _currentDb.CreateParameter("@p_id", id);

                _currentDb.ExecuteCommand(strSql, param);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get the cashier movements taking as reference the session dates
        /// </summary>
        public decimal GetCashierSessionBalance(CashierAccountSession session)
        {
            // Sums the account's ledger rows inside the session's dates: rows with balanceType 2
            // add their Amount and all others subtract it. For example, rows of 50 (type 2), 20
            // (type 1) and 5 (type 1) give 25.
            string sql = @"SELECT 
                            SUM(CASE
                                WHEN balanceType = 2 THEN Amount
                                ELSE - Amount
                            END) AS balance
                        FROM
                            businessaccountledger
                        WHERE
                            BusinessAccountId = @p_accountid
                                AND creationDate >= @p_startdate
                                AND creationDate <= @p_enddate;";

            // Both bounds come from the session itself and are inclusive. Unlike the other
            // methods, this one neither logs nor catches errors.
            DbParameter[] param = new DbParameter[3];
            param[0] = _currentDb.CreateParameter("@p_accountid", session.CashierAccountId);
            param[1] = _currentDb.CreateParameter("@p_startdate", session.StartDate);
            param[2] = _currentDb.CreateParameter("@p_enddate", session.EndDate);

            var result = _currentDb.ExecuteScalarCommand(sql, param);

            // SUM over no matching rows yields NULL, which arrives as DBNull and is returned as
            // zero.
            if (result != DBNull.Value)
            {
                return Convert.ToDecimal(result);
            }
            else
            {
                return decimal.Zero;
            }
        }

        public decimal GetCashierSessionBalance(DateTime startDate, DateTime endDate, int accountId, bool hideOpeningValues = true)
        {
            // Same signed sum as the overload above, but over explicit bounds and an explicit
            // account. With hideOpeningValues, ledger rows whose MovementType is 1 are excluded;
            // otherwise the statement just ends with a semicolon.
            string sql = $@"SELECT 
                                   SUM(CASE
                                       WHEN balanceType = 2 THEN Amount
                                       ELSE - Amount
                                   END) AS balance
                               FROM
                                    businessaccountledger 
                               WHERE 
                                    BusinessAccountId = @p_accountid
                                    AND creationDate >= @p_startdate
                                    AND creationDate <= @p_enddate
                                    { (hideOpeningValues ? " AND MovementType != 1" : ";")}";

            DbParameter[] param = new DbParameter[3];
            param[0] = _currentDb.CreateParameter("@p_accountid", accountId);
            param[1] = _currentDb.CreateParameter("@p_startdate", startDate);
            param[2] = _currentDb.CreateParameter("@p_enddate", endDate);

            var result = _currentDb.ExecuteScalarCommand(sql, param);

            if (result != DBNull.Value)
            {
                return Convert.ToDecimal(result);
            }
            else
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Get CashierConference values.
        /// </summary>
        public DataTable GetCashierConferenceValues(int sessionId)
        {
            // This terminal setting is read on every call; when it is true, Opening movements are
            // dropped from the sales side of the report.
            var hideOpeningValue = IniFile.TerminalConfiguration.TerminalMisc.HideCashierOpeningValue;
            // @p_sessionId is the only bound value; the translated labels and the enum numbers are
            // written into the SQL text itself.
            var paramsParam = new[]
            {
                _currentDb.CreateParameter("@p_sessionId", sessionId)
            };

            // The first SELECT yields one row per payment description, currency and rate. Sales is
            // the signed sum of the session's ledger amounts, with BalanceType 1 negative and
            // others positive. Declared is the amount of the matching declaration, and Difference
            // is Declared minus Sales rounded to 3 decimals. A declaration matches by exact
            // payment type when its PaymentTypeId is non-zero, or by payment group plus currency
            // when it is 0. For example, a declaration of 100 against ledger rows of 120 and -30
            // gives Sales 90 and Difference 10. Conference rows without a payment type are
            // excluded.
            string sqlStr = $@"
                SELECT
	                CASE 
		                WHEN cd.Description IS NOT NULL THEN cd.Description
		                WHEN EXISTS (
			                SELECT 1 FROM cashieraccountsessiondeclarations csd
			                WHERE csd.CashierAccountSessionGuid = cas.Guid 
				                AND csd.PaymentTypeId != 0 
				                AND csd.PaymentGroupId = x.PaymentGroup
		                ) THEN x.Description 
		                ELSE (
			                CASE 
		                        WHEN x.PaymentGroup = 0 THEN '{Language.Translate(10163)}'
		                        WHEN x.PaymentGroup = 1 THEN '{Language.Translate(20041)}'
		                        WHEN x.PaymentGroup = 2 THEN '{Language.Translate(30137)}'
		                    END
		                )	
	                END AS PaymentTypeDescription,
                    bal.CurrencyId AS CurrencyId, 
                    bal.CurrencyRate AS CurrencyRate,
                    xc.Description AS CurrencyDescription,
	                SUM(
		                CASE 
			                WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount * -1 ", 12, 6, 0)}
                            ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}         
		                END		
	                ) AS Sales,
	                {DbUtil.CastToDecimal("cd.Amount", 12, 6, 0)} AS Declared,
                    ROUND(
                        {DbUtil.CastToDecimal("cd.Amount", 12, 6, 0)} - SUM(
                            CASE 
                                WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount * -1 ", 12, 6, 0)}
                                ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)} 
                            END
	                ), 3) AS Difference,
                    cas.Id AS SessionId    
                FROM BusinessAccountLedger AS bal 
                INNER JOIN cashieraccountsession AS cas ON bal.BusinessAccountId = cas.CashierAccountId 
                    AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                        OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))
                LEFT JOIN xconfigpaymenttypes x ON x.Id = bal.PaymentTypeId
                LEFT JOIN cashieraccountsessiondeclarations cd ON cd.CashierAccountSessionGuid = cas.Guid
	                AND ((cd.PaymentTypeId != 0 AND cd.PaymentTypeId = bal.PaymentTypeId)
		                OR (cd.PaymentTypeId = 0 AND cd.PaymentGroupId = x.PaymentGroup AND cd.CurrencyId = bal.CurrencyId)
	                ) 
                LEFT JOIN businessaccounts AS ba ON ba.Id = bal.BusinessAccountId 
                LEFT JOIN XConfigCurrency xc ON xc.Id = bal.CurrencyId
                WHERE
 	                ba.Type = {(int)BusinessAccountType.Cashier}
                    AND cas.Id = @p_sessionId
                    AND (bal.MovementType != {(int)CashierMovementType.Conference} OR bal.PaymentTypeId != 0)
                    {(hideOpeningValue ? $"AND bal.MovementType != {(int)CashierMovementType.Opening}" : "")}
                GROUP BY
	                PaymentTypeDescription,
	                bal.CurrencyId, 
                    bal.CurrencyRate,
                    xc.Description,
	                cas.Id
                UNION
    	            SELECT 
		                c.Description AS PaymentTypeDescription,
		                c.CurrencyId AS CurrencyId,
                        XConfigCurrency.EuroConvertionRate AS CurrencyRate,
                        XConfigCurrency.Description AS CurrencyDescription,
		                 0.000000 AS Sales,
		                {DbUtil.CastToDecimal("c.Amount", 12, 6, 0)} AS Declared,
		                {DbUtil.CastToDecimal("c.Amount", 12, 6, 0)} AS Difference,
                        c2.Id AS SessionId
		            FROM cashieraccountsessiondeclarations c 
		            INNER JOIN cashieraccountsession c2 ON c.CashierAccountSessionGuid = c2.Guid
                    LEFT JOIN XConfigCurrency ON XConfigCurrency.Id = c.CurrencyId
                    WHERE c2.Id = @p_sessionId AND NOT EXISTS (
                            SELECT 1 FROM businessaccountledger b
                            LEFT JOIN xconfigpaymenttypes x2 ON x2.Id = b.PaymentTypeId                            
                            WHERE (x2.Id = c.PaymentTypeId OR (c.PaymentTypeId = 0 AND x2.PaymentGroup = c.PaymentGroupId AND b.CurrencyId = c.CurrencyId))
                                AND ((c2.EndDate IS NOT NULL AND b.CreationDate BETWEEN c2.StartDate AND c2.EndDate)
                                    OR (c2.EndDate IS NULL AND b.CreationDate >= c2.StartDate))
                    )
            ";
            // The label is the declaration's own Description when one matched. Otherwise it is the
            // payment type's Description, provided the session has a per-type declaration in that
            // payment group. Failing both, it is a translated label chosen by payment group 0, 1
            // or 2. These labels are also grouping keys, so the rule decides which ledger rows are
            // summed together.
            try
            {
                // The second UNION branch adds each declaration for which no ledger row with a
                // matching payment type, or matching group and currency, falls inside the session
                // window. Such rows show Sales 0, and Declared and Difference both equal the
                // declared amount. UNION drops rows that are exact duplicates across both
                // branches.
                return _currentDb.GetDataTable(sqlStr, paramsParam);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get The detailed CashierMovements.
        /// </summary>
        public DataTable GetDetailedCashierMovements(int sessionId)
        {
            // Same terminal setting as in the conference report; it removes Opening movements from
            // the listing.
            var hideOpeningValue = IniFile.TerminalConfiguration.TerminalMisc.HideCashierOpeningValue;

            var paramsParam = new[]
            {
                _currentDb.CreateParameter("@p_sessionId", sessionId)
            };

            // Returns one row per ledger movement of the session, using the same time window as
            // the conference report. Sales movements and Opening rows with BalanceType 1 share one
            // translated label; Opening, Inlet, Outlet and Depletion show their enum display name,
            // and other types get NULL. Empty comments become '---', and Amount is negative for
            // BalanceType 1. SessionOpen movements and Conference movements without a payment type
            // are excluded.
            string sqlStr = $@"
                SELECT 
                   (CASE
                       WHEN (bal.MovementType = {(int)CashierMovementType.sales} OR (bal.MovementType = {(int)CashierMovementType.Opening} AND bal.BalanceType = 1)) THEN '{Language.Translate(20320)}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Opening} THEN '{CashierMovementType.Opening.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Inlet} THEN '{CashierMovementType.Inlet.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Outlet} THEN '{CashierMovementType.Outlet.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Depletion} THEN '{CashierMovementType.Depletion.GetEnumDisplayName()}'
                   END) AS MovementTypeName,
                   CASE 
                       WHEN LENGTH(bal.Comments) > 0 
                       THEN bal.Comments 
                       ELSE '---' 
                   END AS LedgerComments, 
                   bal.CurrencyId AS CurrencyId, 
                   bal.CurrencyRate AS CurrencyRate, 
                   xc.keyId AS CurrencyKeyId, 
                   xc.Description AS CurrencyDescription,                    
                   CASE 
                       WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount * -1", 12, 6, 0)}
                       ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}
                   END AS Amount,
	               CASE 
                       WHEN x.PaymentGroup = 0 THEN '{Language.Translate(10163)}'
		               WHEN x.PaymentGroup = 1 THEN '{Language.Translate(20041)}'
		               WHEN x.PaymentGroup = 2 THEN '{Language.Translate(30137)}'
                   END AS PaymentTypeDescription,
                   cas.Id AS SessionId 
                FROM BusinessAccountLedger AS bal 
                INNER JOIN cashieraccountsession AS cas ON bal.BusinessAccountId = cas.CashierAccountId 
                AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                       OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))
                LEFT JOIN XConfigCurrency xc ON xc.Id = bal.CurrencyId 
                LEFT JOIN XConfigPaymentTypes x ON x.Id = bal.PaymentTypeId 
                LEFT JOIN businessaccounts AS ba ON ba.Id = bal.BusinessAccountId
                WHERE                   
                   ba.Type = {(int)BusinessAccountType.Cashier} 
                   AND cas.Id = @p_sessionId
                   AND (bal.MovementType != {(int)CashierMovementType.Conference} OR bal.PaymentTypeId != 0)
                   AND bal.MovementType != {(int)CashierMovementType.SessionOpen}
                   {(hideOpeningValue ? $"AND bal.MovementType != {(int)CashierMovementType.Opening}" : "")}
            ";
            try
            {
                var result = _currentDb.GetDataTable(sqlStr, paramsParam);
                // Receipt movements get no label in the query above; their totals per payment
                // description and currency come from a separate query and are merged in.
                var salesReceipt = GetSalesByCountedPaymentMethodsAndPaymentGroup(sessionId);

                // If the movement query returns null, the ?. makes the method return null without
                // merging; otherwise SafeMerge receives the receipt table and a ("SessionId",
                // "ASC") pair.
                return result?.SafeMerge(salesReceipt, ("SessionId", "ASC"));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get The grouped CashierMovements;
        /// </summary>
        public DataTable GetGroupedCashierMovements(int sessionId)
        {
            // Same hide-opening setting as the detailed report.
            var hideOpeningValue = IniFile.TerminalConfiguration.TerminalMisc.HideCashierOpeningValue;

            var paramsParam = new[]
            {
                _currentDb.CreateParameter("@p_sessionId", sessionId)
            };

            // Uses the same joins and filters as the detailed report, but sums the signed amounts
            // per movement type, label, currency, rate and payment group label; movtypeid keeps
            // the raw MovementType number. Here the hide-opening switch excludes MovementType 1,
            // written as a literal.
            string sqlStr = $@"
                SELECT 
                   bal.MovementType AS movtypeid,
                   (CASE
                       WHEN (bal.MovementType = {(int)CashierMovementType.sales} OR (bal.MovementType = {(int)CashierMovementType.Opening} AND bal.BalanceType = 1)) THEN '{Language.Translate(20320)}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Opening} THEN '{CashierMovementType.Opening.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Inlet} THEN '{CashierMovementType.Inlet.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Outlet} THEN '{CashierMovementType.Outlet.GetEnumDisplayName()}'
                       WHEN bal.MovementType = {(int)CashierMovementType.Depletion} THEN '{CashierMovementType.Depletion.GetEnumDisplayName()}'
                   END) AS MovementTypeName,
                   bal.CurrencyId AS CurrencyId, 
                   bal.CurrencyRate AS CurrencyRate, 
                   xc.keyId AS CurrencyKeyId, 
                   xc.Description AS CurrencyDescription,
                   SUM(
                       CASE 
                           WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount * -1", 12, 6, 0)}
                           ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}
                       END
                   ) AS Amount,
	               CASE 
                       WHEN x.PaymentGroup = 0 THEN '{Language.Translate(10163)}'
		               WHEN x.PaymentGroup = 1 THEN '{Language.Translate(20041)}'
		               WHEN x.PaymentGroup = 2 THEN '{Language.Translate(30137)}'
                   END AS PaymentTypeDescription,
                   cas.Id AS SessionId 
                FROM BusinessAccountLedger AS bal 
                INNER JOIN cashieraccountsession AS cas ON bal.BusinessAccountId = cas.CashierAccountId 
                AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                       OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))
                LEFT JOIN XConfigCurrency xc ON xc.Id = bal.CurrencyId 
                LEFT JOIN XConfigPaymentTypes x ON x.Id = bal.PaymentTypeId 
                LEFT JOIN businessaccounts AS ba ON ba.Id = bal.BusinessAccountId
                WHERE                   
                   ba.Type = {(int)BusinessAccountType.Cashier} 
                   AND cas.Id = @p_sessionId
                   AND (bal.MovementType != {(int)CashierMovementType.Conference} OR bal.PaymentTypeId != 0)
                   AND bal.MovementType != {(int)CashierMovementType.SessionOpen}
                   {(hideOpeningValue ? "AND bal.MovementType != 1" : "")}
                GROUP BY
                    bal.MovementType,
                    MovementTypeName,
                    bal.CurrencyId, 
                    bal.CurrencyRate, 
                    xc.keyId, 
                    xc.Description, 
                    PaymentTypeDescription,
                    cas.Id
            ";
            try
            {
                var result = _currentDb.GetDataTable(sqlStr, paramsParam);
                var salesReceipt = GetSalesByCountedPaymentMethodsAndPaymentGroup(sessionId);

                // The receipt totals are merged in, just as in the detailed report.
                return result.SafeMerge(salesReceipt, ("SessionId", "ASC"));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Also public, so it can be called directly as well as from the two movement reports that
        /// merge its result.
        /// </summary>
        public DataTable GetSalesByCountedPaymentMethodsAndPaymentGroup(int sessionId)
        {
            var paramsParam = new[]
            {
                _currentDb.CreateParameter("@p_sessionId", sessionId)
            };

            // Sums only the session's Receipt movements, per payment description, currency and
            // rate. Every row has the sales display name as MovementTypeName and the payment group
            // label as LedgerComments. PaymentTypeDescription follows the same declaration-first
            // rule as the conference report. Unlike the two movement reports, this query applies
            // neither the Conference filter nor the hide-opening setting.
            string sqlStr = $@"
                SELECT 
	                '{CashierMovementType.sales.GetEnumDisplayName()}' AS MovementTypeName,
                    CASE 
		                WHEN x.PaymentGroup = 0 THEN '{Language.Translate(10163)}'
		                WHEN x.PaymentGroup = 1 THEN '{Language.Translate(20041)}'
		                WHEN x.PaymentGroup = 2 THEN '{Language.Translate(30137)}'
		            END AS LedgerComments,
	                CASE 
		                WHEN cd.Description IS NOT NULL THEN cd.Description
		                WHEN EXISTS (
			                SELECT 1 FROM cashieraccountsessiondeclarations csd
			                WHERE csd.CashierAccountSessionGuid = cas.Guid 
				                AND csd.PaymentTypeId != 0 
				                AND csd.PaymentGroupId = x.PaymentGroup
		                ) THEN x.Description 
		                ELSE (
			                CASE 
		                        WHEN x.PaymentGroup = 0 THEN '{Language.Translate(10163)}'
		                        WHEN x.PaymentGroup = 1 THEN '{Language.Translate(20041)}'
		                        WHEN x.PaymentGroup = 2 THEN '{Language.Translate(30137)}'
		                    END
		                )	
	                END AS PaymentTypeDescription,
                    bal.CurrencyId AS CurrencyId,
                    bal.CurrencyRate AS CurrencyRate,
                    xc.KeyId AS CurrencyKeyId,
	                xc.Description AS CurrencyDescription,
	                SUM(
		                CASE 
			                WHEN bal.BalanceType = 1 THEN {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)} * -1
			                ELSE {DbUtil.CastToDecimal("bal.Amount", 12, 6, 0)}
		                END		
	                ) AS Amount,
                    cas.Id AS SessionId
                FROM BusinessAccountLedger AS bal 
                INNER JOIN cashieraccountsession AS cas ON bal.BusinessAccountId = cas.CashierAccountId 
                    AND ((cas.EndDate IS NOT NULL AND bal.CreationDate BETWEEN cas.StartDate AND cas.EndDate)
                        OR (cas.EndDate IS NULL AND bal.CreationDate >= cas.StartDate))
                LEFT JOIN xconfigpaymenttypes x ON x.Id = bal.PaymentTypeId
                LEFT JOIN cashieraccountsessiondeclarations cd ON cd.CashierAccountSessionGuid = cas.Guid
                    AND ((cd.PaymentTypeId != 0 AND cd.PaymentTypeId = bal.PaymentTypeId)
		                OR (cd.PaymentTypeId = 0 AND cd.PaymentGroupId = x.PaymentGroup AND cd.CurrencyId = bal.CurrencyId)
	                ) 
                LEFT JOIN businessaccounts AS ba ON ba.Id = bal.BusinessAccountId 
                LEFT JOIN XConfigCurrency xc ON xc.Id = bal.CurrencyId
                WHERE 
                    bal.MovementType = {(int)CashierMovementType.Receipt}
                    AND ba.Type = {(int)BusinessAccountType.Cashier}
                    AND cas.Id = @p_sessionId
                GROUP BY 
	                MovementTypeName, 
	                LedgerComments,
	                PaymentTypeDescription,
                    bal.CurrencyId,
                    bal.CurrencyRate,
                    xc.KeyId,
	                xc.Description,
	                cas.Id
            ";
            try
            {
                return _currentDb.GetDataTable(sqlStr, paramsParam);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get CashierAccountSession from Datarow.
        /// </summary>
        private CashierAccountSession GetFromDataRow(DataRow dr)
        {
            // Columns that are NULL are skipped, so the matching property keeps the value a
            // freshly constructed CashierAccountSession starts with.
            CashierAccountSession item = new CashierAccountSession();

            if (!dr.IsNull("Id"))
            {
                // Each value is turned into text and then parsed back with Convert, so it must
                // render in a form Convert accepts; for the dates that means the current culture's
                // format.
                item.Id = Convert.ToInt32((dr["Id"]).ToString());
            }
            if (!dr.IsNull("StartDate"))
            {
                item.StartDate = Convert.ToDateTime((dr["StartDate"]).ToString());
            }
            if (!dr.IsNull("EndDate"))
            {
                item.EndDate = Convert.ToDateTime((dr["EndDate"]).ToString());
            }
            if (!dr.IsNull("SalesmanId"))
            {
                item.SalesmanId = Convert.ToInt32((dr["SalesmanId"]).ToString());
            }
            if (!dr.IsNull("CashierAccountId"))
            {
                item.CashierAccountId = Convert.ToInt32((dr["CashierAccountId"]).ToString());
            }
            if (!dr.IsNull("IsSessionOwner"))
            {
                // Convert.ToBoolean on a string accepts only "True" or "False", in any letter
                // case; other text such as "1" raises a FormatException.
                item.IsSessionOwner = Convert.ToBoolean((dr["IsSessionOwner"]).ToString());
            }
            if (!dr.IsNull("OpenSalesmanId"))
            {
                item.OpenSalesmanId = Convert.ToInt32((dr["OpenSalesmanId"]).ToString());
            }
            if (!dr.IsNull("CloseSalesmanId"))
            {
                item.CloseSalesmanId = Convert.ToInt32((dr["CloseSalesmanId"]).ToString());
            }
            if (!dr.IsNull("Balance"))
            {
                item.Balance = StringUtils.StringToDecimal((dr["Balance"]).ToString());
            }

            // When GetValueOrFallback gives null, Guid.Empty is used; a non-null value must be
            // valid Guid text, or the Guid constructor throws a FormatException.
            item.Guid = new Guid(dr.GetValueOrFallback<string>("Guid") ?? Guid.Empty.ToString());

            return item;
        }

        /// <summary>
        /// Get parameters.
        /// </summary>
        private DbParameter[] GetParams(CashierAccountSession session)
        {
            // Builds all ten parameters for both Insert and Update, whether or not a statement
            // uses each one; every name must match an @p_ placeholder. Adding a column means
            // changing this list, both statements and GetFromDataRow together.
            return new DbParameter[]
            {
                _currentDb.CreateParameter("@p_id", session.Id),
                _currentDb.CreateParameter("@p_startDate", session.StartDate),
                _currentDb.CreateParameter("@p_endDate", session.EndDate),
                _currentDb.CreateParameter("@p_salesmanId", session.SalesmanId),
                _currentDb.CreateParameter("@p_cashierAccountId", session.CashierAccountId),
                _currentDb.CreateParameter("@p_isSessionOwner", session.IsSessionOwner),
                _currentDb.CreateParameter("@p_openSalesmanId", session.OpenSalesmanId),
                _currentDb.CreateParameter("@p_closeSalesmanId", session.CloseSalesmanId),
                _currentDb.CreateParameter("@p_balance", session.Balance),
                _currentDb.CreateParameter("@p_guid", session.Guid),
            };
        }
    }
}
