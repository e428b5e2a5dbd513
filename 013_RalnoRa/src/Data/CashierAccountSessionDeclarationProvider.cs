/*
 * Stores and reads cash declarations recorded against a cashier account session, with each row
 * keyed by the session Guid. Each query method builds a parameterized SQL statement and runs it
 * through the DbUniversal held in _currentDb. On any exception it logs the error and rethrows it
 * to the caller. Insert maps an entity to parameters through CreateDbParameters, reads map rows
 * back through GetFromDataRow, and the two total methods let the database sum Amount.
 * ResetCashierAccountSessionDeclarations removes a session's rows, so calling it before a series
 * of Insert calls replaces that session's declarations rather than adding to them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class CashierAccountSessionDeclarationProvider
    {
        /// <summary>
        /// Every query in this class goes through this instance, which is set once in a constructor
        /// and never reassigned.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Lets callers pass a specific DbUniversal; the parameterless overload takes
        /// Db.CurrentDatabase instead.
        /// </summary>
        public CashierAccountSessionDeclarationProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public CashierAccountSessionDeclarationProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Returns true on success; a failure is logged and rethrown, so false is never returned.
        /// </summary>
        public bool Insert(CashierAccountSessionDeclaration sessionDeclaration)
        {
            // The placeholder names here must match the ones built in CreateDbParameters, or the
            // command will not bind its values.
            string query = @"
                    INSERT INTO CashierAccountSessionDeclarations 
                    (
                        CashierAccountSessionGuid, PaymentGroupId, Amount, Description, CurrencyId, PaymentTypeId
                    )
                    VALUES
                    (
                        @p_cashierAccountSessionGuid, @p_paymentGroupId, @p_amount, @p_description, @p_currencyId, @p_paymentTypeId
                    );
                ";

            try
            {
                _currentDb.ExecuteCommand(query, CreateDbParameters(sessionDeclaration));
                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // The bare throw keeps the original exception and stack trace after logging, so
                // callers still see the real failure.
                throw;
            }
        }

        /// <summary>
        /// Deletes every declaration for the given session; a Guid with no matching rows deletes
        /// nothing.
        /// </summary>
        public void ResetCashierAccountSessionDeclarations(Guid sessionGuid)
        {
            string query = @"
                    DELETE FROM CashierAccountSessionDeclarations
                    WHERE CashierAccountSessionGuid = @p_cashierAccountSessionGuid;
                ";

            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", sessionGuid)
            };

            try
            {
                _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        public List<CashierAccountSessionDeclaration> GetAllBySessionGuid(Guid sessionGuid)
        {
            List<CashierAccountSessionDeclaration> declarations = new List<CashierAccountSessionDeclaration>();

            string query = @"
                SELECT
                    *
                FROM CashierAccountSessionDeclarations
                WHERE 
                    CashierAccountSessionGuid = @p_cashierAccountSessionGuid;
                ";

            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", sessionGuid)
            };

            try
            {
                // Each row is mapped through GetFromDataRow; an empty result gives an empty list,
                // not null.
                DataTable dt = _currentDb.GetDataTable(query, parameters);
                foreach (DataRow dr in dt.Rows)
                {
                    declarations.Add(GetFromDataRow(dr));
                }
                
                return declarations;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        public decimal GetTotalDeclaredInSession(Guid sessionGuid)
        {
            // The sum is computed in the database, so no declaration rows are loaded into memory.
            string query = @"
                SELECT
	                SUM(Amount) as Total
                FROM
	                cashieraccountsessiondeclarations
                WHERE 
	                CashierAccountSessionGuid = @p_cashierAccountSessionGuid";

            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", sessionGuid)
            };

            try
            {
                var result = _currentDb.ExecuteScalarCommand(query, parameters);
                // SUM over zero matching rows yields SQL NULL, which arrives as DBNull; that case
                // returns 0 instead of reaching Convert.ToDecimal.
                if (result != DBNull.Value)
                {
                    return Convert.ToDecimal(result);
                }
                return 0;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        public decimal GetTotalDeclaredInSessionByPaymentGroup(Guid sessionGuid, PaymentTypeGroup paymentTypeGroup, int currencyId = 0)
        {
            // A currencyId of 0 means any currency and leaves the filter out. For example,
            // currencyId 3 appends AND CurrencyId = @p_currencyId, while the default 0 sums every
            // currency in the payment group.
            string currencyWhere = currencyId == 0 ? "" : "AND CurrencyId = @p_currencyId";
            string query = @"
                SELECT
	                SUM(Amount) as Total
                FROM
	                cashieraccountsessiondeclarations
                WHERE 
	                CashierAccountSessionGuid = @p_cashierAccountSessionGuid
                    AND PaymentGroupId = @p_paymentGroupId
                    " + currencyWhere + ";";

            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", sessionGuid),
                _currentDb.CreateParameter("@p_paymentGroupId", (int)paymentTypeGroup),
                _currentDb.CreateParameter("@p_currencyId", currencyId)
            };

            try
            {
                var result = _currentDb.ExecuteScalarCommand(query, parameters);
                // Same NULL-to-zero handling as GetTotalDeclaredInSession, so a group with no
                // declarations totals 0.
                if (result != DBNull.Value)
                {
                    return Convert.ToDecimal(result);
                }
                return 0;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        private CashierAccountSessionDeclaration GetFromDataRow(DataRow dr)
        {
            // The session Guid column is read as a string. When the helper yields null, the ??
            // substitutes the text of Guid.Empty, so the entity gets Guid.Empty rather than new
            // Guid(null) throwing ArgumentNullException.
            CashierAccountSessionDeclaration entity = new CashierAccountSessionDeclaration
            {
                CashierAccountSessionGuid =
                    (new Guid(dr.GetValueOrFallback<string>("CashierAccountSessionGuid") ?? Guid.Empty.ToString())),
                Amount = dr.GetValueOrFallback<decimal>("Amount"),
                PaymentGroupId = dr.GetValueOrFallback<int>("PaymentGroupId"),
                Description = dr.GetValueOrFallback<string>("Description"),
                CurrencyId = dr.GetValueOrFallback<int>("CurrencyId"),
                PaymentTypeId = dr.GetValueOrFallback<int>("PaymentTypeId")
            };

            return entity;
        }

        private IDbDataParameter[] CreateDbParameters(CashierAccountSessionDeclaration sessionDeclaration)
        {
            // The names here must stay in step with the VALUES placeholders in Insert; each entity
            // property maps to exactly one placeholder.
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", sessionDeclaration.CashierAccountSessionGuid),
                _currentDb.CreateParameter("@p_paymentGroupId", sessionDeclaration.PaymentGroupId),
                _currentDb.CreateParameter("@p_amount", sessionDeclaration.Amount),
                _currentDb.CreateParameter("@p_description", sessionDeclaration.Description),
                _currentDb.CreateParameter("@p_currencyId", sessionDeclaration.CurrencyId),
                _currentDb.CreateParameter("@p_paymentTypeId", sessionDeclaration.PaymentTypeId),
            };
        }
    }
}
