/*
 * Persists PixPaymentDetail records to the pixpaymentdetails table through the IEntityProvider
 * contract. Save always calls Insert, whatever isNew says, and logs then rethrows any failure.
 * Each row ties an amount and a document (type, series, number) to a Pix transaction by that
 * transaction's Guid.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using RalnoRa.Entities;
using System;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Data.Providers
{
    public class PixPaymentDetailProvider : IEntityProvider<PixPaymentDetail>
    {
        private readonly DbUniversal _currentDb;

        public PixPaymentDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PixPaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public bool Save(PixPaymentDetail Entity, bool isNew)
        {
            try
            {
                // The detail's Guid is written as given; unlike the transaction provider, nothing
                // here generates one, so the caller must set it before saving.
                Insert(Entity);
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw;
            }
        }
        private void Insert(PixPaymentDetail pixPaymentDetails)
        {

            // Six slots, one for each placeholder in the INSERT below; adding a column means
            // growing this array and filling the new slot as well.
            DbParameter[] dbParms = new DbParameter[6];
                                                             
            const string sql = @"Insert into pixpaymentdetails (Guid, PixTransactionGuid, DocumentTypeId, DocumentSerieId, DocumentNumber, Amount ) values ( @p_guid, @p_pixTransactionGuid, @p_documentTypeId, @p_documentSerieId, @p_documentNumber, @p_amount );";

            dbParms[0] = _currentDb.CreateParameter("@p_guid", pixPaymentDetails.Guid);
            dbParms[1] = _currentDb.CreateParameter("@p_pixTransactionGuid", pixPaymentDetails.PixTransactionGuid);
            dbParms[2] = _currentDb.CreateParameter("@p_documentTypeId", pixPaymentDetails.DocumentTypeId);
            dbParms[3] = _currentDb.CreateParameter("@p_documentSerieId", pixPaymentDetails.DocumentSerieId);
            dbParms[4] = _currentDb.CreateParameter("@p_documentNumber", pixPaymentDetails.DocumentNumber);
            dbParms[5] = _currentDb.CreateParameter("@p_amount", pixPaymentDetails.Amount);

            _currentDb.ExecuteCommand(sql, dbParms);
        }

        public PixPaymentDetail Get(string KeyId)
        {
            throw new System.NotImplementedException();
        }

        public List<PixPaymentDetail> GetAll()
        {
            throw new System.NotImplementedException();
        }

        public bool Delete(PixPaymentDetail Entity)
        {
            throw new System.NotImplementedException();
        }

        public void Fill(PixPaymentDetail Entity)
        {
            throw new System.NotImplementedException();
        }
    }
}
