/*
 * Maps each of six invoice web-service operations to an endpoint URL, per federal unit and per
 * environment (production or homologation). Two static tables are built once, when the type is
 * initialized, and each holds 27 federal units: 10 have their own hosts and 17 get copies of one
 * shared default set. Callers reach the tables through three GetServiceUrl overloads. These narrow
 * the schema enums, then plain ints, down to NfeEnvironment and FederalUnionCode. The last
 * overload checks a global configuration override before it falls back to the tables, and the two
 * public properties expose the same dictionary objects that the lookup reads.
 */
using System.Collections.Generic;
using static RalnoRa.Entities.Brazil.BrazilFiscalConfigBE;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Utils;
using SchemaCEstado = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TCodUfIBGE;
using SchemaAmb = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TAmb;
 
namespace RalnoRa.Entities.Brazil.NFe
{
    /// <summary>
    /// Contém diversas formas de acessar as URLs do serviço de envio de notas fiscais
    /// </summary>
    public static class NfeServicesUrl
    {
        /// <summary>
        /// Guarda as URLs do serviço em produção para cada estado da federação
        /// </summary>
        private static readonly Dictionary<FederalUnionCode, Dictionary<NfeService, string>> _prodServiceUrls_v4 = InitProductionServiceUrls();
        /// <summary>
        /// Guarda as URLs do serviço em homologação para cada estado da federação
        /// </summary>
        private static readonly Dictionary<FederalUnionCode, Dictionary<NfeService, string>> _homolServiceUrls_v4 = InitHomologationServiceUrls();

        /// <summary>
        /// Retorna as urls de serviço em produção da versão 4 de nfe para todos os estados
        /// </summary>
        public static Dictionary<FederalUnionCode, Dictionary<NfeService, string>> ProductionServiceUrls_v4
        {
            // The getter returns the live dictionary that GetServiceUrl reads for production, not
            // a copy. The readonly modifier fixes only the field reference, so a caller that adds,
            // removes or replaces entries through this property changes what every later
            // production lookup returns for the rest of the process. Dictionary does not
            // synchronize concurrent writes, so any such edits have to be coordinated with code
            // that reads at the same moment.
            get
            {
                // The field initializer runs during type initialization, so this value is never
                // null once the class can be used. If building the table fails, for example on a
                // duplicate key in one of the initializers, the failure surfaces as a
                // TypeInitializationException on first use of any member of the class, not here.
                return _prodServiceUrls_v4;
            }
        }

        /// <summary>
        /// Retorna as urls de servico em homologação da versão 4 de nfe para todos estados
        /// </summary>
        public static Dictionary<FederalUnionCode, Dictionary<NfeService, string>> HomologationServiceUrls_v4
        {
            // The same sharing rule applies as for the production property: the returned object is
            // _homolServiceUrls_v4 itself. Edits made through this property reach GetServiceUrl
            // whenever the resolved environment equals NfeEnvironment.Homologation and no global
            // override matches the service.
            get
            {
                // The homologation table has the same 27 outer keys, the same 10 units with their
                // own hosts and the same six service keys per unit as the production table; only
                // the URL strings differ. Code that iterates one property can therefore index the
                // other with the same keys without hitting a missing key.
                return _homolServiceUrls_v4;
            }
        }

        /// <summary>
        /// Inicializa o dicionario com as URL's para os serviços em produção de nfe
        /// </summary>
        /// <returns>Dicionario com os estados da federação e um dicionario contendo os serviços e suas URLs</returns>
        private static Dictionary<FederalUnionCode, Dictionary<NfeService, string>> InitProductionServiceUrls()
        {
            // Holds the six production endpoints shared by every federal unit that has no host of
            // its own. It is never stored directly: each such unit below gets a copy made by the
            // Dictionary copy constructor. A later edit to one unit's entries through
            // ProductionServiceUrls_v4 therefore does not leak into the other 16 units that
            // started from this set. Only the string references are shared between copies, and
            // because strings are immutable, that sharing cannot carry a change from one unit to
            // another.
            Dictionary<NfeService, string> defaultDictionary = new Dictionary<NfeService, string>()
            {
                { NfeService.Inutilizacao, "https://nfe.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx" },
                { NfeService.ConsultaProtocolo, "https://nfe.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx" },
                { NfeService.StatusServico,
                      "https://nfe.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"
                },
                { NfeService.RecepcaoEvento, "https://nfe.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx" },
                { NfeService.Autorizacao, "https://nfe.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx" },
                { NfeService.RetAutorizacao, "https://nfe.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx" }
            };

            // Builds the production table with a collection initializer, which calls Add for each
            // entry. Listing a federal unit twice, or a service twice inside one unit, therefore
            // throws ArgumentException while the static field is being initialized. Ten units (AM,
            // BA, GO, MT, MS, MG, PE, PR, RS, SP) get literal dictionaries with all six services,
            // and the remaining 17 copy defaultDictionary. Every inner dictionary carries exactly
            // the six NfeService keys, so a lookup for any other service value throws
            // KeyNotFoundException in GetServiceUrl unless the global override supplies it.
            return new Dictionary<FederalUnionCode, Dictionary<NfeService, string>>
            {
                { FederalUnionCode.AC, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AL, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AP, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AM, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefaz.am.gov.br/services2/services/NfeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefaz.am.gov.br/services2/services/NfeConsulta4" },
                        { NfeService.StatusServico, "https://nfe.sefaz.am.gov.br/services2/services/NfeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefaz.am.gov.br/services2/services/RecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://nfe.sefaz.am.gov.br/services2/services/NfeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://nfe.sefaz.am.gov.br/services2/services/NfeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.BA, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeInutilizacao4/NFeInutilizacao4.asmx"
                        },
                        { NfeService.ConsultaProtocolo,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx"
                        },
                        { NfeService.StatusServico,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeStatusServico4/NFeStatusServico4.asmx"
                        },
                        { NfeService.RecepcaoEvento,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx"
                        },
                        { NfeService.Autorizacao,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeAutorizacao4/NFeAutorizacao4.asmx"
                        },
                        { NfeService.RetAutorizacao,
                            "https://nfe.sefaz.ba.gov.br/webservices/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx"
                        }
                    }
                },
                { FederalUnionCode.CE, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.DF, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.ES, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.GO, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?wsdl" },
                        { NfeService.StatusServico, "https://nfe.sefaz.go.gov.br/nfe/services/NFeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://nfe.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://nfe.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.MA, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.MT, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeConsulta4?wsdl" },
                        { NfeService.StatusServico, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/RecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://nfe.sefaz.mt.gov.br/nfews/v2/services/NfeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.MS, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefaz.ms.gov.br/ws/NFeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4" },
                        { NfeService.StatusServico, "https://nfe.sefaz.ms.gov.br/ws/NFeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://nfe.sefaz.ms.gov.br/ws/NFeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://nfe.sefaz.ms.gov.br/ws/NFeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.MG, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeConsultaProtocolo4" },
                        { NfeService.StatusServico, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeRecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://nfe.fazenda.mg.gov.br/nfe2/services/NFeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.PA, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PB, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PE, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeConsultaProtocolo4" },
                        { NfeService.StatusServico, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeRecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://nfe.sefaz.pe.gov.br/nfe-service/services/NFeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.PI, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PR, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefa.pr.gov.br/nfe/NFeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefa.pr.gov.br/nfe/NFeConsultaProtocolo4?wsdl" },
                        { NfeService.StatusServico, "https://nfe.sefa.pr.gov.br/nfe/NFeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefa.pr.gov.br/nfe/NFeRecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://nfe.sefa.pr.gov.br/nfe/NFeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://nfe.sefa.pr.gov.br/nfe/NFeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.RJ, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RN, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RS, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx" },
                        { NfeService.ConsultaProtocolo, "https://nfe.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx" },
                        { NfeService.StatusServico, "https://nfe.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx" },
                        { NfeService.RecepcaoEvento, "https://nfe.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx" },
                        { NfeService.Autorizacao, "https://nfe.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx" },
                        { NfeService.RetAutorizacao, "https://nfe.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx" }
                    }
                },
                { FederalUnionCode.RO, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RR, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.SC, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.SP, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe.fazenda.sp.gov.br/ws/nfeinutilizacao4.asmx" },
                        { NfeService.ConsultaProtocolo, "https://nfe.fazenda.sp.gov.br/ws/nfeconsultaprotocolo4.asmx" },
                        { NfeService.StatusServico, "https://nfe.fazenda.sp.gov.br/ws/nfestatusservico4.asmx" },
                        { NfeService.RecepcaoEvento, "https://nfe.fazenda.sp.gov.br/ws/nferecepcaoevento4.asmx" },
                        { NfeService.Autorizacao, "https://nfe.fazenda.sp.gov.br/ws/nfeautorizacao4.asmx" },
                        { NfeService.RetAutorizacao, "https://nfe.fazenda.sp.gov.br/ws/nferetautorizacao4.asmx" }
                    }
                },
                { FederalUnionCode.SE, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.TO, new Dictionary<NfeService, string>(defaultDictionary) }
            };
        }

        /// <summary>
        /// Inicializa o dicionario com as URL's para os serviços em homologação de nfe
        /// </summary>
        /// <returns>Dicionario com os estados da federação e um dicioario contendo os serviços e suas URL's</returns>
        private static Dictionary<FederalUnionCode, Dictionary<NfeService, string>> InitHomologationServiceUrls()
        {
            // This is the homologation counterpart of the production default set, with the same
            // six service keys. It is copied per unit for the same reason as in
            // InitProductionServiceUrls. The two tables never share inner dictionary objects
            // either: the 54 inner dictionaries across both tables are all distinct instances, so
            // editing a unit in one environment leaves the other environment untouched.
            Dictionary<NfeService, string> defaultDictionary = new Dictionary<NfeService, string>()
            {
                { NfeService.Inutilizacao, "https://nfe-homologacao.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx" },
                { NfeService.ConsultaProtocolo, "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx" },
                { NfeService.StatusServico,
                      "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"
                },
                { NfeService.RecepcaoEvento, "https://nfe-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx" },
                { NfeService.Autorizacao, "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx" },
                { NfeService.RetAutorizacao, "https://nfe-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx" }
            };
            // Outer keys and the split between own-host and default units match the production
            // table entry for entry, so any federal unit in one table is also in the other. When
            // no override matches, a FederalUnionCode value outside these 27 keys makes
            // GetServiceUrl throw KeyNotFoundException in either environment. A new unit or
            // service needs an entry in both this method and InitProductionServiceUrls; otherwise
            // the lookup succeeds in one environment and throws in the other.
            return new Dictionary<FederalUnionCode, Dictionary<NfeService, string>>
            {
                { FederalUnionCode.AC, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AL, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AP, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.AM, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://homnfe.sefaz.am.gov.br/services2/services/NfeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://homnfe.sefaz.am.gov.br/services2/services/NfeConsulta4" },
                        { NfeService.StatusServico, "https://homnfe.sefaz.am.gov.br/services2/services/NfeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://homnfe.sefaz.am.gov.br/services2/services/RecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://homnfe.sefaz.am.gov.br/services2/services/NfeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://homnfe.sefaz.am.gov.br/services2/services/NfeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.BA, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://hnfe.sefaz.ba.gov.br/webservices/NFeInutilizacao4/NFeInutilizacao4.asmx" },
                        { NfeService.ConsultaProtocolo, "https://hnfe.sefaz.ba.gov.br/webservices/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx" },
                        { NfeService.StatusServico, "https://hnfe.sefaz.ba.gov.br/webservices/NFeStatusServico4/NFeStatusServico4.asmx" },
                        { NfeService.RecepcaoEvento, "https://hnfe.sefaz.ba.gov.br/webservices/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx" },
                        { NfeService.Autorizacao, "https://hnfe.sefaz.ba.gov.br/webservices/NFeAutorizacao4/NFeAutorizacao4.asmx" },
                        { NfeService.RetAutorizacao, "https://hnfe.sefaz.ba.gov.br/webservices/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx" }
                    }
                },
                { FederalUnionCode.CE, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.DF, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.ES, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.GO, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://homolog.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://homolog.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?wsdl" },
                        { NfeService.StatusServico, "https://homolog.sefaz.go.gov.br/nfe/services/NFeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://homolog.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://homolog.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://homolog.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.MA, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.MT, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeConsulta4?wsdl" },
                        { NfeService.StatusServico, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/RecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/NfeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.MS, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4" },
                        { NfeService.StatusServico, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://hom.nfe.sefaz.ms.gov.br/ws/NFeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.MG, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeInutilizacao4" },
                        { NfeService.ConsultaProtocolo, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeConsultaProtocolo4" },
                        { NfeService.StatusServico, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeStatusServico4" },
                        { NfeService.RecepcaoEvento, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeRecepcaoEvento4" },
                        { NfeService.Autorizacao, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeAutorizacao4" },
                        { NfeService.RetAutorizacao, "https://hnfe.fazenda.mg.gov.br/nfe2/services/NFeRetAutorizacao4" }
                    }
                },
                { FederalUnionCode.PA, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PB, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PE, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeConsultaProtocolo4?wsdl" },
                        { NfeService.StatusServico, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeRecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://nfehomolog.sefaz.pe.gov.br/nfe-service/services/NFeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.PI, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.PR, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeInutilizacao4?wsdl" },
                        { NfeService.ConsultaProtocolo, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeConsultaProtocolo4?wsdl" },
                        { NfeService.StatusServico, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeStatusServico4?wsdl" },
                        { NfeService.RecepcaoEvento, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeRecepcaoEvento4?wsdl" },
                        { NfeService.Autorizacao, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeAutorizacao4?wsdl" },
                        { NfeService.RetAutorizacao, "https://homologacao.nfe.sefa.pr.gov.br/nfe/NFeRetAutorizacao4?wsdl" }
                    }
                },
                { FederalUnionCode.RJ, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RN, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RS, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx" },
                        { NfeService.ConsultaProtocolo, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx" },
                        { NfeService.StatusServico, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx" },
                        { NfeService.RecepcaoEvento, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx" },
                        { NfeService.Autorizacao, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx" },
                        { NfeService.RetAutorizacao, "https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx" }
                    }
                },
                { FederalUnionCode.RO, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.RR, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.SC, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.SP, new Dictionary<NfeService, string>
                    {
                        { NfeService.Inutilizacao, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeinutilizacao4.asmx" },
                        { NfeService.ConsultaProtocolo, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeconsultaprotocolo4.asmx" },
                        { NfeService.StatusServico, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfestatusservico4.asmx" },
                        { NfeService.RecepcaoEvento, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nferecepcaoevento4.asmx" },
                        { NfeService.Autorizacao, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nfeautorizacao4.asmx" },
                        { NfeService.RetAutorizacao, "https://homologacao.nfe.fazenda.sp.gov.br/ws/nferetautorizacao4.asmx" }
                    }
                },
                { FederalUnionCode.SE, new Dictionary<NfeService, string>(defaultDictionary) },
                { FederalUnionCode.TO, new Dictionary<NfeService, string>(defaultDictionary) }
            };
        }

        /// <summary>
        /// Dado o serviço e se é um serviço de produção ou homologação, primeiro verifica se a url foi
        /// sobreposta localmente pelas configurações de nfe e caso não tenha sido sobreposta retorna a url correta do
        /// serviço deseja do estado desejado
        /// </summary>
        /// <param name="service">Serviço desejado</param>
        /// <param name="environment">Ambiente: produção ou homologação</param>
        /// <param name="federalUnionCode">Estado da federação</param>
        /// <returns>URL do serviço</returns>
        public static string GetServiceUrl(NfeService service, SchemaAmb environment, SchemaCEstado federalUnionCode)
        {
            // This schema-level entry point converts SchemaAmb and SchemaCEstado to their
            // underlying int values and passes them on, so only the numbers travel, not the member
            // names. The result is correct only where those numbers coincide with the numbers of
            // NfeEnvironment and FederalUnionCode. For example, a SchemaCEstado member whose
            // numeric value equals that of FederalUnionCode.SP reaches the SP entries, whatever
            // the two members are called.
            return GetServiceUrl(service, (int)environment, (int)federalUnionCode);
        }

        /// <summary>
        /// Dado o serviço e se é um serviço de produção ou homologação, primeiro verifica se a url foi
        /// sobreposta localmente pelas configurações de nfe e caso não tenha sido sobreposta retorna a url correta do
        /// serviço deseja do estado desejado
        /// </summary>
        /// <param name="service">Serviço desejado</param>
        /// <param name="environment">Ambiente: produção ou homologação</param>
        /// <param name="federalUnionCode">Estado da federação</param>
        /// <returns>URL do serviço</returns>
        public static string GetServiceUrl(NfeService service, int environment, int federalUnionCode)
        {
            // Casting an int to an enum never fails in C#, even for a value with no declared
            // member, so this overload accepts any number. An environment value other than
            // NfeEnvironment.Homologation, including an undefined one, ends up in the production
            // branch of the final overload. An undefined federal unit passes the cast and then
            // throws KeyNotFoundException at the table lookup, unless the global override has
            // already matched the service.
            return GetServiceUrl(service, (NfeEnvironment)environment, (FederalUnionCode)federalUnionCode);
        }

        /// <summary>
        /// Dado o serviço e se é um serviço de produção ou homologação, primeiro verifica se a url foi
        /// sobreposta localmente pelas configurações de nfe e caso não tenha sido sobreposta retorna a url correta do
        /// serviço deseja do estado desejado
        /// </summary>
        /// <param name="service">Serviço desejado</param>
        /// <param name="environment">Ambiente: produção ou homologação</param>
        /// <param name="federalUnionCode">Estado da federação</param>
        /// <returns>URL do serviço</returns>
        public static string GetServiceUrl(NfeService service, NfeEnvironment environment, FederalUnionCode federalUnionCode)
        {
            // Resolution runs in a fixed order: override first, then environment, then table. The
            // global configuration wins regardless of unit or environment, because ServiceUrls is
            // looked up by service alone. GlobalVars.GlobalNfeConfig itself is dereferenced
            // without a null check, so it has to be assigned before the first call. Only its
            // ServiceUrls member may be null, and a null there simply skips the override step.
            string serviceUrl;

            // Primeiro analiza se a URL nas configurações sobrepõe a que o dicionario possui
            if (GlobalVars.GlobalNfeConfig.ServiceUrls != null && GlobalVars.GlobalNfeConfig.ServiceUrls.TryGetValue(service, out serviceUrl))
            {
                // The stored override is returned as is, with no check on its content, and it
                // applies to every federal unit and both environments. For example, an override
                // for NfeService.Autorizacao makes a production call for SP and a homologation
                // call for CE return the same string, and the tables are not read at all.
                return serviceUrl;
            }
            // Caso esteja em homologação
            if (environment == NfeEnvironment.Homologation)
            {
                // The homologation lookup indexes the unit first and the service second, and
                // either index throws KeyNotFoundException when its key is absent. Example: CE has
                // no host of its own, so StatusServico for CE reads CE's copy of the homologation
                // default set and returns the same string that AC or TO would. Every environment
                // value other than Homologation skips this block and reaches the production table
                // below, which is indexed the same way.
                return _homolServiceUrls_v4[federalUnionCode][service];
            }
            // Caso esteja em produção
            return _prodServiceUrls_v4[federalUnionCode][service];
        }
    }
}
