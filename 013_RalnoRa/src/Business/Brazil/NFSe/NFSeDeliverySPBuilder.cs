/*
 * Builds the São Paulo NFSe lot message (PedidoEnvioLoteRPS) for a sales document that has exactly
 * one service line. Create gets an empty message from NFeElementFactory, then fills its header
 * from GetHeader and its RPS from GetDocument. GetDocument finishes by calling GetHashRps, which
 * builds a fixed-width string from the finished RPS and signs it with the configured certificate.
 * WithServiceDescription is optional and only takes effect if it is called before Create.
 * GetDocument can write loaded taxes back onto the sales document's item, so it changes the
 * document it reads.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFSe;
using RalnoRa.Entities.Brazil.NFSe.Messages;
using RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFSe
{
    // The SP schema's choice, not the global ItemChoiceType of the transport documents.
    using ItemChoiceType = RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP.ItemChoiceType;

    public class NFSeDeliverySPBuilder
    {
        private readonly SalesDocument _salesDoc;
        private readonly BrazilFiscalConfigBE _brazilFiscalConfig;
        private readonly NFSeConfigBE _nfseConfig;

        /// <summary>
        /// Optional text for Discriminacao. When it is null, the item's ExtraDescription is used,
        /// or its Description if ExtraDescription is empty.
        /// </summary>
        string _serviceDescription;
        public NFSeDeliverySPBuilder(NFSeConfigBE nfseConfig, BrazilFiscalConfigBE brazilFiscalConfig, SalesDocument salesDoc)
        {
            _nfseConfig = nfseConfig;
            _brazilFiscalConfig = brazilFiscalConfig;
            _salesDoc = salesDoc;
        }

        /// <summary>
        /// Fluent setter that returns the same builder, so it can be chained before Create.
        /// </summary>
        public NFSeDeliverySPBuilder WithServiceDescription(string serviceDescription)
        {
            _serviceDescription = serviceDescription;
            return this;
        }

        /// <summary>
        /// The header and the RPS are built independently, and each reads only the constructor
        /// state. The signature is computed inside GetDocument, so the RPS arrives already signed.
        /// </summary>
        public NFSeDelivery Create()
        {
            var factory = new NFeElementFactory(_brazilFiscalConfig, _nfseConfig);
            var nfseMessage = factory.Create<PedidoEnvioLoteRPS, NFSeDelivery>();
            nfseMessage.Header = GetHeader();
            nfseMessage.Document = GetDocument();
            return nfseMessage;
        }

        /// <summary>
        /// The header describes a lot of one RPS. The start and end dates are both the document's
        /// OsDate, the service total is the document total, and deductions are fixed at zero.
        /// </summary>
        private PedidoEnvioLoteRPSCabecalho GetHeader()
        {
            var header = new PedidoEnvioLoteRPSCabecalho();

            if (_salesDoc.Series >= 1000 && _salesDoc.Series < 1)
            {
                throw new FormatException();
            }

            header.CPFCNPJRemetente = new tpCPFCNPJ();
            header.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CNPJ;
            header.CPFCNPJRemetente.Item = this._brazilFiscalConfig.CPFOrCNPJ;

            // Sender type comes only from the length of CPFOrCNPJ: exactly 11 characters selects
            // CPF, and any other length selects CNPJ.
            if (header.CPFCNPJRemetente.Item.Length == 11)
            {
                header.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CPF;
            }
            else
            {
                header.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CNPJ;
            }

            header.transacao = true;
            header.dtInicio = _salesDoc.OsDate;
            header.dtFim = _salesDoc.OsDate;
            header.QtdRPS = 1;
            // The format keeps two to four decimals, and the comma is swapped for a dot so the
            // output is the same in every culture. For example, 150.5 formats as "150,50" under a
            // comma culture and becomes "150.50".
            header.ValorTotalServicos = _salesDoc.TotalAmount.ToString("0.00##").Replace(",", ".");
            header.ValorTotalDeducoes = "0.00";
            return header;
        }

        private tpRPS GetDocument()
        {
            // The RPS can carry only one service, so a document with zero lines or with several
            // lines is rejected before anything is built.
            if (_salesDoc.Details.Count != 1)
            {
                throw new BRFiscalDocumentException("Infelizmente, a NFSe só suporta o lançamento de um serviço, em uma quantidade. Sugerimos que crie um serviço específico com o valor pretendido ou com o valor variável.");
            }

            var detail = _salesDoc.Details.First();

            if (detail.Item.ItemType != (int)SalesDocItemType.service)
            {
                throw new BRFiscalDocumentException("A NFSe só suporta produtos do tipo \"serviço\".");
            }

            // Taxes are resolved in order: the value already on the item, then the provider lookup
            // by ItemKeyId, then one derived from the item. The result is stored on the item, so
            // later uses skip the lookup.
            detail.Item.TaxesBrazil ??= new ItemTaxesBrazilProvider().Get(detail.ItemKeyId);
            detail.Item.TaxesBrazil ??= ItemTaxesBrazil.FromItem(detail.Item);
            if (detail.Item.TaxesBrazil == null) {
                throw new BRFiscalDocumentException("O artigo " + detail.ItemKeyId + " não está devidamente configurado. Por favor verifique!");
            }

            // Any ISS value is formatted with a dot as the decimal separator, the same way as the
            // header. Discriminacao prefers the builder's description over the item text.
            var nfse = new tpRPS()
            {
                ChaveRPS = new tpChaveRPS()
                {
                    InscricaoPrestador = _nfseConfig.IM,
                    NumeroRPS = _salesDoc.Number,
                    SerieRPS = _salesDoc.Series.ToString()
                },
                TributacaoRPS = "T",
                DataEmissao = _salesDoc.OsDate,
                Discriminacao = _serviceDescription ?? (string.IsNullOrEmpty(detail.Item.ExtraDescription) ? detail.Item.Description : detail.Item.ExtraDescription),
                CodigoServico = detail.Item.TaxesBrazil.ISSCode,
                AliquotaServicos = (detail.Item.TaxesBrazil.ISSTax / 100).ToString("0.00##").Replace(",", "."),
                ISSRetido = detail.Item.TaxesBrazil.HoldISS,
                ValorServicos = _salesDoc.TotalAmount.ToString("0.00##").Replace(",", "."),
                ValorDeducoes = "0.00",
                ValorINSS = "0.00",
                ValorIR = "0.00",
                ValorCSLL = "0.00",
                ValorCargaTributaria = "0.00",
                PercentualCargaTributaria = "0.00",
                NumeroEncapsulamento = 0
            };

            // A CST that is not found becomes -1 and falls through to zero. Codes 1–3, 49–75, 98
            // and 99 charge CofinsOutTax percent of the line total, rounded to two places away
            // from zero. For example, a raw 12.345 becomes 12.35.
            var cofinsCst = new FiscalTaxesBrazilProvider().Get(detail.Item.TaxesBrazil.CofinsOutCode)?.Code ?? -1;
            var valorCofins = cofinsCst switch
            {
                >= 01 and <= 03 => Math.Round((detail.Total * (detail.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero),
                (>= 49 and <= 75) or 98 or 99 => Math.Round((detail.Total * (detail.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero),
                _ => 0.00M,
            };

            var pisCst = new FiscalTaxesBrazilProvider().Get(detail.Item.TaxesBrazil.PisOutCode)?.Code ?? -1;
            // Both arms base PIS on Total, as COFINS does.
            var valorPis = pisCst switch
            {
                >= 01 and <= 03 => Math.Round((detail.Total * (detail.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero),
                (>= 49 and <= 75) or 98 or 99 => Math.Round((detail.Total * (detail.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero),
                _ => 0.00M,
            };

            // The Specified flags make the XML serializer emit these elements even when their
            // value is 0.00.
            nfse.ValorCOFINSSpecified = true;
            nfse.ValorCOFINS = valorCofins.ToString("0.00##").Replace(",", ".");
            nfse.ValorPISSpecified = true;
            nfse.ValorPIS = valorPis.ToString("0.00##").Replace(",", ".");
            nfse.CPFCNPJTomador = new tpCPFCNPJ();

            // The customer and their Vat are required because the tomador document and the
            // signature's last fields both come from them.
            if (_salesDoc.Entity == null || string.IsNullOrEmpty(_salesDoc.Entity.Vat))
            {
                throw new BRFiscalDocumentException("O cliente não está devidamente associado!");
            }

            nfse.CPFCNPJTomador.Item = _salesDoc.Entity.Vat;

            // Same length rule as the sender: 11 characters means CPF, and anything else means
            // CNPJ.
            if (nfse.CPFCNPJTomador.Item.Length == 11)
            {
                nfse.CPFCNPJTomador.ItemElementName = ItemChoiceType.CPF;
            }
            else
            {
                nfse.CPFCNPJTomador.ItemElementName = ItemChoiceType.CNPJ;
            }

            // An empty name leaves RazaoSocialTomador null. Otherwise the name is trimmed and
            // passed through GetClearString.
            nfse.RazaoSocialTomador = string.IsNullOrEmpty(_salesDoc.Entity.Name) ? null : StringUtils.GetClearString(_salesDoc.Entity.Name.Trim(), false);
            nfse.EmailTomador = _salesDoc.Entity.Email1;

            // The address block is added only when Address is non-empty, and in that case a
            // municipal code is required.
            if (!string.IsNullOrEmpty(_salesDoc.Entity.Address))
            {
                if (_salesDoc.Entity.MunicipalCode == 0)
                {
                    throw new BRFiscalDocumentException("Código de Munícipio do Cliente não indicado.");
                }

                // The state comes from the first two digits of the municipal code. For example,
                // 3512345 gives "35", which is passed to GetUf.
                var uf = BrazilFiscalConfigBE.GetUf(int.Parse(_salesDoc.Entity.MunicipalCode.ToString().Substring(0, 2)));

                nfse.EnderecoTomador = new tpEndereco
                {
                    Logradouro = _salesDoc.Entity.Address.Trim().Replace(System.Environment.NewLine, " "),
                    NumeroEndereco = _salesDoc.Entity.PortNumber,
                    Bairro = _salesDoc.Entity.City.Trim(),
                    Cidade = _salesDoc.Entity.MunicipalCode,
                    CidadeSpecified = true,
                    UF = uf.ToString().Replace("Item", "")
                };

                // CEP is set only when the extracted digits parse as an int, and a leading zero is
                // lost. For example, digits "01234567" give 1234567.
                if (!string.IsNullOrEmpty(_salesDoc.Entity.PostalCode) && int.TryParse(_salesDoc.Entity.PostalCode.GetDigitsFromString(), out int cep))
                {
                    nfse.EnderecoTomador.CEP = cep;
                }
            }

            // The signature is computed last because it reads the key, date, values, service code
            // and tomador set above.
            nfse.Assinatura = GetHashRps(nfse);
            return nfse;
        }

        /// <summary>
        /// Concatenates the following fields in order: IM; series right-padded to 5 with spaces;
        /// number left-padded to 12 zeros; date as yyyyMMdd; TributacaoRPS; "N"; "S" or "N" for
        /// withheld ISS; services and deductions in cents, each padded to 15; service code padded
        /// to 5; tomador type; and tomador document padded to 14.
        /// </summary>
        private string GetHashRps(tpRPS nota)
        {
            var aliquotaIss = nota.TributacaoRPS;
            var operationWithoutDedution = "N";
            var ccorttada = nota.ISSRetido ? "S" : "N";
            var cpfcnpjtomador = "3";

            // Tomador type is "1" for an 11-character document, "2" for 14 characters, and "3" for
            // any other length.
            switch (nota.CPFCNPJTomador.Item.Length)
            {
                case 11:
                    cpfcnpjtomador = "1";
                    break;
                case 14:
                    cpfcnpjtomador = "2";
                    break;
            }

            var cadena = string.Concat(new[]{nota.ChaveRPS.InscricaoPrestador.ToString(), 
                nota.ChaveRPS.SerieRPS.PadRight(5,' '), 
                nota.ChaveRPS.NumeroRPS.ToString().PadLeft(12,'0'),
               nota.DataEmissao.Year.ToString().PadLeft(4,'0'),
               nota.DataEmissao.Month.ToString().PadLeft(2,'0'),
               nota.DataEmissao.Day.ToString().PadLeft(2,'0'),
               aliquotaIss,
               operationWithoutDedution,
               ccorttada,
               ((int)(nota.ValorServicos.StringToDecimal() * 100)).ToString().PadLeft(15,'0'),
               ((int)(nota.ValorDeducoes.StringToDecimal() * 100)).ToString().PadLeft(15,'0'),
                nota.CodigoServico.ToString().PadLeft(5,'0'),cpfcnpjtomador,
                nota.CPFCNPJTomador.Item.PadLeft(14,'0')});

            // The cast throws InvalidCastException if the certificate's private key is not an
            // RSACryptoServiceProvider. ASCII encoding turns any non-ASCII character into '?'.
            // SignData hashes the data with SHA-1 and signs the hash with RSA, and the result is
            // returned as Base64.
            var csp = (RSACryptoServiceProvider)_nfseConfig.Certificate.PrivateKey;
            var data = Encoding.ASCII.GetBytes(cadena);
            var hash = csp.SignData(data, new SHA1CryptoServiceProvider());
            return Convert.ToBase64String(hash);
        }
    }
}
