/*
 * Resolves items for sales document lines and checks lines before they go into a document: serial
 * number and batch counts, advance limits, mandatory extra fields and, above all, stock. Stock
 * checking starts in the internal ValidateDetailStock. It first decides whether a line needs a
 * check at all, then adds up the quantity of the same item already in the current document and in
 * optional temporary lines, and then passes the work to a check for available, ordered or
 * consigned stock. Parts of composite items and components of variant items are checked
 * afterwards, one by one, each against its own reloaded stock. Shortages are reported through the
 * ShowItemStockWarning and ShowAlternativeItemRequest events, and an alternative item the user
 * picks there can replace the item and count as success. Most methods read the document manager's
 * current document, so validation needs a manager tied to a document manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Manager dedicated to functions related to SalesDocumentDetail
    /// </summary>
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// Discount settings keyed by Guid; each manager instance starts with its own empty
        /// dictionary.
        /// </summary>
        private Dictionary<Guid, AdvancedDiscountSettings> _advancedDiscountSettingsDictionary = new Dictionary<Guid, AdvancedDiscountSettings>();

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="assign">True to assign the current SalesDocumentDetailManager to the provided document manager</param>
        public SalesDocumentDetailManager(SalesDocumentManager documentManager, bool assign = true, DbUniversal context = null)
        {
            // Without an explicit context the manager works on the current database, and the price
            // table manager and stock provider below share whichever context is chosen, so all
            // their lookups hit the same database.
            if (context == null)
                context = Data.Db.CurrentDatabase;
            _currentDb = context;
            _priceTableManager = new PriceTableManager(_currentDb);
            _stockProvider = new ItemStockProvider(_currentDb);
            _documentManager = documentManager;
            // With assign set, the document manager's DetailManager points back to this instance,
            // so the two refer to each other.
            if (assign)
                _documentManager.DetailManager = this;
        }

        /// <summary>
        /// This form passes a null document manager and skips registration, so the assign step,
        /// which would dereference it, never runs; the stock and serial number methods below read
        /// _documentManager.CurrentDocument, which this form leaves null.
        /// </summary>
        public SalesDocumentDetailManager() : this(null, false) { }

        ~SalesDocumentDetailManager()
        {

        }
        #endregion

        #region Properties        
        /// <summary>
        /// True to display the messages of the SalesDocumentDetailManager
        /// </summary>
        public bool CanDisplayMessages { get; set; } = true;

        /// <summary>
        /// True to validate sales under value to be money
        /// </summary>
        public bool ValidateSalesBelowCostPrice { get; set; } = true;

        /// <summary>
        /// True to update the supplier reference
        /// </summary>
        public bool UpdateSupplierReference { get; set; } = true;
        #endregion

        #region PublicMethods    

        
        /// <summary>
        /// Searches for an item by key, barcode or supplier reference
        /// </summary>
        public ItemBE FindItem(string keyId, bool searchBarcode, bool SearchSupplierInfo, ref string attributesKey, ImportDetailsExtraArgs findItemExtraArgs = null)
        {
            // Delegates to the full overload and discards the quantity that a barcode lookup may
            // produce.
            decimal deconded_variable;
            return FindItem(keyId, searchBarcode, SearchSupplierInfo, ref attributesKey, out deconded_variable, findItemExtraArgs);
        }

        /// <summary>
        /// Searches for an item by key, barcode or supplier reference
        /// </summary>
        public ItemBE FindItem(string keyId, bool searchBarcode, bool SearchSupplierInfo, ref string attributesKey, out decimal quantity, ImportDetailsExtraArgs findItemExtraArgs = null)
        {
            // A null argument means the Standard order: item key, then barcode, then supplier
            // reference. Quantity starts at 1, and only the barcode search receives it by
            // reference, so only that path can change it; a sequence value not listed in the
            // switch returns null with quantity 1.
            if (findItemExtraArgs == null) findItemExtraArgs = new ImportDetailsExtraArgs(EnumItemSearchSequence.Standard);
            quantity = 1;
            ItemBE item = null;

            // Every search receives the same item variable by reference, so a later search sees
            // whatever an earlier one left in it.
            switch (findItemExtraArgs.ItemSearchSequence)
            {
                // Only the supplier reference is consulted; item keys and barcodes are never tried
                // in this mode.
                case EnumItemSearchSequence.JustSupplier:
                    SearchSupplierReference(keyId, SearchSupplierInfo, ref attributesKey, ref item);
                    break;

                // The supplier reference is tried before the key and barcode lookups, which are
                // the same two calls the Standard order starts with.
                case EnumItemSearchSequence.SupplierFirst:
                    SearchSupplierReference(keyId, SearchSupplierInfo, ref attributesKey, ref item);
                    // If item reference is not found, aproach the normal behavior
                    SearchItem(keyId, ref item);
                    SearchBarcode(keyId, searchBarcode, ref attributesKey, ref quantity, ref item);
                    break;

                case EnumItemSearchSequence.Standard:
                    SearchItem(keyId, ref item);
                    SearchBarcode(keyId, searchBarcode, ref attributesKey, ref quantity, ref item);
                    SearchSupplierReference(keyId, SearchSupplierInfo, ref attributesKey, ref item);
                    break;
            }
            return item;
        }
        /// <summary>
        /// Aligns the serial number list with the line quantity and, when the document type asks
        /// for serial numbers per line, runs the document manager's serial number handling for this
        /// line alone. The response starts as success, so a line that needs no serial numbers, or a
        /// document type that asks at another level, passes unchanged.
        /// </summary>
        public FunctionResponse HandleSerialNumbers(DocumentDetail detail)
        {
            FunctionResponse response = new FunctionResponse(true);
            if (RequestSerialNumbers(detail))
            {
                // Only a non-empty list is resized. Surplus entries are dropped from the end, so
                // quantity 3 with 5 entries removes the last two. Missing entries copy the
                // attribute code and batch of the first entry, so quantity 4 with 1 entry adds
                // three. Because the decimal quantity is compared with an integer count, quantity
                // 2.5 pads a list of 2 up to 3 entries.
                if (detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0 && detail.ListItemSerialNumber.Count != detail.Quantity)
                {
                    if (detail.ListItemSerialNumber.Count > detail.Quantity)
                        while (detail.Quantity < detail.ListItemSerialNumber.Count) detail.ListItemSerialNumber.RemoveAt(detail.ListItemSerialNumber.Count - 1);
                    else if (detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count < detail.Quantity)
                        while (detail.Quantity > detail.ListItemSerialNumber.Count)
                            detail.ListItemSerialNumber.Add(new ItemSerialNumber { ItemKeyId = detail.Item.KeyId, SerialNumberType = detail.Item.SerialNumberType, AttributeCode = detail.ListItemSerialNumber[0].AttributeCode, BatchGuid = detail.ListItemSerialNumber[0].BatchGuid });

                }
                // Only the Detail request level is handled here, with the line wrapped in a
                // one-element list; any other level leaves the response as success.
                if (_documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
                    response = _documentManager.HandleSerialNumber(new List<DocumentDetail> { detail }, false);
            }
            return response;
        }

        /// <summary>
        /// True only with the Batches module active, an item with a batch type, a positive quantity
        /// and batch quantities that do not add up to the line quantity. Consignment documents and
        /// types with no stock flow never ask for batches. The batch movement type must match the
        /// flow: EntryAndExit always does, Entry only on ingoing, Exit only on outgoing. Example:
        /// quantity 5 with batches of 2 and 2 sums to 4, so an outgoing document with an Exit batch
        /// type returns true.
        /// </summary>
        private bool RequestBatches(DocumentDetail detail)
        {
            if (SolroMex.IsModuleActive(LicenseModules.Batches))
            {
                if (detail.Item.BatchType != null && detail.Quantity > 0)
                {
                    decimal sumQuantity = detail.Batches.Sum(x => x.Quantity);

                    if (sumQuantity != detail.Quantity && _documentManager.CurrentDocument.TypeEntity.StockBehaviour != (int)StockBehaviour.Consignment && _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.none)
                    {
                        if (detail.Item.BatchType.MovementType == ItemMovementType.EntryAndExit ||
                           (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing && detail.Item.BatchType.MovementType == ItemMovementType.Entry) ||
                           (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing && detail.Item.BatchType.MovementType == ItemMovementType.Exit)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Validates the advancement detail
        /// </summary>
        /// <param name="detail">Advancement detail</param>
        public static FunctionResponse ValidadeAdvancementValue(SalesDocumentDetail detail, decimal value)
        {
            // Only advance items are checked; any other item type returns success. With tax
            // included the value is first converted to a net price at the global currency's
            // decimal places, and its absolute value is compared, so -150 against a maximum net
            // amount of 100 fails just as 150 would.
            FunctionResponse response = new FunctionResponse(true);
            if (detail.Item.ItemType == (int)ItemType.Advance)
            {
                if (detail.IsTaxIncluded)
                    value = Calculate.CalculateNetPrice(value, detail.TaxValue.Tax, GlobalVars.GlobalCurrency.DecimalPlaces);

                // validates the value of the transaction
                if (Math.Abs(value) > detail.MaxNetAmount)
                    response.AppendError(Language.Translate(40894));    // The total advancement amount is above the maximum allowed of {0}                    
            }
            return response;
        }
        /// <summary>
        /// Validates the Mandatory extra fields in the detail
        /// </summary>
        /// <param name="detail">Sales document detail</param>
        private FunctionResponse ValidateMandatoryExtraFields(SalesDocumentDetail detail)
        {
            // Stops at the first required, active extra field that is null on the line, so the
            // response carries at most one error.
            FunctionResponse response = new FunctionResponse(true);

            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(SalesDocumentDetail).Name))
            {
                foreach (ExtraFieldsTable extraTable in GlobalVars.GlobalDictionaryExtraTablesByType[typeof(SalesDocumentDetail).Name].Values)
                {
                    bool includeExtraInfo = true;
                    // A table with no allowed keys applies to every document type; otherwise one
                    // key must match the current document type's KeyId, ignoring case.
                    if (extraTable.AllowedValuesKeys != null && extraTable.AllowedValuesKeys.Count > 0)
                        includeExtraInfo = extraTable.AllowedValuesKeys.Find(x => x.ToString().Equals(_documentManager.CurrentDocument.TypeEntity.KeyId, StringComparison.InvariantCultureIgnoreCase)) != null;

                    if (includeExtraInfo)
                    {
                        string tableName = extraTable.GetFullTableName();
                        if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableName))
                        {
                            Dictionary<string, EntityExtraField> fields = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableName];
                            foreach (EntityExtraField field in fields.Values)
                            {
                                if (field.Required && !field.Inactive)
                                {
                                    // Extra field values are read through the detail's indexer
                                    // with a 'Table.Field' name, the same shape that IsExtraField
                                    // splits.
                                    string extraFieldPropertyName = extraTable.Name + "." + field.Name;
                                    if (detail[extraFieldPropertyName] == null)
                                    {
                                        response.AppendError(Language.Translate(40779)); //The extra fields are mandatory
                                        return response;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return response;
        }
        #endregion

        #region Private Methods      

        /// <summary>
        /// Validates the item stock with consider the information in the temporaryDetails
        /// </summary>
        /// <param name="detail">Sales document detail</param>
        /// <param name="showNotification">True to show notification</param>
        /// <param name="reloadStockData">True to reload the stock from the database</param>
        /// <param name="temporaryDetails">Temporary details to be considered imported in the document manager</param>
        /// <returns>True if the item stock was validated</returns>
        internal bool ValidateDetailStock(SalesDocumentDetail detail, bool showNotification, bool reloadStockData, List<SalesDocumentDetail> temporaryDetails)
        {
            // Lines with no item, service lines and shipment cost lines never touch stock, so they
            // pass without StockWasValidated or Error being set.
            if (detail.Item == null || detail.Item.ItemType == (int)ItemType.Service || detail.Item.ItemType == (int)ItemType.ShipmentCosts)
                return true;

            StockFlow stockFlow = detail.StockFlow;
            decimal referenceQuantity = 0;
            decimal quantityToValidate = detail.Quantity;
            decimal stockQuantityFactor = 1;
            // In a sale, consignment stock moves against the document's flow, so the swapped flow
            // is the one used for the rest of the check and for the behaviour-specific checks.
            if (detail.StockBehavior == StockBehaviour.Consignment && _documentManager.IsSale)
            {
                // Reverse flows for consignment
                if (stockFlow == StockFlow.ingoing) stockFlow = StockFlow.outgoing;
                else if (stockFlow == StockFlow.outgoing) stockFlow = StockFlow.ingoing;
            }

            // Reload stock data
            if (reloadStockData)
                UpdateDetailStock(detail);

            // At this stage, true means no check is needed; the composition step below can still
            // force a check by setting it back to false.
            bool returnValue = false;

            // Each tuple holds a part key or component line, the quantity the parent line needs of
            // it, and the part's transaction total minus that need. Parts are checked only after
            // the parent passes.
            List<Tuple<string, decimal, decimal>> itemKeyList = new List<Tuple<string, decimal, decimal>>();
            List<Tuple<SalesDocumentDetail, decimal, decimal>> itemCompositionList = new List<Tuple<SalesDocumentDetail, decimal, decimal>>();

            // Adjusting quantity values to perform validation
            if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales && stockFlow == StockFlow.ingoing && quantityToValidate < 0)
            {
                // A negative quantity on an ingoing sales line takes stock out, so it is checked
                // as an outgoing line with the positive quantity. The factor of -1 flips the
                // transaction totals added later; quantity -2 is validated as 2 outgoing.
                returnValue = false;
                stockFlow = StockFlow.outgoing;
                quantityToValidate = -quantityToValidate;
                stockQuantityFactor = -1;
            }
            else if (detail.StockBehavior != Entities.StockBehaviour.Consignment && stockFlow != StockFlow.outgoing && stockFlow != StockFlow.transfer)
            {
                // Lines that are not consignment and neither leave nor transfer stock need no
                // check.
                returnValue = true;
            }
            else if (quantityToValidate == 0)
            {
                // A zero quantity moves no stock.
                returnValue = true;
            }
            else if (!detail.Item.StockControl || detail.CurrentStock == null)
            {
                // Items without stock control, or without loaded stock data, skip the check unless
                // parts collected below force it.
                returnValue = true;
            }

            // The origin warehouse is looked up before any early success, so even a line that
            // needs no stock check fails without one: StockWasValidated becomes false and the
            // translated error is set, and a message appears only when both the caller and
            // CanDisplayMessages allow it.
            var warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == detail.OriginWarehouse);
            if (warehouse == null)
            {
                detail.StockWasValidated = false;
                detail.Error = Language.Translate(40107); // Any origin warehouse selected
                if (showNotification && CanDisplayMessages)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), detail.Error);
                }
                return false;
            }

            // [PPA-188] Search on composition of the item in the detail (if exists)
            // Validate stock for each item composition of the item in the detail
            if (_documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.none && _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.ingoing && detail.Item != null && !string.IsNullOrEmpty(detail.Item.KeyId))
            {
                // [PPA-319] Search on item composition of the item in the detail (if exists)
                // Validate stock for each item composition of the item in the detail
                if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.Item.KeyId) && GlobalVars.GlobalDictionaryItemCompositions[detail.Item.KeyId].Count > 0)
                {
                    // Parts are gathered only when the document type's flow is neither none nor
                    // ingoing. A part is kept only if its item controls stock and may not go
                    // negative, either because the item forbids negative stock or because it
                    // leaves the choice to the warehouse and the warehouse forbids it.
                    decimal currentQuantity = 0;
                    // Validate stock for each item composition of the item in the detail
                    foreach (ItemCompositionBE itemComposition in GlobalVars.GlobalDictionaryItemCompositions[detail.Item.KeyId])
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemComposition.CompositionKeyId))
                        {
                            if (GlobalVars.GlobalDictionaryItems[itemComposition.CompositionKeyId].StockControl && GlobalVars.GlobalDictionaryItems[itemComposition.CompositionKeyId].NegativeStockPermission != (int)NegativeStockOption.NegativeStock)
                            {
                                if (GlobalVars.GlobalDictionaryItems[itemComposition.CompositionKeyId].NegativeStockPermission == (int)NegativeStockOption.NoNegativeStock || !warehouse.AllowNegativeStock)
                                {
                                    // The clone keeps the parent line's data but carries the
                                    // part's item, so the quantity search, told to look into
                                    // compositions, counts this part across the whole document.
                                    SalesDocumentDetail PartialComponentDetail = detail.Clone();
                                    PartialComponentDetail.Item = GlobalVars.GlobalDictionaryItems[itemComposition.CompositionKeyId];

                                    currentQuantity = GetItemQuantityInCurrentTransaction(PartialComponentDetail, temporaryDetails, true);
                                    // The stored value subtracts the parent's need, and the later
                                    // check adds the need back, so stock is compared with the
                                    // transaction total. Example: part quantity 2 and line
                                    // quantity 3 give a need of 6; a transaction total of 10
                                    // stores 4, and the check tests 6 + 4 = 10 against existing
                                    // stock.
                                    currentQuantity = currentQuantity - (itemComposition.Quantity * quantityToValidate);

                                    itemKeyList.Add(new Tuple<string, decimal, decimal>(itemComposition.CompositionKeyId, itemComposition.Quantity * quantityToValidate, currentQuantity));
                                }
                            }
                        }



                    }

                }
                // [PPA-81] Door component add-in - Validation of stock for each component of the item in the detail
                // Only validate item variants, not standard composite items (CompositeTypes.Standard)
                if (detail.HasComponents && detail.Item != null && detail.Item.CompositeType == CompositeTypes.Variant)
                {
                    // Variant components are handled the same way, except that each component
                    // becomes its own line through FillSalesDocumentDetail instead of a clone of
                    // the parent, and that line is kept for the final check.
                    decimal currentQuantity = 0;
                    SalesDocumentDetail PartialComponentDetail;
                    // [PPA-81] Door component add-in - Validation of stock for each component of the item in the detail
                    foreach (SalesDocumentDetailComponent component in detail.Components)
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(component.ItemKeyId) &&
                            GlobalVars.GlobalDictionaryItems[component.ItemKeyId].StockControl &&
                            GlobalVars.GlobalDictionaryItems[component.ItemKeyId].NegativeStockPermission != (int)NegativeStockOption.NegativeStock)
                        {
                            if (GlobalVars.GlobalDictionaryItems[component.ItemKeyId].NegativeStockPermission == (int)NegativeStockOption.NoNegativeStock || !warehouse.AllowNegativeStock)
                            {
                                PartialComponentDetail = FillSalesDocumentDetail(component);

                                PartialComponentDetail.Item = GlobalVars.GlobalDictionaryItems[component.ItemKeyId];

                                currentQuantity = GetItemQuantityInCurrentTransaction(PartialComponentDetail, temporaryDetails, true);
                                currentQuantity = currentQuantity - (component.Quantity * quantityToValidate);

                                itemCompositionList.Add(new Tuple<SalesDocumentDetail, decimal, decimal>(PartialComponentDetail, component.Quantity * quantityToValidate, currentQuantity));
                            }
                        }

                    }

                }

                // Any collected part forces the full check, even when an earlier step found that
                // the parent itself needed none.
                if ((itemKeyList != null && itemKeyList.Count > 0) ||
                    (itemCompositionList != null && itemCompositionList.Count > 0))
                {
                    returnValue = false;
                }
            }

            // Success here skips the reference rules, the negative stock settings and all part
            // checks.
            if (returnValue)
            {
                detail.StockWasValidated = true;
                return true;
            }

            // Search for references of type Conversion in the details references and consider the quantities of the origin documents
            if (detail.DetailReferences != null)
            {
                // Conversions start as passing, and each reference then adjusts referenceQuantity
                // and may revoke the pass. A reference whose origin document moves stock shifts
                // the total by its original quantity: minus for an ingoing origin, plus for an
                // outgoing one, so an outgoing origin of 5 adds 5. References without an origin
                // document are skipped.
                if (detail.DetailReferences.Any(x => x.RelationType == DocumentRelationType.Conversion))
                {
                    returnValue = true;
                    foreach (DocumentReferenceBE reference in detail.DetailReferences)
                    {
                        if (reference.OriginDocIdentifier is null)
                            continue;

                        if (reference.RelationType == DocumentRelationType.Conversion || reference.RelationType == DocumentRelationType.ReferenceOrigin)
                        {
                            if (reference.OriginDocIdentifier.TypeEntity.HasStockMovement)
                            {
                                if (reference.OriginDocIdentifier.TypeEntity.StockFlow == (int)StockFlow.ingoing)
                                {
                                    referenceQuantity = referenceQuantity - reference.OriginalQuantity;
                                }
                                else if (reference.OriginDocIdentifier.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                                {
                                    referenceQuantity = referenceQuantity + reference.OriginalQuantity;
                                }
                            }
                        }

                        // Conversions from documents with a different stock flow or behaviour require validation
                        if (reference.RelationType == DocumentRelationType.Conversion)
                        {
                            DocumentIdentifier orginDocIdentifier = reference.OriginDocIdentifier;
                            // A conversion keeps the pass only when its origin moves stock with
                            // the same flow and the same behaviour as the current document; one
                            // mismatch among several references is enough to require the full
                            // check.
                            if (orginDocIdentifier.TypeEntity.StockFlow == (int)StockFlow.none ||
                                orginDocIdentifier.TypeEntity.StockFlow != _documentManager.CurrentDocument.TypeEntity.StockFlow ||
                                orginDocIdentifier.TypeEntity.StockBehaviour != _documentManager.CurrentDocument.TypeEntity.StockBehaviour)
                            {
                                returnValue = false;
                            }
                        }
                    }
                }
            }
            if (returnValue)
            {
                detail.StockWasValidated = true;
                return true;
            }
            // From here on, true means the line has not been refused yet, and it is handed as such
            // to the behaviour-specific checks.
            returnValue = true;

            // Load warehouse stock control configuration
            bool allowNegativeStock = false;
            // The item's own negative stock option wins. Only when the item leaves the choice open
            // does the warehouse decide, and only then does the warehouse's warning setting
            // replace the default of warning. Restock warnings are on if either the item or the
            // warehouse asks for them.
            bool showNegativeStockWarning = true;
            bool showRestockWarning = false;

            // Check if item allows negative stock
            if (detail.Item.NegativeStockPermission == (int)NegativeStockOption.NegativeStock)
            {
                allowNegativeStock = true;
            }
            else if (detail.Item.NegativeStockPermission == (int)NegativeStockOption.NoNegativeStock)
            {
                allowNegativeStock = false;
            }
            else if (warehouse.AllowNegativeStock)
            {
                allowNegativeStock = true;
                showNegativeStockWarning = warehouse.ShowNegativeStockWarning;
            }

            // Check if restock warnings are enabled
            if (detail.Item.MinimumStockWarning == 1)
            {
                showRestockWarning = true;
            }
            else if (warehouse.AllowWarningMinStock)
            {
                showRestockWarning = true;
            }

            // The transaction total and the reference adjustment both pass through the factor, so
            // on a negative sales line they count negatively. Example: factor 1, a transaction
            // total of 3 and an outgoing origin of 5 give 8.
            decimal quantity = stockQuantityFactor * GetItemQuantityInCurrentTransaction(detail, temporaryDetails);

            // Obtain the sum of the quantity of the document details (conversions) that are related to the stock
            quantity += stockQuantityFactor * referenceQuantity;

            // Device is offline, disable negative stock restriction
            if (GlobalVars.IsOffline)
            {
                // Offline, a line is never refused for negative stock and no negative stock
                // warning is shown; restock warnings still follow the settings.
                allowNegativeStock = true;
                showNegativeStockWarning = false;
            }

            if (detail.Item.StockControl && detail.CurrentStock != null)
            {
                // The parent is checked with its full quantity against the transaction total. A
                // line without stock control or stock data keeps true and goes straight on to its
                // parts.
                returnValue = ValidateDetailStock(detail, showNotification, stockFlow, returnValue, warehouse, allowNegativeStock, showNegativeStockWarning, showRestockWarning, quantityToValidate, quantity);
            }

            // Following code validates stock for each item composition of the item in the detail
            if (returnValue && itemKeyList.Count > 0)
            {
                // Each part gets fresh stock data and is checked with no negative stock allowance
                // and no alternative suggestions, so for available, order and outgoing consignment
                // stock a shortage in a part fails the parent whatever the warehouse allows. The
                // first failure ends the check, and its error names the parent line's item.
                foreach (Tuple<string, decimal, decimal> itemKey in itemKeyList)
                {
                    SalesDocumentDetail PartialComponentDetail = detail.Clone();
                    PartialComponentDetail.Item = GlobalVars.GlobalDictionaryItems[itemKey.Item1];
                    PartialComponentDetail.Quantity = itemKey.Item2;

                    UpdateDetailStock(PartialComponentDetail);

                    if (!ValidateDetailStock(PartialComponentDetail, showNotification, stockFlow, returnValue, warehouse, false, showNegativeStockWarning, showRestockWarning, itemKey.Item2, itemKey.Item3, false))
                    {
                        detail.Error = string.Format(Language.Translate(40106), detail.ItemKeyId);
                        return false;
                    }
                }


            }

            if (returnValue && itemCompositionList.Count > 0)
            {
                // Component lines were built earlier. Their item is looked up again by key and
                // their quantity set to the need before stock is reloaded, and a failure names the
                // component's item, not the parent's.
                foreach (Tuple<SalesDocumentDetail, decimal, decimal> itemComposition in itemCompositionList)
                {
                    SalesDocumentDetail PartialComponentDetail = itemComposition.Item1;
                    PartialComponentDetail.Item = GlobalVars.GlobalDictionaryItems[itemComposition.Item1.ItemKeyId];
                    PartialComponentDetail.Quantity = itemComposition.Item2;

                    UpdateDetailStock(PartialComponentDetail);

                    if (!ValidateDetailStock(PartialComponentDetail, showNotification, stockFlow, returnValue, warehouse, false, showNegativeStockWarning, showRestockWarning, itemComposition.Item2, itemComposition.Item3, false))
                    {
                        detail.Error = string.Format(Language.Translate(40106), itemComposition.Item1.ItemKeyId);
                        return false;
                    }
                }


            }
            // Only the full check reaches this point and records its outcome on the line; success
            // clears any error left from an earlier run.
            detail.StockWasValidated = returnValue;
            if (!returnValue)
            {
                // Item {0} hasn't enough stock
                detail.Error = string.Format(Language.Translate(40106), detail.ItemKeyId);
            }
            else
            {
                detail.Error = null;
            }
            return returnValue;
        }
        /// <summary>
        /// Routes to the check for the line's stock behaviour and bundles the flags into
        /// StockValidationOptions. Consignment is checked only on outgoing flow; any other
        /// behaviour or flow returns the incoming value unchanged. handleAlternative defaults to
        /// true, and the part checks turn it off.
        /// </summary>
        private bool ValidateDetailStock(SalesDocumentDetail detail, bool showNotification, StockFlow stockFlow, bool returnValue, WarehouseBE warehouse, bool allowNegativeStock, bool showNegativeStockWarning, bool showRestockWarning, decimal detailQuantity, decimal currentQuantity, bool handleAlternative = true)
        {
            StockValidationOptions stockValidationOpts = new StockValidationOptions
            {
                AllowNegativeStock = allowNegativeStock,
                ShowNegativeStockWarning = showNegativeStockWarning,
                ShowRestockWarning = showRestockWarning,
                ShowNotification = showNotification,
                HandleAlternative = handleAlternative
            };

            if (detail.StockBehavior == StockBehaviour.Available)
            {
                returnValue = ValidateDetailStockAvailable(detail, returnValue, warehouse, detailQuantity, currentQuantity, stockValidationOpts);
            }
            else if (detail.StockBehavior == StockBehaviour.Order)
            {
                returnValue = ValidateDetailStockOrder(detail, returnValue, warehouse, detailQuantity, currentQuantity, stockValidationOpts);
            }
            else if (detail.StockBehavior == StockBehaviour.Consignment && stockFlow == StockFlow.outgoing)
            {
                returnValue = ValidateDetailStockConsignment(detail, returnValue, warehouse, detailQuantity, currentQuantity, stockValidationOpts);
            }

            return returnValue;
        }
        /// <summary>
        /// A shortage is when the need plus the transaction total exceeds the warehouse's existing
        /// quantity. With warnings shown, a user who picks an alternative item makes the line pass;
        /// otherwise the result is the negative stock allowance. Without a shortage, a restock
        /// warning is raised when what would remain is at or below the minimum, and the result
        /// stays as it was. Example: existing 10, need 4 and total 3 give 7, which does not exceed
        /// 10; 3 remain, so a minimum of 5 raises a restock warning.
        /// </summary>
        private bool ValidateDetailStockAvailable(SalesDocumentDetail detail, bool returnValue, WarehouseBE warehouse, decimal detailQuantity, decimal currentQuantity, StockValidationOptions stockValidationOpts)
        {
            if (detailQuantity + currentQuantity > detail.CurrentStock.WarehouseExistentQuantity)
            {
                if (stockValidationOpts.ShowNegativeStockWarning && stockValidationOpts.ShowNotification)
                {
                    returnValue = OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detailQuantity, detail.StockBehavior, stockValidationOpts.HandleAlternative);
                    if (!returnValue)
                    {
                        returnValue = stockValidationOpts.AllowNegativeStock;
                    }
                }
                else
                {
                    returnValue = stockValidationOpts.AllowNegativeStock;
                }
            }
            else if (detail.CurrentStock.WarehouseExistentQuantity - detailQuantity - currentQuantity <= detail.CurrentStock.MinimumQuantity &&
                stockValidationOpts.ShowRestockWarning &&
                stockValidationOpts.ShowNotification)
            {
                OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, true, detailQuantity, detail.StockBehavior, stockValidationOpts.HandleAlternative);
            }

            return returnValue;
        }
        /// <summary>
        /// Sales documents are checked against the customer order quantity and all other types
        /// against the supplier order quantity. The warning's answer is ignored, so a shortage
        /// always yields the negative stock allowance.
        /// </summary>
        private bool ValidateDetailStockOrder(SalesDocumentDetail detail, bool returnValue, WarehouseBE warehouse, decimal detailQuantity, decimal currentQuantity, StockValidationOptions stockValidationOpts)
        {
            if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                // Validate Customer Orders
                if (detailQuantity + currentQuantity > detail.CurrentStock.CustomerOrderQuantity)
                {
                    if (stockValidationOpts.ShowNegativeStockWarning && stockValidationOpts.ShowNotification)
                    {
                        OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detailQuantity, detail.StockBehavior, stockValidationOpts.HandleAlternative);
                    }
                    returnValue = stockValidationOpts.AllowNegativeStock;
                }
            }
            else
            {
                // Validate Supplier Orders
                if (detailQuantity + currentQuantity > detail.CurrentStock.SupplierOrderQuantity)
                {
                    if (stockValidationOpts.ShowNegativeStockWarning && stockValidationOpts.ShowNotification)
                    {
                        OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detailQuantity, detail.StockBehavior, stockValidationOpts.HandleAlternative);
                    }
                    returnValue = stockValidationOpts.AllowNegativeStock;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Sales documents compare against the warehouse's existing quantity and report the warning
        /// as Available stock; other document types compare against the supplier consignment
        /// quantity. A shortage yields the negative stock allowance.
        /// </summary>
        private bool ValidateDetailStockConsignment(SalesDocumentDetail detail, bool returnValue, WarehouseBE warehouse, decimal detailQuantity, decimal currentQuantity, StockValidationOptions stockValidationOpts)
        {
            if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                // Validate with available stock
                if (detailQuantity + currentQuantity > detail.CurrentStock.WarehouseExistentQuantity)
                {
                    if (stockValidationOpts.ShowNegativeStockWarning && stockValidationOpts.ShowNotification)
                    {
                        OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detailQuantity, Entities.StockBehaviour.Available, stockValidationOpts.HandleAlternative);
                    }
                    returnValue = stockValidationOpts.AllowNegativeStock;
                }
            }
            else
            {
                // Validate Supplier consignment
                if (detailQuantity + currentQuantity > detail.CurrentStock.SupplierConsignmentQuantity)
                {
                    if (stockValidationOpts.ShowNegativeStockWarning && stockValidationOpts.ShowNotification)
                    {
                        OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detailQuantity, detail.StockBehavior, stockValidationOpts.HandleAlternative);
                    }
                    returnValue = stockValidationOpts.AllowNegativeStock;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Validates the item stock
        /// </summary>
        /// <param name="detail">Sales document detail</param>
        /// <returns>True if the item stock was validated</returns>
        public bool ValidateDetailStock(SalesDocumentDetail detail)
        {
            // Checks the line without notifications, without reloading stock and without temporary
            // lines.
            return ValidateDetailStock(detail, false, false, null);
        }

        /// <summary>
        /// Validates the item stock with consider the information in the temporaryDetails
        /// </summary>
        /// <param name="detail">Sales document detail</param>
        /// <param name="temporaryDetails">Temporary details to be considered imported in the document manager</param>
        /// <returns>True if the item stock was validated</returns>
        public bool ValidateDetailStock(SalesDocumentDetail detail, List<SalesDocumentDetail> temporaryDetails)
        {
            // Counts the temporary lines as if they were already in the document, without
            // notifying or reloading.
            return ValidateDetailStock(detail, false, false, temporaryDetails);
        }

        /// <summary>
        /// Validates the item stock, telling the user about a shortage when notify is set
        /// </summary>
        public bool ValidateDetailStock(SalesDocumentDetail detail, bool notify, bool reloadStockData = false)
        {
            // With notify set, shortage and restock messages and alternative item requests are
            // raised; with reloadStockData set, stock is refreshed through UpdateDetailStock
            // before the check.
            return ValidateDetailStock(detail, notify, reloadStockData, null);
        }

        // Validation of stock carried out on a per item basis        
        private bool OnItemStockWarning(ItemBE item, WarehouseBE warehouse, ItemStock currentStock, bool isRestockWarning, decimal minimumQuantity, StockBehaviour stockBehaviour, bool handleAlternative)
        {
            // Nothing happens unless ShowItemStockWarning has a subscriber, and the result is true
            // only when an alternative item was picked and SetItem accepted it. Alternatives are
            // offered only for shortage warnings, not restock warnings, in sales documents and
            // when handleAlternative is set. The minimumQuantity argument, which callers fill with
            // the line's needed quantity, goes to the stock provider together with the item key
            // and warehouse id.
            if (ShowItemStockWarning != null)
            {
                // If is an sales alternative items should be suggestioned
                if (handleAlternative && !isRestockWarning && _documentManager.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales)
                {
                    var listAlternatives = _stockProvider.GetAlternativeItems(item.KeyId, warehouse.Id, minimumQuantity);

                    // With alternatives found and a subscriber to the request, the request takes
                    // the place of the plain warning; if no item is picked, no warning is shown
                    // and the result is false. With no alternatives, or no request subscriber, the
                    // plain warning is raised instead.
                    if (listAlternatives != null && listAlternatives.Count > 0 && ShowAlternativeItemRequest != null)
                    {
                        AlternativeItemRequest request = new AlternativeItemRequest(Language.Translate(36004, item.KeyId.ToString(), item.Description, warehouse.Description), listAlternatives);
                        ShowAlternativeItemRequest.Invoke(this, request);
                        if (request.Handled && request.SelectedItem != null)
                        {
                            return SetItem(request.SelectedItem);
                        }
                    }
                    else
                    {
                        ShowItemStockWarning.Invoke(this, new ItemStockWarningMessageEventArgs(item, warehouse, currentStock, isRestockWarning, stockBehaviour));
                    }
                }
                else
                {
                    ShowItemStockWarning.Invoke(this, new ItemStockWarningMessageEventArgs(item, warehouse, currentStock, isRestockWarning, stockBehaviour));
                }
            }
            return false;
        }

        /// <summary>
        /// Obtains the current quantity for the detail (All details corresponding to the same item in the document manager current document and differents rows will be add up)
        /// </summary>
        /// <param name="currentDetail">Detail to have it quantity in document manager current document</param>
        /// <param name="temporaryDetails">Temporary lists of sales detail that didn't belonged to the document manager but could affect the document manager transaction</param>
        /// <param name="searchItemCompositionsInCurrentDetail">True to get the quantity of item compositions in item in the current detail</param>
        /// <returns>Total quantity in document manager current document and the provided temporary list</returns>
        private decimal GetItemQuantityInCurrentTransaction(SalesDocumentDetail currentDetail, List<SalesDocumentDetail> temporaryDetails, bool searchItemCompositionsInCurrentDetail = false)
        {
            // Adds up the same item across the document's lines and then the temporary lines, and
            // subtracts the value held in the document's OriginalStock map under this line's
            // unique key. Example: document lines of 2 and 3, an original entry of 4 and one
            // temporary line of 1 give 2 + 3 - 4 + 1 = 2.
            decimal checkQuantity = 0;
            string stockKey = null;
            List<ItemAttribute> stockAttributes = null;
            // When the item has attributes and the line carries attribute values, only lines with
            // the same stock key, built from the stock attributes, are counted; otherwise
            // attributes are not compared.
            if (currentDetail.Item.AttributeInfo.HasAttributes && currentDetail.AttributesInfo != null)
            {
                stockAttributes = currentDetail.Item.AttributeInfo.GetStockAttributes();
                stockKey = currentDetail.AttributesInfo.GetStockKey(stockAttributes);
            }
            string keyToSearch = currentDetail.GetUniqueKey(false, true, false);
            decimal originalQuantity = 0;
            if (_documentManager.CurrentDocument.OriginalStock != null && !string.IsNullOrWhiteSpace(keyToSearch) && _documentManager.CurrentDocument.OriginalStock.ContainsKey(keyToSearch))
            {
                originalQuantity = _documentManager.CurrentDocument.OriginalStock[keyToSearch];
            }
            for (int i = 0; i < _documentManager.CurrentDocument.Details.Count; i++)
            {
                SalesDocumentDetail detailOfDocument = _documentManager.CurrentDocument.Details[i];

                //[PPA-81] Door component add-in - Item components are analyzed in different ways depending on if the detail is a standard one or a composition            
                // Only validate item variants, not standard composite items (CompositeTypes.Standard)
                if (detailOfDocument.HasComponents && detailOfDocument.Item != null && detailOfDocument.Item.CompositeType == CompositeTypes.Variant)
                {
                    // A variant line with components contributes its components, each matched on
                    // its own without looking into compositions and counted with the component's
                    // own quantity.
                    SalesDocumentDetail partialComponentDetail;
                    foreach (SalesDocumentDetailComponent component in detailOfDocument.Components)
                    {
                        partialComponentDetail = FillSalesDocumentDetail(component);
                        if (partialComponentDetail.EqualsOrContains(currentDetail, false))
                        {
                            if (stockKey != null)
                            {
                                if (partialComponentDetail.AttributesInfo != null && partialComponentDetail.AttributesInfo.GetStockKey(stockAttributes).Equals(stockKey))  // get stock key for component
                                {
                                    checkQuantity += partialComponentDetail.Quantity;
                                }
                            }
                            else
                            {
                                checkQuantity += partialComponentDetail.Quantity;
                            }
                        }
                    }
                }
                else if (detailOfDocument.EqualsOrContains(currentDetail, searchItemCompositionsInCurrentDetail))
                {
                    // Other lines match through EqualsOrContains with the composition flag passed
                    // on, and contribute what GetQuantity returns for the current detail and the
                    // document type.
                    if (stockKey != null)
                    {
                        if (detailOfDocument.AttributesInfo != null && detailOfDocument.AttributesInfo.GetStockKey(stockAttributes).Equals(stockKey))
                        {
                            checkQuantity += detailOfDocument.GetQuantity(currentDetail, _documentManager.CurrentDocument.TypeEntity, searchItemCompositionsInCurrentDetail);
                        }
                    }
                    else
                    {
                        checkQuantity += detailOfDocument.GetQuantity(currentDetail, _documentManager.CurrentDocument.TypeEntity, searchItemCompositionsInCurrentDetail);
                    }
                }
            }
            // The original quantity is subtracted once, after the document lines and before the
            // temporary ones, so temporary lines always count in full.
            checkQuantity -= originalQuantity;
            // Temporary lines go through the same matching as the document lines; a null list adds
            // nothing.
            if (temporaryDetails != null)
            {
                for (int i = 0; i < temporaryDetails.Count; i++)
                {
                    SalesDocumentDetail detailOfDocument = temporaryDetails[i];

                    // [PPA-81] Door component add-in - Item components are analyzed in different ways depending on if the detail is a standard one or a composition
                    if (detailOfDocument.HasComponents && detailOfDocument.Item != null && detailOfDocument.Item.CompositeType == CompositeTypes.Variant)
                    {
                        foreach (SalesDocumentDetailComponent component in detailOfDocument.Components)
                        {
                            SalesDocumentDetail PartialComponentDetail = FillSalesDocumentDetail(component);

                            if (PartialComponentDetail.EqualsOrContains(currentDetail, false))
                            {
                                if (stockKey != null)
                                {
                                    if (PartialComponentDetail.AttributesInfo != null && PartialComponentDetail.AttributesInfo.GetStockKey(stockAttributes).Equals(stockKey))
                                    {
                                        checkQuantity += PartialComponentDetail.Quantity;
                                    }
                                }
                                else
                                {
                                    checkQuantity += PartialComponentDetail.Quantity;
                                }
                            }
                        }
                    }
                    else if (detailOfDocument.EqualsOrContains(currentDetail, searchItemCompositionsInCurrentDetail))
                    {
                        if (stockKey != null)
                        {
                            if (detailOfDocument.AttributesInfo != null && detailOfDocument.AttributesInfo.GetStockKey(stockAttributes).Equals(stockKey))
                            {
                                checkQuantity += detailOfDocument.GetQuantity(currentDetail, _documentManager.CurrentDocument.TypeEntity, searchItemCompositionsInCurrentDetail);
                            }
                        }
                        else
                        {
                            checkQuantity += detailOfDocument.GetQuantity(currentDetail, _documentManager.CurrentDocument.TypeEntity, searchItemCompositionsInCurrentDetail);
                        }
                    }
                }
            }

            return checkQuantity;
        }

        /// <summary>
        /// Determines wheteter is provided column is an extra field or not 
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="field">Entity information about the extra field</param>
        /// <returns>True if is an extra field</returns>
        public bool IsExtraField(string columnName, out EntityExtraField field)
        {
            // Recognises names of the form 'Table.Field' whose table is an extra table of
            // SalesDocumentDetail and whose field is in that table's field dictionary; field is
            // set only on success and stays null otherwise.
            field = null;
            if (!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(nameof(SalesDocumentDetail)))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                return false;
            }
            if (!columnName.Contains('.'))
            {
                return false;
            }
            // Empty parts are dropped, so exactly two non-empty parts are needed: 'Extra.Color'
            // gives table 'Extra' and field 'Color', while 'Extra.' or 'A.B.C' return false.
            var parts = columnName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length <= 1 || parts.Length > 2)
            {
                return false;
            }
            var tablesInfo = GlobalVars.GlobalDictionaryExtraTablesByType[nameof(SalesDocumentDetail)];
            if (tablesInfo.ContainsKey(parts[0]))
            {
                // The table is found by its key in the type's table dictionary, but its fields are
                // looked up under the table's full name.
                var tableName = tablesInfo[parts[0]].GetFullTableName();
                if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableName))
                {
                    var fieldsInfo = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableName];
                    if (fieldsInfo.ContainsKey(parts[1]))
                    {
                        field = fieldsInfo[parts[1]];
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
