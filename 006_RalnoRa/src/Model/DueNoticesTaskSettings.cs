using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Model
{
    /// <summary>
    /// Settings of the scheduled due notices (DueNoticesTask, form of TaskSchedulerDueNotices): the
    /// customer key range, how many days back the period starts, what is sent (statement, overdue
    /// notice, only customers with due values, MB references), the HTML layout, the e-mail account
    /// and which of the customer's addresses get it.
    /// </summary>
    public class DueNoticesTaskSettings : IConfig
    {
        public string Id => "DueNoticesTaskSettings";

        public string SecondaryId => string.Empty;

        public string InitialCustomerKeyId { get; set; }

        public string FinalCustomerKeyId { get; set; }

        public int AnalysisDays { get; set; }

        public bool SendCustomerExtract { get; set; }

        public bool SendLiquidationWarning { get; set; }

        public bool OnlyIncludeWithDueValues { get; set; }

        public bool GenerateMBreference { get; set; }

        public Guid IdSelectedLayout { get; set; }

        public Guid ConfiguredEmail { get; set; }

        public bool ContactEmail { get; set; }

        public bool GeneralEmail { get; set; }

        public bool SecondaryEmail { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
