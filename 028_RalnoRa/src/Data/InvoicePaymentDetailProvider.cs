/*
 * Reads and writes rows of the InvoicePaymentDetails table and maps them to and from
 * InvoicePaymentDetailsBE. Each row is a payment line tied to a document by its invoice number,
 * series id and document type id. All SQL runs through the one DbUniversal held in _currentDb,
 * which is chosen at construction. The IsChange column is cast to an int in selects and turned
 * back into a bool according to the database type. Save sends each entity to the private Insert or
 * Update according to the caller's isNew flag. The two list methods build one multi-statement
 * batch with numbered parameters and send it in a single ExecuteCommand call, and
 * DeleteAllForDocument also clears the bank and voucher payment rows of the same document in one
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Extensions;

namespace RalnoRa.Data
{
    /// <summary>
    /// Errors are logged with Log.Write and then rethrown, with two exceptions: GetAllForDocument
    /// returns null and UpdateInvoiceDetailsHeadersList returns -1. The private Insert and Update
    /// rethrow without logging and leave the logging to Save.
    /// </summary>
    public class InvoicePaymentDetailProvider : IEntityProvider<InvoicePaymentDetailsBE>
    {
        /// <summary>
        /// Connection wrapper used for every query and command. Its DbType also decides how
        /// IsChange is cast in selects and how it is converted back to a bool.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to the process-wide Db.CurrentDatabase.
        /// </summary>
        public InvoicePaymentDetailProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Binds to a DbUniversal that the caller supplies, so the provider works against that
        /// connection instead of Db.CurrentDatabase.
        /// </summary>
        public InvoicePaymentDetailProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        #region IEntityProvider Members

        /// <summary>
        /// Parses the key as an int and delegates to Get(int). A key of "12" loads row 12, while
        /// "abc" or an empty string returns null without running any query.
        /// </summary>
        public InvoicePaymentDetailsBE Get(string KeyId)
        {
            int invoicePaymentDetailId = 0;

            if (Int32.TryParse(KeyId, out invoicePaymentDetailId))
            {
                return this.Get(invoicePaymentDetailId);
            }

            return null;
        }

        /// <summary>
        /// Loads one row by Id with a parameterized select and returns null when GetDataRow yields
        /// no row. Each column is copied only when it is not DBNull, so a null column leaves the
        /// entity's default value, except IsChange, which is set to false explicitly. Failures are
        /// logged and rethrown.
        /// </summary>
        public InvoicePaymentDetailsBE Get(int invoicePaymentDetailId)
        {
            InvoicePaymentDetailsBE ipdBE;
            DataRow result;
            DbParameter[] parameters = new DbParameter[1];
            // IsChange is wrapped by DbUtil.CastToInt with a default of 0 so that the same select
            // text serves every DbType. The value is read back through DbUtil.GetBoolean with the
            // same DbType.
            string sql = @"Select 
		Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, 
            " + DbUtil.CastToInt(this._currentDb.DbType, "IsChange", 0) + @" as IsChange, TipValue, ChildGuid 
	From InvoicePaymentDetails
	Where
		Id = @p_id;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", invoicePaymentDetailId);
                result = this._currentDb.GetDataRow(sql, parameters);

                if (result != null)
                {
                    ipdBE = new InvoicePaymentDetailsBE();

                    if (!result.IsNull("Id"))
                    {
                        // Integer columns are converted from their text form with ToString and
                        // Convert.ToInt32, not from the boxed value.
                        ipdBE.Id = Convert.ToInt32(result["Id"].ToString());
                    }

                    if (!result.IsNull("InvoiceNumber"))
                    {
                        ipdBE.InvoiceNumber = Convert.ToInt32(result["InvoiceNumber"].ToString());
                    }

                    if (!result.IsNull("SerieId"))
                    {
                        ipdBE.SerieId = Convert.ToInt32(result["SerieId"].ToString());
                    }

                    if (!result.IsNull("DocumentTypeId"))
                    {
                        ipdBE.DocumentTypeId = Convert.ToInt32(result["DocumentTypeId"].ToString());
                    }

                    if (!result.IsNull("CurrencyId"))
                    {
                        ipdBE.CurrencyId = Convert.ToInt32(result["CurrencyId"].ToString());
                    }

                    if (!result.IsNull("CurrencyRate"))
                    {
                        // Decimal columns are parsed from their text with
                        // StringUtils.StringToDecimal rather than converted directly.
                        ipdBE.CurrencyRate = StringUtils.StringToDecimal(result["CurrencyRate"].ToString());
                    }

                    if (!result.IsNull("PaymentTypeId"))
                    {
                        ipdBE.PaymentTypeId = Convert.ToInt32(result["PaymentTypeId"].ToString());
                    }

                    if (!result.IsNull("Total"))
                    {
                        ipdBE.Total = StringUtils.StringToDecimal(result["Total"].ToString());
                    }

                    if (!result.IsNull("PaymentMechanism"))
                    {
                        ipdBE.PaymentMechanism = result["PaymentMechanism"].ToString();
                    }

                    if (!result.IsNull("IsChange"))
                    {
                        ipdBE.IsChange = DbUtil.GetBoolean(this._currentDb.DbType, result["IsChange"]);
                    }
                    else
                    {
                        ipdBE.IsChange = false;
                    }

                    if (!result.IsNull("TipValue"))
                    {
                        ipdBE.TipValue = StringUtils.StringToDecimal(result["TipValue"].ToString());
                    }

                    // As in GetAllForDocument, an empty string in ChildGuid maps to Guid.Empty
                    // instead of making the Guid constructor throw.
                    if (!result.IsNull("ChildGuid"))
                    {
                        ipdBE.ChildGuid = string.IsNullOrEmpty(result["ChildGuid"].ToString()) ? Guid.Empty : new Guid(result["ChildGuid"].ToString());
                    }

                    return ipdBE;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loading every payment line is not offered and throws NotSupportedException. Callers use
        /// GetAllForDocument to get the lines of one document.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the payment lines of one document in ascending Id order. The three keys are
        /// integers concatenated into the SQL text rather than bound as parameters. A null table
        /// gives an empty list, but any exception is logged and turned into a null return, so
        /// callers must handle both an empty list and null.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetAllForDocument(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
        {
            string sql = @"select Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, " + DbUtil.CastToInt(this._currentDb.DbType, "IsChange", 0) + " as IsChange, TipValue, ChildGuid  from InvoicePaymentDetails where InvoiceNumber = " + invoiceNumber+ " and SerieId = " + invoiceSerieId + " and DocumentTypeId = " + invoiceDocumentTypeId + " order by Id;";

            try
            {
                DataTable result = this._currentDb.GetDataTable(sql);
                List<InvoicePaymentDetailsBE> itemList = new List<InvoicePaymentDetailsBE>();

                if (result != null)
                {
                    for (int i = 0; i < result.Rows.Count; i++)
                    {
                        InvoicePaymentDetailsBE ipdBE = new InvoicePaymentDetailsBE();
                        DataRow row = result.Rows[i];

                        if (!row.IsNull("Id"))
                        {
                            // Unlike the other integer columns here and the Id in Get(int), Id is
                            // converted straight from the boxed value without going through
                            // ToString.
                            ipdBE.Id = Convert.ToInt32(row["Id"]);
                        }

                        if (!row.IsNull("InvoiceNumber"))
                        {
                            ipdBE.InvoiceNumber = Convert.ToInt32(row["InvoiceNumber"].ToString());
                        }

                        if (!row.IsNull("SerieId"))
                        {
                            ipdBE.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }

                        if (!row.IsNull("DocumentTypeId"))
                        {
                            ipdBE.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }

                        if (!row.IsNull("CurrencyId"))
                        {
                            ipdBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }

                        if (!row.IsNull("CurrencyRate"))
                        {
                            ipdBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }

                        if (!row.IsNull("PaymentTypeId"))
                        {
                            ipdBE.PaymentTypeId = Convert.ToInt32(row["PaymentTypeId"].ToString());
                        }

                        if (!row.IsNull("Total"))
                        {
                            ipdBE.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        }

                        if (!row.IsNull("PaymentMechanism"))
                        {
                            ipdBE.PaymentMechanism = row["PaymentMechanism"].ToString();
                        }

                        if (!row.IsNull("IsChange"))
                        {
                            ipdBE.IsChange = DbUtil.GetBoolean(this._currentDb.DbType, row["IsChange"]);
                        }
                        else
                        {
                            ipdBE.IsChange = false;

                        }

                        if (!row.IsNull("TipValue"))
                        {
                            ipdBE.TipValue = StringUtils.StringToDecimal(row["TipValue"].ToString());
                        }

                        // As in Get(int), a non-null but empty ChildGuid becomes Guid.Empty; any
                        // other text must parse as a Guid or the row fails and the method returns
                        // null.
                        if (!row.IsNull("ChildGuid"))
                        {
                            if (string.IsNullOrEmpty(row["ChildGuid"].ToString()))
                            {
                                ipdBE.ChildGuid = Guid.Empty;
                            }
                            else
                            {
                                ipdBE.ChildGuid = new Guid(row["ChildGuid"].ToString());
                            }
                        }

                        itemList.Add(ipdBE);
                    }

                    return itemList;
                }

                return itemList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes by Id alone and ignores every other field of the entity. Returns true whenever
        /// ExecuteCommand does not throw, including when no row matched.
        /// </summary>
        public bool Delete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            DbParameter[] parameters = new DbParameter[1];
            string sql = @"Delete from InvoicePaymentDetails
	Where
		Id = @p_id;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", invoicePaymentDetail.Id);

                this._currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes the type, series and number from the header and passes them in the overload's
        /// order, which is type, series, number.
        /// </summary>
        public int DeleteAllForDocument(DocumentHeaderBE documentHeader)
        {
            return this.DeleteAllForDocument(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number);
        }

        /// <summary>
        /// Deletes, in one batch, the payment lines, the bank payment rows and the voucher payment
        /// rows of one document. Each statement matches on number, series id and document type id,
        /// which the voucher table names DocNumber, DocSerieId and DocTypeId. The three parameters
        /// are shared by all three statements, and the returned count is whatever ExecuteCommand
        /// reports for the whole batch.
        /// </summary>
        public int DeleteAllForDocument(int documentTypeId, int serieId, int number)
        {
            DbParameter[] parameters = new DbParameter[3];

            string sql = @"delete from invoicepaymentdetails 
                            where 
                                invoicenumber = @p_number and 
                                serieid = @p_serieId and 
                                documenttypeid = @p_documentTypeId;
                          delete from paymentbankdetails
                            where
                                number = @p_number and 
                                serieid = @p_serieId and 
                                documenttypeid = @p_documentTypeId;
                          delete from voucherpaymentdetail
                            where
                                DocNumber = @p_number and 
                                DocSerieId = @p_serieId and 
                                DocTypeId = @p_documentTypeId;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_number", number);
                parameters[1] = this._currentDb.CreateParameter("@p_serieId", serieId);
                parameters[2] = this._currentDb.CreateParameter("@p_documentTypeId", documentTypeId);

                int lignesAffected = this._currentDb.ExecuteCommand(sql, parameters);

                return lignesAffected;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Calls Insert when isNew is true and otherwise Update, which matches on the entity's Id.
        /// Returns true on success, and any failure from either path is logged and rethrown.
        /// </summary>
        public bool Save(InvoicePaymentDetailsBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    this.Insert(Entity);
                }
                else
                {
                    this.Update(Entity);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Inserts a row without an Id column, so the database assigns the Id, and the entity's Id
        /// is not updated afterwards. ChildGuid is stored as its string form, which Get and
        /// GetAllForDocument parse back into a Guid.
        /// </summary>
        private void Insert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            DbParameter[] parameters = new DbParameter[12];
            string sql = @"Insert into InvoicePaymentDetails(
	InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, IsChange, TipValue, ChildGuid
)values(
	@p_invoiceNumber, @p_serieId, @p_documentTypeId, @p_currencyId, @p_currencyRate, @p_paymentTypeId, @p_total, @p_paymentMechanism, @p_isChange, @p_tipValue, @p_childGuid
);";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", invoicePaymentDetail.Id);
                parameters[1] = this._currentDb.CreateParameter("@p_invoiceNumber", invoicePaymentDetail.InvoiceNumber);
                parameters[2] = this._currentDb.CreateParameter("@p_serieId", invoicePaymentDetail.SerieId);
                parameters[3] = this._currentDb.CreateParameter("@p_documentTypeId", invoicePaymentDetail.DocumentTypeId);
                parameters[4] = this._currentDb.CreateParameter("@p_currencyId", invoicePaymentDetail.CurrencyId);
                parameters[5] = this._currentDb.CreateParameter("@p_currencyRate", invoicePaymentDetail.CurrencyRate);
                parameters[6] = this._currentDb.CreateParameter("@p_paymentTypeId", invoicePaymentDetail.PaymentTypeId);
                parameters[7] = this._currentDb.CreateParameter("@p_total", invoicePaymentDetail.Total);
                parameters[8] = this._currentDb.CreateParameter("@p_paymentMechanism", invoicePaymentDetail.PaymentMechanism);
                parameters[9] = this._currentDb.CreateParameter("@p_isChange", invoicePaymentDetail.IsChange);
                parameters[10] = this._currentDb.CreateParameter("@p_tipValue", invoicePaymentDetail.TipValue);
                parameters[11] = this._currentDb.CreateParameter("@p_childGuid", invoicePaymentDetail.ChildGuid.ToString());

                this._currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every column of the row that has the entity's Id with the entity's values,
        /// including ChildGuid. The entity's Id itself is not changed.
        /// </summary>
        private void Update(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            DbParameter[] parameters = new DbParameter[12];
            string sql = @"Update InvoicePaymentDetails
	Set 
		InvoiceNumber = @p_invoiceNumber, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, CurrencyId = @p_currencyId
		, CurrencyRate = @p_currencyRate, PaymentTypeId = @p_paymentTypeId, Total = @p_total, PaymentMechanism = @p_paymentMechanism, IsChange = @p_isChange, TipValue = @p_tipValue
        , ChildGuid = @p_childGuid 
	Where 
		Id = @p_id;";

            try
            {
                parameters[0] = this._currentDb.CreateParameter("@p_id", invoicePaymentDetail.Id);
                parameters[1] = this._currentDb.CreateParameter("@p_invoiceNumber", invoicePaymentDetail.InvoiceNumber);
                parameters[2] = this._currentDb.CreateParameter("@p_serieId", invoicePaymentDetail.SerieId);
                parameters[3] = this._currentDb.CreateParameter("@p_documentTypeId", invoicePaymentDetail.DocumentTypeId);
                parameters[4] = this._currentDb.CreateParameter("@p_currencyId", invoicePaymentDetail.CurrencyId);
                parameters[5] = this._currentDb.CreateParameter("@p_currencyRate", invoicePaymentDetail.CurrencyRate);
                parameters[6] = this._currentDb.CreateParameter("@p_paymentTypeId", invoicePaymentDetail.PaymentTypeId);
                parameters[7] = this._currentDb.CreateParameter("@p_total", invoicePaymentDetail.Total);
                parameters[8] = this._currentDb.CreateParameter("@p_paymentMechanism", invoicePaymentDetail.PaymentMechanism);
                parameters[9] = this._currentDb.CreateParameter("@p_isChange", invoicePaymentDetail.IsChange);
                parameters[10] = this._currentDb.CreateParameter("@p_tipValue", invoicePaymentDetail.TipValue);
                parameters[11] = this._currentDb.CreateParameter("@p_childGuid", invoicePaymentDetail.ChildGuid.ToString());

                this._currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int InsertInvoicePaymentDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            if (invoicePaymentDetailsList == null)
                return 0;

            if (invoicePaymentDetailsList.Count == 0)
                return 0;

            int result;
            try
            {
                string sql = string.Empty;
                List<DbParameter> parms = new List<DbParameter>();
                int i = 0;
                foreach (InvoicePaymentDetailsBE ipBE in invoicePaymentDetailsList)
                {
                    // The index suffix keeps parameter names unique across the joined statements.
                    // Without it, every statement would refer to the same names and take a single
                    // set of values.
                    sql += @"Insert into InvoicePaymentDetails(
	InvoiceNumber  
  ,SerieId  
  ,DocumentTypeId  
  ,CurrencyId  
  ,CurrencyRate  
  ,PaymentTypeId  
  ,Total  
  ,PaymentMechanism   
  ,IsChange   
  ,TipValue   
  ,ChildGuid 
)values(
	@p_invoiceNumber" + i.ToString() +
   @",  @p_serieId" + i.ToString() +
   @",  @p_documentTypeId" + i.ToString() +
   @",  @p_currencyId" + i.ToString() +
   @"   , @p_currencyRate" + i.ToString() +
   @",  @p_paymentTypeId" + i.ToString() +
   @",  @p_total" + i.ToString() +
   @",  @p_paymentMechanism" + i.ToString() +
   @",  @p_isChange" + i.ToString() +
   @",  @p_tipValue" + i.ToString() +
   @",  @p_childGuid" + i.ToString() + @" 
);";

                    parms.Add(_currentDb.CreateParameter("@p_invoiceNumber" + i.ToString(), ipBE.InvoiceNumber));
                    parms.Add(_currentDb.CreateParameter("@p_serieId" + i.ToString(), ipBE.SerieId));
                    parms.Add(_currentDb.CreateParameter("@p_documentTypeId" + i.ToString(), ipBE.DocumentTypeId));
                    parms.Add(_currentDb.CreateParameter("@p_currencyId" + i.ToString(), ipBE.CurrencyId));
                    parms.Add(_currentDb.CreateParameter("@p_currencyRate" + i.ToString(), ipBE.CurrencyRate));
                    parms.Add(_currentDb.CreateParameter("@p_paymentTypeId" + i.ToString(), ipBE.PaymentTypeId));
                    parms.Add(_currentDb.CreateParameter("@p_total" + i.ToString(), ipBE.Total));
                    parms.Add(_currentDb.CreateParameter("@p_paymentMechanism" + i.ToString(), ipBE.PaymentMechanism));
                    parms.Add(_currentDb.CreateParameter("@p_isChange" + i.ToString(), ipBE.IsChange));
                    parms.Add(_currentDb.CreateParameter("@p_tipValue" + i.ToString(), ipBE.TipValue));
                    parms.Add(_currentDb.CreateParameter("@p_childGuid" + i.ToString(), ipBE.ChildGuid.ToString()));


                    i++;
                }

                // The whole batch and all of its parameters go in one command, and the returned
                // count is whatever ExecuteCommand reports for it.
                result = _currentDb.ExecuteCommand(sql, parms.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Updates all given lines by Id in one batch built the same way as
        /// InsertInvoicePaymentDetailsHeadersList, with eleven index-suffixed parameters per item,
        /// and returns 0 for null or empty input. This batch sets every column except ChildGuid. On
        /// failure the error is logged and -1 is returned instead of being rethrown.
        /// </summary>
        public int UpdateInvoiceDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            if (invoicePaymentDetailsList == null)
                return 0;

            if (invoicePaymentDetailsList.Count == 0)
                return 0;

            int result;
            try
            {
                string sql = string.Empty;
                List<DbParameter> parms = new List<DbParameter>();
                int i = 0;
                foreach (InvoicePaymentDetailsBE ipBE in invoicePaymentDetailsList)
                {
                    // For the item at index 3 the statement ends with "Where Id = @p_id3". The tip
                    // parameter is spelled @p_tipvalue here and in the parameter created for it
                    // below, so the two names match.
                    sql += @"Update InvoicePaymentDetails Set
	InvoiceNumber = @p_invoiceNumber" + i.ToString() +
   @",  SerieId = @p_serieId" + i.ToString() +
   @",  DocumentTypeId = @p_documentTypeId" + i.ToString() +
   @",  CurrencyId = @p_currencyId" + i.ToString() +
   @"   , CurrencyRate = @p_currencyRate" + i.ToString() +
   @",  PaymentTypeId = @p_paymentTypeId" + i.ToString() +
   @",  Total = @p_total" + i.ToString() +
   @",  PaymentMechanism = @p_paymentMechanism" + i.ToString() +
   @",  IsChange = @p_isChange" + i.ToString() +
   @",  TipValue = @p_tipvalue" + i.ToString() +
   @" Where Id = @p_id" + i.ToString() + ";";

                    parms.Add(_currentDb.CreateParameter("@p_invoiceNumber" + i.ToString(), ipBE.InvoiceNumber));
                    parms.Add(_currentDb.CreateParameter("@p_serieId" + i.ToString(), ipBE.SerieId));
                    parms.Add(_currentDb.CreateParameter("@p_documentTypeId" + i.ToString(), ipBE.DocumentTypeId));
                    parms.Add(_currentDb.CreateParameter("@p_currencyId" + i.ToString(), ipBE.CurrencyId));
                    parms.Add(_currentDb.CreateParameter("@p_currencyRate" + i.ToString(), ipBE.CurrencyRate));
                    parms.Add(_currentDb.CreateParameter("@p_paymentTypeId" + i.ToString(), ipBE.PaymentTypeId));
                    parms.Add(_currentDb.CreateParameter("@p_total" + i.ToString(), ipBE.Total));
                    parms.Add(_currentDb.CreateParameter("@p_paymentMechanism" + i.ToString(), ipBE.PaymentMechanism));
                    parms.Add(_currentDb.CreateParameter("@p_isChange" + i.ToString(), ipBE.IsChange));
                    parms.Add(_currentDb.CreateParameter("@p_tipvalue" + i.ToString(), ipBE.TipValue));
                    parms.Add(_currentDb.CreateParameter("@p_id" + i.ToString(), ipBE.Id));

                    i++;
                }

                result = _currentDb.ExecuteCommand(sql, parms.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = -1;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Does nothing and leaves the entity passed in unchanged.
        /// </summary>
        public void Fill(InvoicePaymentDetailsBE Entity)
        {
        }
    }
}
