using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.SAT
{
    using SalesSatBE = RalnoRa.Entities.Brazil.SAT.SalesSatBE;
    /// <summary>
    /// CF-e SAT issuing as one document generator: sale, cancellation, the XML files and the
    /// printing images, done by SatFiscalBO through the terminal's SAT device.
    /// </summary>
    public class SatFiscalManager : IBRFiscalDocumentGenerator
    {
        private readonly DbUniversal _dbContext;

        public BRDocumentType DocumentType => BRDocumentType.SAT;

        public static bool IsActive => SatFiscalBO.IsActive;

        public SatFiscalManager() : this(Db.CurrentDatabase)
        {
        }

        public SatFiscalManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }

        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails)
        {
            if (!IsActive)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O SAT não está ativo." } };
            }

            var satFiscalBO = new SatFiscalBO(_dbContext);
            if (!satFiscalBO.SellingOnSat(invoiceHeader, invoiceDetails, out string qrcodePath, out string accessKey, out string satNCFe))
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O cupom fiscal não foi emitido pelo SAT." } };
            }

            var salesSat = new SalesSatProvider(_dbContext).Get(invoiceHeader.Guid);
            if (salesSat == null)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "Não foi possivel encontrar o documento fiscal" } };
            }
            salesSat.Number = invoiceHeader.Number;
            salesSat.QRCodeFileName = qrcodePath;

            return new FunctionResponse<BRFiscalDocumentInfo>(true) { ResponseData = salesSat };
        }

        /// <summary>
        /// The SAT works on the saved document: its header and lines are read back by its Guid.
        /// </summary>
        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument)
        {
            var header = new DocumentHeaderProvider().Get(salesDocument.Guid, "documentsheaders");
            if (header == null)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "Documento de venda não encontrado." } };
            }
            var details = new SalesDocumentProvider(_dbContext).GetAllDocumentBodyOf(salesDocument.Guid, "documentsbodys");
            return IssueDocument(header, details);
        }

        public FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader)
        {
            var salesSat = new SalesSatProvider(_dbContext).Get(invoiceHeader.Guid);
            if (salesSat == null)
            {
                return new FunctionResponse { ErrorList = new List<string> { "Não foi possivel encontrar o documento fiscal" } };
            }

            // SatFiscalBO throws with the device's answer when the cancellation is refused.
            return new FunctionResponse(new SatFiscalBO(_dbContext).VoidDocument(salesSat));
        }

        /// <summary>
        /// The CF-e XML of the sale as the terminal's SAT settings build it.
        /// </summary>
        public string GetXML(DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys)
        {
            return new SatFiscalBO(_dbContext).GetXML(docHeader, listDocBodys, LoadConfig());
        }

        /// <summary>
        /// The cancellation XML of the CF-e with this access key.
        /// </summary>
        public string GetCancellationData(string accessKey)
        {
            var salesSat = new SalesSatProvider(_dbContext).GetByAccessKey(accessKey);
            if (salesSat == null)
            {
                return string.Empty;
            }

            var config = LoadConfig();
            return new SatFiscalBO(_dbContext).GetCancellationData(accessKey, config.CompanyCnpj, config.CompositeKey,
                IniFile.Terminal.ToString("000"), salesSat.CpfCnpj, salesSat.TotalStr.Replace(",", "."));
        }

        /// <summary>
        /// Puts the CF-e's QR code and bar code images where the receipt printing reads them.
        /// </summary>
        public void LoadImagesForPrinting(SalesSatBE salesSat)
        {
            new SatFiscalBO(_dbContext).LoadQrCodeFile(salesSat.AccessKey, LoadConfig());
        }

        private SatConfigBE LoadConfig()
        {
            var config = new SatConfigBE();
            new ConfigProvider(_dbContext).Get(config);
            return config;
        }
    }
}
