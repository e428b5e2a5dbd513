/*
 * Reads and updates, through one DbUniversal, the data needed for one notice: the document types
 * with InvoiceType ORC, FPF, NE or FC, whether their counters sum above zero, and the
 * SaftNotification flag stored through ConfigProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlX.XDevAPI;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class UpdateSaftUtils
    {
        private readonly DbUniversal _dbContext;

        /// <summary>
        /// The parameterless form passes Db.CurrentDatabase.Clone(); the other form takes any
        /// DbUniversal.
        /// </summary>
        public UpdateSaftUtils() : this(Db.CurrentDatabase.Clone())
        {

        }
        public UpdateSaftUtils(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }
        public List<XConfigDocumentsTypesBE> GetWorkingDocumentsToChange()
        {
            var provider = new DocumentTypeProvider(_dbContext);
            var res = provider.GetAll();
            // A null result from GetAll gives an empty list; the four InvoiceType codes are the
            // same as in the SQL of HasDocumentsToNotify.
            var workingList = res == null ? new List<XConfigDocumentsTypesBE>() : res.Where(x => 
                x.InvoiceType.Equals("ORC") || 
                x.InvoiceType.Equals("FPF") || 
                x.InvoiceType.Equals("NE") || 
                x.InvoiceType.Equals("FC")).ToList();
            return workingList;
        }

        public bool HasDocumentsToNotify()
        {
            var query = @"select 
                            sum(xconfigdocumentscounters.Counter) as numberofdocuments
                        from
                            xconfigdocumentstypes
                                inner join
                            xconfigdocumentscounters ON xconfigdocumentstypes.id = xconfigdocumentscounters.DocumentId
                        where
                            xconfigdocumentstypes.InvoiceType = 'ORC'
                                or xconfigdocumentstypes.InvoiceType = 'FPF'
                                or xconfigdocumentstypes.InvoiceType = 'NE'
                                or xconfigdocumentstypes.InvoiceType = 'FC'";

            // SUM over no matching rows is NULL, which reads as false. Otherwise, e.g., counters 0
            // and 3 sum to 3, giving true.
            var dr = _dbContext.GetDataRow(query);
            if (dr != null && !dr.IsNull("numberofdocuments"))
            {
                var number = 0;
                int.TryParse(dr["numberofdocuments"].ToString(), out number);
                return number > 0;
            }

            return false;
        }

        public bool UserAlreadyNotified()
        {
            var notificationCheck = new WizardNotificationCheck();
            // The flag is checked only when Get returns true, so when Get finds nothing the user
            // counts as not notified.
            return new ConfigProvider(_dbContext).Get(notificationCheck) && notificationCheck.SaftNotification == true;
        }

        public void SaveNotificationAsNotified()
        {
            var cfgProvider = new ConfigProvider(_dbContext);
            var notificationCheck = new WizardNotificationCheck();

            // Either way the flag is set to true; only Save's second argument differs, being true
            // when Get returned false.
            if (cfgProvider.Get(notificationCheck))
            {
                notificationCheck.SaftNotification = true;
                cfgProvider.Save(notificationCheck, false);
            }
            else
            {
                notificationCheck.SaftNotification = true;
                cfgProvider.Save(notificationCheck, true);
            }
        }
    }
}
