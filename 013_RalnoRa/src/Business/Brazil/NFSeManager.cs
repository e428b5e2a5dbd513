using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Business.Brazil.NFSe;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.FiscalTables;
using RalnoRa.Entities.Brazil.FiscalTables.CsvMaps;
using RalnoRa.Entities.Brazil.NFCe.Services.ServiceBase;
using RalnoRa.Entities.Brazil.NFSe.Messages;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// NFS-e issuing through the São Paulo lot service: a sale with one service line becomes a
    /// signed RPS, which the city converts into an NFS-e whose number and verification code are
    /// kept in the sale's fiscal record (Number, ReceiptNumber); the record's AccessKey names the
    /// RPS. Cancellation goes to the same service.
    /// </summary>
    public class NFSeManager : IBRFiscalDocumentGenerator, INFSeGenerator
    {
        private const string ServiceNamespace = "http://www.prefeitura.sp.gov.br/nfe";

        private readonly DbUniversal _dbContext;
        private readonly SalesNFCeProvider _salesNFCeProvider;

        public BRDocumentType DocumentType => BRDocumentType.NFSe;

        /// <summary>
        /// Brazil (country code 55), NFS-e configured and turned on for this terminal.
        /// </summary>
        public static bool IsActive => SolroMex.ClientCountryCode == 55
            && GlobalVars.GlobalNfseConfig != null
            && IniFile.TerminalConfiguration.TerminalMisc.NFSeActive;

        public NFSeManager() : this(Db.CurrentDatabase)
        {
        }

        public NFSeManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
            _salesNFCeProvider = new SalesNFCeProvider(dbContext);
        }

        /// <summary>
        /// The city's service codes with their ISS rates, from NFSe\ServiceTaxCodes.csv (item of
        /// the services list; code; description; rate); empty when there is no such file.
        /// </summary>
        public static List<BrazilServiceTaxCodeBE> GetServiceTaxes()
        {
            string filePath = Path.Combine(SalesNFCeBE.NFSePath, "ServiceTaxCodes.csv");
            if (!File.Exists(filePath))
            {
                return new List<BrazilServiceTaxCodeBE>();
            }
            return FiscalTableCsvReader.ReadRecords<BrazilServiceTaxCodeBE, BrazilServiceTaxCodeCsvMap>(new FiscalCsvReadOptions(4, "[BR] NFSe"), filePath);
        }

        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails)
        {
            if (!IsActive)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O serviço NFS-e não está ativo." } };
            }

            if (invoiceHeader == null || invoiceDetails == null || invoiceDetails.Count <= 0)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "Nenhum item especificado para o documento" } };
            }

            return IssueDocument(new SalesDocumentProvider(_dbContext).BuildFromOldEntities<SalesDocument>(invoiceHeader, invoiceDetails));
        }

        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument)
        {
            if (!IsActive)
            {
                return new FunctionResponse<BRFiscalDocumentInfo> { ErrorList = new List<string> { "O serviço NFS-e não está ativo." } };
            }

            Send(salesDocument, null, out SalesNFCeBE sales);
            return new FunctionResponse<BRFiscalDocumentInfo>(true) { ResponseData = sales };
        }

        public FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader)
        {
            if (!IsActive)
            {
                return new FunctionResponse { ErrorList = new List<string> { "O serviço NFS-e não está ativo." } };
            }

            var sales = _salesNFCeProvider.Get(invoiceHeader.Guid);
            if (sales == null || sales.Count <= 0)
            {
                return new FunctionResponse { ErrorList = new List<string> { "Não foi possivel encontrar o documento fiscal" } };
            }

            var salesDocument = new SalesDocumentProvider(_dbContext).BuildFromOldEntities<SalesDocument>(invoiceHeader, null);
            return new FunctionResponse(VoidDocument(salesDocument, sales.First()));
        }

        public SalesNFCeBE Send(SalesDocument document, string serviceDescription)
        {
            Send(document, serviceDescription, out SalesNFCeBE sales);
            return sales;
        }

        /// <summary>
        /// Issues the NFS-e of the sale; returns the lot that was sent. The record is saved as
        /// Unknown before sending and deleted again when the city refuses the lot or the sending
        /// fails, so the sale can be issued again.
        /// </summary>
        internal NFSeDelivery Send(SalesDocument document, string serviceDescription, out SalesNFCeBE sales)
        {
            NFSeDelivery delivery = CreateDelivery(document, serviceDescription);

            sales = new SalesNFCeBE
            {
                DocumentGuid = document.Guid.ToString(),
                DocumentType = BRDocumentType.NFSe,
                AccessKey = $"RPS{document.Series}-{document.Number}",
                Status = BRFiscalDocumentStatus.Unknown,
                ReceiptNumber = "",
                TryCount = 1
            };
            _salesNFCeProvider.Save(sales, true);

            try
            {
                SendLot(document, sales, delivery);
            }
            catch
            {
                _salesNFCeProvider.Delete(document);
                throw;
            }

            return delivery;
        }

        /// <summary>
        /// Cancels the NFS-e at the city; the record becomes Canceled. A refusal throws with the
        /// city's reasons.
        /// </summary>
        public bool VoidDocument(SalesDocument document, SalesNFCeBE salesNFCe)
        {
            if (!IsActive)
                return false;

            if (salesNFCe.Number <= 0)
                throw new BRFiscalDocumentException("A NFS-e deste documento não foi emitida.");

            NFSeConfigBE config = GlobalVars.GlobalNfseConfig;
            string issuer = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
            // The cancellation signature covers the provider's municipal registration (8 digits)
            // and the NFS-e number (12 digits).
            string cancellationSignature = SignText(config.Certificate, config.IM.ToString().PadLeft(8, '0') + salesNFCe.Number.ToString().PadLeft(12, '0'));

            var request = new XmlDocument { PreserveWhitespace = true };
            request.LoadXml(new XElement(XName.Get("PedidoCancelamentoNFe", ServiceNamespace),
                new XElement("Cabecalho", new XAttribute("Versao", "1"),
                    new XElement("CPFCNPJRemetente", new XElement(issuer.Length == 11 ? "CPF" : "CNPJ", issuer)),
                    new XElement("transacao", "true")),
                new XElement("Detalhe",
                    new XElement("ChaveNFe",
                        new XElement("InscricaoPrestador", config.IM),
                        new XElement("NumeroNFe", salesNFCe.Number)),
                    new XElement("AssinaturaCancelamento", cancellationSignature))).ToString(SaveOptions.DisableFormatting));
            SignEnveloped(request, config.Certificate);

            string fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "ped-can.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            request.Save(fileName);

            XmlNode reply = NFeServiceFactory.CreateNFSeService(config.ServiceUrl, config.Certificate, config.Timeout,
                ServiceNamespace + "/ws/cancelamentoNFe", "CancelamentoNFeRequest", "RetornoXML").Execute(request);
            XElement answer = ReadAnswer(reply?.FirstChild is XmlElement ? reply.InnerXml : reply?.InnerText);
            if (!IsSuccess(answer))
            {
                throw new BRFiscalDocumentException($"{document.DocumentIdentifier}\n{GetErrors(answer)}");
            }
            answer.Save(SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "ret-can.xml"));

            salesNFCe.Status = BRFiscalDocumentStatus.Canceled;
            salesNFCe.CancelationDate = DateTime.Now;
            _salesNFCeProvider.Save(salesNFCe, false);
            return true;
        }

        /// <summary>
        /// Sends again a lot whose answer was never read (record Unknown); other records are left
        /// as they are and give false.
        /// </summary>
        public bool ReGenerate(SalesNFCeBE sentSalesNFCe)
        {
            if (!IsActive || sentSalesNFCe.Status != BRFiscalDocumentStatus.Unknown)
                return false;

            var document = new SalesDocumentProvider(_dbContext).Get<SalesDocument>(Guid.Parse(sentSalesNFCe.DocumentGuid));
            if (document == null)
            {
                throw new BRFiscalDocumentException($"{sentSalesNFCe.DocumentGuid} não encontrado.");
            }

            sentSalesNFCe.TryCount++;
            _salesNFCeProvider.Save(sentSalesNFCe, false);
            SendLot(document, sentSalesNFCe, CreateDelivery(document, null));
            return true;
        }

        /// <summary>
        /// The NFS-e fields of the sale's printout: number, verification code, RPS, status and the
        /// provider's municipal registration.
        /// </summary>
        public Dictionary<string, object> GetDocumentPrintVars(DocumentHeaderBE documentHeader, SalesNFCeBE salesNFCe)
        {
            return new Dictionary<string, object>
            {
                { "NFSE_NUMBER", salesNFCe.Number },
                { "NFSE_VERIFICATIONCODE", salesNFCe.ReceiptNumber },
                { "NFSE_RPS", salesNFCe.AccessKey },
                { "NFSE_STATUS", (int)salesNFCe.Status },
                { "NFSE_IM", GlobalVars.GlobalNfseConfig?.IM }
            };
        }

        private static NFSeDelivery CreateDelivery(SalesDocument document, string serviceDescription)
        {
            NFSeDelivery delivery = new NFSeDeliverySPBuilder(GlobalVars.GlobalNfseConfig, GlobalVars.GlobalBrazilFiscalConfig, document)
                .WithServiceDescription(serviceDescription)
                .Create();
            delivery.Sign();
            return delivery;
        }

        /// <summary>
        /// Writes the lot (NFSe.xml), sends it and, when the city converted the RPS, stores the
        /// NFS-e number and verification code with the answer (ret.xml); a refusal throws with the
        /// city's reasons.
        /// </summary>
        private void SendLot(SalesDocument document, SalesNFCeBE sales, NFSeDelivery delivery)
        {
            delivery.ToXML(SalesNFCeBE.GetFileNameFrom(document, sales, "NFSe.xml"));

            XElement answer = ReadAnswer(delivery.Send());
            if (!IsSuccess(answer))
            {
                throw new BRFiscalDocumentException($"{document.DocumentIdentifier}\n{GetErrors(answer)}");
            }
            answer.Save(SalesNFCeBE.GetFileNameFrom(document, sales, "ret.xml"));

            sales.Number = int.Parse(Find(answer, "NumeroNFe"));
            sales.ReceiptNumber = Find(answer, "CodigoVerificacao");
            sales.DeliveryDate = DateTime.Now;
            sales.Status = BRFiscalDocumentStatus.Sent;
            _salesNFCeProvider.Save(sales, false);
        }

        private static XElement ReadAnswer(string reply)
        {
            if (string.IsNullOrEmpty(reply))
            {
                throw new BRFiscalDocumentException("Erro de Comunicação. Verifique a sua ligação à Internet.");
            }
            return XElement.Parse(reply);
        }

        private static bool IsSuccess(XElement answer)
        {
            return string.Equals(Find(answer, "Sucesso"), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetErrors(XElement answer)
        {
            return string.Join("\n", answer.Descendants().Where(e => e.Name.LocalName == "Erro").Select(e => Find(e, "Descricao")));
        }

        private static string Find(XElement element, string name)
        {
            return element.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        }

        private static string SignText(X509Certificate2 certificate, string text)
        {
            byte[] signature = certificate.GetRSAPrivateKey().SignData(Encoding.ASCII.GetBytes(text), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }

        /// <summary>
        /// Signs the whole request (enveloped, C14N, RSA-SHA1) and appends the signature to it.
        /// </summary>
        private static void SignEnveloped(XmlDocument doc, X509Certificate2 certificate)
        {
            var signedXml = new SignedXml(doc) { SigningKey = certificate.GetRSAPrivateKey() };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
        }
    }
}
