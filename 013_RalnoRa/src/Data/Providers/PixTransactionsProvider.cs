/*
 * Stores Pix transaction state in the pixtransactions table, keyed by the Guid column that mirrors
 * the entity's Id. Save picks the path from isNew: a new entity is given a fresh Guid and
 * inserted, an existing one is updated by that Guid. Insert and Update bind the same fourteen
 * values, so both must change together when a column is added. Failures are logged and rethrown,
 * and otherwise Save returns true.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Data.Providers
{
    public class PixTransactionsProvider : IEntityProvider<PixTransactionBE>
    {
        /// <summary>
        /// Database used by both write paths; it is readonly, so it stays fixed to whatever the
        /// constructor chose.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public PixTransactionsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public PixTransactionsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Save(PixTransactionBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // Any Id already on the entity is replaced, and the caller sees the new value
                    // afterwards because the entity object itself is changed. Calling Save with
                    // isNew true twice therefore inserts a second row under a new Guid.
                    Entity.Id = Guid.NewGuid();
                    Insert(Entity);
                }
                else
                {
                    // Update matches on Guid = Id and the affected-row count is not read, so Save
                    // returns true even when no row carries that Guid.
                    Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw;
            }

        }
        private void Insert(PixTransactionBE pixTransaction)
        {

            DbParameter[] dbParms = new DbParameter[14];

            const string sql =
                @"Insert into pixtransactions(Guid, DocumentGuid, EntityKeyId, Date, ExpirationDate, Amount, PixKey, IdTransaction, QRCode, Location, Status, EndToEndId, PayerInformation, ErrorMessage)" +
                "values( @p_guid, @p_documentGuid, @p_entityKeyId, @p_date, @p_expirationDate, @p_amount, @p_pixKey, @p_idTransaction, @p_qrCode, @p_location, @p_status, @p_endToEndId, @p_payerInformation, @p_errorMessage);";

            dbParms[0] = _currentDb.CreateParameter("@p_guid", pixTransaction.Id);
            dbParms[1] = _currentDb.CreateParameter("@p_documentGuid", pixTransaction.DocumentGuid);
            // With no Customer, the null-conditional passes null for EntityKeyId instead of
            // throwing.
            dbParms[2] = _currentDb.CreateParameter("@p_entityKeyId", pixTransaction.Customer?.KeyId);
            dbParms[3] = _currentDb.CreateParameter("@p_date", pixTransaction.Date);
            dbParms[4] = _currentDb.CreateParameter("@p_expirationDate", pixTransaction.ExpirationDate);
            dbParms[5] = _currentDb.CreateParameter("@p_amount", pixTransaction.Amount);
            dbParms[6] = _currentDb.CreateParameter("@p_pixKey", pixTransaction.PixKey);
            // Property and column names differ here: TransactionId goes to IdTransaction and
            // QrCodeString to QRCode.
            dbParms[7] = _currentDb.CreateParameter("@p_idTransaction", pixTransaction.TransactionId);
            dbParms[8] = _currentDb.CreateParameter("@p_qrCode", pixTransaction.QrCodeString);
            dbParms[9] = _currentDb.CreateParameter("@p_location", pixTransaction.Location);
            dbParms[10] = _currentDb.CreateParameter("@p_status", pixTransaction.Status);
            dbParms[11] = _currentDb.CreateParameter("@p_endToEndId", pixTransaction.EndToEndId);
            dbParms[12] = _currentDb.CreateParameter("@p_payerInformation", pixTransaction.PayerInformation);
            dbParms[13] = _currentDb.CreateParameter("@p_errorMessage", pixTransaction.ErrorMessage);


            _currentDb.ExecuteCommand(sql, dbParms);
        }
        private void Update(PixTransactionBE pixTransaction)
        {

            DbParameter[] dbParms = new DbParameter[14];

            // Every column except Guid is overwritten, so null or default fields on the entity
            // replace stored values rather than keeping them.
            const string sql = @"update pixtransactions set DocumentGuid = @p_documentGuid, EntityKeyId = @p_entityKeyId, Date = @p_date, ExpirationDate = @p_expirationDate, Amount = @p_amount, PixKey = @p_pixKey, IdTransaction = @p_idTransaction, QRCode = @p_qrCode, Location = @p_location, Status = @p_status, EndToEndId = @p_endToEndId, PayerInformation = @p_payerInformation, ErrorMessage = @p_errorMessage where Guid = @p_guid ";

            // Guid appears only in the WHERE clause, so it selects the row and is never changed by
            // an update.
            dbParms[0] = _currentDb.CreateParameter("@p_guid", pixTransaction.Id);
            dbParms[1] = _currentDb.CreateParameter("@p_documentGuid", pixTransaction.DocumentGuid);
            dbParms[2] = _currentDb.CreateParameter("@p_entityKeyId", pixTransaction.Customer?.KeyId);
            dbParms[3] = _currentDb.CreateParameter("@p_date", pixTransaction.Date);
            dbParms[4] = _currentDb.CreateParameter("@p_expirationDate", pixTransaction.ExpirationDate);
            dbParms[5] = _currentDb.CreateParameter("@p_amount", pixTransaction.Amount);
            dbParms[6] = _currentDb.CreateParameter("@p_pixKey", pixTransaction.PixKey);
            dbParms[7] = _currentDb.CreateParameter("@p_idTransaction", pixTransaction.TransactionId);
            dbParms[8] = _currentDb.CreateParameter("@p_qrCode", pixTransaction.QrCodeString);
            dbParms[9] = _currentDb.CreateParameter("@p_location", pixTransaction.Location);
            dbParms[10] = _currentDb.CreateParameter("@p_status", pixTransaction.Status);
            dbParms[11] = _currentDb.CreateParameter("@p_endToEndId", pixTransaction.EndToEndId);
            dbParms[12] = _currentDb.CreateParameter("@p_payerInformation", pixTransaction.PayerInformation);
            dbParms[13] = _currentDb.CreateParameter("@p_errorMessage", pixTransaction.ErrorMessage);


            _currentDb.ExecuteCommand(sql, dbParms);
        }

        public PixTransactionBE Get(string KeyId)
        {
            throw new System.NotImplementedException();
        }

        public List<PixTransactionBE> GetAll()
        {
            throw new System.NotImplementedException();
        }

        public bool Delete(PixTransactionBE Entity)
        {
            throw new System.NotImplementedException();
        }

        public void Fill(PixTransactionBE Entity)
        {
            throw new System.NotImplementedException();
        }
    }
}
