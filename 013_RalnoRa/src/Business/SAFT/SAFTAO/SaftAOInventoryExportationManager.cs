using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RalnoRa.Data;
using RalnoRa.Entities.SAFT.SAFTAO;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.SAFT.SAFTAO
{
    /// <summary>
    /// Angola's stock inventory file (SAFTInventory, urn:SAFT-Inventory:AO_1.0) on a date: each
    /// item in stock with its closing quantity and value, valued by the costing method given.
    /// Refused (SaftException) with expired protection, in demo or when the document counters do not
    /// belong to this licence, as the other fiscal exports.
    /// </summary>
    public class SaftAOInventoryExportationManager
    {
        public delegate void InventoryExportationProgressEventHandler(int currentProgress, string progressStatus);
        public event InventoryExportationProgressEventHandler InventoryExportationProgress;

        private readonly DateTime _inventoryDate;
        private readonly string _costingMethod;
        private string _fullPath;

        public SaftAOInventoryExportationManager(DateTime inventoryDate, string fullPath, string costingMethod)
        {
            _inventoryDate = inventoryDate;
            _fullPath = fullPath;
            _costingMethod = costingMethod;
        }

        /// <summary>The file written (".xml" is added when the path has no such extension).</summary>
        public string FullPath => _fullPath;

        public bool ExportInventory()
        {
            if (SolroMex.IsActiveProtectionExpired)
                throw new SaftException(SolroMex.GetActiveProtectionRestrictionMessage());
            if (SolroMex.IsDemo)
                throw new SaftException("Prezado Utilizador,\nA funcionalidade que deseja executar não está disponivel nas versões demonstrativas");
            if (!new DocumentCounterProvider().CheckConsistency())
                throw new SaftException(Language.Translate(47135, "SAF-T (AO)"));

            InventoryExportationProgress?.Invoke(1, "Loading stock");
            var inventory = new SAFTInventory();
            inventory.Header.TaxRegistrationNumber = (SolroMex.ClientVat ?? string.Empty).Trim();
            inventory.Header.DateCreated = DateTime.Now;
            inventory.Header.SoftwareCertificationNumber = Constant.SoftwareCertificateNumber;
            inventory.Header.ProductCompany = Constant.ApplicationName + "/" + (Branding.CurrentBrand?.FullLegalCompanyName ?? "RalnoRa Lda.");
            inventory.Header.ProductVersion = typeof(SaftAOInventoryExportationManager).Assembly.GetName().Version.ToString();
            inventory.Header.AAAA = _inventoryDate.Year;

            foreach (var stock in (Db.CurrentDatabase.GetAllItemsStock(_inventoryDate) ?? new System.Collections.Generic.List<Entities.SAFT.Stock>()).Where(s => s.ClosingStockQuantity > 0))
            {
                inventory.Stock.InventoryItems.Add(new InventoryItem
                {
                    CostingMethod = _costingMethod,
                    ProductType = stock.ProductCategory.ToString(),
                    ProductCode = stock.ProductCode,
                    ProductDescription = stock.ProductDescription,
                    Quantity = stock.ClosingStockQuantity,
                    UnitOfMeasure = stock.UnitOfMeasure,
                    Valor = stock.ClosingStockValue
                });
            }

            InventoryExportationProgress?.Invoke(2, "Exporting ...");
            if (!_fullPath.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                _fullPath += ".xml";
            using (var writer = new StreamWriter(_fullPath, false, new UTF8Encoding(false)))
                new XmlSerializer(typeof(SAFTInventory)).Serialize(writer, inventory);
            InventoryExportationProgress?.Invoke(3, "Concluído");
            return true;
        }
    }
}
