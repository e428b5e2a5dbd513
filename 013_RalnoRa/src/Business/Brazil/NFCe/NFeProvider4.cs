/*
 * Turns one sales document into the blocks of a Brazilian NF-e version 4: identification, issuer,
 * receiver, item lines with ICMS, COFINS and PIS, totals, transport, payments, additional info and
 * the access key. Each Get method returns one block, and the caller places it on the shared
 * NFeDocument4. GetDetails adds every line's taxes and product values into private running totals,
 * and GetTotal reads them later, so details must be built before totals. GetIssuer reads the
 * municipal code from document.Info.Description, and GetAccessKey reads the description and issuer
 * from the document, so those blocks must already be set on it. The static helpers at the end pad
 * fields, produce hex strings and compute the access key's check digit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFCe
{
    using SalesSatBE = RalnoRa.Entities.Brazil.SAT.SalesSatBE;
    /// <summary>
    /// Holds running tax totals that nothing resets, so use one instance per document, and call
    /// GetDetails once before GetTotal.
    /// </summary>
    public class NFeProvider4
    {
        #region Private Fields
        /// <summary>
        /// Target document. It is read, not written, here: its ambient type, its description and
        /// its issuer.
        /// </summary>
        private NFeDocument4 document;
        /// <summary>
        /// Source sale. GetDetails can append a service-tax line to its Details list.
        /// </summary>
        private SalesDocument salesDoc;
        /// <summary>
        /// Fiscal settings captured from the global config when the instance is built. They give
        /// UF, municipal code and the issuer's address and identifiers.
        /// </summary>
        private BrazilFiscalConfigBE fiscalConfig;
        /// <summary>
        /// NF-e settings captured from the global config. Only AmbientType is read: it sets the
        /// description's ambient and whether the first item's name is replaced.
        /// </summary>
        private NFeConfigBE config;

        /// <summary>
        /// Running totals filled while GetDetails walks the lines and read by GetTotal. Each starts
        /// at zero and only ever grows.
        /// </summary>
        private decimal _totalICMS;
        private decimal _totalICMSDeson;
        private decimal _totalVBC;
        private decimal _totalFCPST;
        private decimal _totalFCPSTRet;
        private decimal _totalICMSST;
        private decimal _totalVBCST;
        private decimal _totalPIS;
        private decimal _totalCOFINS;
        private decimal _totalFCP;
        /// <summary>
        /// Sum of each included line's Total; GetTotal uses it for vProd and for vNF.
        /// </summary>
        private decimal _totalProd;

        /// <summary>
        /// Computes the ICMS group for each line; SumIcmsDetailsTotals adds its amounts into the
        /// ICMS totals.
        /// </summary>
        private readonly NFeIcmsDetailsProvider _icmsDetailsProvider = new NFeIcmsDetailsProvider();
        #endregion

        #region Constructor

        /// <summary>
        /// Later changes to GlobalNfeConfig or GlobalBrazilFiscalConfig do not reach an instance
        /// that already exists, because both are read here once.
        /// </summary>
        public NFeProvider4(NFeDocument4 document, SalesDocument salesDoc)
        {
            this.document = document;
            config = GlobalVars.GlobalNfeConfig;
            fiscalConfig = GlobalVars.GlobalBrazilFiscalConfig;
            this.salesDoc = salesDoc;
        }
        #endregion


        #region Document Methods
        /// <summary>
        /// Builds the ide block. forcedCFOP only decides DestId here. Access keys of related NFC-e
        /// and SAT documents become NFRef entries.
        /// </summary>
        public Description GetDescription(int forcedCFOP)
        {
            Description description = new Description();

            description.UFCode = (TCodUfIBGE)fiscalConfig.UFCode;
            // Joins type, series and number, pads on the right with zeros to eight characters,
            // then cuts to eight. Type 1, series 2, number 345 give "12345", then "12345000". A
            // longer join keeps only its first eight characters.
            description.NFCode = (salesDoc.Type.ToString() + salesDoc.Series + salesDoc.Number).PadRight(8, '0').Substring(0, 8);

            // An "NC" invoice type switches purpose, nature text and NFType to the return values.
            // Every other type, and a missing TypeEntity, uses the sale values.
            if (salesDoc.TypeEntity != null && salesDoc.TypeEntity.InvoiceType == "NC")
            {
                description.NFePurpose = TFinNFe.Item4;
                description.OperationNature = "devolução";
                description.NFType = TNFeInfNFeIdeTpNF.Item0;
            }
            else
            {
                description.NFePurpose = TFinNFe.Item1;
                description.OperationNature = "venda";
                description.NFType = TNFeInfNFeIdeTpNF.Item1;
            }
            // The model is always Item55, whatever the sale type.
            description.DocumentModel = TMod.Item55;
            description.NFNumber = salesDoc.Number.ToString();
            description.Serie = salesDoc.Series.ToString();
            description.EmissionDate = salesDoc.OsDate;

            // Only a forced CFOP from 6000 to 6999 picks DestId Item2. For example, 6102 gives
            // Item2, while 5102 or 0 gives Item1.
            if (forcedCFOP >= 6000 && forcedCFOP < 7000)
                description.DestId = TNFeInfNFeIdeIdDest.Item2;
            else
                description.DestId = TNFeInfNFeIdeIdDest.Item1;

            description.MunicipalCode = fiscalConfig.MunicipalCode.ToString();
            description.PrintingType = TNFeInfNFeIdeTpImp.Item1;
            description.AmbientType = (TAmb)config.AmbientType;
            description.SoftwareVersion = Constant.ApplicationVersion;
            description.PresenceIndicator = TNFeInfNFeIdeIndPres.Item1;
            description.IssueType = TNFeInfNFeIdeTpEmis.Item1;

            // Related keys are gathered in a fixed order: stored NFC-e relations, NFC-e records of
            // globally related documents, stored SAT relations, then SAT records of globally
            // related documents.
            DocumentsRelationsProvider relatedDocumentsProvider = new DocumentsRelationsProvider();
            List<string> relatedNFCeDocumentsAccessKey = relatedDocumentsProvider.GetRelatedNFCeDocumentsAccessKey(salesDoc.Number, salesDoc.Series, salesDoc.Type);
            if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0)
            {
                foreach (var doc in GlobalVars.GlobalListDocRelations)
                {
                    // For each globally related document, only the last NFC-e record in the
                    // returned list adds its key. A document with no records adds nothing.
                    List<SalesNFCeBE> nfces = SalesNFCeBO.GetInstance().Get(doc.Guid);
                    if (nfces != null && nfces.Count > 0)
                    {
                        SalesNFCeBE nfce = SalesNFCeBO.GetInstance().Get(doc.Guid)[nfces.Count - 1];
                        relatedNFCeDocumentsAccessKey.Add(nfce.AccessKey);
                    }
                }
            }

            // SAT keys are appended to the same list, so NFC-e and SAT references end up in one
            // NFRef list.
            relatedNFCeDocumentsAccessKey.AddRange(relatedDocumentsProvider.GetRelatedSATDocumentsAccessKey(salesDoc.Number, salesDoc.Series, salesDoc.Type));
            if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0)
            {
                foreach (var doc in GlobalVars.GlobalListDocRelations)
                {
                    SalesSatProvider provider = new SalesSatProvider();
                    // Each related document with a SAT record adds one key. A null result is
                    // skipped.
                    SalesSatBE sat = provider.Get(doc.Guid);
                    if (sat != null)
                    {
                        relatedNFCeDocumentsAccessKey.Add(sat.AccessKey);
                    }
                }
            }

            if (relatedNFCeDocumentsAccessKey != null)
            {
                List<TNFeInfNFeIdeNFref> nFRef = new List<TNFeInfNFeIdeNFref>();
                // Every key becomes a refNFe entry after each "CFe" text is removed. A key that
                // starts "CFe" followed by digits keeps only the digits.
                foreach (var docAccessKey in relatedNFCeDocumentsAccessKey)
                {
                    TNFeInfNFeIdeNFref referencedKey = new TNFeInfNFeIdeNFref
                    {
                        Item = docAccessKey.Replace("CFe", ""),
                        ItemElementName = ItemChoiceType1.refNFe
                    };
                    nFRef.Add(referencedKey);
                }
                // NFRef stays unset when no keys were found, rather than becoming an empty list.
                if (nFRef.Count > 0)
                {
                    description.NFRef = nFRef;
                }
            }
            return description;
        }

        /// <summary>
        /// Builds the emit block from the fiscal settings and from the client names on SolroMex. It
        /// reads the municipal code from the document's description, so that must be set first.
        /// </summary>
        public Issuer GetIssuer()
        {
            Issuer issuer = new Issuer();

            issuer.Item = fiscalConfig.CPFOrCNPJ;
            // En dashes in the names become plain hyphens and edges are trimmed. Other characters
            // pass through unchanged.
            issuer.xNome = SolroMex.ClientFiscalName.Replace("–", "-").Trim();
            issuer.xFant = SolroMex.ClientComercialName.Replace("–", "-").Trim();

            issuer.Address = new TEnderEmi();

            issuer.Address.xLgr = fiscalConfig.XLgr.Replace("–", "-").Replace("\n", " ").Trim();
            // The number, CEP, phone and IE lose dots, slashes and hyphens, so "01.310-100"
            // becomes "01310100".
            issuer.Address.nro = fiscalConfig.Nro.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
            // An empty complement or phone is set to null rather than an empty string.
            issuer.Address.xCpl = string.IsNullOrEmpty(fiscalConfig.XCpl) ? null : fiscalConfig.XCpl.Trim();
            issuer.Address.xBairro = fiscalConfig.XBairro.Trim();
            issuer.Address.cMun = document.Info.Description.MunicipalCode;
            issuer.Address.xMun = StringUtils.GetClearString(fiscalConfig.XMun.Trim());
            // Federal-unit and country values come from the configured UF code and fixed Brazil
            // values, not from the address text.
            issuer.Address.UF = BrazilFiscalConfigBE.GetUfEmi(fiscalConfig.UFCode);
            issuer.Address.CEP = fiscalConfig.CEP.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
            issuer.Address.cPais = TEnderEmiCPais.Item1058;
            issuer.Address.xPais = TEnderEmiXPais.Brasil;
            issuer.Address.fone = string.IsNullOrEmpty(fiscalConfig.Fone) ? null : fiscalConfig.Fone.Trim().Replace(".", "").Replace("/", "").Replace("-", "");

            issuer.IE = fiscalConfig.IE.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
            issuer.IEST = null;
            issuer.CRT = fiscalConfig.CodigoRegimeTributario;

            // An identifier of exactly eleven characters is marked as CPF, any other length as
            // CNPJ. No digit check happens here.
            if (issuer.Item.Length == 11)
                issuer.ItemElementName = ItemChoiceType2.CPF;
            else
                issuer.ItemElementName = ItemChoiceType2.CNPJ;

            return issuer;
        }

        /// <summary>
        /// Builds the dest block. The caller must accept a null result: a Vat of "999999990"
        /// together with KeyId "0" returns null before anything else is read.
        /// </summary>
        public Receiver GetReceiver()
        {
            //NFe Rules
            if (salesDoc.Entity.Vat.Equals("999999990") && salesDoc.Entity.KeyId.Equals("0"))
                return null;

            Receiver receiver = new Receiver();

            // Dots, slashes, hyphens and backslashes are removed before the length test, so
            // "123.456.789-09" becomes eleven digits and is marked CPF.
            var vat = salesDoc.Entity.Vat.Trim().Replace(".", "").Replace("/", "").Replace("-", "").Replace("\\", "");

            receiver.ItemElementName = vat.Length == 11 ? ItemChoiceType3.CPF : ItemChoiceType3.CNPJ;
            receiver.Item = vat;

            // When the document's ambient is Item2, xNome gets a fixed text and the customer's
            // name is not used. Otherwise an empty name becomes null.
            if (document.AmbientType == TAmb.Item2)
            {
                receiver.xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
            }
            else
            {
                receiver.xNome = string.IsNullOrEmpty(salesDoc.Entity.Name) ? null : StringUtils.GetClearString(salesDoc.Entity.Name.Trim(), false);
            }

            // The entity's indicator number is cast straight to the schema enum with no range
            // check.
            receiver.indIEDest = (TNFeInfNFeDestIndIEDest)salesDoc.Entity.IdentificationNumberInd;

            // The address, municipal and phone fields are built only when the customer has an
            // address. Without one, the receiver has no Address at all.
            if (!string.IsNullOrEmpty(salesDoc.Entity.Address))
            {
                // A zero municipal code stops the build here, before the first-two-digits parse
                // below could fail on "0".
                if (salesDoc.Entity.MunicipalCode == 0)
                    throw new Exception("Código de Munícipio do Cliente não indicado.");

                // The UF comes from the municipal code's first two digits, so 3550308 gives
                // GetUf(35). A code with fewer than two digits cannot reach this point after the
                // zero check.
                TUf tUf = BrazilFiscalConfigBE.GetUf(int.Parse(salesDoc.Entity.MunicipalCode.ToString().Substring(0, 2)));

                receiver.Address = new TEndereco();

                receiver.Address.xLgr = salesDoc.Entity.Address.Replace("–", "-").Replace("\n", " ").Trim();
                // A missing door number is written as "0", so nro is never empty.
                receiver.Address.nro = string.IsNullOrEmpty(salesDoc.Entity.PortNumber) ? "0" : salesDoc.Entity.PortNumber.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
                // The neighbourhood is taken from the entity's City and must not be empty, or the
                // exception below is thrown.
                receiver.Address.xBairro = salesDoc.Entity.City.Trim();
                receiver.Address.cMun = salesDoc.Entity.MunicipalCode.ToString();

                if (receiver.Address.cMun == "0")
                    throw new Exception("Código de Munícipio do Cliente não indicado.");

                if (string.IsNullOrEmpty(receiver.Address.xBairro))
                    throw new Exception("Bairro do Cliente não indicado.");

                // The municipality name comes from the list for the derived UF, matched on the
                // full code. A code missing from that list throws.
                var municipio = BrazilFiscalConfigBE.MunicipalCodes(BrazilFiscalConfigBE.GetFederalUnionCode(tUf)).FirstOrDefault(x => x.Item1 == salesDoc.Entity.MunicipalCode);
                if (municipio == null)
                    throw new Exception("Nome do município não encontrado.");
                receiver.Address.xMun = StringUtils.GetClearString(municipio.Item2);

                // The CEP is set only when present, and its dots, slashes and hyphens are removed.
                if (!string.IsNullOrEmpty(salesDoc.Entity.PostalCode))
                    receiver.Address.CEP = salesDoc.Entity.PostalCode.Replace("-", "").Trim().Replace(".", "").Replace("/", "").Replace("-", "");
                receiver.Address.UF = tUf;

                // Only Country "BR" gets Brazil's country code and an IE. Any other value,
                // including null, takes the foreign branch.
                if (salesDoc.Entity.Country == "BR")
                {
                    receiver.Address.cPais = "1058";
                    receiver.Address.xPais = "Brasil";

                    if (!string.IsNullOrEmpty(salesDoc.Entity.IdentificationNumber))
                        receiver.IE = salesDoc.Entity.IdentificationNumber.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
                }
                else
                {
                    // Foreign customers have the municipal code, name and UF set above overwritten
                    // with the exterior values, and indIEDest forced to Item9.
                    receiver.Address.cMun = "9999999";
                    receiver.Address.xMun = "EXTERIOR";
                    receiver.Address.UF = TUf.EX;
                    receiver.indIEDest = TNFeInfNFeDestIndIEDest.Item9;
                }

                // A phone is kept only when it has exactly ten characters. A mobile number is used
                // only when no landline was kept and it also has ten characters.
                if (!string.IsNullOrEmpty(salesDoc.Entity.Phone1) && salesDoc.Entity.Phone1.Length == 10)
                    receiver.Address.fone = salesDoc.Entity.Phone1;

                // Adicionar o telemovel se não tem fixo e se o celular é válido.

                if (!string.IsNullOrEmpty(salesDoc.Entity.MobilePhone1) && string.IsNullOrEmpty(receiver.Address.fone) && salesDoc.Entity.MobilePhone1.Length == 10)
                    receiver.Address.fone = salesDoc.Entity.MobilePhone1;
            }

            // The email is attached whether or not an address block was built.
            if (!string.IsNullOrEmpty(salesDoc.Entity.ContactEmail))
                receiver.Email = salesDoc.Entity.ContactEmail;

            return receiver;
        }

        /// <summary>
        /// Ensures the sale has a line for item "9003" carrying TotalServiceTax. It returns at once
        /// if such a line exists, and throws if the item is not in the global list.
        /// </summary>
        public void CreateServiceTaxDetail()
        {
            if (salesDoc.Details.FirstOrDefault(x => x.ItemKeyId == "9003") != null)
                return;

            ItemBE serviceTax = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9003");
            if (serviceTax != null)
            {
                //Copiar a partir de um detalhe existente, porque já contém as definições pretendidas.
                salesDoc.Details.Add(new SalesDocumentDetailManager().CreateItemDetailBasedOnItem(salesDoc.Details[0], serviceTax, salesDoc.TotalServiceTax));
                return;
            }

            throw new Exception("Deverá configurar as informações fiscais para o artigo de taxa de serviço (9003)");
        }

        /// <summary>
        /// Builds one det element per sale line, up to 990, and adds to the running totals as it
        /// goes. forcedCFOP, when not zero, replaces every item's own CFOP.
        /// </summary>
        public List<Detail> GetDetails(int forcedCFOP)
        {
            List<Detail> details = new List<Detail>();

            Detail detail = null;
            SalesDocumentDetail entityDetail = null;

            // The service-tax line is added before the loop, so it is processed like any other
            // line.
            if (salesDoc.TotalServiceTax > 0)
                CreateServiceTaxDetail();

            // Lines beyond position 990 are ignored silently.
            for (int i = 0; i < salesDoc.Details.Count && i < 990; i++) //NFCe Rules -> 990 Details!
            {
                detail = new Detail();
                entityDetail = salesDoc.Details[i];

                // Shipping-cost lines are skipped here; GetTransportation handles them. nItem
                // comes from the list position, so a skipped line leaves a gap in the numbering.
                if (entityDetail.Item.ItemType == (int)ItemType.ShipmentCosts)
                    continue;

                // Tax settings are taken in order from the line's item, then the provider, then
                // ItemTaxesBrazil.FromItem. Whatever is found is stored on the item, so later
                // calls reuse it.
                if (entityDetail.Item.TaxesBrazil == null)
                    entityDetail.Item.TaxesBrazil = new ItemTaxesBrazilProvider().Get(entityDetail.ItemKeyId);

                if (entityDetail.Item.TaxesBrazil == null)
                    entityDetail.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(entityDetail.Item);

                if (entityDetail.Item.TaxesBrazil == null)
                {
                    throw new Exception("O artigo " + entityDetail.ItemKeyId + " não está devidamente configurado. Por favor verifique!");
                }

                // A zero ICMS, COFINS or PIS code stops the whole build with an exception naming
                // the item key.
                if (entityDetail.Item.TaxesBrazil.IcmsCode == 0)
                {
                    throw new Exception("O artigo " + entityDetail.ItemKeyId + " não tem o ICMS configurado. Por favor verifique!");
                }

                if (entityDetail.Item.TaxesBrazil.CofinsOutCode == 0)
                    throw new Exception("O artigo " + entityDetail.ItemKeyId + " não tem o COFINS configurado. Por favor verifique!");

                if (entityDetail.Item.TaxesBrazil.PisOutCode == 0)
                    throw new Exception("O artigo " + entityDetail.ItemKeyId + " não tem o PIS configurado. Por favor verifique!");

                detail.nItem = (i + 1).ToString();

                detail.Product = new TNFeInfNFeDetProd();
                detail.Product.cProd = entityDetail.ItemKeyId.Trim();
                // Both cEAN and cEANTrib are always "SEM GTIN"; any barcode stored on the item is
                // not used.
                detail.Product.cEAN = "SEM GTIN";

                // In ambient 2 only the first line's name is replaced by the fixed homologation
                // text. The other lines keep their descriptions.
                if (config.AmbientType == 2 && i == 0)
                {
                    detail.Product.xProd = "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                }
                else
                {
                    detail.Product.xProd = entityDetail.Item.Description.Trim().Replace("\n", "");
                }


                // The NCM is padded on the left to eight digits, so 1012100 becomes "01012100",
                // and a zero code gives "00000000".
                if (entityDetail.Item.NcmCode == 0)
                {
                    detail.Product.NCM = "00000000";
                }
                else
                {
                    detail.Product.NCM = entityDetail.Item.NcmCode.ToString().PadLeft(8, '0');
                }


                if (forcedCFOP != 0)
                {
                    detail.Product.CFOP = forcedCFOP.ToString();
                }
                else
                {
                    detail.Product.CFOP = entityDetail.Item.Cfop.ToString();
                }

                // The unit is the first six characters of the unit description, or "uni" when the
                // item has no unit.
                detail.Product.uCom = entityDetail.Item.ItemUnit != null ? entityDetail.Item.ItemUnit.Description.Substring(0, entityDetail.Item.ItemUnit.Description.Length <= 6 ? entityDetail.Item.ItemUnit.Description.Length : 6) : "uni";

                // The CEST is padded on the left to seven digits and is written only when the code
                // is positive.
                if (entityDetail.Item.TaxesBrazil.CestCode > 0)
                {
                    detail.Product.CEST = entityDetail.Item.TaxesBrazil.CestCode.ToString().PadLeft(7, '0');
                }

                // The benefit code is left out when it is empty or "0".
                if (!string.IsNullOrEmpty(entityDetail.Item.TaxesBrazil.BenefCode) && entityDetail.Item.TaxesBrazil.BenefCode != "0")
                    detail.Product.cBenef = entityDetail.Item.TaxesBrazil.BenefCode;

                // Numbers are formatted with the current culture and then any comma is replaced by
                // a dot, so a pt-BR "2,50" becomes "2.50".
                detail.Product.qCom = entityDetail.Quantity.ToString("0.00##").Replace(",", ".");
                // The unit price is Total divided by Quantity with up to ten decimals; for example
                // 10 / 3 gives "3.3333333333". A zero Quantity throws DivideByZeroException.
                detail.Product.vUnCom = (entityDetail.Total / entityDetail.Quantity).ToString("0.00########").Replace(",", ".");
                detail.Product.vProd = entityDetail.Total.ToString("0.00").Replace(",", ".");

                // The taxable unit, quantity and price fields repeat the commercial ones.
                detail.Product.cEANTrib = detail.Product.cEAN;
                detail.Product.uTrib = detail.Product.uCom;
                detail.Product.qTrib = detail.Product.qCom;
                detail.Product.vUnTrib = detail.Product.vUnCom;
                detail.Product.indTot = TNFeInfNFeDetProdIndTot.Item1;

                // The line's share of the header discount becomes vDesc. A zero share leaves vDesc
                // null.
                detail.Product.vDesc = entityDetail.HeaderDiscountAmount == 0 ? null : entityDetail.HeaderDiscountAmount.ToString("0.00").Replace(",", ".");

                // vProd sums Total, while the tax bases below use TotalAmount.
                _totalProd += entityDetail.Total;

                //ICMS
                detail.Tax = new TNFeInfNFeDetImposto();
                // Items has one slot, which is filled with the ICMS group.
                detail.Tax.Items = new object[1];

                var entityDetailAmount = entityDetail.TotalAmount;
                // The amount is passed by ref, and the value the ICMS call leaves in it becomes
                // the base for COFINS and PIS below.
                var icmsDetails = _icmsDetailsProvider.GetICMSDetails(entityDetail, ref entityDetailAmount);

                detail.Tax.Items[0] = icmsDetails.NFeInfNFeDetImpostoICMS;

                SumIcmsDetailsTotals(icmsDetails);

                //COFINS
                FiscalTaxesBrazilBE cofins = new FiscalTaxesBrazilProvider().Get(entityDetail.Item.TaxesBrazil.CofinsOutCode);
                // An unknown COFINS code becomes -1, which matches no case, so the line gets no
                // COFINS group.
                int cofinsOutCodeGlobalIndex = cofins != null ? cofins.Code : -1;

                // Codes 1 and 2 produce a rate-based group, code 3 a quantity group, codes 4 to 9
                // a no-tax group, and the listed codes from 49 up a generic group. Any other value
                // leaves COFINS unset.
                switch (cofinsOutCodeGlobalIndex)
                {
                    case 1://CST 01
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        TNFeInfNFeDetImpostoCOFINSCOFINSAliq cofinsAliq = new TNFeInfNFeDetImpostoCOFINSCOFINSAliq();
                        cofinsAliq.CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item01;
                        cofinsAliq.vBC = entityDetailAmount.ToString("0.00").Replace(",", ".");
                        cofinsAliq.pCOFINS = entityDetail.Item.CofinsOutTax.ToString("0.00").Replace(",", ".");
                        // The tax is base times rate over 100, rounded to two places with halves
                        // away from zero. A base of 100.00 at rate 7.6 gives 7.60, and 0.005
                        // rounds to 0.01. The same rounded value goes into the total.
                        cofinsAliq.vCOFINS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                        _totalCOFINS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero);

                        detail.Tax.COFINS.Item = cofinsAliq;
                        break;

                    case 2://CST 02
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsAliq = new TNFeInfNFeDetImpostoCOFINSCOFINSAliq();
                        cofinsAliq.CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item02;
                        cofinsAliq.vBC = entityDetailAmount.ToString("0.00").Replace(",", ".");
                        cofinsAliq.pCOFINS = entityDetail.Item.CofinsOutTax.ToString("0.00").Replace(",", ".");
                        cofinsAliq.vCOFINS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                        _totalCOFINS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero);

                        detail.Tax.COFINS.Item = cofinsAliq;
                        break;

                    case 3://CST 03
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        TNFeInfNFeDetImpostoCOFINSCOFINSQtde cofinsQtde = new TNFeInfNFeDetImpostoCOFINSCOFINSQtde();
                        cofinsQtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSQtdeCST.Item03;
                        // The quantity group writes the quantity and the item's COFINS rate, but
                        // the tax value is still base times rate over 100, as in the rate-based
                        // cases.
                        cofinsQtde.qBCProd = entityDetail.Quantity.ToString("0.00").Replace(",", ".");
                        cofinsQtde.vAliqProd = entityDetail.Item.CofinsOutTax.ToString("0.00").Replace(",", ".");
                        cofinsQtde.vCOFINS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                        _totalCOFINS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero);

                        detail.Tax.COFINS.Item = cofinsQtde;
                        break;

                    case 4://CST 04
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        // The no-tax CSTs write only the CST, with no base, rate or value, and add
                        // nothing to the COFINS total.
                        TNFeInfNFeDetImpostoCOFINSCOFINSNT cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item04;

                        detail.Tax.COFINS.Item = cofinsNT;

                        break;

                    case 5://CST 05
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item05;

                        detail.Tax.COFINS.Item = cofinsNT;
                        break;

                    case 6://CST 06
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item06;

                        detail.Tax.COFINS.Item = cofinsNT;

                        break;

                    case 7://CST 07
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item07;

                        detail.Tax.COFINS.Item = cofinsNT;
                        break;

                    case 8://CST 08
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item08;

                        detail.Tax.COFINS.Item = cofinsNT;
                        break;

                    case 9://CST 09
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();

                        cofinsNT = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                        cofinsNT.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item09;

                        detail.Tax.COFINS.Item = cofinsNT;
                        break;
                    // These codes leave the line without a COFINS group and add nothing to the
                    // total.
                    case 57:
                    case 58:
                    case 59:
                    case 68:
                    case 69:
                        //Technically these values shouldn't be here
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
                        // The inner switch maps each code to the CST member with the same digits.
                        // Its default case is reached for no value, because the outer cases admit
                        // only the listed codes.
                        TNFeInfNFeDetImpostoCOFINSCOFINSOutr cofinsOut = new TNFeInfNFeDetImpostoCOFINSCOFINSOutr();
                        switch (cofinsOutCodeGlobalIndex)
                        {
                            case 49:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item49;
                                break;

                            case 50:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item50;
                                break;
                            case 51:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item51;
                                break;
                            case 52:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item52;
                                break;
                            case 53:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item53;
                                break;
                            case 54:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item54;
                                break;
                            case 55:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item55;
                                break;
                            case 56:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item56;
                                break;
                            case 60:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item60;
                                break;
                            case 61:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item61;
                                break;
                            case 62:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item62;
                                break;
                            case 63:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item63;
                                break;
                            case 64:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item64;
                                break;
                            case 65:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item65;
                                break;
                            case 66:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item66;
                                break;
                            case 67:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item67;
                                break;
                            case 70:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item70;
                                break;
                            case 71:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item71;
                                break;
                            case 72:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item72;
                                break;
                            case 73:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item73;
                                break;
                            case 74:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item74;
                                break;
                            case 75:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item75;
                                break;
                            case 98:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item98;
                                break;
                            case 99:
                                cofinsOut.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item99;
                                break;
                            case 57:
                            case 58:
                            case 59:
                            case 68:
                            case 69:
                            default:
                                //Technically these values should't be here
                                break;
                        }

                        // ItemsElementName and Items are parallel arrays: the first name labels
                        // the first value. Changing one means changing the other in the same
                        // order.
                        cofinsOut.ItemsElementName = new ItemsChoiceType3[] { ItemsChoiceType3.vBC, ItemsChoiceType3.pCOFINS };
                        cofinsOut.Items = new string[] { entityDetailAmount.ToString("0.00").Replace(",", "."), entityDetail.Item.CofinsOutTax.ToString("0.00").Replace(",", ".") };

                        cofinsOut.vCOFINS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                        _totalCOFINS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.CofinsOutTax / 100), 2, MidpointRounding.AwayFromZero);

                        // The COFINS wrapper is created after the inner group is filled, so it
                        // holds the finished group.
                        detail.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                        detail.Tax.COFINS.Item = cofinsOut;
                        break;
                }

                //PIS
                FiscalTaxesBrazilBE pis = new FiscalTaxesBrazilProvider().Get(entityDetail.Item.TaxesBrazil.PisOutCode);

                // The PIS code is mapped the same way as COFINS. The -1 check is explicit here,
                // but the result is the same: no PIS group.
                int pisOutCodeGlobalIndex = pis != null ? pis.Code : -1;

                if (pisOutCodeGlobalIndex != -1)
                {
                    switch (pisOutCodeGlobalIndex)
                    {
                        // These codes leave PIS unset for the line and add nothing to the PIS
                        // total.
                        case 57:
                        case 58:
                        case 59:
                        case 68:
                        case 69:
                            //IS NOT ONE OF THE VALUES THAT CAN BE HERE
                            break;
                        // The PIS cases mirror the COFINS cases, using PisOutTax as the rate on
                        // the same ref-adjusted base.
                        case 1:
                            TNFeInfNFeDetImpostoPISPISAliq pisAliq = new TNFeInfNFeDetImpostoPISPISAliq();
                            pisAliq.CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item01;
                            pisAliq.vBC = entityDetailAmount.ToString("0.00").Replace(",", ".");
                            pisAliq.pPIS = entityDetail.Item.PisOutTax.ToString("0.00").Replace(",", ".");
                            pisAliq.vPIS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                            _totalPIS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisAliq;

                            break;
                        case 2:
                            pisAliq = new TNFeInfNFeDetImpostoPISPISAliq();
                            pisAliq.CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item02;
                            pisAliq.vBC = entityDetailAmount.ToString("0.00").Replace(",", ".");
                            pisAliq.pPIS = entityDetail.Item.PisOutTax.ToString("0.00").Replace(",", ".");
                            pisAliq.vPIS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                            _totalPIS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisAliq;

                            break;
                        case 3:
                            TNFeInfNFeDetImpostoPISPISQtde pisQtde = new TNFeInfNFeDetImpostoPISPISQtde();
                            pisQtde.CST = TNFeInfNFeDetImpostoPISPISQtdeCST.Item03;
                            pisQtde.qBCProd = entityDetail.Quantity.ToString("0.00").Replace(",", ".");
                            pisQtde.vAliqProd = entityDetail.Item.PisOutTax.ToString("0.00").Replace(",", ".");
                            pisQtde.vPIS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                            _totalPIS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisQtde;

                            break;
                        case 4:
                            TNFeInfNFeDetImpostoPISPISNT pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item04;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;

                            break;
                        case 5:
                            pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item05;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;
                            break;
                        case 6:
                            pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item06;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;

                            break;
                        case 7:
                            pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item07;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;
                            break;
                        case 8:
                            pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item08;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;
                            break;
                        case 9:
                            pisNT = new TNFeInfNFeDetImpostoPISPISNT();
                            pisNT.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item09;

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisNT;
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
                            // The generic group gets the code's CST plus base and rate as parallel
                            // arrays, and the line's tax is added to the PIS total.
                            TNFeInfNFeDetImpostoPISPISOutr pisOut = new TNFeInfNFeDetImpostoPISPISOutr();

                            switch (pisOutCodeGlobalIndex)
                            {
                                case 49:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item49;
                                    break;
                                case 50:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item50;
                                    break;
                                case 51:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item51;
                                    break;
                                case 52:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item52;
                                    break;
                                case 53:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item53;
                                    break;
                                case 54:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item54;
                                    break;
                                case 55:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item55;
                                    break;
                                case 56:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item56;
                                    break;
                                case 60:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item60;
                                    break;
                                case 61:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item61;
                                    break;
                                case 62:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item62;
                                    break;
                                case 63:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item63;
                                    break;
                                case 64:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item64;
                                    break;
                                case 65:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item65;
                                    break;
                                case 66:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item66;
                                    break;
                                case 67:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item67;
                                    break;
                                case 70:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item70;
                                    break;
                                case 71:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item71;
                                    break;
                                case 72:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item72;
                                    break;
                                case 73:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item73;
                                    break;
                                case 74:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item74;
                                    break;
                                case 75:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item75;
                                    break;
                                case 98:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item98;
                                    break;
                                case 99:
                                    pisOut.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item99;
                                    break;
                                case 57:
                                case 58:
                                case 59:
                                case 68:
                                case 69:
                                default:
                                    //Not supposed to be able to choose this
                                    break;
                            }

                            pisOut.ItemsElementName = new ItemsChoiceType1[] { ItemsChoiceType1.vBC, ItemsChoiceType1.pPIS };
                            pisOut.Items = new string[] { entityDetailAmount.ToString("0.00").Replace(",", "."), entityDetail.Item.PisOutTax.ToString("0.00").Replace(",", ".") };

                            pisOut.vPIS = Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                            _totalPIS += Math.Round(entityDetailAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero);

                            detail.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                            detail.Tax.PIS.Item = pisOut;
                            break;
                    }
                }

                // For an "NC" invoice every line gets a devolution block with pDevol "1.00". Its
                // vIPIDevol is TotalAmount times the item's PisOutTax over 100, rounded like the
                // other taxes.
                if (salesDoc.TypeEntity != null && salesDoc.TypeEntity.InvoiceType == "NC")
                {
                    detail.ReturnTax = new TNFeInfNFeDetImpostoDevol()
                    {
                        pDevol = "1.00",
                        IPI = new TNFeInfNFeDetImpostoDevolIPI()
                        {
                            vIPIDevol = Math.Round(entityDetail.TotalAmount * ((decimal)entityDetail.Item.PisOutTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".")
                        }
                    };
                }

                // A line is added only after all three tax groups are built, so an exception
                // earlier in the loop discards the whole list.
                details.Add(detail);
            }
            return details;
        }

        /// <summary>
        /// Adds one line's ICMS amounts into the matching running totals. The ICMS provider sets
        /// the amounts, including zeros for groups that do not apply.
        /// </summary>
        private void SumIcmsDetailsTotals(NFeIcmsDetailsProvider.IcmsDetails icmsDetails)
        {
            _totalICMS += icmsDetails.ICMS;
            _totalICMSDeson += icmsDetails.ICMSDeson;
            _totalVBC += icmsDetails.VBC;
            _totalFCPST += icmsDetails.FCPST;
            _totalFCPSTRet += icmsDetails.FCPSTRet;
            _totalICMSST += icmsDetails.ICMSST;
            _totalVBCST += icmsDetails.VBCST;
            _totalFCP += icmsDetails.FCP;
        }

        /// <summary>
        /// Builds ICMSTot from the running totals, so it reflects only details built earlier by
        /// this instance. Freight, insurance, II, IPI and the destination-state fields are always
        /// "0.00".
        /// </summary>
        public TNFeInfNFeTotal GetTotal()
        {
            TNFeInfNFeTotal total = new TNFeInfNFeTotal();

            total.ICMSTot = new TNFeInfNFeTotalICMSTot();
            // Zero totals give "0.00", and other values use the same comma-to-dot formatting as
            // the lines.
            total.ICMSTot.vBC = _totalVBC == 0 ? "0.00" : _totalVBC.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vICMS = _totalICMS == 0 ? "0.00" : _totalICMS.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vICMSDeson = _totalICMSDeson == 0 ? "0.00" : _totalICMSDeson.ToString("0.00").Replace(",", ".");

            total.ICMSTot.vFCPUFDest = "0.00";
            total.ICMSTot.vICMSUFDest = "0.00";
            total.ICMSTot.vICMSUFRemet = "0.00";

            total.ICMSTot.vFCP = _totalFCP == 0 ? "0.00" : _totalFCP.ToString("0.00").Replace(",", ".");

            total.ICMSTot.vBCST = _totalVBCST == 0 ? "0.00" : _totalVBCST.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vST = _totalICMSST == 0 ? "0.00" : _totalICMSST.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vFCPST = _totalFCPST == 0 ? "0.00" : _totalFCPST.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vFCPSTRet = _totalFCPSTRet == 0 ? "0.00" : _totalFCPSTRet.ToString("0.00").Replace(",", ".");

            total.ICMSTot.vProd = _totalProd == 0 ? "0.00" : _totalProd.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vFrete = "0.00";
            total.ICMSTot.vSeg = "0.00";
            // The discount total comes from the sale header, not from the per-line vDesc values.
            total.ICMSTot.vDesc = salesDoc.HeaderDiscountAmount == 0 ? "0.00" : salesDoc.HeaderDiscountAmount.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vII = "0.00";
            total.ICMSTot.vIPI = "0.00";
            total.ICMSTot.vIPIDevol = "0.00";

            total.ICMSTot.vPIS = _totalPIS == 0 ? "0.00" : _totalPIS.ToString("0.00").Replace(",", ".");
            // vCOFINS has no zero shortcut, but formatting zero gives "0.00" anyway.
            total.ICMSTot.vCOFINS = _totalCOFINS.ToString("0.00").Replace(",", ".");
            total.ICMSTot.vOutro = "0.00";

            // Writes vProd, vDesc, vOutro and later vNF to the console as the total is built.
            Console.WriteLine($"VProd: {total.ICMSTot.vProd}");
            Console.WriteLine($"VDesc: {total.ICMSTot.vDesc}");
            Console.WriteLine($"VOutro: {total.ICMSTot.vOutro}");

            // vNF is vProd minus vDesc plus vOutro. The dot strings are turned back into commas
            // for StringToDecimal, so 100.00, 5.00 and 0.00 give "95.00". Taxes, freight and IPI
            // are not part of this sum.
            total.ICMSTot.vNF =
                (StringUtils.StringToDecimal(total.ICMSTot.vProd.Replace(".", ",")) -
                 StringUtils.StringToDecimal(total.ICMSTot.vDesc.Replace(".", ",")) +
                 StringUtils.StringToDecimal(total.ICMSTot.vOutro.Replace(".", ","))).ToString("0.00").Replace(",", ".");

            Console.WriteLine($"VNF: {total.ICMSTot.vNF}");

            return total;
        }

        /// <summary>
        /// Builds the transp block. With no shipping line the mode stays Item9 and no retention
        /// block is created.
        /// </summary>
        public TNFeInfNFeTransp GetTransportation()
        {
            TNFeInfNFeTransp transportation = new TNFeInfNFeTransp();
            transportation.modFrete = TNFeInfNFeTranspModFrete.Item9;

            SalesDocumentDetail entityDetail = null;

            // Lines are scanned up to the same 990 cap as GetDetails, so a shipping line beyond it
            // is ignored here too.
            for (int i = 0; i < salesDoc.Details.Count && i < 990; i++) //NFCe Rules -> 990 Details!
            {
                entityDetail = salesDoc.Details[i];
                if (entityDetail.Item.ItemType == (int)ItemType.ShipmentCosts)
                {
                    // A second shipping line throws only once the mode has left Item9. A first
                    // line whose ShippingMod is -1 keeps Item9, so a later line passes and its
                    // retTransp replaces the earlier one.
                    if (transportation.modFrete != TNFeInfNFeTranspModFrete.Item9)
                        throw new Exception("Só pode ter uma modalidade de frete por venda. Por favor valide.");

                    // Tax settings are looked up through the provider and then FromItem, as in
                    // GetDetails, but there is no null check after the fallback.
                    if (entityDetail.Item.TaxesBrazil == null)
                        entityDetail.Item.TaxesBrazil = new ItemTaxesBrazilProvider().Get(entityDetail.ItemKeyId);

                    if (entityDetail.Item.TaxesBrazil == null)
                        entityDetail.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(entityDetail.Item);

                    if (entityDetail.Item.TaxesBrazil.ShippingMod != -1)
                        transportation.modFrete = (TNFeInfNFeTranspModFrete)entityDetail.Item.TaxesBrazil.ShippingMod;

                    // The retention block uses the issuer's municipal code and the item's own
                    // CFOP, ignoring any forced CFOP.
                    transportation.retTransp = new TNFeInfNFeTranspRetTransp();
                    transportation.retTransp.cMunFG = fiscalConfig.MunicipalCode.ToString();
                    transportation.retTransp.CFOP = entityDetail.Item.TaxesBrazil.Cfop.ToString();

                    transportation.retTransp.vServ = entityDetail.Total.ToString("0.00").Replace(",", ".");
                    transportation.retTransp.vBCRet = entityDetail.Total.ToString("0.00").Replace(",", ".");
                    transportation.retTransp.pICMSRet = entityDetail.Item.TaxesBrazil.IcmsTax.ToString("0.00").Replace(",", ".");
                    // The retained ICMS is the line Total times the item's ICMS rate over 100,
                    // rounded with halves away from zero. A Total of 50.00 at 12 gives 6.00, and
                    // the base equals the Total.
                    transportation.retTransp.vICMSRet = (Math.Round(entityDetail.Total * ((decimal)entityDetail.Item.TaxesBrazil.IcmsTax / 100), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(",", ".");
                }
            }

            return transportation;
        }

        /// <summary>
        /// Builds one detPag per positive, non-change payment, in the sale's order. A configured
        /// Brazilian payment type wins, and the payment-mechanism mapping is the fallback.
        /// </summary>
        public List<Payment> GetPayments()
        {
            List<Payment> payments = new List<Payment>();

            foreach (var payment in salesDoc.PaymentDetails)
            {
                // Zero or negative amounts and change entries produce no payment element.
                if (payment.Total <= 0 || payment.IsChange)
                    continue;

                // SingleOrDefault throws if two configured payment types share the same Id. A
                // missing type gives null, which sends the payment to the mechanism mapping.
                PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType
                    .SingleOrDefault(x => x.Id == payment.PaymentTypeId);

                Payment pay = GetPaymentByExistingPaymentType(payment, paymentType);
                if (pay == null)
                {
                    pay = GetPaymentByPaymentMechanism(payment);
                }

                payments.Add(pay);
            }

            return payments;
        }

        /// <summary>
        /// Builds the 44-digit key: UF (2), year and month (4), issuer id padded to 14, model (2),
        /// series (3), number (9), issue type (1), code (8), then the check digit. The description
        /// and issuer must already be on the document.
        /// </summary>
        public string GetAccessKey()
        {
            // Enum names such as Item35 lose "Item" to leave their digits. ToSize pads but never
            // cuts, so an overlong issuer id or number would lengthen the key.
            string accessKeyPureNumbers = document.Info.Description.UFCode.ToString().Replace("Item", "") +
                                      salesDoc.OsDate.ToString("yyMM") +
                                      ToSize(14, document.Info.Issuer.Item) +
                                      document.Info.Description.DocumentModel.ToString().Replace("Item", "") +
                                      ToSize(3, document.Info.Description.Serie) +
                                      ToSize(9, document.Info.Description.NFNumber) +
        document.Info.Description.IssueType.ToString().Replace("Item", "") +
                                      ToSize(8, document.Info.Description.NFCode);

            // The check digit is computed over the 43 digits without the "NFe" prefix, which is
            // added afterwards.
            return "NFe" + accessKeyPureNumbers + GenerateNFeVerificationCode(accessKeyPureNumbers);
        }

        /// <summary>
        /// Returns null when the sale has no observation, so no infAdic element is produced.
        /// </summary>
        public TNFeInfNFeInfAdic GetAdditionalInfo()
        {
            if (!string.IsNullOrEmpty(salesDoc.Observation))
            {
                TNFeInfNFeInfAdic addInfo = new TNFeInfNFeInfAdic();
                addInfo.infCpl = StringUtils.GetClearString(salesDoc.Observation);

                return addInfo;
            }

            return null;
        }

        /// <summary>
        /// Trims and left-pads with zeros, so ToSize(3, "1") gives "001". Text already longer than
        /// size is returned as is, and null text throws.
        /// </summary>
        public static string ToSize(int size, string text)
        {
            return text.Trim().PadLeft(size, '0');
        }

        /// <summary>
        /// Writes each character's code in lowercase hex, so "A" becomes "41". Codes above 255 take
        /// more than two digits, so the output length is not always twice the input.
        /// </summary>
        public static string GetStringHex(string s)
        {
            string finalString = "";
            string str = s;
            for (int i = 0; i < str.Length; i++)
            {
                int ch = (int)str[i];

                // The code is turned into a decimal string and parsed back as an unsigned number
                // before hex formatting.
                finalString += String.Format("{0:x2}", Convert.ToUInt32(ch.ToString()));
            }

            return finalString;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-1 and returns 40 lowercase hex characters.
        /// </summary>
        public static string GetHexSha1FromString(string s)
        {
            byte[] strbytes = Encoding.UTF8.GetBytes(s);
            SHA1 sha1 = SHA1.Create();
            byte[] hash = sha1.ComputeHash(strbytes);
            string hex = GetByteArrayHex(hash);
            return hex;
        }

        /// <summary>
        /// Each byte becomes exactly two lowercase hex digits, so the output has twice as many
        /// characters as there are bytes.
        /// </summary>
        public static string GetByteArrayHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                String hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Computes a mod-11 check digit. The digits are weighted 2 to 9 from the right, and the
        /// weights repeat. For "123": 3×2 + 2×3 + 1×4 = 16; 16 mod 11 = 5; the digit is 11 - 5 = 6.
        /// </summary>
        public static string GenerateNFeVerificationCode(string chave)
        {
            int sum = 0;
            int rem = -1;
            int dv = -1;

            int peso = 2;
            for (int k = chave.Length - 1; k != -1; k--)
            {
                // Every character must be a digit, or Convert.ToInt32 throws a FormatException.
                int i = Convert.ToInt32(chave[k].ToString());
                sum += i * peso;
                if (peso < 9)
                {
                    peso += 1;
                }
                else
                {
                    peso = 2;
                }
            }
            rem = sum % 11;

            // Remainders 0 and 1 both give 0, so the result is always a single digit.
            if (rem == 0 || rem == 1)
                dv = 0;
            else
                dv = 11 - rem;
            return dv.ToString();
        }

        /// <summary>
        /// Maps a payment through its configured Brazilian type. It returns null when there is no
        /// type or its Brazilian id is 0, which tells GetPayments to use the mechanism mapping.
        /// </summary>
        private Payment GetPaymentByExistingPaymentType(InvoicePaymentDetailsBE invoicePaymentDetails, PaymentTypeBE paymentType)
        {
            if ((paymentType?.BrPaymentTypeId ?? 0) == 0)
                return null;

            Payment p = new Payment();
            p.vPag = GetFormatedVPag(invoicePaymentDetails);

            // On an "NC" invoice the type is forced to Item90 and the amount to "0.00",
            // overwriting the value just set.
            if (salesDoc.TypeEntity != null && salesDoc.TypeEntity.InvoiceType == "NC")
            {
                p.tPag = TNFeInfNFePagDetPagTPag.Item90;
                p.vPag = "0.00";
            }
            else
            {
                p.tPag = (TNFeInfNFePagDetPagTPag)paymentType.BrPaymentTypeId;
            }

            // A nonzero card provider id adds a card group with indPag Item0 and the brand from
            // FiscalFormatHelper.
            if (paymentType.BrPaymentTypeProviderId != 0)
            {
                p.indPag = TNFeInfNFePagDetPagIndPag.Item0;
                p.indPagSpecified = true;

                p.card = GetPaymentCard();

                p.card.tBand = FiscalFormatHelper.ToXmlCardBrand(paymentType.BrPaymentTypeProviderId);
                p.card.tBandSpecified = true;
            }

            // Only type Item99 carries the configured description in xPag.
            if (p.tPag == TNFeInfNFePagDetPagTPag.Item99)
            {
                p.xPag = paymentType.BrPaymentTypeDescription;
                p.xPagSpecified = true;
            }

            return p;
        }

        /// <summary>
        /// Maps the mechanism code to a payment type. Only "CC", "CD" and "MB" add a card group,
        /// and any unlisted code becomes Item99 with no description.
        /// </summary>
        private Payment GetPaymentByPaymentMechanism(InvoicePaymentDetailsBE invoicePaymentDetails)
        {
            Payment p = new Payment();

            switch (invoicePaymentDetails.PaymentMechanism)
            {
                case "NU":
                    p.tPag = TNFeInfNFePagDetPagTPag.Item01;
                    break;
                case "CH":
                    p.tPag = TNFeInfNFePagDetPagTPag.Item02;
                    break;
                case "CC":
                    p.tPag = TNFeInfNFePagDetPagTPag.Item03;
                    // "CC" is marked indPag Item1, while "CD" and "MB" below are marked Item0.
                    p.indPag = TNFeInfNFePagDetPagIndPag.Item1;
                    p.indPagSpecified = true;
                    p.card = GetPaymentCard();
                    break;
                case "CD":
                case "MB":
                    p.tPag = TNFeInfNFePagDetPagTPag.Item04;
                    p.indPag = TNFeInfNFePagDetPagIndPag.Item0;
                    p.indPagSpecified = true;
                    p.card = GetPaymentCard();
                    break;
                case "CO":
                    p.tPag = TNFeInfNFePagDetPagTPag.Item05;
                    break;
                default:
                    p.tPag = TNFeInfNFePagDetPagTPag.Item99;
                    break;
            }

            // The amount is set after the switch, and the credit-note override in
            // GetPaymentByExistingPaymentType does not apply on this path.
            p.vPag = GetFormatedVPag(invoicePaymentDetails);
            return p;
        }

        /// <summary>
        /// The amount is first rounded to two places to test for zero, so 0.004 gives "0.00". Other
        /// values are formatted with two decimals and a dot.
        /// </summary>
        private string GetFormatedVPag(InvoicePaymentDetailsBE invoicePaymentDetails)
        {
            return Math.Round(invoicePaymentDetails.Total, 2) == 0 ? "0.00" : invoicePaymentDetails.Total.ToString("0.00").Replace(",", ".");
        }

        /// <summary>
        /// Creates an empty card group whose integration type depends only on whether any TEF is
        /// active: Item1 when one is, Item2 when none is.
        /// </summary>
        private TNFeInfNFePagDetPagCard GetPaymentCard()
        {
            var paymentCard = new TNFeInfNFePagDetPagCard();
            if (TefUtils.AnyTefActive)
            {
                paymentCard.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item1;
            }
            else
            {
                paymentCard.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item2;
            }
            return paymentCard;
        }

        #endregion
    }
}
