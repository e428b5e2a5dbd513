/*
 * Holds a Brazilian fiscal issuer's configuration (address, state and municipal codes, tax regime,
 * technical contact and report flags) and round-trips it as JSON through the IConfig members.
 * Deserialize parses into a temporary instance and then copies its values onto this one, so
 * callers holding this reference see the new values in place. Static helpers convert numeric state
 * codes to TUf, and TUf to FederalUnionCode. They also resolve a state name through UFCodes and
 * list the recipient indicator options. UFCodes and IdentificationNumberInd build fresh
 * collections on every access.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil
{
    public partial class BrazilFiscalConfigBE : IConfig
    {
        /// <summary>
        /// The CNPJ used by the default TechResponsible that the TechResponsible getter creates.
        /// </summary>
        [JsonIgnore]
        public const string TalteTorCNPJ = "00000000000000";

        /// <summary>
        /// A new instance starts with 35, which GetUf maps to TUf.SP. Because Deserialize copies
        /// from a freshly constructed instance, JSON without a UFCode key also resets this instance
        /// to 35.
        /// </summary>
        int _UFCode = 35;
        int _municipalCode;
        string _xLgr;
        string _nro;
        string _xCpl;
        string _xBairro;
        string _xMun;
        string _CEP;
        string _fone;
        string _IE;
        /// <summary>
        /// Default regime for new instances. Like _UFCode, it is also the value Deserialize applies
        /// when the JSON omits the key.
        /// </summary>
        TNFeInfNFeEmitCRT _codigoRegimeTributario = TNFeInfNFeEmitCRT.Item1;
        TechResponsible _techResponsible;
        
        #region IConfig
        public string Id => "BrazilFiscalConfig";
        public string SecondaryId => "";
        /// <summary>
        /// Json.NET writes the public readable properties, not these private fields. That includes
        /// CPFOrCNPJ, which has no setter, so it is written out but never read back. The
        /// TechResponsible getter runs during serialization, so the output always holds a
        /// TechResponsible object, never null.
        /// </summary>
        public string Serialize()
        {
            return (this != null) ? JsonConvert.SerializeObject(this) : "";
        }
        /// <summary>
        /// Returns true only when a non-null object was parsed and copied. On false, this instance
        /// is left exactly as it was.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            BrazilFiscalConfigBE config;

            try
            {
                // While the temporary object is built, the property setters run. A UFCode of 100
                // or more throws FormatException here, and a CEP is normalized before it is
                // copied.
                config = JsonConvert.DeserializeObject<BrazilFiscalConfigBE>(objectString);
            }
            catch (Exception)
            {
                // Any parse or setter exception, such as malformed JSON or an out-of-range UFCode,
                // ends up here without changing any field.
                return false;
            }

            // The JSON literal null deserializes to a null object, and that case also returns
            // false.
            if (config != null)
            {
                _UFCode = config.UFCode;
                _municipalCode = config.MunicipalCode;
                _xLgr = config.XLgr;
                _nro = config.Nro;
                _xCpl = config.XCpl;
                _xBairro = config.XBairro;
                _xMun = config.XMun;
                _CEP = config.CEP;
                _fone = config.Fone;
                _IE = config.IE;
                _codigoRegimeTributario = config.CodigoRegimeTributario;
                // Reading through the temporary's getter means a missing or null TechResponsible
                // in the JSON arrives here as the default contact object, not null.
                _techResponsible = config.TechResponsible;
                sendMonthlyExtract = config.SendMonthlyExtract;
                sendWeeklyExtract = config.SendWeeklyExtract;
                usesFiscalIdsInstead = config.UsesFiscalIdsInstead;
                return true;
            }

            return false;
        }
        #endregion

        public string CPFOrCNPJ
        {
            get
            {
                // Trims the ends and removes '.', '/', '-' and '\' characters. For example, "
                // 12.345.678/0001-90 " becomes "12345678000190". Inner spaces and any other
                // characters are kept.
                return SolroMex.ClientVat.Trim().Replace(".", "").Replace("/", "").Replace("-", "").Replace("\\", "");
            }
        }

        /// <summary>
        /// Código da Unidade Federativa
        /// </summary>
        public int UFCode { get => _UFCode; set { if (value < 100) _UFCode = value; else throw new FormatException("Limitado a 2 caracteres"); } }
        /// <summary>
        /// Código da cidade, consultar o padrão do IBGE
        /// </summary>
        public int MunicipalCode { get => _municipalCode; set => _municipalCode = value; }
        /// <summary>
        /// Endereço: Caixa postal, Rua ou Avenida
        /// </summary>
        public string XLgr { get => _xLgr; set => _xLgr = value; }
        /// <summary>
        /// Endereço: Número, pode ser SN se não houver número
        /// </summary>
        public string Nro { get => _nro; set => _nro = value; }
        /// <summary>
        /// Endereço: Complemento, algo do tipo de Fundos, ou Numeral 3
        /// </summary>
        public string XCpl { get => _xCpl; set => _xCpl = value; }
        /// <summary>
        /// Endereço: Bairro
        /// </summary>
        public string XBairro { get => _xBairro; set => _xBairro = value; }
        /// <summary>
        /// Endereço: Cidade
        /// </summary>
        public string XMun { get => _xMun; set => _xMun = value; }
        
        /// <summary>
        /// Endereço: Código Postal, apenas 8 números
        /// </summary>
        public string CEP
        {
            get => _CEP;
            // Always stores exactly 8 characters for non-null input, and stores null as null.
            set
            {
                if (value != null)
                {
                    // Only '-' and '.' are removed, so spaces or letters stay and count toward the
                    // length.
                    value = value.Replace("-", "").Replace(".", "");
                    // Short values are left-padded with zeros and long ones are cut to the first 8
                    // characters. For example, "1234-5" becomes "12345" and then "00012345", while
                    // "12.345-6789" becomes "123456789" and then "12345678".
                    if (value.Length < 8)
                        _CEP = value.PadLeft(8, '0');
                    else
                        _CEP = value.Substring(0, 8);
                }
                else
                    _CEP = value;
            }
        }
        /// <summary>
        /// Identifcador de chamada a empresa. Pode ser telefone ou algo do tipo Central de distribiução
        /// </summary>
        public string Fone { get => _fone; set => _fone = value; }
        /// <summary>
        /// Inscrição Estadual
        /// </summary>
        public string IE { get => _IE; set => _IE = value; }

        /// <summary>
        /// Posição tributária da empresa na lei
        /// </summary>
        public TNFeInfNFeEmitCRT CodigoRegimeTributario
        {
            get => _codigoRegimeTributario;
            set => _codigoRegimeTributario = value;
        }

        public TechResponsible TechResponsible
        {
            get
            {
                // The default is created lazily, only when the field is null. Assigning null
                // through the setter makes the next read create a new default object.
                if (_techResponsible == null)
                    _techResponsible = new TechResponsible() { CNPJ = TalteTorCNPJ, ContactName = "Contato Suporte", Phone = "550000000000", Email = "suporte@supportdesk.example" };
                return _techResponsible;
            }
            set
            {
                _techResponsible = value;
            }
        }

        /// <summary>
        /// Backing flag copied by Deserialize. It has no logic of its own here.
        /// </summary>
        bool sendMonthlyExtract;
        /// <summary>
        /// Envia uma vez por mês um Excel com a lista de NFC-es emitidas.
        /// Este envio ocorri no dia 1 de cada mês, para NFC-es do mês anterior.
        /// 
        /// É enviado para o email do responsabilidade técnica que é o mesmo que submete as nossas NFC-e;s
        /// </summary>
        public bool SendMonthlyExtract
        {
            get
            {
                return sendMonthlyExtract;
            }
            set
            {
                sendMonthlyExtract = value;
            }
        }

        /// <summary>
        /// Backing flag copied by Deserialize, just like sendMonthlyExtract.
        /// </summary>
        bool sendWeeklyExtract;
        /// <summary>
        /// Envia uma vez por semana um Excel com a lista de NFC-es emitidas.
        /// Este envio ocorri no primeiro dia da semana para NFC-es da semana anterior.
        /// 
        /// É enviado para o email do responsabilidade técnica que é o mesmo que submete as nossas NFC-e;s
        /// </summary>
        public bool SendWeeklyExtract
        {
            get
            {
                return sendWeeklyExtract;
            }
            set
            {
                sendWeeklyExtract = value;
            }
        }

        /// <summary>
        /// Backing flag copied by Deserialize. It only stores the setting.
        /// </summary>
        bool usesFiscalIdsInstead;
        /// <summary>
        /// Usa CPFs e CNPJs Fictícios no que 
        /// - Expedidora: transportadora que emite o Conhecimento de Transporte Eletrônico
        /// - Recebedora: transportadora que toma o serviço
        /// - Expedidor: remetente da carga
        /// - Recebedor: destinatario da carga
        /// - Tomador: tomador do serviço
        /// 
        ///             Para quando o serviço é prestado para entidades com CPF/CNPJ fictícios
        /// </summary>
        public bool UsesFiscalIdsInstead
        {
            get
            {
                return usesFiscalIdsInstead;
            }
            set
            {
                usesFiscalIdsInstead = value;
            }
        }

        /// <summary>
        /// Json.NET constructs the temporary object in Deserialize through this constructor. The
        /// field initializers therefore supply the values used for any key absent from the JSON.
        /// </summary>
        public BrazilFiscalConfigBE()
        {

        }

        public BrazilFiscalConfigBE Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same TechResponsible object as the
            // original, so changing that object's members affects both. Strings and value fields
            // are effectively independent.
            return MemberwiseClone() as BrazilFiscalConfigBE;
        }

        /// <summary>
        /// Accepts the 27 state codes listed in UFCodes plus 99, which maps to TUf.EX. Any other
        /// value, including 0, throws NotSupportedException. For example, the default 35 returns
        /// TUf.SP.
        /// </summary>
        public static TUf GetUf(int ufcode)
        {
            switch (ufcode)
            {
                case 11: return TUf.RO;
                case 12: return TUf.AC;
                case 13: return TUf.AM;
                case 14: return TUf.RR;
                case 15: return TUf.PA;
                case 16: return TUf.AP;
                case 17: return TUf.TO;
                case 21: return TUf.MA;
                case 22: return TUf.PI;
                case 23: return TUf.CE;
                case 24: return TUf.RN;
                case 25: return TUf.PB;
                case 26: return TUf.PE;
                case 27: return TUf.AL;
                case 28: return TUf.SE;
                case 29: return TUf.BA;
                case 31: return TUf.MG;
                case 32: return TUf.ES;
                case 33: return TUf.RJ;
                case 35: return TUf.SP;
                case 41: return TUf.PR;
                case 42: return TUf.SC;
                case 43: return TUf.RS;
                case 50: return TUf.MS;
                case 51: return TUf.MT;
                case 52: return TUf.GO;
                case 53: return TUf.DF;
                case 99: return TUf.EX;
                default: throw new NotSupportedException("A UF que selecionou ainda não é suportada.");
            }
        }

        public static string GetState(string ufCode)
        {
            // Null or empty input returns an empty string without touching the enum or the
            // dictionary.
            if (string.IsNullOrEmpty(ufCode))
                return string.Empty;
            else
            {
                // Enum.Parse is case-sensitive. A name that is not a FederalUnionCode member
                // throws ArgumentException, which is not caught here. The enum's integer value is
                // then compared to the numeric key codes.
                int uf = (int)(FederalUnionCode)Enum.Parse(typeof(FederalUnionCode), ufCode);

                // The key is a Tuple reference, so FirstOrDefault returns null when no key
                // matches. EX has no entry in UFCodes, so it returns an empty string here. Each
                // UFCodes access rebuilds the whole dictionary, and the match is done again on the
                // second access.
                if (UFCodes.Keys.FirstOrDefault(x => x.Item1 == uf) == null)
                    return string.Empty;
                else
                    return UFCodes.Keys.First(x => x.Item1 == uf).Item2;
            }
        }

        /// <summary>
        /// Maps each of the 28 TUf members handled here one-to-one to FederalUnionCode. Any other
        /// TUf value throws NotSupportedException.
        /// </summary>
        public static FederalUnionCode GetFederalUnionCode(TUf tUf)
        {
            switch (tUf)
            {
                case TUf.RO: return FederalUnionCode.RO;
                case TUf.AC: return FederalUnionCode.AC;
                case TUf.AM: return FederalUnionCode.AM;
                case TUf.RR: return FederalUnionCode.RR;
                case TUf.PA: return FederalUnionCode.PA;
                case TUf.AP: return FederalUnionCode.AP;
                case TUf.TO: return FederalUnionCode.TO;
                case TUf.MA: return FederalUnionCode.MA;
                case TUf.PI: return FederalUnionCode.PI;
                case TUf.CE: return FederalUnionCode.CE;
                case TUf.RN: return FederalUnionCode.RN;
                case TUf.PB: return FederalUnionCode.PB;
                case TUf.PE: return FederalUnionCode.PE;
                case TUf.AL: return FederalUnionCode.AL;
                case TUf.SE: return FederalUnionCode.SE;
                case TUf.BA: return FederalUnionCode.BA;
                case TUf.MG: return FederalUnionCode.MG;
                case TUf.ES: return FederalUnionCode.ES;
                case TUf.RJ: return FederalUnionCode.RJ;
                case TUf.SP: return FederalUnionCode.SP;
                case TUf.PR: return FederalUnionCode.PR;
                case TUf.SC: return FederalUnionCode.SC;
                case TUf.RS: return FederalUnionCode.RS;
                case TUf.MS: return FederalUnionCode.MS;
                case TUf.MT: return FederalUnionCode.MT;
                case TUf.GO: return FederalUnionCode.GO;
                case TUf.DF: return FederalUnionCode.DF;
                case TUf.EX: return FederalUnionCode.EX;
                default: throw new NotSupportedException("A UF que selecionou ainda não é suportada.");
            }
        }

        /// <summary>
        /// Each key pairs a numeric state code with a "Name/Abbreviation" label, such as 35 and
        /// "São Paulo/SP". GetState reads the label from Item2. Every read creates a new dictionary
        /// and calls MunicipalCodes for all 27 states.
        /// </summary>
        public static Dictionary<Tuple<int, string>, List<Tuple<int, string>>> UFCodes
        {
            get
            {
                return new Dictionary<Tuple<int, string>, List<Tuple<int, string>>>
                {
                    { new Tuple<int, string>(11, "Rondônia/RO"), MunicipalCodes(FederalUnionCode.RO) },
                    { new Tuple<int, string>(12, "Acre/AC"), MunicipalCodes(FederalUnionCode.AC) },
                    { new Tuple<int, string>(13, "Amazonas/AM"), MunicipalCodes(FederalUnionCode.AM) },
                    { new Tuple<int, string>(14, "Roraima/RR"), MunicipalCodes(FederalUnionCode.RR) },
                    { new Tuple<int, string>(15, "Pará/PA"), MunicipalCodes(FederalUnionCode.PA) },
                    { new Tuple<int, string>(16, "Amapá/AP"), MunicipalCodes(FederalUnionCode.AP) },
                    { new Tuple<int, string>(17, "Tocantins/TO"), MunicipalCodes(FederalUnionCode.TO) },
                    { new Tuple<int, string>(21, "Maranhão/MA"), MunicipalCodes(FederalUnionCode.MA) },
                    { new Tuple<int, string>(22, "Piauí/PI"), MunicipalCodes(FederalUnionCode.PI) },
                    { new Tuple<int, string>(23, "Ceará/CE"), MunicipalCodes(FederalUnionCode.CE) },
                    { new Tuple<int, string>(24, "Rio Grande do Norte/RN"), MunicipalCodes(FederalUnionCode.RN) },
                    { new Tuple<int, string>(25, "Paraíba/PB"), MunicipalCodes(FederalUnionCode.PB) },
                    { new Tuple<int, string>(26, "Pernambuco/PE"), MunicipalCodes(FederalUnionCode.PE) },
                    { new Tuple<int, string>(27, "Alagoas/AL"), MunicipalCodes(FederalUnionCode.AL) },
                    { new Tuple<int, string>(28, "Sergipe/SE"), MunicipalCodes(FederalUnionCode.SE) },
                    { new Tuple<int, string>(29, "Bahia/BA"), MunicipalCodes(FederalUnionCode.BA) },
                    { new Tuple<int, string>(31, "Minas Gerais/MG"), MunicipalCodes(FederalUnionCode.MG) },
                    { new Tuple<int, string>(32, "Espírito Santo/ES"), MunicipalCodes(FederalUnionCode.ES) },
                    { new Tuple<int, string>(33, "Rio de Janeiro/RJ"), MunicipalCodes(FederalUnionCode.RJ) },
                    { new Tuple<int, string>(35, "São Paulo/SP"), MunicipalCodes(FederalUnionCode.SP) },
                    { new Tuple<int, string>(41, "Paraná/PR"), MunicipalCodes(FederalUnionCode.PR) },
                    { new Tuple<int, string>(42, "Santa Catarina/SC"), MunicipalCodes(FederalUnionCode.SC) },
                    { new Tuple<int, string>(43, "Rio Grande do Sul/RS"), MunicipalCodes(FederalUnionCode.RS) },
                    { new Tuple<int, string>(50, "Mato Grosso do Sul/MS"), MunicipalCodes(FederalUnionCode.MS) },
                    { new Tuple<int, string>(51, "Mato Grosso/MT"), MunicipalCodes(FederalUnionCode.MT) },
                    { new Tuple<int, string>(52, "Goiás/GO"), MunicipalCodes(FederalUnionCode.GO) },
                    { new Tuple<int, string>(53, "Distrito Federal/DF"), MunicipalCodes(FederalUnionCode.DF) },
                };
            }
        }

        /// <summary>
        /// Each read returns a new list of three code-and-label pairs with codes 1, 2 and 9.
        /// Callers can change their copy without affecting later reads.
        /// </summary>
        public static List<Tuple<int, string>> IdentificationNumberInd
        {
            get => new List<Tuple<int, string>>
            {
                new Tuple<int, string>(1, "Contribuinte do ICMS"),
                new Tuple<int, string>(2, "Contribuinte Isento"),
                new Tuple<int, string>(9, "Não Contribuinte")
            };
        }
    }
}
