/*
 * Extends the NFe 4.0 base builder with the identification block and the receiver address for
 * model 55 notes. GetDescription fills fixed values, takes the destination scope from the general
 * CFOP, sets purpose and nature through FillNFePurpose, and attaches referenced documents from
 * RelatedDocumentBuilder. GetReceiver adds to the base receiver the IE indicator and a validated
 * address, with separate handling for foreign customers.
 */
using System;
using System.Linq;

using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Business.Brazil.NFe.Base.Builders;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe
{
    public class NFeDocument4Builder : NFeDocument4BaseBuilder
    {
        /// <summary>
        /// Read once from GlobalVars when the builder is constructed.
        /// </summary>
        private readonly NFeConfigBE _nfeConfig;
        private readonly RelatedDocumentBuilder _relatedDocumentBuilder;
        public NFeDocument4Builder(DbUniversal dbContext, NFeDocument4 document, Entities.SalesDocument salesDoc) : base(dbContext, document, salesDoc)
        {
            _nfeConfig = GlobalVars.GlobalNfeConfig;
            _relatedDocumentBuilder = new RelatedDocumentBuilder(dbContext, salesDoc);
        }

        public Description GetDescription()
        {
            if (SalesDoc.Series >= 1000 && SalesDoc.Series < 1)
            {
                throw new FormatException();
            }

            var description = new Description()
            {
                UFCode = EnumHelper.FromXmlValue<TCodUfIBGE>(BrazilFiscalConfig.UFCode),
                NFCode = $"{SalesDoc.Type}{SalesDoc.Series}{SalesDoc.Number}".PadRight(8, '0').Substring(0, 8),
                DocumentModel = TMod.Item55,
                NFNumber = SalesDoc.Number.ToString(),
                Serie = SalesDoc.Series.ToString(),
                EmissionDate = SalesDoc.OsDate,
                DestId = GetDestinationId(),
                MunicipalCode = BrazilFiscalConfig.MunicipalCode.ToString(),
                PrintingType = TNFeInfNFeIdeTpImp.Item1,//Retrato
                AmbientType = EnumHelper.FromXmlValue<TAmb>(_nfeConfig.AmbientType),
                SoftwareVersion = Constant.ApplicationVersion,
                PresenceIndicator = TNFeInfNFeIdeIndPres.Item1,//Na Operação Presencial
                IssueType = TNFeInfNFeIdeTpEmis.Item1//Normal
            };

            FillNFePurpose(description);

            var nRefs = _relatedDocumentBuilder.GetNRef();
            // NFRef is assigned only for a non-empty list, so an empty result leaves the property
            // unset.
            if (nRefs != null && nRefs.Count > 0)
            {
                description.NFRef = nRefs;
            }

            return description;
        }

        /// <summary>
        /// A null from the base passes straight through. When Address is non-empty, the municipal
        /// code, neighborhood and CEP are all required, and the municipality must exist in its
        /// state's list.
        /// </summary>
        public override Receiver GetReceiver()
        {
            var receiver = base.GetReceiver();
            if (receiver == null)
            {
                return null;
            }

            receiver.indIEDest = EnumHelper.FromXmlValue<TNFeInfNFeDestIndIEDest>(SalesDoc.Entity.IdentificationNumberInd);

            if (!string.IsNullOrEmpty(SalesDoc.Entity.Address))
            {
                if (SalesDoc.Entity.MunicipalCode == 0)
                {
                    throw new BRFiscalDocumentException("Código de Munícipio do Cliente não indicado.");
                }

                // A missing or blank Neighborhood is rejected with the friendly message.
                if (string.IsNullOrWhiteSpace(SalesDoc.Entity.Neighborhood))
                {
                    throw new BRFiscalDocumentException("Bairro do Cliente não indicado.");
                }

                if (string.IsNullOrEmpty(SalesDoc.Entity.PostalCode))
                {
                    throw new BRFiscalDocumentException("CEP não indicado");
                }

                var postalCode = SalesDoc.Entity.PostalCode.GetDigitsFromString();
                // The state comes from the first two digits of the municipal code. It then selects
                // the list that the code must appear in, and that list supplies xMun.
                var uf = BrazilFiscalConfigBE.GetUf(int.Parse(SalesDoc.Entity.MunicipalCode.ToString().Substring(0, 2)));

                Tuple<int, string> tuple = BrazilFiscalConfigBE.MunicipalCodes(BrazilFiscalConfigBE.GetFederalUnionCode(uf)).FirstOrDefault(x => x.Item1 == SalesDoc.Entity.MunicipalCode) ?? throw new BRFiscalDocumentException("Município não encontrado.");

                receiver.Address = new TEndereco()
                {
                    xLgr = SalesDoc.Entity.Address.Replace("–", "-").Replace("\n", " ").Trim(), // remove long dash as it messes everything
                    nro = string.IsNullOrEmpty(SalesDoc.Entity.PortNumber) ? "0" : SalesDoc.Entity.PortNumber.Trim().GetAlphaNumeric(),//number
                    xBairro = SalesDoc.Entity.Neighborhood.Trim(),
                    cMun = SalesDoc.Entity.MunicipalCode.ToString(),
                    xMun = tuple.Item2.GetClearString(),
                    CEP = postalCode.PadLeft(8, '0'),
                    UF = uf
                };

                // Only the exact, case-sensitive value "BR" counts as domestic. Any other country
                // overwrites the municipality, UF and indIEDest set earlier with fixed foreign
                // values.
                if (SalesDoc.Entity.Country == "BR")
                {
                    receiver.Address.cPais = "1058";
                    receiver.Address.xPais = "Brasil";

                    if (!string.IsNullOrEmpty(SalesDoc.Entity.IdentificationNumber))
                    {
                        receiver.IE = SalesDoc.Entity.IdentificationNumber.Trim().GetAlphaNumeric();
                    }
                }
                else
                {
                    receiver.Address.cMun = "9999999";
                    receiver.Address.xMun = "EXTERIOR";
                    receiver.Address.UF = TUf.EX;
                    receiver.indIEDest = TNFeInfNFeDestIndIEDest.Item9;
                }

                // Only 10-character numbers are accepted. Phone1 wins, and MobilePhone1 is used
                // only when Phone1 did not qualify.
                if (!string.IsNullOrEmpty(SalesDoc.Entity.Phone1) && SalesDoc.Entity.Phone1.Length == 10) //mobile is not acceptable thus excluded
                {
                    receiver.Address.fone = SalesDoc.Entity.Phone1;
                }

                if (!string.IsNullOrEmpty(SalesDoc.Entity.MobilePhone1) && string.IsNullOrEmpty(receiver.Address.fone) && SalesDoc.Entity.MobilePhone1.Length == 10)
                {
                    receiver.Address.fone = SalesDoc.Entity.MobilePhone1;
                }
            }

            return receiver;
        }

        private TNFeInfNFeIdeIdDest GetDestinationId()
        {
            // A null GeneralCfop passes the default value. When no CFOP is found, the in-state
            // value Item1 is used.
            var cfop = CfopManager.Get(DFeIssueData.GeneralCfop ?? default);

            if (cfop == null)
            {
                return TNFeInfNFeIdeIdDest.Item1;
            }

            return cfop.Scope switch
            {
                CFOP.OperationScope.Interstate => TNFeInfNFeIdeIdDest.Item2,// interestadual
                CFOP.OperationScope.Abroad => TNFeInfNFeIdeIdDest.Item3,//destino externo
                _ => TNFeInfNFeIdeIdDest.Item1,//dentro do estado
            };
        }

        /// <summary>
        /// The flags are checked in order and the first true one wins, so a return of goods takes
        /// priority over a credit or debit note. The credit and debit cases read .Value from
        /// DFeIssueData, so that type must be set.
        /// </summary>
        private void FillNFePurpose(Description desc)
        {
            if (SalesDoc.IsReturnOfGoods)
            {
                desc.NFePurpose = TFinNFe.Item4;
                desc.OperationNature = "devolução";
                desc.NFType = TNFeInfNFeIdeTpNF.Item0;
            }
            else if (SalesDoc.IsCreditNoteEmission)
            {
                desc.NFePurpose = TFinNFe.Item5;
                desc.OperationNature = "nota de crédito";
                desc.NFType = TNFeInfNFeIdeTpNF.Item0;
                desc.CreditNoteType = EnumHelper.FromXmlValue<TTpNFCredito>(DFeIssueData.CreditNoteType.Value);
            }
            else if (SalesDoc.IsDebitNoteEmission)
            {
                desc.NFePurpose = TFinNFe.Item6;
                desc.OperationNature = "nota de débito";
                desc.NFType = TNFeInfNFeIdeTpNF.Item1;
                desc.DebitNoteType = EnumHelper.FromXmlValue<TTpNFDebito>(DFeIssueData.DebitNoteType.Value);
            }
            else
            {
                desc.NFePurpose = TFinNFe.Item1;
                desc.OperationNature = "venda";
                desc.NFType = TNFeInfNFeIdeTpNF.Item1;
            }
        }
    }
}
