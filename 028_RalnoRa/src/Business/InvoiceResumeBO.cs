using System;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    /// <summary>
    /// Business object for reading accounting document summaries.
    /// </summary>
    public class InvoiceResumeBO
    {
        private static InvoiceResumeBO _instance;
        
        
        public InvoiceResumeBO()
        {
        }

        public static InvoiceResumeBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InvoiceResumeBO();
            }
            return _instance;
        }

        #region Custom Functions

        /// <summary>
        /// Makes a query selecting all accounting documents in a certain period, independently of it type
        /// </summary>
        /// <paramref name="startDate"/> Inicial date of the period
        /// <paramref name="endDate"/> Final date of the period
        public DataTable GetAllAccountingDocuments(DateTime startDate, DateTime endDate)
        {
            try
            {
                return RalnoRa.Data.Db.CurrentDatabase.GetAllAccountingDocuments(startDate, endDate);
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        #endregion
    }
}
