using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        public List<DocumentBodyBE> GetKitchenWeightDocumentBody(DateTime currentDate, string familiesFilter)
        {
            return CommonDataAccess.GetKitchenWeightDocumentBody(this, currentDate, familiesFilter);
        }

        public DocumentHeaderBE DocumentHeaderSelect(int number, int serieId, int documenttypeId, string dataTable)
        {
            return CommonDataAccess.DocumentHeaderSelect(this, number, serieId, documenttypeId, dataTable);
        }

        public List<DocumentHeaderBE> GetAllDocumentHeader(string dataTable)
        {
            return CommonDataAccess.GetAllDocumentHeader(this, dataTable);
        }

        public DocumentBodyBE GetItemDocument(string dataTable, int table, string itemKeyId)
        {
            return CommonDataAccess.GetItemDocument(this, dataTable, table, itemKeyId);
        }

        public int GetItemSortkey(int tableNumber, int userId, int bar, string itemKeyId, decimal retailPrice, string discount, string tableName)
        {
            return CommonDataAccess.GetItemSortkey(this, tableNumber, userId, bar, itemKeyId, retailPrice, discount, tableName);
        }

        public SaleZoneAreaObjectBE SaleZoneAreaObjectSelect(int saleZoneAreaObjectId)
        {
            return CommonDataAccess.SaleZoneAreaObjectSelect(this, saleZoneAreaObjectId);
        }

        public int SaleZoneAreaObjectDeleteOrClear()
        {
            return CommonDataAccess.SaleZoneAreaObjectDeleteOrClear(this);
        }

        public int XConfigDocumentsPrintersInsert(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            return CommonDataAccess.XConfigDocumentsPrintersInsert(this, xConfigDocumentsPrinter);
        }

        public List<DocumentBodyBE> GetAllHeaderDocumentBody(int documentType, int serieId, int Number, string dataTable)
        {
            return new SalesDocumentProvider(new DbUniversal(this)).GetAllDocumentBodyOf(documentType, serieId, Number, dataTable);
        }

        public List<RalnoRa.Entities.SAFT.Stock> GetAllItemsStock(System.DateTime endDate, int WarehouseId)
        {
            return CommonDataAccess.GetAllItemsStock(this, endDate, WarehouseId);
        }

        public void ApplyStock(int documentTypeId, int serieId, int number)
        {
            CommonDataAccess.ApplyStock(this);
        }

        public void ApplyStock(string itemKeyId, DateTime fromDate)
        {
            CommonDataAccess.ApplyStock(this);
        }

        public void ApplyStock(DateTime fromDate)
        {
            CommonDataAccess.ApplyStock(this);
        }

        public RalnoRa.Entities.Brazil.FiscalTaxesBrazilBE FiscalTaxesBrazilGet(int position, string whereCriteria)
        {
            return new Providers.FiscalTaxesBrazilProvider(new DbUniversal(this)).Get(position, whereCriteria);
        }
    }
}
