using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        public int PrinterManagerInsertOrUpdate(PrinterManagerBE printer)
        {
            return CommonDataAccess.PrinterManagerInsertOrUpdate(this, printer);
        }

        public int PrinterManagerDelete(PrinterManagerBE printer)
        {
            return CommonDataAccess.PrinterManagerDelete(this, printer);
        }

        public PrinterManagerBE PrinterManagerSelect(int printerId, int configId)
        {
            return CommonDataAccess.PrinterManagerSelect(this, printerId, configId);
        }

        public DataTable PrinterManagerSelectTerminalPrinters(int terminalId, int configId)
        {
            return CommonDataAccess.PrinterManagerSelectTerminalPrinters(this, terminalId, configId);
        }

        public string PrinterManagerSelectPrinterName(int printerId, int configId)
        {
            return CommonDataAccess.PrinterManagerSelectPrinterName(this, printerId, configId);
        }

        public DataTable PrinterManagerGetActivePrinterOrders(int printerId)
        {
            return CommonDataAccess.PrinterManagerGetActivePrinterOrders(this, printerId);
        }

        public List<PrinterOrderBE> PrinterManagerGetActivePrinterOrdersFromPrintersList(List<PrinterManagerBE> listPrinters)
        {
            return CommonDataAccess.PrinterManagerGetActivePrinterOrdersFromPrintersList(this, listPrinters);
        }

        public string PrinterManagerGetQueueText(int orderId)
        {
            return CommonDataAccess.PrinterManagerGetQueueText(this, orderId);
        }

        public bool CheckIfPrinterExists(PrinterFixedBE printer, int configId, out int printerId)
        {
            return CommonDataAccess.CheckIfPrinterExists(this, printer, configId, out printerId);
        }

        public int PrinterOrderInsert(PrinterOrderBE printerOrder)
        {
            return CommonDataAccess.PrinterOrderInsert(this, printerOrder);
        }

        public int PrinterOrderUpdate(PrinterOrderBE printerOrder)
        {
            return CommonDataAccess.PrinterOrderUpdate(this, printerOrder);
        }

        public int PrinterOrderDelete(PrinterOrderBE printerOrder)
        {
            return CommonDataAccess.PrinterOrderDelete(this, printerOrder);
        }

        public PrinterOrderBE PrinterOrderSelect(int printerOrderId)
        {
            return CommonDataAccess.PrinterOrderSelect(this, printerOrderId);
        }

        public PrinterOrderBE PrinterOrderNewId(PrinterOrderBE order)
        {
            return CommonDataAccess.PrinterOrderNewId(this, order);
        }

        public int PrinterQueueInsert(PrinterQueueBE printerQueue)
        {
            return CommonDataAccess.PrinterQueueInsert(this, printerQueue);
        }

        public int PrinterQueueUpdate(PrinterQueueBE printerQueue)
        {
            return CommonDataAccess.PrinterQueueUpdate(this, printerQueue);
        }

        public int PrinterQueueDelete(PrinterQueueBE printerQueue)
        {
            return CommonDataAccess.PrinterQueueDelete(this, printerQueue);
        }

        public PrinterQueueBE PrinterQueueSelect(int printerQueueId)
        {
            return CommonDataAccess.PrinterQueueSelect(this, printerQueueId);
        }

        public int XConfigLanguageInsertOrUpdate(int configId, LanguageBE lang)
        {
            return CommonDataAccess.XConfigLanguageInsertOrUpdate(this, configId, lang);
        }

        public int XConfigLanguageDelete(int configId, LanguageBE lang)
        {
            return CommonDataAccess.XConfigLanguageDelete(this, configId, lang);
        }

        public LanguageBE XConfigLanguageSelect(int languageId, int configId)
        {
            return CommonDataAccess.XConfigLanguageSelect(this, languageId, configId);
        }

        public CustomerAddressBE CustomerAddressSelect(int entityId)
        {
            return CommonDataAccess.CustomerAddressSelect(this, entityId);
        }

        public List<CustomerAddressBE> CustomerAddressSelectAll(string WHERE)
        {
            return CommonDataAccess.CustomerAddressSelectAll(this, WHERE);
        }

        public int ItemCompositionUpdate(ItemCompositionBE itemComposition)
        {
            return CommonDataAccess.ItemCompositionUpdate(this, itemComposition);
        }

        public int ItemCompositionDelete(ItemCompositionBE itemComposition)
        {
            return CommonDataAccess.ItemCompositionDelete(this, itemComposition);
        }

        public ItemCompositionBE ItemCompositionSelect(string itemKeyId, string itemCompositionKeyId)
        {
            return CommonDataAccess.ItemCompositionSelect(this, itemKeyId, itemCompositionKeyId);
        }

        public List<ItemCompositionBE> ItemCompositionSelectAll(string itemKeyId)
        {
            return CommonDataAccess.ItemCompositionSelectAll(this, itemKeyId);
        }

        public List<ItemCompositionBE> ItemCompositionSelectAll()
        {
            return CommonDataAccess.ItemCompositionSelectAll(this);
        }

        public int DeleteAll(string itemKeyId)
        {
            return CommonDataAccess.ItemCompositionDeleteAll(this, itemKeyId);
        }

        public void ActivateStockControl(StockActivateOption option)
        {
            new ItemProvider(new DbUniversal(this)).ActivateStockControl(option);
        }

        public List<DocumentBodyBE> GetAllDayDocumentBody(string dataTable, DocumentSelectionCriteria criteria)
        {
            return new SalesDocumentProvider(new DbUniversal(this)).GetAllDayDocumentBody(dataTable, criteria);
        }

        public List<DocumentBodyBE> GetAllDocumentBodyFromDestination(Guid destinationDocumentGuid)
        {
            return new SalesDocumentProvider(new DbUniversal(this)).GetAllDocumentBodyFromDestination(destinationDocumentGuid, false);
        }

        public List<DocumentBodyBE> GetAllDocumentBodyOf(int documentType, int serieId, int Number, string dataTable)
        {
            return new SalesDocumentProvider(new DbUniversal(this)).GetAllDocumentBodyOf(documentType, serieId, Number, dataTable);
        }

        public int SaleZoneAreaObjectConfigInsert(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            return new RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider(new DbUniversal(this)).Insert(saleZoneAreaObjectConfig) ? 1 : 0;
        }

        public int SaleZoneAreaObjectConfigUpdate(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            return new RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider(new DbUniversal(this)).Update(saleZoneAreaObjectConfig) ? 1 : 0;
        }

        public int SaleZoneAreaObjectConfigDelete(SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            return new RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider(new DbUniversal(this)).Delete(saleZoneAreaObjectConfig) ? 1 : 0;
        }

        public SaleZoneAreaObjectConfigBE SaleZoneAreaObjectConfigSelect(int saleZoneAreaObjectConfigId)
        {
            return new RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider(new DbUniversal(this)).Get(saleZoneAreaObjectConfigId);
        }
    }
}
