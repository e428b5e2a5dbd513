/*
 * Writes the payment lines of an invoice to InvoicePaymentDetails. It can insert, update or delete
 * one line from an InvoicePaymentDetailsBE, or remove every payment line of a document together
 * with its paymentbankdetails rows. Each method binds entity fields as named MySqlParameters,
 * hands a constant SQL text to ExecuteCommand and returns that call's integer result. Any
 * exception is logged and rethrown, so callers still see the failure after it is recorded.
 */
using System;
using MySql.Data.MySqlClient;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// The INSERT lists no Id column and nothing is read back, so invoicePaymentDetail.Id is
        /// left as it was after this call.
        /// </summary>
        public int InvoicePaymentDetailsInsert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            MySqlParameter[] dbPars = new MySqlParameter[12];

            // Eleven columns are inserted, each filled from the parameter of the matching name
            // bound below.
            const String queryInsert = @"Insert into InvoicePaymentDetails(
							InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, 
							PaymentMechanism, IsChange, TipValue, ChildGuid)values(
							@p_invoiceNumber, @p_serieId, 
							@p_documentTypeId, @p_currencyId, @p_currencyRate, @p_paymentTypeId, @p_total, @p_paymentMechanism, @p_isChange, @p_tipValue, @p_childGuid
							);";

             try
            {
                dbPars[0] = new MySqlParameter("@p_id", invoicePaymentDetail.Id);
                dbPars[1] = new MySqlParameter("@p_invoiceNumber", invoicePaymentDetail.InvoiceNumber);
                dbPars[2] = new MySqlParameter("@p_serieId", invoicePaymentDetail.SerieId);
                dbPars[3] = new MySqlParameter("@p_documentTypeId", invoicePaymentDetail.DocumentTypeId);
                dbPars[4] = new MySqlParameter("@p_currencyId", invoicePaymentDetail.CurrencyId);
                dbPars[5] = new MySqlParameter("@p_currencyRate", invoicePaymentDetail.CurrencyRate);
                dbPars[6] = new MySqlParameter("@p_paymentTypeId", invoicePaymentDetail.PaymentTypeId);
                dbPars[7] = new MySqlParameter("@p_total", invoicePaymentDetail.Total);
                dbPars[8] = new MySqlParameter("@p_paymentMechanism", invoicePaymentDetail.PaymentMechanism);
                dbPars[9] = new MySqlParameter("@p_isChange", invoicePaymentDetail.IsChange);
                dbPars[10] = new MySqlParameter("@p_tipValue", invoicePaymentDetail.TipValue);
                // The Guid is bound as its default string form, the hyphenated 36-character text,
                // not as binary.
                dbPars[11] = new MySqlParameter("@p_childGuid", invoicePaymentDetail.ChildGuid.ToString());
                return ExecuteCommand(queryInsert, dbPars);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        /// <summary>
        /// Overwrites every payment column of the row whose Id equals invoicePaymentDetail.Id. If
        /// no row has that Id, the SQL changes nothing and raises no error of its own.
        /// </summary>
        public int InvoicePaymentDetailsUpdate(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            MySqlParameter[] dbPars = new MySqlParameter[12];
            // Same column set as the INSERT above, with Id used only in the WHERE.
            const String queryUpdate = @"Update InvoicePaymentDetails
									Set 
										InvoiceNumber = @p_invoiceNumber, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, CurrencyId = @p_currencyId
										, CurrencyRate = @p_currencyRate, PaymentTypeId = @p_paymentTypeId, Total = @p_total, PaymentMechanism = @p_paymentMechanism, IsChange = @p_isChange, TipValue = @p_tipValue                                    , ChildGuid = @p_childGuid
									Where 
										Id = @p_id;";
            try
            {
                dbPars[0] = new MySqlParameter("@p_id", invoicePaymentDetail.Id);
                dbPars[1] = new MySqlParameter("@p_invoiceNumber", invoicePaymentDetail.InvoiceNumber);
                dbPars[2] = new MySqlParameter("@p_serieId", invoicePaymentDetail.SerieId);
                dbPars[3] = new MySqlParameter("@p_documentTypeId", invoicePaymentDetail.DocumentTypeId);
                dbPars[4] = new MySqlParameter("@p_currencyId", invoicePaymentDetail.CurrencyId);
                dbPars[5] = new MySqlParameter("@p_currencyRate", invoicePaymentDetail.CurrencyRate);
                dbPars[6] = new MySqlParameter("@p_paymentTypeId", invoicePaymentDetail.PaymentTypeId);
                dbPars[7] = new MySqlParameter("@p_total", invoicePaymentDetail.Total);
                dbPars[8] = new MySqlParameter("@p_paymentMechanism", invoicePaymentDetail.PaymentMechanism);
                dbPars[9] = new MySqlParameter("@p_isChange", invoicePaymentDetail.IsChange);
                dbPars[10] = new MySqlParameter("@p_tipValue", invoicePaymentDetail.TipValue);
                dbPars[11] = new MySqlParameter("@p_childGuid", invoicePaymentDetail.ChildGuid.ToString());

                return ExecuteCommand(queryUpdate, dbPars);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        /// <summary>
        /// Removes the single row with the entity's Id; no other field of the entity is read.
        /// </summary>
        public int InvoicePaymentDetailsDelete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            MySqlParameter[] dbPars = new MySqlParameter[1];
            const String queryDelete = @"Delete from InvoicePaymentDetails
							Where
								Id = @p_id;";

            try
            {
                dbPars[0] = new MySqlParameter("@p_id", invoicePaymentDetail.Id);
                return ExecuteCommand(queryDelete, dbPars);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }
        /// <summary>
        /// Deletes all payment data of one document. It matches invoicepaymentdetails by
        /// invoicenumber and paymentbankdetails by number, both together with the header's SerieId
        /// and DocumentTypeId.
        /// </summary>
        public int InvoicePaymentDetailsDeleteAll(DocumentHeaderBE documentHeader)
        {
            MySqlParameter[] dbPars = new MySqlParameter[6];
            // Two DELETE statements go out as one batch through a single ExecuteCommand call. The
            // returned value is whatever ExecuteCommand reports for the whole batch.
            const String queryDelete =
                @"delete from invoicepaymentdetails 
where 
    invoicenumber = @p_number and 
    serieid = @p_serieId and
    documenttypeid = @p_documentTypeId;
delete from paymentbankdetails 
where 
    number = @p_number0 and
    serieid = @p_serieId0 and
    documenttypeid = @p_documentTypeId0;
";
            try
            {
                // The second statement uses its own names ending in 0. They carry the same Number,
                // SerieId and DocumentTypeId as the first three, so both tables are cleared for
                // the same document.
                dbPars[0] = new MySqlParameter("@p_number", documentHeader.Number);
                dbPars[1] = new MySqlParameter("@p_serieId", documentHeader.SerieId);
                dbPars[2] = new MySqlParameter("@p_documentTypeId", documentHeader.DocumentTypeId);
                dbPars[3] = new MySqlParameter("@p_number0", documentHeader.Number);
                dbPars[4] = new MySqlParameter("@p_serieId0", documentHeader.SerieId);
                dbPars[5] = new MySqlParameter("@p_documentTypeId0", documentHeader.DocumentTypeId);
                return ExecuteCommand(queryDelete, dbPars);
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }        
    }
}
