using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The after-sales (S.A.T.) settings, one record kept by ConfigProvider: how service orders, interventions and
    /// intervention summaries are printed and with which layout, and the rules the service order and intervention
    /// screens follow (numbering intervals, responsible employee required, interventions to the scheduler,
    /// invoicing to the customer's related entity). ServiceOrderConfigurationViewModel edits it.
    /// </summary>
    public class ServiceOrderConfigurationData : IConfig
    {
        public AskLayoutPrint PrintServiceOrder { get; set; }

        public Guid ServiceOrderLayout { get; set; }

        public AskLayoutPrint PrintIntervention { get; set; }

        public Guid InterventionLayout { get; set; }

        public AskLayoutPrint PrintInterventionResume { get; set; }

        public Guid InterventionResumeLayout { get; set; }

        public bool AllowNumerationIntervals { get; set; }

        public bool IsEmployeeFillObligatory { get; set; }

        public bool InterventionToScheduler { get; set; }

        public bool InvoiceToCustomerRelatedEntity { get; set; }

        public string Id => "ServiceOrderConfiguration";

        public string SecondaryId => "";

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
