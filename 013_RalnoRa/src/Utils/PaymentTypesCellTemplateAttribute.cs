/*
 * List cell attribute whose Parameters pair the global payment type list with the
 * "cell_paymentTypes" template key.
 */
using RalnoRa.Entities;
namespace RalnoRa.Utils
{
    public class PaymentTypesCellTemplateAttribute : ListCellTemplateAttribute
    {
        public override object Parameters => _listCellTemplateAttributeParameters;

        /// <summary>
        /// Runs when each attribute instance is constructed, reading
        /// GlobalVars.GlobalListPaymentType at that moment.
        /// </summary>
        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters =
            new ListCellTemplateAttributeParameters<PaymentTypeBE>(GlobalVars.GlobalListPaymentType, "cell_paymentTypes");
    }
}
