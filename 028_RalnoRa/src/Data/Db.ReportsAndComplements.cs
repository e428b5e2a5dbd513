using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public static partial class Db
    {
    #region FunctionPasswordsBELogic

        /// <summary>
        /// Inserir FunctionPasswords
        /// </summary>
        public static int FunctionPasswordsInsert(FunctionPasswordsBE functionPassword)
        {
            // Every save and delete wrapper below returns the same codes: 0 on success, 9000 plus
            // the provider's ErrorCode for a database error, and 1 for any other failure. Callers
            // must test for non-zero, not for a specific range.
            try
            {
                CurrentDatabase.FunctionPasswordsInsert(functionPassword);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                // ErrorCode is already an int, so Convert.ToInt32 does not change it. For example,
                // an ErrorCode of 5 gives 9005. A negative ErrorCode gives a result below 9000.
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                // Non-database failures all collapse to 1, so the detail is only in the log.
                return 1;
            }
        }
        /// <summary>
        /// Actualiza FunctionPasswords
        /// </summary>
        public static int FunctionPasswordsUpdate(FunctionPasswordsBE functionPassword)
        {
            try
            {
                CurrentDatabase.FunctionPasswordsUpdate(functionPassword);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return 1;
            }
        }
        /// <summary>
        /// Elimina a FunctionPasswords
        /// </summary>
        public static int FunctionPasswordsDelete(FunctionPasswordsBE functionPassword)
        {
            try
            {
                CurrentDatabase.FunctionPasswordsDelete(functionPassword);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return 1;
            }
        }
        /// <summary>
        /// Procura a FunctionPasswords
        /// </summary>
        public static FunctionPasswordsBE FunctionPasswordsSelect(string functionPasswordFunction)
        {
            // Returns null after logging any failure, so a null result does not by itself tell the
            // caller why nothing came back.
            try
            {
                return CurrentDatabase.FunctionPasswordsSelect(functionPasswordFunction);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return null;
            }
        }

    #endregion

    #region DeliveryBELogic
        /// <summary>
        /// Inserir a Delivery
        /// </summary>
        public static int DeliveryInsert(DeliveryBE delivey)
        {
            try
            {
                CurrentDatabase.DeliveryInsert(delivey);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return 1;
            }
        }
        /// <summary>
        /// Actualiza a Delivery
        /// </summary>
        public static int DeliveryUpdate(DeliveryBE delivey)
        {
            try
            {
                CurrentDatabase.DeliveryUpdate(delivey);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return 1;
            }
        }

        /// <summary>
        /// Elimina a Delivery
        /// </summary>
        public static int DeliveryDelete(DeliveryBE delivey)
        {
            try
            {
                CurrentDatabase.DeliveryDelete(delivey);
                return 0;
            }
            catch (System.Data.Common.DbException exception)
            {
                Log.Write(exception);
                return 9000 + Convert.ToInt32(exception.ErrorCode);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return 1;
            }
        }

        /// <summary>
        /// Procura a Delivery
        /// </summary>
        public static DeliveryBE DeliverySelect(int deliveyId)
        {
            try
            {
                return CurrentDatabase.DeliverySelect(deliveyId);
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return null;
            }
        }
        #endregion

    /// <summary>
    /// Get all entries from a specified report type
    /// </summary>
    /// <param name="reptype">The report type</param>
    /// <param name="inicialDate">The initial Date</param>
    /// <param name="finalDate">The final Date</param>
    /// <param name="reportQuery">The report Query</param>
    /// <param name="filterParameters">The filter parameters</param>
    /// <returns>Returns a DataTable with all the information of the specified report</returns>
    public static DataTable GetReportInfo(ReportType reptype, DateTime inicialDate, DateTime finalDate, out string reportQuery, string[] filterParameters = null)
    {
        // The out parameter must be set on every path. That is why the catch assigns an empty
        // string before returning null.
        try
        {
            return CurrentDatabase.GetReportInfo(reptype, inicialDate, finalDate, out reportQuery, filterParameters);
        }
        catch (Exception exception)
        {
            Log.Write(exception);
            reportQuery = "";
            return null;
        }
    }

    /// <summary>
    /// Gets the report information based on a report type, initial, and final date, and a dictionary containing the respective parameters in key/values pairs.
    /// </summary>
    /// <param name="reptype">The report type.</param>
    /// <param name="inicialDate">The initial date.</param>
    /// <param name="finalDate">The final date.</param>
    /// <param name="reportQuery">The report query.</param>
    /// <param name="filterParameters">The filter parameters.</param>
    /// <returns>Returns a DataTable with the information of the table based on the previously parameters.</returns>
    public static DataTable GetReportInfo(ReportType reptype, DateTime inicialDate, DateTime finalDate, out string reportQuery, Dictionary<string, RequestUIParameter> filterParameters)
    {
        // The dictionary is turned into the positional string array the database layer expects. A
        // missing key, such as "Terminals", throws KeyNotFoundException. That ends up in the
        // catch, so the method returns null and an empty query.
        try{
            // Stays null for report types without a case here, and for DeliveryReport. The
            // database layer then receives no filters.
            string[] arrFilterParameters = null;
            switch(reptype)
            {
                 case ReportType.TotalItemsByItemGroup:
                    // Fixed slot layout: 0 terminals, 1 view, 2 and 3 start and end dates, 4
                    // groups, 5 and 6 start and end times. The slots are read by position, so they
                    // must not be reordered.
                    arrFilterParameters = new string[7];

                    // With no ';' the whole value is treated as a single terminal.
                    string[] objArray = new string[] { filterParameters["Terminals"].Value.ToString() };
                    // When the value holds ';', slot 0 starts as an empty string instead of null.
                    // Concatenating onto null also works in C#, but an empty input then stays null
                    // rather than "".
                    if (filterParameters["Terminals"].Value.ToString().Contains(";"))
                    {
                        arrFilterParameters[0] = "";
                        // Splitting "A;B;" yields "A", "B" and a trailing empty entry. The
                        // empty-string check below drops empty entries.
                        objArray = filterParameters["Terminals"].Value.ToString().Split(new char[] { ';' });
                    }
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(objArray[i]))
                        {
                            // Each entry is quoted and has its single quotes doubled, so "O'Neil"
                            // becomes 'O''Neil'. This builds an SQL IN-style list, for example
                            // "A;B" gives "'A','B',".
                            arrFilterParameters[0] = arrFilterParameters[0] + "'" + objArray[i].Replace("'", "''") + "',";
                        }
                    }
                    // Skipped when no non-empty terminal was given. Otherwise LastIndexOf would
                    // return -1 and Remove would throw.
                    if (!string.IsNullOrEmpty(arrFilterParameters[0]))
                    {
                        // Drops only the final trailing comma: "'A','B'," becomes "'A','B'".
                        arrFilterParameters[0] = arrFilterParameters[0].Remove(arrFilterParameters[0].LastIndexOf(","), 1);
                    }

                     // Unlike slot 0, the groups slot always starts as "". An empty groups filter
                     // is therefore "" and never null.
                     arrFilterParameters[4] = "";

                    // Same quoting and joining as for terminals, applied to "Groups".
                    objArray = new string[] { filterParameters["Groups"].Value.ToString() };
                    if (filterParameters["Groups"].Value.ToString().Contains(";"))
                    {
                        arrFilterParameters[4] = "";
                        objArray = filterParameters["Groups"].Value.ToString().Split(new char[] { ';' });
                    }
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(objArray[i]))
                        {
                            arrFilterParameters[4] = arrFilterParameters[4] + "'" + objArray[i].Replace("'", "''") + "',";
                        }
                    }
                    if (!string.IsNullOrEmpty(arrFilterParameters[4]))
                    {
                        arrFilterParameters[4] = arrFilterParameters[4].Remove(arrFilterParameters[4].LastIndexOf(","), 1);
                    }

                     // View uses CurrentValue, while the dates and times below use Value.
                     arrFilterParameters[1] = filterParameters["View"].CurrentValue.ToString();
                     // Dates are formatted as yyyy-MM-dd and times as HH:mm:ss, in invariant-style
                     // digits. For example, 5 March 2024 becomes "2024-03-05" and 9:07 PM becomes
                     // "21:07:00". Convert.ToDateTime throws if the value cannot be parsed.
                     arrFilterParameters[2] = Convert.ToDateTime(filterParameters["InitialDate"].Value).ToString("yyyy-MM-dd");
                     arrFilterParameters[3] = Convert.ToDateTime(filterParameters["EndDate"].Value).ToString("yyyy-MM-dd");
                     arrFilterParameters[5] = Convert.ToDateTime(filterParameters["InitialTime"].Value).ToString("HH:mm:ss"); 
                     arrFilterParameters[6] = Convert.ToDateTime(filterParameters["EndTime"].Value).ToString("HH:mm:ss");                    
                     break;
                // No filters are built for this report. The array is passed on as null.
                case ReportType.DeliveryReport:
                         break;
                case ReportType.TotalUserCommission:
                         // Single-slot array holding the selected commission type.
                         arrFilterParameters = new string[1];
                         arrFilterParameters[0] = filterParameters["CommissionType"].CurrentValue.ToString();
                        break;
                case ReportType.TotalByPaymentType:
                    arrFilterParameters = new string[1];
                    // Reads the key spelled "GrupedMode". The dictionary key must match this
                    // spelling exactly.
                    arrFilterParameters[0] = filterParameters["GrupedMode"].CurrentValue.ToString(); 
                    break;

            }          

            // The inicialDate and finalDate arguments are passed on unchanged, alongside the dates
            // also placed in slots 2 and 3.
            return CurrentDatabase.GetReportInfo(reptype, inicialDate, finalDate, out reportQuery, arrFilterParameters);
        }catch(Exception exception)
        {
            Log.Write(exception);
            reportQuery = "";
            return null;
        }
    }

    /// <summary>
    /// Forwards the prepared parameters unchanged. Returns null after logging on any failure.
    /// </summary>
    public static System.Data.DataSet GetDataSetReportInfo(ReportType reptype, DateTime inicialDate, DateTime finalDate, IDbDataParameter[] parameters) {
        try
        {
            return CurrentDatabase.GetDataSetReportInfo(reptype, inicialDate, finalDate, parameters);
        }
        catch (Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Lista a informação dos objectos que podem ser cancelados fazendo a gestão da permissão do user, e do terminal.
    /// </summary>
    /// <param name="terminalOnly">Indica se somente os documentos do terminal deverão ser lidos.</param>
    /// <param name="userOnly">Indica se somente os documentos do utilizador deverão ser lidos.</param>
    /// <param name="table">Indica se a informação deverá ser procurada nas tabelas temporárias ou na definitiva.<br/>
    /// <c>0</c>, Tabelas temporárias de facturação;<br/>
    /// <c>1</c>, Tabelas definitivas de facturação.</param>
    /// <returns>Devolve a lista dos documentos que podem ser cancelados.</returns>
    public static List<CancelObjectBE> GetCancelObjectsList(bool terminalOnly, bool userOnly, int table)
    {
        try
        {
            // table selects the source: 0 for the temporary billing tables, 1 for the definitive
            // ones. A null result means the lookup failed.
            return CurrentDatabase.GetCancelObjectsList(terminalOnly, userOnly, table);
        }catch (Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Cancels a document, with a destination, specifing also the headerTable and the bodyTable.
    /// </summary>
    /// <param name="cancelObject">The canceled invoice</param>
    /// <param name="destinationTable">The destination table of cancellation. 0 for sending cancellation to temporary invoice tables, and 1 for sending cancellation to normalized invoice tables.</param>
    /// <param name="sendToTempTable">If the invoice that is cancelled is in temporary tables, the new cancellation document can be saved on temporary tables too, in order to be appear for the cashiers to print it.</param>
    public static void CancelPayment(CancelObjectBE cancelObject, int destinationTable, bool sendToTempTable)
    {
        // Uses the default "DocumentsHeaders" and "DocumentsBodys" table names. These must match
        // the real table names, including the "Bodys" spelling.
        CancelPayment(cancelObject, destinationTable, "DocumentsHeaders", "DocumentsBodys", sendToTempTable);
    }

    /// <summary>
    /// Cancels a document, with a destination, specifing also the headerTable and the bodyTable.
    /// </summary>
    /// <param name="cancelObject">The canceled invoice</param>
    /// <param name="destinationTable">The destination table of cancellation. 0 for temporary tables,and 1 for normalized tables.</param>
    /// <param name="headerTable">The header table name.</param>
    /// <param name="bodyTable">The body table used.</param>
    /// <param name="sendToTempTable">If the invoice that is cancelled is in temporary tables, the new cancellation document can be saved on temporary tables too, in order to be appear for the cashiers to print it.</param>
    public static void CancelPayment(CancelObjectBE cancelObject, int destinationTable, string headerTable, string bodyTable, bool sendToTempTable)
    {
        try
        {
            // destinationTable is 0 for the temporary tables and 1 for the normalized ones.
            CurrentDatabase.CancelPayment(cancelObject, destinationTable, headerTable, bodyTable, sendToTempTable);
        }catch (Exception exception)
        {
            // Failures are logged and then rethrown, so callers know the cancellation did not
            // happen.
            Log.Write(exception);
            throw;
        }
    }

    public static List<CheckingAccountCustomersBE> GetAllFromCustomer(string customerKeyId)
    {
        try
        {
            // Returns null after logging any failure. An empty list and a failure are therefore
            // reported differently.
            return CurrentDatabase.GetAllFromCustomer(customerKeyId);
        }catch(Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #region CheckingAccountCustomersView

    #region CheckingAccountCustomersViewBELogic

    /// <summary>
    /// Procura todos de CheckingAccountCustomersView
    /// </summary>
    public static List<Entity> GetAllCustomerWithCA()
    {
        try
        {
            return CurrentDatabase.GetAllCustomerWithCA();
        }catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion

    #endregion

    #region EmployeeCheckingBELogic

    /// <summary>
    /// Inserir EmployeeChecking
    /// </summary>
    public static int EmployeeCheckingInsert(EmployeeCheckingBE employeeCheckin)
    {
        try
        {
            // Same return-code convention as the other save wrappers: 0, 9000 plus ErrorCode, or
            // 1.
            CurrentDatabase.EmployeeCheckingInsert(employeeCheckin);
            return 0;
        }catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza EmployeeChecking
    /// </summary>
    public static int EmployeeCheckingUpdate(EmployeeCheckingBE employeeCheckin)
    {
        try
        {
            CurrentDatabase.EmployeeCheckingUpdate(employeeCheckin);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a EmployeeChecking
    /// </summary>
    public static int EmployeeCheckingDelete(EmployeeCheckingBE employeeCheckin)
    {
        try
        {
            CurrentDatabase.EmployeeCheckingDelete(employeeCheckin);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a EmployeeChecking
    /// </summary>
    public static EmployeeCheckingBE EmployeeCheckingSelect(int employeeCheckinId)
    {
        try
        {
            return CurrentDatabase.EmployeeCheckingSelect(employeeCheckinId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion

    #region ItemsExtraFieldsBELogic

    /// <summary>
    /// Inserir ItemsExtraFields
    /// </summary>
    public static int ItemsExtraFieldsInsert(ItemsExtraFieldsBE itemsExtraField)
    {
        try
        {
            CurrentDatabase.ItemsExtraFieldsInsert(itemsExtraField);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza ItemsExtraFields
    /// </summary>
    public static int ItemsExtraFieldsUpdate(ItemsExtraFieldsBE itemsExtraField)
    {
        try
        {
            CurrentDatabase.ItemsExtraFieldsUpdate(itemsExtraField);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a ItemsExtraFields
    /// </summary>
    public static int ItemsExtraFieldsDelete(ItemsExtraFieldsBE itemsExtraField)
    {
        try
        {
            CurrentDatabase.ItemsExtraFieldsDelete(itemsExtraField);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a ItemsExtraFields
    /// </summary>
    public static ItemsExtraFieldsBE ItemsExtraFieldsSelect(string itemKeyId)
    {
        try
        {
            return CurrentDatabase.ItemsExtraFieldsSelect(itemKeyId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }
    /// <summary>
    /// Procura todos de ItemsExtraFields
    /// </summary>
    public static List<ItemsExtraFieldsBE> GetAllOfItem()
    {
        try
        {
            return CurrentDatabase.GetAllOfItem();
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }
    /// <summary>
    /// Overload without keys. The keyed overload below forwards the array unchanged, including a
    /// null array.
    /// </summary>
    public static DataTable GetAllItemsExtraFields()
    {
        try
        {
            return CurrentDatabase.GetAllItemsExtraFields();
        }
        catch (Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    public static DataTable GetAllItemsExtraFields(string[] KeyIds)
    {
        try
        {
            // Any failure, including a bad key array, is logged and returned as null.
            return CurrentDatabase.GetAllItemsExtraFields(KeyIds);
        }
        catch (Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }
    #endregion

    #region InvoicePaymentDetailsBELogic

    /// <summary>
    /// Inserir InvoicePaymentDetails
    /// </summary>
    public static int InvoicePaymentDetailsInsert(InvoicePaymentDetailsBE invoicePaymentDetail)
    {
        try
        {
            CurrentDatabase.InvoicePaymentDetailsInsert(invoicePaymentDetail);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza InvoicePaymentDetails
    /// </summary>
    public static int InvoicePaymentDetailsUpdate(InvoicePaymentDetailsBE invoicePaymentDetail)
    {
        try
        {
            CurrentDatabase.InvoicePaymentDetailsUpdate(invoicePaymentDetail);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a InvoicePaymentDetails
    /// </summary>
    public static int InvoicePaymentDetailsDelete(InvoicePaymentDetailsBE invoicePaymentDetail)
    {
        try
        {
            CurrentDatabase.InvoicePaymentDetailsDelete(invoicePaymentDetail);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a InvoicePaymentDetails
    /// </summary>
    public static InvoicePaymentDetailsBE InvoicePaymentDetailsSelect(int invoicePaymentDetailId)
    {
        try
        {
            return CurrentDatabase.InvoicePaymentDetailsSelect(invoicePaymentDetailId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Procura todos os InvoicePaymentDetails de um dado documento no cabeçalho
    /// </summary>
    /// <param name="invoiceNumber">O número do documento de facturação.</param>
    /// <param name="invoiceSerieId">A id da série do documento.</param>
    /// <param name="invoiceDocumentTypeId">A id do tipo do documento.</param>
    public static List<InvoicePaymentDetailsBE> SelectInvoicePaymentDetailsHeaderList(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
    {
        try
        {
            // The document is identified by its number, series id and document type id together.
            return CurrentDatabase.SelectInvoicePaymentDetailsHeaderList(invoiceNumber, invoiceSerieId, invoiceDocumentTypeId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }
    #endregion

    #region DocumentsRelationsBELogic

    /// <summary>
    /// Inserir DocumentsRelations
    /// </summary>
    public static int DocumentsRelationsInsert(DocumentsRelationsBE documentsRelation)
    {
        try
        {
            CurrentDatabase.DocumentsRelationsInsert(documentsRelation);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza DocumentsRelations
    /// </summary>
    public static int DocumentsRelationsUpdate(DocumentsRelationsBE documentsRelation)
    {
        try
        {
            CurrentDatabase.DocumentsRelationsUpdate(documentsRelation);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a DocumentsRelations
    /// </summary>
    public static int DocumentsRelationsDelete(DocumentsRelationsBE documentsRelation)
    {
        try
        {
            CurrentDatabase.DocumentsRelationsDelete(documentsRelation);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a DocumentsRelations
    /// </summary>
    public static DocumentsRelationsBE DocumentsRelationsSelect(int documentsRelationId)
    {
        try
        {
            return CurrentDatabase.DocumentsRelationsSelect(documentsRelationId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Serve para retornar todas as relaçóes de pagamentos com um documento entre duas datas.
    /// </summary>
    /// <param name="initialDate">A data inicial para pesquisa.</param>
    /// <param name="finalDate">A data de fim para pesquisa</param>
    /// <returns>Returns a list with payment document realtions.</returns>
    public static List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate)
    {
        try
        {
            // The date bounds are forwarded unchanged. Whether they are inclusive is decided by
            // the database layer.
            return CurrentDatabase.GetDocumentsRelationBetween(initialDate, finalDate);
        }
        catch (Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Gets a list with all the relations of documents with paymento.
    /// </summary>
    public static List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
    {
        try
        {
            // The argument order here is number, serie, type. GetAllRelationsOf below takes type,
            // serie, number, so callers must not swap them.
            return CurrentDatabase.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Gets a list with all the payment associated with the specified document.
    /// </summary>
    public static List<DocumentsRelationsBE> GetAllRelationsOf(int documentTypeId, int serieId, int number)
    {
        try
        {
            // The argument order here is type, serie, number, the reverse of
            // GetHeaderDocumentRelationList.
            return CurrentDatabase.GetAllRelationsOf(documentTypeId, serieId, number);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion

    #region PizzaConfigBELogic

    /// <summary>
    /// Inserir PizzaConfig
    /// </summary>
    /// <param name="entityBE">O object PizzaConfig</param>
    public static int PizzaConfigInsert(PizzaConfigBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigInsert(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza PizzaConfig
    /// </summary>
    /// <param name="entityBE">O object PizzaConfig</param>
    public static int PizzaConfigUpdate(PizzaConfigBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigUpdate(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a PizzaConfig
    /// </summary>
    /// <param name="entityBE">O object PizzaConfig</param>
    public static int PizzaConfigDelete(PizzaConfigBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigDelete(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a PizzaConfig
    /// </summary>
    public static PizzaConfigBE PizzaConfigSelect(string itemkeyId)
    {
        try
        {
            return CurrentDatabase.PizzaConfigSelect(itemkeyId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion

    #region PizzaConfigItemBELogic

    /// <summary>
    /// Inserir PizzaConfigItem
    /// </summary>
    /// <param name="entityBE">O object PizzaConfigItem</param>
    public static int PizzaConfigItemInsert(PizzaConfigItemBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigItemInsert(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Actualiza PizzaConfigItem
    /// </summary>
    /// <param name="entityBE">O object PizzaConfigItem</param>
    public static int PizzaConfigItemUpdate(PizzaConfigItemBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigItemUpdate(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Elimina a PizzaConfigItem
    /// </summary>
    /// <param name="entityBE">O object PizzaConfigItem</param>
    public static int PizzaConfigItemDelete(PizzaConfigItemBE entityBE)
    {
        try
        {
            CurrentDatabase.PizzaConfigItemDelete(entityBE);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    /// <summary>
    /// Procura a PizzaConfigItem
    /// </summary>
    public static PizzaConfigItemBE PizzaConfigItemSelect(int entityID)
    {
        try
        {
            return CurrentDatabase.PizzaConfigItemSelect(entityID);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }


    /// <summary>
    /// Procura todos os cabecalhos de PizzaConfigItem dado uma Pizza
    /// </summary>
    public static List<PizzaConfigItemBE> PizzaConfigItemSelectAll(int pizzaConfigId)
    {
        try
        {
            return CurrentDatabase.PizzaConfigItemSelectAll(pizzaConfigId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Procura todos os cabecalhos de PizzaConfigItem
    /// </summary>
    public static List<PizzaConfigItemBE> PizzaConfigItemSelectAll()
    {
        try
        {
            return CurrentDatabase.PizzaConfigItemSelectAll();
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion

    #region ItemComplementBELogic

    /// <summary>
    /// Insere o complemento de um artigo.
    /// </summary>
    /// <param name="itemComplement">O complemento disponível no artigo.</param>
    /// <returns>O código de erro.</returns>
    public static int ItemComplementInsert(ItemComplementBE itemComplement)
    {
        try
        {
            CurrentDatabase.ItemComplementInsert(itemComplement);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }

    /// <summary>
    /// Elimina um complemento de um artigo.
    /// </summary>
    /// <param name="itemComplement">O complemento do artigo a eliminar.</param>
    /// <param name="complementType">O tipo do complemento.<br/>
    /// <c>0</c>, Todos os Complementos;<br/>
    /// <c>1</c>, Todos os complementos obrigatórios;<br/>
    /// <c>2</c>, Todos os complementos opcionais.</param>
    /// <returns>O código de erro.</returns>
    public static int ItemComplementDelete(ItemComplementBE itemComplement, ComplementType complementType)
    {
        try
        {
            // complementType selects which complements are removed: 0 for all, 1 for mandatory
            // only, 2 for optional only.
            CurrentDatabase.ItemComplementDelete(itemComplement, complementType);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }

    /// <summary>
    /// Elimina todos os complementos de um artigo.
    /// </summary>
    /// <param name="itemKeyId">O artigo.</param>
    /// <param name="complementType">O tipo do complemento.<br/>
    /// <c>0</c>, Todos os Complementos;<br/>
    /// <c>1</c>, Todos os complementos obrigatórios;<br/>
    /// <c>2</c>, Todos os complementos opcionais.</param>
    /// <returns>O código de erro.</returns>
    public static int ItemComplementDeleteAllItemKeyId(string itemKeyId, ComplementType complementType)
    {
        try
        {
            // Removes every complement of the item that matches complementType, not just a single
            // record.
            CurrentDatabase.ItemComplementDeleteAllItemKeyId(itemKeyId, complementType);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }

    /// <summary>
    /// Procura o complemento de um artigo.
    /// </summary>
    /// <param name="itemComplementItemKeyId">O complemento respectivo do artigo pesquisado.</param>
    /// <returns>A lista de complemnetos do artigo respectivo.</returns>
    public static List<ItemComplementBE> ItemComplementSelect(string itemComplementItemKeyId)
    {
        try
        {
            return CurrentDatabase.ItemComplementSelect(itemComplementItemKeyId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Procura todos os complementos de um determinado artigo.
    /// </summary>
    /// <param name="itemKeyId">O artigo.</param>
    /// <param name="complementType">O tipo do complemento.<br/>
    /// <c>0</c>, Todos os Complementos;<br/>
    /// <c>1</c>, Todos os complementos obrigatórios;<br/>
    /// <c>2</c>, Todos os complementos opcionais.</param>
    /// <returns>Lista de complementos do artigo.</returns>
    public static List<ItemComplementBE> ItemComplementSelectAll(string itemKeyId, ComplementType complementType)
    {
        try
        {
            return CurrentDatabase.ItemComplementSelectAll(itemKeyId, complementType);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Procura todos os complementos de um artigo caso tenha complementos.
    /// </summary>
    /// <param name="itemBE">O artigo a procurar os complementos.</param>
    /// <param name="recursive">Mostrar os complementos recursivamente.</param>
    /// <param name="complementType">O tipo do complemento.<br/>
    /// <c>0</c>, Todos os Complementos;<br/>
    /// <c>1</c>, Todos os complementos obrigatórios;<br/>
    /// <c>2</c>, Todos os complementos opcionais.</param>
    /// <param name="showGroupComplements">Parametro para mostrara zona de complementos por grupo.</param>
    /// <returns>Lista de complementos.</returns>
    public static List<ItemBE> GetAllItemComplement(ItemBE itemBE, bool recursive, ComplementType complementType, bool showGroupComplements)
    {
        try
        {
            // A null result means the lookup failed and was logged. It is not the same as an item
            // with no complements.
            return CurrentDatabase.GetAllItemComplement(itemBE, recursive, complementType, showGroupComplements);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Devolve a lista de complementos que não estão associados a um artigo.
    /// </summary>
    /// <param name="itemBE">O artigo.</param>
    /// <returns>Lista de complementos possiveis para associar a um artigo.</returns>
    public static List<ItemBE> GetAvaiableItemComplement(ItemBE itemBE)
    {
        try
        {
            return CurrentDatabase.GetAvaiableItemComplement(itemBE);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    /// <summary>
    /// Copia as definições dos complementos de um artigo para outro.
    /// </summary>
    /// <param name="fromItem">O artigo para onde copiar os dados.</param>
    /// <param name="toItem">O artigo de onde copiar os dados.</param>
    /// <returns>Valor lógico indicando se os dados foram copiados.</returns>
    public static bool ItemComplementCopy(string fromItem, string toItem)
    {
        try
        {
            // Returns false both when the database layer reports no copy and when an exception
            // occurred.
            return CurrentDatabase.ItemComplementCopy(fromItem, toItem);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return false;
        }
    }

    #endregion

    #region ItemGroupComplementBELogic

    /// <summary>
    /// Insere o registo de um complemento de grupo.
    /// </summary>
    /// <param name="itemGroupComplement">O complemento</param>
    /// <returns>O código de erro.</returns>
    public static int ItemGroupComplementInsert(ItemGroupComplementBE itemGroupComplement)
    {
        try
        {
            CurrentDatabase.ItemGroupComplementInsert(itemGroupComplement);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }
    
    /// <summary>
    /// Elimina um complemento de um grupo.
    /// </summary>
    /// <param name="itemGroupComplement">O complemento</param>
    /// <returns>O código de erro.</returns>
    public static int ItemGroupComplementDelete(ItemGroupComplementBE itemGroupComplement)
    {
        try
        {
            CurrentDatabase.ItemGroupComplementDelete(itemGroupComplement);
            return 0;
        }
        catch (System.Data.Common.DbException exception)
        {
            Log.Write(exception);
            return 9000 + Convert.ToInt32(exception.ErrorCode);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return 1;
        }
    }

    /// <summary>
    /// Procura o complemento de um grupo.
    /// </summary>
    /// <param name="itemGroupComplementGroupId">O grupo a procurar.</param>
    /// <returns>A lista de complemnetos do grupo respectivo.</returns>
    public static List<string> ItemGroupComplementSelect(int itemGroupComplementGroupId)
    {
        try
        {
            // Returns null after logging any failure.
            return CurrentDatabase.ItemGroupComplementSelect(itemGroupComplementGroupId);
        }
        catch (System.Exception exception)
        {
            Log.Write(exception);
            return null;
        }
    }

    #endregion
    }
}
