/*
 * Builds the header and the single RPS record of an NFSe batch request (the SP schema classes)
 * from one sales document. It uses the NFSe and Brazil fiscal settings read from GlobalVars when
 * the object is constructed. GetHeader and GetDocument each read the sales document on their own,
 * so either can be called first. GetDocument checks that the document has exactly one service line
 * and sums its PIS and COFINS into instance fields. It then fills in the customer data and finally
 * signs the record through GetHashRps with the certificate's RSA private key. The totals are not
 * reset inside GetDocument, so they carry over between calls on one instance.
 */
using System;
using System.Linq;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFSe;
using RalnoRa.Entities.Brazil.NFSe.Messages;
using RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFSe
{
    // The SP schema's choice, not the global ItemChoiceType of the transport documents.
    using ItemChoiceType = RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP.ItemChoiceType;

    public class NFSeProvider
    {
        NFSeDelivery document;
        SalesDocument salesDoc;
        BrazilFiscalConfigBE fiscalConfig;
        NFSeConfigBE config;
        /// <summary>
        /// Running PIS and COFINS amounts that GetDocument adds to per item and then writes into
        /// the RPS as dot-decimal strings.
        /// </summary>
        decimal _totalPIS = 0;
        decimal _totalCOFINS = 0;
        private string serviceDescription;

        /// <summary>
        /// The configuration is captured here, so later changes to GlobalVars do not reach an
        /// existing provider.
        /// </summary>
        public NFSeProvider(NFSeDelivery document, SalesDocument salesDoc, string serviceDescription = null)
        {
            this.document = document;
            config = GlobalVars.GlobalNfseConfig;
            fiscalConfig = GlobalVars.GlobalBrazilFiscalConfig;
            this.salesDoc = salesDoc;
            this.serviceDescription = serviceDescription;
        }

        public PedidoEnvioLoteRPSCabecalho GetHeader()
        {
            PedidoEnvioLoteRPSCabecalho cabecalho = new PedidoEnvioLoteRPSCabecalho();

            cabecalho.CPFCNPJRemetente = new tpCPFCNPJ();
            cabecalho.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CNPJ;
            cabecalho.CPFCNPJRemetente.Item = fiscalConfig.CPFOrCNPJ;
            // Any identifier that is not exactly 11 characters long is sent as CNPJ, including
            // empty or malformed values.
            if (cabecalho.CPFCNPJRemetente.Item.Length == 11)
            {
                cabecalho.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CPF;
            }
            else
            {
                cabecalho.CPFCNPJRemetente.ItemElementName = ItemChoiceType.CNPJ;
            }
            // The batch always declares one RPS, with the start and end dates both taken from the
            // sales document's OsDate.
            cabecalho.transacao = true;
            cabecalho.dtInicio = salesDoc.OsDate;
            cabecalho.dtFim = salesDoc.OsDate;
            cabecalho.QtdRPS = 1;
            // "0.00##" keeps two to four decimals: 1234.5 gives "1234.50" and 12.3456 gives
            // "12.3456". The Replace turns a comma decimal separator from the current culture into
            // the dot the XML expects.
            cabecalho.ValorTotalServicos = salesDoc.TotalAmount.ToString("0.00##").Replace(",", ".");
            cabecalho.ValorTotalDeducoes = "0.00";
            return cabecalho;
        }

        public tpRPS GetDocument()
        {
            tpRPS tpRPS = new tpRPS();

            tpRPS.ChaveRPS = new tpChaveRPS();
            tpRPS.ChaveRPS.InscricaoPrestador = config.IM;
            tpRPS.ChaveRPS.NumeroRPS = salesDoc.Number;
            tpRPS.ChaveRPS.SerieRPS = salesDoc.Series.ToString();
            // "T" also becomes the type character inside the signed string built in GetHashRps.
            tpRPS.TributacaoRPS = "T";
            tpRPS.ValorServicos = salesDoc.TotalAmount.ToString("0.00##").Replace(",", ".");
            tpRPS.ValorDeducoes = "0.00";

            // Because anything other than exactly one line throws here, the loop below runs once,
            // and the later uses of Details[0] refer to the same item.
            if (salesDoc.Details.Count != 1)
            {
                throw new Exception("Infelizmente, a NFSe só suporta o lançamento de um serviço, em uma quantidade. Sugerimos que crie um serviço específico com o valor pretendido ou com o valor variável.");
            }
            for (int i = 0; i < salesDoc.Details.Count && i < 990; i++)
            {
                SalesDocumentDetail item = salesDoc.Details[i];

                if (item.Item.ItemType != (byte)ItemType.Service) throw new Exception("A NFSe só suporta produtos do tipo \"serviço\".");
                // Tax settings are resolved in order: the stored record for ItemKeyId, then
                // settings derived from the item itself, and otherwise an error. The result is
                // assigned back to the item, so Details[0] below can read TaxesBrazil.
                if (item.Item.TaxesBrazil == null)
                {
                    item.Item.TaxesBrazil = new ItemTaxesBrazilProvider().Get(item.ItemKeyId);
                }
                if (item.Item.TaxesBrazil == null)
                {
                    item.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(item.Item);
                }
                if (item.Item.TaxesBrazil == null)
                {
                    throw new Exception("O artigo " + item.ItemKeyId + " não está devidamente configurado. Por favor verifique!");
                }

                FiscalTaxesBrazilBE taxBR = new FiscalTaxesBrazilProvider().Get(item.Item.TaxesBrazil.CofinsOutCode);
                // A code that is not found maps to -1 and falls to default, which adds no COFINS.
                switch (taxBR != null ? taxBR.Code : -1)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 49:
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                    case 55:
                    case 56:
                    case 60:
                    case 61:
                    case 62:
                    case 63:
                    case 64:
                    case 65:
                    case 66:
                    case 67:
                    case 70:
                    case 71:
                    case 72:
                    case 73:
                    case 74:
                    case 75:
                    case 98:
                    case 99:
                        // The rate is a percentage and each item is rounded to cents, half away
                        // from zero. For example, Total 200 at 3 gives 6.00, and a raw 0.125
                        // becomes 0.13.
                        _totalCOFINS = _totalCOFINS + Math.Round(item.Total * (item.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero);
                        break;
                    default:
                        break;
                }
                FiscalTaxesBrazilBE taxBR2 = new FiscalTaxesBrazilProvider().Get(item.Item.TaxesBrazil.PisOutCode);
                // As with COFINS, a missing PIS code becomes -1, and the whole switch is skipped.
                int v = (taxBR2 != null ? taxBR2.Code : -1);
                if (v != -1)
                {
                    switch (v)
                    {
                        case 1:
                        case 2:
                        case 3:
                            // Codes 1 to 3 and the codes in the next group all use item.Total as
                            // the base.
                            _totalPIS = _totalPIS + Math.Round(item.Total * (item.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);
                            break;
                        case 49:
                        case 50:
                        case 51:
                        case 52:
                        case 53:
                        case 54:
                        case 55:
                        case 56:
                        case 60:
                        case 61:
                        case 62:
                        case 63:
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                        case 70:
                        case 71:
                        case 72:
                        case 73:
                        case 74:
                        case 75:
                        case 98:
                        case 99:
                            _totalPIS = _totalPIS + Math.Round(item.Total * (item.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Setting the Specified flags makes the XML serializer emit these optional elements,
            // even when the total is 0.00.
            tpRPS.ValorCOFINSSpecified = true;
            tpRPS.ValorCOFINS = _totalCOFINS.ToString("0.00##").Replace(",", ".");
            tpRPS.ValorPISSpecified = true;
            tpRPS.ValorPIS = _totalPIS.ToString("0.00##").Replace(",", ".");
            tpRPS.ValorINSS = "0.00";
            tpRPS.ValorIR = "0.00";
            tpRPS.ValorCSLL = "0.00";
            tpRPS.CodigoServico = salesDoc.Details[0].Item.TaxesBrazil.ISSCode;
            // The ISS percentage is divided by 100 and sent as a fraction, so 5 becomes "0.05".
            tpRPS.AliquotaServicos = (salesDoc.Details[0].Item.TaxesBrazil.ISSTax / 100).ToString("0.00##").Replace(",", ".");
            tpRPS.ISSRetido = salesDoc.Details[0].Item.TaxesBrazil.HoldISS;
            tpRPS.CPFCNPJTomador = new tpCPFCNPJ();
            // The customer check comes after the tax lookups, so a document missing its customer
            // only fails at this point.
            if (salesDoc.Entity == null || string.IsNullOrEmpty(salesDoc.Entity.Vat)) throw new Exception("O cliente não está devidamente associado!");
            tpRPS.CPFCNPJTomador.Item = salesDoc.Entity.Vat;
            if (tpRPS.CPFCNPJTomador.Item.Length == 11)
            {
                tpRPS.CPFCNPJTomador.ItemElementName = ItemChoiceType.CPF;
            }
            else
            {
                tpRPS.CPFCNPJTomador.ItemElementName = ItemChoiceType.CNPJ;
            }

            tpRPS.RazaoSocialTomador = String.IsNullOrEmpty(salesDoc.Entity.Name) ? null : StringUtils.GetClearString(salesDoc.Entity.Name.Trim(), false);
            // The address element is only built when the customer has an address, and it then
            // requires a non-zero municipal code.
            if (!String.IsNullOrEmpty(salesDoc.Entity.Address))
            {
                if (salesDoc.Entity.MunicipalCode == 0)
                {
                    throw new Exception("Código de Munícipio do Cliente não indicado.");
                }

                // The state is taken from the first two digits of the municipal code; for example,
                // 1234567 gives GetUf(12).
                Entities.Brazil.NFe.Base.SchemaClasses.v4.TUf uf = BrazilFiscalConfigBE.GetUf(int.Parse(salesDoc.Entity.MunicipalCode.ToString().Substring(0, 2)));

                tpRPS.EnderecoTomador = new tpEndereco();
                tpRPS.EnderecoTomador.Logradouro = salesDoc.Entity.Address.Trim().Replace(System.Environment.NewLine, " ");
                tpRPS.EnderecoTomador.NumeroEndereco = salesDoc.Entity.PortNumber;
                tpRPS.EnderecoTomador.Bairro = salesDoc.Entity.City.Trim();
                tpRPS.EnderecoTomador.Cidade = salesDoc.Entity.MunicipalCode;
                tpRPS.EnderecoTomador.CidadeSpecified = true;
                // The enum value's name is written with the text "Item" removed.
                tpRPS.EnderecoTomador.UF = uf.ToString().Replace("Item", "");
                try
                {
                    // Separators are removed before parsing, so "12.345-678" becomes 12345678. A
                    // value that still fails to parse is swallowed by the empty catch, and CEP
                    // stays unset.
                    if (!String.IsNullOrEmpty(salesDoc.Entity.PostalCode))
                        tpRPS.EnderecoTomador.CEP = int.Parse(salesDoc.Entity.PostalCode.Replace("-", "").Trim().Replace(".", "").Replace("/", "").Replace("-", ""));
                }
                catch { }
            }
            tpRPS.DataEmissao = salesDoc.OsDate;
            tpRPS.EmailTomador = salesDoc.Entity.Email1;
            // The extra description is preferred over the item description, and a non-empty
            // serviceDescription passed to the constructor overrides both.
            tpRPS.Discriminacao = string.IsNullOrEmpty(salesDoc.Details[0].Item.ExtraDescription) ? salesDoc.Details[0].Item.Description : salesDoc.Details[0].Item.ExtraDescription;
            if (!String.IsNullOrEmpty(serviceDescription))
            {
                tpRPS.Discriminacao = serviceDescription;
            }
           
            tpRPS.ValorCargaTributaria = "0.00";
            tpRPS.PercentualCargaTributaria = "0.00";
            tpRPS.NumeroEncapsulamento = 0;

            // The signature must be computed last, because GetHashRps reads the key, date,
            // amounts, service code and customer identifier assigned above.
            tpRPS.Assinatura = GetHashRps(tpRPS);
           
            return tpRPS;
        }

        public static string ToSize(int size, string text)
        {
            // The text is trimmed and then left-padded with zeros; for example, size 5 and " 42"
            // give "00042". Longer text is not truncated.
            return text.Trim().PadLeft(size, '0');
        }

        public static string GetStringHex(string s)
        {
            // Each character's code is written as lowercase hex with at least two digits, so "A"
            // gives "41", and characters above 0xFF produce more digits.
            string hex = "";
            string str = s;
            foreach (Char c in str)
            {
                int value = c;
                hex += string.Format("{0:x2}", Convert.ToUInt32(value.ToString()));
            }
            return hex;
        }

        public static string GetHexSha1FromString(string s)
        {
            // The string is hashed as UTF-8, and the 20-byte SHA-1 result is returned as 40
            // lowercase hex characters.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            using (System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed())
            {
                byte[] hash = sha1.ComputeHash(bytes);
                return GetByteArrayHex(hash);
            }
        }

        public static string GetByteArrayHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte becomes exactly two lowercase hex digits.
                var hex = b.ToString("x2");
                builder.Append(hex);
            }
            return builder.ToString();
        }

        private string GetHashRps(tpRPS nota)
        {
            string tributacao = nota.TributacaoRPS;
            string issRetido = "N";
            if (nota.ISSRetido)
            {
                issRetido = "S";
            }
            // The customer type follows the identifier length: 11 gives 1, 14 gives 2, and any
            // other length gives 3.
            string docTomador = "3"; // Não Informado
            switch (nota.CPFCNPJTomador.Item.Length)
            {
                case 11:
                    docTomador = "1"; // CPF
                    break;
                case 14:
                    docTomador = "2"; // CNPJ
                    break;
            }
            // Inscrição
            // Serie
            // Número
            // Ano
            // Mes
            // Dia
            // Tipo
            // Status
            // ISSRetido
            // ValorServicos
            // ValorDeducoes
            // ItemListaServico
            // DocTomador
            // CPFCNPJTomador

            string hashItems;

            // The fields form a fixed-width string. Series is space-padded on the right to 5,
            // number is zero-padded to 12, and the date is written as yyyyMMdd, followed by type,
            // a fixed "N" status and the ISS-retained flag. Amounts are in cents and zero-padded
            // to 15, so "1234.50" becomes "000000000123450". The service code is padded to 5, then
            // comes the type digit and the identifier zero-padded to 14.
            hashItems =
                  nota.ChaveRPS.InscricaoPrestador.ToString()
                + nota.ChaveRPS.SerieRPS.PadRight(5, ' ')
                + nota.ChaveRPS.NumeroRPS.ToString().PadLeft(12, '0')
                + nota.DataEmissao.Year.ToString().PadLeft(4, '0')
                + nota.DataEmissao.Month.ToString().PadLeft(2, '0')
                + nota.DataEmissao.Day.ToString().PadLeft(2, '0')
                + tributacao // Tipo da Nota
                + "N"
                + issRetido
                + ((int)(StringUtils.StringToDecimal(nota.ValorServicos) * 100)).ToString().PadLeft(15, '0')
                + ((int)(StringUtils.StringToDecimal(nota.ValorDeducoes) * 100)).ToString().PadLeft(15, '0')
                + nota.CodigoServico.ToString().PadLeft(5, '0')
                + docTomador         // 3=Não Informado, 1=CPF, 2=CNPJ
                + nota.CPFCNPJTomador.Item.PadLeft(14, '0');

            // The cast throws InvalidCastException if the certificate's private key is not an
            // RSACryptoServiceProvider.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = (System.Security.Cryptography.RSACryptoServiceProvider)config.Certificate.PrivateKey;
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(hashItems);
            // The ASCII bytes are signed with RSA over a SHA-1 digest, and the signature is
            // returned as Base64.
            byte[] result = rsa.SignData(buffer, new System.Security.Cryptography.SHA1CryptoServiceProvider());
            return Convert.ToBase64String(result);
        }

    }

}
