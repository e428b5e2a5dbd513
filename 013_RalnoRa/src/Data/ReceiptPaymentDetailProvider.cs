/*
 * Reads and writes receipt payment detail rows in the receiptspaymentdetails table through a
 * DbUniversal context. When asked, it also attaches the one payment-method detail (bank, voucher,
 * TPA or MB Way) that a row's ChildGuid points to. Get and GetAll map each DataRow through
 * ReceiptPaymentDetailFill, then query the child providers in a fixed order and stop at the first
 * one that finds a record. Save sends new rows to Insert and others to Update, which deletes the
 * row and its children and inserts everything again. Every child provider is built on the same
 * _currentDb, and public methods log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
namespace RalnoRa.Data
{
    /// <summary>
    /// Implements IEntityProvider for ReceiptPaymentDetailBE; the parameterless GetAll and Fill of
    /// that contract throw NotSupportedException.
    /// </summary>
    public class ReceiptPaymentDetailProvider : IEntityProvider<ReceiptPaymentDetailBE>
    {
        /// <summary>
        /// Database context used by every query here and handed to each child provider these
        /// methods create.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Reads Db.CurrentDatabase once; because the field is readonly, later reassignments of
        /// Db.CurrentDatabase do not reach this instance.
        /// </summary>
        public ReceiptPaymentDetailProvider() { _currentDb = Db.CurrentDatabase; }

        /// <summary>
        /// Binds the provider to a given context, the same way this class binds its child providers
        /// to its own.
        /// </summary>
        public ReceiptPaymentDetailProvider(DbUniversal context) { _currentDb = context; }

        /// <summary>
        /// Obtém uma instância de um registro específico da entidade ReceiptPaymentDetailBE.
        /// </summary>
        public ReceiptPaymentDetailBE Get(Guid guid, bool fullData)
        {
            // The key is passed as guid.ToString(), the hyphenated "D" format, as are all Guid
            // parameters in this class.
            string q = "select Id, Guid, DocumentGuid, IdBody, PaymentTypeId, CurrencyId, CurrencyRate, NetAmount, PaymentMechanism, IsChange, ChildGuid " +
                "  from receiptspaymentdetails  " +
                "  Where Guid = @p_guid";
            try
            {
                IDbDataParameter[] param = new IDbDataParameter[1];
                param[0] = _currentDb.CreateParameter("@p_guid", guid.ToString());

                // When GetDataRow gives null, ReceiptPaymentDetailFill returns null, the null
                // check below skips the child lookups, and Get returns null.
                DataRow dr = _currentDb.GetDataRow(q, param);
                ReceiptPaymentDetailBE receiptPaymentDetail = ReceiptPaymentDetailFill(dr);

                // Child lookups run only with fullData and a non-empty ChildGuid, and each
                // provider is queried only while every earlier one has found nothing. Example:
                // bank returns null and voucher returns a record, so TPA and MB Way are never
                // queried and only VoucherPaymentDetail is set.
                if(fullData && receiptPaymentDetail != null && receiptPaymentDetail.ChildGuid != Guid.Empty) 
                {
                    //Obter parameetros do meio de pagamento.
                    PaymentBankDetail paymentBankDetail = (new PaymentBankDetailsProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                    if(paymentBankDetail != null)
                        receiptPaymentDetail.PaymentBankDetail = paymentBankDetail;

                    if (receiptPaymentDetail.PaymentBankDetail == null)
                    {
                        //Obter parameetros do meio de pagamento.
                        VoucherPaymentDetail voucherPaymentDetail = (new VoucherPaymentDetailProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                        if (voucherPaymentDetail != null)
                            receiptPaymentDetail.VoucherPaymentDetail = voucherPaymentDetail;
                    }
                    if (receiptPaymentDetail.PaymentBankDetail == null && receiptPaymentDetail.VoucherPaymentDetail == null)
                    {
                        //Obter parameetros do meio de pagamento.
                        TPAPaymentDetail tpaPaymentDetail = (new TPAPaymentDetailProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                        if (tpaPaymentDetail != null)
                            receiptPaymentDetail.TPAPaymentDetail = tpaPaymentDetail;
                    }
                    // MB Way is the last provider queried; if it also finds nothing, all four
                    // child properties stay unassigned.
                    if (receiptPaymentDetail.PaymentBankDetail == null && receiptPaymentDetail.VoucherPaymentDetail == null && receiptPaymentDetail.TPAPaymentDetail == null)
                    {
                        //Obter parameetros do meio de pagamento.
                        PaymentMBWayDetail paymentMBWayDetail = (new PaymentMBWayDetailsProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                        if (paymentMBWayDetail != null)
                            receiptPaymentDetail.PaymentMBWayDetail = paymentMBWayDetail;
                    }
                }
                return receiptPaymentDetail;
            }
            catch (Exception ex)
            {
                // Logs first, then uses a bare throw so the original stack trace is kept.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps one row to a new entity, or returns null for a null row.
        /// </summary>
        private ReceiptPaymentDetailBE ReceiptPaymentDetailFill(DataRow dr)
        {
            if (dr != null)
            {
                ReceiptPaymentDetailBE receiptPaymentDetail = new ReceiptPaymentDetailBE();

                // Id, Guid, DocumentGuid, PaymentMechanism, IsChange and ChildGuid stay at the
                // entity's defaults when the column is null. The four numeric columns below are
                // set to 0 explicitly instead.
                if (!dr.IsNull("Id"))
                    receiptPaymentDetail.Id = Convert.ToInt32(dr["Id"].ToString());

                if (!dr.IsNull("Guid"))
                    receiptPaymentDetail.Guid = new Guid(dr["Guid"].ToString());

                if (!dr.IsNull("DocumentGuid"))
                    receiptPaymentDetail.DocumentGuid = new Guid(dr["DocumentGuid"].ToString());

                if (!dr.IsNull("IdBody"))
                    receiptPaymentDetail.IdBody = Convert.ToInt32(dr["IdBody"].ToString());
                else
                    receiptPaymentDetail.IdBody = 0;

                if (!dr.IsNull("PaymentTypeId"))
                    receiptPaymentDetail.PaymentTypeId = Convert.ToInt32(dr["PaymentTypeId"].ToString());
                else
                    receiptPaymentDetail.PaymentTypeId = 0;

                if (!dr.IsNull("CurrencyId"))
                    receiptPaymentDetail.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                else
                    receiptPaymentDetail.CurrencyId = 0;

                if (!dr.IsNull("CurrencyRate"))
                    receiptPaymentDetail.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                else
                    receiptPaymentDetail.CurrencyRate = 0M;

                if (!dr.IsNull("NetAmount"))
                    receiptPaymentDetail.NetAmount = StringUtils.StringToDecimal(dr["NetAmount"].ToString());
                else
                    receiptPaymentDetail.NetAmount = 0M;

                if (!dr.IsNull("PaymentMechanism"))
                    receiptPaymentDetail.PaymentMechanism = dr["PaymentMechanism"].ToString();

                if (!dr.IsNull("IsChange"))
                    receiptPaymentDetail.IsChange = DbUtil.GetBoolean(_currentDb.DbType, dr["IsChange"]);

                if (!dr.IsNull("ChildGuid"))
                    receiptPaymentDetail.ChildGuid = new Guid(dr["ChildGuid"].ToString());



                return receiptPaymentDetail;
            }
            else
                return null;
        }

        /// <summary>
        /// Obtém todos os registros.
        /// </summary>
        public List<ReceiptPaymentDetailBE> GetAll(ReceiptHeaderBE header, bool fullData)
        {
            // header must not be null: its Guid is read below, before the try, so a null header
            // throws without being logged.
            IDbDataParameter[] param = new IDbDataParameter[1];
            List<ReceiptPaymentDetailBE> all = new List<ReceiptPaymentDetailBE>();

            DataTable dataTable = null;
            // Selects every payment line of one receipt, matched by DocumentGuid; with no ORDER
            // BY, the list follows the order the database returns.
            string q = "select Id, Guid, DocumentGuid, IdBody, PaymentTypeId, CurrencyId, CurrencyRate, NetAmount as NetAmount, PaymentMechanism, IsChange, ChildGuid " +
                "  from ReceiptsPaymentDetails " +
                "  where DocumentGuid = @p_guid;";

            param[0] = _currentDb.CreateParameter("@p_guid", header.Guid.ToString());

            try
            {
                dataTable = _currentDb.GetDataTable(q, param);

                // A null table or zero rows yields an empty list, never null.
                if (dataTable != null)
                {
                    DataRow row;
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        row = dataTable.Rows[i];
                        ReceiptPaymentDetailBE receiptPaymentDetail = ReceiptPaymentDetailFill(row);

                        // Table rows are never null, so Fill always returns an entity here and
                        // ChildGuid is read without a check. Child providers are queried in the
                        // same order as in Get.
                        if (fullData && receiptPaymentDetail.ChildGuid != Guid.Empty)
                        {
                            //Obter parameetros do meio de pagamento.
                            PaymentBankDetail paymentBankDetail = (new PaymentBankDetailsProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                            if (paymentBankDetail != null)
                                receiptPaymentDetail.PaymentBankDetail = paymentBankDetail;

                            if (receiptPaymentDetail.PaymentBankDetail == null)
                            {
                                //Obter parameetros do meio de pagamento.
                                VoucherPaymentDetail voucherPaymentDetail = (new VoucherPaymentDetailProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                                if (voucherPaymentDetail != null)
                                    receiptPaymentDetail.VoucherPaymentDetail = voucherPaymentDetail;
                            }
                            if (receiptPaymentDetail.PaymentBankDetail == null && receiptPaymentDetail.VoucherPaymentDetail == null)
                            {
                                //Obter parameetros do meio de pagamento.
                                TPAPaymentDetail tpaPaymentDetail = (new TPAPaymentDetailProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                                if (tpaPaymentDetail != null)
                                    receiptPaymentDetail.TPAPaymentDetail = tpaPaymentDetail;
                            }
                            if (receiptPaymentDetail.PaymentBankDetail == null && receiptPaymentDetail.VoucherPaymentDetail == null && receiptPaymentDetail.TPAPaymentDetail == null)
                            {
                                //Obter parameetros do meio de pagamento.
                                PaymentMBWayDetail paymentMBWayDetail = (new PaymentMBWayDetailsProvider(_currentDb)).Get(receiptPaymentDetail.ChildGuid);
                                if (paymentMBWayDetail != null)
                                    receiptPaymentDetail.PaymentMBWayDetail = paymentMBWayDetail;
                            }
                        }

                        all.Add(receiptPaymentDetail);
                    }
                }

                return all;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Apaga um registro.
        /// </summary>
        public bool Delete(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            IDbDataParameter[] param = new IDbDataParameter[1];
            
            // Matches on Guid only; the Id property plays no part in the delete.
            string commandDelete = "delete from receiptspaymentdetails  " +
                    "  Where Guid = @p_guid;";
            try
            {
                param[0] = _currentDb.CreateParameter("@p_guid", receiptPaymentDetail.Guid.ToString());

                // The row is deleted before its children, so an exception from a child provider
                // arrives after this command has already run.
                _currentDb.ExecuteCommand(commandDelete, param);

                // The bank, voucher and MB Way details are removed along with the row. A TPA
                // detail is left untouched here.
                if(receiptPaymentDetail.PaymentBankDetail != null)
                {
                    // Each child is deleted only when the entity in memory carries it, so the
                    // caller's object must have been loaded with fullData for those children to be
                    // removed.
                    PaymentBankDetailsProvider paymentBankDetailsProvider = new PaymentBankDetailsProvider(_currentDb);
                    paymentBankDetailsProvider.Delete(receiptPaymentDetail.PaymentBankDetail);
                }

                if (receiptPaymentDetail.VoucherPaymentDetail != null)
                    (new VoucherPaymentDetailProvider(_currentDb)).Delete(receiptPaymentDetail.VoucherPaymentDetail);

                if (receiptPaymentDetail.PaymentMBWayDetail != null)
                    (new PaymentMBWayDetailsProvider(_currentDb)).Delete(receiptPaymentDetail.PaymentMBWayDetail);

                // Returns true whenever no exception occurs; failures reach the caller as rethrown
                // exceptions, never as false.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Responsável por salvar a alteração.
        /// </summary>
        public bool Save(ReceiptPaymentDetailBE receiptPaymentDetail, bool isNew)
        {
            try
            {
                // isNew chooses Insert or Update; Update in turn calls back into Save with isNew
                // true.
                if (isNew)
                    Insert(receiptPaymentDetail);
                else
                    Update(receiptPaymentDetail);

                return true;
            }
            catch (Exception ex)
            {
                // An exception from Insert is logged there and again here, because each level logs
                // and rethrows.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Realiza a inserção de um novo registro.
        /// </summary>
        private bool Insert(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            // Ten parameters, one per column in the list below; Id is absent from that list.
            IDbDataParameter[] param = new IDbDataParameter[10];

            string commandInsert = "insert into receiptspaymentdetails " +
                    "  (" +
                    "  IdBody, PaymentTypeId, CurrencyId, CurrencyRate, NetAmount, PaymentMechanism, IsChange, ChildGuid, Guid, DocumentGuid" +
                    "  ) " +
                    "  values (" +
                    "  @p_idBody, @p_paymentTypeId, @p_currencyId, @p_currencyRate, @p_netAmount, @p_paymentMechanism, @p_isChange, @p_childGuid, @p_guid, @p_documentGuid" +
                    "  )";
            try
            {
                param[0] = _currentDb.CreateParameter("@p_idBody", receiptPaymentDetail.IdBody);
                param[1] = _currentDb.CreateParameter("@p_paymentTypeId", receiptPaymentDetail.PaymentTypeId);
                param[2] = _currentDb.CreateParameter("@p_currencyId", receiptPaymentDetail.CurrencyId);
                param[3] = _currentDb.CreateParameter("@p_currencyRate", receiptPaymentDetail.CurrencyRate);
                param[4] = _currentDb.CreateParameter("@p_netAmount", receiptPaymentDetail.NetAmount);
                param[5] = _currentDb.CreateParameter("@p_paymentMechanism", receiptPaymentDetail.PaymentMechanism);
                param[6] = _currentDb.CreateParameter("@p_childGuid", receiptPaymentDetail.ChildGuid.ToString());
                param[7] = _currentDb.CreateParameter("@p_isChange", receiptPaymentDetail.IsChange);
                param[8] = _currentDb.CreateParameter("@p_guid", receiptPaymentDetail.Guid.ToString());
                param[9] = _currentDb.CreateParameter("@p_documentGuid", receiptPaymentDetail.DocumentGuid.ToString());

                // The row is inserted first, then its children.
                _currentDb.ExecuteCommand(commandInsert, param);

                // A child is written only when it is present and its own Guid is non-empty, and it
                // is always written as new (isNew true).
                if(receiptPaymentDetail.PaymentBankDetail != null && receiptPaymentDetail.PaymentBankDetail.Guid != Guid.Empty)
                {
                    PaymentBankDetailsProvider paymentBankDetailsProvider = new PaymentBankDetailsProvider(_currentDb);

                    paymentBankDetailsProvider.Save(receiptPaymentDetail.PaymentBankDetail, true);
                }

                if (receiptPaymentDetail.VoucherPaymentDetail != null && receiptPaymentDetail.VoucherPaymentDetail.Guid != Guid.Empty)
                {
                    VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);

                    voucherPaymentDetailProvider.Save(receiptPaymentDetail.VoucherPaymentDetail, true);

                    // After the voucher payment detail is inserted, its attached Voucher is saved
                    // with isNew false.
                    if(receiptPaymentDetail.VoucherPaymentDetail.Voucher != null)
                    {
                        VoucherProvider voucherProvider = new VoucherProvider(_currentDb);
                        voucherProvider.Save(receiptPaymentDetail.VoucherPaymentDetail.Voucher, false);
                    }
                }

                if (receiptPaymentDetail.PaymentMBWayDetail != null && receiptPaymentDetail.PaymentMBWayDetail.Guid != Guid.Empty)
                {
                    // Copies this row's DocumentGuid into the MB Way detail before saving it; the
                    // caller's object is changed as well.
                    receiptPaymentDetail.PaymentMBWayDetail.DocumentGuid = receiptPaymentDetail.DocumentGuid;
                    PaymentMBWayDetailsProvider paymentBankDetailsProvider = new PaymentMBWayDetailsProvider(_currentDb);

                    paymentBankDetailsProvider.Save(receiptPaymentDetail.PaymentMBWayDetail, true);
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
        /// Executa a alteração do registro.
        /// </summary>
        private bool Update(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            // An update is a delete followed by a fresh insert. The row and any attached bank,
            // voucher or MB Way detail are removed, then the row and every child detail with a non-empty Guid are
            // written again as new. Id is not in the insert column list, so Insert never writes
            // it. Save runs only if Delete returned true, and Delete otherwise throws.
            return Delete(receiptPaymentDetail) && Save(receiptPaymentDetail, true);
        }

        /// <summary>
        /// Accepts a Guid as text. Unparseable input returns null instead of throwing, and a parsed
        /// id always loads with fullData.
        /// </summary>
        public ReceiptPaymentDetailBE Get(string id)
        {
            System.Guid guid;
            return System.Guid.TryParse(id, out guid) ? Get(guid, true) : null;
        }

        public List<ReceiptPaymentDetailBE> GetAll()
        {
            // The parameterless listing is not offered; callers list rows through GetAll(header,
            // fullData).
            throw new System.NotSupportedException();
        }

        public void Fill(ReceiptPaymentDetailBE Entity)
        {
            // Not offered; row mapping is done internally by ReceiptPaymentDetailFill.
            throw new System.NotSupportedException();
        }
    }
}
