/*
 * Reads, writes and deletes receipt payment detail rows in the receiptspaymentdetails table, and
 * keeps the linked bank or voucher detail records and a voucher's spent value in step with them.
 * Get and GetAll turn each row into an entity through ReceiptPaymentDetailFill. When full data is
 * asked for, they attach a bank detail found by ChildGuid or, failing that, a voucher detail. Save
 * sends new entities to Insert and existing ones to Update, which deletes and then reinserts. The
 * public methods log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class ReceiptPaymentDetailProvider : IEntityProvider<ReceiptPaymentDetailBE>
    {
        /// <summary>
        /// Database handle used for every query here. GetAll, Delete, Insert and Update also pass
        /// it on to the child providers they create.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Takes whatever Db.CurrentDatabase holds at construction. If it is reassigned later, this
        /// instance keeps the earlier handle.
        /// </summary>
        public ReceiptPaymentDetailProvider()
		{
            _currentDb = Db.CurrentDatabase;
		}

        /// <summary>
        /// Lets a caller share one handle, so this provider and the child providers it creates work
        /// against the same context.
        /// </summary>
        public ReceiptPaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider Members

        /// <summary>
        /// If the lookup yields no row, ReceiptPaymentDetailFill receives null and Get returns null
        /// without touching any child provider.
        /// </summary>
        public ReceiptPaymentDetailBE Get(Guid guid, bool fullData)
        {
            DbParameter[] p_arrParam = new DbParameter[1];
            DataRow dRow;
            ReceiptPaymentDetailBE Entity;
            string sqlCommand = "select Id, Guid, DocumentGuid, IdBody, PaymentTypeId, CurrencyId, CurrencyRate, NetAmount, PaymentMechanism, IsChange, ChildGuid " +
                "  from receiptspaymentdetails " +
                "  Where Guid = @p_guid";

            try
            {
                // The Guid is bound in its string form, the same form Insert writes into the Guid
                // column.
                p_arrParam[0] = _currentDb.CreateParameter("@p_guid", guid.ToString());
                dRow = _currentDb.GetDataRow(sqlCommand, p_arrParam);
                Entity = ReceiptPaymentDetailFill(dRow);

                if (fullData && Entity != null)
                {
                    // The bank detail is tried first, and the voucher lookup runs only when it is
                    // null. Here both child providers are built with their default constructors
                    // rather than with _currentDb.
                    PaymentBankDetail paymentBankDetail = new PaymentBankDetailsProvider().Get(Entity.ChildGuid);

                    if (paymentBankDetail != null)
                    {
                        Entity.PaymentBankDetail = paymentBankDetail;
                    }
                    else
                    {
                        VoucherPaymentDetail voucherPaymentDetail = new VoucherPaymentDetailProvider().Get(Entity.ChildGuid);

                        if (voucherPaymentDetail != null)
                        {
                            Entity.VoucherPaymentDetail = voucherPaymentDetail;
                        }
                    }
                }

                return Entity;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps one row to an entity, or returns null for a null row. A NULL in IdBody,
        /// PaymentTypeId, CurrencyId, CurrencyRate or NetAmount is set to 0. A NULL in any other
        /// column leaves that property at the entity's initial value.
        /// </summary>
        private ReceiptPaymentDetailBE ReceiptPaymentDetailFill(DataRow dr)
        {
            if (dr != null)
            {
                ReceiptPaymentDetailBE Entity = new ReceiptPaymentDetailBE();

                if (!dr.IsNull("Id"))
                {
                    // Values go through their text form before parsing. A stored 42 becomes "42"
                    // and then 42.
                    Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                }

                if (!dr.IsNull("Guid"))
                {
                    Entity.Guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("DocumentGuid"))
                {
                    Entity.DocumentGuid = new Guid(dr["DocumentGuid"].ToString());
                }

                if (!dr.IsNull("IdBody"))
                {
                    Entity.IdBody = Convert.ToInt32(dr["IdBody"].ToString());
                }
                else
                {
                    Entity.IdBody = 0;
                }

                if (!dr.IsNull("PaymentTypeId"))
                {
                    Entity.PaymentTypeId = Convert.ToInt32(dr["PaymentTypeId"].ToString());
                }
                else
                {
                    Entity.PaymentTypeId = 0;
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    Entity.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }
                else
                {
                    Entity.CurrencyId = 0;
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    // Decimal columns are parsed from text by StringUtils.StringToDecimal rather
                    // than cast from the row value.
                    Entity.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                }
                else
                {
                    Entity.CurrencyRate = 0;
                }

                if (!dr.IsNull("NetAmount"))
                {
                    Entity.NetAmount = StringUtils.StringToDecimal(dr["NetAmount"].ToString());
                }
                else
                {
                    Entity.NetAmount = 0;
                }

                if (!dr.IsNull("PaymentMechanism"))
                {
                    Entity.PaymentMechanism = dr["PaymentMechanism"].ToString();
                }

                if (!dr.IsNull("IsChange"))
                {
                    // The boolean conversion is handed the database type, so how IsChange is read
                    // depends on _currentDb.DbType.
                    Entity.IsChange = DbUtil.GetBoolean(_currentDb.DbType, dr["IsChange"]);
                }

                if (!dr.IsNull("ChildGuid"))
                {
                    Entity.ChildGuid = new Guid(dr["ChildGuid"].ToString());
                }

                return Entity;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Loads every payment detail whose DocumentGuid matches the header's Guid. With no
        /// matching rows, or a null table, the result is an empty list. A null header throws at the
        /// parameter step; the exception is logged and rethrown.
        /// </summary>
        public List<ReceiptPaymentDetailBE> GetAll(ReceiptHeaderBE header, bool fullData)
        {
            DbParameter[] p_arrParam = new DbParameter[1];
            List<ReceiptPaymentDetailBE> lstResult = new List<ReceiptPaymentDetailBE>();
            DataTable dt;
            DataRow dRow;

            // The query has no ORDER BY, so the list order is whatever the database returns.
            string sqlCommand = "select Id, Guid, DocumentGuid, IdBody, PaymentTypeId, CurrencyId, CurrencyRate, NetAmount as NetAmount, PaymentMechanism, " +
            "   IsChange, ChildGuid " +
            "  from ReceiptsPaymentDetails " +
            "  where DocumentGuid = @p_guid;";

            try
            {
                p_arrParam[0] = _currentDb.CreateParameter("@p_guid", header.Guid.ToString());
                dt = _currentDb.GetDataTable(sqlCommand, p_arrParam);

                //Carregar Lista
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dRow = dt.Rows[i];
                        // The row here is never null, so Fill always returns an entity and the
                        // child lookups below can read its ChildGuid.
                        ReceiptPaymentDetailBE Entity = ReceiptPaymentDetailFill(dRow);

                        if (fullData)
                        {
                            // Same bank-then-voucher order as Get, but the child providers share
                            // this provider's handle.
                            PaymentBankDetail paymentBankDetail = new PaymentBankDetailsProvider(_currentDb).Get(Entity.ChildGuid);

                            if (paymentBankDetail != null)
                            {
                                Entity.PaymentBankDetail = paymentBankDetail;
                            }
                            else
                            {
                                VoucherPaymentDetail voucherPaymentDetail = new VoucherPaymentDetailProvider(_currentDb).Get(Entity.ChildGuid);

                                if (voucherPaymentDetail != null)
                                {
                                    Entity.VoucherPaymentDetail = voucherPaymentDetail;
                                }
                            }
                        }

                        lstResult.Add(Entity);
                    }
                }
                return lstResult;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes by Guid and returns true whenever no exception occurs, even if no row matched.
        /// Child rows are deleted only when they are attached to the passed entity. An entity
        /// loaded without full data therefore leaves its bank or voucher rows in place.
        /// </summary>
        public bool Delete(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            DbParameter[] p_arrParam = new DbParameter[1];
            string sqlCommand = "delete from receiptspaymentdetails " +
            "  Where Guid = @p_guid;";

            try
            {
                p_arrParam[0] = _currentDb.CreateParameter("@p_guid", receiptPaymentDetail.Guid.ToString());
                // The payment row is removed before its bank detail. A failure deleting the bank
                // detail leaves the payment row already gone. A voucher detail is deleted too and
                // its amount is taken back off the voucher's spent value.
                _currentDb.ExecuteCommand(sqlCommand, p_arrParam);

                // Unlike the voucher branch below, a bank detail is deleted without checking for
                // an empty Guid.
                if (receiptPaymentDetail.PaymentBankDetail != null)
                {
                    new PaymentBankDetailsProvider(_currentDb).Delete(receiptPaymentDetail.PaymentBankDetail);
                }

                if (receiptPaymentDetail.VoucherPaymentDetail != null &&
                    receiptPaymentDetail.VoucherPaymentDetail.Guid != Guid.Empty)
                {
                    new VoucherPaymentDetailProvider(_currentDb).Delete(receiptPaymentDetail.VoucherPaymentDetail);

                    if (receiptPaymentDetail.VoucherPaymentDetail.Voucher != null)
                    {
                        // Example: SpentValue 100 and Amount 30 give 70. The voucher is then saved
                        // as an existing record, because isNew is false.
                        receiptPaymentDetail.VoucherPaymentDetail.Voucher.SpentValue = receiptPaymentDetail.VoucherPaymentDetail.Voucher.SpentValue - receiptPaymentDetail.VoucherPaymentDetail.Amount;
                        new VoucherProvider(_currentDb).Save(receiptPaymentDetail.VoucherPaymentDetail.Voucher, false);
                    }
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
        /// isNew true goes to Insert, false goes to Update. The return values of Insert and Update
        /// are ignored, so Save returns true unless an exception was thrown.
        /// </summary>
        public bool Save(ReceiptPaymentDetailBE receiptPaymentDetail, bool isNew)
        {
            try
            {
                if (isNew) { Insert(receiptPaymentDetail); }
                else { Update(receiptPaymentDetail); }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private bool Insert(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            // One named parameter for each of the ten inserted columns. Id is not in the list, so
            // its value is left to the database.
            DbParameter[] p_arrParam = new DbParameter[10];
            string sqlCommand = "insert into receiptspaymentdetails " +
            "  ( " +
            "  IdBody, " +
            "  PaymentTypeId, " +
            "  CurrencyId, " +
            "  CurrencyRate, " +
            "  NetAmount, " +
            "  PaymentMechanism, " +
            "  IsChange, " +
            "  ChildGuid, " +
            "  Guid, " +
            "  DocumentGuid " +
            "  ) " +
            "  values " +
            "  ( " +
            "  @p_IdBody, " +
            "  @p_PaymentTypeId, " +
            "  @p_CurrencyId, " +
            "  @p_CurrencyRate, " +
            "  @p_NetAmount, " +
            "  @p_paymentMechanism, " +
            "  @p_isChange, " +
            "  @p_childGuid, " +
            "  @p_guid, " +
            "  @p_documentGuid " +
            "  )";

            try
            {
                p_arrParam[0] = _currentDb.CreateParameter("@p_IdBody", receiptPaymentDetail.IdBody);
                p_arrParam[1] = _currentDb.CreateParameter("@p_PaymentTypeId", receiptPaymentDetail.PaymentTypeId);
                p_arrParam[2] = _currentDb.CreateParameter("@p_CurrencyId", receiptPaymentDetail.CurrencyId);
                p_arrParam[3] = _currentDb.CreateParameter("@p_CurrencyRate", receiptPaymentDetail.CurrencyRate);
                p_arrParam[4] = _currentDb.CreateParameter("@p_NetAmount", receiptPaymentDetail.NetAmount);
                p_arrParam[5] = _currentDb.CreateParameter("@p_paymentMechanism", receiptPaymentDetail.PaymentMechanism);
                // Guids are written as strings, matching the string parameters used by the lookups
                // and deletes.
                p_arrParam[6] = _currentDb.CreateParameter("@p_childGuid", receiptPaymentDetail.ChildGuid.ToString());
                p_arrParam[7] = _currentDb.CreateParameter("@p_isChange", receiptPaymentDetail.IsChange);
                p_arrParam[8] = _currentDb.CreateParameter("@p_guid", receiptPaymentDetail.Guid.ToString());
                p_arrParam[9] = _currentDb.CreateParameter("@p_documentGuid", receiptPaymentDetail.DocumentGuid.ToString());

                _currentDb.ExecuteCommand(sqlCommand, p_arrParam);

                // A bank detail is saved only when one is attached and its Guid is non-empty. It
                // is always saved as new, which fits Update deleting it first.
                if (receiptPaymentDetail.PaymentBankDetail != null &&
                    receiptPaymentDetail.PaymentBankDetail.Guid != Guid.Empty)
                {
                    new PaymentBankDetailsProvider(_currentDb).Save(receiptPaymentDetail.PaymentBankDetail, true);
                }

                if (receiptPaymentDetail.VoucherPaymentDetail != null &&
                    receiptPaymentDetail.VoucherPaymentDetail.Guid != Guid.Empty)
                {
                    VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                    voucherPaymentDetailProvider.Save(receiptPaymentDetail.VoucherPaymentDetail, true);

                    if (receiptPaymentDetail.VoucherPaymentDetail.Voucher != null)
                    {
                        // Reverses the subtraction in Delete. Spent value 70 plus Amount 30 gives
                        // 100, so an Update leaves the voucher total where it was.
                        receiptPaymentDetail.VoucherPaymentDetail.Voucher.SpentValue = receiptPaymentDetail.VoucherPaymentDetail.Voucher.SpentValue + receiptPaymentDetail.VoucherPaymentDetail.Amount;

                        VoucherProvider voucherProvider = new VoucherProvider(_currentDb);
                        voucherProvider.Save(receiptPaymentDetail.VoucherPaymentDetail.Voucher, false);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // No logging here. The exception reaches Save, which logs it once.
                throw;
            }
        }

        /// <summary>
        /// A failure inside Delete is logged by Delete and then logged again by the outer Save, so
        /// the same error can appear twice in the log.
        /// </summary>
        private bool Update(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            try
            {
                // Update is a delete followed by a fresh insert under the same Guid. Delete
                // removes the bank and voucher detail rows too, and Insert writes them again. The
                // voucher's spent value is reduced by Delete and raised again by Insert.
                if (Delete(receiptPaymentDetail))
                {
                    // Reinsertion goes through Save with isNew true, which takes the Insert path
                    // for the row and its attached child details.
                    return Save(receiptPaymentDetail, true);
                }

                return false;
            }

            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion
    }
}
