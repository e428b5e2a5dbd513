/*
 * Voids the fiscal records tied to a document header in two stages. The first handles the NFCe,
 * NFe or NFSe sale when any of those modules is active. The second handles the SAT sale when SAT
 * is active. A failure in the first stage returns before SAT is tried. When nothing applies, the
 * initial response comes back with no error appended.
 */
using System;
using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    public class BrazilTaxDocumentVoider
    {
        private readonly DbUniversal _currentDb;

        public BrazilTaxDocumentVoider() : this(Db.CurrentDatabase)
        {
        }

        public BrazilTaxDocumentVoider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        public FunctionResponse VoidDocument(DocumentHeaderBE docHeader, System.Collections.Generic.List<DocumentBodyBE> docBody = null)
        {
            var fr = new FunctionResponse(true);

            if (NFCeBO.IsActive || NFeBO.IsActive || NFSeBO.IsActive)
            {
                var sales = new SalesNFCeBO(_currentDb).Get(docHeader.Guid);
                if (sales != null && sales.Count > 0)
                {
                    // Only the first sale found for the header is voided, and a sale already
                    // cancelled is skipped.
                    var sale = sales[0];

                    if (sale.Status != BRFiscalDocumentStatus.Canceled)
                    {
                        var documentType = (BRDocumentType)sale.DocumentType;
                        // A stored type other than NFSe, NFe or NFCe throws ArgumentException
                        // instead of returning an error response.
                        var success = documentType switch
                        {
                            BRDocumentType.NFSe => NFSeBO.VoidDocument(_currentDb, docHeader, docBody, sale),
                            BRDocumentType.NFe => NFeBO.VoidDocument(_currentDb, docHeader, docBody, sale),
                            BRDocumentType.NFCe => NFCeBO.VoidDocument(_currentDb, docHeader, docBody, sale),
                            _ => throw new ArgumentException("documentType")
                        };

                        if (!success)
                        {
                            fr.AppendError("Ocorreu um erro ao anular o documento fiscal");
                            return fr;
                        }
                    }
                }
            }

            if (!SatFiscalBO.IsActive)
                return fr;

            var satSales = new SalesSatProvider(_currentDb).Get(docHeader.Guid);
            // A missing or already cancelled SAT sale needs no action.
            if (satSales == null || satSales.Canceled) {
                return fr;
            }

            // SAT sales can only be voided within 30 minutes. A sale made 31 minutes ago gets an
            // error instead.
            if (satSales.SaleDate < DateTime.Now.AddMinutes(-30)) {
                fr.AppendError("Esta venda não pode ser cancelada, porque foi feita há mais de 30 minutos. Os aparelhos SAT não permitem o cancelamento de vendas após 30 minutos");
                return fr;
            }

            if (!new SatFiscalBO(_currentDb).VoidDocument(satSales)) {
                fr.AppendError("Ocorreu um erro ao anular o documento fiscal");
                return fr;
            }

            return fr;
        }
    }
}
