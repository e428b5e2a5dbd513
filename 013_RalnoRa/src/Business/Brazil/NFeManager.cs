using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// NF-e (model 55) issuing as one document generator: the sending, numbering, status and
    /// rebuilding work of NFeBO and the events (cancellation, correction letter, IBS/CBS) of
    /// NFeEventManager, behind the same calls as NFCeManager.
    /// </summary>
    public class NFeManager : INFeBaseServicesManager
    {
        private readonly DbUniversal _dbContext;
        private readonly SalesNFCeProvider _salesNFCeProvider;
        private readonly NFeEventManager _nFeEventManager;

        public BRDocumentType DocumentType => BRDocumentType.NFe;

        public static bool IsActive => NFeBO.IsActive;

        public NFeManager() : this(Db.CurrentDatabase)
        {
        }

        public NFeManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
            _salesNFCeProvider = new SalesNFCeProvider(dbContext);
            _nFeEventManager = new NFeEventManager(GlobalVars.GlobalNfeConfig, GlobalVars.GlobalBrazilFiscalConfig, _salesNFCeProvider);
        }

        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails)
        {
            if (!IsActive)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O serviço NF-e não está ativo." } };
            }

            return Issued(NFeBO.Send(_dbContext, invoiceHeader, invoiceDetails));
        }

        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument)
        {
            if (!IsActive)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O serviço NF-e não está ativo." } };
            }

            return Issued(NFeBO.Send(salesDocument));
        }

        /// <summary>
        /// The sent batch holds one document, whose record NFeBO filled; no batch means the sale
        /// type is not one that becomes an NF-e.
        /// </summary>
        private static FunctionResponse<BRFiscalDocumentInfo> Issued(NFeDelivery4 delivery)
        {
            var sales = delivery?.Documents?.FirstOrDefault()?.SalesNFCe;
            if (sales == null)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "Não foi emitida a NF-e deste documento." } };
            }

            return new FunctionResponse<BRFiscalDocumentInfo>(true) { ResponseData = sales };
        }

        public FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader)
        {
            if (!IsActive)
            {
                return new FunctionResponse { ErrorList = new List<string> { "O serviço NF-e não está ativo." } };
            }

            var sales = _salesNFCeProvider.Get(invoiceHeader.Guid);
            if (sales == null || sales.Count <= 0)
            {
                return new FunctionResponse { ErrorList = new List<string> { "Não foi possivel encontrar o documento fiscal" } };
            }

            var salesDocument = new SalesDocumentProvider(_dbContext).BuildFromOldEntities<SalesDocument>(invoiceHeader, null);

            return new FunctionResponse(_nFeEventManager.VoidNFeDocument(salesDocument, sales.First(), invoiceHeader.StatusReason));
        }

        public FunctionResponse IgnoreNumeration(int startNumber, int endNumber, string serie, string reason)
        {
            if (!IsActive)
            {
                return new FunctionResponse { ErrorList = new List<string> { "O serviço NF-e não está ativo." } };
            }

            // NFeBO throws with the authority's reason when the range is refused.
            NFeBO.Version4.IgnoreNumeration(GlobalVars.GlobalNfeConfig, startNumber, endNumber, serie, reason, DateTime.Now.Year);
            return new FunctionResponse(true);
        }

        public FunctionResponse CheckServiceStatus()
        {
            if (!IsActive)
            {
                return new FunctionResponse { ErrorList = new List<string> { "O serviço NF-e não está ativo." } };
            }

            var response = NFeBO.Version4.CheckServiceStatus(GlobalVars.GlobalNfeConfig);
            // 107 is the authority's "service in operation".
            if (!response.cStat.Equals("107"))
            {
                return new FunctionResponse { ErrorList = new List<string> { string.Concat(response.xMotivo, "\n", response.xObs) } };
            }

            return new FunctionResponse(true);
        }

        public bool ReGenerate(SalesNFCeBE sentSalesNFCe)
        {
            return NFeBO.ReGenerate(sentSalesNFCe);
        }

        public bool CorrectionLetter(SalesNFCeBE salesNFCe, string correction)
        {
            return _nFeEventManager.CorrectionLetter(salesNFCe, correction);
        }

        public FunctionResponse SendIbsCbsDebitAcceptance(string accessKey, bool isAccepted)
        {
            return _nFeEventManager.SendIbsCbsDebitAcceptance(accessKey, isAccepted);
        }

        public FunctionResponse SendEventCancellation(string accessKey, int sequentialNumber, string receiptNumber, FiscalEventType eventToCancel)
        {
            return _nFeEventManager.SendEventCancellation(accessKey, sequentialNumber, receiptNumber, eventToCancel);
        }
    }
}
