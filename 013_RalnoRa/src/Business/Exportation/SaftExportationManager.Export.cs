using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RalnoRa.Data;
using RalnoRa.Data.Document;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Exportation
{
    /// <summary>
    /// The Portuguese SAF-T (audit file of the tax authority, PT_1.04_01): loads the documents of a
    /// period issued under a certification number, then writes the header, the master files
    /// (customers, products, tax table) and the source documents (sales invoices, movement of
    /// goods, working documents, payments). A simplified file, or one of movement of goods only,
    /// leaves out what its name says.
    /// </summary>
    public partial class SaftExportationManager
    {
        // The Angolan file (SaftAOExportationManager) has the same sections under its own namespace,
        // version, country and currency.
        protected string AuditFileNamespace = SaftBO.PortugalNamespace;
        protected string AuditFileVersion = "1.04_01";
        protected string AuditFileCountry = "PT";
        protected string AuditFileCurrency = "EUR";

        private readonly bool _isSimplifiedSAFT;
        private readonly bool _isOnlyMovementOfGoods;
        private readonly List<DocumentHeaderBE> _partialMovementOfGoodsList;
        protected readonly DateTime _initialDate;
        protected readonly DateTime _finalDate;
        private readonly string _companyId;
        private SaftPTVersion _saftVersion = SaftPTVersion.Version_1_04;
        protected string _fullPath;

        private int currentProgress;
        private string progressStatus;
        private SaftExportationProgressEventHandler _saftExportationProgress;
        private SaftExportationTotalDocumentsEventHandler _saftExportationTotalDocuments;

        private List<DocumentBodyBE> _invoicesBodysList = new List<DocumentBodyBE>();
        private List<CommonStructures.NegativeLinesStruct> _negativeLinesStructList = new List<CommonStructures.NegativeLinesStruct>();
        private List<DocumentsRelationsBE> _documentRelationList = new List<DocumentsRelationsBE>();
        private List<DocumentsRelationsBE> _documentRelationLocalList = new List<DocumentsRelationsBE>();
        private Dictionary<Guid, List<ItemSerialNumber>> _itemSerialnumbersDictionary = new Dictionary<Guid, List<ItemSerialNumber>>();
        private List<InvoicePaymentDetailsBE> _invoicePaymentsDetails = new List<InvoicePaymentDetailsBE>();
        private List<InvoicePaymentDetailsBE> _tempInvoicePaymentDetails = new List<InvoicePaymentDetailsBE>();
        private List<ReceiptHeaderBE> _paymentsDocumentsList = new List<ReceiptHeaderBE>();
        private List<DocumentHeaderBE> _movementOfGoodsList = new List<DocumentHeaderBE>();
        private List<DocumentBodyBE> _movementOfGoodsBodysList = new List<DocumentBodyBE>();
        private List<DocumentBodyBE> lineMovementlist = new List<DocumentBodyBE>();
        private List<DocumentHeaderBE> _workingDocumentsList = new List<DocumentHeaderBE>();
        private List<DocumentBodyBE> _workingDocumentsBodysList = new List<DocumentBodyBE>();
        private Dictionary<int, XConfigDocumentsSeriesBE> _documentSeriesDictionary = new Dictionary<int, XConfigDocumentsSeriesBE>();
        private Dictionary<string, string> countrysDictionary = Localization.GetISO31661Alpha2();

        /// <summary>
        /// Progress of the export: the running count and what is being done.
        /// </summary>
        public event SaftExportationProgressEventHandler SaftExportationProgress
        {
            add { _saftExportationProgress += value; }
            remove { _saftExportationProgress -= value; }
        }

        /// <summary>
        /// The number of steps the export will report.
        /// </summary>
        public event SaftExportationTotalDocumentsEventHandler SaftExportationTotalDocuments
        {
            add { _saftExportationTotalDocuments += value; }
            remove { _saftExportationTotalDocuments -= value; }
        }

        /// <summary>
        /// For the stock file and the validations, which need no period.
        /// </summary>
        public SaftExportationManager()
        {
            _saftProvider = new SaftDocumentProvider();
        }

        /// <summary>
        /// fullPath is the file to write, or the folder where "SAFT_&lt;company&gt;_&lt;period&gt;.xml"
        /// is written. partialMovementOfGoodsList, when given with isOnlyMovementOfGoods, holds the
        /// only movements of goods exported.
        /// </summary>
        public SaftExportationManager(bool isSimplifiedSAFT, SaftPTVersion saftVersion, bool isOnlyMovementOfGoods, List<DocumentHeaderBE> partialMovementOfGoodsList,
                                      DateTime initialDate, DateTime finalDate, string fullPath, string companyId) : this()
        {
            _isSimplifiedSAFT = isSimplifiedSAFT;
            _saftVersion = saftVersion;
            _isOnlyMovementOfGoods = isOnlyMovementOfGoods;
            _partialMovementOfGoodsList = partialMovementOfGoodsList;
            _initialDate = initialDate.Date;
            _finalDate = finalDate.Date;
            _fullPath = fullPath;
            _companyId = companyId;
        }

        /// <summary>
        /// Writes the file of the period for the certification number; true once it is written.
        /// Refused (SaftException) with expired protection, offline, in demo or when the document
        /// counters do not belong to this licence.
        /// </summary>
        public bool Export(string certificationNumber, string fullPath)
        {
            CheckExportAllowed("SAF-T");

            if (Directory.Exists(fullPath))
                fullPath = Path.Combine(fullPath, "SAFT_" + (_companyId ?? string.Empty).Trim() + "_" + _initialDate.ToString("yyyyMMdd") + "_" + _finalDate.ToString("yyyyMMdd") + ".xml");
            _fullPath = fullPath;

            _saftExportationTotalDocuments?.Invoke(8, "Loading Documents");
            LoadDocuments(certificationNumber);

            using (XmlWriter = new XmlTextWriter(_fullPath, new UTF8Encoding(false)))
            {
                XmlWriter.Formatting = Formatting.Indented;
                XmlWriter.WriteStartDocument();
                XmlWriter.WriteStartElement("AuditFile", AuditFileNamespace);
                WriteHeader(certificationNumber);
                WriteMasterFiles(certificationNumber);
                XmlWriter.WriteStartElement("SourceDocuments");
                if (!_isOnlyMovementOfGoods)
                    SalesInvoices();
                MovementOfGoods();
                if (!_isOnlyMovementOfGoods && !_isSimplifiedSAFT)
                {
                    WorkingDocuments();
                    Payments();
                }
                XmlWriter.WriteEndElement();
                XmlWriter.WriteEndElement();
                XmlWriter.WriteEndDocument();
            }
            return true;
        }

        protected void CheckExportAllowed(string fileName)
        {
            if (SolroMex.IsActiveProtectionExpired)
                throw new SaftException(SolroMex.GetActiveProtectionRestrictionMessage());
            if (GlobalVars.IsOffline)
                throw new SaftException(Language.Translate(38595));
            if (SolroMex.IsDemo)
                throw new SaftException("Prezado Utilizador,\nA funcionalidade que deseja executar não está disponivel nas versões demonstrativas");
            if (!new DocumentCounterProvider().CheckConsistency())
                throw new SaftException(Language.Translate(47135, fileName));
        }

        protected void Report(string status)
        {
            progressStatus = status;
            currentProgress++;
            _saftExportationProgress?.Invoke(currentProgress, progressStatus);
        }

        private void LoadDocuments(string certificationNumber)
        {
            Report("Loading Documents");
            _documentSeriesDictionary = (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>())
                .GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.First());

            if (_isOnlyMovementOfGoods && _partialMovementOfGoodsList != null)
                _movementOfGoodsList = _partialMovementOfGoodsList;
            else
                _movementOfGoodsList = _saftProvider.GetMovementOfGoods(_initialDate, _finalDate, certificationNumber);
            _movementOfGoodsBodysList = _saftProvider.GetMovementOfGoodsBodys(_initialDate, _finalDate, false, certificationNumber) ?? new List<DocumentBodyBE>();
            _documentRelationList = Db.CurrentDatabase.GetDocumentsRelationBetween(_initialDate, _finalDate) ?? new List<DocumentsRelationsBE>();

            if (!_isOnlyMovementOfGoods)
            {
                Report("Loading Invoices");
                _invoiceBEList = _saftProvider.GetAllDocumentHeaderBetween(_initialDate, _finalDate, certificationNumber);
                _invoicesBodysList = _saftProvider.GetMovementOfGoodsBodys(_initialDate, _finalDate, true, certificationNumber) ?? new List<DocumentBodyBE>();
                _negativeLinesStructList = _saftProvider.GetNegativeLines(_initialDate, _finalDate) ?? new List<CommonStructures.NegativeLinesStruct>();
                _invoicePaymentsDetails = _saftProvider.GetInvoicePaymentsDetails(_initialDate, _finalDate, certificationNumber);
                if (!_isSimplifiedSAFT)
                {
                    Report("Loading Working Documents");
                    _workingDocumentsList = _saftProvider.GetAllWorkingDocuments(_initialDate, _finalDate, _isSimplifiedSAFT, certificationNumber, _saftVersion) ?? new List<DocumentHeaderBE>();
                    _workingDocumentsBodysList = _saftProvider.GetAllWorkingDocumentsBodys(_initialDate, _finalDate, _isSimplifiedSAFT, certificationNumber, _saftVersion) ?? new List<DocumentBodyBE>();
                    _paymentsDocumentsList = _saftProvider.GetAllPaymentsDocuments(_initialDate, _finalDate, _isSimplifiedSAFT, certificationNumber) ?? new List<ReceiptHeaderBE>();
                }
            }

            if (_saftVersion == SaftPTVersion.Version_1_04)
            {
                ArrayList guids = new ArrayList();
                foreach (DocumentBodyBE line in _invoicesBodysList.Concat(_movementOfGoodsBodysList).Concat(_workingDocumentsBodysList))
                    guids.Add(line.Guid.ToString());
                _itemSerialnumbersDictionary = guids.Count == 0 ? new Dictionary<Guid, List<ItemSerialNumber>>()
                    : _saftProvider.GetAllItemSerialNumbersForDetails(guids) ?? new Dictionary<Guid, List<ItemSerialNumber>>();
            }
        }

        /// <summary>The header; taxAccountingBasis, when given, replaces the file's own (F, or S for a simplified file).</summary>
        protected void WriteHeader(string certificationNumber, string taxAccountingBasis = null)
        {
            Report("Exporting Header");
            XmlWriter.WriteStartElement("Header");
            XmlWriter.WriteElementString("AuditFileVersion", AuditFileVersion);
            XmlWriter.WriteElementString("CompanyID", Cut(string.IsNullOrWhiteSpace(_companyId) ? SolroMex.ClientVat : _companyId, 50));
            XmlWriter.WriteElementString("TaxRegistrationNumber", GetCleanVAT(SolroMex.ClientVat ?? string.Empty));
            XmlWriter.WriteElementString("TaxAccountingBasis", taxAccountingBasis ?? (_isSimplifiedSAFT ? "S" : "F"));
            XmlWriter.WriteElementString("CompanyName", Cut(SolroMex.ClientFiscalName, 100));
            XmlWriter.WriteElementString("BusinessName", Cut(SolroMex.ClientComercialName, 60));
            XmlWriter.WriteStartElement("CompanyAddress");
            XmlWriter.WriteElementString("AddressDetail", Cut(SolroMex.ClientAddress, 210));
            XmlWriter.WriteElementString("City", Cut(SolroMex.ClientCity, 50));
            XmlWriter.WriteElementString("PostalCode", Cut(SolroMex.ClientPostalCode, 20));
            XmlWriter.WriteElementString("Country", AuditFileCountry);
            XmlWriter.WriteEndElement();
            XmlWriter.WriteElementString("FiscalYear", _initialDate.Year.ToString());
            XmlWriter.WriteElementString("StartDate", _initialDate.ToString("yyyy-MM-dd"));
            XmlWriter.WriteElementString("EndDate", _finalDate.ToString("yyyy-MM-dd"));
            XmlWriter.WriteElementString("CurrencyCode", AuditFileCurrency);
            XmlWriter.WriteElementString("DateCreated", DateTime.Now.ToString("yyyy-MM-dd"));
            XmlWriter.WriteElementString("TaxEntity", "Global");
            XmlWriter.WriteElementString("ProductCompanyTaxID", Constant.CompanyProductTaxID);
            XmlWriter.WriteElementString("SoftwareCertificateNumber", certificationNumber);
            XmlWriter.WriteElementString("ProductID", Constant.ApplicationName + "/" + (Branding.CurrentBrand?.FullLegalCompanyName ?? "RalnoRa Lda."));
            XmlWriter.WriteElementString("ProductVersion", typeof(SaftExportationManager).Assembly.GetName().Version.ToString());
            if (!string.IsNullOrWhiteSpace(SolroMex.ClientPhoneNumber))
                XmlWriter.WriteElementString("Telephone", Cut(SolroMex.ClientPhoneNumber, 20));
            if (!string.IsNullOrWhiteSpace(SolroMex.ClientEmail))
                XmlWriter.WriteElementString("Email", Cut(SolroMex.ClientEmail, 254));
            XmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Customers as the documents name them (CustomerID "VAT.KEY.ADDRESS"), the products sold
        /// and the taxes configured.
        /// </summary>
        private void WriteMasterFiles(string certificationNumber)
        {
            Report("Exporting Master Files");
            XmlWriter.WriteStartElement("MasterFiles");

            foreach (Entity customer in _saftProvider.GetAllEntitiesInDocuments(_initialDate, _finalDate, _isOnlyMovementOfGoods, _isSimplifiedSAFT, certificationNumber, _saftVersion) ?? new List<Entity>())
            {
                string vat = GetCleanVAT(customer.Vat ?? string.Empty);
                XmlWriter.WriteStartElement("Customer");
                XmlWriter.WriteElementString("CustomerID", Cut(customer.EntityID, 30));
                XmlWriter.WriteElementString("AccountID", "Desconhecido");
                XmlWriter.WriteElementString("CustomerTaxID", string.IsNullOrEmpty(vat) ? "999999990" : Cut(vat, 30));
                XmlWriter.WriteElementString("CompanyName", Cut(string.IsNullOrWhiteSpace(customer.Name) ? "Consumidor final" : customer.Name, 100));
                XmlWriter.WriteStartElement("BillingAddress");
                XmlWriter.WriteElementString("AddressDetail", Cut(string.IsNullOrWhiteSpace(customer.Address) ? "Desconhecido" : customer.Address, 210));
                XmlWriter.WriteElementString("City", Cut(string.IsNullOrWhiteSpace(customer.City) ? "Desconhecido" : customer.City, 50));
                XmlWriter.WriteElementString("PostalCode", Cut(string.IsNullOrWhiteSpace(customer.PostalCode) ? "Desconhecido" : customer.PostalCode, 20));
                XmlWriter.WriteElementString("Country", !string.IsNullOrEmpty(customer.Country) && countrysDictionary.ContainsKey(customer.Country) ? customer.Country : "Desconhecido");
                XmlWriter.WriteEndElement();
                XmlWriter.WriteElementString("SelfBillingIndicator", "0");
                XmlWriter.WriteEndElement();
            }

            foreach (ItemBE item in _saftProvider.GetAllItemsSaft(_initialDate, _finalDate, _saftVersion) ?? new List<ItemBE>())
            {
                string code = (item.KeyId ?? string.Empty).Trim().ToUpper();
                XmlWriter.WriteStartElement("Product");
                XmlWriter.WriteElementString("ProductType", item.ItemType == (int)ItemType.Service ? "S" : "P");
                XmlWriter.WriteElementString("ProductCode", Cut(code, 30));
                XmlWriter.WriteElementString("ProductDescription", Cut(string.IsNullOrWhiteSpace(item.Description) ? "Desconhecido" : item.Description.Trim(), 200));
                XmlWriter.WriteElementString("ProductNumberCode", Cut(string.IsNullOrWhiteSpace(item.Barcode) ? code : item.Barcode, 60));
                XmlWriter.WriteEndElement();
            }

            XmlWriter.WriteStartElement("TaxTable");
            foreach (XConfigTaxesBE tax in GlobalVars.GlobalListTaxes ?? new List<XConfigTaxesBE>())
            {
                XmlWriter.WriteStartElement("TaxTableEntry");
                XmlWriter.WriteElementString("TaxType", string.IsNullOrWhiteSpace(tax.TaxType) ? "IVA" : tax.TaxType);
                XmlWriter.WriteElementString("TaxCountryRegion", GlobalVars.GlobalXConfigBE?.TaxCountryRegion ?? AuditFileCountry);
                XmlWriter.WriteElementString("TaxCode", (tax.TaxCode ?? string.Empty).ToUpper());
                XmlWriter.WriteElementString("Description", Cut(tax.Description, 255));
                XmlWriter.WriteElementString("TaxPercentage", tax.Tax.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                XmlWriter.WriteEndElement();
            }
            XmlWriter.WriteEndElement();

            XmlWriter.WriteEndElement();
        }

        protected static string Cut(string text, int length)
        {
            text = (text ?? string.Empty).Trim();
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
