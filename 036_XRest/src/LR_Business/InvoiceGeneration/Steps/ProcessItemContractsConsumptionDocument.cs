/*
 * Issues the contract consumption document after the invoice, using the managers that
 * PrepareItemContracts stored in ItemContractProperties. It acts only when a contract manager
 * exists and has contracts. If issuing fails, it rolls back the contract items and documents for
 * the current board and stops the engine with a warning built from a translated text.
 */
#region Using Directives

using Gtk;

using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using XRest.LR_Entity.InvoiceGeneration;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

public class ProcessItemContractsConsumptionDocument : IInvoiceStep
{
    private ItemContractProperties _contractProperties;
    private XRestInvoiceProperties _properties;

    public string Identifier => "ProcessItemContractsConsumptionDocument";

    public void Setup(IInvoicingEngine context)
    {
        _contractProperties = context.GetProperties<ItemContractProperties>();
        _properties = context.GetProperties<XRestInvoiceProperties>();
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        // caso a fatura tenha sido inserida com sucesso, insere-se o documento de consumo dos itens
        if (_contractProperties.ContractManager is not null
            && _contractProperties.ContractManager.EntityContracts.Count > 0
            && _contractProperties.ContractManager.IssueConsumptionDocument().Success is false)
        {
            ItemContractManager itemContractAux = _contractProperties.ContractManager;
            SalesDocumentManager salesDocumentAux = _contractProperties.ContractDocumentManager;

            // faz-se o "rollback" dos itens e das séries e dos itens dos documentos criados, bem como dos documentos
            ItemsSelectionWT.GetInstance().ItemContractRollBack(ItemsSelectionWT.GetInstance().mainWindow.GetCurrentBoardNumber(), ref itemContractAux, ref salesDocumentAux, _properties.DbContext);

            _contractProperties.ContractManager = itemContractAux;
            _contractProperties.ContractDocumentManager = salesDocumentAux;

            return InvoicingEngineResponses.StopWithResultResponse(new()
            {
                MessageSeverity = MessageImage.Warning,
                MessageTitle = Constant.ApplicationName,
                Message = Language.Translate(44470)
            });
        }

        return response;
    }
}
