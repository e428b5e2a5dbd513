/*
 * Reads and writes three SQLite tables (CheckingAccountCards, ReceiptsTaxDetails and
 * PaymentBankDetails) as part of the partial SqliteDA class. Each method builds its SQL text and,
 * in most cases, a SqliteParameter array, then passes them to the class's shared helpers
 * elsewhere: ExecuteCommand for writes, and GetDataRow or GetDataTable for reads. Read methods
 * turn each row into an entity object one column at a time, passing each value through its string
 * form before conversion. Every method wraps its work in the same try/catch, which logs through
 * Log.Write and then rethrows. The code shown keeps no state between calls, so the methods can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data;
using Mono.Data.Sqlite;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region CheckingAccountCards
        /// <summary>
        /// Overwrites every column except Id on the card row whose Id matches the passed object,
        /// and returns ExecuteCommand's int unchanged. If the Id matches no row, the statement
        /// still runs and changes nothing.
        /// </summary>
        public int CheckingAccountCardsUpdate(CheckingAccountCardsBE checkingAccountCard)
        {
            // There are seven slots, one for each placeholder in the statement. Each slot is given
            // its name, DbType and value below.
            SqliteParameter[] myParams = new SqliteParameter[7];
            string sqlString = @"Update CheckingAccountCards
					Set 
						CardNumber = @p_cardNumber, CreationDate = @p_creationDate, Description = @p_description, Flow = @p_flow
						, FlowType = @p_flowType, Amount = @p_Amount
					Where 
						Id = @p_id;";
            int operationResult;
            try
            {
                // Id appears only in the Where clause and never in Set, so this method cannot
                // change a card's key. It can only pick which row gets rewritten.
                myParams[0] = new SqliteParameter("@p_id", DbType.Int32);
                myParams[0].Value = checkingAccountCard.Id;
                myParams[1] = new SqliteParameter("@p_cardNumber", DbType.Int32);
                myParams[1].Value = checkingAccountCard.CardNumber;
                myParams[2] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                myParams[2].Value = checkingAccountCard.CreationDate;
                myParams[3] = new SqliteParameter("@p_description", DbType.String);
                myParams[3].Value = checkingAccountCard.Description;
                // Description declares a size of 40, FlowType a size of 1 and Amount a size of 12.
                // Keep these sizes in step with the entity if the columns change.
                myParams[3].Size = 40;
                myParams[4] = new SqliteParameter("@p_flow", DbType.Int32);
                myParams[4].Value = checkingAccountCard.Flow;
                myParams[5] = new SqliteParameter("@p_flowType", DbType.String);
                myParams[5].Value = checkingAccountCard.FlowType;
                myParams[5].Size = 1;
                myParams[6] = new SqliteParameter("@p_amount", DbType.Decimal);
                myParams[6].Value = checkingAccountCard.Amount;
                myParams[6].Size = 12;
                // The int from ExecuteCommand goes back to the caller as it is, with no check
                // here.
                operationResult = ExecuteCommand(sqlString, myParams);
            }
            catch (Exception ex)
            {
                // The exception is logged before it is rethrown, so there is a record of it and
                // the caller still sees the failure. No method in this file returns a fallback
                // value after an error.
                Log.Write(ex);
                throw ex;
            }
            return operationResult;
        }

        /// <summary>
        /// Removes the card row by Id alone. Only the Id of the passed object is read, and all its
        /// other fields are ignored.
        /// </summary>
        public int CheckingAccountCardsDelete(CheckingAccountCardsBE checkingAccountCard)
        {
            SqliteParameter[] myParams = new SqliteParameter[1];
            string sqlString = @"Delete from CheckingAccountCards
					Where
						Id = @p_id;";
            int operationResult;
            try
            {
                myParams[0] = new SqliteParameter("@p_id", DbType.Int32);
                myParams[0].Value = checkingAccountCard.Id;
                operationResult = ExecuteCommand(sqlString, myParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return operationResult;
        }

        /// <summary>
        /// Loads one card by Id. It returns null when there is no such row, so callers must check
        /// for null before using the result.
        /// </summary>
        public CheckingAccountCardsBE CheckingAccountCardsSelect(int checkingAccountCardId)
        {
            SqliteParameter[] myParams = new SqliteParameter[1];
            string sqlString = @"Select 
		Id, CardNumber, CreationDate, Description, Flow, FlowType, Amount
	From CheckingAccountCards
	Where
		Id = @p_id;";
            try
            {
                myParams[0] = new SqliteParameter("@p_id", DbType.Int32);
                myParams[0].Value = checkingAccountCardId;
                DataRow dataRow = GetDataRow(sqlString, myParams);
                // GetDataRow yielding null is treated as "no card" and produces null, not an empty
                // object.
                if (dataRow != null)
                {
                    CheckingAccountCardsBE checkingAccountCard = new CheckingAccountCardsBE();
                    // A null column is skipped, not written, so that field keeps whatever a new
                    // CheckingAccountCardsBE holds. The ReceiptTaxDetail readers below write 0
                    // instead.
                    if (!dataRow.IsNull("Id"))
                    {
                        // The stored value is turned into text and then parsed. For example, a
                        // stored 42 becomes "42" and then the int 42.
                        checkingAccountCard.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }
                    if (!dataRow.IsNull("CardNumber"))
                    {
                        checkingAccountCard.CardNumber = Convert.ToInt32(dataRow["CardNumber"].ToString());
                    }
                    if (!dataRow.IsNull("CreationDate"))
                    {
                        // Convert.ToDateTime(string) parses with the current culture. The text
                        // form of the stored date must be readable under that culture, or this
                        // line throws and the catch below logs the error and rethrows it.
                        checkingAccountCard.CreationDate = Convert.ToDateTime(dataRow["CreationDate"].ToString());
                    }
                    if (!dataRow.IsNull("Description"))
                    {
                        checkingAccountCard.Description = dataRow["Description"].ToString();
                    }
                    if (!dataRow.IsNull("Flow"))
                    {
                        checkingAccountCard.Flow = Convert.ToInt32(dataRow["Flow"].ToString());
                    }
                    if (!dataRow.IsNull("FlowType"))
                    {
                        checkingAccountCard.FlowType = dataRow["FlowType"].ToString();
                    }
                    if (!dataRow.IsNull("Amount"))
                    {
                        // Amount goes through StringUtils.StringToDecimal, not Convert. Every
                        // decimal column read in this file uses this same helper.
                        checkingAccountCard.Amount = StringUtils.StringToDecimal(dataRow["Amount"].ToString());
                    }
                    return checkingAccountCard;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion

        #region ReceiptTaxDetail
        /// <summary>
        /// Adds a tax detail row linked to a receipt body through IdBody. Id is not in the column
        /// list, so the object's Id is not written by this statement.
        /// </summary>
        public int ReceiptTaxDetailInsert(ReceiptTaxDetailBE receiptTaxDetail)
        {
            // There are fifteen slots, filled by name with the (name, value) constructor.
            SqliteParameter[] myParams = new SqliteParameter[15];
            string query = @"insert into ReceiptsTaxDetails
                  (
                    IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue
                  )
                  values
                  (
                    @p_IdBody, @p_taxId, @p_taxValue, @p_currencyId, @p_currencyRate, @p_totalIncome, @p_totalTaxes, @p_netAmount, @p_dueValue, @p_total, @p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue
                  )";

            int result;
            try
            {
                // No DbType is given for these parameters, so each one takes its type from the
                // .NET value it is built with. This differs from the card and payment methods,
                // which set the type explicitly.
                myParams[0] = new SqliteParameter("@p_Id", receiptTaxDetail.Id);
                myParams[1] = new SqliteParameter("@p_IdBody", receiptTaxDetail.IdBody);
                myParams[2] = new SqliteParameter("@p_taxId", receiptTaxDetail.TaxId);
                myParams[3] = new SqliteParameter("@p_taxValue", receiptTaxDetail.TaxValue);
                myParams[4] = new SqliteParameter("@p_currencyId", receiptTaxDetail.CurrencyId);
                myParams[5] = new SqliteParameter("@p_currencyRate", receiptTaxDetail.CurrencyRate);
                myParams[6] = new SqliteParameter("@p_totalIncome", receiptTaxDetail.TotalIncome);
                myParams[7] = new SqliteParameter("@p_totalTaxes", receiptTaxDetail.TotalTaxes);
                myParams[8] = new SqliteParameter("@p_netAmount", receiptTaxDetail.NetAmount);
                myParams[9] = new SqliteParameter("@p_dueValue", receiptTaxDetail.DueValue);
                myParams[10] = new SqliteParameter("@p_total", receiptTaxDetail.Total);
                myParams[11] = new SqliteParameter("@p_taxAmount", receiptTaxDetail.TaxAmount);
                myParams[12] = new SqliteParameter("@p_secondTaxAmount", receiptTaxDetail.SecondTaxAmount);
                myParams[13] = new SqliteParameter("@p_secondTaxId", receiptTaxDetail.SecondTaxId);
                myParams[14] = new SqliteParameter("@p_secondTaxValue", receiptTaxDetail.SecondTaxValue);
                // The result of the insert is returned as ExecuteCommand reports it.
                result = ExecuteCommand(query, myParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Rewrites all fourteen data columns of the tax detail row whose Id matches, using the
        /// values in the passed object. A caller that wants to change one field must first load the
        /// row, or the other columns get the object's current values.
        /// </summary>
        public int ReceiptTaxDetailUpdate(ReceiptTaxDetailBE receiptTaxDetail)
        {
            SqliteParameter[] myParams = new SqliteParameter[15];
            string query = @"update ReceiptsTaxDetails
                  set
                    IdBody = @p_IdBody, TaxId = @p_taxId, TaxValue = @p_taxValue, CurrencyId = @p_CurrencyId, 
					CurrencyRate = @p_CurrencyRate, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, 
					NetAmount = @p_NetAmount, DueValue = @p_dueValue,Total = @p_total, TaxAmount = @p_taxAmount , SecondTaxAmount = @p_secondTaxAmount,
					SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue
                  Where Id = @p_Id;";

            int result;
            try
            {
                // @p_Id is used only in the Where clause to choose the row. It is never assigned
                // to a column.
                myParams[0] = new SqliteParameter("@p_Id", receiptTaxDetail.Id);
                myParams[1] = new SqliteParameter("@p_IdBody", receiptTaxDetail.IdBody);
                myParams[2] = new SqliteParameter("@p_taxId", receiptTaxDetail.TaxId);
                myParams[3] = new SqliteParameter("@p_taxValue", receiptTaxDetail.TaxValue);
                myParams[4] = new SqliteParameter("@p_currencyId", receiptTaxDetail.CurrencyId);
                myParams[5] = new SqliteParameter("@p_currencyRate", receiptTaxDetail.CurrencyRate);
                myParams[6] = new SqliteParameter("@p_totalIncome", receiptTaxDetail.TotalIncome);
                myParams[7] = new SqliteParameter("@p_totalTaxes", receiptTaxDetail.TotalTaxes);
                myParams[8] = new SqliteParameter("@p_netAmount", receiptTaxDetail.NetAmount);
                myParams[9] = new SqliteParameter("@p_dueValue", receiptTaxDetail.DueValue);
                myParams[10] = new SqliteParameter("@p_total", receiptTaxDetail.Total);
                myParams[11] = new SqliteParameter("@p_taxAmount", receiptTaxDetail.TaxAmount);
                myParams[12] = new SqliteParameter("@p_secondTaxAmount", receiptTaxDetail.SecondTaxAmount);
                myParams[13] = new SqliteParameter("@p_secondTaxId", receiptTaxDetail.SecondTaxId);
                myParams[14] = new SqliteParameter("@p_secondTaxValue", receiptTaxDetail.SecondTaxValue);
                result = ExecuteCommand(query, myParams);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
            return result;
        }

        /// <summary>
        /// Deletes a tax detail by Id. Only receiptTaxDetail.Id is read from the object.
        /// </summary>
        public int ReceiptTaxDetailDelete(ReceiptTaxDetailBE receiptTaxDetail)
        {
            SqliteParameter[] myParams = new SqliteParameter[1];
            string query = @"delete from ReceiptsTaxDetails
                  Where Id = @p_Id;";

            int result;
            try
            {
                myParams[0] = new SqliteParameter("@p_Id", receiptTaxDetail.Id);
                result = ExecuteCommand(query, myParams);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
            return result;
        }

        /// <summary>
        /// Loads one tax detail by its Id. It returns null when no row matches.
        /// </summary>
        public ReceiptTaxDetailBE ReceiptTaxDetailSelect(int id)
        {
            SqliteParameter[] myParams = new SqliteParameter[1];
            // Id is not in the select list. That is why the object's Id is copied from the
            // argument below, not read from the row.
            string query = @"select
                    IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue
                  from ReceiptsTaxDetails
                  Where Id = @p_Id";
            DataRow dataRow;
            ReceiptTaxDetailBE receiptTaxDetail;
            try
            {
                myParams[0] = new SqliteParameter("@p_Id", id);
                dataRow = GetDataRow(query, myParams);
                if (dataRow != null)
                {
                    receiptTaxDetail = new ReceiptTaxDetailBE();
                    // The Id comes from the argument, which equals the row's Id because the query
                    // filters on it.
                    receiptTaxDetail.Id = id;
                    // Each null column is written as an explicit 0, unlike the card reader above.
                    // For example, a row with a null TaxValue reads back with TaxValue 0, so
                    // callers cannot tell a stored 0 from a missing value.
                    if (!dataRow.IsNull("IdBody"))
                    {
                        receiptTaxDetail.IdBody = Convert.ToInt32(dataRow["IdBody"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.IdBody = 0;
                    }
                    if (!dataRow.IsNull("TaxId"))
                    {
                        receiptTaxDetail.TaxId = Convert.ToInt32(dataRow["TaxId"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.TaxId = 0;
                    }
                    if (!dataRow.IsNull("TaxValue"))
                    {
                        // Decimal columns such as TaxValue use StringUtils.StringToDecimal on the
                        // text form. Integer columns such as TaxId use Convert.ToInt32.
                        receiptTaxDetail.TaxValue = StringUtils.StringToDecimal(dataRow["TaxValue"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.TaxValue = 0;
                    }
                    if (!dataRow.IsNull("CurrencyId"))
                    {
                        receiptTaxDetail.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.CurrencyId = 0;
                    }
                    if (!dataRow.IsNull("CurrencyRate"))
                    {
                        receiptTaxDetail.CurrencyRate = StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.CurrencyRate = 0;
                    }
                    if (!dataRow.IsNull("TotalIncome"))
                    {
                        receiptTaxDetail.TotalIncome = StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.TotalIncome = 0;
                    }
                    if (!dataRow.IsNull("TotalTaxes"))
                    {
                        receiptTaxDetail.TotalTaxes = StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.TotalTaxes = 0;
                    }
                    if (!dataRow.IsNull("NetAmount"))
                    {
                        receiptTaxDetail.NetAmount = StringUtils.StringToDecimal(dataRow["NetAmount"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.NetAmount = 0;
                    }
                    if (!dataRow.IsNull("DueValue"))
                    {
                        receiptTaxDetail.DueValue = StringUtils.StringToDecimal(dataRow["DueValue"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.DueValue = 0;
                    }
                    if (!dataRow.IsNull("Total"))
                    {
                        receiptTaxDetail.Total = StringUtils.StringToDecimal(dataRow["Total"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.Total = 0;
                    }
                    if (!dataRow.IsNull("TaxAmount"))
                    {
                        receiptTaxDetail.TaxAmount = StringUtils.StringToDecimal(dataRow["TaxAmount"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.TaxAmount = 0;
                    }
                    // The three second-tax columns (SecondTaxAmount, SecondTaxId and
                    // SecondTaxValue) each fall back to 0 on their own. A row that stores only a
                    // first tax reads back with all three set to 0.
                    if (!dataRow.IsNull("SecondTaxAmount"))
                    {
                        receiptTaxDetail.SecondTaxAmount = StringUtils.StringToDecimal(dataRow["SecondTaxAmount"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.SecondTaxAmount = 0;
                    }
                    if (!dataRow.IsNull("SecondTaxId"))
                    {
                        receiptTaxDetail.SecondTaxId = Convert.ToInt32(dataRow["SecondTaxId"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.SecondTaxId = 0;
                    }
                    if (!dataRow.IsNull("SecondTaxValue"))
                    {
                        receiptTaxDetail.SecondTaxValue = StringUtils.StringToDecimal(dataRow["SecondTaxValue"].ToString());
                    }
                    else
                    {
                        receiptTaxDetail.SecondTaxValue = 0;
                    }
                    return receiptTaxDetail;
                }
                // Reached when GetDataRow yields null, meaning no row has this Id.
                return null;
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Returns every tax detail whose IdBody equals the body's Id, built with the same column
        /// rules as the single-row reader. The result is an empty list when nothing matches or when
        /// GetDataTable yields null, and the method never returns null.
        /// </summary>
        public List<ReceiptTaxDetailBE> ReceiptTaxDetailSelect(ReceiptBodyBE body)
        {
            List<ReceiptTaxDetailBE> list = new List<ReceiptTaxDetailBE>();
            ReceiptTaxDetailBE receiptTaxDetail;
            // The body's Id is written directly into the query text. For that reason, GetDataTable
            // is called with the query alone and no parameter array.
            string query = @"select Id, IdBody, TaxId, TaxValue, CurrencyId, CurrencyRate, TotalIncome, TotalTaxes, NetAmount, DueValue, Total, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue from ReceiptsTaxDetails where IdBody = " + body.Id + ";";
            DataTable dataTable;
            DataRow dataRow;
            try
            {
                dataTable = GetDataTable(query);
                // A null table skips the loop and leaves the list empty.
                if (dataTable != null)
                {
                    // Objects are added in the order of the table's rows. The query has no ORDER
                    // BY, so that order is not fixed by the SQL.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];
                        receiptTaxDetail = new ReceiptTaxDetailBE();
                        // Unlike the single-row reader, this query includes Id, so each object
                        // gets its own Id from its row.
                        receiptTaxDetail.Id = Convert.ToInt32(dataRow["Id"].ToString());
                        // IdBody is taken from the body argument, not read from the row. The two
                        // values are equal because the query filters on them.
                        receiptTaxDetail.IdBody = body.Id;
                        if (!dataRow.IsNull("TaxId"))
                        {
                            receiptTaxDetail.TaxId = Convert.ToInt32(dataRow["TaxId"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.TaxId = 0;
                        }
                        if (!dataRow.IsNull("TaxValue"))
                        {
                            receiptTaxDetail.TaxValue = StringUtils.StringToDecimal(dataRow["TaxValue"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.TaxValue = 0;
                        }
                        if (!dataRow.IsNull("CurrencyId"))
                        {
                            receiptTaxDetail.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.CurrencyId = 0;
                        }
                        if (!dataRow.IsNull("CurrencyRate"))
                        {
                            receiptTaxDetail.CurrencyRate = StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.CurrencyRate = 0;
                        }
                        if (!dataRow.IsNull("TotalIncome"))
                        {
                            receiptTaxDetail.TotalIncome = StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.TotalIncome = 0;
                        }
                        if (!dataRow.IsNull("TotalTaxes"))
                        {
                            receiptTaxDetail.TotalTaxes = StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.TotalTaxes = 0;
                        }
                        if (!dataRow.IsNull("NetAmount"))
                        {
                            receiptTaxDetail.NetAmount = StringUtils.StringToDecimal(dataRow["NetAmount"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.NetAmount = 0;
                        }
                        if (!dataRow.IsNull("DueValue"))
                        {
                            receiptTaxDetail.DueValue = StringUtils.StringToDecimal(dataRow["DueValue"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.DueValue = 0;
                        }
                        if (!dataRow.IsNull("Total"))
                        {
                            receiptTaxDetail.Total = StringUtils.StringToDecimal(dataRow["Total"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.Total = 0;
                        }
                        if (!dataRow.IsNull("TaxAmount"))
                        {
                            receiptTaxDetail.TaxAmount = StringUtils.StringToDecimal(dataRow["TaxAmount"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.TaxAmount = 0;
                        }
                        if (!dataRow.IsNull("SecondTaxAmount"))
                        {
                            receiptTaxDetail.SecondTaxAmount = StringUtils.StringToDecimal(dataRow["SecondTaxAmount"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.SecondTaxAmount = 0;
                        }
                        if (!dataRow.IsNull("SecondTaxId"))
                        {
                            receiptTaxDetail.SecondTaxId = Convert.ToInt32(dataRow["SecondTaxId"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.SecondTaxId = 0;
                        }
                        if (!dataRow.IsNull("SecondTaxValue"))
                        {
                            receiptTaxDetail.SecondTaxValue = StringUtils.StringToDecimal(dataRow["SecondTaxValue"].ToString());
                        }
                        else
                        {
                            receiptTaxDetail.SecondTaxValue = 0;
                        }
                        // A new object is built for each row, so no values carry over from one
                        // list entry to the next.
                        list.Add(receiptTaxDetail);
                    }
                }
                // The list is returned whether it holds many entries, one or none.
                return list;
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
        }
        #endregion

        #region PaymentBankDetail
        // Insert
        public int PaymentBankDetailInsert(PaymentBankDetail bankDetail)
        {
            // Fifteen parameters, one for each column, are typed explicitly. The GUID-valued
            // columns are bound as strings.
            SqliteParameter[] myParams = new SqliteParameter[15];
            string sqlString = @"insert into PaymentBankDetails
                  (
                    Guid, Number, SerieId, DocumentTypeId, PaymenttypeId, PaymentMechanism, DeferredDate, AccountNumber, CheckSequenceNumber, Amount,  Observation, ImageGuid, BankKeyId, BankDescription, BusinessAccountId
                  )
                  values
                  (
                    @p_guid, @p_number, @p_serieId, @p_documentTypeId, @p_paymenttypeId, @p_paymentMechanism, @p_deferredDate, @p_accountNumber, @p_checkSequenceNumber, @p_amount,  @p_observation, @p_imageGuid, @p_bankKeyId, @p_bankDescription, @p_businessAccountId
                  )";
            int operationResult;
            try
            {
                myParams[0] = new SqliteParameter("@p_guid", DbType.String);
                // Guid.ToString() gives the hyphenated 36-character form. The update below matches
                // rows by comparing against this text, so every write and lookup must use the same
                // format.
                myParams[0].Value = bankDetail.Guid.ToString();
                myParams[1] = new SqliteParameter("@p_number", DbType.Int32);
                myParams[1].Value = bankDetail.Number;
                myParams[2] = new SqliteParameter("@p_serieId", DbType.Int32);
                myParams[2].Value = bankDetail.SerieId;
                myParams[3] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                myParams[3].Value = bankDetail.DocumentTypeId;
                myParams[4] = new SqliteParameter("@p_paymenttypeId", DbType.Int32);
                myParams[4].Value = bankDetail.PaymenTypeId;
                myParams[5] = new SqliteParameter("@p_paymentMechanism", DbType.String);
                myParams[5].Value = bankDetail.PaymentMechanism;
                // DeferredDate is bound as a DateTime. How the provider stores it decides the text
                // the readers will later parse.
                myParams[6] = new SqliteParameter("@p_deferredDate", DbType.DateTime);
                myParams[6].Value = bankDetail.DeferredDate;
                myParams[7] = new SqliteParameter("@p_accountNumber", DbType.String);
                myParams[7].Value = bankDetail.AccountNumber;
                myParams[8] = new SqliteParameter("@p_checkSequenceNumber", DbType.String);
                myParams[8].Value = bankDetail.CheckSequenceNumber;
                myParams[9] = new SqliteParameter("@p_amount", DbType.Decimal);
                myParams[9].Value = bankDetail.Amount;
                myParams[10] = new SqliteParameter("@p_observation", DbType.String);
                myParams[10].Value = bankDetail.Observation;
                myParams[11] = new SqliteParameter("@p_imageGuid", DbType.String);
                // ImageGuid is stored as text the same way as Guid.
                myParams[11].Value = bankDetail.ImageGuid.ToString();
                myParams[12] = new SqliteParameter("@p_bankKeyId", DbType.String);
                myParams[12].Value = bankDetail.BankKeyId;
                myParams[13] = new SqliteParameter("@p_bankDescription", DbType.String);
                myParams[13].Value = bankDetail.BankDescription;
                myParams[14] = new SqliteParameter("@p_businessAccountId", DbType.Int32);
                myParams[14].Value = bankDetail.BusinessAccountId;
                // The insert's result is returned unchanged to the caller.
                operationResult = ExecuteCommand(sqlString, myParams);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
            return operationResult;
        }

        // Update
        public int PaymentBankDetailUpdate(PaymentBankDetail bankDetail)
        {
            // Finds the payment row by its Guid and rewrites every other column from the passed
            // object. The Guid itself is never changed, so a row keeps its identity across
            // updates.
            SqliteParameter[] myParams = new SqliteParameter[15];
            int result;
            string query = @"
                    update PaymentBankDetails
                    set
                        Number = @p_number, SerieId = @p_serieId, DocumentTypeId = @p_documentTypeId, 
                        PaymenttypeId = @p_paymenttypeId, PaymentMechanism = @p_paymentMechanism, DeferredDate = @p_deferredDate, AccountNumber = @p_accountNumber, CheckSequenceNumber = @p_checkSequenceNumber, Amount = @p_amount,  Observation = @p_observation, ImageGuid = @p_imageGuid, BankKeyId = @p_bankKeyId, BankDescription = @p_bankDescription, BusinessAccountId = @p_businessAccountId
                    where  
                        Guid = @p_guid;";
            try
            {
                // The Guid appears only in the Where clause, to locate the row. It is converted
                // with the same ToString() form as the insert uses, so the two match.
                myParams[0] = new SqliteParameter("@p_guid", DbType.String);
                myParams[0].Value = bankDetail.Guid.ToString();
                myParams[1] = new SqliteParameter("@p_number", DbType.Int32);
                myParams[1].Value = bankDetail.Number;
                myParams[2] = new SqliteParameter("@p_serieId", DbType.Int32);
                myParams[2].Value = bankDetail.SerieId;
                myParams[3] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                myParams[3].Value = bankDetail.DocumentTypeId;
                myParams[4] = new SqliteParameter("@p_paymenttypeId", DbType.Int32);
                myParams[4].Value = bankDetail.PaymenTypeId;
                myParams[5] = new SqliteParameter("@p_paymentMechanism", DbType.String);
                myParams[5].Value = bankDetail.PaymentMechanism;
                myParams[6] = new SqliteParameter("@p_deferredDate", DbType.DateTime);
                myParams[6].Value = bankDetail.DeferredDate;
                myParams[7] = new SqliteParameter("@p_accountNumber", DbType.String);
                myParams[7].Value = bankDetail.AccountNumber;
                myParams[8] = new SqliteParameter("@p_checkSequenceNumber", DbType.String);
                myParams[8].Value = bankDetail.CheckSequenceNumber;
                myParams[9] = new SqliteParameter("@p_amount", DbType.Decimal);
                myParams[9].Value = bankDetail.Amount;
                myParams[10] = new SqliteParameter("@p_observation", DbType.String);
                myParams[10].Value = bankDetail.Observation;
                myParams[11] = new SqliteParameter("@p_imageGuid", DbType.String);
                myParams[11].Value = bankDetail.ImageGuid.ToString();
                myParams[12] = new SqliteParameter("@p_bankKeyId", DbType.String);
                myParams[12].Value = bankDetail.BankKeyId;
                myParams[13] = new SqliteParameter("@p_bankDescription", DbType.String);
                myParams[13].Value = bankDetail.BankDescription;
                myParams[14] = new SqliteParameter("@p_businessAccountId", DbType.Int32);
                myParams[14].Value = bankDetail.BusinessAccountId;
                // If no row has the given Guid, nothing is updated. The returned int comes
                // straight from ExecuteCommand.
                result = ExecuteCommand(query, myParams);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
            return result;
        }

        // Delete
        public int PaymentBankDetailDelete(int number, int serieId, int DocumentTypeId)
        {
            // Deletes by the Number, SerieId and DocumentTypeId values together, not by Guid.
            // Every row sharing all three is removed in one call. For example, two bank details
            // saved for number 15, series 2 and type 1 are both deleted.
            SqliteParameter[] myParams = new SqliteParameter[3];
            int result;
            string query = @"
                    delete from PaymentBankDetails
                    where  
                        Number = @p_number and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId;";

            try
            {
                myParams[0] = new SqliteParameter("@p_number", DbType.Int32);
                myParams[0].Value = number;
                myParams[1] = new SqliteParameter("@p_serieId", DbType.Int32);
                myParams[1].Value = serieId;
                myParams[2] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                myParams[2].Value = DocumentTypeId;
                // The result is returned as reported by ExecuteCommand, with no check that any row
                // matched.
                result = ExecuteCommand(query, myParams);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                throw exception;
            }
            return result;
        }
        #endregion
    }
}
