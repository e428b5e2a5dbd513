/*
 * Records one correction of a cashier declaration as a new row in CashierDeclarationsCorrection.
 * Insert builds ten named parameters from the entity's properties through CreateDbParameters and
 * runs a single INSERT on the database held by the provider. Failures are logged and rethrown, so
 * the caller still receives the original exception.
 */
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class CashierDeclarationsCorrectionProvider
    {
        /// <summary>
        /// Every command goes through this database. A constructor sets it once and it is readonly,
        /// so an instance always writes to the same database.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public CashierDeclarationsCorrectionProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        /// <summary>
        /// Binds to Db.CurrentDatabase as it is at construction time; a later change of that value
        /// does not reach an existing instance.
        /// </summary>
        public CashierDeclarationsCorrectionProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public bool Insert(CashierDeclarationsCorrection movementCorrection)
        {
           string insertQuery = @"
                    INSERT INTO CashierDeclarationsCorrection 
                    (
                        CashierAccountSessionGuid, BusinessAccountId, CorrectedUserId, 
                        CorrectedDate, OriginalAmount, CorrectedAmount, 
                        PaymentGroupId, PaymentTypeId, CurrencyId, CorrectionReason
                    )
                    VALUES
                    (
                        @p_cashierAccountSessionGuid, @p_businessAccountId, @p_correctedUserId, 
                        @p_correctedDate, @p_originalAmount, @p_correctedAmount, 
                        @p_paymentGroupId, @p_paymentTypeId, @p_currencyId, @p_correctionReason
                    );
                ";

            try
            {
                // Reaching the return means only that the command did not throw. The affected-row
                // count is ignored, so true is reported whenever execution completes.
                _currentDb.ExecuteCommand(insertQuery, CreateDbParameters(movementCorrection));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] CreateDbParameters(CashierDeclarationsCorrection movementCorrection)
        {
            return new[]
            {
                _currentDb.CreateParameter("@p_cashierAccountSessionGuid", movementCorrection.CashierAccountSessionGuid),
                _currentDb.CreateParameter("@p_businessAccountId", movementCorrection.BusinessAccountId),
                _currentDb.CreateParameter("@p_correctedUserId", movementCorrection.CorrectedUserId),
                _currentDb.CreateParameter("@p_correctedDate", movementCorrection.CorrectedDate),
                _currentDb.CreateParameter("@p_originalAmount", movementCorrection.OriginalAmount),
                _currentDb.CreateParameter("@p_correctedAmount", movementCorrection.CorrectedAmount),
                _currentDb.CreateParameter("@p_paymentGroupId", movementCorrection.PaymentGroupId),
                _currentDb.CreateParameter("@p_paymentTypeId", movementCorrection.PaymentTypeId),
                _currentDb.CreateParameter("@p_currencyId", movementCorrection.CurrencyId),
                _currentDb.CreateParameter("@p_correctionReason", movementCorrection.CorrectionReason),
            };
        }
    }
}
