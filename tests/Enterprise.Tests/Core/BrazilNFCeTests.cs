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
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// An NFC-e (model 65) built from a stored sale the way the NFC-e issuer builds it: the sale
    /// read back by SalesDocumentProvider.BuildFromOldEntities, the lot and document made by the
    /// element factory and NFCeDocument4.FromSalesDocument, on a SQLite database created by the
    /// program. Nothing is sent. The issuer's CNPJ comes from the licence, which is not loaded here.
    /// </summary>
    public class BrazilNFCeTests : IDisposable
    {
        private static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "nfce-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly DbUniversal _db;

        public BrazilNFCeTests()
        {
            if (Localization.Language == null)
                Localization.Language = new Languages();
            IniFile.DbType = DatabaseType.SQLite;
            _db = new DbUniversal(DbTypes.SQLITE) { Database = _dbFile };
            _db.Open();
            Db.CurrentDatabase = _db;
            _db.InitializeDatabase(null, true);

            GlobalVars.GlobalListTaxes = new TaxProvider(_db).GetAll();
            GlobalVars.LoadCurrency();
            GlobalVars.LoadListPaymentTypes();
            GlobalVars.LoadListPaymentModes();
            GlobalVars.LoadListItemGroups();
            GlobalVars.LoadListItemBE();
            GlobalVars.LoadListEntities();
            GlobalVars.LoadListXConfigDocumentsSeries();
            GlobalVars.LoadListXConfigDocumentsTypes();
            GlobalVars.GlobalBrazilFiscalConfig = new BrazilFiscalConfigBE
            {
                IE = "111111111111", UFCode = 35, MunicipalCode = 3550308, XLgr = "Rua A", Nro = "10", XBairro = "Centro", XMun = "São Paulo", CEP = "01001000"
            };
            GlobalVars.GlobalNfceConfig = new NFCeConfigBE
            {
                AmbientType = 2, CSC = "CSC-TESTE", CIdToken = "1", CertificateKey = "test", CertificateBase64 = SeriesCommunicationTests.TestCertificate
            };

            // A pizza taxed with ICMS CST 00 at 18%, PIS CST 01 at 1.65% and COFINS CST 01 at 7.6%.
            GlobalVars.GlobalDictionaryItems["10"] = new ItemBE
            {
                KeyId = "10", Description = "Pizza", Cfop = 5102, NcmCode = 21069090, IcmsTax = 18m, PisOutTax = 1.65m, CofinsOutTax = 7.6m,
                TaxesBrazil = new ItemTaxesBrazil { IcmsCode = AddFiscalTax(0, "ICMS"), PisOutCode = AddFiscalTax(1, "PIS"), CofinsOutCode = AddFiscalTax(1, "COFINS") }
            };
        }

        public void Dispose()
        {
            GlobalVars.GlobalDictionaryItems.Remove("10");
            _db.Close();
            File.Delete(_dbFile);
        }

        private int AddFiscalTax(int code, string type)
        {
            _db.ExecuteCommand("INSERT INTO FiscalTaxesBrazil (Code, Type, ShortDescription, InOrOut, FullDescription) VALUES (@c, @t, @t, 'S', @t);",
                _db.CreateParameter("@c", code), _db.CreateParameter("@t", type));
            return Convert.ToInt32(_db.ExecuteScalarCommand("SELECT MAX(Id) FROM FiscalTaxesBrazil;"));
        }

        /// <summary>
        /// Two pizzas at 12.50 on the Fatura-Recibo (type 3) number 7 of series 1, paid in cash.
        /// </summary>
        private XDocument IssueSale(bool offline) => XDocument.Parse(BuildSale(offline, out _).ToXMLString());

        private NFCeDelivery4 BuildSale(bool offline, out SalesDocument sale)
        {
            var header = new DocumentHeaderBE
            {
                Guid = Guid.NewGuid(), DocumentTypeId = 3, InvoiceType = "FR", SerieId = 1, Number = 7, OsDate = new DateTime(2025, 3, 14, 12, 0, 0),
                CurrencyId = 1, CurrencyRate = 1, HasTaxIncludedPrices = true, Total = 25m, PaidAmount = 25m, EntityVat = "",
                InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE> { new InvoicePaymentDetailsBE { PaymentTypeId = 1, PaymentMechanism = "NU", Total = 25m } }
            };
            var body = new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), DocumentGuid = header.Guid, ItemKeyId = "10", Quantity = 2, RetailPrice = 12.5m, Total = 25m, TotalAmount = 25m, TotalNetAmount = 21.19m
            };

            sale = new SalesDocumentProvider(_db).BuildFromOldEntities<SalesDocument>(header, new List<DocumentBodyBE> { body });
            var delivery = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfceConfig).Create<TEnviNFe, NFCeDelivery4>();
            delivery.LotId = "1";
            delivery.Documents = new List<NFCeDocument4> { NFCeDocument4.FromSalesDocument<TEnviNFe>(_db, sale, delivery, offline) };
            return delivery;
        }

        private static string Value(XContainer element, string path)
        {
            string[] names = path.Split('/');
            XElement found = element.Descendants(Nfe + names[0]).First();
            foreach (string name in names.Skip(1))
                found = found.Element(Nfe + name);
            return found.Value;
        }

        /// <summary>
        /// Access key: UF, year and month, issuer, model, series, number, issue type, numeric code,
        /// and the modulo 11 check digit (weights 2 to 9 from the right; 0 for a remainder under 2).
        /// </summary>
        private static string ExpectedKey(string issueType, string numericCode)
        {
            string key = "35" + "2503" + GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ.PadLeft(14, '0') + "65" + "001" + "000000007" + issueType + numericCode;
            int sum = key.Reverse().Select((c, i) => (c - '0') * (2 + i % 8)).Sum();
            int remainder = sum % 11;
            return key + (remainder < 2 ? 0 : 11 - remainder);
        }

        private static string Sha1Hex(string text)
        {
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void SaleBecomesASignedNFCeWithItsTotalsTaxesAndAccessKey()
        {
            XDocument xml = IssueSale(offline: false);
            XElement infNFe = xml.Descendants(Nfe + "infNFe").Single();

            string key = ExpectedKey("1", Value(infNFe, "ide/cNF"));
            Assert.Equal("NFe" + key, (string)infNFe.Attribute("Id"));
            Assert.Equal(key.Substring(key.Length - 1), Value(infNFe, "ide/cDV"));
            Assert.Equal("65", Value(infNFe, "ide/mod"));

            Assert.Equal("25.00", Value(infNFe, "ICMS00/vBC"));
            Assert.Equal("18.00", Value(infNFe, "ICMS00/pICMS"));
            Assert.Equal("4.50", Value(infNFe, "ICMS00/vICMS"));
            Assert.Equal("0.41", Value(infNFe, "PISAliq/vPIS"));
            Assert.Equal("1.90", Value(infNFe, "COFINSAliq/vCOFINS"));

            Assert.Equal("25.00", Value(infNFe, "ICMSTot/vProd"));
            Assert.Equal("4.50", Value(infNFe, "ICMSTot/vICMS"));
            Assert.Equal("0.41", Value(infNFe, "ICMSTot/vPIS"));
            Assert.Equal("1.90", Value(infNFe, "ICMSTot/vCOFINS"));
            Assert.Equal("25.00", Value(infNFe, "ICMSTot/vNF"));
            Assert.Equal("01", Value(infNFe, "detPag/tPag"));
            Assert.Equal("25.00", Value(infNFe, "detPag/vPag"));

            // The signature covers infNFe with the configured certificate.
            var nfe = new XmlDocument { PreserveWhitespace = true };
            nfe.LoadXml(xml.Descendants(Nfe + "NFe").Single().ToString(SaveOptions.DisableFormatting));
            var signed = new SignedXml(nfe);
            signed.LoadXml((XmlElement)nfe.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            var certificate = new X509Certificate2(Convert.FromBase64String(SeriesCommunicationTests.TestCertificate), "test");
            Assert.True(signed.CheckSignature(certificate, true));

            // QR code: key, layout 2, environment, token id, and the SHA-1 of those with the CSC.
            string payload = key + "|2|2|1";
            Assert.EndsWith("?p=" + payload + "|" + Sha1Hex(payload + "CSC-TESTE"), Value(xml.Root, "infNFeSupl/qrCode"));
        }

        /// <summary>
        /// An ICMS base reduced by 20%: under CST 20 the PIS of CST 99 is taken on the reduced base
        /// it declares (20.00), and under CSOSN 900 vBC and vICMS are the reduced base and its tax.
        /// </summary>
        [Fact]
        public void ReducedIcmsBaseIsTheBaseOfOtherPisAndOfTheSimplesNacionalIcms()
        {
            ItemTaxesBrazil taxes = GlobalVars.GlobalDictionaryItems["10"].TaxesBrazil;
            taxes.IcmsCode = AddFiscalTax(20, "ICMS");
            taxes.RedBCTax = 20m;
            taxes.PisOutCode = AddFiscalTax(99, "PIS");
            XElement infNFe = IssueSale(offline: false).Descendants(Nfe + "infNFe").Single();
            Assert.Equal("20.00", Value(infNFe, "PISOutr/vBC"));
            Assert.Equal("0.33", Value(infNFe, "PISOutr/vPIS"));
            Assert.Equal("0.33", Value(infNFe, "ICMSTot/vPIS"));

            taxes.IcmsCode = AddFiscalTax(900, "ICMS");
            infNFe = IssueSale(offline: false).Descendants(Nfe + "infNFe").Single();
            Assert.Equal("20.00", Value(infNFe, "ICMSSN900/vBC"));
            Assert.Equal("3.60", Value(infNFe, "ICMSSN900/vICMS"));
            Assert.Equal("3.60", Value(infNFe, "ICMSTot/vICMS"));
        }

        /// <summary>
        /// A single NFC-e answered with an asynchronous receipt (103) is kept as Unknown with the
        /// receipt number, so its status can be fetched later.
        /// </summary>
        [Fact]
        public void AsynchronousReceiptIsStoredAsUnknownWithItsReceiptNumber()
        {
            NFCeDelivery4 delivery = BuildSale(false, out SalesDocument sale);
            var record = new SalesNFCeBE
            {
                AccessKey = delivery.Documents[0].Info.Id.Replace("NFe", ""), DocumentGuid = sale.Guid.ToString(), Status = BRFiscalDocumentStatus.None,
                ReceiptNumber = "", DocumentType = BRDocumentType.NFCe, IssueType = TNFeInfNFeIdeTpEmis.Item1, TryCount = 1
            };
            new SalesNFCeBO(_db).Save(record, true);
            var reply = new TRetEnviNFe { cStat = "103", xMotivo = "Lote recebido com sucesso", dhRecbto = "2025-03-14T12:00:05-03:00", Item = new TRetEnviNFeInfRec { nRec = "351000000012345" } };

            NFCeBO.Version4.SentNormal(_db, delivery, new List<SalesNFCeBE> { record }, new List<SalesDocument> { sale }, GlobalVars.GlobalNfceConfig, reply, "NFe.xml", true);

            SalesNFCeBE stored = new SalesNFCeBO(_db).Get(sale.Guid, TNFeInfNFeIdeTpEmis.Item1);
            Assert.Equal(BRFiscalDocumentStatus.Unknown, stored.Status);
            Assert.Equal("351000000012345", stored.ReceiptNumber);
        }

        /// <summary>
        /// Issued in contingency: the key carries issue type 9 and the QR code adds the day, the
        /// total and the hex of the signature's digest as written in the XML (its Base64 text).
        /// </summary>
        [Fact]
        public void OfflineNFCeCarriesTheContingencyAndTheDigestInItsQRCode()
        {
            XDocument xml = IssueSale(offline: true);
            XElement infNFe = xml.Descendants(Nfe + "infNFe").Single();

            string key = ExpectedKey("9", Value(infNFe, "ide/cNF"));
            Assert.Equal("NFe" + key, (string)infNFe.Attribute("Id"));
            Assert.Equal("9", Value(infNFe, "ide/tpEmis"));
            Assert.False(string.IsNullOrEmpty(Value(infNFe, "ide/xJust")));

            string digest = xml.Descendants(XName.Get("DigestValue", SignedXml.XmlDsigNamespaceUrl)).Single().Value;
            string digestHex = string.Concat(digest.Select(c => ((int)c).ToString("x2")));
            string payload = key + "|2|2|14|25.00|" + digestHex + "|1";
            Assert.EndsWith("?p=" + payload + "|" + Sha1Hex(payload + "CSC-TESTE"), Value(xml.Root, "infNFeSupl/qrCode"));
        }
    }
}
