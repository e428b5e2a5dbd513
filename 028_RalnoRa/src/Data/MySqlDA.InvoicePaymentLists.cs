/*
 * Reads, writes and deletes the payment rows of a document in InvoicePaymentDetails, where a
 * document is keyed by number, serie id and document type id, and maps each row to an
 * InvoicePaymentDetailsBE. It also lists closed documents of the session date as CancelObjectBE
 * items and forwards a payment cancellation to a wider overload. Reads go through GetDataRow or
 * Db.CurrentDatabase.GetDataTable, and writes go through ExecuteCommand. The batch insert and
 * update build one multi-statement command whose parameter names carry the item's list position.
 * Failure handling differs by method: the single select logs and rethrows, the list select returns
 * null, the writes return -1, and the cancel list does not catch at all.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// MySql data access class.
    /// </summary>
    public partial class MySqlDA
    {
        #region -- Public Methods --
        /// <summary>
        /// Loads one payment row by its primary key and returns null when GetDataRow yields no row.
        /// A NULL column leaves the matching property at whatever a new InvoicePaymentDetailsBE
        /// holds, except IsChange, which is set to false. Any exception is logged and thrown again.
        /// </summary>
        public InvoicePaymentDetailsBE InvoicePaymentDetailsSelect(int invoicePaymentDetailId)
        {
            InvoicePaymentDetailsBE invoicePaymentDetail;
            MySqlParameter[] parameters;
            DataRow rowResults;
            string commandText;

            parameters = new MySqlParameter[1];
            // The cast(ifnull(IsChange,0) as signed) turns a NULL or bit flag into a plain
            // integer, so the C# side can compare its text with "0". For example, a stored 1 comes
            // back as 1, its ToString gives "1", and IsChange becomes true.
            commandText = "Select " +
                "\t\tId, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, " +
                "Total, PaymentMechanism, cast(ifnull(IsChange,0) as signed) as IsChange, TipValue, ChildGuid " +
                "\tFrom InvoicePaymentDetails" +
                "\tWhere" +
                "\t\tId = @p_id;";
            try
            {

                // The value is boxed to object so the MySqlParameter name-and-value constructor is
                // the one chosen.
                parameters[0] = new MySqlParameter("@p_id", (object)invoicePaymentDetailId);

                rowResults = GetDataRow(commandText, parameters);

                if (rowResults != null)
                {
                    invoicePaymentDetail = new InvoicePaymentDetailsBE();

                    if (!rowResults.IsNull("Id"))
                    {
                        // Each value is turned into text and parsed back with Convert, so whatever
                        // numeric type the driver returns for the column ends up as an int.
                        invoicePaymentDetail.Id = Convert.ToInt32(rowResults["Id"].ToString());
                    }
                    if (!rowResults.IsNull("InvoiceNumber"))
                    {
                        invoicePaymentDetail.InvoiceNumber = Convert.ToInt32(rowResults["InvoiceNumber"].ToString());
                    }
                    if (!rowResults.IsNull("SerieId"))
                    {
                        invoicePaymentDetail.SerieId = Convert.ToInt32(rowResults["SerieId"].ToString());
                    }
                    if (!rowResults.IsNull("DocumentTypeId"))
                    {
                        invoicePaymentDetail.DocumentTypeId = Convert.ToInt32(rowResults["DocumentTypeId"].ToString());
                    }
                    if (!rowResults.IsNull("CurrencyId"))
                    {
                        invoicePaymentDetail.CurrencyId = Convert.ToInt32(rowResults["CurrencyId"].ToString());
                    }
                    if (!rowResults.IsNull("CurrencyRate"))
                    {
                        // Decimal columns are parsed from their text form through
                        // StringUtils.StringToDecimal rather than through Convert.
                        invoicePaymentDetail.CurrencyRate = StringUtils.StringToDecimal(rowResults["CurrencyRate"].ToString());
                    }
                    if (!rowResults.IsNull("PaymentTypeId"))
                    {
                        invoicePaymentDetail.PaymentTypeId = Convert.ToInt32(rowResults["PaymentTypeId"].ToString());
                    }
                    if (!rowResults.IsNull("Total"))
                    {
                        invoicePaymentDetail.Total = StringUtils.StringToDecimal(rowResults["Total"].ToString());
                    }
                    if (!rowResults.IsNull("PaymentMechanism"))
                    {
                        invoicePaymentDetail.PaymentMechanism = rowResults["PaymentMechanism"].ToString();
                    }
                    if (!rowResults.IsNull("IsChange"))
                    {
                        // Any text other than "0" counts as true. The SQL ifnull already turns
                        // NULL into 0, and the else branch below maps a NULL to false as well.
                        if (rowResults["IsChange"].ToString() == "0")
                        {
                            invoicePaymentDetail.IsChange = false;
                        }
                        else
                        {
                            invoicePaymentDetail.IsChange = true;
                        }
                    }
                    else
                    {
                        invoicePaymentDetail.IsChange = false;
                    }
                    if (!rowResults.IsNull("TipValue"))
                    {
                        invoicePaymentDetail.TipValue = StringUtils.StringToDecimal(rowResults["TipValue"].ToString());
                    }
                    if (!rowResults.IsNull("ChildGuid"))
                    {
                        // The Guid constructor parses the column text and throws on text it cannot
                        // read. Here that exception reaches the catch, which logs it and rethrows
                        // it. There is no empty-string check as there is in the list method.
                        invoicePaymentDetail.ChildGuid = new Guid(rowResults["ChildGuid"].ToString());
                    }

                    return invoicePaymentDetail;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Because the exception is rethrown, callers of this method see the failure,
                // unlike callers of the list and write methods in this file.
                throw ex;
            }
        }

        /// <summary>
        /// Returns every payment row of one document, sorted by Id ascending. The three key values
        /// are written into the SQL text as integers rather than bound as parameters. A null table
        /// gives an empty list, and an exception gives null, so callers must treat the two cases
        /// apart.
        /// </summary>
        public List<InvoicePaymentDetailsBE> SelectInvoicePaymentDetailsHeaderList(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
        {
            List<InvoicePaymentDetailsBE> result;
            DataTable dtResult;
            string commandText;

            commandText =
                "select Id, InvoiceNumber, SerieId, DocumentTypeId, CurrencyId, CurrencyRate, PaymentTypeId, Total, PaymentMechanism, " +
                "cast(ifnull(IsChange,0) as signed) as IsChange, TipValue, ChildGuid " +
                "from InvoicePaymentDetails where InvoiceNumber = " + invoiceNumber + " and SerieId = " + 
                invoiceSerieId + " and DocumentTypeId = " + invoiceDocumentTypeId + " order by Id;";

            try
            {
                // The finished text is run as it stands, with no parameter array.
                dtResult = Db.CurrentDatabase.GetDataTable(commandText);

                // The list is created before the null check so that both branches below can return
                // it.
                result = new List<InvoicePaymentDetailsBE>();

                if (dtResult != null)
                {
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        InvoicePaymentDetailsBE invoicePaymentDetail = new InvoicePaymentDetailsBE();
                        DataRow rowResults = dtResult.Rows[i];

                        if (!rowResults.IsNull("Id"))
                        {
                            // Id is converted straight from the column object, while the other int
                            // columns go through their text form.
                            invoicePaymentDetail.Id = Convert.ToInt32(rowResults["Id"]);
                        }
                        if (!rowResults.IsNull("InvoiceNumber"))
                        {
                            invoicePaymentDetail.InvoiceNumber = Convert.ToInt32(rowResults["InvoiceNumber"].ToString());
                        }
                        if (!rowResults.IsNull("SerieId"))
                        {
                            invoicePaymentDetail.SerieId = Convert.ToInt32(rowResults["SerieId"].ToString());
                        }
                        if (!rowResults.IsNull("DocumentTypeId"))
                        {
                            invoicePaymentDetail.DocumentTypeId = Convert.ToInt32(rowResults["DocumentTypeId"].ToString());
                        }
                        if (!rowResults.IsNull("CurrencyId"))
                        {
                            invoicePaymentDetail.CurrencyId = Convert.ToInt32(rowResults["CurrencyId"].ToString());
                        }
                        if (!rowResults.IsNull("CurrencyRate"))
                        {
                            invoicePaymentDetail.CurrencyRate = StringUtils.StringToDecimal(rowResults["CurrencyRate"].ToString());
                        }
                        if (!rowResults.IsNull("PaymentTypeId"))
                        {
                            invoicePaymentDetail.PaymentTypeId = Convert.ToInt32(rowResults["PaymentTypeId"].ToString());
                        }
                        if (!rowResults.IsNull("Total"))
                        {
                            invoicePaymentDetail.Total = StringUtils.StringToDecimal(rowResults["Total"].ToString());
                        }
                        if (!rowResults.IsNull("PaymentMechanism"))
                        {
                            invoicePaymentDetail.PaymentMechanism = rowResults["PaymentMechanism"].ToString();
                        }
                        // This is the same IsChange rule as the single select: NULL or "0" gives
                        // false, and anything else gives true.
                        if (!rowResults.IsNull("IsChange"))
                        {
                            if (rowResults["IsChange"].ToString() == "0")
                            {
                                invoicePaymentDetail.IsChange = false;
                            }
                            else
                            {
                                invoicePaymentDetail.IsChange = true;
                            }
                        }
                        else
                        {
                            invoicePaymentDetail.IsChange = false;
                        }
                        if (!rowResults.IsNull("TipValue"))
                        {
                            invoicePaymentDetail.TipValue = StringUtils.StringToDecimal(rowResults["TipValue"].ToString());
                        }
                        if (!rowResults.IsNull("ChildGuid"))
                        {
                            // Empty ChildGuid text maps to Guid.Empty instead of reaching the Guid
                            // constructor. Any other text is parsed.
                            if (string.IsNullOrEmpty(rowResults["ChildGuid"].ToString()))
                            {
                                invoicePaymentDetail.ChildGuid = Guid.Empty;
                            }
                            else
                            {
                                invoicePaymentDetail.ChildGuid = new Guid(rowResults["ChildGuid"].ToString());
                            }
                        }

                        result.Add(invoicePaymentDetail);
                    }

                    return result;
                }
                else
                {
                    // A null table from GetDataTable gives the same empty list as a query that
                    // matched no rows.
                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Returns null rather than an empty list, so a caller can tell a failed read from
                // a document that has no payments.
                return null;
            }
        }

        public int InsertInvoicePaymentDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            string commandText;
            List<MySqlParameter> commandParameters;
            int i;

            int result;
            try
            {
                // The command text and the parameter list grow together, and the counter i links
                // each statement to its own parameters. Both must therefore be added in the same
                // pass before i moves on.
                commandText = string.Empty;
                commandParameters = new List<MySqlParameter>();
                i = 0;

                foreach (InvoicePaymentDetailsBE payment in invoicePaymentDetailsList)
                {
                    commandText +=
                        "Insert into InvoicePaymentDetails(" +
                        "\tInvoiceNumber, " +
                        "  SerieId, " +
                        "  DocumentTypeId, " +
                        "  CurrencyId, " +
                        "  CurrencyRate, " +
                        "  PaymentTypeId, " +
                        "  Total, " +
                        "  PaymentMechanism, " +
                        "   IsChange, " +
                        "   TipValue, " +
                        "   ChildGuid " +
                        ")" +
                        "values(" +
                        "\t@p_invoiceNumber" + i.ToString() + ", " +
                        "  @p_serieId" + i.ToString() + ", " +
                        "  @p_documentTypeId" + i.ToString() + ", " +
                        "  @p_currencyId" + i.ToString() + ", " +
                        "   @p_currencyRate" + i.ToString() + ", " +
                        "   @p_paymentTypeId" + i.ToString() + ", " +
                        "   @p_total" + i.ToString() + ", " +
                        "   @p_paymentMechanism" + i.ToString() + ", " +
                        "   @p_isChange" + i.ToString() + ", " +
                        "   @p_tipvalue" + i.ToString() + ", " +
                        "   @p_childGuid" + i.ToString() + " " +
                        ");";

                    commandParameters.Add(new MySqlParameter("@p_invoiceNumber" + i.ToString(), (object)payment.InvoiceNumber));
                    commandParameters.Add(new MySqlParameter("@p_serieId" + i.ToString(), (object)payment.SerieId));
                    commandParameters.Add(new MySqlParameter("@p_documentTypeId" + i.ToString(), (object)payment.DocumentTypeId));
                    commandParameters.Add(new MySqlParameter("@p_currencyId" + i.ToString(), (object)payment.CurrencyId));
                    commandParameters.Add(new MySqlParameter("@p_currencyRate" + i.ToString(), (object)payment.CurrencyRate));
                    commandParameters.Add(new MySqlParameter("@p_paymentTypeId" + i.ToString(), (object)payment.PaymentTypeId));
                    commandParameters.Add(new MySqlParameter("@p_total" + i.ToString(), (object)payment.Total));
                    commandParameters.Add(new MySqlParameter("@p_paymentMechanism" + i.ToString(), (object)payment.PaymentMechanism));
                    commandParameters.Add(new MySqlParameter("@p_isChange" + i.ToString(), (object)payment.IsChange));
                    commandParameters.Add(new MySqlParameter("@p_tipValue" + i.ToString(), (object)payment.TipValue));
                    // ChildGuid is sent as its string form, which the select methods turn back
                    // into a Guid by parsing the text.
                    commandParameters.Add(new MySqlParameter("@p_childGuid" + i.ToString(), (object)payment.ChildGuid.ToString()));
                    
                    // The counter is increased only after both the statement and its parameters
                    // are added, so the next item gets a fresh suffix.
                    i++;
                }

                result = ExecuteCommand(commandText, commandParameters.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Updates each payment in its row, chosen by Id, through one batched command that uses the
        /// same position-suffix scheme as the insert. ChildGuid is not part of the Set list, so it
        /// keeps its stored value. A payment whose Id matches no row changes nothing. Returns the
        /// ExecuteCommand result, or -1 after a logged exception.
        /// </summary>
        public int UpdateInvoiceDetailsHeadersList(List<InvoicePaymentDetailsBE> invoicePaymentDetailsList)
        {
            string commandText;
            List<MySqlParameter> commandParameters;
            int i;

            int result;
            try
            {
                commandText = string.Empty;
                commandParameters = new List<MySqlParameter>();
                i = 0;

                foreach (InvoicePaymentDetailsBE payment in invoicePaymentDetailsList)
                {
                    commandText +=
                        "Update InvoicePaymentDetails Set" +
                        "\tInvoiceNumber = @p_invoiceNumber" + i.ToString() + ", " +
                        "  SerieId = @p_serieId" + i.ToString() + ", " +
                        "  DocumentTypeId = @p_documentTypeId" + i.ToString() + ", " +
                        "  CurrencyId = @p_currencyId" + i.ToString() + ", " +
                        "   CurrencyRate = @p_currencyRate" + i.ToString() + ", " +
                        "   PaymentTypeId = @p_paymentTypeId" + i.ToString() + ", " +
                        "   Total = @p_total" + i.ToString() + ", " +
                        "   PaymentMechanism = @p_paymentMechanism" + i.ToString() + ", " +
                        "   IsChange = @p_isChange" + i.ToString() + ", " +
                        "   TipValue = @p_tipvalue" + i.ToString() + " " +
                        "Where Id = @p_id" + i.ToString() + ";";

                    commandParameters.Add(new MySqlParameter("@p_invoiceNumber" + i.ToString(), (object)payment.InvoiceNumber));
                    commandParameters.Add(new MySqlParameter("@p_serieId" + i.ToString(), (object)payment.SerieId));
                    commandParameters.Add(new MySqlParameter("@p_documentTypeId" + i.ToString(), (object)payment.DocumentTypeId));
                    commandParameters.Add(new MySqlParameter("@p_currencyId" + i.ToString(), (object)payment.CurrencyId));
                    commandParameters.Add(new MySqlParameter("@p_currencyRate" + i.ToString(), (object)payment.CurrencyRate));
                    commandParameters.Add(new MySqlParameter("@p_paymentTypeId" + i.ToString(), (object)payment.PaymentTypeId));
                    commandParameters.Add(new MySqlParameter("@p_total" + i.ToString(), (object)payment.Total));
                    commandParameters.Add(new MySqlParameter("@p_paymentMechanism" + i.ToString(), (object)payment.PaymentMechanism));
                    commandParameters.Add(new MySqlParameter("@p_isChange" + i.ToString(), (object)payment.IsChange));
                    commandParameters.Add(new MySqlParameter("@p_tipvalue" + i.ToString(), (object)payment.TipValue));
                    // Id is bound only for the Where clause. It selects the row and is never
                    // itself changed.
                    commandParameters.Add(new MySqlParameter("@p_id" + i.ToString(), (object)payment.Id));

                    i++;
                }

                result = ExecuteCommand(commandText, commandParameters.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = -1;
            }

            return result;

        }

        /// <summary>
        /// Deletes every payment row of one document, matching DocumentHeaderBE.Number against
        /// InvoiceNumber together with the serie and document type. Returns the ExecuteCommand
        /// result, or -1 after a logged exception.
        /// </summary>
        public int DeleteInvoiceDetailsHeadersList(DocumentHeaderBE documentHeader)
        {
            MySqlParameter[] parameters;
            string commandText;

            int result;

            parameters = new MySqlParameter[3];
            commandText = "Delete from InvoicePaymentDetails" +
                "\tWhere" +
                "\t\tInvoiceNumber = @p_invoiceNumber and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId;";

            try
            {

                // The header's Number property fills the InvoiceNumber key, which is the same link
                // the list select uses.
                parameters[0] = new MySqlParameter("@p_invoiceNumber", (object)documentHeader.Number);
                parameters[1] = new MySqlParameter("@p_serieId", (object)documentHeader.SerieId);
                parameters[2] = new MySqlParameter("@p_documentTypeId", (object)documentHeader.DocumentTypeId);

                result = ExecuteCommand(commandText, parameters);
                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Lists closed, undeleted documents whose CloseDate falls on the session date, newest
        /// number first, so one can be picked for payment cancellation. The placeholders in angle
        /// brackets are replaced before the query runs. There is no try/catch, so database and
        /// conversion errors reach the caller.
        /// </summary>
        public List<CancelObjectBE> GetCancelObjectsList(bool terminalOnly, bool userOnly, int table)
        {
            List<CancelObjectBE> result = new List<CancelObjectBE>();
            CancelObjectBE cancelObject = new CancelObjectBE();
            // The left joins keep documents that lack a matching terminal, user or type row, and
            // ifnull gives an empty description in that case. The time window runs from 00:00 to
            // 23:59:59 of the same day.
            string sql = "select " +
                    "DocumentsHeaders.SaleZoneAreaObjectId, " +
                    "DocumentsHeaders.Number, " +
                    "DocumentsHeaders.SerieId, " +
                    "DocumentsHeaders.DocumentTypeId, " +
                    "ifnull(XConfigDocumentsTypes.Description,'') as DocumentDescription, " +
                    "DocumentsHeaders.CloseDate, " +
                    "DocumentsHeaders.Terminal, " +
                    "ifnull(XConfigTerminals.Description,'') as TerminalDescription, " +
                    "DocumentsHeaders.CloseUserId, " +
                    "ifnull(Users.Name,'') as UserName, " +
                    "EntityKeyId, " +
                    "DocumentsHeaders.Total " +
                "from DocumentsHeaders " +
                "left join XConfigTerminals on " +
                "    DocumentsHeaders.Terminal = XConfigTerminals.Id " +
                "left join Users on " +
                "    DocumentsHeaders.CloseUserId = Users.Id " +
                "left join XConfigDocumentsTypes on " +
                "    DocumentsHeaders.DocumentTypeId = XconfigDocumentsTypes.Id " +
                "where " +
                "    (DocumentsHeaders.CloseDate >= '<<SESSIONDATE>> 00:00' and DocumentsHeaders.CloseDate <= '<<SESSIONDATE>> 23:59:59') " +
                "    and DocumentsHeaders.Deleted = 0 " +
                "    and DocumentsHeaders.CloseUserId is not null " +
                "    and not (XConfigDocumentsTypes.KeyId = 'FCR' and XConfigDocumentsTypes.CheckingAccountFlow = 2) " +
                "    and not (XConfigDocumentsTypes.KeyId = 'NCC' and XConfigDocumentsTypes.CheckingAccountFlow = 2) \t\t " +
                    "<<TERMINALONLY>> \t\t " + 
                    "<<USERONLY>> \t\t " +
                    "<<TABLEID>> " +
                "order by Number desc ";

            // Each optional placeholder becomes either an extra "and" clause or a single space, so
            // the where clause stays valid when a filter is off. The terminal filter uses
            // IniFile.Terminal, and the user filter uses GlobalVars.GlobalEmployeeNumber.
            sql = sql.Replace("<<TERMINALONLY>>", 
                              (terminalOnly ? "        and DocumentsHeaders.Terminal = " + IniFile.Terminal.ToString() : " "));
            sql = sql.Replace("<<USERONLY>>",
                              (userOnly ? "        and DocumentsHeaders.CloseUserId = " + GlobalVars.GlobalEmployeeNumber.ToString() : " "));
            // The session date is written as four-digit year, two-digit month and two-digit day
            // joined by dashes. For example, month 3 and day 5 become "03" and "05". The
            // placeholder appears twice in the text, and Replace fills both.
            sql = sql.Replace("<<SESSIONDATE>>", 
                              GlobalVars.SessionDate.Year.ToString("0000") + "-" +  
                              GlobalVars.SessionDate.Month.ToString("00") + "-" +
                              GlobalVars.SessionDate.Day.ToString("00"));
            // When the program is Restorations, a positive table filters on SaleZoneAreaObjectId.
            // Otherwise it filters on the document Number. For example, table 12 under
            // Restorations adds "and DocumentsHeaders.SaleZoneAreaObjectId = 12", while zero or a
            // negative value adds nothing.
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.Restorations) {
                sql = sql.Replace("<<TABLEID>>", (table <= 0 ? " " : 
                    "\tand DocumentsHeaders.SaleZoneAreaObjectId = " + table.ToString()));
            } else {
                sql = sql.Replace("<<TABLEID>>", (table <= 0 ? " " : 
                    "    and DocumentsHeaders.Number = " + table.ToString()));
            }

            // A null table from GetDataTable gives an empty list.
            DataTable dtTemp = Db.CurrentDatabase.GetDataTable(sql);
            if (dtTemp != null)
            {
                for (int i = 0; i < dtTemp.Rows.Count; i++)
                {
                    // A new object is made for each row, so the list items do not share one
                    // instance.
                    cancelObject = new CancelObjectBE();
                    // The columns are converted without IsNull checks. The where clause ensures
                    // only that CloseUserId is not NULL.
                    cancelObject.TableNumber = Convert.ToInt32(dtTemp.Rows[i]["SaleZoneAreaObjectId"].ToString());
                    cancelObject.DocumentNumber = Convert.ToInt32(dtTemp.Rows[i]["Number"].ToString());
                    cancelObject.DocumentSerie = Convert.ToInt32(dtTemp.Rows[i]["SerieId"].ToString());
                    cancelObject.DocumentType = Convert.ToInt32(dtTemp.Rows[i]["DocumentTypeId"].ToString());
                    cancelObject.DocumentTypeDescription = dtTemp.Rows[i]["DocumentDescription"].ToString();
                    cancelObject.DocumentCloseDateTime = Convert.ToDateTime(dtTemp.Rows[i]["CloseDate"].ToString());
                    cancelObject.TerminalId = Convert.ToInt32(dtTemp.Rows[i]["Terminal"].ToString());
                    cancelObject.TerminalDescription = dtTemp.Rows[i]["TerminalDescription"].ToString();
                    cancelObject.CloseUserId = Convert.ToInt32(dtTemp.Rows[i]["CloseUserId"].ToString());
                    cancelObject.UserName = dtTemp.Rows[i]["UserName"].ToString();
                    // The document total is parsed through StringUtils.StringToDecimal, the same
                    // way as the payment totals above.
                    cancelObject.DocumentTotal = StringUtils.StringToDecimal(dtTemp.Rows[i]["Total"].ToString());
                    cancelObject.EntityKeyId = dtTemp.Rows[i]["EntityKeyId"].ToString();

                    result.Add(cancelObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards to the CancelPayment overload with DocumentsHeaders and DocumentsBodys as the
        /// header and body tables. The other arguments are passed on unchanged.
        /// </summary>
        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, bool sendToTempTable)
        {
            CancelPayment(cancelObject, destinationTable, "DocumentsHeaders", "DocumentsBodys", sendToTempTable);
        }
        #endregion
    }
}
