/*
 * Validates a sales document line, attaches batches, serial numbers and item issues to it, and
 * then folds it into an existing line when the document rules say repeated items must be grouped.
 * ValidateDetail drives the whole path: validation, batch and serial handling, item issue request,
 * contracts, stock check, merge, and finally discount settings. MustMergeDetail picks the partner
 * line, and CheckDetailMerge or MergeDetails does the combining. MergeDetails moves quantities,
 * volume counts, components, batches, serial numbers and item issues into the kept line, removes
 * the new line from the document and recalculates totals. Several setters work on the manager's
 * current line in _detail, so SetPrice and SetAdvancedDiscountLineSettingToReferences store the
 * line there before calling them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// Returns true only when the line passed validation, stock checks and merging; with notify
        /// false, validation errors are not shown to the user. After a successful merge the passed
        /// line has been removed from the document and marked Merged.
        /// </summary>
        public bool ValidateDetail(SalesDocumentDetail detail, bool notify = true)
        {
            var response = new FunctionResponse(true);

            // Each validator call is an argument, so C# evaluates all nine in order before
            // MergeOnSuccess sees the result. Side effects such as the composite batch handling
            // and ResetIfNew therefore happen whatever the earlier validators returned.
            response.MergeOnSuccess(ValidateDetailBaseProperties(detail))
                    .MergeOnSuccess(ValidateDetailQuantity(detail.Quantity, detail))
                    .MergeOnSuccess(ValidateDetailItemType(detail))
                    .MergeOnSuccess(ValidateDetailMaxDiscount(detail, _documentManager.DocType))
                    .MergeOnSuccess(ValidateMandatoryExtraFields(detail))
                    .MergeOnSuccess(ValidateDetailAttributes(detail))
                    .MergeOnSuccess(ValidadeAdvancementValue(detail, detail.TotalNetAmount))
                    .MergeOnSuccess(ProcessCompositeItemsBatchesAndSerialNumber(detail))
                    .MergeOnSuccess(ValidateTransferWarehouse(detail, _documentManager.CurrentDocument.TypeEntity.StockFlow));

            // A failed validation stops here, before any batches, item issues or contracts are
            // touched.
            if (!response.Success)
            {
                if (notify)
                {
                    response.ShowErrorMessage(true);
                }
                return false;
            }

            // Batches and serial numbers come before the item issue request and the stock check,
            // so both see the line's final batch list.
            ProcessDetailBatchesAndSerialNumbers(detail);

            FunctionResponse registerItemIssueResponse = RequestItemIssue(detail);

            // A failed issue request does not stop the method; its errors are merged into the
            // response and surface through the final return value.
            if (registerItemIssueResponse.Success)
            {
                // set document price last line tax included
                if (_documentManager.DocType == EDocumentType.Sales)
                {
                    var ItemIssue = detail.ItemIssues;
                    // The retail price is taken only when exactly one issue is attached, e.g. one
                    // issue priced 12.50 sets the line's tax-included price to 12.50; two issues
                    // leave the price unchanged.
                    if (ItemIssue != null && ItemIssue.Count == 1 && ItemIssue[0].RetailPrice > 0)
                    {
                        SetTaxIncludedPrice((ItemIssue[0].RetailPrice));
                    }
                }
            }
            else
            {
                response.Merge(registerItemIssueResponse);
            }

            _documentManager.ItemContractManager?.ApplyEntityContracts(_documentManager, detail);


            // Inventory lines skip the stock check. For any other flow a failed stock check
            // returns false at once, without attempting the merge.
            if (detail.StockFlow != StockFlow.inventory
                && !ValidateDetailStock(detail: detail, notify: notify))
            {
                return false;
            }

            response.Merge(ProcessDetailMerge(detail));

            // The error status and text are cleared only when the merge step also succeeded, so a
            // refused merge keeps any previous error on the line.
            if (response.Success)
            {
                detail.ResetStatus(ObjectStatus.Error);
                detail.Error = null;
                SetAdvancedDiscountLineSetting(detail);
            }
            return response.Success;
        }

        /// <summary>
        /// Edited lines keep their batches when the batch quantities already add up to the line
        /// quantity; otherwise the list is cleared and batches are requested again. Example:
        /// quantity 3 with batches 2 and 1 keeps them; quantity 4 with the same batches clears
        /// them. New lines always go through HandleBatches.
        /// </summary>
        private void ProcessDetailBatchesAndSerialNumbers(SalesDocumentDetail detail)
        {
            bool documentRequestBatchOrSerialNumbers = true;
            if (detail.State == DetailStateType.Edit)
            {
                if (detail.Batches != null && detail.Batches.Count > 0)
                {
                    if (detail.Quantity != detail.Batches.Sum(x => x.Quantity))
                    {
                        detail.Batches.Clear();
                    }
                    else
                    {
                        documentRequestBatchOrSerialNumbers = false;
                    }
                }
            }

            var handleBatchesResponse = new FunctionResponse(true);
            if (documentRequestBatchOrSerialNumbers)
            {
                handleBatchesResponse = HandleBatches(detail);
            }

            // Serial numbers are requested only after batch handling succeeded, so a cancelled or
            // failed batch step leaves the serial numbers untouched.
            if (handleBatchesResponse.Success)
            {
                HandleSerialNumbers(detail);
            }
        }

        /// <summary>
        /// Fails without any message when the line is null, has no item key or description, or has
        /// a negative unit price. A unit price of zero passes.
        /// </summary>
        private FunctionResponse ValidateDetailBaseProperties(SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);

            if (detail == null)
            {
                response.Success = false;
            }
            else if (string.IsNullOrWhiteSpace(detail.ItemKeyId))
            {
                response.Success = false;
            }
            else if (string.IsNullOrWhiteSpace(detail.Description))
            {
                response.Success = false;
            }
            else if (detail.UnitPrice < 0)
            {
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// The length check uses the trimmed description. For example, "A " trims to "A", whose
        /// length is 1, so it fails; "AB" passes. Comment-type items and other client country codes
        /// skip the check.
        /// </summary>
        private static FunctionResponse ValidateDetailItemType(SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);
            if (SolroMex.ClientCountryCode == 351 && detail.Item.ItemType != (int)ItemType.comment)
            {
                //'check if Description is null or Empty or White Space
                if (string.IsNullOrWhiteSpace(detail.Description) || (detail.Description.Trim().Length < 2))
                {
                    response.AppendError(Language.Translate(40782));
                }
            }

            return response;
        }

        /// <summary>
        /// Only user-set discounts on sales documents are checked against the maximum discount of
        /// the employee whose Id equals the line's UserId. If no such employee is in the global
        /// list, the line passes. Example: a total discount of 15 against a maximum of 10 marks the
        /// line as Error and fails.
        /// </summary>
        private static FunctionResponse ValidateDetailMaxDiscount(SalesDocumentDetail detail, EDocumentType docType)
        {
            var response = new FunctionResponse(true);
            if (docType != EDocumentType.Sales)
            {
                return response;
            }

            if (detail.DiscountSetByUser == false)
            {
                return response;
            }

            // The lookup runs over the in-memory global employee list, not a database query.
            var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == detail.UserId);
            if (user == null)
            {
                return response;
            }

            if (detail.DiscountPercent.TotalPercentage > user.MaxDiscount)
            {
                detail.SetStatus(ObjectStatus.Error);
                detail.Error = Language.Translate(38488);
                response.Success = false;
            }

            return response;
        }

        private static FunctionResponse ValidateDetailAttributes(SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);

            // An item with attributes must carry an AttributesHolder value. Otherwise, when the
            // line has an attribute list, it must have exactly as many entries as the item
            // defines.
            if (detail.Item.AttributeInfo.HasAttributes && string.IsNullOrEmpty(detail.AttributesHolder))
            {
                response.AppendError(Language.Translate(40778));
            }
            else if (detail.AttributesInfo != null &&
                     detail.AttributesInfo.Attributes != null &&
                     (detail.AttributesInfo.Attributes.Count !=
                      detail.Item.AttributeInfo.Attributes.Count))
            {
                response.AppendError(Language.Translate(40777));
            }

            return response;
        }

        /// <summary>
        /// Runs only with the PackType module licensed, and only for composite items of composite
        /// type that have components. It does nothing when every component that needs batches or
        /// serial numbers already has them.
        /// </summary>
        private FunctionResponse ProcessCompositeItemsBatchesAndSerialNumber(SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);
            // Acrescentar update serialNumbers e batches stocks dos componentes dos items HAPPY OFFER / ITEM OFFER
            if (SolroMex.IsModuleActive(LicenseModules.PackType)
             && detail.Item.ItemType == (int)ItemType.Composite
             && detail.Item.CompositeType == CompositeType.Composite
             && detail.Components != null
             && detail.Components.Count > 0)
            {
                // Finds the first component whose item uses batches but has none, or uses serial
                // numbers but has none; one such component is enough to request batches and
                // serials for all components.
                var notHandledBatchesAndSerialNumbers = detail.Components.Find(x => x.Item.BatchType != null && (x.Batches == null || x.Batches.Count == 0)
                                                                                    || x.Item.SerialNumberType != null && (x.ListItemSerialNumber == null || x.ListItemSerialNumber.Count == 0));

                if (notHandledBatchesAndSerialNumbers != null)
                {
                    bool useAutoFill = true;
                    // Any component that requests batches and whose batch type has auto-fill
                    // turned off switches the whole composite to manual selection for its
                    // components only.
                    foreach (DocumentDetail component in detail.Components)
                    {
                        // RequestBatches is evaluated first, and the BatchType null check comes
                        // before UseAutoFill is read.
                        if (RequestBatches(component)
                            && component.Item.BatchType != null
                            && !component.Item.BatchType.UseAutoFill)
                        {
                            useAutoFill = false;
                            break;
                        }
                    }

                    FunctionResponse batchResponse;
                    if (useAutoFill)
                    {
                        // Auto-fill works across the whole document: every top-level line plus
                        // every component of every composite line. Each component is tagged with
                        // its parent's item key in ComponentBelongs.
                        List<DocumentDetail> masterAndComponentsDetails = new List<DocumentDetail>(_documentManager.CurrentDocument.Details);
                        foreach (SalesDocumentDetail parentDetail in _documentManager.CurrentDocument.Details)
                        {
                            if (parentDetail.HasComponents)
                            {
                                foreach (SalesDocumentDetailComponent component in parentDetail.Components)
                                {
                                    component.ComponentBelongs = parentDetail.ItemKeyId;
                                    masterAndComponentsDetails.Add(component);
                                }
                            }
                        }
                        batchResponse = _documentManager.HandleBatch(masterAndComponentsDetails, autoFill: true);
                    }
                    else
                    {
                        batchResponse = _documentManager.HandleBatch(new List<DocumentDetail>(detail.Components));
                    }

                    FunctionResponse serialNumberResponse = new FunctionResponse(true);
                    if (batchResponse.Success)
                    {
                        // Serial numbers are handled only for this line's components and only
                        // after the batch step succeeded.
                        serialNumberResponse = _documentManager.HandleSerialNumber(new List<DocumentDetail>(detail.Components));
                    }

                    if (!batchResponse.Success || !serialNumberResponse.Success)
                    {
                        // Either step failing calls ResetIfNew and fails the validation.
                        ResetIfNew();
                        response.Success = false;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Applies only to transfer stock flows. A destination of 0 means none was chosen. Both
        /// errors can be appended at once; for example, origin and destination both 0 produce the
        /// missing-destination error and the same-warehouse error.
        /// </summary>
        private static FunctionResponse ValidateTransferWarehouse(SalesDocumentDetail detail, int stockFlow)
        {
            var response = new FunctionResponse(true);
            // Requere armazém destino nos documentos de Transferência de Existências
            if (stockFlow == (int)StockFlow.transfer)
            {
                if (detail.DestinationWarehouse == 0)
                {
                    response.AppendError(Language.Translate(37547));
                }

                // Não deixa transferir para o mesmo armazém
                if (detail.DestinationWarehouse == detail.OriginWarehouse)
                {
                    response.AppendError(Language.Translate(37548));
                }
            }

            return response;
        }

        private FunctionResponse ProcessDetailMerge(SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);
            // Only a line found by MustMergeDetail is merged; otherwise the response stays
            // successful and the line remains as entered.
            if (MustMergeDetail(_documentManager.CurrentDocument.Details, detail, out SalesDocumentDetail mergeDetail))
            {
                // On stock documents, a partner line with a different tax point date sends the
                // decision to CheckDetailMerge, which may ask the user. Returning None there fails
                // the whole validation. Any other case is merged directly.
                if (_documentManager.IsStock && mergeDetail.TaxPointDate != detail.TaxPointDate)
                {
                    switch (CheckDetailMerge(detail, mergeDetail))
                    {
                        case OptionRepeatItemStock.ReplaceOldItem:
                        case OptionRepeatItemStock.AddQuantityToOldItem:
                        case OptionRepeatItemStock.AddQuantityToNewItem:
                            break;
                        case OptionRepeatItemStock.None:
                            response.Success = false;
                            break;
                    }
                }
                else
                {
                    MergeDetails(detail, mergeDetail);
                }
            }
            return response;
        }

        public void SetAdvancedDiscountLineSetting(SalesDocumentDetail detail)
        {
            // Calls the overload with beforeCommiting set to true.
            SetAdvancedDiscountLineSetting(detail, true);
        }

        /// <summary>
        /// Campaigns are applied only to lines whose discount was not yet evaluated. Advanced
        /// discounts then need the licensed module, a new document, a discounts manager, cashier
        /// flow 1 and an invoice type other than "VCH".
        /// </summary>
        public void SetAdvancedDiscountLineSetting(SalesDocumentDetail detail, bool beforeCommiting)
        {
            if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                if (!detail.DiscountWasEvaluated)
                {
                    ApplyCampaign(detail.Item, detail, beforeCommiting);
                }

                if (SolroMex.IsModuleActive(LicenseModules.AdvancedDiscounts) &&
                    _documentManager.CurrentDocument.IsNew &&
                    _documentManager.DiscountsManager != null &&
                    _documentManager.CurrentDocument.TypeEntity.CashierFlow == 1 &&
                    _documentManager.CurrentDocument.InvoiceType != "VCH")
                {
                    HandleAdvancedDiscountLineSetting(detail);
                }
            }
        }

        /// <summary>
        /// Works like SetAdvancedDiscountLineSetting but skips the sales document type check.
        /// Before applying the stored settings, it also makes the line the current _detail and runs
        /// AdvancedDiscountDetailSetup.
        /// </summary>
        public void SetAdvancedDiscountLineSettingToReferences(SalesDocumentDetail detail)
        {
            if (!detail.DiscountWasEvaluated)
            {
                ApplyCampaign(detail.Item, detail, true);
            }
            if (SolroMex.IsModuleActive(LicenseModules.AdvancedDiscounts) &&
                _documentManager.CurrentDocument.IsNew &&
                _documentManager.DiscountsManager != null &&
                _documentManager.CurrentDocument.TypeEntity.CashierFlow == 1 &&
                _documentManager.CurrentDocument.InvoiceType != "VCH")
            {
                _detail = detail;
                AdvancedDiscountDetailSetup();
                HandleAdvancedDiscountLineSetting(detail);
            }
        }

        /// <summary>
        /// Define o preço conforme o IsTaxIncluded
        /// </summary>
        /// <param name="detail"></param>
        public void SetPrice(SalesDocumentDetail detail)
        {
            // The line is stored in _detail first, because the price setters called next take no
            // line argument.
            _detail = detail;
            if (detail.IsTaxIncluded)
            {
                SetTaxIncludedPrice(detail.UnitPrice);
            }
            else
            {
                SetNetPrice(detail.UnitPrice);
            }
        }

        /// <summary>
        /// Negative quantities are allowed on ingoing sales documents, on returnable packages when
        /// the client country code is 351, and on advance items when the country code is 351 or
        /// 244. Every other case returns false.
        /// </summary>
        private bool AllowNegativeQuantity(SalesDocumentDetail detail)
        {
            if (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing
                && _documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                return true;
            }

            if (detail.Item.ItemType == (int)ItemType.ReturnablePackage && SolroMex.ClientCountryCode == 351)
            {
                return true;
            }

            if (detail.Item.ItemType == (int)ItemType.Advance)
            {
                if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only on lines that have an entry in _advancedDiscountSettingsDictionary under their
        /// Guid. It leaves alone lines whose discount the user set and items of type 23.
        /// </summary>
        private void HandleAdvancedDiscountLineSetting(SalesDocumentDetail detail)
        {
            if (!_advancedDiscountSettingsDictionary.ContainsKey(detail.Guid))
            {
                return;
            }

            if (detail.DiscountSetByUser || detail.Item?.ItemType == 23)
            {
                return;
            }

            AdvancedDiscountSettings settings = _advancedDiscountSettingsDictionary[detail.Guid];
            switch (settings.Changes)
            {
                case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                    // The stored amount is per unit, so it is multiplied by the quantity. Example:
                    // 0.50 on a line of 4 sets a discount amount of 2.00.
                    SetDiscountAmount(settings.Amount * detail.Quantity);
                    detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                    break;

                case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                    SetTotalDiscountPercentage(settings.DiscountPercentage);
                    // A zero percentage resets the line status, so a line whose discount drops to
                    // 0 loses its ItemOfferOrDiscount mark.
                    if (settings.DiscountPercentage > 0)
                    {
                        detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                    }
                    else
                    {
                        detail.ResetStatus();
                    }
                    break;

                case AdvancedDiscountSettings.ChangeType.Price:
                    SetPrice(settings.Amount);
                    detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                    break;

                case AdvancedDiscountSettings.ChangeType.PointsAmount:
                    throw new NotImplementedException("");

                case AdvancedDiscountSettings.ChangeType.VoucherAmount:
                    break;

                case AdvancedDiscountSettings.ChangeType.VoucherPercentage:
                    break;
            }
        }

        /// <summary>
        /// Valida a quantidade
        /// </summary>
        /// <param name="quantity"></param>
        public bool ValidateDetailQuantity(decimal quantity)
        {
            // Validates against the manager's current _detail, not against a line passed in.
            return ValidateDetailQuantity(quantity, _detail).Success;
        }

        private FunctionResponse ValidateDetailQuantity(decimal quantity, SalesDocumentDetail detail)
        {
            var response = new FunctionResponse(true);

            // A negative quantity fails unless AllowNegativeQuantity allows it. Example: -1 of an
            // ordinary item on an outgoing sales document fails.
            if (quantity < 0 && !AllowNegativeQuantity(detail))
            {
                response.Success = false;
            }

            // Zero passes only on count and inventory flows, where a counted quantity of 0 is
            // meaningful. Other flows reject it.
            if (quantity == 0 && _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.count
                && _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.inventory)
            {
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// Verificar se o registo introduzido dever ser agrupado com outro.
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        internal bool MustMergeDetail(IEnumerable<SalesDocumentDetail> currentDetails, SalesDocumentDetail detail, out SalesDocumentDetail mergeDetail)
        {
            // Count and inventory documents look for another line, by a different Guid, with the
            // same item key (compared case-insensitively) and the same AttributesHolder. Other
            // flows use FindForGroup and only group new, non-comment lines whose item has
            // GroupOnOrders set.
            bool merge = false;

            mergeDetail = null;
            if (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.count
                || _documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.inventory)
            {
                mergeDetail = currentDetails.FirstOrDefault(x => x.Guid != detail.Guid && !string.IsNullOrEmpty(x.ItemKeyId) && x.ItemKeyId.Equals(detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && x.AttributesHolder == detail.AttributesHolder);
            }
            else
            {
                if ((_documentManager.IsSale || _documentManager.IsStock)
                    && detail.Item != null
                    && detail.Item.ItemType != (int)ItemType.comment
                    && detail.Item.GroupOnOrders
                    && detail.State == DetailStateType.New)
                {
                    mergeDetail = currentDetails.FindForGroup(detail, true);
                }
                //T48301 - Agrupar artigos na diferenciação de compras.
                else if (_documentManager.IsPurchase
                         && detail.Item != null
                         && detail.Item.ItemType != (int)ItemType.comment
                         && detail.Item.GroupOnOrders
                         && detail.State == DetailStateType.New
                         && (_documentManager.CurrentDocument.TypeEntity.InvoiceType == "NGT"
                          || _documentManager.CurrentDocument.TypeEntity.InvoiceType == "GAF"
                          || _documentManager.CurrentDocument.TypeEntity.InvoiceType == "GDF"
                          || _documentManager.CurrentDocument.TypeEntity.InvoiceType == "NEF"
                          || _documentManager.CurrentDocument.TypeEntity.InvoiceType == "DIF")
                        )
                {
                    mergeDetail = currentDetails.FindForGroup(detail, true);
                }
            }
            // mergeDetail stays null, and the method returns false, when no rule applied or no
            // partner line was found.
            if (mergeDetail != null)
            {
                merge = true;
            }

            return merge;
        }

        /// <summary>
        /// Verificar opção para guardar na linha sempre opção selecionada
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="tmpDetail"></param>
        internal OptionRepeatItemStock CheckDetailMerge(SalesDocumentDetail detail, SalesDocumentDetail tmpDetail)
        {
            // A preset RepeatedStockOption on the document manager skips the question. Only None
            // raises the event, and the handler's SelectedOption is taken as the answer.
            OptionRepeatItemStock result = _documentManager.RepeatedStockOption;
            if (result == OptionRepeatItemStock.None)
            {
                var args = new NotifyRepeatedItemStockEventArgs
                {
                    CurrentDetail = tmpDetail,
                    NewDetail = detail
                };
                _documentManager.OnNotifyRepeatedItemStock(args);
                result = args.SelectedOption;
            }

            // ReplaceOldItem drops the existing line and keeps the new one. AddQuantityToOldItem
            // folds the new line into the existing one. AddQuantityToNewItem removes the existing
            // line and folds it into the new one, so the new line survives with both quantities.
            if (result == OptionRepeatItemStock.ReplaceOldItem)
            {
                _documentManager.CurrentDocument.Details.Remove(tmpDetail);
                UpdateDetailTotals(detail, true, false);
            }
            else if (result == OptionRepeatItemStock.AddQuantityToOldItem)
            {
                MergeDetails(detail, tmpDetail);
                UpdateDetailTotals(tmpDetail, false, false);
                // MergeDetails already removes its first argument from the document; this second
                // Remove covers the path where MergeDetails returned early.
                _documentManager.CurrentDocument.Details.Remove(detail);
            }
            else if (result == OptionRepeatItemStock.AddQuantityToNewItem)
            {
                _documentManager.CurrentDocument.Details.Remove(tmpDetail);
                MergeDetails(tmpDetail, detail);
                UpdateDetailTotals(detail, true, false);
            }

            return result;
        }

        /// <summary>
        /// Folds detail into mergeDetail; detail is removed from the document and marked Merged
        /// only when the merge completes.
        /// </summary>
        internal void MergeDetails(SalesDocumentDetail detail, SalesDocumentDetail mergeDetail)
        {
            // An issue with no Guid match in this line means the merge cannot be completed, so
            // nothing is combined and the new line stays in the document without being marked Merged.
            if (detail.ItemIssues is { Count: > 0 }
                && detail.ItemIssues.Exists(issue => mergeDetail.ItemIssues == null || !mergeDetail.ItemIssues.Exists(x => x.Guid == issue.Guid)))
            {
                return;
            }

            // Quantity and volume count are added first, because the component, batch and serial
            // numbers follow the same totals. Example: 3 on the kept line plus 2 on the new line
            // gives 5.
            mergeDetail.Quantity += detail.Quantity;
            mergeDetail.VolumeCount += detail.VolumeCount;
            if (mergeDetail.HasComponents)
            {
                MergeComponents(detail, mergeDetail);
            }

            if (detail.Batches is { Count: > 0 })
            {
                // An empty list is created on the kept line when it has none, so the new line's
                // batches can be added to it.
                mergeDetail.Batches ??= [];
                MergeBatches(detail.Batches, mergeDetail.Batches);
            }

            if (detail.ListItemSerialNumber is { Count: > 0 })
            {
                mergeDetail.ListItemSerialNumber ??= [];
                mergeDetail.ListItemSerialNumber.AddRange(detail.ListItemSerialNumber);
            }

            if (detail.ItemIssues is { Count: > 0 })
            {
                mergeDetail.ItemIssues ??= [];
                // If any item issue has no partner with the same Guid, the added quantity and
                // volume count are subtracted again and the method stops before removing the new
                // line.
                if (!MergeItemIssues(detail.ItemIssues, mergeDetail.ItemIssues))
                {
                    mergeDetail.Quantity -= detail.Quantity;
                    mergeDetail.VolumeCount -= detail.VolumeCount;
                    return;
                }
            }

            // Recalculate ChildDetails totals if there are child details with quantity related to the parent detail quantity (Ex: Charges by quantity)
            if (mergeDetail.ChildDetails is { Count: > 0 })
            {
                // Only EcoTax child lines calculated by quantity follow the parent. With a merged
                // quantity of 5, each such charge gets quantity 5 and its totals are recalculated.
                IEnumerable<SalesDocumentDetail> charges = mergeDetail.ChildDetails.Where(child => child.Item.ItemType == (int)ItemType.EcoTax && child.EcoTaxCalculationType == EcoTaxCalculationType.CalculateByQuantity);
                foreach (SalesDocumentDetail charge in charges)
                {
                    charge.Quantity = mergeDetail.Quantity;
                    UpdateDetailTotals(charge, false, false);
                }
            }

            _documentManager.CurrentDocument.Details.Remove(detail);

            // Se a campanha não aplicou um desconto ainda, that means that the codFamily, FilterCategoryKeyId and ItemKeyId Filters did not match, therefore, try to deal with the merged detail discount
            if (!_documentManager.IsSale || _documentManager.CurrentDocument.TypeEntity.CashierFlow == 2 || mergeDetail.DiscountSetByUser || !ApplyCampaign(mergeDetail.Item, mergeDetail, true))
            {
                // Aplicar desconto existente (global ou de linha)
                SetTotalDiscountPercentage(mergeDetail, mergeDetail.DiscountPercent.TotalPercentage, true, false);
            }

            // Totals are recalculated after the discount step, so the notification below carries
            // the final amounts.
            UpdateDetailTotals(mergeDetail, false, false);

            detail.State = DetailStateType.Merged;
            DetailMergeNotify?.Invoke(this, new DetailUpdatedEventArgs(mergeDetail));
        }

        /// <summary>
        /// For each component of the kept line, finds the component of the new line with the same
        /// item key (compared case-insensitively) and the same AttributesHolder, and adds its
        /// quantity, batches, serial numbers and item issues. Components found only on the new line
        /// are not added.
        /// </summary>
        private void MergeComponents(SalesDocumentDetail detail, SalesDocumentDetail mergeDetail)
        {
            foreach (SalesDocumentDetailComponent component in mergeDetail.Components)
            {
                var componentToMerge = detail.Components.Find(x => x.ItemKeyId.Equals(component.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && x.AttributesHolder == component.AttributesHolder);
                if (componentToMerge != null)
                {
                    component.Quantity += componentToMerge.Quantity;

                    if (componentToMerge.Batches is { Count: > 0 })
                    {
                        component.Batches ??= [];
                        MergeBatches(componentToMerge.Batches, component.Batches);
                    }

                    if (componentToMerge.ListItemSerialNumber is { Count: > 0 })
                    {
                        component.ListItemSerialNumber ??= [];
                        component.ListItemSerialNumber.AddRange(componentToMerge.ListItemSerialNumber);
                    }

                    if (componentToMerge.ItemIssues is { Count: > 0 })
                    {
                        component.ItemIssues ??= [];
                        MergeItemIssues(componentToMerge.ItemIssues, component.ItemIssues);
                    }
                }
            }
        }

        /// <summary>
        /// Batches with the same KeyId, compared case-insensitively, have their quantities added;
        /// others are appended as they are. Example: kept A=2 plus new A=1 and B=3 gives A=3 and
        /// B=3.
        /// </summary>
        private void MergeBatches(List<ItemBatch> newBatchList, List<ItemBatch> mergedBatchList)
        {
            foreach (ItemBatch batch in newBatchList)
            {
                ItemBatch match = mergedBatchList.Find(x => x.KeyId.Equals(batch.KeyId, StringComparison.InvariantCultureIgnoreCase));
                if (match == null)
                {
                    mergedBatchList.Add(batch);
                }
                else
                {
                    match.Quantity += batch.Quantity;
                }
            }
        }

        /// <summary>
        /// Adds the quantity of each issue to the issue with the same Guid in the target list.
        /// Returns false if any issue had no match, but the matched ones have still been added.
        /// </summary>
        private bool MergeItemIssues(List<ItemIssue> itemIssues, List<ItemIssue> mergeDetailIssues)
        {
            bool success = true;
            foreach (var issue in itemIssues)
            {
                var match = mergeDetailIssues.Find(x => x.Guid == issue.Guid);
                if (match == null)
                {
                    success = false;
                    continue;
                }
                match.Quantity += issue.Quantity;
            }
            return success;
        }

        public FunctionResponse HandleBatches(DocumentDetail detail)
        {
            FunctionResponse response = new(true);
            if (RequestBatches(detail))
            {
                // A missing batch list counts as a sum of 0, so the trim below is skipped.
                var sumQty = detail.Batches?.Sum(x => x.Quantity) ?? 0;

                // When the batches exceed the line quantity, the excess is taken from the last
                // batch, and batches too small to absorb it are removed. Example: quantity 2 with
                // batches 3 and 1 (sum 4) removes the 1, then cuts the 3 to 2.
                if (detail.Batches is { Count: > 0 } && sumQty != detail.Quantity && sumQty > detail.Quantity)
                {
                    while (detail.Quantity < sumQty)
                    {
                        if (detail.Batches.Last().Quantity > (sumQty - detail.Quantity))
                        {
                            detail.Batches.Last().Quantity -= (sumQty - detail.Quantity);
                        }
                        else
                        {
                            detail.Batches.Remove(detail.Batches.Last());
                        }
                        sumQty = detail.Batches.Sum(x => x.Quantity);
                    }
                }

                // A request per line goes to HandleBatch. With auto-fill it passes every line of
                // the document; otherwise it passes only this line.
                if (RequestBatchByDetail(detail))
                {
                    if (RequestBatchUseAutoFill(detail))
                    {
                        response = _documentManager.HandleBatch(new List<DocumentDetail>(_documentManager.CurrentDocument.Details), autoFill: true);
                    }
                    else
                    {
                        response = _documentManager.HandleBatch(new List<DocumentDetail> { detail });
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Because &amp;&amp; binds before ||, this is true when batches are requested per line, or
        /// when serial numbers are requested per line and this line still needs serial numbers.
        /// </summary>
        private bool RequestBatchByDetail(DocumentDetail detail)
        {
            return _documentManager.CurrentDocument.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail ||
                   _documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail && RequestSerialNumbers(detail);
        }

        /// <summary>
        /// Auto-fill applies only to outgoing documents that do not force the batch question, and
        /// only to items whose batch type has auto-fill on and moves on both entry and exit. It
        /// reads BatchType without a null check.
        /// </summary>
        private bool RequestBatchUseAutoFill(DocumentDetail detail)
        {
            return _documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing && // S
                   _documentManager.CurrentDocument.TypeEntity.ForceAskBatches == false && //AskBatch
                   detail.Item.BatchType.UseAutoFill && // UtilizaAutoPreenchimento
                   detail.Item.BatchType.MovementType == ItemMovementType.EntryAndExit; // MovEnt
        }

        /// <summary>
        /// A line needs serial numbers when the module is licensed, the item has a serial number
        /// type, the quantity is positive and differs from the serial count, and the document moves
        /// stock outside reservation entry. Example: quantity 3 with 2 serials qualifies. The
        /// movement type must be entry and exit, or match an ingoing or outgoing flow.
        /// </summary>
        private bool RequestSerialNumbers(DocumentDetail detail)
        {
            if (SolroMex.IsModuleActive(LicenseModules.SerialNumbers)
                && detail.Item.SerialNumberType != null
                && detail.Quantity > 0
                && detail.ListItemSerialNumber.Count != detail.Quantity
                && _documentManager.CurrentDocument.TypeEntity.StockBehaviour != SerialNumberStockBehaviour.StockEntryOnReservations
                && _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.none)
            {
                if (detail.Item.SerialNumberType.MovementType == ItemMovementType.EntryAndExit
                    || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing && detail.Item.SerialNumberType.MovementType == ItemMovementType.Entry)
                    || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing && detail.Item.SerialNumberType.MovementType == ItemMovementType.Exit))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
