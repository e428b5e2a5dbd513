/*
 * Builds the asterisk-separated text payload for a document's QR code from four kinds of source
 * document: header with body lines, receipt header, item transaction and receipt. Each public
 * Generate overload first runs the shared eligibility check. It then gathers the certification
 * number, the tax factor and the per-region tax text, and hands everything to one private Generate
 * that writes the fields in fixed order from A to R. The tax text is built by resolving a region
 * key, normalizing it into a region line, and appending per-rate totals in FillTaxesInfo. The
 * header and receipt paths copy TaxCode and TaxType onto the passed TaxValue objects, and
 * FillTaxesInfo then reads TaxCode. A null result means no QR code is produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Text;
using System.Collections.ObjectModel;

namespace RalnoRa.Business
{
    internal static class QrCodeGenerator
    {
        /// <summary>
        /// Shared gate for every public Generate overload, with checks made in this order. Offline
        /// licenses whose protection date is before QRCODE_AP_DATE are rejected. The client country
        /// code must be 351. The document type must exist in the global type list and be an ATCUD
        /// document. Documents created before QRCODE_DATE also need the PrintQRCode option, while
        /// later ones skip that check.
        /// </summary>
        private static bool DocumentIsValidForQrCodeGeneration(int documentTypeId, DateTime createDate)
        {
            if (SolroMex.BusinessModel == License.XDBusinessModels.Offline && SolroMex.XDActiveProtectionDate < Constant.QRCODE_AP_DATE)
            {
                return false;
            }

            if (SolroMex.ClientCountryCode != 351)
            {
                return false;
            }

            XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.Id == documentTypeId);
            if (docType == null)
            {
                return false;
            }

            if (!docType.IsATCUDDocument())
            {
                return false;
            }

            if (createDate < Constant.QRCODE_DATE && !GlobalVars.GlobalXConfigBE.OtherConfigurations.PrintQRCode)
            {
                return false;
            }

            return true;
        }

        #region Generate

        /// <summary>
        /// Header overload, which returns null when the document is ineligible or its series id is
        /// not in the global series list, since R needs the series certification number. If any
        /// line's item has TaxOverProfit, the factor is 0 and N and every tax-text amount print as
        /// 0.00. O is still Total plus RoundValue, so 100.00 and 0.02 give O:100.02.
        /// </summary>
        public static string Generate(DocumentHeaderBE doc, List<DocumentBodyBE> details, List<TaxValue> taxes)
        {
            if (!DocumentIsValidForQrCodeGeneration(doc.DocumentTypeId, doc.CreationDate))
            {
                return null;
            }

            XConfigDocumentsSeriesBE docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Find(x => x.Id == doc.SerieId);
            if (docSerie == null)
            {
                return null;
            }

            int showTaxValue = GetTaxValueFactor(details);
            string taxValuesText = GetTaxValuesText(doc, taxes, showTaxValue);

            return Generate(
                doc.EntityVat,
                doc.EntityCountry,
                doc.InvoiceType,
                doc.Deleted,
                doc.CreationDate,
                doc.DocumentIdentifier,
                doc.ATCUD,
                taxValuesText,
                doc.TotalTaxAmount * showTaxValue,
                doc.Total + doc.RoundValue,
                doc.TotalHoldingTaxes,
                doc.SignatureStampPT,
                docSerie.CertificationNumber
            );
        }

        /// <summary>
        /// Receipt header overload. The entity country stays null when the key is not in the entity
        /// dictionary, and PickEntityCountry then falls back to the client country. N is the total
        /// minus the summed taxable bases, so Total 123.00 with bases of 100.00 gives N:23.00.
        /// Withholding is passed as zero, so P is never written, and the null stamp becomes Q:0.
        /// </summary>
        public static string Generate(ReceiptHeaderBE doc, List<TaxValue> taxes)
        {
            if (!DocumentIsValidForQrCodeGeneration(doc.DocumentTypeId, doc.CreationDate))
            {
                return null;
            }

            XConfigDocumentsSeriesBE docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Find(x => x.Id == doc.SerieId);
            if (docSerie == null)
            {
                return null;
            }

            string entityCountry = null;
            if (GlobalVars.GlobalDictionaryEntities.TryGetValue(doc.EntityKeyId, out Entity entity))
            {
                entityCountry = entity.Country;
            }

            string receiptType = docSerie.CashRegime == 1 ? "RC" : "RG";  // RC - caixa; RG - geral
            // Also fills totalNetAmount with the sum of every tax line's incidence amount,
            // including lines whose tax id is not found.
            string taxValuesText = GetTaxValuesText(doc.EntityKeyId, taxes, out decimal totalNetAmount);

            return Generate(
                doc.EntityVat,
                entityCountry,
                receiptType,
                doc.Deleted,
                doc.CreationDate,
                doc.DocumentIdentifier,
                doc.ATCUD,
                taxValuesText,
                doc.Total - totalNetAmount,
                doc.Total,
                decimal.Zero,
                null,
                docSerie.CertificationNumber
            );
        }

        /// <summary>
        /// Item transaction overload, which reads entity, type, tax region and series from objects
        /// on the document rather than the global lists. For that reason there is no null return
        /// for a missing series. The TaxOverProfit factor works as in the header overload.
        /// </summary>
        public static string Generate(ItemTransactionDocument doc)
        {
            if (!DocumentIsValidForQrCodeGeneration(doc.Type, doc.CreateDate))
            {
                return null;
            }

            int showTaxValue = GetTaxValueFactor(doc.Details);
            string taxValuesText = GetTaxValuesText(doc, showTaxValue);

            return Generate(
                doc.Entity.Vat,
                doc.Entity.Country,
                doc.TypeEntity.InvoiceType,
                doc.Deleted,
                doc.CreateDate,
                doc.DocumentIdentifier,
                doc.ATCUD,
                taxValuesText,
                doc.TotalTaxAmount * showTaxValue,
                doc.TotalAmount + doc.RoundValue,
                doc.HoldingTaxAmount,
                doc.SignatureStampPT,
                doc.SeriesEntity.CertificationNumber
            );
        }

        /// <summary>
        /// Receipt document overload, which uses the receipt tax-text builder for the region and
        /// rate lines. Unlike the receipt header overload, it passes the document's own
        /// TotalTaxAmount and HoldingTaxAmount, so P appears when withholding is positive.
        /// </summary>
        public static string Generate(ReceiptDocument doc)
        {
            if (!DocumentIsValidForQrCodeGeneration(doc.Type, doc.CreateDate))
            {
                return null;
            }

            XConfigDocumentsSeriesBE docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Find(x => x.Id == doc.Series);
            if (docSerie == null)
            {
                return null;
            }

            string receiptType = docSerie.CashRegime == 1 ? "RC" : "RG";  // RC - caixa; RG - geral
            string taxValuesText = GetTaxValuesText(doc.EntityId, doc.Taxes, out decimal totalNetAmount);

            return Generate(
                doc.Entity.Vat,
                doc.Entity.Country,
                receiptType,
                doc.Deleted,
                doc.CreateDate,
                doc.DocumentIdentifier,
                doc.ATCUD,
                taxValuesText,
                doc.TotalTaxAmount,
                doc.TotalAmount,
                doc.HoldingTaxAmount,
                null,
                docSerie.CertificationNumber
            );
        }

        /// <summary>
        /// Writes each field as a letter, a colon, the value and an asterisk. The tax text sits
        /// between H and N, P is written only for positive withholding, and R ends the string with
        /// no trailing asterisk. Amounts use two decimals with a dot through _nfi, E is A for
        /// deleted and N otherwise, and F is the creation date as yyyyMMdd.
        /// </summary>
        private static string Generate(
            string entityVat,
            string entityCountry,
            string invoiceType,
            bool deleted,
            DateTime createDate,
            string documentIdentifier,
            string atcud,
            string taxValuesText,
            decimal totalTaxAmount,
            decimal totalAmount,
            decimal holdingTaxAmount,
            string signatureStamp,
            int certificationNumber
        )
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("A:" + SolroMex.ClientVat + "*");
            sb.Append("B:" + entityVat + "*");
            sb.Append("C:" + PickEntityCountry(entityCountry) + "*");
            sb.Append("D:" + invoiceType + "*");
            sb.Append("E:" + (deleted ? "A" : "N") + "*");
            sb.Append($"F:{createDate:yyyyMMdd}*");
            sb.Append("G:" + documentIdentifier + "*");
            sb.Append("H:" + atcud + "*");
            sb.Append(taxValuesText);
            sb.Append("N:" + totalTaxAmount.ToString("0.00", _nfi) + "*");
            sb.Append("O:" + totalAmount.ToString("0.00", _nfi) + "*");

            if (holdingTaxAmount > decimal.Zero)
            {
                sb.Append("P:" + holdingTaxAmount.ToString("0.00", _nfi) + "*");
            }

            sb.Append("Q:" + (signatureStamp ?? "0") + "*");
            sb.Append($"R:{certificationNumber}");

            return sb.ToString();
        }

        #endregion

        #region Get Tax Value

        /// <summary>
        /// Returns 0 as soon as any line's item is found in the global item dictionary with
        /// TaxOverProfit set, and 1 otherwise, including for an empty list. Lines whose item key is
        /// not in the dictionary are ignored. Callers multiply tax amounts by this factor, so one
        /// such item suppresses all tax values.
        /// </summary>
        private static int GetTaxValueFactor(List<DocumentBodyBE> details)
        {
            foreach (DocumentBodyBE item in details)
            {
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(item.ItemKeyId, out ItemBE itemBE) && itemBE.TaxOverProfit)
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Same rule for sales detail lines, reading the item straight from each line instead of
        /// the global dictionary.
        /// </summary>
        private static int GetTaxValueFactor(ObservableCollection<SalesDocumentDetail> details)
        {
            foreach (SalesDocumentDetail item in details)
            {
                if (item.Item.TaxOverProfit)
                {
                    return 0;
                }
            }

            return 1;
        }

        #endregion

        /// <summary>
        /// Uses the entity's country when it has any non-blank text, and otherwise the code derived
        /// from the client's own country code.
        /// </summary>
        private static string PickEntityCountry(string entityCountry)
        {
            if (!string.IsNullOrWhiteSpace(entityCountry))
            {
                return entityCountry;
            }

            return Localization.GetCountryCode(SolroMex.ClientCountryCode);
        }

        /// <summary>
        /// Resolves the region key, which also tags each TaxValue with its code and type, then
        /// writes the region line and the rate lines. When the resolved key is null or empty, it
        /// returns an empty string, and the payload then has no tax fields between H and N.
        /// </summary>
        private static string GetTaxValuesText(DocumentHeaderBE doc, List<TaxValue> taxes, int showTaxValue)
        {
            StringBuilder sb = new StringBuilder();

            string taxRegionKeyId = GetTaxRegionKeyId(taxes, doc.TaxRegionId, doc.EntityKeyId);
            if (string.IsNullOrEmpty(taxRegionKeyId))
            {
                return string.Empty;
            }

            sb.Append(GetTaxRegionCode(taxRegionKeyId, out string taxRegionCode));

            // RoundValue is passed so FillTaxesInfo adds it to the non-subject amount.
            FillTaxesInfo(taxes, showTaxValue, sb, taxRegionCode, doc.RoundValue);

            return sb.ToString();
        }

        /// <summary>
        /// Receipt variant that copies code and type from the matching global tax onto each tax
        /// line. The region comes from the first found tax that belongs to a tax group, then from
        /// the entity's region, and finally from the configured TaxCountryRegion. There is no
        /// document-region step. A factor of 1 and zero rounding are passed, so receipts never
        /// suppress tax values.
        /// </summary>
        private static string GetTaxValuesText(string entityKeyId, List<TaxValue> taxes, out decimal totalNetAmount)
        {
            StringBuilder sb = new StringBuilder();

            totalNetAmount = decimal.Zero;

            XConfigRegionBE taxRegion = null;

            foreach (TaxValue taxValue in taxes)
            {
                XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.Find(x => x.Id == taxValue.Id);
                if (tax != null)
                {
                    taxValue.TaxCode = tax.TaxCode;
                    taxValue.TaxType = tax.TaxType;

                    // Only the first tax that yields a region decides it, but later taxes still
                    // get their code and type filled.
                    if (taxRegion == null)
                    {
                        XConfigTaxGroupBE taxGroup = GlobalVars.GlobalListTaxesGroups.Find(x => x.TaxId == tax.Id);
                        if (taxGroup != null)
                        {
                            taxRegion = GlobalVars.GlobalListRegions.Find(x => x.Id == taxGroup.RegionId);
                        }
                    }
                }

                totalNetAmount += taxValue.TaxIncidenceAmount;
            }

            if (taxRegion == null && !string.IsNullOrEmpty(entityKeyId) && GlobalVars.GlobalDictionaryEntities.TryGetValue(entityKeyId, out Entity entity))
            {
                taxRegion = GlobalVars.GlobalListRegions.Find(x => x.Id == entity.RegionId);
            }

            string taxRegionKeyId = null;
            if (taxRegion == null)
            {
                taxRegionKeyId = GlobalVars.GlobalXConfigBE.TaxCountryRegion;
            }
            else
            {
                taxRegionKeyId = taxRegion.KeyId;
            }

            sb.Append(GetTaxRegionCode(taxRegionKeyId, out string taxRegionCode));

            FillTaxesInfo(taxes, 1, sb, taxRegionCode, decimal.Zero);

            return sb.ToString();
        }

        /// <summary>
        /// Item transaction variant, where the region key comes straight from the document's
        /// TaxRegion and its Taxes go to FillTaxesInfo with no TaxCode lookup here.
        /// </summary>
        private static string GetTaxValuesText(ItemTransactionDocument doc, int showTaxValue)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(GetTaxRegionCode(doc.TaxRegion.KeyId, out string taxRegionCode));

            FillTaxesInfo(doc.Taxes, showTaxValue, sb, taxRegionCode, doc.RoundValue);

            return sb.ToString();
        }

        /// <summary>
        /// Priority order for the region: the region of the first tax in list order whose tax group
        /// is found, then the document's TaxRegionId, then the entity's RegionId, then the
        /// configured TaxCountryRegion. It also copies TaxCode and TaxType from the global tax list
        /// onto every TaxValue whose id is found, which FillTaxesInfo depends on.
        /// </summary>
        private static string GetTaxRegionKeyId(List<TaxValue> taxes, int taxRegionId, string entityKeyId)
        {
            string taxRegionKeyId = null;
            XConfigRegionBE taxRegion = null;

            foreach (TaxValue taxValue in taxes)
            {
                XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.Find(x => x.Id == taxValue.Id);
                if (tax != null)
                {
                    taxValue.TaxCode = tax.TaxCode;
                    taxValue.TaxType = tax.TaxType;

                    if (taxRegion == null)
                    {
                        XConfigTaxGroupBE taxGroup = GlobalVars.GlobalListTaxesGroups.Find(x => x.TaxId == tax.Id);
                        if (taxGroup != null)
                        {
                            taxRegion = GlobalVars.GlobalListRegions.Find(x => x.Id == taxGroup.RegionId);
                        }
                    }
                }
            }

            if (taxRegion == null)
            {
                taxRegion = GlobalVars.GlobalListRegions.Find(x => x.Id == taxRegionId);
            }

            if (taxRegion == null && !string.IsNullOrEmpty(entityKeyId) && GlobalVars.GlobalDictionaryEntities.TryGetValue(entityKeyId, out Entity entity))
            {
                taxRegion = GlobalVars.GlobalListRegions.Find(x => x.Id == entity.RegionId);
            }

            if (taxRegion == null)
            {
                taxRegionKeyId = GlobalVars.GlobalXConfigBE.TaxCountryRegion;
            }
            else
            {
                taxRegionKeyId = taxRegion.KeyId;
            }

            return taxRegionKeyId;
        }

        private static void FillTaxesInfo(List<TaxValue> taxes, int showTaxValue, StringBuilder sb, string code, decimal roundValue)
        {
            decimal totalExempt = taxes.Sum(x => x.TaxCode.Equals("ISE", StringComparison.InvariantCultureIgnoreCase) ? x.TaxIncidenceAmount : decimal.Zero);

            if (totalExempt > decimal.Zero)
            {
                sb.Append(code + "2:" + (showTaxValue * totalExempt).ToString("0.00", _nfi) + "*");
            }

            decimal totalReduceAmount = taxes.Sum(x => x.TaxCode.Equals("RED", StringComparison.InvariantCultureIgnoreCase) ? x.TaxIncidenceAmount : decimal.Zero);
            if (totalReduceAmount > decimal.Zero)
            {
                sb.Append(code + "3:" + (showTaxValue * totalReduceAmount).ToString("0.00", _nfi) + "*");
                sb.Append(code + "4:" + (showTaxValue * taxes.Sum(x => x.TaxCode.Equals("RED", StringComparison.InvariantCultureIgnoreCase) ? x.TaxAmount : decimal.Zero)).ToString("0.00", _nfi) + "*");
            }

            decimal totalIntermediateAmount = taxes.Sum(x => x.TaxCode.Equals("INT", StringComparison.InvariantCultureIgnoreCase) ? x.TaxIncidenceAmount : decimal.Zero);
            if (totalIntermediateAmount > decimal.Zero)
            {
                sb.Append(code + "5:" + (showTaxValue * totalIntermediateAmount).ToString("0.00", _nfi) + "*");
                sb.Append(code + "6:" + (showTaxValue * taxes.Sum(x => x.TaxCode.Equals("INT", StringComparison.InvariantCultureIgnoreCase) ? x.TaxAmount : decimal.Zero)).ToString("0.00", _nfi) + "*");
            }

            decimal totalNormalAmount = taxes.Sum(x => x.TaxCode.Equals("NOR", StringComparison.InvariantCultureIgnoreCase) ? x.TaxIncidenceAmount : decimal.Zero);
            if (totalNormalAmount > decimal.Zero)
            {
                sb.Append(code + "7:" + (showTaxValue * totalNormalAmount).ToString("0.00", _nfi) + "*");
                sb.Append(code + "8:" + (showTaxValue * taxes.Sum(x => x.TaxCode.Equals("NOR", StringComparison.InvariantCultureIgnoreCase) ? x.TaxAmount : decimal.Zero)).ToString("0.00", _nfi) + "*");
            }

            // Rounding is folded into the non-subject base, so a negative rounding can bring the
            // sum to zero or below and drop L.
            decimal noSubjectAmount = taxes.Sum(x => x.TaxCode.Equals("NS", StringComparison.InvariantCultureIgnoreCase) ? x.TaxIncidenceAmount : decimal.Zero) + roundValue;
            if (noSubjectAmount > decimal.Zero)
            {
                sb.Append("L:" + (showTaxValue * noSubjectAmount).ToString("0.00", _nfi) + "*");
            }
        }

        private static string GetTaxRegionCode(string taxRegionKeyId, out string taxRegionCode)
        {
            taxRegionCode = "I";

            if (taxRegionKeyId.Equals("PT", StringComparison.InvariantCultureIgnoreCase))
            {
                taxRegionKeyId = "PT";
            }
            else if (taxRegionKeyId.Equals("AC", StringComparison.InvariantCultureIgnoreCase) || taxRegionKeyId.Equals("PT-AC", StringComparison.InvariantCultureIgnoreCase))
            {
                taxRegionKeyId = "PT-AC";
            }
            else if (taxRegionKeyId.Equals("MA", StringComparison.InvariantCultureIgnoreCase) || taxRegionKeyId.Equals("PT-MA", StringComparison.InvariantCultureIgnoreCase))
            {
                taxRegionKeyId = "PT-MA";
            }
            else
            {
                taxRegionKeyId = GlobalVars.GlobalXConfigBE.TaxCountryRegion;
            }

            return taxRegionCode + "1:" + taxRegionKeyId + "*";
        }

        /// <summary>
        /// Dot decimal separator, so amounts print as 12.50 whatever the current culture.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo _nfi = new System.Globalization.NumberFormatInfo()
        {
            NumberDecimalSeparator = "."
        };
    }
}
