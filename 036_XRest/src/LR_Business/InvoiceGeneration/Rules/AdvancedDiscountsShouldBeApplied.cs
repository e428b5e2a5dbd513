/*
 * Decides whether advanced discounts apply: the promotional engine module must be licensed, a
 * discount manager must exist, and the document type must be a sales entry whose invoice type is
 * not "VCH".
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class AdvancedDiscountsShouldBeApplied: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context) 
        {
            var xRestContext = context.GetProperties<XRestInvoiceProperties>();
            
            // All five conditions must hold, and the && chain stops at the first false one, so
            // DocumentType is read only after the license and manager checks pass.
            return SolroMex.IsModuleActive(LicenseModules.PromotionalEngine) &&
                   InvoicingHelper.DiscountManager != null &&
                   xRestContext.DocumentType.DocumentType == (int)EDocumentType.Sales &&
                   xRestContext.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Entry &&
                   xRestContext.DocumentType.InvoiceType != "VCH";
        }
    }
}
