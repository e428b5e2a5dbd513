/*
 * Selects the document types whose InvoiceType is ORC, FPF, NE or FC, tells whether those types
 * have counted any documents, and reads or stores a flag recording that the user was already
 * notified. Every method uses one database context kept for the object's lifetime: either a clone
 * of the current database or one passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa
{
    public class UpdateSaftUtils
    {
        DbUniversal _dbContext;

        public UpdateSaftUtils()
        {
            // Works on a clone of Db.CurrentDatabase rather than on that object itself.
            this._dbContext = Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// When using another context is better to be in a transaction or in a connection
        /// </summary>
        /// <param name="dbContext"></param>
        public UpdateSaftUtils(DbUniversal dbContext)
        {
            this._dbContext = dbContext;
        }

        public List<XConfigDocumentsTypesBE> GetWorkingDocumentsToChange()
        {
            DocumentTypeProvider provider = new DocumentTypeProvider(this._dbContext);

            List<XConfigDocumentsTypesBE> allDocuments = provider.GetAll();

            if (allDocuments == null)
            {
                return new List<XConfigDocumentsTypesBE>();
            }
            else
            {
                // These four codes must stay in step with the literals in the HasDocumentsToNotify
                // query.
                return allDocuments.Where(x => x.InvoiceType.Equals("ORC") || x.InvoiceType.Equals("FPF") || x.InvoiceType.Equals("NE") || x.InvoiceType.Equals("FC")).ToList();
            }
        }

        public bool HasDocumentsToNotify()
        {
            string queryNumberOfDocuments = @"select 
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

            // SUM returns NULL when the join matches no rows, which is why the null check below
            // comes before parsing.
            System.Data.DataRow result = this._dbContext.GetDataRow(queryNumberOfDocuments);

            if (result != null && !result.IsNull("numberofdocuments"))
            {
                int value = 0;

                // If the text does not parse as an int, value stays 0 and the method reports
                // false; with counters 3 and 0 the sum is 3, so the result is true.
                int.TryParse(result["numberofdocuments"].ToString(), out value);

                return value > 0;
            }

            return false;
        }

        public bool UserAlreadyNotified()
        {
            WizardNotificationCheck configObject = new WizardNotificationCheck();

            ConfigProvider provider = new ConfigProvider(this._dbContext);

            // Get reports whether a stored entry was found, and only then is its SaftNotification
            // flag read; otherwise the user counts as not notified.
            if (provider.Get(configObject))
            {
                return configObject.SaftNotification;
            }
            else
            {
                return false;
            }
        }

        public void SaveNotificationAsNotified()
        {
            ConfigProvider provider = new ConfigProvider(this._dbContext);

            WizardNotificationCheck configObject = new WizardNotificationCheck();

            /*Will update and say that already notified*/
            if (provider.Get(configObject))
            {
                configObject.SaftNotification = true;
                // Save gets false here because Get found an existing entry, and true in the other
                // branch where none was found; the flag is set to true either way.
                provider.Save(configObject, false);
            }
            else
            {
                configObject.SaftNotification = true;
                provider.Save(configObject, true);
            }
        }
    }
}
