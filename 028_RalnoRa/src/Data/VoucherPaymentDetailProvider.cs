using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class VoucherPaymentDetailProvider : IEntityProvider<VoucherPaymentDetail>
    {
		DbUniversal _currentDb;
		
		public VoucherPaymentDetailProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

		public VoucherPaymentDetailProvider(DbUniversal context)
		{
			_currentDb = context;
		}

		
		public VoucherPaymentDetail Get(string KeyId)
		{
			throw new NotImplementedException();
		}

		
		public VoucherPaymentDetail Get(Guid guid)
		{   
			const string sql             = @"SELECT Guid, VoucherGuid, DocTypeId, DocSerieId, DocNumber, Amount FROM voucherpaymentdetail WHERE Guid = @p_guid;";
			DbParameter[] parameters     = new DbParameter[1];
			parameters[0]                = _currentDb.CreateParameter("@p_guid", guid.ToString());

			DataRow dr                   = _currentDb.GetDataRow(sql, parameters);
			VoucherPaymentDetail entity  = null;
			
			if (dr != null)
			{
				entity = GetVoucherPaymentDetail(dr);

                if (entity != null)
                    entity.Voucher = GetVoucher(entity.VoucherGuid);
			}

			return entity;
		}

        private Voucher GetVoucher(Guid guid)
        {
            VoucherProvider provider = new VoucherProvider();
            
            return provider.Get(guid);
        }

		public List<VoucherPaymentDetail> GetAll()
		{
			const string sql = @"SELECT Guid, VoucherGuid, DocTypeId, DocSerieId, DocNumber, Amount FROM voucherpaymentdetail ";

			List<VoucherPaymentDetail> entities = new List<VoucherPaymentDetail>();
            VoucherPaymentDetail entity;
            DataTable table = _currentDb.GetDataTable(sql);

            if (table != null)
			{
			    for (int i = 0; i < table.Rows.Count; i++)
				{
					entity = GetVoucherPaymentDetail(table.Rows[i]);
				    entities.Add(entity);
				}
			}

			return entities;
		}

		
		public void Fill(VoucherPaymentDetail Entity)
		{
			throw new NotImplementedException();
		}

		
		public bool Delete(VoucherPaymentDetail voucherDetail)
		{
			const string sql = @"
                    DELETE FROM voucherpaymentdetail
                    WHERE  
                        Guid = @p_guid;";
			
			DbParameter[] parameters = new DbParameter[1];
			
			parameters[0]   = _currentDb.CreateParameter("@p_guid", voucherDetail.Guid);

			_currentDb.ExecuteCommand(sql, parameters);

			return true;
		}


        public bool Delete(int documentTypeId, int serieId, int number)
        {
            const string sql = @"
                    DELETE FROM voucherpaymentdetail
                    WHERE 
                        DocTypeId = @p_DocTypeId AND DocSerieId = @p_DocSerieId AND DocNumber = @p_DocNumber";
            
            DbParameter[] parameters = new DbParameter[3];
            
            parameters[0]   = _currentDb.CreateParameter("@p_DocTypeId", documentTypeId);
            parameters[1]   = _currentDb.CreateParameter("@p_DocSerieId", serieId);
            parameters[2]   = _currentDb.CreateParameter("@p_DocNumber", number);

            _currentDb.ExecuteCommand(sql, parameters);

            return true;
        }
		
		public bool Save(VoucherPaymentDetail Entity, bool isNew)
		{
		    try
		    {
				if (isNew)
					Insert(Entity);
				else
					Update(Entity);

				return true;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

        
		
		private VoucherPaymentDetail GetVoucherPaymentDetail(DataRow dr)
		{
            VoucherPaymentDetail entity = new VoucherPaymentDetail();
            
            if (!dr.IsNull("Guid"))
                entity.Guid = new Guid(dr["Guid"].ToString());
            if (!dr.IsNull("VoucherGuid"))
                entity.VoucherGuid = new Guid(dr["VoucherGuid"].ToString());
			if (!dr.IsNull("DocTypeId"))
				entity.DocTypeId = Convert.ToInt32(dr["DocTypeId"].ToString());
			if (!dr.IsNull("DocSerieId"))
				entity.DocSerieId = Convert.ToInt32(dr["DocSerieId"].ToString());
			if (!dr.IsNull("DocNumber"))
				entity.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());
			if (!dr.IsNull("Amount"))
				entity.Amount = StringUtils.StringToDecimal(dr["Amount"].ToString());

			return entity;
		}

		
		private void Insert(VoucherPaymentDetail voucherDetail)
		{
			const string sql = @"INSERT into voucherpaymentdetail
                  (
                    Guid, VoucherGuid, DocTypeId, DocSerieId, DocNumber, Amount
                  )
                  VALUES
                  (
                    @p_guid, @p_voucherGuid, @p_DocTypeId, @p_DocSerieId, @p_DocNumber, @p_Amount
                  )";
			
			DbParameter[] parameters = new DbParameter[6];
			
			parameters[0]   = _currentDb.CreateParameter("@p_guid", voucherDetail.Guid.ToString());
            parameters[1]   = _currentDb.CreateParameter("@p_voucherGuid", voucherDetail.VoucherGuid.ToString());
            parameters[2]   = _currentDb.CreateParameter("@p_DocTypeId", voucherDetail.DocTypeId);
            parameters[3]   = _currentDb.CreateParameter("@p_DocSerieId", voucherDetail.DocSerieId);
            parameters[4]   = _currentDb.CreateParameter("@p_DocNumber", voucherDetail.DocNumber);
            parameters[5]   = _currentDb.CreateParameter("@p_Amount", voucherDetail.Amount);

            _currentDb.ExecuteCommand(sql, parameters);
		}

		
		private void Update(VoucherPaymentDetail voucherDetail)
		{
			const string sql = @"
                    UPDATE voucherpaymentdetail
                    SET
                        VoucherGuid = @p_voucherGuid, DocTypeId = @p_DocTypeId, DocSerieId = @p_DocSerieId, DocNumber = @p_DocNumber, Amount = @p_Amount 
                    WHERE  
                        Guid = @p_guid;";
			
			DbParameter[] parameters = new DbParameter[6];
			
			parameters[0]   = _currentDb.CreateParameter("@p_guid", voucherDetail.Guid.ToString());
            parameters[1]   = _currentDb.CreateParameter("@p_voucherGuid", voucherDetail.VoucherGuid.ToString());
            parameters[2]   = _currentDb.CreateParameter("@p_DocTypeId", voucherDetail.DocTypeId);
            parameters[3]   = _currentDb.CreateParameter("@p_DocSerieId", voucherDetail.DocSerieId);
            parameters[4]   = _currentDb.CreateParameter("@p_DocNumber", voucherDetail.DocNumber);
            parameters[5]   = _currentDb.CreateParameter("@p_Amount", voucherDetail.Amount);

			_currentDb.ExecuteCommand(sql, parameters);
		}
    }
}
