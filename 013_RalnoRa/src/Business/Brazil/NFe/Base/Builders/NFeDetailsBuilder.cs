using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Business.Brazil.NFe.Enum;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages.v4.Base;
using RalnoRa.Utils;
namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class NFeDetailsBuilder
    {
        private enum RoundValueType
        {
            None,
            Discount,
            AdditionalValue,
        }

        private readonly SalesDocument _salesDoc;
        private readonly ItemTaxesBrazilProvider _itemTaxesBrazilProvider;
        private readonly NFeDocument4Base _document;
        private readonly NFeTaxDetailsBuilder _taxDetailsBuilder;
        private readonly RelatedDocumentBuilder _relatedDocumentBuilder;

        /// <summary>
        /// Magnitude of the rounding amount, always non-negative; it is only read when
        /// _roundValueType is not None.
        /// </summary>
        private decimal _roundValue;
        private RoundValueType _roundValueType;

        /// <summary>
        /// The tax, related-document and item-tax helpers are built here from the same dbContext;
        /// document is only read for its environment type.
        /// </summary>
        public NFeDetailsBuilder(DbUniversal dbContext, NFeDocument4Base document, SalesDocument salesDoc, NFeIbsCbsDetailsBuilder ibsCbsDetailsBuilder)
        {
            _salesDoc = salesDoc;
            _itemTaxesBrazilProvider = new ItemTaxesBrazilProvider(dbContext);
            _document = document;
            _taxDetailsBuilder = new NFeTaxDetailsBuilder(dbContext, ibsCbsDetailsBuilder);
            _relatedDocumentBuilder = new RelatedDocumentBuilder(dbContext, salesDoc);
        }

        /// <summary>
        /// Pairs the built line with the tax result and the sales detail it came from, so callers
        /// can total taxes per source detail.
        /// </summary>
        public sealed class NFeDetail
        {
            public Detail DetailResult { get; set; }
            public NFeTaxDetailsBuilder.TaxDetails TaxDetails { get; set; }
            public SalesDocumentDetail SourceDetail { get; set; }
        }

        /// <summary>
        /// The order matters: rounding must be classified before lines are built, and the
        /// service-tax and tip lines must be added to _salesDoc.Details before
        /// GetOrderedSalesDocDetails copies them.
        /// </summary>
        public List<NFeDetail> GetDetails()
        {
            SetupRoundValueDiscount();
            CreateServiceTaxDetail();
            CreateTipDetail();

            var details = new List<NFeDetail>();
            var docDetails = GetOrderedSalesDocDetails();
            // Details past the 990th in the ordered list are not emitted; nItem is 1-based, so the
            // first detail is item 1.
            var maxItems = 990;

            for (int i = 0; i < docDetails.Count && i < maxItems; i++)
            {
                NFeDetail detail = GetDetail(i + 1, docDetails[i]);
                details.Add(detail);
            }

            return details;
        }

        private NFeDetail GetDetail(int nItem, SalesDocumentDetail docDetail)
        {
            // Taxes must be resolved and validated first, because GetCEST, GetCBenef and
            // IsIbsCbsRequired read Item.TaxesBrazil without null checks.
            SetupItemTaxes(docDetail);
            ValidateItemTaxes(docDetail);

            // vDesc and vOutro are computed once and used both in the product fields and in the
            // tax calculation, so both agree.
            var vDesc = GetVDesc(docDetail, nItem);
            var vOutro = GetVOutro(nItem);
            // Numbers are formatted with the current culture, so commas are replaced by dots.
            // vUnCom is Total / Quantity with up to 10 decimals: Total 10 and Quantity 3 gives
            // "3.3333333333". A zero Quantity makes this decimal division throw
            // DivideByZeroException. A zero vDesc or vOutro becomes null so the element is left
            // out.
            var detail = new Detail()
            {
                nItem = nItem.ToString(),
                Product = new TNFeInfNFeDetProd()
                {
                    cProd = docDetail.ItemKeyId.Trim(),
                    cEAN = "SEM GTIN",
                    xProd = GetXProd(nItem, docDetail),
                    NCM = docDetail.Item.NcmCode.ToString().PadLeft(8, '0'),
                    CFOP = GetCfopForSaleDetail(docDetail),
                    uCom = GetUCom(docDetail),
                    CEST = GetCEST(docDetail),
                    cBenef = GetCBenef(docDetail),
                    qCom = docDetail.Quantity.ToString("0.00##").Replace(",", "."),
                    vUnCom = ((docDetail.Total) / (docDetail.Quantity)).ToString("0.00########").Replace(",", "."),
                    vProd = (docDetail.Total).ToString("0.00").Replace(",", "."),
                    indTot = TNFeInfNFeDetProdIndTot.Item1,
                    vDesc = vDesc == decimal.Zero ? null : FiscalFormatHelper.ToXmlDecimal(vDesc),
                    vOutro = vOutro == decimal.Zero ? null : FiscalFormatHelper.ToXmlDecimal(vOutro),
                }
            };

            // The taxable unit, quantity, price and barcode copy the commercial ones.
            detail.Product.cEANTrib = detail.Product.cEAN;
            detail.Product.uTrib = detail.Product.uCom;
            detail.Product.qTrib = detail.Product.qCom;
            detail.Product.vUnTrib = detail.Product.vUnCom;
            var itemTaxData = new ItemTaxCalculationData(docDetail.Item, docDetail.Total, docDetail.Quantity, vDesc, vOutro);
            var taxDetails = _taxDetailsBuilder.GetDetailTax(itemTaxData);

            if (IsIbsCbsRequired(docDetail))
            {
                // Example: Total 100, vDesc 5, vOutro 0, ICMSST 2 and FCPST 0.5 give vItem 97.5.
                detail.vItem = docDetail.Total - vDesc + vOutro + taxDetails.IcmsDetails.ICMSST + taxDetails.IcmsDetails.FCPST;
            }

            detail.Tax = taxDetails.NFeInfNFeDetImposto;
            detail.RelatedDFe = _relatedDocumentBuilder.GetRelatedDFeDetail(docDetail);

            return new NFeDetail()
            {
                DetailResult = detail,
                TaxDetails = taxDetails,
                SourceDetail = docDetail
            };
        }

        private List<SalesDocumentDetail> GetOrderedSalesDocDetails()
        {
            // Works on a copy of the collection, so the filtering and sorting below leave
            // _salesDoc.Details in its original order.
            var orderedSales = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>(_salesDoc.Details);
            if (DFeIssueData.DebitNoteType == DebitNoteType.UnprocessedInvoicesDebit)
            {
                orderedSales = GetSaleDetailsForUnprocessedInvoicesDebit();
            }

            // Shipment-cost items are excluded. Sorting by Guid sets the nItem order, so the
            // detail with the smallest Guid becomes item 1 and receives the rounding and the
            // test-environment text.
            return orderedSales.Where(saleDoc => saleDoc.Item.ItemType != (int)ItemType.ShipmentCosts).OrderBy(s => s.Guid).ToList();
        }


        /// <summary>
        /// Loads the item's tax settings only when they are not already on the item. It uses the
        /// provider's row by key, or else values derived from the item itself, so later calls for
        /// the same item reuse the result.
        /// </summary>
        private void SetupItemTaxes(SalesDocumentDetail docDetail)
        {
            if (docDetail.Item.TaxesBrazil == null)
            {
                docDetail.Item.TaxesBrazil = _itemTaxesBrazilProvider.Get(docDetail.ItemKeyId) ?? ItemTaxesBrazil.FromItem(docDetail.Item);
            }

            if (DFeIssueData.IbsCbsTaxClassificationOverride == null)
            {
                return;
            }

            // The override code is searched across every classification list in the dictionary,
            // and the first match wins.
            var ibsCbsTaxClassification = IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary
                .Values.SelectMany(v => v)
                .FirstOrDefault(c => c.ClassificationCode == DFeIssueData.IbsCbsTaxClassificationOverride.ClassificationCode);

            // The override codes are written to the clone returned by Clone, not to the instance
            // that was loaded.
            docDetail.Item.TaxesBrazil = docDetail.Item.TaxesBrazil.Clone();
            docDetail.Item.TaxesBrazil.IbsCbsClassificationCode = ibsCbsTaxClassification.ClassificationCode;
            docDetail.Item.TaxesBrazil.IbsCbsCstCode = ibsCbsTaxClassification.CstCode;
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure is reported, as a
        /// BRFiscalDocumentException. The IBS/CBS checks run only when the ICMS, COFINS and PIS
        /// checks passed.
        /// </summary>
        private void ValidateItemTaxes(SalesDocumentDetail docDetail)
        {
            string errorMsg;
            var taxesBrazil = docDetail.Item.TaxesBrazil;

            if (taxesBrazil == null)
            {
                errorMsg = "O artigo " + docDetail.ItemKeyId + " não está devidamente configurado. Por favor verifique!";
            }
            else if (taxesBrazil.IcmsCode == 0)
            {
                errorMsg = "O artigo " + docDetail.ItemKeyId + " não tem o ICMS configurado. Por favor verifique!";
            }
            else if (taxesBrazil.CofinsOutCode == 0)
            {
                errorMsg = "O artigo " + docDetail.ItemKeyId + " não tem o COFINS configurado. Por favor verifique!";
            }
            else if (taxesBrazil.PisOutCode == 0)
            {
                errorMsg = "O artigo " + docDetail.ItemKeyId + " não tem o PIS configurado. Por favor verifique!";
            }
            else
            {
                errorMsg = null;
            }

            if (IsIbsCbsRequired(docDetail) && errorMsg is null)
            {
                var classificationObject = IbsCbsTaxClassificationManager.GetIbsCbsTaxClassification(docDetail.Item.TaxesBrazil.IbsCbsCstCode,
                    docDetail.Item.TaxesBrazil.IbsCbsClassificationCode);

                // A classification code of 0 means none was entered, and it is reported before the
                // "not found" case.
                if (docDetail.Item.TaxesBrazil?.IbsCbsClassificationCode == 0)
                {
                    errorMsg = "Classificação tributária não informada no item: " + docDetail.ItemKeyId + ".";
                }
                else if (classificationObject == null)
                {
                    errorMsg = "Classificação tributária IBS/CBS não encontrada para o item: " + docDetail.ItemKeyId + ".";
                }
                else if (_salesDoc.IsNFe && !classificationObject.IsAllowedForNFe)
                {
                    errorMsg = "O código de classificação tributária do item " + docDetail.Item.KeyId + " não é válida para emissões NFe";
                }
                else if (!_salesDoc.IsNFe && !classificationObject.IsAllowedForNFCe)
                {
                    errorMsg = "O código de classificação tributária do item " + docDetail.Item.KeyId + " não é válida para emissões NFCe";
                }
                else
                {
                    errorMsg = null;
                }
            }

            if (errorMsg != null)
            {
                throw new BRFiscalDocumentException(errorMsg);
            }
        }

        /// <summary>
        /// When the document has a positive service tax, it appends one line for item 9003 worth
        /// TotalServiceTax, modelled on the first detail, so Details must not be empty. An existing
        /// 9003 line stops a second one from being added on repeated calls.
        /// </summary>
        private void CreateServiceTaxDetail()
        {
            if (_salesDoc.TotalServiceTax <= decimal.Zero)
            {
                return;
            }

            var alreadyHasDetail = _salesDoc.Details.FirstOrDefault(x => x.ItemKeyId == "9003");

            if (alreadyHasDetail != null)
            {
                return;
            }

            // Throws when item 9003 is not in the global item list.
            ItemBE itemTotalServiceTax = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9003") ??
                                         throw new BRFiscalDocumentException(
                                                 "Deverá configurar as informações fiscais para o artigo de taxa de serviço (9003)");

            _salesDoc.Details.Add(new SalesDocumentDetailManager().CreateItemDetailBasedOnItem(_salesDoc.Details[0], itemTotalServiceTax,
                                                                                               _salesDoc.TotalServiceTax));
        }

        /// <summary>
        /// Tips from all payment lines are summed into one line for item 9022. It is added only
        /// when some payment has a positive tip and no 9022 line exists yet.
        /// </summary>
        private void CreateTipDetail()
        {
            if (!_salesDoc.PaymentDetails.Any(p => p.TipValue > decimal.Zero))
            {
                return;
            }

            var alreadyHasDetail = _salesDoc.Details.FirstOrDefault(x => x.ItemKeyId == "9022");

            if (alreadyHasDetail != null)
            {
                return;
            }

            var totalTipValue = _salesDoc.PaymentDetails.Sum(p => p.TipValue);
            var itemTip = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9022") ??
                          throw new BRFiscalDocumentException("Deverá configurar as informações fiscais para o artigo de gorjeta (9022)");

            _salesDoc.Details.Add(new SalesDocumentDetailManager().CreateItemDetailBasedOnItem(_salesDoc.Details[0], itemTip, totalTipValue));
        }

        /// <summary>
        /// Priority: a per-detail override keyed by the detail Guid, then the document-wide
        /// GeneralCfop, then the item's own CFOP.
        /// </summary>
        private string GetCfopForSaleDetail(SalesDocumentDetail detail)
        {
            if (DFeIssueData.DocumentBodyCfopOverrides?.TryGetValue(detail.Guid, out var cfop) ?? false)
            {
                return cfop.ToString();
            }

            return (DFeIssueData.GeneralCfop ?? detail.Item.Cfop).ToString();
        }

        private string GetXProd(int nItem, SalesDocumentDetail docDetail)
        {
            if (nItem == 1 && _document.Info.Description.AmbientType == TAmb.Item2)
            {
                return "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
            }

            return docDetail.Item.Description.Trim().Replace("\n", "");
        }

        /// <summary>
        /// An empty or missing unit becomes "uni", and longer units are cut to 6 characters, so
        /// "Unidades" becomes "Unidad".
        /// </summary>
        private string GetUCom(SalesDocumentDetail docDetail)
        {
            if (string.IsNullOrEmpty(docDetail.Item.ItemUnit?.Description))
            {
                return "uni";
            }

            return docDetail.Item.ItemUnit.Description.Substring(0, docDetail.Item.ItemUnit.Description.Length > 6 ? 6 : docDetail.Item.ItemUnit.Description.Length);
        }

        /// <summary>
        /// Positive codes are left-padded to 7 digits, so 123456 becomes "0123456". Zero or
        /// negative codes give null, which leaves the element out.
        /// </summary>
        private string GetCEST(SalesDocumentDetail docDetail) => docDetail.Item.TaxesBrazil.CestCode > 0 ? docDetail.Item.TaxesBrazil.CestCode.ToString().PadLeft(7, '0') : null;

        /// <summary>
        /// An empty code and the literal "0" both give null.
        /// </summary>
        private string GetCBenef(SalesDocumentDetail docDetail) => !string.IsNullOrEmpty(docDetail.Item.TaxesBrazil.BenefCode) && docDetail.Item.TaxesBrazil.BenefCode != "0" ? docDetail.Item.TaxesBrazil.BenefCode : null;

        /// <summary>
        /// Any non-negative IBS/CBS CST code, 0 included, turns on the IBS/CBS checks and vItem.
        /// </summary>
        private bool IsIbsCbsRequired(SalesDocumentDetail docDetail) => docDetail.Item.TaxesBrazil.IbsCbsCstCode >= 0;

        /// <summary>
        /// Groups details by the origin document of their first reference; details with no
        /// reference fall together under a null key. The first detail of each group by ItemKeyId is
        /// changed in place to carry the summed values. For example, lines with quantity 1 and 2
        /// and totals 10 and 20 become one line with quantity 3 and total 30.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail> GetSaleDetailsForUnprocessedInvoicesDebit()
        {
            var groupedByOrigin = _salesDoc.Details.GroupBy(s => s.DetailReferences.FirstOrDefault()?.OriginDocumentGuid);
            var orderedSales = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>();

            foreach (var i in groupedByOrigin.Select(d =>
            {
                var f = d.OrderBy(x => x.ItemKeyId).First();
                f.Description = $"Débito de Notas Fiscais não processadas - Ref.: {f.Item.Description}({f.ItemKeyId}), {f.DetailReferences.FirstOrDefault()?.OriginDocIdentifier}";
                f.Quantity = d.Sum(x => x.Quantity);
                f.Total = d.Sum(x => x.Total);
                f.TotalAmount = d.Sum(x => x.TotalAmount);
                f.TotalIncome = d.Sum(x => x.TotalIncome);
                f.TotalNetAmount = d.Sum(x => x.TotalNetAmount);
                f.TotalTaxes = d.Sum(x => x.TotalTaxes);
                f.UnitPrice = d.Sum(x => x.UnitPrice);
                f.ServiceTaxValue = d.Sum(x => x.ServiceTaxValue);
                f.HeaderDiscountAmount = d.Sum(x => x.HeaderDiscountAmount);
                return f;
            }))
            {
                orderedSales.Add(i);
            }

            return orderedSales;
        }

        private decimal GetVDesc(SalesDocumentDetail docDetail, int nItem)
        {
            if (_roundValueType == RoundValueType.Discount && nItem == 1)
            {
                return Math.Round(docDetail.HeaderDiscountAmount + _roundValue, 2, MidpointRounding.AwayFromZero);
            }

            return Math.Round(docDetail.HeaderDiscountAmount, 2, MidpointRounding.AwayFromZero);
        }

        private decimal GetVOutro(int nItem)
        {
            if (_roundValueType == RoundValueType.AdditionalValue && nItem == 1)
            {
                return Math.Round(_roundValue, 2, MidpointRounding.AwayFromZero);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// The sign of RoundValue picks the type: -0.03 gives Discount with _roundValue 0.03, and
        /// 0.05 gives AdditionalValue with 0.05. Zero leaves _roundValue unchanged but unused.
        /// </summary>
        private void SetupRoundValueDiscount()
        {
            switch (_salesDoc.RoundValue)
            {
                case var _ when _salesDoc.RoundValue > 0:
                    _roundValueType = RoundValueType.AdditionalValue;
                    break;
                case var _ when _salesDoc.RoundValue < 0:
                    _roundValueType = RoundValueType.Discount;
                    break;
                default:
                    _roundValueType = RoundValueType.None;
                    break;
            }

            if (_roundValueType == RoundValueType.None)
            {
                return;
            }

            _roundValue = Math.Abs(_salesDoc.RoundValue);
        }
    }
}
