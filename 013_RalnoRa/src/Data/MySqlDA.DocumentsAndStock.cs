using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        public List<DocumentBodyBE> GetKitchenWeightDocumentBody(System.DateTime currentDate, string familiesFilter)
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

        /// <summary>
        /// Looks the postal code up in the Correios address tables (log_logradouro with its
        /// neighbourhood and locality; a locality with a single code has it in log_localidade).
        /// Returns 1 and fills the parts found, or 0 when the code is in neither table.
        /// </summary>
        public int FindByCep(int CEP, ref string tipo, ref string logradouro, ref string bairro, ref string cidade)
        {
            var parameters = new System.Data.IDbDataParameter[] { new MySqlConnector.MySqlParameter("@p_cep", CEP.ToString("D8")) };
            System.Data.DataRow row = GetDataRow(@"SELECT l.TLO_TX, l.LOG_NO, b.BAI_NO, c.LOC_NO FROM log_logradouro l
                LEFT JOIN log_bairro b ON b.BAI_NU = l.BAI_NU_INI LEFT JOIN log_localidade c ON c.LOC_NU = l.LOC_NU
                WHERE l.CEP = @p_cep LIMIT 1;", parameters);
            if (row != null)
            {
                tipo = row["TLO_TX"].ToString();
                logradouro = row["LOG_NO"].ToString();
                bairro = row["BAI_NO"].ToString();
                cidade = row["LOC_NO"].ToString();
                return 1;
            }

            row = GetDataRow("SELECT LOC_NO FROM log_localidade WHERE CEP = @p_cep LIMIT 1;",
                new System.Data.IDbDataParameter[] { new MySqlConnector.MySqlParameter("@p_cep", CEP.ToString("D8")) });
            if (row == null)
            {
                return 0;
            }
            cidade = row["LOC_NO"].ToString();
            return 1;
        }
    }
}
