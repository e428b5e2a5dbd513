/*
 * Holds six on/off flags for CRM views as plain settable properties; only the constructor sets
 * starting values, and nothing here ties one flag to another.
 */
namespace RalnoRa.Entities
{
    public class CrmPreferences
    {
        public bool ShowCustomerView { get; set; }

        public bool ShowCustomerContacts { get; set; }

        public bool ShowDirectionsView { get; set; }

        public bool ShowCheckingAccountReportView { get; set; }

        public bool ShowDocumentDetailsView { get; set; }

        public bool ShowDocumentsView { get; set; }

        /// <summary>
        /// A new instance shows the customer view and customer contacts, while the other four views
        /// start hidden.
        /// </summary>
        public CrmPreferences() 
        {
            ShowCustomerView = true;
            ShowCustomerContacts = true;
            ShowDirectionsView = false;
            ShowCheckingAccountReportView = false;
            ShowDocumentDetailsView = false;
            ShowDocumentsView = false;
        }
    }
}
