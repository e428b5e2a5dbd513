using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Pipeline step that blocks closing a sale on a Brazilian licence that is not a demo unless
    /// some fiscal document generator or MEI is active.
    /// </summary>
    public class ValidateBrazilianInvoiceAbility : IInvoiceStep
    {
        public string Identifier => nameof(ValidateBrazilianInvoiceAbility);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // Se a licença é de demonstração, utilização não é efetiva.
            if (!SolroMex.IsBRDemo)
            {
                // Se não existem documentos a serem gerados e não é um MEI, entao nao existem documentos a serem gerados.
                if (!BRFiscalDocumentManager.HasActiveDocumentGenerator && !IniFile.TerminalConfiguration.TerminalMisc.MEIActive)
                {
                    // This step throws instead of returning a stop response, so the whole sale is
                    // aborted.
                    throw new BRFiscalDocumentException("Para poder fechar conta com esta licença, terá de ativar um dos tipos de documentos (SAT, NFCe, NFe, NFse) ou MEI. \r\n" +
                                                        "                                                      Para demonstrações, utilize uma licença demonstrativa ou oficial de Parceiro.");
                }
            }

            return response;
        }
    }
}
