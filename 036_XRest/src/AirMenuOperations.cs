using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Framework;
using RalnoRa.Utils;
using XRest.LR_Business.InvoiceGeneration;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// What the POS does for an AirMenu order: its lines go to its table (sent as the waiter's
    /// handheld orders are, kitchen tickets included), and a paid delivery order gets its billing
    /// document, whose PDF is handed back to AirMenu.
    /// </summary>
    public class AirMenuOperations : IAirMenuOperationUI
    {
        public event Action<Order, string> ExportToPDFCompleted;

        public bool ProcessOrder(Order order)
        {
            DbUniversal dbContext = Db.CurrentDatabase.Clone();
            try
            {
                var context = new DeliveryManagerContext(dbContext);
                var lines = new List<DocumentBodyBE>();
                foreach (AmRelation relation in order.Table.AmFamilyList)
                {
                    AirMenuManager.ProcessIMenuRelation(context, relation, lines, order.Table.Number, 1, 0);
                }

                var documents = new SalesDocumentProvider(dbContext);
                foreach (DocumentBodyBE line in lines)
                {
                    documents.DocumentBodyInsert(line, "TmpDocumentsBodys" + IniFile.Terminal);
                }

                ItemsSelectionWT.GetInstance().ENVIA(dbContext, order.Table.Number, GlobalVars.GlobalEmployeeNumber);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, order.DeliveryProviderName,
                    Language.Translate(43937, order.OrderCounter.ToString()) + "\n" + ex.Message);
                return false;
            }
        }

        public DocumentHeaderBE IssueBillingDocument(Order order, Entity customer, PaymentTypeBE paymentType)
        {
            DbUniversal dbContext = Db.CurrentDatabase.Clone();
            try
            {
                decimal total = new DocumentBodyBO(dbContext).GetTableTotalWithDiscounts(order.Table.Number, out _, true, false, false);
                var properties = InvoicingHelper.GenerateBillingProperties(order.Table.Number, GlobalVars.GlobalEmployeeNumber,
                    paymentType, true, IniFile.Terminal, 1, null, false, false, true, 0, total, 0,
                    customer ?? GlobalVars.GlobalCustomer, total.ToString());
                if (!ItemsSelectionWT.GetInstance().FECHA_CONTA_N(properties))
                    return null;

                DocumentHeaderBE header = properties.OutputBoardInvoiceDetails.InvoiceHeader;
                string filepath = SyvoVansUtil.ExportToPDF(dbContext, header,
                    new SalesDocumentProvider(dbContext).GetAllDocumentBodyOf(header.Guid),
                    Function.GetDocumentTypeById(header.DocumentTypeId), Function.GetDocumentSeriesById(header.SerieId));
                if (!string.IsNullOrEmpty(filepath))
                    ExportToPDFCompleted?.Invoke(order, filepath);
                return header;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
