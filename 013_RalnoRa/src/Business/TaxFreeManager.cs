/*
 * Checks whether a sales document qualifies for a tax-free VAT refund, moves its eligible lines to
 * the configured VAT-exempt tax, and produces the tax-free document. There are two parallel paths.
 * One works on stored document rows, given as string and DocumentBodyBE pairs and written back
 * through SalesDocumentProvider. The other works on an in-memory SalesDocument through the
 * caller's SalesDocumentManager. In both, validation runs first, then CalculateNewTaxes records
 * each line's original taxes and rewrites the lines, then GenerateTaxFree either hands off to the
 * static registered provider or writes an XML file built from those original taxes, which travel
 * in ExtraInfo.OriginalTaxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Manages "TaxFree" documents and operations.
    /// </summary>
    public class TaxFreeManager
    {
        /// <summary>
        /// Database context handed to every provider and business object this class creates, so all
        /// reads and writes of one instance go through the same connection.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Gets the registered TaxFree provider.
        /// </summary>
        public static ITaxFreeProvider TaxFreeProvider => _taxFreeProvider;

        /// <summary>
        /// Shared by every instance and set only through RegisterProvider. While it is null,
        /// validation skips the provider check and GenerateTaxFree writes the XML file itself.
        /// </summary>
        private static ITaxFreeProvider _taxFreeProvider;                  

        /// <summary>
        /// Registers a new provider to generate TaxFree documents. The default provider is used if left as <c>null</c>.
        /// </summary>
        /// <param name="provider">The provider to use.</param>
        /// <exception cref="XDGeneralException">
        /// The name associated with the <c><paramref name="provider" /></c> must be a non-empty string.
        /// </exception>
        public static void RegisterProvider(ITaxFreeProvider provider)
        {
            // A null provider is rejected here rather than treated as "use the default"; the field
            // keeps its previous value when either check throws.
            if (provider == null)
            {
                throw new XDGeneralException(Language.Translate(41128));
            }

            // Only the name is checked; the provider's other members are used as they are when
            // validating and issuing.
            if (string.IsNullOrWhiteSpace(provider.Name))
            {
                throw new XDGeneralException(Language.Translate(41130));
            }

            // Replaces any earlier registration for the whole process, because the field is
            // static.
            _taxFreeProvider = provider;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxFreeManager"/> class.
        /// </summary>
        public TaxFreeManager()
            : this(Db.CurrentDatabase)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxFreeManager"/> class using a custom database connection.
        /// </summary>
        public TaxFreeManager(DbUniversal context)
        {
            // The context is stored without a null check; the constructor without parameters
            // passes Db.CurrentDatabase here.
            _currentDb = context;
        }

        /// <summary>
        /// Gets a list of eligible products to TaxFree from a <see cref="DocumentBodyBE"/> list.
        /// </summary>
        public List<DocumentBodyBE> GetEligibleProducts(List<DocumentBodyBE> details)
        {
            // Returns a new list holding the same detail objects, in their original order; an
            // empty input gives an empty list.
            var eligibleProducts = new List<DocumentBodyBE>();

            foreach (var detail in details)
            {
                // Item groups come from the global in-memory list, so a detail whose group id has
                // no match there has a null group.
                var itemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == detail.ItemGroupId);

                // A detail is dropped if its group is unknown, its group is marked NotElegible, or
                // its item type is Other. Other is the type this class later uses for the surety
                // line.
                if (itemGroup == null
                    || itemGroup.TaxFreeClassification == TaxFreeClassification.NotElegible
                    || detail.ItemType == TypeOfItem.Other)
                {
                    continue;
                }

                eligibleProducts.Add(detail);
            }

            return eligibleProducts;
        }

        /// <summary>
        /// Validates if it is possible to issue a TaxFree. Throws a <see cref="DocumentValidationException"/> if not.
        /// </summary>
        /// <param name="documentType">The document type of the document.</param>
        /// <param name="taxFreeSettings">The TaxFree settings to validate.</param>
        /// <param name="details">The list of details.</param>
        /// <param name="eligibleProducts">The list of eligible products to TaxFree.</param>
        /// <returns>
        /// <c>true</c> if the issue of a TaxFree is possible.
        /// </returns>
        public bool ValidateTaxFree(XConfigDocumentsTypesBE documentType, TaxFreeSettings taxFreeSettings, List<Tuple<string, DocumentBodyBE>> details, out List<Tuple<string, DocumentBodyBE>> eligibleProducts)
        {
            // The checks run in a fixed order and the first failure throws, so a caller only ever
            // sees one message. The settings are checked first, then the document type, then the
            // surety item, then the products.
            if (taxFreeSettings == null)
            {
                throw new DocumentValidationException(Language.Translate(41136));
            }

            if (!taxFreeSettings.IsActive)
            {
                throw new DocumentValidationException(Language.Translate(41137));
            }

            if (documentType == null)
            {
                throw new DocumentValidationException(Language.Translate(39990));
            }

            // Only the invoice types "FR" and "FT" can carry a tax-free refund; any other type
            // reuses the same message as a missing document type.
            if (documentType.InvoiceType != "FR" && documentType.InvoiceType != "FT")
            {
                throw new DocumentValidationException(Language.Translate(39990));
            }

            // A surety transaction needs a configured surety item key that exists in the global
            // items dictionary, because CalculateNewTaxes later reads that item by key without a
            // check.
            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatSurety && (string.IsNullOrWhiteSpace(taxFreeSettings.SuretyItemKeyId) || !GlobalVars.GlobalDictionaryItems.ContainsKey(taxFreeSettings.SuretyItemKeyId)))
            {
                throw new DocumentValidationException(Language.Translate(41138));
            }

            // The out list is only assigned from this point, so it stays unassigned for the caller
            // whenever one of the earlier checks throws.
            var thereIsANonEligibleProduct = false;
            eligibleProducts = new List<Tuple<string, DocumentBodyBE>>();

            // When the general classification is NotElegible, each line must earn eligibility
            // through its item group. With any other general classification, every detail counts
            // as eligible, whatever its group.
            if (taxFreeSettings.GeneralTaxFreeClassification == TaxFreeClassification.NotElegible)
            {
                foreach (var detail in details)
                {
                    var itemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == detail.Item2.ItemGroupId);

                    // Lines with an unknown group are skipped without setting the flag. The same
                    // happens to Other-type lines in an eligible group. Only a group explicitly
                    // marked NotElegible makes the whole document fail.
                    if (itemGroup != null
                        && itemGroup.TaxFreeClassification != TaxFreeClassification.NotElegible
                        && detail.Item2.ItemType != TypeOfItem.Other)
                    {
                        eligibleProducts.Add(detail);
                    }
                    else if (itemGroup != null && itemGroup.TaxFreeClassification == TaxFreeClassification.NotElegible)
                    {
                        thereIsANonEligibleProduct = true;
                    }
                }
            }
            else
            {
                // Copies the same tuple references, so later changes to the details also show
                // through the eligible list.
                eligibleProducts.AddRange(details);
            }

            // The three product checks run in this order: there must be at least one eligible
            // line, their net total must reach the minimum, and no line may be non-eligible. For
            // example, eligible lines of 30 and 15 fail the minimum with 45, even when no
            // non-eligible line exists.
            if (eligibleProducts.Count < 1)
            {
                throw new DocumentValidationException(Language.Translate(41139));
            }

            // TotalNetAmount is summed before tax. Lines of 40 and 10 reach exactly 50 and pass,
            // because only a total below 50 fails.
            if (eligibleProducts.Sum(item => item.Item2.TotalNetAmount) < 50)
            {
                throw new DocumentValidationException(Language.Translate(41140));
            }

            // Checked last, so a document with no eligible lines, or too small a total, reports
            // that problem instead.
            if (thereIsANonEligibleProduct)
            {
                throw new DocumentValidationException(Language.Translate(41141));
            }

            return true;
        }

        /// <summary>
        /// Validates if it is possible to issue a TaxFree. Returns an error message if not.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="taxFreeSettings">The TaxFree settings to use.</param>
        /// <param name="manager">The document manager. Use the same manager you use to manipulate the document.</param>
        /// <returns>
        /// A successful response if the issue of a TaxFree is possible; 
        /// A response holding the error message if it is not possible to issue a TaxFree.
        /// </returns>
        public FunctionResponse ValidateTaxFree(SalesDocument document, TaxFreeSettings taxFreeSettings, SalesDocumentManager manager)
        {
            // Unlike the overload above, this one throws nothing for validation failures. It
            // collects an error in the response and stops at the first failed check.
            var response = new FunctionResponse(true);

            // An existing document never reaches the product checks. It gets an error only when no
            // customer identification number is set; otherwise the response returns as successful
            // right here.
            if (!document.IsNew)
            {
                if (string.IsNullOrWhiteSpace(document.ExtraInfo.CustomerIdentificationNumber))
                {
                    response.AppendError("A emissão de TaxFree apenas é possível para novos documentos. Anule (com duplicado) este documento, para poder emitir o TaxFree do mesmo.");
                }

                return response;
            }

            // Same invoice-type rule as the overload that throws, but reported through the
            // response.
            if (document.InvoiceType != "FR" && document.InvoiceType != "FT")
            {
                response.AppendError(Language.Translate(39990));
                return response;
            }

            // Surety mode needs a valid surety item, because CalculateNewTaxes reads it from
            // GlobalVars.GlobalDictionaryItems by key when it has to create the surety line.
            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatSurety && (string.IsNullOrWhiteSpace(taxFreeSettings.SuretyItemKeyId) || !GlobalVars.GlobalDictionaryItems.ContainsKey(taxFreeSettings.SuretyItemKeyId)))
            {
                response.AppendError("O artigo para caução TaxFree não foi configurado ou não existe.");
                return response;
            }

            var thereIsANonEligibleProduct = false;
            var eligibleProducts = new List<SalesDocumentDetail>();

            // suretyDetail keeps the last Other-type line seen, and suretyCount counts them, so a
            // surety line from an earlier run can be recognised.
            if (taxFreeSettings.GeneralTaxFreeClassification == TaxFreeClassification.NotElegible)
            {
                SalesDocumentDetail suretyDetail = null;
                var suretyCount = 0;
                foreach (var detail in document.Details)
                {
                    // Null details and details without an item group are skipped; they neither
                    // count as eligible nor mark the document as non-eligible.
                    if (detail == null || detail.ItemGroup == null)
                    {
                        continue;
                    }

                    // Lines in New state that are not eligible are ignored. Only such lines in any
                    // other state set the non-eligible flag.
                    if (detail.ItemGroup.TaxFreeClassification != TaxFreeClassification.NotElegible && detail.Item.ItemType != TypeOfItem.Other)
                    {
                        eligibleProducts.Add(detail);
                    }
                    else if (detail.State != DetailStateType.New)
                    {
                        thereIsANonEligibleProduct = true;
                    }

                    // Other-type lines are tracked separately from the eligibility test, since
                    // they are taken to be an existing surety line.
                    if (detail.Item.ItemType == TypeOfItem.Other)
                    {
                        suretyDetail = detail;
                        suretyCount++;
                    }
                }

                // With exactly one Other-type line, that line is removed from the document and the
                // non-eligible flag is cleared, so a leftover surety line does not block
                // validation. With two or more, nothing is removed and the flag stays as computed.
                if (suretyCount == 1)
                {
                    document.Details.Remove(suretyDetail);
                    thereIsANonEligibleProduct = false;
                }
            }
            else
            {
                // Every detail counts as eligible, including nulls and Other-type lines; the
                // net-total check below then sums them all.
                eligibleProducts.AddRange(document.Details);
            }

            // Only one product error is added. Having no eligible lines takes precedence over the
            // minimum total, and the minimum total takes precedence over non-eligible lines.
            if (eligibleProducts.Count < 1)
            {
                response.AppendError("Este documento não possui nenhum artigo elegível para TaxFree.");
            }
            else if (eligibleProducts.Sum(item => item.TotalNetAmount) < 50)
            {
                response.AppendError("O documento não possui o valor mínimo de 50€ + IVA em artigos elígivel para TaxFree.");
            }
            else if (thereIsANonEligibleProduct)
            {
                response.AppendError("Todos os artigos constantes do documento devem ter classificação TaxFree.");
            }

            // The registered provider's own validation runs only after the built-in checks pass,
            // and its result is merged into the same response.
            if (response.Success && _taxFreeProvider != null)
            {
                response.Merge(_taxFreeProvider.Validate(document, taxFreeSettings));
            }

            if (response.Success)
            {
                //Raises the event to let clients to use eligibleProducts and eligibleTax. Sets response.Success = false if event args has cancel = true
                List<TaxValue> eligibleTax = null;
                // A failed tax calculation becomes an error message instead of an exception, and
                // the Success check below then skips the summary.
                try
                {
                    // The first pass uses changeCurrentTaxes false, so it only gathers the taxes
                    // shown in the summary. Eligible lines are moved to the exempt tax only after
                    // the summary is accepted.
                    eligibleTax = CalculateNewTaxes(eligibleProducts, document.Details, taxFreeSettings, manager, false);
                }
                catch (Exception ex)
                {
                    response.AppendError(ex.Message);
                }

                if (response.Success)
                {
                    // TotalRefund is the sum of TaxAmount over the collected original taxes. The
                    // eligible lines are wrapped in a new ObservableCollection for the handler,
                    // which is reached through GlobalVars.ShowTaxFreeSummary.
                    var args = new TaxFreeSummaryEventArgs() { SaleTransaction = document, EligibleDetails = new ObservableCollection<SalesDocumentDetail>(eligibleProducts), TotalRefund = eligibleTax.Sum(x => x.TaxAmount), Settings = taxFreeSettings };
                    GlobalVars.ShowTaxFreeSummary(this, args);
                    // A cancelled summary fails the response and leaves OriginalTaxes untouched.
                    // Otherwise the second pass rewrites the document's lines and stores the taxes
                    // it returns for GenerateTaxFree.
                    if (args.Cancel)
                    {
                        response.Success = false;
                    }
                    else
                    {
                        //Saves the original taxes to use them for the file upload.
                        document.ExtraInfo.OriginalTaxes = CalculateNewTaxes(eligibleProducts, document.Details, taxFreeSettings, manager, true);
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Calculates all the new taxes for a given list of eligible products and manipulates the details overall taxes where needed.
        /// </summary>
        /// <param name="eligibleProducts">The list of eligible products.</param>
        /// <param name="allDetails">The all detail list of the document.</param>
        /// <param name="taxFree">The TaxFree settings to use.</param>
        /// <returns>A collection of original taxes.</returns>
        public List<TaxValue> CalculateNewTaxes(List<Tuple<string, DocumentBodyBE>> eligibleProducts, List<Tuple<string, DocumentBodyBE>> allDetails, TaxFreeSettings taxFree)
        {
            // For VatPaid, it only snapshots each eligible row's current tax figures and changes
            // nothing. For any other transaction type, it rewrites and saves the rows. The
            // returned list holds one entry per eligible row, in the list's order.
            var originalTaxes = new List<TaxValue>();

            if (taxFree.TransactionType == TaxFreeTransactionType.VatPaid)
            {
                originalTaxes = eligibleProducts.Select(x => new TaxValue
                {
                    Tax = x.Item2.TaxValue,
                    Id = x.Item2.TaxId,
                    TaxAmount = x.Item2.TotalTaxAmount,
                    TaxIncidenceAmount = x.Item2.TotalIncome,
                    TaxTotalAmount = x.Item2.TotalAmount,
                    SecondaryTax = x.Item2.SecondTaxId,
                    SecondaryTaxAmount = x.Item2.SecondTaxValue
                }).ToList();
            }
            else
            {
                // Running total of the VAT removed from eligible rows. In surety mode it becomes
                // the price of the surety row.
                decimal suretyTotalTaxAmount = 0;

                var d = new DocumentBodyBO(_currentDb);
                var taxProvider = new TaxCodeProvider(_currentDb);
                var sdProvider = new SalesDocumentProvider(_currentDb);

                #region "Calculate new taxes and details taxes"
                // Each row is recalculated and saved on its own, and the surety row is updated
                // after every row. The surety price therefore grows as the loop goes: with VAT of
                // 23 and 10 on two rows, it is 23 after the first and 33 after the second.
                foreach (var item in eligibleProducts)
                {
                    // A row that is not yet on the exempt tax has its current figures recorded as
                    // the original tax before it is switched.
                    if (item.Item2.TaxId != taxFree.VatExemptTaxId)
                    {
                        // The exempt tax is looked up again for every row, for the region in the
                        // global configuration.
                        var tax = taxProvider.GetPrimaryTax(taxFree.VatExemptTaxId, GlobalVars.GlobalXConfigBE.RegionId);

                        //Adds the taxValue to have been sent for the XML file.
                        originalTaxes.Add(new TaxValue
                        {
                            Tax = item.Item2.TaxValue,
                            Id = item.Item2.TaxId,
                            TaxAmount = item.Item2.TotalTaxAmount,
                            TaxIncidenceAmount = item.Item2.TotalIncome,
                            TaxTotalAmount = item.Item2.TotalAmount,
                            SecondaryTax = item.Item2.SecondTaxId,
                            SecondaryTaxAmount = item.Item2.SecondTaxValue
                        });

                        if (taxFree.TransactionType == TaxFreeTransactionType.VatSurety)
                        {
                            suretyTotalTaxAmount += item.Item2.TotalTaxAmount;
                        }

                        // RetailPrice is set to the net price before the tax changes, so that
                        // CalculateBody keeps the net amount and only the tax part changes.
                        item.Item2.RetailPrice = item.Item2.NetPrice;
                        item.Item2.TaxId = tax.Id;
                        item.Item2.TaxValue = tax.Tax;
                        d.CalculateBody(item.Item2, true);

                        // Persists the recalculated row under the tuple's string right away, so a
                        // failure later in the loop leaves earlier rows already saved.
                        sdProvider.DocumentBodyUpdate(item.Item2, item.Item1);
                    }
                    else
                    {
                        // A row already on the exempt tax resolves the primary tax for its current
                        // TaxId, applies it again, and recalculates before recording.
                        var originalTax = taxProvider.GetPrimaryTax(item.Item2.TaxId, GlobalVars.GlobalXConfigBE.RegionId);

                        // The clone keeps the row's figures from before the recalculation, so its
                        // TotalTaxAmount, not the new one, is what goes into the surety total.
                        var beforeChangeDetail = item.Item2.Clone(true);
                        item.Item2.RetailPrice = item.Item2.NetPrice;
                        item.Item2.TaxId = originalTax.Id;
                        item.Item2.TaxValue = originalTax.Tax;
                        d.CalculateBody(item.Item2, true);

                        // Added in every non-VatPaid mode, but only read when the mode is
                        // VatSurety.
                        suretyTotalTaxAmount += beforeChangeDetail.TotalTaxAmount;

                        originalTaxes.Add(new TaxValue
                        {
                            Tax = item.Item2.TaxValue,
                            Id = item.Item2.TaxId,
                            TaxAmount = item.Item2.TotalTaxAmount,
                            TaxIncidenceAmount = item.Item2.TotalIncome,
                            TaxTotalAmount = item.Item2.TotalAmount,
                            SecondaryTax = item.Item2.SecondTaxId,
                            SecondaryTaxAmount = item.Item2.SecondTaxValue
                        });

                        sdProvider.DocumentBodyUpdate(item.Item2, item.Item1);
                    }

                    // The surety row is created at most once. After the first insert it is
                    // appended to allDetails, so later rows find it as the first Other-type tuple
                    // and only update its price.
                    if (taxFree.TransactionType == TaxFreeTransactionType.VatSurety)
                    {
                        // The first Other-type tuple in allDetails is taken as the surety row,
                        // whether it was there from the start or inserted earlier in this loop.
                        var suretyDetail = allDetails.FirstOrDefault(x => x.Item2.ItemType == TypeOfItem.Other)?.Item2;

                        if (suretyDetail != null)
                        {
                            suretyDetail.RetailPrice = suretyTotalTaxAmount;
                            d.CalculateBody(suretyDetail, true);
                            sdProvider.DocumentBodyUpdate(suretyDetail, item.Item1);
                        }
                        else
                        {
                            // The surety item is read from the global dictionary by key.
                            // ValidateTaxFree makes sure this key exists before this point.
                            var itemBe = GlobalVars.GlobalDictionaryItems[taxFree.SuretyItemKeyId];
                            var tax = taxProvider.GetPrimaryTax(taxFree.VatExemptTaxId, GlobalVars.GlobalXConfigBE.RegionId);

                            // The new surety row is a clone of the current eligible row, given a
                            // new Guid, the surety item's key, group, description and type, a
                            // quantity of 1, the accumulated amount as price, and the exempt tax.
                            var detail = item.Item2.Clone(true);
                            detail.Guid = Guid.NewGuid();
                            detail.ItemKeyId = itemBe.KeyId;
                            detail.ItemGroupId = itemBe.GroupId;
                            detail.ItemDescription = itemBe.Description;
                            detail.ItemType = itemBe.ItemType;
                            detail.Quantity = 1;
                            detail.RetailPrice = suretyTotalTaxAmount;
                            detail.TaxId = tax.Id;
                            detail.TaxValue = tax.Tax;

                            d.CalculateBody(detail, true);
                            sdProvider.DocumentBodyInsert(detail, item.Item1);

                            // Appending to the caller's allDetails is what lets the next row
                            // update this surety row instead of inserting another one.
                            allDetails.Add(new Tuple<string, DocumentBodyBE>(item.Item1, detail));
                        }
                    }
                }
                #endregion
            }

            // Holds the pre-exemption tax figures for each eligible row, which the XML path later
            // uses to build the refund amount.
            return originalTaxes;
        }

        /// <summary>
        /// Calculates all the new taxes for a given list of eligible products and manipulates the details overall taxes where needed.
        /// </summary>
        /// <param name="eligibleProducts">The list of eligible products.</param>
        /// <param name="allDetails">The all detail list of the document.</param>
        /// <param name="taxFree">The TaxFree settings to use.</param>
        /// <returns>A collection of original taxes.</returns>
        private List<TaxValue> CalculateNewTaxes(List<SalesDocumentDetail> eligibleProducts, ObservableCollection<SalesDocumentDetail> allDetails, TaxFreeSettings taxFree, SalesDocumentManager salesDocumentManager, bool changeCurrentTaxes)
        {
            // Works through the document manager instead of saving rows directly. With
            // changeCurrentTaxes false it only collects the original taxes and leaves the
            // non-exempt lines as they are. With true it also moves those lines to the exempt tax,
            // keeps the surety line in step, and recalculates the document after each line.
            var originalTaxes = new List<TaxValue>();

            if (taxFree.TransactionType == TaxFreeTransactionType.VatPaid)
            {
                // VatPaid returns clones of the current tax values, so later changes to the
                // details do not alter the returned list.
                originalTaxes = eligibleProducts.Select(x => x.TaxValue.Clone()).ToList();
            }
            else
            {
                // If no primary tax is found for the exempt tax id, the code stays 0. Lines are
                // then compared with and switched to tax id 0.
                var exemptTaxCode = 0;
                var taxProvider = new TaxCodeProvider(_currentDb);
                var tax = taxProvider.GetPrimaryTax(taxFree.VatExemptTaxId, GlobalVars.GlobalXConfigBE.RegionId);
                if (tax != null)
                {
                    exemptTaxCode = tax.Id;
                }

                // One detail manager is reused for every line; each Init points it at the next
                // line before its Set calls.
                var detailManager = salesDocumentManager.DetailManager;
                decimal suretyTotalTaxAmount = 0;

                #region "Calculate new taxes and details taxes"
                foreach (var item in eligibleProducts)
                {
                    // Reset for every line; it holds the net price that is written back after the
                    // tax changes.
                    decimal detailOldPrice = 0;
                    // Lines not on the exempt tax record a clone of their current tax. They are
                    // only changed when changeCurrentTaxes is true.
                    if (item.TaxValue.Id != exemptTaxCode)
                    {
                        originalTaxes.Add(item.TaxValue.Clone());

                        // The VAT is added to the surety total before the tax is switched, because
                        // TotalTaxAmount changes once the line is exempt.
                        if (changeCurrentTaxes)
                        {
                            if (taxFree.TransactionType == TaxFreeTransactionType.VatSurety)
                            {
                                suretyTotalTaxAmount += item.TotalTaxAmount;
                            }

                            // The net price is read after Init and set again after SetTaxId, so
                            // the line keeps its net amount and loses only its VAT.
                            detailManager.Init(item, false, false);

                            detailOldPrice = item.Price.NetPrice;
                            detailManager.SetTaxId(exemptTaxCode);
                            detailManager.SetPrice(detailOldPrice);
                        }
                    }
                    else
                    {
                        // For a line already on the exempt tax, the original rate comes from the
                        // tax configured on the item itself.
                        var originalTax = detailManager.GetTaxValue(item.Item.Tax1);

                        // The manager is pointed at a clone, so the rate is re-applied to a copy
                        // whose pre-change TotalTaxAmount feeds the surety total.
                        var beforeChangeDetail = item.Clone();
                        detailManager.Init(beforeChangeDetail, false, false);

                        detailOldPrice = beforeChangeDetail.Price.NetPrice;
                        // With tax-included pricing, the net price is converted to a price
                        // including the original rate before SetPrice, to match how the document
                        // expects prices to be entered.
                        if (salesDocumentManager.CurrentDocument.HasTaxIncludedPrices)
                        {
                            detailOldPrice = Calculate.CalculateTaxIncludedPrice(detailOldPrice, originalTax.Tax);
                        }

                        detailManager.SetTaxValue(originalTax);
                        detailManager.SetPrice(detailOldPrice);

                        // Unlike the non-exempt branch, this adds to the surety total whatever the
                        // transaction type and whether changeCurrentTaxes is set; the total is
                        // only used in surety mode.
                        suretyTotalTaxAmount += beforeChangeDetail.TotalTaxAmount;

                        originalTaxes.Add(originalTax);
                    }

                    // Surety upkeep and document recalculation happen once per eligible line, so
                    // the document totals are refreshed after every change.
                    if (changeCurrentTaxes)
                    {
                        if (taxFree.TransactionType == TaxFreeTransactionType.VatSurety)
                        {
                            // The first Other-type detail in the document is taken as the surety
                            // line and repriced to the running total.
                            var suretyDetail = allDetails.FirstOrDefault(x => x.Item.ItemType == TypeOfItem.Other);

                            if (suretyDetail != null)
                            {
                                detailManager.Init(suretyDetail, false, false);
                                detailManager.SetPrice(suretyTotalTaxAmount);
                            }
                            else
                            {
                                // With no surety line yet, a new one is built from the surety item
                                // found in GlobalVars.GlobalDictionaryItems with quantity 1, then
                                // committed. Later lines find it through the search above.
                                var itemBe = GlobalVars.GlobalDictionaryItems[taxFree.SuretyItemKeyId];

                                // A trailing detail in New state is removed before the surety line
                                // is added. This throws if the document has no details at all.
                                var lastDetail = allDetails.Last();
                                if (lastDetail.State == DetailStateType.New)
                                {
                                    allDetails.Remove(lastDetail);
                                }

                                detailManager.Init(true, false);
                                detailManager.SetQuantity(1, false, true);
                                detailManager.SetItem(itemBe, ItemDetailAdditionFlags.None);
                                detailManager.SetPrice(suretyTotalTaxAmount);
                                detailManager.Commit(false, false, false);
                            }
                        }

                        // Recalculates the whole document after each eligible line while the
                        // current taxes are being changed.
                        salesDocumentManager.Calculate();
                    }
                }
                #endregion
            }

            return originalTaxes;
        }

        /// <summary>
        /// Generates a new TaxFree for a given document and products.
        /// </summary>
        /// <param name="header">The document header.</param>
        /// <param name="eligibleProducts">The list of eligible products.</param>
        /// <param name="taxFreeSettings">The TaxFree settings to use.</param>
        public void GenerateTaxFree(DocumentHeaderBE header, List<DocumentBodyBE> eligibleProducts, Entity customer, SalesDocumentExtraInfo extraInfo, TaxFreeSettings taxFreeSettings)
        {            
            // With a registered provider, issuing is handed over completely; none of the XML
            // building below runs.
            if (_taxFreeProvider != null)
            {
                // Provider settings are loaded once: a fresh instance from the provider is filled
                // by ConfigProvider and stored on the settings object, so later calls reuse it.
                if (taxFreeSettings.ProviderSettings == null)
                {
                    var configProvider = new ConfigProvider(_currentDb);
                    var instance = _taxFreeProvider.NewSettingsInstance();
                    configProvider.Get(instance);
                    taxFreeSettings.ProviderSettings = instance;
                }
                _taxFreeProvider.IssueTaxFree(header, eligibleProducts, taxFreeSettings.ProviderSettings);
                return;
            }

            // Slashes in the document identifier become underscores so it can be used as a file
            // name; "FT A/12" gives "FT A_12.xml" under DefaultFilePath.
            var filename = header.DocumentIdentifier.Replace('/', '_') + ".xml";
            var rootPath = Path.Combine(taxFreeSettings.DefaultFilePath, filename);

            var calculatedTaxes = new List<CalculatedTax>();
            var productList = new List<InvoiceLine>();

            #region "Product List"
            // One invoice line per eligible product, in the given order. The product class is the
            // item group's tax-free classification, or null when the group is not found.
            foreach (var detail in eligibleProducts)
            {
                var serialNumbers = new List<string>();
                // Serial numbers are copied only when the list exists and is not empty; otherwise
                // the line gets an empty list.
                if (detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0)
                {
                    foreach (var sn in detail.ListItemSerialNumber)
                    {
                        serialNumbers.Add(sn.Identifier1);
                    }
                }

                var itemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == detail.ItemGroupId);
                productList.Add(new InvoiceLine
                {
                    ProductClass = itemGroup?.TaxFreeClassification.ToString(),
                    ProductDescription = detail.ItemDescription,
                    Quantity = detail.Quantity,
                    TaxBaseTotal = detail.TotalNetAmount,
                    SerialNumber = serialNumbers
                });
            }
            #endregion

            #region "Vat Paid value"
            // Built from extraInfo.OriginalTaxes, not from the products' current taxes, since
            // eligible rows may already carry the exempt tax.
            decimal totalVat = 0;

            foreach (var variavel in extraInfo.OriginalTaxes)
            {
                // Taxes are grouped by rate rounded to two decimals, and each amount is rounded
                // before it is added. For 23% with 10.004 and 5.006, the group holds 10.00 + 5.01
                // = 15.01, while totalVat adds the raw amounts to 15.010.
                var calculatedTax = calculatedTaxes.FirstOrDefault(x => x.TaxPercentage == Math.Round(variavel.Tax, 2));
                if (calculatedTax == null)
                {
                    calculatedTaxes.Add(new CalculatedTax { TaxPercentage = Math.Round(variavel.Tax, 2), TaxAmount = Math.Round(variavel.TaxAmount, 2) });
                }
                else
                {
                    calculatedTax.TaxAmount += Math.Round(variavel.TaxAmount, 2);
                }

                // totalVat uses unrounded amounts; it is only rounded to two decimals when written
                // as RefundableAmount.
                totalVat += variavel.TaxAmount;
            }

            // A percentage of 0 means the full VAT is refunded. Otherwise, for example, 15.01 at
            // 80 becomes 12.008, which is written as 12.01.
            if (taxFreeSettings.RefundablePercentage != 0)
            {
                totalVat = totalVat * (taxFreeSettings.RefundablePercentage / 100);
            }
            #endregion

            #region "Refund Type"
            // VatPaid maps to 1 and VatExempt to 2; any other type, including VatSurety, stays 0.
            var refundType = 0;
            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatPaid)
            {
                refundType = 1;
            }

            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatExempt)
            {
                refundType = 2;
            }
            #endregion

            // This instance only serves to call GenerateXML; the data written to rootPath is the
            // second object built inline.
            var tfObject = new TaxFreeFileUpload();

            // The refund company falls back to the seller's VAT number when none is configured.
            // InvoiceDate is today's date in yyyy-MM-dd, not the document's own date.
            tfObject.GenerateXML(rootPath, new TaxFreeFileUpload
            {
                Seller = new Seller { TaxRegistrationNumber = SolroMex.ClientVat, BusinessName = SolroMex.ClientFiscalName },
                Buyer = new Buyer
                {
                    Name = customer.Name,
                    IdentityDoc = new IdentityDoc { Type = 0, Number = extraInfo.CustomerIdentificationNumber, CountryCode = extraInfo.CustomerIdentificationIssuerCountry },
                    ResidenceCountryCode = extraInfo.CustomerResidenceCountry,
                    TaxRegistrationNumber = customer.Vat,
                    BirthDate = $"{customer.DateOfBirth:yyyy-MM-dd}"
                },
                Refund = new Refund
                {
                    TransactionType = refundType,
                    RefundableAmount = Math.Round(totalVat, 2),
                    RefundCompany = new RefundCompany
                    {
                        TaxRegistrationNumber = string.IsNullOrWhiteSpace(taxFreeSettings.RefundableCompany) ? SolroMex.ClientVat : taxFreeSettings.RefundableCompany
                    }
                },
                Invoice = new Invoice
                {
                    InvoiceIdentifiers = new InvoiceIdentifiers
                    {
                        InvoiceType = header.DocumentKeyId,
                        InvoiceSerie = header.SerieId,
                        InvoiceNumber = header.Number,
                        HashTermination = header.SignatureStampPT
                    },
                    InvoiceType = header.InvoiceType,
                    InvoiceDate = $"{DateTime.Today:yyyy-MM-dd}",
                    CalculatedTaxes = calculatedTaxes,
                    InvoiceLineList = productList
                }
            });
        }

        /// <summary>
        /// Generates a new TaxFree for a given document and products.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="taxFreeSettings">The TaxFree settings to use.</param>
        /// <param name="manager">The document manager.</param>
        public void GenerateTaxFree(SalesDocument document, TaxFreeSettings taxFreeSettings, SalesDocumentManager manager)
        {
            // Same provider hand-off as the other overload, but the provider gets the whole
            // SalesDocument.
            if (_taxFreeProvider != null)
            {
                if (taxFreeSettings.ProviderSettings == null)
                {
                    var configProvider = new ConfigProvider(_currentDb);
                    var instance = _taxFreeProvider.NewSettingsInstance();
                    configProvider.Get(instance);
                    taxFreeSettings.ProviderSettings = instance;
                }
                _taxFreeProvider.IssueTaxFree(document, taxFreeSettings.ProviderSettings);
                return;
            }

            // The file name comes from the document's string identifier, with '/' replaced by '_'.
            var filename = document.GetIdentifier().StringIdentifier.Replace('/','_') + ".xml";
            var rootPath = Path.Combine(taxFreeSettings.DefaultFilePath, filename);

            var calculatedTaxes = new List<CalculatedTax>();
            var productList = new List<InvoiceLine>();
            // Eligible lines are rebuilt with the same rule as GetEligibleProducts: known group,
            // not NotElegible, and not of type Other. This always leaves the surety line out of
            // the product list.
            var eligibleProducts = document.Details.Where(x => x.ItemGroup != null && (x.ItemGroup.TaxFreeClassification != TaxFreeClassification.NotElegible) && x.Item.ItemType != TypeOfItem.Other).ToList();

            #region "Product List"
            foreach (var detail in eligibleProducts)
            {
                var serialNumbers = new List<string>();
                if (detail.ListItemSerialNumber.Count > 0)
                {
                    foreach (var sn in detail.ListItemSerialNumber)
                    {
                        serialNumbers.Add(sn.Identifier1);
                    }
                }

                productList.Add(new InvoiceLine
                {
                    ProductClass = detail.ItemGroup.TaxFreeClassification.ToString(),
                    ProductDescription = detail.Description,
                    Quantity = detail.Quantity,
                    TaxBaseTotal = detail.TotalNetAmount,
                    SerialNumber = serialNumbers
                });
            }
            #endregion

            #region "Vat Paid value"
            decimal totalVat = 0;

            // OriginalTaxes is set by ValidateTaxFree when the summary is accepted. Without it,
            // the taxes are worked out here without changing the document.
            var taxes = document.ExtraInfo.OriginalTaxes;
            if (taxes == null)
            {
                // With changeCurrentTaxes false, lines already switched to the exempt tax report
                // their item's configured tax, so the refund is still based on the original rates.
                taxes = CalculateNewTaxes(eligibleProducts, document.Details, taxFreeSettings, manager, false);
            }

            // Same grouping by rounded rate and unrounded running total as in the row-based
            // overload.
            foreach (var variavel in taxes)
            {
                var calculatedTax = calculatedTaxes.FirstOrDefault(x => x.TaxPercentage == Math.Round(variavel.Tax, 2));
                if (calculatedTax == null)
                {
                    calculatedTaxes.Add(new CalculatedTax { TaxPercentage = Math.Round(variavel.Tax, 2), TaxAmount = Math.Round(variavel.TaxAmount, 2) });
                }
                else
                {
                    calculatedTax.TaxAmount += Math.Round(variavel.TaxAmount, 2);
                }

                totalVat += variavel.TaxAmount;
            }

            // Same refundable-percentage rule: 0 keeps the full VAT.
            if (taxFreeSettings.RefundablePercentage != 0)
            {
                totalVat = totalVat * (taxFreeSettings.RefundablePercentage / 100);
            }
            #endregion

            #region "Refund Type"
            // VatPaid maps to 1 and VatExempt to 2; any other type, including VatSurety, stays 0.
            var refundType = 0;
            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatPaid)
            {
                refundType = 1;
            }

            if (taxFreeSettings.TransactionType == TaxFreeTransactionType.VatExempt)
            {
                refundType = 2;
            }
            #endregion

            var tfObject = new TaxFreeFileUpload();

            // The buyer's data comes from the document and its ExtraInfo; the birth date is
            // formatted yyyy-MM-dd and InvoiceDate is today's date.
            tfObject.GenerateXML(rootPath, new TaxFreeFileUpload
            {
                Seller = new Seller { TaxRegistrationNumber = SolroMex.ClientVat, BusinessName = SolroMex.ClientFiscalName },
                Buyer = new Buyer
                {
                    Name = document.EntityName,
                    IdentityDoc = new IdentityDoc { Type = 0, Number = document.ExtraInfo.CustomerIdentificationNumber, CountryCode = document.ExtraInfo.CustomerIdentificationIssuerCountry },
                    ResidenceCountryCode = document.ExtraInfo.CustomerResidenceCountry,
                    TaxRegistrationNumber = document.ClientVat,
                    BirthDate = $"{document.ExtraInfo.CustomerBirthDate:yyyy-MM-dd}"
                },
                Refund = new Refund
                {
                    TransactionType = refundType,
                    RefundableAmount = Math.Round(totalVat, 2),
                    RefundCompany = new RefundCompany
                    {
                        TaxRegistrationNumber = string.IsNullOrWhiteSpace(taxFreeSettings.RefundableCompany) ? SolroMex.ClientVat : taxFreeSettings.RefundableCompany
                    }
                },
                Invoice = new Invoice
                {
                    InvoiceIdentifiers = new InvoiceIdentifiers
                    {
                        InvoiceType = document.DocumentKeyId,
                        InvoiceSerie = document.Series,
                        InvoiceNumber = document.Number,
                        HashTermination = document.SignatureStampPT
                    },
                    InvoiceType = document.InvoiceType,
                    InvoiceDate = $"{DateTime.Today:yyyy-MM-dd}",
                    CalculatedTaxes = calculatedTaxes,
                    InvoiceLineList = productList
                }
            });
        }
    }
}
