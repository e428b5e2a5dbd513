/*
 * Maps a document's payment lines to the InvoicePaymentDetails table, keyed by Id and grouped by
 * invoice number, series and document type. Get, Save, Insert and Update handle one line at a
 * time, share one parameter set from GetParameters and share the row mapper GetFromDataRow. The
 * batch methods build one statement per line with numbered parameters and send them all in a
 * single ExecuteCommand call. DeleteAllForDocument clears a document's payment, bank and voucher
 * detail rows together and, on MySQL, first returns voucher amounts. Most failures are logged and
 * rethrown, but GetAllForDocument and UpdateInvoiceDetailsHeadersList log and then return null or
 * -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class InvoicePaymentDetailProvider : IEntityProvider<InvoicePaymentDetailsBE>, IEntityProvider<InvoicePaymentDetailsBE, string>
    {
        /// <summary>
        /// Connection for all statements, fixed at construction: either passed in or taken from
        /// Db.CurrentDatabase.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public InvoicePaymentDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public InvoicePaymentDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The key must be integer text. "12" loads Id 12, while "abc" returns null without
        /// touching the database.
        /// </summary>
        public InvoicePaymentDetailsBE Get(string KeyId)
        {
            int invoicePaymentDetailId;
            if (int.TryParse(KeyId, out invoicePaymentDetailId))
            {
                return Get(invoicePaymentDetailId);
            }
            return null;
        }

        /// <summary>
        /// Returns whatever GetFromDataRow makes of the single row, which is null when GetDataRow
        /// yields null. Errors are logged and rethrown with their original stack.
        /// </summary>
        public InvoicePaymentDetailsBE Get(int invoicePaymentDetailId)
        {
            // IsChange is cast to int through DbUtil so the flag reads the same way on each
            // database type. Id is selected too, so the returned entity carries its real Id.
            var query = @"Select Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, " + DbUtil.CastToInt(_currentDb.DbType, "IsChange", 0) + @" as IsChange, TipValue, ChildGuid, IsCheckingAccount From InvoicePaymentDetails Where Id = @p_id;";
            try
            {
                // The Id goes in as a parameter rather than being concatenated into the SQL.
                var pId = _currentDb.CreateParameter("@p_id", invoicePaymentDetailId);
                var row = _currentDb.GetDataRow(query, pId);
                return GetFromDataRow(row);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<InvoicePaymentDetailsBE> GetAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lists a document's payment lines in ascending Id. A null table gives an empty list, but
        /// any exception turns into null, so callers must handle both.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetAllForDocument(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
        {
            try
            {
                var query = @"select Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, " + DbUtil.CastToInt(_currentDb.DbType, "IsChange", 0) + @" as IsChange, IsCheckingAccount, TipValue, ChildGuid  from InvoicePaymentDetails where InvoiceNumber = @InvoiceNumber and SerieId = @SeriesId and DocumentTypeId = @DocumentTypeId order by Id;";
                var dbParameters = new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@InvoiceNumber", invoiceNumber), 
                    _currentDb.CreateParameter("@SeriesId", invoiceSerieId),
                    _currentDb.CreateParameter("@DocumentTypeId", invoiceDocumentTypeId)
                };
                // All three key parts must match, so a line with the same number but another
                // series or type is not returned.
                var invoicePaymentDetailTable = _currentDb.GetDataTable(query, dbParameters);
                var ret = new List<InvoicePaymentDetailsBE>();
                if (invoicePaymentDetailTable != null)
                {
                    for (int i = 0; i < invoicePaymentDetailTable.Rows.Count; i++)
                    {
                        ret.Add(GetFromDataRow(invoicePaymentDetailTable.Rows[i]));
                    }
                    return ret;
                }
                else
                    return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the other methods, the exception is not rethrown here.
                return null;
            }
        }

        /// <summary>
        /// Only Id is used to find the row; the entity's other fields are ignored. Returns true or
        /// rethrows after logging.
        /// </summary>
        public bool Delete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            try
            {
                _currentDb.ExecuteCommand(@"Delete from InvoicePaymentDetails Where Id = @p_id;", _currentDb.CreateParameter("@p_id", invoicePaymentDetail.Id));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Passes the header's key fields in the overload's order: document type, series, then
        /// number.
        /// </summary>
        public int DeleteAllForDocument(DocumentHeaderBE documentHeader)
        {
            return DeleteAllForDocument(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number);
        }

        public int DeleteAllForDocument(int documentTypeId, int serieId, int number)
        {
            String query = String.Empty;

            // On MySQL only, each voucher's SpentValue is first reduced by the amounts this
            // document used; for example, a SpentValue of 50 with a 20 detail becomes 30. The
            // update joins on VoucherPaymentDetail, so it must run before those rows are deleted
            // below. On other database types, vouchers are left unchanged.
            if (_currentDb.DbType == DbTypes.MySql)
            {
                query = @"update voucher 
                        left join VoucherPaymentDetail on voucher.Guid = VoucherPaymentDetail.VoucherGuid
                            set voucher.SpentValue = voucher.SpentValue - VoucherPaymentDetail.amount
                        where VoucherPaymentDetail.DocNumber = @p_number and 
                            VoucherPaymentDetail.DocSerieId = @p_serieId and 
                            VoucherPaymentDetail.DocTypeId = @p_documentTypeId;
                        ";
            }

            // The three deletes run as one batch and share the same three parameters. A table with
            // no rows for the document simply has nothing deleted.
            query = query + @"delete from InvoicePaymentDetails
                            where 
                                InvoiceNumber = @p_number and
                                SerieId = @p_serieId and
                                DocumentTypeId = @p_documentTypeId;
                          delete from PaymentBankDetails
                            where
                                number = @p_number and 
                                serieId = @p_serieId and 
                                DocumentTypeId = @p_documentTypeId;
                          delete from VoucherPaymentDetail
                            where
                                DocNumber = @p_number and 
                                DocSerieId = @p_serieId and 
                                DocTypeId = @p_documentTypeId;";

            try
            {
                IDbDataParameter[] p =
                {
                    _currentDb.CreateParameter("@p_number", number),
                    _currentDb.CreateParameter("@p_serieId", serieId),
                    _currentDb.CreateParameter("@p_documentTypeId", documentTypeId)
                };

                // The result is whatever ExecuteCommand reports for the whole batch.
                return _currentDb.ExecuteCommand(query, p);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// isNew picks Insert or Update. Update matches on the entity's Id, so an existing line
        /// must carry the Id read back by Get or GetAllForDocument.
        /// </summary>
        public bool Save(InvoicePaymentDetailsBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private void Insert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            try
            {
                var parameters = GetParameters(invoicePaymentDetail);
                _currentDb.ExecuteCommand(
                    @"Insert into InvoicePaymentDetails(   InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, IsChange, TipValue, ChildGuid, IsCheckingAccount)values(   @p_invoiceNumber, @p_serieId, @p_documentTypeId, @p_currencyId, @p_currencyRate, @p_paymentTypeId, @p_total, @p_paymentMechanism, @p_isChange, @p_tipValue, @p_childGuid, @p_isCheckingAccount);",
                    parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Overwrites every column except Id, including ChildGuid, on the row whose Id matches. An
        /// UPDATE that matches no row changes nothing and raises no error.
        /// </summary>
        private void Update(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            try
            {
                var parameters = GetParameters(invoicePaymentDetail);
                _currentDb.ExecuteCommand(
                    @"Update InvoicePaymentDetails
                Set 
                    InvoiceNumber = @p_invoiceNumber, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, CurrencyId = @p_currencyId
                    , CurrencyRate = @p_currencyRate, PaymentTypeId = @p_paymentTypeId, Total = @p_total, PaymentMechanism = @p_paymentMechanism, IsChange = @p_isChange, TipValue = @p_tipValue 
                    , ChildGuid = @p_childGuid, IsCheckingAccount = @p_isCheckingAccount
                Where 
                    Id = @p_id;"
                    , parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one INSERT per line into a single batch and runs it with one ExecuteCommand call.
        /// Lines whose PaymentMechanism is the text NA are skipped, and i counts only kept lines,
        /// so suffixes stay consecutive: for [A, NA, B], A uses suffix 0 and B uses suffix 1. Null
        /// or empty input returns 0 without a database call.
        /// </summary>
        public int InsertInvoicePaymentDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            if (invoicePaymentDetailsList == null)
            {
                return 0;
            }
            if (invoicePaymentDetailsList.Count == 0)
            {
                return 0;
            }
            try
            {
                var rowsAffected = 0;
                var sqlInsertStatementPrefix = string.Empty;
                var queryParameters = new List<DbParameter>();
                // i becomes each kept line's parameter suffix, as in @p_total0 and @p_total1, so
                // the same columns can appear many times in one batch.
                var i = 0;
                foreach (var invoicePaymentDetail in invoicePaymentDetailsList)
                {
                    // The comparison is exact and case-sensitive, so a mechanism of na is still
                    // inserted.
                    if(!invoicePaymentDetail.PaymentMechanism.Equals("NA"))
                    {
                        sqlInsertStatementPrefix = sqlInsertStatementPrefix + @"Insert into InvoicePaymentDetails 
                        (
                            InvoiceNumber, 
                            SerieId, 
                            DocumentTypeId, 
                            CurrencyId, 
                            CurrencyRate, 
                            PaymentTypeId, 
                            Total, 
                            PaymentMechanism, 
                            IsChange, 
                            TipValue, 
                            ChildGuid,
                            IsCheckingAccount
                        )
                        values
                        (
                            @p_invoiceNumber" + i.ToString() + @",
                            @p_serieId" + i.ToString() + @",
                            @p_documentTypeId" + i.ToString() + @",
                            @p_currencyId" + i.ToString() + @",
                            @p_currencyRate" + i.ToString() + @",
                            @p_paymentTypeId" + i.ToString() + @",
                            @p_total" + i.ToString() + @",
                            @p_paymentMechanism" + i.ToString() + @",
                            @p_isChange" + i.ToString() + @",
                            @p_tipvalue" + i.ToString() + @",
                            @p_childGuid" + i.ToString() + @",
                            @p_isCheckingAccount" + i.ToString() + @"
                        );";

                        // Twelve parameters are added per kept line, so three kept lines send 36.
                        queryParameters.Add(_currentDb.CreateParameter("@p_invoiceNumber" + i.ToString(), invoicePaymentDetail.InvoiceNumber));
                        queryParameters.Add(_currentDb.CreateParameter("@p_serieId" + i.ToString(), invoicePaymentDetail.SerieId));
                        queryParameters.Add(_currentDb.CreateParameter("@p_documentTypeId" + i.ToString(), invoicePaymentDetail.DocumentTypeId));
                        queryParameters.Add(_currentDb.CreateParameter("@p_currencyId" + i.ToString(), invoicePaymentDetail.CurrencyId));
                        queryParameters.Add(_currentDb.CreateParameter("@p_currencyRate" + i.ToString(), invoicePaymentDetail.CurrencyRate));
                        queryParameters.Add(_currentDb.CreateParameter("@p_paymentTypeId" + i.ToString(), invoicePaymentDetail.PaymentTypeId));
                        queryParameters.Add(_currentDb.CreateParameter("@p_total" + i.ToString(), invoicePaymentDetail.Total));
                        queryParameters.Add(_currentDb.CreateParameter("@p_paymentMechanism" + i.ToString(), invoicePaymentDetail.PaymentMechanism));
                        queryParameters.Add(_currentDb.CreateParameter("@p_isChange" + i.ToString(), invoicePaymentDetail.IsChange));
                        queryParameters.Add(_currentDb.CreateParameter("@p_tipValue" + i.ToString(), invoicePaymentDetail.TipValue));
                        // ChildGuid is sent as its text form, matching GetParameters.
                        queryParameters.Add(_currentDb.CreateParameter("@p_childGuid" + i.ToString(), invoicePaymentDetail.ChildGuid.ToString()));
                        queryParameters.Add(_currentDb.CreateParameter("@p_isCheckingAccount" + i.ToString(), invoicePaymentDetail.IsCheckingAccount));
                        i = i + 1;
                    }
                }
                // If every line was NA, no statement was built, nothing is sent and 0 is returned.
                if (i > 0)
                {
                    rowsAffected = _currentDb.ExecuteCommand(sqlInsertStatementPrefix, queryParameters.ToArray());
                    return rowsAffected;
                }
                else
                    return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Works like the insert batch, but with one UPDATE per line, matched by that line's own
        /// Id, and no NA filter. ChildGuid is not among the columns set, so it keeps its stored
        /// value. Null or empty input returns 0.
        /// </summary>
        public int UpdateInvoiceDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            if (invoicePaymentDetailsList == null)
            {
                return 0;
            }
            if (invoicePaymentDetailsList.Count == 0)
            {
                return 0;
            }
            try
            {
                var sqlInsertStatementPrefix = string.Empty;
                var queryParameters = new List<DbParameter>();
                var i = 0;
                foreach (var invoicePaymentDetail in invoicePaymentDetailsList)
                {
                    // For two lines this yields two UPDATE statements, the first keyed by @p_id0
                    // and the second by @p_id1.
                    sqlInsertStatementPrefix = sqlInsertStatementPrefix + 
                                                "Update InvoicePaymentDetails " + 
                                                "Set" +
                                                "	InvoiceNumber = @p_invoiceNumber" + i.ToString() + ",   " +
                                                "   SerieId = @p_serieId" + i.ToString() + ",   " +
                                                "   DocumentTypeId = @p_documentTypeId" + i.ToString() + ",   " +
                                                "   CurrencyId = @p_currencyId" + i.ToString() + ",    " +
                                                "   CurrencyRate = @p_currencyRate" + i.ToString() + ",    " +
                                                "   PaymentTypeId = @p_paymentTypeId" + i.ToString() + ",    " +
                                                "   Total = @p_total" + i.ToString() + ",    " +
                                                "   PaymentMechanism = @p_paymentMechanism" + i.ToString() + ",    " +
                                                "   IsChange = @p_isChange" + i.ToString() + ",    " +
                                                "   IsCheckingAccount = @p_isCheckingAccount" + i.ToString() + ",    " +
                                                "   TipValue = @p_tipValue" + i.ToString() +
                                                " Where Id = @p_id" + i.ToString() + ";";
                    queryParameters.Add(_currentDb.CreateParameter("@p_invoiceNumber" + i.ToString(), invoicePaymentDetail.InvoiceNumber));
                    queryParameters.Add(_currentDb.CreateParameter("@p_serieId" + i.ToString(), invoicePaymentDetail.SerieId));
                    queryParameters.Add(_currentDb.CreateParameter("@p_documentTypeId" + i.ToString(), invoicePaymentDetail.DocumentTypeId));
                    queryParameters.Add(_currentDb.CreateParameter("@p_currencyId" + i.ToString(), invoicePaymentDetail.CurrencyId));
                    queryParameters.Add(_currentDb.CreateParameter("@p_currencyRate" + i.ToString(), invoicePaymentDetail.CurrencyRate));
                    queryParameters.Add(_currentDb.CreateParameter("@p_paymentTypeId" + i.ToString(), invoicePaymentDetail.PaymentTypeId));
                    queryParameters.Add(_currentDb.CreateParameter("@p_total" + i.ToString(), invoicePaymentDetail.Total));
                    queryParameters.Add(_currentDb.CreateParameter("@p_paymentMechanism" + i.ToString(), invoicePaymentDetail.PaymentMechanism));
                    queryParameters.Add(_currentDb.CreateParameter("@p_isChange" + i.ToString(), invoicePaymentDetail.IsChange));
                    queryParameters.Add(_currentDb.CreateParameter("@p_tipValue" + i.ToString(), invoicePaymentDetail.TipValue));
                    queryParameters.Add(_currentDb.CreateParameter("@p_isCheckingAccount" + i.ToString(), invoicePaymentDetail.IsCheckingAccount));
                    // Each line's Id gets its own suffixed parameter, giving 12 parameters per
                    // line.
                    queryParameters.Add(_currentDb.CreateParameter("@p_id" + i.ToString(), invoicePaymentDetail.Id));
                    
                    i = i + 1;
                }
                // All statements run in one call, and the return is ExecuteCommand's figure for
                // the whole batch.
                return _currentDb.ExecuteCommand(sqlInsertStatementPrefix, queryParameters.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // -1 signals failure, which is distinct from the 0 returned for null or empty
                // input.
                return -1;
            }
        }

        /// <summary>
        /// Leaves the entity unchanged.
        /// </summary>
        public void Fill(InvoicePaymentDetailsBE Entity)
        {
        }

        /// <summary>
        /// A null row gives null, which Get passes back to its caller. Absent or null columns take
        /// the fallback value: Id falls back to 0 and both flags to false.
        /// </summary>
        private InvoicePaymentDetailsBE GetFromDataRow(DataRow dr)
        {
            if (dr == null)
            {
                return null;
            }
            var beEntity = new InvoicePaymentDetailsBE
            {
                Id = dr.GetValueOrFallback("Id", 0),
                InvoiceNumber = dr.GetValueOrFallback<int>("InvoiceNumber"),
                SerieId = dr.GetValueOrFallback<int>("SerieId"),
                DocumentTypeId = dr.GetValueOrFallback<int>("DocumentTypeId"),
                CurrencyId = dr.GetValueOrFallback<int>("CurrencyId"),
                CurrencyRate = dr.GetValueOrFallback<decimal>("CurrencyRate"),
                PaymentTypeId = dr.GetValueOrFallback<int>("PaymentTypeId"),
                Total = dr.GetValueOrFallback<decimal>("Total"),
                PaymentMechanism = dr.GetValueOrFallback<string>("PaymentMechanism"),
                IsChange = dr.GetValueOrFallback<bool>("IsChange", false),
                TipValue = dr.GetValueOrFallback<decimal>("TipValue"),
                IsCheckingAccount = dr.GetValueOrFallback<bool>("IsCheckingAccount", false),
            };

            // ChildGuid holds text. Null or empty text gives Guid.Empty; otherwise the Guid
            // constructor parses it and throws FormatException if the text is not a valid Guid.
            if (!dr.IsNull("ChildGuid") && !string.IsNullOrEmpty(dr["ChildGuid"].ToString()))
            {
                beEntity.ChildGuid = new Guid(dr["ChildGuid"].ToString());
            }
            else
            {
                beEntity.ChildGuid = Guid.Empty;
            }
            
            return beEntity;
        }

        /// <summary>
        /// One parameter set serves both Insert and Update. ChildGuid is sent as text so that
        /// GetFromDataRow can parse it back.
        /// </summary>
        private DbParameter[] GetParameters(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            return new[]
            {
                _currentDb.CreateParameter("@p_id", invoicePaymentDetail.Id),
                _currentDb.CreateParameter("@p_invoiceNumber", invoicePaymentDetail.InvoiceNumber),
                _currentDb.CreateParameter("@p_serieId", invoicePaymentDetail.SerieId),
                _currentDb.CreateParameter("@p_documentTypeId", invoicePaymentDetail.DocumentTypeId),
                _currentDb.CreateParameter("@p_currencyId", invoicePaymentDetail.CurrencyId),
                _currentDb.CreateParameter("@p_currencyRate", invoicePaymentDetail.CurrencyRate),
                _currentDb.CreateParameter("@p_paymentTypeId", invoicePaymentDetail.PaymentTypeId),
                _currentDb.CreateParameter("@p_total", invoicePaymentDetail.Total),
                _currentDb.CreateParameter("@p_paymentMechanism", invoicePaymentDetail.PaymentMechanism),
                _currentDb.CreateParameter("@p_isChange", invoicePaymentDetail.IsChange),
                _currentDb.CreateParameter("@p_tipValue", invoicePaymentDetail.TipValue),
                _currentDb.CreateParameter("@p_childGuid", invoicePaymentDetail.ChildGuid.ToString()),
                _currentDb.CreateParameter("@p_isCheckingAccount", invoicePaymentDetail.IsCheckingAccount)
            };
        }
    }
}
