/*
 * Fetches the accounting documents of a date range from the current database as a raw DataTable,
 * through a lazily created shared instance.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Data;

    using RalnoRa.Data;
    using RalnoRa.Entities;

    public class InvoiceResumeBO
    {
        private static InvoiceResumeBO _instance;

        public static InvoiceResumeBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InvoiceResumeBO();
            }
            return _instance;
        }

        public InvoiceResumeBO()
        {
        }

        /// <summary>
        /// Any exception is discarded without logging and turned into null, so null means failure.
        /// The date bounds are passed through unchanged.
        /// </summary>
        public DataTable GetAllAccountingDocuments(DateTime startDate, DateTime endDate)
        {
            try
            {
                return Db.CurrentDatabase.GetAllAccountingDocuments(startDate, endDate);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
