/*
 * Runs item-contract validation for the board invoice before it is issued. Setup registers an
 * ItemContractProperties object with the engine so that later steps can read its contract and
 * document managers. Execute loads the customer's contracts and builds a sales document from the
 * invoice header and lines. A modal dialog then lets the user choose which contract consumptions
 * to apply. Accepted quantities are written back to the temporary document tables, the header and
 * lines are reloaded, the currency step runs again, and a consumption document may be issued at
 * once. Cancelling the dialog, or ending with no lines, stops the engine without an error.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

using XRest.LR_Entity.InvoiceGeneration;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

public class PrepareItemContracts : IInvoiceStep
{
    private XRestInvoiceProperties _properties;
    private BoardInvoiceDetails _invoiceDetails;
    private ItemContractProperties _contractProperties;

    private IInvoicingEngine _engineContext;

    public string Identifier => "PrepareItemContracts";

    public void Setup(IInvoicingEngine context)
    {
        _engineContext = context;
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        // Both managers start as null, and the object is registered at once. Later steps therefore
        // find ItemContractProperties even when Execute skips the contract path, and a null
        // ContractManager tells them that the path did not run.
        _contractProperties = new() { ContractDocumentManager = null, ContractManager = null };
        _engineContext.SetProperties(_contractProperties);
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        // The customer key must be non-empty and not "0", the invoice type must not be "NC", and
        // AllowContractValidation must be true. If any of these fails, the step returns the
        // default success and changes nothing.
        if (_properties.Customer.KeyId is not null && !string.IsNullOrEmpty(_properties.Customer.KeyId) && _properties.Customer.KeyId != "0" && _properties.DocumentType.InvoiceType != "NC" && _properties.AllowContractValidation)
        {
            _contractProperties.ContractManager = new ItemContractManager(_properties.DbContext);
            _contractProperties.ContractManager.SetItemContracts(_properties.Customer.KeyId);

            // With zero contracts the step still returns success, but ContractManager stays set
            // while ContractDocumentManager stays null.
            if (_contractProperties.ContractManager.EntityContracts.Count > 0)
            {
                // First throws if no global document type has this id. Find returns null when no
                // nature has the invoice-type key, and that null is passed on to the
                // SalesDocumentManager.
                DocumentType documentTypeBE = GlobalVars.GlobalListDocumentTypes2.First(x => (int)x.Id == _properties.DocumentType.DocumentType);
                DocumentNature documentNatureBE = documentTypeBE.DocumentNatures.Find(x => x.KeyId == _properties.DocumentType.InvoiceType);

                // The entity and document type are filled in only when the header has no entity
                // yet, so an entity already set is kept.
                if (string.IsNullOrEmpty(_invoiceDetails.InvoiceHeader.EntityKeyId))
                {
                    _invoiceDetails.InvoiceHeader.EntityKeyId = _properties.Customer.KeyId;
                    _invoiceDetails.InvoiceHeader.DocumentTypeId = _properties.DocumentType.Id;
                }

                SalesDocumentProvider documentProvider = new(_properties.DbContext);
                SalesDocument salesDocumentBE = documentProvider.BuildFromOldEntities<SalesDocument>(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails, true, false);

                // a fatura é guardada com o tipo do documento atual (previamente convertida para FT se necessário) de modo a que não existam problemas com o autonumbering
                _contractProperties.ContractDocumentManager = new SalesDocumentManager(_properties.DbContext, documentTypeBE.Id, documentNatureBE);
                _contractProperties.ContractDocumentManager.Init(salesDocumentBE);

                // pré-visualização dos consumos associados ao documento atual
                _contractProperties.ContractManager.StoreOriginDetails(_contractProperties.ContractDocumentManager);

                // The dialog opens only when validation returns true with a non-null detail list.
                // Otherwise the step falls through to success with both managers populated.
                if (_contractProperties.ContractManager.ValidateItemContracts(salesDocumentBE, out List<ItemContractSalesDocumentDetailHolder> itemContractSalesDocumentDetails, false)
                    && itemContractSalesDocumentDetails is not null)
                {
                    ItemContractSelectionDetailsUI itemContractSelectionDetailsUI =
                       new(WidgetUtil.GetActiveWindow(), Gtk.DialogFlags.Modal, itemContractSalesDocumentDetails);

                    Gtk.ResponseType rs = (Gtk.ResponseType)itemContractSelectionDetailsUI.Run();

                    // Cancel and None stop the engine without an error. Any response other than
                    // Accept, Cancel or None falls through to success without applying the
                    // selection.
                    if (rs is Gtk.ResponseType.Cancel or Gtk.ResponseType.None)
                    {
                        return InvoicingEngineResponses.StopWithNoErrorResponse();
                    }

                    if (rs == Gtk.ResponseType.Accept) //consumos validados
                    {
                        string bodyBEToConsume = string.Empty;
                        _contractProperties.ContractManager.SetItemContractsDetailsFromSelection(itemContractSalesDocumentDetails);
                        _contractProperties.ContractManager.PrepareItemContractDetails(_contractProperties.ContractDocumentManager, out bodyBEToConsume, true);
                        DocumentBodyBO documentBodyBO = new DocumentBodyBO(_properties.DbContext);

                        // Each invoice line is matched to the contract document by ItemKeyId,
                        // taking the first match. For example, a contract detail of 2 against a
                        // line of 5 sets the line to 2, recalculates it and saves it. A line with
                        // no match is saved unchanged, and two lines with the same item both take
                        // the first detail's quantity.
                        foreach (DocumentBodyBE documentBodyBE in _invoiceDetails.InvoiceDetails)
                        {
                            SalesDocumentDetail salesDocumentDetailBE = _contractProperties.ContractDocumentManager.CurrentDocument.Details.FirstOrDefault(d => d.ItemKeyId == documentBodyBE.ItemKeyId);

                            if (salesDocumentDetailBE is not null)
                            {
                                if (salesDocumentDetailBE.Quantity != documentBodyBE.Quantity)
                                {
                                    documentBodyBE.Quantity = salesDocumentDetailBE.Quantity;

                                    documentBodyBO.CalculateBody(documentBodyBE, true);

                                    documentProvider.DocumentBodyUpdate(documentBodyBE, "TmpDocumentsTables");
                                }
                            }
                            else
                            {
                                documentProvider.DocumentBodyUpdate(documentBodyBE, "TmpDocumentsTables");
                            }
                        }

                        DocumentHeaderBE header = _invoiceDetails.InvoiceHeader;
                        List<DocumentBodyBE> body = _invoiceDetails.InvoiceDetails;
                        // The header and lines are reloaded from the tables for this board, type
                        // and series so that memory holds the updated quantities. Because body is
                        // an out argument, its earlier value is discarded.
                        documentBodyBO.GetHeaderAndBodysFromTable(_properties.Board.Id, _properties.DocumentType.Id, _properties.DocumentSeries.Id, ref header, out body, _invoiceDetails.CashierDetails, _invoiceDetails.KitchenDetails);
                        _invoiceDetails.InvoiceHeader = header;
                        _invoiceDetails.InvoiceDetails = body;

                        // Currency setup runs again because the line quantities and totals may
                        // have changed.
                        SetupDocumentCurrency setupDocumentCurrency = new SetupDocumentCurrency();
                        setupDocumentCurrency.Setup(_engineContext);
                        setupDocumentCurrency.Execute();

                        // Refreshes the on-screen item list from the controller's current list.
                        ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(DocumentControllerBO.GetInstance().GetList());

                        // o desconto já foi registado num documento de origem
                        if (!_contractProperties.ContractManager.SaveOriginDocument)
                        {
                            response = IssueConsumptionDocument();
                        }

                        // A failed response from the consumption issue is returned as it is. When
                        // no document was issued, the response is still the default success.
                        if (!response.Success)
                        {
                            return response;
                        }

                        // If the contract selection left no lines, the step calls APAGAT, ENVIA
                        // and LoadPage on the items screen and then stops the engine, since
                        // nothing is left to invoice.
                        if (_invoiceDetails.InvoiceDetails.Count == 0)
                        {
                            ItemsSelectionWT.GetInstance().APAGAT(false, false, _properties.DbContext);
                            ItemsSelectionWT.GetInstance().ENVIA(_properties.DbContext, _properties.Board.Id, _properties.User.Id, true, false, IniFile.Terminal, null);
                            ItemsSelectionWT.GetInstance().LoadPage(GlobalVars.GlobalInitialPageNumber, "");
                            return InvoicingEngineResponses.StopWithNoErrorResponse();
                        }
                    }
                }
            }
        }

        return response;
    }

    /// <summary>
    /// Issues the consumption document through the contract manager. On failure it shows a warning
    /// and rolls back for this board. The managers are passed by ref, so the values the rollback
    /// leaves are stored back, and the engine stops without an error. On success it shows an
    /// information message and returns the default success.
    /// </summary>
    private FunctionResponse<InvoiceStepSummary> IssueConsumptionDocument()
    {
        // caso a fatura tenha sido inserida com sucesso, insere-se o documento de consumo dos itens
        if (_contractProperties.ContractManager.IssueConsumptionDocument().Success is false)
        {
            MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(44470));

            ItemContractManager itemContractAux = _contractProperties.ContractManager;
            SalesDocumentManager salesDocumentAux = _contractProperties.ContractDocumentManager;

            // faz-se o "rollback" dos itens e das séries e dos itens dos documentos criados, bem como dos documentos
            ItemsSelectionWT.GetInstance().ItemContractRollBack(_properties.Board.Id, ref itemContractAux, ref salesDocumentAux, _properties.DbContext);

            _contractProperties.ContractManager = itemContractAux;
            _contractProperties.ContractDocumentManager = salesDocumentAux;

            return InvoicingEngineResponses.StopWithNoErrorResponse();
        }

        MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), Language.Translate(37515), Language.Translate(40958));

        return InvoicingEngineResponses.DefaultSuccess();
    }
}
