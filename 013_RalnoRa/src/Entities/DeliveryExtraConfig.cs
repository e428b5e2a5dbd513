using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The delivery settings kept beside DeliveryConfigBE: the SMS sent to the customer and to the
    /// delivery man when an order leaves, and how the order lines and the order list are shown.
    /// Stored as JSON under Id "DeliveryExtraConfig", one shared entry.
    /// </summary>
    public class DeliveryExtraConfig : IConfig
    {
        public string Id => "DeliveryExtraConfig";

        public string SecondaryId => String.Empty;

        public bool SendCustomerSMS { get; set; }

        public string CustomerSMSText { get; set; }

        public bool SendEmployeeSMS { get; set; }

        public string EmployeeSMSText { get; set; }

        /// <summary>
        /// Order lines show their total rather than the item's price.
        /// </summary>
        public bool LineTotalInsteadItemPrice { get; set; }

        /// <summary>
        /// The order list shows only the orders that are still open.
        /// </summary>
        public bool OnlyShowPendingOrdersInGrid { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<DeliveryExtraConfig>(objectString);
                if (obj == null)
                    return false;
                SendCustomerSMS = obj.SendCustomerSMS;
                CustomerSMSText = obj.CustomerSMSText;
                SendEmployeeSMS = obj.SendEmployeeSMS;
                EmployeeSMSText = obj.EmployeeSMSText;
                LineTotalInsteadItemPrice = obj.LineTotalInsteadItemPrice;
                OnlyShowPendingOrdersInGrid = obj.OnlyShowPendingOrdersInGrid;
                return true;
            }
            catch (Exception)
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
