/*
 * Checks whether the chosen document type may carry the sale's cash items and invoice lines, using
 * three checks run in order. A mix of cash items and invoice lines needs a cashier document or a
 * cashier flow. A cashier document may hold only articles and services. Cash items may not be sent
 * to the customer's checking account. The first and third checks throw for external devices and
 * stop the engine with a warning otherwise; the item type check always throws.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateCashierDocumentAbility : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;

        public string Identifier => nameof(ValidateCashierDocumentAbility);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Se tiver itens de faturação e itens de caixa.
            if (_boardDetails.CashierDetails is { Count: > 0 })
            {
                if (_boardDetails.InvoiceDetails is { Count: > 0 })
                {
                    //Não efetivar o documento, se for uma fatura virtual ou o documento não for definido como cashier.
                    if (!_properties.DocumentType.IsCashierDocument() && _properties.DocumentType.CashierFlow == (int)RalnoRa.Business.DocumentTypeCashierFlow.None)
                    {
                        if (_properties.FromExternalDevice)
                        {
                            throw new System.Exception(Language.Translate(47475));
                        }

                        return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                        {
                            MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                            MessageTitle = Constant.ApplicationName,
                            Message = Language.Translate(47475)
                        });
                    }
                }
            }

            if (_properties.DocumentType.IsCashierDocument())
            {
                //Aplicar a limitação dos serviços/artigos apenas em documentos que só podem ter cash item's.
                //Limitação acordada para adicionar os serviços na venda a consumidor final
                if (_boardDetails.InvoiceDetails.Exists(line => line.ItemType is not (int)ItemType.Article and not (int)ItemType.Service))
                {
                    throw new System.Exception(Language.Translate(46969));
                }
            }

            if (HasAnyCashierItemPaidWithCheckingAccountPayment())
            {
                if (_properties.FromExternalDevice)
                {
                    throw new System.Exception(Language.Translate(46422));
                }

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = Language.Translate(46422)
                });
            }

            return response;
        }

        /// <summary>
        /// Returns true only when there are cash items and payment goes to the checking account.
        /// With a non-empty payment details list, only its IsCheckingAccount flags count, even if
        /// the payment type would send to the account. Without such a list, the payment type
        /// decides, and a null payment type counts as false.
        /// </summary>
        private bool HasAnyCashierItemPaidWithCheckingAccountPayment()
        {
            if (_boardDetails.CashierDetails is not { Count: > 0 })
            {
                return false;
            }

            //Excepção: Se a forma de pagamento para enviar para o crédito de cliente estiver ligada.
            if (_properties.InvoicePaymentDetailsList is { Count: > 0 })
            {
                if (_properties.InvoicePaymentDetailsList.Exists(ipd => ipd.IsCheckingAccount))
                {
                    return true;
                }
            }
            else if (_properties.PaymentTypeBE?.SendToCheckingAccount == true)
            {
                return true;
            }

            return false;
        }
    }
}
