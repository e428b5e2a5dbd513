using System;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// One sale line with a service charge for an employee, as the service charge report lists it.
    /// </summary>
    public class BRConsultaTaxaServicoBE
    {
        public DateTime CreationDate { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal ServiceTaxValue { get; set; }

        public string CreationDateHolder => CreationDate.ToString("yyyy-MM-dd HH:mm");
        public string QuantityHolder => Quantity.ToString("0.###");
        public string ServiceTaxValueHolder => ServiceTaxValue.ToString("0.00");
    }
}
