/*
 * Decides whether a Brazilian fiscal document may be issued or cancelled for a sale and routes the
 * request to an NFCe, NFe, NFSe or SAT manager built on this instance's database context. Issuing
 * checks the country and license gate first. It then maps the document type configuration to a
 * BRDocumentType from the active managers, raises ReportProgress, delegates the work and clears
 * DFeIssueData. Voiding checks the stored NFCe/NFe/NFSe record and the SAT sale in two separate
 * phases and returns at the first failure. Subscribers to ReportProgress receive the status
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.SAT;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Event data for ReportProgress: the fiscal document type being handled and a status text in
    /// Portuguese.
    /// </summary>
    public class FiscalDocumentProgressEventArgs : EventArgs
    {
        public BRDocumentType FiscalDocumentType { get; set; }
        public string Message { get; set; }
    }

    public class BRFiscalDocumentManager
    {
        private readonly DbUniversal _dbContext;
        public event EventHandler<FiscalDocumentProgressEventArgs> ReportProgress;


        protected virtual void OnReportProgress(FiscalDocumentProgressEventArgs e)
        {
            ReportProgress?.Invoke(this, e);
        }


        /// <summary>
        /// False unless the client country code is 55. Otherwise the current terminal is loaded
        /// from IniFile.Terminal on every read, and MEI terminals and BR demo licenses are both
        /// refused.
        /// </summary>
        public static bool CanIssueFiscalDocument
        {
            get
            {
                if (SolroMex.ClientCountryCode != 55)
                {
                    return false;
                }
                else
                {
                    var terminalProvider = new TerminalProvider();

                    var terminal = terminalProvider.Get(IniFile.Terminal);
                    bool isMEI = terminal.TerminalMisc.MEIActive;
                    bool isDemo = RalnoRa.Utils.SolroMex.IsBRDemo;

                    
                    return !isDemo && !isMEI;
                }
            }
        }

        /// <summary>
        /// True when at least one of the four fiscal managers is active.
        /// </summary>
        public static bool HasActiveDocumentGenerator
        {
            get
            {
                return NFCeManager.IsActive ||
                    NFeManager.IsActive ||
                    NFSeManager.IsActive ||
                    SatFiscalManager.IsActive;
            }
        }

        /// <summary>
        /// The default constructor uses a clone of the current database, and every generator this
        /// instance creates shares that one context.
        /// </summary>
        public BRFiscalDocumentManager() : this(Db.CurrentDatabase.Clone())
        {

        }

        public BRFiscalDocumentManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// When issuing is not allowed, this returns a response with an error message instead of
        /// throwing. GetCurrentBRDocumentType throws BRFiscalDocumentException when no active
        /// manager matches. DFeIssueData is cleared only after the generator returns normally.
        /// </summary>
        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails)
        {
            if (!CanIssueFiscalDocument)
            {
                var response = new FunctionResponse<BRFiscalDocumentInfo>();
                response.ErrorList = new List<string>(1) { "Licença demonstrativa e MEI (Micro Empreendedor Individual) não tem suporte a emissão de documentos fiscais" };
                return response;
            }

            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == invoiceHeader.DocumentTypeId);
            var documentGenerator = GetDocumentGenerator(documentType);

            OnReportProgress(
                new FiscalDocumentProgressEventArgs
                {
                    FiscalDocumentType = documentGenerator.DocumentType,
                    Message = $"{documentGenerator.DocumentType} - Emitindo documento..."
                }
            );

            var result = documentGenerator.IssueDocument(invoiceHeader, invoiceDetails);
            DFeIssueData.Clear();
            return result;
        }

        /// <summary>
        /// Same flow as the header overload, but the document type comes from
        /// salesDocument.TypeEntity.
        /// </summary>
        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument)
        {
            if (!CanIssueFiscalDocument)
            {
                var response = new FunctionResponse<BRFiscalDocumentInfo>();
                response.ErrorList = new List<string>(1) { "Licença demonstrativa e MEI (Micro Empreendedor Individual) não tem suporte a emissão de documentos fiscais" };
                return response;
            }
                

            var documentGenerator = GetDocumentGenerator(salesDocument.TypeEntity);

            OnReportProgress(
                new FiscalDocumentProgressEventArgs
                {
                    FiscalDocumentType = documentGenerator.DocumentType,
                    Message = $"{documentGenerator.DocumentType} - Emitindo documento..."
                }
            );

            var result = documentGenerator.IssueDocument(salesDocument);
            DFeIssueData.Clear();
            return result;
        }

        /// <summary>
        /// Starts from a success response. The first phase uses only the first stored record for
        /// the header guid, and the generator is picked from that record's stored type, not the
        /// current configuration. A record already canceled returns success at once, which skips
        /// the SAT phase.
        /// </summary>
        public FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader)
        {
            void reportProgress(BRDocumentType documentType)
            {
                OnReportProgress(
                    new FiscalDocumentProgressEventArgs
                    {
                        FiscalDocumentType = documentType,
                        Message = $"{documentType} - Cancelando documento..."
                    }
                );
            }

            var response = new FunctionResponse(true);

            if (NFCeManager.IsActive || NFeManager.IsActive || NFSeManager.IsActive)
            {
                var nfceBE = new SalesNFCeProvider().Get(invoiceHeader.Guid);
                if (nfceBE != null && nfceBE.Count > 0 )
                {
                    var saleNFCeBE = nfceBE.First();

                    if (saleNFCeBE.Status == BRFiscalDocumentStatus.Canceled)
                    {
                        return response;
                    }
                    var documentType = saleNFCeBE.DocumentType;

                    reportProgress(documentType);
                    var result = GetDocumentGenerator(documentType).VoidDocument(invoiceHeader);
                    if (!result.Success)
                    {
                        response.Merge(result);
                        return response;
                    }
                }              
            }

            if (SatFiscalManager.IsActive)
            {
                var saleSatBE = new SalesSatProvider().GetByDocumentHeaderGuid(invoiceHeader.Guid);
                if (saleSatBE != null)
                {
                    if (!saleSatBE.Canceled)
                    {
                        // SAT sales can only be voided within 30 minutes. Example: a sale made at
                        // 10:00 and voided at 10:31 is older than the 10:01 cutoff, so an error is
                        // returned.
                        if (saleSatBE.SaleDate < DateTime.Now.AddMinutes(-30))
                        {
                            response.AppendError("Esta venda não pode ser cancelada, porque foi feita há mais de 30 minutos. Os aparelhos SAT não permitem o cancelamento de vendas após 30 minutos");
                            return response;
                        }
                        
                        reportProgress(BRDocumentType.SAT);
                        var result = new SatFiscalManager().VoidDocument(invoiceHeader);
                        if (!result.Success)
                        {
                            response.Merge(result);
                            return response;
                        }
                    } 
                }                
            }

            return response;
        }
        /// <summary>
        /// The checks run in a fixed order: NFe, NFSe, then SAT whenever it is active whatever the
        /// type's flags, then NFCe. So with SAT active, an NFCe-flagged type maps to SAT. Any other
        /// case throws.
        /// </summary>
        public BRDocumentType GetCurrentBRDocumentType(XConfigDocumentsTypesBE documentType)
        {
            if (NFeManager.IsActive && documentType.IsNFe)
            {
                return BRDocumentType.NFe;
            }
            if (NFSeManager.IsActive && documentType.IsNFSe)
            {
                return BRDocumentType.NFSe;
            }
            if (SatFiscalManager.IsActive)
            {
                return BRDocumentType.SAT;
            }
            if (NFCeManager.IsActive && documentType.IsNFCe)
            {
                return BRDocumentType.NFCe;
            }

            throw new BRFiscalDocumentException("Documento não suportado");
        }

        /// <summary>
        /// Looks only at the license gate and the NFe, NFCe and NFSe flags; it does not check
        /// whether the matching manager is active.
        /// </summary>
        public static bool ShouldIssueFiscalDocument(XConfigDocumentsTypesBE documentType)
        {
            if (!CanIssueFiscalDocument)
            {
                return false;
            }

            return documentType.IsNFe ||
                documentType.IsNFCe ||
                documentType.IsNFSe;
        }

        private IBRFiscalDocumentGenerator GetDocumentGenerator(XConfigDocumentsTypesBE documentType)
        {
            return GetDocumentGenerator(GetCurrentBRDocumentType(documentType));
        }

        /// <summary>
        /// Each call creates a new generator sharing _dbContext, and an unrecognised type throws
        /// BRFiscalDocumentException.
        /// </summary>
        private IBRFiscalDocumentGenerator GetDocumentGenerator(BRDocumentType documentType)
        {
            IBRFiscalDocumentGenerator documentGenerator;

            switch (documentType)
            {
                case BRDocumentType.NFCe:
                    documentGenerator = new NFCeManager(_dbContext);
                    break;
                case BRDocumentType.NFSe:
                    documentGenerator = new NFSeManager(_dbContext);
                    break;
                case BRDocumentType.NFe:
                    documentGenerator = new NFeManager(_dbContext);
                    break;
                case BRDocumentType.SAT:
                    documentGenerator = new SatFiscalManager(_dbContext);
                    break;
                default:
                    throw new BRFiscalDocumentException("Tipo de documento fiscal não suportado");
            }

            return documentGenerator;
        }
    }
}
