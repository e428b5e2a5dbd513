/*
 * Resolves the address an NFC-e client calls for a given service, environment and federal unit.
 * Two static lookup tables are built once when the class is first used, one for production and one
 * for homologation. Each maps a state code to a map from service to address string. The
 * GetServiceUrl overloads all funnel into the enum-typed version, which first checks a
 * service-level override in the global NFC-e configuration and otherwise reads the homologation or
 * production table. The two public properties return the same table instances that GetServiceUrl
 * reads.
 */
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using static RalnoRa.Entities.Brazil.BrazilFiscalConfigBE;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFCe
{
    /// <summary>
    /// Static holder with no instance state; all data lives in the two readonly fields, whose
    /// initializers run no later than the first access to either field. Tables are keyed first by
    /// FederalUnionCode and then by NfceService, so a lookup needs both keys present. Both tables
    /// list the same 27 state codes, and every inner map carries eight entries: the six web-service
    /// endpoints plus QrCode and PortalConsulta. A state or service absent from a table makes the
    /// indexer in GetServiceUrl throw KeyNotFoundException rather than return null.
    /// </summary>
    public static class NfceServicesUrl
    {
        /// <summary>
        /// Production Service Urls
        /// </summary>
        public static Dictionary<FederalUnionCode, Dictionary<NfceService, string>> ProductionServiceUrls_v4 => _prodServiceUrls_v4;

        /// <summary>
        /// Homologation Service Urls
        /// </summary>
        public static Dictionary<FederalUnionCode, Dictionary<NfceService, string>> HomologationServiceUrls_v4 =>
            _homolServiceUrls_v4;

        /// <summary>
        /// Production table, filled once by InitProductionServiceUrls during type initialization.
        /// The readonly modifier fixes only the reference; the dictionaries themselves are ordinary
        /// Dictionary instances, and ProductionServiceUrls_v4 returns this very object rather than
        /// a copy. If the builder threw, for instance on a duplicate key in one of its collection
        /// initializers, the type would fail to initialize. Every later access to any member of the
        /// class would then throw TypeInitializationException, not just access to this table.
        /// </summary>
        private static readonly Dictionary<FederalUnionCode, Dictionary<NfceService, string>> _prodServiceUrls_v4 =
            InitProductionServiceUrls();

        /// <summary>
        /// Homologation counterpart, built by InitHomologationServiceUrls and returned by
        /// HomologationServiceUrls_v4. It is declared after the production field, so under C# rules
        /// its initializer runs second. Neither builder reads the other table, so that order
        /// carries no dependency and the two declarations could be swapped. GetServiceUrl reaches
        /// this table only when no override exists and the environment argument equals
        /// NfceEnvironment.Homologation; otherwise it is never indexed.
        /// </summary>
        private static readonly Dictionary<FederalUnionCode, Dictionary<NfceService, string>> _homolServiceUrls_v4 =
            InitHomologationServiceUrls();

        /// <summary>
        /// Builds the production table in two stages: first a shared block of six endpoints, then
        /// one entry per state. States that use the shared block get a fresh copy of it plus their
        /// own QrCode and PortalConsulta addresses. The eight states with their own servers (AM,
        /// GO, MT, MS, MG, PR, RS and SP) instead list all eight services explicitly, so changing
        /// the shared block never affects them. A new dictionary is allocated on each call, and the
        /// only caller in this class is the field initializer, so it runs once.
        /// </summary>
        private static Dictionary<FederalUnionCode, Dictionary<NfceService, string>> InitProductionServiceUrls()
        {
            // SVRS
            var allSvrs = new Dictionary<NfceService, string>
            {
                {NfceService.Autorizacao, @"https://nfce.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx"},
                {NfceService.RetAutorizacao, @"https://nfce.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx"},
                {NfceService.Inutilizacao, @"https://nfce.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx"},
                {NfceService.ConsultaProtocolo, @"https://nfce.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx"},
                {NfceService.StatusServico, @"https://nfce.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"},
                {NfceService.RecepcaoEvento, @"https://nfce.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx"}
            };

            // Each shared-block state uses new Dictionary<NfceService, string>(allSvrs), the copy
            // constructor, followed by a collection initializer. The initializer calls Add on the
            // copy, so QrCode and PortalConsulta land only in that state's map and allSvrs keeps
            // its six entries. Because Add throws ArgumentException on an existing key, a state
            // cannot replace one of the six shared endpoints this way; trying would abort type
            // initialization. Example: BA resolves Autorizacao from the copied shared block and
            // QrCode from its own added line, eight keys in all.
            var dic = new Dictionary<FederalUnionCode, Dictionary<NfceService, string>>
            {
                {
                    FederalUnionCode.AC, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaznet.ac.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaznet.ac.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AL, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.al.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AP, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://www.sefaz.ap.gov.br/nfce/nfcep.php"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ap.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AM, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao, @"https://nfce.sefaz.am.gov.br/nfce-services/services/NfeAutorizacao4"
                        },
                        {
                            NfceService.RetAutorizacao, @"https://nfce.sefaz.am.gov.br/nfce-services/services/NfeRetAutorizacao4"
                        },
                        {
                            NfceService.Inutilizacao, @"https://nfce.sefaz.am.gov.br/nfce-services/services/NfeInutilizacao4"
                        },
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://nfce.sefaz.am.gov.br/nfce-services/services/NfeConsulta4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://nfce.sefaz.am.gov.br/nfce-services/services/NfeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://nfce.sefaz.am.gov.br/nfce-services/services/RecepcaoEvento4"
                        },
                        {NfceService.QrCode, @"http://sistemas.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.am.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.BA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfe.sefaz.ba.gov.br/servicos/nfce/qrcode.aspx"},
                        {NfceService.PortalConsulta, @"http://nfe.sefaz.ba.gov.br/servicos/nfce/qrcode.aspx"}
                    }
                },
                {
                    FederalUnionCode.CE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.sefaz.ce.gov.br/pages/ShowNFCe.html"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ce.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.DF, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.fazenda.df.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.df.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.ES, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://app.sefaz.es.gov.br/ConsultaNFCe"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.es.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.GO, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfe.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?wsdl"},
                        {NfceService.RetAutorizacao, @"https://nfe.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl"},
                        {NfceService.Inutilizacao, @"https://nfe.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?wsdl"},
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://nfe.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?wsdl"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://nfe.sefaz.go.gov.br/nfe/services/NFeStatusServico4?wsdl"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://nfe.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl"
                        },
                        {NfceService.QrCode, @"https://nfeweb.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe"},
                        {NfceService.PortalConsulta, @"https://www.sefaz.go.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ma.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MT, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao, @"https://nfce.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao4"
                        },
                        {
                            NfceService.RetAutorizacao, @"https://nfce.sefaz.mt.gov.br/nfcews/services/NfeRetAutorizacao4"
                        },
                        {
                            NfceService.Inutilizacao, @"https://nfce.sefaz.mt.gov.br/nfcews/services/NfeInutilizacao4"
                        },
                        {
                            NfceService.ConsultaProtocolo, @"https://nfce.sefaz.mt.gov.br/nfcews/services/NfeConsulta4"
                        },
                        {
                            NfceService.StatusServico, @"https://nfce.sefaz.mt.gov.br/nfcews/services/NfeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento, @"https://nfce.sefaz.mt.gov.br/nfcews/services/RecepcaoEvento4"
                        },
                        {NfceService.QrCode, @"http://www.sefaz.mt.gov.br/nfce/consultanfce"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.mt.gov.br/nfce/consultanfce"}
                    }
                },
                {
                    FederalUnionCode.MS, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfce.sefaz.ms.gov.br/ws/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://nfce.sefaz.ms.gov.br/ws/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://nfce.sefaz.ms.gov.br/ws/NFeInutilizacao4"},
                        {NfceService.ConsultaProtocolo, @"https://nfce.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4"},
                        {NfceService.StatusServico, @"https://nfce.sefaz.ms.gov.br/ws/NFeStatusServico4"},
                        {NfceService.RecepcaoEvento, @"https://nfce.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4"},
                        {NfceService.QrCode, @"http://www.dfe.ms.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.dfe.ms.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MG, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeInutilizacao4"},
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeConsultaProtocolo4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://nfce.fazenda.mg.gov.br/nfce/services/NFeRecepcaoEvento4"
                        },
                        {NfceService.QrCode,
                            @"https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml"},
                        {NfceService.PortalConsulta, @"https://portalsped.fazenda.mg.gov.br/portalnfce"}
                    }
                },
                {
                    FederalUnionCode.PA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {
                            NfceService.QrCode,
                            @"https://appnfc.sefa.pa.gov.br/portal/view/consultas/nfce/nfceForm.seam"
                        },
                        {NfceService.PortalConsulta, @"http://www.sefa.pa.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PB, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaz.pb.gov.br/nfce"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.pb.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.sefaz.pe.gov.br/nfce/consulta"},
                        {NfceService.PortalConsulta, @"http://nfce.sefaz.pe.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PI, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaz.pi.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.pi.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PR, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfce.sefa.pr.gov.br/nfce/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://nfce.sefa.pr.gov.br/nfce/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://nfce.sefa.pr.gov.br/nfce/NFeInutilizacao4"},
                        {NfceService.ConsultaProtocolo, @"https://nfce.sefa.pr.gov.br/nfce/NFeConsultaProtocolo4"},
                        {NfceService.StatusServico, @"https://nfce.sefa.pr.gov.br/nfce/NFeStatusServico4"},
                        {NfceService.RecepcaoEvento, @"https://nfce.sefa.pr.gov.br/nfce/NFeRecepcaoEvento4"},
                        {NfceService.QrCode, @"http://www.fazenda.pr.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.pr.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RJ, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://consultadfe.fazenda.rj.gov.br/consultaNFCe/QRCode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.rj.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RN, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.set.rn.gov.br/consultarNFCe.aspx"},
                        {NfceService.PortalConsulta, @"http://www.set.rn.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RS, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfce.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx"},
                        {
                            NfceService.RetAutorizacao,
                            @"https://nfce.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx"
                        },
                        {
                            NfceService.Inutilizacao,
                            @"https://nfce.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx"
                        },
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://nfce.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://nfce.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://nfce.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx"
                        },
                        {NfceService.QrCode, @"https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.rs.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RO, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefin.ro.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RR, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://www.sefaz.rr.gov.br/nfce/servlet/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.rr.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.SC, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://sat.sef.sc.gov.br/nfce/consulta"},
                        {NfceService.PortalConsulta, @"https://sat.sef.sc.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.SP, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://nfce.fazenda.sp.gov.br/ws/NFeAutorizacao4.asmx"},
                        {NfceService.RetAutorizacao, @"https://nfce.fazenda.sp.gov.br/ws/NFeRetAutorizacao4.asmx"},
                        {NfceService.Inutilizacao, @"https://nfce.fazenda.sp.gov.br/ws/NFeInutilizacao4.asmx"},
                        {NfceService.ConsultaProtocolo, @"https://nfce.fazenda.sp.gov.br/ws/NFeConsultaProtocolo4.asmx"},
                        {NfceService.StatusServico, @"https://nfce.fazenda.sp.gov.br/ws/NFeStatusServico4.asmx"},
                        {NfceService.RecepcaoEvento, @"https://nfce.fazenda.sp.gov.br/ws/NFeRecepcaoEvento4.asmx"},
                        {NfceService.QrCode, @"https://www.nfce.fazenda.sp.gov.br/qrcode"},
                        {NfceService.PortalConsulta, @"https://www.nfce.fazenda.sp.gov.br/consulta"}
                    }
                },
                {
                    FederalUnionCode.SE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.nfce.se.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.nfce.se.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.TO, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaz.to.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.to.gov.br/nfce/consulta"}
                    }
                }
            };

            // Returns the 27-state map. allSvrs itself is not stored anywhere; each of the 19
            // states that drew on it holds an independent copy of its six addresses. Editing a
            // shared endpoint therefore means editing the allSvrs initializer, not any single
            // state entry.
            return dic;
        }

        /// <summary>
        /// Same shape as the production builder: a six-entry shared block pointing at the shared
        /// homologation endpoints, then the same 27 state codes, with the same eight states listing
        /// their own endpoints. Only the addresses differ. Some QrCode and PortalConsulta values
        /// are identical to the production ones, so for those states the same consultation address
        /// comes back whichever environment is requested. Any change to the set of states or
        /// services should be mirrored here, since GetServiceUrl indexes only the table the
        /// environment selects and never falls back to the other.
        /// </summary>
        private static Dictionary<FederalUnionCode, Dictionary<NfceService, string>> InitHomologationServiceUrls()
        {
            // SVRS
            var allSvrs = new Dictionary<NfceService, string>
            {
                {
                    NfceService.Autorizacao, @"https://nfce-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx"
                },
                {
                    NfceService.RetAutorizacao,
                    @"https://nfce-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx"
                },
                {
                    NfceService.Inutilizacao, @"https://nfce-homologacao.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx"
                },
                {
                    NfceService.ConsultaProtocolo, @"https://nfce-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx"
                },
                {
                    NfceService.StatusServico,
                    @"https://nfce-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"
                },
                {
                    NfceService.RecepcaoEvento,
                    @"https://nfce-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx"
                }
            };

            // Uses the same copy-then-add pattern as the production table; each state starting
            // from allSvrs gets its own dictionary, so adding QrCode for one state never shows up
            // in another. The state keys appear in the same order as in the production table,
            // though dictionary lookup does not depend on that order. Example:
            // GetServiceUrl(NfceService.StatusServico, NfceEnvironment.Homologation,
            // FederalUnionCode.CE) with no override returns the shared block's status endpoint, as
            // copied into CE's own map.
            var dic = new Dictionary<FederalUnionCode, Dictionary<NfceService, string>>
            {
                {
                    FederalUnionCode.AC, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.hml.sefaznet.ac.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaznet.ac.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AL, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.al.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AP, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://www.sefaz.ap.gov.br/nfcehml/nfce.php"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ap.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.AM, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao, @"https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeAutorizacao4"
                        },
                        {
                            NfceService.RetAutorizacao,
                            @"https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeRetAutorizacao4"
                        },
                        {
                            NfceService.Inutilizacao, @"https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeInutilizacao4"
                        },
                        {
                            NfceService.ConsultaProtocolo, @"https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeConsulta4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://homnfce.sefaz.am.gov.br/nfce-services/services/NfeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://homnfce.sefaz.am.gov.br/nfce-services/services/RecepcaoEvento4"
                        },
                        {NfceService.QrCode, @"http://homnfce.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.am.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.BA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://hnfe.sefaz.ba.gov.br/servicos/nfce/qrcode.aspx"},
                        {NfceService.PortalConsulta, @"http://hinternet.sefaz.ba.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.CE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfceh.sefaz.ce.gov.br/pages/ShowNFCe.html"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ce.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.DF, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.fazenda.df.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.df.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.ES, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://homologacao.sefaz.es.gov.br/ConsultaNFCe"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.es.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.GO, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao, @"https://homolog.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?wsdl"
                        },
                        {
                            NfceService.RetAutorizacao, @"https://homolog.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl"
                        },
                        {
                            NfceService.Inutilizacao, @"https://homolog.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?wsdl"
                        },
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://homolog.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?wsdl"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://homolog.sefaz.go.gov.br/nfe/services/NFeStatusServico4?wsdl"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://homolog.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl"
                        },
                        {NfceService.QrCode,
                            @"https://nfewebhomolog.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe"},
                        {NfceService.PortalConsulta, @"https://www.sefaz.go.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://homologacao.sefaz.ma.gov.br/portal/consultarNFCe.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.ma.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MT, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao,
                            @"https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao4"
                        },
                        {
                            NfceService.RetAutorizacao,
                            @"https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeRetAutorizacao4"
                        },
                        {
                            NfceService.Inutilizacao, @"https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeInutilizacao4"
                        },
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeConsulta4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://homologacao.sefaz.mt.gov.br/nfcews/services/RecepcaoEvento4"
                        },
                        {NfceService.QrCode, @"http://homologacao.sefaz.mt.gov.br/nfce/consultanfce"},
                        {NfceService.PortalConsulta, @"http://homologacao.sefaz.mt.gov.br/nfce/consultanfce"}
                    }
                },
                {
                    FederalUnionCode.MS, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeInutilizacao4"},
                        {NfceService.ConsultaProtocolo, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4"},
                        {NfceService.StatusServico, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeStatusServico4"},
                        {NfceService.RecepcaoEvento, @"https://hom.nfce.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4"},
                        {NfceService.QrCode, @"http://www.dfe.ms.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.dfe.ms.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.MG, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeInutilizacao4"},
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeConsultaProtocolo4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://hnfce.fazenda.mg.gov.br/nfce/services/NFeRecepcaoEvento4"
                        },
                        {NfceService.QrCode,
                            @"https://portalsped.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml"},
                        {NfceService.PortalConsulta, @"https://hportalsped.fazenda.mg.gov.br/portalnfce"}
                    }
                },
                {
                    FederalUnionCode.PA, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {
                            NfceService.QrCode,
                            @"https://appnfc.sefa.pa.gov.br/portal-homologacao/view/consultas/nfce/nfceForm.seam"
                        },
                        {NfceService.PortalConsulta, @"http://www.sefa.pa.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PB, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaz.pb.gov.br/nfcehom"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.pb.gov.br/nfcehom"}
                    }
                },
                {
                    FederalUnionCode.PE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://nfcehomolog.sefaz.pe.gov.br/nfce/consulta"},
                        {NfceService.PortalConsulta, @"http://nfce.sefaz.pe.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PI, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.sefaz.pi.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.pi.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.PR, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeAutorizacao4"},
                        {NfceService.RetAutorizacao, @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeRetAutorizacao4"},
                        {NfceService.Inutilizacao, @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeInutilizacao4"},
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeConsultaProtocolo4"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeStatusServico4"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeRecepcaoEvento4"
                        },
                        {NfceService.QrCode, @"http://www.fazenda.pr.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.pr.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RJ, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://consultadfe.fazenda.rj.gov.br/consultaNFCe/QRCode"},
                        {NfceService.PortalConsulta, @"http://www.fazenda.rj.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RN, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://hom.nfce.set.rn.gov.br/consultarNFCe.aspx"},
                        {NfceService.PortalConsulta, @"http://www.set.rn.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RS, new Dictionary<NfceService, string>
                    {
                        {
                            NfceService.Autorizacao,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx"
                        },
                        {
                            NfceService.RetAutorizacao,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx"
                        },
                        {
                            NfceService.Inutilizacao,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx"
                        },
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://nfce-homologacao.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx"
                        },
                        {NfceService.QrCode, @"https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.rs.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RO, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp"},
                        {NfceService.PortalConsulta, @"http://www.sefin.ro.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.RR, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://200.174.88.103:8080/nfce/servlet/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.sefaz.rr.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.SC, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"https://hom.sat.sef.sc.gov.br/nfce/consulta"},
                        {NfceService.PortalConsulta, @"https://hom.sat.sef.sc.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.SP, new Dictionary<NfceService, string>
                    {
                        {NfceService.Autorizacao, @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeAutorizacao4.asmx"},
                        {NfceService.RetAutorizacao, @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeRetAutorizacao4.asmx"},
                        {NfceService.Inutilizacao, @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeInutilizacao4.asmx"},
                        {
                            NfceService.ConsultaProtocolo,
                            @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeConsultaProtocolo4.asmx"
                        },
                        {
                            NfceService.StatusServico,
                            @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeStatusServico4.asmx"
                        },
                        {
                            NfceService.RecepcaoEvento,
                            @"https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeRecepcaoEvento4.asmx"
                        },
                        {NfceService.QrCode, @"https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode"},
                        {NfceService.PortalConsulta, @"https://www.homologacao.nfce.fazenda.sp.gov.br/consulta"}
                    }
                },
                {
                    FederalUnionCode.SE, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://www.hom.nfe.se.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://www.hom.nfe.se.gov.br/nfce/consulta"}
                    }
                },
                {
                    FederalUnionCode.TO, new Dictionary<NfceService, string>(allSvrs)
                    {
                        {NfceService.QrCode, @"http://homologacao.sefaz.to.gov.br/nfce/qrcode"},
                        {NfceService.PortalConsulta, @"http://homologacao.sefaz.to.gov.br/nfce/consulta.jsf"}
                    }
                }
            };

            // Returns the homologation map, a new object that the field initializer stores once
            // and keeps for as long as the type stays loaded.
            return dic;
        }

        /// <summary>
        /// Gets a service url from the service environment and uf code
        /// </summary>
        public static string GetServiceUrl(NfceService service, TAmb environment, TCodUfIBGE federalUnionCode)
        {
            // Converts the schema enums TAmb and TCodUfIBGE to their underlying integers and
            // forwards them to the int overload. The conversion is purely numeric. The result is
            // right only while each TAmb value equals the matching NfceEnvironment value and each
            // TCodUfIBGE value equals the matching FederalUnionCode value. C# enum casts never
            // check that a value is defined, so a mismatch would select a different environment or
            // a code missing from the tables rather than fail here.
            return GetServiceUrl(service, (int)environment, (int)federalUnionCode);
        }

        /// <summary>
        /// Gets a service url from the service environment and uf code
        /// </summary>
        public static string GetServiceUrl(NfceService service, int environment, int federalUnionCode)
        {
            // Casts the integers straight to NfceEnvironment and FederalUnionCode and forwards to
            // the enum overload, which does the real work. No range check happens here. Any
            // environment integer other than the value of NfceEnvironment.Homologation falls
            // through to the production table. A federal-unit integer that is not one of the 27
            // keys surfaces as KeyNotFoundException from the table lookup, unless a configured
            // override for the service returns first.
            return GetServiceUrl(service, (NfceEnvironment)environment, (FederalUnionCode)federalUnionCode);
        }

        /// <summary>
        /// Gets a service url from the service environment and uf code
        /// </summary>
        public static string GetServiceUrl(NfceService service, NfceEnvironment environment, FederalUnionCode federalUnionCode)
        {
            // Check local settings
            string localSettingUrl;
            // Overrides are checked first and are keyed by service alone, so an entry in
            // GlobalVars.GlobalNfceConfig.ServiceUrls wins for every state and for both
            // environments. For example, one configured Autorizacao address replaces the built-in
            // one for production and homologation alike. The null check lets the configuration
            // leave ServiceUrls unset, in which case lookup goes straight to the built-in tables.
            // The configuration is read again on every call, so a changed override applies from
            // the next lookup without rebuilding either table.
            if (GlobalVars.GlobalNfceConfig.ServiceUrls != null &&
                GlobalVars.GlobalNfceConfig.ServiceUrls.TryGetValue(service, out localSettingUrl))
            {
                // Returned exactly as stored in the configuration. Neither built-in table is
                // consulted for this call, so the environment and state arguments play no part in
                // the result.
                return localSettingUrl;
            }

            // Only an exact match with NfceEnvironment.Homologation selects the homologation
            // table. Every other value takes the production path below, including production
            // itself and any undefined value produced by the casts in the other overloads.
            if (environment == NfceEnvironment.Homologation)
            {
                // Performs two indexer lookups, outer by state and inner by service; either
                // missing key throws KeyNotFoundException instead of returning null. Example:
                // Homologation with FederalUnionCode.SP and NfceService.QrCode returns SP's own
                // homologation QR-code entry. Homologation with FederalUnionCode.BA and
                // NfceService.Autorizacao returns the shared homologation authorization endpoint
                // that was copied into BA's map.
                return _homolServiceUrls_v4[federalUnionCode][service];
            }

            // Production lookup, reached when no override exists and the environment is not
            // Homologation. It fails the same way on an unknown state or service, because it has
            // no fallback to the homologation table or to a default state.
            return _prodServiceUrls_v4[federalUnionCode][service];
        }
    }
}
