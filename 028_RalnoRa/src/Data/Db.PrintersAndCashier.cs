/*
 * Forwards printer, printer-queue, printer-order, document-printer, e-mail configuration,
 * reservation, happy hour, series discount, cash register, cashier summary, log, terminal sync,
 * barcode and board zone calls to the same-named methods of CurrentDatabase, and shapes each
 * outcome for the caller. From the queue region on, each insert, update and delete logs any
 * failure and returns a status: 0 when no exception occurred, 9000 plus the provider ErrorCode for
 * a DbException, and 1 otherwise. Most reads log and return null, cashier figures fall back to -1
 * or the current time, and the printer-manager, printer-existence and language methods rethrow.
 */
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data {
    /// <summary>
    /// Class that represents the Database that shall be used
    /// </summary>
    public static partial class Db {

        #region PrintersManager entries

        /// <summary>
        /// Hands the printer list to CurrentDatabase and returns its order list as given. Nothing
        /// is logged here and failures come back as exceptions, so callers must catch them, unlike
        /// the status-returning writes further down.
        /// </summary>
        public static System.Collections.Generic.List<PrinterOrderBE> PrinterManagerGetActivePrinterOrdersFromPrintersList(System.Collections.Generic.List<PrinterManagerBE> listPrinters) {
            System.Collections.Generic.List<PrinterOrderBE> list;
            try {
                list = CurrentDatabase.PrinterManagerGetActivePrinterOrdersFromPrintersList(listPrinters);
            }
            catch (Exception ex) {
                // Rethrows the caught exception object itself, so the try/catch adds no handling
                // of its own beyond passing the failure up.
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// Fetches the queue text for one order id. A failure reaches the caller as an exception,
        /// not as a null string.
        /// </summary>
        public static String PrinterManagerGetQueueText(int orderId) {
            String text;
            try {
                text = CurrentDatabase.PrinterManagerGetQueueText(orderId);
            }
            catch (Exception ex) {
                throw ex;
            }
            return text;
        }

        #endregion

        #region XConfigPrinters entries

        /// <summary>
        /// printerId is filled only through CurrentDatabase's out argument. If that call throws,
        /// the exception leaves this method before it returns, so a caller never reads an
        /// unassigned printerId.
        /// </summary>
        public static bool CheckIfPrinterExists(PrinterFixedBE printer, int configId, out int printerId) {
            bool res;
            try {
                res = CurrentDatabase.CheckIfPrinterExists(printer, configId, out printerId);
            }
            catch (Exception ex) {
                throw ex;
            }
            return res;
        }

        /// <summary>
        /// Insert or Update a record in Config Languages table
        /// </summary>
        public static int XConfigLanguageInsertOrUpdate(int configId, LanguageBE lang) {
            int result;
            try {
                // Unlike the Insert/Update/Delete wrappers below, the int returned here is
                // CurrentDatabase's own value, not a 0/9000/1 status built in this class. Callers
                // must read it with CurrentDatabase's meaning in mind.
                result = CurrentDatabase.XConfigLanguageInsertOrUpdate(configId, lang);
            }
            catch (Exception ex) {

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Delete a record in Config Languages table
        /// </summary>
        public static int XConfigLanguageDelete(int configId, LanguageBE lang) {
            int result;
            try {
                // Passes CurrentDatabase's int through unchanged, as the insert-or-update does.
                // Exceptions are rethrown instead of being turned into a status code.
                result = CurrentDatabase.XConfigLanguageDelete(configId, lang);
            }
            catch (Exception ex) {

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Selects a specific record
        /// </summary>
        /// <returns>entity object of record type</returns>
        public static LanguageBE XConfigLanguageSelect(int configId, int langId) {
            LanguageBE objToReturn;
            try {
                // Whatever CurrentDatabase returns for the config and language pair, including
                // null, is passed through. A failed query arrives as an exception instead.
                objToReturn = CurrentDatabase.XConfigLanguageSelect(configId, langId);
            }
            catch (Exception ex) {

                throw ex;
            }
            return objToReturn;
        }


        #endregion

        #region XConfigDocumentsPrinters Queue entries

        /// <summary>
        /// Turns the outcome into a status code instead of throwing. The result is 0 when
        /// CurrentDatabase.PrinterQueueInsert returns normally, 9000 plus ErrorCode for a
        /// DbException, and 1 for any other exception. Each failure is written to the log before
        /// the code is chosen.
        /// </summary>
        public static int PrinterQueueInsert(PrinterQueueBE printerQueue) {
            int result;
            try {
                CurrentDatabase.PrinterQueueInsert(printerQueue);
                // 0 only means no exception was raised. No affected-row count or generated id is
                // read back, and any value the inner call returns is ignored.
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                // ErrorCode is already an int, so Convert.ToInt32 leaves it as it is. For example,
                // ErrorCode 42 gives 9042, and a negative code such as -5 gives 8995, below 9000.
                // In the default unchecked context, a code above Int32.MaxValue minus 9000 wraps
                // to a negative result.
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                // 1 stands for any failure that is not a DbException.
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Follows the same status contract as PrinterQueueInsert. The queue object is handed to
        /// CurrentDatabase without being changed by this method.
        /// </summary>
        public static int PrinterQueueUpdate(PrinterQueueBE printerQueue) {
            int result;
            try {
                CurrentDatabase.PrinterQueueUpdate(printerQueue);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// A delete that matches no row still yields 0 unless CurrentDatabase throws, because only
        /// exceptions change the status here.
        /// </summary>
        public static int PrinterQueueDelete(PrinterQueueBE printerQueue) {
            int result;
            try {
                CurrentDatabase.PrinterQueueDelete(printerQueue);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Returns null both after a logged exception and whenever CurrentDatabase itself yields
        /// null. From the result alone, a caller cannot tell a missing queue entry from a failed
        /// query.
        /// </summary>
        public static PrinterQueueBE PrinterQueueSelect(int printerQueueId) {
            PrinterQueueBE objToReturn;
            try {
                objToReturn = CurrentDatabase.PrinterQueueSelect(printerQueueId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }
        #endregion

        #region XConfigDocumentsPrinters Orders entries

        /// <summary>
        /// Status-code write for printer orders. The values 0, 9000 plus ErrorCode, and 1 arise
        /// exactly as in PrinterQueueInsert.
        /// </summary>
        public static int PrinterOrderInsert(PrinterOrderBE printerOrder) {
            int result;
            try {
                CurrentDatabase.PrinterOrderInsert(printerOrder);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Any value produced by CurrentDatabase.PrinterOrderUpdate is discarded. The result
        /// reflects only whether, and how, an exception occurred.
        /// </summary>
        public static int PrinterOrderUpdate(PrinterOrderBE printerOrder) {
            int result;
            try {
                CurrentDatabase.PrinterOrderUpdate(printerOrder);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Deletes a printer order and reports through the same three status outcomes, logging
        /// before any nonzero code.
        /// </summary>
        public static int PrinterOrderDelete(PrinterOrderBE printerOrder) {
            int result;
            try {
                CurrentDatabase.PrinterOrderDelete(printerOrder);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Yields null on any logged exception, so callers should check for null before using the
        /// order.
        /// </summary>
        public static PrinterOrderBE PrinterOrderSelect(int printerOrderId) {
            PrinterOrderBE objToReturn;
            try {
                objToReturn = CurrentDatabase.PrinterOrderSelect(printerOrderId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }

        /// <summary>
        /// Returns a new Order Id and Job Id
        /// </summary>
        /// <returns>PrinterOrderBE objectId</returns>
        public static PrinterOrderBE PrinterOrderNewId (PrinterOrderBE order) {
            PrinterOrderBE objToReturn;
            try {
                // The order returned is whatever CurrentDatabase produces from the one passed in.
                // On failure this method returns null instead, so callers need a null check before
                // reading the new order and job ids.
                objToReturn = CurrentDatabase.PrinterOrderNewId(order);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }
        #endregion

        #region XConfigDocumentsPrinters entries

        /// <summary>
        /// Writes document-to-printer configuration rows using the shared status codes. A
        /// DbException with ErrorCode 1 gives 9001, which stays distinct from the plain 1 of a
        /// non-database failure.
        /// </summary>
        public static int XConfigDocumentsPrintersInsert(XConfigDocumentsPrintersBE xConfigDocumentsPrinter) {
            int result;
            try {
                CurrentDatabase.XConfigDocumentsPrintersInsert(xConfigDocumentsPrinter);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a document-printer row. Only the catch path decides the nonzero codes, and a
        /// normal return always gives 0.
        /// </summary>
        public static int XConfigDocumentsPrintersUpdate(XConfigDocumentsPrintersBE xConfigDocumentsPrinter) {
            int result;
            try {
                CurrentDatabase.XConfigDocumentsPrintersUpdate(xConfigDocumentsPrinter);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a document-printer row, with the same logging and status codes as the insert and
        /// update.
        /// </summary>
        public static int XConfigDocumentsPrintersDelete(XConfigDocumentsPrintersBE xConfigDocumentsPrinter) {
            int result;
            try {
                CurrentDatabase.XConfigDocumentsPrintersDelete(xConfigDocumentsPrinter);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Looks up one document-printer row by id, returning null after a logged failure.
        /// </summary>
        public static XConfigDocumentsPrintersBE XConfigDocumentsPrintersSelect(int xConfigDocumentsPrinterId) {
            XConfigDocumentsPrintersBE objToReturn;
            try {
                objToReturn = CurrentDatabase.XConfigDocumentsPrintersSelect(xConfigDocumentsPrinterId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }

        /// <summary>
        /// Returns the DataTable that CurrentDatabase builds for one function name. Null here means
        /// either a logged failure or a null from CurrentDatabase, so the caller should test for
        /// null before touching Rows.
        /// </summary>
        public static DataTable XConfigDocumentsPrintersGetFunctionConfig(string functionName) {
            DataTable objToReturn;
            try {
                objToReturn = CurrentDatabase.XConfigDocumentsPrintersGetFunctionConfig(functionName);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }

        /// <summary>
        /// Forwards the function name, its parameter and the terminal id in that order. On failure
        /// it returns null, like the function-config lookup.
        /// </summary>
        public static DataTable XConfigDocumentsPrintersGetDocumentsPrinters(string functionName, string functionParameter, int terminalId) {
            DataTable objToReturn;
            try {
                objToReturn = CurrentDatabase.XConfigDocumentsPrintersGetDocumentsPrinters(functionName, functionParameter, terminalId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }

        #endregion

        #region EmailConfiguration entries

        /// <summary>
        /// E-mail configuration writes follow the same log-then-status pattern: 0, 9000 plus
        /// ErrorCode, or 1.
        /// </summary>
        public static int EmailConfigurationInsert(EmailConfigurationBE emailconfig) {
            int result;
            try {
                CurrentDatabase.EmailConfigurationInsert(emailconfig);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates an e-mail configuration. Whatever CurrentDatabase returns is ignored, and only
        /// exceptions affect the result.
        /// </summary>
        public static int EmailConfigurationUpdate(EmailConfigurationBE emailconfig) {
            int result;
            try {
                CurrentDatabase.EmailConfigurationUpdate(emailconfig);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes an e-mail configuration with the same three possible status values.
        /// </summary>
        public static int EmailConfigurationDelete(EmailConfigurationBE emailconfig) {
            int result;
            try {
                CurrentDatabase.EmailConfigurationDelete(emailconfig);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// UserId defaults to 0 when omitted. It is forwarded first, ahead of TerminalId and
        /// FunctionId, so the argument order in the inner call differs from this method's own
        /// parameter order.
        /// </summary>
        public static EmailConfigurationBE EmailConfigurationSelect(int TerminalId, int FunctionId, int UserId = 0) {
            EmailConfigurationBE objToReturn;
            try {
                objToReturn = CurrentDatabase.EmailConfigurationSelect(UserId, TerminalId, FunctionId);
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                objToReturn = null;
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                objToReturn = null;
            }
            return objToReturn;
        }

        /// <summary>
        /// Null, rather than an empty list, is what this method itself returns after a logged
        /// failure.
        /// </summary>
        public static System.Collections.Generic.List<EmailConfigurationBE> EmailConfigurationSelectAll() {
            System.Collections.Generic.List<EmailConfigurationBE> configEmails;
            try {
                configEmails = CurrentDatabase.EmailConfigurationSelectAll();
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                configEmails = null;
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                configEmails = null;
            }
            return configEmails;
        }

        /// <summary>
        /// Lists the e-mail configurations of one terminal, returning null after any logged
        /// exception.
        /// </summary>
        public static System.Collections.Generic.List<EmailConfigurationBE> EmailConfigurationSelectAllOfTerminal(int terminal) {
            System.Collections.Generic.List<EmailConfigurationBE> configEmails;
            try {
                configEmails = CurrentDatabase.EmailConfigurationSelectAllOfTerminal(terminal);
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                configEmails = null;
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                configEmails = null;
            }
            return configEmails;
        }
        /// <summary>
        /// Lists the e-mail configurations of one user id, with the same null-on-failure behaviour
        /// as the terminal variant.
        /// </summary>
        public static System.Collections.Generic.List<EmailConfigurationBE> EmailConfigurationSelectAllOfUser(int userId) {
            System.Collections.Generic.List<EmailConfigurationBE> configEmails;
            try {
                configEmails = CurrentDatabase.EmailConfigurationSelectAllOfUser(userId);
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                configEmails = null;
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                configEmails = null;
            }
            return configEmails;
        }
        #endregion

        #region Reservations entries

        /// <summary>
        /// Reservation writes return 0 on success. A DbException gives 9000 plus ErrorCode and any
        /// other exception gives 1, each logged first.
        /// </summary>
        public static int ReservationInsert(ReservationBE reservation) {
            int result;
            try {
                CurrentDatabase.ReservationInsert(reservation);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a reservation. A nonzero result always comes with a log entry written just
        /// before it.
        /// </summary>
        public static int ReservationUpdate(ReservationBE reservation) {
            int result;
            try {
                CurrentDatabase.ReservationUpdate(reservation);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a reservation. A missing row is not reported here unless CurrentDatabase throws.
        /// </summary>
        public static int ReservationDelete(ReservationBE reservation) {
            int result;
            try {
                CurrentDatabase.ReservationDelete(reservation);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// The int parameter is passed straight on as the lookup key. The method returns null after
        /// a logged failure.
        /// </summary>
        public static ReservationBE ReservationSelect(int reservation)
        {
            ReservationBE reservationToReturn;
            try
            {
                reservationToReturn = CurrentDatabase.ReservationSelect(reservation);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                reservationToReturn = null;
            }
            return reservationToReturn;
        }

        #endregion

        #region HappyHour entries

        /// <summary>
        /// Happy-hour writes map outcomes to 0, 9000 plus ErrorCode, or 1, in the same way as the
        /// other writes.
        /// </summary>
        public static int HappyHourInsert(HappyHourBE happyHour) {
            int result;
            try {
                CurrentDatabase.HappyHourInsert(happyHour);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a happy hour and reports success only as the absence of an exception.
        /// </summary>
        public static int HappyHourUpdate(HappyHourBE happyHour) {
            int result;
            try {
                CurrentDatabase.HappyHourUpdate(happyHour);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a happy hour with the shared logging and status codes.
        /// </summary>
        public static int HappyHourDelete(HappyHourBE happyHour) {
            int result;
            try {
                CurrentDatabase.HappyHourDelete(happyHour);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the happy hour for an id, or null after logging a failure.
        /// </summary>
        public static HappyHourBE HappyHourSelect(int happyHourId) {
            HappyHourBE happyHourToReturn;
            try {
                happyHourToReturn = CurrentDatabase.HappyHourSelect(happyHourId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                happyHourToReturn = null;
            }
            return happyHourToReturn;
        }
        #endregion

        #region SeriesDiscount entries

        /// <summary>
        /// Series-discount writes use the shared status codes. For example, a DbException whose
        /// ErrorCode is 1062 yields 9000 + 1062 = 10062.
        /// </summary>
        public static int SeriesDiscountInsert(SeriesDiscountBE seriesDiscount) {
            int result;
            try {
                CurrentDatabase.SeriesDiscountInsert(seriesDiscount);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a series discount. Any return value from CurrentDatabase is dropped.
        /// </summary>
        public static int SeriesDiscountUpdate(SeriesDiscountBE seriesDiscount) {
            int result;
            try {
                CurrentDatabase.SeriesDiscountUpdate(seriesDiscount);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a series discount, logging before returning a nonzero code.
        /// </summary>
        public static int SeriesDiscountDelete(SeriesDiscountBE seriesDiscount) {
            int result;
            try {
                CurrentDatabase.SeriesDiscountDelete(seriesDiscount);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns a single series discount by id, or null after a logged exception.
        /// </summary>
        public static SeriesDiscountBE SeriesDiscountSelect(int seriesDiscountId) {
            SeriesDiscountBE seriesDiscountToReturn;
            try {
                seriesDiscountToReturn = CurrentDatabase.SeriesDiscountSelect(seriesDiscountId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                seriesDiscountToReturn = null;
            }
            return seriesDiscountToReturn;
        }

        /// <summary>
        /// Returns every series discount from CurrentDatabase, or null after a logged failure, so
        /// an empty result and a failure differ.
        /// </summary>
        public static List<SeriesDiscountBE> GetAllSeriesDiscount() {
            List<SeriesDiscountBE> seriesDiscountsToReturn;
            try {
                seriesDiscountsToReturn = CurrentDatabase.GetAllSeriesDiscount();
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                seriesDiscountsToReturn = null;
            }
            return seriesDiscountsToReturn;
        }

        /// <summary>
        /// Save a series discount after application
        /// </summary>
        /// <param name="serie">discount object</param>
        public static void SaveSeriesDiscountHistory(DateTime sessionDate, int saleZoneAreaObjectId, SeriesDiscountBE serie, Guid documentGuid) {
            // No try block here: any exception from CurrentDatabase propagates unlogged. The void
            // return also gives no status, unlike the other series-discount methods.
            CurrentDatabase.SaveSeriesDiscountHistory(sessionDate, saleZoneAreaObjectId, serie, documentGuid);
        }

        #endregion

        #region CashRegAdd entries

        /// <summary>
        /// Cash-register additions are written with the same 0, 9000 plus ErrorCode, or 1 result
        /// scheme.
        /// </summary>
        public static int CashRegAddInsert(CashRegAddBE cra) {
            int result;
            try {
                CurrentDatabase.CashRegAddInsert(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a cash-register addition. The nonzero codes come only from the two catch
        /// clauses.
        /// </summary>
        public static int CashRegAddUpdate(CashRegAddBE cra) {
            int result;
            try {
                CurrentDatabase.CashRegAddUpdate(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a cash-register addition, with the failure logged before its code is returned.
        /// </summary>
        public static int CashRegAddDelete(CashRegAddBE cra) {
            int result;
            try {
                CurrentDatabase.CashRegAddDelete(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the cash-register addition for an id, or null after logging.
        /// </summary>
        public static CashRegAddBE CashRegAddSelect(int craId) {
            CashRegAddBE cra;
            try {
                cra = CurrentDatabase.CashRegAddSelect(craId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                cra = null;
            }
            return cra;
        }

        #endregion

        #region Cashier mini-view
        /// <summary>
        /// Sales total for a terminal and document number. -1 marks a logged failure, so callers
        /// can test for it before showing the figure.
        /// </summary>
        public static double GetSalesSum(int terminal, int ndoc) {
            double sales;
            try {
                sales = CurrentDatabase.GetSalesSum(terminal, ndoc);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                sales = -1;
            }
            return sales;
        }

        /// <summary>
        /// Falls back to DateTime.Now after logging. The result is therefore always a usable date,
        /// and a failure reads as an opening at the current local time.
        /// </summary>
        public static DateTime GetDateOfOpening(int terminal, int ndoc) {
            DateTime opening;
            try {
                opening = CurrentDatabase.GetDateOfOpening(terminal, ndoc);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                opening = DateTime.Now;
            }
            return opening;
        }

        /// <summary>
        /// Per-payment-type rows for the cashier view. The list is null after a logged failure, so
        /// callers must check before iterating.
        /// </summary>
        public static System.Collections.Generic.List<CashierPaymentRow> GetSalesByPaymentType(int terminal, int ndoc) {
            System.Collections.Generic.List<CashierPaymentRow> rows;
            try {
                rows = CurrentDatabase.GetSalesByPaymentType(terminal, ndoc);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                rows = null;
            }
            return rows;
        }

        /// <summary>
        /// Opening amount for a terminal and document number, with -1 returned after a logged
        /// failure.
        /// </summary>
        public static double GetOpening(int terminal, int ndoc) {
            double opening;
            try {
                opening = CurrentDatabase.GetOpening(terminal, ndoc);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                opening = -1;
            }
            return opening;
        }

        /// <summary>
        /// Cash movement total. As with the sales sum, -1 is the value returned after a logged
        /// failure.
        /// </summary>
        public static double GetCXMovements(int terminal, int ndoc) {
            double movements;
            try {
                movements = CurrentDatabase.GetCXMovements(terminal, ndoc);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                movements = -1;
            }
            return movements;
        }

        #endregion

        #region CXLog entries

        /// <summary>
        /// Log-entry writes return 0, 9000 plus ErrorCode, or 1. The parameter is passed to
        /// CurrentDatabase untouched.
        /// </summary>
        public static int CXLogInsert(CXLogBE cra) {
            int result;
            try {
                CurrentDatabase.CXLogInsert(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a log entry with the same status scheme and logging on failure.
        /// </summary>
        public static int CXLogUpdate(CXLogBE cra) {
            int result;
            try {
                CurrentDatabase.CXLogUpdate(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a log entry. Only an exception makes the result nonzero.
        /// </summary>
        public static int CXLogDelete(CXLogBE cra) {
            int result;
            try {
                CurrentDatabase.CXLogDelete(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the log entry for an id, or null after a logged exception.
        /// </summary>
        public static CXLogBE CXLogSelect(int craId) {
            CXLogBE cra;
            try {
                cra = CurrentDatabase.CXLogSelect(craId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                cra = null;
            }
            return cra;
        }

        #endregion
        #region TerminalSync entries

        /// <summary>
        /// Terminal-sync writes follow the shared pattern: log first, then 9000 plus ErrorCode for
        /// a DbException, or 1 for anything else.
        /// </summary>
        public static int TerminalSyncInsert(TerminalSyncBE cra) {
            int result;
            try {
                CurrentDatabase.TerminalSyncInsert(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a terminal-sync record. Any return from CurrentDatabase is not used.
        /// </summary>
        public static int TerminalSyncUpdate(TerminalSyncBE cra) {
            int result;
            try {
                CurrentDatabase.TerminalSyncUpdate(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a terminal-sync record with the same status codes.
        /// </summary>
        public static int TerminalSyncDelete(TerminalSyncBE cra) {
            int result;
            try {
                CurrentDatabase.TerminalSyncDelete(cra);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Looks up a sync record by terminal and flag string, both forwarded unchanged. The method
        /// returns null after a logged failure.
        /// </summary>
        public static TerminalSyncBE TerminalSyncSelect(int terminal, string flag) {
            TerminalSyncBE cra;
            try {
                cra = CurrentDatabase.TerminalSyncSelect(terminal, flag);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                cra = null;
            }
            return cra;
        }

        #endregion

        #region Items barcode entries

        /// <summary>
        /// Barcode writes use the same status codes as the other entity writes.
        /// </summary>
        public static int ItemBarcodeInsert(ItemBarcodeBE itemBarcode) {
            int result;
            try {
                CurrentDatabase.ItemBarcodeInsert(itemBarcode);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a barcode. A result of 0 confirms only that no exception occurred.
        /// </summary>
        public static int ItemBarcodeUpdate(ItemBarcodeBE itemBarcode) {
            int result;
            try {
                CurrentDatabase.ItemBarcodeUpdate(itemBarcode);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a barcode, with the failure logged before any nonzero code.
        /// </summary>
        public static int ItemBarcodeDelete(ItemBarcodeBE itemBarcode) {
            int result;
            try {
                CurrentDatabase.ItemBarcodeDelete(itemBarcode);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Selects a barcode by its numeric id. The string overload below looks one up by item key
        /// and barcode text instead.
        /// </summary>
        public static ItemBarcodeBE ItemBarcodeSelect(int itemBarcodeId) {
            ItemBarcodeBE itemBarcode;
            try {
                itemBarcode = CurrentDatabase.ItemBarcodeSelect(itemBarcodeId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                itemBarcode = null;
            }
            return itemBarcode;
        }

        /// <summary>
        /// Overload keyed by item key and barcode text, both forwarded as given. It returns null
        /// after a logged failure.
        /// </summary>
        public static ItemBarcodeBE ItemBarcodeSelect(string itemKeyId, string barcode) {
            ItemBarcodeBE itemBarcode;
            try {
                itemBarcode = CurrentDatabase.ItemBarcodeSelect(itemKeyId, barcode);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                itemBarcode = null;
            }
            return itemBarcode;
        }

        /// <summary>
        /// Returns all barcodes for one item key, or null after a logged exception.
        /// </summary>
        public static List<ItemBarcodeBE> ItemBarcodeSelectAll(string itemKeyId) {
            List<ItemBarcodeBE> itemBarcode;
            try {
                itemBarcode = CurrentDatabase.ItemBarcodeSelectAll(itemKeyId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                itemBarcode = null;
            }
            return itemBarcode;
        }

        #endregion

        #region Board Zones entries
        /// <summary>
        /// Board-zone writes end the file with the same status scheme: 0 for success, 9000 plus
        /// ErrorCode for a DbException, and 1 otherwise.
        /// </summary>
        public static int BoardZoneInsert(BoardZoneBE boardZone) {
            int result;
            try {
                CurrentDatabase.BoardZoneInsert(boardZone);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Updates a board zone. The two catch clauses are the only source of nonzero results.
        /// </summary>
        public static int BoardZoneUpdate(BoardZoneBE boardZone) {
            int result;
            try {
                CurrentDatabase.BoardZoneUpdate(boardZone);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes a board zone, logging any failure first.
        /// </summary>
        public static int BoardZoneDelete(BoardZoneBE boardZone) {
            int result;
            try {
                CurrentDatabase.BoardZoneDelete(boardZone);
                result = 0;
            }
            catch (DbException dbe) {
                Utils.Log.Write(dbe);
                result = 9000 + Convert.ToInt32(dbe.ErrorCode);
            }
            catch (Exception e) {
                Utils.Log.Write(e);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Returns one board zone by id, or null after a logged failure.
        /// </summary>
        public static BoardZoneBE BoardZoneSelect(int boardZoneId) {
            BoardZoneBE boardZoneToReturn;
            try {
                boardZoneToReturn = CurrentDatabase.BoardZoneSelect(boardZoneId);
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                boardZoneToReturn = null;
            }
            return boardZoneToReturn;
        }

        /// <summary>
        /// Returns every board zone, or null after logging a failure, so callers must check for
        /// null before iterating.
        /// </summary>
        public static List<BoardZoneBE> BoardZoneSelectAll() {
            List<BoardZoneBE> boardZonesToReturn;
            try {
                boardZonesToReturn = CurrentDatabase.BoardZoneSelectAll();
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
                boardZonesToReturn = null;
            }
            return boardZonesToReturn;
        }
        #endregion
    }
}
