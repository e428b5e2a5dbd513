/*
 * For documents that are not fiscal sales, drops the generated volume-gift and generated
 * client-reward entries from the advanced discount settings shared through the engine; fiscal sale
 * documents keep all their settings.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class RemoveVoucherSettingsWhenNotFiscalSale : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private AdvancedDiscountProperties _advancedDiscountProperties;
        public string Identifier => "RemoveVoucherSettingsWhenNotFiscalSale";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _advancedDiscountProperties = context.GetProperties<AdvancedDiscountProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            if (!_properties.DocumentType.IsFiscalSaleDocument())
            {
                // The null-conditional call skips the removal when no settings list was loaded.
                _advancedDiscountProperties.Settings?.RemoveAll(setting => setting.Changes == AdvancedDiscountSettings.ChangeType.GeneratedVolumeGift || setting.Changes == AdvancedDiscountSettings.ChangeType.GeneratedClientReward);
            }

            return response;
        }
    }
}
