/*
 * Holds a list of AdvancedDiscountSettings as the properties handed to an invoice generation step.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Entity.InvoiceGeneration
{
    public class AdvancedDiscountProperties : IInvoiceStepProperties
    {
        public List<AdvancedDiscountSettings> Settings { get; set; }
    }
}
