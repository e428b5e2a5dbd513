/*
 * Moves stock for the invoice's lines when online stock is enabled and the active protection has
 * not expired. Execute first stamps each line with its tax point date read from the database. It
 * then recalculates last and average cost prices and writes them back onto the lines. Only then
 * does it generate the stock orders from those same lines and apply them, plus batch stock orders
 * when the batch expedition module is licensed. Everything runs on the engine's shared DbContext.
 * A stock shortage rolls back and stops the engine with a warning; any other failure rolls back,
 * logs and goes to the anomaly handler.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class UpdateStock : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;

        public string Identifier => nameof(UpdateStock);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _xconfig = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                //Verificar se o layout tem stocks ativo
                if (_xconfig.Object.OnlineStock && !SolroMex.IsActiveProtectionExpired)
                {
                    //Preencher serial numbers com a data da venda
                    FillTaxPointDate(_invoiceDetails.InvoiceHeader.Guid, _invoiceDetails.InvoiceDetails);

                    var bo = new ItemStockProvider(_properties.DbContext);

                    //Update last and average cost prices
                    UpdateLastAverageCostPrice();

                    // GenerateStockOrders reads the lines only after the two updates above have
                    // changed their tax point dates and cost prices.
                    var stockOrders = bo.GenerateStockOrders(_invoiceDetails.InvoiceHeader.Guid, _invoiceDetails.InvoiceDetails, false, _properties.DocumentType);

                    foreach (var stockOrder in stockOrders)
                    {
                        // This overwrites whatever OperationDate GenerateStockOrders set, so the
                        // orders are applied with their OriginalOperationDate.
                        stockOrder.OperationDate = stockOrder.OriginalOperationDate;
                    }

                    // The advanced flag is read on every execution and passed straight to
                    // ApplyStockOrders as its last argument.
                    var unlockStocksNewFcbProc = RalnoRa.Business.FlagSettingsManager.HasFlag(AdvancedFlags.UnlockStocksNewFCBProcedure);

                    bo.ApplyStockOrders(stockOrders, false, unlockStocksNewFcbProc);

                    // With batches sold at the till (the batch expedition module), the lines' batches
                    // move their own stock too, in addition to the general orders.
                    if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemBatchExpedition))
                    {
                        new RalnoRa.Data.ItemBatchStockOrdersProvider(_properties.DbContext).ApplyStockOrdersXD(_invoiceDetails.InvoiceDetails, _properties.DocumentType);
                    }
                }
            }
            catch (NoStockException nse)
            {
                // A stock shortage is reported as a warning carrying the exception's own message,
                // and the engine stops with that result instead of treating it as an anomaly.
                _properties.DbContext.RollbackTransaction();

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = nse.Message
                });
            }
            catch (Exception ex)
            {
                _properties.DbContext.RollbackTransaction();
                Log.Write("UpdateStock was rolled back. Reason below.");
                Log.Write(ex);

                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }

        /// <summary>
        /// Looks up tax point dates by line Guid for the whole document and copies each one onto
        /// the matching line; lines missing from the lookup keep the date they already had.
        /// </summary>
        private void FillTaxPointDate(Guid documentGuid, List<DocumentBodyBE> documentBodies)
        {
            var taxPointDates = new DocumentBodyProvider(_properties.DbContext).GetTaxPointDateFromBodies(documentGuid);

            foreach (var item in documentBodies)
            {
                if (taxPointDates.TryGetValue(item.Guid, out var taxPointDate))
                    item.TaxPointDate = taxPointDate;
            }
        }

        private void UpdateLastAverageCostPrice()
        {
            // One CostPriceUpdate per invoice line, keyed by the line's Guid so the results can be
            // matched back to the lines after the manager call.
            var costPricesList = new List<CostPriceUpdate>();

            foreach (var detail in _invoiceDetails.InvoiceDetails)
            {
                var costPriceUpdate = new CostPriceUpdate
                {
                    BodyGuid = detail.Guid,
                    ItemKeyId = detail.ItemKeyId,
                    WarehouseId = detail.OriginWarehouse,
                    Quantity = detail.Quantity,
                    ItemType = (ItemType)detail.ItemType,
                    Components = detail.Components,
                    LastCostPrice = detail.LastCostPrice,
                    AverageCostPrice = detail.AverageCostPrice,
                };

                costPricesList.Add(costPriceUpdate);
            }

            DocumentBodyManager.UpdateLastAverageCostPrice(_properties.DbContext, costPricesList, true);

            foreach (var detail in _invoiceDetails.InvoiceDetails)
            {
                // Find returns the default CostPriceUpdate when no entry has this Guid; such lines
                // keep their current cost prices.
                var costPrice = costPricesList.Find(c => c.BodyGuid == detail.Guid);

                // O custo médio e último custo de um componente de um serviço, não podem ser definidos a 0.
                if (!costPrice.Equals(default(CostPriceUpdate)))
                {
                    detail.LastCostPrice = costPrice.LastCostPrice;
                    detail.AverageCostPrice = costPrice.AverageCostPrice;
                }
            }
        }
    }
}
